/*
 * Issues and checks HMAC-signed JWTs from the static Secret: GenerateToken signs claims with an
 * expiry, and GetPrincipal returns the claims of a valid token. Secret must be assigned before
 * either is called.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Performance.DtoModels;

namespace Performance.Services
{
    /// <summary>
    /// JWT 生成与验证（HMAC-SHA256）
    /// </summary>
    public static class JwtTokenHelper
    {
        /// <summary>
        /// 签名密钥，Startup 从配置 JwtSecret 赋值
        /// </summary>
        public static string Secret { get; set; }

        /// <summary>
        /// A new key is built from Secret on every access, and a null Secret makes GetBytes throw.
        /// </summary>
        private static SymmetricSecurityKey Key => new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Secret));

        public static JwtToken GenerateToken(Claim[] claims, int expirationMinutes)
        {
            var expires = DateTime.UtcNow.AddMinutes(expirationMinutes);
            var token = new JwtSecurityToken(claims: claims, expires: expires,
                signingCredentials: new SigningCredentials(Key, SecurityAlgorithms.HmacSha256));
            // Only the returned ExpirationTime is converted to local time; the token's exp stays
            // based on UTC.
            return new JwtToken { Token = new JwtSecurityTokenHandler().WriteToken(token), ExpirationTime = expires.ToLocalTime() };
        }

        /// <summary>
        /// 验证签名和有效期，无效时返回 null
        /// </summary>
        public static ClaimsPrincipal GetPrincipal(string token)
        {
            // Only signature and lifetime are checked, and zero ClockSkew rejects a token at its
            // exact expiry instead of allowing the default five-minute grace.
            var parameters = new TokenValidationParameters
            {
                IssuerSigningKey = Key,
                ValidateIssuer = false,
                ValidateAudience = false,
                ClockSkew = TimeSpan.Zero
            };
            try
            {
                // MapInboundClaims false keeps claim types as written in the token instead of
                // mapping short names to long URI types.
                return new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(token, parameters, out _);
            }
            catch (Exception)
            {
                // Every failure collapses to null, so callers cannot tell expiry from a bad
                // signature.
                return null;
            }
        }
    }
}

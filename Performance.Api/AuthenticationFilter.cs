/*
 * Authorizes each request by its Authorization header unless an anonymous filter applies. Missing
 * or empty tokens, tokens rejected by ClaimService, and tokens that fail JWT validation are
 * answered with a NoLogin ApiResponse, which stops the request. A valid token's claims become
 * HttpContext.User under the authentication type "Jwt".
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;
using Performance.DtoModels;
using Performance.Infrastructure;
using Performance.Services;

namespace Performance.Api
{
    /// <summary>
    /// token验证过滤器
    /// </summary>
    public class AuthenticationFilter : IAsyncAuthorizationFilter
    {
        private readonly ClaimService claimService;

        public AuthenticationFilter(ClaimService claimService)
        {
            this.claimService = claimService;
        }

        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            // Any IAllowAnonymousFilter on the action or controller skips every check below.
            if (context.Filters.Any(item => item is IAllowAnonymousFilter))
            {
                return;
            }

            IHeaderDictionary headerDictionary = context.HttpContext.Request.Headers;
            var headerToken = headerDictionary["Authorization"];
            // Only the first header value is examined; a header present but empty is rejected like
            // a missing one.
            if (headerToken.Count == 0 || string.IsNullOrEmpty(headerToken.First()))
            {
                ApiResponse res = new ApiResponse(ResponseType.NoLogin, "Token无效");
                context.Result = new ObjectResult(res);
                return;
            }
            // Replace removes every "Bearer " in the value, not just a leading one, and a token
            // without that prefix passes through unchanged.
            var jwtToken = headerToken.First().Replace("Bearer ", "");
            // This revocation check runs before the token is parsed, so a blocked token gets its
            // own message.
            bool isValid = claimService.JwtUsable(jwtToken);
            if (!isValid)
            {
                ApiResponse res = new ApiResponse(ResponseType.NoLogin, "当前请求Token已被禁用");
                context.Result = new ObjectResult(res);
                return;
            }
            var principal=await AuthenticateJwtToken(jwtToken);

            if (principal==null)
            {
                ApiResponse res = new ApiResponse(ResponseType.NoLogin, "Token无效");
                context.Result = new ObjectResult(res);
            }
            else
            {
                context.HttpContext.User = principal;
            }
        }


        /// <summary>
        /// Validation is synchronous; the Task wrapper only matches the async caller. Null means
        /// the token did not validate.
        /// </summary>
        private Task<ClaimsPrincipal> AuthenticateJwtToken(string token)
        {
            if (ValidateToken(token, out var claims))
            {
                var identity = new ClaimsIdentity(claims, "Jwt");
                var principal = new ClaimsPrincipal(identity);
                return Task.FromResult(principal);
            }

            return Task.FromResult<ClaimsPrincipal>(null);
        }

        /// <summary>
        /// claims stays an empty array when the parsed identity carries none, yet the result still
        /// follows IsAuthenticated, so a token can pass with no claims.
        /// </summary>
        private bool ValidateToken(string token, out Claim[] claims)
        {
            var clp = JwtTokenHelper.GetPrincipal(token);
            claims = new Claim[] { };

            if (clp?.Identity is ClaimsIdentity identity)
            {
                if (identity.Claims != null && identity.Claims.Any())
                {
                    claims = identity.Claims.ToArray();
                }

                // For a ClaimsIdentity this is true only when its authentication type is set.
                return identity.IsAuthenticated;
            }
            return false;
        }
    }
}

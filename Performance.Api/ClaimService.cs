/*
 * Reads the current user's claims and bearer token from the HttpContext of the request being
 * served. It is registered as scoped and must be used during a request, because HttpContext is
 * null otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace Performance.Api
{
    /// <summary>
    /// 当前请求用户的身份信息
    /// </summary>
    public class ClaimService
    {
        private readonly IHttpContextAccessor contextAccessor;

        public ClaimService(IHttpContextAccessor contextAccessor)
        {
            this.contextAccessor = contextAccessor;
        }

        public int GetUserId()
        {
            // Needs an "id" claim that holds an integer. A missing claim makes int.Parse throw
            // ArgumentNullException, and a non-numeric one throws FormatException.
            return int.Parse(GetUserClaim("id"));
        }

        public List<Claim> GetUserClaim()
        {
            return contextAccessor.HttpContext.User.Claims.ToList();
        }

        public string GetUserClaim(string jwtClaimTypes)
        {
            // The claim type must match exactly and is case-sensitive. The first matching claim
            // wins, and the result is null when none matches.
            return contextAccessor.HttpContext.User.Claims.FirstOrDefault(t => t.Type == jwtClaimTypes)?.Value;
        }

        /// <summary>
        /// 请求头中的 token（去掉 "Bearer "）
        /// </summary>
        public string GetJwtToken()
        {
            // The prefix match is case-sensitive, so "bearer x" comes back unchanged. The result
            // is null when the header is absent.
            return contextAccessor.HttpContext.Request.Headers["Authorization"].FirstOrDefault()?.Replace("Bearer ", "");
        }

        /// <summary>
        /// token 是否可用；没有注销或禁用 token 的功能，所以总是可用
        /// </summary>
        public bool JwtUsable(string token)
        {
            return true;
        }
    }
}

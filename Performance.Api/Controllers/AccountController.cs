/*
 * Serves the account endpoints under api/account. Login and Refresh issue JWTs built from the same
 * seven claim types, with a lifetime taken from the Application options. The other actions read
 * the caller's user ID from the current token through ClaimService, then call UserService,
 * RoleService or HospitalService. SelfInfo and Update share one role test: the caller's first role
 * type is compared against the configured NurseRole and DirectorRole IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation.AspNetCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Performance.DtoModels;
using Performance.DtoModels.AppSettings;
using Performance.Services;

namespace Performance.Api.Controllers
{
    /// <summary>
    /// 账户相关
    /// </summary>
    [Route("api/[controller]")]
    public class AccountController : Controller
    {
        private UserService _userService;
        private RoleService _roleService;
        private IMemoryCache _memoryCache;
        /// <summary>
        /// Bound once in the constructor from IOptions&lt;Application&gt;; supplies
        /// ExpirationMinutes and the two role IDs used below.
        /// </summary>
        private Application _options;
        private ClaimService _claim;
        private HospitalService _hospitalService;
        public AccountController(UserService userService, HospitalService hospitalService,RoleService roleService, IMemoryCache memoryCache, IOptions<Application> options, ClaimService claim)
        {
            _userService = userService;
            _roleService = roleService;
            _memoryCache = memoryCache;
            _hospitalService=hospitalService;
            _options = options.Value;
            _claim = claim;
        }

        /// <summary>
        /// 登陆
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("login")]
        [AllowAnonymous]
        public ApiResponse<JwtToken> Login([FromBody]LoginRequest request)
        {
            // A null identity from UserService.Login ends here with a failure response, and no
            // token is issued.
            UserIdentity c = _userService.Login(request);
            if (c == null)
            {
                return new ApiResponse<JwtToken>(ResponseType.失败, "用户不存在");
            }
            // Refresh reads these exact seven claim type names back, so a renamed or added claim
            // must change there too. AppName, Device and Department fall back to an empty string
            // so those claims always carry a value.
            var claims = new[]
            {
                new System.Security.Claims.Claim("id",c.UserID.ToString()),
                new System.Security.Claims.Claim("login",c.Login),
                new System.Security.Claims.Claim("realname",c.RealName),
                new System.Security.Claims.Claim("mail",c.Mail),
                new System.Security.Claims.Claim("appname",request.AppName??""),
                new System.Security.Claims.Claim("device",request.Device??""),
                new System.Security.Claims.Claim("department",c.Department??"")
            };
            // The token expires after _options.ExpirationMinutes minutes.
            JwtToken token = JwtTokenHelper.GenerateToken(claims, _options.ExpirationMinutes);
            return new ApiResponse<JwtToken>(ResponseType.成功, token);
        }
        /// <summary>
        /// 更新Token
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("refresh")]
        public ApiResponse<JwtToken> Refresh()
        {
            // The claims come from the token on the current request, not from the database.
            List<System.Security.Claims.Claim> list = _claim.GetUserClaim();
            // Rebuilds the same seven claims with their current values, so the new token repeats
            // the old identity with a fresh expiry. Edits made through UpdateSelf or Update only
            // show up after the next Login.
            var claims = new[]{
                new System.Security.Claims.Claim("id",list.FirstOrDefault(t=>t.Type=="id").Value),
                new System.Security.Claims.Claim("login",list.FirstOrDefault(t=>t.Type=="login").Value),
                new System.Security.Claims.Claim("realname",list.FirstOrDefault(t=>t.Type=="realname").Value),
                new System.Security.Claims.Claim("mail",list.FirstOrDefault(t=>t.Type=="mail").Value),
                new System.Security.Claims.Claim("appname",list.FirstOrDefault(t=>t.Type=="appname").Value),
                new System.Security.Claims.Claim("device",list.FirstOrDefault(t=>t.Type=="device").Value),
                new System.Security.Claims.Claim("department",list.FirstOrDefault(t=>t.Type=="department").Value)
            };
            JwtToken token = JwtTokenHelper.GenerateToken(claims, _options.ExpirationMinutes);

            string oldtoken = _claim.GetJwtToken();
            return new ApiResponse<JwtToken>(ResponseType.成功, token);
        }
        /// <summary>
        /// 用户信息
        /// </summary>
        /// <returns></returns>
        [Route("selfinfo")]
        [HttpPost]
        public ApiResponse SelfInfo()
        {
            int userid = _claim.GetUserId();
            // The user record is loaded first, then its roles and hospital are attached to the
            // same object before it is returned.
            UserIdentity user = _userService.GetUser(userid);
            user.Role = _roleService.GetUserRole(user.UserID);
            user.Hospital=_hospitalService.GetUserHopital(user.UserID);
            int[] roleArr = new int[]{_options.NurseRole,_options.DirectorRole};
            // IsAgainAdmin depends only on the first role's Type, with a null Type read as 0. For
            // example, a first role whose Type equals the configured DirectorRole gives true. A
            // null role list gives false.
            user.IsAgainAdmin=user.Role!=null? roleArr.Contains(user.Role.First().Type ?? 0):false;
            return new ApiResponse(ResponseType.成功, user);
        }
        /// <summary>
        /// 更新用户信息
        /// </summary>
        /// <returns></returns>
        [Route("updateself")]
        [HttpPost]
        public ApiResponse<UserResponse> UpdateSelf([CustomizeValidator(RuleSet = "Self")] [FromBody]UserRequest request)
        {
            // The ID always comes from the token, so whatever ID the body carries is replaced and
            // only the caller's own record is updated.
            request.ID = _claim.GetUserId();
            UserResponse user = _userService.UpdateSelf(request);
            return new ApiResponse<UserResponse>(ResponseType.成功, user);
        }
        [Route("list")]
        [HttpPost]
        public ApiResponse<List<UserResponse>> List()
        {
            // The caller's ID is passed so UserService can decide which users the list contains.
            List<UserResponse> users = _userService.GetUserList(_claim.GetUserId());
            return new ApiResponse<List<UserResponse>>(ResponseType.成功, "ok", users);
        }
        [Route("insert")]
        [HttpPost]
        public ApiResponse<UserResponse> Insert([CustomizeValidator(RuleSet = "Insert")] [FromBody]UserRequest request)
        {
            int userid = _claim.GetUserId();
            UserResponse user = _userService.Insert(request,userid);
            // The returned Role is copied from the request, not read back from storage.
            user.Role = request.Role;
            return new ApiResponse<UserResponse>(ResponseType.成功, user);
        }
        [Route("delete")]
        [HttpPost]
        public ApiResponse Delete([CustomizeValidator(RuleSet = "Delete")] [FromBody]UserRequest request)
        {
            // UserService builds the whole response, including its status, for the body's ID.
            return _userService.Delete(request.ID);
        }
        [Route("update")]
        [HttpPost]
        public ApiResponse<UserResponse> Update([CustomizeValidator(RuleSet = "Update")] [FromBody]UserRequest request)
        {
            int[] roleArr = new int[]{_options.NurseRole,_options.DirectorRole};
            int userid = _claim.GetUserId();
            List<RoleResponse> roles = _roleService.GetUserRole(userid);
            // The same first-role test as in SelfInfo, applied to the caller rather than the
            // edited user. The result is passed to UserService.Update.
            bool isagainadmin = roles != null ? roleArr.Contains(roles.First().Type ?? 0) : false;
            UserResponse user = _userService.Update(request,isagainadmin);
            user.Role = request.Role;
            return new ApiResponse<UserResponse>(ResponseType.成功, user);
        }
        [Route("password")]
        [HttpPost]
        public ApiResponse<UserResponse> Password([FromBody]PasswordRequest request)
        {
            int userid = _claim.GetUserId();
            // The password change is applied to the caller's ID from the token, never to an ID
            // taken from the body.
            UserResponse user = _userService.UpdatePwd(request, userid);
            return new ApiResponse<UserResponse>(ResponseType.成功, user);
        }
        [Route("rolelist")]
        [HttpPost]
        public ApiResponse<List<EntityModels.sys_role>> RoleList()
        {
            int userid = _claim.GetUserId();
            // Which roles are returned is decided by UserService from the caller's ID.
            List<EntityModels.sys_role> roles = _userService.RoleList(userid);
            return new ApiResponse<List<EntityModels.sys_role>>(ResponseType.成功, "ok", roles);
        }
        [Route("department")]
        [HttpPost]
        public ApiResponse<List<TitleValue>> Department([FromBody]SetDepartmentRequest request)
        {
            // The hospital comes from the request body, not from the caller's token.
            List<TitleValue> tv=_userService.Department(request.HospitalID);
            return new ApiResponse<List<TitleValue>>(ResponseType.成功, "ok", tv);
        }

    }
}

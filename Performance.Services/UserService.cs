/*
 * Manages user accounts: login and lookup, self and admin edits, soft delete, password change, the
 * enabled role list and a hospital's department list. Passwords are hashed by Md5 before every
 * comparison or write, so stored and compared values are always digests. Insert and Update save
 * the user first and then call SetLinks, which replaces the user's role and hospital link rows
 * using the saved user's ID. ToResponse reads those link tables back, so each returned
 * UserResponse shows the links as stored. Lookups that must find a user throw
 * PerformanceException, while Delete reports failure through an ApiResponse.
 */
using AutoMapper;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Performance.Services
{
    /// <summary>
    /// 用户管理，密码存为 MD5 小写十六进制
    /// </summary>
    public class UserService : IAutoInjection
    {
        /// <summary>
        /// Repositories are set once by the constructor and never reassigned.
        /// </summary>
        private PerforUserRepository _userRepository;
        private PerforRoleRepository _roleRepository;
        private PerforUserroleRepository _userroleRepository;
        private PerforUserhospitalRepository _userhospitalRepository;
        private PerforPerallotRepository _perallotRepository;
        private PerforImemployeeRepository _imemployeeRepository;

        public UserService(PerforUserRepository userRepository,
            PerforRoleRepository roleRepository,
            PerforUserroleRepository userroleRepository,
            PerforUserhospitalRepository userhospitalRepository,
            PerforPerallotRepository perallotRepository,
            PerforImemployeeRepository imemployeeRepository)
        {
            _userRepository = userRepository;
            _roleRepository = roleRepository;
            _userroleRepository = userroleRepository;
            _userhospitalRepository = userhospitalRepository;
            _perallotRepository = perallotRepository;
            _imemployeeRepository = imemployeeRepository;
        }

        /// <summary>
        /// 登录，用户不存在或密码错误返回 null
        /// </summary>
        public UserIdentity Login(LoginRequest request)
        {
            // The query compares digests and accepts only States == 1, so an account soft-deleted
            // by Delete (States 2) can no longer log in; an unknown account and a wrong password
            // both give null.
            string password = Md5(request.Password);
            sys_user user = _userRepository.GetEntity(t => t.Login == request.Account && t.Password == password && t.States == 1);
            return user == null ? null : Mapper.Map<UserIdentity>(user);
        }

        public UserIdentity GetUser(int userId)
        {
            // No States filter here, so a soft-deleted user is still returned.
            sys_user user = _userRepository.GetEntity(t => t.ID == userId);
            if (user == null)
                throw new PerformanceException($"用户不存在 ID：{userId}");
            return Mapper.Map<UserIdentity>(user);
        }

        /// <summary>
        /// 修改本人信息，未传的字段保留原值
        /// </summary>
        public UserResponse UpdateSelf(UserRequest request)
        {
            sys_user user = GetEntity(request.ID);
            // The ?? only keeps a field when the request sends null; an empty string is not null
            // and overwrites it, so RealName "" clears the name.
            user.RealName = request.RealName ?? user.RealName;
            user.Mail = request.Mail ?? user.Mail;
            user.Department = request.Department ?? user.Department;
            if (!_userRepository.Update(user))
                throw new PerformanceException("保存失败");
            return ToResponse(user);
        }

        /// <summary>
        /// 本人创建的有效用户
        /// </summary>
        public List<UserResponse> GetUserList(int userId)
        {
            // Only active users whose CreateUser is the caller are listed; a null result from the
            // repository becomes an empty list.
            List<sys_user> users = _userRepository.GetEntities(t => t.CreateUser == userId && t.States == 1);
            if (users == null)
                return new List<UserResponse>();
            return users.Select(ToResponse).ToList();
        }

        public UserResponse Insert(UserRequest request, int userId)
        {
            // Uniqueness is checked only among active users, so a login left by a deleted user can
            // be taken again.
            if (_userRepository.GetEntity(t => t.Login == request.Login && t.States == 1) != null)
                throw new PerformanceException("登录名重复");
            sys_user user = Mapper.Map<sys_user>(request);
            // The key is reset to 0 so an ID in the request cannot choose the key; creator,
            // creation time and active state are always set here, not taken from the request.
            user.ID = 0;
            user.Password = Md5(request.Password);
            user.CreateUser = userId;
            user.CreateDate = DateTime.Now;
            user.States = 1;
            if (!_userRepository.Add(user))
                throw new PerformanceException("保存失败");
            // Links are written after Add because they need user.ID of the saved row.
            SetLinks(user.ID, request.Role, request.Hospital);
            return ToResponse(user);
        }

        /// <summary>
        /// 修改用户；二次绩效管理员（科主任/护士长）所管用户按科室取二次绩效，科室必填
        /// </summary>
        public UserResponse Update(UserRequest request, bool isAgainAdmin)
        {
            // Checked before any lookup, so a missing department fails even when the user ID is
            // also wrong.
            if (isAgainAdmin && string.IsNullOrEmpty(request.Department))
                throw new PerformanceException("请选择科室");
            sys_user user = GetEntity(request.ID);
            // The duplicate check runs only when the login really changes, so sending the user's
            // own login again does not trip it.
            if (!string.IsNullOrEmpty(request.Login) && request.Login != user.Login)
            {
                if (_userRepository.GetEntity(t => t.Login == request.Login && t.States == 1) != null)
                    throw new PerformanceException("登录名重复");
                user.Login = request.Login;
            }
            user.RealName = request.RealName ?? user.RealName;
            user.Mail = request.Mail ?? user.Mail;
            user.Department = request.Department ?? user.Department;
            // States is taken from the request only when given, so Update can also reactivate or
            // deactivate a user.
            user.States = request.States ?? user.States;
            // A null or empty password keeps the existing hash.
            if (!string.IsNullOrEmpty(request.Password))
                user.Password = Md5(request.Password);
            if (!_userRepository.Update(user))
                throw new PerformanceException("保存失败");
            // A null Role or Hospital array leaves those links as they are, while an empty array
            // removes them all.
            SetLinks(user.ID, request.Role, request.Hospital);
            return ToResponse(user);
        }

        /// <summary>
        /// 删除用户（States 置 2）
        /// </summary>
        public ApiResponse Delete(int userId)
        {
            // Only active users are found, so a second Delete of the same ID answers 失败 with
            // 用户不存在.
            sys_user user = _userRepository.GetEntity(t => t.ID == userId && t.States == 1);
            if (user == null)
                return new ApiResponse(ResponseType.失败, "用户不存在");
            user.States = 2;
            return _userRepository.Update(user)
                ? new ApiResponse(ResponseType.成功)
                : new ApiResponse(ResponseType.失败, "删除失败");
        }

        public UserResponse UpdatePwd(PasswordRequest request, int userId)
        {
            sys_user user = GetEntity(userId);
            // The old password is checked as a digest before anything changes; a mismatch throws
            // and the stored hash stays.
            if (user.Password != Md5(request.OldPwd))
                throw new PerformanceException("原密码错误");
            user.Password = Md5(request.NewPwd);
            if (!_userRepository.Update(user))
                throw new PerformanceException("保存失败");
            return ToResponse(user);
        }

        /// <summary>
        /// 可分配的角色
        /// </summary>
        public List<sys_role> RoleList(int userId)
        {
            // Returns every role with States 1; a null result from the repository becomes an empty
            // list.
            return _roleRepository.GetEntities(t => t.States == 1) ?? new List<sys_role>();
        }

        /// <summary>
        /// 医院科室，取该医院各次绩效人员表中的科室
        /// </summary>
        public List<TitleValue> Department(int hospitalId)
        {
            // IDs of all allots of the hospital; a null result ends with an empty list.
            var allotIds = _perallotRepository.GetEntities(t => t.HospitalId == hospitalId)?.Select(t => t.ID).ToList();
            if (allotIds == null)
                return new List<TitleValue>();
            // Employees of those allots with a non-empty department, de-duplicated: 内科, 内科, 外科 and
            // an empty one give 内科 and 外科.
            var list = _imemployeeRepository.GetEntities(t => !string.IsNullOrEmpty(t.Department) && allotIds.Contains(t.AllotID.Value))?
                .Select(t => t.Department).Distinct().ToList();
            return list?.Select(t => new TitleValue { Title = t, Value = t }).ToList() ?? new List<TitleValue>();
        }

        /// <summary>
        /// Shared by UpdateSelf, Update and UpdatePwd; like GetUser it has no States filter.
        /// </summary>
        private sys_user GetEntity(int userId)
        {
            sys_user user = _userRepository.GetEntity(t => t.ID == userId);
            if (user == null)
                throw new PerformanceException($"用户不存在 ID：{userId}");
            return user;
        }

        /// <summary>
        /// 用给定的角色、医院替换用户原有关联，null 表示不修改
        /// </summary>
        private void SetLinks(int userId, int[] roles, int[] hospitals)
        {
            // Replacement, not merge: all old rows go, then one row per distinct ID is added, so
            // roles [2, 2, 3] become two rows.
            if (roles != null)
            {
                var old = _userroleRepository.GetEntities(t => t.UserID == userId);
                if (old != null)
                    _userroleRepository.RemoveRange(old.ToArray());
                if (roles.Length > 0)
                    _userroleRepository.AddRange(roles.Distinct().Select(r => new sys_user_role { UserID = userId, RoleID = r }).ToArray());
            }
            if (hospitals != null)
            {
                var old = _userhospitalRepository.GetEntities(t => t.UserID == userId);
                if (old != null)
                    _userhospitalRepository.RemoveRange(old.ToArray());
                if (hospitals.Length > 0)
                    _userhospitalRepository.AddRange(hospitals.Distinct().Select(h => new sys_user_hospital { UserID = userId, HospitalID = h }).ToArray());
            }
        }

        /// <summary>
        /// Role and Hospital come from the link tables, not from the mapped user; hospital rows
        /// without a HospitalID are skipped.
        /// </summary>
        private UserResponse ToResponse(sys_user user)
        {
            var response = Mapper.Map<UserResponse>(user);
            response.Role = _userroleRepository.GetEntities(t => t.UserID == user.ID)?.Select(t => t.RoleID).ToArray() ?? new int[0];
            response.Hospital = _userhospitalRepository.GetEntities(t => t.UserID == user.ID)?.Where(t => t.HospitalID.HasValue).Select(t => t.HospitalID.Value).ToArray() ?? new int[0];
            return response;
        }

        /// <summary>
        /// UTF-8 bytes are hashed with MD5 and written as lowercase hex, 32 characters; null is
        /// hashed as an empty string, so it never throws on null.
        /// </summary>
        private static string Md5(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text ?? "")));
        }
    }
}

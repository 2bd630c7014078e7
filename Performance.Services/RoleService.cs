/*
 * Looks up a user's roles in two steps: user-role join rows first, then the roles they point to.
 * GetRole returns the role entities, and GetUserRole maps that same result to RoleResponse
 * objects.
 */
using AutoMapper;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Repository;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    public class RoleService : IAutoInjection
    {
        private PerforRoleRepository _roleRepository;
        private PerforUserroleRepository _userroleRepository;

        public RoleService(PerforRoleRepository roleRepository, PerforUserroleRepository userroleRepository)
        {
            _roleRepository = roleRepository;
            _userroleRepository = userroleRepository;
        }

        /// <summary>
        /// 获取用户角色
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<sys_role> GetRole(int userId)
        {
            // Ids of zero or below are rejected before any repository is queried.
            if (userId <= 0)
                throw new PerformanceException($"userid：{userId} 错误");

            var joinList = _userroleRepository.GetEntities(t => t.UserID == userId);
            // A user with no join rows gets null, not an empty list, and GetUserRole passes that
            // null straight to the mapper.
            if (joinList == null || joinList.Count == 0)
                return null;

            // Every linked role id goes into one query, so join rows with RoleID 2 and 5 return
            // the roles whose ID is 2 or 5.
            var roleId = joinList.Select(t => t.RoleID).ToList();
            return _roleRepository.GetEntities(t => roleId.Contains(t.ID));
        }

        /// <summary>
        /// 获取用户角色
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<RoleResponse> GetUserRole(int userId)
        {
            return Mapper.Map<List<RoleResponse>>(GetRole(userId));
        }
    }
}

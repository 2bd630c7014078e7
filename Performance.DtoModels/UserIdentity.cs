/*
 * Combines a user's ID, login, contact fields and department with a flag and lists of role and
 * hospital responses; both lists stay null until assigned.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    /// <summary>
    /// 登录用户
    /// </summary>
    public class UserIdentity
    {
        public int UserID { get; set; }
        public string Login { get; set; }
        public string RealName { get; set; }
        public string Mail { get; set; }
        public string Department { get; set; }
        public bool IsAgainAdmin { get; set; }
        public List<RoleResponse> Role { get; set; }
        public List<HospitalResponse> Hospital { get; set; }
    }
}

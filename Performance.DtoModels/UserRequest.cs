/*
 * Bundles user account fields for a request; States is nullable so an absent value differs from
 * zero, and Role and Hospital are ID arrays that stay null when absent.
 */
namespace Performance.DtoModels
{
    public class UserRequest
    {
        public int ID { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string RealName { get; set; }
        public string Mail { get; set; }
        public string Department { get; set; }
        public int? States { get; set; }
        /// <summary>
        /// 角色ID
        /// </summary>
        public int[] Role { get; set; }
        /// <summary>
        /// 医院ID
        /// </summary>
        public int[] Hospital { get; set; }
    }
}

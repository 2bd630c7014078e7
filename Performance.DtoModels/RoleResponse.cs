/*
 * Returns a role's id, name and nullable type.
 */
namespace Performance.DtoModels
{
    public class RoleResponse
    {
        public int RoleID { get; set; }
        public string RoleName { get; set; }
        public int? Type { get; set; }
    }
}

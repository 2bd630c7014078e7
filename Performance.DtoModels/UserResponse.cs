/*
 * Mirrors the user request fields without the password, using UserID in place of ID, with roles
 * and hospitals as plain ID arrays.
 */
namespace Performance.DtoModels
{
    public class UserResponse
    {
        public int UserID { get; set; }
        public string Login { get; set; }
        public string RealName { get; set; }
        public string Mail { get; set; }
        public string Department { get; set; }
        public int? States { get; set; }
        public int[] Role { get; set; }
        public int[] Hospital { get; set; }
    }
}

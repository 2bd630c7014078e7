/*
 * Holds login credentials with app and device names, the old and new passwords for a change, and
 * the issued token with its expiry time.
 */
namespace Performance.DtoModels
{
    public class LoginRequest
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public string AppName { get; set; }
        public string Device { get; set; }
    }

    public class PasswordRequest
    {
        public string OldPwd { get; set; }
        public string NewPwd { get; set; }
    }

    /// <summary>
    /// 登录令牌
    /// </summary>
    public class JwtToken
    {
        public string Token { get; set; }
        public System.DateTime ExpirationTime { get; set; }
    }
}

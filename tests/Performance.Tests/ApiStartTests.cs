/*
 * Checks basic host behaviour through the shared fixture. It covers the seeded admin login and the
 * token it returns, and request logging that keeps parameters but drops the password. It also
 * checks the State codes for anonymous or malformed-token calls (3), unknown routes (6) and failed
 * validation (4).
 */
using System.Linq;
using Xunit;

namespace Performance.Tests
{
    /// <summary>
    /// 程序启动：登录、令牌校验、404、参数校验
    /// </summary>
    [Collection("api")]
    public class ApiStartTests
    {
        private readonly ApiFixture api;

        public ApiStartTests(ApiFixture api) => this.api = api;

        [Fact]
        public void SeedAdminLogsInAndTokenOpensProtectedCalls()
        {
            var token = api.Login();
            Assert.False(string.IsNullOrEmpty(token));
            var self = api.Post("api/account/selfinfo", new { }, token);
            Assert.Equal(1, (int)self["State"]);
            Assert.Equal("admin", (string)self["Data"]["Login"]);

            // 请求参数写进日志，密码除外
            var marker = System.Guid.NewGuid().ToString("N");
            api.Post("api/account/login", new { account = "nobody" + marker, password = "secret" + marker, appname = "test", device = "test" });
            // Reads every file under logs in the test output folder; FileShare.ReadWrite lets it
            // open files the running logger still holds open.
            var log = string.Concat(System.IO.Directory.GetFiles(System.IO.Path.Combine(System.AppContext.BaseDirectory, "logs")).Select(f =>
                new System.IO.StreamReader(new System.IO.FileStream(f, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)).ReadToEnd()));
            Assert.Contains("nobody" + marker, log);
            Assert.DoesNotContain("secret" + marker, log);
        }

        [Fact]
        public void CallWithoutOrWithBadTokenAnswersNoLogin()
        {
            Assert.Equal(3, (int)api.Post("api/account/selfinfo", new { })["State"]);
            // "x.y.z" has the three-part shape of a token but cannot be validated.
            Assert.Equal(3, (int)api.Post("api/account/selfinfo", new { }, "x.y.z")["State"]);
        }

        [Fact]
        public void UnknownRouteAnswersNoExistenceError()
        {
            // The explicit error route and an unmatched route both answer State 6.
            var text = api.Client.GetStringAsync("error/404").Result;
            Assert.Contains("\"State\":6", text);
            var missing = api.Client.GetStringAsync("api/nothing/here").Result;
            Assert.Contains("\"State\":6", missing);
        }

        [Fact]
        public void RequestMissingValidatedFieldAnswersParameterError()
        {
            var token = api.Login();
            // Month 13 fails validation, as does delete without an ID.
            Assert.Equal(4, (int)api.Post("api/allot/insert", new { HospitalId = 1, Year = 2019, Month = 13 }, token)["State"]);
            Assert.Equal(4, (int)api.Post("api/allot/delete", new { }, token)["State"]);
        }
    }
}

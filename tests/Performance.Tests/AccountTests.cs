/*
 * Tests the account API end to end through the shared ApiFixture, posting JSON and checking State,
 * Message and Data in each answer. Helpers add roles and hospitals straight into the test database
 * and create users with random logins and password abc123, so tests in the "api" collection don't
 * clash on logins. Across the tests, State is 1 on success, 2 for an unknown, wrongly passworded
 * or deleted account, 4 when a request fails its rule set and 5 for a wrong old password.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text.Json.Nodes;
using Performance.EntityModels;
using Xunit;

namespace Performance.Tests
{
    /// <summary>
    /// 账户（AccountController）：登录与刷新、本人信息、用户管理、密码、角色、科室
    /// </summary>
    [Collection("api")]
    public class AccountTests
    {
        /// <summary>
        /// Only these claims are compared, so standard token claims such as expiry, which differ
        /// between login and refresh, are left out.
        /// </summary>
        private static readonly string[] ClaimTypes = { "id", "login", "realname", "mail", "appname", "device", "department" };

        private readonly ApiFixture api;

        public AccountTests(ApiFixture api) => this.api = api;

        /// <summary>
        /// The role ID is read after SaveChanges, when the database has assigned it.
        /// </summary>
        private static int NewRole(int type, int states)
        {
            using var db = TestDb.Context();
            var role = new sys_role { RoleName = "账户测试角色" + type, Type = type, States = states };
            db.sys_role.Add(role);
            db.SaveChanges();
            return role.ID;
        }

        private static int NewHospital()
        {
            using var db = TestDb.Context();
            var hospital = new sys_hospital { HosName = "账户测试医院", States = 1 };
            db.sys_hospital.Add(hospital);
            db.SaveChanges();
            return hospital.ID;
        }

        /// <summary>
        /// 管理员新建用户（密码 abc123），返回 (登录名, 新增结果)
        /// </summary>
        private (string login, JsonNode result) Insert(string admin, int role, int hospital)
        {
            // "acc" plus the first 8 hex digits of a new GUID gives an 11-character login that is
            // unlikely to repeat between runs.
            var login = "acc" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var result = api.Post("api/account/insert", new
            {
                Login = login, Password = "abc123", RealName = "账户测试", Mail = login + "@localhost",
                Department = "内科", Role = new[] { role }, Hospital = new[] { hospital }
            }, admin);
            return (login, result);
        }

        /// <summary>
        /// The token is only parsed, not validated, since the tests just read its claims.
        /// </summary>
        private static JwtSecurityToken Read(JsonNode result) =>
            new JwtSecurityTokenHandler().ReadJwtToken((string)result["Data"]["Token"]);

        [Fact]
        public void LoginTokenCarriesSevenClaimsAndRefreshReissuesThem()
        {
            // Uses the seeded admin account with password 123456.
            var login = api.Post("api/account/login", new { account = "admin", password = "123456", appname = "web", device = "pc" });
            Assert.Equal(1, (int)login["State"]);
            var claims = Read(login).Claims.Where(t => ClaimTypes.Contains(t.Type)).ToDictionary(t => t.Type, t => t.Value);
            Assert.Equal(7, claims.Count);
            Assert.Equal("admin@localhost", claims["mail"]);
            Assert.Equal("web", claims["appname"]);

            // The login token is sent as the caller's token; the refreshed token must carry the
            // same seven claim values.
            var refresh = api.Post("api/account/refresh", new { }, (string)login["Data"]["Token"]);
            Assert.Equal(1, (int)refresh["State"]);
            Assert.Equal(claims, Read(refresh).Claims.Where(t => ClaimTypes.Contains(t.Type)).ToDictionary(t => t.Type, t => t.Value));
        }

        [Fact]
        public void SelfInfoGivesRolesHospitalsAndAgainAdminForNurseRole()
        {
            var admin = api.Login();
            int hospital = NewHospital();
            // The new user gets role ID 3 and the fresh hospital; selfinfo must show role Type 3,
            // that hospital and IsAgainAdmin true, while the admin gets false.
            var (login, _) = Insert(admin, 3, hospital);

            var self = api.Post("api/account/selfinfo", new { }, api.Login(login, "abc123"))["Data"];
            Assert.Equal(3, (int)self["Role"][0]["Type"]);
            Assert.Equal(hospital, (int)self["Hospital"][0]["HosID"]);
            Assert.True((bool)self["IsAgainAdmin"]);
            Assert.False((bool)api.Post("api/account/selfinfo", new { }, admin)["Data"]["IsAgainAdmin"]);
        }

        [Fact]
        public void UserAdminInsertListUpdateDelete()
        {
            var admin = api.Login();
            var (login, inserted) = Insert(admin, 1, 1);
            Assert.Equal(1, (int)inserted["State"]);
            int id = (int)inserted["Data"]["UserID"];
            // Finds the user in the admin's list, or null when absent, which is how the delete is
            // checked below.
            JsonNode Listed() => api.Post("api/account/list", new { }, admin)["Data"].AsArray().SingleOrDefault(t => (int)t["UserID"] == id);
            Assert.Equal(login, (string)Listed()["Login"]);

            int role = 2;
            // Only RealName and Role are sent, so Mail must stay as inserted while the roles are
            // replaced by exactly role 2.
            var updated = api.Post("api/account/update", new { ID = id, RealName = "改名", Role = new[] { role } }, admin);
            Assert.Equal(1, (int)updated["State"]);
            Assert.Equal("改名", (string)Listed()["RealName"]);
            Assert.Equal(role, (int)Listed()["Role"].AsArray().Single());
            Assert.Equal(login + "@localhost", (string)Listed()["Mail"]);

            Assert.Equal(1, (int)api.Post("api/account/delete", new { ID = id }, admin)["State"]);
            Assert.Null(Listed());
            // After the soft delete, login answers 2 just as for an unknown account.
            Assert.Equal(2, (int)api.Post("api/account/login", new { account = login, password = "abc123" })["State"]);
        }

        [Fact]
        public void UpdateSelfKeepsFieldsNotSent()
        {
            var (login, _) = Insert(api.Login(), 1, 1);
            var token = api.Login(login, "abc123");
            var self = api.Post("api/account/updateself", new { RealName = "本人改名" }, token)["Data"];
            Assert.Equal("本人改名", (string)self["RealName"]);
            Assert.Equal(login + "@localhost", (string)self["Mail"]);
            Assert.Equal("内科", (string)self["Department"]);
            // Updating self info leaves the password working.
            Assert.NotNull(api.Login(login, "abc123"));
        }

        [Fact]
        public void PasswordChangeRetiresOldPassword()
        {
            var (login, _) = Insert(api.Login(), 1, 1);
            var token = api.Login(login, "abc123");
            // A wrong old password answers 5 and leaves abc123 valid for the next call.
            Assert.Equal(5, (int)api.Post("api/account/password", new { OldPwd = "wrong", NewPwd = "xyz789" }, token)["State"]);
            Assert.Equal(1, (int)api.Post("api/account/password", new { OldPwd = "abc123", NewPwd = "xyz789" }, token)["State"]);
            Assert.Equal(2, (int)api.Post("api/account/login", new { account = login, password = "abc123" })["State"]);
            Assert.NotNull(api.Login(login, "xyz789"));
        }

        [Fact]
        public void RoleListGivesEnabledRolesOnly()
        {
            int disabled = NewRole(2, 2);
            var ids = api.Post("api/account/rolelist", new { }, api.Login())["Data"].AsArray().Select(t => (int)t["ID"]).ToList();
            // Seeded roles 1, 2 and 3 are listed in that order, and the new role with States 2 is
            // left out.
            Assert.Equal(new[] { 1, 2, 3 }, ids.Where(t => t <= 3));
            Assert.DoesNotContain(disabled, ids);
        }

        [Fact]
        public void DepartmentListsDistinctEmployeeDepartmentsOfHospital()
        {
            int hospital = NewHospital();
            using (var db = TestDb.Context())
            {
                // A fresh hospital with one allot whose employees have duplicate, empty and null
                // departments; only 内科 and 外科 may come back, sorted here so list order does not
                // matter.
                var allot = new per_allot { HospitalId = hospital, Year = 2024, Month = 5, States = 1 };
                db.per_allot.Add(allot);
                db.SaveChanges();
                db.im_employee.AddRange(
                    new im_employee { AllotID = allot.ID, Department = "内科" },
                    new im_employee { AllotID = allot.ID, Department = "内科" },
                    new im_employee { AllotID = allot.ID, Department = "外科" },
                    new im_employee { AllotID = allot.ID, Department = "" },
                    new im_employee { AllotID = allot.ID, Department = null });
                db.SaveChanges();
            }
            var result = api.Post("api/account/department", new { HospitalID = hospital }, api.Login())["Data"].AsArray();
            Assert.Equal(new[] { "内科", "外科" }, result.Select(t => (string)t["Title"]).OrderBy(t => t));
            Assert.All(result, t => Assert.Equal((string)t["Title"], (string)t["Value"]));
        }

        [Fact]
        public void UnknownLoginOrWrongPasswordAnswersUserMissing()
        {
            // An unknown account and a wrong password give the same State and Message.
            foreach (var body in new[] { new { account = "nobody", password = "123456" }, new { account = "admin", password = "bad" } })
            {
                var result = api.Post("api/account/login", body);
                Assert.Equal(2, (int)result["State"]);
                Assert.Equal("用户不存在", (string)result["Message"]);
            }
        }

        [Fact]
        public void UserRuleSetsAnswerParameterError()
        {
            var admin = api.Login();
            // An insert without Mail, an update with only an ID and a delete without an ID each
            // answer 4.
            Assert.Equal(4, (int)api.Post("api/account/insert", new { Login = "nomail", Password = "p", RealName = "无邮箱", Role = new[] { 1 } }, admin)["State"]);
            Assert.Equal(4, (int)api.Post("api/account/update", new { ID = 1 }, admin)["State"]);
            Assert.Equal(4, (int)api.Post("api/account/delete", new { }, admin)["State"]);
        }
    }
}

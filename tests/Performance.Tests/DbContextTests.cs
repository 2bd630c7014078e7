/*
 * Checks the EF context against the test database. It covers the seeded admin login with its role
 * and hospital links, and a round trip: a hospital is inserted in one context, read back in a
 * fresh one and then removed.
 */
using System.Linq;
using Performance.EntityModels;
using Xunit;

namespace Performance.Tests
{
    public class DbContextTests
    {
        [Fact]
        public void SeedAdminUserHasRoleAndHospital()
        {
            using var context = TestDb.Context();
            // Single throws when the seed has zero or several admin logins, so the seed must keep
            // exactly one.
            var admin = context.sys_user.Single(t => t.Login == "admin");
            Assert.Equal("e14fcd72fc01736928c70c08a0328de5", admin.Password);
            Assert.Equal(1, admin.States);
            // The admin must link to role 1 and hospital 1 through the join tables, not only exist
            // as a user row.
            Assert.Contains(context.sys_user_role, t => t.UserID == admin.ID && t.RoleID == 1);
            Assert.Contains(context.sys_user_hospital, t => t.UserID == admin.ID && t.HospitalID == 1);
        }

        [Fact]
        public void HospitalIsWrittenAndReadBack()
        {
            int id;
            // A separate context for each half makes the read-back come from the database, not
            // from the first context's tracked entity.
            using (var context = TestDb.Context())
            {
                var hospital = new sys_hospital { HosName = "测试医院", States = 1 };
                context.sys_hospital.Add(hospital);
                context.SaveChanges();
                id = hospital.ID;
            }
            // SaveChanges fills ID from the database, and an ID above 1 shows the row is new
            // rather than the seeded hospital 1.
            Assert.True(id > 1);
            using (var context = TestDb.Context())
            {
                var hospital = context.sys_hospital.Single(t => t.ID == id);
                Assert.Equal("测试医院", hospital.HosName);
                context.sys_hospital.Remove(hospital);
                context.SaveChanges();
            }
        }
    }
}

/*
 * Exercises the second-allocation endpoints end to end against the shared running host and test
 * database. Seed writes several rows straight into the database: a generated allot, its nursing
 * result, two sheets with one data row each, copies of the template factors, and a user with a
 * chosen role. Each test then logs in through the fixture, calls allotlist to get the department's
 * second-allocation ID, and drives departmentdetail, import, generate and detail with that ID.
 * Database reads after the calls confirm states and per-person fees. Every Seed call without a
 * hospital ID makes a new hospital, so tests never see each other's rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Performance.DtoModels;
using Performance.EntityModels;
using Xunit;

namespace Performance.Tests
{
    /// <summary>
    /// 二次分配（AgainAllotController）：列表、科室详情、生成、明细
    /// </summary>
    [Collection("api")]
    public class AgainAllotTests
    {
        private readonly ApiFixture api;

        /// <summary>
        /// xUnit passes in the one fixture shared by the whole "api" collection, so the host is
        /// started only once for all these tests.
        /// </summary>
        public AgainAllotTests(ApiFixture api) => this.api = api;

        /// <summary>
        /// 新医院的已生成绩效（States 6）：内科护理组实发 900、两张计算表及其数据、系数，和一个种子角色（1 管理员、2 科主任、3 护士长）的内科用户；返回 (allotId, 登录名)
        /// </summary>
        private static (int allotId, int hospitalId, string login) Seed(int roleId, int? hospitalId = null)
        {
            using var db = TestDb.Context();
            // When a hospital ID is passed, only a new user is added to that hospital, so a second
            // role can reach the first user's department rows.
            if (hospitalId == null)
            {
                var hospital = new sys_hospital { HosName = "二次分配测试医院", States = 1 };
                db.sys_hospital.Add(hospital);
                // Each SaveChanges comes before the rows that need the generated ID: hospital
                // before allot, allot before its rows and sheets, and sheets before the im_data
                // rows that reference them.
                db.SaveChanges();
                var allot = new per_allot { HospitalId = hospital.ID, Year = 2024, Month = 4, States = (int)AllotStates.GenerateSucceed };
                db.per_allot.Add(allot);
                db.SaveChanges();
                // The 900 on the UnitType 2 row is the amount the second allocation splits, later
                // seen as Pandect RealGiveFee and DepartmentTotal; its department matches the
                // user's department below.
                db.res_account.Add(new res_account { AllotID = allot.ID, UnitType = 2, AccountingUnit = "内科", Department = "内科", RealGiveFee = 900 });
                var economic = new per_sheet { AllotID = allot.ID, SheetName = "科室经济核算汇总表", SheetType = (int)SheetType.医院核算等级医院 };
                var workload = new per_sheet { AllotID = allot.ID, SheetName = "护理组工作量绩效测算表", SheetType = (int)SheetType.医院核算护理组 };
                db.per_sheet.AddRange(economic, workload);
                db.SaveChanges();
                // The economic row becomes the single Economic item (100) and the workload row the
                // single Workload item in departmentdetail.
                db.im_data.AddRange(
                    new im_data { AllotID = allot.ID, SheetID = economic.ID, UnitType = 2, AccountingUnit = "内科", TypeName = "门诊开单收入(护理组)", CellValue = 100, IsTotal = 0 },
                    new im_data { AllotID = allot.ID, SheetID = workload.ID, UnitType = 2, AccountingUnit = "内科", TypeName = "护理床日", CellValue = 800, IsTotal = 0 });
                // Copies the template factor rows stored under AllotID -1 onto the new allot;
                // ToList runs the query before new rows join the same context.
                db.cof_again.AddRange(db.cof_again.Where(t => t.AllotID == -1).ToList()
                    .Select(t => new cof_again { AllotID = allot.ID, Type = t.Type, TypeName = t.TypeName, Value = t.Value }));
                db.SaveChanges();
                hospitalId = hospital.ID;
            }
            // A 12-hex-digit GUID suffix keeps logins unique across repeated seeds.
            var user = new sys_user { Login = "again" + Guid.NewGuid().ToString("N").Substring(0, 12), Password = "e14fcd72fc01736928c70c08a0328de5", RealName = "张护士长", Mail = "again@localhost", Department = "内科", States = 1 };
            db.sys_user.Add(user);
            db.SaveChanges();
            db.sys_user_role.Add(new sys_user_role { UserID = user.ID, RoleID = roleId });
            db.sys_user_hospital.Add(new sys_user_hospital { UserID = user.ID, HospitalID = hospitalId });
            db.SaveChanges();
            // The allot is found by hospital, so a second-role seed that made no allot still
            // returns the first seed's allot; Single expects exactly one allot per seeded
            // hospital.
            return (db.per_allot.Single(t => t.HospitalId == hospitalId).ID, hospitalId.Value, user.Login);
        }

        /// <summary>
        /// 护士长角色（Type 3）调 allotlist，返回二次绩效ID与令牌
        /// </summary>
        private (int againId, string token) NurseAgainAllot()
        {
            var (_, _, login) = Seed(3);
            var token = api.Login(login);
            // In a fresh hospital allotlist returns exactly one row, so index 0 is the
            // department's second allocation.
            return ((int)api.Post("api/againallot/allotlist", new { }, token)["Data"][0]["ID"], token);
        }

        /// <summary>
        /// 经 api/againallot/import 上传二次分配表并生成
        /// </summary>
        private void Generate(int againId, string token)
        {
            // Import must succeed before generate, which computes from the uploaded sheet.
            Assert.Equal(1, (int)api.Upload("api/againallot/import", "AgainAllotID", againId, "againallot.xlsx", token)["State"]);
            Assert.Equal(1, (int)api.Post("api/againallot/generate", new { AgainAllotID = againId }, token)["State"]);
        }

        [Fact]
        public void AllotListCreatesTheDepartmentsSecondAllots()
        {
            var (allotId, _, login) = Seed(3);
            var result = api.Post("api/againallot/allotlist", new { }, api.Login(login));
            Assert.Equal(1, (int)result["State"]);
            var item = Assert.Single(result["Data"].AsArray());
            Assert.Equal((allotId, 2024, 4), ((int)item["AllotID"], (int)item["Year"], (int)item["Month"]));
            using var db = TestDb.Context();
            var again = db.per_againallot.Single(t => t.ID == (int)item["ID"]);
            // allotlist itself created this per_againallot row, in wait state, for the user's
            // department.
            Assert.Equal(("内科", (int)AgainAllotStatusEnum.wait), (again.Department, again.States.Value));
        }

        [Fact]
        public void AllotListShowsTheDepartmentsRowsToAnotherUserOfIt()
        {
            var (_, hospitalId, nurse) = Seed(3);
            var first = api.Post("api/againallot/allotlist", new { }, api.Login(nurse));
            var (_, _, director) = Seed(2, hospitalId);
            var second = api.Post("api/againallot/allotlist", new { }, api.Login(director));
            // The director receives the same ID the nurse got, so allotlist reuses the
            // department's row instead of adding a second one.
            Assert.Equal((int)first["Data"][0]["ID"], (int)Assert.Single(second["Data"].AsArray())["ID"]);
        }

        [Fact]
        public void DepartmentDetailReturnsTheNursingUnitsResults()
        {
            var (againId, token) = NurseAgainAllot();
            var result = api.Post("api/againallot/departmentdetail", new { AgainAllotID = againId }, token);
            Assert.Equal(1, (int)result["State"]);
            Assert.Equal(900m, (decimal)result["Data"]["Pandect"]["RealGiveFee"]);
            Assert.Equal("护理床日", (string)Assert.Single(result["Data"]["Workload"].AsArray())["ItemName"]);
            Assert.Equal(100m, (decimal)Assert.Single(result["Data"]["Economic"].AsArray())["ItemValue"]);
        }

        [Fact]
        public void GenerateComputesEachPersonsShare()
        {
            var (againId, token) = NurseAgainAllot();
            Generate(againId, token);
            using var db = TestDb.Context();
            Assert.Equal((int)AllotStates.Succeed, db.per_againallot.Single(t => t.ID == againId).States);
            var fees = db.ag_employee.Where(t => t.AgainAllotID == againId).ToDictionary(t => t.Name, t => t.RealGiveFee);
            // These fees come from tests/data/againallot.xlsx; the head nurse's 300 reappears as
            // BossPerfor in the detail test.
            Assert.Equal((300m, 245m, 280m), (fees["张护士长"].Value, fees["李护士"].Value, fees["王护士"].Value));
        }

        [Fact]
        public void DetailReturnsTheSituationAndTheSheet()
        {
            var (againId, token) = NurseAgainAllot();
            Generate(againId, token);
            var result = api.Post("api/againallot/detail", new { AgainAllotID = againId }, token)["Data"];
            Assert.Equal((900m, 300m, 400m), ((decimal)result["AgainSituation"]["DepartmentTotal"], (decimal)result["AgainSituation"]["BossPerfor"], (decimal)result["AgainSituation"]["AllotPerfor"]));
            var rows = result["SheetExport"]["Row"].AsArray();
            Assert.Equal(3, rows.Count);
            // Row index 1 ends with 245, the same amount computed for 李护士.
            Assert.Equal(245m, (decimal)rows[1]["Data"].AsArray().Last()["CellValue"]);
        }

        /// <summary>
        /// tests/data/againallot.xlsx 改动后存到临时目录，返回路径
        /// </summary>
        private static string Variant(Action<ISheet> change)
        {
            // Always reads the unchanged workbook, so each variant carries only its own change.
            var workbook = new XSSFWorkbook(File.OpenRead(Path.Combine(ApiFixture.Root, "tests", "data", "againallot.xlsx")));
            change(workbook.GetSheetAt(0));
            // Upload combines this absolute path with tests/data, and Path.Combine keeps the
            // rooted later argument, so the file is sent from the temp folder.
            var path = Path.Combine(Path.GetTempPath(), $"again_{Guid.NewGuid():N}.xlsx");
            using (var fs = File.Create(path))
                workbook.Write(fs);
            return path;
        }

        [Fact]
        public void GenerateUsesTheFactorRowAndWorksWithoutItOrAHeadNurseRow()
        {
            var (againId, token) = NurseAgainAllot();
            // Hides the class-level Generate: uploads a changed variant and returns the raw
            // generate response for the caller to check.
            JsonNode Generate(Action<ISheet> change)
            {
                Assert.Equal(1, (int)api.Upload("api/againallot/import", "AgainAllotID", againId, Variant(change), token)["State"]);
                return api.Post("api/againallot/generate", new { AgainAllotID = againId }, token);
            }
            using var db = TestDb.Context();
            // AsNoTracking makes every call reread fees, since a tracked query would hand back
            // entities already loaded with values from an earlier generate.
            Dictionary<string, decimal> Fees() => db.ag_employee.AsNoTracking().Where(t => t.AgainAllotID == againId).ToDictionary(t => t.Name, t => t.RealGiveFee.Value);

            // 护理工作量系数 2：李护士 (100×2+20)×1，王护士 (30×2+20)×1.6
            Assert.Equal(1, (int)Generate(s => s.GetRow(3).GetCell(9).SetCellValue(2))["State"]);
            // Scores are ordered by row number, so 李护士's 220 comes before 王护士's 128, which is 80 ×
            // 1.6.
            Assert.Equal(new decimal?[] { 220, 128 }, db.ag_data.Where(t => t.AgainAllotID == againId && t.TypeName == "工作量得分").OrderBy(t => t.RowNumber).Select(t => t.CellValue));

            // 没有系数行：各项不乘系数
            Assert.Equal(1, (int)Generate(s => s.RemoveRow(s.GetRow(3)))["State"]);
            Assert.Equal((245m, 280m), (Fees()["李护士"], Fees()["王护士"]));

            // 没有护士长行：护士长绩效为 0，可分配 900 - 20 - 130
            Assert.Equal(1, (int)Generate(s => s.RemoveRow(s.GetRow(4)))["State"]);
            Assert.Equal((500m, 450m), (Fees()["李护士"], Fees()["王护士"]));
            // detail reflects the most recent generate, the one without a head-nurse row.
            var situation = api.Post("api/againallot/detail", new { AgainAllotID = againId }, token)["Data"]["AgainSituation"];
            Assert.Equal((0m, 750m), ((decimal)situation["BossPerfor"], (decimal)situation["AllotPerfor"]));
        }

        [Fact]
        public void DetailBeforeGenerateIsRefused()
        {
            var (againId, token) = NurseAgainAllot();
            var result = api.Post("api/againallot/detail", new { AgainAllotID = againId }, token);
            Assert.Equal((5, "绩效二次分配尚未生成"), ((int)result["State"], (string)result["Message"]));
        }

        [Fact]
        public void UnknownAgainAllotIdIsRefused()
        {
            var (_, token) = NurseAgainAllot();
            // departmentdetail and import answer with one message for an unknown ID, generate and
            // detail with another.
            Assert.Equal("当前二次绩效ID无效", (string)api.Post("api/againallot/departmentdetail", new { AgainAllotID = int.MaxValue }, token)["Message"]);
            Assert.Equal("当前二次绩效ID无效", (string)api.Upload("api/againallot/import", "AgainAllotID", int.MaxValue, "againallot.xlsx", token)["Message"]);
            Assert.Equal("绩效二次分配不存在", (string)api.Post("api/againallot/generate", new { AgainAllotID = int.MaxValue }, token)["Message"]);
            Assert.Equal("绩效二次分配不存在", (string)api.Post("api/againallot/detail", new { AgainAllotID = int.MaxValue }, token)["Message"]);
        }

        [Fact]
        public void RoleNeitherDirectorNorNurseIsRefused()
        {
            var (_, _, login) = Seed(1);
            var token = api.Login(login);
            // allotlist still answers for the administrator role; the refusal, State 2, comes only
            // at departmentdetail.
            var againId = (int)api.Post("api/againallot/allotlist", new { }, token)["Data"][0]["ID"];
            var result = api.Post("api/againallot/departmentdetail", new { AgainAllotID = againId }, token);
            Assert.Equal((2, "当前用户角色无法识别"), ((int)result["State"], (string)result["Message"]));
        }
    }
}

/*
 * Tests individual service-layer pieces against the shared "api" fixture and a real test database.
 * The pieces are repository deletes and scripted imports, AutoMapper profiles that turn flags and
 * unit-type codes into text and back, enum names and descriptions, text-to-value conversion, login
 * and user insert, and NPOI sheet reading and per-sheet computation. Each test either seeds rows
 * through TestDb.Context and then calls a service from api.Get, or builds an in-memory XSSF sheet
 * and passes it to a reader or computer. Seeded rows use allot IDs or a scratch table that belong
 * to one test only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Dapper;
using Microsoft.EntityFrameworkCore;
using MySqlConnector;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using Performance.Services;
using Xunit;

namespace Performance.Tests
{
    /// <summary>
    /// 各部分的规则：仓储、映射与转换、用户与角色、Excel 读取
    /// </summary>
    [Collection("api")]
    public class PartRulesTests
    {
        /// <summary>
        /// Fixture shared by the "api" collection; every service and repository under test is
        /// resolved from it with Get&lt;T&gt;.
        /// </summary>
        private readonly ApiFixture api;

        public PartRulesTests(ApiFixture api) => this.api = api;

        [Fact]
        public void DeleteDataClearsOnlyTheGivenAllot()
        {
            // Seeding happens in a context that is disposed before the repository runs, and the
            // checks open a fresh one, so only what the repository committed is seen.
            using (var db = TestDb.Context())
            {
                db.im_data.AddRange(new im_data { AllotID = 9101, TypeName = "a" }, new im_data { AllotID = 9102, TypeName = "b" });
                db.res_compute.Add(new res_compute { AllotID = 9101 });
                db.SaveChanges();
            }
            var repository = api.Get<PerforCofdirectorRepository>();
            repository.DeleteData(9101);
            using (var db = TestDb.Context())
            {
                // Both tables must have lost every allot 9101 row, while allot 9102's im_data row
                // must remain.
                Assert.False(db.im_data.Any(t => t.AllotID == 9101) || db.res_compute.Any(t => t.AllotID == 9101));
                Assert.True(db.im_data.Any(t => t.AllotID == 9102));
            }
        }

        [Fact]
        public void ImportDataReplacesTargetRowsInOneTransaction()
        {
            using (var db = TestDb.Context())
            {
                var connection = db.Database.GetDbConnection();
                // Creates the scratch table if needed and resets it to one row for allot 7 and one
                // for allot 8, each with value 1, so every run starts from the same state.
                connection.Execute("create table if not exists import_target(allotid int, value decimal(10,2)); delete from import_target; insert into import_target values (7, 1), (8, 1);");
            }
            var import = new rep_importconfig
            {
                TableName = "import_target",
                ImportScript = "select @allotid allotid, 5 value union all select @allotid, 6",
                DeleteScript = "delete from import_target where allotid = @allotid",
            };
            // allotid feeds the @allotid parameter of both scripts; hospitalid is referenced by
            // neither of them.
            var pairs = new Dictionary<string, object> { { "allotid", 7 }, { "hospitalid", 1 } };
            var repository = api.Get<PerforPerallotRepository>();
            // With allot 7, DeleteScript removes the (7, 1) row and the two rows selected by
            // ImportScript are inserted, giving (7, 5) and (7, 6).
            Assert.True(repository.ImportData(import, pairs));

            // 一行插入失败时删除也回滚
            IEnumerable<object> bad;
            using (var db = TestDb.Context())
                bad = db.Database.GetDbConnection().Query("select 8 allotid, 9 nosuchcolumn").ToList();
            Assert.ThrowsAny<Exception>(() => repository.ImportData(import, new Dictionary<string, object> { { "allotid", 8 } }, bad));

            using (var db = TestDb.Context())
            {
                var rows = db.Database.GetDbConnection().Query<(int, decimal)>("select allotid, value from import_target order by allotid, value").ToList();
                // Allot 7 holds exactly the two scripted values, and allot 8 still holds its
                // original value 1, showing the failed import left no partial change.
                Assert.Equal(new[] { (7, 5m), (7, 6m), (8, 1m) }, rows);
            }
        }

        [Fact]
        public void MapsConvertFlagsUnitTypesAndKeys()
        {
            // The returned service is not used; it is only resolved before the static Mapper calls
            // below.
            api.Get<UserService>();
            // IsMerge maps from bool to int as true → 1 and false → 2, and 2 maps back to false.
            Assert.Equal(1, Mapper.Map<im_header>(new PerHeader { IsMerge = true }).IsMerge);
            Assert.Equal(2, Mapper.Map<im_header>(new PerHeader { IsMerge = false }).IsMerge);
            Assert.False(Mapper.Map<PerHeader>(new im_header { IsMerge = 2 }).IsMerge);

            // Unit types are stored as codes and shown as group names: 1 医生组, 2 护理组, 3 医技组, in
            // both directions for im_data, res_account and im_accountbasic.
            Assert.Equal(2, Mapper.Map<im_data>(new PerData { UnitType = "护理组" }).UnitType);
            Assert.Equal("医技组", Mapper.Map<PerData>(new im_data { UnitType = 3 }).UnitType);
            Assert.Equal("医生组", Mapper.Map<PerDataAccountBaisc>(new res_account { UnitType = 1 }).UnitType);
            Assert.Equal(3, Mapper.Map<res_account>(new PerDataAccountBaisc { UnitType = "医技组" }).UnitType);
            var stored = Mapper.Map<PerDataAccountBaisc>(new im_accountbasic { UnitType = 2 });
            // Round trip through the DTO: code 2 becomes 护理组 and maps back to 2.
            Assert.Equal(("护理组", 2), (stored.UnitType, Mapper.Map<im_accountbasic>(stored).UnitType));

            // The entity's ID maps to UserID or RoleID on the DTOs, and UserID maps back to ID.
            Assert.Equal(5, Mapper.Map<UserIdentity>(new sys_user { ID = 5 }).UserID);
            Assert.Equal(6, Mapper.Map<sys_user>(new UserResponse { UserID = 6 }).ID);
            Assert.Equal(7, Mapper.Map<RoleResponse>(new sys_role { ID = 7 }).RoleID);
        }

        [Fact]
        public void EnumNamesAndDescriptionsMatchWhatTheComputeCompares()
        {
            // 计算代码以 ToString 比较 Sheet 中的 医生组/护理组/医技组
            Assert.Equal("医生组", UnitType.临床.ToString());
            // ToString on these members yields the group text, not the member identifier.
            Assert.Equal("护理组", UnitType.护理.ToString());
            Assert.Equal("医技组", UnitType.医技.ToString());
            // Only the three group members have a value of 3 or less, and GetItems lists them in
            // this order with the same text as ToString.
            Assert.Equal(new[] { "医生组", "护理组", "医技组" }, EnumHelper.GetItems<UnitType>().Where(t => t.Value <= 3).Select(t => t.Name));
            Assert.Equal("归档", AllotStates.Archive.GetDescription());
            // Filling and GenerateSucceed share one description; the check compares them without
            // fixing its text.
            Assert.Equal(EnumHelper.GetDescription(AllotStates.GenerateSucceed), AllotStates.Filling.GetDescription());
            Assert.Equal("收入", SheetType.门诊收入.GetDescription());
        }

        [Fact]
        public void ConvertHelperParsesCellText()
        {
            // To<T> trims surrounding spaces; empty text gives null for a nullable target, and
            // text that does not parse gives the default 0 for a non-nullable one.
            Assert.Equal(12.5m, " 12.5 ".To<decimal?>());
            Assert.Null("".To<decimal?>());
            Assert.Equal(0m, "abc".To<decimal>());
            Assert.Equal(new DateTime(2019, 7, 1), "2019-07-01".To<DateTime?>());
            // TryInt returns the fallback, here 3, when the text is not a number.
            Assert.Equal(3, ConvertHelper.TryInt("x", 3));
        }

        [Fact]
        public void LoginChecksPasswordAndInsertRefusesAnExistingLogin()
        {
            var users = api.Get<UserService>();
            // Only the right password for an existing account yields a result; a wrong password
            // and an unknown account both yield null rather than throwing.
            Assert.NotNull(users.Login(new LoginRequest { Account = "admin", Password = "123456" }));
            Assert.Null(users.Login(new LoginRequest { Account = "admin", Password = "wrong" }));
            Assert.Null(users.Login(new LoginRequest { Account = "nobody", Password = "123456" }));
            // admin already exists, so Insert must throw PerformanceException instead of adding a
            // second user with that login.
            Assert.Throws<PerformanceException>(() => users.Insert(new UserRequest { Login = "admin", Password = "1", RealName = "x", Role = new[] { 1 } }, 1));

            var roles = api.Get<RoleService>().GetUserRole(1);
            // User 1 holds exactly one role, with ID 1.
            Assert.Equal(1, Assert.Single(roles).RoleID);
        }

        [Fact]
        public void SheetReadersTakeTypeFromNameAndRowsFromTheHeader()
        {
            // Row 0 is left uncreated, row 1 holds the headers, row 2 puts factor 10 under 门诊人次,
            // and row 3 is the data row for 内科 with 120.
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("3.1 医生组工作量");
            sheet.CreateRow(1).CreateCell(0).SetCellValue("核算单元");
            sheet.GetRow(1).CreateCell(1).SetCellValue("科室名称");
            sheet.GetRow(1).CreateCell(2).SetCellValue("门诊人次");
            sheet.CreateRow(2).CreateCell(2).SetCellValue(10);
            var row = sheet.CreateRow(3);
            row.CreateCell(0).SetCellValue("内科");
            row.CreateCell(1).SetCellValue("内科");
            row.CreateCell(2).SetCellValue(120);

            var service = api.Get<PerSheetService>();
            // The sheet type comes from the sheet name: 说明 matches nothing, a name with 额外收入 gives
            // OtherIncome, and 3.1 医生组工作量 gives Workload.
            Assert.Equal(SheetType.Unkonwn, service.GetSheetType("说明"));
            Assert.Equal(SheetType.OtherIncome, service.GetSheetType("1.0.1 额外收入"));
            var result = service.Sheet(sheet, false);
            Assert.Equal(SheetType.Workload, result.SheetType);
            // Reading also yields total rows, so the data entry is picked with IsTotal != 1. Its
            // factor 10 comes from row 2, and 医生组 comes from the sheet name because no cell holds
            // a unit type.
            var data = result.PerData.Cast<PerData>().Single(t => t.TypeName == "门诊人次" && t.IsTotal != 1);
            Assert.Equal(("内科", 120m, 10m, "医生组"), (data.AccountingUnit, data.CellValue.Value, data.FactorValue.Value, data.UnitType));
        }

        [Fact]
        public void ExecuteScriptKeepsEachColumnOfARepeatedName()
        {
            // The script returns two columns that share the alias a.
            var cells = api.Get<PerforExtractRepository>().ExecuteScript(new MySqlConnection(TestDb.ConnectionString), "select 1 as a, 2 as a", null);
            // One cell per column comes back, so neither value overwrites the other.
            Assert.Equal(new[] { 1, 2 }, cells.Select(t => Convert.ToInt32(t.Value)));
        }

        /// <summary>
        /// Builds a one-sheet workbook where each array becomes the row at its index. A null array
        /// leaves the row uncreated, a string or double becomes a cell with that value, any bool
        /// creates an empty cell, and null or other values create no cell, so tests can tell a
        /// blank cell from a missing one.
        /// </summary>
        private static ISheet Sheet(params object[][] rows)
        {
            var sheet = new XSSFWorkbook().CreateSheet("表");
            for (int r = 0; r < rows.Length; r++)
                if (rows[r] != null)
                {
                    var row = sheet.CreateRow(r);
                    for (int c = 0; c < rows[r].Length; c++)
                        if (rows[r][c] is string text) row.CreateCell(c).SetCellValue(text);
                        else if (rows[r][c] is double number) row.CreateCell(c).SetCellValue(number);
                        else if (rows[r][c] is bool) row.CreateCell(c);
                }
            return sheet;
        }

        [Fact]
        public void HeaderReaderPlacesEveryHeaderOfUnevenRows()
        {
            var service = api.Get<PerHeaderService>();
            PerSheetPoint Rows(int last) => new PerSheetPoint { HeaderFirstRowNum = 0, HeaderLastRowNum = last };
            string Leaves(ISheet sheet, int last) => string.Join(",", service.GetPerHeaderReverse(sheet, Rows(last)).Select(t => $"{t.CellValue}@{t.PointRow}.{t.PointCell}"));

            // 表头范围里没有写过的行算作空行
            Assert.Equal("p1@2.0,B@0.1", Leaves(Sheet(new object[] { "P", "B" }, null, new object[] { "p1" }), 2));
            // 下一行比上一行短
            Assert.Equal("a1@1.0,B@0.1", Leaves(Sheet(new object[] { "A", "B" }, new object[] { "a1" }), 1));
            // 占两行的父表头，子表头在它下面
            var tall = Sheet(new object[] { "P", null, "Q", true }, new object[] { null, null, "q1", "q2" }, new object[] { "p1", "p2", true, true });
            // Q's children q1 and q2 sit in row 1, so they are its leaves at 1.2 and 1.3. P has
            // nothing in row 1, so its leaves are p1 and p2 in row 2, including p2 under the
            // uncreated cell at column 1.
            Assert.Equal("p1@2.0,p2@2.1,q1@1.2,q2@1.3", Leaves(tall, 2));
        }

        [Fact]
        public void CellReadersTakeNumbersAsTextAndMissingCellsAsEmpty()
        {
            // GetCellStringValue returns a formula cell's evaluated result as text, both for a
            // string result and for the number 3.
            Assert.Equal("甲", NopiSevice.GetCellStringValue(Formula("\"甲\"")));
            Assert.Equal("3", NopiSevice.GetCellStringValue(Formula("1+2")));

            var titles = new[] { "核算单元分类", "核算单元", "人员工号", "医生姓名", "职务分类", "基础绩效系数", "岗位系数", "效率绩效系数", "规模绩效系数", "管理绩效发放系数", "考核得分率", "出勤率", "其他绩效", "医院奖罚", "调节系数" };
            // Row 0 is left uncreated, row 1 holds the titles, and the data row ends after 赵一,
            // leaving the remaining title columns without cells.
            var clinic = Sheet(null, titles, new object[] { "医生组", "内科", 1001d, "赵一" });
            var reader = new PerSheetDataReadClinicEmployee();
            // Headers are parsed with the reader's own Point, so they come from the rows this
            // reader expects.
            var employee = (PerDataClinicEmployee)reader.ReadData(clinic, api.Get<PerHeaderService>().GetPerHeaderReverse(clinic, reader.Point)).Single();
            // The staff number was written as the double 1001 and must come back as the text
            // "1001".
            Assert.Equal(("1001", "赵一"), (employee.PersonnelNumber, employee.DoctorName));

            // The 类型 cell of the data row is never created.
            var special = Sheet(null, new object[] { "类型", "核算单元", "科室", "人次" }, new object[] { null, "内科", "内科", 5d });
            var specialReader = new PerSheetDataReadDeptAccountingSpecial();
            var data = (PerData)specialReader.ReadData(special, api.Get<PerHeaderService>().GetPerHeaderReverse(special, specialReader.Point)).Single();
            // The missing type cell reads as a null UnitType, while the other cells give the unit
            // and the value 5.
            Assert.Equal(("内科", 5m, (string)null), (data.AccountingUnit, data.CellValue.Value, data.UnitType));
        }

        private static ICell Formula(string formula)
        {
            var cell = new XSSFWorkbook().CreateSheet().CreateRow(0).CreateCell(0);
            // The formula is evaluated in place so the cell holds a cached result for
            // GetCellStringValue to read.
            cell.SetCellFormula(formula);
            cell.Sheet.Workbook.GetCreationHelper().CreateFormulaEvaluator().EvaluateFormulaCell(cell);
            return cell;
        }

        [Fact]
        public void AveragesOfAnEmptyUnitTypeAreZero()
        {
            var norm = api.Get<Performance.Services.AllotCompute.BaiscNormService>();
            var averages = norm.ComputeAvg(new List<res_baiscnorm>(),
                new List<im_accountbasic> { new im_accountbasic { UnitType = (int)UnitType.住院, DoctorDirectorNumber = 2 } },
                new List<ComputeResult> { new ComputeResult { UnitType = "医生组", BaiscNormPerforTotal = 300 } });
            // 300 over the 2 directors gives 150. The other two averages have no rows and come out
            // 0 rather than failing on a zero divisor.
            Assert.Equal(new decimal?[] { 150, 0, 0 }, averages.Select(t => t.AvgValue));

            PerSheet Basic(SheetType type, params (string unitType, decimal number, decimal total)[] rows) => new PerSheet("表", "表", type, new List<PerHeader>(),
                rows.Select(t => (IPerData)new PerDataAccountBaisc { UnitType = t.unitType, AccountingUnit = "内科", ManagerNumber = 1, Number = t.number, PerforTotal = t.total }).ToList());
            // Each sheet has one row with ManagerNumber 1 and Number 1, so its total is halved.
            var sheets = new List<PerSheet> { Basic(SheetType.科室工作量统计, ("医生组", 1, 200)), Basic(SheetType.医生工作量统计, ("护理组", 1, 100)) };
            var perPerson = norm.DocterNurseBaiscnorm(new List<res_baiscnorm>(), new List<im_accountbasic>(), sheets);
            // 200 gives 100 and 100 gives 50; the middle average has no rows and is 0.
            Assert.Equal(new decimal?[] { 100, 0, 50 }, perPerson.Select(t => t.AvgValue));
        }

        [Fact]
        public void WorkloadTotalsCountEachItemOnceAfterTheSubtotals()
        {
            // Children 大手术 and 小手术 sit at columns 3 and 4 under 手术; 门诊人次 is at column 2.
            var children = new List<PerHeader> { new PerHeader(2, 3, "大手术", 1, 1, 1, null, 0), new PerHeader(2, 4, "小手术", 1, 1, 1, null, 0) };
            var headers = new List<PerHeader> { new PerHeader(1, 2, "门诊人次", 0, 2, 1, null, 0), new PerHeader(1, 3, "手术", 0, 1, 2, children, 0) };
            PerData Data(string item, decimal value) => new PerData { UnitType = "医生组", AccountingUnit = "内科", TypeName = item, CellValue = value, RowNumber = 3 };
            var sheet = new PerSheet("3.1 医生组工作量", "3.1 医生组工作量", SheetType.Workload, headers,
                new List<IPerData> { Data("门诊人次", 10), Data("大手术", 5), Data("小手术", 2) });
            var compute = new PerSheetDataComputeWorkload();

            var once = compute.OnceCompute(sheet);
            // After OnceCompute, the last child of 手术 is an added subtotal header, because 小手术 is
            // at column 4, not 5.
            var subtotalHead = headers[1].Children.Last();
            var subtotal = once.PerData.Cast<PerData>().Single(t => t.IsTotal == 1);
            // The subtotal of 手术 is 5 + 2 = 7, placed in the new column 5.
            Assert.Equal((7m, 5, 5), (subtotal.CellValue.Value, subtotal.PointCell, subtotalHead.PointCell));

            var (_, totals) = compute.TwiceCompute(once);
            var total = Assert.Single(totals);
            // The total is 10 + 5 + 2 = 17, not 24, so the subtotal is not counted again; it lands
            // in column 6, after the subtotal.
            Assert.Equal((17m, 6), (total.CellValue.Value, total.PointCell));
        }
    }
}

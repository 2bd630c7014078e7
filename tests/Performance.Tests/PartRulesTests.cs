using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Dapper;
using Microsoft.EntityFrameworkCore;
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
        private readonly ApiFixture api;

        public PartRulesTests(ApiFixture api) => this.api = api;

        [Fact]
        public void DeleteDataClearsOnlyTheGivenAllot()
        {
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
                connection.Execute("create table if not exists import_target(allotid int, value decimal(10,2)); delete from import_target; insert into import_target values (7, 1), (8, 1);");
            }
            var import = new rep_importconfig
            {
                TableName = "import_target",
                ImportScript = "select @allotid allotid, 5 value union all select @allotid, 6",
                DeleteScript = "delete from import_target where allotid = @allotid",
            };
            var pairs = new Dictionary<string, object> { { "allotid", 7 }, { "hospitalid", 1 } };
            var repository = api.Get<PerforPerallotRepository>();
            Assert.True(repository.ImportData(import, pairs));

            // 一行插入失败时删除也回滚
            IEnumerable<object> bad;
            using (var db = TestDb.Context())
                bad = db.Database.GetDbConnection().Query("select 8 allotid, 9 nosuchcolumn").ToList();
            Assert.ThrowsAny<Exception>(() => repository.ImportData(import, new Dictionary<string, object> { { "allotid", 8 } }, bad));

            using (var db = TestDb.Context())
            {
                var rows = db.Database.GetDbConnection().Query<(int, decimal)>("select allotid, value from import_target order by allotid, value").ToList();
                Assert.Equal(new[] { (7, 5m), (7, 6m), (8, 1m) }, rows);
            }
        }

        [Fact]
        public void MapsConvertFlagsUnitTypesAndKeys()
        {
            api.Get<UserService>();
            Assert.Equal(1, Mapper.Map<im_header>(new PerHeader { IsMerge = true }).IsMerge);
            Assert.Equal(2, Mapper.Map<im_header>(new PerHeader { IsMerge = false }).IsMerge);
            Assert.False(Mapper.Map<PerHeader>(new im_header { IsMerge = 2 }).IsMerge);

            Assert.Equal(2, Mapper.Map<im_data>(new PerData { UnitType = "护理组" }).UnitType);
            Assert.Equal("医技组", Mapper.Map<PerData>(new im_data { UnitType = 3 }).UnitType);
            Assert.Equal("医生组", Mapper.Map<PerDataAccountBaisc>(new res_account { UnitType = 1 }).UnitType);
            Assert.Equal(3, Mapper.Map<res_account>(new PerDataAccountBaisc { UnitType = "医技组" }).UnitType);

            Assert.Equal(5, Mapper.Map<UserIdentity>(new sys_user { ID = 5 }).UserID);
            Assert.Equal(6, Mapper.Map<sys_user>(new UserResponse { UserID = 6 }).ID);
            Assert.Equal(7, Mapper.Map<RoleResponse>(new sys_role { ID = 7 }).RoleID);
        }

        [Fact]
        public void EnumNamesAndDescriptionsMatchWhatTheComputeCompares()
        {
            // 计算代码以 ToString 比较 Sheet 中的 医生组/护理组/医技组
            Assert.Equal("医生组", UnitType.临床.ToString());
            Assert.Equal("护理组", UnitType.护理.ToString());
            Assert.Equal("医技组", UnitType.医技.ToString());
            Assert.Equal(new[] { "医生组", "护理组", "医技组" }, EnumHelper.GetItems<UnitType>().Where(t => t.Value <= 3).Select(t => t.Name));
            Assert.Equal("归档", AllotStates.Archive.GetDescription());
            Assert.Equal(EnumHelper.GetDescription(AllotStates.GenerateSucceed), AllotStates.Filling.GetDescription());
            Assert.Equal("收入", SheetType.门诊收入.GetDescription());
        }

        [Fact]
        public void ConvertHelperParsesCellText()
        {
            Assert.Equal(12.5m, " 12.5 ".To<decimal?>());
            Assert.Null("".To<decimal?>());
            Assert.Equal(0m, "abc".To<decimal>());
            Assert.Equal(new DateTime(2019, 7, 1), "2019-07-01".To<DateTime?>());
            Assert.Equal(3, ConvertHelper.TryInt("x", 3));
        }

        [Fact]
        public void LoginChecksPasswordAndInsertRefusesAnExistingLogin()
        {
            var users = api.Get<UserService>();
            Assert.NotNull(users.Login(new LoginRequest { Account = "admin", Password = "123456" }));
            Assert.Null(users.Login(new LoginRequest { Account = "admin", Password = "wrong" }));
            Assert.Null(users.Login(new LoginRequest { Account = "nobody", Password = "123456" }));
            Assert.Throws<PerformanceException>(() => users.Insert(new UserRequest { Login = "admin", Password = "1", RealName = "x", Role = new[] { 1 } }, 1));

            var roles = api.Get<RoleService>().GetUserRole(1);
            Assert.Equal(1, Assert.Single(roles).RoleID);
        }

        [Fact]
        public void SheetReadersTakeTypeFromNameAndRowsFromTheHeader()
        {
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
            Assert.Equal(SheetType.Unkonwn, service.GetSheetType("说明"));
            Assert.Equal(SheetType.OtherIncome, service.GetSheetType("1.0.1 额外收入"));
            var result = service.Sheet(sheet, false);
            Assert.Equal(SheetType.Workload, result.SheetType);
            var data = result.PerData.Cast<PerData>().Single(t => t.TypeName == "门诊人次" && t.IsTotal != 1);
            Assert.Equal(("内科", 120m, 10m, "医生组"), (data.AccountingUnit, data.CellValue.Value, data.FactorValue.Value, data.UnitType));
        }
    }
}

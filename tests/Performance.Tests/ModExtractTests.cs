/*
 * Tests the ModExtractController endpoints for extraction setup through the running API.
 * HisApiFixture builds a HIS fee database from a SQL script plus 600 generated fee entries. It
 * hosts the HisApi app on a fixed local URL, so endpoints that need HIS data get it through that
 * app. Each test makes its own hospital, optionally with a HIS config and an ItemSql dictionary
 * row. It then drives the endpoints with a token from its own login and checks State, Message and
 * Data in the JSON replies.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using MySqlConnector;
using Performance.EntityModels;
using Xunit;

namespace Performance.Tests
{
    /// <summary>
    /// 医院端接口替身 stubs/HisApi（127.0.0.1:5101，测试库）和它读的 HIS 库：scripts/his_fee.sql 加 600 个收费项目
    /// </summary>
    public class HisApiFixture : IDisposable
    {
        /// <summary>
        /// The configs NewHospital adds use this as DbName.
        /// </summary>
        public const string HisDb = "his_mod_test";
        private readonly WebApplication app;

        public HisApiFixture()
        {
            var server = new MySqlConnectionStringBuilder(TestDb.ConnectionString) { Database = "", Pooling = false };
            using (var connection = new MySqlConnection(server.ConnectionString))
            {
                connection.Open();
                // The recursive CTE adds codes G0001 to G0600, named 材料0001 to 材料0600, all of fee
                // type 材料费. This pushes the source list past one page of 500, and the tests expect
                // 609 names in all.
                new MySqlCommand($"DROP DATABASE IF EXISTS {HisDb}; CREATE DATABASE {HisDb} CHARACTER SET utf8mb4; USE {HisDb}; "
                    + File.ReadAllText(Path.Combine(ApiFixture.Root, "scripts", "his_fee.sql"))
                    + "INSERT INTO dic_fee (code, charge_name, fee_type) WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 600) "
                    + "SELECT CONCAT('G', LPAD(i, 4, '0')), CONCAT('材料', LPAD(i, 4, '0')), '材料费' FROM n;", connection).ExecuteNonQuery();
            }
            // Built in process, with the performance connection string passed as a command-line
            // override; waiting on StartAsync makes the host listen before any test runs.
            app = HisApi.Program.Build(new[] { "--urls", "http://127.0.0.1:5101", "--ConnectionStrings:PerformanceConnectionString", TestDb.ConnectionString });
            app.StartAsync().Wait();
        }

        public void Dispose() => app.StopAsync().Wait();
    }

    /// <summary>
    /// 抽取设置（ModExtractController）：模板、配置项（默认项经医院端替身）、特殊科室、方案、类型、数据地址、收费项目来源
    /// </summary>
    [Collection("api")]
    public class ModExtractTests : IClassFixture<HisApiFixture>
    {
        private readonly ApiFixture api;
        private readonly string token;

        public ModExtractTests(ApiFixture api, HisApiFixture his)
        {
            this.api = api;
            // xUnit creates a new instance per test, so every test logs in once and reuses the
            // token.
            token = api.Login();
        }

        /// <summary>
        /// Every action is a POST under api/modextract carrying the token.
        /// </summary>
        private JsonNode Post(string action, object body) => api.Post("api/modextract/" + action, body, token);

        /// <summary>
        /// 新医院；withHis 时加 HIS 地址（DataBaseType 2）和 itemsql 字典行
        /// </summary>
        private static (int hospitalId, int configId) NewHospital(bool withHis = true)
        {
            using var db = TestDb.Context();
            var hospital = new sys_hospital { HosName = "抽取设置测试医院", States = 1 };
            db.sys_hospital.Add(hospital);
            db.SaveChanges();
            if (!withHis)
                return (hospital.ID, 0);
            var config = new sys_hospitalconfig { HospitalId = hospital.ID, DbSource = "127.0.0.1", DbName = HisApiFixture.HisDb, DbUser = "perf", DbPassword = "perf", DataBaseType = 2 };
            db.sys_hospitalconfig.Add(config);
            db.SaveChanges();
            // The query selects the distinct fee_type values, which the items test expects as the
            // default items. The Type is stored with spaces around it, and items must still be
            // seeded.
            db.mod_dic.Add(new mod_dic { HospitalId = hospital.ID, Type = " ItemSql ", Content = "select distinct fee_type from dic_fee order by fee_type", ConfigId = config.Id });
            db.SaveChanges();
            return (hospital.ID, config.Id);
        }

        /// <summary>
        /// Finds a module by its full numbered name; the modules call seeds defaults on a
        /// hospital's first call.
        /// </summary>
        private int ModuleId(int hospitalId, string name) =>
            (int)Post("modules", new { HospitalId = hospitalId })["Data"].AsArray().Single(t => (string)t["ModuleName"] == name)["Id"];

        [Fact]
        public void ModulesSeedDefaultsOnceAndModuleCrudWorks()
        {
            var (hospitalId, configId) = NewHospital();
            var modules = Post("modules", new { HospitalId = hospitalId })["Data"].AsArray();
            // The first call seeds 8 read-only default modules; the second call still returns 8,
            // so seeding happens once.
            Assert.Equal(8, modules.Count);
            Assert.Equal("1.0.1 额外收入", (string)modules[0]["ModuleName"]);
            Assert.All(modules, t => Assert.Equal(1, (int)t["ReadOnly"]));
            Assert.Equal(8, Post("modules", new { HospitalId = hospitalId })["Data"].AsArray().Count);

            // Sent without a number, the name comes back as 1.3.1, and 急诊执行收入 becomes 1.3.2 in the
            // same group; user modules are not read-only.
            var added = Post("addmodule", new { HospitalId = hospitalId, ModuleName = "急诊开单收入", SheetType = 3, Description = "急诊", ExtractId = 5 });
            Assert.Equal(1, (int)added["State"]);
            Assert.Equal("1.3.1 急诊开单收入", (string)added["Data"]["ModuleName"]);
            Assert.Equal(0, (int)added["Data"]["ReadOnly"]);
            Assert.Equal("1.3.2 急诊执行收入", (string)Post("addmodule", new { HospitalId = hospitalId, ModuleName = "急诊执行收入", SheetType = 3 })["Data"]["ModuleName"]);

            var id = (int)added["Data"]["Id"];
            // Description is not sent and comes back null, so the edit overwrites it; the name is
            // kept as given, numbering included.
            var edited = Post("editmodule", new { ModuleId = id, ModuleName = "1.3.1 急诊开单收入(夜间)", SheetType = 3, ConfigId = configId });
            Assert.Equal(1, (int)edited["State"]);
            Assert.Equal("1.3.1 急诊开单收入(夜间)", (string)edited["Data"]["ModuleName"]);
            Assert.Null(edited["Data"]["Description"]);
            Assert.Equal(configId, (int)edited["Data"]["ConfigId"]);

            // The module gets an item before deletion; afterwards both the module and its items
            // are gone.
            Post("additem", new { ModuleId = id, Items = new[] { new { ItemName = "留观费" } } });
            Assert.Equal(1, (int)Post("deletemodule", new { ModuleId = id })["State"]);
            using var db = TestDb.Context();
            Assert.False(db.mod_module.Any(t => t.Id == id));
            Assert.False(db.mod_item.Any(t => t.ModuleId == id));
        }

        [Fact]
        public void AddAndEditModuleRefuseWrongTypeNameOrDuplicate()
        {
            var (hospitalId, _) = NewHospital(false);
            Post("modules", new { HospitalId = hospitalId });
            // addmodule accepts SheetType 3 only. 急诊收入 is refused on its name, and 门诊开单收入 as a
            // duplicate of a seeded module.
            Assert.Equal("模块类型错误，只支持收入模板配置", (string)Post("addmodule", new { HospitalId = hospitalId, ModuleName = "急诊开单收入", SheetType = 5 })["Message"]);
            Assert.Equal("模块名称规则错误", (string)Post("addmodule", new { HospitalId = hospitalId, ModuleName = "急诊收入", SheetType = 3 })["Message"]);
            Assert.Equal("绩效模板已存在！", (string)Post("addmodule", new { HospitalId = hospitalId, ModuleName = "门诊开单收入", SheetType = 3 })["Message"]);
            var edit = Post("editmodule", new { ModuleId = ModuleId(hospitalId, "1.1.1 门诊开单收入"), ModuleName = "1.1.2 门诊执行收入", SheetType = 3 });
            // Renaming onto an existing module answers State 5 with the duplicate message.
            Assert.Equal(5, (int)edit["State"]);
            Assert.Equal("绩效模板已存在！", (string)edit["Message"]);
        }

        [Fact]
        public void ItemsSeedsDefaultsThroughStandInOnceAndItemCrudWorks()
        {
            var (hospitalId, _) = NewHospital();
            var moduleId = ModuleId(hospitalId, "1.1.1 门诊开单收入");
            var items = Post("items", new { ModuleId = moduleId })["Data"].AsArray();
            // The defaults are the distinct fee_type values of the HIS database, fetched through
            // HisApi with the ItemSql query; order is ignored.
            Assert.Equal(new[] { "其他费", "化验费", "床位费", "手术费", "挂号费", "材料费", "检查费", "治疗费" }.OrderBy(t => t),
                items.Select(t => (string)t["ItemName"]).OrderBy(t => t));
            Assert.All(items, t => Assert.Equal(1, (int)t["ReadOnly"]));
            Assert.Equal(8, Post("items", new { ModuleId = moduleId })["Data"].AsArray().Count);

            // The ModuleId and ReadOnly sent in the item are overridden: the item belongs to the
            // request's module and is editable.
            var added = Post("additem", new { ModuleId = moduleId, Items = new[] { new { ItemName = "留观费", FactorValue1 = 1.2m, ModuleId = 999999, ReadOnly = 1 } } });
            Assert.Equal(1, (int)added["State"]);
            var item = added["Data"][0];
            Assert.Equal(moduleId, (int)item["ModuleId"]);
            Assert.Equal(0, (int)item["ReadOnly"]);
            var itemId = (int)item["Id"];

            // edititem returns the edited item as a single object, not an array.
            var edited = Post("edititem", new { Items = new[] { new { Id = itemId, ItemName = "留观费(夜间)", FactorValue1 = 2m, SelectionRange = "F001,F002" } } });
            Assert.Equal("留观费(夜间)", (string)edited["Data"]["ItemName"]);
            Assert.Equal(2m, (decimal)edited["Data"]["FactorValue1"]);
            Assert.Equal("F001,F002", (string)edited["Data"]["SelectionRange"]);
            // 8 seeded items plus the added one.
            Assert.Equal(9, Post("items", new { ModuleId = moduleId })["Data"].AsArray().Count);

            Assert.Equal(1, (int)Post("deleteitem", new { ItemId = itemId })["State"]);
            // Deleting the same id again answers that the item does not exist.
            Assert.Equal("Item项不存在！", (string)Post("deleteitem", new { ItemId = itemId })["Message"]);
            Assert.Equal(8, Post("items", new { ModuleId = moduleId })["Data"].AsArray().Count);
        }

        [Fact]
        public void ItemsSeedsNothingForNonIncomeModuleOrHospitalWithoutItemSql()
        {
            var (hospitalId, _) = NewHospital();
            // The 2.1 cost module is not an income module, so nothing is seeded and Data is null.
            Assert.Null(Post("items", new { ModuleId = ModuleId(hospitalId, "2.1 成本支出统计表") })["Data"]);
            var (bare, _) = NewHospital(false);
            var moduleId = ModuleId(bare, "1.1.1 门诊开单收入");
            Assert.Null(Post("items", new { ModuleId = moduleId })["Data"]);
            using var db = TestDb.Context();
            // With no ItemSql, nothing is seeded and the module's IsGenerated stays 0.
            Assert.Equal(0, db.mod_module.Single(t => t.Id == moduleId).IsGenerated);
        }

        [Fact]
        public void SpecialCrudWorksAndDeletingSheetType8ModuleRemovesSpecials()
        {
            var (hospitalId, _) = NewHospital(false);
            // The HospitalId inside an item is ignored in favor of the request's; the second item
            // has no factors at all.
            var added = Post("addspecial", new
            {
                HospitalId = hospitalId,
                Items = new object[] { new { Department = "ICU", Target = "床位使用数", TargetFactor = 1.5m, HospitalId = 999999 }, new { Department = "急诊科", Target = "抢救人次" } }
            });
            Assert.Equal(1, (int)added["State"]);
            Assert.All(added["Data"].AsArray(), t => Assert.Equal(hospitalId, (int)t["HospitalId"]));
            var icu = (int)added["Data"][0]["Id"];

            var edited = Post("editspecial", new { Items = new[] { new { Id = icu, Target = "抢救成功率", AdjustFactor = 0.9m } } });
            Assert.Equal("ICU", (string)edited["Data"]["Department"]);
            Assert.Equal("抢救成功率", (string)edited["Data"]["Target"]);
            // TargetFactor is not sent in the edit and comes back null, while Department, also not
            // sent, keeps its value.
            Assert.Null(edited["Data"]["TargetFactor"]);

            Assert.Equal(1, (int)Post("deletespecial", new { SpecialId = (int)added["Data"][1]["Id"] })["State"]);
            var specials = Post("specials", new { HospitalId = hospitalId })["Data"].AsArray();
            Assert.Equal(icu, (int)specials.Single()["Id"]);

            var moduleId = ModuleId(hospitalId, "1.0.1 额外收入");
            // After 1.0.1 is switched to SheetType 8 and deleted, none of the hospital's specials
            // remain.
            Post("editmodule", new { ModuleId = moduleId, SheetType = 8 });
            Post("deletemodule", new { ModuleId = moduleId });
            Assert.Null(Post("specials", new { HospitalId = hospitalId })["Data"]);
        }

        [Fact]
        public void SchemeTypePerforTypeAndConfigList()
        {
            var (hospitalId, configId) = NewHospital();
            using (var db = TestDb.Context())
            {
                // A hospital scheme with a description, one with no hospital, one disabled with
                // IsEnable 2, and one with ExecuteType 3.
                db.mod_extract.AddRange(
                    new mod_extract { HospitalId = hospitalId, EName = "门诊收入", Description = "按科室", ExecuteType = 1, IsEnable = 1 },
                    new mod_extract { HospitalId = null, EName = "通用工作量", ExecuteType = 2, IsEnable = 1 },
                    new mod_extract { HospitalId = hospitalId, EName = "停用方案", ExecuteType = 1, IsEnable = 2 },
                    new mod_extract { HospitalId = hospitalId, EName = "支出", ExecuteType = 3, IsEnable = 1 });
                db.SaveChanges();
            }
            var scheme = Post("scheme", new { HospitalId = hospitalId, ExecuteType = new[] { 1, 2 } })["Data"].AsArray();
            // Expected: the hospital-less scheme first, the description in brackets after the
            // name, and the disabled and type 3 schemes left out.
            Assert.Equal(new[] { "通用工作量", "门诊收入(按科室)" }, scheme.Select(t => (string)t["Title"]));

            // The type list holds the sheet type values 3, 4, 5, 7 and 8, as strings.
            Assert.Equal(new[] { "3", "4", "5", "7", "8" }, Post("type", new { })["Data"].AsArray().Select(t => (string)t["Value"]));
            var perforTypes = Post("perfortype", new { })["Data"].AsArray();
            Assert.Equal("临床科室主任人均绩效", (string)perforTypes[0]["Title"]);
            Assert.All(perforTypes, t => Assert.Equal((string)t["Title"], (string)t["Value"]));

            var config = Post("config", new { HospitalId = hospitalId })["Data"].AsArray().Single();
            Assert.Equal(configId, (int)config["Id"]);
            Assert.Equal(HisApiFixture.HisDb, (string)config["DbName"]);
        }

        [Fact]
        public void SourcePagesDistinctHisFeeNamesThroughStandIn()
        {
            var (hospitalId, _) = NewHospital();
            // PageNum 0 comes back as 1 and PageSize 20 as 500; Total counts all 609 names.
            var first = Post("source", new { HospitalId = hospitalId, PageNum = 0, PageSize = 20 })["Data"];
            Assert.Equal(609, (int)first["Total"]);
            Assert.Equal(1, (int)first["PageNum"]);
            Assert.Equal(500, (int)first["PageSize"]);
            // Page 2 at size 500 holds the other 109, and the two pages give 609 distinct,
            // non-empty titles, each with its code as Value.
            var second = Post("source", new { HospitalId = hospitalId, PageNum = 2, PageSize = 0 })["Data"];
            Assert.Equal(2, (int)second["PageNum"]);
            var fees = first["Data"].AsArray().Concat(second["Data"].AsArray()).ToList();
            Assert.Equal(609, fees.Select(t => (string)t["Title"]).Distinct().Count());
            Assert.Contains(fees, t => (string)t["Title"] == "血常规" && (string)t["Value"] == "F010");
            Assert.DoesNotContain(fees, t => string.IsNullOrEmpty((string)t["Title"]));

            // A PageSize of 600 is kept, so page 2 holds the last 9 of 609.
            var large = Post("source", new { HospitalId = hospitalId, PageNum = 2, PageSize = 600 })["Data"];
            Assert.Equal(600, (int)large["PageSize"]);
            Assert.Equal(9, large["Data"].AsArray().Count);

            // A hospital without a HIS config gives Total 0 and null Data.
            var none = Post("source", new { HospitalId = NewHospital(false).hospitalId, PageNum = 1 })["Data"];
            Assert.Equal(0, (int)none["Total"]);
            Assert.Null(none["Data"]);
        }

        [Fact]
        public void MissingIdsOrItemsAnswerParameterError()
        {
            var item = new[] { new { ItemName = "x" } };
            // Each body lacks a required id or has an empty Items list; every action must answer
            // State 4, and the action name is the failure message.
            foreach (var (action, body) in new (string, object)[]
            {
                ("scheme", new { ExecuteType = new[] { 1 } }), ("scheme", new { HospitalId = 1 }), ("source", new { }), ("config", new { }),
                ("modules", new { }), ("addmodule", new { ModuleName = "急诊开单收入", SheetType = 3 }),
                ("editmodule", new { ModuleName = "x" }), ("deletemodule", new { }),
                ("additem", new { Items = item }), ("additem", new { ModuleId = 1, Items = new object[0] }), ("edititem", new { Items = new object[0] }),
                ("deleteitem", new { }), ("addspecial", new { Items = item }), ("addspecial", new { HospitalId = 1 }),
                ("editspecial", new { }), ("deletespecial", new { }),
            })
                Assert.True(4 == (int)Post(action, body)["State"], action);
        }
    }
}

/*
 * Runs the three HIS extraction services end to end against a real MySQL database and a mail sink.
 * ExtractFixture builds the HIS database from a SQL script once per test class and starts a Python
 * SMTP sink that writes each message into a temp folder; Mail reads back the latest message for an
 * address. Each test creates its own hospital with NewHospital, plus Modules for the
 * template-driven services, and resolves the service from the API host's scope. It then runs an
 * extraction and checks the saved workbook cells, the hos_personfee rows, the mail and the cleared
 * IsExtracting flag. Because every hospital is new, tests share both databases without clearing
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using MySqlConnector;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Services;
using Xunit;

namespace Performance.Tests
{
    /// <summary>
    /// HIS 替身库（scripts/his.sql，库 his_extract_test）和 SMTP 替身（stubs/smtp_sink.py，127.0.0.1:2525，每封邮件存为 .eml）
    /// </summary>
    public class ExtractFixture : IDisposable
    {
        /// <summary>
        /// The hospital configs use this as DbName, so the extraction and import scripts run
        /// against the database this fixture builds.
        /// </summary>
        public const string HisDb = "his_extract_test";
        /// <summary>
        /// A fresh folder per fixture keeps earlier mail out of Mail's search; Dispose deletes it.
        /// </summary>
        private readonly string mailDir = Path.Combine(Path.GetTempPath(), "perf_mail_" + Guid.NewGuid().ToString("N"));
        private readonly Process sink;

        public ExtractFixture()
        {
            // Database is emptied so the connection opens at server level, because the batch below
            // drops and recreates the target database; pooling is off so disposing really closes
            // the connection.
            var server = new MySqlConnectionStringBuilder(TestDb.ConnectionString) { Database = "", Pooling = false };
            using (var connection = new MySqlConnection(server.ConnectionString))
            {
                connection.Open();
                // One batch drops, recreates and selects the database and then runs the script
                // text, so every fixture starts from the same fee data and the script needs no USE
                // of its own.
                new MySqlCommand($"DROP DATABASE IF EXISTS {HisDb}; CREATE DATABASE {HisDb} CHARACTER SET utf8mb4; USE {HisDb}; "
                    + File.ReadAllText(Path.Combine(ApiFixture.Root, "scripts", "his.sql")), connection).ExecuteNonQuery();
            }
            // The sink gets the mail folder and port as arguments and runs from the repository
            // root so its relative script path resolves; stdout is redirected so the ready line
            // can be read.
            sink = Process.Start(new ProcessStartInfo("python3", $"stubs/smtp_sink.py {mailDir} 2525")
            {
                WorkingDirectory = ApiFixture.Root,
                RedirectStandardOutput = true
            });
            // Blocks until the sink prints its first line, so no test sends mail before the sink
            // listens; any other first line fails the whole fixture.
            Assert.Equal("smtp sink listening", sink.StandardOutput.ReadLine());
        }

        /// <summary>
        /// 发给 to 的最后一封邮件
        /// </summary>
        public MimeMessage Mail(string to) => Directory.GetFiles(mailDir, "*.eml").OrderBy(f => f).Select(f => MimeMessage.Load(f))
            .Last(m => m.To.Mailboxes.Any(t => t.Address == to));

        public void Dispose()
        {
            // The process is killed and awaited before the folder is removed recursively, so the
            // sink is no longer writing files into it.
            sink.Kill();
            sink.WaitForExit();
            Directory.Delete(mailDir, true);
        }
    }

    /// <summary>
    /// HIS 抽取（ExtractService、NewExtractService、DFExtractService）：按程序的服务取出，写工作簿、导入 hos_personfee、发邮件
    /// </summary>
    [Collection("api")]
    public class ExtractServiceTests : IClassFixture<ExtractFixture>
    {
        /// <summary>
        /// Sheet and module name of outpatient billing income; most workbook assertions read this
        /// sheet.
        /// </summary>
        private const string Income = "1.1.1 门诊开单收入";
        private readonly ApiFixture api;
        private readonly ExtractFixture his;

        public ExtractServiceTests(ApiFixture api, ExtractFixture his)
        {
            this.api = api;
            this.his = his;
        }

        /// <summary>
        /// An address unique to each hospital lets every test find its own mail, although all tests
        /// share one sink folder.
        /// </summary>
        private static string Mail(sys_hospital hospital) => $"extract{hospital.ID}@localhost";

        private static string Template(string name) => Path.Combine(AppContext.BaseDirectory, "Template", name);

        /// <summary>
        /// 新医院、HIS 地址、2024 年 3 月的绩效和 HIS 导入脚本（rep_importconfig → hos_personfee）；withConfig 为假时只有医院和绩效
        /// </summary>
        private static (sys_hospital, sys_hospitalconfig, per_allot) NewHospital(string timeRange, bool withConfig = true)
        {
            using var db = TestDb.Context();
            var hospital = new sys_hospital { HosName = "抽取测试医院", States = 1 };
            db.sys_hospital.Add(hospital);
            db.SaveChanges();
            // IsExtracting starts at 1 so tests can assert that the service sets it back to null,
            // on success and on failure.
            var allot = new per_allot { HospitalId = hospital.ID, Year = 2024, Month = 3, States = 0, IsExtracting = 1 };
            db.per_allot.Add(allot);
            // Without a config the hospital has no HIS address, the case the failure tests need;
            // the allot is still saved.
            if (!withConfig)
            {
                db.SaveChanges();
                return (hospital, null, allot);
            }
            // DataBaseType 2 pointing at the fixture's HIS database.
            var config = new sys_hospitalconfig { HospitalId = hospital.ID, DbSource = "127.0.0.1", DbName = ExtractFixture.HisDb, DbUser = "perf", DbPassword = "perf", DataBaseType = 2 };
            db.sys_hospitalconfig.Add(config);
            db.SaveChanges();
            // The import aggregates his_fee per department and category for @year and @month, with
            // PersonTime as the fee count. The tests use TimeRange 1 for the allot's own month and
            // 3 for the month before, and "1,3" for both. DeleteScript targets the same hospital,
            // year and month as the import.
            db.rep_importconfig.Add(new rep_importconfig
            {
                TableName = "hos_personfee", ConfigId = config.Id, ScriptType = 1, TimeRange = timeRange, IsEnable = 1,
                ImportScript = "select @hospitalid as HospitalId, @year as Year, @month as Month, 'HIS' as Source, dept as DeptName, category as Category, "
                    + "count(*) as PersonTime, sum(value) as Fee from his_fee where year(fee_date) = @year and month(fee_date) = @month group by dept, category",
                DeleteScript = "delete from hos_personfee where HospitalId = @hospitalid and Year = @year and Month = @month"
            });
            db.SaveChanges();
            return (hospital, config, allot);
        }

        /// <summary>
        /// 模块、项目、特殊科室与抽取脚本：1.1.1 按科室和类别整体抽取，其余按项目（ExecuteType 2）
        /// </summary>
        private static void Modules(sys_hospital hospital, sys_hospitalconfig config)
        {
            using var db = TestDb.Context();
            // Saves each extract at once because callers need its generated Id to link modules,
            // items and specials.
            mod_extract Extract(int type, string sql)
            {
                var extract = new mod_extract { HospitalId = hospital.ID, EName = "抽取", ExecuteType = type, IsEnable = 1, ExecuteScript = sql };
                db.mod_extract.Add(extract);
                db.SaveChanges();
                return extract;
            }
            // A half-open range, from @beginTime up to but not including @endTime, so a fee on the
            // first day of the next month stays out.
            const string month = "fee_date >= @beginTime and fee_date < @endTime";
            // The ExecuteType 1 script returns department, category and value rows that fill a
            // whole module; the two ExecuteType 2 scripts return one value per department for a
            // single item.
            var byCategory = Extract(1, $"select dept as Department, category as Category, sum(value) as Value from his_fee where {month} group by dept, category order by dept, category");
            var surgeryFee = Extract(2, $"select dept as Department, sum(value) as Value from his_fee where category = '手术费' and {month} group by dept");
            var surgeries = Extract(2, $"select dept as Department, count(*) as Value from his_fee where category = '手术费' and {month} group by dept");
            // Module name to SheetType: 3 for the two income modules, 4 and 5 for the modules one
            // test deletes again, and 7 for the workload sheet.
            var modules = new[] { ("1.0.1 额外收入", 4), (Income, 3), ("1.1.2 门诊执行收入", 3), ("2.1 成本支出统计表", 5), ("3.1 医生组工作量绩效测算表", 7) }
                .ToDictionary(t => t.Item1, t => new mod_module { HospitalId = hospital.ID, ModuleName = t.Item1, SheetType = t.Item2, ConfigId = config.Id });
            // Only 1.1.1 gets a module-level extract; its items carry factors and no extract, so
            // their values come from the category rows.
            modules[Income].ExtractId = byCategory.Id;
            db.mod_module.AddRange(modules.Values);
            // Saved before the items are added, because mod_item rows need the module Ids.
            db.SaveChanges();
            // 挂号费's three factors show up in the income sheet's header rows. The NewExtractService
            // test expects FactorValue2 0.3 in row index 1 (护理组), FactorValue1 0.5 in row 2 (医生组)
            // and FactorValue3 0.2 in row 3 (医技组).
            db.mod_item.AddRange(
                new mod_item { ModuleId = modules[Income].Id, ItemName = "挂号费", FactorValue1 = 0.5m, FactorValue2 = 0.3m, FactorValue3 = 0.2m },
                new mod_item { ModuleId = modules[Income].Id, ItemName = "检查费", FactorValue1 = 0.4m },
                new mod_item { ModuleId = modules["1.0.1 额外收入"].Id, ItemName = "手术收入", ExtractId = surgeryFee.Id, ConfigId = config.Id },
                new mod_item { ModuleId = modules["2.1 成本支出统计表"].Id, ItemName = "材料支出", FactorValue1 = 1 },
                new mod_item { ModuleId = modules["3.1 医生组工作量绩效测算表"].Id, ItemName = "手术台次", FactorValue1 = 2, ExtractId = surgeries.Id, ConfigId = config.Id });
            // One special department whose count comes from the surgeries script; the 4.2 sheet
            // assertions read back its target, factor 10 and adjust factor 1.
            db.mod_special.Add(new mod_special { HospitalId = hospital.ID, Department = "外科", Target = "手术台次", TargetFactor = 10, AdjustFactor = 1, ExtractId = surgeries.Id, ConfigId = config.Id });
            db.SaveChanges();
        }

        /// <summary>
        /// 一行的前 cells 个单元格，以 | 连接
        /// </summary>
        private static string Row(ISheet sheet, int row, int cells) =>
            string.Join("|", Enumerable.Range(0, cells).Select(c => sheet.GetRow(row)?.GetCell(c)?.ToString() ?? ""));

        /// <summary>
        /// Returns the hospital's rows in a fixed order of month, department and category, as text,
        /// so whole arrays can be compared. AsEnumerable moves the formatting out of the SQL query,
        /// and 0.## drops trailing zeros: 150.50 becomes 150.5 and 90.00 becomes 90.
        /// </summary>
        private static string[] Fees(int hospitalId)
        {
            using var db = TestDb.Context();
            return db.hos_personfee.Where(t => t.HospitalId == hospitalId).OrderBy(t => t.Month).ThenBy(t => t.DeptName).ThenBy(t => t.Category).AsEnumerable()
                .Select(t => $"{t.Year}-{t.Month} {t.DeptName} {t.Category} {t.PersonTime} {t.Fee:0.##}").ToArray();
        }

        /// <summary>
        /// Reads through a fresh context so the assertion sees what the service wrote, not the
        /// instance NewHospital created.
        /// </summary>
        private static per_allot Allot(int id)
        {
            using var db = TestDb.Context();
            return db.per_allot.Single(t => t.ID == id);
        }

        /// <summary>
        /// Passes when the subject is the hospital name plus subject and exactly one attachment
        /// carries the saved file's name. The attachment's income sheet must also match the saved
        /// workbook on row index 5, the first data row under the headers, so the mail holds that
        /// workbook.
        /// </summary>
        private void AssertMail(sys_hospital hospital, string subject, string savedPath)
        {
            var mail = his.Mail(Mail(hospital));
            Assert.Equal(hospital.HosName + subject, mail.Subject);
            var attachment = (MimePart)mail.Attachments.Single();
            Assert.Equal(Path.GetFileName(savedPath), attachment.FileName);
            using var content = new MemoryStream();
            // DecodeTo undoes the transfer encoding; Position goes back to 0 so NPOI reads the
            // workbook from the start.
            attachment.Content.DecodeTo(content);
            content.Position = 0;
            Assert.Equal(Row(new XSSFWorkbook(savedPath).GetSheet(Income), 5, 6), Row(new XSSFWorkbook(content).GetSheet(Income), 5, 6));
        }

        [Fact]
        public void ExtractService_FirstExtraction_FillsTheUploadedWorkbook_ImportsHis_AndMails()
        {
            // TimeRange 1, so only the allot's own month is imported.
            var (hospital, _, allot) = NewHospital("1");
            var first = Path.Combine(Path.GetTempPath(), $"first{hospital.ID}.xlsx");
            // Copies the sample allot workbook and writes 挂号费 into column E of header row index 4,
            // giving the service a column to fill. The copy is registered as per_first, which
            // makes this a first extraction.
            var workbook = new XSSFWorkbook(Path.Combine(ApiFixture.Root, "tests", "data", "allot.xlsx"));
            workbook.GetSheet(Income).GetRow(4).CreateCell(4).SetCellValue("挂号费");
            using (var fs = File.Create(first))
                workbook.Write(fs);
            using (var db = TestDb.Context())
            {
                db.per_first.Add(new per_first { HospitalId = hospital.ID, Path = first, CreateDate = DateTime.Now });
                // The query's 挂号费 result column carries the same name as the header written above;
                // the assertions expect its values in column E.
                db.sys_extract.Add(new sys_extract
                {
                    HospitalId = hospital.ID, SheetName = "门诊开单", IsEnable = 1,
                    ExecuteScript = "select dept as 科室名称, sum(value) as 挂号费 from his_fee where category = '挂号费' and fee_date between @beginTime and @endTime group by dept order by dept"
                });
                db.SaveChanges();
            }
            var service = api.Scope().GetRequiredService<ExtractService>();

            // Assertion below expects type 2 together with the per_first path for a first
            // extraction.
            var path = service.GetFilepath(hospital.ID, out int type);
            var saved = service.ExtractData(allot.ID, Mail(hospital), hospital, path);

            Assert.Equal((2, first), (type, path));
            var sheet = new XSSFWorkbook(saved).GetSheet(Income);
            // 内科 has two 挂号费 fees summing to 150.5 in the allot month and 外科 one of 90; cell index
            // 3 holds the department and index 4 the value.
            Assert.Equal("|||内科|150.5", Row(sheet, 5, 5));
            Assert.Equal("|||外科|90", Row(sheet, 6, 5));
            // The value must be written as a numeric cell, not as text.
            Assert.Equal(CellType.Numeric, sheet.GetRow(5).GetCell(4).CellType);
            // One hos_personfee row per department and category from the rep_importconfig script,
            // with the fee count and sum.
            Assert.Equal(new[] { "2024-3 内科 挂号费 2 150.5", "2024-3 内科 检查费 1 800", "2024-3 外科 手术费 1 5000", "2024-3 外科 挂号费 1 90" }, Fees(hospital.ID));
            AssertMail(hospital, "HIS数据提取成功", saved);
            Assert.Null(Allot(allot.ID).IsExtracting);
            File.Delete(first);
        }

        [Fact]
        public void ExtractService_LaterExtraction_WritesTheGeneratedAllotsSheets_AndMails()
        {
            var (hospital, _, allot) = NewHospital("1");
            var token = api.Login();
            // Builds the previous month's allot through the API (insert, import the sample
            // workbook, generate). This gives the hospital a generated allot whose Path
            // GetFilepath returns as type 1.
            var last = (int)api.Post("api/allot/insert", new { HospitalId = hospital.ID, Year = 2024, Month = 2 }, token)["Data"]["ID"];
            Assert.Equal(1, (int)api.Upload("api/allot/import", "ID", last, "allot.xlsx", token)["State"]);
            Assert.Equal(1, (int)api.Post("api/allot/generate", new { ID = last }, token)["State"]);
            using (var db = TestDb.Context())
            {
                // The query for the special accounting sheet returns department, surgery count and
                // a fixed 0.5 in the 医院奖罚 column.
                db.sys_extract.Add(new sys_extract
                {
                    HospitalId = hospital.ID, SheetName = "特殊核算", IsEnable = 1,
                    ExecuteScript = "select dept as 科室, count(*) as 数量, 0.5 as 医院奖罚 from his_fee where category = '手术费' and fee_date between @beginTime and @endTime group by dept"
                });
                db.SaveChanges();
            }
            var service = api.Scope().GetRequiredService<ExtractService>();

            var path = service.GetFilepath(hospital.ID, out int type);
            var saved = service.ExtractData(allot.ID, Mail(hospital), hospital, path);

            Assert.Equal((1, Allot(last).Path), (type, path));
            var workbook = new XSSFWorkbook(saved);
            // 列位置来自 GetHeader：行政人员名单按 公式计算 的固定列（核算单元在第 1 列、医生姓名在第 4 列、其他绩效在第 12 列），4.2 按 特殊科室（医院奖罚在第 6 列）
            var employees = workbook.GetSheet("行政人员名单");
            Assert.Equal(new[] { "内科|赵一|100", "检验科|吴二|0", "外科|郑三|0" }, Enumerable.Range(2, 3).Select(r => $"{employees.GetRow(r).GetCell(1)}|{employees.GetRow(r).GetCell(4)}|{employees.GetRow(r).GetCell(12)}"));
            // 外科 has one surgery fee, so the count 1 lands at index 3 and 0.5 at index 6.
            Assert.Equal("外科|||1|||0.5|", Row(workbook.GetSheet("4.2 特殊核算单元绩效测算表"), 2, 8));
            AssertMail(hospital, "HIS数据提取成功", saved);
        }

        [Fact]
        public void ExtractService_MailsTheReason_WithoutHospitalConfigOrTemplate()
        {
            // One hospital has no HIS config. The other has a config and a sys_extract but neither
            // per_first nor an earlier allot, so each run stops at a different check.
            var (noConfig, _, allot) = NewHospital("1", withConfig: false);
            var (noTemplate, _, allot2) = NewHospital("1");
            using (var db = TestDb.Context())
            {
                db.sys_extract.Add(new sys_extract { HospitalId = noTemplate.ID, SheetName = "门诊开单", IsEnable = 1, ExecuteScript = "select 1" });
                db.SaveChanges();
            }

            // An empty returned path marks failure; the reason goes out by mail with no
            // attachment.
            Assert.Equal("", api.Scope().GetRequiredService<ExtractService>().ExtractData(allot.ID, Mail(noConfig), noConfig, ""));
            Assert.Equal("", api.Scope().GetRequiredService<ExtractService>().ExtractData(allot2.ID, Mail(noTemplate), noTemplate, ""));

            var mail = his.Mail(Mail(noConfig));
            Assert.Equal((noConfig.HosName + "HIS数据提取失败", noConfig.HosName + "提取数据失败，暂不支持自动提取绩效数据！"), (mail.Subject, mail.HtmlBody));
            Assert.Empty(mail.Attachments);
            Assert.Equal(noTemplate.HosName + "提取数据失败，历史绩效未上传文件！", his.Mail(Mail(noTemplate)).HtmlBody);
            // IsExtracting is cleared even when extraction fails.
            Assert.Null(Allot(allot2.ID).IsExtracting);
        }

        [Fact]
        public void NewExtractService_ExtractData_FillsTheTemplateFromHis_AndMails()
        {
            var (hospital, config, allot) = NewHospital("1");
            Modules(hospital, config);
            var service = api.Scope().GetRequiredService<NewExtractService>();

            // Judge returns null when the hospital can extract and gives an empty lastPath for a
            // first extraction.
            Assert.Null(service.Judge(allot.ID, hospital.ID, 1, out string lastPath));
            var saved = service.ExtractData(allot.ID, Mail(hospital), hospital.ID);

            Assert.Equal("", lastPath);
            var workbook = new XSSFWorkbook(saved);
            var income = workbook.GetSheet(Income);
            // Header row index 4 holds three accounting-unit columns and the department, then one
            // column per item of the module.
            Assert.Equal("核算单元（医技组）|核算单元（医生组）|核算单元（护理组）|科室名称|挂号费|检查费", Row(income, 4, 6));
            Assert.Equal(new[] { "|||护理组|0.3|0", "|||医生组|0.5|0.4", "|||医技组|0.2|0" }, new[] { Row(income, 1, 6), Row(income, 2, 6), Row(income, 3, 6) });
            // Each category row of the byCategory script lands in the item column of the same
            // name: 内科 150.5 under 挂号费 and 800 under 检查费. 外科 has 90 and no 检查费, so that cell stays
            // empty.
            Assert.Equal("|||内科|150.5|800", Row(income, 5, 6));
            Assert.Equal("|||外科|90|", Row(income, 6, 6));
            // The 1.1.2 sheet must follow 1.1.1 directly in sheet order.
            Assert.Equal("1.1.2 门诊执行收入", workbook.GetSheetAt(workbook.GetSheetIndex(Income) + 1).SheetName);
            // 5000 is 外科's surgery fee sum from the ExecuteType 2 script on the 手术收入 item.
            Assert.Equal("|||外科|5000", Row(workbook.GetSheet("1.0.1 额外收入"), 5, 5));
            Assert.Equal("|外科|1", Row(workbook.GetSheet("3.1 医生组工作量绩效测算表"), 3, 3));
            // Special row: department, count 1 at index 1, target, factor 10 and adjust factor 1
            // at index 8.
            Assert.Equal("外科|1|手术台次||10||||1", Row(workbook.GetSheet("4.2 特殊核算单元绩效测算表"), 2, 9));
            AssertMail(hospital, "HIS数据提取成功", saved);
            Assert.Null(Allot(allot.ID).IsExtracting);
        }

        [Fact]
        public void NewExtractService_WithoutOtherIncomeOrCostModules_FillsTheOtherSheets()
        {
            var (hospital, config, allot) = NewHospital("1");
            Modules(hospital, config);
            using (var db = TestDb.Context())
            {
                // Removing SheetType 4 and 5 leaves 1.0.1 without a module; the income sheet must
                // still fill and 1.0.1 stay empty.
                db.mod_module.RemoveRange(db.mod_module.Where(t => t.HospitalId == hospital.ID && (t.SheetType == 4 || t.SheetType == 5)));
                db.SaveChanges();
            }

            var saved = api.Scope().GetRequiredService<NewExtractService>().ExtractData(allot.ID, Mail(hospital), hospital.ID);

            var workbook = new XSSFWorkbook(saved);
            Assert.Equal("|||内科|150.5|800", Row(workbook.GetSheet(Income), 5, 6));
            // Trim('|') turns a row of empty cells into an empty string.
            Assert.Equal("", Row(workbook.GetSheet("1.0.1 额外收入"), 5, 5).Trim('|'));
        }

        [Fact]
        public void ImportData_MonthBeforeJanuaryIsDecemberOfTheYearBefore()
        {
            // Adds, straight into the HIS database, one 挂号费 fee of 45 in the last month of the
            // year before.
            using (var connection = new MySqlConnection(new MySqlConnectionStringBuilder(TestDb.ConnectionString) { Database = ExtractFixture.HisDb }.ConnectionString))
            {
                connection.Open();
                new MySqlCommand("insert into his_fee (dept, category, value, fee_date) values ('内科', '挂号费', 45, '2023-12-20')", connection).ExecuteNonQuery();
            }
            var (hospital, config, allot) = NewHospital("3");
            // A detached allot with the same ID but month 1 is handed to ImportData directly. With
            // TimeRange 3 the month before must be month 12 of the previous year, not month 0.
            var january = new per_allot { ID = allot.ID, HospitalId = hospital.ID, Year = 2024, Month = 1 };

            api.Scope().GetRequiredService<ExtractService>().ImportData(january, new List<sys_hospitalconfig> { config });
            Assert.Equal(new[] { "2023-12 内科 挂号费 1 45" }, Fees(hospital.ID));

            using (var db = TestDb.Context())
            {
                // Clears the rows so DFExtractService is checked on the same input and yields the
                // same single row.
                db.hos_personfee.RemoveRange(db.hos_personfee.Where(t => t.HospitalId == hospital.ID));
                db.SaveChanges();
            }
            api.Scope().GetRequiredService<DFExtractService>().ImportData(january, new List<sys_hospitalconfig> { config });
            Assert.Equal(new[] { "2023-12 内科 挂号费 1 45" }, Fees(hospital.ID));
        }

        [Fact]
        public void NewExtractService_Judge_NamesWhatIsMissing()
        {
            var (noConfig, _, allot) = NewHospital("1", withConfig: false);
            var (noTemplate, _, _) = NewHospital("1");
            var service = api.Scope().GetRequiredService<NewExtractService>();

            // Both calls reuse one allot ID; only the hospital changes the answer, first for a
            // missing config, then for a missing template.
            Assert.Equal("当前医院暂不支持HIS数据抽取", service.Judge(allot.ID, noConfig.ID, 1, out _));
            Assert.Equal("当前医院还未配置模版", service.Judge(allot.ID, noTemplate.ID, 1, out _));
        }

        [Fact]
        public void DFExtractService_FirstExtraction_FillsTheTemplate_ImportsEachTimeRange_AndMails()
        {
            // TimeRange "1,3" imports the allot month and the month before, which adds the 内科 挂号费
            // row of 60 for month 2.
            var (hospital, config, allot) = NewHospital("1,3");
            Modules(hospital, config);

            var saved = api.Scope().GetRequiredService<DFExtractService>().ExtractData(allot.ID, Mail(hospital), hospital.ID);

            var workbook = new XSSFWorkbook(saved);
            Assert.Equal("|||内科|150.5|800", Row(workbook.GetSheet(Income), 5, 6));
            Assert.Equal("|||外科|5000", Row(workbook.GetSheet("1.0.1 额外收入"), 5, 5));
            Assert.Equal("|外科|1", Row(workbook.GetSheet("3.1 医生组工作量绩效测算表"), 3, 3));
            // DFExtractService puts the count 1 at index 3 of the special row, where
            // NewExtractService puts it at index 1.
            Assert.Equal("外科||手术台次|1|10||||1", Row(workbook.GetSheet("4.2 特殊核算单元绩效测算表"), 2, 9));
            Assert.Equal(new[] { "2024-2 内科 挂号费 1 60", "2024-3 内科 挂号费 2 150.5", "2024-3 内科 检查费 1 800", "2024-3 外科 手术费 1 5000", "2024-3 外科 挂号费 1 90" },
                Fees(hospital.ID));
            AssertMail(hospital, "HIS数据提取成功", saved);
            Assert.Null(Allot(allot.ID).IsExtracting);
        }

        [Fact]
        public void DFExtractService_LaterExtraction_RefillsTheLastWorkbook()
        {
            var (hospital, config, march) = NewHospital("1");
            Modules(hospital, config);
            // The March run is sent no mail address, and its saved workbook becomes the last
            // workbook passed to the April run.
            var marchPath = api.Scope().GetRequiredService<DFExtractService>().ExtractData(march.ID, "", hospital.ID);
            per_allot april;
            using (var db = TestDb.Context())
            {
                // March is set to States 6 and gets a special unit count of 3 for 外科; the April
                // 4.2 row shows that 3 at index 1.
                db.per_allot.Single(t => t.ID == march.ID).States = 6;
                db.im_specialunit.Add(new im_specialunit { AllotID = march.ID, Department = "外科", Number = 3 });
                april = new per_allot { HospitalId = hospital.ID, Year = 2024, Month = 4, States = 0 };
                db.per_allot.Add(april);
                db.SaveChanges();
            }

            var saved = api.Scope().GetRequiredService<DFExtractService>().ExtractData(april.ID, Mail(hospital), hospital.ID, marchPath);

            var workbook = new XSSFWorkbook(saved);
            // 内科 has no fees in month 4, so its income cells stay empty while its row is still
            // there.
            Assert.Equal("|||内科||", Row(workbook.GetSheet(Income), 5, 6));
            Assert.Equal("|||外科|700", Row(workbook.GetSheet("1.0.1 额外收入"), 5, 5));
            Assert.Equal("|外科|1", Row(workbook.GetSheet("3.1 医生组工作量绩效测算表"), 3, 3));
            Assert.Equal("外科|3|手术台次|1|10||||1", Row(workbook.GetSheet("4.2 特殊核算单元绩效测算表"), 2, 9));
            Assert.Contains("2024-4 外科 手术费 1 700", Fees(hospital.ID));
            Assert.Equal(hospital.HosName + "HIS数据提取成功", his.Mail(Mail(hospital)).Subject);
        }

        [Fact]
        public void DFExtractService_LaterExtraction_NeedsTheLastWorkbook()
        {
            var (hospital, _, allot) = NewHospital("1");
            using (var db = TestDb.Context())
            {
                // An earlier allot with no Path makes this a later extraction without a last
                // workbook.
                db.per_allot.Add(new per_allot { HospitalId = hospital.ID, Year = 2024, Month = 2, States = 8 });
                db.SaveChanges();
            }

            // The service throws instead of returning a path, and still clears IsExtracting.
            var error = Assert.Throws<PerformanceException>(() => api.Scope().GetRequiredService<DFExtractService>().ExtractData(allot.ID, Mail(hospital), hospital.ID));

            Assert.Equal("历史绩效文件不存在!", error.Message);
            Assert.Null(Allot(allot.ID).IsExtracting);
        }
    }
}

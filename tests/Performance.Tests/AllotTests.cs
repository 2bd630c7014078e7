/*
 * Drives the allot (performance record) endpoints through the shared host. Each test instance
 * creates its own hospital in the constructor and inserts allots for it through api/allot/insert.
 * Tests then upload workbooks from tests/data, generate, and check both API responses and result
 * tables read directly from the test database. The progress test listens on the allotLogHub
 * SignalR hub during a synchronous generate. The Hangfire test starts a second host in the
 * Development environment, where generate is only queued, and polls until the background job
 * finishes. Each test inserts a different month of 2020.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Performance.Api;
using Performance.DtoModels;
using Performance.EntityModels;
using Xunit;

namespace Performance.Tests
{
    /// <summary>
    /// 绩效记录（AllotController）：增删改查、生成（同步与 Hangfire）、实时日志、归档/反馈、校验结果与日志
    /// </summary>
    [Collection("api")]
    public class AllotTests
    {
        private readonly ApiFixture api;
        private readonly string token;
        private readonly int hospitalId;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh admin token and
        /// its own hospital.
        /// </summary>
        public AllotTests(ApiFixture api)
        {
            this.api = api;
            token = api.Login();
            using var db = TestDb.Context();
            var hospital = new sys_hospital { HosName = "绩效测试医院", States = 1 };
            db.sys_hospital.Add(hospital);
            db.SaveChanges();
            hospitalId = hospital.ID;
        }

        /// <summary>
        /// Year is fixed at 2020; Data.ID of the reply is the new allot's ID.
        /// </summary>
        private int Insert(int month) =>
            (int)api.Post("api/allot/insert", new { HospitalId = hospitalId, Year = 2020, Month = month }, token)["Data"]["ID"];

        /// <summary>
        /// 经 api/allot/import 上传 tests/data 下的工作簿
        /// </summary>
        private void SetWorkbook(int allotId, string name) =>
            Assert.Equal(1, (int)api.Upload("api/allot/import", "ID", allotId, name, token)["State"]);

        /// <summary>
        /// Data may be null, so a missing list becomes an empty array rather than an exception.
        /// </summary>
        private System.Text.Json.Nodes.JsonArray List(string path = "api/allot/list") =>
            api.Post(path, new { HospitalId = hospitalId }, token)["Data"]?.AsArray() ?? new System.Text.Json.Nodes.JsonArray();

        /// <summary>
        /// Reads the state through the list endpoint; Single throws if the allot is not listed.
        /// </summary>
        private int States(int allotId) => (int)List().Single(t => (int)t["ID"] == allotId)["States"];

        [Fact]
        public void RecordsRoundTrip()
        {
            var id = Insert(1);
            using (var db = TestDb.Context())
                Assert.Equal(db.cof_drugprop.Count(t => t.AllotID == -1), db.cof_drugprop.Count(t => t.AllotID == id));
            Assert.Equal("当前绩效记录已存在", (string)api.Post("api/allot/insert", new { HospitalId = hospitalId, Year = 2020, Month = 1 }, token)["Message"]);
            var other = Insert(2);

            var item = List().Single(t => (int)t["ID"] == id);
            Assert.Equal((hospitalId, 1, (int)AllotStates.Default), ((int)item["HospitalId"], (int)item["Month"], (int)item["States"]));

            // Month 2 already belongs to the other allot, so State 5; month 3 is free and is
            // accepted.
            var conflict = api.Post("api/allot/update", new { ID = id, HospitalId = hospitalId, Year = 2020, Month = 2 }, token);
            Assert.Equal((5, "当前绩效记录与其他记录冲突"), ((int)conflict["State"], (string)conflict["Message"]));
            var updated = api.Post("api/allot/update", new { ID = id, HospitalId = hospitalId, Year = 2020, Month = 3 }, token);
            Assert.Equal((1, 3), ((int)updated["State"], (int)updated["Data"]["Month"]));

            Assert.Equal(1, (int)api.Post("api/allot/delete", new { ID = id }, token)["State"]);
            Assert.Equal(new[] { other }, List().Select(t => (int)t["ID"]));
            foreach (var action in new[] { "update", "delete", "pigeonhole", "issued", "checkrecord", "allotcheckresult", "allotlog" })
                Assert.Equal(5, (int)api.Post($"api/allot/{action}", new { ID = int.MaxValue, HospitalId = hospitalId, Year = 2020, Month = 4 }, token)["State"]);
        }

        [Fact]
        public async Task GenerateOnGoodWorkbookComputesResultsAndPushesProgress()
        {
            var id = Insert(5);
            SetWorkbook(id, "allot.xlsx");
            var messages = new ConcurrentQueue<(string tag, string message, int level)>();
            var others = new ConcurrentQueue<string>();
            // One connection joins the allot's group and the other joins group "0", to show that
            // progress goes only to the matching group.
            await using var joined = new HubConnectionBuilder().WithUrl(ApiFixture.Url + "/performance/allotLogHub").Build();
            await using var other = new HubConnectionBuilder().WithUrl(ApiFixture.Url + "/performance/allotLogHub").Build();
            joined.On<string, string, int>("ReceiveMessage", (tag, message, level) => messages.Enqueue((tag, message, level)));
            other.On<string, string, int>("ReceiveMessage", (tag, message, level) => others.Enqueue(tag));
            await joined.StartAsync();
            await other.StartAsync();
            await joined.InvokeAsync("AddGroup", token, id.ToString());
            await other.InvokeAsync("AddGroup", token, "0");
            // A token the hub cannot validate makes AddGroup fail with a HubException on the
            // client.
            await Assert.ThrowsAsync<HubException>(() => other.InvokeAsync("AddGroup", "made-up", id.ToString()));

            // In the Localhost environment generate runs inside the request, so results are
            // already stored when it returns.
            Assert.Equal(1, (int)api.Post("api/allot/generate", new { ID = id }, token)["State"]);

            Assert.Contains(List("api/allot/list/success"), t => (int)t["ID"] == id && (int)t["States"] == (int)AllotStates.GenerateSucceed);
            using (var db = TestDb.Context())
            {
                var doctor = db.res_account.Single(t => t.AllotID == id && t.AccountingUnit == "内科" && t.UnitType == 1);
                // 收入 750 × 预算比例 0.2 + 工作量 1000×10 + 100×50 + 其他绩效1 1000
                Assert.Equal((16150m, 16150m, 1615m), (doctor.PerforTotal.Value, doctor.RealGiveFee.Value, doctor.Avg.Value));
                Assert.Equal(10100m, db.res_account.Single(t => t.AllotID == id && t.AccountingUnit == "外科" && t.UnitType == 1).RealGiveFee);
                Assert.Equal(4693.5m, db.res_account.Single(t => t.AllotID == id && t.AccountingUnit == "内科" && t.UnitType == 2).RealGiveFee);
                Assert.Equal(1272.5m, db.res_baiscnorm.Single(t => t.AllotID == id && t.PositionName == "保底工作量临床组").AvgValue);
                Assert.Equal(5652.5m, db.res_compute.Single(t => t.AllotID == id && t.EmployeeName == "钱主任").RealGiveFee);
                Assert.Equal(1422.5m, db.res_compute.Single(t => t.AllotID == id && t.EmployeeName == "赵一").RealGiveFee);
                Assert.All(db.res_specialunit.Where(t => t.AllotID == id).ToList(), t => Assert.Equal((7200m, 1440m), (t.RealGiveFee.Value, t.Avg.Value)));
                var workload = db.per_sheet.Single(t => t.AllotID == id && t.SheetName == "医生组工作量绩效测算表");
                // The 内科 total row on the doctors' workload sheet holds 15000, the two workload
                // parts combined.
                Assert.Equal(15000m, db.im_data.Single(t => t.SheetID == workload.ID && t.IsTotal == 1 && t.AccountingUnit == "内科").CellValue);
            }

            // Hub messages can arrive after the HTTP reply, so this waits up to 10 s (100 × 100
            // ms) for the "等待绩效生成" tag.
            for (int i = 0; i < 100 && !messages.Any(t => t.tag == "等待绩效生成"); i++)
                await Task.Delay(100);
            Assert.Contains(messages, t => t.tag == "生成绩效准备中");
            Assert.Contains(messages, t => t.message == "计算最终绩效数据");
            Assert.Contains(("绩效生成结束", "绩效生成成功", (int)LogLevel.Succeed), messages);
            Assert.Empty(others);
        }

        [Fact]
        public void GenerateOnBadWorkbookEndsInErrorWithCheckRows()
        {
            var id = Insert(6);
            SetWorkbook(id, "allot_bad.xlsx");
            Assert.Equal(1, (int)api.Post("api/allot/generate", new { ID = id }, token)["State"]);

            // generate itself answered State 1; the failure shows only in the Error state and the
            // check rows.
            Assert.Equal((int)AllotStates.Error, States(id));
            var checks = api.Post("api/allot/allotcheckresult", new { ID = id }, token)["Data"].AsArray();
            // Exactly one check has Level 3: header recognition on the income sheet, naming the
            // sheet and the missing column; "Titile" is the field name as returned.
            var header = Assert.Single(checks, t => (int)t["Level"] == 3);
            Assert.Equal(("列头识别", (int)SheetType.Income), ((string)header["Titile"], (int)header["Type"]));
            Assert.Contains("1.2.1 住院开单收入", (string)header["Message"]);
            Assert.Contains("科室名称", (string)header["Message"]);
            var log = api.Post("api/allot/allotlog", new { ID = id }, token)["Data"].AsArray();
            Assert.Contains(log, t => (string)t["Message"] == "开始读取sheet -- 1.2.1 住院开单收入");
            using var db = TestDb.Context();
            // A failed run writes no account results.
            Assert.False(db.res_account.Any(t => t.AllotID == id));
        }

        [Fact]
        public void ImportSavesWorkbookPerHospitalAndMonth()
        {
            var id = Insert(11);
            // An unknown ID answers State 5, and a form without a file answers State 4.
            Assert.Equal(5, (int)api.Upload("api/allot/import", "ID", int.MaxValue, "allot.xlsx", token)["State"]);
            Assert.Equal(4, (int)api.Upload("api/allot/import", "ID", id, null, token)["State"]);
            SetWorkbook(id, "allot.xlsx");
            using var db = TestDb.Context();
            var allot = db.per_allot.Single(t => t.ID == id);
            // The file is stored under AbsolutePath/hospital ID/yyyyMM/name, so month 11 of 2020
            // gives the 202011 folder.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "perf_files", $"{hospitalId}", "202011", "allot.xlsx"), allot.Path);
            Assert.True(File.Exists(allot.Path) && allot.UploadDate != null);
        }

        [Fact]
        public void GenerateWithoutFileOrWhileWaitingIsRefused()
        {
            var id = Insert(7);
            var result = api.Post("api/allot/generate", new { ID = id }, token);
            Assert.Equal((5, "当前绩效记录不存在或没有上传数据文件"), ((int)result["State"], (string)result["Message"]));

            SetWorkbook(id, "allot_bad.xlsx");
            using (var db = TestDb.Context())
            {
                // Setting the state directly makes the allot look already queued.
                db.per_allot.Single(t => t.ID == id).States = (int)AllotStates.等待生成;
                db.SaveChanges();
            }
            Assert.Equal("当前绩效正在等待生成", (string)api.Post("api/allot/generate", new { ID = id }, token)["Message"]);
            using (var db = TestDb.Context())
                Assert.False(db.log_check.Any(t => t.AllotID == id));
        }

        [Fact]
        public void PigeonholeArchivesAndIssuedMarksFeedback()
        {
            var id = Insert(8);
            Assert.Equal(1, (int)api.Post("api/allot/pigeonhole", new { ID = id }, token)["State"]);
            Assert.Equal((int)AllotStates.Archive, States(id));
            Assert.Contains(List("api/allot/list/success"), t => (int)t["ID"] == id);

            Assert.Equal(1, (int)api.Post("api/allot/issued", new { ID = id }, token)["State"]);
            Assert.Equal((int)AllotStates.绩效反馈, States(id));
            // After issued the allot leaves the success list, though archiving had put it there.
            Assert.DoesNotContain(List("api/allot/list/success"), t => (int)t["ID"] == id);
        }

        [Fact]
        public void CheckRecordListsSecondAllotsNotSucceeded()
        {
            var id = Insert(9);
            using (var db = TestDb.Context())
            {
                // One row each in wait, in DealComplete and with no state.
                db.per_againallot.AddRange(
                    new per_againallot { AllotID = id, Department = "内科", States = (int)AgainAllotStatusEnum.wait },
                    new per_againallot { AllotID = id, Department = "外科", States = (int)AgainAllotStatusEnum.DealComplete },
                    new per_againallot { AllotID = id, Department = "检验科" });
                db.SaveChanges();
            }
            var records = api.Post("api/allot/checkrecord", new { ID = id }, token)["Data"].AsArray();
            // Only the DealComplete row is left out of the two returned.
            Assert.Equal(2, records.Count);
            Assert.All(records, t => Assert.Equal((id, 2020, 9), ((int)t["AllotID"], (int)t["Year"], (int)t["Month"])));
        }

        [Fact]
        public void GenerateOutsideLocalhostRunsThroughHangfire()
        {
            // A separate port lets this host run beside the fixture's host on 5190.
            const string url = "http://127.0.0.1:5192";
            // The Development environment with only the connection string overridden makes
            // generate go through Hangfire rather than run inline.
            using var host = Program.CreateWebHostBuilder(new string[0])
                .UseEnvironment("Development")
                .ConfigureAppConfiguration((context, config) => config.AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["ConnectionStrings:PerformanceConnectionString"] = TestDb.ConnectionString,
                }))
                .UseUrls(url)
                .Build();
            host.Start();
            var id = Insert(10);
            SetWorkbook(id, "allot.xlsx");
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, url + "/api/allot/generate")
            {
                Content = new System.Net.Http.StringContent($"{{\"ID\":{id}}}", System.Text.Encoding.UTF8, "application/json")
            };
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            // The token issued by the fixture's host is accepted here too; both hosts use the test
            // database.
            Assert.Contains("\"State\":1", api.Client.Send(request).Content.ReadAsStringAsync().Result);
            // The call only queues the job, leaving the state at 等待生成.
            Assert.Equal((int)AllotStates.等待生成, States(id));

            // Waits up to 60 s for the job to leave the waiting state, then up to 30 s more for
            // GenerateSucceed.
            for (int i = 0; i < 120 && States(id) == (int)AllotStates.等待生成; i++)
                Thread.Sleep(500);
            for (int i = 0; i < 60 && States(id) != (int)AllotStates.GenerateSucceed; i++)
                Thread.Sleep(500);
            Assert.Equal((int)AllotStates.GenerateSucceed, States(id));
            using var db = TestDb.Context();
            Assert.Equal(16150m, db.res_account.Single(t => t.AllotID == id && t.AccountingUnit == "内科" && t.UnitType == 1).PerforTotal);
            host.StopAsync().Wait();
        }
    }
}

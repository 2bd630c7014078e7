/*
 * Drives the report endpoints over HTTP through the api fixture and also calls
 * PerforReportRepository directly. A single seed, built lazily and shared by every test of the
 * class, creates three hospitals, their allots, account and norm results, fee rows, two stored
 * report SQL texts with their selections in one group, and a director user. Tests read the seeded
 * IDs from D. Results are flattened to "Y X Value" strings, with the value formatted to two
 * decimals, so a whole result set is checked in one assertion. Expected numbers in the tests are
 * sums and ratios of the seeded rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Repository;
using Xunit;

namespace Performance.Tests
{
    /// <summary>
    /// 报表（ReportController）：期间、报表组筛选/信息/查询、各看板，以及 PerforReportRepository 的查询规则
    /// </summary>
    [Collection("api")]
    public class ReportTests
    {
        private readonly ApiFixture api;
        private readonly string token;
        /// <summary>
        /// xUnit builds a new instance for each test, so Lazy makes Seed run once and every test
        /// sees the same rows.
        /// </summary>
        private static readonly Lazy<Data> data = new Lazy<Data>(Seed);
        private static Data D => data.Value;

        public ReportTests(ApiFixture api)
        {
            this.api = api;
            // Each instance logs in with the fixture's default account; Ok uses this token unless
            // another user's token is passed.
            token = api.Login();
        }

        private class Data
        {
            public int Hospital, NoAllotHospital, OtherHospital, Group, ReportByDept, ReportBySource;
            public string Director;
        }

        /// <summary>
        /// 医院 Hospital：2019-02（6）、2019-03（8）、2018-03（8）已生成，2019-04（3）未生成；
        /// NoAllotHospital 没有批次；OtherHospital 的行用来验证按医院过滤
        /// </summary>
        private static Data Seed()
        {
            using var db = TestDb.Context();
            var h = new sys_hospital { HosName = "报表测试医院", States = 1 };
            var n = new sys_hospital { HosName = "报表无绩效医院", States = 1 };
            var o = new sys_hospital { HosName = "报表他院", States = 1 };
            db.sys_hospital.AddRange(h, n, o);
            db.SaveChanges();
            // a1904 has state 3 and a 5000 average row, and o1903 belongs to the other hospital;
            // neither may show up in the main hospital's generated-period results.
            per_allot Allot(int hos, int y, int m, int s) => new per_allot { HospitalId = hos, Year = y, Month = m, States = s };
            var (a1902, a1903, a1803, a1904, o1903) =
                (Allot(h.ID, 2019, 2, 6), Allot(h.ID, 2019, 3, 8), Allot(h.ID, 2018, 3, 8), Allot(h.ID, 2019, 4, 3), Allot(o.ID, 2019, 3, 6));
            db.per_allot.AddRange(a1902, a1903, a1803, a1904, o1903);
            db.SaveChanges();
            res_account Acc(per_allot a, int type, string unit, decimal avg, decimal fee) =>
                new res_account { AllotID = a.ID, UnitType = type, AccountingUnit = unit, Avg = avg, RealGiveFee = fee };
            // 1000.126 appears as 1000.13 in the formatted rows.
            db.res_account.AddRange(Acc(a1902, 1, "内科", 1000.126m, 50000), Acc(a1902, 2, "内科护理", 800, 30000), Acc(a1902, 3, "放射科", 900, 20000),
                Acc(a1903, 1, "内科", 1100, 55000), Acc(a1903, 1, "外科", 1200, 60000), Acc(a1903, 2, "内科护理", 850, 32000),
                Acc(a1803, 1, "内科", 950, 40000), Acc(a1904, 1, "内科", 5000, 99999), Acc(o1903, 1, "他院内科", 7777, 77777));
            res_baiscnorm Norm(per_allot a, string name, decimal total, decimal avg, decimal number) =>
                new res_baiscnorm { AllotID = a.ID, PositionName = name, TotelValue = total, AvgValue = avg, TotelNumber = number };
            // 保底工作量临床组 exists only for 2019-03; the survey must leave it out.
            db.res_baiscnorm.AddRange(Norm(a1902, "临床科室主任人均绩效", 20000, 10000, 2), Norm(a1902, "护理均绩效", 6000, 3000, 2),
                Norm(a1903, "临床科室主任人均绩效", 24000, 12000, 2), Norm(a1903, "护理均绩效", 8000, 2000, 4), Norm(a1903, "保底工作量临床组", 5000, 5000, 1),
                Norm(o1903, "临床科室主任人均绩效", 1, 1, 1));
            hos_personfee Fee(int hos, int y, int m, string source, string dept, string category, int times, decimal fee) =>
                new hos_personfee { HospitalId = hos, Year = y, Month = m, Source = source, DeptName = dept, Category = category, PersonTime = times, Fee = fee };
            // 2019-01 has fees but no allot, so it shows in the 业务总收入 menu but not in the
            // allot-based dashboards. The other hospital's 99999 row must never mix into this
            // hospital's figures.
            db.hos_personfee.AddRange(
                Fee(h.ID, 2019, 3, "门诊", "内科", "药费", 100, 6000), Fee(h.ID, 2019, 3, "门诊", "内科", "材料费", 100, 2000),
                Fee(h.ID, 2019, 3, "门诊", "内科", "检查费", 100, 2000), Fee(h.ID, 2019, 3, "门诊", "外科", "药费", 50, 1000),
                Fee(h.ID, 2019, 3, "住院", "内科", "药费", 10, 20000), Fee(h.ID, 2019, 3, "住院", "内科", "材料费", 10, 20000),
                Fee(h.ID, 2019, 2, "门诊", "内科", "药费", 80, 4000), Fee(h.ID, 2019, 2, "住院", "内科", "药费", 8, 16000),
                Fee(h.ID, 2018, 3, "门诊", "内科", "药费", 90, 3000), Fee(h.ID, 2018, 3, "门诊", "内科", "材料费", 90, 1500),
                Fee(h.ID, 2019, 1, "门诊", "内科", "药费", 70, 7000), Fee(o.ID, 2019, 3, "门诊", "内科", "药费", 1, 99999));

            // {w} and @w are placeholders that the search fills with conditions from the hospital
            // and the selected values; @month is filled from the sent month.
            var byDept = new rep_report { Sort = 1, ChartType = 1, Title = "科室收入",
                Content = "SELECT DeptName AS X, Category AS Y, SUM(Fee) AS Value FROM hos_personfee {w} AND Month = @month GROUP BY DeptName, Category ORDER BY X, Y" };
            // The inner select renames DeptName to AccountingUnit, which is the column that limits
            // the director's rows to his own department.
            var bySource = new rep_report { Sort = 2, ChartType = 1, Title = "来源收入",
                Content = "SELECT Source AS X, SUM(Fee) AS Value FROM (SELECT HospitalId, Year, Source, DeptName AS AccountingUnit, Fee FROM hos_personfee) t @w GROUP BY Source ORDER BY X" };
            // AddTitle = 1 makes the chosen year prefix the report title, as in 2019科室收入; the
            // source selection defaults to 全院.
            var year = new rep_selection { Title = "年份", Sort = 1, Type = 1, LoadType = 1, InputName = "year", Content = "2019|2019,2018|2018", DefaultValue = "2019", Joint = "Equal", State = 1, AddTitle = 1 };
            var source = new rep_selection { Title = "来源", Sort = 2, Type = 1, LoadType = 1, InputName = "source", Content = "全院|全院,门诊|门诊,住院|住院", DefaultValue = "全院", Joint = "In", State = 1 };
            // State 3 keeps this selection out of the selection list.
            var hidden = new rep_selection { Title = "隐藏", Sort = 3, Type = 1, LoadType = 1, InputName = "deptname", Content = "内科", Joint = "NotIn", State = 3 };
            db.rep_report.AddRange(byDept, bySource);
            db.rep_selection.AddRange(year, source, hidden);
            // Department 内科 is the unit the director's results are limited to; the director is
            // given role 2 below.
            var director = new sys_user { Login = $"repdir{h.ID}", Password = "e14fcd72fc01736928c70c08a0328de5", RealName = "主任", Mail = "d@localhost", Department = "内科", States = 1 };
            db.sys_user.Add(director);
            db.SaveChanges();
            // The group ID is derived from the new hospital's ID, so it differs for each seeded
            // hospital.
            int group = 9000 + h.ID;
            db.rep_group.AddRange(new rep_group { GroupId = group, ReportId = byDept.ID }, new rep_group { GroupId = group, ReportId = bySource.ID });
            db.rep_group_selection.AddRange(new[] { year, source, hidden }.Select(s => new rep_group_selection { GroupId = group, SelectionId = s.ID }));
            db.sys_user_role.Add(new sys_user_role { UserID = director.ID, RoleID = 2 });
            db.SaveChanges();
            return new Data { Hospital = h.ID, NoAllotHospital = n.ID, OtherHospital = o.ID, Group = group,
                ReportByDept = byDept.ID, ReportBySource = bySource.ID, Director = director.Login };
        }

        private JsonNode Ok(string action, object body, string user = null)
        {
            // Posts to api/report/{action} with the given user's token or the default one.
            var result = api.Post("api/report/" + action, body, user ?? token);
            // State 1 means success; the full JSON is the failure message, so a failing call shows
            // the server's answer.
            Assert.True(1 == (int)result["State"], result.ToJsonString());
            return result["Data"];
        }

        /// <summary>
        /// "Y X Value;…"（PerReport 或 ChartData）
        /// </summary>
        private static string Rows(JsonNode rows) =>
            string.Join(";", rows.AsArray().Select(r => $"{r["Y"]} {r["X"]} {(decimal)r["Value"]:0.##}".Trim()));

        /// <summary>
        /// Unlike the JSON overload, the output is not trimmed; repository rows are compared with
        /// the Y part always present.
        /// </summary>
        private static string Rows(IEnumerable<PerReport> rows) => string.Join(";", rows.Select(r => $"{r.Y} {r.X} {r.Value:0.##}"));

        [Fact]
        public void RankListsGeneratedPeriodsNewestFirst()
        {
            var periods = Ok("rank", new { HospitalId = D.Hospital }).AsArray().Select(p => $"{p["Year"]}-{p["Month"]}");
            // Only generated periods are listed, newest first; 2019-04 is missing because its
            // allot is not generated.
            Assert.Equal(new[] { "2019-3", "2019-2", "2018-3" }, periods);
            // A hospital without allots gets an empty list rather than an error.
            Assert.Empty(Ok("rank", new { HospitalId = D.NoAllotHospital }).AsArray());
        }

        [Fact]
        public void SelectionInfoAndSearchRunTheStoredReportSql()
        {
            var selections = Ok("selection", new { GroupId = D.Group }).AsArray();
            // The hidden selection is left out, so only year and source are returned, in Sort
            // order.
            Assert.Equal(new[] { "year", "source" }, selections.Select(s => (string)s["InputName"]));
            // The default option 全院 has state 1 and the others state 2.
            Assert.Equal("全院:1,门诊:2,住院:2", string.Join(",", selections[1]["Options"].AsArray().Select(o => $"{o["Value"]}:{o["State"]}")));

            var info = Ok("info", new { GroupId = D.Group }).AsArray();
            Assert.Equal(new[] { "科室收入", "来源收入" }, info.Select(r => (string)r["ReportName"]));

            // month is not a selection of the group, yet its value still fills @month in the 科室收入
            // SQL.
            var values = new[] { new { Title = "year", Values = new[] { "2019" } }, new { Title = "month", Values = new[] { "3" } }, new { Title = "source", Values = new[] { "门诊", "住院" } } };
            var reports = Ok("search", new { GroupId = D.Group, HospitalId = D.Hospital, ReportId = 0, Values = values }).AsArray();
            Assert.Equal("2019科室收入", (string)reports[0]["Title"]);
            // For March 2019 with both sources: 材料费 内科 = 2000 + 20000 = 22000 and 药费 内科 = 6000 +
            // 20000 = 26000; the other hospital's rows are excluded.
            Assert.Equal("材料费 内科 22000;检查费 内科 2000;药费 内科 26000;药费 外科 1000", Rows(reports[0]["ChartData"]));
            // 来源收入 has no month condition, so all of 2019 counts: 住院 = 20000 + 20000 + 16000 =
            // 56000, and 门诊 = 6000 + 2000 + 2000 + 1000 + 4000 + 7000 = 22000.
            Assert.Equal("住院 56000;门诊 22000", Rows(reports[1]["ChartData"]));

            var onlyOut = Ok("search", new { GroupId = D.Group, HospitalId = D.Hospital, ReportId = D.ReportBySource,
                Values = new[] { new { Title = "source", Values = new[] { "门诊" } } } }).AsArray();
            // Only source is sent, so no year condition applies and 门诊 covers both years: 22000 +
            // 4500 = 26500. ReportId limits the answer to one report.
            Assert.Equal("门诊 26500", Rows(Assert.Single(onlyOut)["ChartData"]));
        }

        [Fact]
        public void SearchFillsPlaceholdersAndKeepsFiltersForEveryReport()
        {
            // A separate group, offset from Seed's 9000 range, keeps these reports out of the
            // seeded group.
            int group = 9500 + D.Hospital;
            using (var db = TestDb.Context())
            {
                // The first report takes the selected values through {source} and @wh, the second
                // through @w, and the third only echoes @lastmonth.
                var reports = new[]
                {
                    new rep_report { Sort = 1, ChartType = 1, Title = "来源占位", Content = "SELECT Source AS X, SUM(Fee) AS Value FROM hos_personfee WHERE Source IN ({source}) @wh AND Year = @year AND Month = 3 GROUP BY Source" },
                    new rep_report { Sort = 2, ChartType = 1, Title = "来源", Content = "SELECT Source AS X, SUM(Fee) AS Value FROM hos_personfee @w AND Year = @year AND Month = 3 GROUP BY Source ORDER BY X" },
                    new rep_report { Sort = 3, ChartType = 1, Title = "上月", Content = "SELECT '@lastmonth' AS X, 1 AS Value" },
                };
                var source = new rep_selection { Title = "来源", Sort = 1, Type = 1, LoadType = 1, InputName = "source", Content = "门诊|门诊,住院|住院", Joint = "In", State = 1, AddTitle = 1 };
                db.rep_report.AddRange(reports);
                db.rep_selection.Add(source);
                db.SaveChanges();
                db.rep_group.AddRange(reports.Select(r => new rep_group { GroupId = group, ReportId = r.ID }));
                db.rep_group_selection.Add(new rep_group_selection { GroupId = group, SelectionId = source.ID });
                db.SaveChanges();
            }
            var values = new[] { new { Title = "year", Values = new[] { "2019" } }, new { Title = "month", Values = new[] { "1" } }, new { Title = "source", Values = new[] { "门诊" } } };
            var result = Ok("search", new { GroupId = group, HospitalId = D.Hospital, ReportId = 0, Values = values }).AsArray();
            // The scripts fix Month = 3, so the figures are March 2019 门诊: 6000 + 2000 + 2000 +
            // 1000 = 11000; the first title stays as stored.
            Assert.Equal(("来源占位", "门诊 11000"), ((string)result[0]["Title"], Rows(result[0]["ChartData"])));
            // The second report's title gets the selected source as a prefix, because the source
            // selection has AddTitle = 1.
            Assert.Equal(("门诊来源", "门诊 11000"), ((string)result[1]["Title"], Rows(result[1]["ChartData"])));
            // 1 月的上月是 12 月
            Assert.Equal("12 1", Rows(result[2]["ChartData"]));
        }

        [Fact]
        public void DirectorLosesWholeHospitalOptionAndSeesOwnUnitOnly()
        {
            var director = api.Login(D.Director);
            var source = Ok("selection", new { GroupId = D.Group }, director).AsArray()[1];
            // For the director, the 全院 option is removed from the source selection.
            Assert.DoesNotContain(source["Options"].AsArray(), o => (string)o["Title"] == "全院");
            var report = Ok("search", new { GroupId = D.Group, HospitalId = D.Hospital, ReportId = D.ReportBySource,
                Values = new[] { new { Title = "year", Values = new[] { "2019" } } } }, director).AsArray();
            // Only 内科 rows count: 门诊 is 22000 minus 外科's 1000 = 21000, and 住院 stays 56000.
            Assert.Equal("住院 56000;门诊 21000", Rows(Assert.Single(report)["ChartData"]));
        }

        [Fact]
        public void SurveyGivesLatestPeriodAveragesWithoutMinimum()
        {
            var survey = Ok("survey", new { HospitalId = D.Hospital });
            // The latest generated period is 2019-03, not the ungenerated 2019-04.
            Assert.Equal("2019-3", $"{survey["year"]}-{survey["month"]}");
            var avg = survey["avgperfor"].AsObject();
            // Only two averages appear; the 保底工作量临床组 norm of the same period is left out.
            Assert.Equal(2, avg.Count);
            Assert.Equal(12000m, (decimal)avg["临床科室主任人均绩效"]);
            Assert.Equal(2000m, (decimal)avg["护理均绩效"]);
        }

        [Fact]
        public void DoctorAndNurseAveragesSplitUnitsByType()
        {
            // Unit types 1 and 3 both count as doctor units (放射科 is type 3); 2019-04 and the other
            // hospital are absent.
            Assert.Equal("2018-03 内科 950;2019-02 内科 1000.13;2019-02 放射科 900;2019-03 外科 1200;2019-03 内科 1100",
                Rows(Ok("doctoravg", new { HospitalId = D.Hospital })));
            // IsIndex = 1 limits the list to the latest generated period.
            Assert.Equal("2019-03 外科 1200;2019-03 内科 1100", Rows(Ok("doctoravg", new { HospitalId = D.Hospital, IsIndex = 1 })));
            Assert.Equal("2019-02 内科护理 800;2019-03 内科护理 850", Rows(Ok("nurseavg", new { HospitalId = D.Hospital })));
        }

        [Fact]
        public void FeeDashboardsUseGeneratedPeriodsOnly()
        {
            var h = new { HospitalId = D.Hospital };
            // 2019-03: 门诊 fees 11000 over person times 100 (内科) + 50 (外科) gives 73.33; 2019-02 is
            // 4000 / 80 = 50 and 2018-03 is 4500 / 90 = 50; 2019-01 has no allot and is absent.
            Assert.Equal("2018-03 门诊 50;2019-02 门诊 50;2019-03 门诊 73.33", Rows(Ok("outfeeavg", h)));
            // 2019-03 is 40000 / 10 = 4000 and 2019-02 is 16000 / 8 = 2000.
            Assert.Equal("2019-02 住院 2000;2019-03 住院 4000", Rows(Ok("inpatfeeavg", h)));
            // The drug share of each source's fees: 住院 20000 / 40000 = 50% and 门诊 7000 / 11000 =
            // 63.64%.
            Assert.Equal("2019-03 住院 50;2019-03 门诊 63.64", Rows(Ok("medicine", new { HospitalId = D.Hospital, IsIndex = 1 })));
            // Income by category and period; 2019-02 药费 = 4000 + 16000 = 20000.
            Assert.Equal("2018-03 材料费 1500;2018-03 药费 3000;2019-02 药费 20000;2019-03 材料费 22000;2019-03 检查费 2000;2019-03 药费 27000",
                Rows(Ok("income", h)));
            Assert.Equal("2019-02 临床科室主任人均绩效 10000;2019-02 护理均绩效 3000;2019-03 临床科室主任人均绩效 12000;2019-03 护理均绩效 2000",
                Rows(Ok("getperforavg", h)));
            // Each average is divided by the combined average of both positions: for 2019-02,
            // (20000 + 6000) / (2 + 2) = 6500 and 10000 / 6500 ≈ 1.54; for 2019-03, 32000 / 6 ≈
            // 5333 gives 2.25 and 0.38.
            Assert.Equal("2019-02 临床科室主任人均绩效 1.54;2019-02 护理均绩效 0.46;2019-03 临床科室主任人均绩效 2.25;2019-03 护理均绩效 0.38",
                Rows(Ok("avgratio", h)));
        }

        [Fact]
        public void IndexAndMenuAnswerBySource()
        {
            // 2019-03 fees total 40000 住院 + 11000 门诊 = 51000, giving 78.43% and 21.57%.
            Assert.Equal("2019-03 住院 78.43;2019-03 门诊 21.57", Rows(Ok("index", new { HospitalId = D.Hospital, Source = "医院收入结构占比" })));
            // Sums of RealGiveFee per generated period: 2019-03 = 55000 + 60000 + 32000 = 147000;
            // 2019-04's 99999 is excluded.
            Assert.Equal("2018-03 绩效发放金额 40000;2019-02 绩效发放金额 100000;2019-03 绩效发放金额 147000",
                Rows(Ok("index", new { HospitalId = D.Hospital, Source = "绩效发放金额" })));
            // An unknown Source still succeeds, with an empty list.
            Assert.Empty(Ok("index", new { HospitalId = D.Hospital, Source = "未知" }).AsArray());
            // This menu sums fees by month regardless of allots, so 2019-01 appears with 7000.
            Assert.Equal("2018-03 业务总收入 4500;2019-01 业务总收入 7000;2019-02 业务总收入 20000;2019-03 业务总收入 51000",
                Rows(Ok("menu", new { HospitalId = D.Hospital, Source = "业务总收入" })));
            // Sums of RealGiveFee per unit type and period: 2019-03 医生组 = 55000 + 60000 = 115000.
            Assert.Equal("2018-03 医生组 40000;2019-02 医技组 20000;2019-02 医生组 50000;2019-02 护理组 30000;2019-03 医生组 115000;2019-03 护理组 32000",
                Rows(Ok("menu", new { HospitalId = D.Hospital, Source = "绩效群体收入" })));
        }

        [Fact]
        public void HospitalWithoutGeneratedAllotAnswersInterfaceError()
        {
            foreach (var action in new[] { "survey", "doctoravg", "nurseavg", "outfeeavg", "inpatfeeavg", "medicine", "income" })
            {
                var result = api.Post("api/report/" + action, new { HospitalId = D.NoAllotHospital }, token);
                // Without a generated allot, each dashboard answers state 5 with this message
                // instead of empty data.
                Assert.True(5 == (int)result["State"], action);
                Assert.Equal("用户未创建绩效！", (string)result["Message"]);
            }
            Assert.Equal(5, (int)api.Post("api/report/index", new { HospitalId = D.NoAllotHospital, Source = "药占比" }, token)["State"]);
        }

        [Fact]
        public void MissingRuleSetFieldAnswersParameterError()
        {
            // A request missing HospitalId, or missing Source for index and menu, answers state 4.
            Assert.Equal(4, (int)api.Post("api/report/survey", new { }, token)["State"]);
            Assert.Equal(4, (int)api.Post("api/report/index", new { HospitalId = D.Hospital }, token)["State"]);
            Assert.Equal(4, (int)api.Post("api/report/menu", new { HospitalId = D.Hospital }, token)["State"]);
        }

        [Fact]
        public void IndexQueriesTakeOnlyTheGivenPeriodKeys()
        {
            var repository = api.Get<PerforReportRepository>();
            // Only the three given periods are queried. 2018-03 门诊 material is 1500 / 4500 =
            // 33.33%, 2019-02 has no material fees and shows 0, and 2019-03 gives 住院 20000 / 40000
            // = 50% and 门诊 2000 / 11000 = 18.18%.
            Assert.Equal("2018-03 门诊 33.33;2019-02 住院 0;2019-02 门诊 0;2019-03 住院 50;2019-03 门诊 18.18",
                Rows(repository.IndexMaterialRatio(D.Hospital, "2019-03", "2018-03", "2019-02")));
            // Of the three keys, only 2019-03 has data: 147000 paid over 51000 income gives
            // 288.24%.
            Assert.Equal("2019-03 绩效发放金额占全院收入占比 288.24", Rows(repository.IndexPerforRatio(D.Hospital, "2019-03", "2017-03", "2019-01")));
        }

        [Fact]
        public void FeeAverageCountsEachDepartmentsPersonTimeOnce()
        {
            var repository = api.Get<PerforReportRepository>();
            // 内科's person time of 100 appears on three category rows but is counted once: 11000 /
            // 150 = 73.33 instead of 11000 / 350.
            Assert.Equal("2019-03 门诊 73.33", Rows(repository.OutFeeAvg(D.Hospital, new List<string> { "2019-03" })));
        }

        [Fact]
        public void ReportQueriesKeepToTheHospitalAndGeneratedAllots()
        {
            var repository = api.Get<PerforReportRepository>();
            // Called with the other hospital, the query returns only its own fee of 99999, with no
            // rows of the main hospital.
            Assert.Equal("2019-03 业务总收入 99999", Rows(repository.GeneralIncome(new ReportRequest { HospitalId = D.OtherHospital })));
            Assert.Equal("2019-03 他院内科 7777", Rows(repository.DoctorAvg(new ReportRequest { HospitalId = D.OtherHospital })));
            // The ungenerated 2019-04 allot of the main hospital never appears.
            Assert.DoesNotContain(repository.DoctorAvg(new ReportRequest { HospitalId = D.Hospital }), r => r.Y == "2019-04");
        }
    }
}

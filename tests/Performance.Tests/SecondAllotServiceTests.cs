/*
 * Checks the second-allotment service against a real test database, one freshly seeded hospital
 * per test so that no test sees another's rows. NewHospital seeds the results and User adds a
 * department user. GetSecondList then creates the department's second allotments, and the tests
 * work on those. Service is resolved again on every access, so each call runs in its own scope,
 * much like a separate request. TestDb contexts are used directly, both to add rows the service
 * does not write and to read back what it stored. The usual order is list, UseTemp, SaveValue,
 * AuditSubmit, then ConfirmAudit, after which approved rows appear in ag_compute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Services;
using Xunit;

namespace Performance.Tests
{
    /// <summary>
    /// 科室二次绩效（SecondAllotService，按程序的服务容器取得）：列表与详情、录入与计算、模板、工作量项、审核、其他来源
    /// </summary>
    [Collection("api")]
    public class SecondAllotServiceTests
    {
        /// <summary>
        /// Department that seeded results and users default to; 骨科 is seeded beside it so tests can
        /// show one department's data does not leak into the other's.
        /// </summary>
        private const string Dept = "心内科";
        /// <summary>
        /// Collection fixture shared by every class in the "api" collection; it is the only route
        /// to the program's service container.
        /// </summary>
        private readonly ApiFixture api;

        public SecondAllotServiceTests(ApiFixture api) => this.api = api;

        /// <summary>
        /// 每次取新作用域里的服务，如同一次请求
        /// </summary>
        private SecondAllotService Service => api.Get<SecondAllotService>();

        /// <summary>
        /// 新医院：2024 年 1 月已归档（8）、2 月已生成（6）、3 月未生成（3）的绩效；心内科、骨科护士的实发为 月份×1000，
        /// 心内科 2 月护士长 500；2 月满勤天数 29
        /// </summary>
        private static int NewHospital()
        {
            // Each test calls this for its own hospital, so a test's lists never contain rows
            // created by another test.
            using var db = TestDb.Context();
            var hospital = new sys_hospital { HosName = "二次绩效测试医院", States = 1 };
            db.sys_hospital.Add(hospital);
            // Saving here assigns hospital.ID, which the allot rows below need as their
            // HospitalId.
            db.SaveChanges();
            // Three months with states 8, 6 and 3; the list test expects entries only for January
            // and February, so an allot in state 3 gets no second allotment.
            var allots = new[] { (1, 8), (2, 6), (3, 3) }.Select(t => new per_allot { HospitalId = hospital.ID, Year = 2024, Month = t.Item1, States = t.Item2 }).ToList();
            db.per_allot.AddRange(allots);
            // Saved before the loop so every allot.ID exists when the res_account rows reference
            // it.
            db.SaveChanges();
            // Two nurse rows per month and department: January 1000, February 2000, March 3000.
            foreach (var allot in allots)
                foreach (var dept in new[] { Dept, "骨科" })
                    db.res_account.Add(new res_account { AllotID = allot.ID, UnitType = (int)UnitType.护士, Department = dept, AccountingUnit = dept, RealGiveFee = 1000 * allot.Month });
            // Only February has a head-nurse row, which is why a role-2 user sees exactly one list
            // entry.
            db.res_account.Add(new res_account { AllotID = allots[1].ID, UnitType = (int)UnitType.护士长, Department = Dept, AccountingUnit = Dept, RealGiveFee = 500 });
            // No Department, so this 29 applies hospital-wide; the detail test adds a 骨科-only 31
            // to show it does not replace this value for 心内科.
            db.cof_again.Add(new cof_again { AllotID = allots[1].ID, Type = 3, TypeName = "满勤天数", Value = 29 });
            db.SaveChanges();
            return hospital.ID;
        }

        /// <summary>
        /// 医院里某科室的用户，种子角色 3 护士长（NurseRole）或 2 科主任（DirectorRole）
        /// </summary>
        private static int User(int hospitalId, int roleId, string department = Dept)
        {
            using var db = TestDb.Context();
            // A random 12-character hex suffix keeps logins distinct across the many users the
            // tests create.
            var user = new sys_user { Login = "second" + Guid.NewGuid().ToString("N").Substring(0, 12), Department = department, States = 1 };
            db.sys_user.Add(user);
            // SaveChanges first so user.ID exists for the role and hospital link rows.
            db.SaveChanges();
            // Both links are needed: the list tests get different results for roles 3 and 2 in the
            // same department, and a hospital without allots is reported through the user's
            // hospital link.
            db.sys_user_role.Add(new sys_user_role { UserID = user.ID, RoleID = roleId });
            db.sys_user_hospital.Add(new sys_user_hospital { UserID = user.ID, HospitalID = hospitalId });
            db.SaveChanges();
            return user.ID;
        }

        /// <summary>
        /// 科室护士 2 月的二次绩效 ID
        /// </summary>
        private int Second(int hospitalId, string department = Dept) =>
            Service.GetSecondList(User(hospitalId, 3, department)).Single(t => t.Month == 2).Id;

        /// <summary>
        /// One request shape serves UseTemp, GetSecondDetail and RefreshTemp; GetTemp shows tempId
        /// 1 is 科室二次分配模板 and 6 is 其他来源.
        /// </summary>
        private static UseTempRequest Temp(int hospitalId, int secondId, int tempId = 1, string department = Dept) =>
            new UseTempRequest { HospitalId = hospitalId, Department = department, UnitType = "护士", SecondId = secondId, TempId = tempId };

        /// <summary>
        /// Type 2 is the default for body cells and Rows passes 1 for the header row at -1; Sort
        /// orders the detail heads, so 岗位 at 2 comes before the amount at 9.
        /// </summary>
        private static ag_fixatitem Item(int secondId, int row, string name, string value, int type = 2, decimal sort = 1) =>
            new ag_fixatitem { SecondId = secondId, UnitType = "护士", RowNumber = row, ItemName = name, ItemValue = value, Type = type, Sort = sort, SourceType = 1 };

        /// <summary>
        /// 表头行发放月份，张三（护士，700）、李四（300）两行
        /// </summary>
        private static List<ag_fixatitem> Rows(int secondId) => new List<ag_fixatitem>
        {
            Item(secondId, -1, "发放月份", "2024年02月", 1),
            Item(secondId, 1, "姓名", "张三"), Item(secondId, 1, "岗位", "护士", 2, 2), Item(secondId, 1, "实发绩效工资金额", "700", 2, 9),
            Item(secondId, 2, "姓名", "李四"), Item(secondId, 2, "实发绩效工资金额", "300", 2, 9),
        };

        private void Submit(int secondId)
        {
            // Resolved once so GetSecondallot and AuditSubmit run in the same scope; reading
            // Service twice would give two scopes.
            var service = Service;
            Assert.True(service.AuditSubmit(service.GetSecondallot(secondId), 1));
        }

        /// <summary>
        /// Returns stored ag_compute rows in insert order as (name, post, job number, amount), so
        /// whole rows can be compared at once; .Value throws if an amount is null.
        /// </summary>
        private static List<(string, string, string, decimal)> Computes(int secondId)
        {
            using var db = TestDb.Context();
            // AsEnumerable leaves the filtering and ordering in the database query and runs the
            // tuple projection in memory.
            return db.ag_compute.Where(t => t.SecondId == secondId).OrderBy(t => t.Id).AsEnumerable().Select(t => (t.PersonName, t.WorkPost, t.JobNumber, t.RealGiveFee.Value)).ToList();
        }

        private static List<ag_fixatitem> Saved(int secondId)
        {
            // Raw stored items, bypassing the detail view, to see exactly what SaveValue, UseTemp
            // and RefreshTemp wrote.
            using var db = TestDb.Context();
            return db.ag_fixatitem.Where(t => t.SecondId == secondId).ToList();
        }

        [Fact]
        public void ListCreatesTheDepartmentsSecondAllotsOfGeneratedAllotsOnce()
        {
            var hospitalId = NewHospital();
            // Role 3 sees January archived (IsArchive 1, 1000) and February open (IsArchive 0,
            // 2000); March is absent.
            var list = Service.GetSecondList(User(hospitalId, 3));
            Assert.Equal(new[] { (1, 1, 1000m), (2, 0, 2000m) }, list.OrderBy(t => t.Month).Select(t => (t.Month.Value, t.IsArchive, t.RealGiveFee.Value)));
            Assert.All(list, t => Assert.Equal(("护士", 1, Dept), (t.UnitType, t.Status.Value, t.Department)));
            // A second user of the same department gets the same IDs, so the rows are created on
            // first listing and reused after.
            Assert.Equal(list.Select(t => t.Id).OrderBy(t => t), Service.GetSecondList(User(hospitalId, 3)).Select(t => t.Id).OrderBy(t => t));
            // Role 2 sees only the head-nurse row, 500, since only February has one.
            var head = Assert.Single(Service.GetSecondList(User(hospitalId, 2)));
            Assert.Equal(("护士长", 500m), (head.UnitType, head.RealGiveFee.Value));
        }

        [Fact]
        public void ListOfADepartmentWithoutResultsIsEmptyAndBadUsersAreRefused()
        {
            var hospitalId = NewHospital();
            // A department with no res_account rows yields null rather than an empty list.
            Assert.Null(Service.GetSecondList(User(hospitalId, 3, "眼科")));
            // An unknown user id is refused with NotImplementedException and this message.
            Assert.Equal("人员ID无效", Assert.Throws<NotImplementedException>(() => Service.GetSecondList(int.MaxValue)).Message);
            using (var db = TestDb.Context())
            {
                // A hospital with no allot at all produces the second refusal message.
                var empty = new sys_hospital { HosName = "无绩效医院", States = 1 };
                db.sys_hospital.Add(empty);
                db.SaveChanges();
                hospitalId = empty.ID;
            }
            Assert.Equal("该医院未生成绩效", Assert.Throws<NotImplementedException>(() => Service.GetSecondList(User(hospitalId, 3))).Message);
        }

        [Fact]
        public void DetailShowsTheTemplateHeadsAndTheConfiguredValues()
        {
            var hospitalId = NewHospital();
            var secondId = Second(hospitalId);
            using (var db = TestDb.Context())
            {
                // 别的科室同名的配置不用，也不和本院的冲突
                db.cof_again.Add(new cof_again { AllotID = db.per_allot.Single(t => t.HospitalId == hospitalId && t.Month == 2).ID, Department = "骨科", Type = 3, TypeName = "满勤天数", Value = 31 });
                db.SaveChanges();
            }
            // With no template chosen yet, detail fails instead of returning empty heads.
            Assert.Equal("当前科室暂未配置绩效模板", Assert.Throws<PerformanceException>(() => Service.GetSecondDetail(Temp(hospitalId, secondId))).Message);
            Assert.True(Service.UseTemp(Temp(hospitalId, secondId)));
            var detail = Service.GetSecondDetail(Temp(hospitalId, secondId));
            // The three header fields come first, then the template's body columns in Sort order.
            Assert.Equal(new[] { "发放月份", "绩效合计(考核后)", "满勤天数", "姓名", "岗位", "实发绩效工资金额" }, detail.HeadItems.Select(t => t.FiledName));
            var values = detail.BodyItems.ToDictionary(t => t.FiledName, t => t.Value);
            // 2000 is February's nurse total for 心内科 and 29 the hospital-wide value, not 骨科's 31.
            Assert.Equal(("2024年02月", 2000m, 29m), (values["发放月份"], decimal.Parse(values["绩效合计(考核后)"]), decimal.Parse(values["满勤天数"])));
        }

        [Fact]
        public void DetailOfTheNextMonthBringsTheNamesOfTheLastOne()
        {
            var hospitalId = NewHospital();
            var secondId = Second(hospitalId);
            Service.UseTemp(Temp(hospitalId, secondId));
            // These saved February rows are the latest data that the April detail draws names
            // from.
            Service.SaveValue(Rows(secondId));
            using (var db = TestDb.Context())
            {
                // April in state 6, so the next listing creates an April second allotment for 心内科.
                var allot = new per_allot { HospitalId = hospitalId, Year = 2024, Month = 4, States = 6 };
                db.per_allot.Add(allot);
                db.SaveChanges();
                db.res_account.Add(new res_account { AllotID = allot.ID, UnitType = (int)UnitType.护士, Department = Dept, AccountingUnit = Dept, RealGiveFee = 4000 });
                db.SaveChanges();
            }
            var next = Service.GetSecondList(User(hospitalId, 3)).Single(t => t.Month == 4).Id;
            var body = Service.GetSecondDetail(Temp(hospitalId, next)).BodyItems;
            // Only 姓名 and 岗位 carry over for rows 1 and 2; the 700 and 300 amounts do not.
            Assert.Equal(new[] { (1, "张三"), (1, "护士"), (2, "李四") }, body.Where(t => t.RowNumber > 0).Select(t => (t.RowNumber, t.Value)));
        }

        [Fact]
        public void SavedValuesAreUpdatedAndDroppedRowsDeleted()
        {
            var hospitalId = NewHospital();
            var secondId = Second(hospitalId);
            Service.UseTemp(Temp(hospitalId, secondId));
            Assert.True(Service.SaveValue(Rows(secondId)));
            // The second save omits row 2 and changes 张三's amount to 800, so the stored row must
            // be updated and 李四's cells deleted.
            var rows = Rows(secondId).Where(t => t.RowNumber != 2).ToList();
            rows.Single(t => t.ItemName == "实发绩效工资金额").ItemValue = "800";
            Assert.True(Service.SaveValue(rows));
            var body = Service.GetSecondDetail(Temp(hospitalId, secondId)).BodyItems;
            // Body order is header row -1 first, then row 1's cells by Sort.
            Assert.Equal(new[] { (-1, "2024年02月"), (1, "张三"), (1, "护士"), (1, "800") }, body.Select(t => (t.RowNumber, t.Value)));
            // A null second argument with a valid id clears every saved item of that second
            // allotment.
            Assert.True(Service.DelValue(secondId, null));
            Assert.Empty(Saved(secondId));
            // Id 0 is refused before any lookup, while a missing id on save reports that it does
            // not exist.
            Assert.Equal("二次绩效Id无效", Assert.Throws<PerformanceException>(() => Service.DelValue(0, null)).Message);
            Assert.Equal("二次绩效ID不存在", Assert.Throws<PerformanceException>(() => Service.SaveValue(Rows(int.MaxValue))).Message);
        }

        [Fact]
        public void ComputeIsSavedOncePerPerson()
        {
            var hospitalId = NewHospital();
            var secondId = Second(hospitalId);
            Assert.True(Service.SaveCompute(new List<ag_compute> { new ag_compute { SecondId = secondId, Department = Dept, PersonName = "张三", WorkPost = "护士", RealGiveFee = 700 } }));
            // Same SecondId and PersonName updates the stored row: the amount becomes 800, and
            // WorkPost keeps 护士 though this entry leaves it null.
            Assert.True(Service.SaveCompute(new List<ag_compute> { new ag_compute { SecondId = secondId, Department = Dept, PersonName = "张三", RealGiveFee = 800 } }));
            Assert.Equal(new[] { ("张三", "护士", (string)null, 800m) }, Computes(secondId));
            // An unknown SecondId is refused, so compute rows are never stored without an existing
            // second allotment.
            Assert.Equal("二次绩效ID不存在", Assert.Throws<PerformanceException>(() => Service.SaveCompute(new List<ag_compute> { new ag_compute { SecondId = int.MaxValue } })).Message);
        }

        [Fact]
        public void ChangingTheTemplateRefreshesOnlyTheDepartmentsRows()
        {
            var hospitalId = NewHospital();
            var secondId = Second(hospitalId);
            // 骨科's February second allotment, used to show that changing 心内科's template leaves it
            // untouched.
            var other = Second(hospitalId, "骨科");
            Service.UseTemp(Temp(hospitalId, secondId));
            Service.UseTemp(Temp(hospitalId, other, 1, "骨科"));
            // Each department gets an item, 旧项目, that the template does not have.
            Service.SaveValue(Rows(secondId).Append(Item(secondId, 1, "旧项目", "1")).ToList());
            Service.SaveValue(Rows(other).Append(Item(other, 1, "旧项目", "1")).ToList());
            // Re-applying template 1 drops 旧项目 for 心内科 and refills the header row, so 绩效合计(考核后)
            // reads 2000.
            Assert.True(Service.UseTemp(Temp(hospitalId, secondId)));
            var names = Saved(secondId).ToDictionary(t => (t.RowNumber, t.ItemName), t => t.ItemValue);
            Assert.False(names.ContainsKey((1, "旧项目")));
            Assert.Equal(2000m, decimal.Parse(names[(-1, "绩效合计(考核后)")]));
            // 骨科 still has its 旧项目, so the refresh was limited to one department.
            Assert.Contains(Saved(other), t => t.ItemName == "旧项目");
            // 存的项目一个也不在模板里：全部换掉，表头行补上
            var fresh = NewHospital();
            var third = Second(fresh);
            Service.UseTemp(Temp(fresh, third));
            Service.SaveValue(new List<ag_fixatitem> { Item(third, 1, "旧项目", "1") });
            Assert.True(Service.UseTemp(Temp(fresh, third)));
            Assert.Equal(new HashSet<string> { "发放月份", "绩效合计(考核后)", "满勤天数" }, Saved(third).Select(t => t.ItemName).ToHashSet());
            // After the changes above, GetTemp marks template 1 as selected for 心内科 and template 6
            // as not.
            var temps = Service.GetTemp(hospitalId, Dept).Where(t => t.Id == 1 || t.Id == 6);
            Assert.Equal(new[] { (1, "科室二次分配模板", true), (6, "其他来源", false) }, temps.Select(t => (t.Id, t.TempName, t.IsSelected)));
        }

        [Fact]
        public void RefreshAddsNewWorkloadColumnsAndKeepsTheOrder()
        {
            var hospitalId = NewHospital();
            var secondId = Second(hospitalId);
            // Refresh before any template is chosen fails on the template id.
            Assert.Equal("参数usetempId 无效", Assert.Throws<PerformanceException>(() => Service.RefreshTemp(Temp(hospitalId, secondId))).Message);
            Service.UseTemp(Temp(hospitalId, secondId));
            // A template is chosen but nothing is saved yet, which is a separate failure.
            Assert.Equal("未录入数据", Assert.Throws<PerformanceException>(() => Service.RefreshTemp(Temp(hospitalId, secondId))).Message);
            var rows = Rows(secondId);
            // A factor on the amount cells checks that refresh keeps existing factors.
            rows.Where(t => t.ItemName == "实发绩效工资金额").ToList().ForEach(t => t.FactorValue = 1.5m);
            Service.SaveValue(rows);
            // New workload column 夜班 with Sort 5, between 岗位 at 2 and the amount at 9.
            Service.WorkloadAdd(new WorkloadRequest { HospitalId = hospitalId, Department = Dept, UnitType = "护士", ItemName = "夜班", Sort = 5 });
            Service.RefreshTemp(Temp(hospitalId, secondId));
            var saved = Saved(secondId);
            // Refresh adds 夜班 to the header row and to both body rows, one cell each.
            Assert.Equal(new[] { -1, 1, 2 }, saved.Where(t => t.ItemName == "夜班").Select(t => t.RowNumber.Value).OrderBy(t => t));
            // The amount cell keeps its Sort 9 and factor 1.5 through the refresh.
            Assert.Equal((9m, 1.5m), (saved.First(t => t.ItemName == "实发绩效工资金额").Sort.Value, saved.First(t => t.ItemName == "实发绩效工资金额").FactorValue.Value));
            Submit(secondId);
            var heads = Service.GetSecondDetail(Temp(hospitalId, secondId)).HeadItems;
            // Heads are ordered by Sort, so 夜班 at 5 lands between 岗位 and 实发绩效工资金额.
            Assert.Equal(new[] { "发放月份", "绩效合计(考核后)", "满勤天数", "姓名", "岗位", "夜班", "实发绩效工资金额" }, heads.Select(t => t.FiledName));
        }

        [Fact]
        public void WorkloadItemsAreAddedUpdatedAndDeleted()
        {
            var hospitalId = NewHospital();
            var request = new WorkloadRequest { HospitalId = hospitalId, Department = Dept, UnitType = "护士", ItemName = "夜班", FactorValue = 2, Sort = 5 };
            Assert.True(Service.WorkloadAdd(request));
            var work = Assert.Single(Service.GetWorkloadList(request));
            // ItemId is "Feild" followed by the row id, so an item with id 42 gets Feild42; this
            // is the FiledId used by GetHeadItems.
            Assert.Equal(($"Feild{work.Id}", 2m, 5m), (work.ItemId, work.FactorValue.Value, work.Sort.Value));
            // A second add with the same name in the same department and unit type is refused.
            Assert.Equal("项目名称重复", Assert.Throws<PerformanceException>(() => Service.WorkloadAdd(request)).Message);
            Assert.True(Service.WorkloadAdd(new WorkloadRequest { HospitalId = hospitalId, Department = Dept, UnitType = "护士", ItemName = "白班" }));
            var update = new WorkloadRequest { Id = work.Id, HospitalId = hospitalId, Department = Dept, UnitType = "护士", ItemName = "白班", FactorValue = 3, Sort = 6 };
            // Renaming to a name another item already has is also refused.
            Assert.Equal("项目名称重复", Assert.Throws<PerformanceException>(() => Service.WorkloadUpdate(update)).Message);
            update.ItemName = "大夜班";
            Assert.True(Service.WorkloadUpdate(update));
            // The workload item shows up as a UserWrite head carrying the updated name, factor and
            // sort.
            var head = Service.GetHeadItems(1, hospitalId, Dept, "护士").Single(t => t.FiledId == work.ItemId);
            Assert.Equal(("大夜班", (int)HeadType.UserWrite, 3m, 6m), (head.FiledName, head.Type.Value, head.FactorValue.Value, head.Sort.Value));
            Assert.True(Service.WorkloadDelete(work.Id));
            var rest = Assert.Single(Service.GetWorkloadList(request));
            // The item added without FactorValue or Sort comes back with 1 for both.
            Assert.Equal(("白班", 1m, 1m), (rest.ItemName, rest.FactorValue.Value, rest.Sort.Value));
        }

        [Fact]
        public void ApprovedSecondAllotIsSavedAsComputeRows()
        {
            var hospitalId = NewHospital();
            var secondId = Second(hospitalId);
            // 骨科 picks template 6 with no second allotment; 心内科's own choice below still submits
            // as template data.
            Service.UseTemp(Temp(hospitalId, 0, 6, "骨科"));
            Service.UseTemp(Temp(hospitalId, secondId));
            // Template chosen but no values saved, so submission fails.
            Assert.Equal("提交时未检测到数据!", Assert.Throws<PerformanceException>(() => Submit(secondId)).Message);
            Service.SaveValue(Rows(secondId));
            Submit(secondId);
            var second = Service.GetSecondallot(secondId);
            // Status 2 after submission, SubmitType 1 for template data (other sources give 2),
            // and UseTempId 1.
            Assert.Equal((2, 1, 1), (second.Status.Value, second.SubmitType.Value, second.UseTempId.Value));
            Assert.Equal(secondId, Assert.Single(Service.AuditList(0, second.AllotId.Value)).Id);
            // Once submitted, compute rows can no longer be saved.
            Assert.Equal("二次绩效已提交，无法重复提交", Assert.Throws<PerformanceException>(() => Service.SaveCompute(new List<ag_compute> { new ag_compute { SecondId = secondId } })).Message);
            // User 7 approves, giving status 3 and remark 审核通过; each body row becomes an
            // ag_compute row, with 李四's post null because he has no 岗位 cell.
            Assert.True(Service.ConfirmAudit(7, new SecondAuditRequest { SecondId = secondId, IsPass = 1 }));
            second = Service.GetSecondallot(secondId);
            Assert.Equal((3, 7, "审核通过"), (second.Status.Value, second.AuditUser.Value, second.Remark));
            Assert.Equal(new[] { ("张三", "护士", (string)null, 700m), ("李四", null, null, 300m) }, Computes(secondId));
            // Status is no longer 2 after approval, so a second approval is refused.
            Assert.Equal("该绩效未提交至审核，请确认", Assert.Throws<PerformanceException>(() => Service.ConfirmAudit(7, new SecondAuditRequest { SecondId = secondId, IsPass = 1 })).Message);
        }

        [Fact]
        public void RejectedSecondAllotCanBeSubmittedAgain()
        {
            var hospitalId = NewHospital();
            var secondId = Second(hospitalId);
            Service.UseTemp(Temp(hospitalId, secondId));
            Service.SaveValue(Rows(secondId));
            Submit(secondId);
            // IsPass 2 rejects: status 4, the remark is kept, the template choice is cleared and
            // nothing reaches ag_compute.
            Assert.True(Service.ConfirmAudit(7, new SecondAuditRequest { SecondId = secondId, IsPass = 2, Remark = "金额有误" }));
            var second = Service.GetSecondallot(secondId);
            Assert.Equal((4, (int?)null, "金额有误"), (second.Status.Value, second.UseTempId, second.Remark));
            Assert.Empty(Computes(secondId));
            // The rejected state allows submitting again, which returns the status to 2.
            Submit(secondId);
            Assert.Equal(2, Service.GetSecondallot(secondId).Status);
        }

        [Fact]
        public void OtherSourcesAreSavedAndApproved()
        {
            var hospitalId = NewHospital();
            var secondId = Second(hospitalId);
            // Template 6 keeps its rows as ag_othersource records instead of fixat items.
            Service.UseTemp(Temp(hospitalId, secondId, 6));
            Assert.Null(Service.OtherList(secondId));
            var saved = Service.OtherSave(secondId, new List<ag_othersource>
            {
                new ag_othersource { WorkNumber = "001", Name = "赵六", WorkPost = "护士", Amount = 3000 },
                new ag_othersource { WorkNumber = "002", Name = "钱七", WorkPost = "护师", Amount = 2000 },
            });
            // The existing Id updates 赵六 to 3500, 孙八 is added, and 钱七, who is missing from this
            // list, is removed.
            Service.OtherSave(secondId, new List<ag_othersource>
            {
                new ag_othersource { Id = saved.Single(t => t.Name == "赵六").Id, WorkNumber = "001", Name = "赵六", Amount = 3500 },
                new ag_othersource { WorkNumber = "003", Name = "孙八", Amount = 1000 },
            });
            Assert.Equal(new[] { ("赵六", 3500m), ("孙八", 1000m) }, Service.OtherList(secondId).Select(t => (t.Name, t.Amount.Value)));
            Submit(secondId);
            // SubmitType 2 marks data from other sources.
            Assert.Equal(2, Service.GetSecondallot(secondId).SubmitType);
            Assert.True(Service.ConfirmAudit(7, new SecondAuditRequest { SecondId = secondId, IsPass = 1 }));
            // Approved other-source rows become ag_compute rows, with WorkNumber as job number and
            // no post.
            Assert.Equal(new[] { ("赵六", (string)null, "001", 3500m), ("孙八", null, "003", 1000m) }, Computes(secondId));
        }
    }
}

/*
 * Runs services from the program's container: configuration, hospitals, menus, employees,
 * guarantees, budgets, assessments and computed results. Each test builds its own rows for them to
 * work on. The constructor opens one scope and takes its PerformanceDbContext. Save writes through
 * that context, and the services come from the same scope, so reads made after a service call see
 * what it changed. NewHospital and NewAllot create fresh, uniquely named rows, so tests never
 * share data. Each region groups the tests for one service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Services;
using Xunit;

namespace Performance.Tests
{
    /// <summary>
    /// 控制器未调用的服务（issue 12）：从程序的服务容器取服务，在自建数据上执行
    /// </summary>
    [Collection("api")]
    public class ServiceCallTests
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own scope.
        /// </summary>
        private readonly IServiceProvider scope;
        /// <summary>
        /// Taken from the same scope as the services; used both for seeding and for checking what
        /// the services wrote.
        /// </summary>
        private readonly PerformanceDbContext db;

        public ServiceCallTests(ApiFixture api)
        {
            scope = api.Scope();
            db = scope.GetRequiredService<PerformanceDbContext>();
        }

        /// <summary>
        /// Repeated calls within one test resolve from the same scope.
        /// </summary>
        private T Svc<T>() => scope.GetRequiredService<T>();

        /// <summary>
        /// Adds and saves at once, so the generated ID is already set on the returned entity when
        /// it is used as a foreign key.
        /// </summary>
        private T Save<T>(T entity) where T : class
        {
            db.Add(entity);
            db.SaveChanges();
            return entity;
        }

        /// <summary>
        /// isOpen sets all four feature switches together; the Copy test passes 2 and expects the
        /// switched-off defaults. The GUID keeps hospital names unique.
        /// </summary>
        private sys_hospital NewHospital(int isOpen = 1) => Save(new sys_hospital
        {
            HosName = "服务测试医院" + Guid.NewGuid().ToString("N"),
            States = 1,
            IsOpenDrugprop = isOpen,
            IsOpenDirector = isOpen,
            IsOpenIncome = isOpen,
            IsOpenWorkYear = isOpen
        });

        /// <summary>
        /// hospitalId 0 creates a new hospital; the defaults are February 2020, state 6.
        /// </summary>
        private per_allot NewAllot(int hospitalId = 0, int year = 2020, int month = 2, int states = 6) =>
            Save(new per_allot { HospitalId = hospitalId == 0 ? NewHospital().ID : hospitalId, Year = year, Month = month, States = states });

        private int NewUserId() => Save(new sys_user { Login = "svc" + Guid.NewGuid().ToString("N"), States = 1 }).ID;

        #region ConfigService

        [Fact]
        public void Config_DirectorCrud()
        {
            var svc = Svc<ConfigService>();
            var allot = NewAllot();
            // Insert returns the saved row, with its new ID and the request's AllotID.
            var added = svc.DireInsert(new DirectorRequest { AllotID = allot.ID, TypeName = "临床科室", JobTitle = "科主任", Value = 1.5m });
            Assert.True(added.ID > 0);
            Assert.Equal(allot.ID, added.AllotID);
            // Update looks the row up by ID and returns it with the new values.
            Assert.Equal(1.2m, svc.DireUpdate(new DirectorRequest { ID = added.ID, TypeName = "临床科室", JobTitle = "副主任", Value = 1.2m }).Value);
            Assert.Equal("副主任", svc.GetDireList(allot.ID).Single().JobTitle);
            Assert.True(svc.DireDelete(new DirectorRequest { ID = added.ID }));
            // Once the last row is deleted, the list call returns null rather than an empty list;
            // the other configuration lists below behave the same way.
            Assert.Null(svc.GetDireList(allot.ID));
        }

        [Fact]
        public void Config_DrugpropCrud()
        {
            var svc = Svc<ConfigService>();
            var allot = NewAllot();
            var added = svc.DrugInsert(new DrugpropRequest { AllotID = allot.ID, MinRange = 0, MaxRange = 0.3m, Value = 1 });
            Assert.Equal(allot.ID, added.AllotID);
            svc.DrugUpdate(new DrugpropRequest { ID = added.ID, MinRange = 0, MaxRange = 0.4m, Value = 0.9m });
            Assert.Equal(0.4m, svc.GetDrugList(allot.ID).Single().MaxRange);
            Assert.True(svc.DrugDelete(new DrugpropRequest { ID = added.ID }));
            Assert.Null(svc.GetDrugList(allot.ID));
        }

        [Fact]
        public void Config_DrugtypeCrud()
        {
            var svc = Svc<ConfigService>();
            var allot = NewAllot();
            var added = svc.DrugtypeInsert(new DrugpropRequest { AllotID = allot.ID, Charge = "西药费", ChargeType = "药费" });
            svc.DrugtypeUpdate(new DrugpropRequest { ID = added.ID, Charge = "中成药费", ChargeType = "药费" });
            Assert.Equal("中成药费", svc.GetDrugtypeList(allot.ID).Single().Charge);
            Assert.True(svc.DrugtypeDelete(new DrugpropRequest { ID = added.ID }));
            Assert.Null(svc.GetDrugtypeList(allot.ID));
        }

        [Fact]
        public void Config_IncomeCrud()
        {
            var svc = Svc<ConfigService>();
            var allot = NewAllot();
            var added = svc.IncomeInsert(new IncomeRequest { AllotID = allot.ID, SheetNameKeyword = "门诊", UnitName = "医生组", Value = 1 });
            Assert.Equal(allot.ID, added.AllotID);
            svc.IncomeUpdate(new IncomeRequest { ID = added.ID, SheetNameKeyword = "住院", UnitName = "护理组", Value = 0.8m });
            var row = svc.GetIncomeList(allot.ID).Single();
            Assert.Equal(("住院", "护理组", 0.8m), (row.SheetNameKeyword, row.UnitName, row.Value.Value));
            Assert.True(svc.IncomeDelete(new IncomeRequest { ID = added.ID }));
            Assert.Null(svc.GetIncomeList(allot.ID));
        }

        [Fact]
        public void Config_WorkyearCrud()
        {
            var svc = Svc<ConfigService>();
            var allot = NewAllot();
            var added = svc.WorkInsert(new WorkyearRequest { AllotID = allot.ID, MinRange = 0, MaxRange = 5, Value = 1 });
            Assert.Equal(allot.ID, added.AllotID);
            svc.WorkUpdate(new WorkyearRequest { ID = added.ID, MinRange = 0, MaxRange = 10, Value = 1.1m });
            Assert.Equal(10m, svc.GetWorkList(allot.ID).Single().MaxRange);
            Assert.True(svc.WorkDelete(new WorkyearRequest { ID = added.ID }));
            Assert.Null(svc.GetWorkList(allot.ID));
        }

        [Fact]
        public void Config_WorkItemCrud()
        {
            var svc = Svc<ConfigService>();
            var allot = NewAllot();
            var added = svc.WorkItemInsert(new WorkItemRequest { AllotID = allot.ID, Item = "门诊人次" });
            Assert.Equal(allot.ID, added.AllotID);
            svc.WorkItemUpdate(new WorkItemRequest { ID = added.ID, Item = "手术台次" });
            Assert.Equal("手术台次", svc.GetWorkItems(allot.ID).Single().Item);
            // The delete method is called WorkItemkDelete and is used under that name.
            Assert.True(svc.WorkItemkDelete(new WorkItemRequest { ID = added.ID }));
            Assert.Null(svc.GetWorkItems(allot.ID));
        }

        [Fact]
        public void Config_AgainCrud()
        {
            var svc = Svc<ConfigService>();
            var allot = NewAllot();
            var added = svc.AgainInsert(new CofAgainRequest { AllotID = allot.ID, Type = 1, TypeName = "工作量绩效占比", Value = 0.5m });
            Assert.Equal(allot.ID, added.AllotID);
            svc.AgainUpdate(new CofAgainRequest { ID = added.ID, Type = 2, TypeName = "职称绩效占比", Value = 0.4m });
            Assert.Equal("职称绩效占比", svc.GetAgainList(allot.ID).Single().TypeName);
            Assert.True(svc.AgainDelete(new CofAgainRequest { ID = added.ID }));
            Assert.Null(svc.GetAgainList(allot.ID));
        }

        [Fact]
        public void Config_MissingIdThrows()
        {
            var svc = Svc<ConfigService>();
            // ID -1 never exists, so update and delete both throw PerformanceException.
            Assert.Throws<PerformanceException>(() => svc.DireUpdate(new DirectorRequest { ID = -1 }));
            Assert.Throws<PerformanceException>(() => svc.DrugtypeDelete(new DrugpropRequest { ID = -1 }));
            Assert.Throws<PerformanceException>(() => svc.AgainUpdate(new CofAgainRequest { ID = -1 }));
        }

        [Fact]
        public void Config_CopyTakesDefaultsForFirstAllotThenThePreviousOne()
        {
            var svc = Svc<ConfigService>();
            var hospital = NewHospital();
            var first = NewAllot(hospital.ID, 2020, 2);
            // For the hospital's first allot, Copy writes defaults: 3 director rows, 3 drug
            // ranges, 4 income rows, 3 work-year ranges and 3 drug types, plus 满勤天数 29 for
            // February 2020.
            svc.Copy(first);
            Assert.Equal(3, svc.GetDireList(first.ID).Count);
            Assert.Equal(3, svc.GetDrugList(first.ID).Count);
            Assert.Equal(4, svc.GetIncomeList(first.ID).Count);
            Assert.Equal(3, svc.GetWorkList(first.ID).Count);
            Assert.Equal(3, svc.GetDrugtypeList(first.ID).Count);
            Assert.Equal(29, svc.GetAgainList(first.ID).Single(t => t.TypeName == "满勤天数").Value);

            // One extra director row and one work item on the first allot, to show that the next
            // Copy copies the previous allot rather than the defaults.
            svc.DireInsert(new DirectorRequest { AllotID = first.ID, TypeName = "临床科室", JobTitle = "科长", Value = 1.1m });
            svc.WorkItemInsert(new WorkItemRequest { AllotID = first.ID, Item = "门诊人次" });
            var second = NewAllot(hospital.ID, 2020, 3);
            svc.Copy(second);
            // 3 default rows plus the one added gives 4.
            Assert.Equal(4, svc.GetDireList(second.ID).Count);
            Assert.Equal("门诊人次", svc.GetWorkItems(second.ID).Single().Item);
            // For March 2020 满勤天数 is 31, even though the previous allot's value was 29.
            Assert.Equal(31, svc.GetAgainList(second.ID).Single(t => t.TypeName == "满勤天数").Value);
        }

        [Fact]
        public void Config_CopyWithSwitchesOffUsesOneRangeAndValueOne()
        {
            var svc = Svc<ConfigService>();
            // With every switch at 2, Copy writes value 1 everywhere, single 0–1000 ranges for
            // drugs and work years, and no work items.
            var allot = NewAllot(NewHospital(isOpen: 2).ID);
            svc.Copy(allot);
            Assert.All(svc.GetDireList(allot.ID), t => Assert.Equal(1, t.Value));
            Assert.All(svc.GetIncomeList(allot.ID), t => Assert.Equal(1, t.Value));
            var drug = svc.GetDrugList(allot.ID).Single();
            Assert.Equal((0m, 1000m, 1m), (drug.MinRange.Value, drug.MaxRange.Value, drug.Value.Value));
            Assert.Equal(1000m, svc.GetWorkList(allot.ID).Single().MaxRange);
            Assert.Null(svc.GetWorkItems(allot.ID));
        }

        [Fact]
        public void Config_ClearDeletesImportedAndComputedRows()
        {
            // One row each in three tables, so Clear should report three affected rows.
            var allot = NewAllot();
            var sheet = Save(new per_sheet { AllotID = allot.ID, SheetName = "行政人员名单", SheetType = 1 });
            Save(new im_employee { AllotID = allot.ID, SheetID = sheet.ID, DoctorName = "张三" });
            Save(new res_compute { AllotID = allot.ID, EmployeeName = "张三" });
            Svc<ConfigService>().Clear(allot.ID);
            Assert.False(db.per_sheet.Any(t => t.AllotID == allot.ID));
            Assert.False(db.im_employee.Any(t => t.AllotID == allot.ID));
            Assert.False(db.res_compute.Any(t => t.AllotID == allot.ID));
            // Clear writes a single log_dbug entry for the allot, containing the affected row
            // count.
            Assert.Contains("受影响行数：3", db.log_dbug.Single(t => t.AllotID == allot.ID).Message);
        }

        [Fact]
        public void Config_ClearAgainDeletesSecondAllotRows()
        {
            // ClearAgain works by per_againallot id and removes ag_data and ag_againsituation
            // rows.
            var again = Save(new per_againallot { AllotID = NewAllot().ID });
            Save(new ag_data { AgainAllotID = again.ID, TypeName = "夜班费", CellValue = 1 });
            Save(new ag_againsituation { AgainAllotID = again.ID });
            Svc<ConfigService>().ClearAgain(again.ID);
            Assert.False(db.ag_data.Any(t => t.AgainAllotID == again.ID));
            Assert.False(db.ag_againsituation.Any(t => t.AgainAllotID == again.ID));
        }

        [Fact]
        public void Config_WorkHeaderListsWorkloadItems()
        {
            var svc = Svc<ConfigService>();
            var allot = NewAllot();
            // Without a workload sheet the header list is empty.
            Assert.Empty(svc.WorkHeader(allot.ID));
            var sheet = Save(new per_sheet { AllotID = allot.ID, SheetName = "3.1 医生组工作量", SheetType = 7 });
            // Two key columns and a duplicate item; WorkHeader returns only the distinct item
            // titles, in order.
            foreach (var cell in new[] { "核算单元（医生组）", "科室名称", "门诊人次", "手术台次", "门诊人次" })
                Save(new im_header { AllotID = allot.ID, SheetID = sheet.ID, CellValue = cell });
            Assert.Equal(new[] { "门诊人次", "手术台次" }, svc.WorkHeader(allot.ID).Select(t => t.Title));
        }

        #endregion

        #region HospitalService

        [Fact]
        public void Hospital_InsertUpdateDisableDelete()
        {
            var svc = Svc<HospitalService>();
            var name = "服务测试新医院" + Guid.NewGuid().ToString("N");
            // Insert returns the new hospital with HosID set and States 1.
            var added = svc.Insert(new HospitalRequest { HosName = name, ShortName = "新院", IsOpenDrugprop = 1 }, 1);
            Assert.True(added.HosID > 0);
            Assert.Equal((name, 1), (added.HosName, added.States.Value));
            // Inserting a second hospital with the same name throws.
            Assert.Throws<PerformanceException>(() => svc.Insert(new HospitalRequest { HosName = name }, 1));

            var updated = svc.Update(new HospitalRequest { ID = added.HosID, HosName = name + "改", ShortName = "改", HosLevel = "二级", States = 1, IsOpenDrugprop = 2 });
            Assert.Equal((name + "改", 2), (updated.HosName, updated.IsOpenDrugprop.Value));
            // Disabled stores the requested States, here 2.
            Assert.True(svc.Disabled(new HospitalRequest { ID = added.HosID, States = 2 }));
            Assert.Equal(2, svc.GetHopital(added.HosID).States);
            Assert.True(svc.Delete(new HospitalRequest { ID = added.HosID }));
            // Deleting an already deleted hospital throws.
            Assert.Throws<PerformanceException>(() => svc.Delete(new HospitalRequest { ID = added.HosID }));
        }

        [Fact]
        public void Hospital_UserHospitalsTellHowFarEachIsSetUp()
        {
            var svc = Svc<HospitalService>();
            var userId = NewUserId();
            // A user with no hospitals yields null, while user id 0 throws.
            Assert.Null(svc.GetUserHopital(userId));
            Assert.Throws<PerformanceException>(() => svc.GetUserHopital(0));

            var bare = NewHospital();
            var configured = NewHospital();
            var withFirst = NewHospital();
            var withAllot = NewHospital();
            // Three hospitals get a config row; on top of that, one gets per_first and one gets an
            // allot.
            foreach (var h in new[] { configured, withFirst, withAllot })
                Save(new sys_hospitalconfig { HospitalId = h.ID, DataBaseType = 1 });
            Save(new per_first { HospitalId = withFirst.ID });
            NewAllot(withAllot.ID);
            foreach (var h in new[] { bare, configured, withFirst, withAllot })
                Assert.True(svc.InsertUserHospital(userId, h.ID));

            var result = svc.GetUserHopital(userId).ToDictionary(t => t.HosID, t => t.HasConfig);
            // HasConfig is 0 with nothing, 1 with a config row, 2 with per_first as well, and 3
            // once an allot exists, even without per_first.
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { bare, configured, withFirst, withAllot }.Select(h => result[h.ID]));
            Assert.Equal(bare.HosName, svc.GetUserHopital(userId).Single(t => t.HosID == bare.ID).HosName);
        }

        #endregion

        #region MenuService

        [Fact]
        public void Menu_UserMenusComeAsATree()
        {
            var userId = NewUserId();
            var role = Save(new sys_role { RoleName = "菜单测试", States = 1 });
            Save(new sys_user_role { UserID = userId, RoleID = role.ID });
            var root = Save(new sys_menu { ParentID = 0, MenuName = "配置", Sort = 1, States = 1 });
            // Inserted before the Sort 1 sibling, so the expected order proves that Sort, not
            // insert order, decides.
            var second = Save(new sys_menu { ParentID = root.ID, MenuName = "工龄", MenuUrl = "/workyear", Sort = 2, States = 1 });
            var first = Save(new sys_menu { ParentID = root.ID, MenuName = "药占比", MenuUrl = "/drug", Sort = 1, States = 1 });
            // States 2 menu linked to the role yet absent from the tree.
            var off = Save(new sys_menu { ParentID = root.ID, MenuName = "停用", Sort = 0, States = 2 });
            foreach (var m in new[] { root, second, first, off })
                Save(new sys_role_menu { RoleID = role.ID, MenuID = m.ID });

            var tree = Svc<MenuService>().GetMenuList(userId);
            Assert.Equal((root.ID, "配置"), (tree.Single().MenuID, tree.Single().MenuName));
            Assert.Equal(new[] { "/drug", "/workyear" }, tree.Single().Children.Select(t => t.MenuUrl));
            // A user with no roles gets null.
            Assert.Null(Svc<MenuService>().GetMenuList(NewUserId()));
        }

        #endregion

        #region EmployeeService

        [Fact]
        public void Employee_Crud()
        {
            var svc = Svc<EmployeeService>();
            var allot = NewAllot();
            // WorkTime arrives as text and is stored as a date; the second insert passes an empty
            // string.
            var first = svc.Insert(new EmployeeRequest { AllotID = allot.ID, AccountingUnit = "内科", DoctorName = "张三", WorkTime = "2010-05-01", PostCoefficient = 1.2m });
            var second = svc.Insert(new EmployeeRequest { AllotID = allot.ID, AccountingUnit = "外科", DoctorName = "李四", WorkTime = "" });
            // Both inserts share one auto-created sheet: 行政人员名单, type 1, source 2.
            var sheet = db.per_sheet.Single(t => t.AllotID == allot.ID);
            Assert.Equal(("行政人员名单", 1, 2), (sheet.SheetName, sheet.SheetType.Value, sheet.Source.Value));
            Assert.Equal(new[] { sheet.ID, sheet.ID }, new[] { first.SheetID.Value, second.SheetID.Value });
            Assert.Equal(new DateTime(2010, 5, 1), first.WorkTime);
            Assert.Equal(2, svc.GetEmployeeList(allot.ID, 0).Count);

            svc.Update(new EmployeeRequest { ID = first.ID, AccountingUnit = "内科", DoctorName = "张三丰", WorkTime = "2011-01-01" });
            // The entity returned by Insert shows the 2011 work time after Update.
            Assert.Equal(("张三丰", 2011), (svc.GetEmployee(new EmployeeRequest { ID = first.ID }).DoctorName, first.WorkTime.Value.Year));
            Assert.True(svc.Delete(new EmployeeRequest { ID = first.ID }));
            Assert.Throws<PerformanceException>(() => svc.GetEmployee(new EmployeeRequest { ID = first.ID }));
            // AllotID -1 does not exist, so Insert throws.
            Assert.Throws<PerformanceException>(() => svc.Insert(new EmployeeRequest { AllotID = -1 }));
        }

        [Fact]
        public void Employee_ListWithoutAllotTakesTheUsersLatestFinishedAllot()
        {
            var svc = Svc<EmployeeService>();
            var hospital = NewHospital();
            var userId = NewUserId();
            // No hospital linked to the user, so the list cannot choose an allot and throws.
            Assert.Throws<PerformanceException>(() => svc.GetEmployeeList(null, userId));
            Save(new sys_user_hospital { UserID = userId, HospitalID = hospital.ID });
            // Month 1 state 6, month 3 state 8, month 5 state 3; allotId 0 is treated like null
            // below.
            var older = NewAllot(hospital.ID, 2020, 1, 6);
            var latest = NewAllot(hospital.ID, 2020, 3, 8);
            var unfinished = NewAllot(hospital.ID, 2020, 5, 3);
            foreach (var a in new[] { older, latest, unfinished })
                Save(new im_employee { AllotID = a.ID, DoctorName = "员工" + a.Month });
            // The month-5 allot in state 3 is skipped and month 3 wins over month 1, so only 员工3
            // is returned.
            Assert.Equal("员工3", svc.GetEmployeeList(0, userId).Single().DoctorName);
        }

        [Fact]
        public void Employee_ClinicCrud()
        {
            var svc = Svc<EmployeeService>();
            var allot = NewAllot();
            var added = svc.InsertClinic(new im_employee_clinic { AllotID = allot.ID, UnitType = "医生组", AccountingUnit = "内科", DoctorName = "王五" });
            var sheet = db.per_sheet.Single(t => t.ID == added.SheetID);
            // Clinic inserts auto-create a sheet 临床人员名单 of type 2.
            Assert.Equal(("临床人员名单", 2), (sheet.SheetName, sheet.SheetType.Value));
            svc.UpdateClinic(new im_employee_clinic { ID = added.ID, UnitType = "医技组", AccountingUnit = "放射科", DoctorName = "王五", Efficiency = 1.1m });
            Assert.Equal("放射科", svc.GetEmployeeClinicList(allot.ID, 0).Single().AccountingUnit);
            Assert.True(svc.DeleteClinic(new im_employee_clinic { ID = added.ID }));
            Assert.Null(svc.GetEmployeeClinicList(allot.ID, 0));
            // Updating a deleted clinic row throws, and so does inserting under an allot that does
            // not exist.
            Assert.Throws<PerformanceException>(() => svc.UpdateClinic(new im_employee_clinic { ID = added.ID }));
            Assert.Throws<PerformanceException>(() => svc.InsertClinic(new im_employee_clinic { AllotID = -1 }));
        }

        #endregion

        #region GuaranteeService

        /// <summary>
        /// Source entries with GId 0 are new; every request uses the 医生组 unit type.
        /// </summary>
        private static GuaranteeRequest Guarantee(int allotId, int priority, string target, params (int id, string value)[] sources) => new GuaranteeRequest
        {
            AllotId = allotId,
            Priority = priority,
            UnitType = (int)UnitType.医生组,
            Target = target,
            Source = sources.Select(s => new GuaranItems { GId = s.id, GValue = s.value }).ToList()
        };

        [Fact]
        public void Guarantee_InsertListTreeDelete()
        {
            var svc = Svc<GuaranteeService>();
            var allot = NewAllot();
            // One target with two sources stores two rows, and the tree folds them back into one
            // node.
            Assert.Equal(2, svc.GuarantInsert(Guarantee(allot.ID, 1, "内科", (0, "外科"), (0, "骨科"))).Count);
            Assert.Equal(2, svc.Guarantee(allot.ID).Count);
            var tree = svc.GuaranTree(allot.ID).Single();
            Assert.Equal(("内科", 1), (tree.Target, tree.Priority));
            Assert.Equal(new[] { "外科", "骨科" }, tree.Source.Select(t => t.GValue));

            // Priority 1 is already held by 内科, so another target cannot take it.
            Assert.Throws<PerformanceException>(() => svc.GuarantInsert(Guarantee(allot.ID, 1, "儿科", (0, "外科"))));
            // 内科 cannot be inserted again at a different priority.
            Assert.Throws<PerformanceException>(() => svc.GuarantInsert(Guarantee(allot.ID, 2, "内科", (0, "外科"))));

            Assert.True(svc.GuarantDelete(Guarantee(allot.ID, 1, "内科")));
            Assert.Null(svc.Guarantee(allot.ID));
            // Once the group is gone, deleting it again returns false rather than throwing.
            Assert.False(svc.GuarantDelete(Guarantee(allot.ID, 1, "内科")));
        }

        [Fact]
        public void Guarantee_UpdateMovesPriorityAndReplacesSources()
        {
            var svc = Svc<GuaranteeService>();
            var allot = NewAllot();
            svc.GuarantInsert(Guarantee(allot.ID, 1, "内科", (0, "外科"), (0, "骨科")));
            svc.GuarantInsert(Guarantee(allot.ID, 2, "儿科", (0, "外科")));
            var last = svc.GuarantInsert(Guarantee(allot.ID, 3, "妇科", (0, "外科"))).Single();

            // Moving 妇科 to priority 1 shifts 内科 and 儿科 down to 2 and 3; the listed sources replace
            // the old ones, keeping 外科 by its id and adding 眼科.
            svc.GuarantUpdate(Guarantee(allot.ID, 1, "妇科", (last.Id, "外科"), (0, "眼科")));
            var tree = svc.GuaranTree(allot.ID);
            Assert.Equal(new[] { "妇科", "内科", "儿科" }, tree.Select(t => t.Target));
            Assert.Equal(new[] { 1, 2, 3 }, tree.Select(t => t.Priority));
            Assert.Equal(new[] { "外科", "眼科" }, tree[0].Source.Select(t => t.GValue));

            var inner = tree[1].Source;
            // Updating 内科 with only its first source drops 骨科.
            var result = svc.GuarantUpdate(Guarantee(allot.ID, 2, "内科", (inner[0].GId, inner[0].GValue)));
            Assert.Equal(new[] { "外科" }, result.Select(t => t.Source));
            Assert.Single(svc.Guarantee(allot.ID), t => t.Target == "内科");

            // 改到还没有行的目标：列出的来源跟着过去
            var moved = svc.GuarantUpdate(Guarantee(allot.ID, 2, "眼科", (inner[0].GId, inner[0].GValue)));
            // The single listed source now sits under 眼科, and no 内科 row remains.
            Assert.Equal(new[] { ("眼科", "外科") }, moved.Select(t => (t.Target, t.Source)));
            Assert.DoesNotContain(svc.Guarantee(allot.ID), t => t.Target == "内科");
        }

        [Fact]
        public void Guarantee_AccountingUnitsOfTheHospitalAndUnitTypes()
        {
            var svc = Svc<GuaranteeService>();
            var hospital = NewHospital();
            var first = NewAllot(hospital.ID, 2020, 1);
            var second = NewAllot(hospital.ID, 2020, 2);
            // Units from two allots of one hospital; the empty unit and the duplicate 内科 do not
            // appear in the result.
            Save(new im_data { AllotID = first.ID, AccountingUnit = "内科" });
            Save(new im_data { AllotID = second.ID, AccountingUnit = "外科" });
            Save(new im_data { AllotID = second.ID, AccountingUnit = "内科" });
            Save(new im_data { AllotID = second.ID, AccountingUnit = "" });
            // Result is sorted, distinct and without blanks.
            Assert.Equal(new[] { "内科", "外科" }.OrderBy(t => t), svc.Accounting(second.ID).Select(t => t.Value));
            Assert.Empty(svc.Accounting(-1));
            // The unit-type list includes 医生组 with value 1.
            Assert.Contains(svc.UnitType(), t => t.Name == "医生组" && t.Value == 1);
        }

        #endregion

        #region BudgetService

        /// <summary>
        /// Puts the same value into all four amounts, so one number identifies each row.
        /// </summary>
        private static BudgetResponse Budget(int type, int hospitalId, int year, decimal value) => new BudgetResponse
        {
            Type = type,
            HospitalId = hospitalId,
            Year = year,
            HospitalRevenue = value,
            TotalLaborCost = value,
            TheDrugIncome = value,
            MaterialIncome = value
        };

        [Fact]
        public void Budget_SaveQueryAndModifyByYear()
        {
            var svc = Svc<BudgetService>();
            var hospitalId = NewHospital().ID;
            // Type 1 rows for 2020 and 2021 and a type 2 row for 2021, all saved under year 2021.
            var request = new List<BudgetResponse> { Budget(1, hospitalId, 2020, 100), Budget(1, hospitalId, 2021, 110), Budget(2, hospitalId, 2021, 0.3m) };
            Assert.True(svc.SaveBudgetData(2021, request, 1));
            var saved = svc.QueryBudgetByYear(hospitalId, 2021);
            Assert.Equal(new[] { (1, 2020), (1, 2021), (2, 2021) }, saved.Select(t => (t.Type, t.Year)).OrderBy(t => t.Year).ThenBy(t => t.Type));
            // Saving 2021 again throws, and so does a 2022 save containing only the type 1 rows.
            Assert.Throws<PerformanceException>(() => svc.SaveBudgetData(2021, request, 1));
            Assert.Throws<PerformanceException>(() => svc.SaveBudgetData(2022, request.Where(t => t.Type == 1).ToList(), 1));

            saved.ForEach(t => t.HospitalRevenue = t.HospitalRevenue * 2);
            Assert.True(svc.ModifyBudgetData(saved));
            // Doubled revenues: 100 becomes 200, 110 becomes 220, 0.3 becomes 0.6.
            Assert.Equal(new[] { 200m, 220m, 0.6m }, svc.QueryBudgetByYear(hospitalId, 2021).OrderBy(t => t.Year).ThenBy(t => t.Type).Select(t => t.HospitalRevenue.Value));
        }

        [Fact]
        public void Budget_RatiosOfAYear()
        {
            var svc = Svc<BudgetService>();
            var hospitalId = NewHospital().ID;
            Assert.Empty(svc.QueryBudgetRatio(hospitalId, 2021));
            svc.SaveBudgetData(2021, new List<BudgetResponse> { Budget(1, hospitalId, 2021, 100), Budget(2, hospitalId, 2021, 0.2m) }, 1);
            var ratio = svc.QueryBudgetRatio(hospitalId, 2021).Single();
            // Ratios for 2021 built from type 1 value 100 and type 2 value 0.2.
            Assert.Equal((0.2m, 0.4m), (ratio.PersonExpendRatio.Value, ratio.TotalMedicineRatio.Value));
        }

        [Fact]
        public void Budget_ResultsUseCancelAndAdjustGrant()
        {
            var svc = Svc<BudgetService>();
            var hospitalId = NewHospital().ID;
            var allot = NewAllot(hospitalId, 2021, 3);
            // March has Grant 90 and Adjust 80, April has neither; both are stored with States 1.
            Assert.True(svc.SaveBudgetRatio(new List<per_budget_result>
            {
                new per_budget_result { HospitalId = hospitalId, Year = 2021, Month = 3, Grant = 90, Adjust = 80, MedicalIncome = 1, MedicineProportion = 1, TheNewPerformance = 1 },
                new per_budget_result { HospitalId = hospitalId, Year = 2021, Month = 4, MedicalIncome = 0 }
            }, 1));
            var results = svc.QueryResultByYear(hospitalId, 2021);
            Assert.Equal(new[] { 1, 1 }, results.Select(t => t.States));
            var march = results[0];
            Assert.True(svc.SaveBudgetRatio(new List<per_budget_result> { new per_budget_result { Id = march.Id, Grant = 95, Adjust = 85, MedicalIncome = 1, MedicineProportion = 1, TheNewPerformance = 1 } }, 1));
            // Saved but not in use yet, so no coefficients are returned.
            Assert.False(svc.GetAdjustAndGrant(allot.ID, out _, out _));

            Assert.True(svc.UseResult(march.Id));
            Assert.True(svc.GetAdjustAndGrant(allot.ID, out var adjust, out var grant));
            // Stored 85 and 95 come back divided by 100; the id and entity overloads agree.
            Assert.Equal((0.85m, 0.95m), (adjust, grant));
            Assert.True(svc.GetAdjustAndGrant(allot, out adjust, out grant));
            Assert.Equal((0.85m, 0.95m), (adjust, grant));

            Assert.True(svc.CancelResult(march.Id));
            // CancelResult sets States 3, and lookups then return false with adjust 1.
            Assert.Equal(3, svc.QueryResultByYear(hospitalId, 2021)[0].States);
            Assert.False(svc.GetAdjustAndGrant(allot.ID, out adjust, out _));
            Assert.Equal(1, adjust);
            // The April result cannot be put in use.
            Assert.Throws<PerformanceException>(() => svc.UseResult(results[1].Id));

            // 启用的结果没有填调节、发放系数：按 1
            Assert.True(svc.SaveBudgetRatio(new List<per_budget_result> { new per_budget_result { Id = march.Id, MedicalIncome = 1, MedicineProportion = 1, TheNewPerformance = 1 } }, 1));
            Assert.True(svc.UseResult(march.Id));
            Assert.True(svc.GetAdjustAndGrant(allot, out adjust, out grant));
            Assert.Equal((1m, 1m), (adjust, grant));
            // A result id that does not exist is refused, both for use and for saving.
            Assert.Throws<PerformanceException>(() => svc.UseResult(-1));
            Assert.Throws<PerformanceException>(() => svc.SaveBudgetRatio(new List<per_budget_result> { new per_budget_result { Id = -1 } }, 1));
        }

        #endregion

        #region AssessService

        [Fact]
        public void Assess_Categories()
        {
            var svc = Svc<AssessService>();
            var allot = NewAllot();
            // AddAssess returns the entity in Data; adding the same name again gives Error.
            var added = (as_assess)svc.AddAssess(allot.ID, "医德医风").Data;
            Assert.Equal(ResponseType.Error, svc.AddAssess(allot.ID, "医德医风").State);
            Assert.Equal(ResponseType.OK, svc.EditAssess(added.ID, "服务质量").State);
            Assert.Equal("服务质量", ((List<as_assess>)svc.AssessList(allot.ID).Data).Single().AssessName);
            // A column under the category, so the delete below must remove columns too.
            svc.AddColumn(added.ID, 0, "满意度", 1);
            Assert.Equal(ResponseType.OK, svc.DelAssess(added.ID).State);
            Assert.Null(svc.AssessList(allot.ID).Data);
            Assert.False(db.as_columns.Any(t => t.AssessID == added.ID));
            // Deleting a category that is already gone gives Error.
            Assert.Equal(ResponseType.Error, svc.DelAssess(added.ID).State);
        }

        [Fact]
        public void Assess_ColumnsKeepTheirSortOrder()
        {
            var svc = Svc<AssessService>();
            var assess = (as_assess)svc.AddAssess(NewAllot().ID, "医德医风").Data;
            Assert.Null(svc.ColumnList(assess.ID).Data);
            var a = (as_columns)svc.AddColumn(assess.ID, 0, "满意度", 1).Data;
            var b = (as_columns)svc.AddColumn(assess.ID, 0, "投诉", 1).Data;
            var child = (as_columns)svc.AddColumn(assess.ID, a.ID, "门诊满意度", 1).Data;
            // A parent id that does not exist gives Error.
            Assert.Equal(ResponseType.Error, svc.AddColumn(assess.ID, int.MaxValue, "无效", 1).State);
            // With equal Sort 1, 投诉 comes before 满意度, and the child follows the top level.
            Assert.Equal(new[] { "投诉", "满意度", "门诊满意度" }, ((IEnumerable<as_columns>)svc.ColumnList(assess.ID).Data).Select(t => t.ColumnName));
            Assert.Equal(ResponseType.OK, svc.EditColumn(b.ID, "投诉率", 3).State);
            Assert.Equal(ResponseType.OK, svc.DelColumn(child.ID).State);
            // After 投诉 is renamed and given Sort 3 it moves after 满意度, and the deleted child is
            // gone.
            Assert.Equal(new[] { "满意度", "投诉率" }, ((IEnumerable<as_columns>)svc.ColumnList(assess.ID).Data).Select(t => t.ColumnName));
            Assert.Equal(ResponseType.Error, svc.DelColumn(child.ID).State);
        }

        [Fact]
        public void Assess_DepartmentsAndTheirData()
        {
            var svc = Svc<AssessService>();
            var allot = NewAllot();
            var assess = (as_assess)svc.AddAssess(allot.ID, "医德医风").Data;
            svc.SetAssessType(new SetAssessRequest { AllotID = allot.ID, AssessID = assess.ID, Department = new List<string> { "内科", "外科" } });
            // The second call replaces the department set: 内科 drops out, 儿科 is added, 外科 stays.
            Assert.Equal(ResponseType.OK, svc.SetAssessType(new SetAssessRequest { AllotID = allot.ID, AssessID = assess.ID, Department = new List<string> { "外科", "儿科" } }).State);
            var data = ((IEnumerable<AssessDataResponse>)svc.DataList(assess.ID).Data).ToList();
            Assert.Equal(new[] { "儿科", "外科" }.OrderBy(t => t), data.Select(t => t.Department).OrderBy(t => t));

            Assert.Equal(ResponseType.OK, svc.EditAssessData(new List<AssessRow> { new AssessRow { DataID = data[0].ID, DataValue = "[90]" } }).State);
            Assert.Equal("[90]", ((IEnumerable<AssessDataResponse>)svc.DataList(assess.ID).Data).Single(t => t.ID == data[0].ID).RowData);
            // An unknown AssessID gives Error.
            Assert.Equal(ResponseType.Error, svc.SetAssessType(new SetAssessRequest { AssessID = -1 }).State);
        }

        [Fact]
        public void Assess_TemplateIsCopiedWithItsColumnTree()
        {
            var svc = Svc<AssessService>();
            var allot = NewAllot();
            // Unique template name, so templates left over from other runs do not match.
            var temp = Save(new as_tempassess { AssessName = "模版考核" + Guid.NewGuid().ToString("N") });
            var parent = Save(new as_tempcolumns { AssessID = temp.ID, ParentID = 0, ColumnName = "满意度", Sort = 1 });
            Save(new as_tempcolumns { AssessID = temp.ID, ParentID = parent.ID, ColumnName = "门诊满意度", Sort = 1 });
            Assert.Contains((List<as_tempassess>)svc.TempAssessList().Data, t => t.ID == temp.ID);
            Assert.Equal(2, ((IEnumerable<as_tempcolumns>)svc.TempColumnList(temp.ID).Data).Count());

            Assert.Equal(ResponseType.OK, svc.UseTemplate(allot.ID, temp.ID).State);
            var assess = ((List<as_assess>)svc.AssessList(allot.ID).Data).Single();
            var columns = ((IEnumerable<as_columns>)svc.ColumnList(assess.ID).Data).ToList();
            // The copied child's ParentID points at the copied parent's new ID.
            Assert.Equal(columns[0].ID, columns[1].ParentID);
            // A template can only be used once per allot, and an unknown template or allot is
            // reported by message.
            Assert.Equal("该模版已经被使用", svc.UseTemplate(allot.ID, temp.ID).Message);
            Assert.Equal("模版信息不存在", svc.UseTemplate(allot.ID, -1).Message);
            Assert.Equal("绩效ID无效", svc.UseTemplate(-1, temp.ID).Message);
        }

        [Fact]
        public void Assess_DepartmentChoicesOfACategory()
        {
            var svc = Svc<AssessService>();
            var allot = NewAllot();
            // Includes an empty department, which must not appear among the choices.
            foreach (var dept in new[] { "内科", "外科", "儿科", "" })
                Save(new im_employee { AllotID = allot.ID, Department = dept });
            var mine = (as_assess)svc.AddAssess(allot.ID, "医德医风").Data;
            var other = (as_assess)svc.AddAssess(allot.ID, "服务质量").Data;
            svc.SetAssessType(new SetAssessRequest { AllotID = allot.ID, AssessID = mine.ID, Department = new List<string> { "内科" } });
            svc.SetAssessType(new SetAssessRequest { AllotID = allot.ID, AssessID = other.ID, Department = new List<string> { "外科" } });
            var result = svc.Department(new AssessRequest { AllotID = allot.ID, AssessID = mine.ID });
            // State 1 for departments of this category, 2 for those held by another category, 3
            // for free ones.
            Assert.Equal(new[] { ("内科", 1), ("外科", 2), ("儿科", 3) }, result.Select(t => (t.Title, t.State)));
            Assert.Empty(svc.Department(new AssessRequest { AllotID = -1 }));
        }

        #endregion

        #region ComputeService

        private per_allot ComputedAllot()
        {
            var allot = NewAllot();
            // 张三 has a clinic record and results in two units; 李四 has results only; 赵六 sits under
            // 业务执行科室.
            Save(new im_employee_clinic { AllotID = allot.ID, UnitType = "医生组", AccountingUnit = "内科", DoctorName = "张三" });
            Save(new res_compute { AllotID = allot.ID, AccountType = "临床科室", AccountingUnit = "内科", EmployeeName = "张三", RealGiveFee = 1000, WorkTime = new DateTime(2010, 5, 1) });
            Save(new res_compute { AllotID = allot.ID, AccountType = "临床科室", AccountingUnit = "外科", EmployeeName = "张三", RealGiveFee = 500 });
            Save(new res_compute { AllotID = allot.ID, AccountType = "临床科室", AccountingUnit = "内科", EmployeeName = "李四", RealGiveFee = 800 });
            Save(new res_compute { AllotID = allot.ID, AccountType = "业务执行科室", AccountingUnit = "药房", EmployeeName = "赵六", RealGiveFee = 600 });
            // Account rows for unit types 1, 2, 3, 4 and 14, with RealGiveFee 100×type (100, 200,
            // 300, 400, 1400) and WorkloadFee 30 each.
            foreach (var (type, unit) in new[] { (1, "内科"), (2, "内科"), (3, "放射科"), (4, "输血科"), (14, "院办") })
                Save(new res_account { AllotID = allot.ID, UnitType = type, AccountingUnit = unit, Department = unit, RealGiveFee = 100 * type, WorkloadFee = 30 });
            return allot;
        }

        [Fact]
        public void Compute_PersonResultsByAccountType()
        {
            var svc = Svc<ComputeService>();
            var allot = ComputedAllot();
            // For 临床科室 only 张三, who has a clinic record, appears, once for each of his units in
            // descending order; 李四 is left out.
            var clinic = svc.GetCompute(allot.ID, (int)AccountUnitType.临床科室);
            Assert.Equal(new[] { "内科", "外科" }.OrderByDescending(t => t), clinic.Select(t => t.AccountingUnit));
            Assert.All(clinic, t => Assert.Equal("张三", t.EmployeeName));
            // WorkTime comes back as yyyy-MM-dd text.
            Assert.Equal("2010-05-01", clinic.Single(t => t.AccountingUnit == "内科").WorkTime);
            // 赵六 is listed without any clinic record.
            Assert.Equal("赵六", svc.GetCompute(allot.ID, (int)AccountUnitType.业务执行科室).Single().EmployeeName);

            Save(new im_employee_clinic { AllotID = allot.ID, UnitType = "临床辅助", AccountingUnit = "检验科", DoctorName = "钱七" });
            Save(new im_employee_clinic { AllotID = allot.ID, UnitType = "医技临床", AccountingUnit = "检验科", DoctorName = "孙八" });
            Save(new res_compute { AllotID = allot.ID, AccountType = "医技执行科室", AccountingUnit = "检验科", EmployeeName = "钱七" });
            Save(new res_compute { AllotID = allot.ID, AccountType = "医技执行科室", AccountingUnit = "病理科", EmployeeName = "钱七" });
            Save(new res_compute { AllotID = allot.ID, AccountType = "医技执行科室", AccountingUnit = "检验科", EmployeeName = "孙八" });
            // Only 孙八, whose clinic UnitType is 医技临床 in the matching unit, remains; 钱七 is 临床辅助.
            Assert.Equal("孙八", svc.GetCompute(allot.ID, (int)AccountUnitType.医技执行科室).Single().EmployeeName);
            Assert.Empty(svc.GetCompute(allot.ID, (int)AccountUnitType.护理部));
            // Account type 99 is not recognised and throws.
            Assert.Throws<PerformanceException>(() => svc.GetCompute(allot.ID, 99));
        }

        [Fact]
        public void Compute_DepartmentResultsByUnitType()
        {
            var svc = Svc<ComputeService>();
            var allot = ComputedAllot();
            // Doctor performance covers unit types 1 and 3.
            Assert.Equal(new[] { 1, 3 }, svc.GetDoctorPerformance(allot.ID).Select(t => t.UnitType.Value));
            var nurse = svc.GetNursePerformance(allot.ID).Single();
            // Only unit type 2 counts as nurse here, 200 for 内科.
            Assert.Equal(("内科", 200m), (nurse.AccountingUnit, nurse.RealGiveFee.Value));
            Assert.Equal(new[] { "输血科", "院办" }, svc.GetOtherPerformance(allot.ID).Select(t => t.AccountingUnit));
            // Types 4 and 14 come back as other performance, named 临床辅助 and 职能.
            Assert.Equal(new[] { "临床辅助", "职能" }, svc.GetOtherPerformance(allot.ID).Select(t => t.UnitName));
        }

        [Fact]
        public void Compute_SpecialUnitsAndBaseNorms()
        {
            var svc = Svc<ComputeService>();
            var allot = NewAllot();
            Assert.Empty(svc.GetSpecial(allot.ID));
            Save(new res_specialunit { AllotID = allot.ID, AccountingUnit = "供应室", RealGiveFee = 300 });
            Save(new res_specialunit { AllotID = allot.ID, AccountingUnit = "洗衣房", RealGiveFee = 200 });
            // Special units are ordered by unit name, descending.
            Assert.Equal(new[] { "洗衣房", "供应室" }.OrderByDescending(t => t), svc.GetSpecial(allot.ID).Select(t => t.AccountingUnit));
            Save(new res_baiscnorm { AllotID = allot.ID, PositionName = "人均奖金", AvgValue = 5000 });
            Save(new res_baiscnorm { AllotID = allot.ID, PositionName = "保底工作量临床组", AvgValue = 3000 });
            Assert.Equal(2, svc.GetBaiscnorm(allot.ID).Count);
        }

        [Fact]
        public void Compute_AllComputeAddsSecondAllotSums()
        {
            var svc = Svc<ComputeService>();
            var allot = ComputedAllot();
            Save(new ag_compute { AllotId = allot.ID, Department = "内科", WorkPost = "医生", JobNumber = "001", PersonName = "张三", RealGiveFee = 300 });
            Save(new ag_compute { AllotId = allot.ID, Department = "内科", WorkPost = "医生", JobNumber = "001", PersonName = "张三", RealGiveFee = 200 });
            var result = svc.AllCompute(allot.ID);
            // The four res_compute rows appear as 一次绩效.
            Assert.Equal(4, result.Count(t => t.Source == "一次绩效"));
            // Two ag_compute rows for one person add up to a single 二次绩效 entry of 500.
            Assert.Equal(500m, result.Single(t => t.Source == "二次绩效").RealGiveFee);
        }

        [Fact]
        public void Compute_UpdateRealfeeKeepsAChangeLog()
        {
            var svc = Svc<ComputeService>();
            var allot = ComputedAllot();
            var row = db.res_compute.First(t => t.AllotID == allot.ID && t.EmployeeName == "李四");
            svc.UpdateRealfee(new ComputerRequest { ComputeId = row.ID, RealGiveFee = 900 }, 1, "管理员");
            var updated = svc.UpdateRealfee(new ComputerRequest { ComputeId = row.ID, RealGiveFee = 950 }, 1, "管理员");
            Assert.Equal(950m, svc.GetComputeSingle(row.ID).RealGiveFee);
            // Each update adds the previous amount to ChangeLog: first the original 800, then 900.
            Assert.Equal(new decimal?[] { 800, 900 }, JsonHelper.Deserialize<List<ChangeLog>>(updated.ChangeLog).Select(t => t.value));
        }

        [Fact]
        public void Compute_DepartmentDetailOfDoctorAndNurseUnits()
        {
            var svc = Svc<ComputeService>();
            var allot = ComputedAllot();
            var workload = Save(new per_sheet { AllotID = allot.ID, SheetName = "医院核算医生组", SheetType = (int)SheetType.医院核算医生组 });
            var nurseWorkload = Save(new per_sheet { AllotID = allot.ID, SheetName = "医院核算护理组", SheetType = (int)SheetType.医院核算护理组 });
            var economic = Save(new per_sheet { AllotID = allot.ID, SheetName = "医院核算等级医院", SheetType = (int)SheetType.医院核算等级医院 });
            Save(new im_data { AllotID = allot.ID, SheetID = workload.ID, AccountingUnit = "内科", TypeName = "门诊人次", CellValue = 10 });
            // The total row is marked IsTotal and does not appear among the workload items.
            Save(new im_data { AllotID = allot.ID, SheetID = workload.ID, AccountingUnit = "内科", TypeName = "合计", CellValue = 10, IsTotal = 1 });
            Save(new im_data { AllotID = allot.ID, SheetID = nurseWorkload.ID, AccountingUnit = "内科", TypeName = "护理床日", CellValue = 20 });
            Save(new im_data { AllotID = allot.ID, SheetID = economic.ID, UnitType = 1, AccountingUnit = "内科", TypeName = "门诊收入", CellValue = 1000 });
            Save(new im_data { AllotID = allot.ID, SheetID = economic.ID, UnitType = 2, AccountingUnit = "内科", TypeName = "护理收入", CellValue = 500 });

            // Unit type 1 gives the doctor view, whose overview is the type 1 account at 100.
            var doctor = svc.GetDepartmentDetail(allot.ID, "内科", 1);
            Assert.Equal(("内科", 100m), (doctor.Pandect.AccountingUnit, doctor.Pandect.RealGiveFee.Value));
            Assert.Equal(new[] { "门诊人次" }, doctor.Workload.Select(t => t.ItemName));
            Assert.Equal(new[] { "门诊收入" }, doctor.Economic.Select(t => t.ItemName));
            var nurse = svc.GetDepartmentDetail(allot.ID, "内科", 2);
            // Unit type 2 takes the nurse sheet and the economic row with UnitType 2.
            Assert.Equal(("护理床日", "护理收入"), (nurse.Workload.Single().ItemName, nurse.Economic.Single().ItemName));
            // An accounting unit with no results gives null.
            Assert.Null(svc.GetDepartmentDetail(allot.ID, "不存在", 1));
        }

        [Fact]
        public void Compute_DeptDetailGroupsImportedItemsBySheet()
        {
            var svc = Svc<ComputeService>();
            var allot = ComputedAllot();
            var account = db.res_account.Single(t => t.AllotID == allot.ID && t.UnitType == 1);
            var income = Save(new per_sheet { AllotID = allot.ID, SheetName = "1.1 门诊收入", SheetType = (int)SheetType.Income });
            var workload = Save(new per_sheet { AllotID = allot.ID, SheetName = "3.1 医生组工作量", SheetType = (int)SheetType.Workload });
            var economic = Save(new per_sheet { AllotID = allot.ID, SheetName = "医院核算等级医院", SheetType = (int)SheetType.医院核算等级医院 });
            var typeName = ((UnitType)1).ToString();
            Save(new im_data { AllotID = allot.ID, SheetID = income.ID, UnitType = 1, AccountingUnit = "内科", TypeName = "西药费", CellValue = 100, FactorValue = 0.5m, IsFactor = 1 });
            Save(new im_data { AllotID = allot.ID, SheetID = workload.ID, UnitType = 1, AccountingUnit = "内科", TypeName = "门诊人次", CellValue = 10 });
            // The economic item name carries the unit type name in parentheses.
            Save(new im_data { AllotID = allot.ID, SheetID = economic.ID, UnitType = 1, AccountingUnit = "内科", TypeName = "门诊收入(" + typeName + ")", CellValue = 50 });

            var detail = svc.DeptDetail(account.ID);
            Assert.Equal("内科", detail.Pandect.AccountingUnit);
            // The workload group reads 30, equal to the account's WorkloadFee, while the imported
            // cell is 10; the 门诊收入 group totals 50.
            Assert.Equal(new[] { ("门诊收入", 50m), ("医生组工作量", 30m) }, detail.Detail.Select(t => (t.ItemName, t.Amount)));
            Assert.Equal(50m, detail.Detail[0].Items.Single().ItemValue);
        }

        [Fact]
        public void Compute_AccountIdOfASecondAllot()
        {
            var svc = Svc<ComputeService>();
            var allot = ComputedAllot();
            var account = db.res_account.Single(t => t.AllotID == allot.ID && t.UnitType == 3);
            // UnitType text and department match the type 3 account for 放射科, which is how the
            // account is found.
            var second = Save(new ag_secondallot { AllotId = allot.ID, UnitType = ((UnitType)3).ToString(), Department = "放射科" });
            Assert.Equal(account.ID, svc.GetAccountId(second.Id));
            // An unknown second-allotment id gives 0 rather than throwing.
            Assert.Equal(0, svc.GetAccountId(-1));
        }

        #endregion
    }
}

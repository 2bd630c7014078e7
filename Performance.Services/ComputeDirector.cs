/*
 * Computes per-employee performance pay in two ways. The first Compute maps the account sheets to
 * res_account rows and matches each employee, grouped by name and job number, to one row by unit
 * type and accounting unit. It builds a result only for director, section-chief and head-nurse
 * unit types, from that unit's real fee and headcount. The second Compute handles clinical,
 * medical-technical and other staff, pricing them from a basic norm value and an optional
 * work-year coefficient. Both use the budget adjust and grant instead of each employee's own
 * values when BudgetService.GetAdjustAndGrant returns true.
 */
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using Performance.Services.AllotCompute;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    public class ComputeDirector : IAutoInjection
    {
        private readonly BaiscNormService baiscNormService;
        private readonly PerforCofdirectorRepository perforCofdirectorRepository;
        private readonly PerforCofworkyearRepository perforCofworkyearRepository;
        private readonly PerforResaccountRepository perforResaccountRepository;
        private readonly BudgetService budgetService;

        public ComputeDirector(BaiscNormService baiscNormService, PerforCofdirectorRepository perforCofdirectorRepository, PerforCofworkyearRepository perforCofworkyearRepository, PerforResaccountRepository perforResaccountRepository,BudgetService budgetService)
        {
            this.baiscNormService = baiscNormService;
            this.perforCofdirectorRepository = perforCofdirectorRepository;
            this.perforCofworkyearRepository = perforCofworkyearRepository;
            this.perforResaccountRepository = perforResaccountRepository;
            this.budgetService = budgetService;
        }


        /// <summary>
        /// 主任计算
        /// </summary>
        public List<ComputeResult> Compute(List<ComputeEmployee> empolyeeList, List<im_accountbasic> accountbasicList, List<PerSheet> accountSheet, per_allot allot, bool isMinimum)
        {
            // Only these three unit types yield a result. The lookup below matches on UnitType
            // alone, and the paired AccountUnitType is what gets written to AccountType.
            var extra = new[] { new { AccountUnitType = AccountUnitType.业务执行科室, UnitType = UnitType.正副主任 }, new { AccountUnitType = AccountUnitType.支持部门, UnitType = UnitType.正副科长 }, new { AccountUnitType = AccountUnitType.业务执行科室, UnitType = UnitType.正副护士长 } };

            var resAccountList = new List<res_account>();

            foreach (var sheet in accountSheet)
            {
                // Every PerData row is cast to PerDataAccountBaisc before mapping, so a row of
                // another runtime type throws InvalidCastException here.
                resAccountList.AddRange(AutoMapper.Mapper.Map<List<res_account>>(sheet.PerData.Select(t => (PerDataAccountBaisc)t)));
            }


            var resultList = new List<ComputeResult>();

            decimal adjust;
            decimal grant;
            // When this returns true, the same adjust and grant go to every employee in place of
            // their own Adjust and Management values.
            var includeBudget = budgetService.GetAdjustAndGrant(allot, out adjust, out grant);

            // Distinct on the anonymous type compares name and job number by value. A person
            // listed under several accounting units forms one group, and each of their rows is
            // then handled in the inner loop.
            foreach (var emp in empolyeeList.Select(w => new { w.DoctorName, w.JobNumber }).Distinct())
            {

                var tempList = empolyeeList.Where(w => w.DoctorName == emp.DoctorName && w.JobNumber == emp.JobNumber);

                for (int i = 0; i < tempList.Count(); i++)
                {
                    var empolyee = tempList.ElementAt(i);


                    // The primary match compares the enum name of the account's numeric UnitType
                    // with the employee's UnitType string, plus the accounting unit.
                    var resAccount = resAccountList.FirstOrDefault(t => ((UnitType)t.UnitType.Value).ToString() == empolyee.UnitType && t.AccountingUnit == empolyee.AccountingUnit);
                    // The fallback applies only when the same person has several rows. It searches
                    // by job-title substring: a title containing 主任 tries unit type 1, then 3; a
                    // title containing 护士长 tries 2. The first account found in the same accounting
                    // unit is used.
                    if (resAccount == null && tempList.Count() > 1)
                    {
                        var cofdirectorList = new[] { new { UnitType = new List<int> { 1, 3 }, JobTitle = "主任" }, new { UnitType = new List<int> { 2 }, JobTitle = "护士长" } };
                        foreach (var t in cofdirectorList)
                        {
                            if(empolyee.JobTitle.IndexOf(t.JobTitle) != -1)
                            {
                                foreach (var item in t.UnitType)
                                {
                                    resAccount = resAccountList.FirstOrDefault(w => w.UnitType == item && w.AccountingUnit == empolyee.AccountingUnit);
                                    if (resAccount != null)
                                        break;
                                }
                            }
                        }
                    }

                    if (resAccount != null)
                    {
                        // An account whose unit type is not among the three above produces no
                        // result, so that employee row is dropped.
                        var extraItem = extra.FirstOrDefault(t => (int)t.UnitType == resAccount.UnitType.Value);



                        if (extraItem != null)
                        {

                            // Per-head fee over managers plus medical staff, or 0 when that
                            // headcount is zero. For example, 120000 / (2 + 10) = 10000.
                            var manageHandicapCoefficient = (resAccount.ManagerNumber + resAccount.Number == 0 ? 0 : resAccount.RealGiveFee / (resAccount.ManagerNumber + resAccount.Number));

                            // Per-permanent-staff fee, or 0 when PermanentStaff is zero.
                            // Efficiency scales it by the employee's Efficiency, defaulting to 1.
                            var permanentHandicapCoefficient = resAccount.PermanentStaff == 0 ? 0 : resAccount.RealGiveFee / resAccount.PermanentStaff;


                            var computeResult = new ComputeResult
                            {
                                UnitType = extraItem.UnitType.ToString(),
                                AccountingUnit = empolyee.AccountingUnit,
                                AccountType = extraItem.AccountUnitType.ToString(),
                                EmployeeName = empolyee.DoctorName,
                                FitPeople = empolyee.FitPeople,
                                JobTitle = empolyee.JobTitle,
                                JobNumber = empolyee.JobNumber,

                                ScoreAverageRate = empolyee.ScoreAverageRate,
                                Punishment = empolyee.Punishment,
                                OtherPerfor = empolyee.OtherPerfor,
                                Number = resAccount.ManagerNumber + resAccount.Number,

                                PerforTotal = resAccount.RealGiveFee,
                                Avg = manageHandicapCoefficient,
                                Efficiency = permanentHandicapCoefficient * (empolyee.Efficiency ?? 1),
                                Scale = resAccount.PerforTotal * (empolyee.Scale ?? 1),

                                Adjust = includeBudget ? adjust : empolyee.Adjust,
                                Remark = tempList.Count() > 1 ? "特殊科室主任，共用核算单元" : "",
                                Grant = includeBudget ? grant : empolyee.Management,
                                ManagerNumber = resAccount.ManagerNumber,

                                MedicalNumber = resAccount.Number,
                                PermanentStaff = resAccount.PermanentStaff,
                                Attendance = empolyee.Attendance,

                            };

                            // Worked example: Efficiency 8000 and Scale 2000 with Grant 0.5 give
                            // ShouldGiveFee 5000. Avg 10000 × Basics 1 adds 10000, so PerforSumFee
                            // is 15000. × ScoreAverageRate 0.9 × Attendance 1 gives 13500, then
                            // punishment and other pay are added. A null Attendance counts as 0
                            // and wipes out the base.
                            computeResult.ShouldGiveFee = (computeResult.Efficiency + computeResult.Scale) * (computeResult.Grant ?? 0);
                            computeResult.PerforSumFee = computeResult.Avg * (empolyee.Basics ?? 0) + computeResult.ShouldGiveFee;
                            computeResult.GiveFee = computeResult.PerforSumFee * computeResult.ScoreAverageRate * (computeResult.Attendance ?? 0) + (computeResult.Punishment ?? 0) + (computeResult.OtherPerfor ?? 0);

                            // A null Adjust leaves GiveFee unchanged.
                            computeResult.RealGiveFee = computeResult.GiveFee * (computeResult.Adjust ?? 1);

                            // For these managers the basic-norm total is simply their own final
                            // fee.
                            computeResult.BaiscNormPerforTotal = computeResult.RealGiveFee;

                            resultList.Add(computeResult);
                        }

                    }

                }
            }

            return resultList;
        }

        public List<ComputeResult> Compute(List<ComputeEmployee> empolyeeList, per_allot allot, List<res_baiscnorm> baiscnormList)
        {
            // Fixed at 1; used as the norm value when FitPeople matches no PerforType description,
            // and as the ratio when FitPeopleRatio is unset.
            var baiscNormRatio = 1;
            {
                // Work-year bands for this allocation, loaded once and reused for every employee.
                var cofworkyears = perforCofworkyearRepository.GetEntities(t => t.AllotID == allot.ID);

                var resultList = new List<ComputeResult>();

                var involve = new List<string> { AccountUnitType.医技执行科室.ToString(), AccountUnitType.临床科室.ToString(), AccountUnitType.其他人员.ToString() };

                var empolyees = empolyeeList.Where(t => involve.Contains(t.AccountType));

                // With no eligible employees, the method returns an empty list before the budget
                // is queried.
                if (!empolyees.Any())
                    return resultList;

                decimal adjust;
                decimal grant;


                var includeBudget = budgetService.GetAdjustAndGrant(allot, out adjust, out grant);


                // PerforType items are matched to employees by their Description text against
                // FitPeople.
                var fitPeopleItemList = EnumHelper.GetItems<PerforType>();



                foreach (var item in empolyees)
                {

                    var tempAdjust = includeBudget ? adjust : item.Adjust;

                    var computeResult = new ComputeResult
                    {

                        AccountType = item.AccountType,
                        AccountingUnit = item.AccountingUnit,
                        EmployeeName = item.DoctorName,
                        FitPeople = item.FitPeople,
                        Grant = includeBudget ? grant : (item.Management ?? 1),
                        WorkTime = item.WorkTime,
                        PostCoefficient = item.PostCoefficient,
                        Attendance = item.Attendance,
                        ScoreAverageRate = item.ScoreAverageRate,
                        Punishment = item.Punishment,
                        OtherPerfor = item.OtherPerfor,
                        JobTitle =item.JobTitle,
                        JobNumber = item.JobNumber,
                        Adjust = tempAdjust

                    };

                    var fitPeopleValue = (decimal?)baiscNormRatio;
                    var fitPeopleItem = fitPeopleItemList.FirstOrDefault(t => t.Description == item.FitPeople);
                    if (fitPeopleItem != null)
                    {
                        var fitPeople = (PerforType)fitPeopleItem.Value;
                        fitPeopleValue = baiscNormService.GetBaiscNorm(baiscnormList, fitPeople);

                        // Only staff whose FitPeople is 其他人员 and whose WorkTime is after
                        // 1970-01-01 get a work-year coefficient. Everyone else keeps WorkYear
                        // null, which counts as 1 below.
                        if (item.FitPeople == AccountUnitType.其他人员.ToString() && item.WorkTime != null && item.WorkTime.Value > new DateTime(1970, 1, 1))
                        {
                            // Years are counted in whole months, not days. For example, 8 years
                            // and 6 months give 102 months, so years is 102 / 12 = 8.5.
                            var years = (decimal)((DateTime.Now.Year - item.WorkTime.Value.Year) * 12 + (DateTime.Now.Month - item.WorkTime.Value.Month)) / 12.0m;
                            // A band matches when MinRange < years ≤ MaxRange. If no band matches,
                            // WorkYear stays null.
                            computeResult.WorkYear = cofworkyears.FirstOrDefault(t => t.MinRange < years && years <= t.MaxRange)?.Value;
                        }

                    }


                    // A FitPeopleRatio of null or 0 falls back to a ratio of 1. For example, a
                    // norm of 5000 with ratio 0.8 gives a BaiscNormValue of 4000.
                    computeResult.BaiscNormValue = fitPeopleValue * ((item.FitPeopleRatio == null || item.FitPeopleRatio == 0) ? (decimal)baiscNormRatio : (decimal)item.FitPeopleRatio);


                    // Example: 5000 × PostCoefficient 1.2 × WorkYear 1.1 × Attendance 1 ×
                    // ScoreAverageRate 0.95 = 6270, then other pay and punishment are added. If
                    // BaiscNormValue is null, lifted arithmetic makes the whole GiveFee null.
                    computeResult.GiveFee = computeResult.BaiscNormValue * computeResult.PostCoefficient * (computeResult.WorkYear ?? 1) * computeResult.Attendance * computeResult.ScoreAverageRate + (computeResult.OtherPerfor ?? 0) + (computeResult.Punishment ?? 0);

                    // Grant is recorded on the result but does not enter this fee. Only the
                    // adjust, defaulting to 1, scales GiveFee.
                    computeResult.RealGiveFee = computeResult.GiveFee * (tempAdjust ?? 1);




                    resultList.Add(computeResult);

                }

                return resultList;

            }
        }
    }
}

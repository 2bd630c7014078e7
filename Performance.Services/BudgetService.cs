/*
 * Manages yearly hospital budget data in three stores: amount rows and ratio rows entered per main
 * year, and monthly result rows that carry adjustment and grant coefficients. Amount and ratio
 * rows travel together in one BudgetResponse list, told apart by Type 1 and Type 2, and are saved,
 * modified and queried as a pair. Result rows are inserted or updated by Id. They are set to state
 * 1 when created, state 2 when put into use and state 3 when cancelled. Only a result row in state
 * 2 feeds GetAdjustAndGrant, which turns its stored Adjust and Grant into multipliers for an
 * allotment's month; otherwise both multipliers stay 1.
 */
using Microsoft.Extensions.Logging;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    public class BudgetService : IAutoInjection
    {
        private readonly PerforPerbudgetamountRepository perbudgetamountRepository;//绩效预算录入
        private readonly PerforPerbudgetratioRepository perbudgetratioRepository;//绩效占比预算录入
        private readonly PerforPerbudgetresultRepository perbudgetresultRepository;//预算管理结果数据录入
        /// <summary>
        /// Read only by the GetAdjustAndGrant overload that takes an allot id, to find the
        /// hospital, year and month to look up.
        /// </summary>
        private readonly PerforPerallotRepository perallotRepository;
        private readonly ILogger logger;
        public BudgetService(PerforPerbudgetamountRepository perbudgetamountRepository, PerforPerbudgetratioRepository perbudgetratioRepository, PerforPerbudgetresultRepository perbudgetresultRepository,
            PerforPerallotRepository perallotRepository, ILogger<BudgetService> logger)
        {
            this.perbudgetamountRepository = perbudgetamountRepository;
            this.perbudgetratioRepository = perbudgetratioRepository;
            this.perbudgetresultRepository = perbudgetresultRepository;
            this.perallotRepository = perallotRepository;
            this.logger = logger;
        }

        /// <summary>
        /// 查询指定年份的数据
        /// </summary>
        /// <param name="hospitalid"></param>
        /// <param name="year"></param>
        /// <returns></returns>
        public List<BudgetResponse> QueryBudgetByYear(int hospitalid, int year)
        {
            // Both tables are filtered by MainYear, the year the entry belongs to, while the
            // merged list is later sorted by each row's own Year.
            var budgetAmountdata = perbudgetamountRepository.GetEntities(t => t.HospitalId == hospitalid && t.MainYear == year);
            var budgetRatiodata = perbudgetratioRepository.GetEntities(t => t.HospitalId == hospitalid && t.MainYear == year);

            // Amount rows are mapped first so they lead the combined list; if this mapping gives
            // null, the ratio rows are mapped and returned alone, without sorting.
            var result = AutoMapper.Mapper.Map<List<BudgetResponse>>(budgetAmountdata);

            if (result == null)
            {
                return AutoMapper.Mapper.Map<List<BudgetResponse>>(budgetRatiodata);
            }
            else
            {
                if (budgetRatiodata != null && budgetRatiodata.Any())
                {
                    result.AddRange(AutoMapper.Mapper.Map<List<BudgetResponse>>(budgetRatiodata));
                }
            }
            // OrderBy is a stable sort, so rows sharing a Year keep the amount-before-ratio order:
            // an amount row for 2020 stays ahead of a ratio row for 2020.
            return result.OrderBy(t => t.Year).ToList();
        }

        /// <summary>
        /// 保存绩效预算数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool SaveBudgetData(int mainYear, List<BudgetResponse> request, int userId)
        {
            #region 数据验证
            // A save must contain at least one amount row (Type 1) and one ratio row (Type 2); a
            // list holding only Type 1 rows is rejected here before anything is read.
            if (request == null ||
                !request.Any(t => t.Type == 1) ||
                !request.Any(t => t.Type == 2))
            {
                throw new PerformanceException("提交数据中含无效数据");
            }

            // The hospital is taken from the first row, and the duplicate check reads the amount
            // table only; an existing amount entry for that main year blocks the whole save.
            var data = perbudgetamountRepository.GetEntities(w => w.HospitalId == request.First().HospitalId && w.MainYear == mainYear);
            if (data != null && data.Any())
            {
                throw new PerformanceException(string.Format("{0}年数据已存在", mainYear));
            }
            #endregion
            // Only Type 1 rows map to amount entities. Each one takes its main year from the
            // argument, not from the request, and is stamped with the creation time and user.
            var addAmountResult = AutoMapper.Mapper.Map<List<per_budget_amount>>(request.Where(t => t.Type == 1));
            addAmountResult.ForEach(t =>
            {
                t.MainYear = mainYear;
                t.CreateTime = DateTime.Now;
                t.CreateUser = userId;
            });
            if (addAmountResult != null)
            {
                // Ratio rows are added only after the amount insert reports success. The method
                // returns the result of the ratio insert. If the amount insert fails, it returns
                // false and writes no ratio rows.
                if (perbudgetamountRepository.AddRange(addAmountResult.ToArray()))
                {
                    var addRatioResult = AutoMapper.Mapper.Map<List<per_budget_ratio>>(request.Where(t => t.Type == 2));
                    addRatioResult.ForEach(t =>
                    {
                        t.MainYear = mainYear;
                        t.CreateTime = DateTime.Now;
                        t.CreateUser = userId;
                    });

                    return perbudgetratioRepository.AddRange(addRatioResult.ToArray());
                }
            }
            return false;
        }

        /// <summary>
        /// 修改绩效预算数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool ModifyBudgetData(List<BudgetResponse> request)
        {
            #region 数据验证
            // Same shape check as on save: both a Type 1 and a Type 2 row must be present.
            if (request == null ||
                !request.Any(t => t.Type == 1) ||
                !request.Any(t => t.Type == 2))
            {
                throw new PerformanceException("提交数据中含无效数据");
            }
            #endregion

            // Entities are matched by Id within their own type, so an amount row and a ratio row
            // may share an Id without clashing; Ids with no stored row are skipped without error.
            var amountIds = request.Where(t => t.Type == 1).Select(t => t.Id).ToList();
            var data = perbudgetamountRepository.GetEntities(w => amountIds.Contains(w.Id));
            if (data != null && data.Any())
            {
                foreach (var item in data)
                {
                    var budgetAmount = request.FirstOrDefault(t => t.Type == 1 && t.Id == item.Id);
                    if(budgetAmount != null)
                    {
                        // Only the fields named below are copied from the request; others, such as
                        // the hospital, the years and the creation data, keep their stored values.
                        item.HospitalRevenue = budgetAmount.HospitalRevenue;
                        item.HospitalRevenue = budgetAmount.HospitalRevenue;
                        item.TotalLaborCost = budgetAmount.TotalLaborCost;
                        item.StaffSpendingFixed = budgetAmount.StaffSpendingFixed;
                        item.StaffSpendingBonus = budgetAmount.StaffSpendingBonus;
                        item.TotalMeritPay = budgetAmount.TotalMeritPay;
                        item.AmountOfStaff = budgetAmount.AmountOfStaff;
                        item.ThePerCapitaMerit = budgetAmount.ThePerCapitaMerit;
                        item.TheIncrementCapita = budgetAmount.TheIncrementCapita;
                        item.TheDrugIncome = budgetAmount.TheDrugIncome;
                        item.MaterialIncome = budgetAmount.MaterialIncome;
                        item.TheCostInTotal = budgetAmount.TheCostInTotal;
                        item.DepreOfFixedAssets = budgetAmount.DepreOfFixedAssets;
                        item.AmortOfIntangibleAssets = budgetAmount.AmortOfIntangibleAssets;
                        item.MedicalRisk = budgetAmount.MedicalRisk;
                        item.OtherExpenses = budgetAmount.OtherExpenses;
                        item.BalanceOfPayments = budgetAmount.BalanceOfPayments;
                        item.FiscalSubsidies = budgetAmount.FiscalSubsidies;
                        item.TheTotalHospitalBalance = budgetAmount.TheTotalHospitalBalance;
                    }
                }
                // Update results are not checked; the method returns true whenever validation
                // passes, even if no Id matched.
                perbudgetamountRepository.UpdateRange(data.ToArray());
            }

            var ratioIds = request.Where(t => t.Type == 2).Select(t => t.Id).ToList();
            var ratioData = perbudgetratioRepository.GetEntities(w => ratioIds.Contains(w.Id));
            if (ratioData != null && ratioData.Any())
            {
                foreach (var item in ratioData)
                {
                    // The ratio copy includes ratio-only fields such as MeritPayIncrement,
                    // Amplification and the drug and material budget values. It leaves out the
                    // amount side's AmountOfStaff and per-capita figures.
                    var budgetRatio = request.FirstOrDefault(t => t.Type == 2 && t.Id == item.Id);
                    if (budgetRatio != null)
                    {
                        item.HospitalRevenue = budgetRatio.HospitalRevenue;
                        item.TotalLaborCost = budgetRatio.TotalLaborCost;
                        item.StaffSpendingFixed = budgetRatio.StaffSpendingFixed;
                        item.StaffSpendingBonus = budgetRatio.StaffSpendingBonus;
                        item.MeritPayIncrement = budgetRatio.MeritPayIncrement;
                        item.TotalMeritPay = budgetRatio.TotalMeritPay;
                        item.Amplification = budgetRatio.Amplification;
                        item.IncrementCapitaRatio = budgetRatio.IncrementCapitaRatio;
                        item.TheDrugIncome = budgetRatio.TheDrugIncome;
                        item.TheDrugIncomeBudget = budgetRatio.TheDrugIncomeBudget;
                        item.MaterialIncome = budgetRatio.MaterialIncome;
                        item.MaterialIncomeBudget = budgetRatio.MaterialIncomeBudget;
                        item.TheCostInTotal = budgetRatio.TheCostInTotal;
                        item.DepreOfFixedAssets = budgetRatio.DepreOfFixedAssets;
                        item.AmortOfIntangibleAssets = budgetRatio.AmortOfIntangibleAssets;
                        item.MedicalRisk = budgetRatio.MedicalRisk;
                        item.OtherExpenses = budgetRatio.OtherExpenses;
                        item.BalanceOfPayments = budgetRatio.BalanceOfPayments;
                        item.TheTotalHospitalBalance = budgetRatio.TheTotalHospitalBalance;
                    }
                }
                perbudgetratioRepository.UpdateRange(ratioData.ToArray());
            }
            return true;
        }

        /// <summary>
        /// 查询指定年份的预算管理结果数据的数据
        /// </summary>
        /// <param name="hospitalid"></param>
        /// <param name="year"></param>
        /// <returns></returns>
        public List<per_budget_result> QueryResultByYear(int hospitalid, int year)
        {
            // Returns the year's monthly rows sorted by Month, or null when the repository returns
            // null; callers must handle both an empty list and null.
            var data = perbudgetresultRepository.GetEntities(t => t.HospitalId == hospitalid && t.Year == year);
            if (data != null)
            {
                return data.OrderBy(t => t.Month).ToList();
            }
            return null;
        }

        /// <summary>
        /// 查询预算管理表中的指定年份的占比数据
        /// </summary>
        /// <param name="hospitalid"></param>
        /// <param name="year"></param>
        /// <returns></returns>
        public List<BudgetRatioResponse> QueryBudgetRatio(int hospitalid, int year)
        {
            // Unlike QueryResultByYear, this returns an empty list when nothing is stored, never
            // null.
            var budgetRatiodata = perbudgetratioRepository.GetEntities(t => t.HospitalId == hospitalid && t.MainYear == year);
            if (budgetRatiodata != null && budgetRatiodata.Any())
            {
                return budgetRatiodata.Select(t =>
                 {
                     // Ratio columns are renamed to the response's ratio names, and the two
                     // combined values are sums. Drug income 30 and material income 10 give
                     // TotalMedicineRatio 40. Depreciation 5, other expenses 3 and total cost 12
                     // give TheCostCombinedRatio 20.
                     return new BudgetRatioResponse
                     {
                         HospitalId = t.HospitalId,
                         Year = t.Year,
                         PersonExpendRatio = t.TotalLaborCost,
                         NoPerformanceExpenditureRatio = t.StaffSpendingFixed,
                         NewPerformanceRatio = t.StaffSpendingBonus,
                         MedicinePropRatio = t.TheDrugIncome,
                         MaterialCostsRatio = t.MaterialIncome,
                         TotalMedicineRatio = t.TheDrugIncome + t.MaterialIncome,
                         DepreOfFixedAssetsRatio = t.DepreOfFixedAssets,
                         OtherExpensesRatio = t.OtherExpenses,
                         TheCostInTotalRatio = t.TheCostInTotal,
                         TheCostCombinedRatio = t.DepreOfFixedAssets + t.OtherExpenses + t.TheCostInTotal
                     };
                 }).OrderBy(t => t.Year).ToList();
            }
            return new List<BudgetRatioResponse>();
        }

        /// <summary>
        /// 保存绩效预算占比数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool SaveBudgetRatio(List<per_budget_result> request, int userId)
        {
            #region 数据验证
            if (request == null || !request.Any())
            {
                throw new PerformanceException("提交数据为空");
            }
            #endregion

            // Rows with a nonzero Id are updates and rows with Id 0 are inserts, so one request
            // can do both.
            var effectIds = request.Where(t => t.Id != 0).Select(t => t.Id);
            if (effectIds != null && effectIds.Any())
            {
                // If there are update Ids but none of them match a stored row, the whole call
                // fails before any insert; if only some match, the unmatched ones are skipped.
                var bugetRatios = perbudgetresultRepository.GetEntities(t => effectIds.Contains(t.Id));
                if (bugetRatios == null || !bugetRatios.Any())
                {
                    throw new PerformanceException("提交数据中需要修改的数据无效");
                }

                foreach (var item in bugetRatios)
                {
                    var requestModel = request.FirstOrDefault(t => t.Id == item.Id);
                    if (requestModel != null)
                    {
                        // All coefficient, amount and ratio fields are overwritten from the
                        // request. States, the creation data and the hospital, year and month keys
                        // keep their stored values.
                        item.Grant = requestModel.Grant;
                        item.Adjust = requestModel.Adjust;
                        item.MedicalIncome = requestModel.MedicalIncome;
                        item.PersonnelExpenditure = requestModel.PersonnelExpenditure;
                        item.TheNewPerformance = requestModel.TheNewPerformance;
                        item.MedicineProportion = requestModel.MedicineProportion;
                        item.MaterialCosts = requestModel.MaterialCosts;
                        item.TotalMedicine = requestModel.TotalMedicine;
                        item.DepreOfFixedAssets = requestModel.DepreOfFixedAssets;
                        item.OtherExpenses = requestModel.OtherExpenses;
                        item.TheCostInTotal = requestModel.TheCostInTotal;
                        item.TheCostCombined = requestModel.TheCostCombined;
                        item.PersonExpendRatio = requestModel.PersonExpendRatio;
                        item.NewPerformanceRatio = requestModel.NewPerformanceRatio;
                        item.MedicinePropRatio = requestModel.MedicinePropRatio;
                        item.MaterialCostsRatio = requestModel.MaterialCostsRatio;
                        item.TotalMedicineRatio = requestModel.TotalMedicineRatio;                        
                        item.DepreOfFixedAssetsRatio = requestModel.DepreOfFixedAssetsRatio;
                        item.OtherExpensesRatio = requestModel.OtherExpensesRatio;
                        item.TheCostInTotalRatio = requestModel.TheCostInTotalRatio;
                        item.TheCostCombinedRatio = requestModel.TheCostCombinedRatio;
                    }
                }
                perbudgetresultRepository.UpdateRange(bugetRatios.ToArray());
            }

            var addRequest = request.Where(t => t.Id == 0);
            if (addRequest != null && addRequest.Any())
            {
                // The stamping changes the request's own objects, so the later ToArray over the
                // same filter sends the stamped rows. Every new row starts in state 1, whatever
                // the request held.
                addRequest.ToList().ForEach(t =>
                {
                    t.CreateDate = DateTime.Now;
                    t.CreateUser = userId;
                    t.States = 1;//未启用
                });
                perbudgetresultRepository.AddRange(addRequest.ToArray());
            }

            // Returns true once validation passes, whatever the repository calls report.
            return true;
        }

        /// <summary>
        /// Puts a result row into use by moving it to state 2, the only state that
        /// GetAdjustAndGrant accepts.
        /// </summary>
        public bool UseResult(int id)
        {
            var result = perbudgetresultRepository.GetEntity(t => t.Id == id);
            if(result == null)
            {
                throw new PerformanceException("所选数据不存在!");
            }

            // Medical income, medicine proportion and new performance must each be nonzero, so the
            // row must have been saved with these values before it can be used.
            if(result.MedicalIncome == 0 || result.MedicineProportion == 0 || result.TheNewPerformance == 0)
            {
                throw new PerformanceException("请保证医疗收入, 新绩效, 药占比收入等值正确录入 或 使用系数前请先保存填写的数据");
            }
            
            result.States = 2;
            return perbudgetresultRepository.Update(result);
        }

        /// <summary>
        /// Sets state 3 without checking any values, which takes the row out of use: a row in state
        /// 3 no longer supplies coefficients.
        /// </summary>
        public bool CancelResult(int id)
        {
            var result = perbudgetresultRepository.GetEntity(t => t.Id == id);
            if (result == null)
            {
                throw new PerformanceException("所选数据不存在!");
            }

            result.States = 3;
            return perbudgetresultRepository.Update(result);
        }

        /// <summary>
        /// Both outputs default to 1, so a false result still leaves neutral multipliers; false
        /// means the allot is missing or its month has no row in state 2.
        /// </summary>
        public bool GetAdjustAndGrant(int allotId, out decimal adjust, out decimal grant)
        {
            adjust = 1;
            grant = 1;
            var allot = perallotRepository.GetEntity(t => t.ID == allotId);
            if (allot == null)
            {
                return false;
            }
            // The result row is looked up by the allot's hospital, year and month.
            var result = perbudgetresultRepository.GetEntity(t => t.HospitalId == allot.HospitalId &&
            t.Year == allot.Year &&
            t.Month == allot.Month);
            if (result == null || result.States != 2)
            {
                return false;
            }
            // Stored values are percentages, so Adjust 95 becomes 0.95 and Grant 110 becomes 1.1;
            // a null value stays null after the division and falls back to 1.
            adjust = result.Adjust / 100 ?? 1;
            grant = result.Grant / 100 ?? 1;
            return true;
        }

        /// <summary>
        /// Does the same lookup for an allot the caller has already loaded, skipping the allot
        /// query. The allot must not be null, because its fields are read directly.
        /// </summary>
        public bool GetAdjustAndGrant(per_allot allot, out decimal adjust, out decimal grant)
        {
            logger.LogInformation("获取发放系数、调节系数");

            adjust = 1;
            grant = 1;
            var result = perbudgetresultRepository.GetEntity(t => t.HospitalId == allot.HospitalId &&
            t.Year == allot.Year &&
            t.Month == allot.Month);
            // A missing row, or a row in state 1 or 3, leaves both multipliers at 1 and returns
            // false.
            if (result == null || result.States != 2)
            {
                return false;
            }
            logger.LogInformation($"使用预算管理中生成的发放系数、调节系数");

            adjust = result.Adjust / 100 ?? 1;
            grant = result.Grant / 100 ?? 1;
            return true;
        }
    }
}

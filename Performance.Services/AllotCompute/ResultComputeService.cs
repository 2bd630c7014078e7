/*
 * Computes the final performance results for one allotment and saves them. Compute maps the
 * allotment's clinical employee rows to ComputeEmployee and runs ComputeDirector with the account
 * basics and sheets. It then builds a res_baiscnorm list of averages through BaiscNormService,
 * computes the other staff from those norms, and, unless isMinimum is set, stores both result sets
 * as res_compute rows. SpecialUnitCompute takes that returned norm list to fill the quantities of
 * the special-unit sheet rows. It totals them per accounting unit and writes both res_specialunit
 * and res_compute rows, so Compute has to run first and its result has to be passed in.
 */
using System.Collections.Generic;
using Performance.EntityModels;
using AutoMapper;
using Performance.DtoModels;
using Performance.Infrastructure;
using System.Linq;
using Performance.Repository;

namespace Performance.Services.AllotCompute
{
    /// <summary>
    /// 绩效计算服务
    /// </summary>
    public class ResultComputeService: IAutoInjection
    {
        private readonly BaiscNormService baiscNormService;
        private readonly ComputeDirector computeDirector;
        private readonly BudgetService budgetService;
        private readonly PerforImemployeeRepository perforImEmployeeRepository;
        private readonly PerforRescomputeRepository perforRescomputeRepository;
        private readonly PerforResbaiscnormRepository perforResbaiscnormRepository;
        private readonly PerforResspecialunitRepository perforResspecialunitRepository;
        private readonly PerforImaccountbasicRepository perforImaccountbasicRepository;
        private readonly LogManageService logManageService;
        private readonly PerforImemployeeclinicRepository perforImemployeeclinicRepository;
        public ResultComputeService(
            PerforImemployeeRepository perforImEmployeeRepository,
            PerforRescomputeRepository perforRescomputeRepository,
            PerforResbaiscnormRepository perforResbaiscnormRepository,
            PerforResspecialunitRepository perforResspecialunitRepository,
            PerforImaccountbasicRepository perforImaccountbasicRepository,
            BaiscNormService baiscNormService,
            ComputeDirector computeDirector,
            LogManageService logManageService,
            BudgetService budgetService,
            PerforImemployeeclinicRepository perforImemployeeclinicRepository
            )
        {
            this.baiscNormService = baiscNormService;
            this.computeDirector = computeDirector;
            this.perforImEmployeeRepository = perforImEmployeeRepository;
            this.perforRescomputeRepository = perforRescomputeRepository;
            this.perforResbaiscnormRepository = perforResbaiscnormRepository;
            this.perforResspecialunitRepository = perforResspecialunitRepository;
            this.perforImaccountbasicRepository = perforImaccountbasicRepository;
            this.logManageService= logManageService;
            this.budgetService= budgetService;
            this.perforImemployeeclinicRepository= perforImemployeeclinicRepository;
        }
        /// <summary>
        /// 计算
        /// </summary>
        /// <param name="allot"></param>
        /// <param name="excel"></param>
        /// <returns></returns>
        public List<res_baiscnorm> Compute(per_allot allot, PerExcel excel, List<PerSheet> accountSheet,bool isMinimum = false)
        {
            // Both lists are filtered by allot.ID, so only this allotment's employees and account
            // basics feed the computation.
            List<im_employee_clinic> imemployeeclinicList = perforImemployeeclinicRepository.GetEntities(t => t.AllotID == allot.ID);
            List<im_accountbasic> imaccountbasicList = perforImaccountbasicRepository.GetEntities(t => t.AllotID == allot.ID);

            List<ComputeEmployee> computeAccount = Mapper.Map<List<ComputeEmployee>>(imemployeeclinicList);
            logManageService.WriteMsg("正在生成绩效", "临床科室主任、临床科室副主任、临床科室护士长 最终绩效数据计算", (int)LogLevel.Information, allot.ID, "ReceiveMessage");
            // isMinimum is passed through unchanged; below it also decides whether anything is
            // stored.
            List<ComputeResult> accountResult = computeDirector.Compute(computeAccount,
                                                                                imaccountbasicList, 
                                                                                accountSheet, 
                                                                                allot,
                                                                                isMinimum);
            // This list is filled in place. The clinical averages must be computed before the
            // other staff Compute call below, because those results are computed from these norms.
            List<res_baiscnorm> baiscnormResult = new List<res_baiscnorm>();
            //计算核算单位平均值
            baiscNormService.ComputeAvg(baiscnormResult, imaccountbasicList, accountResult); 
            //保存各核算单位各绩效类型的标准
            baiscNormService.DocterNurseBaiscnorm(baiscnormResult,imaccountbasicList,accountSheet);

            List<im_employee> imemployeeList = perforImEmployeeRepository.GetEntities(t => t.AllotID == allot.ID);
            // Reuses computeAccount for the non-clinical staff; the clinical list is not read
            // again once accountResult exists.
            computeAccount = Mapper.Map<List<ComputeEmployee>>(imemployeeList);
            logManageService.WriteMsg("正在生成绩效", "院领导、业务中层、工勤人员 最终绩效数据计算", (int)LogLevel.Information, allot.ID, "ReceiveMessage");
            // This overload takes no account basics; it relies on the norms already in
            // baiscnormResult.
            List<ComputeResult> otherResult = computeDirector.Compute(computeAccount, allot, baiscnormResult);
            // Appends the other staff averages to the same list, so the returned list holds
            // clinical and non-clinical norms.
            baiscNormService.ComputeOtherAvg(baiscnormResult, otherResult, imemployeeList);
            // When isMinimum is true no res_compute rows are added here; only the norm list comes
            // back.
            if (!isMinimum)
            {
                List<res_compute> computeResults = Mapper.Map<List<res_compute>>(accountResult);
                computeResults.AddRange(Mapper.Map<List<res_compute>>(otherResult));
                // The mapped rows get this allotment's ID before the single AddRange of clinical
                // and other results.
                computeResults.ForEach(t => t.AllotID = allot.ID);

                perforRescomputeRepository.AddRange(computeResults.ToArray());
            }
            // The norms are not added to any repository in this method; they are returned with
            // AllotID set so the caller can store them or pass them to SpecialUnitCompute.
            baiscnormResult.ForEach(t =>
            {
                t.AllotID = allot.ID;
            }); 
            logManageService.WriteMsg("正在生成绩效", "保存最终绩效数据", (int)LogLevel.Information, allot.ID, "ReceiveMessage");
            return baiscnormResult;
        }

        /// <summary>
        /// 计算特殊核算单位
        /// </summary>
        /// <param name="baiscnormList"></param>
        public void SpecialUnitCompute(PerExcel excel,per_allot allot, List<res_baiscnorm> baiscnormList)
        {
            // Fallback adjustment used wherever the chosen adjustment is zero.
            int defaultAdjust = 1;
            // Only the first SpecialPerfor sheet is read; a missing or empty sheet ends the method
            // before anything is written.
            var sheet = excel.PerSheet.FirstOrDefault(t => t.SheetType == SheetType.SpecialPerfor);
            if(sheet==null || sheet.PerData.Count==0)
            {
                return;
            }
            // PerforType items are matched by their Description text against each row's
            // QuantitativeIndicators.
            List<EnumItem> typeList = EnumHelper.GetItems< PerforType >();
            var dataList = sheet.PerData.Select(t => (PerDataSpecialUnit)t);
            List<im_employee_clinic> imemployeeclinicList = perforImemployeeclinicRepository.GetEntities(t => t.AllotID == allot.ID);

            // When this returns true, the out values adjust and grant override the per-unit and
            // per-employee values further down.
            bool isAverage = budgetService.GetAdjustAndGrant(allot, out decimal adjust, out decimal grant);
            foreach (var item in dataList)
            {
                // The first clinical row with the same accounting unit supplies the coefficients,
                // and a null coefficient becomes 1; with no match the sheet values stay.
                if (imemployeeclinicList != null&&
                    imemployeeclinicList.FirstOrDefault(t => t.AccountingUnit == item.AccountingUnit) != null)
                {
                    item.Efficiency =   imemployeeclinicList.FirstOrDefault(t => t.AccountingUnit == item.AccountingUnit).Efficiency ?? 1;
                    item.Scale =   imemployeeclinicList.FirstOrDefault(t => t.AccountingUnit == item.AccountingUnit).Scale ?? 1;
                    item.Management =   imemployeeclinicList.FirstOrDefault(t => t.AccountingUnit == item.AccountingUnit).Management ?? 1;
                }
                // Rows whose indicator matches no PerforType description keep the Quantity read
                // from the sheet.
                var type = typeList.FirstOrDefault(o => o.Description == item.QuantitativeIndicators);
                if (type!= null)
                {
                    if (type.Value == (int)PerforType.RescueRate)
                    {
                        decimal scuePeople = baiscNormService.GetBaiscNorm(baiscnormList, PerforType.Rescue) ?? 0;
                        decimal bedDown = baiscNormService.GetBaiscNorm(baiscnormList, PerforType.BedDown) ?? 0;
                        // A missing norm counts as 0, e.g. Rescue 3000 and no BedDown norm gives
                        // (3000 + 0) / 2 = 1500.
                        item.Quantity = (scuePeople + bedDown) / 2;
                    }
                    else
                    {
                        List<im_employee> perforImEmployeeList = perforImEmployeeRepository.GetEntities(p => p.FitPeople == ((PerforType)type.Value).GetDescription() && p.AllotID == allot.ID);
                        // The ratio comes from the first employee whose FitPeople equals the
                        // type's description and defaults to 1, e.g. a norm of 2000 with ratio 0.8
                        // gives 1600; a null norm leaves Quantity null.
                        decimal ratio = perforImEmployeeList?.FirstOrDefault()?.FitPeopleRatio ?? 1;
                        var baiscAverge = baiscNormService.GetBaiscNorm(baiscnormList, (PerforType)type.Value);
                        item.Quantity = baiscAverge * ratio;
                    }
                }
            }

            List<res_specialunit> specialList = new List<res_specialunit>();
            // Gives one entry per accounting unit; unit-level fields take the maximum over that
            // unit's rows, so a value filled on any row of the unit is used.
            var group = dataList.GroupBy(t => t.AccountingUnit).Select(t => new
            {
                AccountingUnit = t.Key,
                Number = t.Max(p => p.Number),
                ScoringAverage = t.Max(p => p.ScoringAverage),
                OtherPerfor = t.Max(p => p.OtherPerfor),
                Punishment = t.Max(p => p.Punishment),
                Adjust = t.Max(p => p.Adjust)
            });
            // Special-unit employees come from the clinical table, selected by the UnitType
            // string.
            List<ComputeEmployee> computeAccount = Mapper.Map<List<ComputeEmployee>>(perforImemployeeclinicRepository.GetEntities(t => t.AllotID == allot.ID && t.UnitType==UnitType.SpecialUnit.ToString()));
            List<ComputeResult> computeResults = new List<ComputeResult>();
            foreach (var unitGroup in group)
            {
                IEnumerable<PerDataSpecialUnit> dataGroup = dataList.Where(t => t.AccountingUnit == unitGroup.AccountingUnit);
                // Multiplies each row's quantity by its value and, for rows whose indicator is a
                // PerforType, by the unit head count (null or 0 becomes 1). For example, 1600 ×
                // 1.2 × 5 = 9600. Sum skips null products.
                decimal? total = dataGroup.Sum(t =>
                {
                    var number = typeList.Any(o => o.Description == t.QuantitativeIndicators) ? unitGroup.Number : null;
                    number = (number == null || number == 0) ? 1 : number;
                    return t.Quantity * t.QuantitativeIndicatorsValue * number;
                });
                // In average mode the budget adjustment replaces the unit's own adjustment.
                var adjustValue = isAverage ? adjust : unitGroup.Adjust;

                foreach (var item in dataGroup)
                {
                    // One res_specialunit row is written per indicator row, each carrying the
                    // unit-level totals.
                    res_specialunit data = new res_specialunit
                    {
                        AllotID = allot.ID,
                        AccountingUnit = unitGroup.AccountingUnit,
                        Department = unitGroup.AccountingUnit,
                        Number = unitGroup.Number,
                        QuantitativeIndicators = item.QuantitativeIndicators,
                        Quantity = item.Quantity,
                        QuantitativeIndicatorsValue = item.QuantitativeIndicatorsValue,
                        ScoringAverage = unitGroup.ScoringAverage,                        
                        OtherPerfor = unitGroup.OtherPerfor,
                        Punishment = unitGroup.Punishment,
                        Adjust = adjustValue == 0 ? defaultAdjust : adjustValue //调节系数
                    };
                    // Punishment is added rather than subtracted, e.g. total 9600, other 400 and
                    // punishment -200 give 9800. With an adjustment of 0, RealGiveFee is 9800 × 1.
                    // A null total makes both fees null.
                    data.GiveFee = total + (unitGroup.OtherPerfor ?? 0);
                    data.GiveFee = data.GiveFee + (unitGroup.Punishment ?? 0);
                    data.RealGiveFee = data.GiveFee * (adjustValue==0?defaultAdjust:adjustValue);
                    // Avg is null when Number is zero or null.
                    data.Avg = unitGroup.Number==0?null: data.GiveFee / unitGroup.Number;
                    data.ResultsTotalFee = total;
                    specialList.Add(data);
                }

                // Each special-unit employee of this unit gets a result built from the unit total,
                // not from the per-row fees.
                foreach(var item in computeAccount.Where(t => t.AccountingUnit == unitGroup.AccountingUnit))
                {
                    // In average mode every employee uses the budget adjustment and grant instead
                    // of their own Adjust and Management.
                    var employeeAdjust = isAverage ? adjust : item.Adjust;
                    ComputeResult computeResult = new ComputeResult
                    {
                        UnitType = UnitType.SpecialUnit.ToString(),
                        AccountingUnit = unitGroup.AccountingUnit,
                        AccountType = AccountUnitType.Perfor.ToString(),
                        EmployeeName=item.DoctorName,
                        FitPeople = item.FitPeople,
                        JobTitle = item.JobTitle,
                        ScoreAverageRate =item.ScoreAverageRate,
                        Punishment = item.Punishment,
                        OtherPerfor = item.OtherPerfor,
                        Number = unitGroup.Number,
                        PerforTotal =total,
                        Avg = unitGroup.Number==0?0: total/unitGroup.Number,
                        Adjust = employeeAdjust,
                        Grant = isAverage ? grant : item.Management,                        
                    };
                    // Trace with total 9600 and Number 5: Avg 1920, efficiency 0.1 gives 192,
                    // scale 0.05 gives 480, and grant 1 gives ShouldGiveFee 672, so PerforSumFee
                    // is 2592.
                    computeResult.Efficiency = computeResult.Avg * (item.Efficiency??1);
                    computeResult.Scale = computeResult.PerforTotal * (item.Scale ?? 1);
                    computeResult.ShouldGiveFee = (computeResult.Efficiency + computeResult.Scale )* computeResult.Grant;
                    computeResult.PerforSumFee = computeResult.Avg + computeResult.ShouldGiveFee;
                    computeResult.GiveFee = computeResult.PerforSumFee;
                    // Here punishment and other fees are added after applying the score rate, and
                    // a null adjustment counts as 1, e.g. (2592 × 1 + 0 + 0) × 1 = 2592; a null
                    // score rate makes the result null.
                    computeResult.RealGiveFee = (computeResult.GiveFee * computeResult.ScoreAverageRate + (computeResult.Punishment ?? 0) + (computeResult.OtherPerfor ?? 0))*(computeResult.Adjust??1);
                    // The employee's basic-norm total is set equal to the final real payout.
                    computeResult.BaiscNormPerforTotal = computeResult.RealGiveFee;
                    computeResults.Add(computeResult);
                }
            }
            var computes = Mapper.Map<List<res_compute>>(computeResults);
            // Each result gets this allotment's ID, as in Compute.
            computes.ForEach(t => t.AllotID = allot.ID);

            // Compute results are added before the special-unit rows; both come from the same
            // per-unit loop.
            perforRescomputeRepository.AddRange(computes.ToArray());
            perforResspecialunitRepository.AddRange(specialList.ToArray());
        }
    }
}

/*
 * Turns a parsed performance workbook into computed result sheets and writes them to the database.
 * MergeCompute runs the economic summary through merge, first and second passes, and runs the
 * doctor and nurse workload sheets through a second pass using drug-ratio factors. It returns the
 * result sheets together with matching per-unit detail sheets. ComputeMinimum builds per-head
 * reference averages per unit type, and ComputeCustomMinimum appends guarantee-group averages to
 * that same list. Compute then reads that list and MergeCompute's first list to fill each
 * department's fees, so it must run after both. Save persists sheets, choosing res_account rows or
 * header and data rows by sheet type.
 */
using AutoMapper;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services.AllotCompute
{
    /// <summary>
    /// 绩效计算服务
    /// </summary>
    public class ProcessComputService : IAutoInjection
    {
        private readonly PerforCofincomeRepository perforCofincomeRepository;
        private readonly PerforCofdrugpropRepository perforCofdrugpropRepository;
        private readonly PerforPersheetRepository perforPerSheetRepository;
        private readonly PerforImdataRepository perforImDataRepository;
        private readonly PerforImheaderRepository perforImHeaderRepository;
        private readonly PerforImemployeeRepository perforImEmployeeRepository;
        private readonly PerforResaccountRepository perforResaccountRepository;
        private readonly PerforResbaiscnormRepository perforResbaiscnormRepository;
        private readonly PerforCofdrugtypeRepository perforCofdrugtypeRepository;
        private readonly PerforCofworkitemRepository perforCofworkitemRepository;
        private readonly LogManageService logManageService;
        private readonly GuaranteeService guaranteeService;


        public ProcessComputService(
            PerforCofincomeRepository perforCofincomeRepository,
            PerforCofdrugpropRepository perforCofdrugpropRepository,
            PerforPersheetRepository perforPerSheetRepository,
            PerforImdataRepository perforImDataRepository,
            PerforImheaderRepository perforImHeaderRepository,
            PerforImemployeeRepository perforImEmployeeRepository,
            PerforResaccountRepository perforResaccountRepository,
            PerforResbaiscnormRepository perforResbaiscnormRepository,
            PerforCofdrugtypeRepository perforCofdrugtypeRepository,
            PerforCofworkitemRepository perforCofworkitemRepository,
            LogManageService logManageService,
            GuaranteeService guaranteeService)
        {
            this.perforCofincomeRepository = perforCofincomeRepository;
            this.perforCofdrugpropRepository = perforCofdrugpropRepository;
            this.perforPerSheetRepository = perforPerSheetRepository;
            this.perforImDataRepository = perforImDataRepository;
            this.perforImHeaderRepository = perforImHeaderRepository;
            this.perforImEmployeeRepository = perforImEmployeeRepository;
            this.perforResaccountRepository = perforResaccountRepository;
            this.perforResbaiscnormRepository = perforResbaiscnormRepository;
            this.perforCofdrugtypeRepository = perforCofdrugtypeRepository;
            this.perforCofworkitemRepository = perforCofworkitemRepository;
            this.logManageService = logManageService;
            this.guaranteeService = guaranteeService;
        }
        /// <summary>
        /// 保存逐月核算数据
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="allotId"></param>
        private void SaveComputeAccount(PerSheet sheet, int allotId)
        {
            per_sheet perSheet = new per_sheet
            {
                AllotID = allotId,
                SheetName = sheet.SheetName,
                Source = (int)SheetSource.Upload,
                SheetType = (int)sheet.SheetType,
            };
            perforPerSheetRepository.Add(perSheet);
            // Each item is cast to PerDataAccountBaisc, so an item of another type throws
            // InvalidCastException during the loop below.
            var data = sheet.PerData.Select(t => (PerDataAccountBaisc)t);
            List<res_account> resaccounts = new List<res_account>();
            foreach (PerDataAccountBaisc item in data)
            {
                res_account account = Mapper.Map<res_account>(item);
                account.SheetID = perSheet.ID;
                account.AllotID = allotId;
                resaccounts.Add(account);
            }
            // All account rows go to the repository in one AddRange call rather than one call per
            // row.
            perforResaccountRepository.AddRange(resaccounts.ToArray());


        }

        /// <summary>
        /// Persists a non-accounting sheet as a per_sheet row plus its headers and data cells, all
        /// tagged with the allot and the new sheet's ID.
        /// </summary>
        private void SaveCommon(PerSheet sheet, int allotId)
        {
            per_sheet perSheet = new per_sheet
            {
                AllotID = allotId,
                SheetName = sheet.SheetName,
                Source = (int)SheetSource.Upload,
                SheetType = (int)sheet.SheetType,
            };
            perforPerSheetRepository.Add(perSheet);

            List<im_header> headers = new List<im_header>();
            foreach (var header in sheet.PerHeader)
            {
                // Parent headers are added one at a time because each child needs the parent's ID
                // as read right after this Add. Only the children are collected for a single
                // AddRange.
                im_header parent = Mapper.Map<im_header>(header);
                parent.SheetID = perSheet.ID;
                parent.AllotID = allotId;
                perforImHeaderRepository.Add(parent);
                // Only one level of children is stored. The children of a child header are not
                // visited.
                if (header.IsHasChildren)
                {
                    foreach (var child in header.Children)
                    {
                        im_header chidIm = Mapper.Map<im_header>(child);
                        chidIm.SheetID = perSheet.ID;
                        chidIm.ParentID = parent.ID;
                        chidIm.AllotID = allotId;
                        headers.Add(chidIm);
                    }
                }
            }
            perforImHeaderRepository.AddRange(headers.ToArray());

            List<im_data> data = new List<im_data>();
            // Every data item is cast to PerData and mapped to im_data. Headers are written before
            // cells, but the cells carry only the sheet and allot IDs, not header IDs.
            var perData = sheet.PerData.Select(t => (PerData)t);
            foreach (PerData item in perData)
            {
                im_data imData = Mapper.Map<im_data>(item);
                imData.SheetID = perSheet.ID;
                imData.AllotID = allotId;
                data.Add(imData);
            }
            perforImDataRepository.AddRange(data.ToArray());
        }

        /// <summary>
        /// 保存输入数据到数据库
        /// </summary>
        /// <param name="perSheets"></param>
        /// <param name="allotId"></param>
        public void Save(List<PerSheet> perSheets, int allotId)
        {
            foreach (var perSheet in perSheets)
            {
                logManageService.WriteMsg("正在生成绩效", $"保存核算数据 - {perSheet.SheetName}", (int)LogType.Success, allotId);
                // The two department accounting sheet types (doctor group and nurse group) hold
                // PerDataAccountBaisc rows and go to res_account. Every other type goes through
                // SaveCommon.
                if (perSheet.SheetType == SheetType.科室核算临床医生组 || perSheet.SheetType == SheetType.科室核算临床护理组)
                {
                    SaveComputeAccount(perSheet, allotId);
                }
                else
                {
                    SaveCommon(perSheet, allotId);
                }
            }
        }
        /// <summary>
        /// 计算合并数据
        /// </summary>
        /// <param name="excel"></param>
        /// <param name="allotid"></param>
        /// <returns></returns>
        public (List<PerSheet>, List<PerSheet>) MergeCompute(PerExcel excel, int allotid)
        {
            // The order sheets are added in is relied on: index 0 is the economic summary, 1 the
            // doctor workload and 2 the nurse workload, which the unit sheets below copy by index.
            List<PerSheet> sheets = new List<PerSheet>();
            // All cof_income rows are loaded with no allot filter and passed to the economic
            // merge.
            List<cof_income> incomes = perforCofincomeRepository.GetEntities();
            PerSheetDataComputeEconomic eco = new PerSheetDataComputeEconomic();

            logManageService.WriteMsg("正在生成绩效", "计算科室经济核算汇总表", (int)LogType.Success, allotid);
            // The economic summary is computed in three chained steps (merge, once, twice). Each
            // step's output feeds the next, and only the final result is kept.
            var merge = eco.MergeCompute(excel, incomes);
            logManageService.WriteMsg("正在生成绩效", "计算科室经济核算汇总表 -- 第一次计算", (int)LogType.Success, allotid);
            var once = eco.OnceCompute(merge);
            logManageService.WriteMsg("正在生成绩效", "计算科室经济核算汇总表 -- 第二次计算", (int)LogType.Success, allotid);
            var twice = eco.TwiceCompute(once);
            // The computed summary is retagged as 医院核算等级医院, the type Compute, ComputeMinimum and
            // ComputeCustomMinimum look up to find income data.
            twice.Item1.SheetType = SheetType.医院核算等级医院;
            sheets.Add(twice.Item1);
            logManageService.WriteMsg("正在生成绩效", "计算科室经济核算汇总表 -- 计算完成", (int)LogType.Success, allotid);


            #region 医生组工作量
            PerSheetDataComputeWorkload workload = new PerSheetDataComputeWorkload();
            // The doctor workload sheet is the first 工作量 sheet whose name contains "医生组". It is
            // renamed in place, so the sheet object inside excel is changed too.
            var doctord = excel.PerSheet.FirstOrDefault(t => t.SheetType == SheetType.工作量 && t.SheetName.Contains("医生组"));
            doctord.SheetName = "医生组工作量绩效测算表";

            logManageService.WriteMsg("正在生成绩效", "获取药品费用分割比例", (int)LogType.Success, allotid);
            // Per-unit drug ratio factors and this allot's work items are loaded once and shared
            // by both the doctor and nurse workload computations.
            List<CofDrugProp> cofDrugProps = GetDrugConfig(excel, allotid);
            List<cof_workitem> workitems = perforCofworkitemRepository.GetEntities(t => t.AllotID == allotid);

            logManageService.WriteMsg("正在生成绩效", "医生组工作量计算", (int)LogType.Success, allotid);
            var doctorWorkload = workload.TwiceCompute(doctord, cofDrugProps, workitems);
            doctorWorkload.Item1.SheetType = SheetType.医院核算医生组;
            sheets.Add(doctorWorkload.Item1);
            #endregion

            #region 护理组工作量
            // The nurse sheet is chosen the same way, by the name fragment "护理组", and is also
            // renamed in place.
            var nurse = excel.PerSheet.FirstOrDefault(t => t.SheetType == SheetType.工作量 && t.SheetName.Contains("护理组"));
            nurse.SheetName = "护理组工作量绩效测算表";
            logManageService.WriteMsg("正在生成绩效", "护理组工作量计算", (int)LogType.Success, allotid);
            var nurseWorkload = workload.TwiceCompute(nurse, cofDrugProps, workitems);
            nurseWorkload.Item1.SheetType = SheetType.医院核算护理组;
            sheets.Add(nurseWorkload.Item1);
            #endregion

            // Builds one detail sheet for each result sheet from the Item2 part of each
            // second-pass tuple. Each detail sheet borrows the result sheet's SheetType, so the
            // two returned lists pair up by position.
            List<PerSheet> unitSheets = new List<PerSheet>();
            PerSheet twi = new PerSheet
            {
                SheetType = sheets[0].SheetType,
                PerData = new List<IPerData>()
            };
            twi.PerData.AddRange(twice.Item2);

            PerSheet doctorw = new PerSheet
            {
                SheetType = sheets[1].SheetType,
                PerData = new List<IPerData>()
            };
            doctorw.PerData.AddRange(doctorWorkload.Item2);

            PerSheet nursew = new PerSheet
            {
                SheetType = sheets[2].SheetType,
                PerData = new List<IPerData>()
            };
            nursew.PerData.AddRange(nurseWorkload.Item2);

            unitSheets.Add(twi);
            unitSheets.Add(doctorw);
            unitSheets.Add(nursew);

            return (sheets, unitSheets);

        }

        /// <summary>
        /// 计算逐月核算
        /// </summary>
        /// <param name="excel"></param>
        /// <param name="perSheet"></param>
        /// <param name="baiscnormList"></param>
        /// <returns></returns>
        public List<PerSheet> Compute(PerExcel excel, List<PerSheet> perSheet, List<res_baiscnorm> baiscnormList)
        {
            // Default for WorkSlopeFactor when a department leaves it at zero. The value 1 keeps
            // the workload amount unscaled.
            int basicprop = 1;//科室折算标准
            // When the workbook has no 科室基础数据 sheet this becomes an empty sequence, and each unit
            // type then adds nothing.
            IEnumerable<PerDataAccountBaisc> sheetCohic = excel.PerSheet.FirstOrDefault(t => t.SheetType == SheetType.科室基础数据)?.PerData.Select(t => (PerDataAccountBaisc)t) ?? Enumerable.Empty<PerDataAccountBaisc>();
            IEnumerable<PerData> allSheetData = perSheet.FirstOrDefault(t => t.SheetType == SheetType.医院核算等级医院)?.PerData.Select(t => (PerData)t);
            IEnumerable<PerData> doctorWorkloadData = perSheet.FirstOrDefault(t => t.SheetType == SheetType.医院核算医生组)?.PerData.Select(t => (PerData)t);
            IEnumerable<PerData> nurseWorkloadData = perSheet.FirstOrDefault(t => t.SheetType == SheetType.医院核算护理组)?.PerData.Select(t => (PerData)t);
            (string Name, IEnumerable<PerData> Data, SheetType SheetType, List<UnitType> UnitTypes)[] accounts = new[]
            {
                ("医生组临床科室单元核算表",doctorWorkloadData,SheetType.科室核算临床医生组,new List<UnitType>{ UnitType.临床,UnitType.医技,UnitType.护士站,UnitType.药房}),
                ("护理组临床科室单元核算表",nurseWorkloadData,SheetType.科室核算临床护理组,new List<UnitType>{ UnitType.护理 }),
            };
            List<PerSheet> sheets = new List<PerSheet>();

            foreach (var item in accounts)
            {
                PerSheet sheet = new PerSheet(item.Name, item.Name, item.SheetType, new List<PerHeader>(), new List<IPerData>());
                foreach (var unitType in item.UnitTypes)
                {
                    // Department rows are matched by the string form of the enum, so the UnitType
                    // text in the base data must equal the enum member name exactly.
                    IEnumerable<PerDataAccountBaisc> depts = sheetCohic.Where(t => t.UnitType == unitType.ToString());
                    if (depts != null && depts.Any())
                    {
                        foreach (var dept in sheetCohic.Where(t => t.UnitType == unitType.ToString()))
                        {
                            // Rows without an accounting unit are not computed, but they still
                            // reach the sheet at the AddRange below with their fields unchanged.
                            if (!string.IsNullOrEmpty(dept.AccountingUnit))
                            {
                                // The base row's Department is compared against AccountingUnit in
                                // the computed sheets, so income and workload are keyed by
                                // department name.
                                PerData income = allSheetData.FirstOrDefault(t => t.UnitType == unitType.ToString() && t.AccountingUnit == dept.Department);
                                PerData workload = item.Data.FirstOrDefault(t => t.UnitType == unitType.ToString() && t.AccountingUnit == dept.Department);
                                // For 护士站 and 药房 the unit type is ignored, and the first income
                                // and workload rows for that department of any unit type are used.
                                if (UnitType.护士站 == unitType || UnitType.药房 == unitType)
                                {
                                    income = allSheetData.FirstOrDefault(t => t.AccountingUnit == dept.Department);
                                    workload = item.Data.FirstOrDefault(t => t.AccountingUnit == dept.Department);
                                }
                                else if (UnitType.医技 == unitType && workload == null)
                                {
                                    workload = item.Data.FirstOrDefault(t => t.AccountingUnit == dept.Department && t.UnitType == UnitType.临床.ToString());
                                }
                                //确定最低参考符合
                                if (!string.IsNullOrEmpty(dept.MinimumReference))
                                {
                                    string minimumReference = dept.MinimumReference;
                                    // A reference of 自定义 is replaced by the per-department custom
                                    // name, which only resolves if ComputeCustomMinimum added a
                                    // norm for a guarantee target equal to this department.
                                    if (dept.MinimumReference == EnumHelper.GetDescription(MinimumType.自定义))
                                    {
                                        minimumReference = GetCustomMinimumName(dept.Department, unitType.ToString());
                                    }
                                    res_baiscnorm normBaisc = baiscnormList.FirstOrDefault(t => t.PositionName == minimumReference);
                                    if (normBaisc != null)
                                    {
                                        // Minimum fee is the reference average × factor ×
                                        // headcount. For example, AvgValue 5000, factor 0.8, 1
                                        // manager and 9 staff gives 5000 × 0.8 × 10 = 40000. A
                                        // null factor makes it 0, and a missing norm leaves
                                        // MinimumFee unchanged.
                                        dept.MinimumFee = normBaisc.AvgValue * (dept.MinimumFactor ?? 0) * (dept.ManagerNumber + dept.Number);
                                    }
                                }

                                // Zero is treated as unset. Scoring and adjust factors default to
                                // 1 and the slope factor to basicprop, so they never zero out the
                                // products below.
                                dept.ScoringAverage = dept.ScoringAverage == decimal.Zero ? decimal.One : dept.ScoringAverage;
                                dept.AdjustFactor = dept.AdjustFactor == decimal.Zero ? decimal.One : dept.AdjustFactor;
                                dept.WorkSlopeFactor = dept.WorkSlopeFactor == decimal.Zero ? basicprop : dept.WorkSlopeFactor;

                                dept.Income = income?.CellValue ?? 0;
                                // Workload amount is the slope factor times the workload cell. For
                                // example, factor 1.2 and a cell of 10000 give 12000. A missing
                                // workload row counts as 0.
                                dept.WorkloadFee = dept.WorkSlopeFactor * (workload?.CellValue ?? 0);
                                dept.PerforFee = dept.Income * (dept.BasicFactor + dept.SlopeFactor);
                                //绩效合计=绩效工资+工作比例金额+最低参考符合+其他绩效1
                                dept.PerforTotal = dept.PerforFee + dept.WorkloadFee + dept.OtherPerfor1 + (dept.MinimumFee ?? 0);
                                // Actual pay scales the total by the scoring average, adds extra
                                // and OtherPerfor2, then applies the adjust factor. For example,
                                // (21000 × 0.9 + 500 + 0) × 1.1 = 21340.
                                dept.RealGiveFee = (dept.PerforTotal * dept.ScoringAverage + dept.Extra + dept.OtherPerfor2) * dept.AdjustFactor;
                                // Average per head over managers plus staff. A headcount of zero
                                // gives 0 instead of dividing by zero.
                                dept.Avg = (dept.ManagerNumber + dept.Number) == decimal.Zero ? 0 : dept.PerforTotal / (dept.ManagerNumber + dept.Number);
                            }
                        }

                        //统一备注
                        var accountingUnit = depts.GroupBy(t => new { t.UnitType, t.AccountingUnit }).Select(t => (t.Key.UnitType, t.Key.AccountingUnit, Count: t.Count())).Where(t => t.Count > 1);
                        if (accountingUnit != null && accountingUnit.Any())
                        {
                            foreach (var dept in depts)
                            {
                                if (accountingUnit.Any(group => group.UnitType == dept.UnitType && group.AccountingUnit == dept.AccountingUnit))
                                {
                                    dept.Remark = $"特殊科室，共用核算单元";
                                }
                            }
                        }

                        //附表数据
                        sheet.PerData.AddRange(depts);
                    }
                }

                sheets.Add(sheet);
            }

            return sheets;
        }
        /// <summary>
        /// 计算最低参考等级
        /// </summary>
        /// <param name="excel"></param>
        /// <param name="perSheet"></param>
        /// <param name="allotId"></param>
        /// <returns></returns>
        public List<res_baiscnorm> ComputeMinimum(PerExcel excel, List<PerSheet> perSheet, int allotId)
        {

            // Produces one reference norm for each of three rule rows, named by the MinimumType
            // description, for Compute to look up by PositionName.
            IEnumerable<PerDataAccountBaisc> sheetCohic = excel.PerSheet.FirstOrDefault(t => t.SheetType == SheetType.科室基础数据).PerData.Select(t => (PerDataAccountBaisc)t);
            IEnumerable<PerData> coreData = perSheet.FirstOrDefault(t => t.SheetType == SheetType.医院核算等级医院)?.PerData.Select(t => (PerData)t);
            IEnumerable<PerData> doctorWorkloadData = perSheet.FirstOrDefault(t => t.SheetType == SheetType.医院核算医生组)?.PerData.Select(t => (PerData)t);
            IEnumerable<PerData> nurseWorkloadData = perSheet.FirstOrDefault(t => t.SheetType == SheetType.医院核算护理组)?.PerData.Select(t => (PerData)t);

            // The 医技 rule also uses doctor workload data. There is no rule for 护士站 or 药房.
            var tuple = new[]
            {
                (WorkloadData:doctorWorkloadData,MinimumType:MinimumType.工作量临床组,UnitType:UnitType.临床),
                (WorkloadData:doctorWorkloadData,MinimumType:MinimumType.工作量医技药房机关组,UnitType:UnitType.医技),
                (WorkloadData:nurseWorkloadData,MinimumType:MinimumType.工作量护理组,UnitType:UnitType.护理)
            };

            List<res_baiscnorm> datas = new List<res_baiscnorm>();
            foreach (var rule in tuple)
            {
                //此类型科室
                IEnumerable<PerDataAccountBaisc> depts = sheetCohic.Where(t => t.UnitType == rule.UnitType.ToString());
                // Headcount is managers plus staff summed over every department of the unit type,
                // including departments with no income or workload row.
                decimal totelManNumber = depts.Sum(t => t.ManagerNumber + t.Number);
                decimal totelPerforTotal = 0;
                foreach (var dept in depts)
                {
                    var income = coreData.FirstOrDefault(t => t.UnitType == rule.UnitType.ToString() && t.AccountingUnit == dept.Department);
                    var workload = rule.WorkloadData.FirstOrDefault(t => t.UnitType == rule.UnitType.ToString() && t.AccountingUnit == dept.Department);
                    decimal income_cell = income?.CellValue ?? 0;
                    decimal load_cell = workload?.CellValue ?? 0;
                    // No slope-factor scaling, minimum fee or other amounts are used here. For
                    // example, income 100000 × (0.05 + 0.03) + workload 12000 = 20000.
                    decimal perfor = income_cell * (dept.BasicFactor + dept.SlopeFactor) + load_cell;//绩效工资2+工作比例金额3
                    totelPerforTotal += perfor;//总绩效工资
                }

                res_baiscnorm baiscnorm = new res_baiscnorm
                {
                    AllotID = allotId,
                    PositionName = EnumHelper.GetDescription(rule.MinimumType),
                    TotelNumber = totelManNumber,
                    TotelValue = totelPerforTotal,
                    AvgValue = totelManNumber == 0 ? 0 : totelPerforTotal / totelManNumber
                };

                datas.Add(baiscnorm);
            }

            return datas;

        }

        /// <summary>
        /// 计算自定义保障科室最低参考水平
        /// </summary>
        /// <param name="excel"></param>
        /// <param name="perSheet"></param>
        /// <param name="baiscnormList"></param>
        /// <param name="allotId"></param>
        public void ComputeCustomMinimum(PerExcel excel, List<PerSheet> perSheet, List<res_baiscnorm> baiscnormList, int allotId)
        {
            // With no guarantee entries nothing is added and the norm list stays as passed in.
            var guaranteeValues = guaranteeService.Guarantee(allotId);
            if (guaranteeValues == null || !guaranteeValues.Any())
            {
                return;
            }

            // Entries lacking a Target or Source are dropped. The rest are grouped by unit type
            // and target, and each group's Sources list the departments whose results make up that
            // target's average.
            var guaranteeGroups = guaranteeValues.Where(t => !string.IsNullOrEmpty(t.Target) && !string.IsNullOrEmpty(t.Source)).GroupBy(t => new { t.UnitType, t.Target }).Select(t => (UnitType: t.Key.UnitType, Target: t.Key.Target, Priority: t.Min(m => m.Priority), Items: t.Select(m => m.Source)));

            // The department rows are the same objects Compute later reads, so the fees written
            // here persist into that later computation unless it overwrites them.
            IEnumerable<PerDataAccountBaisc> sheetCohic = excel.PerSheet.FirstOrDefault(t => t.SheetType == SheetType.科室基础数据).PerData.Select(t => (PerDataAccountBaisc)t);
            IEnumerable<PerData> coreData = perSheet.FirstOrDefault(t => t.SheetType == SheetType.医院核算等级医院)?.PerData.Select(t => (PerData)t);
            IEnumerable<PerData> doctorWorkloadData = perSheet.FirstOrDefault(t => t.SheetType == SheetType.医院核算医生组)?.PerData.Select(t => (PerData)t);
            IEnumerable<PerData> nurseWorkloadData = perSheet.FirstOrDefault(t => t.SheetType == SheetType.医院核算护理组)?.PerData.Select(t => (PerData)t);

            // Maps each unit type to the workload sheet it draws on. Other unit types find no
            // entry and get a null workload, which counts as 0.
            var tuple = new[]
            {
                new { WorkloadData = doctorWorkloadData, UnitType = UnitType.临床 },
                new { WorkloadData = doctorWorkloadData, UnitType = UnitType.医技 },
                new { WorkloadData = nurseWorkloadData, UnitType = UnitType.护理 },
            };

            foreach (var guaranteeGroup in guaranteeGroups)
            {
                UnitType unitType = (UnitType)guaranteeGroup.UnitType.Value;
                // Picks the base-data departments of the group's unit type whose department name
                // is listed among the group's sources.
                IEnumerable<PerDataAccountBaisc> depts = sheetCohic.Where(t => t.UnitType == unitType.ToString() && guaranteeGroup.Items.Contains((t.Department)));
                //总人数
                decimal totelManNumber = depts.Sum(t => t.ManagerNumber + t.Number);
                decimal totelPerforTotal = 0;
                foreach (var dept in depts)
                {
                    //收入合计
                    PerData income = coreData.FirstOrDefault(t => t.UnitType == unitType.ToString() && t.AccountingUnit == dept.Department);
                    PerData workload = tuple.FirstOrDefault(t => t.UnitType == unitType)?.WorkloadData?.FirstOrDefault(t => t.UnitType == unitType.ToString() && t.AccountingUnit == dept.Department);
                    string minimumReference = dept.MinimumReference;
                    if (dept.MinimumReference == EnumHelper.GetDescription(MinimumType.自定义))
                    {
                        minimumReference = GetCustomMinimumName(dept.Department, unitType.ToString());
                    }
                    // The norm is looked up before the emptiness check, but it is only applied
                    // when the department has a reference. Norms appended earlier in this loop are
                    // already searchable.
                    res_baiscnorm normBaisc = baiscnormList.FirstOrDefault(t => t.PositionName == minimumReference);
                    if (!string.IsNullOrEmpty(dept.MinimumReference) && normBaisc != null)
                    {
                        dept.MinimumFee = normBaisc.AvgValue * (dept.MinimumFactor ?? 0) * (dept.ManagerNumber + dept.Number);
                    }

                    dept.ScoringAverage = dept.ScoringAverage == decimal.Zero ? decimal.One : dept.ScoringAverage;
                    dept.AdjustFactor = dept.AdjustFactor == decimal.Zero ? decimal.One : dept.AdjustFactor;


                    dept.Income = income?.CellValue ?? 0;
                    // Unlike Compute, the workload cell is used without WorkSlopeFactor scaling,
                    // so the two methods can give a department different WorkloadFee values.
                    dept.WorkloadFee = workload?.CellValue ?? 0;
                    dept.PerforFee = dept.Income * (dept.BasicFactor + dept.SlopeFactor);
                    dept.PerforTotal = dept.PerforFee + dept.WorkloadFee + dept.OtherPerfor1 + (dept.MinimumFee ?? 0);
                    dept.RealGiveFee = (dept.PerforTotal * dept.ScoringAverage + dept.Extra + dept.OtherPerfor2) * dept.AdjustFactor;
                    dept.Avg = (dept.ManagerNumber + dept.Number) == decimal.Zero ? 0 : dept.PerforTotal / (dept.ManagerNumber + dept.Number);
                    // The group total sums each source department's full PerforTotal, minimum fee
                    // included, unlike ComputeMinimum, which sums only pay plus workload.
                    totelPerforTotal += dept.PerforTotal ?? 0;
                }
                res_baiscnorm baiscnorm = new res_baiscnorm
                {
                    AllotID = allotId,
                    PositionName = GetCustomMinimumName(guaranteeGroup.Target, unitType.ToString()),
                    TotelNumber = totelManNumber,
                    TotelValue = totelPerforTotal,
                    AvgValue = totelManNumber == 0 ? 0 : totelPerforTotal / totelManNumber
                };
                // The norm is appended to the caller's list, so the caller sees it and later
                // groups in this loop can resolve it too.
                baiscnormList.Add(baiscnorm);
            }
        }

        private string GetCustomMinimumName(string department, string unitType)
        {
            // Produces the 自定义 description followed by "(unitType-department)". Both this method's
            // callers build names this way so the lookup and the stored norm agree.
            return $"{EnumHelper.GetDescription(MinimumType.自定义)}({unitType}-{department})";
        }

        /// <summary>
        /// 获取药品配置
        /// </summary>
        /// <param name="excel"></param>
        /// <param name="allotid"></param>
        /// <returns></returns>
        private List<CofDrugProp> GetDrugConfig(PerExcel excel, int allotid)
        {
            // Builds one drug-ratio entry per accounting unit from the outpatient ordering sheet:
            // the drug share of that unit's total, and the factor of the configured band the share
            // falls in.
            List<CofDrugProp> properties = new List<CofDrugProp>();
            // The source is the 门诊_住院药占比 sheet whose name contains both "门诊" and "开单". Without
            // one, every sum is empty and the method returns an empty list.
            IEnumerable<PerData> cureData = excel.PerSheet.FirstOrDefault(t => t.SheetType == SheetType.门诊_住院药占比 && t.SheetName.Contains("门诊") && t.SheetName.Contains("开单"))?.PerData.Select(t => (PerData)t) ?? Enumerable.Empty<PerData>();
            // Drug charge names are the Charge values of this allot's cof_drugtype rows whose
            // ChargeType is "药费".
            var drugtypes = perforCofdrugtypeRepository.GetEntities(t => t.AllotID == allotid && t.ChargeType == "药费")?.Select(t => t.Charge).ToList();
            // The drug amount per accounting unit sums only cells whose TypeName is a drug charge.
            // The total per unit below sums every cell.
            var cuerAccountData = cureData.Where(t => drugtypes.Contains(t.TypeName))?.GroupBy(t => t.AccountingUnit)?.Select(t => new { AccountingUnit = t.Key, SumValue = t.Sum(s => s.CellValue) });
            if (drugtypes == null)
            {
                cuerAccountData = null;
            }
            var accountData = cureData.GroupBy(t => t.AccountingUnit)?.Select(t => new { AccountingUnit = t.Key, SumValue = t.Sum(s => s.CellValue) });
            List<cof_drugprop> drugprops = perforCofdrugpropRepository.GetEntities(t => t.AllotID == allotid);
            // Units are the union of those with drug amounts and those with any amount. Units with
            // no drug cells get a share of 0.
            foreach (var unit in (cuerAccountData?.Select(t => t.AccountingUnit) ?? new List<string>()).Union(accountData.Select(t => t.AccountingUnit)))
            {
                decimal? resValue = cuerAccountData?.FirstOrDefault(t => t.AccountingUnit == unit)?.SumValue;
                decimal? sumValue = accountData?.FirstOrDefault(t => t.AccountingUnit == unit)?.SumValue;

                // Drug share is rounded to two decimals. For example, drug 300 over total 1000
                // gives 0.30. A total of zero or less gives 0.
                decimal prop = sumValue.HasValue && sumValue.Value > 0 ? Math.Round((resValue ?? 0) / sumValue.Value, 2) : 0;
                // Takes the first band where MinRange < share <= MaxRange. For example, a band of
                // 0.2 to 0.4 matches 0.30. A share of exactly MinRange belongs to the lower band,
                // and no match gives factor 0.
                decimal factor = drugprops.FirstOrDefault(t => prop > t.MinRange && prop <= t.MaxRange)?.Value ?? 0;
                properties.Add(new CofDrugProp { AccoutingUnit = unit, Factor = factor, Prop = prop });
            }

            return properties;
        }
    }
}

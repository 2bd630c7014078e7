/*
 * Builds the per-capita bonus benchmark rows (res_baiscnorm) for an allocation and looks them up
 * again afterwards. ComputeAvg, ComputeOtherAvg and DocterNurseBaiscnorm each append rows to the
 * caller's list and return that same list, so they can be chained onto one collection. Each row is
 * keyed only by its PositionName, which is the enum description of a PerforType. GetBaiscNorm
 * finds rows by that description, so the pooled bonus types it serves only give non-zero results
 * after ComputeAvg has added the workload rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
namespace Performance.Services.AllotCompute
{
    public class BaiscNormService : IAutoInjection
    {
        /// <summary>
        /// 科室/病区人均奖金
        /// </summary>
        public List<res_baiscnorm> ComputeAvg(List<res_baiscnorm> baiscnormList, List<im_accountbasic> accountbasicList, List<ComputeResult> computes)
        {
            // Each pair gives the row name (Reference) and the unit type whose headcount and
            // computed totals feed that row.
            var types = new(PerforType Reference, UnitType UnitType)[] { (PerforType.科室均工作量, UnitType.住院), (PerforType.床日均工作量, UnitType.科室), (PerforType.护理均工作量, UnitType.医技) };

            for (int i = 0; i < types.Length; i++)
            {
                var item = types[i];
                // Headcount comes from DoctorDirectorNumber on rows whose integer UnitType
                // matches. The compute results are matched by the enum name string instead.
                var totel = accountbasicList.Where(t => t.UnitType == (int)item.UnitType).Sum(t => t.DoctorDirectorNumber);
                var compute = computes.Where(t => t.UnitType == item.UnitType.ToString());
                res_baiscnorm baiscnorm = new res_baiscnorm
                {
                    PositionName = EnumHelper.GetDescription(item.Reference),
                    TotelNumber = totel,
                    TotelValue = compute?.Sum(t => t.BaiscNormPerforTotal),
                    AvgValue = totel == 0 ? 0 : compute?.Sum(t => t.BaiscNormPerforTotal) / totel
                };

                baiscnormList.Add(baiscnorm);
            }
            return baiscnormList;
        }

        /// <summary>
        /// 其他部门人均奖金
        /// </summary>
        public List<res_baiscnorm> ComputeOtherAvg(List<res_baiscnorm> baiscnormList, List<ComputeResult> computes, List<im_employee> empolyeeList)
        {
            // Employees and compute results are matched by the enum name string of the account
            // type.
            var types = new[] { (type: AccountUnitType.机关医院, reference: PerforType.机关医院奖), (type: AccountUnitType.军队医院, reference: PerforType.军队医院奖), (type: AccountUnitType.护理部, reference: PerforType.护理干事奖) };
            for (int i = 0; i < types.Length; i++)
            {
                var item = types[i];
                int count = empolyeeList.Count(t => t.AccountType == item.type.ToString());
                // Types with no employees add no row at all, so GetBaiscNorm later returns null
                // for them instead of 0.
                if (count > 0)
                {
                    var compute = computes.Where(t => t.AccountType == item.type.ToString());
                    res_baiscnorm baiscnorm = new res_baiscnorm
                    {
                        PositionName = EnumHelper.GetDescription(item.reference),
                        TotelNumber = count,
                        TotelValue = compute.Sum(t => t.GiveFee),
                        AvgValue = compute.Sum(t => t.GiveFee) / count
                    };
                    baiscnormList.Add(baiscnorm);
                }
            }
            return baiscnormList;
        }
        /// <summary>
        /// Returns the benchmark average for a bonus type, rounded to 4 decimals, or null when a
        /// single-row type has no matching row.
        /// </summary>
        public decimal? GetBaiscNorm(List<res_baiscnorm> baiscnorms, PerforType type)
        {
            decimal? avg = null;
            // Pooled types take a headcount-weighted average of several rows, not a mean of their
            // averages. For example, rows of 10 people / 1000 and 5 people / 800 give 1800 / 15 =
            // 120.
            if (type == PerforType.床位均奖金)
            {
                var temp1 = baiscnorms.FirstOrDefault(t => t.PositionName == EnumHelper.GetDescription(PerforType.科室均工作量));
                var temp2 = baiscnorms.FirstOrDefault(t => t.PositionName == EnumHelper.GetDescription(PerforType.床日均工作量));
                // A missing row counts as zero people and zero value.
                var number = (temp1?.TotelNumber ?? 0) + (temp2?.TotelNumber ?? 0);
                avg = number == 0 ? 0 : ((temp1?.TotelValue ?? 0) + (temp2?.TotelValue ?? 0)) / number;
            }
            else if (type == PerforType.人均奖金)
            {
                var temp1 = baiscnorms.FirstOrDefault(t => t.PositionName == EnumHelper.GetDescription(PerforType.科室均工作量));
                var temp2 = baiscnorms.FirstOrDefault(t => t.PositionName == EnumHelper.GetDescription(PerforType.护理均工作量));
                var temp3 = baiscnorms.FirstOrDefault(t => t.PositionName == EnumHelper.GetDescription(PerforType.床日均工作量));
                var number = (temp1?.TotelNumber ?? 0) + (temp2?.TotelNumber ?? 0) + (temp3?.TotelNumber ?? 0);
                avg = number == 0 ? 0 : ((temp1?.TotelValue ?? 0) + (temp2?.TotelValue ?? 0) + (temp3?.TotelValue ?? 0)) / number;
            }
            else
            {
                // FirstOrDefault means that if a name occurs twice, for example when a method ran
                // twice on one list, the earliest row wins.
                avg = baiscnorms.FirstOrDefault(t => t.PositionName == EnumHelper.GetDescription(type))?.AvgValue;
            }

            return avg != null ? Math.Round(avg.Value, 4) : avg;

        }

        /// <summary>
        /// 医师/护士人均奖金绩效
        /// </summary>
        public List<res_baiscnorm> DocterNurseBaiscnorm(List<res_baiscnorm> baiscnormList, List<im_accountbasic> accountbasicList, List<PerSheet> list)
        {
            var infos = new[] { (SheetType: SheetType.科室工作量统计, UnitType: UnitType.住院, PerforType: PerforType.护理均绩效), (SheetType: SheetType.科室工作量统计, UnitType: UnitType.医技, PerforType: PerforType.医技均绩效), (SheetType: SheetType.医生工作量统计, UnitType: UnitType.科室, PerforType: PerforType.科室均奖金) };
            for (int j = 0; j < infos.Length; j++)
            {
                var info = infos[j];
                // Needs a sheet of each listed SheetType and PerData items castable to
                // PerDataAccountBaisc. Headcount per accounting unit is ManagerNumber plus Number.
                var datalist = list.FirstOrDefault(t => t.SheetType == info.SheetType).PerData.Select(t => (PerDataAccountBaisc)t).Where(t => t.UnitType == info.UnitType.ToString()).GroupBy(t => t.AccountingUnit).Select(t => new
                {
                    AccountingUnit = t.Key,
                    Number = t.Sum(p => p.ManagerNumber) + t.Sum(p => p.Number),
                    PerforTotal = t.Sum(p => p.PerforTotal)
                });
                res_baiscnorm baiscnorm = new res_baiscnorm
                {
                    PositionName = EnumHelper.GetDescription(info.PerforType),
                    TotelNumber = datalist.Sum(t => t.Number),
                    TotelValue = datalist.Sum(t => t.PerforTotal),
                    AvgValue = datalist.Sum(t => t.Number) == 0 ? 0 : datalist.Sum(t => t.PerforTotal) / datalist.Sum(t => t.Number)
                };
                baiscnormList.Add(baiscnorm);
            }
            return baiscnormList;
        }
    }
}

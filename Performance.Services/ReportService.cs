/*
 * Builds chart and report data for a hospital's performance allocations. Most queries first load
 * the hospital's allocations in the GenerateSucceed or Archive state and throw
 * PerformanceException when there are none. They then take the latest allocation, or the latest
 * six, by year and month, turn them into zero-padded "yyyy-MM" period strings, and pass those to
 * PerforReportRepository. DoctorAvg and NurseAvg instead join allocations with account rows in
 * memory. ImportData and UpdateData run configured scripts for one allocation, and IndexReport and
 * MenuReport choose a repository query by a source label.
 */
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using AutoMapper;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.SignalR;
using AutoMapper.Internal;

namespace Performance.Services
{
    /// <summary>
    /// Keeps no state of its own beyond the logger and repositories given to the constructor. No
    /// method reassigns them, so calls share only what the repositories hold.
    /// </summary>
    public class ReportService : IAutoInjection
    {
        private readonly ILogger<ReportService> logger;
        private PerforReportRepository perforReportRepository;
        private PerforPerallotRepository perforPerallotRepository;
        private PerforResbaiscnormRepository perforResbaiscnormRepository;
        private PerforHospersonfeeRepository perforHospersonfeeRepository;
        private PerforResaccountRepository perforResaccountRepository;
        private PerforRepimportconfigRepository repimportconfigRepository;

        public ReportService(ILogger<ReportService> logger,
            PerforReportRepository perforReportRepository,
            PerforPerallotRepository perforPerallotRepository,
            PerforResbaiscnormRepository perforResbaiscnormRepository,
            PerforHospersonfeeRepository perforHospersonfeeRepository,
            PerforRepimportconfigRepository repimportconfigRepository,
            PerforResaccountRepository perforResaccountRepository)
        {
            this.logger = logger;
            this.perforReportRepository = perforReportRepository;
            this.perforPerallotRepository = perforPerallotRepository;
            this.perforResbaiscnormRepository = perforResbaiscnormRepository;
            this.perforHospersonfeeRepository = perforHospersonfeeRepository;
            this.perforResaccountRepository = perforResaccountRepository;
            this.repimportconfigRepository = repimportconfigRepository;
        }

        /// <summary>
        /// Passes straight through to the repository, with none of the allocation-state check the
        /// later methods apply.
        /// </summary>
        public List<PerReport> GetAvgPerfor(int hospitalid)
        {
            return perforReportRepository.GetAvgPerfor(hospitalid);
        }

        /// <summary>
        /// Also a direct pass-through with no allocation-state check.
        /// </summary>
        public List<PerReport> AvgRatio(int hospitalid)
        {
            return perforReportRepository.AvgRatio(hospitalid);
        }

        /// <summary>
        /// Returns an anonymous object holding the latest allocation's year and month and a
        /// dictionary of position name to average value. A duplicate position name makes
        /// Dictionary.Add throw, and a null AvgValue throws on .Value.
        /// </summary>
        public object Survey(int hospitalId)
        {
            // Only allocations that generated successfully or were archived count as reportable.
            // The methods below repeat the same filter.
            var states = new List<int>() { (int)AllotStates.GenerateSucceed, (int)AllotStates.Archive };
            var list = perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId && states.Contains(t.States));
            if (list == null || !list.Any())
            {
                throw new PerformanceException("用户未创建绩效！");
            }
          
            // Sorts by year, then month, both descending. So 2023-12 beats both 2023-11 and
            // 2022-12. The list was checked non-empty above, so this is never null.
            var allot = list.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).FirstOrDefault();
            Dictionary<string, decimal> result = new Dictionary<string, decimal>();
            // Leaves out every position whose name contains the quoted text.
            var basicNorm = this.perforResbaiscnormRepository.GetEntities(t => t.AllotID == allot.ID && !t.PositionName.Contains("保底"));
            if (basicNorm != null)
            {
                foreach (var item in basicNorm)
                {
                    // Math.Round on a decimal with no mode rounds half to even, so 2.345 becomes
                    // 2.34 and 2.355 becomes 2.36.
                    result.Add(item.PositionName, Math.Round(item.AvgValue.Value,2));
                }
            }
            return  new { year= allot.Year,month = allot.Month,avgperfor = result };
        }

        /// <summary>
        /// Returns per accounting unit average values for every unit type except 護理组-style nursing
        /// units (UnitType.护理组). With isIndex equal to 1 it covers only the latest allocation; with
        /// any other value it covers all reportable allocations.
        /// </summary>
        public List<PerReport> DoctorAvg(int hospitalId, int isIndex)
        {
            var states = new List<int>() { (int)AllotStates.GenerateSucceed, (int)AllotStates.Archive };
            var allotList = this.perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId && states.Contains(t.States));

            if (allotList == null || !allotList.Any())
            {
                throw new PerformanceException("用户未创建绩效！");
            }
            var result = new List<PerReport>();
            // The allocation IDs are gathered inside the predicate. This query always runs, even
            // when isIndex is 1 and its result is replaced just below.
            var list = this.perforResaccountRepository.GetEntities(t => t.UnitType != (int)UnitType.护理组 && allotList.Select(a => a.ID).Contains(t.AllotID.Value));
            if (isIndex == 1)
            {
                var allot = allotList.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).FirstOrDefault();
                // Replaces the all-periods rows with those of the latest allocation only.
                list = this.perforResaccountRepository.GetEntities(t => t.UnitType != (int)UnitType.护理组 && t.AllotID == allot.ID);
            }
            // Only a null result returns early. An empty list still goes through the join and
            // yields an empty list.
            if (list == null)
            {
                return result;
            }

            // The group join plus SelectMany acts as an inner join, so allocations with no account
            // rows produce nothing. Each row becomes Y = period, X = accounting unit and Value =
            // Avg rounded to two places. Sorting is by Y ascending, then Value descending. Month
            // padding keeps the string order chronological, for example "2023-03" before
            // "2023-10", where "2023-3" would sort after it.
            return (from a in (from a in allotList
                               join d in list on a.ID equals d.AllotID into data
                               select new { a = a, data = data }).SelectMany(a => a.data, (a, t) => new PerReport()
                               {
                                   Y = a.a.Year + "-" + a.a.Month.ToString().PadLeft(2, '0'),
                                   X = t.AccountingUnit,
                                   Value = Math.Round(t.Avg.Value,2)
                               })
                    orderby a.Y, a.Value descending
                    select a).ToList();
        }

        /// <summary>
        /// Same join, rounding and ordering as DoctorAvg, but keeps only rows whose UnitType is
        /// 护理组.
        /// </summary>
        public List<PerReport> NurseAvg(int hospitalId,int isIndex)
        {
            var states = new List<int>() { (int)AllotStates.GenerateSucceed, (int)AllotStates.Archive };
            var allotList = this.perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId && states.Contains(t.States));

            if (allotList == null || !allotList.Any())
            {
                throw new PerformanceException("用户未创建绩效！");
            }
            var result = new List<PerReport>();
            var list = this.perforResaccountRepository.GetEntities(t => t.UnitType == (int)UnitType.护理组 && allotList.Select(a => a.ID).Contains(t.AllotID.Value));

            if (isIndex == 1)
            {
                var allot = allotList.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).FirstOrDefault();
                // With isIndex equal to 1, only the latest allocation's nursing rows are kept.
                list = this.perforResaccountRepository.GetEntities(t => t.UnitType == (int)UnitType.护理组 && t.AllotID == allot.ID);
            }
            if (list == null)
            {
                return result;
            }

            return (from a in (from a in allotList
                               join d in list on a.ID equals d.AllotID into data
                               select new { a = a, data = data }).SelectMany(a => a.data, (a, t) => new PerReport()
                               {
                                   Y = a.a.Year + "-" + a.a.Month.ToString().PadLeft(2, '0'),
                                   X = t.AccountingUnit,
                                   Value = Math.Round(t.Avg.Value,2)
                               })
                    orderby a.Y, a.Value descending
                    select a).ToList();

          
        }

        /// <summary>
        /// Sends the repository up to six latest periods, newest first. Allocations 2023-01 through
        /// 2023-08 give "2023-08" down to "2023-03". Two allocations in the same month give a
        /// repeated period string.
        /// </summary>
        public List<PerReport> OutFeeAvg(int hospitalId)
        {
            var states = new List<int>() { (int)AllotStates.GenerateSucceed, (int)AllotStates.Archive };
            var list = this.perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId && states.Contains(t.States));
            if (list == null || !list.Any())
            {
                throw new PerformanceException("用户未创建绩效！");
            }
            var result = new List<string>();
            result = list.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).Take(6).Select(t => t.Year.ToString() + "-" + t.Month.ToString().PadLeft(2, '0')).ToList();
                
            return perforReportRepository.OutFeeAvg(hospitalId,result);
        }

        /// <summary>
        /// Builds the same six-period list as OutFeeAvg but passes it to the repository's inpatient
        /// query.
        /// </summary>
        public List<PerReport> InpatFeeAvg(int hospitalId)
        {
            var states = new List<int>() { (int)AllotStates.GenerateSucceed, (int)AllotStates.Archive };
            var list = this.perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId && states.Contains(t.States));
            if (list == null || !list.Any())
            {
                throw new PerformanceException("用户未创建绩效！");
            }
            var result = new List<string>();
            result = list.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).Take(6).Select(t => t.Year.ToString() + "-" + t.Month.ToString().PadLeft(2, '0')).ToList();

            return perforReportRepository.InpatFeeAvg(hospitalId, result);
        }

        /// <summary>
        /// With isIndex equal to 1 the repository gets only the latest period. Otherwise it gets up
        /// to six latest periods.
        /// </summary>
        public List<PerReport> Medicine(int hospitalId,int isIndex)
        {
            var states = new List<int>() { (int)AllotStates.GenerateSucceed, (int)AllotStates.Archive };
            var list = this.perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId && states.Contains(t.States));
            if (list == null || !list.Any())
            {
                throw new PerformanceException("用户未创建绩效！");
            }
            var result = new List<string>();
            if (isIndex == 1)
            {
                var allot = list.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).FirstOrDefault();
                result.Add(allot.Year.ToString() + "-" + allot.Month.ToString().PadLeft(2, '0'));
            }
            else
            {
                result = list.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).Take(6).Select(t => t.Year.ToString() + "-" + t.Month.ToString().PadLeft(2, '0')).ToList();
            }
           
            return perforReportRepository.Medicine(hospitalId,result);
        }

        /// <summary>
        /// Chooses periods exactly as Medicine does before calling the repository's income query.
        /// </summary>
        public List<PerReport> Income(int hospitalId,int isIndex)
        {
            var states = new List<int>() { (int)AllotStates.GenerateSucceed, (int)AllotStates.Archive };
            var list = this.perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId && states.Contains(t.States));
            if (list == null || !list.Any())
            {
                throw new PerformanceException("用户未创建绩效！");
            }
            var result = new List<string>();
            if (isIndex == 1)
            {
                var allot = list.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).FirstOrDefault();
                result.Add(allot.Year.ToString() + "-" + allot.Month.ToString().PadLeft(2, '0'));
            }
            else
            {
                result = list.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).Take(6).Select(t => t.Year.ToString() + "-" + t.Month.ToString().PadLeft(2, '0')).ToList();
            }
           
            return perforReportRepository.Income(hospitalId,result);
        }

        internal int ImportData(per_allot allot)
        {
            var dict = new Dictionary<string, object>() { { "@allotid", allot.ID }, { "@hospitalid", allot.HospitalId } };
            var viewNameList = this.repimportconfigRepository.GetEntities(w => w.ScriptType == 2);
            foreach (var view in viewNameList ?? new List<rep_importconfig>())
            {
                // Each script gets its own try/catch, so one failure is logged and the rest still
                // run. The method returns 0 whether or not any script failed.
                try
                {
                    this.perforPerallotRepository.ImportData(view, dict);
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex.ToString());
                }
            }
            
            return 0;
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="allot"></param>
        /// <returns></returns>
        internal int UpdateData(per_allot allot)
        {
            // Runs every config whose ScriptType is 3 through the repository's UpdateData, using
            // the same parameters and per-script error handling as ImportData. It returns 0
            // regardless of failures.
            var dict = new Dictionary<string, object>() { { "@allotid", allot.ID }, { "@hospitalid", allot.HospitalId } };
            var viewNameList = this.repimportconfigRepository.GetEntities(w => w.ScriptType == 3);
            foreach (var view in viewNameList ?? new List<rep_importconfig>())
            {
                try
                {
                    this.perforPerallotRepository.UpdateData(view, dict);
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex.ToString());
                }
            }
            
            return 0;
        }

        /// <summary>
        /// Takes the latest reportable allocation and derives three periods from it. "month" is
        /// that allocation's period, "per_month" is the same month a year earlier, and "last_month"
        /// is the previous month.
        /// </summary>
        public List<PerReport> IndexReport(int hospitalId, string source)
        {
            var states = new List<int>() { (int)AllotStates.GenerateSucceed, (int)AllotStates.Archive };
            var list = this.perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId && states.Contains(t.States));
            if (list == null || !list.Any())
            {
                throw new PerformanceException("用户未创建绩效！");
            }
            var allot = list.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).FirstOrDefault();
            string month, last_month, per_month;
            month = allot.Year.ToString() + "-" + allot.Month.ToString().PadLeft(2, '0');
            per_month =(allot.Year - 1).ToString() + "-" + allot.Month.ToString().PadLeft(2, '0');
            // January wraps to December of the prior year. Allocation 2024-01 gives last_month
            // "2023-12" and per_month "2023-01", while 2024-05 gives last_month "2024-04".
            last_month = allot.Month == 1
                ? (allot.Year - 1).ToString() + "-12"
                : allot.Year.ToString() + "-" + (allot.Month - 1).ToString().PadLeft(2, '0');
            var result = new List<PerReport>();
            // The first two labels pass only the current period, and the rest also pass the two
            // comparison periods. An unrecognized label returns an empty list.
            switch (source)
            {
                case "医院收入结构占比":
                    result = perforReportRepository.InHosIncome(hospitalId, month);
                    break;
                case "结构占比":
                    result = perforReportRepository.IndexStructRatio(hospitalId, month);
                    break;
                case "绩效发放金额":
                    result = perforReportRepository.PerforPayment(hospitalId, month, per_month, last_month);
                    break;
                case "绩效发放金额占全院收入占比":
                    result = perforReportRepository.IndexPerforRatio(hospitalId, month, per_month, last_month);
                    break;
                case "药占比":
                    result = perforReportRepository.IndexDrugRatio(hospitalId, month, per_month, last_month);
                    break;
                case "材料占比":
                    result = perforReportRepository.IndexMaterialRatio(hospitalId, month, per_month, last_month);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Unlike the methods above, it does no allocation lookup and never throws for a hospital
        /// without allocations. The whole request goes to the repository.
        /// </summary>
        public List<PerReport> MenuReport(ReportRequest request)
        {
            var result = new List<PerReport>();
            // "药占比" and "材料占比" also appear in IndexReport, but here they call DrugRatio and
            // MaterialRatio rather than the Index variants. An unrecognized Source returns an
            // empty list.
            switch (request.Source)
            {
                case "业务总收入":
                    result = perforReportRepository.GeneralIncome(request);
                    break;
                case "门诊住院业务收入占比":
                    result = perforReportRepository.InHosIncome(request);
                    break;
                case "业务收入结构占比":
                    result = perforReportRepository.StructRatio(request);
                    break;
                case "药占比":
                    result = perforReportRepository.DrugRatio(request);
                    break;
                case "材料占比":
                    result = perforReportRepository.MaterialRatio(request);
                    break;
                case "绩效发放金额占全院收入占比":
                    result = perforReportRepository.PerforRatio(request);
                    break;
                case "绩效群体收入":
                    result = perforReportRepository.PerforGroup(request);
                    break;
                case "医生核算单元人均绩效":
                    result = perforReportRepository.DoctorAvg(request);
                    break;
                case "护理核算单元人均绩效":
                    result = perforReportRepository.NurseAvg(request);
                    break;
                default:
                    break;
            }
            return result;
        }
    }
}

/*
 * Reads and edits computed performance-pay results for one allotment. It covers per-person results
 * (res_compute), per-unit results (res_account), special-unit rows, res_baiscnorm rows and the
 * imported sheet data (per_sheet, im_data) behind a unit's figures. Each public method takes an
 * allotment or record id, queries one or more injected repositories, maps entities to response
 * DTOs through AutoMapper's static Mapper, and sorts the output. The name-based
 * GetDepartmentDetail resolves an account id and delegates to the id-based overload. UpdateRealfee
 * is the only method that writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using AutoMapper;
using System.Text.RegularExpressions;

namespace Performance.Services
{
    /// <summary>
    /// 表2核算单元发放绩效数据服务层
    /// </summary>
    public class ComputeService : IAutoInjection
    {
        /// <summary>
        /// Repositories supplied by the constructor; the service keeps no other state, so calls are
        /// independent of one another.
        /// </summary>
        private readonly PerforResaccountRepository perforResaccountRepository;
        private readonly PerforPersheetRepository _perforPerSheetRepository;
        private readonly PerforImdataRepository _perforImDataRepository;
        private readonly PerforRescomputeRepository _perforRescomputeRepository;
        private readonly PerforResspecialunitRepository _perforResspecialunitRepository;
        private readonly PerforPeragainallotRepository _perforPeragainallotRepository;
        private readonly PerforUserRepository _perforUserRepository;
        private readonly PerforAgemployeeRepository _perforAgemployeeRepository;
        private readonly PerforResbaiscnormRepository perforResbaiscnormRepository;
        private readonly PerforCofincomeRepository _perforCofincomeRepository;
        private readonly PerforAgsecondallotRepository _perforAgsecondallotRepository;
        private readonly PerforAgcomputeRepository _perforAgcomputeRepository;
        private readonly PerforImemployeeclinicRepository _perforImemployeeclinicRepository;

        public ComputeService(PerforResaccountRepository perforResaccountRepository, PerforPersheetRepository perforPerSheetRepository,
            PerforImdataRepository perforImDataRepository, PerforRescomputeRepository perforRescomputeRepository,
            PerforResspecialunitRepository perforResspecialunitRepository, PerforPeragainallotRepository perforPeragainallotRepository,
            PerforUserRepository perforUserRepository, PerforAgemployeeRepository perforAgemployeeRepository,
            PerforResbaiscnormRepository perforResbaiscnormRepository, PerforCofincomeRepository perforCofincomeRepository,
            PerforAgsecondallotRepository perforAgsecondallotRepository, PerforAgcomputeRepository perforAgcomputeRepository,
            PerforImemployeeclinicRepository perforImemployeeclinicRepository)
        {
            this.perforResaccountRepository = perforResaccountRepository;
            _perforPerSheetRepository = perforPerSheetRepository;
            _perforImDataRepository = perforImDataRepository;
            _perforRescomputeRepository = perforRescomputeRepository;
            _perforResspecialunitRepository = perforResspecialunitRepository;
            _perforPeragainallotRepository = perforPeragainallotRepository;
            _perforUserRepository = perforUserRepository;
            _perforAgemployeeRepository = perforAgemployeeRepository;
            this.perforResbaiscnormRepository = perforResbaiscnormRepository;
            _perforCofincomeRepository = perforCofincomeRepository;
            _perforAgsecondallotRepository = perforAgsecondallotRepository;
            _perforAgcomputeRepository = perforAgcomputeRepository;
            _perforImemployeeclinicRepository = perforImemployeeclinicRepository;
        }
        /// <summary>
        /// 获取核算单元的人员绩效
        /// </summary>
        /// <param name="allotId">月份</param>
        /// <param name="type"></param>
        /// <returns>列表数据</returns>
        public List<ResComputeResponse> GetCompute(int allotId, int type)
        {
            // The type argument must be one of the AccountUnitType values; anything else is
            // rejected before any query runs.
            var accountTypeList = EnumHelper.GetItems<AccountUnitType>();
            if (!accountTypeList.Any(t => t.Value.Equals(type)))
            {
                throw new PerformanceException("参数错误，type无效");
            }
            // Maps the three account types that are resolved through clinic employee records to
            // the UnitType names those records carry. Any other valid type takes the simple query
            // in the else branch.
            Dictionary<int, List<string>> accountDic = new Dictionary<int, List<string>>
            {
                { (int)AccountUnitType.临床科室, new List<string>{UnitType.临床.ToString(), UnitType.医技.ToString() } },
                { (int)AccountUnitType.护理部, new List<string>{ UnitType.护理.ToString() } },
                { (int)AccountUnitType.医技执行科室, new List<string>{UnitType.医技临床.ToString(),UnitType.临床辅助.ToString() } },
            };

            if (accountDic.Keys.Any(t => t.Equals(type)))
            {
                // The clinic employees of this allotment whose UnitType is in the mapped list;
                // e.g. type 临床科室 accepts both 临床 and 医技 employees.
                List<im_employee_clinic> clinicList = _perforImemployeeclinicRepository.GetEntities(t => t.AllotID == allotId && accountDic[type].Contains(t.UnitType));
                if (clinicList == null || !clinicList.Any())
                {
                    return new List<ResComputeResponse>();
                }
                List<res_compute> resList = _perforRescomputeRepository.GetEntities(t => t.AllotID == allotId);
                if (resList == null || !resList.Any())
                {
                    return new List<ResComputeResponse>();
                }
                // Keeps only the result rows whose accounting unit and employee name both match a
                // clinic employee, pairing DoctorName with EmployeeName. A person listed under
                // another unit is not matched here.
                List<res_compute> joinData = clinicList
                    .Join(resList, outer => new { outer.AccountingUnit, EmployeeName = outer.DoctorName }, inner => new { inner.AccountingUnit, inner.EmployeeName },
                    (outer, inner) => inner).ToList();
                if (joinData == null || !joinData.Any())
                {
                    return new List<ResComputeResponse>();
                }
                // Non-医技执行科室 types widen the joined set; 医技执行科室 narrows it instead.
                if (type != (int)AccountUnitType.医技执行科室)
                {
                    // Candidate extra rows are results of the requested account type for people
                    // already in the joined set.
                    var list = resList.Where(t => t.AccountType == ((AccountUnitType)type).ToString() && joinData.Select(join => join.EmployeeName).Contains(t.EmployeeName));
                    if (list != null && list.Any())
                    {
                        list.ToList().ForEach(t =>
                        {
                            // A candidate is added only when it sits in a different unit from that
                            // person's first joined row. The same person then appears once per
                            // unit; a row in the same unit is not added again.
                            if (joinData.First(join => join.EmployeeName == t.EmployeeName).AccountingUnit != t.AccountingUnit)
                            {
                                joinData.Add(t);
                            }
                        });
                    }
                }
                else
                {
                    // For 医技执行科室, every result row of a joined person is checked against that
                    // person's joined rows.
                    var list = resList.Where(t => joinData.Select(join => join.EmployeeName).Contains(t.EmployeeName));
                    if (list != null && list.Any())
                    {
                        List<res_compute> delData = new List<res_compute>();
                        foreach (var item in joinData)
                        {
                            list.Where(join => join.EmployeeName == item.EmployeeName).ToList().ForEach(t =>
                             {
                                 // A joined row is dropped when the same person has another result
                                 // row of the same AccountType in a different unit. For example,
                                 // joined row A in unit U1 and result row B in U2, both of one
                                 // AccountType, removes A.
                                 if (item.AccountType == t.AccountType && item.AccountingUnit != t.AccountingUnit)
                                 {
                                     delData.Add(item);
                                 }
                             });
                        }
                        if (delData.Count > 0)
                        {
                            // Removal is by ID, so every joined copy of a flagged record goes,
                            // however many times it was added.
                            joinData.RemoveAll(t => delData.Select(d => d.ID).Contains(t.ID));
                        }
                    }
                }
                var result = Mapper.Map<List<ResComputeResponse>>(joinData);
                // WorkTime is reduced to a yyyy-MM-dd date string, and empty stays null. A value
                // that Convert.ToDateTime cannot parse throws a FormatException.
                result?.ForEach(t => { t.WorkTime = string.IsNullOrEmpty(t.WorkTime) ? null : Convert.ToDateTime(t.WorkTime).ToString("yyyy-MM-dd"); });
                return result == null ? null : result.OrderByDescending(t=>t.AccountingUnit).ToList();
            }
            else
            {
                // The type was validated above, so this lookup finds an item. Its Name is the
                // AccountType text stored on res_compute rows.
                var accountType = accountTypeList.FirstOrDefault(p => p.Value == type).Name;
                List<res_compute> resList = _perforRescomputeRepository.GetEntities(t => t.AllotID == allotId && t.AccountType == accountType);
                // Rows are pre-sorted by fee descending, then FitPeople and unit. The final
                // OrderByDescending on unit is a stable sort, so within one unit this fee order
                // survives as the tie-break.
                var result = Mapper.Map<List<ResComputeResponse>>(resList == null ? null : resList.OrderByDescending(t => t.RealGiveFee).ThenBy(t=>t.FitPeople).ThenBy(t=>t.AccountingUnit).ToList());
                result?.ForEach(t => { t.WorkTime = string.IsNullOrEmpty(t.WorkTime) ? null : Convert.ToDateTime(t.WorkTime).ToString("yyyy-MM-dd"); });
                return result == null ? null : result.OrderByDescending(t => t.AccountingUnit).ToList();
            }
        }
        /// <summary>
        /// 获取兼职科室发放数据
        /// </summary>
        /// <param name="allotId"></param>
        /// <returns></returns>
        public List<res_specialunit> GetSpecial(int allotId)
        {
            // Special-unit rows of the allotment, sorted by unit descending and fee ascending; an
            // empty result gives an empty list rather than null.
            List<res_specialunit> specialList = _perforResspecialunitRepository.GetEntities(t => t.AllotID == allotId);
            if (specialList != null && specialList.Any())
            {
                specialList = specialList.OrderByDescending(t => t.AccountingUnit).ThenBy(t => t.RealGiveFee).ToList();
                return Mapper.Map<List<res_specialunit>>(specialList);
            }
            else
            {
                return new List<res_specialunit>();
            }
        }
        /// <summary>
        /// 获取核算单元的医生绩效统一接口
        /// </summary>
        /// <param name="allotId"></param>
        /// <returns></returns>
        public List<DeptResponse> GetDoctorPerformance(int allotId)
        {
            // Doctor performance covers the 临床 and 医技 unit types; nursing and the other types have
            // their own methods below.
            List<int> types = new List<int>()
            {
                (int)UnitType.临床,(int)UnitType.医技
            };
            // UnitType is nullable on res_account; .Value is read inside the query predicate.
            List<res_account> accountList = perforResaccountRepository.GetEntities(t => types.Contains(t.UnitType.Value) && t.AllotID == allotId);
            var resultList = Mapper.Map<List<DeptResponse>>(accountList == null ? null : accountList.OrderBy(t => t.UnitType).ThenByDescending(t => t.AccountingUnit).ToList());
            // UnitName is the UnitType enum name, so the caller can group rows by type without a
            // lookup of its own.
            resultList?.ForEach(t => { t.UnitName = ((UnitType)t.UnitType).ToString(); });
            return resultList;
        }
        /// <summary>
        /// 获取核算单元的护理绩效统一接口
        /// </summary>
        /// <param name="allotId"></param>
        /// <returns></returns>
        public List<DeptResponse> GetNursePerformance(int allotId)
        {
            // Same shape as GetDoctorPerformance but limited to 护理 units, so the OrderBy on
            // UnitType has no effect and rows sort by unit descending.
            List<res_account> accountList = perforResaccountRepository.GetEntities(t => t.UnitType == (int)UnitType.护理 && t.AllotID == allotId);
            var resultList = Mapper.Map<List<DeptResponse>>(accountList == null ? null : accountList.OrderBy(t => t.UnitType).ThenByDescending(t => t.AccountingUnit).ToList());
            resultList?.ForEach(t => { t.UnitName = ((UnitType)t.UnitType).ToString(); });
            return resultList;
        }
        /// <summary>
        /// 获取核算单元的其他（职能+临床辅助）绩效统一接口
        /// </summary>
        /// <param name="allotId"></param>
        /// <returns></returns>
        public List<DeptResponse> GetOtherPerformance(int allotId)
        {
            // The other group is 临床辅助 plus 职能; rows sort by UnitType ascending first, then unit
            // descending.
            List<int> unitType = new List<int>() { (int)UnitType.临床辅助, (int)UnitType.职能 };
            List<res_account> accountList = perforResaccountRepository.GetEntities(t => unitType.Contains(t.UnitType.Value) && t.AllotID == allotId);
            var resultList = Mapper.Map<List<DeptResponse>>(accountList == null ? null : accountList.OrderBy(t => t.UnitType).ThenByDescending(t => t.AccountingUnit).ToList());
            resultList?.ForEach(t => { t.UnitName = ((UnitType)t.UnitType).ToString(); });
            return resultList;
        }
        /// <summary>
        /// 获取核算单元的vue详情
        /// </summary>
        /// <param name="allotId"></param>
        /// <param name="department"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public DeptDetailResponse GetDepartmentDetail(int allotId, string department, int type)
        {
            // type 1 looks up a non-nursing account by unit name and type 2 a nursing one. Any
            // other type, or a name that matches nothing, returns null.
            if (type == 1)
            {
                var dList = perforResaccountRepository.GetEntities(t => t.UnitType != (int)UnitType.护理 && t.AllotID == allotId && t.AccountingUnit == department);
                if (dList != null && dList.Any())
                {
                    // When several accounts share the name, the first returned one is used, and
                    // its ID goes to the id-based overload.
                    return GetDepartmentDetail(allotId, dList.First().ID, type);
                }
            }
            else if (type == 2)
            {
                var nList = perforResaccountRepository.GetEntities(t => t.UnitType == (int)UnitType.护理 && t.AllotID == allotId && t.AccountingUnit == department);
                if (nList != null && nList.Any())
                {
                    return GetDepartmentDetail(allotId, nList.First().ID, type);
                }
            }
            return null;
        }
        /// <summary>
        /// 获取核算单元的vue详情
        /// </summary>
        /// <param name="allotId"></param>
        /// <param name="accountId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public DeptDetailResponse GetDepartmentDetail(int allotId, int accountId, int type)
        {
            // All sheets of the allotment are loaded once; each branch then picks the workload and
            // economic sheets it needs from this list.
            List<per_sheet> sheetList = _perforPerSheetRepository.GetEntities(t => t.AllotID == allotId);
            if (type == 1)
            {
                // The account must match both the id and the branch: a nursing account asked for
                // with type 1 returns null.
                res_account doctor = perforResaccountRepository.GetEntity(t => t.UnitType != (int)UnitType.护理 && t.AllotID == allotId && t.ID == accountId);
                if (doctor == null)
                {
                    return null;
                }
                DeptDetailResponse response = new DeptDetailResponse()
                {
                    Pandect = Mapper.Map<PerDataAccountBaisc>(doctor),
                    Economic = new List<DeptDetail>(),
                    Workload = new List<DeptDetail>()
                };
                // Doctors read workload from the 基础业务量工作量 sheet. If the allotment has no such
                // sheet the whole response is null, even though the account exists.
                per_sheet sheetWorkload = sheetList.FirstOrDefault(t => t.SheetType == (int)ImportDataSource.基础业务量工作量);
                if (sheetWorkload == null)
                {
                    return null;
                }
                // Rows flagged IsTotal 1 are left out so only item lines appear; rows are matched
                // to the account by unit name.
                List<im_data> wolrkloadList = _perforImDataRepository.GetEntities(t =>
                    t.SheetID == sheetWorkload.ID && t.IsTotal != 1 && t.AccountingUnit == doctor.AccountingUnit);
                if (wolrkloadList != null && wolrkloadList.Count > 0)
                {
                    // A missing CellValue is reported as 0.
                    wolrkloadList.ForEach(t => { response.Workload.Add(new DeptDetail() { ItemName = t.TypeName, ItemValue = t.CellValue.GetValueOrDefault() }); });
                }

                per_sheet sheetEconomic = sheetList.FirstOrDefault(t => t.SheetType ==
                    (int)ImportDataSource.经济指标);
                if (sheetEconomic == null)
                {
                    return null;
                }
                // Economic rows are limited to UnitType 临床, even for a 医技 account, and a missing
                // economic sheet also nulls the whole response.
                List<im_data> economicList = _perforImDataRepository.GetEntities(t =>
                    t.SheetID == sheetEconomic.ID && t.UnitType == (int)UnitType.临床 && t.IsTotal != 1 && t.AccountingUnit == doctor.AccountingUnit);
                if (economicList != null && economicList.Count > 0)
                {
                    economicList.ForEach(t =>
                        { response.Economic.Add(new DeptDetail() { ItemName = t.TypeName, ItemValue = t.CellValue.GetValueOrDefault() }); });
                }
                return response;
            }
            else if (type == 2)
            {
                // The nursing branch mirrors the doctor branch. It differs only in the workload
                // sheet (护理工作质量年度指标) and the economic UnitType (护理).
                res_account nurse = perforResaccountRepository.GetEntity(t =>
                    t.UnitType == (int)UnitType.护理 && t.AllotID == allotId && t.ID == accountId);
                if (nurse == null)
                {
                    return null;
                }
                DeptDetailResponse response = new DeptDetailResponse()
                {
                    Pandect = Mapper.Map<PerDataAccountBaisc>(nurse),
                    Economic = new List<DeptDetail>(),
                    Workload = new List<DeptDetail>()
                };
                per_sheet sheetWorkload = sheetList.FirstOrDefault(t => t.SheetType ==
                    (int)ImportDataSource.护理工作质量年度指标);
                if (sheetWorkload == null)
                {
                    return null;
                }
                List<im_data> wolrkloadList = _perforImDataRepository.GetEntities(t =>
                    t.SheetID == sheetWorkload.ID && t.IsTotal != 1 && t.AccountingUnit == nurse.AccountingUnit);
                if (wolrkloadList != null && wolrkloadList.Count > 0)
                {
                    wolrkloadList.ForEach(t =>
                        { response.Workload.Add(new DeptDetail() { ItemName = t.TypeName, ItemValue = t.CellValue.GetValueOrDefault() }); });
                }

                per_sheet sheetEconomic = sheetList.FirstOrDefault(t => t.SheetType == (int)ImportDataSource.经济指标);
                if (sheetEconomic == null)
                {
                    return null;
                }
                List<im_data> economicList = _perforImDataRepository.GetEntities(t =>
                    t.SheetID == sheetEconomic.ID && t.UnitType == (int)UnitType.护理 && t.IsTotal != 1 && t.AccountingUnit == nurse.AccountingUnit);
                if (economicList != null && economicList.Count > 0)
                {
                    economicList.ForEach(t =>
                        { response.Economic.Add(new DeptDetail() { ItemName = t.TypeName, ItemValue = t.CellValue.GetValueOrDefault() }); });
                }
                return response;
            }
            return null;
        }
        /// <summary>
        /// 获取使用的计算公式
        /// </summary>
        /// <param name="allotId"></param>
        /// <returns></returns>
        public List<ComputeResponse> AllCompute(int allotId)
        {
            // Combines first-round results, labelled 一次绩效, with second-round results, labelled
            // 二次绩效, in one list; first-round rows come first.
            List<ComputeResponse> result = new List<ComputeResponse>();
            List<res_compute> computeList = _perforRescomputeRepository.GetEntities(t => t.AllotID == allotId);
            result = Mapper.Map<List<ComputeResponse>>(computeList == null ? null : computeList.OrderByDescending(t => t.AccountingUnit).ToList());
            result?.ForEach(t => { t.Source = "一次绩效"; });

            // Second-round rows come from ag_compute for the same allotment.
            List<ag_compute> computeSecondList = _perforAgcomputeRepository.GetEntities(t => t.AllotId == allotId);
            if (computeSecondList != null && computeSecondList.Any())
            {
                // Second-round rows are summed per department, post, job number and name. For
                // example, two rows for one person of 100 and 50 become one entry of 150.
                var cpsecond = computeSecondList
                .GroupBy(t => new { t.Department, t.WorkPost, t.JobNumber, t.PersonName })
                .Select(t => new { department = t.Key.Department, jobtitle = t.Key.WorkPost, jobnumber = t.Key.JobNumber, name = t.Key.PersonName, fee = t.Sum(g => g.RealGiveFee) });
                result.AddRange(cpsecond.Select(t => new ComputeResponse
                {
                    Source = "二次绩效",
                    AccountingUnit = t.department,
                    JobNumber = t.jobnumber,
                    JobTitle = t.jobtitle,
                    EmployeeName = t.name,
                    RealGiveFee = t.fee
                }).OrderByDescending(t=>t.AccountingUnit));
            }
            return result;
        }
        /// <summary>
        /// 获取单条计算公式
        /// </summary>
        /// <param name="computeid"></param>
        /// <returns></returns>
        public res_compute GetComputeSingle(int computeid)
        {
            // Returns null when no res_compute has this id.
            return _perforRescomputeRepository.GetEntity(t => t.ID == computeid);
        }
        /// <summary>
        /// 修改实际发放绩效
        /// </summary>
        /// <param name="request"></param>
        /// <param name="userId"></param>
        /// <param name="realName"></param>
        /// <returns></returns>
        public res_compute UpdateRealfee(ComputerRequest request, int userId, string realName)
        {
            // The stored row is loaded first so the fee it held before the edit can be logged.
            res_compute dbUpdateModel = _perforRescomputeRepository.GetEntity(t => t.ID == request.ComputeId);
            // ChangeLog holds a JSON array of earlier edits; an empty or absent log becomes a new
            // list.
            List<ChangeLog> changeList = JsonHelper.Deserialize<List<ChangeLog>>(dbUpdateModel.ChangeLog);
            changeList = changeList ?? new List<ChangeLog>();
            // The entry records the editor and the previous fee, not the new one. Each edit
            // therefore appends the value it replaced, and the current fee lives only on the row.
            changeList.Add(new ChangeLog()
            {
                uid = userId,
                user = realName,
                date = DateTime.Now,
                value = dbUpdateModel.RealGiveFee
            });

            // The new fee and the extended log are written together in one Update, so the log and
            // the fee change as a pair.
            dbUpdateModel.RealGiveFee = request.RealGiveFee;
            dbUpdateModel.ChangeLog = JsonHelper.Serialize(changeList);
            //进行数据修改
            if (!_perforRescomputeRepository.Update(dbUpdateModel))
            {
                // A failed update raises an exception instead of returning the unchanged row.
                throw new PerformanceException("修改失败");
            }
            return dbUpdateModel;
        }
        /// <summary>
        /// 获取岗位配额的数据
        /// </summary>
        /// <param name="allotId"></param>
        /// <returns></returns>
        public List<res_baiscnorm> GetBaiscnorm(int allotId)
        {
            // res_baiscnorm rows of the allotment, ordered by PositionName.
            return perforResbaiscnormRepository.GetEntities((t => t.AllotID == allotId)).OrderBy(t => t.PositionName).ToList();
        }
        /// <summary>
        /// 获取vue的新详情
        /// </summary>
        /// <param name="accountId"></param>
        /// <returns></returns>
        public DeptDataDetails DeptDetail(int accountId)
        {
            // type is the UnitType used to read im_data; it can differ from the account's own
            // type, see below.
            int type;
            per_sheet sheetEconomic;
            string typeValue;
            // Sheet types shown in the detail, in this order: income, other income, expenditure,
            // workload. Their order sets the order of Detail entries.
            List<int> imType = new List<int>() { (int)SheetType.Income, (int)SheetType.OtherIncome, (int)SheetType.Expend, (int)SheetType.Workload };
            res_account doctor = perforResaccountRepository.GetEntity(t => t.ID == accountId);
            // typeValue is the enum name of the account's UnitType, later used to strip a "(name)"
            // suffix from economic item names.
            typeValue = EnumHelper.GetItems<UnitType>().FirstOrDefault(t => t.Value == doctor.UnitType).Name.ToString();
            DeptDataDetails resultData = new DeptDataDetails
            {
                Pandect = Mapper.Map<PerDataAccountBaisc>(doctor),
                Detail = new List<DetailDtos>()
            };
            type = (int)doctor.UnitType;
            // 职能 and 临床辅助 accounts have their sheet data read under 临床, so they show the clinical
            // rows of the same unit name.
            if (type == (int)UnitType.职能 || type == (int)UnitType.临床辅助)
            {
                type = (int)UnitType.临床;
            }
            // All im_data rows of this unit and type for the account's allotment; every per-sheet
            // view below filters this list instead of querying again.
            List<im_data> economicData = _perforImDataRepository.GetEntities(t =>
                   t.AllotID == doctor.AllotID && t.UnitType == type && t.AccountingUnit == doctor.AccountingUnit);
            List<per_sheet> betchList = _perforPerSheetRepository.GetEntities(t =>
                t.AllotID == doctor.AllotID);
            // With no economic sheet, sheetEconomic is null, the SheetID comparison below never
            // matches, and every non-workload Amount becomes 0.
            sheetEconomic = betchList.FirstOrDefault(t => t.SheetType ==
                (int)ImportDataSource.经济指标);
            // economic is a deferred query over economicData. It yields item names with the
            // unit-type suffix removed, e.g. "X(临床)" becomes "X" for a 临床 account.
            var economic = economicData.Where(t =>
                       t.SheetID == sheetEconomic?.ID &&
                       t.UnitType == type &&
                       t.IsTotal != 1 && t.AccountingUnit == doctor.AccountingUnit)?
                       .Select(t => new DeptDetail()
                       {
                           ItemName = t.TypeName.Replace("(" + typeValue + ")",""),
                           ItemValue = t.CellValue.GetValueOrDefault()
                       });
            // The pattern also matches empty positions, so it strips leading numbering. For "1.1
            // a", the first five matches are "1", empty, "1", empty and empty, giving ". a", which
            // the dot and space removal turns into "a".
            Regex rg = new Regex("[0-9]*");
            foreach (var stype in imType)
            {
                foreach (var sheet in betchList.Where(t =>
                    t.SheetType == stype))
                {
                    // Only the first five matches are replaced, so digits later in a sheet name
                    // are kept.
                    var sheetName = rg.Replace(sheet.SheetName, "", 5);
                    sheetName = sheetName.Replace(".", "").Replace(" ", "");
                    List<im_data> imList = economicData.Where(t =>
                        t.SheetID == sheet.ID).ToList();
                    // Sheets with no data rows for this unit add no Detail entry.
                    if (imList != null && imList.Any())
                    {
                        DetailDtos data = new DetailDtos
                        {
                            ItemName = sheetName,
                            IncomeType = sheet.SheetType == (int)ImportDataSource.护理 ? 2 :
                            (sheet.SheetType == (int)ImportDataSource.专项收入 ? 3 : 1),
                            Amount = (sheetName.Contains("工作量") ? doctor.WorkloadFee :
                            economic.FirstOrDefault(t => t.ItemName.Contains(sheetName))?.ItemValue)
                            .GetValueOrDefault(),
                            Items = imList?.Select(t =>
                                new DetailModule()
                                {
                                    ItemName = t.TypeName,
                                    CellValue = t.CellValue,
                                    Factor = t.FactorValue,
                                    ItemValue = t.IsFactor == 1 ?
                                        (t.CellValue * t.FactorValue) :
                                        t.CellValue
                                }).ToList()
                        };
                        resultData.Detail.Add(data);
                    }
                }
            }

            return resultData;
        }
        /// <summary>
        /// 根据二次绩效来获取绩效科室的Id
        /// </summary>
        /// <param name="secondId"></param>
        /// <returns></returns>
        public int GetAccountId(int secondId)
        {
            // Resolves a second-round allotment to its first-round unit account; 0 means not
            // found.
            ag_secondallot second = _perforAgsecondallotRepository.GetEntity(t => t.Id == secondId);
            if (second != null)
            {
                // ag_secondallot stores its UnitType as the enum name, so the name is turned back
                // into the numeric value used by res_account.
                var unitType = EnumHelper.GetItems<UnitType>().FirstOrDefault(t => t.Name == second.UnitType);
                // The account is matched on allotment, unit type and Department, not
                // AccountingUnit; no match gives 0.
                return perforResaccountRepository.GetEntity(t =>
                    t.AllotID == second.AllotId && t.UnitType == unitType.Value && t.Department == second.Department)?.ID ?? 0;
            }
            return 0;
        }
    }
}

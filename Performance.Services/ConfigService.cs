/*
 * Manages the configuration tables that belong to each allot: directors, drug ratio ranges, drug
 * charge types, income-to-unit mappings, seniority ranges, work items and secondary-allocation
 * settings. For each table there are list, insert, update and delete methods. They query its
 * repository by AllotID or ID, use AutoMapper to map between request/response DTOs and entities,
 * and throw a PerformanceException when a save fails or an ID is missing. Copy seeds a new allot
 * by cloning each empty table from the hospital's previous allot, and hospital flags can swap
 * values for defaults. Clear and ClearAgain remove rows through repository calls and log the
 * count, and WorkHeader collects distinct column titles from workload sheets.
 */
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    /// <summary>
    /// Holds no state of its own besides the injected repositories. Every method reads or writes
    /// the database directly, so calls need no set order, except that Copy can only clone rows the
    /// previous allot already has.
    /// </summary>
    public class ConfigService : IAutoInjection
    {
        PerforCofdirectorRepository _directorRepository;
        PerforCofdrugpropRepository _drugpropRepository;
        PerforCofincomeRepository _incomeRepository;
        PerforCofworkyearRepository _workyearRepository;
        PerforCofworkitemRepository _workitemRepository;
        PerforCofagainRepository _againRepository;
        PerforCofdrugtypeRepository _drugtypeRepository;
        PerforPerallotRepository perforPerAllotRepository;
        PerforPeragainallotRepository perforPeragainallotRepository;
        PerforHospitalRepository perforHospitalRepository;
        PerforPersheetRepository perforPersheetRepository;
        PerforImheaderRepository perforImheaderRepository;
        private readonly LogManageService logManageService;
        /// <summary>
        /// Stores each injected dependency. The parameter order differs from the field order, so
        /// assignments go by name, and a new dependency must be both added as a parameter and
        /// assigned here.
        /// </summary>
        public ConfigService(
            PerforCofdirectorRepository cofdirectorRepository,
            PerforCofdrugpropRepository cofdrugpropRepository,
            PerforCofincomeRepository cofincomeRepository,
            PerforCofworkyearRepository cofworkyearRepository,
            PerforCofagainRepository againRepository,
            PerforCofdrugtypeRepository drugtypeRepository,
            PerforPerallotRepository perforPerAllotRepository,
            PerforPeragainallotRepository perforPeragainallotRepository,
            PerforHospitalRepository perforHospitalRepository,
            PerforCofworkitemRepository workitemRepository,
            PerforPersheetRepository perforPersheetRepository,
            PerforImheaderRepository perforImheaderRepository,
            LogManageService logManageService
            )
        {
            this._directorRepository = cofdirectorRepository;
            this._drugpropRepository = cofdrugpropRepository;
            this._incomeRepository = cofincomeRepository;
            this._workyearRepository = cofworkyearRepository;
            this._workitemRepository = workitemRepository;
            this._againRepository = againRepository;
            this._drugtypeRepository = drugtypeRepository;
            this.perforPerAllotRepository = perforPerAllotRepository;
            this.perforPeragainallotRepository = perforPeragainallotRepository;
            this.perforHospitalRepository = perforHospitalRepository;
            this.perforPersheetRepository = perforPersheetRepository;
            this.perforImheaderRepository = perforImheaderRepository;
            this.logManageService = logManageService;
        }
        #region 主任技师
        /// <summary>
        /// 获取主任技师列表
        /// </summary>
        /// <param name="allotId">方案ID</param>
        /// <returns></returns>
        public List<DirectorResponse> GetDireList(int allotId)
        {
            // Returns every director row stored under the allot. No check is made that the allot
            // exists, so an unknown allotId simply yields an empty list.
            var list = _directorRepository.GetEntities(t => t.AllotID == allotId);
            return AutoMapper.Mapper.Map<List<DirectorResponse>>(list);
        }
        /// <summary>
        /// 添加主任技师
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DirectorResponse DireInsert(DirectorRequest request)
        {
            // The whole request, including its AllotID, is mapped onto a new entity, so the caller
            // decides which allot the row joins. The entity is mapped back after Add, so the
            // response reflects the row as it stands once saved.
            var director = AutoMapper.Mapper.Map<cof_director>(request);
            if (!_directorRepository.Add(director))
            { throw new PerformanceException("保存失败"); }
            return AutoMapper.Mapper.Map<DirectorResponse>(director);
        }
        /// <summary>
        /// 更新主任技师
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DirectorResponse DireUpdate(DirectorRequest request)
        {
            // Looks the row up by primary key only. The request's AllotID plays no part, so an
            // update can never move a row to another allot.
            var director = _directorRepository.GetEntity(t => t.ID == request.ID);
            if (director == null)
            { throw new PerformanceException(string.Format("ID不存在 ：{0}", request.ID)); }
            // Only these three fields are copied from the request; every other column keeps its
            // stored value.
            director.TypeName = request.TypeName;
            director.JobTitle = request.JobTitle;
            director.Value = request.Value;
            if (!_directorRepository.Update(director))
            { throw new PerformanceException("保存失败"); }
            return AutoMapper.Mapper.Map<DirectorResponse>(director);
        }
        /// <summary>
        /// 删除主任技师
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool DireDelete(DirectorRequest request)
        {
            // A missing ID throws, but a Remove that returns false goes back to the caller as
            // false instead of being thrown.
            var director = _directorRepository.GetEntity(t => t.ID == request.ID);
            if (director == null)
            { throw new PerformanceException(string.Format("ID不存在 ：{0}", request.ID)); }
            return _directorRepository.Remove(director);
        }
        #endregion
        #region 药品耗材比例
        /// <summary>
        /// 药品耗材比例列表
        /// </summary>
        /// <param name="allotId">方案ID</param>
        /// <returns></returns>
        public List<DrugpropResponse> GetDrugList(int allotId)
        {
            // Same pattern as the director list: every drug ratio row of the allot, mapped to
            // response DTOs.
            var list = _drugpropRepository.GetEntities(t => t.AllotID == allotId);
            return AutoMapper.Mapper.Map<List<DrugpropResponse>>(list);
        }
        /// <summary>
        /// 药品耗材比例添加
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DrugpropResponse DrugInsert(DrugpropRequest request)
        {
            var drugProp = AutoMapper.Mapper.Map<cof_drugprop>(request);
            if (!_drugpropRepository.Add(drugProp))
            { throw new PerformanceException("保存失败"); }
            return AutoMapper.Mapper.Map<DrugpropResponse>(drugProp);

        }
        /// <summary>
        /// 药品耗材比例更新
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DrugpropResponse DrugUpdate(DrugpropRequest request)
        {
            var drugProp = _drugpropRepository.GetEntity(t => t.ID == request.ID);
            if (drugProp == null)
            { throw new PerformanceException(string.Format("ID不存在 ：{0}", request.ID)); }
            // Both bounds are written exactly as sent. Nothing here checks that MinRange is below
            // MaxRange or that the ranges of one allot do not overlap.
            drugProp.MaxRange = request.MaxRange;
            drugProp.MinRange = request.MinRange;
            drugProp.Value = request.Value;

            if (!_drugpropRepository.Update(drugProp))
            { throw new PerformanceException("保存失败"); }

            return AutoMapper.Mapper.Map<DrugpropResponse>(drugProp);
        }
        /// <summary>
        /// 药品耗材比例删除
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool DrugDelete(DrugpropRequest request)
        {
            var drugProp = _drugpropRepository.GetEntity(t => t.ID == request.ID);
            if (drugProp == null)
            { throw new PerformanceException(string.Format("ID不存在 ：{0}", request.ID)); }
            return _drugpropRepository.Remove(drugProp);
        }
        /// <summary>
        /// Charge types are handed back as entities with no DTO mapping, and the insert and update
        /// below also return the entity itself.
        /// </summary>
        public List<cof_drugtype> GetDrugtypeList(int allotId)
        {
            return _drugtypeRepository.GetEntities(t => t.AllotID == allotId);
        }
        public cof_drugtype DrugtypeInsert(DrugpropRequest request)
        {
            // The entity is built by hand from a DrugpropRequest instead of through AutoMapper.
            // Only AllotID, Charge and ChargeType are taken from the request; its range and value
            // fields are ignored.
            var drugtype = new cof_drugtype()
            {
                AllotID = request.AllotID,
                Charge = request.Charge,
                ChargeType = request.ChargeType
            };
            if (!_drugtypeRepository.Add(drugtype))
            { throw new PerformanceException("保存失败"); }
            return drugtype;
        }
        public cof_drugtype DrugtypeUpdate(DrugpropRequest request)
        {
            var drugtype = _drugtypeRepository.GetEntity(t => t.ID == request.ID);
            if (drugtype == null)
            { throw new PerformanceException(string.Format("ID不存在 ：{0}", request.ID)); }
            // Charge and ChargeType are the only editable columns; AllotID stays as stored.
            drugtype.Charge = request.Charge;
            drugtype.ChargeType = request.ChargeType;
            if (!_drugtypeRepository.Update(drugtype))
            { throw new PerformanceException("保存失败"); }
            return drugtype;
        }
        public bool DrugtypeDelete(DrugpropRequest request)
        {
            var drugtype = _drugtypeRepository.GetEntity(t => t.ID == request.ID);
            if (drugtype == null)
            { throw new PerformanceException(string.Format("ID不存在 ：{0}", request.ID)); }
            return _drugtypeRepository.Remove(drugtype);
        }
        #endregion
        #region 收入统计与核算单元对应关系
        public List<IncomeResponse> GetIncomeList(int allotId)
        {
            // Lists the income mappings of one allot, which tie a sheet-name keyword and a unit
            // name to a value.
            var list = _incomeRepository.GetEntities(T => T.AllotID == allotId);
            return AutoMapper.Mapper.Map<List<IncomeResponse>>(list);
        }
        public IncomeResponse IncomeInsert(IncomeRequest request)
        {
            var income = AutoMapper.Mapper.Map<cof_income>(request);
            if (!_incomeRepository.Add(income))
            { throw new PerformanceException("保存失败"); }
            return AutoMapper.Mapper.Map<IncomeResponse>(income);
        }
        public IncomeResponse IncomeUpdate(IncomeRequest request)
        {
            var income = _incomeRepository.GetEntity(t => t.ID == request.ID);
            if (income == null)
            { throw new PerformanceException(String.Format("ID不存在 ：{0}", request.ID)); }
            // The keyword, unit name and value are replaced together. The row's AllotID is never
            // changed by an update.
            income.SheetNameKeyword = request.SheetNameKeyword;
            income.UnitName = request.UnitName;
            income.Value = request.Value;
            if (!_incomeRepository.Update(income))
            { throw new PerformanceException("保存失败"); }
            return AutoMapper.Mapper.Map<IncomeResponse>(income);
        }
        public bool IncomeDelete(IncomeRequest request)
        {
            var income = _incomeRepository.GetEntity(t => t.ID == request.ID);
            if (income == null)
            { throw new PerformanceException(String.Format("ID不存在 ：{0}", request.ID)); }
            return _incomeRepository.Remove(income);
        }
        #endregion
        #region 工作年限配置
        public List<WorkyearResponse> GetWorkList(int allotId)
        {
            // Seniority ranges follow the same min/max/value layout as the drug ratio table.
            var list = _workyearRepository.GetEntities(t => t.AllotID == allotId);
            return AutoMapper.Mapper.Map<List<WorkyearResponse>>(list);
        }
        public WorkyearResponse WorkInsert(WorkyearRequest request)
        {
            var work = AutoMapper.Mapper.Map<cof_workyear>(request);
            if (!_workyearRepository.Add(work))
            { throw new PerformanceException("保存失败"); }
            return AutoMapper.Mapper.Map<WorkyearResponse>(work);
        }
        public WorkyearResponse WorkUpdate(WorkyearRequest request)
        {
            var work = _workyearRepository.GetEntity(t => t.ID == request.ID);
            if (work == null)
            { throw new PerformanceException(String.Format("ID不存在 ：{0}", request.ID)); }
            // As with drug ratios, the bounds are stored without checking their order or overlap
            // with other rows of the allot.
            work.MaxRange = request.MaxRange;
            work.MinRange = request.MinRange;
            work.Value = request.Value;
            if (!_workyearRepository.Update(work))
            { throw new PerformanceException("保存失败"); }
            return AutoMapper.Mapper.Map<WorkyearResponse>(work);
        }
        public bool WorkDelete(WorkyearRequest request)
        {
            var work = _workyearRepository.GetEntity(t => t.ID == request.ID);
            if (work == null)
            { throw new PerformanceException(String.Format("ID不存在 ：{0}", request.ID)); }
            return _workyearRepository.Remove(work);
        }
        #endregion
        #region 工作辅助项目
        public List<cof_workitem> GetWorkItems(int allotId)
        {
            // Returns the work items of the allot, passed through AutoMapper into the same entity
            // type.
            var list = _workitemRepository.GetEntities(t => t.AllotID == allotId);
            return AutoMapper.Mapper.Map<List<cof_workitem>>(list);
        }
        public cof_workitem WorkItemInsert(WorkItemRequest request)
        {
            var work = AutoMapper.Mapper.Map<cof_workitem>(request);
            if (!_workitemRepository.Add(work))
            { throw new PerformanceException("保存失败"); }
            return AutoMapper.Mapper.Map<cof_workitem>(work);
        }
        public cof_workitem WorkItemUpdate(WorkItemRequest request)
        {
            var work = _workitemRepository.GetEntity(t => t.ID == request.ID);
            if (work == null)
            { throw new PerformanceException(String.Format("ID不存在 ：{0}", request.ID)); }
            // Item is the only field an update can change.
            work.Item = request.Item;
            if (!_workitemRepository.Update(work))
            { throw new PerformanceException("保存失败"); }
            return AutoMapper.Mapper.Map<cof_workitem>(work);
        }
        public bool WorkItemkDelete(WorkItemRequest request)
        {
            // Throws when the ID is unknown; otherwise returns whatever Remove reports.
            var work = _workitemRepository.GetEntity(t => t.ID == request.ID);
            if (work == null)
            { throw new PerformanceException(String.Format("ID不存在 ：{0}", request.ID)); }
            return _workitemRepository.Remove(work);
        }
        #endregion
        #region 一次绩效配置复制
        /// <summary>
        /// Fills every configuration table of the given allot that is still empty by copying rows
        /// from the hospital's previous allot, with each copy given AllotID = allot.ID. A table
        /// that already has rows for this allot is left alone, so running Copy twice adds nothing
        /// the second time. Hospital flags equal to 2 swap copied values for defaults in the
        /// director, drug ratio, income and seniority tables.
        /// </summary>
        public void Copy(per_allot allot)
        {
            //默认值
            int drugMaxRange = 1000;
            // The two defaults feed the single replacement row used for drug ratios and seniority.
            // MinRange is fixed at 0, so that row is MinRange 0, MaxRange 1000, Value 1.
            int drugValue = 1;
            // The hospital's allots are sorted by Year and then Month, so the entry just before
            // the given one is the previous allot in time. Example: sorted IDs 7, 12, 15 with
            // allot.ID 15 give allotId 12. With allot.ID 7, or an ID not in the list, allotId
            // stays 0.
            var allots = perforPerAllotRepository.GetEntities(t => t.HospitalId == allot.HospitalId)
                .OrderBy(t => t.Year).ThenBy(t => t.Month).ToList();
            int allotId = 0;
            for (int i = 0; i < allots.Count; i++)
            {

                if (allots[i].ID == allot.ID && (i - 1) >= 0)
                {
                    allotId = allots[i - 1].ID;
                }
            }
            // The hospital may be null. In that case every flag check below is false and rows are
            // copied with their values unchanged.
            var hosp = perforHospitalRepository.GetEntity(t => t.ID == allot.HospitalId);

            var directors = _directorRepository.GetEntities(t => t.AllotID == allot.ID);
            if (directors == null || directors.Count == 0)
            {
                // With no previous allot, allotId is 0 and this queries AllotID 0. Template rows
                // stored under AllotID -1 are read only when this query returns null; an empty
                // result just copies nothing.
                var list = _directorRepository.GetEntities(t => t.AllotID == allotId);
                if (list == null)
                {
                    list = _directorRepository.GetEntities(t => t.AllotID == -1);
                }
                // The projection is deferred until ToArray, so the flag check below can replace it
                // before any entity is built.
                var director = list.Select(t => new cof_director
                {
                    AllotID = allot.ID,
                    JobTitle = t.JobTitle,
                    TypeName = t.TypeName,
                    Value = t.Value
                });
                if (hosp!=null && hosp != null&& hosp.IsOpenDirector == 2)
                {
                    // With IsOpenDirector equal to 2, the same job titles and type names are kept
                    // but every Value becomes 1.
                    director = list.Select(t => new cof_director
                    {
                        AllotID = allot.ID,
                        JobTitle = t.JobTitle,
                        TypeName = t.TypeName,
                        Value = 1
                    });
                }
                _directorRepository.AddRange(director.ToArray());
            }
            //药品分割线比例
            var drugProps = _drugpropRepository.GetEntities(t => t.AllotID == allot.ID);
            if (drugProps == null || drugProps.Count == 0)
            {
                var list = _drugpropRepository.GetEntities(t => t.AllotID == allotId);
                if (list == null)
                {
                    list = _drugpropRepository.GetEntities(t => t.AllotID == -1);
                }
                var drugProp = list.Select(t => new cof_drugprop
                {
                    AllotID = allot.ID,
                    MaxRange = t.MaxRange,
                    MinRange = t.MinRange,
                    Value = t.Value
                });
                // With IsOpenDrugprop equal to 2, the copied ranges are dropped and the allot gets
                // only the single default row.
                if (hosp!=null &&hosp != null && hosp.IsOpenDrugprop == 2)
                {
                    drugProp = new List<cof_drugprop>() { new cof_drugprop {
                        AllotID = allot.ID,MaxRange=drugMaxRange,MinRange=0,Value=drugValue } };
                }
                _drugpropRepository.AddRange(drugProp.ToArray());
            }
            //收入统计与核算单元对应关系
            var incomes = _incomeRepository.GetEntities(t => t.AllotID == allot.ID);
            if (incomes == null || incomes.Count == 0)
            {
                // Income mappings follow the same lookup order: this allot, then the previous one,
                // then the AllotID -1 template when that lookup returns null.
                var list = _incomeRepository.GetEntities(t => t.AllotID == allotId);
                if (list == null)
                {
                    list = _incomeRepository.GetEntities(t => t.AllotID == -1);
                }
                var icomes = list.Select(t => new cof_income
                {
                    AllotID = allot.ID,
                    SheetNameKeyword = t.SheetNameKeyword,
                    UnitName = t.UnitName,
                    Value = t.Value
                });
                // IsOpenIncome equal to 2 keeps the keyword and unit mapping but sets every Value
                // to 1.
                if (hosp!=null && hosp != null&& hosp.IsOpenIncome == 2)
                {
                    icomes = list.Select(t => new cof_income
                    {
                        AllotID = allot.ID,
                        SheetNameKeyword = t.SheetNameKeyword,
                        UnitName = t.UnitName,
                        Value = 1
                    });
                }
                _incomeRepository.AddRange(icomes.ToArray());
            }
            //工作年限配置
            var workyears = _workyearRepository.GetEntities(t => t.AllotID == allot.ID);
            if (workyears == null || workyears.Count == 0)
            {
                var list = _workyearRepository.GetEntities(t => t.AllotID == allotId);
                if (list == null)
                {
                    list = _workyearRepository.GetEntities(t => t.AllotID == -1);
                }
                var workyear = list.Select(t => new cof_workyear
                {
                    AllotID = allot.ID,
                    MaxRange = t.MaxRange,
                    MinRange = t.MinRange,
                    Value = t.Value
                });
                // IsOpenWorkYear equal to 2 likewise replaces all seniority ranges with the one
                // default row, reusing the drug default values.
                if (hosp!=null&&hosp != null&& hosp.IsOpenWorkYear == 2)
                {
                    workyear = new List<cof_workyear>() { new cof_workyear {
                        AllotID = allot.ID,MaxRange=drugMaxRange,MinRange=0,Value=drugValue } };
                }
                _workyearRepository.AddRange(workyear.ToArray());
            }
            //药品收费类型
            var drugtypes = _drugtypeRepository.GetEntities(t => t.AllotID == allot.ID);
            if (drugtypes == null || drugtypes.Count == 0)
            {
                var list = _drugtypeRepository.GetEntities(t => t.AllotID == allotId);
                if (list == null)
                {
                    list = _drugtypeRepository.GetEntities(t => t.AllotID == -1);
                }
                // Charge types are copied as they are, with no hospital flag involved.
                var drugtype = list.Select(t => new cof_drugtype
                {
                    AllotID = allot.ID,
                    Charge = t.Charge,
                    ChargeType = t.ChargeType
                });
                _drugtypeRepository.AddRange(drugtype.ToArray());
            }
            //岗位系数表梳理项目
            var work = _workitemRepository.GetEntities(t => t.AllotID == allot.ID);
            // Work items follow different rules from the other tables. They are copied only when
            // the hospital exists and its IsOpenDrugprop flag equals 1. They come only from the
            // previous allot, with no -1 template, and only when that allot has at least one row.
            if (hosp != null && hosp != null && hosp.IsOpenDrugprop == 1)
            {
                if (work == null || work.Count == 0)
                {
                    work = _workitemRepository.GetEntities(t => t.AllotID == allotId);
                    if (work != null && work.Count > 0)
                    {
                        var workitem = work.Select(t => new cof_workitem
                        {
                            AllotID = allot.ID,
                            Item = t.Item
                        });
                        _workitemRepository.AddRange(workitem.ToArray());
                    }
                }
            }
            var agains = _againRepository.GetEntities(t => t.AllotID == allot.ID);
            if (agains == null || agains.Count == 0)
            {
                var list = _againRepository.GetEntities(t => t.AllotID == allotId);
                if (list == null)
                {
                    list = _againRepository.GetEntities(t => t.AllotID == -1);
                }
                // days is the length of the target allot's month. For example, Month 4 gives 30,
                // and Month 2 gives 28 or 29 depending on Year. DaysInMonth throws if Month is
                // outside 1–12 or Year is out of range, which aborts Copy after the earlier tables
                // are already written.
                int days = DateTime.DaysInMonth(allot.Year, allot.Month);
                // The row whose TypeName is 满勤天数 takes this month's day count instead of the
                // copied value, so a previous allot's 31 becomes 30 for a 30-day month. All other
                // rows keep their values.
                var again = list.Select(t => new cof_again
                {
                    AllotID = allot.ID,
                    Type = t.Type,
                    Department = t.Department,
                    TypeName = t.TypeName,
                    Value = t.TypeName == "满勤天数" ? days : t.Value,
                });

                _againRepository.AddRange(again.ToArray());
            }
        }
        #endregion
        #region 二次绩效配置
        /// <summary>
        /// 获取二次绩效配置明细
        /// </summary>
        /// <param name="allotId"></param>
        /// <returns></returns>
        public List<cof_again> GetAgainList(int allotId)
        {
            // Returns the secondary-allocation entries of the allot as entities, with no DTO
            // mapping.
            return _againRepository.GetEntities(t => t.AllotID == allotId);
        }

        public cof_again AgainInsert(CofAgainRequest request)
        {
            // The mapped entity is returned directly after saving, unlike the DTO-returning
            // inserts above.
            var again = AutoMapper.Mapper.Map<cof_again>(request);
            if (!_againRepository.Add(again))
            { throw new PerformanceException("保存失败"); }
            return again;
        }

        public cof_again AgainUpdate(CofAgainRequest request)
        {
            var again = _againRepository.GetEntity(t => t.ID == request.ID);
            if (again == null)
            { throw new PerformanceException(string.Format("ID不存在 ：{0}", request.ID)); }
            // All four editable fields are overwritten, so a request that leaves one blank clears
            // it.
            again.Type = request.Type;
            again.Department = request.Department;
            again.TypeName = request.TypeName;
            again.Value = request.Value;
            if (!_againRepository.Update(again))
            { throw new PerformanceException("保存失败"); }
            return again;
        }

        public bool AgainDelete(CofAgainRequest request)
        {
            var again = _againRepository.GetEntity(t => t.ID == request.ID);
            if (again == null)
            { throw new PerformanceException(string.Format("ID不存在 ：{0}", request.ID)); }
            return _againRepository.Remove(again);
        }
        #endregion
        #region 清理无效数据
        /// <summary>
        /// 清理无效数据 【一次绩效配置明细中fixed值为0时需要full值大于0】 
        /// </summary>
        /// <param name="allotId"></param>
        public void Clear(int allotId)
        {
            // DeleteData on the director repository decides which rows of the allot are removed.
            // The affected row count is only written to the log, never returned to the caller.
            int cnt = _directorRepository.DeleteData(allotId);
            logManageService.WriteMsg("清理无效数据", string.Format("清理无效数据，受影响行数：{0}", cnt), 1, allotId, "ReceiveMessage", true);
        }
        /// <summary>
        /// 清理无效数据 【二次绩效配置明细中fixed值为0时需要full值大于0】 
        /// </summary>
        /// <param name="againId"></param>
        public void ClearAgain(int againId)
        {
            // DelAgain does the removal for the given againId, and that ID fills the same log
            // argument that Clear fills with allotId.
            int cnt = _directorRepository.DelAgain(againId);
            logManageService.WriteMsg("清理无效数据", string.Format("清除二次绩效中无效数据，受影响行数：{0}", cnt), 1, againId, "ReceiveMessage", true);
        }
        #endregion
        #region 工作量表头
        public List<TitleValue> WorkHeader(int allotId)
        {
            // Sheets of the allot are picked by a name containing 工作量. If this query returns null,
            // an empty list is returned.
            var sheets = perforPersheetRepository.GetEntities(t => t.AllotID == allotId && t.SheetName.Contains("工作量"));
            if (sheets == null)
            { return new List<TitleValue>(); }
            // Header cells of those sheets are kept unless their text contains 核算单元 or equals
            // 科室名称, which leaves only the workload column titles.
            var header = perforImheaderRepository.GetEntities(t => sheets.Select(s => s.ID).Contains(t.SheetID.Value) && !t.CellValue.Contains("核算单元")
            && t.CellValue != "科室名称")?.ToList();
            if (header != null && header.Count > 0)
            {
                // Empty cell texts are dropped and duplicates collapsed, so a title that appears
                // in several sheets is listed once. Example: cells "A", "A" and "" give a single
                // entry. Each title becomes a TitleValue whose Title and Value are both that text.
                var list = header.Select(t => t.CellValue)
                    .Where(t => !string.IsNullOrEmpty(t))?.Distinct();
                return list?.Select(t => { TitleValue titleValue = new TitleValue(); titleValue.Title = t; titleValue.Value = t; return titleValue; })?.ToList();
            }
            // When no header cell matches, the result is null rather than an empty list, unlike
            // the null-sheet case above, so callers must handle both.
            return null;
        }
        #endregion
    }
}

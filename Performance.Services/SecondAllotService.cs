/*
 * Handles second-round allocation records (ag_secondallot) for one hospital department and unit
 * type. It lists them for a user and creates missing ones from generated allots. It builds each
 * record's header/body grid from the bound template, the department's workload items and the
 * stored ag_fixatitem rows. It also saves grid values and computed results, switches or refreshes
 * the bound template, and runs submit and audit; an approved audit copies rows into ag_compute.
 * Most methods find the ag_usetemp binding by the same key of hospital, department and unit type.
 * Grid rows use RowNumber -1 for config cells and other numbers for person rows.
 */
using AutoMapper;
using AutoMapper.Configuration;
using Microsoft.Extensions.Options;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Performance.DtoModels;
using Performance.DtoModels.AppSettings;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Performance.Services
{
    /// <summary>
    /// 二次审核服务类
    /// </summary>
    public class SecondAllotService : IAutoInjection
    {
        /// <summary>
        /// Holds the DirectorRole and NurseRole values that GetSecondList compares with a role's
        /// Type.
        /// </summary>
        private readonly Application application;
        private readonly PerforUserRepository perforUserRepository;
        private readonly PerforUserhospitalRepository perforUserhospitalRepository;
        private readonly PerforPerallotRepository perforPerallotRepository;
        private readonly PerforAgsecondallotRepository perforAgsecondallotRepository;
        private readonly PerforResaccountRepository perforResaccountRepository;
        /// <summary>
        /// Every template item, loaded once in the constructor and reused for the life of this
        /// service; GetBodyItems searches it first when resolving a FiledId.
        /// </summary>
        private readonly List<ag_tempitem> tempitems = new List<ag_tempitem>();
        private readonly PerforUserroleRepository userroleRepository;
        private readonly PerforAgworkloadRepository perforAgworkloadRepository;
        private readonly PerforAgtempRepository perforAgtempRepository;
        private readonly PerforAgtempitemRepository perforAgtempitemRepository;
        private readonly PerforAgfixatitemRepository perforAgfixatitemRepository;
        private readonly PerforAgusetempRepository perforAgusetempRepository;
        private readonly PerforAgcomputeRepository perforAgcomputeRepository;
        private readonly PerforCofagainRepository perforCofagainRepository;
        private readonly PerforAgothersourceRepository perforAgothersourceRepository;
        private readonly PerforRoleRepository roleRepository;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="application"></param>
        /// <param name="perforUserRepository"></param>
        /// <param name="perforUserhospitalRepository"></param>
        /// <param name="perforPerallotRepository"></param>
        /// <param name="perforAgsecondallotRepository"></param>
        /// <param name="perforResaccountRepository"></param>
        /// <param name="userroleRepository"></param>
        /// <param name="perforAgworkloadRepository"></param>
        /// <param name="perforAgtempRepository"></param>
        /// <param name="perforAgtempitemRepository"></param>
        /// <param name="perforAgfixatitemRepository"></param>
        /// <param name="perforAgusetempRepository"></param>
        /// <param name="perforAgcomputeRepository"></param>
        /// <param name="perforCofagainRepository"></param>
        public SecondAllotService(IOptions<Application> application, PerforUserRepository perforUserRepository, PerforUserhospitalRepository perforUserhospitalRepository, PerforPerallotRepository perforPerallotRepository, PerforAgsecondallotRepository perforAgsecondallotRepository, PerforResaccountRepository perforResaccountRepository,
            PerforUserroleRepository userroleRepository, PerforAgworkloadRepository perforAgworkloadRepository, PerforAgtempRepository perforAgtempRepository, PerforAgtempitemRepository perforAgtempitemRepository, PerforAgfixatitemRepository perforAgfixatitemRepository, PerforAgusetempRepository perforAgusetempRepository, PerforAgcomputeRepository perforAgcomputeRepository, PerforCofagainRepository perforCofagainRepository, PerforAgothersourceRepository perforAgothersourceRepository, PerforRoleRepository roleRepository)
        {
            this.application = application.Value;
            this.perforUserRepository = perforUserRepository;
            this.perforUserhospitalRepository = perforUserhospitalRepository;
            this.perforPerallotRepository = perforPerallotRepository;
            this.perforAgsecondallotRepository = perforAgsecondallotRepository;
            this.perforResaccountRepository = perforResaccountRepository;
            this.userroleRepository = userroleRepository;
            this.perforAgworkloadRepository = perforAgworkloadRepository;
            this.perforAgtempRepository = perforAgtempRepository;
            this.perforAgtempitemRepository = perforAgtempitemRepository;
            this.perforAgfixatitemRepository = perforAgfixatitemRepository;
            this.perforAgusetempRepository = perforAgusetempRepository;
            this.perforAgcomputeRepository = perforAgcomputeRepository;
            this.perforCofagainRepository = perforCofagainRepository;
            this.perforAgothersourceRepository = perforAgothersourceRepository;
            this.roleRepository = roleRepository;
            // The whole template-item table is read here, not per request, so template items added
            // later are not in this list.
            this.tempitems = perforAgtempitemRepository.GetEntities();
        }

        /// <summary>
        /// 获取需要审核的科室列表.
        /// </summary>
        /// <param name="userId">操作人ID.</param>
        /// <returns>返回查询结果.</returns>
        public List<SecondListResponse> GetSecondList(int userId)
        {
            // 查询医生所在科室
            sys_user user = perforUserRepository.GetEntity(t => t.ID == userId);
            // The user's Department is the key for every later query in this method.
            if (user == null)
            {
                throw new NotImplementedException("人员ID无效");
            }

            // 获取用户关联角色信息
            var userrole = this.userroleRepository.GetEntity(t => t.UserID == userId);
            // 用户角色信息
            var role = this.roleRepository.GetEntity(t => t.ID == userrole.RoleID);

            // 查询医生所在医院
            sys_user_hospital hospital = perforUserhospitalRepository.GetEntity(t => t.UserID == userId);
            // The user must be linked to a hospital; only that single link is used to choose the
            // allots.
            if (hospital == null)
            {
                throw new NotImplementedException("人员未选择医院");
            }

            // 查询医院所有已提交的绩效（已提交状态的绩效）
            List<per_allot> allotList = perforPerallotRepository.GetEntities(t => t.HospitalId == hospital.HospitalID && new List<int> { (int)AllotStates.GenerateSucceed, (int)AllotStates.Archive }.Contains(t.States));
            // Only allots in the GenerateSucceed or Archive state count; a hospital with neither
            // has nothing to list.
            if (allotList == null || allotList.Count == 0)
            {
                throw new NotImplementedException("该医院未生成绩效");
            }
            // These ids filter both the second records and the department's res_account rows
            // below.
            var allotListId = allotList.Select(t => t.ID).ToList();

            // 获取对应科室的二次绩效列表
            // 科室 采用 AllotId和Department联合查询
            Expression<Func<ag_secondallot, bool>> seconwhere = t => allotListId.Contains(t.AllotId.Value) && t.Department == user.Department;

            // 二次绩效
            List<ag_secondallot> seconList = null;

            // 科室二次绩效
            List<res_account> accountList = null;
            // Holds records that have to be created now because an allot has none yet.
            List<ag_secondallot> secondallotlist = new List<ag_secondallot>();
            // The role narrows the unit types shown: DirectorRole sees 门诊护士长 and 护士长 records,
            // NurseRole sees 护士 records. Any other role keeps only the allot and department
            // filter, and creates no new records below because no res_account is picked for it.
            if (role.Type == application.DirectorRole)
            {
                // 门诊护士长角色UnitType为 门诊护士长或护士长
                seconwhere = seconwhere.And(t => new List<string> { UnitType.门诊护士长.ToString(), UnitType.护士长.ToString() }.Contains(t.UnitType));
            }
            else if (role.Type == application.NurseRole)
            {
                // 护士角色 UnitType 为护士
                seconwhere = seconwhere.And(t => t.UnitType == UnitType.护士.ToString());
            }

            // 查询二次绩效列表
            seconList = this.perforAgsecondallotRepository.GetEntities(seconwhere);

            // 查询科室下分配的所有绩效
            accountList = this.perforResaccountRepository.GetEntities(t => allotListId.Contains(t.AllotID.Value) && t.Department == user.Department) ?? new List<res_account>();

            // 获取需要生成的二次绩效
            var generateAllotList = seconList != null ? allotListId.Except(seconList.Select(t => t.AllotId.Value)) : allotListId;
            // generateAllotList holds the allots with no visible record yet. For allots 10 and 11,
            // where only 10 already has a record, a record is created only for 11.
            secondallotlist = new List<ag_secondallot>();
            foreach (var item in generateAllotList)
            {
                // 绩效
                var allot = allotList.FirstOrDefault(t => t.ID == item);
                // An id always comes from allotList, so this check only guards the lookup.
                if (allot != null)
                {
                    res_account res_account = null;
                    // The res_account row is filtered with the same unit-type rule as the record
                    // query. The first match is taken when the department has both 门诊护士长 and 护士长
                    // rows.
                    if (role.Type == application.DirectorRole)
                    {
                        // 角色为门诊护士长角色 状态为 门诊护士长或护士长
                        res_account = accountList.FirstOrDefault(t => t.AllotID == item && (t.UnitType == (int)UnitType.门诊护士长 || t.UnitType == (int)UnitType.护士长));
                    }
                    else if (role.Type == application.NurseRole)
                    {
                        res_account = accountList.FirstOrDefault(t => t.AllotID == item && t.UnitType == (int)UnitType.护士);
                    }

                    // A record is created only when the department has a matching res_account row
                    // for that allot; its unit type and RealGiveFee are copied from it.
                    if (res_account != null)
                    {
                        // 二次绩效添加护士
                        var secondallot = new ag_secondallot()
                        {
                            AllotId = item,
                            Year = allot.Year,
                            Month = allot.Month,
                            Department = user.Department,
                            UnitType = ((UnitType)res_account.UnitType).ToString(),
                            RealGiveFee = res_account.RealGiveFee,
                            Status = 1
                        };
                        // Each new record starts with Status 1.
                        secondallotlist.Add(secondallot);
                    }
                }
            }

            // 如果有新添加的护士则添加到数据库，加入查询列表
            if (secondallotlist.Count > 0)
            {
                // New records are saved first and then merged into the list, so the response
                // includes them without a second query.
                perforAgsecondallotRepository.AddRange(secondallotlist.ToArray());
                if (seconList == null)
                {
                    seconList = secondallotlist;
                }
                else
                {
                    seconList.AddRange(secondallotlist);
                }
            }

            // Mapping happens after the merge, so new and existing records get the same IsArchive
            // handling.
            var result = AutoMapper.Mapper.Map<List<SecondListResponse>>(seconList);

            // IsArchive is 1 when the record's allot is in the Archive state and 0 otherwise,
            // including when the allot is not in allotList.
            result?.ForEach(t => t.IsArchive = allotList.FirstOrDefault(a => a.ID == t.AllotId) == null ? 0 : allotList.FirstOrDefault(a => a.ID == t.AllotId).States == (int)AllotStates.Archive ? 1 : 0);
            return result;
        }

        /// <summary>
        /// 获取二次绩效详情
        /// </summary>
        /// <param name="request">请求参数.</param>
        /// <returns>查询结果</returns>
        public SecondResponse GetSecondDetail(UseTempRequest request)
        {
            // 获取该科室绩效配置
            ag_usetemp usetemp = perforAgusetempRepository.GetEntity(t => t.HospitalId == request.HospitalId && t.Department == request.Department && t.UnitType == request.UnitType);
            // A grid cannot be built until a template is bound to this hospital, department and
            // unit type.
            if (usetemp == null)
            {
                throw new PerformanceException("当前科室暂未配置绩效模板");
            }

            // 绩效配置
            ag_secondallot second = perforAgsecondallotRepository.GetEntity(t => t.Id == request.SecondId);

            // 科室模板
            var departmentHeadItems = GetHeadItems((int)usetemp.UseTempId, (int)usetemp.HospitalId, usetemp.Department, usetemp.UnitType);

            // 绩效配置记录
            var secondResponse = new SecondResponse();

            // 获取固化行数据
            List<ag_fixatitem> fixatitems = perforAgfixatitemRepository.GetEntities(t => t.SecondId == request.SecondId && t.RowNumber.HasValue);
            // Archived records, and records whose Status is 待审核 or 通过 (a null Status counts as 1
            // here), show the stored grid. Any other status shows the current template with data
            // filled in.
            if (request.IsArchive == 1 || new List<int> { (int)AuditStatus.待审核, (int)AuditStatus.通过 }.Contains(second.Status ?? 1))
            {
                // Submitted data must contain at least one person row; config rows alone
                // (RowNumber -1) do not count.
                if (fixatitems == null || fixatitems.Where(t => t.RowNumber != -1).Count() == 0)
                {
                    throw new PerformanceException("提交时未添加数据。");
                }

                // 待审核或已通过的二次绩效获取原始表头
                secondResponse = SubmittedData(fixatitems, departmentHeadItems);
            }
            else
            {
                // 未提交的二次绩效获取当前绩效模板的表头
                secondResponse.HeadItems = departmentHeadItems;

                // 获取数据集合
                if (fixatitems != null && fixatitems.Any())
                {
                    // 比较当前绩效列头，匹配数据的绩效列头
                    secondResponse.BodyItems = GetBodyItems(fixatitems, departmentHeadItems);

                    // 拉取数据
                    if (fixatitems.Where(t => t.RowNumber != -1) == null || !fixatitems.Where(t => t.RowNumber != -1).Any())
                    {
                        // When only config rows are stored, person rows are copied from the
                        // department's previous record.
                        secondResponse.BodyItems.AddRange(GetBringItems(request, departmentHeadItems));
                    }
                }
                else
                {
                    // 拉取数据
                    secondResponse.BodyItems = GetBringItems(request, departmentHeadItems);
                    // With nothing stored at all, rows from the previous record are added, plus
                    // one cell per config header for FillData to fill.
                    secondResponse.BodyItems.AddRange(AutoMapper.Mapper.Map<List<BodyItem>>(departmentHeadItems.Where(t => t.Type == (int)HeadType.Config)));
                }
            }

            // 绩效合计和个人配置项展示
            FillData(second, secondResponse.BodyItems);

            // 返回数据排序
            return new SecondResponse()
            {
                HeadItems = secondResponse.HeadItems.OrderBy(t => t.Type).ThenBy(t => t.Sort).ThenBy(t => t.FiledName).ToList(),
                BodyItems = secondResponse.BodyItems.OrderBy(t => t.RowNumber).ThenBy(t => t.Type).ThenBy(t => t.Sort).ToList()
            };
        }

        /// <summary>
        /// 以原始表头的处理已提交的绩效数据
        /// </summary>
        /// <param name="fixatitems"></param>
        /// <param name="departmentHeadItems"></param>
        /// <returns></returns>
        private SecondResponse SubmittedData(List<ag_fixatitem> fixatitems, List<HeadItem> departmentHeadItems)
        {
            // 固化表头
            var fixedheadItems = fixatitems.Select(t => new { t.ItemName, t.Type, t.Sort }).ToDistinct().ToList();
            // Headers are rebuilt from the name, type and sort of the stored rows, de-duplicated
            // by ToDistinct, so a submitted grid keeps the columns it was saved with. FiledId and
            // FactorValue come from a current header with the same name and type. Without one,
            // FiledId is ItemName followed by Type (name "岗位" with type 3 gives "岗位3") and
            // FactorValue is 0. Stored Sort and Type must be non-null here.
            return new SecondResponse()
            {
                HeadItems = fixedheadItems.Select(t => new HeadItem()
                {
                    FiledId = departmentHeadItems.FirstOrDefault(h => h.FiledName == t.ItemName && h.Type == t.Type)?.FiledId ?? t.ItemName + t.Type,
                    FiledName = t.ItemName,
                    Sort = t.Sort.Value,
                    Type = t.Type.Value,
                    FactorValue = departmentHeadItems.FirstOrDefault(h => h.FiledName == t.ItemName && h.Type == t.Type)?.FactorValue ?? 0
                }).ToList(),

                // 使用固定表头对数据源进行匹配
                BodyItems = GetBodyItems(fixatitems, departmentHeadItems)
            };
        }

        /// <summary>
        /// 比较当前绩效列头，匹配数据的绩效列头
        /// </summary>
        /// <returns>结果集.</returns>
        private List<BodyItem> GetBodyItems(List<ag_fixatitem> fixatitems, List<HeadItem> headItems)
        {
            // Turns stored rows into body cells. Each FiledId is looked up by name and type in the
            // cached template items first, then in headItems, and is left null if neither has it.
            // Afterwards, config cells (RowNumber -1) whose FiledId is not among the headers are
            // dropped, so config items removed from the template disappear. Person rows are kept
            // whatever their FiledId. Every row passed in must have a RowNumber.
            var bodyItems = new List<BodyItem>();
            if (fixatitems != null && fixatitems.Any())
            {
                bodyItems = fixatitems.Select(t => new BodyItem
                {
                    RowNumber = t.RowNumber.Value,
                    FiledId = tempitems.FirstOrDefault(h =>
                    {
                        return h.FiledName == t.ItemName && h.Type == t.Type;
                    })?.FiledId ?? headItems.FirstOrDefault(h =>
                        {
                            return h.FiledName == t.ItemName && h.Type == t.Type;
                        })?.FiledId,
                    FiledName = t.ItemName,
                    SourceType = t.SourceType.GetValueOrDefault(),
                    Type = t.Type.GetValueOrDefault(),
                    Value = t.ItemValue,
                    Sort = t.Sort.GetValueOrDefault()
                }).ToList();
            }

            // 匹配.
            bodyItems.RemoveAll(t => headItems.Select(h => h.FiledId).Contains(t.FiledId) == false && t.RowNumber == -1);
            return bodyItems;
        }

        /// <summary>
        /// 拉取绩效数据
        /// 1、已绑定700，不存在FiledCode的，前端拉取原始ag_workload，并放在自定义项
        /// 2、已绑定700，存在FiledCode的，并且能查到ag_fixatitem的，拉取上组数据
        /// </summary>
        /// <param name="request">请求参数.</param>
        /// <param name="headItems">当前表头集合.</param>
        /// <returns>绑定的数据集.</returns>
        private List<BodyItem> GetBringItems(UseTempRequest request, List<HeadItem> headItems)
        {
            // Returns an empty list when no header is marked for copying or no earlier record has
            // data.
            List<BodyItem> bodyItems = new List<BodyItem>();

            // 需要拉取数据的表头
            List<HeadItem> bringhead = headItems.Where(t => t.IsBring == 1).ToList();
            // Only headers with IsBring equal to 1 take values from the previous record.
            if (bringhead != null && bringhead.Count > 0)
            {
                // 获取医院所有绩效
                var allotIds = perforPerallotRepository.GetEntities(t => t.HospitalId == request.HospitalId).Select(a => a.ID);
                // 同年同月同科室同类型的所有绩效
                var secondIdList = perforAgsecondallotRepository.GetEntities(t => allotIds.Contains(t.AllotId.Value) && t.Department == request.Department && t.UnitType == request.UnitType).OrderBy(t => t.Year).ThenBy(t => t.Month).ThenBy(t => t.Id).Select(t => t.Id).ToList();
                // Records of this hospital, department and unit type are ordered by year, month
                // and id, and the one just before request.SecondId is the source. With ids 7, 9,
                // 12 and SecondId 12, the index is 2 and rows come from record 9.
                var index = secondIdList.IndexOf(request.SecondId);
                List<ag_fixatitem> fixatitems = new List<ag_fixatitem>();
                // Index 0 is the earliest record, so there is nothing to copy.
                if (index != 0)
                {
                    // 上次绑定的数据集
                    fixatitems = perforAgfixatitemRepository.GetEntities(t => t.SecondId == secondIdList.ElementAt(index - 1) && t.RowNumber.HasValue && t.RowNumber != -1 && bringhead.Select(s => s.FiledName).Contains(t.ItemName));
                }

                // Copied rows go through GetBodyItems so their FiledId matches the current
                // headers.
                if (fixatitems != null && fixatitems.Any())
                {
                    bodyItems = GetBodyItems(fixatitems, headItems);
                }
            }

            return bodyItems;
        }

        /// <summary>
        /// 二次绩效月份与实发合计绩效
        /// </summary>
        /// <param name="second"></param>
        /// <param name="bodyItems"></param>
        private void FillData(ag_secondallot second, List<BodyItem> bodyItems)
        {
            // With no cells there is nothing to fill.
            if (bodyItems == null || !bodyItems.Any())
            {
                return;
            }

            // 固定两项
            var keyValue = new Dictionary<string, string>();
            // Month is padded to two digits, so month 3 is written as "03".
            keyValue.Add("发放月份", $"{second.Year}年{second.Month.ToString().PadLeft(2, '0')}月");
            keyValue.Add("绩效合计(考核后)", second.RealGiveFee.ToString());

            // 考核配置信息
            // Only this department's configs and those for every department (no Department) apply.
            var configList = perforCofagainRepository.GetEntities(t => t.AllotID == second.AllotId && (t.Department == null || t.Department == second.Department));
            if (configList != null && configList.Any())
            {
                // The fixed items win, then a department's own config over the general one.
                configList.OrderBy(t => t.Department == null).ToList().ForEach(t => keyValue.TryAdd(t.TypeName, t.Value.ToString()));
            }

            // Only cells still empty are filled, so values the user typed are kept. Only the first
            // cell with a given name receives the value.
            foreach (var item in keyValue)
            {
                var result = bodyItems.FirstOrDefault(t => t.FiledName == item.Key);
                if (result != null && string.IsNullOrEmpty(result.Value))
                {
                    bodyItems.FirstOrDefault(t => t.FiledName == item.Key).Value = item.Value;
                }
            }
        }

        /// <summary>
        /// 保存二次绩效
        /// </summary>
        /// <param name="request">请求参数.</param>
        /// <returns>保存结果.</returns>
        public bool SaveValue(List<ag_fixatitem> request)
        {
            // The whole batch is saved under the first item's SecondId; an empty list makes First
            // throw.
            int? secondId = request.First().SecondId;
            ag_secondallot second = perforAgsecondallotRepository.GetEntity(t => t.Id == secondId);
            if (second == null)
            {
                throw new PerformanceException("二次绩效ID不存在");
            }

            // Existing rows are loaded once and matched in memory, not queried per item.
            List<ag_fixatitem> fixatitems = perforAgfixatitemRepository.GetEntities(t => t.SecondId == secondId);
            foreach (var item in request)
            {
                // Rows are matched on SecondId, RowNumber and ItemName. A match has its value,
                // sort, source type, type and unit type overwritten; anything else is inserted as
                // sent.
                if (fixatitems != null && fixatitems.Any(t => t.SecondId == secondId && t.RowNumber == item.RowNumber && t.ItemName == item.ItemName))
                {
                    var fixatitem = fixatitems.First(t => t.SecondId == secondId && t.RowNumber == item.RowNumber && t.ItemName == item.ItemName);
                    fixatitem.ItemValue = item.ItemValue;
                    fixatitem.Sort = item.Sort;
                    fixatitem.SourceType = item.SourceType;
                    fixatitem.Type = item.Type;
                    fixatitem.UnitType = item.UnitType;
                    perforAgfixatitemRepository.Update(fixatitem);
                }
                else
                {
                    perforAgfixatitemRepository.Add(item);
                }
            }

            // After the upsert, rows whose RowNumber is not in the request are deleted, and the
            // method returns DelValue's result.
            return DelValue(second.Id, request);
        }

        /// <summary>
        /// 删除绩效数据
        /// </summary>
        /// <param name="secondId">二次绩效ID.</param>
        /// <param name="fixatitems">绩效数据.</param>
        /// <returns>删除结果</returns>
        public bool DelValue(int secondId, List<ag_fixatitem> fixatitems)
        {
            // Id 0 is rejected before anything is deleted.
            if (secondId == 0)
            {
                throw new PerformanceException("二次绩效Id无效");
            }

            List<ag_fixatitem> delItems = perforAgfixatitemRepository.GetEntities(t => t.SecondId == secondId);
            // A null or empty list removes every stored row of the record.
            if (fixatitems == null || fixatitems.Count == 0)
            {
                // 前端不传，该护士所有数据标记删除
                return perforAgfixatitemRepository.RemoveRange(delItems.ToArray());
            }

            // Deletion works on whole rows: stored rows 1, 2, 3 and requested rows 1, 3 remove
            // every cell of row 2. Config row -1 is removed too when the request sends none.
            var reqRows = fixatitems.Select(t => t.RowNumber).Distinct();
            var delRows = delItems.Select(t => t.RowNumber).Distinct().Except(reqRows);
            // Returns true without touching the repository when no row number needs deleting.
            return delRows != null && delRows.Count() > 0 ? perforAgfixatitemRepository.RemoveRange(delItems.Where(t => delRows.Contains(t.RowNumber)).ToArray()) : true;
        }

        /// <summary>
        /// 提交计算结果
        /// </summary>
        /// <param name="request">计算结果</param>
        /// <returns>返回请求结果</returns>
        public bool SaveCompute(List<ag_compute> request)
        {
            // 二次绩效ID
            int? secondId = request.First().SecondId;
            // The first item's SecondId stands for the whole batch, as in SaveValue.
            ag_secondallot second = perforAgsecondallotRepository.GetEntity(t => t.Id == secondId);
            if (second == null)
            {
                throw new PerformanceException("二次绩效ID不存在");
            }

            // Only the 待审核 status blocks saving; every other status lets results be overwritten.
            if (second.Status == (int)AuditStatus.待审核)
            {
                throw new PerformanceException("二次绩效已提交，无法重复提交");
            }

            // 添加绩效计算
            List<ag_compute> computes = perforAgcomputeRepository.GetEntities(t => t.SecondId == secondId);
            foreach (var item in request)
            {
                // 修改上一次的数据
                if (computes != null && computes.Any(t => t.SecondId == secondId && t.Department == item.Department && t.PersonName == item.PersonName))
                {
                    var compute = computes.First(t => t.SecondId == secondId && t.Department == item.Department && t.PersonName == item.PersonName);
                    compute.RealGiveFee = item.RealGiveFee;
                    perforAgcomputeRepository.Update(compute);
                }
                else
                {
                    perforAgcomputeRepository.Add(item);
                }
            }

            // The repository results of Update and Add are not checked, so this is true whenever
            // no exception occurred.
            return true;
        }

        /// <summary>
        /// 获取绩效模板列表
        /// </summary>
        /// <param name="hospitalid">医院ID</param>
        /// <param name="department">科室</param>
        /// <returns></returns>
        public List<SecondTempResponse> GetTemp(int hospitalid, string department)
        {
            // Every template is returned, and the one bound to this hospital and department is
            // marked IsSelected. Unit type is not part of this lookup.
            var templist = perforAgtempRepository.GetEntities();
            if (templist != null && templist.Any())
            {
                var usetemp = this.perforAgusetempRepository.GetEntity(t => t.HospitalId == hospitalid && t.Department == department);
                var tempResponseList = AutoMapper.Mapper.Map<List<SecondTempResponse>>(templist);
                if (usetemp != null)
                {
                    tempResponseList.ForEach(t => t.IsSelected = t.Id == usetemp.UseTempId);
                }

                return tempResponseList;
            }

            // No templates gives an empty list, never null.
            return new List<SecondTempResponse>();
        }

        /// <summary>
        /// 启用绩效模板
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        public bool UseTemp(UseTempRequest request)
        {
            // 修改绩效模板关系表绩效模板
            var result = false;
            // The binding is keyed by hospital, department and unit type.
            var useTempHospitalDep = perforAgusetempRepository.GetEntity(t => t.HospitalId == request.HospitalId && t.Department == request.Department && t.UnitType == request.UnitType);
            if (useTempHospitalDep == null)
            {
                // A new binding is only inserted from the request; no existing grid data is
                // touched in this branch.
                useTempHospitalDep = AutoMapper.Mapper.Map<ag_usetemp>(request);
                result = perforAgusetempRepository.Add(useTempHospitalDep);
            }
            else
            {
                // 修改绩效二次配置模板
                useTempHospitalDep.UseTempId = request.TempId;
                // Switching the template of an existing binding rebuilds the stored rows of its
                // open records, but only if this update succeeds.
                result = perforAgusetempRepository.Update(useTempHospitalDep);

                // 变更配置模板并，保存结果
                if (result)
                {
                    // 当前绩效配置模板
                    var headitemlist = GetHeadItems(request.TempId, request.HospitalId, request.Department, request.UnitType);

                    // 待删除的绩效数据
                    List<ag_fixatitem> delRows = new List<ag_fixatitem>();

                    // 待增加的绩效数据
                    List<ag_fixatitem> addRows = new List<ag_fixatitem>();

                    // 医院绩效列表
                    var allotList = perforPerallotRepository.GetEntities(t => t.HospitalId == request.HospitalId);

                    // 状态为已发送的二次绩效
                    var secondList = AutoMapper.Mapper.Map<List<SecondListResponse>>(perforAgsecondallotRepository.GetEntities(t => allotList.Select(a => a.ID).Contains(t.AllotId.Value) && t.Department == request.Department && t.UnitType == request.UnitType && new List<int> { 1, 4 }.Contains(t.Status ?? 1)));
                    // IsArchive follows the same rule as in GetSecondList: 1 only when the
                    // record's allot is archived.
                    secondList?.ForEach(t => t.IsArchive = allotList.FirstOrDefault(a => a.ID == t.AllotId) == null ? 0 : allotList.FirstOrDefault(a => a.ID == t.AllotId).States == (int)AllotStates.Archive ? 1 : 0);
                    // Only non-archived records with Status 1 or 4 (null counts as 1) have their
                    // rows rebuilt.
                    var secondId = secondList?.Where(s => s.IsArchive == 0)?.Select(s => s.Id);

                    // 已修改的绩效数据
                    List<ag_fixatitem> updateRows = null;
                    if (secondId != null && secondId.Count() > 0)
                    {
                        // All stored rows of those records are loaded in one query and handled in
                        // memory.
                        updateRows = perforAgfixatitemRepository.GetEntities(t => secondId.Contains(t.SecondId.Value));

                        foreach (var second in secondList)
                        {
                            // Repeats the earlier filter per record, because secondList also holds
                            // archived records.
                            if (second.IsArchive == 0 && new List<int> { 1, 4 }.Contains(second.Status ?? 1))
                            {
                                // 非存档状态的二次绩效，重新刷新二次绩效
                                foreach (var head in headitemlist)
                                {
                                    // Stored rows that match a new header by name and type are
                                    // collected in delRows. Those are the rows kept: everything
                                    // else loaded is removed below.
                                    var fixats = updateRows != null ? updateRows.Where(t => t.ItemName == head.FiledName && t.Type == head.Type && t.SecondId == second.Id) : null;
                                    if (fixats != null && fixats.Count() > 0)
                                    {
                                        delRows.AddRange(fixats);
                                    }
                                    else
                                    {
                                        // A config header with no stored row gets a new -1 row; a
                                        // missing UserWrite header gets nothing. Only configs for
                                        // this exact department are used here, unlike FillData,
                                        // which also takes configs with no department.
                                        if (head.Type == (int)HeadType.Config)
                                        {
                                            // 绑定系统表规则
                                            var configs = perforCofagainRepository.GetEntities(t => t.AllotID == second.AllotId && t.Department == request.Department) ?? new List<cof_again>();
                                            // The value is chosen by header name. 绩效合计(考核后) gets
                                            // RealGiveFee (null when absent), 发放月份 gets the padded
                                            // year-month text, and any other name gets the
                                            // matching cof_again value.
                                            addRows.Add(new ag_fixatitem
                                            {
                                                ItemName = head.FiledName,
                                                RowNumber = -1,
                                                Type = head.Type,
                                                SourceType = head.SourceType,
                                                Sort = head.Sort,
                                                FactorValue = head.FactorValue,
                                                UnitType = second.UnitType,
                                                AllotId = second.AllotId,
                                                SecondId = second.Id,
                                                ItemValue = head.FiledName == "绩效合计(考核后)" ? second.RealGiveFee.HasValue ? second.RealGiveFee.Value.ToString() : null : head.FiledName == "发放月份" ? $"{second.Year}年{second.Month.ToString().PadLeft(2, '0')}月" : configs.FirstOrDefault(t => t.TypeName == head.FiledName)?.Value.ToString()
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // 删除不存在的绩效数据
                    if (updateRows != null && updateRows.Count > 0)
                    {
                        // Every loaded row not matched to a header is deleted. For example, rows
                        // for an item dropped from the new template go, while rows for 岗位 and 姓名
                        // stay.
                        IEnumerable<ag_fixatitem> repeatList = updateRows.Except(delRows);
                        perforAgfixatitemRepository.RemoveRange(repeatList.ToArray());
                    }

                    // 增加需要新增的绩效数据
                    if (addRows != null && addRows.Count > 0)
                    {
                        // New config rows are inserted only after the deletions.
                        perforAgfixatitemRepository.AddRange(addRows.ToArray());
                    }
                }
            }

            // The result reflects only the binding's insert or update, not the row rebuild.
            return result;
        }

        /// <summary>
        /// 刷新绩效模板，
        /// 数据无变化，更新fixat表的系数和排序/
        /// 有删除的，删除操作。删除同时刷新
        /// 有新增的 ag_fixatitem 按序插入
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        public void RefreshTemp(UseTempRequest request)
        {
            // The binding must exist, because its template id and workload key drive the refresh.
            ag_usetemp usetemp = perforAgusetempRepository.GetEntity(t => t.HospitalId == request.HospitalId && t.Department == request.Department && t.UnitType == request.UnitType);
            if (usetemp == null)
            {
                throw new PerformanceException("参数usetempId 无效");
            }

            // 护理工作量
            List<ag_workload> workItem = perforAgworkloadRepository.GetEntities(t => t.HospitalId == usetemp.HospitalId && t.Department == usetemp.Department && t.UnitType == usetemp.UnitType);

            // 模板表头
            List<ag_tempitem> tempItem = perforAgtempitemRepository.GetEntities(t => t.TempId == usetemp.UseTempId);
            // The target column names are the template item names plus the department's workload
            // item names; null workload gives only the template names.
            var tempHeader = workItem != null ? tempItem.Select(t => t.FiledName).Union(workItem?.Select(t => t.ItemName)) : tempItem.Select(t => t.FiledName);

            // 固化行
            List<ag_fixatitem> fixatList = perforAgfixatitemRepository.GetEntities(t => t.SecondId == request.SecondId);
            // Refreshing needs stored rows, since new cells are created per existing row number.
            if (fixatList == null || fixatList.Count == 0)
            {
                throw new PerformanceException("未录入数据");
            }
            else
            {
                // 更新排序依赖
                fixatList.ForEach(t =>
                {
                    // Sort and FactorValue are refreshed from the workload item with the same
                    // name; cells with no such item keep their values.
                    t.Sort = workItem?.FirstOrDefault(w => w.ItemName == t.ItemName)?.Sort ?? t.Sort;
                    t.FactorValue = workItem?.FirstOrDefault(w => w.ItemName == t.ItemName)?.FactorValue ?? t.FactorValue;
                });

                // 先更新原固化数据的排序字段
                perforAgfixatitemRepository.UpdateRange(fixatList.ToArray());
            }

            // 固化行表头
            var header = fixatList.Select(t => t.ItemName).Distinct();

            // 删除操作
            var delItems = header.Except(tempHeader);
            // Any stored column name missing from the target set is deleted in every row.
            if (delItems != null && delItems.Count() > 0)
            {
                // These rows come from the list already updated above.
                perforAgfixatitemRepository.RemoveRange(fixatList.Where(t => delItems.Contains(t.ItemName)).ToArray());
            }

            // 新增操作
            List<ag_fixatitem> addItems = new List<ag_fixatitem>();
            // For every stored row number, including config row -1, one cell is added per new
            // column name. Rows 1 and 2 plus one new item give two new cells.
            fixatList.Select(t => t.RowNumber).Distinct().ToList().ForEach(t =>
            {
                // Sort comes from the template item, else the workload item. Type defaults to
                // UserWrite and SourceType to Person when the template lacks the name. Ids and
                // unit type are copied from the first stored row.
                addItems.AddRange(tempHeader.Except(header).Select(s => new ag_fixatitem()
                {
                    ItemName = s,
                    RowNumber = t,
                    Sort = tempItem?.FirstOrDefault(w => w.FiledName == s)?.Sort ?? workItem?.FirstOrDefault(w => w.ItemName == s)?.Sort,
                    FactorValue = workItem?.FirstOrDefault(w => w.ItemName == s)?.FactorValue,
                    Type = tempItem?.FirstOrDefault(w => w.FiledName == s)?.Type ?? (int)HeadType.UserWrite,
                    SourceType = tempItem?.FirstOrDefault(w => w.FiledName == s)?.SourceType ?? (int)SourceType.Person,
                    AllotId = fixatList.First().AllotId,
                    SecondId = fixatList.First().SecondId,
                    UnitType = fixatList.First().UnitType
                }));
            });
            // Nothing is inserted when the columns did not change.
            if (addItems != null && addItems.Count() > 0)
            {
                perforAgfixatitemRepository.AddRange(addItems.ToArray());
            }
        }

        /// <summary>
        /// 字段配置列表
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        public List<ag_workload> GetWorkloadList(WorkloadRequest request)
        {
            // Lists the workload items of one hospital, department and unit type; WorkloadAdd and
            // WorkloadUpdate check name clashes within the same scope.
            return perforAgworkloadRepository.GetEntities(t => t.HospitalId == request.HospitalId && t.Department == request.Department && t.UnitType == request.UnitType);
        }

        /// <summary>
        /// 字段配置-增加
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        public bool WorkloadAdd(WorkloadRequest request)
        {
            // Stays false when the insert fails.
            var result = false;

            // 验证工作内容名称的唯一性
            var workList = perforAgworkloadRepository.GetEntities(t => t.HospitalId == request.HospitalId && t.Department == request.Department && t.UnitType == request.UnitType);
            // Item names must be unique within hospital, department and unit type; a repeat is
            // rejected before anything is written.
            if (workList != null && workList.Any(t => t.ItemName == request.ItemName))
            {
                throw new PerformanceException("项目名称重复");
            }

            // 增加项目名称
            var work = new ag_workload()
            {
                HospitalId = request.HospitalId,
                Department = request.Department,
                UnitType = request.UnitType,
                FactorValue = request.FactorValue ?? 1,
                ItemName = request.ItemName,
                Sort = request.Sort ?? 1
            };
            // FactorValue and Sort default to 1 when the request leaves them null.
            result = perforAgworkloadRepository.Add(work);

            // 刷新ItemId
            if (result)
            {
                // ItemId is built from the id generated on insert, so a second save is needed; Id
                // 42 gives "Feild42".
                work.ItemId = $"Feild{work.Id}";
                perforAgworkloadRepository.Update(work);
            }

            return result;
        }

        /// <summary>
        /// 字段配置-编辑
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        public bool WorkloadUpdate(WorkloadRequest request)
        {
            // 验证工作内容名称的唯一性
            var workList = perforAgworkloadRepository.GetEntities(t => t.HospitalId == request.HospitalId && t.Department == request.Department && t.UnitType == request.UnitType);
            // The record being edited is excluded, so keeping its own name is allowed.
            if (workList != null && workList.Any(t => t.Id != request.Id && t.ItemName == request.ItemName))
            {
                throw new PerformanceException("项目名称重复");
            }

            // 修改项目名称
            var work = workList.FirstOrDefault(t => t.Id == request.Id);
            // The record is found only among items matching the request's hospital, department and
            // unit type. Unlike WorkloadAdd, FactorValue and Sort are copied without defaults.
            work.HospitalId = request.HospitalId;
            work.Department = request.Department;
            work.UnitType = request.UnitType;
            work.FactorValue = request.FactorValue;
            work.ItemName = request.ItemName;
            work.Sort = request.Sort;
            // ItemId is rebuilt from the id with the same pattern as on insert.
            work.ItemId = $"Feild{work.Id}";
            return perforAgworkloadRepository.Update(work);
        }

        /// <summary>
        /// 字段配置-删除
        /// </summary>
        /// <param name="id">请求参数</param>
        /// <returns></returns>
        public bool WorkloadDelete(int id)
        {
            // Looks up the item by id and passes the result to Remove.
            ag_workload work = perforAgworkloadRepository.GetEntity(t => t.Id == id);
            return perforAgworkloadRepository.Remove(work);
        }

        /// <summary>
        /// 待审核的二次绩效列表
        /// </summary>
        /// <param name="userId">当前用户ID</param>
        /// <param name="allotId">绩效ID</param>
        /// <returns></returns>
        public List<ag_secondallot> AuditList(int userId, int allotId)
        {
            // 所选择的绩效
            per_allot allot = perforPerallotRepository.GetEntity(t => t.ID == allotId);
            // The allot's Year and Month must match as well as its id, and only records in 待审核 are
            // listed.
            if (allot == null)
            {
                throw new PerformanceException("所选绩效不存在！");
            }

            // 指定年月待审核的绩效列表
            return perforAgsecondallotRepository.GetEntities(t => t.AllotId == allot.ID && t.Year == allot.Year && t.Month == allot.Month && t.Status == (int)AuditStatus.待审核);
        }

        /// <summary>
        /// 提交至审核
        /// </summary>
        /// <param name="second">绩效配置</param>
        /// <param name="submittype">提交方式</param>
        /// <returns></returns>
        public bool AuditSubmit(ag_secondallot second, int submittype)
        {
            // The record's allot supplies the hospital used to find the template binding.
            per_allot allot = perforPerallotRepository.GetEntity(t => t.ID == second.AllotId);
            if (allot == null)
            {
                throw new PerformanceException("二次绩效无效！");
            }

            // Submission needs a template binding for the record's department and unit type.
            ag_usetemp usetemp = perforAgusetempRepository.GetEntity(t => t.HospitalId == allot.HospitalId && t.Department == second.Department && t.UnitType == second.UnitType);
            if (usetemp == null)
            {
                throw new PerformanceException("选择模板不可用，请确定模板及数据是否存在！");
            }

            // Template 6 keeps its data in ag_othersource; every other template keeps it in
            // ag_fixatitem, so each is checked in its own table.
            if (usetemp.UseTempId == 6)
            {
                var other = perforAgothersourceRepository.GetEntities(t => t.SecondId == second.Id);
                if (other == null || !other.Any())
                {
                    throw new PerformanceException("提交时未检测到数据!");
                }
            }
            else
            {
                var bodyitem = perforAgfixatitemRepository.GetEntities(t => t.SecondId == second.Id);
                if (bodyitem == null || !bodyitem.Any())
                {
                    throw new PerformanceException("提交时未检测到数据!");
                }
            }

            second.UseTempId = usetemp.UseTempId;
            second.Status = (int)AuditStatus.待审核;
            // SubmitType tells ConfirmAudit which table to read: 2 for template 6, 1 otherwise.
            second.SubmitType = usetemp.UseTempId == 6 ? 2 : 1;
            // UseTempId is stored on the record alongside its status, submit type, time and
            // remark.
            second.SubmitTime = DateTime.Now;
            second.Remark = "已提交审核，等待审核中";
            return perforAgsecondallotRepository.Update(second);
        }

        /// <summary>
        /// 审核人员操作
        /// 1、确认通过
        /// 2、驳回
        /// </summary>
        /// <param name="userId">当前操作人</param>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        public bool ConfirmAudit(int userId, SecondAuditRequest request)
        {
            ag_secondallot second = perforAgsecondallotRepository.GetEntity(t => t.Id == request.SecondId);
            // Only records in 待审核 can be approved or rejected.
            if (second.Status != (int)AuditStatus.待审核)
            {
                throw new PerformanceException("该绩效未提交至审核，请确认");
            }

            // 操作模式
            if (request.IsPass == 1)
            {
                // 通过
                second.Status = (int)AuditStatus.通过;
            }
            else
            {
                // 驳回
                second.UseTempId = null;
                // Rejection clears UseTempId as well as setting 驳回.
                second.Status = (int)AuditStatus.驳回;
            }

            second.AuditUser = userId;
            second.AuditTime = DateTime.Now;
            // A blank remark is replaced with a default text for the outcome.
            if (!string.IsNullOrEmpty(request.Remark))
            {
                second.Remark = request.Remark;
            }
            else
            {
                second.Remark = request.IsPass == 1 ? "审核通过" : "驳回";
            }

            // 审核结果更新
            var result = perforAgsecondallotRepository.Update(second);

            // 审核通过要保存ag_compute以供后续计算使用
            if (result && request.IsPass == 1)
            {
                // 删除原有的数据
                var oldlist = perforAgcomputeRepository.GetEntities(w => w.SecondId == request.SecondId);
                // An approval replaces any earlier ag_compute rows of this record instead of
                // merging with them.
                if (oldlist != null && oldlist.Any())
                {
                    perforAgcomputeRepository.RemoveRange(oldlist.ToArray());
                }

                List<ag_compute> agComputesList = new List<ag_compute>();
                // Template-based submissions yield one result per person row: 岗位, 姓名 and 实发绩效工资金额
                // are read from that row's cells.
                if (second.SubmitType == 1)
                {
                    // 按模板数据保存
                    var bodyitems = perforAgfixatitemRepository.GetEntities(t => t.SecondId == request.SecondId);
                    if (bodyitems != null && bodyitems.Any())
                    {
                        // Only row numbers above 0 are used, so config row -1 never becomes a
                        // person.
                        var rowItems = bodyitems.Select(t => t.RowNumber).Where(t =>
                        {
                            return t > 0;
                        }).Distinct();
                        if (rowItems != null && rowItems.Any())
                        {
                            foreach (var item in rowItems)
                            {
                                agComputesList.Add(new ag_compute()
                                {
                                    AllotId = second.AllotId,
                                    SecondId = second.Id,
                                    Department = second.Department,
                                    WorkPost = bodyitems.FirstOrDefault(t => t.RowNumber == item && t.ItemName == "岗位")?.ItemValue,
                                    PersonName = bodyitems.FirstOrDefault(t => t.RowNumber == item && t.ItemName == "姓名")?.ItemValue,
                                    RealGiveFee = ConvertHelper.TryDecimal(bodyitems.FirstOrDefault(t => t.RowNumber == item && t.ItemName == "实发绩效工资金额")?.ItemValue, 0)
                                });
                            }
                        }
                    }
                }
                else if (second.SubmitType == 2)
                {
                    // 护理绩效保存的方式
                    var accountlist = this.perforAgothersourceRepository.GetEntities(t => t.SecondId == request.SecondId);
                    if (accountlist != null && accountlist.Any())
                    {
                        // Template 6 submissions yield one result per ag_othersource row, with the
                        // amount taken directly.
                        foreach (var item in accountlist)
                        {
                            agComputesList.Add(new ag_compute()
                            {
                                AllotId = second.AllotId,
                                SecondId = second.Id,
                                Department = item.Department,
                                WorkPost = item.WorkPost,
                                JobNumber = item.WorkNumber,
                                PersonName = item.Name,
                                RealGiveFee = item.Amount
                            });
                        }
                    }
                }

                // Results are saved only after a successful approval.
                perforAgcomputeRepository.AddRange(agComputesList.ToArray());
            }

            return result;
        }

        /// <summary>
        /// 二次绩效配置
        /// </summary>
        /// <param name="secondId">二次配置Id</param>
        /// <returns></returns>
        public ag_secondallot GetSecondallot(int secondId)
        {
            // 获取绩效配置关系
            return perforAgsecondallotRepository.GetEntity(t => t.Id == secondId);
        }

        /// <summary>
        /// 获取所选科室规则表头.
        /// </summary>
        /// <returns>规则表头.</returns>
        public List<HeadItem> GetHeadItems(int tempId, int hospitalId, string department, string unitType)
        {
            // 绑定系统表规则
            List<HeadItem> headitemlist = AutoMapper.Mapper.Map<List<HeadItem>>(perforAgtempitemRepository.GetEntities(t => t.TempId == tempId)) ?? new List<HeadItem>();

            // 获取工作量列表
            List<ag_workload> worklist = perforAgworkloadRepository.GetEntities(t => t.HospitalId == hospitalId && t.Department == department && t.UnitType == unitType);
            // Template items come first, then the department's workload items, which are always
            // typed UserWrite whatever the mapping gives.
            if (worklist != null && worklist.Count > 0)
            {
                // 添加工作量列表
                var workitemlist = AutoMapper.Mapper.Map<List<HeadItem>>(worklist);
                workitemlist.ForEach(t => t.Type = (int)HeadType.UserWrite);
                headitemlist.AddRange(workitemlist);
            }

            // 结果集
            return headitemlist;
        }

        /// <summary>
        /// 获取二次绩效配置详情
        /// </summary>
        /// <param name="headItems">表头集合.</param>
        /// <param name="source">数据来源(0、绩效配置，1、绩效模板).</param>
        /// <param name="configs">绩效分配考核配置.</param>
        /// <returns>查询结果.</returns>
        public List<BodyItem> GetBodyItems(List<HeadItem> headItems, int source, List<cof_again> configs = null, List<ag_fixatitem> fixatitems = null, int? row = null)
        {
            // Builds one cell per header. For the Head source, cells go in row -1 and take values
            // from configs by TypeName. For any other source, row must be given and values come
            // from fixatitems at that row with the same name. Header 姓名 with row 2 takes the
            // ItemValue stored for row 2, name 姓名.
            List<BodyItem> bodyItems = new List<BodyItem>();
            foreach (var item in headItems)
            {
                var bodyitem = new BodyItem()
                {
                    RowNumber = source == (int)RowType.Head ? -1 : row.Value,
                    FiledId = item.FiledId,
                    FiledName = item.FiledName,
                    FactorValue = item.FactorValue,
                    SourceType = item.SourceType,
                    Type = item.Type,
                    Sort = item.Sort
                };
                // No matching config or stored row leaves Value null.
                bodyitem.Value = source != (int)RowType.Head ? fixatitems?.FirstOrDefault(t => t.RowNumber == row && t.ItemName == item.FiledName)?.ItemValue : configs?.FirstOrDefault(t => t.TypeName == item.FiledName)?.Value.ToString();
                bodyItems.Add(bodyitem);
            }

            return bodyItems;
        }

        /// <summary>
        /// 其他收入
        /// </summary>
        /// <param name="secondId">二次绩效配置ID</param>
        /// <returns></returns>
        public List<ag_othersource> OtherList(int secondId)
        {
            List<ag_othersource> othersource = perforAgothersourceRepository.GetEntities(t => t.SecondId == secondId);
            // A null repository result is passed through unchanged.
            if (othersource == null)
            {
                return null;
            }

            // Rows are returned in Id order.
            return othersource.OrderBy(t => t.Id).ToList();
        }

        /// <summary>
        /// 修改绩效公示数据
        /// </summary>
        /// <param name="secondId">二次绩效配置ID</param>
        /// <param name="request">修改数据</param>
        /// <returns></returns>
        public List<ag_othersource> OtherSave(int secondId, List<ag_othersource> request)
        {
            // 修改绩效公示
            List<ag_othersource> othersource = perforAgothersourceRepository.GetEntities(t => t.SecondId == secondId);
            // Items with a non-zero Id update existing rows, and each such Id must belong to this
            // record or First throws. When the record has no rows yet, those items are ignored.
            if (othersource != null && othersource.Any())
            {
                // 修改数据
                foreach (var item in request.Where(t => t.Id != 0))
                {
                    othersource.First(t => t.Id == item.Id).WorkNumber = item.WorkNumber;
                    othersource.First(t => t.Id == item.Id).Name = item.Name;
                    othersource.First(t => t.Id == item.Id).Department = item.Department;
                    othersource.First(t => t.Id == item.Id).WorkPost = item.WorkPost;
                    othersource.First(t => t.Id == item.Id).Amount = item.Amount;
                }

                // All existing rows are saved, including ones the request did not change.
                perforAgothersourceRepository.UpdateRange(othersource.ToArray());

                // 删除当前绩效配置ID关联
                var delIds = othersource.Select(t => t.Id).Except(request.Select(t => t.Id));
                if (delIds != null)
                {
                    // Stored rows whose Id is absent from the request are deleted, so the request
                    // must list every row to keep.
                    perforAgothersourceRepository.RemoveRange(othersource.Where(t => delIds.Contains(t.Id)).ToArray());
                }
            }

            // 增加自管理数据
            var add = request.Where(t => t.Id == 0).ToList();
            // Items with Id 0 are new rows and are attached to this record before insertion.
            if (add != null && add.Any())
            {
                add.ForEach(t => t.SecondId = secondId);
                perforAgothersourceRepository.AddRange(add.ToArray());
            }

            // Rows are queried again so the caller sees what was actually saved.
            return perforAgothersourceRepository.GetEntities(t => t.SecondId == secondId);
        }
    }
}

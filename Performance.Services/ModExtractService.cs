/*
 * Manages each hospital's extraction setup: extraction schemes, modules (templates), the items
 * inside modules, and hospital-wide special entries, all stored through the injected repositories.
 * Module names begin with a dotted version prefix. Module() first seeds a fixed default set for
 * the hospital and then lists them, while AddModule(request) numbers each new income module after
 * the existing ones. AddItems fills an income module once from a SQL query kept in the hospital's
 * dictionary, then sets IsGenerated so later calls skip it. FeeSource pages distinct charge names
 * from the hospital's external SQL Server database, using the first connection config found.
 */
using System.Linq;
using Performance.DtoModels;
using Performance.EntityModels;
using Microsoft.Extensions.Logging;
using Performance.Repository;
using System.Collections.Generic;
using System;
using Performance.Infrastructure;
using System.Text.RegularExpressions;

namespace Performance.Services
{
    /// <summary>
    /// Each public method turns one request into repository calls. When a lookup or a write fails,
    /// it throws a PerformanceException carrying a message for the caller.
    /// </summary>
    public class ModExtractService : IAutoInjection
    {
        private readonly ILogger<ModExtractService> logger;
        /// <summary>
        /// Only the constructor assigns these repositories, and every method of the service reads
        /// or writes through them.
        /// </summary>
        private PerforModextractRepository perforModextractRepository;
        private PerforModitemRepository perforModitemRepository;
        private PerforModmoduleRepository perforModmoduleRepository;
        private PerforModspecialRepository perforModspecialRepository;
        private PerforHospitalconfigRepository perforHospitalconfigRepository;
        private PerforExtractRepository perforExtractRepository;
        private PerforModdicRepository moddicRepository;
        public ModExtractService(ILogger<ModExtractService> logger, PerforModextractRepository perforModextractRepository,
            PerforModitemRepository perforModitemRepository,
            PerforModmoduleRepository perforModmoduleRepository,
            PerforModspecialRepository perforModspecialRepository,
            PerforHospitalconfigRepository perforHospitalconfigRepository,
            PerforExtractRepository perforExtractRepository,
            PerforModdicRepository moddicRepository)
        {
            this.logger = logger;
            this.perforModextractRepository = perforModextractRepository;
            this.perforModitemRepository = perforModitemRepository;
            this.perforModmoduleRepository = perforModmoduleRepository;
            this.perforModspecialRepository = perforModspecialRepository;
            this.perforHospitalconfigRepository = perforHospitalconfigRepository;
            this.perforExtractRepository = perforExtractRepository;
            this.moddicRepository = moddicRepository;
        }

        /// <summary>
        /// Returns enabled schemes of the given execute types, as title/value pairs. The title is
        /// EName, or "EName(Description)" when a description exists, so EName "A" with Description
        /// "x" gives "A(x)". The value is the scheme Id as a string. The final OrderBy on Title
        /// sets the order of the result. An empty executeType list matches nothing and returns an
        /// empty list.
        /// </summary>
        public List<TitleValue> ExtractScheme(int hospitalId, List<int> executeType)
        {
            List<TitleValue> titleValues = new List<TitleValue>();
            // A null HospitalId marks a scheme shared by every hospital, so shared schemes are
            // offered next to the hospital's own.
            var extracts = perforModextractRepository.GetEntities(t =>
            (t.HospitalId == hospitalId || t.HospitalId == null)
                && executeType.Contains(t.ExecuteType.Value)
                && t.IsEnable == (int)Is.Yes);
            if (extracts != null && extracts.Any())
            {
                titleValues = extracts.OrderBy(t => t.EName).Select(t =>
                {
                    TitleValue value = new TitleValue();
                    value.Title = string.IsNullOrEmpty(t.Description) ? t.EName : t.EName + "(" + t.Description + ")";
                    value.Value = t.Id.ToString();
                    return value;
                }).OrderBy(t => t.Title).ToList();
            }
            return titleValues;
        }

        /// <summary>
        /// Offers the five listed SheetType values as fee types, with the enum description as Title
        /// and the numeric value as Value. They come out in the order EnumHelper.GetItems yields
        /// them, not the order of the filter list.
        /// </summary>
        public List<TitleValue> FeeType()
        {
            List<TitleValue> titleValues = new List<TitleValue>();
            var sheetList = EnumHelper.GetItems<SheetType>().Where(t => new List<int>()
            {
                (int)SheetType.门诊收入,
                (int)SheetType.全成本支出至酬金测算表,
                (int)SheetType.成本支出统计表,
                (int)SheetType.医护工作量绩效衡算表,
                (int)SheetType.特殊核算单元,
            }.Contains(t.Value));
            if (sheetList != null && sheetList.Any())
            {
                titleValues = sheetList.Select(t =>
                {
                    TitleValue value = new TitleValue();
                    value.Title = t.Description;
                    value.Value = t.Value.ToString();
                    return value;
                }).ToList();
            }
            return titleValues;
        }



        /// <summary>
        /// Creates an editable income module. The request's SheetType must be SheetType.门诊收入, and
        /// its name must contain one of the two income markers. The stored name gets a version
        /// prefix based on the hospital's existing "1." modules, as computed below.
        /// </summary>
        public mod_module AddModule(ModModuleRequest request)
        {
            if (request.SheetType != (int)SheetType.门诊收入)
            {
                throw new PerformanceException("模块类型错误，只支持收入模板配置");
            }
            if (request.ModuleName.IndexOf("开单收入") == -1 && request.ModuleName.IndexOf("执行收入") == -1)
            {
                throw new PerformanceException("模块名称规则错误");
            }
            // Stored names have their digits, dots and spaces removed before comparison, so "1.1.1
            // 门诊开单收入" counts as a duplicate of a request named "门诊开单收入".
            if (perforModmoduleRepository.GetEntities(t => t.HospitalId == request.HospitalId && t.SheetType == (int)SheetType.门诊收入).Any(t => Regex.Replace(t.ModuleName, "\\d", "").Replace(".", "").Replace(" ", "") == request.ModuleName))
            {
                throw new PerformanceException("绩效模板已存在！");
            }
            string moduleName = "";
            // The numbering pool is every module of this hospital whose name contains "1.". The
            // family is the requested name with its marker removed, so "住院执行收入" gives "住院".
            var entities = perforModmoduleRepository.GetEntities(t => t.HospitalId == request.HospitalId && t.ModuleName.IndexOf("1.") != -1);
            var name = request.ModuleName.Replace("开单收入", "").Replace("执行收入", "");
            // These are existing modules whose names contain the family text, for example every
            // "门诊" module when the family is "门诊".
            var typeModules = entities.Where(t => t.ModuleName.Contains(name));
            if (typeModules != null && typeModules.Any())
            {
                // Version numbers continue within the same family. For example, with "1.1.2
                // 门诊执行收入" on file and a request for "门诊开单收入", the family is "门诊", the parts are
                // [1,1,2] and the new name is "1.1.3 门诊开单收入". Names are ordered by their version
                // numbers, so 1.1.10 comes after 1.1.9.
                var nums = System.Array.ConvertAll(typeModules.OrderByDescending(t => System.Version.TryParse(t.ModuleName.Split(' ')[0], out var version) ? version : null).First().ModuleName.Split(' ')[0].Split(new string[] { "." }, System.StringSplitOptions.RemoveEmptyEntries), t => ConvertHelper.TryInt(t, 0));
                nums[2]++;
                moduleName = string.Join(".", nums) + " " + request.ModuleName;
            }
            else
            {
                // When the family has no module yet, the highest-versioned module in the pool
                // supplies the numbers. Its middle part is incremented and the last part restarts
                // at 1. For example, with "1.2.2 住院执行收入" highest and a request for "急诊开单收入",
                // [1,2,2] becomes "1.3.1 急诊开单收入".
                var nums = System.Array.ConvertAll(entities.OrderByDescending(t => System.Version.TryParse(t.ModuleName.Split(' ')[0], out var version) ? version : null).First().ModuleName.Split(' ')[0].Split(new string[] { "." }, System.StringSplitOptions.RemoveEmptyEntries), t => ConvertHelper.TryInt(t, 0));
                nums[1]++;
                moduleName = $"{nums[0]}.{nums[1]}.1 " + request.ModuleName;
            }
            // User-added modules are editable (ReadOnly No) and start with IsGenerated No, so
            // AddItems can fill them once.
            var entity = new mod_module
            {
                ModuleName = moduleName,
                HospitalId = request.HospitalId,
                Description = request.Description,
                SheetType = request.SheetType,
                ExtractId = request.ExtractId,
                ReadOnly = (int)Is.No,
                IsGenerated = (int)Is.No
            };
            if (!perforModmoduleRepository.Add(entity))
            {
                throw new PerformanceException("添加失败！");
            }
            return entity;
        }

        /// <summary>
        /// Seeds the hospital's default modules and then returns all of its modules. They are
        /// sorted by name as plain strings, so "1.1.10" comes before "1.1.2".
        /// </summary>
        public List<mod_module> Module(int hospitalId)
        {
            AddModule(hospitalId);
            return perforModmoduleRepository.GetEntities(t => t.HospitalId == hospitalId).OrderBy(t => t.ModuleName).ToList();
        }

        /// <summary>
        /// Adds any of the eight default modules whose exact name the hospital lacks. Repeated
        /// calls therefore add nothing once all eight exist.
        /// </summary>
        private void AddModule(int hospitalId)
        {
            mod_module[] modules = new mod_module[]
            {
                new mod_module{  ModuleName ="1.0.1 额外收入", SheetType= (int)SheetType.全成本支出至酬金测算表},
                new mod_module{  ModuleName ="1.1.1 门诊开单收入", SheetType = (int)SheetType.门诊收入},
                new mod_module{  ModuleName ="1.1.2 门诊执行收入", SheetType = (int)SheetType.门诊收入},
                new mod_module{  ModuleName ="1.2.1 住院开单收入", SheetType = (int)SheetType.门诊收入},
                new mod_module{  ModuleName ="1.2.2 住院执行收入", SheetType = (int)SheetType.门诊收入},
                new mod_module{  ModuleName ="2.1 成本支出统计表", SheetType = (int)SheetType.成本支出统计表},
                new mod_module{  ModuleName ="3.1 医生组工作量绩效测算表", SheetType = (int)SheetType.医护工作量绩效衡算表},
                new mod_module{  ModuleName ="3.2 护理组工作量绩效测算表", SheetType = (int)SheetType.医护工作量绩效衡算表},
            };
            var data = perforModmoduleRepository.GetEntities(t => t.HospitalId == hospitalId);
            // Matching uses the exact full name, so a default module that has been renamed counts
            // as missing and is added again. A null result from the repository means every default
            // is added.
            var cmms = (data != null ? modules.Where(t => !data.Select(p => p.ModuleName).ToArray().Contains(t.ModuleName)) : modules);
            if (cmms != null && cmms.Any())
            {
                List<mod_module> modList = new List<mod_module>();
                foreach (var item in cmms)
                {
                    // Seeded defaults are ReadOnly Yes, have no extraction scheme and are not yet
                    // generated.
                    var cmm = new mod_module
                    {
                        HospitalId = hospitalId,
                        ModuleName = item.ModuleName,
                        SheetType = item.SheetType.Value,
                        ReadOnly = (int)Is.Yes,
                        ExtractId = null,
                        IsGenerated = (int)Is.No
                    };
                    modList.Add(cmm);
                }
                if (modList.Any())
                {
                    perforModmoduleRepository.AddRange(modList.ToArray());
                }
            }
        }

        /// <summary>
        /// Updates a module in place. Another module of the same hospital with exactly the
        /// requested name blocks the edit. Unlike AddModule, this comparison keeps digits and
        /// spaces, so "1.1.1 A" and "1.1.2 A" do not clash.
        /// </summary>
        public mod_module EditModule(ModModuleRequest request)
        {
            var entity = perforModmoduleRepository.GetEntity(t => t.Id == request.ModuleId);
            if (entity == null)
            {
                throw new PerformanceException("该绩效抽取方案不存在！");
            }
            var entities = perforModmoduleRepository.GetEntities(t => t.Id != entity.Id && t.HospitalId == entity.HospitalId && t.ModuleName == request.ModuleName);
            if (entities != null && entities.Any())
            {
                throw new PerformanceException("绩效模板已存在！");
            }
            // A null name keeps the current one. SheetType, Description, ExtractId and ConfigId
            // are always overwritten, even with empty request values.
            entity.ModuleName = request.ModuleName ?? entity.ModuleName;
            entity.SheetType = request.SheetType;
            entity.Description = request.Description;
            entity.ExtractId = request.ExtractId;
            entity.ConfigId = request.ConfigId;
            if (!perforModmoduleRepository.Update(entity))
            {
                throw new PerformanceException("修改失败！");
            }
            return entity;
        }

        /// <summary>
        /// Deletes a module and then its dependent rows. If removing the module fails, the method
        /// throws before any items or specials are touched.
        /// </summary>
        public void DelModule(int moduleId)
        {
            var entity = perforModmoduleRepository.GetEntity(t => t.Id == moduleId);
            if (entity == null)
            {
                throw new PerformanceException("该绩效抽取方案不存在！");
            }
            if (!perforModmoduleRepository.Remove(entity))
            {
                throw new PerformanceException("删除失败！");
            }
            // Most modules own items through ModuleId, and those items are removed with the
            // module.
            if (entity.SheetType != (int)SheetType.特殊核算单元)
            {
                var items = this.perforModitemRepository.GetEntities(t => t.ModuleId == moduleId);
                if (items != null && items.Any())
                {
                    this.perforModitemRepository.RemoveRange(items.ToArray());
                }
            }
            else
            {
                // Special entries are keyed by hospital, not by module, so deleting a special-unit
                // module clears every special entry of that hospital.
                var specials = perforModspecialRepository.GetEntities(t => t.HospitalId == entity.HospitalId);
                if (specials != null && specials.Any())
                {
                    this.perforModspecialRepository.RemoveRange(specials.ToArray());
                }
            }
        }

        /// <summary>
        /// Returns the module's items ordered by Id. If the repository returns null, this method
        /// returns null rather than an empty list.
        /// </summary>
        public List<mod_item> Items(int moduleId)
        {
            var items = this.perforModitemRepository.GetEntities(t => t.ModuleId == moduleId);
            if (items == null)
            {
                return null;
            }
            return items.OrderBy(t => t.Id).ToList();
        }

        /// <summary>
        /// Attaches every posted item to the module and marks it editable. The request's own
        /// objects are changed and returned, not copies.
        /// </summary>
        public List<mod_item> AddItem(ItemListRequest request)
        {
            var entity = this.perforModmoduleRepository.GetEntity(t => t.Id == request.ModuleId);
            if (entity == null)
            {
                throw new PerformanceException("选择的绩效抽取方案不存在！");
            }
            var items = request.Items;
            items.ForEach(t =>
            {
                t.ModuleId = entity.Id;
                t.ReadOnly = (int)Is.No;
            });
            if (!this.perforModitemRepository.AddRange(items.ToArray()))
            {
                throw new PerformanceException("添加失败！");
            }
            return items;
        }

        /// <summary>
        /// Copies only the editable fields onto the stored item. ModuleId and ReadOnly keep their
        /// stored values. Null values in the request overwrite the stored ones.
        /// </summary>
        public mod_item EditItem(mod_item entity)
        {
            var item = perforModitemRepository.GetEntity(t => t.Id == entity.Id);
            if (item == null)
            {
                throw new PerformanceException("选择修改的项不存在！");
            }
            item.ItemName = entity.ItemName;
            item.FactorValue1 = entity.FactorValue1;
            item.FactorValue2 = entity.FactorValue2;
            item.FactorValue3 = entity.FactorValue3;
            item.ExtractId = entity.ExtractId;
            item.SelectionRange = entity.SelectionRange;
            item.ConfigId = entity.ConfigId;
            if (!this.perforModitemRepository.Update(item))
            {
                throw new PerformanceException("修改失败！");
            }
            return item;
        }

        /// <summary>
        /// Removes a single item by Id and throws when no item has that Id.
        /// </summary>
        public void DelItem(int itemId)
        {
            var entity = perforModitemRepository.GetEntity(t => t.Id == itemId);
            if (entity == null)
            {
                throw new PerformanceException("Item项不存在！");
            }
            this.perforModitemRepository.Remove(entity);
        }

        /// <summary>
        /// Returns the hospital's special entries exactly as the repository returns them.
        /// </summary>
        public List<mod_special> Special(int hospitalId)
        {
            return this.perforModspecialRepository.GetEntities(t => t.HospitalId == hospitalId);
        }

        /// <summary>
        /// Stamps every posted special entry with the request's hospital before saving. The
        /// request's objects are changed and returned.
        /// </summary>
        public List<mod_special> AddSpecial(SpecialListRequest request)
        {
            var specials = request.Items;
            specials.ForEach(t =>
            {
                t.HospitalId = request.HospitalId;
            });
            if (!this.perforModspecialRepository.AddRange(specials.ToArray()))
            {
                throw new PerformanceException("添加失败！");
            }
            return specials;
        }

        /// <summary>
        /// A null Department keeps the stored one. Target, both factors, ExtractId and ConfigId are
        /// taken from the request as given.
        /// </summary>
        public mod_special EditSpecial(mod_special entity)
        {
            var specialItem = this.perforModspecialRepository.GetEntity(t => t.Id == entity.Id);
            if (specialItem == null)
            {
                throw new PerformanceException("选择修改的数据不存在！");
            }
            specialItem.Department = entity.Department ?? specialItem.Department;
            specialItem.Target = entity.Target;
            specialItem.TargetFactor = entity.TargetFactor;
            specialItem.AdjustFactor = entity.AdjustFactor;
            specialItem.ExtractId = entity.ExtractId;
            specialItem.ConfigId = entity.ConfigId;
            if (!this.perforModspecialRepository.Update(specialItem))
            {
                throw new PerformanceException("修改失败！");
            }
            return specialItem;
        }

        public void DelSpecial(int specialId)
        {
            var entity = this.perforModspecialRepository.GetEntity(t => t.Id == specialId);
            if (entity == null)
            {
                throw new PerformanceException("需要删除的项不存在！");
            }
            this.perforModspecialRepository.Remove(entity);
        }

        /// <summary>
        /// Returns one page of fee names from the hospital's external database. Only the first
        /// hospital config is used. With no config, or with an empty page, the method returns an
        /// empty ModFeeResponse.
        /// </summary>
        public ModFeeResponse FeeSource(ModModuleRequest request)
        {
            var configs = perforHospitalconfigRepository.GetEntities(t => t.HospitalId == request.HospitalId);
            if (configs != null && configs.Any())
            {
                var config = configs.First();
                var connection = ConnectionBuilder.Create(DatabaseType.SqlServer, config.DbSource, config.DbName, config.DbUser, config.DbPassword);
                int pageSaze = 500;
                int pageIndex = 0;
                // PageNum 0 is treated as page 1. A PageSize outside 500–10000 falls back to 500.
                if (request.PageNum != 0)
                {
                    pageIndex = request.PageNum - 1;
                }
                if (request.PageSize >= 500 && request.PageSize <= 10000)
                {
                    pageSaze = request.PageSize;
                }
                // dic_fee is reduced to one row per non-empty charge_name, keeping the smallest
                // code for each. Rows are numbered by charge_name and the query skips pageIndex ×
                // pageSize of them. For example, PageNum 3 with PageSize 1000 gives pageIndex 2
                // and returns rows 2001–3000.
                string sql = $"select top {pageSaze} t1.* from (select row_number() over(order by charge_name) as rownumber,* from (select min(code) code,charge_name from dic_fee where charge_name is not null and charge_name != '' group by charge_name)t )t1 where rownumber> {pageIndex} * {pageSaze};";
                var res = perforExtractRepository.ExecuteScript(connection, sql, null);
                if (res != null && res.Any())
                {
                    List<TitleValue> titleValues = new List<TitleValue>();
                    // Each result entry is one cell carrying RowNumber, ColumnName and Value.
                    // Cells are regrouped per row into a name/code pair, with the column names
                    // matched case-insensitively.
                    foreach (var rowNumber in res.Select(t => t.RowNumber).Distinct())
                    {
                        TitleValue titleValue = new TitleValue();
                        titleValue.Title = res.First(t => t.RowNumber == rowNumber && t.ColumnName.ToLower() == "charge_name").Value.ToString();
                        titleValue.Value = res.First(t => t.RowNumber == rowNumber && t.ColumnName.ToLower() == "code").Value.ToString();
                        titleValues.Add(titleValue);
                    }
                    // Total counts every distinct charge name, not just the current page, so the
                    // caller can work out how many pages exist.
                    sql = "select count(*) num from (select min(code) code,charge_name from dic_fee where charge_name is not null and charge_name != '' group by charge_name)t ;";
                    connection = ConnectionBuilder.Create(DatabaseType.SqlServer, config.DbSource, config.DbName, config.DbUser, config.DbPassword);
                    res = perforExtractRepository.ExecuteScript(connection, sql, null);
                    return new ModFeeResponse()
                    {
                        Total = (int)res.FirstOrDefault().Value,
                        PageNum = pageIndex + 1,
                        PageSize = pageSaze,
                        Data = titleValues
                    };
                }
            }
            return new ModFeeResponse();
        }

        /// <summary>
        /// Fills an income module with default items the first time it is called. For any other
        /// sheet type, or a module that is already generated, the method does nothing.
        /// </summary>
        public void AddItems(int moduleId)
        {
            var module = this.perforModmoduleRepository.GetEntity(t => t.Id == moduleId);
            if (module == null)
            {
                throw new PerformanceException("绩效模板不存在，请重新选择！");
            }
            if ((int)SheetType.门诊收入 == module.SheetType && (int)Is.No == module.IsGenerated)
            {
                // The query text comes from the hospital's dictionary entry whose Type is
                // "itemsql", ignoring case and surrounding spaces. That entry's ConfigId picks
                // which connection config to use.
                var sqlconfig = moddicRepository.GetEntity(w => w.HospitalId == module.HospitalId && w.Type.Trim().ToLower() == "itemsql");
                if (sqlconfig == null)
                {
                    logger.LogInformation("{0} 医院配置信息未设置", "添加默认收费项");
                    throw new PerformanceException("医院配置信息未设置");
                }
                var hospitalConfig = this.perforHospitalconfigRepository.GetEntity(t => t.HospitalId == module.HospitalId && t.Id == sqlconfig.ConfigId);
                if (hospitalConfig == null)
                {
                    logger.LogInformation("{0} 医院配置信息未设置", "添加默认收费项");
                    throw new PerformanceException("医院配置信息未设置");
                }
                logger.LogInformation("创建数据库连接");
                // This query runs against MySQL, while FeeSource connects with SQL Server.
                var connection = ConnectionBuilder.Create(DatabaseType.MySql, hospitalConfig.DbSource, hospitalConfig.DbName, hospitalConfig.DbUser, hospitalConfig.DbPassword);
                string sql = sqlconfig.Content;
                logger.LogInformation("执行sql：" + sql);
                var extrv = this.perforExtractRepository.ExecuteScript(connection, sql, null);
                logger.LogInformation($"获取数据{(extrv != null ? extrv.Count : 0)}条");
                if (extrv != null && extrv.Any())
                {
                    // Every returned cell becomes its own item, named by the cell's value. All
                    // three factors start at zero, the item is read-only, and it is linked to the
                    // module's extraction scheme.
                    var items = extrv.Select(t => new mod_item
                    {
                        ItemName = t.Value.ToString(),
                        FactorValue1 = 0.00M,
                        FactorValue2 = 0.00M,
                        FactorValue3 = 0.00M,
                        ModuleId = module.Id,
                        ExtractId = module.ExtractId,
                        ReadOnly = (int)Is.Yes
                    });
                    logger.LogInformation($"添加默认收费项 受影响行数{items.Count()}");
                    this.perforModitemRepository.AddRange(items.ToArray());
                    // IsGenerated is set only when the query returns rows, so an empty result
                    // leaves the module open for another attempt.
                    module.IsGenerated = (int)Is.Yes;
                    this.perforModmoduleRepository.Update(module);
                }
            }
        }

        /// <summary>
        /// Lists the PerforType enum entries, using the description as both Title and Value.
        /// </summary>
        public List<TitleValue> PerforType()
        {
            return EnumHelper.GetItems<PerforType>().Select(t =>
            {
                TitleValue titleValue = new TitleValue();
                titleValue.Title = t.Description;
                titleValue.Value = t.Description;
                return titleValue;
            }).ToList();
        }

        /// <summary>
        /// Returns every connection config stored for the hospital.
        /// </summary>
        public List<sys_hospitalconfig> GetHospitalconfigs(int hospitalId)
        {
            return this.perforHospitalconfigRepository.GetEntities(t => t.HospitalId == hospitalId);
        }
    }
}

/*
 * Builds a performance-data Excel workbook for one hospital's allot by running configured SQL
 * scripts against the databases described in the hospital's config rows and writing the results
 * into typed sheets. ExtractData loads the allot and the hospital's modules, items, specials and
 * scripts, then calls TemplateExecute when no earlier audited or file-generated allot is found, or
 * AlllotExecute when one is. TemplateExecute starts from a fresh copy of the bundled template.
 * AlllotExecute starts from a copy of a previous file, which it clears and then appends to. Each
 * execute adds missing income sheets and sends each sheet to a Write method by sheet type; that
 * method writes headers and factors, runs QueryDatabase once per item and fills rows through
 * WriteSheetData or WriteWorkData. The open workbook, the shared data style and the current allot
 * live in instance fields, so ExtractData has to set Allot first, and its finally block closes the
 * workbook and clears the allot's extracting flag.
 */
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Performance.Services
{
    /// <summary>
    /// Holds per-run state in instance fields (workbook, style, Allot), so each extraction
    /// overwrites what the previous one left there and one instance serves one extraction at a
    /// time.
    /// </summary>
    public class DFExtractService : IAutoInjection
    {
        private readonly Microsoft.Extensions.Logging.ILogger<ExtractService> logger;
        private readonly IHostingEnvironment environment;
        private readonly IEmailService emailService;
        private readonly PerSheetService perSheetService;
        private readonly PerforHospitalRepository perforHospitalRepository;
        private readonly PerforHospitalconfigRepository perforHospitalconfigRepository;
        private readonly PerforModmoduleRepository perforModmoduleRepository;
        private readonly PerforModextractRepository perforModextractRepository;
        private readonly PerforModitemRepository perforModitemRepository;
        private readonly PerforModspecialRepository perforModspecialRepository;
        private readonly PerforPerallotRepository perforPerallotRepository;
        private readonly PerforPersheetRepository perforPersheetRepository;
        private readonly PerforImemployeeRepository perforImemployeeRepository;
        private readonly PerforImaccountbasicRepository perforImaccountbasicRepository;
        private readonly PerforImspecialunitRepository perforImspecialunitRepository;
        private readonly PerforImdataRepository perforImdataRepository;
        private readonly PerforRepimportconfigRepository repimportconfigRepository;
        private readonly LogManageService logManageService;
        /// <summary>
        /// The workbook currently being filled, set by TemplateExecute or AlllotExecute, used by
        /// every Write method to create styles, and closed in ExtractData's finally block.
        /// </summary>
        private IWorkbook workbook;
        /// <summary>
        /// Shared data-cell style created once per workbook right after it is opened; cells that
        /// receive extracted values are given this one instance instead of a new style each.
        /// </summary>
        private ICellStyle style;
        /// <summary>
        /// The allot being extracted, set at the start of ExtractData; every log call and every
        /// QueryDatabase call in the Write methods reads it, so those methods only work after
        /// ExtractData has assigned it.
        /// </summary>
        private per_allot Allot;
        public DFExtractService(Microsoft.Extensions.Logging.ILogger<ExtractService> logger, IHostingEnvironment environment,
            IEmailService emailService, PerSheetService perSheetService, PerforHospitalRepository perforHospitalRepository,
            PerforHospitalconfigRepository perforHospitalconfigRepository, PerforModmoduleRepository perforModmoduleRepository,
            PerforModextractRepository perforModextractRepository, PerforModitemRepository perforModitemRepository,
            PerforModspecialRepository perforModspecialRepository, PerforPerallotRepository perforPerallotRepository,
            PerforPersheetRepository perforPersheetRepository, PerforImemployeeRepository perforImemployeeRepository,
            PerforImaccountbasicRepository perforImaccountbasicRepository, PerforImspecialunitRepository perforImspecialunitRepository,
            PerforImdataRepository perforImdataRepository, PerforRepimportconfigRepository repimportconfigRepository,
            LogManageService logManageService)
        {
            this.logger = logger;
            this.environment = environment;
            this.emailService = emailService;
            this.perSheetService = perSheetService;
            this.perforHospitalRepository = perforHospitalRepository;
            this.perforHospitalconfigRepository = perforHospitalconfigRepository;
            this.perforModmoduleRepository = perforModmoduleRepository;
            this.perforModextractRepository = perforModextractRepository;
            this.perforModitemRepository = perforModitemRepository;
            this.perforModspecialRepository = perforModspecialRepository;
            this.perforPerallotRepository = perforPerallotRepository;
            this.perforPersheetRepository = perforPersheetRepository;
            this.perforImemployeeRepository = perforImemployeeRepository;
            this.perforImaccountbasicRepository = perforImaccountbasicRepository;
            this.perforImspecialunitRepository = perforImspecialunitRepository;
            this.perforImdataRepository = perforImdataRepository;
            this.repimportconfigRepository = repimportconfigRepository;
            this.logManageService = logManageService;
        }
        /// <summary>
        /// 提取数据
        /// </summary>
        public string ExtractData(int allotId, string email, int hospitalId, string filePath = null)
        {
            // Loaded before the try block, so the finally block still runs its cleanup only for
            // what was set inside the try.
            var hospital = this.perforHospitalRepository.GetEntity(t => t.ID == hospitalId);
            try
            {
                // An unknown allot id throws here; Allot then stays as the previous run left it,
                // which matters to the finally block.
                Allot = perforPerallotRepository.GetEntity(t => t.ID == allotId) ?? throw new PerformanceException("");
                var configs = perforHospitalconfigRepository.GetEntities(t => t.HospitalId == hospitalId);
                // Picks the hospital's newest allot in state 已审核 or 文件生成, ordered by Year then
                // Month, both descending. Its presence decides between template mode and inherit
                // mode below.
                var lastAllot = perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId
                && new int[] { (int)PerAllotStates.已审核, (int)PerAllotStates.文件生成 }.Contains(t.States))?.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).First();

                // Gathers every extract-script id that modules, their items and specials point at;
                // a null ExtractId becomes 0 through GetValueOrDefault. Only those scripts are
                // loaded in one query.
                List<int> extractIds = new List<int>();
                var modules = perforModmoduleRepository.GetEntities(t => t.HospitalId == hospitalId);
                List<mod_item> items = new List<mod_item>();
                if (modules != null && modules.Any())
                {
                    // Items are taken only for this hospital's modules: their ModuleId has to be
                    // one of the module ids just loaded.
                    extractIds.AddRange(modules.Select(t => t.ExtractId.GetValueOrDefault()));
                    items = perforModitemRepository.GetEntities(t => t.ModuleId.HasValue
                    && modules.Select(m => m.Id).Contains(t.ModuleId.Value));
                    extractIds.AddRange(items?.Select(t => t.ExtractId.GetValueOrDefault()) ?? new List<int>());
                }
                var specials = perforModspecialRepository.GetEntities(t => t.HospitalId == hospitalId);
                if (specials != null && specials.Any())
                {
                    extractIds.AddRange(specials.Select(t => t.ExtractId.GetValueOrDefault()));
                }
                // Duplicates are removed because the same script can be referenced by a module,
                // several items and specials at once.
                extractIds = extractIds.Distinct().ToList();
                var extracts = perforModextractRepository.GetEntities(t => extractIds.Contains(t.Id));
                // With no earlier allot there is no previous file or accounting units to reuse, so
                // the blank template is filled. Otherwise filePath, the previous allot's file, is
                // cleared and extended.
                if (lastAllot == null)
                {
                    return TemplateExecute(email, hospital, configs, modules, items, specials, extracts);
                }
                else
                {
                    return AlllotExecute(email, hospital, configs, modules, items, specials, extracts, lastAllot, filePath);
                }
            }
            catch (Exception ex)
            {
                logManageService.WriteMsg("提取数据异常", "数据写入出现异常", (int)LogType.出错日志, allotId, "ReceiveMessage", false);
                logger.LogError("提取绩效数据异常 数据写入出现异常" + ex.ToString());
                throw ex;
            }
            finally
            {
                // The extracting flag is reset and saved whatever the outcome, so a failed run
                // does not leave the allot marked as busy. GC.Collect follows the workbook close
                // because NPOI workbooks can hold large in-memory structures.
                if (Allot != null)
                {
                    Allot.IsExtracting = default;
                    perforPerallotRepository.Update(Allot);
                }
                if (workbook != null) { workbook.Close(); }
                GC.Collect();
            }
        }
        /// <summary>
        /// 模板执行
        /// </summary>
        public string TemplateExecute(string email, sys_hospital hospital, List<sys_hospitalconfig> configs,
            List<mod_module> modules, List<mod_item> items, List<mod_special> specials, List<mod_extract> extracts)
        {
            // The bundled template sits under the application base directory in Template; it is
            // copied, never written to directly.
            string templatePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Template", "东方医院绩效模板.xlsx");
            // The workbook is opened from the timestamped copy (OriginalPath) and written to
            // FilePath, leaving the bundled template untouched.
            var copyPaths = CopyOriginalFile(hospital.ID, templatePath);
            var originalPath = copyPaths.OriginalPath;
            var filePath = copyPaths.FilePath;
            workbook = new XSSFWorkbook(originalPath);
            // Extra income sheets have to exist before the sheet loop, so that the loop visits
            // them and WriteIncome can match them to their modules by name.
            CreateNotExistSheet(modules, workbook);
            style = CellStyle.CreateCellStyle(workbook, StyleType.数据, CellFormat.默认);
            // Stays empty in template mode, so the accounting-unit columns of new rows are written
            // as empty strings.
            List<AccountUnitEntity> unitList = new List<AccountUnitEntity>();
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                ISheet sheet = workbook.GetSheetAt(i);
                var sheetType = perSheetService.GetSheetType(sheet.SheetName); //获取sheet类型
                // Sheets of type 生成文件 are skipped; other types without a case in the switch fall
                // through and are left as they are.
                if (sheetType == SheetType.生成文件)
                {
                    continue;
                }
                var sheetRead = PerSheetDataFactory.GetDataRead(sheetType, false);
                switch (sheetType)
                {
                    case SheetType.其他收入:
                        {
                            WriteOtherIncome(sheet, sheetRead, unitList, configs, modules, items, extracts);//提取并写入
                            break;
                        }
                    case SheetType.标准收入:
                        {
                            WriteIncome(sheet, sheetRead, unitList, configs, modules, items, extracts);
                            break;
                        }
                    case SheetType.支出项目:
                        {
                            WriteExpend(sheet, sheetRead, unitList, configs, modules, items, extracts);
                            break;
                        }
                    case SheetType.工作量项目:
                        {
                            WriteWorkload(sheet, sheetRead, unitList, configs, modules, items, extracts);
                            break;
                        }
                    case SheetType.特殊核算单元:
                        {
                            WriteSpecialUnit(sheet, sheetRead, configs, specials, extracts);
                            break;
                        }
                }
            }
            // Written only after every sheet has been filled. OpenOrCreate is enough here because
            // the file name carries a millisecond timestamp.
            using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
            {
                workbook.Write(fs);
            }
            logManageService.WriteMsg("提取绩效数据", hospital.HosName + "HIS数据提取成功,文件路径：" + filePath + "。", (int)LogType.操作日志, Allot.ID, "ReceiveMessage", false);
            logger.LogInformation("提取绩效数据 " + hospital.HosName + "HIS数据提取成功,文件路径：" + filePath + "。");
            // Import scripts run after the file is saved and logged, and before the email, so an
            // import failure that escapes ImportData stops the email from being sent.
            ImportData(Allot, configs);
            SendEmail(email, filePath, hospital.HosName + "HIS数据提取成功", hospital.HosName + "在" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "成功提取。");
            return filePath;
        }
        /// <summary>
        /// 继承绩效执行
        /// </summary>
        public string AlllotExecute(string email, sys_hospital hospital, List<sys_hospitalconfig> configs,
            List<mod_module> modules, List<mod_item> items, List<mod_special> specials, List<mod_extract> extracts, per_allot lastAllot, string path)
        {
            // Inherit mode needs the previous allot's file; an empty path throws before any file
            // is touched.
            if (String.IsNullOrEmpty(path))
            {
                throw new PerformanceException("历史绩效文件不存在!");
            }
            // The previous file is copied first, so clearing and rewriting happen only on the
            // copy.
            var copyPaths = CopyOriginalFile(hospital.ID, path);
            var originalPath = copyPaths.OriginalPath;
            var filePath = copyPaths.FilePath;
            workbook = new XSSFWorkbook(originalPath);
            CreateNotExistSheet(modules, workbook);
            style = CellStyle.CreateCellStyle(workbook, StyleType.数据, CellFormat.默认);
            List<AccountUnitEntity> unitList = new List<AccountUnitEntity>();
            // Accounting units recorded for the previous allot are reused, so new department rows
            // get the same unit names as before. lastAllot is never null on the path from
            // ExtractData.
            if (lastAllot != null)
            {
                unitList = perforImdataRepository.GetAccountUnit(lastAllot.ID).ToList();
            }
            // Unlike TemplateExecute, no sheet type is skipped here; types without a case in the
            // switch pass through unchanged.
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                ISheet sheet = workbook.GetSheetAt(i);
                var sheetType = perSheetService.GetSheetType(sheet.SheetName); //获取sheet类型
                var sheetRead = PerSheetDataFactory.GetDataRead(sheetType, false);
                switch (sheetType)
                {
                    case SheetType.其他收入:
                        {
                            // Each sheet type is cleared from its own data origin (row, column)
                            // before it is filled: income-like sheets from row 5 column 4,
                            // workload from row 3 column 2, special units from row 2 column 0.
                            // Formula cells are kept except on 标准收入 sheets, where isIncome removes
                            // them too.
                            ClearData(sheet, 5, 4);
                            WriteOtherIncome(sheet, sheetRead, unitList, configs, modules, items, extracts, false);
                            break;
                        }
                    case SheetType.标准收入:
                        {
                            ClearData(sheet, 5, 4, true);
                            WriteIncome(sheet, sheetRead, unitList, configs, modules, items, extracts, false);
                            break;
                        }
                    case SheetType.支出项目:
                        {
                            ClearData(sheet, 5, 4);
                            WriteExpend(sheet, sheetRead, unitList, configs, modules, items, extracts, false);
                            break;
                        }
                    case SheetType.工作量项目:
                        {
                            // Workload sheets have a two-row header (names plus factor row), which
                            // is why their data origin is shallower than on the income sheets.
                            ClearData(sheet, 3, 2);
                            WriteWorkload(sheet, sheetRead, unitList, configs, modules, items, extracts, false);
                            break;
                        }
                    case SheetType.特殊核算单元:
                        {
                            // Special units are cleared from column 0 because WriteSpecialUnit
                            // recreates whole rows, not only value columns.
                            ClearData(sheet, 2, 0);
                            WriteSpecialUnit(sheet, sheetRead, configs, specials, extracts, false, lastAllot);
                            break;
                        }

                }
            }
            // Same save, log, import and email sequence as TemplateExecute, now applied to the
            // extended copy of the previous file.
            using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
            {
                workbook.Write(fs);
            }
            logManageService.WriteMsg("提取绩效数据", hospital.HosName + "HIS数据提取成功,文件路径：" + filePath + "。", (int)LogType.操作日志, Allot.ID, "ReceiveMessage", false);
            logger.LogInformation("提取绩效数据 " + hospital.HosName + "HIS数据提取成功,文件路径：" + filePath + "。");
            ImportData(Allot, configs);
            SendEmail(email, filePath, hospital.HosName + "HIS数据提取成功", hospital.HosName + "在" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "成功提取。");
            return filePath;
        }

        #region 复制并且创建文件
        /// <summary>
        /// 复制模板并且生成文件路径
        /// </summary>
        private (string OriginalPath, string FilePath) CopyOriginalFile(int hospitalId, string originalPath)
        {
            // All generated files of one hospital go to Files/{hospitalId}/autoextract under the
            // application base directory; the directory is created when missing.
            var autoPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Files", $"{hospitalId}", "autoextract");
            FileHelper.CreateDirectory(autoPath);
            // Both names carry a yyyyMMddHHmmssfff timestamp (17 digits, down to milliseconds) so
            // repeated runs do not collide. The two DateTime.Now calls can differ by a few
            // milliseconds.
            var templatePath = System.IO.Path.Combine(autoPath, "Template" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xlsx");
            FileHelper.Copy(originalPath, templatePath);
            var filePath = System.IO.Path.Combine(autoPath, "绩效提取数据" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xlsx");
            return (templatePath, filePath);
        }
        /// <summary>
        ///生成模块中不存在的Sheet
        /// </summary>
        private static void CreateNotExistSheet(List<mod_module> modulesList, IWorkbook workbook)
        {
            // Snapshot of the template's sheet names and positions before any copy is added. It is
            // not updated inside the loop, so every copy is based on the same original sheet.
            SortedDictionary<string, int> oldSheetIndex = new SortedDictionary<string, int>();
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                oldSheetIndex.Add(workbook.GetSheetAt(i).SheetName, i);
            }
            int createIndex = 0;
            // 提取模块中的Sheet
            foreach (var module in modulesList.Where(t => t.SheetType == (int)SheetType.标准收入).OrderBy(t => t.ModuleName))
            {
                // 如果需要添加 没有该Sheet且需要添加(sheet包含开单，执行字段)
                if (workbook.GetSheet(module.ModuleName) == null && new string[] { "开单", "执行" }.Any(key => module.ModuleName.Contains(key)))
                {
                    // The model sheet is the one whose name starts with "1." and sorts last in
                    // descending string order; among "1.1 A" and "1.2 B" it is "1.2 B".
                    var oldSheet = oldSheetIndex.Where(t => t.Key.StartsWith("1.")).OrderByDescending(t => t.Key).First();
                    if (createIndex == 0)
                    {
                        createIndex = oldSheet.Value + 1; //创建Sheet的位置为统一模板的下一个
                    }
                    // The copy is moved to createIndex and then renamed by index to the module
                    // name. If the model sheet sits at index 3, new sheets land at 4, 5 and so on,
                    // in module-name order.
                    var newSheet = workbook.GetSheet(oldSheet.Key).CopySheet(oldSheet.Key, true);
                    workbook.SetSheetOrder(newSheet.SheetName, createIndex); //在指定位置添加Sheet
                    workbook.SetSheetName(createIndex, module.ModuleName); //根据模块名称更改Sheet名称
                    createIndex++;
                }
            }
        }
        #endregion
        #region 提取并且填充数据

        #region 公共方法
        /// <summary>
        /// 清除sheet内数据
        /// </summary>
        private void ClearData(ISheet sheet, int beginRowNum, int beginCellNum, bool isIncome = false)
        {
            // Cleared range: rows from beginRowNum through LastRowNum inclusive, and within each
            // row the cells from beginCellNum up to LastCellNum, which NPOI reports as one past
            // the last cell.
            if (sheet == null) { return; }
            for (int rowIndex = beginRowNum; rowIndex < sheet.LastRowNum + 1; rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                if (row == null) { continue; }
                // Missing rows and cells are skipped, so sparse sheets need no special handling.
                for (int cellIndex = beginCellNum; cellIndex < row.LastCellNum; cellIndex++)
                {
                    ICell cell = row.GetCell(cellIndex);
                    // On non-income sheets formula cells survive, so totals and derived columns
                    // keep working on the new data. With isIncome every cell in range is removed,
                    // formulas included.
                    if (cell != null && (cell.CellType != CellType.Formula || isIncome)) //非公式 或者逻辑值针对收入表
                    {
                        cell.RemoveCellComment();//删除批注
                        row.RemoveCell(cell);//删除单元格
                    }
                }
            }
            // Without this flag, formulas that referred to the removed cells could show stale
            // cached results until recalculated in Excel.
            sheet.ForceFormulaRecalculation = true; //手动调用公式前，需要设置该值，让公式在第一次时进行计算
        }
        /// <summary>
        /// 通过index获取或者创建行
        /// </summary>
        private IRow GetOrCreate(ISheet sheet, int index)
        {
            IRow row = sheet.GetRow(index);
            if (row == null)
            {
                row = sheet.CreateRow(index);
            }
            return row;
        }
        /// <summary>
        /// 通过列Index获取或者创建cell
        /// </summary>
        private ICell GetOrCreate(IRow row, int index)
        {
            ICell cell = row.GetCell(index);
            if (cell == null)
            {
                cell = row.CreateCell(index);
            }
            return cell;
        }
        #endregion
        /// <summary>
        /// 其他收入表数据填充
        /// </summary>
        private void WriteOtherIncome(ISheet sheet, IPerSheetDataRead sheetRead, List<AccountUnitEntity> unitList, List<sys_hospitalconfig> configs,
            List<mod_module> modules, List<mod_item> items, List<mod_extract> extracts, bool isNewTemp = true)
        {
            logger.LogInformation(sheet.SheetName + "开始提取.");
            // Only the first module of type 其他收入 is used, whatever the sheet's name. A hospital
            // without such a module leaves the sheet as cleared.
            var module = modules.FirstOrDefault(t => t.SheetType == (int)SheetType.其他收入);
            if (module == null) { return; }
            // An empty item list ends the method before any header is written.
            var itemList = items.Where(t => t.ModuleId == module.Id).ToList();
            logger.LogInformation($"item有{itemList?.Count ?? 0}个.");
            if (itemList == null || !itemList.Any())
            {
                return;
            }
            //1.写入列头和系数
            WriteHeaderAndFactor(sheet, sheetRead, itemList, isNewTemp);
            //2.根据科室 执行项目脚本，获取计算结果
            var extractIdList = itemList.Select(t => t.ExtractId).Distinct().ToList();
            // Each script referenced by the items is loaded once here but can run several times
            // below, once per item that uses it.
            var extractList = extracts.Where(t => extractIdList.Contains(t.Id)).ToList();
            if (extractList == null || extractList.Count == 0) { return; }
            List<ExtractDto> allExtract = new List<ExtractDto>();
            // For each script, every item using it runs it with that item's database config and
            // passes its ItemName as category. Two items sharing one script therefore run it twice
            // and get two separate columns. Items whose ConfigId matches no config are skipped.
            foreach (var item in extractList)
            {
                var moditems = itemList.Where(t => t.ExtractId == item.Id);
                if (moditems != null && moditems.Count() != 0)
                {
                    foreach (var moditem in moditems)
                    {
                        logManageService.WriteMsg("提取绩效数据", "执行SQL脚本获取数据 -- " + module.ModuleName, (int)LogType.详细日志, Allot.ID, "ReceiveMessage", false);
                        logger.LogInformation("提取绩效数据 执行SQL脚本获取数据 -- " + module.ModuleName + "，");
                        var config = configs.FirstOrDefault(t => t.Id == moditem.ConfigId);
                        if (config != null)
                        {
                            var extracted = QueryDatabase(config, item, Allot, moditem.ItemName);
                            if (extracted != null)
                            {
                                allExtract.AddRange(extracted);
                            }
                        }
                    }
                }
            }
            //3.生成Sheet后，填充数据
            WriteSheetData(sheet, sheetRead, unitList, allExtract, itemList.Select(t => t.ItemName), isNewTemp);
            logger.LogInformation(sheet.SheetName + "提取结束.");
        }
        /// <summary>
        /// 标准表数据填充
        /// </summary>
        private void WriteIncome(ISheet sheet, IPerSheetDataRead sheetRead, List<AccountUnitEntity> unitList, List<sys_hospitalconfig> configs,
            List<mod_module> modules, List<mod_item> items, List<mod_extract> extracts, bool isNewTemp = true)
        {
            logger.LogInformation(sheet.SheetName + "开始提取.");
            // The module is matched to the sheet by name with spaces removed, so "门诊 开单" matches a
            // sheet named "门诊开单". This is how sheets added by CreateNotExistSheet find their
            // module.
            var module = modules.FirstOrDefault(t => t.ModuleName.Replace(" ", "") == sheet.SheetName.Replace(" ", ""));
            if (module == null) { return; }
            var itemList = items.Where(t => t.ModuleId == module.Id).ToList();
            logger.LogInformation($"item有{itemList?.Count ?? 0}个.");
            if (itemList == null || !itemList.Any())
            {
                return;
            }
            //1.写入列头和系数
            WriteHeaderAndFactor(sheet, sheetRead, itemList, isNewTemp);
            //2.根据科室 执行项目脚本，获取计算结果
            var extractList = extracts.Where(t => t.Id == module.ExtractId).ToList();
            // Only the module's own ExtractId script is run, with the module's ConfigId. No
            // category is passed, so the script's rows have to carry their own Category values for
            // them to land in columns.
            if (extractList == null || extractList.Count == 0) { return; }
            List<ExtractDto> allExtract = new List<ExtractDto>();
            foreach (var item in extractList)
            {
                logManageService.WriteMsg("提取绩效数据", "执行SQL脚本获取数据 -- " + module.ModuleName, (int)LogType.详细日志, Allot.ID, "ReceiveMessage", false);
                logger.LogInformation("提取绩效数据 执行SQL脚本获取数据 -- " + module.ModuleName);
                // A missing config leaves allExtract empty; WriteSheetData then writes nothing
                // beyond the headers.
                var config = configs.FirstOrDefault(t => t.Id == module.ConfigId);
                if (config != null)
                {
                    var extracted = QueryDatabase(config, item, Allot);
                    if (extracted != null)
                    {
                        allExtract.AddRange(extracted);
                    }
                }
            }
            //3.生成Sheet后，填充数据
            WriteSheetData(sheet, sheetRead, unitList, allExtract, itemList.Select(t => t.ItemName), isNewTemp, true);
            logger.LogInformation(sheet.SheetName + "提取结束.");
        }
        /// <summary>
        /// 支出表数据填充
        /// </summary>
        private void WriteExpend(ISheet sheet, IPerSheetDataRead sheetRead, List<AccountUnitEntity> unitList, List<sys_hospitalconfig> configs,
            List<mod_module> modules, List<mod_item> items, List<mod_extract> extracts, bool isNewTemp = true)
        {
            logger.LogInformation(sheet.SheetName + "开始提取.");
            var module = modules.FirstOrDefault(t => t.SheetType == (int)SheetType.支出项目);
            if (module == null) { return; }
            var itemList = items.Where(t => t.ModuleId == module.Id).ToList();
            logger.LogInformation($"item有{itemList?.Count ?? 0}个.");
            if (itemList == null || !itemList.Any())
            {
                return;
            }
            //1.写入列头和系数
            WriteHeaderAndFactor(sheet, sheetRead, itemList, isNewTemp);
            //2.根据科室 执行项目脚本，获取计算结果
            var extractIdList = itemList.Select(t => t.ExtractId).Distinct().ToList();
            var extractList = extracts.Where(t => extractIdList.Contains(t.Id)).ToList();
            if (extractList == null || extractList.Count == 0) { return; }
            List<ExtractDto> allExtract = new List<ExtractDto>();
            foreach (var item in extractList)
            {
                var moditems = itemList.Where(t => t.ExtractId == item.Id);
                if (moditems != null && moditems.Count() != 0)
                {
                    foreach (var moditem in moditems)
                    {
                        logManageService.WriteMsg("提取绩效数据", "执行SQL脚本获取数据 -- " + module.ModuleName, (int)LogType.详细日志, Allot.ID, "ReceiveMessage", false);
                        logger.LogInformation("提取绩效数据 执行SQL脚本获取数据 -- " + module.ModuleName + "，");
                        var config = configs.FirstOrDefault(t => t.Id == moditem.ConfigId);
                        if (config != null)
                        {
                            var extracted = QueryDatabase(config, item, Allot, moditem.ItemName);
                            if (extracted != null)
                            {
                                allExtract.AddRange(extracted);
                            }
                        }
                    }
                }
            }
            //3.生成Sheet后，填充数据
            WriteSheetData(sheet, sheetRead, unitList, allExtract, itemList.Select(t => t.ItemName), isNewTemp);
            logger.LogInformation(sheet.SheetName + "提取结束.");
        }
        /// <summary>
        /// 工作量表数据填充
        /// </summary>
        private void WriteWorkload(ISheet sheet, IPerSheetDataRead sheetRead, List<AccountUnitEntity> unitList, List<sys_hospitalconfig> configs,
            List<mod_module> modules, List<mod_item> items, List<mod_extract> extracts, bool isNewTemp = true)
        {
            logger.LogInformation(sheet.SheetName + "开始提取.");
            // Workload sheets are matched to their module by name with spaces removed, the same
            // way as 标准收入 sheets.
            var module = modules.FirstOrDefault(t => t.ModuleName.Replace(" ", "") == sheet.SheetName.Replace(" ", ""));
            if (module == null) { return; }
            var itemList = items.Where(t => t.ModuleId == module.Id).ToList();
            logger.LogInformation($"item有{itemList?.Count ?? 0}个.");
            if (itemList == null || !itemList.Any())
            {
                return;
            }
            //1.写入列头和系数
            WriteWorkHeader(sheet, sheetRead, itemList, isNewTemp);
            //2.根据科室 执行项目脚本，获取计算结果
            var extractIdList = itemList.Select(t => t.ExtractId).Distinct().ToList();
            var extractList = extracts.Where(t => extractIdList.Contains(t.Id)).ToList();
            if (extractList == null || extractList.Count == 0) { return; }
            List<ExtractDto> allExtract = new List<ExtractDto>();
            foreach (var item in extractList)
            {
                var moditems = itemList.Where(t => t.ExtractId == item.Id);
                if (moditems != null && moditems.Count() != 0)
                {
                    foreach (var moditem in moditems)
                    {
                        logManageService.WriteMsg("提取绩效数据", "执行SQL脚本获取数据 -- " + module.ModuleName, (int)LogType.详细日志, Allot.ID, "ReceiveMessage", false);
                        logger.LogInformation("提取绩效数据  执行SQL脚本获取数据 -- " + module.ModuleName);
                        var config = configs.FirstOrDefault(t => t.Id == moditem.ConfigId);
                        if (config != null)
                        {
                            var extracted = QueryDatabase(config, item, Allot, moditem.ItemName);
                            if (extracted != null)
                            {
                                allExtract.AddRange(extracted);
                            }
                        }
                    }
                }
            }
            //3.生成Sheet后，填充数据
            List<string> itemNames = new List<string>();
            // Collects the categories the scripts actually returned.
            IEnumerable<string> headNames = allExtract?.Select(t => t.Category);
            if (headNames != null && headNames.Any())
            {
                // Keeps only item names that appear among the returned categories, so styling in
                // WriteWorkData is applied only to columns that received data. With no returned
                // rows the list stays empty.
                itemNames = itemList.Select(t => t.ItemName).Intersect(headNames.Distinct())?.ToList();
            }
            logManageService.WriteMsg("提取绩效数据", "填充数据 -- " + module.ModuleName, (int)LogType.详细日志, Allot.ID, "ReceiveMessage", false);
            logger.LogInformation("提取绩效数据 填充数据 -- " + module.ModuleName);
            // WriteWorkData is used instead of WriteSheetData because workload data starts one row
            // lower, below the factor row, and its department sits in column 1.
            WriteWorkData(sheet, sheetRead, unitList, allExtract, itemNames, isNewTemp);
            logger.LogInformation(sheet.SheetName + "提取结束.");
        }
        /// <summary>
        ///特殊核算单元的数据填充
        /// </summary>
        private void WriteSpecialUnit(ISheet sheet, IPerSheetDataRead sheetRead, List<sys_hospitalconfig> configs, List<mod_special> specials, List<mod_extract> extracts,
            bool IsWriteHead = true, per_allot lastAllot = null)
        {
            logger.LogInformation(sheet.SheetName + "开始提取.");
            // Maps each fixed header text to how its value is produced. 人数 is the largest Number
            // recorded for the same department in the previous allot's special units, and the
            // other entries read fields of the special itself.
            Dictionary<string, Func<mod_special, List<im_specialunit>, object>> dic = new Dictionary<string, Func<mod_special, List<im_specialunit>, object>>
            {
                { "科室",(special,lastSpecialUnits)=>special.Department },
                { "人数",(special,lastSpecialUnits)=>lastSpecialUnits.Where(t=>special.Department==t.Department).Max(t=>t.Number) },
                { "量化指标",(special,lastSpecialUnits)=>special.Target },
                { "量化指标绩效分值",(special,lastSpecialUnits)=>special.TargetFactor },
                { "调节系数",(special,lastSpecialUnits)=>special.AdjustFactor }
            };
            // Sorting by Department keeps each department's specials on consecutive rows, which
            // the vertical merges below depend on.
            List<mod_special> speaialList = specials?.OrderBy(t => t.Department)?.ToList();
            logger.LogInformation($"item有{speaialList?.Count ?? 0}个.");
            if (speaialList == null || !speaialList.Any())
            {
                return;
            }
            //1.判断是否有历史绩效
            List<im_specialunit> lastSpecialUnits = new List<im_specialunit>();
            if (lastAllot != null)
            {
                // Without a previous allot, or when the repository returns null, the list stays
                // empty.
                lastSpecialUnits = perforImspecialunitRepository.GetEntities(t => t.AllotID == lastAllot.ID) ?? new List<im_specialunit>();
            }
            //2.清除sheet原来所有的合并单元格
            for (int r = sheet.NumMergedRegions - 1; r >= 0; r--)
            {
                // Merges starting below the header row are removed in reverse index order, so
                // removing one does not shift the indexes still to be visited. Header merges are
                // kept.
                if (sheet.GetMergedRegion(r).FirstRow > sheetRead.Point.HeaderFirstRowNum)
                {
                    sheet.RemoveMergedRegion(r);
                }
            }
            //3.获取部门分组
            var groups = speaialList.GroupBy(t => new { t.Department }).Select(group => new { group.Key.Department, Count = group.Count() });
            var departGroup = groups?.OrderBy(t => t.Department);
            // Both markers start at the first data row. groupFirstRow moves to groupLastRow + 1
            // after every row, so a new block is detected when rowIndex reaches it.
            var groupFirstRow = sheetRead.Point.DataFirstRowNum.Value;
            var groupLastRow = sheetRead.Point.DataFirstRowNum.Value;
            //5.写入数据
            logManageService.WriteMsg("提取绩效数据", "填充数据 -- 特殊核算单元绩效测算表", (int)LogType.详细日志, Allot.ID, "ReceiveMessage", false);
            logger.LogInformation("提取绩效数据 填充数据 -- 特殊核算单元绩效测算表");
            // One new row per special, at DataFirstRowNum + r. CreateRow replaces any row already
            // at that index.
            for (int r = 0; r < speaialList.Count; r++)
            {
                // The header row drives the columns. col counts header cells in the order they are
                // listed, so values are written at consecutive columns from 0, one per existing
                // header cell.
                var oldHeader = sheet.GetRow(sheetRead.Point.HeaderFirstRowNum.Value).Cells;
                var rowIndex = sheetRead.Point.DataFirstRowNum.Value + r;
                IRow newRow = sheet.CreateRow(rowIndex);
                int col = 0;
                foreach (var cell in oldHeader)
                {
                    object value = null;
                    switch (cell.StringCellValue)
                    {
                        case "科室":
                        case "人数":
                        case "量化指标":
                        case "量化指标绩效分值":
                        case "调节系数":
                            {
                                value = dic.First(t => t.Key == cell.StringCellValue).Value(speaialList[r], lastSpecialUnits) ?? "";
                                // Only the first row of a department group sets groupLastRow, to that
                                // group's last row. Three specials for one department starting at
                                // data row 3 give groupLastRow = 3 + 3 - 1 = 5. The 科室 column has to come
                                // before the other merged columns in the header, otherwise they
                                // merge using the previous group's groupLastRow.
                                if (dic.First(t => t.Key == cell.StringCellValue).Key == "科室" && rowIndex == groupFirstRow)
                                {
                                    var count = departGroup.First(t => t.Department.ToString() == value.ToString()).Count;
                                    groupLastRow = groupFirstRow + count - 1;
                                }
                                break;
                            }
                        case "数量":
                            {
                                // Only specials with a positive ExtractId run a script. The cell
                                // takes the Value of the first returned row, or stays empty when
                                // there are no rows.
                                if (speaialList[r]?.ExtractId > 0)
                                {
                                    logManageService.WriteMsg("提取绩效数据", "执行SQL脚本获取数据 -- 特殊核算单元绩效测算表", (int)LogType.详细日志, Allot.ID, "ReceiveMessage", false);
                                    logger.LogInformation("提取绩效数据 执行SQL脚本获取数据 -- 特殊核算单元绩效测算表 ");
                                    var config = configs.FirstOrDefault(t => t.Id == speaialList[r].ConfigId);
                                    // Without a config the cell stays empty but is still written.
                                    if (config == null) { break; }
                                    var extract = extracts.FirstOrDefault(w => w.Id == speaialList[r]?.ExtractId);
                                    var extracted = QueryDatabase(config, extract, Allot);
                                    value = extracted?.FirstOrDefault()?.Value;
                                }
                                break;
                            }
                    }
                    // Every column except 量化指标, 数量 and 量化指标绩效分值 is merged down the department
                    // block, on the block's first row only and only when the block has more than
                    // one row. A block of 3 starting at row 3 merges rows 3 to 5.
                    if (!new List<string> { "量化指标", "数量", "量化指标绩效分值" }.Contains(cell.StringCellValue) //量化指标 数量 量化指标绩效分值
                    && rowIndex == groupFirstRow && groupLastRow > groupFirstRow)
                    {
                        CellRangeAddress arr = new CellRangeAddress(groupFirstRow, groupLastRow, col, col);
                        sheet.AddMergedRegion(arr);
                    }
                    // The cell is written on every row, including rows hidden under a merge, so
                    // each row still holds its own value.
                    ICell newCell = newRow.CreateCell(col);
                    OutToExcelCell(newCell, value);
                    // The data style goes on the mapped columns and on 数量 only when it received a
                    // value; unmapped header columns get a cell with no style.
                    if (dic.ContainsKey(cell.StringCellValue)
                        || (cell.StringCellValue == "数量" && !string.IsNullOrEmpty(value?.ToString())))//当值为公式是不添加样式
                    {
                        newCell.CellStyle = style;
                    }
                    col++;
                }
                //更新下次需要的行，并且同步值
                groupFirstRow = groupLastRow + 1;
            }
            logger.LogInformation(sheet.SheetName + "提取结束.");
        }
        #region 写入列头与系数
        /// <summary>
        /// The three factor rows are found through the sheet reader's AccountingUnit entries for
        /// 护理组, 医生组 and 医技组, so the template has to define all three or First throws.
        /// </summary>
        private void WriteHeaderAndFactor(ISheet sheet, IPerSheetDataRead sheetRead, List<mod_item> items, bool isNewTemp)
        {
            //1.写入列头和系数
            IRow nurseFactorRow = sheet.GetRow(sheetRead.Point.AccountingUnit.First(t => t.UnitType == "护理组").FactorRow.Value); //护理组系数行
            IRow doctorFactorRow = sheet.GetRow(sheetRead.Point.AccountingUnit.First(t => t.UnitType == "医生组").FactorRow.Value); //医生组系数行
            IRow techFactorRow = sheet.GetRow(sheetRead.Point.AccountingUnit.First(t => t.UnitType == "医技组").FactorRow.Value); //医技行系数行
            IRow headTotalRow = GetOrCreate(sheet, sheetRead.Point.HeaderFirstRowNum.Value); //列头总览行
            logManageService.WriteMsg("提取绩效数据", "写入列头信息 -- " + sheet.SheetName, (int)LogType.详细日志, Allot.ID, "ReceiveMessage", false);
            logger.LogInformation("提取绩效数据 提取绩效数据 写入列头信息 -- " + sheet.SheetName);
            // Works on a copy so that removing items already present in the header does not alter
            // the caller's list.
            var modItemList = items.ToList();
            //增加模式
            if (!isNewTemp)
            {
                // Item columns start 4 to the right of HeaderFirstCellNum, after the fixed
                // department and accounting-unit columns. In append mode any item whose name
                // already appears in the header from there on is dropped, so the same column is
                // never added twice.
                var dataIndex = sheetRead.Point.HeaderFirstCellNum.Value + 4; //数据开始列为 4
                for (int col = dataIndex; col < headTotalRow.LastCellNum; col++) //2尾数据开始列
                {
                    string cellvalue = headTotalRow.GetCell(col)?.ToString();
                    if (!string.IsNullOrEmpty(cellvalue))
                    {
                        modItemList.RemoveAll(t => t.ItemName == cellvalue);
                    }
                }
            }
            if (modItemList == null || !modItemList.Any())
            {
                return;
            }
            // New mode writes from the first item column; append mode starts at LastCellNum, the
            // first free column after the header's last cell.
            var startCell = isNewTemp ? sheetRead.Point.HeaderFirstCellNum.Value + 4 : headTotalRow.LastCellNum;
            foreach (var moditem in modItemList)
            {
                ICell headCell = GetOrCreate(headTotalRow, startCell);
                headCell.SetCellValue(moditem.ItemName);
                headCell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.列头, CellFormat.默认);
                // FactorValue1 goes to the 医生组 row, FactorValue2 to the 护理组 row (nurseFactorRow) and
                // FactorValue3 to the 医技组 row. A missing factor is written as 0.
                ICell factorCell = GetOrCreate(doctorFactorRow, startCell);
                factorCell.SetCellValue((double)(moditem.FactorValue1 ?? 0)); //设置默认系数
                factorCell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);//设置单元格样式
                ICell factorCell2 = GetOrCreate(nurseFactorRow, startCell);
                factorCell2.SetCellValue((double)(moditem.FactorValue2 ?? 0));
                factorCell2.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);
                ICell factorCell3 = GetOrCreate(techFactorRow, startCell);
                factorCell3.SetCellValue((double)(moditem.FactorValue3 ?? 0));
                factorCell3.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);
                startCell++;
            }
        }
        /// <summary>
        ///sheet页数据填充(工作量总表首行列头为2行的情况在weokloadWrite中填充)单元格样式将绩效锁定
        /// </summary>
        private void WriteSheetData(ISheet sheet, IPerSheetDataRead sheetRead, List<AccountUnitEntity> unitList, List<ExtractDto> allExtract, IEnumerable<string> header,
            bool isNewTemp, bool isIncom = false)
        {
            logManageService.WriteMsg("提取绩效数据", $"填充数据 -- {sheet.SheetName}", (int)LogType.详细日志, Allot.ID, "ReceiveMessage", false);
            logger.LogInformation($"提取绩效数据 填充数据 -- {sheet.SheetName}");
            // The header row is read to map each column to a category; dataRow is the row directly
            // under it.
            IRow headRow = GetOrCreate(sheet, sheetRead.Point.HeaderFirstRowNum.Value);
            //从指定行开始查找已经存在的值
            var dataRow = sheetRead.Point.HeaderFirstRowNum.Value + 1;
            // Append mode first updates rows already in the sheet, matched by the department in
            // column 3.
            if (!isNewTemp)
            {
                for (int row = dataRow; row < sheet.LastRowNum + 1; row++)
                {
                    IRow oldRow = sheet.GetRow(row);
                    if (oldRow != null)
                    {
                        // An empty department cell is skipped. A department with no extracted data
                        // keeps its old values, because ClearData already emptied its non-formula
                        // cells.
                        var department = oldRow.GetCell(3)?.ToString();
                        if (!string.IsNullOrEmpty(department))
                        {
                            var extract = allExtract.Where(t => t.Department == department);
                            if (extract != null && extract.Any())
                            {
                                for (int col = 4; col < headRow.LastCellNum; col++) //2尾数据开始列
                                {
                                    var headName = headRow.GetCell(col).StringCellValue;
                                    var oldCell = GetOrCreate(oldRow, col);
                                    if (oldCell != null)
                                    {
                                        var value = extract.FirstOrDefault(t => t.Category == headName)?.Value;
                                        //收入表
                                        if (isIncom)
                                        {
                                            // A value of 0 is turned into null, which
                                            // OutToExcelCell writes as an empty string, so zero
                                            // results show as blank cells. On income sheets
                                            // formula cells are overwritten too and always get the
                                            // data style.
                                            value = value == 0 ? null : value;
                                            OutToExcelCell(oldCell, value);
                                            oldCell.CellStyle = style;
                                        }
                                        else
                                        {
                                            // Outside income sheets, formula cells are left alone,
                                            // and only columns listed in header (this run's items)
                                            // get the data style.
                                            if (oldCell.CellType != CellType.Formula) //非公式
                                            {
                                                value = value == 0 ? null : value;
                                                OutToExcelCell(oldCell, value);
                                                if (header != null && header.Contains(headName))//在提取的头部则进行样式设置
                                                {
                                                    oldCell.CellStyle = style; //单元格样式
                                                }
                                            }
                                        }
                                    }
                                }
                                // Departments already written are removed from allExtract, which
                                // is the caller's list, so the pass below only adds departments
                                // not yet in the sheet.
                                allExtract.RemoveAll(t => t.Department == department);
                            }
                        }
                    }
                }
            }
            // Nothing left means every department already had a row.
            if (allExtract == null || !allExtract.Any())
            {
                return;
            }
            //在新行中填充新数据(根据科室分组进行创建新行)
            var newRowIndex = isNewTemp ? dataRow : sheet.LastRowNum + 1;
            // One new row per distinct non-empty department: at dataRow in new mode, or after the
            // last existing row in append mode. Rows with a null or empty department are never
            // written.
            foreach (var department in allExtract.Select(t => t.Department).Where(t => !string.IsNullOrEmpty(t)).Distinct())
            {
                IRow newRow = sheet.CreateRow(newRowIndex);
                for (int col = headRow.FirstCellNum; col < headRow.LastCellNum; col++)
                {
                    var headName = headRow.GetCell(col).StringCellValue;
                    ICell newCell = newRow.CreateCell(col);
                    // Header text is compared with line breaks removed, so a header wrapped over
                    // two lines still matches. Each accounting-unit column looks up unitList by
                    // sheet name, department and unit type, and writes an empty string when
                    // nothing matches.
                    if (headName.Replace("\n", "") == "核算单元（医生组）")
                    {
                        var accountingUnit = unitList.FirstOrDefault(t => t.SheetName == sheet.SheetName && t.Department == department && t.UnitType == (int)UnitType.医生组)?.AccountingUnit;
                        newCell.SetCellValue(accountingUnit ?? "");
                        newCell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else if (headName.Replace("\n", "") == "核算单元（护理组）")
                    {
                        var accountingUnit = unitList.FirstOrDefault(t => t.SheetName == sheet.SheetName && t.Department == department && t.UnitType == (int)UnitType.护理组)?.AccountingUnit;
                        newCell.SetCellValue(accountingUnit ?? "");
                        newCell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else if (headName.Replace("\n", "") == "核算单元（医技组）")
                    {
                        var accountingUnit = unitList.FirstOrDefault(t => t.SheetName == sheet.SheetName && t.Department == department && t.UnitType == (int)UnitType.医技组)?.AccountingUnit;
                        newCell.SetCellValue(accountingUnit ?? "");
                        newCell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else if (headName == "科室名称")
                    {
                        newCell.SetCellValue(department ?? "");
                        newCell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else
                    {
                        // Any other column takes the value whose Category equals the header text;
                        // a missing or zero value becomes a blank cell.
                        var value = allExtract.FirstOrDefault(t => t.Department == department && t.Category == headName)?.Value;
                        if (isIncom)
                        {
                            value = value == 0 ? null : value;
                            OutToExcelCell(newCell, value);
                            newCell.CellStyle = style;
                        }
                        else
                        {
                            value = value == 0 ? null : value;
                            OutToExcelCell(newCell, value);
                            if (header != null && header.Contains(headName))//在提取的头部则进行样式设置
                            {
                                newCell.CellStyle = style;
                            }
                        }
                    }
                }
                newRowIndex++;
            }
        }
        /// <summary>
        ///工作量sheet页单元格样式将绩效锁定
        /// </summary>
        private void WriteWorkHeader(ISheet sheet, IPerSheetDataRead sheetRead, List<mod_item> items, bool isNewTemp)
        {
            //1.写入列头和系数
            IRow headTotalRow = GetOrCreate(sheet, sheetRead.Point.HeaderFirstRowNum.Value); //列头总览行
            // Workload sheets keep a single factor row directly under the header, instead of one
            // factor row per unit group.
            IRow factorRow = GetOrCreate(sheet, sheetRead.Point.HeaderFirstRowNum.Value + 1);//系数行
            var modItemList = items.ToList();
            //增加模式
            if (!isNewTemp)
            {
                // Item columns start 2 to the right of HeaderFirstCellNum here, not 4; append mode
                // again drops items whose names already appear from that column on.
                var dataIndex = sheetRead.Point.HeaderFirstCellNum.Value + 2; //数据开始列为 4
                for (int col = dataIndex; col < headTotalRow.LastCellNum; col++) //2尾数据开始列
                {
                    string cellvalue = headTotalRow.GetCell(col)?.ToString();
                    if (!string.IsNullOrEmpty(cellvalue))
                    {
                        modItemList.RemoveAll(t => t.ItemName == cellvalue);
                    }
                }
            }
            if (modItemList == null || !modItemList.Any())
            {
                return;
            }
            // Same column choice as WriteHeaderAndFactor: fixed start in new mode, first free
            // header column in append mode.
            var startCell = isNewTemp ? sheetRead.Point.HeaderFirstCellNum.Value + 2 : headTotalRow.LastCellNum;
            foreach (var moditem in modItemList)
            {
                ICell headCell = GetOrCreate(headTotalRow, startCell);
                headCell.SetCellValue(moditem.ItemName);
                headCell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.列头, CellFormat.默认);
                ICell factorCell = GetOrCreate(factorRow, startCell);
                // Only FactorValue1 is used for workload, written with the 数字2 number format and 0
                // when missing.
                factorCell.SetCellValue((double)(moditem.FactorValue1 ?? 0));
                factorCell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.列头, CellFormat.数字2);
                startCell++;
            }
        }
        /// <summary>
        /// 工作量表第二行系数行的计算数据填充
        /// </summary>
        private void WriteWorkData(ISheet sheet, IPerSheetDataRead sheetRead, List<AccountUnitEntity> unitList, List<ExtractDto> allExtract, IEnumerable<string> header, bool isNewTemp)
        {
            // Data starts two rows below the header, skipping the factor row.
            IRow headRow = GetOrCreate(sheet, sheetRead.Point.HeaderFirstRowNum.Value);
            //从指定行开始查找已经存在的值
            var dataRow = sheetRead.Point.HeaderFirstRowNum.Value + 2;
            //增加模式
            if (!isNewTemp)
            {
                // Existing rows are matched by the department in column 1, and values are written
                // from column 2 on.
                for (int row = dataRow; row < sheet.LastRowNum + 1; row++)
                {
                    IRow oldRow = sheet.GetRow(row);
                    if (oldRow != null)
                    {
                        // Formula cells are always preserved on workload sheets; there is no
                        // income exception here.
                        var department = oldRow.GetCell(1)?.ToString();
                        if (!string.IsNullOrEmpty(department))
                        {
                            var extract = allExtract.Where(t => t.Department == department);
                            if (extract != null && extract.Any())
                            {
                                for (int col = 2; col < headRow.LastCellNum; col++) //2尾数据开始列
                                {
                                    var headName = headRow.GetCell(col).StringCellValue;
                                    var oldCell = GetOrCreate(oldRow, col);
                                    if (oldCell != null && oldCell.CellType != CellType.Formula) //非公式
                                    {
                                        // The lookup runs twice so that a zero value can be turned
                                        // into null, which is written as a blank cell.
                                        var value = extract.FirstOrDefault(t => t.Category == headName)?.Value == 0 ? null : extract.FirstOrDefault(t => t.Category == headName)?.Value;
                                        OutToExcelCell(oldCell, value);
                                        if (header != null && header.Contains(headName))//在提取的头部则进行样式设置
                                        {
                                            oldCell.CellStyle = style; //单元格样式
                                        }
                                    }
                                }
                                // The departments handled here are removed from the caller's
                                // allExtract, as in WriteSheetData, so only new departments get
                                // new rows.
                                allExtract.RemoveAll(t => t.Department == department);
                            }
                        }
                    }
                }
            }
            if (allExtract == null || !allExtract.Any())
            {
                return;
            }
            //在新行中填充新数据
            var newRowIndex = isNewTemp ? dataRow : sheet.LastRowNum + 1;
            // New rows start at dataRow in new mode or after the last row in append mode, one per
            // distinct non-empty department.
            foreach (var department in allExtract.Select(t => t.Department).Where(t => !string.IsNullOrEmpty(t)).Distinct())
            {
                IRow newRow = sheet.CreateRow(newRowIndex);
                for (int col = headRow.FirstCellNum; col < headRow.LastCellNum; col++)
                {
                    var headName = headRow.GetCell(col).StringCellValue;
                    ICell newCell = newRow.CreateCell(col);
                    // 核算单元 takes the first unit recorded for this sheet and department, with no
                    // unit-type filter, because workload sheets have a single accounting-unit
                    // column.
                    if (headName == "核算单元")
                    {
                        var accountingUnit = unitList.FirstOrDefault(t => t.SheetName == sheet.SheetName && t.Department == department)?.AccountingUnit;
                        newCell.SetCellValue(accountingUnit ?? "");
                        newCell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else if (headName == "科室名称")
                    {
                        newCell.SetCellValue(department ?? "");
                        newCell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else
                    {
                        // Same zero-to-blank rule as the existing rows; styling only for item
                        // columns that returned data.
                        var value = allExtract.FirstOrDefault(t => t.Department == department && t.Category == headName)?.Value == 0 ? null : allExtract.FirstOrDefault(t => t.Department == department && t.Category == headName)?.Value;
                        OutToExcelCell(newCell, value);
                        if (header != null && header.Contains(headName))//在提取的头部则进行样式设置
                        {
                            newCell.CellStyle = style;//单元格样式
                        }
                    }
                }
                newRowIndex++;
            }
        }
        #endregion

        #endregion
        #region 执行SQ脚本获取数据
        /// <summary>
        /// 根据脚本的时间类型获取数据
        /// </summary>
        private List<ExtractDto> QueryDatabase(sys_hospitalconfig config, mod_extract extract, per_allot allot, string category = null)
        {
            // The script text is used as stored; only the two time placeholders are substituted
            // into it.
            var sql = extract.ExecuteScript;
            var dic = GetParameters(allot);
            // The connection is opened from the config row's type, source, database name and
            // credentials, and disposed when the using block ends.
            using (var connection = ConnectionBuilder.Create(((Repository.DatabaseType)config.DataBaseType), config.DbSource, config.DbName, config.DbUser, config.DbPassword))
            {
                foreach (var item in dic)
                {
                    // Placeholders are replaced as text, case-insensitively, with quoted date
                    // literals, so @BEGINTIME is replaced as well. The script therefore receives
                    // literal dates rather than bound parameters.
                    sql = Regex.Replace(sql, item.Key, item.Value, RegexOptions.IgnoreCase);
                }
                logger.LogInformation("提取绩效数据 " + category + "SQL脚本" + sql);
                //根据提取数据的时间范围进行动态拼接获取数据的SQL
                var result = connection.Query<ExtractDto>(sql, commandTimeout: 20000).ToList();
                // Dapper's commandTimeout on the query above is in seconds, so 20000 allows very
                // long scripts. The rows are mapped by column name onto ExtractDto.
                logger.LogInformation($"提取绩效数据 {(category ?? "")} 执行脚本获取数据{(result?.Count() ?? 0)}条记录");
                if (result != null && result.Count() > 0)
                {
                    //单项填写的脚本类型  添加Category字段
                    if (extract.ExecuteType == 2)
                    {
                        // Scripts of ExecuteType 2 return one item's data without a category
                        // column, so every row is stamped with the calling item's name. Other
                        // types keep the Category the script returned.
                        foreach (var item in result)
                        {
                            item.Category = category;
                        }
                    }
                    return result.ToList();
                }
            }
            // Null, not an empty list, signals no rows; every caller checks for null before
            // adding.
            return null;
        }
        /// <summary>
        /// 生成查询参数
        /// </summary>
        private Dictionary<string, string> GetParameters(per_allot allot)
        {
            // The range covers the whole allot month as a half-open interval: @beginTime is the
            // 1st of the month and @endTime the 1st of the next month. For month 12, AddMonths
            // rolls over to January of the following year.
            DateTime now = new DateTime(allot.Year, allot.Month, 1);
            return new Dictionary<string, string>
            {
                { "@beginTime", "'" + now.ToString("yyyy-MM-dd") + "'" },
                { "@endTime", "'" + now.AddMonths(1).ToString("yyyy-MM-dd") + "'" }
            };
        }
        #endregion
        #region 数据导入到数据库
        /// <summary>
        ///  导入数据到数据库。
        ///  测算完成后
        /// </summary>
        public void ImportData(per_allot allot, List<sys_hospitalconfig> configs)
        {
            // Named parameters shared by every import script. @year and @month are rewritten per
            // time range below and are not reset between imports.
            var prams = new Dictionary<string, object>
            {
                { "@allotid", allot.ID },
                { "@hospitalid", allot.HospitalId },
                { "@year", allot.Year },
                { "@month", allot.Month }
            };
            // Only import configs with ScriptType 1 are loaded; the config match below restricts
            // them to this allot's hospital.
            var imports = repimportconfigRepository.GetEntities(w => w.ScriptType == 1);
            if (imports == null || !imports.Any())
            {
                return;
            }
            foreach (var import in imports)
            {
                // The database config has to belong to the allot's hospital and match the import's
                // ConfigId; imports without such a config are skipped.
                var config = configs.FirstOrDefault(w => w.HospitalId == allot.HospitalId && w.Id == import.ConfigId);
                if (config != null)
                {
                    // TimeRange holds comma-separated codes, empty entries removed. Each code runs
                    // the script once, so "1,2" imports the current month and then the same month
                    // a year earlier.
                    var timerange = import.TimeRange.SplitRemoveEmpty(",");
                    if (timerange != null && timerange.Any())
                    {
                        foreach (var range in timerange)
                        {
                            // "1" is the allot month, "2" the same month a year earlier, "3" the
                            // month before (December of the year before for January). Any other
                            // code keeps whatever the previous range, or the initial current month,
                            // left in prams.
                            if (range == "1")
                            {
                                prams["@year"] = allot.Year;
                                prams["@month"] = allot.Month;
                            }
                            else if (range == "2")
                            {
                                prams["@year"] = allot.Year - 1;
                                prams["@month"] = allot.Month;
                            }
                            else if (range == "3")
                            {
                                prams["@year"] = allot.Month == 1 ? allot.Year - 1 : allot.Year;
                                prams["@month"] = allot.Month == 1 ? 12 : allot.Month - 1;
                            }
                            try
                            {
                                // Each time range opens its own connection and runs the script
                                // with the parameters bound through Dapper, buffered, with a
                                // timeout of 3600 seconds.
                                var connection = ConnectionBuilder.Create(((Repository.DatabaseType)config.DataBaseType), config.DbSource, config.DbName, config.DbUser, config.DbPassword);
                                // The results and the parameter values used for them go to the
                                // repository, which writes them to the database.
                                var results = connection.Query(import.ImportScript, new DynamicParameters(prams), null, true, 3600);
                                perforPerallotRepository.ImportData(import, prams, results);
                            }
                            catch (Exception ex)
                            {
                                // A failure is logged and the loop goes on, so one broken script
                                // or time range does not stop the other imports or the email.
                                logger.LogError(ex.ToString());
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region 发送邮箱
        /// <summary>
        /// 发送邮箱
        /// </summary>
        private void SendEmail(string mail, string path, string subject, string body)
        {
            // Without an address no email is sent and no error is raised.
            if (string.IsNullOrEmpty(mail)) { return; }
            EmailMessage message = new EmailMessage()
            {
                To = new List<string> { mail },
                DisplayName = "溯直健康",
                Subject = subject,
                Body = body
            };
            // The generated workbook is attached whenever a path is given.
            if (!String.IsNullOrEmpty(path))
            {
                message.Attachments = new List<string> { path };
            }
            emailService.Send(message);
        }
        #endregion
        /// <summary>
        /// Obj转换Excel的Cell
        /// </summary>
        public void OutToExcelCell(ICell cell, object obj)
        {
            // Convert.ToString of null gives an empty string, and a null obj is treated as a
            // string below, so null values become empty text cells. This is how zero results end
            // up blank.
            string objValue = Convert.ToString(obj) ?? "";
            try
            {
                // The branch is chosen by the runtime type's full name. Any type not listed, such
                // as Single, falls to default and is written as an empty string.
                string dataTypeName = (obj?.GetType() ?? typeof(string)).ToString();
                switch (dataTypeName)
                {
                    case "System.String"://字符串类型
                        cell.SetCellValue(objValue);
                        break;
                    // Dates are written as text formatted yyyy/M/d, not as Excel date values.
                    case "System.DateTime"://日期类型
                        DateTime.TryParse(objValue, out DateTime dateV);
                        cell.SetCellValue(dateV.ToString("yyyy/M/d"));//格式化显示
                        break;
                    case "System.Boolean"://布尔型
                        bool boolV = false;
                        bool.TryParse(objValue, out boolV);
                        cell.SetCellValue(boolV);
                        break;
                    // Integer types go through int.TryParse, so an Int64 outside the Int32 range
                    // fails to parse and is written as 0.
                    case "System.Int16"://整型
                    case "System.Int32":
                    case "System.Int64":
                    case "System.Byte":
                        int intV = 0;
                        int.TryParse(objValue, out intV);
                        cell.SetCellValue(intV);
                        break;
                    // Decimals are written as doubles after a round trip through their string
                    // form, so a value that does not parse back becomes 0.
                    case "System.Decimal"://浮点型
                    case "System.Double":
                        double doubV = 0;
                        double.TryParse(objValue, out doubV);
                        cell.SetCellValue(doubV);
                        break;
                    case "System.DBNull"://空值处理
                        cell.SetCellValue("");
                        break;
                    // DBNull and unknown types both end up as an empty string cell.
                    default:
                        cell.SetCellValue("");
                        break;
                }
            }
            catch
            {
                // Any exception while setting the value falls back to writing the value's text
                // form.
                cell.SetCellValue(objValue);
            }
        }
    }
}

/*
 * Builds a performance workbook for one hospital and allotment. It copies the Excel template,
 * fills its sheets with rows from the latest allotment in state 已审核 or 文件生成 and with the results
 * of SQL scripts run against the hospital's configured databases, then saves the result under a
 * timestamped name. ExtractData is the entry point. It opens the template copy into the shared
 * workbook field, adds any missing 开单/执行 sheets, then sends each sheet, by the type its name maps
 * to, to one of the Write methods. Those methods write item headers and factor values, collect
 * ExtractDto rows through QueryDatabase and emit one row per department through OutToExcelCell.
 * Judge is a separate pre-check that returns the first configuration problem as a message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using System.Linq;
using Performance.Repository;
using Microsoft.Extensions.Logging;
using Performance.EntityModels;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using System.IO;
using Performance.Infrastructure;
using Performance.DtoModels;
using AutoMapper;
using NPOI.SS.Util;
using NPOI.HSSF.UserModel;
using System.Text.RegularExpressions;

namespace Performance.Services
{
    ///<summary>
    ///新版数据提取服务
    ///</summary>
    public class NewExtractService : IAutoInjection
    {
        /// <summary>
        /// Typed with ExtractService as the category, so entries logged by this class appear under
        /// that category name.
        /// </summary>
        private readonly ILogger<ExtractService> logger;
        private readonly Microsoft.AspNetCore.Hosting.IHostingEnvironment environment;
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
        private readonly LogManageService logManageService;
        /// <summary>
        /// Workbook being filled by the current ExtractData run. The Write methods use it to create
        /// cell styles, so they only work while ExtractData has it open. It is closed and reset to
        /// null in ExtractData's finally block.
        /// </summary>
        private IWorkbook workbook;
        /// <summary>
        /// Data-cell style created once per run in ExtractData and shared by every data cell that
        /// receives it, instead of building a new style for each of those cells.
        /// </summary>
        private ICellStyle style;
        /// <summary>
        /// Allotment id of the current run, attached to every progress message the Write methods
        /// send through logManageService. Together with workbook and style it holds the state of
        /// one extraction at a time, so overlapping ExtractData calls on the same instance would
        /// overwrite each other's values.
        /// </summary>
        private int AllotId;

        public NewExtractService(ILogger<ExtractService> logger,
                      Microsoft.AspNetCore.Hosting.IHostingEnvironment environment,
                      IEmailService emailService,
                      PerSheetService perSheetService,
                      PerforHospitalRepository perforHospitalRepository,
                      PerforHospitalconfigRepository perforHospitalconfigRepository,
                      PerforModmoduleRepository perforModmoduleRepository,
                      PerforModextractRepository perforModextractRepository,
                      PerforModitemRepository perforModitemRepository,
                      PerforModspecialRepository perforModspecialRepository,
                      PerforPerallotRepository perforPerallotRepository,
                      PerforPersheetRepository perforPersheetRepository,
                      PerforImemployeeRepository perforImemployeeRepository,
                      PerforImaccountbasicRepository perforImaccountbasicRepository,
                      PerforImspecialunitRepository perforImspecialunitRepository,
                      PerforImdataRepository perforImdataRepository,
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
            this.logManageService = logManageService;
        }

        /// <summary>
        /// Runs one full extraction and returns the path of the written workbook. The lookups
        /// happen before the try block, so a failure there skips both the failure mail and the
        /// finally block that clears IsExtracting. Inside the try, any exception is logged,
        /// reported by mail without an attachment and rethrown. The finally block clears the
        /// allotment's extracting flag and releases the workbook.
        /// </summary>
        public string ExtractData(int allotId, string email, int hospitalId)
        {
            // Stored in a field so the Write methods can tag their progress messages with this
            // allotment without taking it as a parameter.
            AllotId = allotId;
            var allot = perforPerallotRepository.GetEntity(t => t.ID == allotId);
            var hospital = perforHospitalRepository.GetEntity(t => t.ID == hospitalId);
            var hospitalConfigList = perforHospitalconfigRepository.GetEntities(t => t.HospitalId == hospitalId);
            //获取上个绩效年月的数据
            var statesArray = new int[] { (int)PerAllotStates.已审核, (int)PerAllotStates.文件生成 };//已审核绩效 允许2次抽取
            // Picks the newest allotment of the hospital in either state, ordering by Year then
            // Month descending. For example, allotments for month 11 and month 12 of one year give
            // the month 12 one. It is null when there is none, which leaves the employee and
            // clinical-basic sheets unfilled.
            var lastAllot = perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId && statesArray.Contains(t.States))?.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).FirstOrDefault();
            //分配模板
            var moduleList = perforModmoduleRepository.GetEntities(t => t.HospitalId == hospitalId);
            var moduleIdList = moduleList.Select(t => t.Id).ToList();
            //模板项
            var moditemList = perforModitemRepository.GetEntities(t => t.ModuleId != null && moduleIdList.Contains(t.ModuleId.Value));
            //抽取语句
            var extractIdList = moditemList.Select(t => t.ExtractId).Union(moduleList.Select(t => t.ExtractId)).Distinct().ToList();
            // Fetches the scripts named either by module items or by the modules themselves. The
            // module-level link is the one WriteIncome reads.
            var extractList = perforModextractRepository.GetEntities(t => extractIdList.Contains(t.Id));

           
            string newFilePath = null;
            try
            {
                //新模板-复制文件
                var (templateFilePath, toFile) = CopyOriginalFile(hospitalId);
                // CopyOriginalFile returns two paths: the fresh template copy, which is opened as
                // the workbook, and a separate output path, which the filled workbook is saved to.
                newFilePath = toFile;

                //新模板读取绩效文件，根据模板 创建模块工资表
                workbook = new XSSFWorkbook(templateFilePath);
                // 查看当前分配的模板 ，创建数据模块所需要的Sheet
                CreateNotExistSheet(moduleList,workbook);
                //根据静态模板文件 “模板”  创建单元格格式
                style = CellStyle.CreateCellStyle(workbook, StyleType.数据, CellFormat.默认);
                // Accounting-unit assignments from the previous allotment. The list stays empty
                // when there is none, and the income and workload sheets then leave their 核算单元
                // columns blank.
                var accountUnitEntities = new List<AccountUnitEntity>();
                if (lastAllot!=null)
                    accountUnitEntities = perforImdataRepository.GetAccountUnit(lastAllot.ID).ToList();

                //遍历模版，写入数据
                for (var i = 0; i < workbook.NumberOfSheets; i++)
                {
                    // NumberOfSheets is read on every pass, but CreateNotExistSheet adds all new
                    // sheets before this loop, so the count does not change while iterating.
                    var sheet = workbook.GetSheetAt(i);
                    //sheet页导入类型
                    var sheetType = perSheetService.GetSheetType(sheet.SheetName);
                    //如果是自定义页直接跳过
                    if (sheetType == SheetType.自定义) continue;
                    //根据sheet类型创建对应导入器
                    var perSheetDataRead = PerSheetDataFactory.GetDataRead(sheetType, false);
                    //根据sheet名称区分
                    switch (sheetType)
                    {
                        // The employee and clinical-basic sheets only copy the previous
                        // allotment's rows, so without one they stay as they are in the template.
                        case SheetType.人员工资表: if (lastAllot is null) break;
                            WriteEmployee(sheet, lastAllot.ID, perSheetDataRead); break;
                        case SheetType.临床科室医护绩效测算表: if (lastAllot is null) break;
                            WriteAccountBasic(sheet, lastAllot.ID, perSheetDataRead); break;
                        // The special-unit sheet uses the hospital's mod_special entries and runs
                        // their scripts for the current allotment, so it does not depend on
                        // lastAllot.
                        case SheetType.特殊核算单元绩效测算表:
                            WriteSpecialUnit(sheet, hospital.ID, allot, perSheetDataRead, hospitalConfigList); break;
                        // Each sheet typed 医生绩效 is filled from the module whose name equals the
                        // sheet name.
                        case SheetType.医生绩效:
                            WriteIncome(sheet, hospital.ID, accountUnitEntities, perSheetDataRead, allot, moduleList, hospitalConfigList); break;
                        case SheetType.其他绩效:
                            WriteOtherIncome(sheet, hospital.ID, accountUnitEntities, perSheetDataRead, allot, moduleList, hospitalConfigList); break;
                        // The expense sheet only receives header names and factor values; no data
                        // rows are written to it.
                        case SheetType.成本支出表: 
                            WriteExpend(sheet, hospital.ID, perSheetDataRead); break;
                        // Workload sheets, like income sheets, are matched to their module by
                        // sheet name.
                        case SheetType.工作量:
                            WriteWorkload(sheet, hospital.ID, accountUnitEntities, perSheetDataRead, allot, moduleList, hospitalConfigList); break;
                        default: break;
                    }
                }

                // The file is created at the new timestamped output path. The workbook is written
                // only after every sheet has been filled, so an exception in any Write method
                // leaves no output file.
                using (var fs = new FileStream(newFilePath, FileMode.OpenOrCreate))
                {
                    workbook.Write(fs);
                }

                //处理日志
                logManageService.WriteMsg("提取绩效数据", hospital.HosName + "HIS数据提取成功,文件路径：" + newFilePath + "。", (int)LogType.成功信息, allotId, "ReceiveMessage",false);
                logger.LogInformation("提取绩效数据 " + hospital.HosName + "HIS数据提取成功,文件路径：" + newFilePath + "。");
                // The success mail carries the output workbook as an attachment, and the time in
                // its body is taken when the mail is sent.
                SendEmail(email, newFilePath, hospital.HosName + "HIS数据提取成功", hospital.HosName + "在" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "成功提取。");

                return newFilePath;
            }
            catch (Exception ex)
            {
                // Only a generic message goes to the allotment's log; the full exception text goes
                // to the application log on the next line.
                logManageService.WriteMsg("提取数据异常", "数据写入出现异常", (int)LogType.错误信息, allotId, "ReceiveMessage",false);
                logger.LogError("提取绩效数据异常 数据写入出现异常" + ex.ToString());
                SendEmail(email, null, hospital.HosName + "HIS数据提取失败", hospital.HosName + "提取数据过程中出现异常情况，我们将尽快解决问题。给您带来的不便我们深感歉意！");
                // Rethrowing after the mail lets the caller see the failure. The finally block
                // still runs before the exception leaves the method.
                throw ex;
            }
            //解除抽取锁定
            finally
            {
                // Runs on success and on failure alike, so once the try block has been entered the
                // allotment is not left marked as extracting.
                allot.IsExtracting = null;
                perforPerallotRepository.Update(allot);

                // The null-conditional close covers a failure before the workbook was opened, such
                // as a failed template copy. Resetting the field means the next run does not start
                // with this run's workbook.
                workbook?.Close();
                workbook = null;
                // Forces a garbage collection right after the in-memory workbook has been
                // released.
                GC.Collect();
            }
        }

        /// <summary>
        /// For each 医生绩效 module that has no sheet yet and whose name contains 开单 or 执行, adds a copy
        /// of the last sheet whose name starts with "1.", placed right after it in module-name
        /// order. Example: with sheet 1.1 at index 3 and 1.2 at index 4, descending key order picks
        /// 1.2, so the first new sheet lands at index 5 and the next at index 6. If a new sheet is
        /// needed and no name starts with "1.", First throws.
        /// </summary>
        private static void CreateNotExistSheet(List<mod_module> modulesList, IWorkbook workbook)
        {
            // Snapshot of sheet names and positions taken before any copy is added. It is only
            // used to choose the source sheet and its position, and the inserts, which all go
            // after the source, do not shift that position.
            SortedDictionary<string,int> sheetNamesDictionary = new SortedDictionary<string, int>();
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                sheetNamesDictionary.Add(workbook.GetSheetAt(i).SheetName,i);
            }
            int createIndex = 0;
            // Ordering by ModuleName fixes the insertion order, so the new sheets appear sorted by
            // module name.
            foreach (var module in modulesList.Where(t=>t.SheetType==(int)SheetType.医生绩效).OrderBy(t=>t.ModuleName))
            { 
                // A module that already has a sheet of its name is skipped, and so is one whose
                // name contains neither key word.
                if (workbook.GetSheet(module.ModuleName) == null
                    &&new string[]{ "开单", "执行" }.Any(key=>module.ModuleName.Contains(key)))
                {
                    // Because the snapshot never changes, the same source sheet is chosen for
                    // every module. First throws InvalidOperationException when no sheet name
                    // starts with "1.".
                    var sourceSheet = sheetNamesDictionary.Where(t => t.Key.StartsWith("1.")).OrderByDescending(t=>t.Key).First();
                    // Only the first copy takes its position from the source sheet; each later
                    // copy follows the previous one through the increment below.
                    if (createIndex==0)
                        createIndex = sourceSheet.Value + 1;
                    // Copies the source sheet together with its styles; the copy receives its
                    // final name from SetSheetName below.
                    var newSheet = workbook.GetSheet(sourceSheet.Key).CopySheet(sourceSheet.Key,true); 
                    // The copy is moved first so that SetSheetName can address it by createIndex.
                    workbook.SetSheetOrder(newSheet.SheetName, createIndex);
                    workbook.SetSheetName(createIndex, module.ModuleName);
                    createIndex++;

                }
            }
        }
        /// <summary>
        /// Fills the 其他绩效 sheet in three steps. First it writes each module item as a header column
        /// with its three group factors. Next it runs every item's script with the item name as
        /// category. Last it writes one row per department found in the results. Unlike
        /// WriteIncome, the module is found in the repository by sheet type rather than by sheet
        /// name, so every sheet of this type uses the same module.
        /// </summary>
        private void WriteOtherIncome(ISheet sheet, int hospitalId, List<AccountUnitEntity> unitList, IPerSheetDataRead sheetRead, per_allot allot, List<mod_module> moduleList, List<sys_hospitalconfig> hospitalConfigList)
        {
            var module = perforModmoduleRepository.GetEntity(t => t.SheetType == (int)SheetType.其他绩效 && t.HospitalId == hospitalId);
            if (module == null) return;
            var moditemList = perforModitemRepository.GetEntities(t => t.ModuleId == module.Id);
            // Without a module or without items, the sheet is left exactly as it is in the
            // template.
            if (moditemList is null || !moditemList.Any()) return;

            // Each AccountingUnit entry of the sheet reader names the row that holds that group's
            // factors. First throws if the reader has no entry for a group, and the template must
            // already contain these three rows for the cell writes below to work.
            var rowHeadNurse = sheet.GetRow(sheetRead.Point.AccountingUnit.First(t => t.UnitType == SheetUnitType.护理组.ToString()).FactorRow.Value);
            var rowHeadDoctor = sheet.GetRow(sheetRead.Point.AccountingUnit.First(t => t.UnitType == SheetUnitType.医生组.ToString()).FactorRow.Value);
            var rowHeadTechn = sheet.GetRow(sheetRead.Point.AccountingUnit.First(t => t.UnitType == SheetUnitType.医技组.ToString()).FactorRow.Value);

            var rowHeadName = sheet.GetRow(sheetRead.Point.HeaderFirstRowNum.Value);
            // Item columns start four cells to the right of the first header cell. The columns
            // before them keep their template headers, which the data loop later matches by text.
            var cindex = sheetRead.Point.HeaderFirstCellNum.Value + 4; //缓存Excel单元格索引
            logManageService.WriteMsg("提取绩效数据", "写入列头信息 -- " + module.ModuleName, (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
            logger.LogInformation("提取绩效数据 写入列头信息 -- " + module.ModuleName);
            // Items are written in the order the repository returns them, one column each, and
            // overwrite any template header already in those cells.
            foreach (var item in moditemList)
            {
                var cellHead = rowHeadName.GetCell(cindex) ?? rowHeadName.CreateCell(cindex);
                cellHead.SetCellValue(item.ItemName);
                cellHead.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.列头, CellFormat.默认);

                var cellDoctor = rowHeadDoctor.GetCell(cindex) ?? rowHeadDoctor.CreateCell(cindex);
                // FactorValue1, FactorValue2 and FactorValue3 go to the 医生组, 护理组 and 医技组 rows
                // respectively. A missing factor is written as 0 in percentage format.
                cellDoctor.SetCellValue((double)(item.FactorValue1 ?? 0));
                cellDoctor.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);

                var cellNurse = rowHeadNurse.GetCell(cindex) ?? rowHeadNurse.CreateCell(cindex);
                cellNurse.SetCellValue((double)(item.FactorValue2 ?? 0));
                cellNurse.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);

                var cellTechn = rowHeadTechn.GetCell(cindex) ?? rowHeadTechn.CreateCell(cindex);
                cellTechn.SetCellValue((double)(item.FactorValue3 ?? 0));
                cellTechn.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);

                cindex++;
            }
            // A script runs once for each item that references it, so two items sharing a script
            // query it twice. When the script's ExecuteType is 2, each run labels its rows with
            // that item's name.
            var extractIdList = moditemList.Select(t => t.ExtractId).Distinct().ToList();
            var extractList = perforModextractRepository.GetEntities(t => extractIdList.Contains(t.Id));
            if (extractList is null || extractList.Count == 0) return;

            var extractDtoList = new List<ExtractDto>();
            foreach (var item in extractList)
            {
                var itemlist = moditemList.Where(t => t.ExtractId == item.Id);
                if (itemlist is null || itemlist.Count() == 0) continue;
                foreach (var moditem in itemlist)
                {
                    logManageService.WriteMsg("提取绩效数据", "执行SQL脚本获取数据 -- " + module.ModuleName, (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
                    logger.LogInformation("提取绩效数据 执行SQL脚本获取数据 -- " + module.ModuleName);
                    // Items whose ConfigId matches none of the hospital's database configs are
                    // skipped without any message.
                    var hospitalConfig = hospitalConfigList.FirstOrDefault(t => t.Id == moditem.ConfigId);
                    if (hospitalConfig == null) continue;
                    var result = QueryDatabase(hospitalConfig, item, allot, moditem.ItemName);
                    if (result != null)
                        extractDtoList.AddRange(result);
                }
            }

            //-------------------写入核算单元和科室名称--------------------      
            logManageService.WriteMsg("提取绩效数据", "填充数据 -- " + module.ModuleName, (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
            logger.LogInformation("提取绩效数据  填充数据 -- " + module.ModuleName);
            // Data rows begin on the row directly after the header row.
            var rindex = sheetRead.Point.HeaderFirstRowNum.Value + 1;//缓存Excel单元格索引

            // One output row is written for each distinct department across all results, in
            // first-seen order. A department with no value for a column gets an empty cell there.
            var departmentList = extractDtoList.Select(t => t.Department).Distinct();
            foreach (var department in departmentList)
            {
                // CreateRow replaces any row already at this index, so template content below the
                // header is overwritten.
                var row = sheet.CreateRow(rindex);
                // Columns are driven by the header row's cell range, and
                // GetCell(j).StringCellValue needs a text cell at every position in that range.
                // Each column is filled according to its header text.
                for (var j = rowHeadName.FirstCellNum; j < rowHeadName.LastCellNum; j++)
                {
                    var headName = rowHeadName.GetCell(j).StringCellValue;
                    var cell = row.CreateCell(j);
                    //将每一行的数据拆分到对应的单元格
                    if (headName.Replace("\n", "") == "核算单元（医生组）")
                    {
                        // Looks up the accounting unit by this sheet's name, the department and
                        // the 医生组 unit type. Line breaks are removed from the header first, so a
                        // wrapped header still matches.
                        var value = unitList.FirstOrDefault(t => t.SheetName == sheet.SheetName
                                    && t.Department == department && t.UnitType == (int)UnitType.医生组)?.AccountingUnit;
                        cell.SetCellValue(value ?? "");
                        cell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else if (headName.Replace("\n", "") == "核算单元（护理组）")
                    {
                        var value = unitList.FirstOrDefault(t => t.SheetName == sheet.SheetName
                                    && t.Department == department && t.UnitType == (int)UnitType.护理组)?.AccountingUnit;
                        cell.SetCellValue(value ?? "");
                        cell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else if (headName.Replace("\n", "") == "核算单元（医技组）")
                    {
                        var value = unitList.FirstOrDefault(t => t.SheetName == sheet.SheetName
                                    && t.Department == department && t.UnitType == (int)UnitType.医技组)?.AccountingUnit;
                        cell.SetCellValue(value ?? "");
                        cell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else if (headName == "科室名称")
                    {
                        cell.SetCellValue(department ?? "");
                        cell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else
                    {
                        //匹配： 科室+卡头名称 找出对应的收入解释
                        var revenueValue = extractDtoList.FirstOrDefault(t => t.Department == department && t.Category == headName)?.Value;
                        // A zero becomes null so it shows as an empty cell: OutToExcelCell reaches
                        // its catch on a null value and writes an empty string.
                        if (revenueValue == 0)
                            revenueValue = null;
                        OutToExcelCell(cell, revenueValue);
                        cell.CellStyle = style;
                    }
                }
                rindex++;
            }
        }
        /// <summary>
        /// Fills one 医生绩效 sheet from the module whose name equals the sheet name. Headers and
        /// factor rows are written as in WriteOtherIncome. The data, however, comes from the
        /// module's own ExtractId and ConfigId rather than from its items, and no category is
        /// passed. Each result row must therefore carry its own Category, which is matched against
        /// the header text.
        /// </summary>
        private void WriteIncome(ISheet sheet, int hospitalId, List<AccountUnitEntity> unitList, IPerSheetDataRead sheetRead, per_allot allot, List<mod_module> moduleList, List<sys_hospitalconfig> hospitalConfigList)
        {
            var module = moduleList.FirstOrDefault(t => t.ModuleName == sheet.SheetName && t.HospitalId == hospitalId);
            if (module is null) return;
            var moditemList = perforModitemRepository.GetEntities(t => t.ModuleId == module.Id);
            if (moditemList is null || !moditemList.Any()) return;

            var rowHeadNurse = sheet.GetRow(sheetRead.Point.AccountingUnit.First(t => t.UnitType == SheetUnitType.护理组.ToString()).FactorRow.Value);
            var rowHeadDoctor = sheet.GetRow(sheetRead.Point.AccountingUnit.First(t => t.UnitType == SheetUnitType.医生组.ToString()).FactorRow.Value);
            var rowHeadTechn = sheet.GetRow(sheetRead.Point.AccountingUnit.First(t => t.UnitType == SheetUnitType.医技组.ToString()).FactorRow.Value);

            // GetOrCreate tolerates a missing header row or header cells. The three factor rows,
            // by contrast, must exist, because GetOrCreate is then called on them.
            var rowHeadName = GetOrCreate(sheet, sheetRead.Point.HeaderFirstRowNum.Value);
            var cindex = sheetRead.Point.HeaderFirstCellNum.Value + 4; //缓存Excel单元格索引
            logManageService.WriteMsg("提取绩效数据", "写入列头信息 -- " + module.ModuleName, (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
            logger.LogInformation("提取绩效数据 写入列头信息 -- " + module.ModuleName);
            foreach (var item in moditemList)
            {
                var cellHead = GetOrCreate(rowHeadName, cindex);
                cellHead.SetCellValue(item.ItemName);
                cellHead.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.列头, CellFormat.默认);

                var cellDoctor = GetOrCreate(rowHeadDoctor, cindex);
                cellDoctor.SetCellValue((double)(item.FactorValue1 ?? 0));
                cellDoctor.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);

                var cellNurse = GetOrCreate(rowHeadNurse, cindex);
                cellNurse.SetCellValue((double)(item.FactorValue2 ?? 0));
                cellNurse.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);

                var cellTechn = GetOrCreate(rowHeadTechn, cindex);
                cellTechn.SetCellValue((double)(item.FactorValue3 ?? 0));
                cellTechn.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);

                cindex++;
            }
            // Fetches the script linked to the module itself. When none exists, the sheet keeps
            // only its headers.
            var extractList = perforModextractRepository.GetEntities(t => module.ExtractId == t.Id);
            if (extractList == null || extractList.Count == 0) return;
            var extractDtoList = new List<ExtractDto>(); 
            foreach (var item in extractList)
            {
                logManageService.WriteMsg("提取绩效数据", "执行SQL脚本获取数据 -- " + module.ModuleName, (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
                logger.LogInformation("提取绩效数据 执行SQL脚本获取数据 -- " + module.ModuleName);
               
                // The database config comes from the module, not from an item, so every script for
                // this sheet runs against the same database.
                var hospitalConfig = hospitalConfigList.FirstOrDefault(t => t.Id == module.ConfigId);
                if (hospitalConfig == null) continue;
                // No category is passed, so an ExecuteType 2 script would have every row's
                // Category set to null and match no header.
                var result = QueryDatabase(hospitalConfig, item, allot);
                if (result != null)
                    extractDtoList.AddRange(result);
            }


            //-------------------写入核算单元和科室名称--------------------
            logManageService.WriteMsg("提取绩效数据", "填充数据 -- " + module.ModuleName, (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
            logger.LogInformation("提取绩效数据 填充数据 -- " + module.ModuleName);
            var rindex = sheetRead.Point.HeaderFirstRowNum.Value + 1;//缓存Excel单元格索引


            var departmentList = extractDtoList.Select(t => t.Department).Distinct();
            foreach (var department in departmentList)
            {
                var row = sheet.CreateRow(rindex);
                for (var j = rowHeadName.FirstCellNum; j < rowHeadName.LastCellNum; j++)
                {
                    var headName = rowHeadName.GetCell(j).StringCellValue;
                    var cell = row.CreateCell(j);
                    //将每一行的数据拆分到对应的单元格
                    if (headName.Replace("\n", "") == "核算单元（医生组）")
                    {
                        // Accounting units are matched within this sheet's name, so the same
                        // department can map to different units on different sheets.
                        var value = unitList.FirstOrDefault(t => t.SheetName == sheet.SheetName
                                    && t.Department == department && t.UnitType == (int)UnitType.医生组)?.AccountingUnit;
                        cell.SetCellValue(value ?? "");
                        cell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else if (headName.Replace("\n", "") == "核算单元（护理组）")
                    {
                        var value = unitList.FirstOrDefault(t => t.SheetName == sheet.SheetName
                                    && t.Department == department && t.UnitType == (int)UnitType.护理组)?.AccountingUnit;
                        cell.SetCellValue(value ?? "");
                        cell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else if (headName.Replace("\n", "") == "核算单元（医技组）")
                    {
                        var value = unitList.FirstOrDefault(t => t.SheetName == sheet.SheetName
                                    && t.Department == department && t.UnitType == (int)UnitType.医技组)?.AccountingUnit;
                        cell.SetCellValue(value ?? "");
                        cell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else if (headName == "科室名称")
                    {
                        cell.SetCellValue(department ?? "");
                        cell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else
                    {
                        //匹配： 科室+卡头名称 找出对应的收入解释
                        var revenueValue = extractDtoList.FirstOrDefault(t => t.Department == department && t.Category == headName)?.Value;
                        if (revenueValue == 0)
                            revenueValue = null;
                        OutToExcelCell(cell, revenueValue);
                        cell.CellStyle = style;
                    }
                }
                rindex++;
            }
        }
        /// <summary>
        /// Returns the cell at index, creating it when the row has none there. An existing cell is
        /// reused, and its style changes only if the caller sets one.
        /// </summary>
        ICell GetOrCreate(IRow row, int index)
        {
            var cell = row.GetCell(index);
            if (cell == null)
            {
                cell = row.CreateCell(index);
            }
            return cell;
        }
        /// <summary>
        /// Row counterpart of the cell helper: it reuses the row at index or creates it, whereas
        /// calling CreateRow alone would replace an existing row.
        /// </summary>
        IRow GetOrCreate(ISheet sheet, int index)
        {
            var row = sheet.GetRow(index);
            if (row == null)
            {
                row = sheet.CreateRow(index);
            }
            return row;
        }

        /// <summary>
        /// 获取动态参数
        /// </summary>
        private Dictionary<string, string> GetParameters(per_allot allot)
        {
            // Builds the allotment's month bounds: begin is the first day of its month and end is
            // the first day of the next month. AddMonths rolls month 12 over to January of the
            // following year.
            var date = new DateTime(allot.Year, allot.Month, 1);
            // The values are wrapped in single quotes because they are pasted into the script text
            // as SQL literals, not bound as parameters.
            return new Dictionary<string, string>()
            {
                { "@beginTime", "'" + date.ToString("yyyy-MM-dd") + "'" },
                { "@endTime", "'" + date.AddMonths(1).ToString("yyyy-MM-dd") + "'" }
            };
        }
        /// <summary>
        /// Fills one 工作量 sheet from the module named like the sheet. The layout differs from the
        /// income sheets: there is a single factor row directly under the header row, item columns
        /// start two cells right of the first header cell, and data starts on the second row under
        /// the header. Scripts run once per item with the item name as category. Only columns whose
        /// header matches a returned category get the shared data style.
        /// </summary>
        private void WriteWorkload(ISheet sheet, int hospitalId, List<AccountUnitEntity> unitList, IPerSheetDataRead sheetRead, per_allot allot, List<mod_module> moduleList, List<sys_hospitalconfig> hospitalConfigList)
        {
            var module = moduleList.FirstOrDefault(t => t.ModuleName == sheet.SheetName && t.HospitalId == hospitalId);
            if (module is null) return;
            var moditemList = perforModitemRepository.GetEntities(t => t.ModuleId == module.Id);
            if (moditemList is null || !moditemList.Any()) return;

            var rowHeadName = GetOrCreate(sheet, sheetRead.Point.HeaderFirstRowNum.Value);
            // The factor row is the row right under the header row. With the header on row 2,
            // factors go on row 3 and data starts on row 4.
            var rowHeadValue = GetOrCreate(sheet, sheetRead.Point.HeaderFirstRowNum.Value + 1);
            logManageService.WriteMsg("提取绩效数据", "写入列头信息 -- " + module.ModuleName, (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
            logger.LogInformation("提取绩效数据 写入列头信息 -- " + module.ModuleName);
            var cindex = sheetRead.Point.HeaderFirstCellNum.Value + 2;//缓存Excel单元格索引
            foreach (var item in moditemList)
            {
                var cellHead = GetOrCreate(rowHeadName, cindex);
                cellHead.SetCellValue(item.ItemName);
                cellHead.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.列头, CellFormat.默认);

                // Only FactorValue1 is used here. The cell keeps the header style type, but with
                // the 数字2 format.
                var cellFactor = GetOrCreate(rowHeadValue, cindex);
                cellFactor.SetCellValue((double)(item.FactorValue1 ?? 0));
                cellFactor.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.列头, CellFormat.数字2);

                cindex++;
            }
            // Uses the same per-item scheme as WriteOtherIncome: a shared script runs once for
            // each item that references it.
            var extractIdList = moditemList.Select(t => t.ExtractId).Distinct().ToList();
            var extractList = perforModextractRepository.GetEntities(t => extractIdList.Contains(t.Id));
            if (extractList == null || extractList.Count == 0) return;
            var extractDtoList = new List<ExtractDto>();
            foreach (var item in extractList)
            {
                //取出modulesheet里抽取语句对应的moditem

                var itemlist = moditemList.Where(t => t.ExtractId == item.Id);
                if (itemlist is null || itemlist.Count() == 0) continue;
                foreach (var moditem in itemlist)
                {
                    logManageService.WriteMsg("提取绩效数据", "执行SQL脚本获取数据 -- " + module.ModuleName, (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
                    logger.LogInformation("提取绩效数据 执行SQL脚本获取数据 -- " + module.ModuleName + "，");
                    var hospitalConfig = hospitalConfigList.FirstOrDefault(t => t.Id == moditem.ConfigId);
                    if (hospitalConfig == null) continue;
                    var result = QueryDatabase(hospitalConfig, item, allot, moditem.ItemName);
                    if (result != null)
                        extractDtoList.AddRange(result);
                }
            }

            //-------------------写入核算单元和科室名称--------------------      
            var lstCat = new List<string>();
            // lstCat collects the item names that appear as a Category in the results. It stays
            // empty when no script returned rows.
            var resultCat = extractDtoList?.Select(t => t.Category);
            if (resultCat != null && resultCat.Any())
            {
                // Intersect keeps item order and drops duplicates, so an item name without any
                // returned row is left out, and its data cells get no explicit style.
                var catList = moditemList.Select(t => t.ItemName).Intersect(resultCat.Distinct());
                lstCat = catList?.ToList();
            }
            logManageService.WriteMsg("提取绩效数据", "填充数据 -- " + module.ModuleName, (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
            logger.LogInformation("提取绩效数据 填充数据 -- " + module.ModuleName);
            var rindex = sheetRead.Point.HeaderFirstRowNum.Value + 2;//缓存Excel单元格索引
            var departmentList = extractDtoList.Select(t => t.Department).Distinct();
            foreach (var department in departmentList)
            {
                //写入每一行数据
                var row = sheet.CreateRow(rindex);
                for (var j = rowHeadName.FirstCellNum; j < rowHeadName.LastCellNum; j++)
                {
                    var headName = rowHeadName.GetCell(j).StringCellValue;
                    var cell = row.CreateCell(j);
                    //将每一行的数据拆分到对应的单元格
                    if (headName == "核算单元")
                    {
                        // There is only one accounting-unit column here, matched by sheet name and
                        // department alone. The first entry for the department wins, whatever its
                        // unit type.
                        var value = unitList.FirstOrDefault(t => t.SheetName == sheet.SheetName
                                    && t.Department == department)?.AccountingUnit;
                        cell.SetCellValue(value ?? "");
                        cell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else if (headName == "科室名称")
                    {
                        cell.SetCellValue(department ?? "");
                        cell.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                    }
                    else
                    {
                        //匹配： 科室+卡头名称 找出对应的收入解释
                        var revenueValue = extractDtoList.FirstOrDefault(t => t.Department == department && t.Category == headName)?.Value;
                        // Zero becomes null and is written as an empty cell, as on the income
                        // sheets.
                        OutToExcelCell(cell, (revenueValue == 0 ? null : revenueValue));
                        // Value cells under headers that match no returned category keep the
                        // default style of a newly created cell.
                        if (lstCat != null && lstCat.Contains(headName))
                        {
                            cell.CellStyle = style;
                        }

                    }
                }

                rindex++;
            }
        }

        /// <summary>
        /// 执行sql语句
        /// </summary>
        /// <param name="config"></param>
        /// <param name="extract"></param>
        /// <param name="allot"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        private List<ExtractDto> QueryDatabase(sys_hospitalconfig config, mod_extract extract, per_allot allot, string category = null)
        {
            // Runs one extraction script against the hospital database described by config and
            // returns its rows, or null when it returns none. The allotment's month bounds are
            // pasted into the script text first. For ExecuteType 2, every row's Category is
            // replaced by the category argument, which is how item-based callers label rows with
            // the item name.
            string script = extract.ExecuteScript;
            var parameters = GetParameters(allot);
            using (IDbConnection connection = ConnectionBuilder.Create((DatabaseType)config.DataBaseType, config.DbSource, config.DbName, config.DbUser, config.DbPassword))
            {
                //替换脚本中的动态参数
                foreach (var item in parameters)
                {
                    // The key is used as a regular-expression pattern and matched
                    // case-insensitively, so a placeholder written as @BEGINTIME is replaced as
                    // well.
                    script = Regex.Replace(script, item.Key, item.Value,RegexOptions.IgnoreCase);
                }
                // Logged after substitution, so the log shows the exact text sent to the database.
                logger.LogInformation("提取绩效数据 SQL脚本" + script + "，");
                // Dapper maps result columns onto ExtractDto properties by name, so a script's
                // columns must be named after the Department, Category and Value properties the
                // callers read. commandTimeout is given in seconds.
                var result = connection.Query<ExtractDto>(script, commandTimeout: 20000);
                
                // An empty result yields null rather than an empty list; every caller checks for
                // null before AddRange.
                if (result != null && result.Count() > 0)
                {
                    if (extract.ExecuteType == 2)
                    {
                        foreach (var item in result)
                        {
                            item.Category = category;
                        }
                    }
                    return result.ToList();
                }
            }
            return null;
        }
        /// <summary>
        /// Prepares the 成本支出表 sheet. It writes the module's item names into the header row and
        /// their three group factors into the factor rows, starting four cells right of the first
        /// header cell. It runs no scripts and writes no data rows.
        /// </summary>
        private void WriteExpend(ISheet sheet, int hospitalId, IPerSheetDataRead sheetRead)
        {
            var module = perforModmoduleRepository.GetEntity(t => t.SheetType == (int)SheetType.成本支出表 && t.HospitalId == hospitalId);
            if (module == null) return;
            var moditemList = perforModitemRepository.GetEntities(t => t.ModuleId == module.Id);
            if (moditemList is null || !moditemList.Any()) return;
            var rowHeadNurse =
                sheet.GetRow(
                    sheetRead.Point.AccountingUnit.First(t => t.UnitType == SheetUnitType.护理组.ToString()).FactorRow
                        .Value);
            var rowHeadDoctor =
                sheet.GetRow(
                    sheetRead.Point.AccountingUnit.First(t => t.UnitType == SheetUnitType.医生组.ToString()).FactorRow
                        .Value);
            var rowHeadTechn =
                sheet.GetRow(
                    sheetRead.Point.AccountingUnit.First(t => t.UnitType == SheetUnitType.医技组.ToString()).FactorRow
                        .Value);
            // Plain GetRow is used here, so the template must already contain the header row;
            // GetOrCreate on a null row would fail.
            var rowHeadName = sheet.GetRow(sheetRead.Point.HeaderFirstRowNum.Value);
            var cindex = sheetRead.Point.HeaderFirstCellNum.Value + 4; //缓存Excel单元格索引
            logManageService.WriteMsg("提取绩效数据", "写入列头信息 -- " + module.ModuleName, (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
            logger.LogInformation("提取绩效数据 写入列头信息 -- " + module.ModuleName);
            foreach (var item in moditemList)
            {
                var cellHead = GetOrCreate(rowHeadName, cindex);
                cellHead.SetCellValue(item.ItemName);
                cellHead.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.列头, CellFormat.默认);

                var cellDoctor = GetOrCreate(rowHeadDoctor, cindex);
                cellDoctor.SetCellValue((double)(item.FactorValue1 ?? 0));
                cellDoctor.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);

                var cellNurse = GetOrCreate(rowHeadNurse, cindex);
                cellNurse.SetCellValue((double)(item.FactorValue2 ?? 0));
                cellNurse.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);

                var cellTechn = GetOrCreate(rowHeadTechn, cindex);
                cellTechn.SetCellValue((double)(item.FactorValue3 ?? 0));
                cellTechn.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.系数, CellFormat.百分比);

                cindex++;
            }
        }

        /// <summary>
        /// Copies the bundled template into Files/{hospitalId}/autoextract under the application
        /// base directory. It returns the copy's path together with the path where the filled
        /// workbook is to be saved. The two names take separate millisecond timestamps, so their
        /// numeric parts can differ.
        /// </summary>
        private (string, string) CopyOriginalFile(int hospitalId)
        {
            var originalFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", "医院绩效模板.xlsx");
            // The per-hospital folder is created before the template is copied into it.
            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files", $"{hospitalId}", "autoextract");
            FileHelper.CreateDirectory(filePath);
            var toFile = Path.Combine(filePath, "Template" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xlsx");
            //把原始文件拷贝到新的位置
            FileHelper.Copy(originalFile, toFile);
            //生成提取结果文件名
            var extractFile = Path.Combine(filePath, "绩效提取数据" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xlsx");
            return (toFile, extractFile);
        }

        /// <summary>
        /// Copies the previous allotment's employee rows into the sheet, one row per employee from
        /// DataFirstRowNum on. Each header cell's text selects, through dicHeadToCol, the property
        /// written in its column. The header row may order and subset these columns freely, but
        /// each of its cells must hold one of the keys.
        /// </summary>
        private void WriteEmployee(ISheet sheet, int allotLastId, IPerSheetDataRead sheetRead)
        {
            //列头字段和属性字段映射
            var dicHeadToCol = new Dictionary<string, Func<im_employee, object>>()
            {
                ["核算单元"] = t => t.AccountingUnit,
                ["医生姓名"] = t => t.DoctorName,
                ["职称"] = t => t.JobTitle,
                ["绩效基数核算参考对象"] = t => t.FitPeople,
                ["绩效基数核算系数"] = t => t.FitPeopleRatio,
                ["人员分类"] = t => t.AccountType,
                ["岗位系数"] = t => t.PostCoefficient,
                ["参加工作时间"] = t => t.WorkTime,
                ["考核得分率"] = t => t.ScoreAverageRate,
                ["出勤率"] = t => t.Attendance,
                ["其他绩效"] = t => t.OtherPerfor,
                ["医院奖罚"] = t => t.Punishment,
                ["调节系数"] = t => t.Adjust
            };
            logManageService.WriteMsg("提取绩效数据", "填充数据 -- 人员信息", (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
            logger.LogInformation("提取绩效数据 填充数据 -- 人员信息");
            // The previous allotment's rows are ordered by AccountType, so employees of one type
            // stay together.
            var list = this.perforImemployeeRepository.GetEntities(t => t.AllotID == allotLastId)
                          ?.OrderBy(t => t.AccountType).ToList();
            for (int i = 0; i < list.Count; i++)
            {
                // The header row is read again for each employee. Values are written to the same
                // column index as their header cell.
                var row = sheet.GetRow(sheetRead.Point.HeaderFirstRowNum.Value);
                var cells = row.Cells;

                // Employee i goes to row DataFirstRowNum + i. With DataFirstRowNum 3, the first
                // three employees fill rows 3, 4 and 5.
                var index = sheetRead.Point.DataFirstRowNum.Value + i;
                var rowNew = sheet.CreateRow(index);
                //将列头遍历，生成数据行单元格
                foreach (var cell in cells)
                {
                    //通过列头查找字段索引 
                    var map = dicHeadToCol.FirstOrDefault(t => t.Key == cell.StringCellValue);
                    //获取单元格的值
                    var value = map.Value.Invoke(list[i]) ?? "";
                    // Null properties were turned into an empty string above and are written as
                    // empty text; other values are written according to their runtime type.
                    ICell cellNew = rowNew.CreateCell(cell.ColumnIndex);
                    //往excel单元格填充值
                    OutToExcelCell(cellNew, value);
                    cellNew.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                }
            }
        }

        /// <summary>
        /// Fills the 特殊核算单元绩效测算表 sheet from the hospital's mod_special entries, one row per entry
        /// sorted by department. Each entry's script runs with its Target as category. The 人数
        /// column sums the Value of every result row whose department equals the entry's. Old
        /// merged regions below the header are removed, then consecutive rows of one department are
        /// merged vertically in every column except 量化指标, 数量 and 量化指标绩效分值.
        /// </summary>
        private void WriteSpecialUnit(ISheet sheet, int hospitalId, per_allot allot, IPerSheetDataRead sheetRead, List<sys_hospitalconfig> hospitalConfigList)
        {
            //列头字段和属性字段映射
            var dicHeadToCol = new Dictionary<string, Func<mod_special, List<ExtractDto>, object>>()
            {
                ["科室"] = (special, extractDtos) => special.Department,
                ["人数"] = (special, extractDtos) => extractDtos.Where(t => special.Department == t.Department).Sum(t => t.Value),
                ["量化指标"] = (special, extractDtos) => special.Target,
                ["量化指标绩效分值"] = (special, extractDtos) => special.TargetFactor,
                ["调节系数"] = (special, extractDtos) => special.AdjustFactor
            };
            var list = perforModspecialRepository.GetEntities(t => t.HospitalId == hospitalId)
                        ?.OrderBy(t => t.Department).ToList();
            if (list is null || list.Count == 0) return;

            //取出历史绩效数据
            var extractIdList = list.Select(t => t.ExtractId).Distinct().ToList();
            var extractList = perforModextractRepository.GetEntities(t => extractIdList.Contains(t.Id));
            // If none of the entries' scripts exist, the sheet is left as it is in the template,
            // even though the department and target columns need no query.
            if (extractList is null || extractList.Count == 0) return;
            //记录上个绩效的数据
            var extractDtoList = new List<ExtractDto>();
            // Each script runs once for each entry that references it, with that entry's Target as
            // the category.
            foreach (var item in extractList)
            {
                //遍历每一项SQL //取出modulesheet里抽取语句对应的moditem
                var itemlist = list.Where(t => t.ExtractId == item.Id);
                if (itemlist is null || itemlist.Count() == 0) continue;
                foreach (var moditem in itemlist)
                {
                    logManageService.WriteMsg("提取绩效数据", "执行SQL脚本获取数据 -- 特殊核算单元绩效测算表", (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
                    logger.LogInformation("提取绩效数据 执行SQL脚本获取数据 -- 特殊核算单元绩效测算表，");
                    var hospitalConfig = hospitalConfigList.FirstOrDefault(t => t.Id == moditem.ConfigId);
                    if (hospitalConfig == null) continue;
                    var result = QueryDatabase(hospitalConfig, item, allot, moditem.Target);
                    if (result != null)
                        extractDtoList.AddRange(result);

                }
            }


            //清除特殊核算表 已有的合并单元格
            //GetMergedRegion start from the last to the head
            for (int i = sheet.NumMergedRegions - 1; i >= 0; i--)
            {
                //如果大于表头 那么需要清除合并
                if (sheet.GetMergedRegion(i).FirstRow > sheetRead.Point.HeaderFirstRowNum)
                {
                    // Removing a region shifts the indexes of the regions after it, and the
                    // backward walk has already passed those. Regions that start on or above the
                    // header row are kept, so merged header cells survive.
                    sheet.RemoveMergedRegion(i);
                }
            }
            //对特殊核算按科室分组求和
            var list4Range = list.GroupBy(t => new { Department = t.Department }).Select(group => new
            {
                group.Key.Department,
                Count = group.Count()
            }).OrderBy(t => t.Department);

            // index is the first row of the department group being written and groupLastRow is its
            // last row; both start at the first data row.
            var index = sheetRead.Point.DataFirstRowNum.Value;
            var groupLastRow = sheetRead.Point.DataFirstRowNum.Value;
            //将列头遍历，生成数据行单元格
            logManageService.WriteMsg("提取绩效数据", "填充数据 -- 特殊核算单元绩效测算表", (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
            logger.LogInformation("提取绩效数据 填充数据 -- 特殊核算单元绩效测算表");
            // Trace with DataFirstRowNum 5 and departments A, A, B. Row 5 starts A, groupLastRow
            // becomes 6, the columns are merged over rows 5 to 6 and index moves to 7. Row 6 is
            // not a group start. Row 7 starts B with groupLastRow 7, needs no merge, and index
            // becomes 8.
            for (int i = 0; i < list.Count; i++)
            {
                var row = sheet.GetRow(sheetRead.Point.HeaderFirstRowNum.Value);
                var cells = row.Cells;
                var rowIndex = sheetRead.Point.DataFirstRowNum.Value + i;
                var rowNew = sheet.CreateRow(rowIndex);
                // j counts header cells from zero and serves as the output column, so columns line
                // up with the headers only when the header row's cells start at column 0 with no
                // gaps.
                var j = 0;
                foreach (var cell in cells)
                {
                    object value = null;
                    // A header that is not a key leaves value null, which OutToExcelCell writes as
                    // an empty cell without the shared style.
                    if (dicHeadToCol.ContainsKey(cell.StringCellValue))
                    {
                        var map = dicHeadToCol.First(t => t.Key == cell.StringCellValue);
                        value = map.Value(list[i], extractDtoList) ?? "";
                        //只有科室合并
                        if (map.Key == "科室" && rowIndex == index)
                        {
                            // The group size is looked up only on a group's first row, comparing
                            // department names as strings. Columns that come before 科室 in header
                            // order are checked while groupLastRow still ends the previous group
                            // (index - 1), so those columns are never merged.
                            var count = list4Range.First(t => t.Department.ToString() == value.ToString()).Count;
                            groupLastRow = index + count - 1;
                        }
                    }
                    // A merge is added only on a group's first row and only when the group spans
                    // more than one row; a single-row group keeps plain cells.
                    if (!new List<string>() { "量化指标", "数量", "量化指标绩效分值" }.Contains(cell.StringCellValue) && rowIndex == index && groupLastRow > index)
                    {
                        var cellRangeAddress = new CellRangeAddress(index, groupLastRow, j, j);
                        sheet.AddMergedRegion(cellRangeAddress);
                    }
                    // Later rows of a merged group still get their own cells and values, but only
                    // the top cell of a merged region is displayed.
                    var cellNew = rowNew.CreateCell(j);
                    OutToExcelCell(cellNew, value);

                    if (dicHeadToCol.ContainsKey(cell.StringCellValue))
                        cellNew.CellStyle = style;
                    j++;
                }

                // On a row inside a group, groupLastRow is unchanged, so index stays on the row
                // after the group until the next group begins.
                index = groupLastRow + 1;
            }
        }

        /// <summary>
        /// Copies the previous allotment's im_accountbasic rows into the clinical sheet, one row
        /// per record from DataFirstRowNum on, ordered by unit type and then by doctor accounting
        /// unit. The mapping reads only the doctor-side fields of each record. As in WriteEmployee,
        /// every header cell's text must be a key of dicHeadToCol.
        /// </summary>
        private void WriteAccountBasic(ISheet sheet, int allotLastId, IPerSheetDataRead sheetRead)
        {
            //列头字段和属性字段映射
            var dicHeadToCol = new Dictionary<string, Func<im_accountbasic, object>>()
            {
                ["核算单元类型"] = t => t.UnitType,
                ["核算单元"] = t => t.DoctorAccountingUnit,
                ["科室名称"] = t => t.Department,
                ["科主任/护士长人数"] = t => t.DoctorDirectorNumber,
                ["核算单元人员数量"] = t => t.DoctorNumber,
                ["预算比例"] = t => t.DoctorBasicFactor,
                ["倾斜系数"] = t => t.DoctorSlopeFactor,
                ["效率绩效系数"] = t => t.DoctorEffic,
                ["规模绩效系数"] = t => t.DoctorScale,
                ["管理绩效发放系数"] = t => t.DoctorGrant,
                ["保底绩效参考标准"] = t => t.MinimumReference,
                ["保底绩效系数"] = t => t.MinimumFactor,
                ["其他绩效1"] = t => t.DoctorOtherPerfor1,
                ["考核得分率"] = t => t.DoctorScoringAverage,
                ["医院奖罚"] = t => t.DoctorExtra,
                ["其他绩效2"] = t => t.DoctorOtherPerfor2,
                ["调节系数"] = t => t.DoctorAdjustFactor
            };
            logManageService.WriteMsg("提取绩效数据", "填充数据 -- 临床科室医护绩效测算表", (int)LogType.进度信息, AllotId, "ReceiveMessage",false);
            logger.LogInformation("提取绩效数据 填充数据 -- 临床科室医护绩效测算表");
            var list = this.perforImaccountbasicRepository.GetEntities(t => t.AllotID == allotLastId)?
                        .OrderBy(t => t.UnitType).ThenBy(t => t.DoctorAccountingUnit).ToList();

            //将列头遍历，生成数据行单元格
            for (int i = 0; i < list.Count; i++)
            {
                var row = sheet.GetRow(sheetRead.Point.HeaderFirstRowNum.Value);
                var cells = row.Cells;
                var index = sheetRead.Point.DataFirstRowNum.Value + i;
                var rowNew = sheet.CreateRow(index);
                //将列头遍历，生成数据行单元格
                foreach (var cell in cells)
                {
                    //通过列头查找字段索引 
                    var map = dicHeadToCol.FirstOrDefault(t => t.Key == cell.StringCellValue);
                    //获取单元格的值
                    var value = map.Value.Invoke(list[i]) ?? "";
                    // UnitType is shown by name: 1 gives 医生组, 2 gives 护理组, and any other value,
                    // including an empty one, gives 医技组.
                    if (cell.StringCellValue == "核算单元类型")
                    {
                        value = value.ToString() == "1" ? "医生组" : value.ToString() == "2" ? "护理组" : "医技组";
                    }
                    ICell cellNew = rowNew.CreateCell(cell.ColumnIndex);
                    //往excel单元格填充值
                    OutToExcelCell(cellNew, value);
                    cellNew.CellStyle = CellStyle.CreateCellStyle(workbook, StyleType.默认, CellFormat.默认);
                }
            }
        }
        /// <summary>
        /// Writes obj into cell according to its runtime type. Strings stay text, and DateTime
        /// values become text in yyyy/M/d form rather than Excel dates. Booleans stay booleans,
        /// Int16, Int32, Int64 and Byte become numbers through int parsing, and Decimal and Double
        /// become doubles. DBNull and any other type, such as Single, give an empty string.
        /// </summary>
        public void OutToExcelCell(ICell cell, object obj)
        {
            // strVal is computed before the try so the catch can still write it; for null it is
            // the empty string.
            string strVal = obj == null ? "" : obj.ToString();
            try
            {
                // For a null obj this call throws NullReferenceException, and the catch turns that
                // into an empty cell. Callers rely on this to blank out the zero values they map
                // to null.
                string type = obj.GetType().ToString();
                switch (type)
                {
                    case "System.String"://字符串类型
                        cell.SetCellValue(strVal);
                        break;
                    case "System.DateTime"://日期类型
                        DateTime dateV;
                        // The value is turned into text and parsed back with the current culture
                        // before it is written as a yyyy/M/d string.
                        DateTime.TryParse(strVal, out dateV);
                        cell.SetCellValue(dateV.ToString("yyyy/M/d"));
                        break;
                    case "System.Boolean"://布尔型
                        bool boolV = false;
                        bool.TryParse(strVal, out boolV);
                        cell.SetCellValue(boolV);
                        break;
                    case "System.Int16"://整型
                    case "System.Int32":
                    case "System.Int64":
                    case "System.Byte":
                        int intV = 0;
                        // Because parsing goes through int, an Int64 outside the Int32 range fails
                        // TryParse and is written as 0.
                        int.TryParse(strVal, out intV);
                        cell.SetCellValue(intV);
                        break;
                    case "System.Decimal"://浮点型
                    case "System.Double":
                        double doubV = 0;
                        // Decimal passes through its string form into a double, so it keeps only
                        // double precision.
                        double.TryParse(strVal, out doubV);
                        cell.SetCellValue(doubV);
                        break;
                    case "System.DBNull"://空值处理
                        cell.SetCellValue("");
                        break;
                    default:
                        cell.SetCellValue("");
                        break;
                }

            }
            catch
            {
                cell.SetCellValue(strVal);
            }
        }

        /// <summary>
        /// Checks whether the hospital can be extracted for this allotment. It returns null when it
        /// can, or the message of the first problem found. The checks run in order: allotment,
        /// hospital, database configs, modules, module items and scripts. filePath receives the
        /// Path of the newest allotment in state 已审核 or 文件生成, or stays empty when there is none. It
        /// is set before the module checks, so it is filled even when a later check fails.
        /// </summary>
        public string Judge(int allotId, int hospitalId, int useTemplate, out string filePath)
        {
            string ResultMsg = null;
            filePath = "";
            try
            {

                if (perforPerallotRepository.GetEntity(t => t.ID == allotId) == null)
                {
                    throw new PerformanceException("AllotID错误");
                }
                if (perforHospitalRepository.GetEntity(t => t.ID == hospitalId) == null)
                {
                    throw new PerformanceException("医院ID错误");
                }
                var config = perforHospitalconfigRepository.GetEntities(t => t.HospitalId == hospitalId);
                if (config == null || config.Count == 0)
                {
                    throw new PerformanceException("当前医院暂不支持HIS数据抽取");
                }
                //判断是否已审核的绩效
                var statesArray = new int[] { (int)PerAllotStates.已审核, (int)PerAllotStates.文件生成 };//已审核绩效 允许2次抽取
                // Same selection as lastAllot in ExtractData, so the returned path belongs to the
                // allotment whose rows ExtractData would copy.
                var perallotLast = perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId && statesArray.Contains(t.States))?.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).FirstOrDefault();

                if (perallotLast != null)
                {
                    filePath = perallotLast.Path;
                }
                var module = perforModmoduleRepository.GetEntities(t => t.HospitalId == hospitalId);
                if (module is null || module.Count == 0)
                {
                    throw new PerformanceException("当前医院还未配置模版");
                }
                var moduleIdList = module.Select(t => t.Id).ToList();

                //模板项
                var moditemList = perforModitemRepository.GetEntities(t => t.ModuleId != null && moduleIdList.Contains(t.ModuleId.Value));
                if (moditemList is null || moditemList.Count == 0)
                {
                    throw new PerformanceException("当前医院还未配置模版项");
                }
                //抽取语句
                var extractIdList = moditemList.Select(t => t.ExtractId).Union(module.Select(t => t.ExtractId)).Distinct().ToList();
                var extractList = perforModextractRepository.GetEntities(t => extractIdList.Contains(t.Id));
                // Script ids come from both items and modules, as in ExtractData, so a hospital
                // whose only script is attached to a module still passes.
                if (extractList is null || extractList.Count == 0)
                {
                    throw new PerformanceException("当前医院配置模板无需抽取");
                }

            }
            catch (PerformanceException ex)
            {
                logger.LogError("提取绩效数据异常 " + ex.ToString());
                // A validation failure becomes the returned message instead of an exception.
                ResultMsg = ex.Message;
            }
            catch (Exception ex)
            {
                logger.LogError("提取绩效数据异常 " + ex.ToString());
                // Any other error is logged in full and rethrown as a plain Exception that carries
                // only the message.
                throw new Exception(ex.Message);
            }
            return ResultMsg;
        }

        /// <summary>
        /// Mails a single recipient with the given subject and body. The file is attached only when
        /// path is non-empty, which is how the failure mail goes out without an attachment.
        /// </summary>
        private void SendEmail(string mail, string path, string subject, string body)
        {
            var message = new EmailMessage
            {
                To = new List<string>() { mail },
                DisplayName = "云帆绩效平台",
                Subject = subject,
                Body = body
            };
            if (!string.IsNullOrEmpty(path))
            {
                message.Attachments = new List<string>() { path };
            }
            emailService.Send(message);
        }
    }
}

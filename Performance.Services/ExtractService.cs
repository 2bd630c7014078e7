/*
 * Builds a hospital's performance workbook by copying a template's header rows and filling the
 * rows beneath with data, then mails the result. ExtractData is the entry point. It takes the
 * sheet layout from the first-upload workbook (GetFileData) when no allot has States above zero
 * and a first record exists; otherwise it uses the stored sheets of the latest allot that has a
 * file path (GetRepositoryData). WriteExcel then opens the template, clears everything below each
 * header, refills rows and saves a timestamped copy, after which ImportData runs the hospital's
 * import scripts and an email is sent. GetFilepath applies the same first-or-latest rule to choose
 * a template path. Verify converts cell text to a number or a date string before writing, and
 * GetHeader supplies fixed header layouts for three sheet types.
 */
using AutoMapper;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Performance.Services
{
    /// <summary>
    /// Holds only readonly injected services and repositories, so each call loads what it needs
    /// from the repositories and keeps no state between calls.
    /// </summary>
    public class ExtractService :IAutoInjection
    {
        private readonly ILogger<ExtractService> logger;
        private readonly IHostingEnvironment environment;
        private readonly IEmailService emailService;
        /// <summary>
        /// Maps a worksheet name to a SheetType when the first-upload workbook is read.
        /// </summary>
        private readonly PerSheetService perSheetService;
        /// <summary>
        /// Reads header cells from a worksheet and builds the reversed header list that the data
        /// readers use.
        /// </summary>
        private readonly PerHeaderService perHeaderService;

        /// <summary>
        /// 仓储类
        /// </summary>
        private readonly PerforPersheetRepository perforPersheetRepository;
        private readonly PerforImheaderRepository perforImheaderRepository;
        private readonly PerforImemployeeRepository perforImemployeeRepository;
        /// <summary>
        /// Used here only to look up accounting units by department name for script-filled sheets.
        /// </summary>
        private readonly PerforImdataRepository perforImdataRepository;
        private readonly PerforImaccountbasicRepository perforImaccountbasicRepository;
        private readonly PerforExtractRepository perforExtractRepository;
        private readonly PerforPerfirstRepository perforPerfirstRepository;
        private readonly PerforPerallotRepository perforPerallotRepository;
        /// <summary>
        /// Source of the import scripts that ImportData runs; only rows with ScriptType 1 are used.
        /// </summary>
        private readonly PerforRepimportconfigRepository repimportconfigRepository;
        /// <summary>
        /// Holds the database connection settings (type, source, name, user, password) for each
        /// hospital.
        /// </summary>
        private readonly PerforHospitalconfigRepository perforHospitalconfigRepository;


        /// <summary>
        /// ctor
        /// </summary>
        public ExtractService(ILogger<ExtractService> logger, IHostingEnvironment environment, IEmailService emailService, PerSheetService perSheetService, PerHeaderService perHeaderService, PerforPersheetRepository perforPersheetRepository, PerforImheaderRepository perforImheaderRepository, PerforImemployeeRepository perforImemployeeRepository, PerforImdataRepository perforImdataRepository, PerforImaccountbasicRepository perforImaccountbasicRepository, PerforExtractRepository perforExtractRepository, PerforPerfirstRepository perforPerfirstRepository, PerforPerallotRepository perforPerallotRepository, PerforRepimportconfigRepository repimportconfigRepository, PerforHospitalconfigRepository perforHospitalconfigRepository)
        {
            this.logger = logger;
            this.environment = environment;
            this.emailService = emailService;
            this.perSheetService = perSheetService;
            this.perHeaderService = perHeaderService;
            this.perforPersheetRepository = perforPersheetRepository;
            this.perforImheaderRepository = perforImheaderRepository;
            this.perforImemployeeRepository = perforImemployeeRepository;
            this.perforImdataRepository = perforImdataRepository;
            this.perforImaccountbasicRepository = perforImaccountbasicRepository;
            this.perforExtractRepository = perforExtractRepository;
            this.perforPerfirstRepository = perforPerfirstRepository;
            this.perforPerallotRepository = perforPerallotRepository;
            this.repimportconfigRepository = repimportconfigRepository;
            this.perforHospitalconfigRepository = perforHospitalconfigRepository;
        }

        /// <summary>
        ///  获取提取数据的文件地址(本次提取需要的基本数据结构)
        /// </summary>
        public string GetFilepath(int hospitalId,out int type)
        {
            // The out value tells the caller where the path came from: 2 for the newest
            // first-upload record, 1 for the latest allot with a path, and 0 when an exception was
            // caught.
            try
            { 
                //首次SHEET创建
                List<per_first> firsts = perforPerfirstRepository.GetEntities(t => t.HospitalId== hospitalId);
                //绩效SHEET创建
                List<per_allot> perallots = perforPerallotRepository.GetEntities(t => t.HospitalId == hospitalId);
                //默认是绩效模板
                type = 2;
                //无绩效表或无执行还是从首次SHEET数据中获取
                if (perallots == null || !perallots.Any(t => t.States > 0))
                {
                    //首次上传
                    if (firsts != null && firsts.Any())
                    {
                        // Returns the first-upload record with the newest CreateDate; type keeps
                        // the value 2 set above.
                        return firsts.OrderByDescending(t => t.CreateDate).FirstOrDefault().Path;
                    }
                }

                // Reached when some allot has States above zero, or when no first-upload record
                // exists.
                type = 1;
                //否则从绩效SHEET中获取,获取最近的年月份执行过的绩效数据
                return perallots.Where(t => t.Path != null && t.Path != "").OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).First().Path;
            }
            catch (Exception ex)
            {
                logger.LogError("获取提取模板文件路径" + ex.ToString());
                // A type of 0 and an empty string are how a failure reaches the caller; no
                // exception escapes this method.
                type = 0;
                return "";
            }    
        }



        /// <summary>
        /// 提取数据
        /// </summary>
        public string ExtractData(int allotId,string mail, sys_hospital hospital,string firstPath)
        {
            // Runs the whole extraction for one allot. Failures do not propagate: they are logged
            // and reported by email, and the path of the saved file is returned, or an empty
            // string.
            logger.LogInformation($"提取绩效数据开始执行绩效数据提取任务{new {allotId,mail,hospital } }");
            List<PerSheet> perSheetList = new List<PerSheet>();
            // Stays empty unless WriteExcel saves the file, so callers receive an empty string on
            // any failure.
            string newpath = "";
            try
            {
                //绩效数据
                var perallot = perforPerallotRepository.GetEntities(t => t.HospitalId == hospital.ID);
                //医院配置表
                var hosConfigs = perforHospitalconfigRepository.GetEntities(t => t.HospitalId == hospital.ID);

                //首次sheet
                var persheet = perforPerfirstRepository.GetEntities(t => t.HospitalId == hospital.ID);
                //数据库执行脚本
                var doScript = perforExtractRepository.GetEntities(t => t.HospitalId == hospital.ID);
                // Extraction needs at least one hospital config. PerformanceException messages are
                // passed into the failure email text, unlike other exceptions.
                if (hosConfigs == null || !hosConfigs.Any())
                {
                    logger.LogError($"提取绩效数据 暂不支持自动提取绩效数据", "");
                    throw new PerformanceException("暂不支持自动提取绩效数据");
                }
                // Only existence is checked here. WriteExcel queries the scripts again and keeps
                // only the enabled ones.
                if (doScript == null || !doScript.Any())
                {
                    logger.LogError($"提取绩效数据 暂无该医院的配置信息和执行sql，无法进行数据提取", "");
                    throw new PerformanceException("暂无该医院的配置信息和执行sql，无法进行数据提取");
                }
                // WriteExcel gets only the first config for its script queries, while ImportData
                // receives the full list.
                var hospitalConfig = hosConfigs.First();
                string templatePath = "";

                //判断基础数据获取途径
                bool isFirst = false;
                // Same first-or-latest rule as GetFilepath: the first-upload workbook is used only
                // when no allot has States above zero and a first record exists.
                if (perallot == null || !perallot.Any(t => t.States > 0))
                {
                    if (persheet != null && persheet.Any())
                    {
                        logger.LogInformation("提取绩效数据 当前绩效为首次提取,从EXCEL中获取信息","");
                        // In this case firstPath is both the source of the layout and data and the
                        // template that is copied.
                        perSheetList = GetFileData(firstPath);
                        templatePath = firstPath;
                        isFirst = true;
                    }
                }
                if (!isFirst)
                {
                    logger.LogInformation("提取绩效数据 当前绩效为非首次提取,从数据库中获取信息", "");
                    // The latest allot with a non-empty path is chosen by Year, then by Month, and
                    // its stored sheets provide the layout.
                    if (perallot.Any(t => t.Path != null && t.Path != ""))
                    {
                        var latestAllot = perallot.Where(t => t.Path != null &&  t.Path != "").OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).First();
                        perSheetList = GetRepositoryData(latestAllot.ID);
                        // The template file is firstPath in both branches; only the source of the
                        // sheet layout and data changes.
                        templatePath = firstPath;
                    }
                    else
                    {
                        logger.LogError($"提取绩效数据 历史绩效未上传文件", "");
                        throw new PerformanceException("历史绩效未上传文件");
                    }
                }
                logger.LogInformation("提取绩效数据 基础数据提取完成，","");
                // Output goes to ContentRootPath/Files/{hospitalId}/autoextract. The directory is
                // created before the file is saved.
                string filepath = Path.Combine(environment.ContentRootPath, "Files", $"{hospital.ID}", "autoextract");

                FileHelper.CreateDirectory(filepath);
                // The millisecond timestamp in the name keeps repeated extractions from reusing a
                // file name.
                string savepath = Path.Combine(filepath, "绩效数据" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xlsx");

                // WriteExcel either returns true or throws, so this block runs whenever the file
                // was saved. The target allot is found by allotId in this hospital's allots; if it
                // is not there, First throws and the generic failure email is sent.
                if (WriteExcel(savepath, templatePath, perSheetList, hospitalConfig, hospital.ID,perallot.First(t=>t.ID==allotId), out newpath))
                {

                    logger.LogInformation("提取绩效数据 基础数据提取完成，文件保存成功" + newpath, "");
                    var allot = perallot.First(t => t.ID == allotId);
                    // Runs only after the file is saved. ImportData logs each failing script
                    // itself, so the success email still goes out.
                    ImportData(allot,hosConfigs);
                    // The success email carries the saved workbook as an attachment.
                    SendEmail(mail, newpath, hospital.HosName + "HIS数据提取成功", hospital.HosName + "在" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "成功提取。");

                }
            }
            catch (PerformanceException ex)
            {
                logger.LogError("提取绩效数据" + ex.ToString());
                // Known failures send the exception message to the recipient, without an
                // attachment.
                SendEmail(mail, "", hospital.HosName + "HIS数据提取失败", hospital.HosName + "提取数据失败，" + ex.Message + "！");
            }

            catch (Exception ex)
            {
               logger.LogError("提取绩效数据" + ex.ToString());
                // Any other exception sends a generic apology with no detail; the full exception
                // is only logged.
                SendEmail(mail, "", hospital.HosName + "HIS数据提取失败", hospital.HosName + "提取数据过程中出现异常情况，我们将尽快解决问题。给您带来的不便我们深感歉意！");
            }
            finally
            {
                //还原状态
               var allot = perforPerallotRepository.GetEntity(t => t.ID == allotId);
                if(allot != null)
                {
                    allot.IsExtracting = null;
                    perforPerallotRepository.Update(allot);
                }

            }
            return newpath;
        }

        /// <summary>
        /// 导入his数据
        /// </summary>
        /// <param name="allot"></param>
        /// <param name="configs"></param>
        public void ImportData(per_allot allot, List<sys_hospitalconfig> configs)
        {
            // The dictionary is shared by every script in the loop. @year and @month are added to
            // it by the switch below.
            Dictionary<string,object> param = new Dictionary<string, object>() { 
                { "@allotid",allot.ID},
                { "@hospitalid",allot.HospitalId }
            };
            // The query filters only by ScriptType; scripts for other hospitals drop out when no
            // matching config is found below.
            var imports = repimportconfigRepository.GetEntities(w => w.ScriptType == 1);
            foreach (var import in imports ?? new List<rep_importconfig>())
            {
                //数据源信息
                var config =configs.FirstOrDefault(w => w.HospitalId == allot.HospitalId && w.Id == import.ConfigId);
                if (config != null)
                {
                    // "1" uses the allot's own year and month, "2" the same month a year earlier,
                    // and "3" the month before (December of the year before for January). param
                    // is shared across the loop, so any other value keeps @year and @month from an
                    // earlier script. If no earlier script set them, neither is sent.
                    switch (import.TimeRange)
                    {
                        case "1":
                            param["@year"] = allot.Year;
                            param["@month"] = allot.Month;
                            break;
                        case "2":
                            param["@year"] = allot.Year-1;
                            param["@month"] = allot.Month;
                            break;
                        case "3":
                            param["@year"] = allot.Month == 1 ? allot.Year-1 : allot.Year;
                            param["@month"] = allot.Month == 1 ? 12 : allot.Month-1;
                            break;
                        default:
                            break;
                    }
                    try
                    {
                        // Each script opens its own connection, built from the database type and
                        // credentials of its matched config.
                        var dbconnection = ConnectionBuilder.Create((DatabaseType)config.DataBaseType, config.DbSource, config.DbName, config.DbUser, config.DbPassword);
                        // Dapper binds the shared dictionary as named parameters. The timeout of
                        // 3600 seconds allows up to an hour per script.
                        var dataentity = dbconnection.Query(import.ImportScript, new Dapper.DynamicParameters(param), commandTimeout: 3600);
                        // The script config, the parameters used and the returned rows go to the
                        // repository, which stores them.
                        perforPerallotRepository.ImportData(import, param, dataentity);
                    }
                    catch (Exception ex)
                    {
                        // A failing script is only logged, so the remaining scripts still run.
                        logger.LogError(ex.ToString());
                    }
                }
            }    
        }

        /// <summary>
        /// 邮箱
        /// </summary>
        /// <param name="mail"></param>
        /// <param name="path"></param>
        private void SendEmail(string mail, string path, string subject, string body)
        {
            // Every message goes to the single address given, with a fixed display name.
            var email = new EmailMessage()
            {
                To = new List<string> { mail },
                DisplayName = "绩效助手",
                Subject = subject,
                Body = body
            };
            // An attachment is added only for a non-empty path, so failure emails carry none.
            if (!string.IsNullOrEmpty(path))
            {
                email.Attachments = new List<string> { path };
            }

            emailService.Send(email);
        }

        /// <summary>
        /// 写入到Excel中
        /// </summary>
        /// <param name="newpath"></param>
        /// <param name="originalPath"></param>
        /// <param name="sheetList"></param>
        private bool WriteExcel(string newpath, string originalPath, List<PerSheet> sheetList, sys_hospitalconfig hospitalConfig, int hospitalId, per_allot allot, out string filepath)
        {
            // Copies the template workbook, replaces everything below each matched sheet's header,
            // and saves the result to newpath. It returns true or throws.
            logger.LogInformation("提取绩效数据 开始向EXCEL中写入数据，", "");
            // This check sits outside the try, so the PerformanceException reaches ExtractData's
            // known-failure handler directly.
            if (string.IsNullOrEmpty(originalPath))
            {
                logger.LogError($"提取绩效数据" + originalPath + "文件路径无效", "");
                throw new PerformanceException(originalPath + "文件路径无效");
            }
            // Only enabled scripts for this hospital are used to fill sheets of the other sheet
            // types.
            List<sys_extract> scripts = perforExtractRepository.GetEntities(t => t.HospitalId == hospitalId && t.IsEnable==(int)Is.Yes);
            IWorkbook workbook = null;
            FileStream fs = null;
            try
            {
                // The template is opened as an .xlsx workbook from its path.
                workbook = new XSSFWorkbook(originalPath);
                foreach (var sheet in sheetList)
                {
                    // Sheets are matched by name. Template sheets without a match, and matched
                    // sheets without headers, are left untouched.
                    ISheet ixssheet = workbook.GetSheet(sheet.SheetName);
                    if (ixssheet != null && sheet.PerHeader?.Any() == true)
                    {
                        //创建行和列，写入新数据
                        logger.LogInformation("提取绩效数据列头信息写入，", "");
                        // The last header row is the largest PointRow among top-level headers and
                        // their children. For the 临床科室护理组 layout in GetHeader, parents sit on row
                        // 1 and children on row 2, so the value is 2 and data starts on row 3.
                        int maxHeaderRowNumber = sheet.PerHeader.Max(t => t.PointRow);
                        sheet.PerHeader?.ForEach(t =>
                        {
                            if (t.IsHasChildren)
                            {
                                int max = t.Children.Max(c => c.PointRow);
                                maxHeaderRowNumber = maxHeaderRowNumber > max ? maxHeaderRowNumber : max;
                            }
                        });
                        //特一科室 存在两行表头需添加
                        if (sheet.SheetType == SheetType.特一科室)
                        {
                            // 特一科室 sheets have two header rows, so one more row is kept.
                            maxHeaderRowNumber = maxHeaderRowNumber + 1;
                        }
                        //清空临床科室医护人员绩效测算表下面的内容
                        for (int m = maxHeaderRowNumber + 1; m < ixssheet.LastRowNum + 1; m++)
                        {
                            // Rows below the header are removed one by one; rows that do not exist
                            // come back as null and are skipped.
                            IRow row = ixssheet.GetRow(m);
                            if (row != null)
                            {
                                ixssheet.RemoveRow(row);
                            }
                        }
                        // The loop runs backwards because removing a merged region shifts the
                        // indexes of the regions after it. Regions that start inside the header
                        // are kept.
                        for (int i = ixssheet.NumMergedRegions - 1; i >= 0; i--)
                        {
                            if (ixssheet.GetMergedRegion(i).FirstRow > maxHeaderRowNumber)
                            {
                                ixssheet.RemoveMergedRegion(i);
                            }
                        }
                        //基础数据表
                        if (SheetType.公式计算 == sheet.SheetType && sheet.PerData != null && sheet.PerData.Any())
                        {
                            logger.LogInformation("提取绩效数据填充人员信息，", "");
                            // For this sheet type, PerData holds PerDataEmployee items; the cast
                            // throws if any item is of another type.
                            var perDatas = sheet.PerData.ConvertAll(t => (PerDataEmployee)t);
                            foreach (PerDataEmployee perData in perDatas)
                            {
                                // Each row's position comes from the item's index in the list.
                                // With a last header row of 1, the first employee goes to row 2.
                                IRow hssfRow = ixssheet.CreateRow(maxHeaderRowNumber + perDatas.IndexOf(perData) + 1);
                                // Maps header text to the property written under that header.
                                // Entries whose header is absent from the sheet are not written.
                                Dictionary<string, Func<PerDataEmployee,object>> values = new Dictionary<string, Func<PerDataEmployee, object>>() { 
                                    {"核算单元", f=>f.AccountingUnit  },
                                    { "医生姓名", f => f.DoctorName},
                                    { "职称", f => f.JobTitle},
                                    { "绩效基数核算参考对象",f=>f.FitPeople },
                                    { "绩效基数核算系数",f=>f.FitPeopleRatio },
                                    { "核算单元分类",f=>f.AccountType },
                                    { "岗位系数",f=>f.PostCoefficient },
                                    { "参加工作时间",f=>f.WorkTime},
                                    { "考核得分率",f=>f.ScoreAverageRate },
                                    { "出勤率",f=>f.Attendance },
                                    { "其他绩效",f=>f.OthePerfor},
                                    { "医院奖罚",f=>f.Punishment},
                                    { "调节系数",f=>f.Adjust }
                                };

                                foreach (string item in values.Keys)
                                {
                                    // Matching is exact on CellValue and checks top-level headers
                                    // only.
                                    var column = sheet.PerHeader.FirstOrDefault(t => t.CellValue == item);
                                    if (column != null)
                                    {
                                        // A null property becomes an empty string, which Verify
                                        // returns unchanged.
                                        string cellvalue = (values[item](perData) ?? "").ToString();
                                        // Verify returns a double or a string, and the dynamic
                                        // cast lets the runtime pick the matching SetCellValue
                                        // overload.
                                        hssfRow.CreateCell(column.PointCell).SetCellValue((dynamic)Verify(cellvalue));
                                    }
                                }
                            }
                        }
                        //临床科室护理组
                        else if (SheetType.临床科室护理组 == sheet.SheetType && sheet.PerData != null && sheet.PerData.Any())
                        {
                            logger.LogInformation("提取绩效数据 填充临床科室医护绩效测算表，", "");
                            // For this sheet type, PerData holds PerDataAccountBaisc items.
                            var perDatas = sheet.PerData.ConvertAll(t => (PerDataAccountBaisc)t);
                            //处理多级表头
                            List<PerHeader> perHeaders = new List<PerHeader>();
                            foreach (PerHeader perHeader in sheet.PerHeader)
                            {
                                if (perHeader.Children != null)
                                {
                                    // Child names are prefixed with the parent's text, so "医生组"
                                    // plus "基础系数" becomes "医生组基础系数", which matches a dictionary
                                    // key. The header objects in sheet.PerHeader are changed in
                                    // place.
                                    perHeader.Children.ForEach(f => { f.CellValue = perHeader.CellValue + f.CellValue; });
                                    // Children of all parents are gathered into one flat list;
                                    // Union drops duplicates.
                                    perHeaders = perHeaders.Union(perHeader.Children).ToList();
                                }
                            }
                            foreach (PerDataAccountBaisc perData in perDatas)
                            {
                                IRow hssfRow = ixssheet.CreateRow(maxHeaderRowNumber + perDatas.IndexOf(perData) + 1);
                                Dictionary<string, Func<PerDataAccountBaisc, object>> values = new Dictionary<string, Func<PerDataAccountBaisc, object>>() { 
                                    { "核算单元类型", v=>v.UnitType},
                                    {"核算单元", f=>f.AccountingUnit  },
                                    { "科室名称",v=>v.Department},
                                    { "医生组核算单元医生数量",f=>f.Number },
                                    { "医生组基础系数",f=>f.BasicFactor},
                                    { "医生组倾斜系数",f=> f.SlopeFactor},
                                    { "医生组其他绩效1",f=>f.OtherPerfor1},
                                    { "医生组考核得分率",f=>f.ScoringAverage },
                                    { "医生组医院奖罚",f=>f.Extra},
                                    { "医生组其他绩效2",f=>f.OtherPerfor2},
                                    { "医生组调节系数",f=>f.AdjustFactor}
                                };

                                foreach (string item in values.Keys)
                                {
                                    // Top-level headers are searched first, then the flattened
                                    // children.
                                    var column = sheet.PerHeader.FirstOrDefault(t => t.CellValue == item) ?? (perHeaders!=null? perHeaders.FirstOrDefault(t => t.CellValue == item):null);
                                    if (column != null)
                                    {
                                        string cellvalue = (values[item](perData) ?? "").ToString();
                                        // Values that match this pattern in full are not written.
                                        // "0", "0.00" and an empty string all match in full, so
                                        // those cells stay blank. For "10", the only match is the
                                        // trailing "0", which differs from the whole value, so the
                                        // cell is written.
                                        if(Regex.Match(cellvalue.Trim(), @"(0*\.0*)|0").ToString() != cellvalue.Trim())
                                        {
                                            hssfRow.CreateCell(column.PointCell).SetCellValue((dynamic)Verify(cellvalue));
                                        }
                                    }
                                }
                            }
                        }
                        //特殊科室，很多人少的科室
                        else
                        {
                            // The first enabled script whose SheetName is a substring of this
                            // sheet's name supplies the data. Sheets with no such script keep only
                            // their header.
                            if (scripts.Any(t => sheet.SheetName.Contains(t.SheetName)))
                            {
                                logger.LogInformation("提取绩效数据 执行SQL脚本获取数据，", "");
                                var doscript = scripts.First(t => sheet.SheetName.Contains(t.SheetName));
                                if (!string.IsNullOrEmpty(doscript.ExecuteScript))
                                {
                                    // The substituted SQL is stored back on the script object,
                                    // which is the one used by every later sheet that matches the
                                    // same script.
                                    doscript.ExecuteScript = ReplaceParameter(doscript.ExecuteScript,allot);
                                    logger.LogInformation("提取绩效数据 SQL脚本" + doscript.ExecuteScript + "，", "");
                                    //脚本中的列头位置
                                    List<PerHeader> perHeaders = new List<PerHeader>();
                                    // PerHeader is non-null here because of the check before the
                                    // row clearing, so the loop below can iterate it.
                                    var headers = sheet.PerHeader?.Select(t => t.Children);
                                    foreach (var header in headers)
                                    {
                                        if (header != null)
                                        {
                                            perHeaders = perHeaders.Union(header).ToList();
                                        }
                                    }
                                    //数据
                                    var dbconnection = ConnectionBuilder.Create((DatabaseType)hospitalConfig.DataBaseType, hospitalConfig.DbSource, hospitalConfig.DbName,hospitalConfig.DbUser, hospitalConfig.DbPassword);
                                    // The result is a flat list of cells, each with a row number,
                                    // a column name and a value.
                                    var dataentity = perforExtractRepository.ExecuteScript(dbconnection, doscript.ExecuteScript,"");
                                    logger.LogInformation("提取绩效数据 写入SQL脚本执行结果", "");
                                    // Accounting units are loaded once per sheet, for the distinct
                                    // values of the "科室名称" column.
                                    var accttentitys = perforImdataRepository.GetAccountingUnit(hospitalId, (int)sheet.SheetType, dataentity.Where(t=>t.ColumnName=="科室名称").Select(t=>t.Value.ToString()).Distinct().ToList());
                                    foreach (var pointRow in dataentity.Select(t => t.RowNumber).Distinct().OrderBy(t => t))
                                    {
                                        // Rows are placed by the script's own row number: with a
                                        // last header row of 1 and RowNumber 1, the row goes to
                                        // sheet row 3.
                                        IRow hssfRow = ixssheet.CreateRow(maxHeaderRowNumber + pointRow + 1);
                                        foreach (var data in dataentity.Where(t => t.RowNumber == pointRow))
                                        {
                                            // A result column is written only when a top-level
                                            // header or a flattened child header has the same
                                            // text.
                                            var column = sheet.PerHeader.FirstOrDefault(t => t.CellValue == data.ColumnName) ?? (perHeaders!=null? perHeaders.FirstOrDefault(t => t.CellValue == data.ColumnName):null);
                                            if (column != null)
                                            {
                                                hssfRow.CreateCell(column.PointCell).SetCellValue((dynamic)Verify(data.Value.ToString()));
                                            }
                                            // The department value also decides the accounting
                                            // unit written into the first columns.
                                            if (data.ColumnName == "科室名称")
                                            {
                                                // 妇产科 sheets get the doctor-group unit in column 0
                                                // and the nursing-group unit in column 1.
                                                if (sheet.SheetType == SheetType.妇产科)
                                                {
                                                    var acctt1 = accttentitys.FirstOrDefault(t => t.UnitType == (int)UnitType.医生组 && t.Department == data.Value.ToString());
                                                    if (acctt1 != null)
                                                    {
                                                        hssfRow.CreateCell(0).SetCellValue(acctt1.AccountingUnit);
                                                    }
                                                    var acctt2 = accttentitys.FirstOrDefault(t => t.UnitType == (int)UnitType.护理组 && t.Department == data.Value.ToString());
                                                    if (acctt2 != null)
                                                    {
                                                        hssfRow.CreateCell(1).SetCellValue(acctt2.AccountingUnit);
                                                    }
                                                }
                                                else if (sheet.SheetType == SheetType.特一科室)
                                                {
                                                    // 特一科室 sheets have one unit column: the doctor group
                                                    // when the sheet name contains "医生", the nursing
                                                    // group otherwise.
                                                    if (sheet.SheetName.Contains("医生"))
                                                    {
                                                        var acctt1 = accttentitys.FirstOrDefault(t => t.UnitType == (int)UnitType.医生组 && t.Department == data.Value.ToString());
                                                        if (acctt1 != null)
                                                        {
                                                            hssfRow.CreateCell(0).SetCellValue(acctt1.AccountingUnit);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        var acctt2 = accttentitys.FirstOrDefault(t => t.UnitType == (int)UnitType.护理组 && t.Department == data.Value.ToString());
                                                        if (acctt2 != null)
                                                        {
                                                            hssfRow.CreateCell(0).SetCellValue(acctt2.AccountingUnit);
                                                        }

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                logger.LogInformation("提取绩效数据 数据写入完成，开始保存文件"+newpath, "");
                // FileMode.Create creates the file, or truncates it if it already exists.
                fs = new FileStream(newpath, FileMode.Create);;
                workbook.Write(fs);
                // The out path is assigned only here, after the workbook has been written.
                filepath = newpath;
                return true;
            }
            catch (Exception ex)
            {
                logger.LogError("提取绩效数据 数据写入出现异常" + ex.ToString());
                // Errors while writing are logged and then rethrown to ExtractData.
                throw ex;
            }
            finally  //最后无论如何都会执行
            {
                // The workbook and stream are closed whether or not the write succeeded.
                workbook?.Close();
                fs?.Close();
                fs?.Dispose();
                GC.Collect();
            }
        }

        /// <summary>
        /// 替换参数
        /// </summary>
        /// <param name="executeScript"></param>
        /// <param name="allot"></param>
        private string ReplaceParameter(string executeScript, per_allot allot)
        {
            // The period is the allot's whole month: from the first day at 00:00:00 to one second
            // before the next month starts. For month 12, AddMonths rolls into January of the next
            // year, and subtracting one second lands on the 31st at 23:59:59.
            DateTime dt = new DateTime(allot.Year, allot.Month, 1);
            var begintime = dt.ToString("yyyy-MM-dd HH:mm:ss");
            var endtime = dt.AddMonths(1).AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss");
            // Replacement ignores case, and the values are inserted as quoted literals in the SQL
            // text, not as bound parameters.
            executeScript = Regex.Replace(executeScript,"@beginTime", "'"+ begintime + "'", RegexOptions.IgnoreCase);
            executeScript = Regex.Replace(executeScript, "@endTime", "'" + endtime + "'", RegexOptions.IgnoreCase);
            return executeScript;
        }

        /// <summary>
        /// 绩效数据
        /// </summary>
        private List<PerSheet> GetRepositoryData(int allotId)
        {
            // An allot with no stored sheets yields an empty list, and WriteExcel then writes
            // nothing into the template.
            List<PerSheet> list = new List<PerSheet>();
            List<per_sheet> persheets = perforPersheetRepository.GetEntities(t => t.AllotID == allotId);
            if (persheets == null || persheets.Count == 0)
            {
                return list;
            }
            foreach (per_sheet sheet in persheets)
            {
                PerSheet perSheet = new PerSheet();
                perSheet.SheetName = sheet.SheetName;
                // SheetType must have a value; the stored number is cast to the enum as is.
                perSheet.SheetType=(SheetType)sheet.SheetType.Value;
                perSheet.ModuleName = ((SheetType)sheet.SheetType.Value).GetDescription();
                List<im_header> headers = perforImheaderRepository.GetEntities(t => t.SheetID == sheet.ID);
                // Stored headers are mapped to PerHeader first. The three types below replace them
                // with the fixed layouts from GetHeader.
                perSheet.PerHeader = Mapper.Map<List<im_header>, List<PerHeader>>(headers);
                //基础数据需要单独处理
                if (SheetType.公式计算 == (SheetType)sheet.SheetType.Value)
                {
                    // 公式计算 sheets load every employee row of the allot as their data.
                    perSheet.PerHeader = GetHeader((SheetType)sheet.SheetType.Value);
                    var employees = Mapper.Map<List<im_employee>, List<PerDataEmployee>>(perforImemployeeRepository.GetEntities(t => t.AllotID == sheet.AllotID));
                    perSheet.PerData = employees?.ConvertAll<IPerData>(m => m);
                }
                //临床科室护理组表头特殊处理
                else if (SheetType.临床科室护理组 == (SheetType)sheet.SheetType.Value)
                {
                    perSheet.PerHeader = GetHeader((SheetType)sheet.SheetType.Value);
                    // 临床科室护理组 sheets load every account-basic row of the allot as their data.
                    var accountbsics = Mapper.Map<List<im_accountbasic>, List<PerDataAccountBaisc>>(perforImaccountbasicRepository.GetEntities(t => t.AllotID == sheet.AllotID));
                    perSheet.PerData = accountbsics?.ConvertAll<IPerData>(m => m);
                }
                //特殊科室表头特殊处理
                else if (SheetType.特殊科室 == (SheetType)sheet.SheetType.Value)
                {
                    // 特殊科室 sheets get the fixed header and no data. Other types keep their stored
                    // headers and also have no data, so WriteExcel fills them from scripts.
                    perSheet.PerHeader = GetHeader((SheetType)sheet.SheetType.Value);
                }
                list.Add(perSheet);
 
            }
            return list;
        }

        /// <summary>
        /// 首次数据
        /// </summary>
        private List<PerSheet> GetFileData(string path)
        {
            // A missing file raises PerformanceException, which ExtractData reports in the failure
            // email.
            if (!FileHelper.IsExistFile(path))
            {
                throw new PerformanceException(path + "文件不存在");
            }
            List<PerSheet> list = new List<PerSheet>();
            FileStream fileStream = null;
            IWorkbook workbook = null;
            try
            { 
                fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                // .xlsx files are read with XSSF; any other extension is read as the older .xls
                // format with HSSF.
                workbook = FileHelper.GetExtension(path) == ".xlsx" ? new XSSFWorkbook(fileStream) : (IWorkbook)new HSSFWorkbook(fileStream);;

                for (int i = 0; i < workbook.NumberOfSheets; i++)
                {
                    ISheet sheet = workbook.GetSheetAt(i);
                    // Each worksheet is classified by name; About sheets are skipped entirely.
                    SheetType sheetType = perSheetService.GetSheetType(sheet.SheetName);
                    //以后要显示的SHEET
                    if (SheetType.About != sheetType)
                    {
                        // The reader for the sheet type provides the header position used when
                        // reading the header.
                        IPerSheetDataRead perSheetDataRead = PerSheetDataFactory.GetDataRead(sheetType, false);
                        //读取表头
                        List<PerHeader> perHeaders = perHeaderService.GetPerHeader(sheet, perSheetDataRead.Point);
                        PerSheet perSheet = new PerSheet()
                        {
                            SheetName = sheet.SheetName,
                            SheetType = sheetType,
                            ModuleName = sheetType.GetDescription(),
                            PerHeader = perHeaders
                        };
                        //数据部分
                        if (SheetType.公式计算 == sheetType)
                        {
                            // Data is read only for 公式计算 and 临床科室护理组 sheets, using the reversed
                            // header list; other sheets carry headers only.
                            var perHeadersReverse = perHeaderService.GetPerHeaderReverse(perHeaders);
                            perSheet.PerData = perSheetDataRead.ReadData(sheet, perHeadersReverse);
                        }
                        if (SheetType.临床科室护理组 == sheetType)
                        {
                            var perHeadersReverse = perHeaderService.GetPerHeaderReverse(perHeaders);
                            perSheet.PerData = perSheetDataRead.ReadData(sheet, perHeadersReverse);
                        }

                        list.Add(perSheet);
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                // Exceptions are rethrown after the finally block closes the workbook and the
                // stream.
                throw ex;
            }
            finally
            {
               workbook?.Close();
               fileStream?.Close();
               fileStream?.Dispose();
            }
        }

        /// <summary>
        /// 写入Excel类型验证
        /// </summary>
        public object Verify(string value)
        {
            // Turns cell text into a double when it is an unsigned number, into a "yyyy/M/d"
            // string when it looks like a date, and otherwise returns it unchanged. Any conversion
            // error also returns the input.
            try
            {
                //整数 正小数 .6
                if (!string.IsNullOrEmpty(value) && Regex.Match(value.Trim(), @"([1-9]\d*\.?\d*)|(0\.\d*[1-9]?\d*)|0").ToString() == value.Trim())
                {
                    // The pattern must cover the whole trimmed text. "12.5" and "0.6" convert to
                    // doubles. "-5" matches only "5", so it stays text.
                    return value.To<double>();
                }
                else if (!string.IsNullOrEmpty(value) && Regex.Match(value.Trim(), @"(19|20)\d{2}(-|/)[01]?\d(-|/)[0123]?\d( [012]?\d\:\d{2}\:\d{2})?").ToString() == value.Trim())
                {
                    // A year starting with 19 or 20, then month and day separated by - or /, with
                    // an optional h:mm:ss time, is parsed and re-formatted without the time.
                    var date = value.To<DateTime>();
                    return date.ToString("yyyy/M/d");
                }
                else
                {
                    // Null, empty and any other text come back as given.
                    return value;
                }
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// 列头集合
        /// </summary>
        public List<PerHeader> GetHeader(SheetType sheetType)
        {
            // Fixed layouts: PointCell is the column index, and PointRow is 1 for the top header
            // row and 2 for child rows. Any other sheet type gets an empty list.
            var perHeaders = new List<PerHeader>();
            if (SheetType.公式计算 == sheetType)
            {
                // 公式计算 uses one header row of sixteen columns, from 0 to 15.
                perHeaders = new List<PerHeader>()
                {
                    new PerHeader{ CellValue="核算单元分类", MergeCell=1, MergeRow=1, PointCell=0, PointRow=1 },
                    new PerHeader{ CellValue="核算单元", MergeCell=1, MergeRow=1, PointCell=1, PointRow=1 },
                    new PerHeader{ CellValue="绩效基数核算参考对象",MergeCell=1,MergeRow=1,PointCell=2,PointRow=1},
                    new PerHeader{ CellValue="绩效基数核算系数",MergeCell=1,MergeRow=1,PointCell=3,PointRow=1},
                    new PerHeader{ CellValue="医生姓名",MergeCell=1,MergeRow=1,PointCell=4,PointRow=1},
                    new PerHeader{ CellValue="职称",MergeCell=1,MergeRow=1,PointCell=5,PointRow=1},
                    new PerHeader{ CellValue="岗位系数",MergeCell=1,MergeRow=1,PointCell=6,PointRow=1},
                    new PerHeader{ CellValue="参加工作时间",MergeCell=1,MergeRow=1,PointCell=7,PointRow=1},
                    new PerHeader{ CellValue="考核得分率",MergeCell=1,MergeRow=1,PointCell=8,PointRow=1},
                    new PerHeader{ CellValue="出勤率",MergeCell=1,MergeRow=1,PointCell=9,PointRow=1},
                    new PerHeader{ CellValue="核算单元医生数",MergeCell=1,MergeRow=1,PointCell=10,PointRow=1},
                    new PerHeader{ CellValue="工作量绩效",MergeCell=1,MergeRow=1,PointCell=11,PointRow=1},
                    new PerHeader{ CellValue="其他绩效",MergeCell=1,MergeRow=1,PointCell=12,PointRow=1},
                    new PerHeader{ CellValue="医院奖罚",MergeCell=1,MergeRow=1,PointCell=13,PointRow=1},
                    new PerHeader{ CellValue="调节系数", MergeCell=1, MergeRow=1, PointCell=14, PointRow=1},
                    new PerHeader{ CellValue="发放系数", MergeCell=1, MergeRow=1, PointCell=15, PointRow=1}
                };
            }
            else if (SheetType.临床科室护理组 == sheetType)
            {
                // 临床科室护理组 has two unit columns spanning two rows, then doctor-group children in
                // columns 2–9 and nursing-group children in columns 10–17, all on row 2.
                perHeaders = new List<PerHeader>()
                {
                    new PerHeader{ CellValue="核算单元（医生组）", MergeCell=1, MergeRow=2, PointCell=0, PointRow=1 },
                    new PerHeader{ CellValue="核算单元（护理组）", MergeCell=1, MergeRow=2, PointCell=1, PointRow=1 },
                    new PerHeader{ CellValue="医生组",MergeCell=8,MergeRow=1,PointCell=2,PointRow=1,
                        Children= new List<PerHeader>()
                        {
                             new PerHeader{ CellValue="核算单元医生数量",MergeCell=1,MergeRow=1,PointCell=2,PointRow=2},
                             new PerHeader{ CellValue="基础系数",MergeCell=1,MergeRow=1,PointCell=3,PointRow=2},
                             new PerHeader{ CellValue="倾斜系数",MergeCell=1,MergeRow=1,PointCell=4,PointRow=2},
                             new PerHeader{ CellValue="其他绩效1",MergeCell=1,MergeRow=1,PointCell=5,PointRow=2},
                             new PerHeader{ CellValue="考核得分率",MergeCell=1,MergeRow=1,PointCell=6,PointRow=2},
                             new PerHeader{ CellValue="医院奖罚",MergeCell=1,MergeRow=1,PointCell=7,PointRow=2},
                             new PerHeader{ CellValue="其他绩效2",MergeCell=1,MergeRow=1,PointCell=8,PointRow=2},
                             new PerHeader{ CellValue="调节系数",MergeCell=1,MergeRow=1,PointCell=9,PointRow=2}
                        }
                    },
                    new PerHeader{ CellValue="护理组",MergeCell=8,MergeRow=1,PointCell=3,PointRow=1,
                        Children= new List<PerHeader>()
                        {
                             new PerHeader{ CellValue="核算单元护士数量",MergeCell=1,MergeRow=1,PointCell=10,PointRow=2},
                             new PerHeader{ CellValue="基础系数",MergeCell=1,MergeRow=1,PointCell=11,PointRow=2},
                             new PerHeader{ CellValue="倾斜系数",MergeCell=1,MergeRow=1,PointCell=12,PointRow=2},
                             new PerHeader{ CellValue="其他绩效1",MergeCell=1,MergeRow=1,PointCell=13,PointRow=2},
                             new PerHeader{ CellValue="考核得分率",MergeCell=1,MergeRow=1,PointCell=14,PointRow=2},
                             new PerHeader{ CellValue="医院奖罚",MergeCell=1,MergeRow=1,PointCell=15,PointRow=2},
                             new PerHeader{ CellValue="其他绩效2",MergeCell=1,MergeRow=1,PointCell=16,PointRow=2},
                             new PerHeader{ CellValue="调节系数",MergeCell=1,MergeRow=1,PointCell=17,PointRow=2}
                        }
                    }
                };
            }
            else if (SheetType.特殊科室 == sheetType)
            {
                // 特殊科室 uses one header row of nine columns, from 0 to 8.
                perHeaders = new List<PerHeader>()
                {
                    new PerHeader{ CellValue="科室", MergeCell=1, MergeRow=1, PointCell=0, PointRow=1 },
                    new PerHeader{ CellValue="人数", MergeCell=1, MergeRow=1, PointCell=1, PointRow=1 },
                    new PerHeader{ CellValue="量化指标", MergeCell=1, MergeRow=1, PointCell=2, PointRow=1 },
                    new PerHeader{ CellValue="数量", MergeCell=1, MergeRow=1, PointCell=3, PointRow=1 },
                    new PerHeader{ CellValue="量化指标绩效分值", MergeCell=1, MergeRow=1, PointCell=4, PointRow=1 },
                    new PerHeader{ CellValue="考核得分率", MergeCell=1, MergeRow=1, PointCell=5, PointRow=1 },
                    new PerHeader{ CellValue="医院奖罚", MergeCell=1, MergeRow=1, PointCell=6, PointRow=1 },
                    new PerHeader{ CellValue="考核得分率", MergeCell=1, MergeRow=1, PointCell=7, PointRow=1 },
                    new PerHeader{ CellValue="调节系数", MergeCell=1, MergeRow=1, PointCell=8, PointRow=1 }
                };
            }
            return perHeaders;
        }
    }
}

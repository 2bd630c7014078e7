/*
 * Manages performance allocation records (per_allot) for hospitals: listing, creating, editing,
 * deleting and archiving them, and running the generation pipeline for one record. The list
 * methods map entities to response objects and turn stored extract paths into download paths using
 * the configured application options. Generate calls the import, check, compute and report
 * services in a fixed order, and it updates the record's state between phases so the stored state
 * shows how far the run got. Exceptions inside Generate are caught, logged and stored as an
 * unknown-error state instead of being rethrown. The remaining helpers read one record, its retry
 * entries, its check results and its debug log.
 */
namespace Performance.Services
{
    using AutoMapper;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.Extensions.Logging;
    using Performance.Repository;
    using System;
    using System.Collections.Generic;
    using Performance.DtoModels;
    using Microsoft.Extensions.Options;
    using Performance.DtoModels.AppSettings;
    using Performance.Infrastructure;
    using Performance.EntityModels;
    using System.Linq;
    using Performance.Services.AllotCompute;
    using LogLevel = Performance.DtoModels.LogLevel;

    /// <summary>
    /// 绩效服务类
    /// </summary>
    public class AllotService : IAutoInjection
    {
        BaiscNormService baiscNormService;
        CheckDataService checkDataService;
        ImportDataService importDataService;
        ProcessComputService processComputService;
        ResultComputeService resultComputeService;
        PerforLogdbugRepository logdbug;
        ConfigService configService;
        private readonly IHostingEnvironment _evn;
        private readonly ILogger<AllotService> _logger;
        private readonly PerforPerallotRepository _allotRepository;
        private IEmailService emailService;
        /// <summary>
        /// Supplies AbsolutePath and HttpPath, which the list methods use to turn a stored file
        /// path into a download path.
        /// </summary>
        private readonly IOptions<Application> options;
        private readonly PerforPeragainallotRepository _againallotRepository;
        readonly PerforLogcheckRepository perforLogcheckRepository;
        readonly PerforHospitalRepository perforHospitalRepository;
        /// <summary>
        /// 人均绩效基准标准（历史绩效信息做参考）
        /// </summary>
        readonly PerforResbaiscnormRepository perforResbaiscnormRepository;
        readonly PerforHospitalconfigRepository perforHospitalconfigRepository;
        readonly PerforCofdirectorRepository perforCofdirectorRepository;
        readonly LogManageService logManageService;
        readonly ReportService reportService;

        /// <summary>
        /// Every dependency is stored as given without checks, so a missing registration shows up
        /// only when a method first uses that field.
        /// </summary>
        public AllotService(PerforPerallotRepository allotRepository
            , BaiscNormService baiscNormService
            , CheckDataService checkDataService
            , ImportDataService importDataService
            , ProcessComputService processComputService
            , ResultComputeService resultComputeService
            , ConfigService configService
            , PerforLogdbugRepository logdbug
            , IHostingEnvironment evn, ILogger<AllotService> logger
            , IEmailService emailService
            , IOptions<Application> options
            , PerforPeragainallotRepository againallotRepository
            , PerforLogcheckRepository perforLogcheckRepository
            , PerforHospitalRepository perforHospitalRepository
            , PerforResbaiscnormRepository perforResbaiscnormRepository
            , PerforHospitalconfigRepository perforHospitalconfigRepository
            , LogManageService logManageService
            , ReportService reportService
            , PerforCofdirectorRepository perforCofdirectorRepository)
        {
            this._allotRepository = allotRepository;
            this._againallotRepository = againallotRepository;
            this._logger = logger;
            this._evn = evn;
            this.baiscNormService = baiscNormService;
            this.checkDataService = checkDataService;
            this.importDataService = importDataService;
            this.processComputService = processComputService;
            this.resultComputeService = resultComputeService;
            this.emailService = emailService;
            this.options = options;
            this.configService = configService;
            this.logdbug = logdbug;
            this.perforLogcheckRepository = perforLogcheckRepository;
            this.perforHospitalRepository = perforHospitalRepository;
            this.perforResbaiscnormRepository = perforResbaiscnormRepository;
            this.perforHospitalconfigRepository = perforHospitalconfigRepository;
            this.logManageService = logManageService;
            this.reportService = reportService;
            this.perforCofdirectorRepository = perforCofdirectorRepository;
        }

        /// <summary>
        /// 获取绩效列表
        /// </summary>
        /// <param name="hospitalId">医院标识</param>
        public List<AllotResponse> GetAllotList(int? hospitalId)
        {
            // A null, zero or negative id is rejected before any query. For example, hospitalId 0
            // throws with the message shown.
            if(hospitalId==null||hospitalId.Value<=0)
            {
                throw new PerformanceException("hospitalId无效");
            }
            var list = _allotRepository.GetEntities(t => t.HospitalId == hospitalId);
            // Sorts the records by descending ID, so the newest come first. The null-conditional
            // keeps a null repository result from throwing here.
            list = list?.OrderByDescending(t => t.ID).ToList();
            // The configuration lookup runs once per call, not once per record, so every record of
            // the hospital gets the same flag.
            bool isconfig = perforHospitalconfigRepository.GetEntity(t => t.HospitalId == hospitalId)==null?false:true;
            var result = Mapper.Map<List<AllotResponse>>(list);
            result?.ForEach(t =>
            {
                t.IsDown = !string.IsNullOrEmpty(t.ExtractPath);
                if (!string.IsNullOrEmpty(t.ExtractPath))
                {
                    // Replace swaps every occurrence, not only the prefix, and then the
                    // backslashes become forward slashes. For example, AbsolutePath +
                    // "\1\202403\a.xlsx" becomes HttpPath + "/1/202403/a.xlsx".
                    t.ExtractPath = t.ExtractPath.Replace(options.Value.AbsolutePath, options.Value.HttpPath).Replace("\\", "/");
                }
                // HasConfig is 3 when the hospital has a configuration row and 0 when it has none.
                t.HasConfig = isconfig?3:0;
            });
            return result;
        }

        /// <summary>
        /// 获取成功绩效列表
        /// </summary>
        /// <param name="hospitalId">医院标识</param>
        public List<AllotResponse> GetSuccAllotList(int? hospitalId)
        {
            if (hospitalId == null || hospitalId.Value <= 0)
            {
                throw new PerformanceException("hospitalId无效");
            }
            // Only records in the Archive or GenerateSucceed state are returned. The rest follows
            // the same mapping and path rewriting as GetAllotList.
            var list = _allotRepository.GetEntities(t => t.HospitalId == hospitalId&& new List<int>() { (int)AllotStates.Archive, (int)AllotStates.GenerateSucceed }.Contains(t.States));
            list = list?.OrderByDescending(t => t.ID).ToList();
            bool isconfig = perforHospitalconfigRepository.GetEntity(t => t.HospitalId == hospitalId) == null ? false : true;
            var result = Mapper.Map<List<AllotResponse>>(list);
            result?.ForEach(t =>
            {
                t.IsDown = !string.IsNullOrEmpty(t.ExtractPath);
                if (!string.IsNullOrEmpty(t.ExtractPath))
                {
                    t.ExtractPath = t.ExtractPath.Replace(options.Value.AbsolutePath, options.Value.HttpPath).Replace("\\", "/");
                }
                t.HasConfig = isconfig ? 3 : 0;
            });
            return result;
        }

        /// <summary>
        /// 添加绩效
        /// </summary>
        public per_allot InsertAllot(AllotRequest request, int userID)
        {
            // Hospital, year and month together must be unique, so a second record for the same
            // month is rejected before anything is mapped or saved.
            var find = _allotRepository.GetEntities(t => t.HospitalId == request.HospitalId && t.Year == request.Year && t.Month == request.Month);
            if (find != null && find.Count() > 0)
            {
                throw new PerformanceException("当前绩效记录已存在");
            }
            var allot = Mapper.Map<per_allot>(request);
            allot.CreateDate = DateTime.Now;
            allot.CreateUser = userID;
            // A new record always starts in the Default state, and its remark is the description
            // text of that enum value.
            allot.States = (int)AllotStates.Default;
            allot.Remark = EnumHelper.GetDescription(AllotStates.Default);
            // Add reports failure by returning false, which becomes an exception. On success the
            // same instance is returned to the caller.
            if (!_allotRepository.Add(allot))
            {
                throw new PerformanceException("保存失败");
            }
            return allot;
        }

        /// <summary>
        /// 修改绩效
        /// </summary>
        public AllotResponse UpdateAllot(AllotRequest request)
        {
            var find = _allotRepository.GetEntity(t => t.ID == request.ID);
            if (find == null)
            {
                throw new PerformanceException("当前绩效记录不存在");
            }
            // The record being edited is left out of the duplicate check, so saving it with an
            // unchanged year and month does not count as a conflict.
            var repeat = _allotRepository.GetEntities(t => t.ID != request.ID && t.HospitalId == request.HospitalId && t.Year == request.Year && t.Month == request.Month);
            if (repeat != null && repeat.Count() > 0)
            {
                throw new PerformanceException("当前绩效记录与其他记录冲突");
            }

            // Only the hospital, year and month are copied from the request; the other stored
            // fields keep their values. Reading .Value throws if HospitalId is null.
            find.HospitalId = request.HospitalId.Value;
            find.Year = request.Year;
            find.Month = request.Month;
            if (!_allotRepository.Update(find))
            {
                throw new PerformanceException("保存失败");
            }
            return Mapper.Map<AllotResponse>(find);
        }

        /// <summary>
        /// 删除绩效
        /// </summary>
        public bool DeleteAllot(int iD)
        {
            var find = _allotRepository.GetEntity(t => t.ID == iD);
            if (find == null)
            {
                throw new PerformanceException("当前绩效记录不存在");
            }
            // The database row is removed first. The file handling that follows does not change
            // the value this method returns.
            var result = _allotRepository.Remove(find);
            if (!string.IsNullOrEmpty(find.Path))
            {
                // Files are kept under Files/{hospital}/{yyyyMM} in the content root, with the
                // month padded to two digits. For example, year 2024 and month 3 give the folder
                // "202403".
                var directory = System.IO.Path.Combine(_evn.ContentRootPath, "Files", $"{find.HospitalId}", $"{find.Year}{find.Month.ToString().PadLeft(2, '0')}");
                var filename = FileHelper.GetFileName(find.Path);
                var destPath = System.IO.Path.Combine(directory, filename);
                // The move is attempted only when the file is not already at its destination path.
                if (find.Path != destPath)
                {
                    try
                    {
                        // A failed move is logged and swallowed, so the delete still returns the
                        // result of the first Remove.
                        FileHelper.Move(find.Path, destPath);
                        find.Path = destPath;
                        _allotRepository.Remove(find);
                    }
                    catch (Exception exc)
                    {
                        _logger.LogError("移动文件失败;{0}", exc);
                    }
                }
                // The target month folder is created whether or not a move happened.
                FileHelper.CreateDirectory(directory);
            }
            return result;
        }

        /// <summary>
        /// 获取绩效基础信息
        /// </summary>
        public per_allot GetAllot(int allotId)
        {
            return _allotRepository.GetEntity(t => t.ID == allotId);
        }


        /// <summary>
        /// 保存
        /// </summary>
        public bool Update(per_allot allot)
        {
            return _allotRepository.Update(allot);
        }

        /// <summary>
        /// 更新绩效状态
        /// </summary>
        public void UpdateAllotStates(int allotId, int states, string remark)
        {
            _allotRepository.UpdateAllotStates(allotId, states, remark);
        }

        /// <summary>
        /// Runs the whole generation for one record synchronously. The state moves to Checking
        /// after import, to Error if the check fails, to Check once it passes, and to Filling after
        /// the result norms are saved; any exception sets UnknownError.
        /// </summary>
        public void Generate(per_allot allot, string mail)
        {
            var time = DateTime.Now;
            try
            {
                logManageService.WriteMsg("绩效开始执行", $"正在生成{allot.Year}-{allot.Month.ToString().PadLeft(2, '0')}月份绩效!", (int)LogLevel.Information, allot.ID);
                configService.Clear(allot.ID);

                //读取数据并保存
                var perexcel = importDataService.ReadDataAndSave(allot);
                // The import has already finished at this point, so the Checking state means the
                // data is in the database and is waiting to be validated.
                UpdateAllotStates(allot.ID, (int)AllotStates.Checking, EnumHelper.GetDescription(AllotStates.Checking));

                //数据校验
                var check = checkDataService.Check(perexcel, allot);
                // A failed check sets the Error state and returns without throwing, so nothing is
                // computed and the catch block is not entered.
                if (!check)
                {
                    UpdateAllotStates(allot.ID, (int)AllotStates.Error, EnumHelper.GetDescription(AllotStates.Error));
                    logManageService.WriteMsg("绩效数据校验失败", "详情可至“更多 -- 查看日志”查看", (int)LogLevel.Error, allot.ID);
                    return;
                }
                UpdateAllotStates(allot.ID, (int)AllotStates.Check, EnumHelper.GetDescription(AllotStates.Check));

                //计算-医院收支
                logManageService.WriteMsg("科室业绩汇总", $"正在生成科室收入支出汇总、工作量汇总", (int)LogLevel.Information, allot.ID);
                // The returned tuple holds the income sheets in Item1, which are saved at once,
                // and the project workloads in Item2, which the minimum and department
                // calculations reuse.
                var confS = processComputService.MergeCompute(perexcel, allot.ID);
                var sheetIncome = confS.Item1;
                var sheetProjectWorkloads = confS.Item2;
                processComputService.Save(sheetIncome, allot.ID);
                //计算-最低绩效定义
                logManageService.WriteMsg("计算保底绩效参考标准值", $"正在保底绩效临床医生人均绩效、保底绩效医技医生人均绩效、保底绩效护士人均绩效", (int)LogLevel.Information, allot.ID);
                var minimums = processComputService.ComputeMinimum(perexcel, sheetProjectWorkloads, allot.ID);
                //计算-科室收支业绩
                logManageService.WriteMsg("计算保底绩效参考标准值", $"计算科室业绩", (int)LogLevel.Information, allot.ID);
                // This first department pass uses the minimums before the administrative and
                // logistics norm is added. Its results are recomputed further down, and only the
                // later results are saved.
                var deptResults = processComputService.Compute(perexcel, sheetProjectWorkloads, minimums);
                logManageService.WriteMsg("计算保底绩效参考标准值", $"正在计算科室自定义保底绩效范围", (int)LogLevel.Information, allot.ID);
                processComputService.ComputeCustomMinimum(perexcel, sheetProjectWorkloads, minimums, allot.ID);
                //计算-行政工勤最低绩效行政科室人均绩效、后勤工勤人均绩效
                logManageService.WriteMsg("计算保底绩效参考标准值", $"正在生成保底绩效行政工勤人均绩效", (int)LogLevel.Information, allot.ID);
                // Running with isMinimum true gives the reference norms. If one of them has the
                // PerforType.W position name, the first such norm is renamed to the MinimumType.LH
                // description and added to minimums. It is the same object, so the copy in
                // resultNorms is renamed too.
                var resultNorms = resultComputeService.Compute(allot, perexcel, deptResults, isMinimum: true);
                if (resultNorms != null && resultNorms.Any(t => t.PositionName == EnumHelper.GetDescription(PerforType.W)))
                {
                    //新增一个后勤人均绩效
                    var add = resultNorms.First(t => t.PositionName == EnumHelper.GetDescription(PerforType.W));
                    add.PositionName = EnumHelper.GetDescription(MinimumType.LH);
                    minimums.Add(add);
                }
                logManageService.WriteMsg("计算保底绩效参考标准值", $"保存保底绩效参考标准", (int)LogLevel.Information, allot.ID);
                // The minimums are saved before the recompute, including any logistics norm added
                // above.
                perforResbaiscnormRepository.AddRange(minimums.ToArray());
                //重新计算科室业绩，包含所有保底金额
                logManageService.WriteMsg("正在生成绩效", $"重新计算科室业绩，包含所有保底金额计算科室业绩", (int)LogLevel.Information, allot.ID);
                // Recomputes with the extended minimums so that every guaranteed minimum amount is
                // included; these are the department results that get saved.
                deptResults = processComputService.Compute(perexcel, sheetProjectWorkloads, minimums);
                //保存科室业绩
                logManageService.WriteMsg("正在生成绩效", $"保存科室业绩结果及计算过程中产生的数据", (int)LogLevel.Information, allot.ID);
                processComputService.Save(deptResults, allot.ID);
                //计算绩效
                logManageService.WriteMsg("正在生成绩效", $"计算最终绩效数据", (int)LogLevel.Information, allot.ID);
                // Running with isMinimum false gives the final norms, and the special-unit
                // computation that follows reads them before they are saved.
                var resultNorm = resultComputeService.Compute(allot, perexcel, deptResults, isMinimum: false);
                logManageService.WriteMsg("正在生成绩效", $"计算最终特殊科室绩效数据", (int)LogLevel.Information, allot.ID);
                resultComputeService.SpecialUnitCompute(perexcel, allot, resultNorm);
                //保存绩效人均参考标准
                logManageService.WriteMsg("正在生成绩效", $"保存最终特殊科室绩效数据", (int)LogLevel.Information, allot.ID);
                logManageService.WriteMsg("正在生成绩效", $"保存绩效人均参考标准", (int)LogLevel.Information, allot.ID);
                perforResbaiscnormRepository.AddRange(resultNorm.ToArray());
                // Filling is set before director data supplementation and report generation, so an
                // exception in those later steps still ends in the UnknownError state.
                UpdateAllotStates(allot.ID, (int)AllotStates.Filling, EnumHelper.GetDescription(AllotStates.Filling));
                perforCofdirectorRepository.SupplementaryData(allot.ID);
                logManageService.WriteMsg("正在生成报表数据", $"正在生成报表数据", (int)LogLevel.Information, allot.ID);
                // ImportData returns the count of affected rows, which the next log message
                // reports.
                var report = reportService.ImportData(allot);
                reportService.UpdateData(allot);
                logManageService.WriteMsg("正在生成报表数据", $"报表数据生成完成；受影响：{report}行", (int)LogLevel.Information, allot.ID);


                logManageService.WriteMsg("正在发送邮件", $"正在发送邮件", (int)LogLevel.Information, allot.ID);
                logManageService.WriteMsg("绩效生成结束", $"绩效生成成功", (int)LogLevel.Succeed, allot.ID);
            }
            catch (Exception exc)
            {
                // The user sees a generic message while the full exception text goes to the debug
                // log. Because nothing is rethrown, a caller learns about the failure only from
                // the stored state.
                logManageService.WriteMsg("绩效生成失败", $"程序异常，请重新尝试。", (int)LogLevel.Exception, allot.ID, "ReceiveMessage", false);
                logdbug.Add(allot.ID, "绩效开始执行", exc.ToString(), (int)LogLevel.Exception);
                UpdateAllotStates(allot.ID, (int)AllotStates.UnknownError, EnumHelper.GetDescription(AllotStates.UnknownError));
            }
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="type">1，成功 2，失败 3，校验失败</param>
        /// <param name="time">开始时间</param>
        private void SendEmail(per_allot allot, string mail, int type, DateTime time)
        {
            // The hospital is looked up so its name can go into the message body.
            var hos = perforHospitalRepository.GetEntity(t => t.ID == allot.HospitalId);
            EmailMessage email = new EmailMessage();
            email.To = new List<string>() { mail };
            email.DisplayName = "示例科技";
            email.Subject = "绩效生成任务结束提醒！";
            // The type picks the body text: 1 for success, 2 for failure and 3 for a failed check.
            // Any other value leaves Body unset.
            if (type == 1)
            {
                email.Body = "<p>尊敬的用户！</p>" + $"<p>&nbsp;&nbsp;&nbsp;&nbsp;示例科技提醒您，您在{time.ToString("yyyy-MM-dd HH:mm:ss")}发布" + $"{hos.HosName}{allot.Year}年{allot.Month}月的绩效生成任务" + "<strong><span style=\"color:#E53333;\">“执行成功”</span></strong>，" + "您可以登录<a href=\"http://portal.example\" target=\"_blank\">http://portal.example</a>查看绩效结果。</p>";
            }
            else if (type == 2)
            {
                email.Body = "<p>尊敬的用户！</p>" + $"<p>&nbsp;&nbsp;&nbsp;&nbsp;示例科技提醒您，您在{time.ToString("yyyy-MM-dd HH:mm:ss")}发布" + $"{hos.HosName}{allot.Year}年{allot.Month}月的绩效生成任务" + "<strong><span style=\"color:#E53333;\">“执行失败”</span></strong>，" + "执行过程中出现异常情况，我们将尽快解决问题。给您带来的不便我们深感歉意！</p>";
            }
            else if (type == 3)
            {
                email.Body = "<p>尊敬的用户！</p>" + $"<p>&nbsp;&nbsp;&nbsp;&nbsp;示例科技提醒您，您在{time.ToString("yyyy-MM-dd HH:mm:ss")}发布" + $"{hos.HosName}{allot.Year}年{allot.Month}月的绩效生成任务" + "<strong><span style=\"color:#E53333;\">“校验失败”</span></strong>，" + "您可以登录<a href=\"http://portal.example\" target=\"_blank\">http://portal.example</a>查看详细清空。</p>";
            }
            emailService.SendAsync(email);
        }

        /// <summary>
        /// 归档绩效
        /// </summary>
        public void Pigeonhole(per_allot allot)
        {
            // The state and remark are set on the instance passed in, so the caller's object also
            // shows Archive after the update.
            allot.States = (int)AllotStates.Archive;
            allot.Remark = "归档";
            _allotRepository.Update(allot);
        }


        /// <summary>
        /// 获取再试一次的绩效信息
        /// </summary>
        public List<AgainAllotResponse> GetAgainAllotNotSucceed(per_allot allot)
        {
            // Returns retry entries whose state is null or anything other than Succeed. Year and
            // Month then come from the parent record.
            var result = Mapper.Map<List<AgainAllotResponse>>(_againallotRepository.GetEntities(t => t.AllotID == allot.ID && (t.States == null || t.States!=(int)AllotStates.Succeed)));
            if (result != null && result.Count > 0)
            {
                result.ForEach(t =>
                {
                    t.Year = allot.Year;
                    t.Month = allot.Month;
                });
            }
            return result;
        }

        /// <summary>
        /// 获取当前绩效任务的校验结果
        /// </summary>
        public List<log_check> AllotCheckResult(per_allot allot)
        {
            var result = perforLogcheckRepository.GetEntities(t => t.AllotID == allot.ID);
            if (result != null)
            {
                // Check results are grouped by title and then ordered by ID within each title.
                result = result.OrderBy(t => t.Titile).ThenBy(t => t.ID).ToList();
            }
            return result;
        }

        /// <summary>
        /// 获取绩效任务日志
        /// </summary>
        public List<log_dbug> AllotLog(per_allot allot)
        {
            var result = logdbug.GetEntities(t => t.AllotID == allot.ID);
            if (result != null)
            {
                // Log entries are returned in order of creation time, oldest first.
                result = result.OrderBy(t => t.CreateTime).ToList();
            }
            return result;
        }
    }
}

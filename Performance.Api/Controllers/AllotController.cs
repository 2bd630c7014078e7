/*
 * Manages allotment records (per_allot) for a hospital. It lists and creates them, copying
 * configuration into each new record, and it also updates and deletes them. It uploads the source
 * workbook, queues generation, archives results, and returns check results, calculation logs and
 * again-allot departments not yet generated. Most actions load the record by ID and throw
 * PerformanceException when it is missing. Import stores the workbook under AbsolutePath and saves
 * that path on the record. Generate requires this path and sets AllotStates.等待生成 before
 * AllotService.Generate runs, either inline or as a Hangfire job. Issued only changes the state.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Hangfire;
using Performance.DtoModels;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Caching.Memory;
using Performance.Services;
using Performance.EntityModels;
using Microsoft.AspNetCore.Http;
using Performance.Infrastructure;
using FluentValidation.AspNetCore;
using Microsoft.Extensions.Options;
using Performance.DtoModels.AppSettings;

namespace Performance.Api.Controllers
{
    /// <summary>
    /// 绩效相关
    /// </summary>
    [Route("api/[controller]")]
    public class AllotController : Controller
    {
        private AllotService _allotService;
        private HospitalService _hospitalService;
        private ConfigService _configService;
        private IHostingEnvironment _evn;
        private Microsoft.Extensions.Logging.ILogger<AllotController> _logger;
        private ClaimService _claim;
        private readonly LogManageService logManageService;
        /// <summary>
        /// Read for AbsolutePath when building upload paths.
        /// </summary>
        private Application application;

        public AllotController(AllotService allotService, HospitalService hospitalService, ConfigService configService, Microsoft.Extensions.Logging.ILogger<AllotController> logger, IHostingEnvironment evn, ClaimService claim,LogManageService logManageService, IOptions<Application> options)
        {
            application = options.Value;
            _allotService = allotService;
            _hospitalService = hospitalService;
            _logger = logger;
            _evn = evn;
            _claim = claim;
            this.logManageService = logManageService;
            _configService = configService;
        }

       
        /// <summary>
        /// 绩效列表
        /// </summary>
        /// <returns></returns>
        [Route("list")]
        [HttpPost]
        public ApiResponse List([FromBody]AllotRequest request)
        {
            // The hospital comes from the request body; GetSuccAllotList below uses the same field
            // for the generated-records list.
            List<AllotResponse> allots = _allotService.GetAllotList(request.HospitalId);
            return new ApiResponse(ResponseType.成功, allots);
        }
        /// <summary>
        /// 绩效生成的列表记录
        /// </summary>
        /// <returns></returns>
        [Route("list/success")]
        [HttpPost]
        public ApiResponse Success([FromBody]AllotRequest request)
        {
            List<AllotResponse> allots = _allotService.GetSuccAllotList(request.HospitalId);
            return new ApiResponse(ResponseType.成功, allots);
        }
        /// <summary>
        /// 插入绩效记录
        /// </summary>
        /// <returns></returns>
        [Route("insert")]
        [HttpPost]
        public ApiResponse Insert([CustomizeValidator(RuleSet = "Insert")] [FromBody]AllotRequest request)
        {
            int userid = _claim.GetUserId();
            // Copy receives the newly inserted record, so the configuration is copied right after
            // the insert and in the same request.
            per_allot allot=_allotService.InsertAllot(request,userid);
            _configService.Copy(allot);
            
            return new ApiResponse(ResponseType.成功,allot);
        }
        /// <summary>
        /// 更新绩效记录
        /// </summary>
        /// <returns></returns>
        [Route("update")]
        [HttpPost]
        public ApiResponse<AllotResponse> Update([CustomizeValidator(RuleSet = "Update")] [FromBody]AllotRequest request)
        {
            AllotResponse allot = _allotService.UpdateAllot(request);
            return new ApiResponse<AllotResponse>(ResponseType.成功, allot);
        }
        /// <summary>
        /// 删除绩效记录
        /// </summary>
        /// <returns></returns>
        [Route("delete")]
        [HttpPost]
        public ApiResponse Delete([CustomizeValidator(RuleSet = "Delete")] [FromBody]AllotRequest request)
        {
            // A false result from DeleteAllot becomes a failure response with no message.
            bool result= _allotService.DeleteAllot(request.ID);
            return new ApiResponse(result ? ResponseType.成功 : ResponseType.失败);
        }
        /// <summary>
        /// 上传绩效数据文件（表单：ID、工作簿），存到 AbsolutePath/医院/年月
        /// </summary>
        /// <returns></returns>
        [Route("import")]
        [HttpPost]
        public ApiResponse Import([FromForm] int id, IFormFile file)
        {
            per_allot allot = _allotService.GetAllot(id);
            if (allot == null)
            {
                // A missing record throws instead of returning a response, unlike the bad-file
                // case below.
                throw new Performance.DtoModels.PerformanceException("当前绩效记录不存在");
            }
            // Only the exact extensions ".xlsx" and ".xls" pass, and a null file is rejected the
            // same way.
            if (file == null || !(FileHelper.GetExtension(file.FileName) is ".xlsx" or ".xls"))
            {
                return new ApiResponse(ResponseType.ParameterError, "参数错误", "请上传 .xlsx 或 .xls 工作簿");
            }
            // The path is the hospital ID, then the year and two-digit month, then the file name.
            // The same file name uploaded for the same hospital and month therefore lands on the
            // same path.
            allot.Path = Path.Combine(application.AbsolutePath, $"{allot.HospitalId}", $"{allot.Year}{allot.Month.ToString().PadLeft(2, '0')}", FileHelper.GetFileName(file.FileName));
            FileHelper.CreateDirectory(Path.GetDirectoryName(allot.Path));
            // FileMode.Create overwrites an existing file at that path.
            using (var stream = new FileStream(allot.Path, FileMode.Create))
                file.CopyTo(stream);
            // UploadDate uses local server time and is saved together with the new Path in one
            // Update call.
            allot.UploadDate = DateTime.Now;
            _allotService.Update(allot);
            return new ApiResponse(ResponseType.成功);
        }
        /// <summary>
        /// 生成绩效
        /// </summary>
        /// <returns></returns>
        [Route("generate")]
        [HttpPost]
        public ApiResponse Generate([CustomizeValidator(RuleSet = "Delete")] [FromBody]AllotRequest request)
        {
            per_allot allot = _allotService.GetAllot(request.ID);
            // Generation needs both a record and an uploaded file path; either one missing throws.
            if(allot==null||String.IsNullOrEmpty(allot.Path))
            {
                throw new Performance.DtoModels.PerformanceException("当前绩效记录不存在或没有上传数据文件");
            }
            // The caller's mail claim is handed to Generate along with the record.
            string email= _claim.GetUserClaim("mail");
            // A record already in 等待生成 returns success with a notice and is not queued again.
            if(allot.States==(int)AllotStates.等待生成)
            {
                return new ApiResponse(ResponseType.成功,"当前绩效正在等待生成");
            } 
            // A message tied to this allot ID and the "ReceiveMessage" name is written before the
            // state changes.
            logManageService.WriteMsg("生成绩效准备中", $"准备生成{allot.Year}-{allot.Month.ToString().PadLeft(2,'0')}月份绩效，请稍等!", 1,allot.ID, "ReceiveMessage",true);
            // The state is set before scheduling, so a second request arriving meanwhile is caught
            // by the check above.
            _allotService.UpdateAllotStates(allot.ID, (int)AllotStates.等待生成, EnumHelper.GetDescription(AllotStates.等待生成));

            // In the "Localhost" environment generation runs inline and the request waits for it
            // to finish.
            if(_evn.IsEnvironment("Localhost"))
            {
                _allotService.Generate(allot,email);
            }
            else
            {
                // Hangfire serializes the expression's arguments when the job is scheduled, so the
                // job sees the allot and email as they were at this point. It runs after a
                // one-second delay.
                BackgroundJob.Schedule(()=>_allotService.Generate(allot,email), TimeSpan.FromSeconds(1));
            }
            // Posted once generation has run inline or been scheduled, not when the job finishes.
            logManageService.WriteMsg("等待绩效生成", $"等待绩效生成{allot.Year}-{allot.Month.ToString().PadLeft(2,'0')}月份绩效!", 1,allot.ID, "ReceiveMessage",false);
            return new ApiResponse(ResponseType.成功);
        }
        /// <summary>
        /// 完成绩效数据归档操作
        /// </summary>
        /// <returns></returns>
        [Route("pigeonhole")]
        [HttpPost]
        public ApiResponse Pigeonhole([CustomizeValidator(RuleSet = "Delete")] [FromBody]AllotRequest request)
        {
            per_allot allot = _allotService.GetAllot(request.ID);
            if (allot == null)
            {
                throw new Performance.DtoModels.PerformanceException("当前绩效记录不存在或没有上传数据文件");
            }
            // The loaded record is passed whole to Pigeonhole.
            _allotService.Pigeonhole(allot);
            return new ApiResponse(ResponseType.成功);
        }
        /// <summary>
        /// 获取二次绩效未生成成功的科室
        /// </summary>
        /// <returns></returns>
        [Route("checkrecord")]
        [HttpPost]
        public ApiResponse CheckRecord([CustomizeValidator(RuleSet = "Delete")] [FromBody]AllotRequest request)
        {
            per_allot allot = _allotService.GetAllot(request.ID);
            if (allot == null)
            {
                throw new Performance.DtoModels.PerformanceException("当前绩效记录不存在或没有上传数据文件");
            }
            // Returns the again-allot entries for this allotment that the service reports as not
            // generated successfully.
            List<AgainAllotResponse> result = _allotService.GetAgainAllotNotSucceed(allot);
            return new ApiResponse(ResponseType.成功, result);
        }
        /// <summary>
        /// 绩效核对表
        /// </summary>
        /// <returns></returns>
        [Route("allotcheckresult")]
        [HttpPost]
        public ApiResponse AllotCheckResult([CustomizeValidator(RuleSet = "Delete")] [FromBody]AllotRequest request)
        {
            per_allot allot = _allotService.GetAllot(request.ID);
            if (allot == null)
            {
                throw new Performance.DtoModels.PerformanceException("当前绩效记录不存在");
            }
            // Returns the log_check rows the service holds for this allotment.
            List<log_check> result = _allotService.AllotCheckResult(allot);
            return new ApiResponse(ResponseType.成功, result);
        }
        /// <summary>
        /// 绩效生成时计算日志记录
        /// </summary>
        /// <returns></returns>
        [Route("allotlog")]
        [HttpPost]
        public ApiResponse AllotLog([CustomizeValidator(RuleSet = "Delete")] [FromBody]AllotRequest request)
        {
            per_allot allot = _allotService.GetAllot(request.ID);
            if (allot == null)
            {
                throw new Performance.DtoModels.PerformanceException("当前绩效记录不存在");
            }
            // Returns the log_dbug rows written for this allotment during generation.
            List<log_dbug> result = _allotService.AllotLog(allot);
            return new ApiResponse(ResponseType.成功, result);
        }
        /// <summary>
        /// 绩效反馈
        /// </summary>
        /// <returns></returns>
        [Route("issued")]
        [HttpPost]
        public ApiResponse Issued([FromBody]AllotRequest request)
        {
            per_allot allot = _allotService.GetAllot(request.ID);
            if (allot == null)
            {
                throw new Performance.DtoModels.PerformanceException("当前绩效记录不存在");
            }
            // Only the state and its description change; the state stored is AllotStates.绩效反馈 with
            // its enum description as the text.
            _allotService.UpdateAllotStates(allot.ID, (int)AllotStates.绩效反馈, EnumHelper.GetDescription(AllotStates.绩效反馈));
            return new ApiResponse(ResponseType.成功);
        }
        
    }
}

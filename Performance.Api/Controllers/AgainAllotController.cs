/*
 * Handles again-allot records (per_againallot), each linked through AllotID to a parent per_allot.
 * It lists them for the caller, stores an uploaded workbook, returns department detail, and
 * generates and shows results. The caller's ID and department come from token claims through
 * ClaimService, and the department claim decides which department DepartmentDetail and Generate
 * work on. Import and DepartmentDetail first load the per_againallot and return a failure response
 * for an unknown ID before they touch the parent allotment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Hangfire;
using Performance.Services;
using Performance.DtoModels;
using Performance.DtoModels.AppSettings;
using AutoMapper;
using Performance.Infrastructure;
using Microsoft.AspNetCore.Http;
using Performance.EntityModels;
using Microsoft.Extensions.Options;
using System.Linq.Expressions;
using FluentValidation.AspNetCore;

namespace Performance.Api.Controllers
{
    /// <summary>
    /// 二次绩效
    /// </summary>
    [Route("api/[controller]")]
    public class AgainAllotController : Controller
    {
        private AgainAllotService againAllotService;
        private RoleService roleService;
        private ComputeService computeService;
        private ClaimService claimService;
        private AllotService allotService;
        private IHostingEnvironment env;
        private ConfigService configService;
        /// <summary>
        /// Supplies AbsolutePath for uploads and the DirectorRole and NurseRole IDs checked in
        /// DepartmentDetail.
        /// </summary>
        private Application application;
        public AgainAllotController(AgainAllotService againAllotService, RoleService roleService, ClaimService claimService, AllotService allotService, IHostingEnvironment env, ConfigService configService,ComputeService computeService,IOptions<Application> options)
        {
            this.againAllotService = againAllotService;
            this.roleService = roleService;
            this.claimService = claimService;
            this.allotService = allotService;
            this.env = env;
            this.configService=configService;
            this.computeService=computeService;
            this.application=options.Value;
        }
        /// <summary>
        /// 获取二次绩效列表
        /// </summary>
        /// <returns></returns>
        [Route("allotlist")]
        [HttpPost]
        public ApiResponse AllotList()
        {
            int userid = claimService.GetUserId();
            // The caller's ID scopes which again-allot records come back.
            List<AgainAllotResponse> list = againAllotService.GetAllotList(userid);
            return new ApiResponse(ResponseType.成功, list);
        }
        /// <summary>
        /// 上传二次分配文件（表单：AgainAllotID、工作簿），存到 AbsolutePath/医院/年月/again二次绩效ID
        /// </summary>
        /// <returns></returns>
        [Route("import")]
        [HttpPost]
        public ApiResponse Import([FromForm] int againAllotId, IFormFile file)
        {
            per_againallot againallot = againAllotService.GetAgainallot(againAllotId);
            if (againallot == null)
            {
                return new ApiResponse(ResponseType.失败, "当前二次绩效ID无效");
            }
            // The extension is matched against exactly the strings ".xlsx" and ".xls". A missing
            // file or any other extension returns ResponseType.ParameterError before anything is
            // written.
            if (file == null || !(FileHelper.GetExtension(file.FileName) is ".xlsx" or ".xls"))
            {
                return new ApiResponse(ResponseType.ParameterError, "参数错误", "请上传 .xlsx 或 .xls 工作簿");
            }
            // The parent allotment supplies the hospital ID, year and month used in the folder
            // path.
            per_allot allot = allotService.GetAllot(againallot.AllotID.Value);
            // The folder is the hospital ID, then the year followed by a two-digit month (month 3
            // gives "03"), then "again" plus this record's ID, and finally the uploaded file name.
            string path = Path.Combine(application.AbsolutePath, $"{allot.HospitalId}", $"{allot.Year}{allot.Month.ToString().PadLeft(2, '0')}", $"again{againallot.ID}", FileHelper.GetFileName(file.FileName));
            FileHelper.CreateDirectory(Path.GetDirectoryName(path));
            // FileMode.Create replaces any existing file at that path, so uploading the same name
            // again overwrites the earlier workbook.
            using (var stream = new FileStream(path, FileMode.Create))
                file.CopyTo(stream);
            // Only the saved path and a remark are handed over, keyed by the again-allot ID.
            againAllotService.Update(new per_allot { Path = path, Remark = "已上传文件" }, againallot.ID);
            return new ApiResponse(ResponseType.成功);
        }
         /// <summary>
        /// 获取二次绩效分科室详细
        /// </summary>
        /// <returns></returns>
        [Route("departmentdetail")]
        [HttpPost]
        public ApiResponse DepartmentDetail([CustomizeValidator(RuleSet = "Generate")] [FromBody]AgainAllotRequest request)
        {
            int userid =claimService.GetUserId();
            List<RoleResponse> roles= roleService.GetUserRole(userid);
            // The department claim was written at login and can be an empty string.
            string department= claimService.GetUserClaim("department");
            per_againallot againallot= againAllotService.GetAgainallot(request.AgainAllotID);
            if(againallot==null)
            {
                return new ApiResponse(ResponseType.失败,"当前二次绩效ID无效");
            }
            // A director gets mode 1 and a nurse gets mode 2. If both settings hold the same ID,
            // the director branch wins because it is tested first.
            if(roles.First().Type==application.DirectorRole)
            {
                   DeptDetailResponse response= computeService.GetDepartmentDetail(againallot.AllotID.Value,department,1);
                   return new ApiResponse(ResponseType.成功,response);
            }
            if(roles.First().Type==application.NurseRole)
            {
                DeptDetailResponse response= computeService.GetDepartmentDetail(againallot.AllotID.Value,department,2);
                return new ApiResponse(ResponseType.成功,response);
            }
            // Any other first-role type gets a failure response and no detail.
            return new ApiResponse(ResponseType.失败,"当前用户角色无法识别");
        }
        
        /// <summary>
        /// 生成
        /// </summary>
        /// <returns></returns>
        [Route("generate")]
        [HttpPost]
        public ApiResponse Generate([CustomizeValidator(RuleSet = "Generate")] [FromBody]AgainAllotRequest request)
        {
            int userid = claimService.GetUserId();
            
            string department = claimService.GetUserClaim("department");
            
            // The department from the token is passed with the request, so generation works on the
            // caller's department. A false result maps to a failure response with no message.
            bool result=againAllotService.Generate(request,userid,department);
            return new ApiResponse(result ? ResponseType.成功 : ResponseType.失败);
        }
        /// <summary>
        /// 查看二次绩效明细
        /// </summary>
        /// <returns></returns>
        [Route("detail")]
        [HttpPost]
        public ApiResponse Detail([CustomizeValidator(RuleSet = "Generate")] [FromBody]AgainAllotRequest request)
        {
            // The service result is reshaped into an anonymous object with AgainSituation and
            // SheetExport properties.
            var response = againAllotService.Detail(request);
            return new ApiResponse(ResponseType.成功, new
            {
                AgainSituation=response.Situation,
                SheetExport=response.sheet
            });
        }
      
    }
}

/*
 * Serves POST report endpoints under api/report. Rank lists the year and month of a hospital's
 * allotments whose state is GenerateSucceed or Archive, newest first. Selection and Search pass
 * the caller's user id from ClaimService, so results can depend on who asks. Most other actions
 * pass HospitalId, and sometimes IsIndex or Source, to one ReportService method. The
 * FluentValidation rule set named on each body (Query, Index or Menu) decides how the request is
 * validated.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Performance.DtoModels;
using Performance.DtoModels.AppSettings;
using System.Linq;
using System.Collections.Generic;
using Performance.Services;
using System;
using FluentValidation.AspNetCore;
using Performance.EntityModels;

namespace Performance.Api.Controllers{
    [Route("api/report")]
    public class ReportController : Controller
    {
        private AllotService allotService;
        private ReportService reportService;
        private ReportDataService reportDataService;
        private ClaimService claimService;
        public ReportController(ClaimService claimService, AllotService allotService,ReportService reportService,ReportDataService reportDataService){
            this.allotService = allotService;
            this.reportService = reportService;
            this.reportDataService = reportDataService;
            this.claimService = claimService;
        }


        /// <summary>
        /// 年份
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Route("rank"), HttpPost()]
        public ApiResponse Rank([FromBody] HospitalIdRequest request)
        {
            // A null allotment list becomes an empty one, so the query below yields an empty
            // result instead of throwing.
            var list = allotService.GetAllotList(request.HospitalId) ?? new List<AllotResponse>();
            // Only allotments whose state is GenerateSucceed or Archive are listed.
            int[] states = { (int)AllotStates.GenerateSucceed, (int)AllotStates.Archive };
            // Allotments are sorted by Year and then Month, both descending: (Y1,12), (Y2,1),
            // (Y2,3) come out as (Y2,3), (Y2,1), (Y1,12). No Distinct is applied, so two
            // allotments in the same month give two entries.
            var query = list.Where(w => states.Contains(w.States))
            .Select(w => new { Year = w.Year, Month = w.Month }).OrderByDescending(w => w.Year).ThenByDescending(w => w.Month);

            // The query is deferred LINQ, so it is only enumerated when the response is
            // serialised.
            return new ApiResponse(ResponseType.Success, query);
        }


        /// <summary>
        /// 计分方式
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        [Route("selection"), HttpPost()]
        public ApiResponse Selection([FromBody] SelectionRequest report)
        {
            // The user id from the current claims is passed together with the group, so the
            // selection can depend on the caller.
            var userId = claimService.GetUserId();
            var select = reportDataService.GetReportSelection(report.GroupId, userId);
            return new ApiResponse(ResponseType.Success, select);
        }


        /// <summary>
        /// 报表信息
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        [Route("info"), HttpPost()]
        public ApiResponse Info([FromBody] SelectionRequest report)
        {
            // Keyed only by GroupId; the caller's identity is not used here.
            var report_info = reportDataService.GetReportInfo(report.GroupId);
            return new ApiResponse(ResponseType.Success, report_info);
        }

        




        /// <summary>
        /// 查询报表数据
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        [Route("search"), HttpPost()]
        public ApiResponse Search([FromBody] SearchReportRequest report) {
            var userId = claimService.GetUserId();
            // A null Values list becomes an empty one before the search, together with the
            // hospital, group, report and user ids.
            var result = reportDataService.GetReportData(report.HospitalId, report.GroupId, report.ReportId,report.Values ?? new List<SelectionValues>(),userId);
            return new ApiResponse(ResponseType.Success,result);
        }



        /// <summary>
        /// 问卷调查
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Route("survey"), HttpPost()]
        public ApiResponse Survey([FromBody,CustomizeValidator(RuleSet ="Query")] ReportRequest request)
        {
            // Validated with the "Query" rule set; only HospitalId is passed to the service.
            var result = reportService.Survey(request.HospitalId);
            return new ApiResponse(ResponseType.Success, result);
        }

        /// <summary>
        /// 职工平均收入
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Route("doctoravg"), HttpPost()]
        public ApiResponse DoctorAvg([FromBody,CustomizeValidator(RuleSet ="Query")]  ReportRequest request)
        {
            // IsIndex is passed along here and in NurseAvg, Medicine and Income, but not in the
            // fee, performance and ratio averages.
            var result = reportService.DoctorAvg(request.HospitalId,request.IsIndex);
            return new ApiResponse(ResponseType.Success, result);
        }

        [Route("nurseavg"), HttpPost()]
        public ApiResponse NurseAvg([FromBody,CustomizeValidator(RuleSet ="Query")]  ReportRequest request)
        {
            var result = reportService.NurseAvg(request.HospitalId,request.IsIndex);
            return new ApiResponse(ResponseType.Success, result);
        }

        [Route("outfeeavg"), HttpPost()]
        public ApiResponse OutFeeAvg([FromBody,CustomizeValidator(RuleSet ="Query")] ReportRequest request)
        {
            var result = reportService.OutFeeAvg(request.HospitalId);
            // This action and the ones below pass an empty message string together with the data.
            return new ApiResponse(ResponseType.Success, "", result);
        }

        [Route("inpatfeeavg"), HttpPost()]
        public ApiResponse InpatFeeAvg([FromBody,CustomizeValidator(RuleSet ="Query")]  ReportRequest request)
        {
            var result = reportService.InpatFeeAvg(request.HospitalId);
             return new ApiResponse(ResponseType.Success, "", result);
        }

        [Route("medicine"), HttpPost()]
        public ApiResponse Medicine([FromBody,CustomizeValidator(RuleSet ="Query")]  ReportRequest request)
        {
            var result = reportService.Medicine(request.HospitalId,request.IsIndex);
            return new ApiResponse(ResponseType.Success, "", result);
        }

        [Route("income"), HttpPost()]
        public ApiResponse Income([FromBody,CustomizeValidator(RuleSet ="Query")]  ReportRequest request)
        {
            var result = reportService.Income(request.HospitalId,request.IsIndex);
            return new ApiResponse(ResponseType.Success, "", result);
        }

        [Route("getperforavg"), HttpPost()]
        public ApiResponse AvgPerfor([FromBody,CustomizeValidator(RuleSet ="Query")]  ReportRequest request)
        {
            var result = reportService.GetAvgPerfor(request.HospitalId);
             return new ApiResponse(ResponseType.Success, "", result);
        }

        [Route("avgratio"), HttpPost()]
        public ApiResponse AvgRatio([FromBody,CustomizeValidator(RuleSet ="Query")]  ReportRequest request)
        {
            var result = reportService.AvgRatio(request.HospitalId);
            return new ApiResponse(ResponseType.Success, "", result);
        }

        /// <summary>
        /// 绩效指数分配-审核
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Route("index"), HttpPost()]
        public ApiResponse IndexReport([FromBody,CustomizeValidator(RuleSet ="Index")] ReportRequest request)
        {
            // Uses the "Index" rule set and passes Source together with HospitalId.
            var result = reportService.IndexReport(request.HospitalId,request.Source);
            return new ApiResponse(ResponseType.Success, "", result);
        }

         [Route("menu"), HttpPost()]
        public ApiResponse MenuReport([FromBody,CustomizeValidator(RuleSet ="Menu")]   ReportRequest request)
        {
            // Unlike the other report actions, the whole request goes to MenuReport, after
            // validation with the "Menu" rule set.
            var result =reportService.MenuReport(request);
            return new ApiResponse(ResponseType.Success, "", result);
        }





    }
}

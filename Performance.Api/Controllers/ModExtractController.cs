/*
 * Serves POST endpoints under api/ModExtract for extraction schemes, fee types, fee sources,
 * income templates (modules), their items, departments (specials), payment types and hospital data
 * addresses. Most actions first check the id the operation is keyed on, returning ParameterError
 * when it is null or zero, then call ModExtractService and wrap the result in a Success
 * ApiResponse. The source and items actions also post the serialised request to a remote web API,
 * whose address is the WebapiUrl.HttpPost base plus a fixed path. No state is shared between
 * requests beyond the injected logger, service and settings.
 */
using System;
using System.Linq;
using FluentValidation.AspNetCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Performance.DtoModels;
using Performance.DtoModels.AppSettings;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Services;

namespace Performance.Api.Controllers
{
    /// <summary>
    /// The [controller] token resolves to "ModExtract", so every action below is reached at
    /// api/ModExtract/&lt;route&gt;.
    /// </summary>
    [Route("api/[controller]")]

    public class ModExtractController : Controller
    {
        private readonly ILogger<ModExtractController> logger;
        private  ModExtractService modExtractService;
        /// <summary>
        /// Settings object read once from IOptions in the constructor; only its HttpPost base
        /// address is used, to build the remote URLs in FeeSource and Items.
        /// </summary>
        private  WebapiUrl url;

        public ModExtractController(ILogger<ModExtractController> logger,ModExtractService modExtractService, IOptions<WebapiUrl> url)
        {
            this.logger = logger;
            this.modExtractService = modExtractService;
            this.url = url.Value;
        }
        /// <summary>
        /// Validated with the FluentValidation "Query" rule set, then needs a non-zero HospitalId
        /// and at least one ExecuteType before the scheme is extracted.
        /// </summary>
        [Route("scheme"),HttpPost()]
        public ApiResponse Extract([CustomizeValidator(RuleSet = "Query"), FromBody]ModModuleRequest request)
        {
            // HasValue is tested first, so Value is read only when present; a HospitalId of 0 is
            // rejected the same way as a missing one.
            if (!request.HospitalId.HasValue||request.HospitalId.Value == 0)
            {
                return new ApiResponse(ResponseType.ParameterError, "HospitalId 不存在，请重新选择！");
            }
            // A null list and an empty list are both rejected, so ExtractScheme always receives at
            // least one execute type.
            if (request.ExecuteType == null || !request.ExecuteType.Any())
            {
                return new ApiResponse(ResponseType.ParameterError, "ExecuteType 不存在，请重新选择！");
            }
            var list = modExtractService.ExtractScheme(request.HospitalId.Value, request.ExecuteType);
            return new ApiResponse(ResponseType.Success, list);
        }

        /// <summary>
        /// 抽取收费类型
        /// </summary>
        /// <returns></returns>
        [Route("type"),HttpPost()]
        public ApiResponse FeeType()
        {
            // Takes no input; the fee types come entirely from the service.
            var list = modExtractService.FeeType();
            return new ApiResponse(ResponseType.Success,list);
        }

        /// <summary>
        /// 绩效抽取数据源
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Route("source"),HttpPost()]
        public ApiResponse FeeSource([FromBody] ModModuleRequest request)
        {
            if (!request.HospitalId.HasValue||request.HospitalId.Value == 0)
            {
                return new ApiResponse(ResponseType.ParameterError,"HospitalId 参数错误！");
            }
            // The whole request is forwarded as JSON to <base>/modextract/source, and the raw
            // response text is parsed as ApiResponse<ModFeeResponse>.
            var result = HttpHelper.HttpPost(url.HttpPost + "/modextract/source",JsonHelper.Serialize(request), true);
            var response = JsonHelper.Deserialize<ApiResponse<ModFeeResponse>>(result);
            // Only Data is passed on, so the status and message of the remote response are
            // replaced by a local Success.
            return new ApiResponse(ResponseType.Success, response.Data);
        }

        /// <summary>
        /// 添加绩效收入模板
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Route("addmodule"),HttpPost]
        public ApiResponse AddModule([CustomizeValidator(RuleSet = "Add"), FromBody]ModModuleRequest request)

        {
            // The "Add" rule set validates the body before this HospitalId check, and the whole
            // request, not just the id, goes to AddModule.
            if (!request.HospitalId.HasValue||request.HospitalId.Value == 0)
            {
                return new ApiResponse(ResponseType.ParameterError,"HospitalId 参数错误！");
            }
            var module = modExtractService.AddModule(request);
            return new ApiResponse(ResponseType.Success, "添加成功！", module);
        }

        /// <summary>
        /// 绩效收入模板列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Route("modules"),HttpPost]
        public ApiResponse Module([CustomizeValidator(RuleSet = "Query"), FromBody]ModModuleRequest request)
        {
            if (!request.HospitalId.HasValue||request.HospitalId.Value == 0)
            {
                return new ApiResponse(ResponseType.ParameterError, "HospitalId 不存在，请重新选择！");
            }
            var module = modExtractService.Module(request.HospitalId.Value);
            return new ApiResponse(ResponseType.Success, module);
        }

        /// <summary>
        /// Edits are keyed by ModuleId alone; HospitalId is not checked here.
        /// </summary>
        [Route("editmodule"),HttpPost]
        public ApiResponse EditModule([FromBody]ModModuleRequest request)
        {
            if (request.ModuleId == null || request.ModuleId == 0)
            {
                return new ApiResponse(ResponseType.ParameterError, "ModuleId 参数错误！");
            }
            var module = modExtractService.EditModule(request);
            return new ApiResponse(ResponseType.Success,"修改成功！", module);
        }

        [Route("deletemodule"),HttpPost]
        public ApiResponse DelModule([FromBody]ModModuleRequest request)
        {
            if (request.ModuleId == null || request.ModuleId == 0)
            {
                return new ApiResponse(ResponseType.ParameterError, "ModuleId 参数错误！");
            }
            // The cast to int cannot throw, because a null ModuleId was rejected above.
            modExtractService.DelModule((int) request.ModuleId);
            return new ApiResponse(ResponseType.Success,"删除成功！");
        }

        /// <summary>
        /// 添加绩效收入模板配置项
        /// </summary>
        /// <returns></returns>
        [Route("additem"),HttpPost()]
        public ApiResponse AddItem(  [FromBody]ItemListRequest request)
        {
            // Both a ModuleId and at least one item are required; the whole request, including
            // every item, goes to AddItem.
            if (request.ModuleId == null || request.ModuleId == 0)
            {
                return new ApiResponse(ResponseType.ParameterError,"ModuleId 参数错误！");
            }
            if (request.Items == null || !request.Items.Any())
            {
                return new ApiResponse(ResponseType.ParameterError,"Items 未发现任添加何项！");
            }
            var item =modExtractService.AddItem(request);
            return new ApiResponse(ResponseType.Success, "添加成功！",item);
        }

        /// <summary>
        /// 获取绩效收入绩效收入模板配置项列表
        /// </summary>
        /// <returns></returns>
        [Route("items"),HttpPost()]
        public ApiResponse Items(  [FromBody]ModItemRequest request)
        {
            // Logs the remote address before posting the serialised request to
            // <base>/modextract/items.
            logger.LogInformation("绩效收入模板配置项列表 : 请求地址 " + url.HttpPost + "/modextract/items");
            var r=HttpHelper.HttpPost(url.HttpPost + "/modextract/items", JsonHelper.Serialize(request), true);
            // Logs the local completion time as yyyy-MM-dd HH:mm:ss.
            logger.LogInformation("绩效收入模板配置项列表在"+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+"完成请求");
            // The list sent back comes from modExtractService.Items, looked up by ModuleId.
            var list = modExtractService.Items((int) request.ModuleId);
            return new ApiResponse(ResponseType.Success, list);
        }

        /// <summary>
        /// Only Items[0] is edited; if three items are sent, the second and third are ignored.
        /// </summary>
        [Route("edititem"),HttpPost()]
        public ApiResponse EditItem([FromBody]ItemListRequest request)
        {
            if (request.Items == null || !request.Items.Any())
            {
                return new ApiResponse(ResponseType.ParameterError,"请选择需要修改的数据！");
            }
            var item = modExtractService.EditItem(request.Items[0]);
            return new ApiResponse(ResponseType.Success ,"修改成功！", item);
        }
        
        [Route("deleteitem"),HttpPost()]
        public ApiResponse DelItem([FromBody]ModItemRequest request)
        {
            // Deletion is keyed by ItemId; null or 0 is rejected before the cast.
            if (request.ItemId == null || request.ItemId == 0)
            {
                return new ApiResponse(ResponseType.ParameterError,"ItemId 参数错误！");
            }
            modExtractService.DelItem((int) request.ItemId);
            return new ApiResponse(ResponseType.Success,"删除成功！");
        }

        /// <summary>
        /// 抽取科室
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Route("addspecial"),HttpPost()]
        public ApiResponse AddSpecial( [FromBody]SpecialListRequest request)
        {
            // Only a HospitalId of exactly 0 is rejected here, and at least one item must follow.
            if (request.HospitalId == 0)
            {
                return new ApiResponse(ResponseType.ParameterError, "HospitalId 参数错误！");
            }
            if (request.Items == null || !request.Items.Any())
            {
                return new ApiResponse(ResponseType.ParameterError, "Items 未发现任添加何项！");
            }
            var list = modExtractService.AddSpecial(request);
            return new ApiResponse(ResponseType.Success, "添加成功！",list);
        }

        /// <summary>
        /// 获取医院的科室列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Route("specials"),HttpPost()]
        public ApiResponse Specials( [FromBody]ModSpecialRequest request)
        {
            // Has no guard; HospitalId is cast to int and passed straight to the service.
            var list = modExtractService.Special((int)request.HospitalId);
            return new ApiResponse(ResponseType.Success,list);
        }

        [Route("editspecial"),HttpPost()]
        public ApiResponse EditSpecial( [FromBody]SpecialListRequest request)
        {
            if (request.Items == null || !request.Items.Any())
            {
                return new ApiResponse(ResponseType.ParameterError,"请选择需要修改的数据！");
            }
            // As in EditItem, only the first entry of Items is edited.
            var special =modExtractService.EditSpecial(request.Items[0]);
            return new ApiResponse(ResponseType.Success, "修改成功！",special);
        }
        
        [Route("deletespecial"),HttpPost()]
        public ApiResponse DelSpecial( [FromBody]ModSpecialRequest request)
        {
            // A null or zero SpecialId is rejected, so the cast below always has a value.
            if (request.SpecialId == null || request.SpecialId == 0)
            {
                return new ApiResponse(ResponseType.ParameterError, "SpecialId 参数错误！");
            }
            modExtractService.DelSpecial((int) request.SpecialId);
            return new ApiResponse(ResponseType.Success,"删除成功！");
        }
        
        /// <summary>
        /// 获取发放方式
        /// </summary>
        /// <returns></returns>
        [Route("perfortype"),HttpPost()]
        public ApiResponse PerforType(){
           // Takes no input; the payment types come entirely from the service.
           var list = modExtractService.PerforType();
            return new ApiResponse(ResponseType.Success,list);
        }
        
        /// <summary>
        /// 获取绩效抽取数据地址
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Route("config"),HttpPost()]
        public ApiResponse Config([FromBody]ModModuleRequest request)
        {
            if (!request.HospitalId.HasValue||request.HospitalId.Value == 0)
            {
                return new ApiResponse(ResponseType.ParameterError,"HospitalId 不存在，请重新选择！");
            }
            // Returns the data addresses configured for the hospital, together with a fixed
            // message.
            var list = modExtractService.GetHospitalconfigs((int)request.HospitalId);
            return new ApiResponse(ResponseType.Success, "绩效抽取数据地址！",list);
        }
    }
}

/*
 * Logs each MVC action call and turns disabled actions and failed model validation into uniform
 * ApiResponse results. On every call it first logs the path, method, bound arguments and whether a
 * token was sent, then buffers the request body for later reads. Disabled actions and invalid
 * models are answered without running the action. Otherwise the action runs through next(), its
 * exception is rethrown, and an ObjectResult it returns is logged.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json.Linq;
using Performance.DtoModels;
using Performance.Infrastructure;

namespace Performance.Api
{
    /// <summary>
    /// 1、记录请求参数
    /// 2、统一模型验证
    /// </summary>
    public class ActionsFilter : IAsyncActionFilter
    {
        private readonly ILogger<ActionsFilter> _logger;
        private readonly IMemoryCache _cache;
        private readonly IHostingEnvironment _env;

        public ActionsFilter(ILoggerFactory factory, IMemoryCache cache, IHostingEnvironment env)
        {
            // Only the logger is used by the code here; the cache and hosting environment are
            // stored but never read.
            _logger = factory.CreateLogger<ActionsFilter>();
            _cache = cache;
            _env = env;
        }

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            HttpRequest request = context.HttpContext.Request;

            var token = context.HttpContext.Request.Headers["Authorization"];

            // The header value is replaced by "***", so only whether a token was sent reaches the
            // log, never the token itself. Passwords in the arguments are masked the same way.
            var arguments = JObject.FromObject(context.ActionArguments);
            foreach (var secret in arguments.Descendants().OfType<JProperty>().Where(t => t.Name is "Password" or "OldPwd" or "NewPwd").ToList())
            {
                secret.Value = "***";
            }
            var parameters = new
            {
                Path = request.Path,
                Method = request.Method,
                ActionArguments = arguments,
                Token = token.Count > 0 ? "***" : ""
            };

            // Every bound action argument but a password is serialized in full into this log line.
            _logger.LogInformation("请求内容 " + Performance.Infrastructure.JsonHelper.Serialize(parameters));

            //使HttpContext.Request.Body可用
            request.EnableBuffering();

            //判断禁用的action
            if (context.Filters.Any(item => item is ApiDisableAttribute))
            {
                // ApiDisableAttribute shows up in context.Filters because it implements
                // IFilterMetadata. Setting Result and returning without calling next() stops the
                // pipeline, so the action never runs.
                ApiResponse res = new ApiResponse(ResponseType.Disabled, "接口已禁用");
                context.Result = new ObjectResult(res);
                return;
            }

            //模型验证
            if (!context.ModelState.IsValid)
            {
                // Keeps only the first error message of each ModelState entry and drops entries
                // without a non-empty message. For example, field A with errors "x" and "y" plus
                // field B with none gives ["x"].
                var errors =
                    context.ModelState.Values.Where(t => !string.IsNullOrEmpty(t?.Errors?.FirstOrDefault()?.ErrorMessage))
                        .Select(t => t?.Errors?.FirstOrDefault()?.ErrorMessage);
                ApiResponse res = new ApiResponse(ResponseType.ParameterError, "参数错误", errors);
                context.Result = new ObjectResult(res);

                // The parameter-error result is logged here because next() is not called on this
                // branch.
                string json = Performance.Infrastructure.JsonHelper.Serialize(context.Result);
                _logger.LogInformation("响应结果:" + json);
            }
            else
            {
                var result = await next();

                if (result.Exception != null)
                {
                    // Passes the action's exception up out of this filter instead of leaving it on
                    // the executed context.
                    throw result.Exception;
                }

                //处理_actionFilter未处理的情况：返回的result不为 ObjectResult
                if (result.Result is ObjectResult)
                {
                    // The response is logged twice: first the whole result object, then just its
                    // value together with the request path.
                    _logger.LogInformation("响应结果" + JsonHelper.Serialize(result.Result));

                    ObjectResult filterResult = (ObjectResult)result.Result;

                    string json = JsonHelper.Serialize(filterResult.Value);
                    _logger.LogInformation($"请求地址：{context.HttpContext.Request.Path};响应结果：{json}");
                }

            }

        }


    }
}

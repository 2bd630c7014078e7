/*
 * Turns an unhandled exception from the MVC pipeline into an ApiResponse and logs it.
 * PerformanceException gives InterfaceError with the exception message.
 * PerformanceTokenErrorException gives NoLogin. Any other exception gives SysError "接口内部异常", with
 * the message passed as extra data. The first two are logged as warnings, the rest as errors.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Performance.DtoModels;
using Performance.Infrastructure;

namespace Performance.Api
{
    public class ExceptionsFilter : IAsyncExceptionFilter
    {
        private readonly ILogger<ExceptionsFilter> _logger;

        public ExceptionsFilter(ILogger<ExceptionsFilter> logger)
        {
            _logger = logger;
        }

        public Task OnExceptionAsync(ExceptionContext context)
        {
            // The branches are tested in this order, so an exception matching both of the first
            // two types takes the InterfaceError branch.
            if (context.Exception is PerformanceException)
            {
                _logger.LogWarning("接口错误警告:" + context.Exception.ToString());

                ApiResponse res = new ApiResponse(ResponseType.InterfaceError, context.Exception.Message);

                // Setting Result sends this ApiResponse in place of the default error response.
                context.Result = new ObjectResult(res);

                _logger.LogWarning("接口错误警告"+JsonHelper.Serialize(res));
            }
            else if (context.Exception is PerformanceTokenErrorException)
            {
                _logger.LogWarning("Token Error:" + context.Exception.ToString());

                ApiResponse res = new ApiResponse(ResponseType.NoLogin, context.Exception.Message);
                context.Result = new ObjectResult(res);

                _logger.LogWarning("Token Error"+JsonHelper.Serialize(res));
            }
            else
            {
                _logger.LogError("接口异常:" + context.Exception.ToString());

                // Unexpected failures expose only the exception message to the client; the full
                // exception text goes only to the log.
                ApiResponse res =new ApiResponse(ResponseType.SysError,"接口内部异常",context.Exception.Message);
                context.Result = new ObjectResult(res);

                _logger.LogError("接口内部异常"+JsonHelper.Serialize(res));
            }


            return Task.CompletedTask;

        }
    }
}

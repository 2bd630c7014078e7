/*
 * Answers GET error/404 with an ApiResponse of type NoExistenceError and the message "not found";
 * AllowAnonymous lets it answer without authentication.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Performance.DtoModels;

namespace Performance.Api.Controllers
{
    [ApiController]
    public class NotFoundController : ControllerBase
    {
        [Route("error/404")]
        [HttpGet]
        [AllowAnonymous]
        public ActionResult<ApiResponse> Get()
        {
            return new ApiResponse(ResponseType.NoExistenceError, "not found");
        }
    }
}

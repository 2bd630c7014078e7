/*
 * Registers the route api/Role and receives RoleService through its constructor, keeping it in
 * _roleService; it declares no actions, so no endpoint is served here.
 */
using FluentValidation.AspNetCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Performance.DtoModels;
using Performance.Services;

namespace Performance.Api.Controllers
{
    [Route("api/[controller]")]
    public class RoleController : Controller
    {
        private RoleService _roleService;
        public RoleController(RoleService roleService)
        {
            _roleService = roleService;
        }





    }
}

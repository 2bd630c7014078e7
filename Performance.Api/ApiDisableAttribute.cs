/*
 * Marker attribute for a class or method: ActionsFilter finds it among the action's filters and
 * answers "接口已禁用" without running the action.
 */
using System;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Performance.Api
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class ApiDisableAttribute : Attribute, IFilterMetadata
    {
    }
}

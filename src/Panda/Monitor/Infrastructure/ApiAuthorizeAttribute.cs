/*
 * An authorization filter for controllers or actions. A request passes only when its UserLevel
 * header equals the required level's enum name, ignoring case. A missing header, several header
 * values, or any other level, higher ones included, ends the request with 403.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Panda.Monitor.Infrastructure;

/// <summary>
/// 接口权限：登录网关在请求头 UserLevel 中传入当前用户级别
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class ApiAuthorizeAttribute : Attribute, IAuthorizationFilter
{
    private readonly UserLevel _level;

    public ApiAuthorizeAttribute(UserLevel level) => _level = level;

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        if (!string.Equals(context.HttpContext.Request.Headers["UserLevel"], _level.ToString(), StringComparison.OrdinalIgnoreCase))
            context.Result = new StatusCodeResult(403);
    }
}

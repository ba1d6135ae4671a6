/*
 * A base for API controllers routed as api/{controller}/{action}, and an attribute that sets the
 * API description group name of a controller or action.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;

namespace Panda.Web;

[ApiController]
[Route("api/[controller]/[action]")]
public abstract class BaseApiController : ControllerBase
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class APIGroupAttribute : Attribute, IApiDescriptionGroupNameProvider
{
    public APIGroupAttribute(string groupName) => GroupName = groupName;

    public string GroupName { get; }
}

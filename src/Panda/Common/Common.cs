/*
 * Holds shared enums, small result shapes and process-wide static holders for configuration, the
 * service provider and the HTTP context accessor, which stay null or default until something
 * assigns them. ConfigHelper.Get reads through the stored IConfiguration, and ConvertExtensions
 * turns a request value into a bool.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;

namespace Panda.Common;

public enum DBType { SqlServer, MySql }

public enum UserLevel { Cj }

public class JSONResult
{
    public class Status
    {
        public string statusCode { get; set; } = "0000";
        public string errMsg { get; set; }
    }
}

public class ValueName
{
    public string Value { get; set; }
    public string Name { get; set; }
}

public static class ConfigHelper
{
    public static IConfiguration Configuration { get; set; }
    public static DBType WorkflowDbType { get; set; }
    public static string WorkflowConnectionString { get; set; }

    /// <summary>
    /// A null Configuration and a missing key both yield defaultValue.
    /// </summary>
    public static string Get(string key, string defaultValue = null) => Configuration?[key] ?? defaultValue;
}

public static class ServiceProviderHelper
{
    public static IServiceProvider ServiceProvider { get; private set; }

    public static void SetService(IServiceProvider serviceProvider) => ServiceProvider = serviceProvider;
}

public static class HttpContextAccessor
{
    public static Microsoft.AspNetCore.Http.IHttpContextAccessor Accessor { get; private set; }

    public static void Configure(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor) => Accessor = accessor;
}

public static class ConvertExtensions
{
    /// <summary>
    /// "true" parses in any letter case. Otherwise only "1" gives true, so "0", "yes" or an empty
    /// value give false, and so does "1,1", because a multi-value StringValues joins its values
    /// with commas.
    /// </summary>
    public static bool ToBool(this StringValues value) => bool.TryParse(value.ToString(), out var b) ? b : value.ToString() == "1";
}

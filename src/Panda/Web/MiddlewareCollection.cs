/*
 * Holds startup helpers. Init loads configuration into the static ConfigHelper and ConfigPath
 * values, so it must run before anything reads them. The Add methods register common services,
 * controllers with ExceptionFilter, an open CORS policy, raised upload limits, and the cache
 * together with the AlarmJob background service. AutoDI registers every concrete non-generic class
 * of the executing assembly as scoped under an interface named "I" plus its class name.
 * ExceptionFilter turns an unhandled controller exception into a JSON 500 reply.
 */
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Panda.ConfCenter;
using Panda.Monitor.Infrastructure;

namespace Panda.Web;

public static class MiddlewareCollection
{
    public static void Init(bool isDev, string applicationName)
    {
        // Later sources win, so environment variables override both JSON files, and either file
        // may be absent.
        var config = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", true)
            .AddJsonFile(isDev ? "appsettings.Development.json" : "appsettings.Production.json", true)
            .AddEnvironmentVariables().Build();
        ConfigHelper.Configuration = config;
        // A missing setting falls back to MySql. Parsing ignores case, and an unknown name throws.
        ConfigHelper.WorkflowDbType = Enum.Parse<DBType>(config["WorkflowDbType"] ?? "MySql", true);
        ConfigHelper.WorkflowConnectionString = config["WorkflowConnectionString"];
        ConfigPath.IsOpenSwagger = config.GetValue<bool>("IsOpenSwagger");
        ConfigPath.IsAllowCores = config.GetValue<bool>("IsAllowCores");
        ConfigPath.IsOpenYanshi = config.GetValue<bool>("IsOpenYanshi");
        ConfigPath.IsLinux = OperatingSystem.IsLinux();
        // A configured applicationName takes precedence over the argument.
        ConfigPath.applicationName = config["applicationName"] ?? applicationName;
    }

    public static void AddCommonDI(IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddMemoryCache();
        services.AddHttpClient();
        services.AddResponseCaching();
    }

    public static void AddController(IServiceCollection services)
    {
        services.AddControllers(o => o.Filters.Add<ExceptionFilter>());
    }

    public static void AddCores(IServiceCollection services, string name)
    {
        services.AddCors(o => o.AddPolicy(name, p => p.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
    }

    public static void AddFileLimit(IServiceCollection services)
    {
        // 500 × 1024 × 1024 = 524,288,000 bytes. Both the multipart form limit and Kestrel's body
        // limit are raised, since a request must pass both.
        services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = 500L * 1024 * 1024);
        services.Configure<Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions>(o => o.Limits.MaxRequestBodySize = 500L * 1024 * 1024);
    }

    /// <summary>
    /// 注入实现了 I+类名 接口的服务
    /// </summary>
    public static IServiceCollection AutoDI(this IServiceCollection services)
    {
        // ContainsGenericParameters excludes open generics such as StoredFiles<T>.
        // FenmeViaService, for example, is registered under IFenmeViaService, and a class with no
        // interface of the matching name is skipped.
        foreach (var type in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters))
        {
            var face = type.GetInterfaces().FirstOrDefault(i => i.Name == "I" + type.Name);
            if (face != null) services.AddScoped(face, type);
        }
        return services;
    }

    public static IServiceCollection AddSqlSugar(this IServiceCollection services, bool isDev)
    {
        // The cache is a singleton, so every request scope shares one instance.
        return services.AddSingleton<ICacheService, CacheService>().AddHostedService<AlarmJob>();
    }
}

public class ExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        // The body carries statusCode "9999" and the exception message with HTTP status 500, and
        // setting ExceptionHandled stops the exception from propagating further.
        context.Result = new ObjectResult(new JSONResult.Status { statusCode = "9999", errMsg = context.Exception.Message }) { StatusCode = StatusCodes.Status500InternalServerError, ContentTypes = { "application/json" } };
        context.ExceptionHandled = true;
    }
}

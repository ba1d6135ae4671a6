/*
 * Configures the web host in three steps. The constructor initialises shared middleware settings
 * for the "Monitor" application. ConfigureServices registers automatic and common services,
 * SqlSugar, a scoped EF Core context on SQL Server or MySQL, controllers, optional Swagger
 * documents and optional CORS. Configure then builds the request pipeline and runs the database
 * upgrade. The host calls the constructor, then ConfigureServices, then Configure, so the Init
 * call comes before every registration. Swagger and CORS are each controlled by a configuration
 * flag that is checked in both phases.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.OpenApi.Models;
using Panda.Common;
using Panda.ConfCenter;
using Panda.Monitor.ApplicationCore;
using Panda.Monitor.Infrastructure;
using Panda.Web;
using System;
using System.IO;
using Swashbuckle.AspNetCore.Annotations;
using Swashbuckle.AspNetCore.Swagger;

namespace Panda.Monitor.Web
{
    public class Startup
    {
        /// <summary>
        /// Policy name shared by AddCores and UseCors; both calls sit behind the same IsAllowCores
        /// flag, so the policy is only used when it has been registered.
        /// </summary>
        private readonly string Cors = "AllowSpecificOrigins";

        /// <summary>
        /// Kept so ConfigureServices can pass the development flag to SqlSugar.
        /// </summary>
        private IWebHostEnvironment _environment;

        public Startup(IConfiguration configuration, IWebHostEnvironment environment)
        {
            Configuration = configuration;
            _environment = environment;
            //初始化配置
            MiddlewareCollection.Init(_environment.IsDevelopment(), "Monitor");
        }
        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            //服务自动注入扩展
            services.AutoDI();
            //通用注入
            MiddlewareCollection.AddCommonDI(services);
            //缓存及连接池注入
            services.AddSqlSugar(_environment.IsDevelopment());
            // Any database type other than SqlServer, not just MySQL, takes the MySQL branch. Both
            // registrations make the context and its options scoped, so each request gets its own
            // BaseDBContext.
            if (ConfigHelper.WorkflowDbType == DBType.SqlServer)
            {
                services.AddDbContext<BaseDBContext>(opt =>
                     opt.UseSqlServer(
                         ConfigHelper.WorkflowConnectionString),
                         contextLifetime: ServiceLifetime.Scoped,
                         optionsLifetime: ServiceLifetime.Scoped
                         );
            }
            else
            {
                services.AddDbContext<BaseDBContext>(opt =>
                    opt.UseMySQL(
                        ConfigHelper.WorkflowConnectionString),
                        contextLifetime: ServiceLifetime.Scoped,
                        optionsLifetime: ServiceLifetime.Scoped
                        );
            }

            //权限
            MiddlewareCollection.AddController(services);
            if (ConfigPath.IsOpenSwagger)
            {
                // Register the Swagger generator, defining 1 or more Swagger documents
                services.AddSwaggerGen(c =>
                {
                    //接口相关模块的描述
                    c.SwaggerDoc("monitor", new OpenApiInfo { Title = "监控平台 API V1", Version = "v1" });
                    c.SwaggerDoc("mobileMonitor", new OpenApiInfo { Title = "移动端监控 API V1", Version = "v1" });
                    c.SwaggerDoc("manage", new OpenApiInfo { Title = "设备管理 API V1", Version = "v1" });
                    c.SwaggerDoc("security", new OpenApiInfo { Title = "安防产品 API V1", Version = "v1" });
                    c.SwaggerDoc("configuration", new OpenApiInfo { Title = "组态 API V1", Version = "v1" });
                    c.SwaggerDoc("FenmeViaServer", new OpenApiInfo { Title = "客户相关服务 API V1", Version = "v1" });
                    c.SwaggerDoc("Patrol", new OpenApiInfo { Title = "巡检 API V1", Version = "v1" });
                    c.SwaggerDoc("UnifiedAccess", new OpenApiInfo { Title = "统一接入", Version = "v1" });
                    //指定解析xml文件
                    c.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory,"Panda.Monitor.Web.xml"));
                    //标记
                    c.DocumentFilter<AnnotationsDocumentFilter>();
                    //把入参的项目名进行分类
                    c.DocInclusionPredicate((docName, apiDesc) =>
                    {
                        // An action appears only in the document whose name matches its group
                        // name, ignoring case; an action without a group name matches no document
                        // and is left out of all of them.
                        return string.Equals(docName, apiDesc.GroupName, StringComparison.OrdinalIgnoreCase);
                    });
                });
            }
            //允许跨域
            if (ConfigPath.IsAllowCores)
            {
                MiddlewareCollection.AddCores(services, Cors);
            }
            //允许文件上传大小
            MiddlewareCollection.AddFileLimit(services);
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory, IDbUpdateService dbUpdateService, ICacheService cacheService)
        {
            //使用ServiceProviderHelper 获取服务注入对象
            ServiceProviderHelper.SetService(app.ApplicationServices);
            // The root provider and the HTTP context accessor are handed to the shared helpers
            // before any middleware is added; GetRequiredService throws if IHttpContextAccessor
            // was not registered.
            Panda.Common.HttpContextAccessor.Configure(app.ApplicationServices.GetRequiredService<IHttpContextAccessor>());
            //开发模式
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            if (ConfigPath.IsOpenSwagger)
            {
                //Swagger配置
                app.UseSwagger();
                app.UseSwaggerUI(c =>
                {
                    // In development or on Linux the JSON files are listed at root-relative paths.
                    // Otherwise each path is prefixed with the application name and "/Monitor", so
                    // an application name of "app" gives
                    // "/app/Monitor/swagger/Patrol/swagger.json". Each path segment matches a
                    // document name registered in ConfigureServices.
                    if (env.IsDevelopment() || ConfigPath.IsLinux)
                    {
                        c.SwaggerEndpoint($"/swagger/manage/swagger.json", "Manage");
                        c.SwaggerEndpoint($"/swagger/monitor/swagger.json", "Monitor");
                        c.SwaggerEndpoint($"/swagger/mobileMonitor/swagger.json", "MobileMonitor");
                        c.SwaggerEndpoint($"/swagger/security/swagger.json", "Security");
                        c.SwaggerEndpoint($"/swagger/configuration/swagger.json", "Configuration");
                        c.SwaggerEndpoint($"/swagger/FenmeViaServer/swagger.json", "FenmeViaServer");
                        c.SwaggerEndpoint($"/swagger/Patrol/swagger.json", "Patrol");
                        c.SwaggerEndpoint($"/swagger/UnifiedAccess/swagger.json", "UnifiedAccess");
                    }
                    else
                    {
                        c.SwaggerEndpoint($"/{ConfigPath.applicationName}/Monitor/swagger/manage/swagger.json", "Manage");
                        c.SwaggerEndpoint($"/{ConfigPath.applicationName}/Monitor/swagger/monitor/swagger.json", "Monitor");
                        c.SwaggerEndpoint($"/{ConfigPath.applicationName}/Monitor/swagger/mobileMonitor/swagger.json", "MobileMonitor");
                        c.SwaggerEndpoint($"/{ConfigPath.applicationName}/Monitor/swagger/security/swagger.json", "Security");
                        c.SwaggerEndpoint($"/{ConfigPath.applicationName}/Monitor/swagger/configuration/swagger.json", "Configuration");
                        c.SwaggerEndpoint($"/{ConfigPath.applicationName}/Monitor/swagger/FenmeViaServer/swagger.json", "FenmeViaServer");
                        c.SwaggerEndpoint($"/{ConfigPath.applicationName}/Monitor/swagger/Patrol/swagger.json", "Patrol");
                        c.SwaggerEndpoint($"/{ConfigPath.applicationName}/Monitor/swagger/UnifiedAccess/swagger.json", "UnifiedAccess");
                    }
                });
            }
            app.UseRouting();
            if (ConfigPath.IsAllowCores)
            {
                // UseCors sits between UseRouting and UseEndpoints so that endpoint metadata such
                // as [DisableCors] on the SketchPadController actions reaches the CORS middleware.
                app.UseCors(Cors);
            }
            //开启缓存
            app.UseResponseCaching();
            // Cookies are issued with a SameSite mode no weaker than Lax.
            app.UseCookiePolicy(new CookiePolicyOptions()
            {
                MinimumSameSitePolicy = SameSiteMode.Lax
            });
            // Endpoint routing comes before static files, so a request matched by a controller
            // route never reaches UseStaticFiles; only unmatched paths fall through to it, and
            // ServeUnknownFileTypes lets files with unrecognised extensions be served as well.
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
            //静态文件处理
            app.UseStaticFiles(new StaticFileOptions()
            {
                ServeUnknownFileTypes = true
            });

            // Runs once per application start, after the pipeline has been defined.
            dbUpdateService.DataBaseUpgrade();
        }
    }
}

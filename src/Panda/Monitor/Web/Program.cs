/*
 * Loads NLog settings from Configs/Nlog.config, then builds and runs a generic host whose web
 * layer is set up by Startup and whose logging goes through NLog.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using NLog;
using NLog.Web;

namespace Panda.Monitor.Web
{
    public class Program
    {
        public static void Main(string[] args)
        {
            //配置Nlog
            NLogBuilder.ConfigureNLog("Configs/Nlog.config");
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                }).UseNLog();
    }
}

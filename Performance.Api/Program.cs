/*
 * Starts the web host with the Startup class. appsettings.json and then
 * appsettings.{EnvironmentName}.json are added as optional files that reload on change, and NLog
 * is configured from nlog.config in the content root.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using NLog.Web;

namespace Performance.Api
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateWebHostBuilder(args)
                .Build()
                .Run();
        }

        /// <summary>
        /// 配置appsettings.jsom
        /// 配置nlog
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration((context, config) =>
                {
                    var env = context.HostingEnvironment;
                    config.AddJsonFile("appsettings.json", true, true);
                    // Added after the base file, so its keys override the same keys in
                    // appsettings.json.
                    config.AddJsonFile($"appsettings.{env.EnvironmentName}.json", true, true);

                    // NLog's configuration is replaced here, while app configuration is being
                    // built.
                    NLog.LogManager.Configuration = new NLog.Config.XmlLoggingConfiguration(System.IO.Path.Combine(env.ContentRootPath, "nlog.config"));
                })
                .UseStartup<Startup>();


    }
}

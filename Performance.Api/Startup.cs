/*
 * Sets up the web host in three steps. A static constructor builds the process-wide AutoMapper
 * configuration once. The instance constructor publishes the JWT secret, and ConfigureServices
 * registers the MariaDB context, repositories, services, MVC with global filters,
 * FluentValidation, SignalR and in-memory Hangfire. Configure runs after ConfigureServices, so the
 * Application options it receives are bound from the section registered there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using AutoMapper;
using FluentValidation;
using FluentValidation.AspNetCore;
using Hangfire;
using Hangfire.MemoryStorage;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NLog.Extensions.Logging;
using Performance.DtoModels.AppSettings;
using Performance.DtoModels.AutoMapper;
using Performance.EntityModels;
using Performance.Services;

namespace Performance.Api
{
    public class Startup
    {
        private readonly IConfiguration configuration;

        // 静态 Mapper 每个进程只能初始化一次（测试会多次启动主机）
        static Startup()
        {
            Mapper.Initialize(cfg =>
            {
                // AutoMapper 8 对 Enumerable 的泛型扩展方法逐个 MakeGenericMethod，
                // .NET 10 中带泛型约束的方法（如 MaxFloat<T>）会抛异常，故去掉
                ((List<MethodInfo>)((AutoMapper.Configuration.IProfileConfiguration)cfg).SourceExtensionMethods)
                    .RemoveAll(m => m.IsGenericMethodDefinition && m.GetGenericArguments().Any(a => a.GetGenericParameterConstraints().Length > 0));
                cfg.AddProfile<AutoMapperConfigs>();
                // Maps between type pairs with no explicit configuration are then created on first
                // use instead of failing.
                cfg.CreateMissingTypeMaps = true;
            });
        }

        public Startup(IConfiguration configuration)
        {
            this.configuration = configuration;
            // This is a static assignment, so the most recently constructed Startup decides the
            // secret for the whole process.
            JwtTokenHelper.Secret = configuration["JwtSecret"];
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // ClearProviders drops the default logging providers, so log output goes only to NLog.
            services.AddLogging(b => b.ClearProviders().AddNLog());
            services.Configure<Application>(configuration.GetSection("Application"));
            services.Configure<WebapiUrl>(configuration.GetSection("WebapiUrl"));
            // Pins the server version instead of detecting it, so no database connection is needed
            // while services are registered.
            services.AddDbContext<PerformanceDbContext>(o => o.UseMySql(
                configuration.GetConnectionString("PerformanceConnectionString"), new MariaDbServerVersion(new Version(10, 11))));
            services.AddPerformanceRepoitory();
            services.AddPerformanceService();
            services.AddMemoryCache();
            services.AddHttpContextAccessor();
            services.AddScoped<ClaimService>();
            services.AddScoped<IEmailService, EmailService>();
            services.AddMvc(o =>
            {
                // UseMvc in Configure requires endpoint routing to be turned off.
                o.EnableEndpointRouting = false;
                o.Filters.Add<AuthenticationFilter>();
                o.Filters.Add<ActionsFilter>();
                o.Filters.Add<ExceptionsFilter>();
            }).AddJsonOptions(o => o.JsonSerializerOptions.PropertyNamingPolicy = null);
            services.AddFluentValidationAutoValidation();
            services.AddValidatorsFromAssemblyContaining<Startup>();
            services.AddSignalR();
            // Jobs are held in process memory and are lost when the process restarts.
            services.AddHangfire(c => c.UseMemoryStorage());
            services.AddHangfireServer();
        }

        public void Configure(IApplicationBuilder app, IOptions<Application> options)
        {
            app.UseStatusCodePagesWithReExecute("/error/{0}");
            // PhysicalFileProvider requires its root folder to exist, so the folder is created
            // first.
            Directory.CreateDirectory(options.Value.AbsolutePath);
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(options.Value.AbsolutePath),
                RequestPath = options.Value.HttpPath
            });
            app.UseRouting();
            // UseEndpoints must follow UseRouting. The SignalR hub is served through endpoint
            // routing, while controllers go through UseMvc.
            app.UseEndpoints(e => e.MapHub<AllotLogHub>("/performance/allotLogHub"));
            app.UseMvc();
        }
    }
}

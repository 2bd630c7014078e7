// Stand-in for the hospital-side extraction API that ModExtractController posts to (WebapiUrl.HttpPost):
// POST /api/modextract/items seeds a module's default items through ModExtractService.AddItems, and
// POST /api/modextract/source returns a page of the HIS fee names (dic_fee) like ModExtractService.FeeSource,
// but in MariaDB syntax. It shares the performance database (ConnectionStrings:PerformanceConnectionString)
// and reaches the HIS through the hospital's sys_hospitalconfig row.
using System;
using System.Linq;
using Dapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Repository;
using Performance.Services;

namespace Performance.HisApi
{
    public class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddDbContext<PerformanceDbContext>(o => o.UseMySql(
                builder.Configuration.GetConnectionString("PerformanceConnectionString"), new MariaDbServerVersion(new Version(10, 11))));
            builder.Services.AddPerformanceRepoitory();
            builder.Services.AddPerformanceService();

            var app = builder.Build();
            app.MapPost("/api/modextract/items", (ModItemRequest request, ModExtractService service) =>
            {
                try
                {
                    service.AddItems(request.ModuleId ?? 0);
                    return new ApiResponse(ResponseType.Success);
                }
                catch (PerformanceException ex)
                {
                    return new ApiResponse(ResponseType.InterfaceError, ex.Message);
                }
            });
            app.MapPost("/api/modextract/source", (ModModuleRequest request, PerforHospitalconfigRepository configs) =>
                new ApiResponse(ResponseType.Success, FeeSource(request, configs)));
            return app;
        }

        /// <summary>
        /// 收费项目分页（与 ModExtractService.FeeSource 的分页规则相同）
        /// </summary>
        private static ModFeeResponse FeeSource(ModModuleRequest request, PerforHospitalconfigRepository configs)
        {
            var config = configs.GetEntities(t => t.HospitalId == request.HospitalId)?.First();
            if (config == null)
                return new ModFeeResponse();
            int pageSize = request.PageSize >= 500 && request.PageSize <= 10000 ? request.PageSize : 500;
            int pageIndex = request.PageNum != 0 ? request.PageNum - 1 : 0;
            const string fees = "select min(code) code, charge_name from dic_fee where charge_name is not null and charge_name != '' group by charge_name";
            using (var connection = ConnectionBuilder.Create(DatabaseType.MySql, config.DbSource, config.DbName, config.DbUser, config.DbPassword))
            {
                var data = connection.Query<TitleValue>($"select charge_name Title, code Value from (select row_number() over(order by charge_name) rownumber, t.* from ({fees}) t) t1 where rownumber > @skip order by rownumber limit @size",
                    new { skip = pageIndex * pageSize, size = pageSize }).ToList();
                if (!data.Any())
                    return new ModFeeResponse();
                return new ModFeeResponse
                {
                    Total = connection.ExecuteScalar<int>($"select count(*) from ({fees}) t"),
                    PageNum = pageIndex + 1,
                    PageSize = pageSize,
                    Data = data
                };
            }
        }
    }
}

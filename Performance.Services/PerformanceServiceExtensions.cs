/*
 * Registers classes with the dependency-injection container as scoped, one instance per scope,
 * finding them by reflection: services through a helper applied to this assembly, and repositories
 * by scanning the assembly that defines PerforRepository<>.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Performance.Repository;

namespace Performance.Services
{
    public static class PerformanceServiceExtensions
    {
        public static IServiceCollection AddPerformanceService(this IServiceCollection services)
        {
            var serviceTypes = Infrastructure.ReflectionHelper.GetClassType<IAutoInjection>(System.Reflection.Assembly.GetExecutingAssembly());
            foreach (var item in serviceTypes)
            {
                services.AddScoped(item);
            }
            return services;
        }

        public static IServiceCollection AddPerformanceRepoitory(this IServiceCollection services)
        {
            // Every concrete class in that assembly is registered as its own type, not under an
            // interface, so consumers must ask for the concrete class.
            var repoTypes = typeof(PerforRepository<>).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract);
            foreach (var item in repoTypes)
            {
                services.AddScoped(item);
            }
            return services;
        }
    }
}

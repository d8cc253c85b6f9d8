// Stand-in for ABP's module system.
using System.Reflection;
using Volo.Abp.Application.Services;

namespace Volo.Abp.Modularity;

/// <summary>
/// Module startup cut to one ConfigureServices pass, dependencies first, after assembly-scanned app
/// services and Repository-named classes are registered as transients.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class DependsOnAttribute(params Type[] dependedTypes) : Attribute
{
    public Type[] DependedTypes { get; } = dependedTypes;
}

public class ServiceConfigurationContext(IServiceCollection services)
{
    public IServiceCollection Services { get; } = services;
}

public abstract class AbpModule
{
    internal IServiceCollection Services { get; set; }

    public virtual void ConfigureServices(ServiceConfigurationContext context)
    {
    }

    protected void Configure<TOptions>(Action<TOptions> configureOptions) where TOptions : class
        => Services.Configure(configureOptions);
}

public static class AbpApplicationServiceCollectionExtensions
{
    public static IServiceCollection AddApplication<TModule>(this IServiceCollection services) where TModule : AbpModule
    {
        var modules = GetModules(typeof(TModule)).Distinct().ToList();
        foreach (var type in modules.Select(x => x.Assembly).Distinct().SelectMany(x => x.GetTypes()).Where(IsService))
        {
            services.AddTransient(type, provider =>
            {
                var service = ActivatorUtilities.CreateInstance(provider, type);
                if (service is ApplicationService applicationService)
                {
                    applicationService.ServiceProvider = provider;
                }
                return service;
            });
            foreach (var serviceInterface in type.GetInterfaces())
            {
                services.AddTransient(serviceInterface, provider => provider.GetRequiredService(type));
            }
        }
        foreach (var module in modules.Select(x => (AbpModule)Activator.CreateInstance(x)))
        {
            module.Services = services;
            module.ConfigureServices(new ServiceConfigurationContext(services));
        }
        return services;
    }

    private static IEnumerable<Type> GetModules(Type moduleType) => moduleType.GetCustomAttributes<DependsOnAttribute>()
        .SelectMany(x => x.DependedTypes).SelectMany(GetModules).Append(moduleType);

    /// <summary>
    /// Chosen by interface and name suffix, not by ABP's dependency-marker conventions.
    /// </summary>
    private static bool IsService(Type type) => type.IsClass && !type.IsAbstract
        && (typeof(IApplicationService).IsAssignableFrom(type) || type.Name.EndsWith("Repository"));
}

// Stand-in for ABP's AutoMapper integration.
using AutoMapper;
using AutoMapper.Internal;
using Microsoft.Extensions.Options;
using Volo.Abp.Modularity;

namespace Volo.Abp.AutoMapper;

/// <summary>
/// Builds one AutoMapper mapper from the assemblies added to the options, skipping any Id whose
/// setter exists but is not public.
/// </summary>
public class AbpAutoMapperModule : AbpModule
{
}

public class AbpAutoMapperOptions
{
    public List<System.Reflection.Assembly> Assemblies { get; } = [];

    public bool Validate { get; set; }

    public void AddMaps<TModule>(bool validate = false)
    {
        Assemblies.Add(typeof(TModule).Assembly);
        Validate |= validate;
    }
}

public static class AbpAutoMapperServiceCollectionExtensions
{
    public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
        => services.AddSingleton<IMapper>(provider =>
        {
            var options = provider.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value;
            var configuration = new MapperConfiguration(expression =>
            {
                expression.AddMaps(options.Assemblies);
                expression.Internal().ForAllMaps((map, mapping) =>
                {
                    if (map.DestinationType.GetProperty("Id")?.SetMethod?.IsPublic == false)
                    {
                        mapping.ForMember("Id", x => x.Ignore());
                    }
                });
            });
            if (options.Validate)
            {
                configuration.AssertConfigurationIsValid();
            }
            return configuration.CreateMapper();
        });
}

/*
 * Registers the grouting application layer with ABP, pulling in the domain, contracts, DDD
 * application, AutoMapper and message-number modules, and loads its AutoMapper profiles.
 */
using Zalvotia.Ics.MessageNumber;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Grouting;

[DependsOn(
    typeof(GroutingDomainModule),
    typeof(GroutingApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule)
)]
[DependsOn(typeof(MessageNumberDomainSharedModule))]
public class GroutingApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<GroutingApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            // With validate set to true, the profiles are checked when the mapper configuration is
            // built.
            options.AddMaps<GroutingApplicationModule>(validate: true);
        });
    }
}

// Stand-in for ABP's DDD application module and DTO bases.
using Volo.Abp.Authorization;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.Application
{
    /// <summary>
    /// Registers the tenant, permission and event-bus services that the application services
    /// resolve.
    /// </summary>
    public class AbpDddApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context) => context.Services
            .AddLogging()
            .AddLocalization()
            .AddScoped<ICurrentTenant, CurrentTenant>()
            .AddTransient<IAbpAuthorizationService, ConfigurationAuthorizationService>()
            .AddTransient<IDistributedEventBus, LocalDistributedEventBus>();
    }
}

namespace Volo.Abp.Application.Dtos
{
    public class EntityDto<TKey>
    {
        public TKey Id { get; set; }
    }

    /// <summary>
    /// No Sorting property, unlike ABP's.
    /// </summary>
    public class PagedAndSortedResultRequestDto
    {
        public int SkipCount { get; set; }

        public int MaxResultCount { get; set; } = 10;
    }

    public class PagedResultDto<T>
    {
        public long TotalCount { get; set; }

        public IReadOnlyList<T> Items { get; set; }
    }
}

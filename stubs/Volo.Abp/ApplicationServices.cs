// Stand-in for ABP's application services.
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.Application.Services;

/// <summary>
/// Stub app-service bases that resolve their helpers from a ServiceProvider, which the module scan
/// must assign.
/// </summary>
public interface IApplicationService
{
}

public abstract class ApplicationService : IApplicationService
{
    public IServiceProvider ServiceProvider { get; set; }

    protected Type LocalizationResource { get; set; }

    protected Type ObjectMapperContext { get; set; }

    protected IMapper ObjectMapper => Get<IMapper>();

    protected ICurrentTenant CurrentTenant => Get<ICurrentTenant>();

    protected IAbpAuthorizationService AuthorizationService => Get<IAbpAuthorizationService>();

    protected ILogger Logger => Get<ILoggerFactory>().CreateLogger(GetType());

    protected IStringLocalizer L => Get<IStringLocalizerFactory>().Create(LocalizationResource);

    /// <summary>
    /// Fails while ServiceProvider is unset; ABP resolves these through its lazy service provider.
    /// </summary>
    private T Get<T>() => ServiceProvider.GetRequiredService<T>();
}

public abstract class ReadOnlyAppService<TEntity, TEntityDto, TKey, TGetListInput>(IRepository<TEntity, TKey> repository)
    : ApplicationService
    where TEntity : class, IEntity<TKey>
    where TGetListInput : PagedAndSortedResultRequestDto
{
    protected IRepository<TEntity, TKey> Repository { get; } = repository;

    protected virtual string GetPolicyName { get; set; }

    protected virtual string GetListPolicyName { get; set; }

    public virtual async Task<TEntityDto> GetAsync(TKey id)
    {
        await CheckPolicyAsync(GetPolicyName);
        return await MapToGetOutputDtoAsync(await GetEntityByIdAsync(id));
    }

    public virtual async Task<PagedResultDto<TEntityDto>> GetListAsync(TGetListInput input)
    {
        await CheckPolicyAsync(GetListPolicyName);
        var query = await CreateFilteredQueryAsync(input);
        var totalCount = await Repository.AsyncExecuter.CountAsync(query);
        // No input sorting is applied, unlike ABP, which sorts by the request's Sorting first.
        var entities = await Repository.AsyncExecuter.ToListAsync(ApplyDefaultSorting(query).Skip(input.SkipCount).Take(input.MaxResultCount));
        return new PagedResultDto<TEntityDto> { TotalCount = totalCount, Items = await MapToGetListOutputDtosAsync(entities) };
    }

    private async Task CheckPolicyAsync(string policyName)
    {
        if (policyName != null && !await AuthorizationService.IsGrantedAsync(policyName))
        {
            throw new AbpAuthorizationException($"{policyName} is not granted.");
        }
    }

    protected virtual Task<IQueryable<TEntity>> CreateFilteredQueryAsync(TGetListInput input) => Repository.GetQueryableAsync();

    protected virtual IQueryable<TEntity> ApplyDefaultSorting(IQueryable<TEntity> query) => query;

    protected virtual Task<TEntity> GetEntityByIdAsync(TKey id) => Repository.GetAsync(id);

    protected virtual Task<TEntityDto> MapToGetOutputDtoAsync(TEntity entity)
        => Task.FromResult(ObjectMapper.Map<TEntity, TEntityDto>(entity));

    protected virtual Task<List<TEntityDto>> MapToGetListOutputDtosAsync(List<TEntity> entities)
        => Task.FromResult(ObjectMapper.Map<List<TEntity>, List<TEntityDto>>(entities));
}

/// <summary>
/// No delete method and no create or update permission checks, unlike ABP's CrudAppService.
/// </summary>
public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput>(
    IRepository<TEntity, TKey> repository)
    : ReadOnlyAppService<TEntity, TEntityDto, TKey, TGetListInput>(repository)
    where TEntity : class, IEntity<TKey>
    where TGetListInput : PagedAndSortedResultRequestDto
{
    public virtual async Task<TEntityDto> CreateAsync(TCreateInput input)
        => await MapToGetOutputDtoAsync(await Repository.InsertAsync(MapToEntity(input), autoSave: true));

    public virtual async Task<TEntityDto> UpdateAsync(TKey id, TUpdateInput input)
    {
        var entity = await GetEntityByIdAsync(id);
        ObjectMapper.Map(input, entity);
        return await MapToGetOutputDtoAsync(await Repository.UpdateAsync(entity, autoSave: true));
    }

    protected TEntity MapToEntity(TCreateInput input) => ObjectMapper.Map<TCreateInput, TEntity>(input);
}

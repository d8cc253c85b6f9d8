// Stand-in for ABP's repositories over EF Core; each change is saved at once.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Entities;

namespace Volo.Abp.Domain.Repositories;

/// <summary>
/// Repositories over EF Core that save each insert or update immediately.
/// </summary>
public interface IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>
{
    AsyncQueryableExecuter AsyncExecuter { get; }

    Task<IQueryable<TEntity>> GetQueryableAsync();

    Task<TEntity> GetAsync(TKey id, bool includeDetails = true);

    Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate = null);

    Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);

    Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false);

    Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);

    Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false);
}

public class AsyncQueryableExecuter
{
    public Task<int> CountAsync<T>(IQueryable<T> queryable) => queryable.CountAsync();

    public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable) => queryable.ToListAsync();
}

public abstract class EfCoreRepository<TDbContext, TEntity, TKey>(TDbContext dbContext) : IRepository<TEntity, TKey>
    where TDbContext : DbContext
    where TEntity : class, IEntity<TKey>
{
    protected DbSet<TEntity> DbSet => dbContext.Set<TEntity>();

    public AsyncQueryableExecuter AsyncExecuter { get; } = new();

    public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult<IQueryable<TEntity>>(DbSet);

    /// <summary>
    /// Ignores includeDetails, which ABP uses to load details.
    /// </summary>
    public async Task<TEntity> GetAsync(TKey id, bool includeDetails)
        => await DbSet.FindAsync(id) ?? throw new EntityNotFoundException(typeof(TEntity), id);

    public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate)
        => (predicate == null ? DbSet : DbSet.Where(predicate)).ToListAsync();

    /// <summary>
    /// Saves even when autoSave is false; ABP then waits for the unit of work.
    /// </summary>
    public Task<TEntity> InsertAsync(TEntity entity, bool autoSave) => SaveAsync(DbSet.Add(entity).Entity);

    public Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave)
    {
        DbSet.AddRange(entities);
        return dbContext.SaveChangesAsync();
    }

    public Task<TEntity> UpdateAsync(TEntity entity, bool autoSave) => SaveAsync(DbSet.Update(entity).Entity);

    public Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave)
    {
        DbSet.UpdateRange(entities);
        return dbContext.SaveChangesAsync();
    }

    private async Task<TEntity> SaveAsync(TEntity entity)
    {
        await dbContext.SaveChangesAsync();
        return entity;
    }
}

// Stand-in for ABP's entities.
namespace Volo.Abp.Domain.Entities;

/// <summary>
/// Entity base whose Id only subclasses set, and a not-found error.
/// </summary>
public interface IEntity<TKey>
{
    TKey Id { get; }
}

public abstract class Entity<TKey> : IEntity<TKey>
{
    public TKey Id { get; protected set; }
}

public class EntityNotFoundException(Type entityType, object id)
    : AbpException($"{entityType.Name} {id} not found.");

// Stand-in for ABP's exceptions, WhereIf, current tenant, permissions (sign-in server) and event bus (broker).
using System.Linq.Expressions;
using Microsoft.Extensions.Configuration;

namespace Volo.Abp
{
    /// <summary>
    /// Exceptions, tenant switching, a configuration-read permission check and an in-process event
    /// bus.
    /// </summary>
    public class AbpException(string message) : Exception(message);

    /// <summary>
    /// Formats args into the message; ABP's takes a code and details instead.
    /// </summary>
    public class UserFriendlyException(string message, params object[] args) : AbpException(string.Format(message, args));
}

namespace System.Linq
{
    public static class AbpQueryableExtensions
    {
        public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, bool condition, Expression<Func<T, bool>> predicate)
            => condition ? query.Where(predicate) : query;
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }

        IDisposable Change(Guid? id);
    }

    public class CurrentTenant : ICurrentTenant
    {
        public Guid? Id { get; private set; }

        /// <summary>
        /// Keeps the id on this instance, not in async-local state as ABP does.
        /// </summary>
        public IDisposable Change(Guid? id)
        {
            var parentId = Id;
            Id = id;
            return new DisposeAction(() => Id = parentId);
        }

        private class DisposeAction(Action action) : IDisposable
        {
            public void Dispose() => action();
        }
    }
}

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException(string message) : AbpException(message);

    public interface IAbpAuthorizationService
    {
        Task<bool> IsGrantedAsync(string name);
    }

    public class ConfigurationAuthorizationService(IConfiguration configuration) : IAbpAuthorizationService
    {
        public Task<bool> IsGrantedAsync(string name)
            => Task.FromResult(configuration.GetSection("GrantedPermissions").GetChildren().Any(x => x.Value == name));
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class;
    }

    public class LocalDistributedEventBus(IServiceProvider serviceProvider) : IDistributedEventBus
    {
        public async Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class
        {
            foreach (var handler in serviceProvider.GetServices<IDistributedEventHandler<TEvent>>())
            {
                await handler.HandleEventAsync(eventData);
            }
        }
    }
}

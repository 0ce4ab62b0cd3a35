// Stand-in for the ABP packages not served here (Volo.Abp.AspNetCore[.Mvc], .EventBus, .Uow, .MultiTenancy,
// .DistributedLocking, .Data, .Security, .EntityFrameworkCore[.MySQL]): the members LowCodeService calls, in-process.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;

namespace Microsoft.AspNetCore.Builder
{
    public static class AbpApplicationBuilderExtensions
    {
        public static async Task InitializeApplicationAsync(this IApplicationBuilder app)
        {
            app.ApplicationServices.GetRequiredService<ObjectAccessor<IApplicationBuilder>>().Value = app;
            await app.ApplicationServices.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().InitializeAsync(app.ApplicationServices);
        }

        public static IApplicationBuilder GetApplicationBuilder(this ApplicationInitializationContext context) =>
            context.ServiceProvider.GetRequiredService<IObjectAccessor<IApplicationBuilder>>().Value;
    }
}

namespace Volo.Abp.AspNetCore.Mvc
{
    public abstract class AbpController : Controller { }

    // Controllers of every loaded module's assembly.
    public class AbpAspNetCoreMvcModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddObjectAccessor<IApplicationBuilder>();
            var parts = context.Services.AddControllers().PartManager.ApplicationParts;
            foreach (var assembly in context.Services.GetSingletonInstance<IModuleContainer>().Modules.Select(m => m.Assembly))
            {
                if (!parts.OfType<AssemblyPart>().Any(p => p.Assembly == assembly))
                {
                    parts.Add(new AssemblyPart(assembly));
                }
            }
        }
    }
}

namespace Volo.Abp.EventBus
{
    // Registers a class under every IDistributedEventHandler<T> it implements.
    public class AbpEventBusModule : AbpModule
    {
        public override void PreConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.OnExposing(c => c.ExposedTypes.AddRange(c.ImplementationType.GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDistributedEventHandler<>))
                .Select(i => new ServiceIdentifier(i))));
        }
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

    public class InProcessDistributedEventBus(IServiceScopeFactory scopeFactory) : IDistributedEventBus, ISingletonDependency
    {
        public async Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class
        {
            using var scope = scopeFactory.CreateScope();
            foreach (var handler in scope.ServiceProvider.GetServices<IDistributedEventHandler<TEvent>>())
            {
                await handler.HandleEventAsync(eventData);
            }
        }
    }
}

namespace Volo.Abp.Uow
{
    public interface IUnitOfWork : IDisposable
    {
        IServiceProvider ServiceProvider { get; }
        Task CompleteAsync();
    }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false);
    }

    // A unit of work is a service scope.
    public class UnitOfWorkManager(IServiceScopeFactory scopeFactory) : IUnitOfWorkManager, ISingletonDependency
    {
        /// <summary>
        /// requiresNew and isTransactional are ignored in this stub: each call opens a plain
        /// service scope with no transaction, whereas ABP can join an outer unit of work or start a
        /// transaction.
        /// </summary>
        public IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false) => new UnitOfWork(scopeFactory.CreateScope());

        private class UnitOfWork(IServiceScope scope) : IUnitOfWork
        {
            public IServiceProvider ServiceProvider => scope.ServiceProvider;
            /// <summary>
            /// Does nothing in this stub, unlike ABP, where completing saves the unit of work's
            /// changes and commits its transaction.
            /// </summary>
            public Task CompleteAsync() => Task.CompletedTask;
            public void Dispose() => scope.Dispose();
        }
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }
        IDisposable Change(Guid? id);
    }

    // null is the host.
    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        private static readonly AsyncLocal<Guid?> Current = new();
        public Guid? Id => Current.Value;

        public IDisposable Change(Guid? id)
        {
            var parent = Current.Value;
            Current.Value = id;
            return new DisposeAction(() => Current.Value = parent);
        }
    }
}

namespace Volo.Abp.DistributedLocking
{
    public interface IAbpDistributedLockHandle : IAsyncDisposable { }

    public interface IAbpDistributedLock
    {
        Task<IAbpDistributedLockHandle> TryAcquireAsync(string name, TimeSpan timeout = default);
    }

    public class LocalAbpDistributedLock : IAbpDistributedLock, ISingletonDependency
    {
        private readonly ConcurrentDictionary<string, SemaphoreSlim> locks = new();

        public async Task<IAbpDistributedLockHandle> TryAcquireAsync(string name, TimeSpan timeout = default)
        {
            var semaphore = locks.GetOrAdd(name, _ => new SemaphoreSlim(1, 1));
            return await semaphore.WaitAsync(timeout) ? new Handle(semaphore) : null;
        }

        private class Handle(SemaphoreSlim semaphore) : IAbpDistributedLockHandle
        {
            public ValueTask DisposeAsync()
            {
                semaphore.Release();
                return ValueTask.CompletedTask;
            }
        }
    }
}

namespace Volo.Abp.Data
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConnectionStringNameAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }
}

namespace Volo.Abp.Security.Claims
{
    public class AbpClaimsPrincipalFactoryOptions
    {
        public bool IsDynamicClaimsEnabled { get; set; }
    }
}

namespace Volo.Abp.EntityFrameworkCore
{
    public class AbpDbContextConfigurationContext<TDbContext>(string connectionString, DbContextOptionsBuilder<TDbContext> dbContextOptions)
        where TDbContext : DbContext
    {
        public string ConnectionString { get; } = connectionString;
        public DbContextOptionsBuilder<TDbContext> DbContextOptions { get; } = dbContextOptions;
    }

    public class AbpDbContextOptions
    {
        private readonly Dictionary<Type, Delegate> configurators = new();

        public void Configure<TDbContext>(Action<AbpDbContextConfigurationContext<TDbContext>> action) where TDbContext : DbContext =>
            configurators[typeof(TDbContext)] = action;

        /// <summary>
        /// Build is this stub's own member; it throws KeyNotFoundException when no Configure was
        /// made for that exact context type, while ABP also takes a default configuration for all
        /// contexts, which this stub cannot set.
        /// </summary>
        public DbContextOptions<TDbContext> Build<TDbContext>(string connectionString) where TDbContext : DbContext
        {
            var builder = new DbContextOptionsBuilder<TDbContext>();
            ((Action<AbpDbContextConfigurationContext<TDbContext>>)configurators[typeof(TDbContext)])(new(connectionString, builder));
            return builder.Options;
        }
    }

    public static class AbpDbContextConfigurationContextMySQLExtensions
    {
        public static DbContextOptionsBuilder<TDbContext> UseMySQL<TDbContext>(this AbpDbContextConfigurationContext<TDbContext> context,
            Action<MySqlDbContextOptionsBuilder> mySQLOptionsAction = null) where TDbContext : DbContext =>
            context.DbContextOptions.UseMySql(context.ConnectionString, MySqlServerVersion.LatestSupportedServerVersion, mySQLOptionsAction);
    }
}

namespace Volo.Abp.EntityFrameworkCore.MySQL
{
    public class AbpEntityFrameworkCoreMySQLModule : AbpModule { }
}

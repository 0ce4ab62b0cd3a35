/*
 * Plugs the low-code database context into a shared generic migration checker, passing through the
 * unit of work manager, service provider, current tenant, distributed event bus and distributed
 * lock it depends on.
 */
using System;
using Volo.Abp.EventBus.Distributed;
using IxvoLio.Shared.Hosting.Microservices.DbMigrations.EfCore;
using Volo.Abp.Uow;
using IxvoLio.LowCodeService.EntityFrameworkCore;
using Volo.Abp.MultiTenancy;
using Volo.Abp.DistributedLocking;

namespace IxvoLio.LowCodeService.DbMigrations
{
    public class LowCodeServiceDatabaseMigrationChecker : PendingEfCoreMigrationsChecker<LowCodeServiceDbContext>
    {
        /// <summary>
        /// The final argument names this service to the base checker and matches the connection
        /// string name declared on the context.
        /// </summary>
        public LowCodeServiceDatabaseMigrationChecker(
        IUnitOfWorkManager unitOfWorkManager,
        IServiceProvider serviceProvider,
        ICurrentTenant currentTenant,
        IDistributedEventBus distributedEventBus,
        IAbpDistributedLock abpDistributedLock)
            : base(unitOfWorkManager, serviceProvider, currentTenant,
                distributedEventBus, abpDistributedLock, "LowCodeService")
        {
        }
    }
}

/*
 * Hosting helpers shared by the microservices: Serilog console logging, building a web app from an
 * ABP startup module, Swagger with an OAuth2 authorization-code flow, and JWT bearer
 * authentication. The microservices module sets the middleware order when the application
 * initializes. PendingMigrationsCheckerBase takes a lock named after the database, switches to the
 * host tenant and opens a new unit of work. It then calls MigrateAsync, which the EF Core subclass
 * implements by applying the pending migrations of the TDbContext resolved from that unit of work.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.OpenApi;
using Serilog;
using Swashbuckle.AspNetCore.SwaggerUI;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.DependencyInjection;
using Volo.Abp.DistributedLocking;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace IxvoLio.Shared.Hosting.AspNetCore
{
    public static class SerilogConfigurationHelper
    {
        public static void Configure(string applicationName)
        {
            // Sets the static logger that UseSerilog() in BuildApplicationAsync falls back to, so
            // this must run before the host is built for logs to reach the console.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("Application", applicationName)
                .WriteTo.Console()
                .CreateLogger();
        }
    }

    public static class ApplicationBuilderHelper
    {
        /// <summary>The web application of TStartupModule's ABP application, logging through Serilog.</summary>
        public static async Task<WebApplication> BuildApplicationAsync<TStartupModule>(string[] args) where TStartupModule : IAbpModule
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Host.UseSerilog();
            // Makes the builder's configuration the one ABP hands out, which
            // JwtBearerConfigurationHelper later reads through GetConfiguration.
            builder.Services.ReplaceConfiguration(builder.Configuration);
            // Runs every module's ConfigureServices now; their OnApplicationInitialization steps
            // wait until InitializeApplicationAsync is called on the built app.
            await builder.Services.AddApplicationAsync<TStartupModule>();
            return builder.Build();
        }
    }

    public static class SwaggerWithAuthConfigurationHelper
    {
        public static void Configure(ServiceConfigurationContext context, string authority, Dictionary<string, string> scopes,
            string apiTitle, string apiVersion, string apiName)
        {
            context.Services.AddSwaggerGen(options =>
            {
                // apiName names both the document and its path, so "v1" gives
                // /swagger/v1/swagger.json, the endpoint the UI is pointed at below.
                options.SwaggerDoc(apiName, new OpenApiInfo { Title = apiTitle, Version = apiVersion });
                options.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
                {
                    Type = SecuritySchemeType.OAuth2,
                    Flows = new OpenApiOAuthFlows
                    {
                        AuthorizationCode = new OpenApiOAuthFlow
                        {
                            AuthorizationUrl = new Uri($"{authority.TrimEnd('/')}/connect/authorize"),
                            TokenUrl = new Uri($"{authority.TrimEnd('/')}/connect/token"),
                            Scopes = scopes
                        }
                    }
                });
            });
            context.Services.Configure<SwaggerUIOptions>(options => options.SwaggerEndpoint($"/swagger/{apiName}/swagger.json", apiTitle));
        }
    }

    public static class JwtBearerConfigurationHelper
    {
        public static void Configure(ServiceConfigurationContext context, string audience)
        {
            var configuration = context.Services.GetConfiguration();
            context.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
            {
                // Read when the JWT options are first built, not when Configure runs.
                options.Authority = configuration["AuthServer:Authority"];
                options.Audience = audience;
            });
        }
    }
}

namespace IxvoLio.Shared.Hosting.Microservices
{
    [DependsOn(typeof(AbpAspNetCoreMvcModule), typeof(AbpEventBusModule))]
    public class IxvoLioSharedHostingMicroservicesModule : AbpModule
    {
        public override void OnApplicationInitialization(ApplicationInitializationContext context)
        {
            var app = context.GetApplicationBuilder();
            // Routing must come before authentication and authorization so they see the matched
            // endpoint, and UseEndpoints must come after them.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseSwagger();
            app.UseSwaggerUI();
            app.UseEndpoints(endpoints => endpoints.MapDefaultControllerRoute());
        }
    }
}

namespace IxvoLio.Shared.Hosting.Microservices.DbMigrations
{
    /// <summary>Migrates a database under the lock named after it, as the host tenant, in a unit of work.</summary>
    public abstract class PendingMigrationsCheckerBase(IUnitOfWorkManager unitOfWorkManager, ICurrentTenant currentTenant,
        IAbpDistributedLock abpDistributedLock, string databaseName) : ITransientDependency
    {
        public virtual async Task CheckAndApplyDatabaseMigrationsAsync()
        {
            // A null handle means the lock was not acquired within the timeout, and this call then
            // returns without migrating; await using releases the lock only after the unit of work
            // below is disposed.
            await using var handle = await abpDistributedLock.TryAcquireAsync(databaseName);
            if (handle == null)
            {
                return;
            }
            // null selects the host; the using blocks dispose the unit of work first and then
            // restore the previous tenant.
            using (currentTenant.Change(null))
            using (var uow = unitOfWorkManager.Begin(requiresNew: true, isTransactional: false))
            {
                // The context MigrateAsync resolves comes from this unit of work's services.
                await MigrateAsync(uow.ServiceProvider);
                await uow.CompleteAsync();
            }
        }

        protected abstract Task MigrateAsync(IServiceProvider serviceProvider);
    }
}

namespace IxvoLio.Shared.Hosting.Microservices.DbMigrations.EfCore
{
    /// <summary>Applies the pending EF Core migrations of TDbContext.</summary>
    public abstract class PendingEfCoreMigrationsChecker<TDbContext> : PendingMigrationsCheckerBase where TDbContext : DbContext
    {
        protected PendingEfCoreMigrationsChecker(IUnitOfWorkManager unitOfWorkManager, IServiceProvider serviceProvider, ICurrentTenant currentTenant,
            IDistributedEventBus distributedEventBus, IAbpDistributedLock abpDistributedLock, string databaseName)
            : base(unitOfWorkManager, currentTenant, abpDistributedLock, databaseName)
        {
        }

        protected override async Task MigrateAsync(IServiceProvider serviceProvider)
        {
            var database = serviceProvider.GetRequiredService<TDbContext>().Database;
            // Pending migrations are those in the assembly but not in the history table; with
            // none, MigrateAsync is skipped.
            if ((await database.GetPendingMigrationsAsync()).Any())
            {
                await database.MigrateAsync();
            }
        }
    }
}

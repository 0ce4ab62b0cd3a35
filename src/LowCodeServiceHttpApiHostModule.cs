/*
 * Hosts the low-code service over HTTP by pulling in the application, SqlSugar, HTTP API,
 * setting-management, MySQL EF Core and shared microservice modules, then configuring Swagger with
 * auth, JWT bearer and XML docs. Data access is set up two ways: EF Core's LowCodeDbContext on
 * MySQL, and a singleton SqlSugar client built from the "LowCodeService" connection string. After
 * the application has initialized, a migration checker applies any pending database migrations.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EntityFrameworkCore.MySQL;
using Volo.Abp.Modularity;
using IxvoLio.Abp.LowCode;
using IxvoLio.Abp.LowCode.SettingManagement;
using IxvoLio.Shared.Hosting.AspNetCore;
using IxvoLio.Shared.Hosting.Microservices;
using Microsoft.Extensions.Configuration;
using IxvoLio.LowCodeService.DbMigrations;
using Volo.Abp.Security.Claims;
using Volo.Abp.EntityFrameworkCore;
using IxvoLio.Abp.LowCode.EntityFrameworkCore;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Volo.Abp;

namespace IxvoLio.LowCodeService;

[DependsOn(
    typeof(LowCodeApplicationModule),
    typeof(AbpLowCodeSqlSugarCoreModule),
    typeof(LowCodeHttpApiModule),
    typeof(AbpLowCodeSettingManagementModule),
    typeof(AbpEntityFrameworkCoreMySQLModule),
    typeof(IxvoLioSharedHostingMicroservicesModule)
)]
public class LowCodeServiceHttpApiHostModule : AbpModule
{
    public override void PreConfigureServices(ServiceConfigurationContext context)
    {
    }
    /// <summary>
    /// The service name is used as the Swagger scope key, as the prefix of the API title and scope
    /// description, and as the value given to the JWT helper.
    /// </summary>
    private readonly string serviceName = "LowCodeService";
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var configuration = context.Services.GetConfiguration();
        // The scope dictionary holds one entry, mapping "LowCodeService" to "LowCodeService API".
        SwaggerWithAuthConfigurationHelper.Configure(
            context: context,
            authority: configuration["AuthServer:Authority"],
            scopes: new Dictionary<string, string>
                {
                    {serviceName, serviceName + " API"}
                },
            apiTitle: serviceName + " API",
            "v1",
            "v1"
        );
        JwtBearerConfigurationHelper.Configure(context,serviceName);
        context.Services.AddSwaggerGen(
            options =>
            {
                // Every .xml file in the base directory is passed to Swagger, and the true flag
                // also applies controller-level XML comments.
                var xmlPaths = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.xml");
                foreach (var xmlPath in xmlPaths)
                {
                    options.IncludeXmlComments(xmlPath, true);
                }
            });
        ConfigureDbContext(context.Services);
        Configure<AbpClaimsPrincipalFactoryOptions>(options =>
        {
            // Turns on ABP's dynamic claims option for the claims principal factory.
            options.IsDynamicClaimsEnabled = true;
        });
    }

    /// <summary>
    /// Registers both data-access paths: EF Core options for LowCodeDbContext and a SqlSugar
    /// client.
    /// </summary>
    private void ConfigureDbContext(IServiceCollection services)
    {
        var configuration = services.GetConfiguration();

        Configure<AbpDbContextOptions>(options =>
        {
            options.Configure<LowCodeDbContext>(c =>
            {
                c.UseMySQL(b =>
                 {
                     // EF records applied migrations in the table named by LowCodeDbProperties
                     // rather than in EF's default table.
                     b.MigrationsHistoryTable(LowCodeDbProperties.MigrationsHistoryTable);
                 });
            });
        });
        // The factory runs once, on first resolve, and the resulting SqlSugarScope is shared by
        // all consumers; IsAutoCloseConnection releases the connection after each operation.
        services.AddSingleton<ISqlSugarClient>(s => {
            return new SqlSugarScope(new ConnectionConfig()
            {
                DbType = DbType.MySql,
                ConnectionString = configuration.GetConnectionString("LowCodeService"),
                IsAutoCloseConnection = true,
            },
            db =>
            {
                // Any SqlSugar query on an ISoftDelete entity skips rows whose IsDeleted is true.
                db.QueryFilter.AddTableFilter<ISoftDelete>(it => it.IsDeleted == false);
                db.Aop.OnLogExecuting = (sql, pars) =>
                {
                    // Each SQL statement is written to the console with its parameters inlined,
                    // outside Serilog.
                    Console.WriteLine(UtilMethods.GetNativeSql(sql, pars));
                };
                db.Aop.OnError = (ex) =>
                {
                };
            });
        });
    }

    /// <summary>
    /// Startup awaits the migration check, so pending migrations are applied before this step
    /// completes.
    /// </summary>
    public override async Task OnPostApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        await context.ServiceProvider
            .GetRequiredService<LowCodeServiceDatabaseMigrationChecker>()
            .CheckAndApplyDatabaseMigrationsAsync()
            .ConfigureAwait(false);
    }
}

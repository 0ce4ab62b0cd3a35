/*
 * Integration tests that start the whole LowCodeService host once for the class, through
 * ServiceFixture, on a freshly dropped database and a random local port. They check the applied
 * migration, the home redirect, Swagger, formula evaluation, event handler wiring and SqlSugar's
 * soft-delete filter. All tests share one app and one database, so anything a test creates, such
 * as the SoftItem table, stays for the others.
 */
using System.Net;
using System.Text.Json;
using DynamicExpresso.Exceptions;
using IxvoLio.Abp.LowCode;
using IxvoLio.Abp.LowCode.Etos;
using IxvoLio.LowCodeService.EntityFrameworkCore;
using IxvoLio.LowCodeService.Handles;
using IxvoLio.Shared.Hosting.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using Volo.Abp;
using Volo.Abp.EventBus.Distributed;
using Xunit;

namespace IxvoLio.LowCodeService.Tests;

/// <summary>The service as Program composes it, started once on a dropped database.</summary>
public class ServiceFixture : IAsyncLifetime
{
    public WebApplication App { get; private set; }
    public HttpClient Client { get; private set; }

    public async Task InitializeAsync()
    {
        // Dropping first means start-up has to create the database and apply Initial, which the
        // first two tests then check.
        await new LowCodeServiceDbContextFactory().CreateDbContext([]).Database.EnsureDeletedAsync();
        // Port 0 lets the system pick a free port; App.Urls reports the bound address once the app
        // has started.
        App = await ApplicationBuilderHelper.BuildApplicationAsync<LowCodeServiceHttpApiHostModule>(["--urls=http://127.0.0.1:0"]);
        // Runs each module's OnApplicationInitialization, which adds the middleware, so it has to
        // come before StartAsync.
        await App.InitializeApplicationAsync();
        await App.StartAsync();
        // Redirects are not followed, so the home test sees the 302 itself.
        Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(App.Urls.First()) };
    }

    public async Task DisposeAsync() => await App.DisposeAsync();
}

public class SoftItem : ISoftDelete
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
}

public class LowCodeServiceTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    private LowCodeServiceDbContext DbContext => service.App.Services.GetRequiredService<LowCodeServiceDbContext>();

    [Fact]
    public async Task Start_applies_Initial()
    {
        // The column is aliased Value because EF Core maps a scalar SqlQueryRaw result from a
        // column of that name.
        var tables = await DbContext.Database.SqlQueryRaw<string>(
            "SELECT table_name AS Value FROM information_schema.tables WHERE table_schema = DATABASE()").ToListAsync();
        // Superset allows other tables, such as the migrations history, to exist as well.
        Assert.Superset(new HashSet<string> { "LowCode_Package", "LowCode_Table", "LowCode_Group", "LowCode_Field", "LowCode_Design" }, tables.ToHashSet());
    }

    [Fact]
    public async Task Design_time_factory_sees_Initial_as_applied()
    {
        using var context = new LowCodeServiceDbContextFactory().CreateDbContext([]);
        // GetMigrations lists what the assembly holds and GetAppliedMigrationsAsync reads the
        // history table, so both must name Initial.
        Assert.Contains("20260801000000_Initial", context.Database.GetMigrations());
        Assert.Contains("20260801000000_Initial", await context.Database.GetAppliedMigrationsAsync());
    }

    [Fact]
    public async Task Home_redirects_to_swagger()
    {
        var response = await service.Client.GetAsync("/");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.Equal("/swagger", response.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task Swagger_serves_the_document_with_its_scope_and_the_UI()
    {
        using var document = JsonDocument.Parse(await service.Client.GetStringAsync("/swagger/v1/swagger.json"));
        Assert.Equal("LowCodeService API", document.RootElement.GetProperty("info").GetProperty("title").GetString());
        var flow = document.RootElement.GetProperty("components").GetProperty("securitySchemes").GetProperty("oauth2").GetProperty("flows");
        Assert.True(flow.GetProperty("authorizationCode").GetProperty("scopes").TryGetProperty("LowCodeService", out _));
        Assert.Equal(HttpStatusCode.OK, (await service.Client.GetAsync("/swagger/index.html")).StatusCode);
    }

    [Fact]
    public async Task DynamicEval_calls_the_providers_functions()
    {
        var eval = service.App.Services.GetRequiredService<IDynamicEval>();
        // The expected value is the decimal 3m because Assert.Equal compares the boxed result by
        // type too; an int 3 would not match.
        Assert.Equal(3m, await eval.EvalAsync("MIN(3,5)"));
        await Assert.ThrowsAsync<ParseException>(() => eval.EvalAsync("MIN(3)"));
    }

    [Fact]
    public async Task Import_and_export_events_reach_the_handler()
    {
        await PublishAsync(new DataModelExportStartEto());
        await PublishAsync(new DataModelExportCompleteEto());
        await PublishAsync(new DataModelImportStartEto());
        await PublishAsync(new DataModelImportCompleteEto());
    }

    private async Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class
    {
        // Single also fails if the handler is exposed twice for the same event type.
        Assert.IsType<LowCodeImportOrExportHandle>(Assert.Single(service.App.Services.GetServices<IDistributedEventHandler<TEvent>>()));
        await service.App.Services.GetRequiredService<IDistributedEventBus>().PublishAsync(eventData);
    }

    [Fact]
    public async Task SqlSugar_keeps_out_soft_deleted_rows_and_logs_native_sql()
    {
        await DbContext.Database.ExecuteSqlRawAsync("CREATE TABLE SoftItem (Id int, IsDeleted bool); INSERT INTO SoftItem VALUES (1, 0), (2, 1)");
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Assert.Equal(1, Assert.Single(service.App.Services.GetRequiredService<ISqlSugarClient>().Queryable<SoftItem>()).Id);
        }
        finally
        {
            Console.SetOut(console);
        }
        // The expected text holds the filter's value written in place of its parameter, false as
        // 0, and only row 1 passed the filter above.
        Assert.Contains("SELECT * FROM `SoftItem` WHERE `IsDeleted` = 0", output.ToString());
    }
}

/*
 * Reads appsettings.json from the current working directory, takes its LowCodeService connection
 * string and builds MySQL options with a custom migrations history table, then constructs the
 * context from them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;
using System.IO;
using IxvoLio.Abp.LowCode;
using IxvoLio.Abp.LowCode.EntityFrameworkCore;

namespace IxvoLio.LowCodeService.EntityFrameworkCore;

/* This class is needed for EF Core console commands
 * (like Add-Migration and Update-Database commands) */
public class LowCodeServiceDbContextFactory : IDesignTimeDbContextFactory<LowCodeServiceDbContext>
{
    public LowCodeServiceDbContext CreateDbContext(string[] args)
    {
        var configuration = BuildConfiguration();

        // Options target the base context type because that is what the context's constructor
        // accepts; a fixed supported server version is given rather than detected from a live
        // server.
        var builder = new DbContextOptionsBuilder<LowCodeDbContext>()
            .UseMySql(configuration.GetConnectionString("LowCodeService"), MySqlServerVersion.LatestSupportedServerVersion,
                x =>
                {
                    // Keeps migration history in the table named by LowCodeDbProperties instead of
                    // EF Core's default table.
                    x.MigrationsHistoryTable(LowCodeDbProperties.MigrationsHistoryTable);
                });

        return new LowCodeServiceDbContext(builder.Options);
    }

    private static IConfigurationRoot BuildConfiguration()
    {
        // Because the file is not optional, a missing appsettings.json makes Build throw.
        var builder = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile("appsettings.json", optional: false);

        return builder.Build();
    }
}

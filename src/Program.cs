/*
 * Entry point that configures Serilog with the assembly name, builds the ABP application from the
 * host module, initializes it and runs it. The process returns 0 on a normal stop and 1 after
 * logging a fatal error.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Serilog;
using IxvoLio.Shared.Hosting.AspNetCore;

namespace IxvoLio.LowCodeService;

public class Program
{
    public static async Task<int> Main(string[] args)
    {
        var assemblyName = typeof(Program).Assembly.GetName().Name;
        SerilogConfigurationHelper.Configure(assemblyName);

        try
        {
            Log.Information($"Starting {assemblyName}.");
            var app = await ApplicationBuilderHelper.BuildApplicationAsync<LowCodeServiceHttpApiHostModule>(args).ConfigureAwait(false);
            await app.InitializeApplicationAsync().ConfigureAwait(false);
            await app.RunAsync().ConfigureAwait(false);
            return 0;
        }
        catch (Exception ex)
        {
            // The exception is matched by type name, so no reference to its assembly is needed.
            // Rethrowing lets tooling that aborts the host stop it without a fatal log entry.
            if (ex.GetType().Name.Equals("HostAbortedException", StringComparison.Ordinal))
            {
                throw;
            }
            Log.Fatal(ex, $"{assemblyName} terminated unexpectedly!");
            return 1;
        }
        finally
        {
            // Flushes buffered log events on every exit path, including the rethrow.
            Log.CloseAndFlush();
        }
    }
}

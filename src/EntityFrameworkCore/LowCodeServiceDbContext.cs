/*
 * Defines the service's database context by reusing the shared low-code context and binding it to
 * the LowCodeService connection string.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Data;
using IxvoLio.Abp.LowCode.EntityFrameworkCore;

namespace IxvoLio.LowCodeService.EntityFrameworkCore;

[ConnectionStringName("LowCodeService")]
public class LowCodeServiceDbContext : LowCodeDbContext
{

    /// <summary>
    /// Options are typed for the base context, so callers such as the design-time factory build
    /// them for LowCodeDbContext.
    /// </summary>
    public LowCodeServiceDbContext(DbContextOptions<LowCodeDbContext> options) : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);

        // Runs after the base configuration, applying the low-code model mapping on the same
        // builder.
        builder.ConfigureLowCode();
    }
}

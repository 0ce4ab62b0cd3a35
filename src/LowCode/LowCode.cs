/*
 * Defines the LowCode modules, a formula evaluator, the empty data-model import and export event
 * types, and the EF Core context with its table mapping. Of the modules, only
 * LowCodeApplicationModule registers anything: the options for LowCodeDbContext, built by
 * AbpDbContextOptions from the LowCodeService connection string. DynamicEval lets every registered
 * IDynamicEvalProvider add its functions to a new interpreter and then evaluates the expression.
 * ConfigureLowCode maps five tables as dictionary-typed entities with no CLR class of their own.
 */
using DynamicExpresso;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;
using IxvoLio.Abp.LowCode.EntityFrameworkCore;

namespace IxvoLio.Abp.LowCode
{
    public class LowCodeApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // LowCodeDbContext and the contexts derived from it take the options set for LowCodeDbContext, on the service's connection.
            context.Services.AddTransient(sp => sp.GetRequiredService<IOptions<AbpDbContextOptions>>().Value
                .Build<LowCodeDbContext>(sp.GetRequiredService<IConfiguration>().GetConnectionString("LowCodeService")));
        }
    }

    public class AbpLowCodeSqlSugarCoreModule : AbpModule { }

    public class LowCodeHttpApiModule : AbpModule { }

    public static class LowCodeDbProperties
    {
        public const string MigrationsHistoryTable = "__LowCode_Migrations";
    }

    /// <summary>A function that formulas can call, set on the interpreter under its name.</summary>
    public interface IDynamicEvalProvider
    {
        string Name { get; }
        string Title { get; }
        string Remark { get; }
        Task SetFunction(Interpreter interpreter);
    }

    public interface IDynamicEval
    {
        Task<object> EvalAsync(string expression);
    }

    /// <summary>Evaluates a formula with the functions of every registered provider.</summary>
    public class DynamicEval(IEnumerable<IDynamicEvalProvider> providers) : IDynamicEval, ITransientDependency
    {
        public async Task<object> EvalAsync(string expression)
        {
            // A new interpreter on each call, so functions set for one evaluation never carry over
            // to the next.
            var interpreter = new Interpreter();
            foreach (var provider in providers)
            {
                // Providers are awaited one after another, in the order the container yields them,
                // before the expression is parsed.
                await provider.SetFunction(interpreter);
            }
            // Parse errors come out of the returned task as exceptions; a function called with the
            // wrong number of arguments throws ParseException.
            return interpreter.Eval(expression);
        }
    }
}

namespace IxvoLio.Abp.LowCode.SettingManagement
{
    public class AbpLowCodeSettingManagementModule : AbpModule { }
}

namespace IxvoLio.Abp.LowCode.Etos
{
    public class DataModelExportStartEto { }

    public class DataModelExportCompleteEto { }

    public class DataModelImportStartEto { }

    public class DataModelImportCompleteEto { }
}

namespace IxvoLio.Abp.LowCode.EntityFrameworkCore
{
    public class LowCodeDbContext(DbContextOptions<LowCodeDbContext> options) : DbContext(options), ITransientDependency { }

    public static class LowCodeDbContextModelCreatingExtensions
    {
        /// <summary>The LowCode tables, each with its Guid Id key and a Name.</summary>
        public static void ConfigureLowCode(this ModelBuilder builder)
        {
            // Each name gets the prefix, so Field maps to table LowCode_Field.
            foreach (var table in new[] { "Package", "Table", "Group", "Field", "Design" })
            {
                builder.SharedTypeEntity<Dictionary<string, object>>("LowCode_" + table, b =>
                {
                    b.Property<Guid>("Id");
                    b.Property<string>("Name");
                });
            }
        }
    }
}

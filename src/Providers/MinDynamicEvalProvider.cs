/*
 * Registers a MIN function with a DynamicExpresso interpreter so expressions can call it. As a
 * transient ABP dependency, a new provider is created for each resolve.
 */
using System;
using System.Threading.Tasks;
using DynamicExpresso;
using Volo.Abp.DependencyInjection;
using IxvoLio.Abp.LowCode;

namespace IxvoLio.LowCodeService.Providers;

public class MinDynamicEvalProvider : IDynamicEvalProvider, ITransientDependency
{
    public string Name => "MIN";

    public string Title => "如果";

    public string Remark => "MIN(值1,值2)";

    public virtual Task SetFunction(Interpreter interpreter)
    {
        // The typed delegate fixes both arguments and the result to decimal, so MIN(3, 5.5)
        // evaluates to 3.
        Func<decimal, decimal, decimal> min = Min;
        interpreter.SetFunction(Name, min);
        return Task.CompletedTask;
    }

    decimal Min(decimal a, decimal b) => Math.Min(a, b);
}

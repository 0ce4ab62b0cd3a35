/*
 * Registers a single transient class as the distributed handler for the start and completion
 * events of data model export and import.
 */
using System.Threading.Tasks;
using IxvoLio.Abp.LowCode.Etos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;

namespace IxvoLio.LowCodeService.Handles
{
    /// <summary>
    /// Each IDistributedEventHandler interface adds one HandleEventAsync overload for its event
    /// type, and ITransientDependency has ABP register the class so a new instance is created on
    /// every resolution.
    /// </summary>
    public class LowCodeImportOrExportHandle : IDistributedEventHandler<DataModelExportStartEto>, ITransientDependency, IDistributedEventHandler<DataModelExportCompleteEto>, IDistributedEventHandler<DataModelImportStartEto>, IDistributedEventHandler<DataModelImportCompleteEto>
    {
        public LowCodeImportOrExportHandle()
        {
        }

        public Task HandleEventAsync(DataModelExportStartEto eventData)
        {
            // Returns an already completed task, so handling finishes synchronously without
            // allocating an async state machine.
            return Task.CompletedTask;
        }

        public Task HandleEventAsync(DataModelExportCompleteEto eventData)
        {
            return Task.CompletedTask;
        }

        public Task HandleEventAsync(DataModelImportStartEto eventData)
        {
            return Task.CompletedTask;
        }

        public Task HandleEventAsync(DataModelImportCompleteEto eventData)
        {
            return Task.CompletedTask;
        }
    }
}

/*
 * Declares a paged, cancellable list of monitoring tasks with a page size and a total count.
 */
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.ViewModels
{
    public interface IMonitoringTasksViewModel
    {
        IList<MonitoringTask> Tasks { get; }

        bool CallInProgress { get; }

        bool CallWasCancelled { get; }

        int PageSize { get; set; }

        int TotalTasks { get; }

        /// <summary>
        /// Pages by page index, unlike IEntityListViewModel.LoadPageAsync, which takes a start
        /// offset.
        /// </summary>
        Task<RestApiCommandResult<ListMonitoringTasksCommandResult>> LoadPageAsync(int pageIndex);

        void Cancel();

        Task CancelAsync();

        void ClearEntities();
    }
}

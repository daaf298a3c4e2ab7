/*
 * Pairs a list of monitoring tasks with a total count; the constructor sets both, and neither can
 * be changed from outside the class.
 */
using System.Collections.Generic;
using Lantedor.ScMobile.Core.Entities;
using System.Xml;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    public class ListMonitoringTasksCommandResult
    {
        public IList<MonitoringTask> MonitoringTasks { get; private set; }
        public int TotalTasks { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tasks"></param>
        /// <param name="total"></param>
        public ListMonitoringTasksCommandResult(IList<MonitoringTask> tasks, int total)
        {
            // Stored by reference, so MonitoringTasks and the caller's list are the same object.
            MonitoringTasks = tasks;
            TotalTasks = total;
        }
    }
}

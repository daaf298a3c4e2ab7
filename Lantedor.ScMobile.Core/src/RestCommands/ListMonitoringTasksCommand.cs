/*
 * Requests one page of monitoring tasks through an authenticated GET and converts the XML reply
 * into a ListMonitoringTasksCommandResult. The constructor adds page and size query parameters.
 * OnExecuteAsync has three outcomes: an HTTP failure, a server-reported "fail", or a usertasks
 * element whose children are each deserialized as a MonitoringTask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public class ListMonitoringTasksCommand : ScMobileAuthenticatedGetCommand<ListMonitoringTasksCommandResult>
    {

        #region Constructors

        /// <summary>
        /// subUrl is used verbatim, because GetSubUrl is given Guid.Empty, so any placeholder in it
        /// stays unfilled.
        /// </summary>
        public ListMonitoringTasksCommand(ConnectionInfo connectionInfo, string subUrl, int pageIndex, int pageSize) :
            base(connectionInfo, GetSubUrl(subUrl, Guid.Empty))
        {
            // Page index and size go out as invariant-culture digits, and no range check is made
            // here.
            QueryStringParameters.Add(new KeyValuePair<string, string>("page", pageIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            QueryStringParameters.Add(new KeyValuePair<string, string>("size", pageSize.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
        #endregion

        #region Protected Methods

        protected override async Task<RestApiCommandResult<ListMonitoringTasksCommandResult>> OnExecuteAsync(IRestApiRequest restApiRequest, CancellationToken? cancellationToken)
        {
            var response = await restApiRequest.RetrieveResponseAsync(cancellationToken);

            // 200 OK
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var xmlResult = XElement.Parse(response.Content);

                // Error
                if (xmlResult.FirstAttribute != null && xmlResult.FirstAttribute.Value.Equals("fail"))
                {
                    // When the root's first attribute is exactly "fail", its first descendant
                    // holds the error. It becomes a RestApiResponseException with the flag set to
                    // false.
                    var error = xmlResult.Descendants().First().ConvertToXmlObject<RspErrorXml>();

                    return new RestApiCommandResult<ListMonitoringTasksCommandResult>(new RestApiResponseException(error.ErrorCode, error.Message, false), "");
                }

                // Success

                // Get the usertasks element
                var usertasksElement = xmlResult.Descendants("usertasks").First();

                // Total items available
                var totalItems = Convert.ToInt32(usertasksElement.Attributes("total").First().Value);

                // List of tasks
                var monitoringTasks = new List<MonitoringTask>();

                // A missing usertasks element or total attribute would already have thrown from
                // First. Otherwise each child element becomes one task, in document order.
                foreach (var monitoringTaskElement in usertasksElement.Elements())
                {
                    var monitoringTask = ScMobileRestApiSerializationHelper.XmlDeserializeMonitoringTask(monitoringTaskElement);
                    monitoringTasks.Add(monitoringTask);
                }

                // The result takes the task list first and the total second, the reverse of
                // ListEntitiesCommandResult's argument order.
                return new RestApiCommandResult<ListMonitoringTasksCommandResult>(new ListMonitoringTasksCommandResult(monitoringTasks, totalItems), "");
            }

            // Non-200 statuses keep the numeric code and the raw body, with the flag set to true.
            return new RestApiCommandResult<ListMonitoringTasksCommandResult>(new RestApiResponseException((int)response.StatusCode, response.Content, true), "");
        }

        private static string GetSubUrl(string subUrl, Guid guid)
        {
            return guid != Guid.Empty ? string.Format(subUrl, guid) : subUrl;
        }

        #endregion
    }
}

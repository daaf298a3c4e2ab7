namespace Lantedor.Mobile.Net
{
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Diagnostics;

/// <summary>
/// Main class for the Lantedor Feedback push, which retrieves the invalid tokens from the feedback service.
/// </summary>
internal class FeedbackConnectionWorkflow : WorkflowBase
{
    #region Constants and Fields
    private const string LoggerName = "FeedbackConnectionWorkflow";

    /// <summary>
    /// Every timer activation posts to this port; OnGfsConnection handles each tick.
    /// </summary>
    private readonly MessagePort<DateTime> m_gfsTimerPort = new MessagePort<DateTime>();

    /// <summary>
    /// Number of seconds to wait before the first connection to the GFS.
    /// </summary>
    internal int m_initialGfsConnectWaitSeconds = 120;

    /// <summary>
    /// Time interval between consecutive get invalid tokens requests.
    /// </summary>
    internal TimeSpan GfsWaitInterval = TimeSpan.FromHours(24);

    /// <summary>
    /// Indicated whether the connecting is waiting for the update interval for the pulling of data from the gfs.
    /// </summary>
    internal volatile bool m_gfsTimerIsEnqueued;

    private FeedbackRestApiConfiguration GfsConfig;

    /// <summary>
    /// Indicates whether Lantedor feedback service is enabled.
    /// </summary>
    internal bool GfsIsEnabled;

    private MessagePort<GetLicenseInformationAction> m_licenseInformationActionPort;

    private MessagePort<UpdateHealthMonitor> m_updateHealthMonitorPort;

    private MessagePort<DisablePushForTokensNotification> m_disablePushForTokensListPort;

    private MessageQueue m_queue;

    private string SystemId;

    private MessagePort<AcknowledgeTokensFromGfsNotification> m_acknowledgeTokensFromGfsPort =
        new MessagePort<AcknowledgeTokensFromGfsNotification>();
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="FeedbackConnectionWorkflow"/> class.
    /// </summary>
    public FeedbackConnectionWorkflow()
        : base(LoggerName)
    {
    }

    /// <summary>
    /// Gets or sets the port used for unit test notifications.
    /// </summary>
    internal MessagePort<object> UnitTestNotificationPort { get; set; }

    #region Method Declaration
    /// <summary>
    /// Initializes the workflow configuration and do required actions.
    /// </summary>
    /// <param name="config">Configuration Manager.</param>
    /// <param name="ports">PortManager specific to workflow.</param>
    public override void Initialize(IConfigurationManager config, IPortManager ports)
    {
        // The service starts disabled; only OnApplePushSettingsChanged turns it on.
        GfsIsEnabled = false;
        GfsConfig = config.GetConfiguration<FeedbackRestApiConfiguration>();

        m_queue = ports.Queue;
        // The port is registered here so that other workflows can look it up before Activate runs.
        ports.Add(m_acknowledgeTokensFromGfsPort);
    }

    /// <summary>
    /// Dispatches the messages to the appropriate handlers.
    /// </summary>
    /// <param name="ports">Port manager.</param>
    public override void Activate(IPortManager ports)
    {
        m_updateHealthMonitorPort = ports.Get<UpdateHealthMonitor>();
        m_licenseInformationActionPort = ports.Get<GetLicenseInformationAction>();
        m_disablePushForTokensListPort = ports.Get<DisablePushForTokensNotification>();

        // Exclusive handlers keep timer ticks and acknowledgements from running at the same time,
        // so the shared fields need no locking.
        MessageDispatcher.ActivateExclusiveHandlers(
            ports.Queue,
            MessageHandler.Set(m_gfsTimerPort, OnGfsConnection),
            MessageHandler.Set(m_acknowledgeTokensFromGfsPort, OnAcknowledgeTokensFromGfs));
    }
    /// <summary>
    /// Stops the all services running in the feedback workflow.
    /// </summary>
    public override void Stop()
    {
        Dispose();
    }

    /// <summary>
    /// Starts the workflow at it's threads and initializes communication to the feedback service if enabled.
    /// </summary>
    public override void Start()
    {
        m_updateHealthMonitorPort.Post(
            new UpdateHealthMonitor(
                new HealthData(HealthDataId.LantedorFeedbackServiceConnection, HealthState.Ok)));

        // The flag is set before the timer so a settings change arriving meanwhile cannot start a
        // second timer chain.
        m_gfsTimerIsEnqueued = true;
        MessageDispatcher.ActivateTimer(
            m_queue,
            TimeSpan.FromSeconds(m_initialGfsConnectWaitSeconds),
            m_gfsTimerPort);
    }

    /// <summary>
    /// Called when Apple Push settings has changed.
    /// If the timer is enqueued, this method will do nothing, otherwise it will activate the timer.
    /// </summary>
    /// <param name="gfsEnabled">True if Gfs is enabled.</param>
    internal void OnApplePushSettingsChanged(bool gfsEnabled)
    {
        GfsIsEnabled = gfsEnabled;
        // A timer is armed only when none is pending, so a repeated enable does not double the
        // polling.
        if (gfsEnabled && !m_gfsTimerIsEnqueued)
        {
            m_updateHealthMonitorPort.Post(
                new UpdateHealthMonitor(
                    new HealthData(HealthDataId.LantedorFeedbackServiceConnection, HealthState.Unknown)));

            m_gfsTimerIsEnqueued = true;
            MessageDispatcher.ActivateTimer(
                m_queue,
                TimeSpan.FromSeconds(m_initialGfsConnectWaitSeconds),
                m_gfsTimerPort);
        }
        else if (!gfsEnabled)
        {
            // Disabling does not cancel a pending timer; the next tick sees GfsIsEnabled as false
            // and ends the chain.
            m_updateHealthMonitorPort.Post(
                new UpdateHealthMonitor(
                    new HealthData(HealthDataId.LantedorFeedbackServiceConnection, HealthState.Ok)));
        }
    }

    /// <summary>
    /// Requests the license information in order to fetch the system id of the server.
    /// </summary>
    /// <param name="dateTime">Date and time of the call.</param>
    private void OnGfsConnection(DateTime dateTime)
    {
        var licenseInformationAction = new GetLicenseInformationAction();
        // The system ID is looked up fresh on every tick, and the callbacks decide whether to
        // continue polling.
        licenseInformationAction.ActivateChoice(m_queue, OnLicensInformationReceived, OnLicenseInformationFailed, OnLicenseInformationTimeout);
        m_licenseInformationActionPort.Post(licenseInformationAction);
    }

    /// <summary>
    /// Parses the XML response received from the GFS and disables push for the invalid tokens it holds.
    /// </summary>
    /// <param name="response">Response data in string format received from the server call.</param>
    private void ParseResponseFromGfs(string response)
    {
        // Malformed XML throws here, and this method does not catch it.
        XElement doc = XElement.Parse(response);
        var statusTag = doc.Attribute("status");
        if (statusTag == null)
        {
            Logger.TraceError("Received a response from the GFS but the response is unknown.");
            m_updateHealthMonitorPort.Post(
                new UpdateHealthMonitor(
                    new HealthData(HealthDataId.LantedorFeedbackServiceConnection, HealthState.Error)));
            return;
        }

        // The comparison is case-sensitive, so any status other than exactly "ok" counts as a
        // failure.
        if (statusTag.Value != "ok")
        {
            Logger.TraceError("Received a response from the GFS but the response status is not OK.");
            m_updateHealthMonitorPort.Post(
                new UpdateHealthMonitor(
                    new HealthData(HealthDataId.LantedorFeedbackServiceConnection, HealthState.Error)));
            return;
        }

        var invalidDevicesXElement = doc.Descendants(XName.Get("invalidTokens"));
        var tokensXelementList = invalidDevicesXElement.Descendants(XName.Get("token"));
        List<LantedorFeedbackTuple> tupleList = new List<LantedorFeedbackTuple>();
        string deviceToken;
        DateTime deleteTime;
        DisablePushForTokensNotification notification;
        foreach (var token in tokensXelementList)
        {
            // Each token must have an id child element and a deleteTime attribute; if either is
            // missing, First throws.
            deviceToken = token.Elements(XName.Get("id")).First().Value;
            // Tokens are normalised to lower case before they are matched downstream.
            deviceToken = deviceToken.ToLower(CultureInfo.InvariantCulture);
            deleteTime =
                Convert.ToDateTime(token.Attributes(XName.Get("deleteTime")).First().Value, CultureInfo.InvariantCulture);

            tupleList.Add(new LantedorFeedbackTuple(deviceToken, deleteTime));
        }

        // A single notification carries all the tokens of the reply.
        if (tupleList.Count > 0)
        {
            notification = new DisablePushForTokensNotification(tupleList);
            m_disablePushForTokensListPort.Post(notification);
        }

        // An empty token list still reports the connection as healthy.
        m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.LantedorFeedbackServiceConnection, HealthState.Ok)));
    }

    /// <summary>
    /// Acknowledges to the GFS the tokens that were received from it.
    /// </summary>
    /// <param name="notification">List of tokens that needs to be acknowledged.</param>
    private void OnAcknowledgeTokensFromGfs(AcknowledgeTokensFromGfsNotification notification)
    {
        List<LantedorFeedbackTuple> tupleList = notification.TupleList;
        string reportList = "gfsCustomer";
        string sysIdAttribute = "sysId";
        string invalidTokensElement = "invalidTokens";
        string countAttribute = "count";
        string tokenElement = "token";

        string acknowledgeUrl = string.Format(
            CultureInfo.InvariantCulture,
            "{0}://{1}:{2}/gfsapi/acknowledgetokens",
            GfsConfig.UseSsl ? "https" : "http",
            GfsConfig.GfsHostName,
            GfsConfig.Port);

        var invalidTokensXml = new XElement(
            invalidTokensElement,
            new XAttribute(countAttribute, tupleList.Count));
        XElement tupleXml;
        foreach (var tuple in tupleList)
        {
            tupleXml = new XElement(tokenElement, tuple.DeviceToken);
            invalidTokensXml.Add(tupleXml);
        }

        var acknowledgeDoc = new XDocument(
            new XDeclaration("1.0", System.Text.Encoding.UTF8.WebName, "yes"),
            new XElement(
                reportList,
                new XAttribute(sysIdAttribute, SystemId),
                invalidTokensXml));

        // The body of the reply is not inspected; only an empty result is treated as a failure.
        var response = PostToGfs(acknowledgeDoc, acknowledgeUrl);

        if (string.IsNullOrEmpty(response))
        {
            Logger.TraceError("Could not acknowledge to the Lantedor Feedback Service.");
            m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(
                new HealthData(HealthDataId.LantedorFeedbackServiceConnection, HealthState.Warning)));
        }
    }

    /// <summary>
    /// Posts an XML document to the GFS and reads its response.
    /// </summary>
    /// <param name="postDoc">The XDoc to be posted.</param>
    /// <param name="url">Complete url to which value to be posted.</param>
    /// <returns>Empty if there is some exception else returns response from post.</returns>
    private string PostToGfs(XDocument postDoc, string url)
    {
        try
        {
            using (var stream = new MemoryStream())
            {
                // The UTF-8 encoder is created without a BOM so the body starts directly with the
                // XML declaration.
                var outputStream = XmlWriter.Create(
                    stream,
                    new XmlWriterSettings()
                    {
                        Encoding = new System.Text.UTF8Encoding(false),
                        OmitXmlDeclaration = false
                    });
                postDoc.Save(outputStream);
                outputStream.Flush();

                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Accept = "application/xml";
                request.ContentType = "application/xml";
                request.Method = "POST";
                // The length is taken after the flush so it matches the bytes that are actually
                // written.
                request.ContentLength = stream.Length;
                var requestStream = request.GetRequestStream();
                stream.WriteTo(requestStream);
                requestStream.Flush();
                requestStream.Close();
                // Non-success HTTP statuses throw here and are handled by the catch below.
                var response = request.GetResponse() as HttpWebResponse;
                var resultStream = response.GetResponseStream();
                var streamReader = new StreamReader(resultStream);
                var strResult = streamReader.ReadToEnd();
                response.Close();
                return strResult;
            }
        }
        catch (Exception ex)
        {
            Logger.TraceWarning("Attempt to connect to GFS failed: {0}", ex.Message);
            // An empty string is the only failure signal callers check, so any exception counts as
            // an unreachable service.
            return string.Empty;
        }
    }

    private void OnLicensInformationReceived(LicenseInformation licenseInformation)
    {
        // The system ID is stored for the acknowledgement request, which reads it later.
        SystemId = licenseInformation.SystemId;

        if (GfsIsEnabled)
        {
            // The next poll is scheduled before the request, so polling continues even if this
            // request fails.
            MessageDispatcher.ActivateTimer(m_queue, GfsWaitInterval, m_gfsTimerPort);

            string reportList = "gfsCustomer";
            string sysIdAttribute = "sysId";
            string softwareVersionElement = "softwareVersion";

            string serverInformationUrl = string.Format(
                CultureInfo.InvariantCulture,
                "{0}://{1}:{2}/gfsapi/invalidtokens",
                GfsConfig.UseSsl ? "https" : "http",
                GfsConfig.GfsHostName,
                GfsConfig.Port);
            XDocument informationReport = new XDocument(
                new XDeclaration("1.0", System.Text.Encoding.UTF8.WebName, "yes"),
                new XElement(
                    reportList,
                    new XAttribute(sysIdAttribute, SystemId),
                    new XElement(
                        softwareVersionElement,
                        FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion)));

            var response = PostToGfs(informationReport, serverInformationUrl);

            if (string.IsNullOrEmpty(response))
            {
                Logger.TraceError("Could not connect to the Lantedor Feedback Service.");
                var message =
                    new UpdateHealthMonitor(
                        new HealthData(
                            HealthDataId.LantedorFeedbackServiceConnection,
                            HealthState.Warning,
                            new LanguageResourceInfo(304)));
                m_updateHealthMonitorPort.Post(message);
            }
            else
            {
                ParseResponseFromGfs(response);
            }
        }
        else
        {
            // When disabled, the chain ends here, which lets a later enable start a new timer.
            m_gfsTimerIsEnqueued = false;
        }
    }

    private void OnLicenseInformationFailed(LicenseException exception)
    {
        if (GfsIsEnabled)
        {
            Logger.TraceError("Received license exception when trying to get System ID.");
            m_updateHealthMonitorPort.Post(
                new UpdateHealthMonitor(
                    new HealthData(HealthDataId.LantedorFeedbackServiceConnection, HealthState.Warning)));
            // A license failure retries after two minutes instead of waiting the full interval.
            MessageDispatcher.ActivateTimer(m_queue, TimeSpan.FromMinutes(2), m_gfsTimerPort);
        }
        else
        {
            m_gfsTimerIsEnqueued = false;
        }
    }

    private void OnLicenseInformationTimeout(Timeout timeout)
    {
        if (GfsIsEnabled)
        {
            Logger.TraceError("Received timeout when trying to get System ID.");
            m_updateHealthMonitorPort.Post(
                new UpdateHealthMonitor(
                    new HealthData(HealthDataId.LantedorFeedbackServiceConnection, HealthState.Warning)));
            MessageDispatcher.ActivateTimer(m_queue, TimeSpan.FromMinutes(2), m_gfsTimerPort);
        }
        else
        {
            m_gfsTimerIsEnqueued = false;
        }
    }
    #endregion
}
}

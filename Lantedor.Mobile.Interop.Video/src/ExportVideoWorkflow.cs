/*
 * Runs video exports for the mobile server as message handlers on a queue. Requests arrive on the
 * class's own ports, store operations and notifications go out on ports taken from the port
 * manager, and replies are posted back on each action. Initialize must run before Activate,
 * because Activate cleans the export directory that Initialize derives and binds handlers to the
 * ports Initialize registered. An export request checks privilege, reserves a slot in the
 * processing table, writes a store record and replies at once with the new id. The export then
 * runs from a follow-up notification, or goes to load balancing when no slot is free; the
 * lock-guarded table is shared by the start, stop and completion paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Resources;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Camera = Lantedor.Sdk.Entities.Camera;
using Lantedor.Sdk.Media.Export;

using AsfProfile = Lantedor.Mobile.Common.Messages.AsfProfile;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Exports video workflow
    /// </summary>
    internal class ExportVideoWorkflow : IVideoSubWorkflow, IDisposable, IConfigChangedHandler<SecurityCenterOptions>
    {
        /// <summary>
        /// Upper bound on processing-table entries in the Running or Queued state:
        /// AddToProcessingTableIfWeCan refuses a new entry once this many are counted, and the
        /// value also travels in LoadBalanceExportNotification. OnConfigurationChanged does not
        /// change it.
        /// </summary>
        internal readonly int MaximumOnGoingProcess = 2;
        /// <summary>
        /// Folder name joined to the installation directory in Initialize to give
        /// m_exportVideoDirectory.
        /// </summary>
        private const string DefaultExportVideoPath = "ExportVideo";
        /// <summary>
        /// These ports belong to other components and are filled in only by Activate, which also
        /// binds the handlers that use them, so they are null until then.
        /// </summary>
        private MessagePort<GetExportVideoInfoAction> m_getExportVideoInfoActionPort;
        private MessagePort<CreateExportVideoInfoAction> m_createExportVideoInfoActionPort;
        private MessagePort<UpdateExportVideoInfoNotification> m_updateExportVideoInfoNotificationPort;
        private MessagePort<UpdateExportVideoInstanceIdAction> m_updateInstanceActionPort;
        private MessagePort<DeleteExportVideoInfoAction> m_deleteExportVideoInfoActionPort;
        private MessagePort<CleanUpExportedVideoInfoNotification> m_cleanUpExportedVideoInfoNotificationPort;
        private MessagePort<GetExportVideoInfoForDownloadAction> m_getExportVideoInfoForDownloadActionPort;
        private MessagePort<LoadBalanceExportNotification> m_loadBalanceExportNotificationPort;
        private MessagePort<LoadBalanceStopExportNotification> m_loadBalanceStopExportNotificationPort;

        /// <summary>
        /// Period between cleanup passes, fixed at 30 minutes by the constructor.
        /// </summary>
        private readonly TimeSpan m_interval;

        //workflow subscribers to be initialized
        private MessagePort<ActivityTrailNotification> m_activityTrailNotificationPort;

        /// <summary>
        /// Each port from here through m_doExportVideoAsync is registered with the port manager by
        /// Initialize and bound to its handler by Activate.
        /// </summary>
        private readonly MessagePort<GetExportVideoProgressAction> m_checkProgressExportVideo = new MessagePort<GetExportVideoProgressAction>();
        private readonly MessagePort<DoDeleteExportVideoAction> m_doDeleteExportVideoAction = new MessagePort<DoDeleteExportVideoAction>();
        private readonly MessagePort<DoExportVideoAction> m_doExportVideo = new MessagePort<DoExportVideoAction>();
        private readonly MessagePort<DoExportVideoStopAction> m_doStopExportVideoAction = new MessagePort<DoExportVideoStopAction>();
        private readonly MessagePort<GetSourcesArchiverCamerasAction> m_getArchiverSources = new MessagePort<GetSourcesArchiverCamerasAction>();
        private readonly MessagePort<GetExportVideoFilePathAction> m_getExportVideoFilePathAction = new MessagePort<GetExportVideoFilePathAction>();
        private readonly MessagePort<GetExportVideoOptionsAction> m_getExportVideoOptions = new MessagePort<GetExportVideoOptionsAction>();
        private readonly MessagePort<DoExportVideoAsyncNotification> m_doExportVideoAsync = new MessagePort<DoExportVideoAsyncNotification>();
        /// <summary>
        /// Set at the end of Dispose(bool) so that later calls return at once.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Root folder for exports: set in Initialize, created or emptied in Activate, and each
        /// started export gets a subfolder named by its id.
        /// </summary>
        private string m_exportVideoDirectory;
        private ILogger m_logger;
        /// <summary>
        /// This server instance's id from the farm configuration; stamped on new export records and
        /// written onto records taken over in OnDoExportVideoAsync.
        /// </summary>
        private string m_instanceId;
        /// <summary>
        /// Guards m_processingTable across the start, stop and completion paths.
        /// </summary>
        private readonly object m_lockExportVideo = new object();
        /// <summary>
        /// Queue the handlers run on; also used to re-arm the cleanup timer and to run the
        /// activity-trail continuation in OnExportCompleted.
        /// </summary>
        private MessageQueue m_queue;
        private IEngine m_sdkMaster;
        private MessagePort<ValidateActivityAndGetCultureCommand> m_validateActivityAndGetCultureCommandPort;
        private MessagePort<ValidatePrivilegeCommand> m_validatePrivilegeCommandPort;
        /// <summary>
        /// ActivateTimer posts a DateTime here after m_interval, which runs OnCleanUpExportedFiles;
        /// this port is not registered with the port manager.
        /// </summary>
        private readonly MessagePort<DateTime> m_cleanUpTimerPort = new MessagePort<DateTime>();
        /// <summary>
        /// Lifetime sent to the store with each cleanup request; 24 hours until
        /// OnConfigurationChanged replaces it.
        /// </summary>
        private TimeSpan m_lifetimeVideoSpan = TimeSpan.FromHours(24.0);
        /// <summary>
        /// Sent to clients with each download path in ExportTaskDone; 2 until a configuration
        /// change sets it.
        /// </summary>
        private int m_maximumConcurrentDownloads = 2;
        /// <summary>
        /// Reported to clients as MaximumLength in the export options; read from a setting given in
        /// minutes, 60 by default.
        /// </summary>
        private int m_maximumVideoLength = 60;
        /// <summary>
        /// Exports known to this instance, keyed by export id; each value carries the file record,
        /// the session id and the ExportCompleted event. Entries are added in
        /// AddToProcessingTableIfWeCan and removed on completion or on a failure before the export
        /// starts.
        /// </summary>
        internal Dictionary<Guid, ExportVideoFileProgress> m_processingTable = new Dictionary<Guid, ExportVideoFileProgress>();
        /// <summary>
        /// ASF profiles, filled from the converter by the first options request that finds the list
        /// empty and reused afterwards.
        /// </summary>
        private List<AsfProfile> m_asfProfileCache = new List<AsfProfile>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportVideoWorkflow"/> class.
        /// </summary>
        public ExportVideoWorkflow()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this, "ExportVideoWorkflow");
            m_interval = TimeSpan.FromMinutes(30);
        }

        /// <summary>
        /// Used for unit test purposes
        /// </summary>
        internal MessagePort<object> UnitTestNotificationPort { get; set; }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing, each table entry is detached from OnExportCompleted before it is
        /// disposed, so a completion raised during disposal does not reach the handler, and the
        /// logger is disposed. The table is then cleared and dropped whatever the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                foreach (KeyValuePair<Guid, ExportVideoFileProgress> entry in m_processingTable)
                {
                    ExportVideoFileProgress progress = entry.Value;
                    progress.ExportCompleted -= OnExportCompleted;
                    progress.Dispose();
                }

                if (m_logger != null)
                {
                    ((IDisposable)m_logger).Dispose();
                }
                m_sdkMaster = null;
            }

            m_processingTable.Clear();
            m_processingTable = null;
            m_logger = null;
            m_disposed = true;
        }

        /// <summary>
        /// Called when [configuration changed].
        /// </summary>
        /// <param name="newConfig">The new config.</param>
        public void OnConfigurationChanged(SecurityCenterOptions newConfig)
        {
            // New values are used by the next request that reads them: the next cleanup pass,
            // options reply or download reply. Example: ExportedVideoLifetimeInHours of 48 sends a
            // two-day span with the next cleanup notification.
            m_lifetimeVideoSpan = TimeSpan.FromHours(newConfig.ExportedVideoLifetimeInHours);
            m_maximumVideoLength = newConfig.MaxExportedVideoLengthInMinutes;
            m_maximumConcurrentDownloads = newConfig.MaxConcurrentDownloads;
            m_logger.TraceInformation(
                string.Format(CultureInfo.InvariantCulture,
                              "OnConfigurationChanged: ExportedVideoLifetimeInHours = {0}, MaximumExportedVideoLengthInMinute = {1}, MaximumConcurrentExports = {2}",
                              m_lifetimeVideoSpan, m_maximumVideoLength, m_maximumConcurrentDownloads));
        }

        /// <summary>
        /// Forwards a message to the test hook only when one has been set; handlers call it on
        /// timeout and, in several of them, from a finally block after replying.
        /// </summary>
        private void PostUnitTestNotificationPort(object message)
        {
            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(message);
            }
        }

        /// <summary>
        /// Answers a progress poll for one export by reading its store record. It fails with
        /// resource 1336 when no record is found and 600 when the record belongs to another user;
        /// otherwise it replies with progress, state, sub-state and error code. On timeout the
        /// action only goes to the test hook, with no reply.
        /// </summary>
        private IEnumerator<MessageTask> OnCheckProgressExportVideo(GetExportVideoProgressAction action)
        {
            if (action.Timeout)
            {
                PostUnitTestNotificationPort(action);
                yield break;
            }

            if (m_logger.IsDebugEnabled)
            {
                m_logger.TraceDebug("OnCheckProgressExportVideo[{0}]: >>>>> Post GetExportVideoInfoAction", action.ExportProcessId);
            }
            var getExportVideoInfo = new GetExportVideoInfoAction(action.ExportProcessId);
            m_getExportVideoInfoActionPort.Post(getExportVideoInfo);
            yield return getExportVideoInfo.Wait();
            if (m_logger.IsDebugEnabled)
            {
                m_logger.TraceDebug("OnCheckProgressExportVideo[{0}]: <<<<< Post GetExportVideoInfoAction", action.ExportProcessId);
            }

            if (getExportVideoInfo.Result == null)
            {
                m_logger.TraceDebug("OnCheckProgressExportVideo[{0}]: ExportVideoInfo not found", action.ExportProcessId);
                action.PostFailure(new VideoException(new LanguageResourceInfo(1336)));
                yield break;
            }

            if (getExportVideoInfo.Result.UserId != action.UserId)
            {
                m_logger.TraceDebug("OnCheckProgressExportVideo[{0}]: Not authorized user", action.ExportProcessId);
                action.PostFailure(new VideoException(new LanguageResourceInfo(600)));
                yield break;
            }

            // The sub-state is passed on only while the export is Running; any other state reports
            // Undefined.
            ExportRunningSubState currentSubState = getExportVideoInfo.Result.State == ExportVideoState.Running
                                                        ? getExportVideoInfo.Result.SubState
                                                        : ExportRunningSubState.Undefined;

            // The stored progress is narrowed to float for the reply.
            var result = new ProgressExportVideo((float)getExportVideoInfo.Result.Progress,
                                                    getExportVideoInfo.Result.State, currentSubState, getExportVideoInfo.Result.ErrorCode);
            action.PostResult(result);
        }

        /// <summary>
        /// Called when [clean up exported files].
        /// </summary>
        /// <param name="timer">The timer.</param>
        private void OnCleanUpExportedFiles(DateTime timer)
        {
            m_logger.TraceInformation("OnCleanUpExportedFiles({0}) - Begin", timer.ToString(CultureInfo.InvariantCulture));
            try
            {
                // The store performs the cleanup using the current lifetime and directory; this
                // handler only posts the request and does not wait for it.
                var notification = new CleanUpExportedVideoInfoNotification(
                    m_lifetimeVideoSpan, m_exportVideoDirectory);
                //To clean-up the store
                m_cleanUpExportedVideoInfoNotificationPort.Post(notification);
            }
            finally
            {
                m_logger.TraceInformation("OnCleanUpExportedFiles - Reactivate the timer for next clean-up");
                // Re-arming in finally keeps the periodic cleanup going even if building or
                // posting the notification throws; each pass schedules the next one m_interval
                // later.
                MessageDispatcher.ActivateTimer(m_queue, m_interval, m_cleanUpTimerPort);
            }
        }

        /// <summary>
        /// Deletes one export record after the same lookup and ownership checks as the progress
        /// poll, except that a UserId of Guid.Empty skips the ownership check. ActionDone is
        /// replied only after the store's delete action has been waited on.
        /// </summary>
        private IEnumerator<MessageTask> OnDoDeleteExportVideoAction(DoDeleteExportVideoAction action)
        {
            if (action.Timeout)
            {
                PostUnitTestNotificationPort(action);
                yield break;
            }
            m_logger.TraceDebug("OnDoDeleteExportVideoAction[{0}] - User: {1}", action.ExportProcessId, action.UserId);

            if (m_logger.IsDebugEnabled)
            {
                m_logger.TraceDebug("OnDoDeleteExportVideoAction[{0}] - Call store layer for GetExportVideoInfoAction", action.ExportProcessId);
            }
            var getExportVideoInfo = new GetExportVideoInfoAction(action.ExportProcessId);
            m_getExportVideoInfoActionPort.Post(getExportVideoInfo);
            yield return getExportVideoInfo.Wait();
            if (m_logger.IsDebugEnabled)
            {
                m_logger.TraceDebug("OnDoDeleteExportVideoAction[{0}] - Return of GetExportVideoInfoAction", action.ExportProcessId);
            }

            if (getExportVideoInfo.Result == null)
            {
                m_logger.TraceDebug("OnDoDeleteExportVideoAction[{0}] - ExportVideoInfo not found", action.ExportProcessId);
                action.PostFailure(new VideoException(new LanguageResourceInfo(1336)));
            }
            else if (getExportVideoInfo.Result.UserId != action.UserId && action.UserId != Guid.Empty)
            {
                m_logger.TraceDebug("OnDoDeleteExportVideoAction[{0}] - Not Authorized", action.ExportProcessId);
                action.PostFailure(new VideoException(new LanguageResourceInfo(600)));
            }
            else
            {
                var deleteExportVideoInfo = new DeleteExportVideoInfoAction(action.ExportProcessId);
                m_deleteExportVideoInfoActionPort.Post(deleteExportVideoInfo);
                yield return deleteExportVideoInfo.Wait();
                m_logger.TraceDebug("OnDoDeleteExportVideoAction[{0}] - PostResult: ActionDone", action.ExportProcessId);
                action.PostResult(ActionDone.Instance);
            }
        }

        /// <summary>
        /// Starts the actual export for a record already in the store. Owner true means
        /// OnDoExportVideo on this instance already reserved the table slot; Owner false means the
        /// record is first reassigned to m_instanceId and must win a slot here. Each failure path
        /// posts an update marking the export Failure and stops; success attaches OnExportCompleted
        /// and calls BeginExport with a per-export folder.
        /// </summary>
        private IEnumerator<MessageTask> OnDoExportVideoAsync(DoExportVideoAsyncNotification notification)
        {
            UpdateExportVideoInfoNotification updateExportInfoNotification;
            if (!notification.Owner)
            {
                if (m_logger.IsDebugEnabled)
                {
                    m_logger.TraceDebug("OnDoExportVideoAsync[{0}]: >>>>> Post UpdateExportVideoInstanceIdAction for instance {1}", notification.ExportId, m_instanceId);
                }
                var updateInstanceInformationAction = new UpdateExportVideoInstanceIdAction(notification.ExportId, m_instanceId);
                m_updateInstanceActionPort.Post(updateInstanceInformationAction);
                yield return updateInstanceInformationAction.Wait();

                if (m_logger.IsDebugEnabled)
                {
                    m_logger.TraceDebug("OnDoExportVideoAsync[{0}]: <<<<< Post UpdateExportVideoInstanceIdAction for instance {1}", notification.ExportId, m_instanceId);
                }
                // If the reassignment times out or fails, the export is marked Failure with
                // DatabaseFailure and no slot has been taken.
                if (updateInstanceInformationAction.Timeout || updateInstanceInformationAction.Error != null)
                {
                    m_logger.TraceWarning("OnDoExportVideoAsync[{0}]: UpdateExportVideoInstanceIdAction - Can't update information.", notification.ExportId);
                    m_updateExportVideoInfoNotificationPort.Post(
                        new UpdateExportVideoInfoNotification(
                            notification.ExportId,
                            ExportVideoState.Failure,
                            ExportRunningSubState.Undefined,
                            0,
                            ExportErrorCode.DatabaseFailure,
                            DateTime.UtcNow,
                            string.Empty,
                            0));
                    yield break;
                }
            }

            if (m_logger.IsDebugEnabled)
            {
                m_logger.TraceDebug("OnDoExportVideoAsync[{0}]: >>>>> Post GetExportVideoInfoAction", notification.ExportId);
            }
            var getExportVideoInfo = new GetExportVideoInfoAction(notification.ExportId);
            m_getExportVideoInfoActionPort.Post(getExportVideoInfo);
            yield return getExportVideoInfo.Wait();
            if (m_logger.IsDebugEnabled)
            {
                m_logger.TraceDebug("OnDoExportVideoAsync[{0}]: <<<<< Post GetExportVideoInfoAction", notification.ExportId);
            }

            // A timeout, an error or a missing record all mark the export failed with
            // DatabaseFailure. For an owner export, the slot reserved earlier is released first.
            if (getExportVideoInfo.Timeout || getExportVideoInfo.Error != null || getExportVideoInfo.Result == null)
            {
                m_logger.TraceDebug("OnDoExportVideoAsync[{0}]: GetExportVideoInfoAction - Can't retrieve information.", notification.ExportId);
                if (notification.Owner)
                {
                    lock (m_lockExportVideo)
                    {
                        m_processingTable.Remove(notification.ExportId);
                    }
                }
                m_updateExportVideoInfoNotificationPort.Post(
                    new UpdateExportVideoInfoNotification(
                        notification.ExportId,
                        ExportVideoState.Failure,
                        ExportRunningSubState.Undefined,
                        0,
                        ExportErrorCode.DatabaseFailure,
                        DateTime.UtcNow,
                        string.Empty,
                        0));
                yield break;
            }

            // For an owner export the id is already in the table, so this returns true without
            // counting; a non-owner export can be refused when the Running and Queued count has
            // reached MaximumOnGoingProcess, and is then recorded as ProcessingTableFull.
            bool addedToProcessingTable = AddToProcessingTableIfWeCan(notification.SessionId, getExportVideoInfo.Result);
            if (!addedToProcessingTable)
            {
                updateExportInfoNotification = new UpdateExportVideoInfoNotification(
                                                                        notification.ExportId,
                                                                        ExportVideoState.Failure,
                                                                        ExportRunningSubState.Undefined,
                                                                        0,
                                                                        ExportErrorCode.ProcessingTableFull,
                                                                        DateTime.UtcNow,
                                                                        string.Empty,
                                                                        0);

                m_updateExportVideoInfoNotificationPort.Post(updateExportInfoNotification);
                yield break;
            }

            // The "N" format writes the id as 32 hex digits with no hyphens, so id
            // 0f8fad5b-d9cb-469f-a165-70867728950e gives a subfolder named
            // 0f8fad5bd9cb469fa16570867728950e.
            var outputPath = Path.Combine(m_exportVideoDirectory, notification.ExportId.ToString("N"));
            m_logger.TraceDebug("OnDoExportVideoAsync[{0}]: Set OutputPath: [{1}]", notification.ExportId, outputPath);

            try
            {
                m_logger.TraceDebug("OnDoExportVideoAsync[{0}]: Create temp folder: [{1}]", notification.ExportId, outputPath);
                Directory.CreateDirectory(outputPath);
            }
            catch (Exception er)
            {
                // When the folder cannot be created, the reserved slot is released so it no longer
                // counts against MaximumOnGoingProcess, and the record is marked Failure with
                // DatabaseFailure.
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(m_lockExportVideo, ref lockTaken);
                    m_logger.TraceError(er, 
                        "OnDoExportVideoAsync[{0}]: Unable to create temp folder [{1}]. Remove from processing table", 
                        notification.ExportId, outputPath);
                    m_processingTable.Remove(notification.ExportId);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(m_lockExportVideo);
                }
                updateExportInfoNotification = new UpdateExportVideoInfoNotification(
                                                        notification.ExportId,
                                                        ExportVideoState.Failure,
                                                        ExportRunningSubState.Undefined,
                                                        0,
                                                        ExportErrorCode.DatabaseFailure,
                                                        DateTime.UtcNow,
                                                        string.Empty,
                                                        0);
                m_updateExportVideoInfoNotificationPort.Post(updateExportInfoNotification);
                yield break;
            }

            bool lockTakenInner = false;
            try
            {
                // The handler is attached before BeginExport and under the lock, so a completion
                // raised during BeginExport already finds it; Monitor locks are reentrant, so a
                // completion raised on this same thread can still take the lock in
                // OnExportCompleted.
                Monitor.Enter(m_lockExportVideo, ref lockTakenInner);
                m_processingTable[notification.ExportId].ExportCompleted += OnExportCompleted;
                m_processingTable[notification.ExportId].BeginExport(outputPath);
            }
            finally
            {
                if (lockTakenInner)
                    Monitor.Exit(m_lockExportVideo);
            }
        }

        /// <summary>
        /// Entry point for an export request. After the privilege check and camera lookup it builds
        /// the file record, tries to reserve a slot, then writes the record to the store. The
        /// ExportDone reply carries the new id before any video exists, and progress is then polled
        /// through GetExportVideoProgressAction. On timeout the action only goes to the test hook.
        /// </summary>
        private IEnumerator<MessageTask> OnDoExportVideo(DoExportVideoAction action)
        {
            if (action.Timeout)
            {
                PostUnitTestNotificationPort(action);
                yield break;
            }

            m_logger.TraceDebug("OnDoExportVideo({0})", action.ToString());

            var validatePrivilege = new ValidatePrivilegeCommand(action.UserId, action.CameraId,
                (Guid)SdkPrivilege.ExportVideo, 640, null);
            m_validatePrivilegeCommandPort.Post(validatePrivilege);
            yield return validatePrivilege.Wait();
            // The privilege command signals denial through a non-null Result; a timeout counts as
            // denial too and uses resource 640 since no result came back.
            if (validatePrivilege.Timeout || validatePrivilege.Result != null)
            {
                action.PostFailure(new VideoException(VideoExceptionCode.NotAuthorized,
                    validatePrivilege.Result != null ? validatePrivilege.Result.LanguageResourceInfo : new LanguageResourceInfo(640)));
                yield break;
            }

            // One fresh id per request; it becomes the record id, the processing-table key and the
            // work folder name.
            Guid fileId = Guid.NewGuid();
            m_logger.TraceDebug("OnDoExportVideo[{0}]: Set new File Id", fileId);

            var camera = m_sdkMaster.GetEntity(action.CameraId) as Camera;
            if (camera == null)
            {
                action.PostFailure(new VideoException(VideoExceptionCode.CameraNotFound, new LanguageResourceInfo(12)));
                yield break;
            }

            var exportedVideoFile = new ExportedVideoFile(
                m_instanceId,
                fileId,
                action.UserId,
                action.UserName,
                camera.Guid,
                camera.Name,
                camera.TimeZone.Id,
                action.FileFormat,
                action.Start,
                action.End,
                action.ArchiveSource,
                DateTime.UtcNow);

            // The slot is reserved before the store write; if that write times out or fails, the
            // reservation is undone below so the failed request leaves nothing in the table.
            bool addedToProcessingTable = AddToProcessingTableIfWeCan(action.SessionId, exportedVideoFile);
            m_logger.TraceDebug("OnDoExportVideo[{0}]: Call store layer for CreateExportVideoInfoAction", fileId);
            var createExportInfo = new CreateExportVideoInfoAction(exportedVideoFile);
            m_createExportVideoInfoActionPort.Post(createExportInfo);
            yield return createExportInfo.Wait();
            if (createExportInfo.Timeout || createExportInfo.Error != null)
            {
                if (addedToProcessingTable)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(m_lockExportVideo, ref lockTaken);
                        m_logger.TraceDebug("OnDoExportVideo[{0}]: Remove from processing table", fileId);
                        m_processingTable.Remove(fileId);
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(m_lockExportVideo);
                    }
                }
                action.PostFailure(new VideoException(new LanguageResourceInfo(1373)));
            }
            else
            {
                // With a slot, the export starts here through DoExportVideoAsyncNotification with
                // Owner true. Without one, for example when two entries are already Running or
                // Queued, the request goes out as LoadBalanceExportNotification; the client gets
                // ExportDone with the id either way.
                if (addedToProcessingTable)
                {
                    m_logger.TraceDebug("OnDoExportVideo[{0}]: Posting DoExportVideoAsyncNotification", fileId);
                    m_doExportVideoAsync.Post(new DoExportVideoAsyncNotification(action.SessionId, fileId, true));
                }
                else
                {
                    m_logger.TraceDebug("OnDoExportVideo[{0}]: Posting LoadBalanceExportNotification", fileId);
                    m_loadBalanceExportNotificationPort.Post(new LoadBalanceExportNotification(fileId, MaximumOnGoingProcess, action.SessionId));
                }

                var exportDone = new ExportDone(fileId);
                m_logger.TraceDebug("OnDoExportVideo[{0}]: PostResult", fileId);
                action.PostResult(exportDone);
            }
        }

        /// <summary>
        /// Reserves a table entry unless the number of entries in Running or Queued state has
        /// reached MaximumOnGoingProcess. An id already present returns true without counting or
        /// replacing its entry. Example: with one Running, one Queued and one entry in another
        /// state, the count is 2, so a new id is refused; with only one Running entry, it is added.
        /// </summary>
        private bool AddToProcessingTableIfWeCan(string sessionId, ExportedVideoFile fileExported)
        {
            int ongoingExportVideo;
            lock (m_lockExportVideo)
            {
                if (!m_processingTable.ContainsKey(fileExported.Id))
                {
                    ongoingExportVideo =
                        m_processingTable.Keys.Select((Guid fileEntry) => m_processingTable[fileEntry])
                            .Count(file => file.File.State == ExportVideoState.Running || file.File.State == ExportVideoState.Queued);
                    if (ongoingExportVideo >= MaximumOnGoingProcess)
                    {
                        m_logger.TraceDebug("AddToProcessingTableIfWeCan[{0}]: We cannot have more than two ongoing process at the same time on the web server", fileExported.Id);
                        return false;
                    }
                    // The entry exists from here, but the export does not begin until
                    // OnDoExportVideoAsync calls BeginExport.
                    m_processingTable[fileExported.Id] = new ExportVideoFileProgress(fileExported, m_sdkMaster, fileExported.CameraId, sessionId, m_updateExportVideoInfoNotificationPort, m_exportVideoDirectory);
                    m_logger.TraceDebug("AddToProcessingTableIfWeCan[{0}]: Added to the processing table", fileExported.Id);
                }
            }
            return true;
        }

        /// <summary>
        /// Stops an export. If this instance holds it, ownership is checked (Guid.Empty skips the
        /// check) and the progress object is cancelled; the entry is not removed here. If not, a
        /// direct request is broadcast as LoadBalanceStopExportNotification, while one already
        /// forwarded from another instance is only logged, so it is not broadcast again. ActionDone
        /// is replied in all three of those cases.
        /// </summary>
        private void OnDoStopExportVideoAction(DoExportVideoStopAction action)
        {
            if (action.Timeout)
            {
                PostUnitTestNotificationPort(action);
                return;
            }

            bool foundOnThisInstance = false;
            try
            {
                m_logger.TraceDebug("OnDoStopExportVideoAction({0})", action.ToString());
                lock (m_lockExportVideo)
                {
                    if (m_processingTable.ContainsKey(action.ExportProcessId))
                    {
                        foundOnThisInstance = true;
                        var progress = m_processingTable[action.ExportProcessId];
                        if (progress.File.UserId != action.UserId && action.UserId != Guid.Empty)
                        {
                            action.PostFailure(new VideoException(new LanguageResourceInfo(600)));
                            // Returning inside the lock still releases it and still runs the
                            // finally that notifies the test hook.
                            return;
                        }
                        progress.Cancel();
                    }
                }

                if (action.CallFromAnotherInstance && !foundOnThisInstance)
                {
                    m_logger.TraceWarning("OnDoExportVideo[{0}]: Calling from another instance... but not in the processing table.", action.ExportProcessId);
                }
                else if (!foundOnThisInstance)
                {
                    //Posting stop to all instance to clean-up the database
                    m_logger.TraceDebug("OnDoExportVideo[{0}]: Posting LoadBalanceStopExportNotification", action.ExportProcessId);
                    m_loadBalanceStopExportNotificationPort.Post(new LoadBalanceStopExportNotification(action.ExportProcessId, action.UserId));
                }

                m_logger.TraceDebug("OnDoStopExportVideoAction - PostResult: ActionDone");
                action.PostResult(ActionDone.Instance);
            }
            finally
            {
                PostUnitTestNotificationPort(action);
            }
        }

        /// <summary>
        /// Called when [export completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnExportCompleted(object sender, EventArgs e)
        {
            // Runs when an ExportVideoFileProgress raises ExportCompleted. The entry is removed
            // and disposed under the lock, or skipped if already gone; then a culture is requested
            // through a command, and only when it arrives is the activity-trail message built and
            // posted for the export's session. No trail entry is written if the command returns no
            // culture.
            ExportVideoFileProgress exportVideoFileProgess = sender as ExportVideoFileProgress;
            m_logger.TraceDebug("OnExportCompleted[{0}]", exportVideoFileProgess.File.Id);
            lock (m_lockExportVideo)
            {
                if (m_processingTable.ContainsKey(exportVideoFileProgess.File.Id))
                {
                    if (m_logger.IsDebugEnabled)
                    {
                        m_logger.TraceDebug("OnExportCompleted[{0}] - Disposing and removing from processing table", exportVideoFileProgess.File.Id);
                    }
                    var progress = m_processingTable[exportVideoFileProgess.File.Id];
                    // Detaching before Dispose keeps any later event from the disposed object out
                    // of this handler.
                    progress.ExportCompleted -= OnExportCompleted;
                    progress.Dispose();
                    m_processingTable.Remove(exportVideoFileProgess.File.Id);
                }
            }
            if (m_logger.IsDebugEnabled)
            {
                m_logger.TraceDebug("OnExportCompleted[{0}] - Setup activity trail info", exportVideoFileProgess.File.Id);
            }
            //Use a command port to be sure to get the correct culture
            var validateActivityAndGetCultureCommand = new ValidateActivityAndGetCultureCommand(ActivityType.ExportVideo);
            // The continuation is registered on m_queue before the command is posted below, and
            // builds the trail entry from the returned culture.
            validateActivityAndGetCultureCommand.ActivateChoiceIgnoreTimeout(m_queue, success =>
            {
                if (validateActivityAndGetCultureCommand.Result == null)
                    return;

                // Start and End are converted into the camera's time zone by its id, then
                // formatted in the returned culture together with the camera name.
                string activityInfo = StringManager.GetString(validateActivityAndGetCultureCommand.Result, 1414,
                                                              TimeZoneInfo.ConvertTimeBySystemTimeZoneId(exportVideoFileProgess.File.Start, exportVideoFileProgess.File.CameraTimeZoneId).ToString(
                                                                  validateActivityAndGetCultureCommand.Result),
                                                              TimeZoneInfo.ConvertTimeBySystemTimeZoneId(exportVideoFileProgess.File.End, exportVideoFileProgess.File.CameraTimeZoneId).ToString(
                                                                  validateActivityAndGetCultureCommand.Result),
                                                              exportVideoFileProgess.File.CameraName);
                var activityTrailInfo = new WebClientActivityTrailInfo(ActivityType.ExportVideo, activityInfo, exportVideoFileProgess.File.CameraId)
                {
                    Timestamp = DateTime.Now.ToUniversalTime()
                };

                var activityTrailNotification = new ActivityTrailNotification(exportVideoFileProgess.SessionId, activityTrailInfo);
                m_activityTrailNotificationPort.Post(activityTrailNotification);
            });
            m_validateActivityAndGetCultureCommandPort.Post(validateActivityAndGetCultureCommand);
        }

        /// <summary>
        /// Lists the archivers a camera's video can be exported from. A missing camera replies
        /// CameraNotFound; on timeout the action only goes to the test hook, and after a handled
        /// request the finally block forwards it there as well.
        /// </summary>
        private void OnGetArchiverSourcesCamerasAction(GetSourcesArchiverCamerasAction action)
        {
            if (action.Timeout)
            {
                PostUnitTestNotificationPort(action);
                return;
            }

            try
            {

                if (m_logger.IsDebugEnabled)
                {
                    m_logger.TraceDebug("OnGetArchiverSourcesCamerasAction({0})", action.ToString());
                }

                var camera = m_sdkMaster.GetEntity(action.CameraId) as Camera;
                if (camera == null)
                {
                    action.PostFailure(new VideoException(VideoExceptionCode.CameraNotFound, new LanguageResourceInfo(12)));
                    return;
                }

                ReadOnlyCollection<SourceArchiverInstance> results = GetAllSourceArchivers(camera, action.Culture,
                                                                                           action.IsRunningInWindowsAzure);

                if (m_logger.IsDebugEnabled)
                {
                    m_logger.TraceDebug("OnGetArchiverSourcesCamerasAction - PostResult: {0}", results.ToString());
                }
                action.PostResult(results);
            }
            finally
            {
                PostUnitTestNotificationPort(action);
            }
        }

        /// <summary>
        /// Resolves the file to download for an export. It needs a record, a matching user with no
        /// Guid.Empty exception, and a file that exists on disk; resource 1336 is used for both a
        /// missing record and a missing file. The reply carries the physical and logical names plus
        /// m_maximumConcurrentDownloads.
        /// </summary>
        private IEnumerator<MessageTask> OnGetExportVideoFilePathAction(GetExportVideoFilePathAction action)
        {
            if (action.Timeout)
            {
                PostUnitTestNotificationPort(action);
                yield break;
            }

            if (m_logger.IsDebugEnabled)
            {
                m_logger.TraceDebug("OnGetExportVideoFilePathAction[{0}] - Call store layer for GetExportVideoInfoForDownloadAction", action.ExportProcessId);
            }
            var getExportVideoInfoForDownloadAction = new GetExportVideoInfoForDownloadAction(action.ExportProcessId);
            m_getExportVideoInfoForDownloadActionPort.Post(getExportVideoInfoForDownloadAction);
            yield return getExportVideoInfoForDownloadAction.Wait();

            if (getExportVideoInfoForDownloadAction.Result == null)
            {
                if (m_logger.IsDebugEnabled)
                {
                    m_logger.TraceDebug("GetExportVideoInfoForDownloadAction[{0}] - No record found", action.ExportProcessId);
                }
                action.PostFailure(new VideoException(new LanguageResourceInfo(1336)));
                yield break;
            }

            if (getExportVideoInfoForDownloadAction.Result.UserId != action.UserId)
            {
                if (m_logger.IsDebugEnabled)
                {
                    m_logger.TraceDebug("OnGetExportVideoFilePathAction[{0}] - Invalid User", action.ExportProcessId);
                }
                action.PostFailure(new VideoException(new LanguageResourceInfo(600)));
                yield break;
            }

            if (!getExportVideoInfoForDownloadAction.Result.PhysicallyExist)
            {
                if (m_logger.IsDebugEnabled)
                {
                    m_logger.TraceDebug("OnGetExportVideoFilePathAction[{0}] - No file found", action.ExportProcessId);
                }
                action.PostFailure(new VideoException(new LanguageResourceInfo(1336)));
                yield break;
            }

            var result = new ExportTaskDone(getExportVideoInfoForDownloadAction.Result.PhysicalFileName, getExportVideoInfoForDownloadAction.Result.LogicalFileName, m_maximumConcurrentDownloads);
            m_logger.TraceDebug("OnGetExportVideoFilePathAction[{0}]: return {1}", action.ExportProcessId, result.ToString());
            action.PostResult(result);
        }

        /// <summary>
        /// Builds the export options for a camera: ASF profiles, source archivers and the maximum
        /// length. A missing camera is reported before the inner try, whose catch turns any failure
        /// in gathering profiles or archivers into an Undefined VideoException; the outer finally
        /// notifies the test hook.
        /// </summary>
        private void OnGetExportVideoOptions(GetExportVideoOptionsAction action)
        {
            if (action.Timeout)
            {
                PostUnitTestNotificationPort(action);
                return;
            }

            try
            {
                if (m_logger.IsDebugEnabled)
                {
                    m_logger.TraceDebug("OnGetExportVideoOptions({0})", action.ToString());
                }

                var camera = m_sdkMaster.GetEntity(action.CameraId) as Camera;
                if (camera == null)
                {
                    action.PostFailure(new VideoException(VideoExceptionCode.CameraNotFound, new LanguageResourceInfo(12)));
                    return;
                }

                try
                {
                    var exportVideoOptions = new ExportVideoOptionsInstance();
                    // The converter is created and queried only while the cache is empty; if that
                    // call throws, nothing is added and the next request tries again.
                    if (m_asfProfileCache.Count == 0)
                    {
                        using (var converter = new G64ToAsfConverter())
                        {
                            if (m_logger.IsDebugEnabled)
                            {
                                m_logger.TraceDebug("Retrieving asf profiles for action ({0})", action.ToString());
                            }
                            List<Sdk.Media.Export.AsfProfile> asfProfiles =
                                converter.GetAsfProfilesInformation();

                            m_asfProfileCache.AddRange(SdkExportVideoConverter.ConvertFrom(asfProfiles));
                        }
                    }

                    if (m_logger.IsDebugEnabled)
                    {
                        m_logger.TraceDebug("Adding asf information. Count: {0}", m_asfProfileCache.Count);
                    }
                    exportVideoOptions.Profiles.AddRange(m_asfProfileCache);

                    ReadOnlyCollection<SourceArchiverInstance> allSourceArchivers =
                        GetAllSourceArchivers(camera, action.Culture, action.IsRunningInWidowsAzure);
                    exportVideoOptions.SourcesArchiver.AddRange(allSourceArchivers);
                    exportVideoOptions.MaximumLength = m_maximumVideoLength;

                    m_logger.TraceDebug("OnGetExportVideoOptions - PostResult: {0}", exportVideoOptions);
                    action.PostResult(exportVideoOptions);
                }
                catch (Exception ex)
                {
                    m_logger.TraceError(ex, "Error getting video options for {0}", action);
                    action.PostFailure(new VideoException(VideoExceptionCode.Undefined, new LanguageResourceInfo(926)));
                }
            }
            finally
            {
                PostUnitTestNotificationPort(action);
            }
        }

        /// <summary>
        /// Activates the specified ports.
        /// </summary>
        /// <param name="ports">The ports.</param>
        public void Activate(IPortManager ports)
        {
            // Cleans the export directory first, so files left from an earlier run are removed,
            // then takes the queue and the ports other components own, binds a handler to each
            // owned port and starts the cleanup timer. Iterator handlers are the ones that yield
            // while waiting on replies. Initialize must come first, since it sets
            // m_exportVideoDirectory.
            CreateOrCleanExportVideoDirectory();

            m_queue = ports.Queue;
            m_validateActivityAndGetCultureCommandPort = ports.Get<ValidateActivityAndGetCultureCommand>();

            //check dependencies
            m_activityTrailNotificationPort = ports.Get<ActivityTrailNotification>();
            m_validatePrivilegeCommandPort = ports.Get<ValidatePrivilegeCommand>();
            m_getExportVideoInfoActionPort = ports.Get<GetExportVideoInfoAction>();
            m_createExportVideoInfoActionPort = ports.Get<CreateExportVideoInfoAction>();
            m_updateExportVideoInfoNotificationPort = ports.Get<UpdateExportVideoInfoNotification>();
            m_updateInstanceActionPort = ports.Get<UpdateExportVideoInstanceIdAction>();
            m_deleteExportVideoInfoActionPort = ports.Get<DeleteExportVideoInfoAction>();
            m_cleanUpExportedVideoInfoNotificationPort = ports.Get<CleanUpExportedVideoInfoNotification>();
            m_getExportVideoInfoForDownloadActionPort = ports.Get<GetExportVideoInfoForDownloadAction>();
            m_loadBalanceExportNotificationPort = ports.Get<LoadBalanceExportNotification>();
            m_loadBalanceStopExportNotificationPort = ports.Get<LoadBalanceStopExportNotification>();

            MessageDispatcher.ActivateHandlers(ports.Queue,
                MessageHandler.Set(m_getExportVideoOptions, OnGetExportVideoOptions),
                MessageHandler.Set(m_getArchiverSources, OnGetArchiverSourcesCamerasAction),
                MessageHandler.Iterator(m_doExportVideo, OnDoExportVideo),
                MessageHandler.Iterator(m_doExportVideoAsync, OnDoExportVideoAsync),
                MessageHandler.Iterator(m_checkProgressExportVideo, OnCheckProgressExportVideo),
                MessageHandler.Iterator(m_getExportVideoFilePathAction, OnGetExportVideoFilePathAction),
                MessageHandler.Set(m_doStopExportVideoAction, OnDoStopExportVideoAction),
                MessageHandler.Iterator(m_doDeleteExportVideoAction, OnDoDeleteExportVideoAction),
                MessageHandler.Set(m_cleanUpTimerPort, OnCleanUpExportedFiles)
                );

            // The first cleanup pass runs one interval after activation; each pass then schedules
            // the next.
            MessageDispatcher.ActivateTimer(m_queue, m_interval, m_cleanUpTimerPort);
        }

        /// <summary>
        /// Initializes the specified engine.
        /// </summary>
        /// <param name="sdkMaster">The engine.</param>
        /// <param name="ports">The ports.</param>
        /// <param name="installationDirectory">The installation directory.</param>
        /// <param name="serverConfig">The server configuration.</param>
        /// <exception cref="System.ArgumentException">Installation Directory is invalid !</exception>
        public void Initialize(IEngine sdkMaster, IPortManager ports, string installationDirectory, ServerFarmConfiguration serverConfig)
        {
            // Checks the arguments, records the instance id and engine, derives the export
            // directory and registers this class's own request ports so other components can post
            // to them. Throws ArgumentException when the installation directory does not exist.
            Guard.ArgumentNotNull(installationDirectory, "installationDirectory");
            Guard.ArgumentNotNull(serverConfig, "serverConfig");
            Guard.ArgumentNotNullOrEmptyString(serverConfig.InstanceId, "instanceId");

            if (!Directory.Exists(installationDirectory))
            {
                throw new ArgumentException("Installation Directory is invalid !");
            }

            m_instanceId = serverConfig.InstanceId;
            m_sdkMaster = sdkMaster;
            // Example: an installation directory of C:\App gives C:\App\ExportVideo.
            m_exportVideoDirectory = Path.Combine(installationDirectory, DefaultExportVideoPath);

            ports.Add(m_getExportVideoOptions);
            ports.Add(m_getArchiverSources);
            ports.Add(m_doExportVideo);
            ports.Add(m_checkProgressExportVideo);
            ports.Add(m_getExportVideoFilePathAction);
            ports.Add(m_doStopExportVideoAction);
            ports.Add(m_doDeleteExportVideoAction);
            ports.Add(m_doExportVideoAsync);
        }

        /// <summary>
        /// Creates or clean export video directory i.e delete every file contained in it.
        /// </summary>
        private void CreateOrCleanExportVideoDirectory()
        {
            // A missing directory is created, and a failure there is logged and rethrown, which
            // aborts Activate. An existing one is emptied: top-level files are deleted, then each
            // subfolder recursively, and any file or folder that cannot be deleted is logged and
            // skipped so the rest is still removed.
            m_logger.TraceDebug("CreateOrCleanExportVideoDirectory - Start");

            if (!Directory.Exists(m_exportVideoDirectory))
            {
                //Create the directory
                try
                {
                    m_logger.TraceInformation("CreateOrCleanExportVideoDirectory - Creating export directory: [{0}]", m_exportVideoDirectory);
                    Directory.CreateDirectory(m_exportVideoDirectory);
                }
                catch (Exception ex)
                {
                    m_logger.TraceError(ex, "CreateOrCleanExportVideoDirectory - Unable to create the export directory [{0}]", m_exportVideoDirectory);
                    throw;
                }
                // A newly created directory is empty, so the cleanup below is skipped.
                return;
            }

            m_logger.TraceDebug("CreateOrCleanExportVideoDirectory - Export directory already exist");

            //Lets clean-up the directory
            var exportVideoDirectoryInfo = new DirectoryInfo(m_exportVideoDirectory);

            //Delete files
            foreach (FileInfo file in exportVideoDirectoryInfo.GetFiles())
            {
                try
                {
                    m_logger.TraceInformation("CreateOrCleanExportVideoDirectory - Delete file [{0}]", file.Name);
                    file.Delete();
                }
                catch (Exception ex)
                {
                    m_logger.TraceError(ex, "CreateOrCleanExportVideoDirectory - Unable to delete exported video [{0}]", file.Name);
                }
            }

            //Delete folders
            foreach (DirectoryInfo folder in exportVideoDirectoryInfo.GetDirectories())
            {
                try
                {
                    m_logger.TraceInformation("CreateOrCleanExportVideoDirectory - Delete folder [{0}]", folder.Name);
                    folder.Delete(true);
                }
                catch (Exception ex)
                {
                    m_logger.TraceError(ex, "CreateOrCleanExportVideoDirectory - Unable to delete exported temp video folder [{0}]", folder.Name);
                }
            }
            m_logger.TraceDebug("CreateOrCleanExportVideoDirectory - End");
        }

        /// <summary>
        /// Gets all source archivers.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="isRunningInWindowsAzure">if set to <c>true</c> [is running in windows azure].</param>
        /// <returns></returns>
        private ReadOnlyCollection<SourceArchiverInstance> GetAllSourceArchivers(Camera camera, CultureInfo culture, bool isRunningInWindowsAzure)
        {
            // The list starts with an entry whose id is Guid.Empty, labelled from string resource
            // 1311 in the given culture. Outside Windows Azure, each of the camera's source
            // archiver ids is resolved through the engine and only Role entities are added; ids
            // resolving to another type or to nothing are dropped. Example: three archiver ids
            // with one non-Role give three entries in all.
            if (m_logger.IsDebugEnabled)
            {
                m_logger.TraceDebug("Getting source archivers for camera {0}", camera.Guid);
            }
            var results =
                new List<
                    SourceArchiverInstance>
                    {
                        new SourceArchiverInstance(Guid.Empty,
                            StringManager.GetString(culture, 1311))
                    };

            if (!isRunningInWindowsAzure)
            {
                results.AddRange(
                    camera.SourceArchivers.Select(guid => m_sdkMaster.GetEntity(guid))
                        .OfType<Role>()
                        .Select(archiver => new SourceArchiverInstance(archiver.Guid, archiver.Name)));
            }

            if (m_logger.IsDebugEnabled)
            {
                m_logger.TraceDebug("Number of source archivers: {0}", results.Count);
            }

            return results.AsReadOnly();
        }
    }
}

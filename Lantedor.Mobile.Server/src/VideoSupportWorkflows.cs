using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Server
{
    /// <summary>
    /// The store of the video exports made by the video workflow: created, updated as they progress, found for
    /// download, deleted, and cleaned up once older than their lifetime. Also keeps the activity trail of the
    /// video requests and the streaming load reported by the video workflow.
    /// </summary>
    public sealed class VideoSupportWorkflow : WorkflowBase
    {
        private readonly Dictionary<Guid, ExportedVideoFile> m_exports = new Dictionary<Guid, ExportedVideoFile>();
        private readonly MessagePort<CreateExportVideoInfoAction> m_createPort = new MessagePort<CreateExportVideoInfoAction>();
        private readonly MessagePort<GetExportVideoInfoAction> m_getPort = new MessagePort<GetExportVideoInfoAction>();
        private readonly MessagePort<UpdateExportVideoInfoNotification> m_updatePort = new MessagePort<UpdateExportVideoInfoNotification>();
        private readonly MessagePort<UpdateExportVideoInstanceIdAction> m_instancePort = new MessagePort<UpdateExportVideoInstanceIdAction>();
        private readonly MessagePort<DeleteExportVideoInfoAction> m_deletePort = new MessagePort<DeleteExportVideoInfoAction>();
        private readonly MessagePort<GetExportVideoInfoForDownloadAction> m_downloadPort = new MessagePort<GetExportVideoInfoForDownloadAction>();
        private readonly MessagePort<CleanUpExportedVideoInfoNotification> m_cleanUpPort = new MessagePort<CleanUpExportedVideoInfoNotification>();
        private readonly MessagePort<LoadBalanceExportNotification> m_exportLoadPort = new MessagePort<LoadBalanceExportNotification>();
        private readonly MessagePort<LoadBalanceStopExportNotification> m_stopExportLoadPort = new MessagePort<LoadBalanceStopExportNotification>();
        private readonly MessagePort<ActivityTrailNotification> m_activityPort = new MessagePort<ActivityTrailNotification>();
        private readonly MessagePort<UpdateVideoStreamingLevelNotification> m_levelPort = new MessagePort<UpdateVideoStreamingLevelNotification>();

        public VideoSupportWorkflow()
            : base("VideoSupport")
        {
        }

        /// <summary>The streaming load last reported by the video workflow.</summary>
        public int StreamingLevel { get; private set; }

        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            ports.Add(m_createPort);
            ports.Add(m_getPort);
            ports.Add(m_updatePort);
            ports.Add(m_instancePort);
            ports.Add(m_deletePort);
            ports.Add(m_downloadPort);
            ports.Add(m_cleanUpPort);
            ports.Add(m_exportLoadPort);
            ports.Add(m_stopExportLoadPort);
            ports.Add(m_activityPort);
            ports.Add(m_levelPort);
        }

        public override void Activate(IPortManager ports)
        {
            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue,
                MessageHandler.Set(m_createPort, action =>
                {
                    // The indexer lets a second create with the same id replace the first instead
                    // of failing.
                    m_exports[action.File.Id] = action.File;
                    action.PostResult(ActionDone.Instance);
                }),
                MessageHandler.Set(m_getPort, action => Answer(action, action.ExportId, file => file)),
                MessageHandler.Set(m_updatePort, OnUpdate),
                MessageHandler.Set(m_instancePort, action => Answer(action, action.ExportId, file =>
                {
                    file.InstanceId = action.InstanceId;
                    return ActionDone.Instance;
                })),
                MessageHandler.Set(m_deletePort, action =>
                {
                    // Succeeds for an unknown id too. Only the entry is removed; the file on disk
                    // stays, unlike in OnCleanUp.
                    m_exports.Remove(action.ExportId);
                    action.PostResult(ActionDone.Instance);
                }),
                MessageHandler.Set(m_downloadPort, action => Answer(action, action.ExportId,
                    file => new ExportedVideoDownloadInfo(file.UserId, file.FileName, Path.GetFileName(file.FileName), File.Exists(file.FileName)))),
                MessageHandler.Set(m_cleanUpPort, OnCleanUp),
                MessageHandler.Set(m_exportLoadPort, notification => Logger.TraceDebug("Export {0} runs on this server", notification.ExportId)),
                MessageHandler.Set(m_stopExportLoadPort, notification => Logger.TraceDebug("Export {0} stopped", notification.ExportId)),
                MessageHandler.Set(m_activityPort, OnActivity),
                MessageHandler.Set(m_levelPort, notification => StreamingLevel = notification.Level));
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
            Dispose();
        }

        /// <summary>
        /// An unknown id fails the action with KeyNotFoundException. The answer function runs only
        /// for a found export and may change it, as the instance-id handler does.
        /// </summary>
        private void Answer<TResult>(ActionMessage<TResult, Exception> action, Guid exportId, Func<ExportedVideoFile, TResult> answer)
        {
            ExportedVideoFile file;
            if (m_exports.TryGetValue(exportId, out file))
            {
                action.PostResult(answer(file));
            }
            else
            {
                action.PostFailure(new KeyNotFoundException("No export " + exportId));
            }
        }

        private void OnUpdate(UpdateExportVideoInfoNotification notification)
        {
            ExportedVideoFile file;
            if (!m_exports.TryGetValue(notification.ExportId, out file))
            {
                // An update for an unknown export is ignored; no entry is created.
                return;
            }
            // Every field is replaced, including the file name and create date that cleanup and
            // download rely on.
            file.State = notification.State;
            file.SubState = notification.SubState;
            file.Progress = notification.Progress;
            file.ErrorCode = notification.ErrorCode;
            file.CreateDate = notification.CreateDate;
            file.FileName = notification.FileName;
            file.FileSize = notification.FileSize;
        }

        /// <summary>Drops the exports older than the lifetime, with their files.</summary>
        private void OnCleanUp(CleanUpExportedVideoInfoNotification notification)
        {
            // Example: with a 24-hour lifetime, an export created 25 hours ago is dropped and one
            // created 23 hours ago is kept.
            DateTime limit = DateTime.UtcNow - notification.Lifetime;
            // CreateDate is compared in UTC; ToUniversalTime treats a Local or Unspecified kind as
            // local time. ToList lets entries be removed inside the loop.
            foreach (ExportedVideoFile file in m_exports.Values.Where(f => f.CreateDate.ToUniversalTime() < limit).ToList())
            {
                m_exports.Remove(file.Id);
                // With no file name, or a file already gone, only the entry is removed.
                if (!string.IsNullOrEmpty(file.FileName) && File.Exists(file.FileName))
                {
                    File.Delete(file.FileName);
                }
            }
        }

        private void OnActivity(ActivityTrailNotification notification)
        {
            ActivityTrailInfo info = notification.Info;
            Logger.TraceInformation("Activity {0}{1} on {2} by session {3}: {4}", info.ActivityType, info.EventType, info.EntityId, notification.SessionId, info.Description);
        }
    }
}

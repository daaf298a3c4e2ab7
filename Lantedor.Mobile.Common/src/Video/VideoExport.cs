using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Sdk.Media.Export;

namespace Lantedor.Mobile.Common.Messages
{
    /// <summary>
    /// Undefined is the zero value, which a field holds until it is set; a new ExportedVideoFile
    /// starts Queued.
    /// </summary>
    public enum ExportVideoState
    {
        Undefined,
        Queued,
        Pending,
        Running,
        Completed,
        Cancelled,
        Failed,
        Failure
    }

    /// <summary>
    /// Detail of the Running state; a new ExportedVideoFile starts Undefined.
    /// </summary>
    public enum ExportRunningSubState
    {
        Undefined,
        None,
        Downloading,
        Converting,
        Encrypting,
        Completed
    }

    /// <summary>
    /// None is the zero value, so a new ExportedVideoFile, whose constructor leaves ErrorCode
    /// unset, reports None.
    /// </summary>
    public enum ExportErrorCode
    {
        None,
        UnknownFailure,
        InvalidArgument,
        NoVideo,
        DataUnavailable,
        NotEnoughDiskSpace,
        StorageProblem,
        EncryptionFailure,
        DatabaseFailure,
        ProcessingTableFull
    }

    /// <summary>An export of a camera's video over a time range, as the export store keeps it.</summary>
    [Serializable]
    public class ExportedVideoFile
    {
        /// <summary>
        /// A new export starts Queued with SubState Undefined, ErrorCode None, Progress 0, FileName
        /// null and FileSize 0 until an update sets them. Start and End are stored as given, and
        /// their order is not checked.
        /// </summary>
        public ExportedVideoFile(string instanceId, Guid id, Guid userId, string userName, Guid cameraId, string cameraName, string cameraTimeZoneId,
            ExportVideoFormatBase videoFormat, DateTime start, DateTime end, Guid archiveSource, DateTime createDate)
        {
            InstanceId = instanceId;
            Id = id;
            UserId = userId;
            UserName = userName;
            CameraId = cameraId;
            CameraName = cameraName;
            CameraTimeZoneId = cameraTimeZoneId;
            VideoFormat = videoFormat;
            Start = start;
            End = end;
            ArchiveSource = archiveSource;
            CreateDate = createDate;
            State = ExportVideoState.Queued;
            SubState = ExportRunningSubState.Undefined;
        }

        /// <summary>The server instance of the farm running the export.</summary>
        public string InstanceId { get; set; }
        public Guid Id { get; private set; }
        public Guid UserId { get; private set; }
        public string UserName { get; private set; }
        public Guid CameraId { get; private set; }
        public string CameraName { get; private set; }
        public string CameraTimeZoneId { get; private set; }
        public ExportVideoFormatBase VideoFormat { get; private set; }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
        /// <summary>The archiver to export from (Guid.Empty: any).</summary>
        public Guid ArchiveSource { get; private set; }
        /// <summary>
        /// CreateDate and the run fields below can be set, unlike the identity fields above;
        /// UpdateExportVideoInfoNotification carries new values for them.
        /// </summary>
        public DateTime CreateDate { get; set; }
        public ExportVideoState State { get; set; }
        public ExportRunningSubState SubState { get; set; }
        public ExportErrorCode ErrorCode { get; set; }
        /// <summary>
        /// The store keeps an int here, while ProgressExportVideo reports a float.
        /// </summary>
        public int Progress { get; set; }
        public string FileName { get; set; }
        /// <summary>Size in megabytes.</summary>
        public double FileSize { get; set; }
    }

    /// <summary>Adds an export to the export store.</summary>
    [Serializable]
    public class CreateExportVideoInfoAction : ActionMessage<ActionDone, Exception>
    {
        public CreateExportVideoInfoAction(ExportedVideoFile file)
        {
            File = file;
        }

        public ExportedVideoFile File { get; private set; }
    }

    /// <summary>Reads an export from the export store.</summary>
    [Serializable]
    public class GetExportVideoInfoAction : ActionMessage<ExportedVideoFile, Exception>
    {
        public GetExportVideoInfoAction(Guid exportId)
        {
            ExportId = exportId;
        }

        public Guid ExportId { get; private set; }
    }

    /// <summary>Where an export's file is, for its download.</summary>
    [Serializable]
    public class ExportedVideoDownloadInfo
    {
        public ExportedVideoDownloadInfo(Guid userId, string physicalFileName, string logicalFileName, bool physicallyExist)
        {
            UserId = userId;
            PhysicalFileName = physicalFileName;
            LogicalFileName = logicalFileName;
            PhysicallyExist = physicallyExist;
        }

        public Guid UserId { get; private set; }
        public string PhysicalFileName { get; private set; }
        public string LogicalFileName { get; private set; }
        public bool PhysicallyExist { get; private set; }
    }

    [Serializable]
    public class GetExportVideoInfoForDownloadAction : ActionMessage<ExportedVideoDownloadInfo, Exception>
    {
        public GetExportVideoInfoForDownloadAction(Guid exportId)
        {
            ExportId = exportId;
        }

        public Guid ExportId { get; private set; }
    }

    /// <summary>Updates the state of an export in the export store.</summary>
    [Serializable]
    public class UpdateExportVideoInfoNotification
    {
        /// <summary>
        /// Carries every field a run changes, so one notification holds the export's whole new
        /// state.
        /// </summary>
        public UpdateExportVideoInfoNotification(Guid exportId, ExportVideoState state, ExportRunningSubState subState, int progress,
            ExportErrorCode errorCode, DateTime createDate, string fileName, double fileSize)
        {
            ExportId = exportId;
            State = state;
            SubState = subState;
            Progress = progress;
            ErrorCode = errorCode;
            CreateDate = createDate;
            FileName = fileName;
            FileSize = fileSize;
        }

        public Guid ExportId { get; private set; }
        public ExportVideoState State { get; private set; }
        public ExportRunningSubState SubState { get; private set; }
        public int Progress { get; private set; }
        public ExportErrorCode ErrorCode { get; private set; }
        public DateTime CreateDate { get; private set; }
        public string FileName { get; private set; }
        public double FileSize { get; private set; }
    }

    /// <summary>Records which server instance runs an export.</summary>
    [Serializable]
    public class UpdateExportVideoInstanceIdAction : ActionMessage<ActionDone, Exception>
    {
        public UpdateExportVideoInstanceIdAction(Guid exportId, string instanceId)
        {
            ExportId = exportId;
            InstanceId = instanceId;
        }

        public Guid ExportId { get; private set; }
        public string InstanceId { get; private set; }
    }

    [Serializable]
    public class DeleteExportVideoInfoAction : ActionMessage<ActionDone, Exception>
    {
        public DeleteExportVideoInfoAction(Guid exportId)
        {
            ExportId = exportId;
        }

        public Guid ExportId { get; private set; }
    }

    /// <summary>Removes from the store (and the folder) the exports older than their lifetime.</summary>
    [Serializable]
    public class CleanUpExportedVideoInfoNotification
    {
        /// <summary>
        /// Lifetime is a span, not a count of hours.
        /// </summary>
        public CleanUpExportedVideoInfoNotification(TimeSpan lifetime, string exportDirectory)
        {
            Lifetime = lifetime;
            ExportDirectory = exportDirectory;
        }

        public TimeSpan Lifetime { get; private set; }
        public string ExportDirectory { get; private set; }
    }

    /// <summary>Starts an export: the answer is its id; its progress is then asked with <see cref="GetExportVideoProgressAction"/>.</summary>
    [Serializable]
    public class DoExportVideoAction : ActionMessage<ExportDone, VideoException>
    {
        /// <summary>
        /// The session id goes with the request, but the log line leaves it out.
        /// </summary>
        public DoExportVideoAction(string sessionId, Guid userId, string userName, Guid cameraId, DateTime start, DateTime end,
            ExportVideoFormatBase fileFormat, Guid archiveSource)
        {
            SessionId = sessionId;
            UserId = userId;
            UserName = userName;
            CameraId = cameraId;
            Start = start;
            End = end;
            FileFormat = fileFormat;
            ArchiveSource = archiveSource;
        }

        public string SessionId { get; private set; }
        public Guid UserId { get; private set; }
        public string UserName { get; private set; }
        public Guid CameraId { get; private set; }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
        public ExportVideoFormatBase FileFormat { get; private set; }
        public Guid ArchiveSource { get; private set; }

        protected override string ToLogString()
        {
            // The "o" format keeps full precision and the DateTime kind, and the invariant culture
            // keeps the line the same on every server.
            return string.Format(CultureInfo.InvariantCulture, "DoExportVideoAction Camera={0} {1:o}-{2:o} User={3}", CameraId, Start, End, UserName);
        }
    }

    [Serializable]
    public class ExportDone
    {
        public ExportDone(Guid exportId)
        {
            ExportId = exportId;
        }

        public Guid ExportId { get; private set; }
    }

    /// <summary>Runs a queued export on this instance.</summary>
    [Serializable]
    public class DoExportVideoAsyncNotification
    {
        /// <summary>
        /// Owner is false on every instance except the one that received the request.
        /// </summary>
        public DoExportVideoAsyncNotification(string sessionId, Guid exportId, bool owner)
        {
            SessionId = sessionId;
            ExportId = exportId;
            Owner = owner;
        }

        public string SessionId { get; private set; }
        public Guid ExportId { get; private set; }
        /// <summary>True on the instance that received the export request.</summary>
        public bool Owner { get; private set; }
    }

    /// <summary>This instance is full: another instance of the farm should run the export.</summary>
    [Serializable]
    public class LoadBalanceExportNotification
    {
        /// <summary>
        /// MaximumOngoingProcess is the limit the sending instance reached.
        /// </summary>
        public LoadBalanceExportNotification(Guid exportId, int maximumOngoingProcess, string sessionId)
        {
            ExportId = exportId;
            MaximumOngoingProcess = maximumOngoingProcess;
            SessionId = sessionId;
        }

        public Guid ExportId { get; private set; }
        public int MaximumOngoingProcess { get; private set; }
        public string SessionId { get; private set; }
    }

    /// <summary>Asks the other instances of the farm to stop an export.</summary>
    [Serializable]
    public class LoadBalanceStopExportNotification
    {
        public LoadBalanceStopExportNotification(Guid exportId, Guid userId)
        {
            ExportId = exportId;
            UserId = userId;
        }

        public Guid ExportId { get; private set; }
        public Guid UserId { get; private set; }
    }

    [Serializable]
    public class ProgressExportVideo
    {
        /// <summary>
        /// Progress is a float here, unlike the int kept by the export store.
        /// </summary>
        public ProgressExportVideo(float progress, ExportVideoState state, ExportRunningSubState subState, ExportErrorCode errorCode)
        {
            Progress = progress;
            State = state;
            SubState = subState;
            ErrorCode = errorCode;
        }

        public float Progress { get; private set; }
        public ExportVideoState State { get; private set; }
        public ExportRunningSubState SubState { get; private set; }
        public ExportErrorCode ErrorCode { get; private set; }
    }

    [Serializable]
    public class GetExportVideoProgressAction : ActionMessage<ProgressExportVideo, VideoException>
    {
        public GetExportVideoProgressAction(Guid exportProcessId, Guid userId)
        {
            ExportProcessId = exportProcessId;
            UserId = userId;
        }

        public Guid ExportProcessId { get; private set; }
        public Guid UserId { get; private set; }
    }

    [Serializable]
    public class DoExportVideoStopAction : ActionMessage<ActionDone, VideoException>
    {
        /// <summary>
        /// CallFromAnotherInstance marks a stop relayed from another instance of the farm.
        /// </summary>
        public DoExportVideoStopAction(Guid exportProcessId, Guid userId, bool callFromAnotherInstance)
        {
            ExportProcessId = exportProcessId;
            UserId = userId;
            CallFromAnotherInstance = callFromAnotherInstance;
        }

        public Guid ExportProcessId { get; private set; }
        public Guid UserId { get; private set; }
        public bool CallFromAnotherInstance { get; private set; }

        protected override string ToLogString()
        {
            // Only the export id is logged, not the user.
            return string.Format(CultureInfo.InvariantCulture, "DoExportVideoStopAction {0}", ExportProcessId);
        }
    }

    /// <summary>Deletes an export (Guid.Empty user: any user's).</summary>
    [Serializable]
    public class DoDeleteExportVideoAction : ActionMessage<ActionDone, VideoException>
    {
        public DoDeleteExportVideoAction(Guid exportProcessId, Guid userId)
        {
            ExportProcessId = exportProcessId;
            UserId = userId;
        }

        public Guid ExportProcessId { get; private set; }
        public Guid UserId { get; private set; }
    }

    /// <summary>Where to download a finished export from.</summary>
    [Serializable]
    public class ExportTaskDone
    {
        /// <summary>
        /// The download limit is sent along with the file names.
        /// </summary>
        public ExportTaskDone(string physicalFileName, string logicalFileName, int maximumConcurrentDownloads)
        {
            PhysicalFileName = physicalFileName;
            LogicalFileName = logicalFileName;
            MaximumConcurrentDownloads = maximumConcurrentDownloads;
        }

        public string PhysicalFileName { get; private set; }
        public string LogicalFileName { get; private set; }
        public int MaximumConcurrentDownloads { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "ExportTaskDone {0} ({1})", LogicalFileName, PhysicalFileName);
        }
    }

    [Serializable]
    public class GetExportVideoFilePathAction : ActionMessage<ExportTaskDone, VideoException>
    {
        public GetExportVideoFilePathAction(Guid exportProcessId, Guid userId)
        {
            ExportProcessId = exportProcessId;
            UserId = userId;
        }

        public Guid ExportProcessId { get; private set; }
        public Guid UserId { get; private set; }
    }

    [Serializable]
    public class AsfProfile
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Profile { get; set; }
    }

    [Serializable]
    public class SourceArchiverInstance
    {
        public SourceArchiverInstance(Guid archiverId, string name)
        {
            ArchiverId = archiverId;
            Name = name;
        }

        public Guid ArchiverId { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>The choices offered for an export of a camera.</summary>
    [Serializable]
    public class ExportVideoOptionsInstance
    {
        /// <summary>
        /// Both lists exist from construction and have private setters, so callers fill them but
        /// cannot replace them.
        /// </summary>
        public ExportVideoOptionsInstance()
        {
            Profiles = new List<AsfProfile>();
            SourcesArchiver = new List<SourceArchiverInstance>();
        }

        /// <summary>Longest export, in minutes.</summary>
        public int MaximumLength { get; set; }
        public List<AsfProfile> Profiles { get; private set; }
        public List<SourceArchiverInstance> SourcesArchiver { get; private set; }
    }

    [Serializable]
    public class GetExportVideoOptionsAction : ActionMessage<ExportVideoOptionsInstance, VideoException>
    {
        /// <summary>
        /// The member names are spelled as they stand; GetSourcesArchiverCamerasAction spells the
        /// same flag differently.
        /// </summary>
        public GetExportVideoOptionsAction(Guid cameraId, CultureInfo culture, bool isRunningInWidowsAzure)
        {
            CameraId = cameraId;
            Culture = culture;
            IsRunningInWidowsAzure = isRunningInWidowsAzure;
        }

        public Guid CameraId { get; private set; }
        public CultureInfo Culture { get; private set; }
        public bool IsRunningInWidowsAzure { get; private set; }
    }

    [Serializable]
    public class GetSourcesArchiverCamerasAction : ActionMessage<ReadOnlyCollection<SourceArchiverInstance>, VideoException>
    {
        public GetSourcesArchiverCamerasAction(Guid cameraId, CultureInfo culture, bool isRunningInWindowsAzure)
        {
            CameraId = cameraId;
            Culture = culture;
            IsRunningInWindowsAzure = isRunningInWindowsAzure;
        }

        public Guid CameraId { get; private set; }
        public CultureInfo Culture { get; private set; }
        public bool IsRunningInWindowsAzure { get; private set; }
    }
}

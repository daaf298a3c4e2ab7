/*
 * Runs one video export from the archive to a local file, then optionally encrypts it or converts
 * it to ASF, and moves the result into the export folder. BeginExport starts a MediaExporter. Its
 * ExportStarted, StatisticsReceived and ExportEnded callbacks track the file's state. On success,
 * ExportEnded chains into FileCryptingManager encryption or G64ToAsfConverter conversion, chosen
 * by VideoFormat. The finish callbacks of those steps lead to SetOperationCompleted, which moves
 * the file and raises ExportCompleted. Every state change goes through UpdateState, which never
 * overwrites a Cancelled, Failed or Completed state and posts a notification on each call. Export
 * failures other than lack of disk space are retried with a fresh exporter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Sdk;
using Lantedor.Sdk.Media;
using Lantedor.Sdk.Media.Export;


namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Given a <see cref="ExportedVideoFile"/> object, this class manage the export operation:
    /// download the file from the archive, encrypt it  if necessary and convert in ASF format if necessary too.
    /// </summary>
    internal class ExportVideoFileProgress : IDisposable
    {        
        #region Fields
        /// <summary>
        /// Caps the retries in OnExportEnded. The count starts at 0 and must be below 5 to retry,
        /// so a failing export gets at most five retries after the first attempt before it is
        /// marked Failed.
        /// </summary>
        private const int m_maxRetryCount = 5;

        private readonly Guid m_cameraId;
        private readonly IEngine m_engine;
        /// <summary>
        /// Handle returned by BeginEncryption, kept so Cancel can pass it to CancelEncryption while
        /// the Encrypting substate is active.
        /// </summary>
        private IAsyncResult m_currentEncryption;
        private bool m_disposed;
        /// <summary>
        /// Null until OnExportEnded starts encryption; CleanUpEncryption sets it back to null.
        /// </summary>
        private FileCryptingManager m_fileCryptingManager;
        /// <summary>
        /// Null until OnExportEnded starts an ASF conversion; CleanUpConverter sets it back to
        /// null.
        /// </summary>
        private G64ToAsfConverter m_g64ToAsfConverter;
        private ILogger m_logger;
        /// <summary>
        /// Built in the constructor and again before each retry; CleanUpExporter detaches its
        /// handlers and sets it to null as soon as an export ends.
        /// </summary>
        private MediaExporter m_mediaExporter;
        private MessagePort<UpdateExportVideoInfoNotification> m_updateExportVideoInfoNotificationPort;
        /// <summary>
        /// Root folder. SetOperationCompleted moves the finished file here under the file's Id, and
        /// DeleteTempFolder removes the subfolder named by that Id.
        /// </summary>
        private string m_exportPath;
        /// <summary>
        /// Number of retries already made in OnExportEnded; compared with m_maxRetryCount.
        /// </summary>
        private int m_retryCount;
        /// <summary>
        /// Saved by BeginExport so that a retry in OnExportEnded exports to the same path.
        /// </summary>
        private string m_outputPath;

        #endregion

        #region Constructor      

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="file">ExportedVideo file to handle</param>
        /// <param name="engine">SDK engine</param>
        /// <param name="cameraId">camera Id</param>
        /// <param name="sessionId"> to reference which source this export comes from</param>
        /// <param name="updatePort">Export progress update notification port</param>
        /// <param name="exportPath">Path where to export the file</param>
        public ExportVideoFileProgress(ExportedVideoFile file, IEngine engine, Guid cameraId, string sessionId,
                                        MessagePort<UpdateExportVideoInfoNotification> updatePort, string exportPath)
        {
            // Every argument is checked except sessionId, which may be null or empty and is stored
            // as given.
            Guard.ArgumentNotNull(file, "file");
            Guard.ArgumentNotNull(engine, "engine");
            Guard.NotEmptyGuid(cameraId, "cameraId");
            Guard.NotNull(updatePort, "updatePort");
            Guard.ArgumentNotNullOrEmptyString(exportPath, "exportPath");
            
            m_logger = GlobalLogManager.CreateInstanceLogger(this, "ExportVideoFileProgress");
            m_engine = engine;
            m_cameraId = cameraId;
            File = file;
            SessionId = sessionId;
            m_updateExportVideoInfoNotificationPort = updatePort;
            m_exportPath = exportPath;
            // Only the exporter is created here; nothing starts until BeginExport is called.
            m_mediaExporter = new MediaExporter();
            m_retryCount = 0;
        }

        #endregion

        #region ExportedVideoFile implementation
        #region Properties
        /// <summary>
        /// Video file instance we handle export operations
        /// </summary>
        public ExportedVideoFile File { get; private set; }
       
        /// <summary>
        /// Reference the source where a export file is coming from
        /// </summary>        
        public string SessionId { get; private set; }
        #endregion

     
        #region Public methods
        /// <summary>
        /// Export task is completed.
        /// </summary>
        public event EventHandler ExportCompleted;        
      
        #endregion
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes all resources held be the current instance.
        /// </summary>
        public void Dispose()
        {
            // Runs the full cleanup path; the finalizer is suppressed because that path has
            // already released everything.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Each cleanup helper returns at once when its object is null, so the order is
                    // safe whatever stage the export reached.
                    CleanUpExporter();
                    CleanUpConverter();
                    CleanUpEncryption();
                    // Removes the Id-named folder under m_exportPath; a failure there is only
                    // logged, so disposal still goes on to release the logger.
                    DeleteTempFolder();

                    if (m_logger != null)
                    {
                        m_logger.Dispose();
                        m_logger = null;
                    }
                }

                // Set even when disposing is false, so any later Dispose call does nothing.
                m_disposed = true;
            }
        }


        #endregion .

        #region MediaExporter CallBack
        /// <summary>
        /// Handle end of conversion
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">ConversionFinishedEventArgs</param>
        private void OnConverterToAsfFinished(object sender, ConversionFinishedEventArgs e)
        {
            m_logger.TraceDebug("OnConverterToAsfFinished[{0}]", File.Id, e.Result);
            if (e.Result == ConversionResult.Success)
            {
                string path, fileNameWithoutExtension;

                // Rebuilds the same destination path that OnExportEnded gave the converter. For
                // example, C:\exp\clip.g64 becomes C:\exp\clip.asf, so SetOperationCompleted moves
                // the converted output and not the source.
                path = Path.GetDirectoryName(File.FileName);
                fileNameWithoutExtension = Path.GetFileNameWithoutExtension(File.FileName);
                var destinationFile = Path.Combine(path, fileNameWithoutExtension + ".asf");
                File.FileName = destinationFile;

                SetOperationCompleted();
            }
            else if (e.Result == ConversionResult.Canceled)
            {
                UpdateState(ExportVideoState.Cancelled, ExportRunningSubState.None, ExportErrorCode.None, 0);
                // The converter is disposed on a thread-pool thread rather than on the thread
                // running its own ConversionFinished callback.
                ThreadPool.QueueUserWorkItem(s => CleanUpConverter());
            }
            else
            {
                // Only disk-space and no-video results get their own codes; any other failed
                // result is reported as UnknownFailure.
                var errorCode = ExportErrorCode.UnknownFailure;
                switch (e.Result)
                {
                    case ConversionResult.FailureNotEnoughDiskSpace:
                        errorCode = ExportErrorCode.NotEnoughDiskSpace;
                        break;
                    case ConversionResult.FailureNoVideo:
                        errorCode = ExportErrorCode.NoVideo;
                        break;
                }

                m_logger.TraceError(e.ExceptionDetails, "OnConverterToAsfFinished[{0}]: ErrorMessage: {1}", File.Id, e.ErrorMessage);

                UpdateState(ExportVideoState.Failed, ExportRunningSubState.None, errorCode, 0);
                ThreadPool.QueueUserWorkItem(s => CleanUpConverter());
            }
        }

        /// <summary>
        /// Handle progress of conversion or encryption
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">ProgressChangedEventArgs</param>
        void OnConvertOrEncryptProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (m_logger.IsDebugEnabled)
                m_logger.TraceDebug("OnConvertOrEncryptProgressChanged[{0}]: {1}%", File.Id, e.ProgressPercentage);

            // Keeps the current state and substate and changes only the progress, which is shared
            // by the conversion and encryption callbacks.
            UpdateState(File.State, File.SubState, ExportErrorCode.None, e.ProgressPercentage);
        }

        /// <summary>
        /// Completion callback given to BeginEncryption; it runs once the asynchronous encryption
        /// finishes.
        /// </summary>
        void OnEncryptionFinished(IAsyncResult asyncResult)
        {
            m_logger.TraceDebug("OnEncryptionFinished[{0}]", File.Id);

            // Collects the outcome of the asynchronous operation started in OnExportEnded.
            FileEncryptionResult result = m_fileCryptingManager.EndDecryption(asyncResult);

            if (result.Success)
            {
                // The encrypted output can sit at a different path, so FileName is switched to it
                // before SetOperationCompleted moves it.
                File.FileName = result.OutputFile;
                SetOperationCompleted();
            }
            else
            {
                UpdateState(ExportVideoState.Failed, ExportRunningSubState.None, ExportErrorCode.EncryptionFailure, 0);
            }

            // Runs on both outcomes, after the state has been reported, and leaves
            // m_fileCryptingManager null.
            CleanUpEncryption();
        }

        #region Export video middle layer management
        /// <summary>
        /// Central branch point after the download. A success continues to encryption, conversion
        /// or the final move, depending on format. A cancel is reported. Other failures are retried
        /// or mapped to an error code.
        /// </summary>
        void OnExportEnded(object sender, ExportEndedEventArgs e)
        {
            m_logger.TraceDebug("OnExportEnded[{0}]: Results: {1}", File.Id, e.Results);
            // The exporter is detached and disposed first, so it is null in every branch below;
            // the retry branch has to build a new one.
            CleanUpExporter();

            if (e.Results == ExportResults.Success)
            {
                if (File.VideoFormat.VideoFormat == ExportVideoFormat.G64)
                {
                    ExportVideoFormatG64 exportG64 = File.VideoFormat as ExportVideoFormatG64;
                    if (exportG64.EncryptFile)
                    {
                        // The Encrypting substate is published before encryption starts, so a
                        // Cancel that arrives meanwhile calls CancelEncryption.
                        UpdateState(ExportVideoState.Running, ExportRunningSubState.Encrypting, ExportErrorCode.None, 0);

                        // Encrypt the file
                        try
                        {
                            m_fileCryptingManager = new FileCryptingManager();

                            m_fileCryptingManager.ProgressUpdated += OnConvertOrEncryptProgressChanged;
                            m_logger.TraceDebug("OnExportEnded[{0}]: Call FileCryptingManager.BeginEncryption", File.Id);
                            // The key comes from the G64 format settings; progress reaches
                            // OnConvertOrEncryptProgressChanged, and completion reaches
                            // OnEncryptionFinished.
                            m_currentEncryption = m_fileCryptingManager.BeginEncryption(File.FileName, exportG64.Key, OnEncryptionFinished, null);

                        }
                        catch (Exception ex)
                        {
                            m_logger.TraceError(ex, "OnExportEnded[{0}]: Unable to start encryption.", File.Id);
                            UpdateState(ExportVideoState.Failed, ExportRunningSubState.None, ExportErrorCode.UnknownFailure, 0);
                        }
                    }
                    else
                    {
                        // G64 without encryption needs no extra step; the downloaded file moves
                        // straight to its final place.
                        SetOperationCompleted();
                    }
                }
                else if (File.VideoFormat.VideoFormat == ExportVideoFormat.Asf)
                {
                    // The Converting substate is set before the converter exists, so Cancel
                    // targets CancelConversion.
                    UpdateState(ExportVideoState.Running, ExportRunningSubState.Converting, ExportErrorCode.None, 0);
                    var exportAsf = File.VideoFormat as ExportVideoFormatAsf;
                    string path, fileNameWithoutExtension;
                    path = Path.GetDirectoryName(File.FileName);
                    fileNameWithoutExtension = Path.GetFileNameWithoutExtension(File.FileName);
                    // Example: C:\exp\clip.g64 gives C:\exp\clip.asf next to the source;
                    // OnConverterToAsfFinished derives the same path on success.
                    string destinationFile = Path.Combine(path, fileNameWithoutExtension + ".asf");

                    m_logger.TraceDebug("OnExportEnded[{0}]: Call ExportVideoFormatAsf.Initialize(Source: {1}, DisplayDateTime: {2}, WriteCameraName: {3}, ExportAudio: {4}, OutputFilePath: {5}, Profile: {6})", File.Id, File.FileName, exportAsf.DisplayDateTimeOnVideo, false, exportAsf.ExportAudio, destinationFile, exportAsf.Profile);
                    try
                    {
                        m_g64ToAsfConverter = new G64ToAsfConverter();
                        // The third argument is the WriteCameraName value that the log line above
                        // reports as false.
                        m_g64ToAsfConverter.Initialize(File.FileName, exportAsf.DisplayDateTimeOnVideo, false, exportAsf.ExportAudio, destinationFile, exportAsf.Profile);
                        m_g64ToAsfConverter.ProgressChanged += OnConvertOrEncryptProgressChanged;
                        m_g64ToAsfConverter.ConversionFinished += OnConverterToAsfFinished;
                        m_logger.TraceDebug("OnExportEnded[{0}]: Call ExportVideoFormatAsf.BeginConversion", File.Id);
                        m_g64ToAsfConverter.BeginConversion();
                    }
                    catch (Exception ex)
                    {
                        m_logger.TraceError(ex, "OnExportEnded[{0}]: Unable to start conversion.", File.Id);
                        UpdateState(ExportVideoState.Failed, ExportRunningSubState.None, ExportErrorCode.UnknownFailure, 0);
                    }
                }
                else
                {
                    // Any format other than G64 or ASF uses the downloaded file as it is.
                    SetOperationCompleted(); 
                }
            }
            else if (e.Results == ExportResults.Canceled)
            {
                UpdateState(ExportVideoState.Cancelled, ExportRunningSubState.None, ExportErrorCode.None, 0);
            }
            else if (e.Results != ExportResults.NotEnoughDiskSpace && m_retryCount < m_maxRetryCount)
            {
                // Counts this retry before logging and restarting.
                m_retryCount++;

                m_logger.TraceDebug("OnExportEnded[{0}]: Retry #{1} - ErrorMessage: {2}", File.Id, m_retryCount, e.ErrorMessage);

                // Pending is published so that a Cancel during the restart calls CancelExport.
                UpdateState(ExportVideoState.Pending, ExportRunningSubState.None, ExportErrorCode.None, 0);

                try
                {
                    // Every helper is torn down and a new exporter is built, because
                    // CleanUpExporter above left m_mediaExporter null; BeginExport then attaches
                    // the handlers again.
                    CleanUpConverter();
                    CleanUpEncryption();
                    CleanUpExporter();
                    m_mediaExporter = new MediaExporter();
                    BeginExport(m_outputPath);
                }
                catch (Exception ex)
                {
                    m_logger.TraceError("OnExportEnded[{0}]: Unable to retry: {1}", File.Id, ex.Message);
                    // Any exception while restarting ends the export as StorageProblem and does
                    // not try again.
                    UpdateState(ExportVideoState.Failed, ExportRunningSubState.None, ExportErrorCode.StorageProblem, 0);
                }
            }
            else
            {
                // Reached for NotEnoughDiskSpace, which is never retried, and for any failure once
                // the retries run out. A timeout maps to StorageProblem, and results with no
                // mapping stay UnknownFailure.
                var errorCode = ExportErrorCode.UnknownFailure;
                var errorLog = false;
                switch (e.Results)
                {
                    case ExportResults.NotEnoughDiskSpace:
                        errorCode = ExportErrorCode.NotEnoughDiskSpace;
                        break;
                    case ExportResults.Invalid:
                        errorCode = ExportErrorCode.InvalidArgument;
                        break;
                    case ExportResults.Timeout:
                        errorCode = ExportErrorCode.StorageProblem;
                        break;
                    case ExportResults.DataUnavailable:
                        errorCode = ExportErrorCode.DataUnavailable;
                        break;
                    default:
                        // Unmapped results are logged as errors; mapped ones are logged at
                        // information level.
                        errorLog = true;
                        break;
                }

                if (e.ErrorMessage != null)
                {
                    if (errorLog)
                        m_logger.TraceError(e.ExceptionDetails, "OnExportEnded[{0}]: ErrorMessage: {1}", File.Id, e.ErrorMessage);
                    else
                        m_logger.TraceInformation(e.ExceptionDetails, "OnExportEnded[{0}]: ErrorMessage: {1}", File.Id, e.ErrorMessage);
                }

                UpdateState(ExportVideoState.Failed, ExportRunningSubState.None, errorCode, 0);
            }
        }        

        void OnExportStarted(object sender, ExportStartedEventArgs e)
        {
            m_logger.TraceDebug("OnExportStarted[{0}]: {1}", File.Id, e.CompleteExportFilePath);

            // Records where the exporter writes. Encryption, conversion and the final move all
            // read File.FileName afterwards.
            File.FileName = e.CompleteExportFilePath;
            UpdateState(ExportVideoState.Running, ExportRunningSubState.Downloading, ExportErrorCode.None, 0);
        }

        void OnExportStatisticsReceived(object sender, ExportStatisticsEventArgs e)
        {
            if (m_logger.IsDebugEnabled)
                m_logger.TraceDebug("OnExportStatisticsReceived[{0}]: {1}", File.Id, e.ExportPercentComplete);

            // The cast drops any fractional part of the percentage; for example, 42.9 is reported
            // as 42.
            UpdateState(File.State, File.SubState, ExportErrorCode.None, (int)e.ExportPercentComplete);
        }
        #endregion
        #endregion .

        #region Client requests
        /// <summary>
        /// Start the MediaExport for a specific path
        /// </summary>
        /// <param name="outputPath">File export path where to export the file</param>
        public void BeginExport(string outputPath)
        {
            m_logger.TraceDebug("BeginExport[{0}] - OutputPath: {1}", File.Id, outputPath);
            // Stored for OnExportEnded, which calls BeginExport again with this path on a retry.
            m_outputPath = outputPath;

            var channels = new List<Guid>();
            // With no archive source set, the exporter receives an empty channel list.
            if (File.ArchiveSource != Guid.Empty)
                channels.Add(File.ArchiveSource);

            // Initialize MediaExport
            m_logger.TraceDebug("BeginExport[{0}]: Call MediaExporter.Initialize(cameraId: {1}, userId: {2}, Source: {3})", File.Id, m_cameraId, File.UserId, File.ArchiveSource);
            // Guid.Empty is passed as the third argument together with the file's user and the
            // channel list.
            m_mediaExporter.Initialize(m_engine, m_cameraId, Guid.Empty, File.UserId, channels);

            // Register to event
            m_mediaExporter.ExportStarted += OnExportStarted;
            m_mediaExporter.StatisticsReceived += OnExportStatisticsReceived;
            // ExportEnded drives every next step, so it must be attached before BeginExport below.
            m_mediaExporter.ExportEnded += OnExportEnded;

            // The export covers the file's Start to End time range.
            var range = new DateTimeRange
                        {
                            StartTime = File.Start,
                            EndTime = File.End
                        };

            // Only the G64 format reads the watermark flag; every other format passes false.
            var transfertTransformedVideoData = false;
            if (File.VideoFormat.VideoFormat == ExportVideoFormat.G64)
            {
                ExportVideoFormatG64 g64Parameters = File.VideoFormat as ExportVideoFormatG64;
                transfertTransformedVideoData = g64Parameters.TransfertWatermarksWithData;
            }

            m_logger.TraceDebug("BeginExport[{0}]: Call m_mediaExporter.BeginExport", File.Id);
            // Starts the exporter; OnExportStarted is then expected to report the actual file
            // path.
            m_mediaExporter.BeginExport(range, outputPath, transfertTransformedVideoData);
        }

        /// <summary>
        /// Cancel the export operation.
        /// </summary>
        public void Cancel()
        {
            m_logger.TraceDebug("Cancel[{0}]", File.Id);

            // The state and substate are read before UpdateState overwrites them, because these
            // captured values choose which operation to stop.
            var state = File.State;
            var subState = File.SubState;
            // Published first; if the file was already Failed, Cancelled or Completed, UpdateState
            // keeps that state, and the switch below only logs.
            UpdateState(ExportVideoState.Cancelled, ExportRunningSubState.None, ExportErrorCode.None, 0);

            switch (state)
            {
                // Pending covers both an export not yet started and one waiting on a retry; in
                // both cases the exporter is asked to cancel.
                case ExportVideoState.Pending:
                    m_logger.TraceDebug("Cancel[{0}]: Call m_mediaExporter.CancelExport", File.Id);
                    m_mediaExporter.CancelExport(true);
                    break;
                case ExportVideoState.Running:
                    switch (subState)
                    {
                        case ExportRunningSubState.Downloading:
                            m_logger.TraceDebug("Cancel[{0}]: Call m_mediaExporter.CancelExport", File.Id);
                            m_mediaExporter.CancelExport(true);
                            break;
                        case ExportRunningSubState.Encrypting:
                            m_logger.TraceDebug("Cancel[{0}]: Call m_fileCryptingManager.CancelEncryption", File.Id);
                            m_fileCryptingManager.CancelEncryption(m_currentEncryption);
                            break;
                        case ExportRunningSubState.Converting:
                            m_logger.TraceDebug("Cancel[{0}]: Call m_g64ToAsfConverter.CancelConversion", File.Id);
                            m_g64ToAsfConverter.CancelConversion(true);
                            break;
                        default:
                            m_logger.TraceDebug("Cancel[{0}]: Cancelling... but don't handle this sub-state [{1}]", File.Id, subState);
                            break;
                    }
                    break;
                default:
                    m_logger.TraceDebug("Cancel[{0}]: Cancelling... but don't handle this state [{1}]", File.Id, state);
                    break;
            }
        }

        private void DeleteTempFolder()
        {
            // The folder name is the file's Id formatted with "N", 32 hex digits with no hyphens,
            // under m_exportPath.
            string destination = Path.Combine(m_exportPath, File.Id.ToString("N"));

            try
            {
                if (Directory.Exists(destination))
                {
                    m_logger.TraceDebug("UpdateState[{0}] - >>>>> Deleting temp folder [{1}]", File.Id, destination);

                    // Recursive delete, so any partial download inside the folder goes with it.
                    Directory.Delete(destination, true);

                    m_logger.TraceDebug("UpdateState[{0}] - <<<<< Deleting temp folder [{1}]", File.Id, destination);
                }
                else
                {
                    m_logger.TraceDebug("UpdateState[{0}] - Folder not exist [{1}]", File.Id, destination);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so Dispose continues past a folder it cannot delete.
                m_logger.TraceError(ex, "UpdateState[{0}] - Unable to delete temp folder [{1}]", File.Id, destination);
            }
        }

        #endregion

        /// <summary>
        /// Like the other cleanup helpers, it can be called repeatedly: it returns when nothing is
        /// held, and it unhooks handlers before disposing.
        /// </summary>
        private void CleanUpConverter()
        {
            m_logger.TraceDebug("CleanUpConverter[{0}]", File.Id);

            if (m_g64ToAsfConverter == null)
                return;

            // Handlers are removed before Dispose, so no callback reaches this object afterwards.
            m_g64ToAsfConverter.ProgressChanged -= OnConvertOrEncryptProgressChanged;
            m_g64ToAsfConverter.ConversionFinished -= OnConverterToAsfFinished;
            m_g64ToAsfConverter.Dispose();
            m_g64ToAsfConverter = null;
        }

        private void CleanUpEncryption()
        {
            m_logger.TraceDebug("CleanUpEncryption[{0}]", File.Id);

            if (m_fileCryptingManager == null)
                return;

            // Only the progress handler was attached to this object; completion comes through the
            // callback given to BeginEncryption.
            m_fileCryptingManager.ProgressUpdated -= OnConvertOrEncryptProgressChanged;
            m_fileCryptingManager.Dispose();
            m_fileCryptingManager = null;
        }

        private void CleanUpExporter()
        {
            m_logger.TraceDebug("CleanUpExporter[{0}]", File.Id);

            if (m_mediaExporter == null)
                return;

            // Unhooked before disposal so that a disposed exporter cannot raise events back into
            // this object.
            m_mediaExporter.ExportStarted -= OnExportStarted;
            m_mediaExporter.StatisticsReceived -= OnExportStatisticsReceived;
            m_mediaExporter.ExportEnded -= OnExportEnded;
            m_mediaExporter.Dispose();
            m_mediaExporter = null;
        }

        #region Helpers
        private void SetOperationCompleted()
        {
            m_logger.TraceDebug("SetOperationCompleted[{0}] - Start", File.Id);

            // The final name is the Id in "N" format plus the current extension. For example,
            // clip.asf becomes <exportPath>\<32 hex digits>.asf.
            string extension = Path.GetExtension(File.FileName);
            var finalFilePath = Path.Combine(m_exportPath, File.Id.ToString("N") + extension);
            try
            {
                m_logger.TraceDebug("SetOperationCompleted[{0}] - >>>>> Moving file: Source: [{1}], Destination: [{2}]", File.Id, File.FileName, finalFilePath);                
                // File.Move throws if the target already exists or the source is missing; both
                // cases land in the catch below.
                System.IO.File.Move(File.FileName, finalFilePath);                
                m_logger.TraceDebug("SetOperationCompleted[{0}] - <<<< <Moving file: Source: [{1}], Destination: [{2}]", File.Id, File.FileName, finalFilePath);
                
                // FileName changes only after a successful move, so the error log in the catch
                // still shows the source path.
                File.FileName = finalFilePath;
            }
            catch (Exception ex)
            {
                m_logger.TraceError(ex, "SetOperationCompleted[{0}] - Unable to move file. Source: [{1}], Destination: [{2}]", File.Id, File.FileName, finalFilePath);
                // Returning here keeps ExportCompleted from being raised for a file that was not
                // moved.
                UpdateState(ExportVideoState.Failed, ExportRunningSubState.None, ExportErrorCode.UnknownFailure, 0);
                return;
            }

            FileInfo sizeInfo = new FileInfo(File.FileName);
            long size = sizeInfo.Length;
            // The byte count is divided by 1024 twice in float to give megabytes. For example,
            // 5,242,880 bytes gives 5.0.
            File.FileSize = System.Convert.ToDouble(size / 1024f / 1024f);

            // Completion is published as the Completed substate of Running, carrying the new path
            // and size.
            UpdateState(ExportVideoState.Running, ExportRunningSubState.Completed, ExportErrorCode.None, 0);
            m_logger.TraceDebug("SetOperationCompleted[{0}] - End", File.Id);
            
            // The handler is copied to a local and then invoked on the thread pool, so subscribers
            // run off this callback's thread.
            var handler = ExportCompleted;
            if (handler != null)
            {
                ThreadPool.QueueUserWorkItem(s => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// The single place where the file's state is changed and published; every path in this
        /// class reports through it.
        /// </summary>
        private void UpdateState(ExportVideoState state, ExportRunningSubState subState, ExportErrorCode errorCode, int progress)
        {
            m_logger.TraceDebug("UpdateState[{0}]: State: {1}, SubState: {2}", File.Id, state, subState);

            // Cancelled, Failed and Completed are final: once one is reached, later calls leave
            // the state, substate and error code as they are, but they still post with the new
            // progress.
            if (File.State != ExportVideoState.Cancelled
                && File.State != ExportVideoState.Failed
                && File.State != ExportVideoState.Completed)
            {
                File.State = state;
                File.SubState = subState;
                File.ErrorCode = errorCode;
            }                                                                       

            // CreateDate is stamped for any requested state other than Running or Pending, even
            // when the lock above kept the old state.
            if (state != ExportVideoState.Running && state != ExportVideoState.Pending)
            {
                File.CreateDate = DateTime.UtcNow;
            }

            UpdateExportVideoInfoNotification notification = new UpdateExportVideoInfoNotification(
                                                            File.Id,
                                                            File.State,
                                                            File.SubState,
                                                            progress,
                                                            File.ErrorCode,
                                                            File.CreateDate,
                                                            File.FileName,
                                                            File.FileSize);

            m_logger.TraceDebug("UpdateState[{0}]: >>>>> Post UpdateExportVideoInfoNotification", File.Id);
            // One notification is posted per call, including progress-only updates, on the port
            // given to the constructor.
            m_updateExportVideoInfoNotificationPort.Post(notification);
            m_logger.TraceDebug("UpdateState[{0}]: <<<<< Post UpdateExportVideoInfoNotification", File.Id);
        }
        #endregion
    }
}

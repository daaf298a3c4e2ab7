namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Lantedor.Mobile.Core;
    using Lantedor.Mobile.Core.Android.Mvvm;
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.Mobile.Core.Messaging;
    using Lantedor.Mobile.Core.RestApi;
    using Lantedor.ScMobile.Core;
    using Lantedor.ScMobile.Core.Common;
    using Lantedor.ScMobile.Core.Entities;
    using Lantedor.ScMobile.Core.RestCommands;
    using Lantedor.ScMobile.Core.Tracking;
    using Lantedor.Sollarel.Android.Core.Common;
    using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;
    using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
    using VideoFrameData = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.VideoFrameData;
    using CameraTileStateBase = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateBase;
    using CameraTileStateType = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateType;
    using StateChangedEventArgs = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.StateChangedEventArgs;
    using FrameReceivedEventArgs = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.FrameReceivedEventArgs;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.Graphics;
    using global::Android.OS;
    using global::Android.Support.V4.Content;
    using global::Android.Widget;

    using System.IO;
    using global::Android.Media;

    /// <summary>
    /// Saves the frame a tile shows as a JPEG under the brand's snapshot folder of the external
    /// storage (as the ScMobile tile does), tells the gallery, and shows the result in a toast.
    /// </summary>
    internal static class SnapShotHelper
    {
        /// <summary>
        /// 2 * 1024 * 1024 = 2,097,152 bytes. A save is refused when free space is at or below
        /// this.
        /// </summary>
        private const long MinimumFreeSpaceBeforeSnapshot = 2 * 1024 * 1024;

        /// <summary>
        /// Always ends with a toast: the storage access-denied text, the success text naming the
        /// folder, or the generic failure text. Exceptions other than UnauthorizedAccessException
        /// are logged and shown as a plain failure. viewSize is only checked for null.
        /// </summary>
        public static void SaveSnapshot(Context context, VideoFrameData frameData, DigitalZoomArgs digitalZoomParams, Size viewSize, string entityName)
        {
            var snapshotPath = DependencyResolver.Container.Resolve<IWhiteLabelProvider>().Constants.SnapshotSavePath;
            bool result = false;
            string feedBack = null;
            try
            {
                if (frameData != null && viewSize != null)
                {
                    result = Save(frameData, entityName, snapshotPath);
                }
                else
                {
                    Logger.TraceError("Failed to save a snapshot, no video frame has yet been received");
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Set here so that the block below, which fills feedBack only when it is empty,
                // keeps this more specific text.
                feedBack = context.Resources.GetString(Resource.String.MessageSnapshotStorageAccessDenied);
                Logger.TraceError(ex);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }

            if (string.IsNullOrEmpty(feedBack))
            {
                feedBack = result
                    ? string.Format(context.Resources.GetString(Resource.String.MessageSnapshotSuccess), snapshotPath)
                    : context.Resources.GetString(Resource.String.MessageSnapshotFailure);
            }
            Toast.MakeText(context, feedBack, ToastLength.Long).Show();
        }

        private static bool Save(VideoFrameData frameData, string entityName, string snapshotPath)
        {
            // A null Frame throws here, and SaveSnapshot catches it and shows the failure text.
            byte[] frame = frameData.Frame;
            using (Bitmap snapshot = BitmapFactory.DecodeByteArray(frame, 0, frame.Length))
            {
                // DecodeByteArray gives null for bytes it cannot decode, and then no file is
                // written.
                if (snapshot == null)
                {
                    return false;
                }
                // UtcOffset is in minutes.
                DateTime currentTime = frameData.Timestamp.AddMinutes(frameData.UtcOffset);
                // The brackets hold month_day_year hour_minute_second with underscores, which
                // keeps slashes and colons out of the file name. Two saves of the same entity
                // within one second get the same name, and File.Create below overwrites the first.
                string fileName = string.Format("{0} ({1:MM_dd_yyyy HH_mm_ss}).jpg", entityName, currentTime);
                string externalStorageRootPath = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                using (StatFs stat = new StatFs(externalStorageRootPath))
                {
                    // Both factors are widened to long before multiplying. For example, 1,000,000
                    // blocks of 4,096 bytes are 4,096,000,000 bytes, more than an int can hold.
                    if (Convert.ToInt64(stat.AvailableBlocks) * Convert.ToInt64(stat.BlockSize) <= MinimumFreeSpaceBeforeSnapshot)
                    {
                        Logger.TraceError("Failed to save a snapshot, not enough free space");
                        return false;
                    }
                }
                // snapshotPath is appended as is, so it has to start with a separator to land
                // under the storage root.
                string targetPath = externalStorageRootPath + snapshotPath;
                // Does nothing when the folder already exists.
                Directory.CreateDirectory(targetPath);
                string filePath = System.IO.Path.Combine(targetPath, fileName);
                bool result;
                using (FileStream fileStream = File.Create(filePath))
                {
                    result = snapshot.Compress(Bitmap.CompressFormat.Jpeg, 100, fileStream);
                }
                // Runs after the stream is closed, so the scanner sees the whole file. It also
                // runs when Compress returned false.
                MediaScannerConnection.ScanFile(Application.Context, new[] { filePath }, new[] { "image/jpeg" }, null);
                return result;
            }
        }
    }
}

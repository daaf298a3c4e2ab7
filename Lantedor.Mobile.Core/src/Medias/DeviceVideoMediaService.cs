/*
 * Picks or records one video with MediaPicker on the main thread and turns the resulting file into
 * a DeviceMediaResult. Both public methods pass a deferred getter to GetVideoAsync. GetVideoAsync
 * maps platform exceptions to failure reasons and a null file to Cancelled.
 */
using System;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.Services;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace Lantedor.Mobile.Core.Medias
{
    /// <summary>
    /// <inheritdoc cref="IDeviceVideoMediaService"/>
    /// </summary>
    /// <remarks>
    /// Contains the legacy stuff (VideoQuality, DesiredSize) that we will now control at a higher level. We will need to control it ourselves for other controls.
    /// </remarks>
    internal sealed class DeviceVideoMediaService : IDeviceVideoMediaService
    {
        private readonly IThreadService _threadService;

#pragma warning disable CS0618 // obsolete
        internal const string ObsoleteMessage = "Use IVideoService instead"; // PTZ-3516: Use IVideoService instead
        internal const bool ShouldObsoleteProduceAnError = false;
#pragma warning restore CS0618 // obsolete

        public bool CanTakeVideo => MediaPicker.IsCaptureSupported;

        public DeviceVideoMediaService(IThreadService threadService)
        {
            _threadService = threadService;
        }

        public Task<DeviceMediaResult> SelectVideoAsync()
        {
            // The picker call is wrapped in a lambda so that it starts inside the try block in
            // GetVideoAsync, where exceptions thrown while launching it become failure results.
            return GetVideoAsync(() => _threadService.InvokeOnMainThreadAsync(()=> MediaPicker.PickVideoAsync()));
        }

        public Task<DeviceMediaResult> TakeVideoAsync(DeviceVideoMediaCaptureOptions options)
        {
            return GetVideoAsync(() => _threadService.InvokeOnMainThreadAsync(()=> MediaPicker.CaptureVideoAsync()));
        }

        private async Task<DeviceMediaResult> GetVideoAsync(Func<Task<FileResult?>> videoGetterFunc)
        {
            FileResult? videoFileResult = null;
            try
            {
                // Only this step is guarded; exceptions thrown while reading the file after the
                // try block reach the caller.
                videoFileResult = await videoGetterFunc();
            }
            catch (FeatureNotSupportedException ex)
            {
                // FeatureNotSupportedException maps to CameraUnavailable, and the exception is
                // kept in the result.
                return DeviceMediaResult.CreateFailure(DeviceMediaFailureReason.CameraUnavailable, ex);
            }
            catch (PermissionException ex)
            {
                // PermissionException maps to PermissionDenied. Unlike the photo service, this
                // class requests no permission beforehand.
                return DeviceMediaResult.CreateFailure(DeviceMediaFailureReason.PermissionDenied, ex);
            }
            catch (System.Exception ex)
            {
                // This catch-all comes last so the specific handlers above match first. Any other
                // exception, including cancellation exceptions, becomes Unknown.
                return DeviceMediaResult.CreateFailure(DeviceMediaFailureReason.Unknown, ex);
            }

            // A null file result is reported as Cancelled.
            return videoFileResult is not null
                       ? DeviceMediaResult.CreateSuccess(await videoFileResult.ToDeviceMediaAsync())
                       : DeviceMediaResult.CreateFailure(DeviceMediaFailureReason.Cancelled);
        }
    }
}

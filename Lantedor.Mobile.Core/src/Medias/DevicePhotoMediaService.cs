/*
 * Captures or picks one photo through the platform media APIs and returns it as an in-memory
 * DeviceMedia inside a DeviceMediaResult. Each path first requests a permission through the
 * permissions service. It then runs the picker on the main thread through the thread service and
 * reports a null picker result as Cancelled. MediaFileExtensions reads the chosen file fully into
 * memory.
 */
using System;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.Permissions;
using Lantedor.Mobile.Core.Services;

using Microsoft.Maui.Media;

using NativeMedia;
using PermissionStatus = Lantedor.Mobile.Core.Permissions.PermissionStatus;

namespace Lantedor.Mobile.Core.Medias
{
#pragma warning disable CS0618 // obsolete
    /// <summary>
    /// <inheritdoc cref="IDevicePhotoMediaService"/>
    /// </summary>
    /// <remarks>
    /// Contains the legacy stuff (PhotoSize, SaveToAlbum, CompressionQuality, MaxWidth, MaxHeight, RotateImage) that we will now control at a higher level. We will need to control it ourselves for other controls.
    /// </remarks>
    internal sealed class DevicePhotoMediaService : IDevicePhotoMediaService
    {
        internal const string ObsoleteMessage = "Use IPictureService instead";
        internal const bool ShouldObsoleteProduceAnError = false; // PTZ-3516: Use IPictureService instead
        private readonly IPermissionsService _permissionsService;

        private readonly IThreadService _threadService;

        public bool CanTakePhoto => MediaPicker.IsCaptureSupported;

        public DevicePhotoMediaService(IPermissionsService permissionsService, IThreadService threadService)
        {
            this._permissionsService = permissionsService;
            _threadService = threadService;
        }

        public async Task<DeviceMediaResult> TakePhotoAsync(DevicePhotoMediaCaptureOptions options)
        {
            // Checked before the camera permission is requested, so a device without capture
            // support fails with CameraUnavailable and shows no prompt.
            if (!this.CanTakePhoto)
            {
                return DeviceMediaResult.CreateFailure(DeviceMediaFailureReason.CameraUnavailable);
            }

            // Any status other than Granted is reported as PermissionDenied.
            if (await _permissionsService.GetPermission(Permission.Camera).RequestAsync() != PermissionStatus.Granted)
            {
                return DeviceMediaResult.CreateFailure(DeviceMediaFailureReason.PermissionDenied);
            }

            // Capture uses MediaGallery from NativeMedia, while selection uses MediaPicker; both
            // are dispatched to the main thread.
            var photo = await _threadService.InvokeOnMainThreadAsync(()=> MediaGallery.CapturePhotoAsync());
            // A null photo becomes Cancelled. Exceptions from the picker or from reading the
            // stream are not caught here and reach the caller.
            return photo is not null
                       ? DeviceMediaResult.CreateSuccess(await photo.ToDeviceMediaAsync())
                       : DeviceMediaResult.CreateFailure(DeviceMediaFailureReason.Cancelled);
        }

        public async Task<DeviceMediaResult> SelectPhotoAsync(DevicePhotoMediaSelectionOptions options)
        {
            // Selection requests StorageRead rather than Camera and does not check capture
            // support.
            if (await _permissionsService.GetPermission(Permission.StorageRead).RequestAsync() != PermissionStatus.Granted)
            {
                return DeviceMediaResult.CreateFailure(DeviceMediaFailureReason.PermissionDenied);
            }

            var photo = await _threadService.InvokeOnMainThreadAsync(()=> MediaPicker.PickPhotoAsync());
            return photo is not null
                       ? DeviceMediaResult.CreateSuccess(await photo.ToDeviceMediaAsync())
                       : DeviceMediaResult.CreateFailure(DeviceMediaFailureReason.Cancelled);
        }
    }

    internal static class MediaFileExtensions
    {
        /// <summary>
        /// Copies the whole stream into a byte array and puts a dot before the extension, so "jpg"
        /// becomes ".jpg". The stream is disposed asynchronously when the method returns.
        /// </summary>
        public static async Task<DeviceMedia> ToDeviceMediaAsync(this IMediaFile mediaFile)
        {
            await using var stream = await mediaFile.OpenReadAsync();

            return new DeviceMedia()
                   {
                       Data = stream.ToByteArray(),
                       Extension = $".{mediaFile.Extension}",
                   };
        }
    }
#pragma warning restore CS0618 // obsolete
}

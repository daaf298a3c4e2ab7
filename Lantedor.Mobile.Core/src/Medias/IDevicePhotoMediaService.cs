/*
 * Obsolete contract, replaced by IPictureService, for capturing a photo or picking one. Each
 * operation takes its own options type and returns a DeviceMediaResult.
 */
using Lantedor.Mobile.Core.Attributes;
using Lantedor.Mobile.Core.Commands;
using Lantedor.Mobile.Core.Helpers;
using Lantedor.Resources;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using NativeMedia;
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Medias
{
    [Obsolete("Use IPictureService instead", false)]
    public interface IDevicePhotoMediaService
    {
        /// <summary>
        /// Tells whether photo capture can be attempted on this device.
        /// </summary>
        bool CanTakePhoto { get; }
        Task<DeviceMediaResult> TakePhotoAsync(DevicePhotoMediaCaptureOptions options);
        Task<DeviceMediaResult> SelectPhotoAsync(DevicePhotoMediaSelectionOptions options);
    }
}

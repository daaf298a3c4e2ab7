/*
 * Wraps another photo service so that each successful capture or selection is rescaled and
 * recompressed by the image processing service, using the PhotoSize and CompressionQuality from
 * the options. Failed results from the wrapped service are returned unchanged, and CanTakePhoto is
 * forwarded as is.
 */
using System;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Services;

using Microsoft.Maui.Platform;

namespace Lantedor.Mobile.Core.Medias
{
    internal sealed class DevicePhotoMediaResizer : IDevicePhotoMediaService
    {
        private readonly IDevicePhotoMediaService _devicePhotoMediaService;
        private readonly IImageProcessingService _imageProcessingService;

        public bool CanTakePhoto => _devicePhotoMediaService.CanTakePhoto;

        public DevicePhotoMediaResizer(IDevicePhotoMediaService devicePhotoMediaService, IImageProcessingService imageProcessingService)
        {
            _devicePhotoMediaService = devicePhotoMediaService;
            _imageProcessingService = imageProcessingService;
        }

        public async Task<DeviceMediaResult> TakePhotoAsync(DevicePhotoMediaCaptureOptions options)
        {
            var photoResult = await _devicePhotoMediaService.TakePhotoAsync(options);
            return Resize(photoResult, options);
        }

        public async Task<DeviceMediaResult> SelectPhotoAsync(DevicePhotoMediaSelectionOptions options)
        {
            var photoResult = await _devicePhotoMediaService.SelectPhotoAsync(options);
            return Resize(photoResult, options);
        }

        /// <summary>
        /// Both public methods call this after awaiting the wrapped service. The parameter uses the
        /// shared base options type so that both capture and selection options fit.
        /// </summary>
        private DeviceMediaResult Resize(DeviceMediaResult photoResult, DevicePhotoMediaFileOptions options)
        {
            if (photoResult is not null && !photoResult.IsSuccessful)
            {
                return photoResult;
            }

            // Maps the size to a scale factor: Medium gives 0.50 and Full gives 1, and the image
            // is still recompressed with CompressionQuality at Full. Any other value throws
            // ArgumentOutOfRangeException after the photo has already been obtained.
            var scalar = options.PhotoSize switch
                {
                    PhotoSize.Small => 0.25F,
                    PhotoSize.Medium => 0.50F,
                    PhotoSize.Large => 0.75F,
                    PhotoSize.Full => 1F,
                    _ => throw new ArgumentOutOfRangeException(),
                };

            // The with expression copies the result record, keeping its success flag, failure
            // reason and exception. It replaces only Value, with the rescaled bytes and the
            // original extension.
            return photoResult with { Value = new DeviceMedia()
                        {
                            Data = _imageProcessingService.Scale(photoResult.Value.Data, scalar, compressionQuality: options.CompressionQuality),
                            Extension = photoResult.Value.Extension
                        } };
        }
    }
}

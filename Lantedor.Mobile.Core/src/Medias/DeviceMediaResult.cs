/*
 * Wraps a captured or selected media item together with an optional failure reason and the
 * exception that caused the failure, building on the generic Result record.
 */
using System;

using Lantedor.Mobile.Core.Data;

namespace Lantedor.Mobile.Core.Medias
{
    public sealed record DeviceMediaResult : Result<DeviceMedia>
    {
        /// <summary>
        /// Failures share this empty instance, with no bytes and an empty extension, so a failed
        /// result never carries a null Value.
        /// </summary>
        private static readonly DeviceMedia FailedDeviceMedia = new DeviceMedia();

        /// <summary>
        /// Success depends only on the reason being null, so CreateSuccess never passes a reason
        /// and CreateFailure always does.
        /// </summary>
        private DeviceMediaResult(DeviceMedia deviceMedia,
                                  DeviceMediaFailureReason? deviceMediaFailureReason = null,
                                  Exception? exceptionThrown = null) : base(deviceMediaFailureReason == null, deviceMedia)
        {
            ExceptionThrown = exceptionThrown;
            DeviceMediaFailureReason = deviceMediaFailureReason;
        }

        public DeviceMediaFailureReason? DeviceMediaFailureReason { get; }

        public Exception? ExceptionThrown { get; }

        public static DeviceMediaResult CreateSuccess(DeviceMedia deviceMedia)
            => new DeviceMediaResult(deviceMedia);

        public static DeviceMediaResult CreateFailure(DeviceMediaFailureReason deviceMediaFailureReason, Exception? exceptionThrown = null)
            => new DeviceMediaResult(FailedDeviceMedia, deviceMediaFailureReason, exceptionThrown);
    }
}

/*
 * A message that asks for a switch to live mode. It carries the original camera, the latest
 * camera, the connection id tied to the latest camera, and a flag saying whether to keep the
 * latest camera. Every value is fixed at construction.
 */
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;
using System;

namespace Lantedor.Sollarel.Android.Core
{
    public class SwitchToLiveEvent : InternalMessage, IPlayerModeSwitchEvent
    {
        public bool KeepLatestCamera { get; private set; }

        public Camera LatestCamera { get; private set; }

        public Camera OriginalCamera { get; private set; }

        public Guid LatestCameraConnectionId { get; private set; }

        /// <summary>
        /// keepLatestCamera is optional, so callers that leave it out get KeepLatestCamera set to
        /// false.
        /// </summary>
        public SwitchToLiveEvent(object sender, Camera originalCamera, Camera latestCamera, Guid latestCameraConnectionId, bool keepLatestCamera = false)
            : base(sender)
        {            
            OriginalCamera = originalCamera;
            LatestCamera = latestCamera;
            KeepLatestCamera = keepLatestCamera;
            LatestCameraConnectionId = latestCameraConnectionId;
        }
    }
}

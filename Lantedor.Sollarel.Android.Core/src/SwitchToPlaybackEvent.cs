/*
 * An internal message from a sender that asks for a switch to playback, carrying the camera, its
 * connection id and a UTC timestamp; the values are set only by its constructors.
 */
namespace Lantedor.Sollarel.Android.Core
{
  using System;
  using Lantedor.Mobile.Core.Messaging;
  using Lantedor.ScMobile.Core.Entities;

  public class SwitchToPlaybackEvent : InternalMessage, IPlayerModeSwitchEvent
  {
    public SwitchToPlaybackEvent(object sender, Camera camera, Guid cameraConnectionId, DateTime utcPlaybackTimestamp)
      : base(sender)
    {
      PlaybackCamera = camera;
      CameraConnectionId = cameraConnectionId;
      UtcPlaybackTimestamp = utcPlaybackTimestamp;
    }

    public SwitchToPlaybackEvent(object sender, Camera camera, Guid cameraConnectionId, DateTime utcPlaybackTimestamp, bool liveTileOverview)
      : this(sender, camera, cameraConnectionId, utcPlaybackTimestamp)
    {
      LiveTileOverview = liveTileOverview;
    }

    public Guid CameraConnectionId { get; private set; }
    /// <summary>
    /// Stays null when the four-argument constructor is used, so null means "not given", unlike an
    /// explicit true or false.
    /// </summary>
    public bool? LiveTileOverview { get; private set; }
    public Camera PlaybackCamera { get; private set; }
    public DateTime UtcPlaybackTimestamp { get; private set; }
  }
}

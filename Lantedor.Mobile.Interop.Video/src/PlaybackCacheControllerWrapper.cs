/*
 * Wraps an SDK playback cache controller built from the engine, so callers set the cache root
 * through the IPlaybackCacheController interface and release the inner controller through Dispose.
 * The root location is kept in a field and pushed to the inner controller on every set.
 */
using System;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Sdk;
using Lantedor.Mobile.Interop.Export;
using Lantedor.Mobile.Interop.Interfaces;
using Lantedor.Sdk.Media.Mobile;
using Lantedor.Sdk.Media.Mobile.PlaybackCache;
using Lantedor.Sdk.Media.Mobile.Timeline;
using Lantedor.Sdk.Workflows.AlarmMonitoring;
using Lantedor.Sdk.Workflows.CameraMosaic;
using Lantedor.Sdk.Workflows.CameraViewer;
using Lantedor.Sdk.Workflows.PTZ;
using Lantedor.Sdk.Media.VideoRenderer;

namespace Lantedor.Mobile.Interop.Video
{
	internal class PlaybackCacheControllerWrapper : IPlaybackCacheController, System.IDisposable
	{
		/// <summary>
		/// Holds the last value assigned through the property; the getter returns this copy instead
		/// of reading it back from the inner controller.
		/// </summary>
		private string m_cacheRootLocation;
		private bool m_disposed;
		private Lantedor.Sdk.Media.PlaybackCacheController m_playbackCacheController;

		public string CacheRootLocation
		{
			get
			{
				return this.m_cacheRootLocation;
			}
			set
			{
				this.m_cacheRootLocation = value;
				this.m_playbackCacheController.CacheRootLocation = this.m_cacheRootLocation;
			}
		}

		public PlaybackCacheControllerWrapper(IEngine engine)
		{
			this.m_playbackCacheController = new Lantedor.Sdk.Media.PlaybackCacheController(engine);
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// The flag makes every Dispose call after the first do nothing, and nulling the field
			// drops the reference to the controller that was just disposed.
			if (!this.m_disposed)
			{
				if (disposing && this.m_playbackCacheController != null)
				{
					this.m_playbackCacheController.Dispose();
					this.m_playbackCacheController = null;
				}
				this.m_disposed = true;
			}
		}
	}
}

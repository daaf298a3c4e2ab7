using System;
using System.Threading;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Throttler that forwards every frame at once on the posting thread, with no queue.
	/// </summary>
	internal class AllowAllThrottler : IVideoFrameThrottler
	{
		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="AllowAllThrottler" /> is closed.
		/// </summary>
		/// <value>
		///     <c>true</c> if closed; otherwise, <c>false</c>.
		/// </value>
		public bool IsClosed { get; set; }

		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="AllowAllThrottler" /> is ready for frame.
		/// </summary>
		/// <value>
		///     <c>true</c> if this instance is ready for frame; otherwise, <c>false</c>.
		/// </value>
		public bool IsReadyForFrame
		{
			get { return true; }
		}


		/// <summary>
		///     Occurs when [is closed].
		/// </summary>
		public event EventHandler Closed;


		/// <summary>
		///     Occurs when [new frame has been queued].
		/// </summary>
		public event EventHandler<VideoFrameReadyEventArgs> VideoFrameReady;

		/// <summary>
		///     Closes this <see cref="AllowAllThrottler" />.
		/// </summary>
		public void Close()
		{
			// Closed is raised on the thread pool; only later Post calls are refused.
			IsClosed = true;
			ThreadPool.QueueUserWorkItem(state =>
			{
				if (Closed != null)
				{
					Closed(this, EventArgs.Empty);
				}
			});
		}

		public bool Post(VideoFrameContent videoFrameContent)
		{
			if (IsClosed)
			{
				return false;
			}

			if (VideoFrameReady != null)
			{
				VideoFrameReady(this, new VideoFrameReadyEventArgs(videoFrameContent));
			}
			return true;
		}

		public void ReadyForMoreData()
		{
			// this does nothing...
		}
	}
}

using System;
using System.Collections.Generic;
using System.Threading;
using Lantedor.Concurrency;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Queues H.264 frames and forwards them one at a time from a loop started in the constructor.
	/// </summary>
	class H264FramesThrottler : IVideoFrameThrottler
	{
		private readonly FrameQueue<EncodedVideoFrameContent> m_h264Frames = new FrameQueue<EncodedVideoFrameContent>();

		public H264FramesThrottler()
		{
			// The loop starts at construction and keeps going until Close sets IsClosed.
			Callflow.BeginExecute(HandleFrame(), _ => { });
		}

		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="H264FramesThrottler" /> is closed.
		/// </summary>
		/// <value>
		///     <c>true</c> if closed; otherwise, <c>false</c>.
		/// </value>
		public bool IsClosed { get; set; }

		/// <summary>
		///     Gets a value indicating whether this <see cref="H264FramesThrottler" /> is ready for frame.
		/// </summary>
		/// <value>
		///     <c>true</c> if this instance is ready for frame; otherwise, <c>false</c>.
		/// </value>
		public bool IsReadyForFrame => true;
		
		/// <summary>
		///     Occurs when [is closed].
		/// </summary>
		public event EventHandler Closed;


		/// <summary>
		///     Occurs when [new frame has been queued].
		/// </summary>
		public event EventHandler<VideoFrameReadyEventArgs> VideoFrameReady;

		/// <summary>
		///     Closes this <see cref="H264FramesThrottler" />.
		/// </summary>
		public void Close()
		{
			// Clear releases the waiting loop with a null value, so it can see IsClosed and stop.
			IsClosed = true;
			m_h264Frames.Clear();
			// Closed is raised on the thread pool, so handlers run after Close has returned.
			ThreadPool.QueueUserWorkItem(state =>
			{
				if (Closed != null)
				{
					Closed(this, EventArgs.Empty);
				}
			});
		}

		/// <summary>
		/// Returns false after Close. Frames must be EncodedVideoFrameContent or the cast throws.
		/// </summary>
		public bool Post(VideoFrameContent videoFrameContent)
		{
			if (IsClosed)
			{
				return false;
			}

			var encodedVideoFrame = (EncodedVideoFrameContent)videoFrameContent;

			// A new key frame drops all frames still queued, so a slow viewer jumps ahead to the
			// newest picture.
			if (encodedVideoFrame.IsKeyFrame && (m_h264Frames.Count > 0))
			{
				System.Diagnostics.Trace.WriteLine("Current count: " + m_h264Frames.Count);
				m_h264Frames.Clear();
			}

			m_h264Frames.Enqueue(encodedVideoFrame);
			return true;
		}

		
		#region Ready
		public void ReadyForMoreData()
		{
			// everything is read here, no need to "accept more" anything,
			// since this is the throttler
		}
		#endregion Ready

		IEnumerator<IContinuation> HandleFrame()
		{
			while (!IsClosed)
			{
				var h264Frame = m_h264Frames.Dequeue();
				if (h264Frame == null)
					continue;

				// The callback has already run when an item was queued, so the loop only yields
				// when it must wait.
				if (!h264Frame.CallbackCalled)
				{
					yield return h264Frame;
				}

				// Null values come from Clear and are skipped.
				if (h264Frame.Value != null && VideoFrameReady != null)
				{
					try
					{
						VideoFrameReady(this, new VideoFrameReadyEventArgs(h264Frame.Value));
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("VideoFrameReady handler failed: " + ex);
						Close();
					}
				}
			}
		}
	}
}

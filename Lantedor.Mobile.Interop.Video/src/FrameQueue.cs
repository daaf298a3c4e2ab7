/*
 * A queue that connects frame producers with a consumer. An item with no consumer waiting is
 * stored. A consumer that calls Dequeue on an empty queue gets back a continuation that a later
 * Enqueue or Clear fills and completes on a thread-pool thread.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lantedor.Mobile.Interop.Video
{
	[SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
	public class FrameQueue<T>
	{
		/// <summary>
		/// Holds items that no consumer has asked for yet. It is also the single lock object for
		/// both queues, so at most one of the two queues is non-empty at any time.
		/// </summary>
		private readonly Queue<T> m_queue = new Queue<T>();
		private readonly Queue<FrameQueueItemContinuation<T>> m_waitingContinuations = 
			new Queue<FrameQueueItemContinuation<T>>();

		public int Count
		{
			get
			{
				lock (m_queue)
				{
					return m_queue.Count;
				}
			}
		}


		protected virtual void OnItemDequeued(T item)
		{
		}

		protected virtual void OnItemEnqueued(T item)
		{
		}

		protected virtual void OnQueueCleared()
		{
		}

		public void Clear()
		{
			lock (m_queue)
			{
				m_queue.Clear();
				OnQueueCleared();
				while (m_waitingContinuations.Count != 0)
				{
					var currentContinuation = m_waitingContinuations.Dequeue();
					// Waiters are completed with default(T) instead of an item, so a consumer of a
					// reference type sees null after a Clear.
					currentContinuation.Value = default(T);

					System.Threading.ThreadPool.QueueUserWorkItem(_ =>
					{
						try
						{
							currentContinuation.Callback();
						}
						catch (System.Exception ex)
						{
							UnhandledException.OnUnhandledException(ex);
						}
					});
				}
			}
		}

		public FrameQueueItemContinuation<T> Dequeue()
		{
			FrameQueueItemContinuation<T> continuation;
			lock (m_queue)
			{
				continuation = new FrameQueueItemContinuation<T>();
				if (m_queue.Count > 0)
				{
					continuation.Value = m_queue.Dequeue();
					OnItemDequeued(continuation.Value);
					// When an item is ready, the callback runs on the caller's thread while the
					// lock is still held, so the returned continuation is already completed.
					continuation.Callback();
				}
				else
				{
					m_waitingContinuations.Enqueue(continuation);
				}
			}

			return continuation;
		}

		public void Enqueue(T item)
		{
			lock (m_queue)
			{
				if (m_waitingContinuations.Count != 0)
				{
					var continuation = m_waitingContinuations.Dequeue();
					continuation.Value = item;

					System.Threading.ThreadPool.QueueUserWorkItem(_ =>
					{
						try
						{
							continuation.Callback();
						}
						catch (System.Exception ex)
						{
							UnhandledException.OnUnhandledException(ex);
						}
					});
				}
				else
				{
					m_queue.Enqueue(item);
					OnItemEnqueued(item);
				}
			}
		}
	}
}

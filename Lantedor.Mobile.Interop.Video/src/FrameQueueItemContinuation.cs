/*
 * A continuation that also carries the item a FrameQueue delivers to the consumer waiting on it.
 */
using Lantedor.Concurrency;

namespace Lantedor.Mobile.Interop.Video
{
	public class FrameQueueItemContinuation<T> : Continuation
	{
		public T Value { get; internal set; }
	}
}

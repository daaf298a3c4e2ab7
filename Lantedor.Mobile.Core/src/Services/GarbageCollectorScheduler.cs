/*
 * Forces a garbage collection, waits for finalizers, then returns a delay of the requested length.
 */
namespace Lantedor.Mobile.Core.Services;

internal sealed class GarbageCollectorScheduler : IGarbageCollectorScheduler
{
    public Task ExecuteCollection(int delayInMs)
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();

        return Task.Delay(delayInMs);
    }
}

/*
 * Detects leaked objects by holding them only through weak references and repeatedly forcing
 * garbage collection. MonitorAsync runs up to ten rounds, each a collection followed by a 200 ms
 * delay from the scheduler, and after each round drops the targets whose reference is no longer
 * alive, logging them as released. Targets still alive after the last round are logged as leaking.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Lantedor.Mobile.Core.Services;

public class MemoryTarget
{
    /// <summary>
    /// Name defaults to the runtime type name, and the object is kept only weakly so this holder
    /// does not keep it alive.
    /// </summary>
    public MemoryTarget(object reference, string? name = null)
    {
        Name = name ?? reference.GetType().Name;
        Reference = new WeakReference(reference);
    }

    public string Name { get; }
    public WeakReference Reference { get; }
}

internal sealed class MemoryLeakMonitor : IMemoryLeakMonitor
{
    private const int MaxCollections = 10;
    private const int DelayInMsBetweenCollections = 200;

    private readonly ILogger _logger;
    private readonly IGarbageCollectorScheduler _garbageCollectorScheduler;

    public MemoryLeakMonitor(ILogger<MemoryLeakMonitor> logger, IGarbageCollectorScheduler garbageCollectorScheduler)
    {
        _logger = logger;
        _garbageCollectorScheduler = garbageCollectorScheduler;
    }

    public async Task MonitorAsync(IEnumerable<MemoryTarget> targets)
    {
        var currentCollection = 0;
        var collectionItems = targets.ToList();

        // The pre-increment limits the loop to rounds 1 through 10 and it stops early once every
        // target is released.
        while (++currentCollection <= MaxCollections && collectionItems.Count > 0)
        {
            // Executing garbage collection
            await _garbageCollectorScheduler.ExecuteCollection(DelayInMsBetweenCollections);

            // Verifying items references
            foreach (var item in collectionItems.ToArray())
            {
                if (!item.Reference.IsAlive)
                {
                    // Items are removed from the list while the loop walks an array copy, so
                    // enumeration is not invalidated.
                    collectionItems.Remove(item);

                    ItemCollected(item);
                }
            }
        }

        foreach (var item in collectionItems)
        {
            ItemLeaked(item);
        }
    }

    private void ItemCollected(MemoryTarget item)
    {
        _logger.LogInformation("✅\uFE0E {ItemName} was released", item.Name);
    }

    private void ItemLeaked(MemoryTarget item)
    {
        _logger.LogWarning("❌ {ItemName} is leaking❗", item.Name);
    }
}

/*
 * Serves reads and writes during the last migration phase, when the new location holds the data
 * and leftover original copies are removed. A read queries both locations in parallel and reports
 * to analytics whether the original copy was already gone. If it was not gone, the read deletes
 * it, then returns only the new copy. A write goes only to the new location.
 */
using Lantedor.Mobile.Core.Services.Analytics;

namespace Lantedor.Mobile.Core.Services.DataMigration;

internal sealed class DataMigratorWhenMigrationInFinalCleanUp<TKeyType, TDatumType>(
    Func<TKeyType, Task<TDatumType?>> originalDatumRetriever,
    Func<TKeyType, Task<TDatumType?>> newDatumRetriever,
    Func<TKeyType, Task> originalDatumRemover,
    Func<TKeyType, TDatumType, Task> newDatumSetter,
    IAnalyticsService analyticsService)
    : IDataMigrator<TKeyType, TDatumType>
{
    internal const string DatumRemovedAfterMigrationAnalytic = "Data migration: Data removed after migration";
    internal const string DatumNotYetRemovedAfterMigrationAnalytic = "Data migration: Data not yet removed after " +
                                                                     "migration";

    public async Task<TDatumType?> GetAndMigrateAsync(TKeyType key)
    {
        var originalStoredDatumRetrievalTask = originalDatumRetriever(key);
        var newDatumRetrievalTask = newDatumRetriever(key);

        // Both reads start before the await, so they run at the same time, and reading Result
        // below cannot block.
        await Task.WhenAll(originalStoredDatumRetrievalTask, newDatumRetrievalTask);

        var originalStoredDatum = originalStoredDatumRetrievalTask.Result;
        var newStoredDatum = newDatumRetrievalTask.Result;

        // A key stored in neither location is returned as default and records no analytics.
        if (originalStoredDatum == null && newStoredDatum == null)
        {
            return default;
        }

        // Example: new present and original absent gives true. Both present, or only the original
        // present, gives false, and the original is then removed.
        bool isOriginalDatumRemoved = newStoredDatum != null && originalStoredDatum == null;
        analyticsService.TrackEvent(isOriginalDatumRemoved
            ? DatumRemovedAfterMigrationAnalytic
            : DatumNotYetRemovedAfterMigrationAnalytic);

        if (!isOriginalDatumRemoved)
        {
            await originalDatumRemover.Invoke(key);
        }

        // Returns only the new copy, so a key found only in the original location comes back as
        // null after its original copy is deleted.
        return newStoredDatum;
    }

    public Task SetMigratableDataAsync(TKeyType key, TDatumType data)
    {
        return newDatumSetter.Invoke(key, data);
    }
}

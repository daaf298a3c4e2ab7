/*
 * Serves reads and writes while data moves from the original location to the new one, keeping both
 * in step. A read fetches both copies in parallel. Whenever the original still exists, the read
 * copies it to the new location and returns a fresh read of the new copy; otherwise it returns the
 * new copy as is. A write always goes to the new location, and also to the original location when
 * that already holds data.
 */
using CommunityToolkit.Diagnostics;
using Lantedor.Mobile.Core.Services.Analytics;

namespace Lantedor.Mobile.Core.Services.DataMigration;

internal sealed class DataMigratorWhenMigrationInProgress<TKeyType, TDatumType>(
    Func<TKeyType, Task<TDatumType?>> originalDatumRetriever,
    Func<TKeyType, Task<TDatumType?>> newDatumRetriever,
    Func<TKeyType, TDatumType, Task> originalDatumSetter,
    Func<TKeyType, TDatumType, Task> newDatumSetter,
    IAnalyticsService analyticsService)
    : IDataMigrator<TKeyType, TDatumType>
{
    internal const string DatumNotYetMigratedAnalytic = "Data migration: Data not yet migrated";
    internal const string DatumMigratedAnalytic = "Data migration: Data migrated";

    public async Task<TDatumType?> GetAndMigrateAsync(TKeyType key)
    {
        var originalStoredDatumRetrievalTask = originalDatumRetriever(key);
        var newDatumRetrievalTask = newDatumRetriever(key);

        // Both reads run at the same time, so Result is already complete when read below.
        await Task.WhenAll(originalStoredDatumRetrievalTask, newDatumRetrievalTask);

        var originalStoredDatum = originalStoredDatumRetrievalTask.Result;
        var newStoredDatum = newDatumRetrievalTask.Result;

        if (originalStoredDatum == null && newStoredDatum == null)
        {
            return default;
        }

        // Tracked before the copy below runs, so this event counts keys that were found only in
        // the original location.
        if (newStoredDatum == null)
        {
            analyticsService.TrackEvent(DatumNotYetMigratedAnalytic);
        }

        // The original copy wins even when a new copy exists. A read with both present therefore
        // overwrites the new copy with the original one.
        bool shouldDatumBeMigrated = originalStoredDatum != null;
        return shouldDatumBeMigrated
            ? await MigrateAndGetNewDataFromNewLocation(key, originalStoredDatum!)
            : newStoredDatum;
    }

    public async Task SetMigratableDataAsync(TKeyType key, TDatumType data)
    {
        var getOriginalDatumTask = originalDatumRetriever(key);
        var setNewDatumTask = newDatumSetter(key, data);
        // The read of the original and the write to the new location run at the same time, so the
        // check below sees the original as it was before this write.
        await Task.WhenAll(getOriginalDatumTask, setNewDatumTask);

        var originalStoredDatum = getOriginalDatumTask.Result;
        // The original is only overwritten when it already holds data, so keys never stored there
        // are not created in it.
        if (originalStoredDatum != null)
        {
            await originalDatumSetter(key, data);
        }
    }

    private async Task<TDatumType> MigrateAndGetNewDataFromNewLocation(TKeyType key, TDatumType originalStoredDatum)
    {
        await newDatumSetter(key, originalStoredDatum);

        var newStoredDatum = await newDatumRetriever(key);
        // Reading the new copy back confirms that the write landed. A null result throws from
        // Guard instead of being returned.
        Guard.IsNotNull(newStoredDatum);

        analyticsService.TrackEvent(DatumMigratedAnalytic);

        return newStoredDatum;
    }
}

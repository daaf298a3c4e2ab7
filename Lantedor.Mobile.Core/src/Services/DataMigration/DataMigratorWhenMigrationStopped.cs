/*
 * Sends reads and writes straight to the original location, and never touches the new location or
 * analytics.
 */
namespace Lantedor.Mobile.Core.Services.DataMigration;

internal sealed class DataMigratorWhenMigrationStopped<TKeyType, TDatumType>(
    Func<TKeyType, Task<TDatumType?>> originalDatumRetriever,
    Func<TKeyType, TDatumType, Task> originalDatumSetter) : IDataMigrator<TKeyType, TDatumType>
{
    public Task<TDatumType?> GetAndMigrateAsync(TKeyType key)
    {
        return originalDatumRetriever(key);
    }

    public Task SetMigratableDataAsync(TKeyType key, TDatumType data)
    {
        return originalDatumSetter(key, data);
    }
}

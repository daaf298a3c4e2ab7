/*
 * Wraps another data migrator and logs its failures and null results, without changing what it
 * returns or throws.
 */
using Microsoft.Extensions.Logging;
namespace Lantedor.Mobile.Core.Services.DataMigration;

internal sealed class DataMigratorLogger<TKeyType, TDatumType>(
    IDataMigrator<TKeyType, TDatumType> dataMigrator,
    ILogger logger) : IDataMigrator<TKeyType, TDatumType>
{
    public async Task SetMigratableDataAsync(TKeyType key, TDatumType data)
    {
        try
        {
            await dataMigrator.SetMigratableDataAsync(key, data);
        }
        catch (Exception exc)
        {
            logger.LogError(
                exc,
                "Exception caught while trying to set data of type {DataType} " +
                "to new location with key {DatumKey}",
                typeof(TDatumType).Name,
                key.ToString());

            // A bare throw rethrows the original exception with its stack trace after logging, so
            // callers see the same failure as without the wrapper.
            throw;
        }
    }

    public async Task<TDatumType> GetAndMigrateAsync(TKeyType key)
    {
        // Declared outside the try so that the value is still in scope for the null check after
        // the call succeeds.
        var returnedDatum = default(TDatumType);

        try
        {
            returnedDatum = await dataMigrator.GetAndMigrateAsync(key);
        }
        catch (Exception exc)
        {
            logger.LogError(
                exc,
                "Exception caught while trying to migrate data of type {DataType} with key {DatumKey}",
                typeof(TDatumType).Name,
                key.ToString());

            throw;
        }

        // A null result is not treated as an error here. It is logged as a warning and still
        // returned to the caller.
        if (returnedDatum == null)
        {
            logger.LogWarning(
                "Returning null datum while trying to access data of type {DataType} with key {DatumKey}",
                typeof(TDatumType).Name,
                key.ToString());
        }

        return returnedDatum;
    }
}

/*
 * Builds the migrator for one key and datum type, and picks its behaviour from the migration
 * status set before Build is called. The five storage delegates given at construction go to
 * whichever state-specific migrator fits that status. Every result is wrapped in a logging
 * decorator, whose logger is named after the inner migrator's type.
 */
using Microsoft.Extensions.Logging;
using Lantedor.Mobile.Core.Services.Analytics;

namespace Lantedor.Mobile.Core.Services.DataMigration;

internal sealed class DataMigratorBuilder<TKeyType, TDatumType>(
    Func<TKeyType, Task<TDatumType?>> originalDatumRetriever,
    Func<TKeyType, Task<TDatumType?>> newDatumRetriever,
    Func<TKeyType, Task> originalDatumRemover,
    Func<TKeyType, TDatumType, Task> originalDatumSetter,
    Func<TKeyType, TDatumType, Task> newDatumSetter,
    ILoggerFactory loggerFactory,
    IAnalyticsService analyticsService) : IDataMigratorBuilder<TKeyType, TDatumType>
{
    /// <summary>
    /// Holds the enum's default value until WithMigrationStatus sets it. Build reads it on every
    /// call, so one builder can produce migrators for different statuses over time.
    /// </summary>
    private MigrationStatus _migrationStatus;

    public IDataMigrator<TKeyType, TDatumType> Build()
    {
        IDataMigrator<TKeyType, TDatumType> dataMigrator;
        ILogger logger;

        switch (_migrationStatus)
        {
            case MigrationStatus.MigrationStopped:
                dataMigrator = new
                    DataMigratorWhenMigrationStopped<TKeyType, TDatumType>(originalDatumRetriever,
                        originalDatumSetter);
                logger = loggerFactory.CreateLogger<DataMigratorWhenMigrationStopped<TKeyType, TDatumType>>();
                break;
            case MigrationStatus.MigrationInProgress:
                dataMigrator = new DataMigratorWhenMigrationInProgress<TKeyType, TDatumType>(
                    originalDatumRetriever,
                    newDatumRetriever,
                    originalDatumSetter,
                    newDatumSetter, analyticsService);
                logger = loggerFactory.CreateLogger<DataMigratorWhenMigrationInProgress<TKeyType, TDatumType>>();
                break;
            // Any status other than stopped or in progress, including values the switch does not
            // list, gets the final clean-up migrator.
            default:
                dataMigrator = new DataMigratorWhenMigrationInFinalCleanUp<TKeyType, TDatumType>(
                    originalDatumRetriever,
                    newDatumRetriever,
                    originalDatumRemover,
                    newDatumSetter, analyticsService);
                logger = loggerFactory.CreateLogger<DataMigratorWhenMigrationInFinalCleanUp<TKeyType, TDatumType>>();
                break;
        }

        // The logger was created above for the inner type, so log entries show which migration
        // phase failed.
        dataMigrator = new DataMigratorLogger<TKeyType, TDatumType>(dataMigrator, logger);
        return dataMigrator;
    }

    /// <summary>
    /// Returns the same builder so the call can be chained straight into Build.
    /// </summary>
    public IDataMigratorBuilder<TKeyType, TDatumType> WithMigrationStatus(MigrationStatus migrationStatus)
    {
        _migrationStatus = migrationStatus;
        return this;
    }
}

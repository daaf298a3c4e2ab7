/*
 * Creates data migrator builders for any key and datum type. It binds the caller's five storage
 * delegates to the logger factory and analytics service that this factory receives once.
 */
using Microsoft.Extensions.Logging;
using Lantedor.Mobile.Core.Services.Analytics;

namespace Lantedor.Mobile.Core.Services.DataMigration;

internal sealed class DataMigratorBuilderFactory(
    ILoggerFactory loggerFactory,
    IAnalyticsService analyticsService) : IDataMigratorBuilderFactory
{
    /// <summary>
    /// Each call returns a new builder, so a status set on one builder has no effect on the others.
    /// The caller still sets the status through WithMigrationStatus before calling Build.
    /// </summary>
    public IDataMigratorBuilder<TKeyType, TDatumType> CreateDataMigratorBuilder<TKeyType, TDatumType>(
        Func<TKeyType, Task<TDatumType?>> originalDatumRetriever,
        Func<TKeyType, Task<TDatumType?>> newDatumRetriever,
        Func<TKeyType, Task> originalDatumRemover,
        Func<TKeyType, TDatumType, Task> originalDatumSetter,
        Func<TKeyType, TDatumType, Task> newDatumSetter)
    {
        return new DataMigratorBuilder<TKeyType, TDatumType>(
            originalDatumRetriever,
            newDatumRetriever,
            originalDatumRemover,
            originalDatumSetter,
            newDatumSetter,
            loggerFactory,
            analyticsService);
    }
}

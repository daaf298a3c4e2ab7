using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services.DataMigration
{
    /// <summary>
    /// The original source gets a retriever, a setter and a remover, the new location only a
    /// retriever and a setter, so no delegate given here can remove data from the new location.
    /// </summary>
    public interface IDataMigratorBuilderFactory
    {
        /// <param name="originalDatumRetriever">
        /// The method that will be used to retrieve data from the original source (the one that is about to become obsolete).
        /// </param>
        /// <param name="newDatumRetriever">
        /// The method that will be used to retrieve data from the target of the migration.
        /// </param>
        /// <param name="originalDatumRemover">
        /// The method that will be used to remove the data from the original source (the one that is about to become obsolete).
        /// </param>
        /// <param name="originalDatumSetter">
        /// The method that will be used to set the data.
        /// </param>
        /// <param name="newDatumSetter">
        /// The method that will be used to set the data in the new location (the one that should be used going forth, the target
        /// of the migration).
        /// </param>
        /// <typeparam name="TDatumType">
        /// The type of the data.
        /// </typeparam>
        IDataMigratorBuilder<TKeyType, TDatumType> CreateDataMigratorBuilder<TKeyType, TDatumType>(Func<TKeyType, Task<TDatumType>> originalDatumRetriever, Func<TKeyType, Task<TDatumType>> newDatumRetriever, Func<TKeyType, Task> originalDatumRemover, Func<TKeyType, TDatumType, Task> originalDatumSetter, Func<TKeyType, TDatumType, Task> newDatumSetter);
    }

    /// <summary>
    /// TKeyType is contravariant, so a builder for a base key type can stand in where a derived key
    /// type is expected; TDatumType is both read and written, so it stays invariant.
    /// </summary>
    public interface IDataMigratorBuilder<in TKeyType, TDatumType>
    {
        IDataMigrator<TKeyType, TDatumType> Build();

        /// <summary>
        /// Call before Build; the status belongs to the builder, and the built migrator has no way
        /// to change it.
        /// </summary>
        IDataMigratorBuilder<TKeyType, TDatumType> WithMigrationStatus(MigrationStatus migrationStatus);
    }

    public interface IDataMigrator<in TKeyType, TDatumType>
    {
        Task SetMigratableDataAsync(TKeyType key, TDatumType data);
        /// <summary>
        /// Reads a value and may move it to the new location as part of the read.
        /// </summary>
        Task<TDatumType> GetAndMigrateAsync(TKeyType key);
    }

    public enum MigrationStatus
    {
        MigrationStopped,
        MigrationInProgress,
        MigrationFinalCleanUp,
    }
}

/*
 * Presents the legacy and current secure stores as a single ISecureStorageService by handing reads
 * and writes to a data migrator built over both. The migrator gets getters, setters and a remover
 * for the stores and starts in the in-progress migration state. How values move between the stores
 * is decided inside that migrator. Remove and RemoveAll go straight to both stores, so a cleared
 * key is absent from each.
 */
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Services.DataMigration;

namespace Lantedor.Mobile.Core.Services.SecureStorage;

internal sealed class SecureStorageMigrator : ISecureStorageService
{
	private readonly ISecureStorageService _secureStorageService;
	private readonly ILegacySecureStorage _legacySecureStorage;

	private readonly IDataMigrator<string, string> _dataMigrator;

	public SecureStorageMigrator(
		ISecureStorageService secureStorageService,
		ILegacySecureStorage legacySecureStorage,
		IDataMigratorBuilderFactory dataMigratorBuilderFactory)
	{
		_secureStorageService = secureStorageService;
		_legacySecureStorage = legacySecureStorage;

		// The legacy store's synchronous Remove and Set are wrapped in Task.Run to fit the
		// migrator's asynchronous delegates.
		var migratorBuilder = dataMigratorBuilderFactory.CreateDataMigratorBuilder<string, string>(
			originalDatumRetriever: (key) => _legacySecureStorage.GetAsync(key),
			newDatumRetriever: (key) => _secureStorageService.GetAsync(key),
			originalDatumRemover: (key) => Task.Run(() => _legacySecureStorage.Remove(key)),
			originalDatumSetter: (key, stringToStore) => Task.Run(() => _legacySecureStorage.Set(key, stringToStore)),
			newDatumSetter: (key, stringToStore) => _secureStorageService.SetAsync(key, stringToStore)
		);
		migratorBuilder.WithMigrationStatus(MigrationStatus.MigrationInProgress);
		_dataMigrator = migratorBuilder.Build();
	}

	public Task<string> GetAsync(string key)
	{
		return _dataMigrator.GetAndMigrateAsync(key);
	}

	public Task SetAsync(string key, string value)
	{
		return _dataMigrator.SetMigratableDataAsync(key, value);
	}


	/// <summary>
	/// The current store is cleared before the legacy store.
	/// </summary>
	public void Remove(string key)
	{
		_secureStorageService.Remove(key);
		_legacySecureStorage.Remove(key);
	}

	public void RemoveAll()
	{
		_secureStorageService.RemoveAll();
		_legacySecureStorage.RemoveAll();
	}
}

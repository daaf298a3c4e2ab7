using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services.SecureStorage;

/// <summary>
/// Implementation of the <see cref="ISecureStorageService" /> using
/// the native platform secure storage (iOS Keychain or Android Keystore).
/// Insensitive data will be stored inside the same dictionary.
/// </summary>
/// <typeparam name="T">The type of data being stored in the dictionary.</typeparam>
internal sealed class SecureStorageService<T> : ISecureStorageService<T>
	where T : class
{
	private readonly string _secureDataKey;
	private readonly ISecureStorageService _secureStorageService;
	private readonly ISerializationService _serializationService;
	private readonly ILogger _logger;
	/// <summary>
	/// Started in the constructor. Every public method awaits it first, so none sees the dictionary
	/// before stored data has replaced it. Load failures are only logged, so awaiting it does not
	/// throw for them.
	/// </summary>
	private readonly Task _loadingDataTask;
	/// <summary>
	/// Not readonly because a successful load replaces the whole dictionary.
	/// </summary>
	private ConcurrentDictionary<string, T> _secureDataDictionary = new();
	/// <summary>
	/// Serialises saves so two writers cannot overlap when storing the single blob.
	/// </summary>
	private readonly SemaphoreSlim _secureStorageSemaphore = new (1, 1);

	/// <summary>
	/// Initializes a new instance of the SecureStorageService.
	/// </summary>
	public SecureStorageService(
		string secureDataKey,
		ISecureStorageService secureStorageService,
		ISerializationService serializationService,
		ILogger<SecureStorageService<T>> logger)
	{
		_secureDataKey = secureDataKey;
		_secureStorageService = secureStorageService;
		_serializationService = serializationService;
		_logger = logger;
		_loadingDataTask = LoadSecureDataAsync();
	}

	/// <inheritdoc/>
	public async Task<T> GetAsync(string key)
	{
		await _loadingDataTask;
		return _secureDataDictionary.TryGetValue(key, out var secureDatum) ? secureDatum : null;
	}

	/// <inheritdoc/>
	public async Task RemoveAsync(string key)
	{
		await _loadingDataTask;
		// Saves only when an entry was actually removed.
		if (_secureDataDictionary.TryRemove(key, out _))
		{
			await SaveSecureDataAsync();
		}
	}

	/// <inheritdoc/>
	public async Task SetAsync(string key, T value)
	{
		await _loadingDataTask;
		bool secureDatumAlreadyExists = _secureDataDictionary.TryGetValue(key, out var secureDatum);

		// Skips only when this very instance is already stored. An equal but different instance
		// still saves. Mutating the stored instance and passing it back does not.
		if (!secureDatumAlreadyExists || ReferenceEquals(secureDatum, value) == false)
		{
			_secureDataDictionary[key] = value;
			await SaveSecureDataAsync();
		}
	}

	#region Private methods
	/// <summary>
	/// Private loading of the secure data from segure storage into a dictionary.
	/// </summary>
	private async Task LoadSecureDataAsync()
	{
		int retrievedSecureDataCount = 0;
		string serializedSecureDataDictionary = null;

		try
		{
			serializedSecureDataDictionary = await _secureStorageService.GetAsync(_secureDataKey);
		}
		catch (Exception e)
		{
			_logger.LogWarning(e, "Unable to retrieve secure data from secure storage");
		}

		// Null means nothing was stored or the read failed. The store then starts empty, as it
		// does after a failed or null deserialisation.
		if (serializedSecureDataDictionary != null)
		{
			ConcurrentDictionary<string, T> secureDataDictionary = null;

			try
			{
				secureDataDictionary = _serializationService.DeserializeObject<ConcurrentDictionary<string, T>>(serializedSecureDataDictionary);
			}
			catch (Exception e)
			{
				_logger.LogWarning(e, "Unable to deserialize secure data dictionary from secure storage");
			}

			if (secureDataDictionary != null)
			{
				_secureDataDictionary = secureDataDictionary;
				retrievedSecureDataCount = secureDataDictionary.Count;
			}
		}

		_logger.LogInformation($"Retrieved {retrievedSecureDataCount} secure data from secure storage");
	}

	/// <summary>
	/// Save the secure data dictionary into secure storage.
	/// </summary>
	private async Task SaveSecureDataAsync()
	{
		try
		{
			await _secureStorageSemaphore.WaitAsync();
			string serializedSecureDataDictionary = null;

			try
			{
				// Note: We need to use try-catch around
				// the code below. Otherwise we cannot detect failures.
				serializedSecureDataDictionary = _serializationService.SerializeObject(_secureDataDictionary);
			}
			catch (Exception e)
			{
				_logger.LogWarning(e, "Unable to serialize secure data dictionary");
			}

			// Failures are only logged. The in-memory change stays and the caller sees no error.
			if (serializedSecureDataDictionary != null)
			{
				try
				{
					await _secureStorageService.SetAsync(_secureDataKey, serializedSecureDataDictionary);
				}
				catch (Exception e)
				{
					_logger?.LogWarning(e, "Unable to save secure data dictionary to secure storage");
				}
			}
		}
		catch (ObjectDisposedException)
		{
			//The foreground and background code are allowed to share these instances.
			//Each feature's clean up routine may be called multiple times or not at all.
			//Using try-catch blocks vs semaphores is cheaper for such a quick procedure.
		}
		finally
		{
			try
			{
				_secureStorageSemaphore.Release();
			}
			catch(ObjectDisposedException)
			{
				//The foreground and background code are allowed to share these instances.
				//Each feature's clean up routine may be called multiple times or not at all.
				//Using try-catch blocks vs semaphores is cheaper for such a quick procedure.
			}
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Only the semaphore holds resources to release.
			_secureStorageSemaphore.Dispose();
		}
	}

	#endregion
}

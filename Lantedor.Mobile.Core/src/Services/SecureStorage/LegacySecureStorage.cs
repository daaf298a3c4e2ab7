/*
 * Adapts the platform's legacy secure store to ILegacySecureStorage. It points the store at an
 * alias built from the app's package name, so entries kept under that alias can be read, replaced
 * or removed.
 */
using System.Threading.Tasks;
using CommunityToolkit.Diagnostics;
using Lantedor.Mobile.Core.Services.Environments;
using Microsoft.Maui.ApplicationModel;

namespace Lantedor.Mobile.Core.Services.SecureStorage;

internal sealed class LegacySecureStorage : ILegacySecureStorage
{
	private static readonly string Alias = $"{AppInfo.PackageName}.xamarinessentials";

	private readonly IPlatformLegacySecureStorage _platformLegacySecureStorage;

	public LegacySecureStorage(IPlatformLegacySecureStorage platformLegacySecureStorage)
	{
		_platformLegacySecureStorage = platformLegacySecureStorage;
		// The alias is set in the constructor, before any read or write can reach the platform
		// store.
		_platformLegacySecureStorage.LegacyAlias = Alias;
	}


	public Task<string> GetAsync(string key)
	{
		Guard.IsNotNullOrWhiteSpace(key);
		// The platform Get is synchronous, so its result is wrapped in an already completed Task.
		return Task.FromResult(_platformLegacySecureStorage.Get(key));
	}

	public void Set(string key, string value)
	{
		Guard.IsNotNullOrWhiteSpace(key);
		_platformLegacySecureStorage.Set(key, value);
	}

	public bool Remove(string key) => _platformLegacySecureStorage.Remove(key);

	public void RemoveAll()
	{
		_platformLegacySecureStorage.RemoveAll();
	}
}

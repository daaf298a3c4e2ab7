using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services.SecureStorage;

internal sealed class SecureStorageService : ISecureStorageService
{
	public Task<string> GetAsync(string key)
	{
		return Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(key);
	}

	public void Remove(string key)
	{
		Microsoft.Maui.Storage.SecureStorage.Default.Remove(key);
	}

	public void RemoveAll()
	{
		Microsoft.Maui.Storage.SecureStorage.Default.RemoveAll();
	}

	public async Task SetAsync(string key, string value)
	{
		// If the first write throws, the key is removed and the write retried once. An exception
		// from the retry reaches the caller.
		try
		{
			await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(key, value);
		}
		catch
		{
			// @see: https://github.com/xamarin/Essentials/issues/1802#issuecomment-2711241438
			// There is a bug in Essentials whereby it will throw exceptions when trying to save to secure storage after an uninstall.
			// To resolve the issue we have to remove the key first, then save it again.
			Remove(key);
			await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(key, value);
		}
	}
}

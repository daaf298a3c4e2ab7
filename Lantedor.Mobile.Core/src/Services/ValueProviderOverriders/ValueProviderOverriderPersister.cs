/*
 * Layers persistent storage over an in-memory overrider so that overrides outlive the process.
 * Writes and clears go to both, using a storage partition named after the provider type. Reads
 * prefer the stored value and fall back to the in-memory overrider only when storage has no entry
 * for the key.
 */
using System;

namespace Lantedor.Mobile.Core.Services.ValueProviderOverriders;

/// <summary>
/// A <see cref="IValueProviderOverrider{TValueProvider}"/> that persists and retrieves overriden values from Storage instead of In memory.
/// </summary>
/// <typeparam name="TValueProvider">The type of value to overide.</typeparam>
public sealed class ValueProviderOverriderPersister<TValueProvider> : IValueProviderOverrider<TValueProvider>
{
	private readonly IPersistentStorageService _persistentStorageService;
	private readonly IValueProviderOverrider _valueProviderOverrider;

	/// <summary>
	/// This uses Name rather than FullName, so IFeatureFlagService gives the partition
	/// ValueProviderIFeatureFlagService. Provider types that share a short name therefore share a
	/// partition.
	/// </summary>
	internal static string _persistentStoragePartitionName => $"ValueProvider{typeof(TValueProvider).Name}";

	public ValueProviderOverriderPersister(IValueProviderOverrider<TValueProvider> valueProviderOverrider, IPersistentStorageService persistentStorageService)
	{
		_valueProviderOverrider = valueProviderOverrider;
		_persistentStorageService = persistentStorageService;
	}

	/// <inheritdoc />
	public void ClearOverridenValues()
	{
		_persistentStorageService.ClearPartition(_persistentStoragePartitionName);
		_valueProviderOverrider.ClearOverridenValues();
	}

	/// <inheritdoc />
	public void OverrideValueFor(Type type, string valueName, object overridenValue)
	{
		// Storage is written before memory, so if the write throws, memory is left unchanged.
		_persistentStorageService.WriteSetting(type, valueName, overridenValue, _persistentStoragePartitionName);
		_valueProviderOverrider.OverrideValueFor(type, valueName, overridenValue);
	}

	/// <inheritdoc />
	public bool TryGetOverridenValue(Type settingType, string valueName, out object value)
	{
		if (_persistentStorageService.ContainsKey(valueName, _persistentStoragePartitionName))
		{
			// Finding the key alone decides the result: the method returns true with whatever
			// ReadSetting yields (its default argument is null), and the in-memory overrider is
			// not consulted.
			value = _persistentStorageService.ReadSetting(settingType, valueName, null, _persistentStoragePartitionName);
			return true;
		}
		else
		{
			return _valueProviderOverrider.TryGetOverridenValue(settingType, valueName, out value);
		}
	}
}

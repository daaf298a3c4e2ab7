using System;
using System.Collections.Generic;
using Lantedor.Mobile.Core.Cache;

namespace Lantedor.Mobile.Core.Services.ValueProviderOverriders;

/// <inheritdoc cref = "IValueProviderOverrider{TValueProvider}" />
internal sealed class ValueProviderOverrider<TValueProvider> : IValueProviderOverrider<TValueProvider>
{
	private readonly IDictionary<string, object> _overridenValues;

	public ValueProviderOverrider(ICache cache)
	{
		// The cache key includes TValueProvider, so each provider type has its own
		// dictionary. NeverRemove keeps overrides for the cache's lifetime.
		_overridenValues = cache.GetOrCreate(
			key: $"{typeof(TValueProvider).FullName}OverridenValues",
			factory: () => new Dictionary<string, object>(),
			options: new InMemoryCacheEntryOptions()
				.SetPriority(InMemoryCacheItemPriority.NeverRemove)
		);
	}

	/// <inheritdoc />
	public void ClearOverridenValues()
	{
		_overridenValues.Clear();
	}

	/// <inheritdoc />
	public void OverrideValueFor(Type type, string valueName, object overridenValue)
	{
		// The type argument is ignored; overrides are keyed by value name alone.
		_overridenValues[valueName] = overridenValue;
	}

	/// <inheritdoc />
	public bool TryGetOverridenValue(Type type, string valueName, out object value)
	{
		var ret = _overridenValues.TryGetValue(valueName, out var tempValue);
		value = ret ? tempValue : null;
		return ret;
	}
}

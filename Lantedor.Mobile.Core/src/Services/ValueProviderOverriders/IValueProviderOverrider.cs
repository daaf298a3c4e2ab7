/*
 * Holds override values keyed by type and value name, with Try-style lookup and a clear-all.
 */
using System;

namespace Lantedor.Mobile.Core.Services.ValueProviderOverriders
{
    public interface IValueProviderOverrider
    {
        void ClearOverridenValues();
        void OverrideValueFor(Type type, string valueName, object overridenValue);
        bool TryGetOverridenValue(Type type, string valueName, out object value);
    }
}

/*
 * Applies a dictionary that maps setting names to the values to enforce.
 */
using System.Collections.Generic;

namespace Lantedor.Mobile.Core.Services
{
    public interface IEnforcedSettingsService
    {
        void Enforce(IDictionary<string, object> settingsToEnforce);
    }
}

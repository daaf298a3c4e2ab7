/*
 * Evaluates LaunchDarkly flags by key: a bool flag, a JSON flag as a nullable string, and all bool
 * flags as key/value pairs.
 */
using Lantedor.Mobile.Core.Enums;
using System.Collections.Generic;

namespace Lantedor.Mobile.Core.Services;

public interface ILaunchDarklyRequestService
{
    bool EvaluateBoolVariation(string boolFlagKey);

    string? EvaluateJsonVariation(string jsonFlagKey);

    IEnumerable<KeyValuePair<string, bool>> GetAllBoolFlags();
}

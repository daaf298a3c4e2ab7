/*
 * Contract that rates a password, optionally against extra user inputs, and returns a
 * PasswordStrengthMeter.
 */
using System.Collections.Generic;

namespace Lantedor.Mobile.Core.Services;

public interface IPasswordStrengthService
{
    public PasswordStrengthMeter EvaluatePasswordStrength(string password, IEnumerable<string> userInputs = null);
}

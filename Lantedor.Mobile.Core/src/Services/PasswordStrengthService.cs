/*
 * Rates a password with the Zxcvbn library and turns its numeric score into a
 * PasswordStrengthMeter value. Optional user inputs are passed straight to the evaluator along
 * with the password. The library's feedback is discarded and only the score is kept.
 */
using Lantedor.Mobile.Core.Helpers;

namespace Lantedor.Mobile.Core.Services;

/// <inheritdoc />
internal class PasswordStrengthService : IPasswordStrengthService
{
    /// <summary>
    /// A single evaluator is created with the service and reused for every call.
    /// </summary>
    private readonly global::Zxcvbn.Zxcvbn _zxcvbn;

    public PasswordStrengthService()
    {
        _zxcvbn = new global::Zxcvbn.Zxcvbn(global::Zxcvbn.Translation.English);
    }

    /// <inheritdoc />
    public PasswordStrengthMeter EvaluatePasswordStrength(string password, IEnumerable<string> userInputs = null)
    {
        var result = _zxcvbn.EvaluatePassword(password, userInputs);
        return TranslateScoreToStrength(result.Score);
    }

    private PasswordStrengthMeter TranslateScoreToStrength(int score)
    {
        return score switch
        {
            //score : value from 0(unsafe) to 4(very safe).
            0 => PasswordStrengthMeter.VeryWeak,
            1 => PasswordStrengthMeter.Weak,
            2 => PasswordStrengthMeter.Fair,
            3 => PasswordStrengthMeter.Strong,
            4 => PasswordStrengthMeter.VeryStrong,
            _ => PasswordStrengthMeter.Unknown
        };
    }
}

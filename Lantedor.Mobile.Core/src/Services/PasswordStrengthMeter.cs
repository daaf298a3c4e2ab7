/*
 * Ranks password strength from VeryWeak to VeryStrong in rising numeric order, and each level
 * carries a Text attribute with its label resource key.
 */
using Lantedor.Mobile.Core.Attributes;

namespace Lantedor.Mobile.Core.Services;

public enum PasswordStrengthMeter
{
    /// <summary>
    /// Zero is the enum's default value, so an unset meter reads as Unknown.
    /// </summary>
    [Text("STE_LABEL_PASSWORDSTRENGTH_UNKNOWN", true)]
    Unknown = 0,

    [Text("STE_LABEL_PASSWORDSTRENGTH_VERYWEAK", true)]
    VeryWeak = 1,

    [Text("STE_LABEL_PASSWORDSTRENGTH_WEAK", true)]
    Weak = 2,

    [Text("STE_LABEL_PASSWORDSTRENGTH_FAIR", true)]
    Fair = 3,

    [Text("STE_LABEL_PASSWORDSTRENGTH_STRONG", true)]
    Strong = 4,

    [Text("STE_LABEL_PASSWORDSTRENGTH_VERYSTRONG", true)]
    VeryStrong = 5,
}

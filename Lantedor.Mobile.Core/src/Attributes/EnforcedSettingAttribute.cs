/*
 * Attribute that marks a property as an enforced setting, carrying an optional setting name and
 * whether an empty value is accepted.
 */
namespace Lantedor.Mobile.Core.Attributes;

/// <summary>
/// Used to know which settings are enforced in the app.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class EnforcedSettingAttribute : Attribute
{
    public bool AllowEmpty { get; }
    public string EnforcedSetting { get; }

    public EnforcedSettingAttribute()
    {
        EnforcedSetting = string.Empty;
        AllowEmpty = false;
    }

    public EnforcedSettingAttribute(string enforcedSetting, bool allowEmpty = false)
    {
        EnforcedSetting = enforcedSetting;
        AllowEmpty = allowEmpty;
    }

    /// <summary>
    /// EnforcedSetting is not assigned here, so it stays null rather than empty.
    /// </summary>
    public EnforcedSettingAttribute(bool allowEmpty)
    {
        AllowEmpty = allowEmpty;
    }

    /// <summary>
    /// A lone string argument binds here, not to the overload with the optional parameter;
    /// AllowEmpty stays false either way.
    /// </summary>
    public EnforcedSettingAttribute(string enforcedSetting)
    {
        EnforcedSetting = enforcedSetting;
    }
}

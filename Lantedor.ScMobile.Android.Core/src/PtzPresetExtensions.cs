/*
 * Turns each PtzPreset value into localized text from the application's string resources, once for
 * menu titles and once for descriptive labels. Home and Flip each get a fixed string. Every other
 * value is put into a shared template along with its numeric value.
 */
using System;
using System.Globalization;
using Android.App;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    ///     This class defines methods to get resources used to describe presets.
    /// </summary>
    public static class PtzPresetExtensions
    {
        #region Public Methods

        public static string GetMenuTitle(this PtzPreset preset)
        {
            switch (preset)
            {
                case PtzPreset.Home:
                    return Application.Context.GetString(Resource.String.MenuPtzPresetHome);
                case PtzPreset.Flip:
                    return Application.Context.GetString(Resource.String.MenuPtzPresetFlip);
                default:
                    // The enum's integer value becomes the number shown, formatted with the
                    // invariant culture so the output does not depend on the device locale.
                    int presetIndex = (int)preset;
                    return string.Format(CultureInfo.InvariantCulture,
                        Application.Context.GetString(Resource.String.MenuPtzPresetItem), presetIndex);
            }
        }

        public static string GetDescription(this PtzPreset preset)
        {
            switch (preset)
            {
                case PtzPreset.Home:
                    return Application.Context.GetString(Resource.String.LabelPtzPresetHome);
                case PtzPreset.Flip:
                    return Application.Context.GetString(Resource.String.LabelPtzPresetFlip);
                default:
                    // This uses the same numbering rule as the menu title, but fills the label
                    // template instead.
                    int presetIndex = (int)preset;
                    return string.Format(CultureInfo.InvariantCulture,
                        Application.Context.GetString(Resource.String.LabelPtzPresetItem), presetIndex);
            }
        }

        #endregion
    }
}

using System.Collections.Generic;
using System.ComponentModel;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Represents a contract that deals with persistent settings that implement the INotifyPropertyChanged interface.
    /// </summary>
    public interface IPersistentSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the string representation of the current persistent settings.
        /// </summary>
        /// <returns>
        /// The string representation of the current persistent settings.
        /// </returns>
        string GetAllSettingsToString();

        /// <summary>
        /// Gets currents persistent settings as a generic dictionnary -> key: type of the property; Value: value of the property
        /// </summary>
        /// <returns>
        /// Current persistent settings dictionnary
        /// </returns>
        Dictionary<string, object> GetAllSettings();
    }
}

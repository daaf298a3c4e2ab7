/*
 * Combines the destruction, property change, navigation, async initialization and navigation
 * confirmation contracts, and adds settable busy and command-running flags.
 */
using Lantedor.Mobile.Core.Navigation;
using System.ComponentModel;

namespace Lantedor.Mobile.Core.Mvvm
{
    public interface IViewModel : IDestructible, INotifyPropertyChanged, INavigatedAware, IInitializeAsync, IConfirmNavigation
    {
        public bool IsBusy { get; set; }

        public bool IsCommandRunning { get; set; }
    }
}

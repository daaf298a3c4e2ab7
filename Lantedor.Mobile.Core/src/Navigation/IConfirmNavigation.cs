using System.Threading.Tasks;
// ReSharper disable once CheckNamespace
namespace Lantedor.Mobile.Core.Navigation
{
    /// <summary>
    /// A false result lets the view model veto navigation, using the parameters passed with it.
    /// </summary>
    public interface IConfirmNavigation
    {
        /// <summary>
        /// Idea from onNavigationAttemptedAsync() in original Prism Library
        /// https://github.com/PrismLibrary/Prism/pull/2175/files
        /// </summary>
        /// <param name="parameters"></param>
        Task<bool> CanNavigateAsync(Lantedor.Mobile.Core.Navigation.NavigationParameters parameters);
    }
}

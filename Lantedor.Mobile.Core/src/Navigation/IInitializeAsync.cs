using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace Lantedor.Mobile.Core.Navigation
{
    /// <summary>
    /// Work placed here should finish before the returned task completes, because the awaiting
    /// caller relies on it to know initialization is done.
    /// </summary>
    public interface IInitializeAsync
    {
        /// <summary>
        /// Providing the oppourtunity for implementing types to initialize async. This is done here becuase we want to give them a 
        /// way to get awaited. If we put this in the constructor off of Device.BeginInvokeOnMainThread it won't complete by the 
        /// time the animation would complete on the screen. An example of this usage can be found @ Prism.Forms.FromAsync.ViewModels.FromAsyncPageViewModel
        /// </summary>
        /// <param name="parameters">The parameters passed to the ViewModel</param>
        /// <returns></returns>
        Task InitializeAsync(Lantedor.Mobile.Core.Navigation.NavigationParameters parameters);
    }
}

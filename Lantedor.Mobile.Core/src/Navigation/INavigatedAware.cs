using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Navigation
{
    /// <summary>
    /// Both hooks return tasks, so navigation code can await the view model's reaction.
    /// </summary>
    public interface INavigatedAware
    {
        /// <summary>
        /// This is called after the Navigation happens in the ViewModel
        /// </summary>
        Task OnNavigatedFrom();

        /// <summary>
        /// This is called before the Navigation happens in the ViewModel
        /// </summary>
        /// <param name="parameters"></param>
        Task OnNavigatedTo(Lantedor.Mobile.Core.Navigation.NavigationParameters parameters);
    }
}

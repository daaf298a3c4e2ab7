using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.IoC;
using System;

namespace Lantedor.ScMobile.Android.Core.ViewModels.Main
{
    /// <summary>
    /// Main View Model used on Main Activity which allows testing Main Activity's
    /// methods without starting Main Activity's Application Context.
    /// </summary>
    public class MainViewModelWrapper : ViewModelWrapperBase<MainViewModelWrapper>
    {
        /// <summary>
        /// Resolved on every read, so it follows whichever ICommonViewsProvider is registered at
        /// that moment.
        /// </summary>
        public Type InitialFragment => DependencyResolver.Container.Resolve<ICommonViewsProvider>().LogicalViewFragmentType;

        public MainViewModelWrapper(INavigationProvider navProvider) : base(navProvider)
        {
        }
    }
}

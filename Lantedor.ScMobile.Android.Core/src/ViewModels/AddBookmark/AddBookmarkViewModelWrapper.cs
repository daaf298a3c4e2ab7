/*
 * Adapts a camera tile view model for the add-bookmark screen. It exposes the tile's current
 * frame, forwards bookmark requests to the tile and logs any that fail, and navigates back on
 * request.
 */
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.ViewModels;
using System;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Android.Core.ViewModels.AddBookmark
{
    public class AddBookmarkViewModelWrapper : ViewModelWrapperBase<AddBookmarkViewModelWrapper>
    {
        private CameraTileViewModel m_viewModel;

        public VideoFrameData CameraTileFrame
        {
            get
            {
                return m_viewModel.Frame;
            }
        }

        private ILogger Logger
        {
            get
            {
                // The logger is resolved from the container on each access instead of being held
                // in a field.
                return DependencyResolver.Container.Resolve<ILogger>();
            }
        }

        public AddBookmarkViewModelWrapper(INavigationProvider navigationProvider, CameraTileViewModel tile) : base(navigationProvider)
        {
            m_viewModel = tile;
        }

        public async Task<RestApiCommandResult<EmptyCommandResult>> AddBookmark(DateTime time, string message)
        {
            // A failed result is logged with the camera guid, the requested time and the error. It
            // is then returned unchanged so the caller decides how to react.
            var result = await m_viewModel.AddBookmark(time, message);
            if (!result.Succeeded)
            {
                Logger.TraceError("AddBookmarkViewModelWrapper -> Error on add bookmark command. Camera: {0}, DateTime: {1}, Exception: {2}", m_viewModel.Entity.Guid, time, result.Error);
            }

            return result;
        }

        public void NavigateBack()
        {
            NavigationProvider.NavigateBack();
        }
    }
}

/*
 * Saves the current tile states as a named layout for the server and user of the current
 * credentials, and deletes layouts by name. Titles are compared case-sensitively under the
 * invariant culture, so "Lobby" and "lobby" are different layouts. Saving under an existing title
 * reuses that layout's id, so the provider updates it instead of adding a second one. The saved
 * layout is then selected and a tracking event is sent. The constructor's tile states array is
 * stored by reference and becomes the saved layout's TileStates.
 */
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Android.Core.Controls.SaveLayout;
using Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Tracking;
using System;
using System.Linq;

namespace Lantedor.ScMobile.Android.Core.ViewModels.SavedLayouts
{
    public class SaveLayoutDialogViewModelWrapper : ViewModelWrapperBase<SaveLayoutDialogViewModelWrapper>
    {
        private readonly TileStateModel[] m_stateData;

        [Dependency]
        private IAuthenticationProvider AuthenticationProvider { get; set; }

        private ILogger Logger
        {
            get
            {
                return DependencyResolver.Container.Resolve<ILogger>();
            }
        }

        private ILayoutSelector LayoutSelector { get; set; }

        [Dependency]
        private ISavedTileLayoutsProvider SavedTileLayoutsProvider { get; set; }

        [Dependency]
        private IScMobileTracker ScMobileTracker { get; set; }

        public SaveLayoutDialogViewModelWrapper(INavigationProvider navigationProvider, TileStateModel[] stateData, ILayoutSelector layoutSelector) : base(navigationProvider)
        {
            // The [Dependency] properties are populated here, before any method touches the
            // providers or the tracker.
            this.ResolveAllDependencies();
            m_stateData = stateData;
            LayoutSelector = layoutSelector;
        }

        public SavedTileLayoutModel GetExistingSavedTileLayout(string layoutName)
        {
            var authenticationProvider = DependencyResolver.Container.Resolve<IAuthenticationProvider>();
            var serverId = authenticationProvider.CurrentCredentials.ServerConfigId;
            var username = authenticationProvider.CurrentCredentials.Username;
            // Returns the first layout with exactly this title, or null when no layout has it.
            return SavedTileLayoutsProvider.GetSavedTileLayouts(serverId, username).FirstOrDefault(savedTileLayout => String.Equals(savedTileLayout.Title, layoutName, StringComparison.InvariantCulture));
        }

        public void NavigateBack()
        {
            NavigationProvider.NavigateBack();
        }

        public SaveLayoutDialogResult SaveCurrentLayout(string layoutName)
        {
            // The result starts out as successful and is overwritten from the outcome below. Any
            // exception from the save is logged and reported as SaveLayoutSuccessful false instead
            // of being thrown.
            SaveLayoutDialogResult result = new SaveLayoutDialogResult(true, layoutName);

            try
            {
                SaveLiveTileLayoutState(layoutName);
                result.SaveLayoutSuccessful = true;
            }
            catch (Exception e)
            {
                result.SaveLayoutSuccessful = false;
                Logger.TraceError(e);
            }

            return result;
        }

        public bool SavedTileLayoutTitleExists(string layoutName)
        {
            var serverId = AuthenticationProvider.CurrentCredentials.ServerConfigId;
            var username = AuthenticationProvider.CurrentCredentials.Username;
            return SavedTileLayoutsProvider.GetSavedTileLayouts(serverId, username).Any(savedTileLayout => String.Equals(savedTileLayout.Title, layoutName, StringComparison.InvariantCulture));
        }

        public void TryDeleteSavedLayout(string savedLayoutName)
        {
            if (!SavedTileLayoutTitleExists(savedLayoutName))
                return;

            var existingSavedTileLayout = GetExistingSavedTileLayout(savedLayoutName);

            // Unselecting first keeps the selector from pointing at a layout that is about to be
            // removed.
            if (LayoutSelector.SelectedItem != null && LayoutSelector.SelectedItem.LayoutId == existingSavedTileLayout.LayoutId)
            {
                // Unselect the currently selected layout since it is the one being deleted
                LayoutSelector.UnselectItem(existingSavedTileLayout.LayoutId);
            }

            SavedTileLayoutsProvider.RemoveTileLayout(AuthenticationProvider.CurrentCredentials.ServerConfigId, AuthenticationProvider.CurrentCredentials.Username, existingSavedTileLayout.LayoutId);
        }

        private void SaveLiveTileLayoutState(string layoutName)
        {
            var authenticationProvider = DependencyResolver.Container.Resolve<IAuthenticationProvider>();
            var serverId = authenticationProvider.CurrentCredentials.ServerConfigId;
            var username = authenticationProvider.CurrentCredentials.Username;
            var existingSavedTileLayouts = SavedTileLayoutsProvider.GetSavedTileLayouts(serverId, username);
            var savedLayout = new SavedTileLayoutModel();
            // If "Lobby" already exists with id X, the new model keeps X and replaces that entry;
            // otherwise it gets a new Guid.
            var existingLayout = existingSavedTileLayouts.FirstOrDefault(savedTileLayout => String.Equals(savedTileLayout.Title, layoutName, StringComparison.InvariantCulture));

            if (existingLayout != null)
            {
                savedLayout.LayoutId = existingLayout.LayoutId;
            }
            else
            {
                savedLayout.LayoutId = Guid.NewGuid();
            }

            savedLayout.Title = layoutName;
            savedLayout.TileStates = m_stateData;

            SavedTileLayoutsProvider.AddUpdateTileLayout(serverId, username, savedLayout);

            // Selection and the tracking event happen only after AddUpdateTileLayout returns. If
            // it throws, neither runs and SaveCurrentLayout reports failure.
            LayoutSelector.SelectItem(savedLayout);

            ScMobileTracker.SendTileLayoutSavedEvent();
        }
    }
}

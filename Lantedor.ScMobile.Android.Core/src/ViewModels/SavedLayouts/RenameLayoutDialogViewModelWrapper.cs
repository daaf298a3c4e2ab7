using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Android.Core.Controls.SaveLayout;
using Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Authentication;
using System;
using System.Linq;

namespace Lantedor.ScMobile.Android.Core.ViewModels.SavedLayouts
{
    /// <summary>
    /// View model of the rename layout dialog: renames a saved layout of the current user on the
    /// current server. Renaming to the title of another layout replaces that layout.
    /// </summary>
    public class RenameLayoutDialogViewModelWrapper : ViewModelWrapperBase<RenameLayoutDialogViewModelWrapper>
    {
        private readonly SavedTileLayoutModel m_layout;

        [Dependency]
        private IAuthenticationProvider AuthenticationProvider { get; set; }

        [Dependency]
        private ISavedTileLayoutsProvider SavedTileLayoutsProvider { get; set; }

        private ILayoutSelector LayoutSelector { get; set; }

        public RenameLayoutDialogViewModelWrapper(INavigationProvider navigationProvider, SavedTileLayoutModel layout, ILayoutSelector layoutSelector)
            : base(navigationProvider)
        {
            // Fills the [Dependency] properties. LayoutSelector is not one of them and may be
            // null.
            this.ResolveAllDependencies();
            m_layout = layout;
            LayoutSelector = layoutSelector;
        }

        public void NavigateBack()
        {
            NavigationProvider.NavigateBack();
        }

        /// <summary>
        /// Another layout (not the one renamed) already has this title.
        /// </summary>
        public bool SavedTileLayoutTitleExists(string layoutName)
        {
            // The comparison is exact and case-sensitive, so "Home" and "home" are different
            // titles. The layout itself is excluded, so keeping its own title is no clash.
            return SavedLayouts().Any(l => l.LayoutId != m_layout.LayoutId && String.Equals(l.Title, layoutName, StringComparison.InvariantCulture));
        }

        public RenameLayoutDialogResult RenameLayout(string newLayoutName)
        {
            // The result starts as successful. It is set again after the provider calls and
            // cleared on any exception.
            var result = new RenameLayoutDialogResult(true, newLayoutName, m_layout);
            try
            {
                var serverId = AuthenticationProvider.CurrentCredentials.ServerConfigId;
                var username = AuthenticationProvider.CurrentCredentials.Username;

                // The layout that had the new title is replaced by the renamed one.
                var replaced = SavedLayouts().FirstOrDefault(l => l.LayoutId != m_layout.LayoutId && String.Equals(l.Title, newLayoutName, StringComparison.InvariantCulture));
                if (replaced != null)
                {
                    // A replaced layout that is selected is unselected before it is removed.
                    if (LayoutSelector?.SelectedItem != null && LayoutSelector.SelectedItem.LayoutId == replaced.LayoutId)
                    {
                        LayoutSelector.UnselectItem(replaced.LayoutId);
                    }
                    // The removal comes before the update. If the update then throws, the replaced
                    // layout is already gone and the result reports failure.
                    SavedTileLayoutsProvider.RemoveTileLayout(serverId, username, replaced.LayoutId);
                }

                m_layout.Title = newLayoutName;
                SavedTileLayoutsProvider.AddUpdateTileLayout(serverId, username, m_layout);
                result.RenameLayoutSuccessful = true;
            }
            catch (Exception e)
            {
                result.RenameLayoutSuccessful = false;
                DependencyResolver.Container.Resolve<ILogger>().TraceError(e);
            }

            return result;
        }

        private System.Collections.Generic.IEnumerable<SavedTileLayoutModel> SavedLayouts()
        {
            // Read from the provider on every call, keyed by the current server configuration and
            // user.
            return SavedTileLayoutsProvider.GetSavedTileLayouts(AuthenticationProvider.CurrentCredentials.ServerConfigId, AuthenticationProvider.CurrentCredentials.Username);
        }
    }
}

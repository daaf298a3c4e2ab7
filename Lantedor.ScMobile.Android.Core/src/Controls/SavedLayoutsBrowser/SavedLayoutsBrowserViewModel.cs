/*
 * Keeps the current user's saved tile layouts in a local list for a browser view, and keeps that
 * list in step with SavedTileLayoutChangedMessage notifications. The constructor resolves the
 * dependency properties and subscribes to the provider's message bus. Initialize must then be
 * called to set the selector and navigation provider and to load the list, which stays null until
 * then. Deletion goes through the provider, and the local list is changed only by the message
 * handler.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Tracking;

#endregion

namespace Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser
{
    public class SavedLayoutsBrowserViewModel
    {
        #region Fields

        private List<SavedTileLayoutModel> m_savedTileLayouts;
        private MessageBusHandler<SavedTileLayoutChangedMessage> m_tileLayoutChangedHandler;
        /// <summary>
        /// Null when the bus was absent, or after Dispose.
        /// </summary>
        private SubscriptionToken m_tileLayoutChangedToken;

        #endregion

        #region Interface

        /// <summary>
        /// Gets the saved tile layout of the current user.
        /// </summary>
        public IList<SavedTileLayoutModel> Items
        {
            // Returns the live list, not a copy, so it reflects every later message.
            get { return m_savedTileLayouts; }
        }
        
        /// <summary>
        /// Gets the layout selector.
        /// </summary>
        public ILayoutSelector LayoutSelector { get; private set; }

        /// <summary>
        /// Gets the navigation provider.
        /// </summary>
        public INavigationProvider NavigationProvider { get; private set; }
       
        /// <summary>
        /// Gets the saved tile layouts provider.
        /// </summary>
        [Dependency]
        public ISavedTileLayoutsProvider SavedTileLayoutsProvider { get; private set; }

        /// <summary>
        /// Gets the list of saved tile layouts to be displayed.
        /// </summary>
        public List<string> TextItemsList
        {
            // Builds a new list of titles on each call, in the same order as Items.
            get { return m_savedTileLayouts.Select((layouts) => layouts.Title).ToList(); }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Create a new instance of SavedLayoutsBrowserViewModel.
        /// </summary>
        public SavedLayoutsBrowserViewModel()
        {
            // Resolve dependencies
            this.ResolveAllDependencies();

            m_tileLayoutChangedHandler = new MessageBusHandler<SavedTileLayoutChangedMessage>(OnSaveTileLayoutChanged);
            // SavedTileLayoutsProvider must already be set by the dependency resolution above,
            // otherwise this line throws.
            var messageBus = SavedTileLayoutsProvider.MessageBus;
            if (messageBus != null)
            {
                m_tileLayoutChangedToken = messageBus.Subscribe(m_tileLayoutChangedHandler);
            }
        }

        /// <summary>
        /// Dispose the SavedLayoutsBrowserViewModel
        /// </summary>
        /// <param name="disposing"></param>
        protected void Dispose(bool disposing)
        {
            // Clearing the token makes a second call a no-op.
            if (disposing && m_tileLayoutChangedToken != null)
            {
                m_tileLayoutChangedToken.Dispose();
                m_tileLayoutChangedToken = null;
            }
        }

        /// <summary>
        /// Changes are applied as adds, then removals, then updates. Added layouts are appended
        /// without a duplicate check, while removals and updates match by LayoutId and ignore
        /// unknown ids. For example, with [A, B], a message that adds C, removes B's id and
        /// modifies A gives [A', C].
        /// </summary>
        private void OnSaveTileLayoutChanged(SavedTileLayoutChangedMessage message)
        {
            foreach (var addedLayout in message.AddedSavedLayouts)
            {
                m_savedTileLayouts.Add(addedLayout);
                
            }

            foreach (var removedLayout in message.RemovedSavedLayouts)
            {
                // Removed entries are ids, not models, and only the first matching entry is
                // removed.
                var oldLayoutIndex = m_savedTileLayouts.FindIndex((SavedTileLayoutModel layout) => layout.LayoutId == removedLayout);
                if (oldLayoutIndex >= 0)
                {
                    m_savedTileLayouts.RemoveAt(oldLayoutIndex);
                }
            }

            foreach (var updatedLayout in message.ModifiedSavedLayouts)
            {
                var oldLayoutIndex = m_savedTileLayouts.FindIndex((SavedTileLayoutModel layout) => layout.LayoutId == updatedLayout.LayoutId);
                if (oldLayoutIndex >= 0)
                {
                    m_savedTileLayouts[oldLayoutIndex] = updatedLayout;
                }
            }
        }

        #endregion

        /// <summary>
        /// Delete a saved layout
        /// </summary>
        public void DeleteSavedLayout(SavedTileLayoutModel savedTileLayout)
        {
            // Chose to remove the saved tile layout of the currently applied layout
            if (LayoutSelector.SelectedItem != null && LayoutSelector.SelectedItem.LayoutId == savedTileLayout.LayoutId)
            {
                // Unselected first, so the selector no longer points at a layout that is about to
                // be removed.
                LayoutSelector.UnselectItem(savedTileLayout.LayoutId);
            }

            // Remove the selected layout
            if (SavedTileLayoutsProvider.RemoveTileLayout(AuthenticationProvider.CurrentCredentials.ServerConfigId, AuthenticationProvider.CurrentCredentials.Username, savedTileLayout.LayoutId))
            {
                // The tracking event is sent only when the provider reports a successful removal;
                // the local list is not touched here.
                ScMobileTracker.SendTileLayoutDeletedEvent();
            }
        }

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        public void Initialize(ILayoutSelector layoutSelector, INavigationProvider navigationProvider)
        {
            // Assigned before the checks below, so they are kept even when Initialize throws.
            LayoutSelector = layoutSelector;
            NavigationProvider = navigationProvider;

            var savedTileLayoutsProvider = SavedTileLayoutsProvider;
            if (savedTileLayoutsProvider == null)
            {
                throw new InvalidOperationException(string.Format("{0} should not be null", "SavedTileLayoutsProvider"));
            }

            var authenticationProvider = AuthenticationProvider;
            if (authenticationProvider == null)
            {
                throw new InvalidOperationException(string.Format("{0} should not be null", "AuthenticationProvider"));
            }

            // Each failing check throws InvalidOperationException naming the missing piece.
            var credentials = authenticationProvider.CurrentCredentials;
            if (credentials == null)
            {
                throw new InvalidOperationException(string.Format("{0}.{1} should not be null", "AuthenticationProvider", "CurrentCredentials"));
            }

            // Copied into a new list, so local changes never alter the provider's collection;
            // calling Initialize again replaces the list.
            m_savedTileLayouts = new List<SavedTileLayoutModel>(savedTileLayoutsProvider.GetSavedTileLayouts(credentials.ServerConfigId, credentials.Username));
        }

        /// <summary>
        /// Gets the authentication provider.
        /// </summary>
        [Dependency]
        private IAuthenticationProvider AuthenticationProvider { get; set; }

        /// <summary>
        /// Gets the ScMobile tracker.
        /// </summary>
        [Dependency]
        private IScMobileTracker ScMobileTracker { get; set; }
    }
}

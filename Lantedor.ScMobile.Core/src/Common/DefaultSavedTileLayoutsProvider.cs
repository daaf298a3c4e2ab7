/*
 * Keeps saved tile layouts per server and lowercased username in the injected persistent store,
 * and publishes a SavedTileLayoutChangedMessage after each add, update or successful removal. Each
 * changing method reads PersistentStore.SavedLayouts, changes that value and assigns it back to
 * the store property. The store is filled in by the constructor, while the message bus is resolved
 * lazily on the first publish. RemoveAllSavedLayoutsForServer writes back without publishing
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Default implementation of the ISavedTileLayoutsProvider.
    /// </summary>
    public class DefaultSavedTileLayoutsProvider : ISavedTileLayoutsProvider
    {
        #region Members

        /// <summary>
        /// Set true only after m_messageBus has been assigned inside the lock.
        /// </summary>
        private bool m_messageBusInitialized;
        private readonly object m_lockMessageBus = new object();
        private IMessageBus m_messageBus;

        #endregion

        #region Injected Properties

        /// <summary>
        /// Gets the MessageBus
        /// </summary>
        public IMessageBus MessageBus
        {
            get
            {
                // The first check skips the lock once the bus is resolved, and the second check,
                // inside the lock, keeps two threads that both passed the first one from resolving
                // twice.
                if (!m_messageBusInitialized)
                {
                    lock (m_lockMessageBus)
                    {
                        if (!m_messageBusInitialized)
                        {
                            m_messageBus = DependencyResolver.Container.Resolve<IMessageBus>();
                            m_messageBusInitialized = true;
                        }
                    }
                }
                return m_messageBus;
            }
        }

        /// <summary>
        ///  Gets or sets the persistent storage
        /// </summary>
        [Dependency]
        internal ISecurityCenterPersistentStore PersistentStore { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public DefaultSavedTileLayoutsProvider()
        {
            // Fills the [Dependency] properties such as PersistentStore, which the methods below
            // use without a null check.
            DependencyBuilderExtensions.ResolveAllDependencies(this);
        }

        #endregion

        #region ISavedLayoutsProvider

        /// <see cref="ISavedTileLayoutsProvider" />
        public void AddUpdateTileLayout(Guid serverId, string username, SavedTileLayoutModel savedTileLayout)
        {
            if (serverId == Guid.Empty)
                throw new ArgumentException("serverId");

            if (savedTileLayout == null)
                throw new ArgumentNullException("savedTileLayout");

            if (string.IsNullOrEmpty(username))
                throw new ArgumentNullException("username");

            SavedTileLayoutsModel savedTileLayouts = PersistentStore.SavedLayouts;
            // The lookup runs before the write so the message can report added versus modified;
            // usernames are lowercased, so "Alice" and "alice" share the same layouts.
            bool existing = savedTileLayouts.GetSavedTileLayouts(serverId, username.ToLowerInvariant()).Any(layout => layout.LayoutId == savedTileLayout.LayoutId);
            savedTileLayouts.AddUpdateTileLayout(serverId, username.ToLowerInvariant(), savedTileLayout);
            // The changed value is assigned back so the store receives it.
            PersistentStore.SavedLayouts = savedTileLayouts;

            List<SavedTileLayoutModel> layouts = new List<SavedTileLayoutModel>{savedTileLayout};

            // For example, a layout whose LayoutId is already saved for this user is sent only in
            // the modified list; a new one is sent only in the added list.
            if (existing)
            {
                RaiseValueChanged(null, null, layouts);
                return;
            }

            RaiseValueChanged(layouts, null, null);
        }

        /// <see cref="ISavedTileLayoutsProvider" />
        public IEnumerable<SavedTileLayoutModel> GetSavedTileLayouts(Guid serverId, string username)
        {
            if (string.IsNullOrEmpty(username))
                throw new ArgumentNullException("username");

            // Unlike the other methods, serverId is not checked here; the identity Select hands
            // back a new sequence rather than the collection returned by the model.
            return PersistentStore.SavedLayouts.GetSavedTileLayouts(serverId, username.ToLowerInvariant()).Select(tileLayout => tileLayout);
        }

        /// <see cref="ISavedTileLayoutsProvider" />
        public void RemoveAllSavedLayoutsForServer(Guid serverId)
        {
            SavedTileLayoutsModel savedTileLayouts = PersistentStore.SavedLayouts;
            savedTileLayouts.RemoveServerLayouts(serverId);
            PersistentStore.SavedLayouts = savedTileLayouts;
        }

        /// <see cref="ISavedTileLayoutsProvider" />
        public bool RemoveTileLayout(Guid serverId, string username, Guid layoutId)
        {
            if (serverId == Guid.Empty)
                throw new ArgumentException("serverId");

            if (string.IsNullOrEmpty(username))
                throw new ArgumentNullException("username");

            SavedTileLayoutsModel savedTileLayouts = PersistentStore.SavedLayouts;

            bool removed = savedTileLayouts.RemoveTileLayout(serverId, username.ToLowerInvariant(), layoutId);

            // The store is written and a message is published only when a layout was actually
            // removed; otherwise the method just returns false.
            if (removed)
            {
                PersistentStore.SavedLayouts = savedTileLayouts;
                List<Guid> layouts = new List<Guid> { layoutId };
                RaiseValueChanged(null, layouts, null);
            }
            return removed;
        }

        #endregion

        #region Message Bus

        private void RaiseValueChanged(List<SavedTileLayoutModel> addedSavedTileLayouts, List<Guid> removedSavedTileLayouts, List<SavedTileLayoutModel> modifiedSavedTileLayouts)
        {
            // Null lists are allowed because the message constructor replaces each null with an
            // empty list.
            MessageBus.Publish(new SavedTileLayoutChangedMessage(this, addedSavedTileLayouts, removedSavedTileLayouts, modifiedSavedTileLayouts));
        }

        #endregion
    }
}

/*
 * Keeps favorite entities per server and per user in memory. It loads them once from the
 * persistent store at construction and saves the whole collection back after every change. Callers
 * pass an entity or ids; the provider lowercases the user name, lets Favorites do the bookkeeping,
 * saves under Favorites.StoreKey and then publishes a FavoritesChangedMessage for each affected
 * entity. Each add, get and remove method holds m_lock, so a change, its save and its notification
 * run as one step relative to the other calls. The message bus is resolved from the dependency
 * container the first time a notification is sent.
 */
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.ScMobile.Core.Common
{
    public class DefaultFavoritesProvider : IFavoritesProvider
    {
        /// <summary>
        /// The single in-memory collection that every method reads and changes, and that is saved
        /// whole after each change.
        /// </summary>
        private readonly Favorites m_favorites;
        /// <summary>
        /// Guards m_favorites in the add, get and remove methods.
        /// </summary>
        private readonly object m_lock = new object();
        private readonly object m_lockMessageBus = new object();

        private IMessageBus m_messageBus;
        /// <summary>
        /// Set to true after the first resolve attempt, whether or not a bus was found.
        /// </summary>
        private bool m_messageBusInitialized;

        public IMessageBus MessageBus
        {
            get
            {
                // Double-checked: the outer test skips the lock once a resolve has been tried, and
                // the inner test keeps two threads from both resolving. A failed resolve is not
                // retried, so m_messageBus stays null and every later notification is dropped.
                if (!m_messageBusInitialized)
                {
                    lock (m_lockMessageBus)
                    {
                        if (!m_messageBusInitialized)
                        {
                            IMessageBus messageBus = m_messageBus;
                            if (DependencyResolver.Container.TryResolve<IMessageBus>(out messageBus))
                            {
                                m_messageBus = messageBus;
                            }

                            m_messageBusInitialized = true;
                        }
                    }
                }

                return m_messageBus;
            }
        }

        [Dependency]
        internal IPersistentStore PersistentStore { get; set; }

        /// <summary>
        /// ResolveAllDependencies must run first because it fills PersistentStore, which the load
        /// uses. If the load throws, the error is logged and the provider starts with an empty
        /// collection, which the next change saves under the same key.
        /// </summary>
        public DefaultFavoritesProvider()
        {
            this.ResolveAllDependencies();

            try
            {
                m_favorites = this.PersistentStore.Load<Favorites>(Favorites.StoreKey);
            }
            catch (Exception ex)
            {
                Logger.TraceError("Error loading favorites from the persistent store: {0}", ex.Message);

                m_favorites = new Favorites();
            }
        }

        public void AddUpdateFavorite(Guid serverId, string userName, IEntity entity)
        {
            lock (m_lock)
            {
                if (entity == null)
                {
                    throw new ArgumentNullException("entity");
                }

                if (string.IsNullOrEmpty(userName))
                {
                    throw new ArgumentNullException("userName");
                }

                // Cameras become a CameraFavorite with IsPtz copied, and other entities a plain
                // Favorite. The timestamp is set here because the helper leaves it at its default.
                var favorite = EntityToFavoriteHelper.GetFavoriteFromEntity(entity);

                favorite.Timestamp = DateTime.UtcNow;

                // Add the new camera to the favorite list.
                m_favorites.AddUpdateFavorite(serverId, userName.ToLowerInvariant(), favorite);

                // Persist the new favorites list.
                PersistentStore.Save(Favorites.StoreKey, m_favorites);

                // The message is published only after the save, while m_lock is still held.
                RaiseValueChanged(entity.Guid, true);
            }
        }

        public List<Favorite> GetFavorites(Guid serverId, string userName)
        {
            lock (m_lock)
            {
                if (string.IsNullOrEmpty(userName))
                {
                    throw new ArgumentNullException("userName");
                }

                // Lowercasing the user name here and in the other methods makes user names
                // case-insensitive, so "Alice" and "alice" share one list. Each stored entry is
                // rebuilt as a new Favorite or CameraFavorite, so adding to or removing from the
                // returned list changes nothing stored.
                return m_favorites.GetFavorites(serverId, userName.ToLowerInvariant()).Select(favorite => ClonePersistedFavorite(favorite)).ToList();
            }
        }

        public void RemoveAllFavoritesForServer(Guid serverId)
        {
            lock (m_lock)
            {
                // Drops every user's favorites for this server. Favorites throws on an empty
                // server Guid, and no FavoritesChangedMessage is published here.
                m_favorites.RemoveServerFavorites(serverId);

                PersistentStore.Save(Favorites.StoreKey, m_favorites);
            }
        }

        public void RemoveFavorite(Guid serverId, string userName, Guid entityId)
        {
            lock (m_lock)
            {
                if (string.IsNullOrEmpty(userName))
                {
                    throw new ArgumentNullException("userName");
                }

                // A missing server, user or favorite is a no-op, but the save and a message with
                // isFavorite false still follow.
                m_favorites.RemoveFavorite(serverId, userName.ToLowerInvariant(), entityId);

                // Persist the new favorites list.
                PersistentStore.Save(Favorites.StoreKey, m_favorites);

                RaiseValueChanged(entityId, false);
            }
        }

        public void RemoveFavorites(Guid serverId, string userName, IEnumerable<Guid> entityIds)
        {
            lock (m_lock)
            {
                if (string.IsNullOrEmpty(userName))
                {
                    throw new ArgumentNullException("userName");
                }

                if (entityIds == null)
                {
                    throw new ArgumentNullException("entityIds");
                }

                // All removals happen before a single save, and then one message is published for
                // each id.
                foreach (var id in entityIds)
                {
                    m_favorites.RemoveFavorite(serverId, userName.ToLowerInvariant(), id);
                }

                // Persist the new favorites list.
                PersistentStore.Save(Favorites.StoreKey, m_favorites);

                foreach (var id in entityIds)
                {
                    RaiseValueChanged(id, false);
                }
            }
        }

        /// <summary>
        /// Copies the stored fields into a new object, choosing CameraFavorite by EntityType so
        /// that IsPtz reads from the assigned ExtraInfo for cameras.
        /// </summary>
        private static Favorite ClonePersistedFavorite(Favorite persistedFavorite)
        {
            if (persistedFavorite.EntityType == EntityType.Camera)
            {
                return new CameraFavorite
                {
                    EntityType = persistedFavorite.EntityType,
                    Guid = persistedFavorite.Guid,
                    IsShared = persistedFavorite.IsShared,
                    IsSharedOverride = persistedFavorite.IsSharedOverride,
                    IsSynchronized = persistedFavorite.IsSynchronized,
                    Name = persistedFavorite.Name,
                    ExtraInfo = persistedFavorite.ExtraInfo,
                    Timestamp = persistedFavorite.Timestamp
                };
            }

            return new Favorite
            {
                EntityType = persistedFavorite.EntityType,
                Guid = persistedFavorite.Guid,
                IsShared = persistedFavorite.IsShared,
                IsSharedOverride = persistedFavorite.IsSharedOverride,
                IsSynchronized = persistedFavorite.IsSynchronized,
                Name = persistedFavorite.Name,
                ExtraInfo = persistedFavorite.ExtraInfo,
                Timestamp = persistedFavorite.Timestamp
            };
        }

        /// <summary>
        ///     Method to raise the value changed event.
        /// </summary>
        private void RaiseValueChanged(Guid entityId, bool isFavorite)
        {
            // Reads the MessageBus property, which resolves the bus on first use.
            IMessageBus messageBus;
            // Taking m_lockMessageBus here and again inside the MessageBus getter works because C#
            // locks are re-entrant on the same thread.
            lock (m_lockMessageBus)
            {
                messageBus = MessageBus;
            }

            // When no bus was resolved, the notification is silently skipped.
            messageBus?.Publish<FavoritesChangedMessage>(new FavoritesChangedMessage(this, entityId, isFavorite));
        }
    }
}

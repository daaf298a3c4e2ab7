/*
 * Base view model for a tile that shows one entity and tracks whether that entity is a favorite.
 * The constructor reads the current user's favorites for the server config to set IsFavorite. It
 * then subscribes to the favorites provider's message bus. Messages about the same entity Guid
 * update IsFavorite and invoke the optional FavoriteChangedAction. AddAsFavorite and
 * RemoveAsFavorite pass the current credentials and entity to the provider.
 */
using System;
using System.Linq;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.ViewModels;

namespace Lantedor.ScMobile.Core
{
    public abstract class EntityTileViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Becomes true on the first Dispose(bool) call so that derived overrides can check it.
        /// </summary>
        protected bool m_disposed;
        
        private MessageBusHandler<FavoritesChangedMessage> m_favoritesChangedHandler;

        public IEntity Entity { get; private set; }
        public Action<FavoritesChangedMessage> FavoriteChangedAction { get; set; }
        public bool IsFavorite { get; set; }
        /// <summary>
        /// Evaluated on every read from the current connection's server information; nothing is
        /// cached.
        /// </summary>
        public bool ServerSideTimeZoneInfoAvailable =>
            ScMobileApiLevelHelper.IsApiAvailable(ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation, ServerApiCapabilities.TimezoneInfoQuery);

        [Dependency]
        internal IFavoritesProvider FavoritesProvider { get; set; }

        protected EntityTileViewModel(IEntity entity, Guid connectionId): base(connectionId)
		{
            if (entity == null) {
                throw new ArgumentNullException("entity");
            }
            Entity = entity;
            
			// With no credentials, IsFavorite stays false, but the subscription below still
			// happens.
			if (AuthenticationProvider.CurrentCredentials != null)
			{
                var favs = FavoritesProvider.GetFavorites(AuthenticationProvider.CurrentCredentials.ServerConfigId, AuthenticationProvider.CurrentCredentials.Username);
				// Favorites are matched by Guid only.
				IsFavorite = favs.Any((fav) => fav.Guid == entity.Guid);
			}

            m_favoritesChangedHandler = new MessageBusHandler<FavoritesChangedMessage>(OnFavoritesChanged);
            FavoritesProvider.MessageBus.Subscribe(m_favoritesChangedHandler);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call changes state; later calls do nothing.
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        ~EntityTileViewModel()
        {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        private void OnFavoritesChanged(FavoritesChangedMessage message)
        {
            // Messages for other entities are ignored; the comparison uses the current Entity, so
            // it follows UpdateEntity.
            if (message.EntityId == Entity.Guid)
            {
                // Update view model
                IsFavorite = message.IsFavorite;

                // Invoke callback if set to update UI
                if(FavoriteChangedAction != null)
                {
                    // Runs after IsFavorite is set, so the callback sees the new value.
                    FavoriteChangedAction(message);
                }
            }
        }

        /// <summary>
        /// Requires CurrentCredentials to be non-null. IsFavorite is not changed here; it changes
        /// only through OnFavoritesChanged.
        /// </summary>
        public virtual void AddAsFavorite()
		{
            FavoritesProvider.AddUpdateFavorite(
                AuthenticationProvider.CurrentCredentials.ServerConfigId, 
                AuthenticationProvider.CurrentCredentials.Username, 
                Entity);
        }

        public void RemoveAsFavorite()
		{
            FavoritesProvider.RemoveFavorite(
                AuthenticationProvider.CurrentCredentials.ServerConfigId, 
                AuthenticationProvider.CurrentCredentials.Username,
                Entity.Guid);
        }

        /// <summary>
        /// Replaces the entity without recomputing IsFavorite; later favorite messages are matched
        /// against the new Guid.
        /// </summary>
        protected void UpdateEntity(IEntity entity)
        {
            Entity = entity;
        }
    }
}

/*
 * Holds every favorite, grouped first by server Guid and then, through ServerFavorites, by user
 * name; the favorites provider loads and saves this object whole under StoreKey. Adding and
 * removing throw on an empty server Guid, a null or empty user name, or an empty favorite or
 * entity Guid. Lookups for an unknown server or user return an empty list or do nothing. User
 * names are used exactly as given, so any case handling is up to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    [DataContract]
    public class Favorites
    {
        public const string StoreKey = "Favorites";

        [DataMember]
        public Dictionary<Guid, ServerFavorites> FavoriteCollections { get; set; }

        public Favorites()
        {
            FavoriteCollections = new Dictionary<Guid, ServerFavorites>();
        }

        public void AddUpdateFavorite(Guid serverId, string userName, Favorite favorite)
        {
            if (serverId == Guid.Empty)
            {
                throw new ArgumentException("serverId cannot be empty", "serverId");
            }

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            if (favorite == null)
            {
                throw new ArgumentNullException("favorite");
            }

            if (favorite.Guid == Guid.Empty)
            {
                throw new ArgumentException("Guid of favorite cannot be empty", "favorite");
            }

            ServerFavorites serverFavorites;
            // A server gets its bucket when its first favorite is added.
            if (!FavoriteCollections.TryGetValue(serverId, out serverFavorites))
            {
                serverFavorites = new ServerFavorites
                {
                    ServerId = serverId
                };
                FavoriteCollections.Add(serverId, serverFavorites);
            }

            serverFavorites.AddUpdateFavorite(userName, favorite);
        }

        public List<Favorite> GetFavorites(Guid serverId, string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            ServerFavorites serverFavorites;
            if (!FavoriteCollections.TryGetValue(serverId, out serverFavorites))
            {
                // The empty lists returned here are not added to the collection, so filling them
                // stores nothing.
                return new List<Favorite>();
            }

            List<Favorite> favorites;
            if (!serverFavorites.Favorites.TryGetValue(userName, out favorites))
            {
                return new List<Favorite>();
            }

            // This is the stored list itself, so changing it changes the collection.
            return favorites;
        }

        public void RemoveFavorite(Guid serverId, string userName, Guid entityId)
        {
            if (serverId == Guid.Empty)
            {
                throw new ArgumentException("serverId cannot be empty", "serverId");
            }

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            if (entityId == Guid.Empty)
            {
                throw new ArgumentException("entityId cannot be empty", "entityId");
            }

            ServerFavorites serverFavorites;
            if (!FavoriteCollections.TryGetValue(serverId, out serverFavorites))
            {
                return;
            }

            List<Favorite> favorites;
            if (!serverFavorites.Favorites.TryGetValue(userName, out favorites))
            {
                return;
            }

            // Only the first favorite with this Guid is removed.
            var favoriteToRemove = favorites.FirstOrDefault(fav => fav.Guid == entityId);

            if (favoriteToRemove != null)
            {
                favorites.Remove(favoriteToRemove);
            }
        }

        public void RemoveServerFavorites(Guid serverId)
        {
            if (serverId == Guid.Empty)
            {
                throw new ArgumentException("serverId cannot be empty", "serverId");
            }

            // Removing an unknown server does nothing, because Dictionary.Remove simply returns
            // false.
            FavoriteCollections.Remove(serverId);
        }
    }
}

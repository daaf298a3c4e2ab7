/*
 * Keeps one server's favorites as a list per user name; the Favorites collection stores one of
 * these under each server Guid. Adding a favorite replaces any existing favorite with the same
 * Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    [DataContract]
    public class ServerFavorites
    {
        [DataMember(Name = "Favorites")]
        public Dictionary<string, List<Favorite>> Favorites { get; set; }

        [DataMember(Name = "ServerId")]
        public Guid ServerId { get; set; }

        public ServerFavorites()
        {
            Favorites = new Dictionary<string, List<Favorite>>();
        }

        public void AddUpdateFavorite(string userName, Favorite favorite)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            if (favorite.Guid == Guid.Empty)
            {
                throw new ArgumentException("Favorite's guid cannot be empty", "favorite");
            }

            // Delete if existing.
            RemoveFavorite(userName, favorite.Guid);

            // The old entry is removed first and the new one is appended, so an updated favorite
            // moves to the end of the user's list. A user's list is created on the first add.
            List<Favorite> favoritesList;
            if (!Favorites.TryGetValue(userName, out favoritesList))
            {
                favoritesList = new List<Favorite>();
                Favorites.Add(userName, favoritesList);
            }

            favoritesList.Add(favorite);
        }

        public void RemoveFavorite(string userName, Guid entityGuid)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            if (entityGuid == Guid.Empty)
            {
                throw new ArgumentException("entityGuid cannot be empty", "entityGuid");
            }

            List<Favorite> favorite;
            if (Favorites.TryGetValue(userName, out favorite))
            {
                // Removes only the first match, and the user's key stays in the dictionary even
                // when its list becomes empty.
                var match = favorite.FirstOrDefault(x => x.Guid == entityGuid);
                if (match != null)
                {
                    favorite.Remove(match);
                }
            }
        }
    }
}

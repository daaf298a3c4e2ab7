/*
 * Checks whether a camera entity still exists on the server and reads or removes favorites and
 * thumbnails through injected providers, keyed by the current credentials' server configuration id
 * and, for favorites, the user name. EntityExists allows one check at a time: it creates
 * m_entityExistsCts under m_lock, InternalGetCameraInfo reads that source's token for the camera
 * info request, and the finally block clears it. The result is a tuple of a three-state existence
 * flag and the error behind it.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.ViewModels
{
    public class FavoritesViewModel : ViewModelBase
    {
        private readonly object m_lock = new object();

        /// <summary>
        /// Non-null only while an EntityExists call is running; it acts as the busy flag and
        /// supplies the request's cancellation token.
        /// </summary>
        private CancellationTokenSource m_entityExistsCts;

        [DependencyAttribute]
        public IFavoritesProvider FavoritesProvider { get; set; }

        [DependencyAttribute]
        public IThumbnailProvider ThumbnailProvider { get; set; }

        public FavoritesViewModel(Guid connectionId = default) : base(connectionId)
        {
        }

        /// <summary>
        /// Checks the specified entity if it exists on the server. If there's a network or server error, the method returns null.
        /// </summary>
        /// <param name="entityId">The entity identifier.</param>
        /// <param name="entityType">Type of the entity.</param>
        /// <returns>
        /// True if the entity exist otherwise false. Null if a network error occured or the entity type is not supported
        /// </returns>
        /// <exception cref="ArgumentException">entityId shouldn't be an Empty guid</exception>
        /// <exception cref="NotSupportedException">Entity type not supported</exception>
        public async Task<Tuple<bool?, Exception>> EntityExists(Guid entityId, EntityType entityType)
        {
            if (entityId == Guid.Empty)
            {
                throw new ArgumentException("EntityId cannot be empty", "entityId");
            }

            // The check and the assignment share one lock, so two concurrent calls cannot both
            // pass the null test.
            lock (m_lock)
            {
                if (m_entityExistsCts != null)
                {
                    // Thrown before the try block, so it reaches the caller, like the empty-id
                    // ArgumentException.
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operataion before attempting a new one.");
                }

                m_entityExistsCts = new CancellationTokenSource();
            }

            try
            {
                // Identify the type to know the proper command to use
                if (entityType == EntityType.Camera)
                {
                    // The camera info request doubles as an existence probe: success means true,
                    // and a recognised server error means false.
                    var result = await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo, (conInfo) => InternalGetCameraInfo(conInfo, entityId));

                    if (result.Succeeded)
                    {
                        return Tuple.Create<bool?, Exception>(true, result.Error);
                    }
                    
                    var restApiResponseException = result.Error as RestApiResponseException;

                    // Any error that is not a REST response error leaves existence unknown (null),
                    // with the error returned for the caller.
                    if (restApiResponseException == null)
                    {
                        return Tuple.Create<bool?, Exception>(null, result.Error);
                    }

                    // Only this error code with this exact English message counts as deleted. Any
                    // other server error returns null.
                    if (restApiResponseException.ErrorCode == (int)ScMobileRestApiErrorCode.SecurityCenterError && restApiResponseException.Message.Equals("The selected entity has been deleted or is not available."))
                    {
                        return Tuple.Create<bool?, Exception>(false, null);
                    }

                    return Tuple.Create<bool?, Exception>(null, result.Error);
                }
                
                // This is caught by the handler below, so callers get (null,
                // NotSupportedException) rather than an exception.
                throw new NotSupportedException("Entity type not supported for this call.");
            }
            catch (Exception ex)
            {
                Logger.TraceDebug("FavoritesViewModel - EntityExists failed : {0}", ex);

                return Tuple.Create<bool?, Exception>(null, ex);
            }
            finally
            {
                lock (m_lock)
                {
                    // Cleared on every exit path, including exceptions, so a failed check does not
                    // block the next one.
                    m_entityExistsCts = null;
                }
            }
        }

        public List<Favorite> GetFavorites()
        {
            // Throws if AuthenticationProvider or its CurrentCredentials is null, since both are
            // dereferenced without a check. The same holds for the methods below.
            return FavoritesProvider.GetFavorites(AuthenticationProvider.CurrentCredentials.ServerConfigId, AuthenticationProvider.CurrentCredentials.Username);
        }

        public byte[] GetThumbnail(Guid entityId)
        {
            if (entityId == Guid.Empty)
            {
                throw new ArgumentException("entityId can not be empty", "entityId");
            }

            // Thumbnails are keyed by server configuration and entity only, not by user.
            return ThumbnailProvider.GetThumbnail(AuthenticationProvider.CurrentCredentials.ServerConfigId, entityId);
        }

        public void RemoveFavorite(Guid entityId)
        {
            FavoritesProvider.RemoveFavorite(AuthenticationProvider.CurrentCredentials.ServerConfigId, AuthenticationProvider.CurrentCredentials.Username, entityId);
        }

        public void RemoveFavorites(IEnumerable<Guid> entityIds)
        {
            FavoritesProvider.RemoveFavorites(AuthenticationProvider.CurrentCredentials.ServerConfigId, AuthenticationProvider.CurrentCredentials.Username, entityIds);
        }

        private Task<RestApiCommandResult<CameraInfoCommandResult>> InternalGetCameraInfo(ConnectionInfo connectionInfo, Guid cameraId)
        {
            var command = new CameraInfoCommand(connectionInfo, cameraId);

            // Any existing Accept-Language header is replaced by a single "en" value. EntityExists
            // compares the returned error message with an English string.
            if (command.DefaultRequestHeaders.ContainsKey("Accept-Language"))
            {
                command.DefaultRequestHeaders.Remove("Accept-Language");
            }
            command.DefaultRequestHeaders.Add("Accept-Language", new System.Collections.ObjectModel.Collection<string> { "en" });

            // Relies on EntityExists having set m_entityExistsCts first. Called on its own, this
            // throws on a null source.
            return command.ExecuteAsync(m_entityExistsCts.Token);
        }
    }
}

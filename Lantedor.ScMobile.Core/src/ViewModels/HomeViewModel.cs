using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi.Commands;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// MUST be lock protected!
        /// </summary>
        TaskCompletionSource<int> m_entityExistsCancelTaskCompletionSource;

        /// <summary>
        /// MUST be lock protected!
        /// </summary>
        CancellationTokenSource m_entityExistsCts;

        readonly object m_lock = new object();

        #endregion Fields

        #region Dependency properties

        [Dependency]
        public IFavoritesProvider FavoritesProvider { get; set; }

        [Dependency]
        public Common.IThumbnailProvider ThumbnailProvider { get; set; }

        #endregion Dependency properties

		#region Ctor

        public HomeViewModel(Guid connectionId = default(Guid))
            : base(connectionId)
        {
        }

        #endregion Ctor

        #region Methods

        public override void Cancel()
        {
            base.Cancel();

            lock (m_lock)
            {
                // Signals cancellation only and does not wait for a running check to finish; use
                // CancelAsync to wait.
                m_entityExistsCts?.Cancel();
            }
        }

        public override Task CancelAsync()
        {
            var baseCancel = base.CancelAsync();

			Task thisCancel;
			lock (m_lock)
			{
				if (m_entityExistsCts != null)
				{
					if (m_entityExistsCancelTaskCompletionSource == null)
						throw new Exception("Inconsistent states: m_entityExistsCts vs m_entityExistsCancelTaskCompletionSource");

					// The task is taken before cancelling; it completes only when EntityExists
					// reaches its finally block, so CancelAsync waits for the running check to
					// fully finish.
					thisCancel = m_entityExistsCancelTaskCompletionSource.Task;
					m_entityExistsCts.Cancel();
				}
				else
				{
					// No check is running, so there is nothing to wait for.
					thisCancel = Task.FromResult(0);
				}
			}

			// Completes when both the base cancellation and any running existence check have
			// finished.
			return Task.WhenAll(baseCancel, thisCancel);
        }

        /// <summary>
        /// Checks if an entity still exists.  This method requests the backend server for information about an
        /// entity and determines if that information is available.
        /// </summary>
        /// <param name="entityId">ID of the entity to test.</param>
        /// <param name="entityType">Requires the entity type to indicate what kind of test is to be executed.</param>
        /// <returns>
        /// Returns 2 values in a tuple.  The first is true if the entity still exists, false if the entity does not exist,
        /// like if it was deleted or changed significantly (ex., the camera was re-created with a new ID, etc.),
        /// and null if the entity existence could not be determined.
        /// The second value is the exception if the entity existence could not be determined by the method.
        /// </returns>
        public async Task<Tuple<bool?, Exception>> EntityExists(Guid entityId, EntityType entityType)
        {
            // This check runs before the try block, so an empty ID throws to the caller rather
            // than being returned in the tuple.
            if (entityId == Guid.Empty)
                throw new ArgumentException("entityId cannot be empty", nameof(entityId));

            lock (m_lock)
            {
                // Only one existence check may run at a time; a non-null token source means one is
                // in progress.
                if (m_entityExistsCts != null)
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");

                m_entityExistsCts = new CancellationTokenSource();
				m_entityExistsCancelTaskCompletionSource = new TaskCompletionSource<int>();
			}

			try
            {
                // Only cameras are supported; other types throw NotSupportedException, which the
                // catch below turns into a (null, exception) result instead of propagating.
                if (entityType == EntityType.Camera)
                {
                    var res = await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo, conInfo => InternalGetCameraInfo(conInfo, entityId));

                    if (res.Succeeded)
                        return Tuple.Create<bool?, Exception>(true, null);
                    else if (res.Error is RestApiResponseException ex &&
                             ex.ErrorCode == (int)ScMobileRestApiErrorCode.SecurityCenterError &&
                             ex.Message == "The selected entity has been deleted or is not available.")
                        return Tuple.Create<bool?, Exception>(false, null);
                    else //Another error occured. We should not assume that the entity still exists, nor that it does not. 
                        return Tuple.Create<bool?, Exception>(null, res.Error);
                }
                else
                    throw new NotSupportedException("Entity type not supported for this call.");
            }
            catch(Exception e)
            {
                // Every failure, including cancellation, is reported as "undetermined" together
                // with its exception.
                Logger.TraceDebug("HomeiewModel - EnityExists failed : {0}", e);

                return Tuple.Create<bool?, Exception>(null, e);
            }
            finally
            {
                // The completion source is captured before the fields are cleared so it can still
                // be completed afterwards, outside the lock, releasing any CancelAsync caller
                // waiting on it.
                var cancelTaskCompletionSource = m_entityExistsCancelTaskCompletionSource;

                lock (m_lock)
                {
                    m_entityExistsCts = null;
					m_entityExistsCancelTaskCompletionSource = null;
                }

                cancelTaskCompletionSource.TrySetResult(0);
            }
        }

        public List<Favorite> GetFavorites()
        {
            var provider = FavoritesProvider;
            var creds = AuthenticationProvider.CurrentCredentials;

            // Without credentials an empty list is returned instead of throwing.
            if (creds != null)
            {
                return provider.GetFavorites(creds.ServerConfigId, creds.Username);
            }
            else
            {
                Logger.TraceError("Invalid state for HomeViewModel.GetFavorites(): AuthenticationProvider.CurrentCredentials is null");
                return new List<Favorite>();
            }
        }

        public byte[] GetThumbnail(Guid entityId)
        {
            if (entityId == Guid.Empty)
                throw new ArgumentException("entityId can not be empty", nameof(entityId));

            return ThumbnailProvider.GetThumbnail(AuthenticationProvider.CurrentCredentials.ServerConfigId, entityId);
        }

        /// <summary>
        /// Removes an item from favorite.
        /// </summary>
        /// <param name="entityId">ID of the item to remove</param>
        public void RemoveFavorite(Guid entityId)
        {
            var provider = FavoritesProvider;
            var creds = AuthenticationProvider.CurrentCredentials;

            provider.RemoveFavorite(creds.ServerConfigId, creds.Username, entityId);
        }

        #endregion Methods


		#region Private helpers

		private Task<RestApiCommandResult<CameraInfoCommandResult>> InternalGetCameraInfo(
					ConnectionInfo connectionInfo, Guid cameraId)
		{
			var command = new CameraInfoCommand(connectionInfo, cameraId);
			// Any existing Accept-Language is replaced with "en" so the server's error message is
			// in English, because the caller compares that message text literally.
			if (command.DefaultRequestHeaders.ContainsKey("Accept-Language"))
				command.DefaultRequestHeaders.Remove("Accept-Language");
			command.DefaultRequestHeaders.Add("Accept-Language", new Collection<string> { "en" });

			// The token comes from the field set by EntityExists, so this helper is only valid
			// while a check is in progress.
			return command.ExecuteAsync(m_entityExistsCts.Token);
		}
		#endregion
	}
}

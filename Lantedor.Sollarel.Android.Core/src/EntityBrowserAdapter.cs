using Lantedor.Mobile.Core.Extensions;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
	/// <summary>
	/// Base class that represents a generic <see cref="EntityBrowserAdapter"/>
	/// </summary>
	public abstract class EntityBrowserAdapter : ArrayAdapter<ISollarelEntity>, IEntityActionsManager
	{
		#region Fields 
		/// <summary>
		/// Activity containing the view where the items are displayed
		/// </summary>
		protected Activity m_context;

		/// <summary>
		/// Handler for dropped entity message
		/// </summary>
		protected readonly MessageBusHandler<EntityDroppedEvent> m_handlerEntityDropped;

		/// <summary>
		/// Handler for selected entity message
		/// </summary>
		protected readonly MessageBusHandler<EntitySelectedEvent> m_handlerEntitySelected;

		/// <summary>
		/// Handler for the unselected entity message
		/// </summary>
		protected readonly MessageBusHandler<EntityUnselectedEvent> m_handlerEntityUnselected;

		/// <summary>
		/// Handler for switch to live event
		/// </summary>
		protected readonly MessageBusHandler<SwitchToLiveEvent> m_handlerSwitchToLive;

		/// <summary>
		/// Handler for switch to playback event
		/// </summary>
		protected readonly MessageBusHandler<SwitchToPlaybackEvent> m_handlerSwitchToPlayback;

		/// <summary>
		/// Subscription token for dropped entity messages
		/// </summary>
		protected readonly SubscriptionToken m_tokenEntityDropped;

		/// <summary>
		/// Subscription token for selected entity message
		/// </summary>
		protected readonly SubscriptionToken m_tokenEntitySelected;

		/// <summary>
		/// Token to support release subscription to unselecting entity message
		/// </summary>
		protected readonly SubscriptionToken m_tokenEntityUnselected;

		/// <summary>
		/// Token to support release subscription to switch to live event
		/// </summary>
		protected readonly SubscriptionToken m_tokenSwitchToLive;

		/// <summary>
		/// Token to support release subscription to switch to playback event
		/// </summary>
		protected readonly SubscriptionToken m_tokenSwitchToPlayback;

		/// <summary>
		/// When true indicate that this class has been disposed
		/// </summary>
		protected bool m_disposed;

		/// <summary>
		/// Browser associated with this view model
		/// </summary>
		protected IEntityBrowser m_entityBrowser;

		/// <summary>
		/// Message bus handler for when a new thumbnail is available
		/// </summary>
		protected MessageBusHandler<ThumbnailAddedOrUpdatedMessage> m_thumbnailsAddedOrUpdatedHandler;

		/// <summary>
		/// Token to support release subscription to thumbnail added or updated messages
		/// </summary>
		private SubscriptionToken m_tokenThumbnailsAddedOrUpdated;

		/// <summary>
		/// Lock to ensure that thumbnails are fetched one by one 
		/// </summary>
		protected readonly object m_thumbnailsLock = new object();
		
		/// <summary>
		/// Represent the current view model that contains the entities to show
		/// </summary>
		protected IEntityBrowserViewModel m_viewModel;

		/// <summary>
		/// Store the list of EntityViewHolder. It's used to clean their resources.
		/// </summary>
		protected Dictionary<string, EntityViewHolder> m_viewHolders = new Dictionary<string, EntityViewHolder>();
		#endregion

		#region Properties
		/// <summary>
		/// Gets the authenticator provider
		/// </summary>
		public ISollarelAuthenticationProvider AuthenticatorProvider { get; set; }

		/// <summary>
		/// Gets the count of items in the collection.
		/// </summary>
		public override int Count
		{
			// Counts the view model's own list rather than the adapter's copy, so items added by
			// GetNextPage show without calling Add on the adapter.
			get { return m_viewModel.Items.Count(); }
		}

		/// <summary>
		/// Gets the persistence store shared by entire app.
		/// </summary>
		[Dependency]
		public IPersistentStore PersistentStore { get; set; }

		/// <summary>
		/// Gets the thumbnail provider shared by entire app.
		/// </summary>
		public IThumbnailProvider ThumbnailProvider { get; set; }

		/// <summary>
		/// Entity adapter
		/// </summary>
		public IEntityBrowserViewModel ViewModel
		{
			get { return m_viewModel; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Construct an <see cref="EntityBrowserAdapter"/> instance that will adapt the entities in <paramref name="viewModel"/> to be display into a view of type entityBrowserLayoutId.
		/// </summary>
		/// <param name="context">Activity containing the view where the items are displayed</param>
		/// <param name="viewModel">Entity browser view model that provides the data</param>
		/// <param name="browser">Browser instance associated to this adapter</param>
		/// <param name="entityBrowserItemLayoutId">Layout id for an entity item in the browser</param>
		protected EntityBrowserAdapter(Activity context, IEntityBrowserViewModel viewModel, IEntityBrowser browser, int entityBrowserItemLayoutId)
			: base(context, entityBrowserItemLayoutId, viewModel.Items)  
		{
			// The base constructor has already read viewModel.Items, so a null viewModel throws a
			// NullReferenceException there before this check runs.
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			if (viewModel == null)
			{
				throw new ArgumentNullException("viewModel");
			}

			if (browser == null)
			{
				throw new ArgumentNullException("browser");
			}

			m_context = context;

			m_viewModel = viewModel;

			m_entityBrowser = browser;

			// Create handler for the entities selection events
			m_handlerEntitySelected = new MessageBusHandler<EntitySelectedEvent>(e => RefreshAfterSelectionUpdate());

			m_handlerEntityUnselected = new MessageBusHandler<EntityUnselectedEvent>(e => RefreshAfterSelectionUpdate());

			m_handlerEntityDropped = new MessageBusHandler<EntityDroppedEvent>(e => RefreshAfterSelectionUpdate());

			m_handlerSwitchToLive = new MessageBusHandler<SwitchToLiveEvent>(e => RefreshAfterSelectionUpdate());

			m_handlerSwitchToPlayback = new MessageBusHandler<SwitchToPlaybackEvent>(e => RefreshAfterSelectionUpdate());

			m_tokenEntitySelected = m_viewModel.Selector.EventsBus.Subscribe(m_handlerEntitySelected);

			m_tokenEntityUnselected = m_viewModel.Selector.EventsBus.Subscribe(m_handlerEntityUnselected);

			m_tokenSwitchToLive = m_viewModel.Selector.EventsBus.Subscribe(m_handlerSwitchToLive);

			m_tokenSwitchToPlayback = m_viewModel.Selector.EventsBus.Subscribe(m_handlerSwitchToPlayback);

			m_tokenEntityDropped = m_viewModel.Selector.EventsBus.Subscribe(m_handlerEntityDropped);

			// Services are resolved here even though PersistentStore is marked for injection, so
			// they are set once this constructor returns.
			ThumbnailProvider = DependencyResolver.Container.Resolve<IThumbnailProvider>();

			PersistentStore = DependencyResolver.Container.Resolve<IPersistentStore>();

			AuthenticatorProvider = DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>();

			m_thumbnailsAddedOrUpdatedHandler = new MessageBusHandler<ThumbnailAddedOrUpdatedMessage>(OnThumbnailsAddedOrUpdated);

			// The token from this subscription is kept so Dispose releases it; a message already
			// in flight can still fire after disposal, and the m_disposed checks in the UI
			// callbacks guard against that.
			m_tokenThumbnailsAddedOrUpdated = ThumbnailProvider.MessageBus.Subscribe(m_thumbnailsAddedOrUpdatedHandler);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Dispose method to implement disposable pattern
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				// if disposing then dispose member children
				if (disposing)
				{
					// Holders are disposed only when called from Dispose; on the finalizer path
					// they may already be collected.
					m_viewHolders.ForEach(kvp =>
					{
						kvp.Value.Dispose();
					});
				}

				m_tokenEntitySelected.Dispose();

				m_tokenEntityUnselected.Dispose();

				m_tokenEntityDropped.Dispose();

				m_tokenSwitchToLive.Dispose();

				m_tokenSwitchToPlayback.Dispose();

				m_tokenThumbnailsAddedOrUpdated.Dispose();

				// After this, Count, Clear, Select and LoadNextPage throw NullReferenceException,
				// so callers must stop using the adapter once it is disposed.
				m_viewModel = null;

				m_viewHolders.Clear();

				m_disposed = true;
			}

			// Called on every Dispose, even repeated ones, so the base class decides whether a
			// second call is harmless.
			base.Dispose(disposing);
		}

		/// <summary>
		/// Remove all items from entity adapter
		/// </summary>
		public override void Clear()
		{
			// The view model is reset before the base Clear, so the shared list is already empty
			// when the base adapter clears it.
			m_viewModel.Reset();

			m_viewHolders.ForEach(kvp =>
			{
				kvp.Value.Dispose();
			});

			m_viewHolders.Clear();

			base.Clear();
		}

		/// <summary>
		/// Get the data item id at the specified position.
		/// </summary>
		/// <param name="position">Item position</param>
		/// <returns></returns>
		public override long GetItemId(int position)
		{
			// Ids are positions, so an id stays valid only until the list is reset or navigated.
			return position;
		}

		/// <summary>
		/// Get the next page of entities
		/// </summary>
		public async Task<string> LoadNextPage()
		{
			// A local copy keeps the view model in use even if Dispose sets m_viewModel to null
			// during the await.
			IEntityBrowserViewModel vm = m_viewModel;
			if (!await vm.GetNextPage())
			{
				// Returns null on success and an error message otherwise, so callers test for null
				// rather than for an empty string.
				return vm.LastOperationError;
			}

			return null;
		}

		/// <summary>
		/// Select entity action, select a camera or navigate into an entity if possible
		/// </summary>
		/// <param name="sollarelEntity">Target</param>
		public virtual void Select(ISollarelEntity sollarelEntity)
		{
			if (sollarelEntity == null)
				return;

			// A SecurityCenter entity is a camera, so it is selected rather than navigated into.
			if (sollarelEntity.SollarelEntityType == SollarelEntityType.SecurityCenterEntity)
			{
				var camera = sollarelEntity as SollarelSecurityCenterEntity;

				if (camera != null && m_viewModel.Selector.CanSelect(camera.SecurityCenterEntity))
				{
					// Default selection is live. If there's a primary camera, the selection takes the same mode (live / playback).
					var otherCamera = m_viewModel.Selector.SelectedItems.FirstOrDefault();

					// otherCamera is a key/value pair, so FirstOrDefault on an empty selection
					// yields a null Value and not a null pair. This picks live unless the first
					// selected camera is in playback, for example one playback camera makes the
					// new one playback too.
					var properties = (otherCamera.Value == null || ((CameraSelectionProperties)otherCamera.Value).IsLive)
						? new CameraSelectionProperties(camera.SecurityCenterEntity, true, DateTime.MinValue, m_viewModel.CurrentMobileConnectionId)
						: new CameraSelectionProperties(camera.SecurityCenterEntity, false, DateTime.MinValue, m_viewModel.CurrentMobileConnectionId);

					m_viewModel.Selector.SelectItem(properties);
				}
			}
			else if (m_viewModel.CanNavigate(sollarelEntity))
			{
				m_viewModel.Navigate(sollarelEntity);
				// Navigate clears the items, so the view is refreshed before the browser reloads.
				NotifyDataSetChanged();
				m_entityBrowser.Refresh();
			}
		}

		/// <summary>
		/// Get the thumbnail associated with the entity id
		/// </summary>
		protected Bitmap GetThumbnail(Guid entityId, Bitmap bitmapToRecycle)
		{
			// An empty id never has a thumbnail, so this returns null without calling the
			// provider.
			if(entityId != Guid.Empty)
			{
				// Fetch thumbnails one by one because the thumbnail tool is singleton and the method GetThumbnail get and store the thumbnail at the same time
				try
				{
					lock (m_thumbnailsLock)
					{
						Guid serverConfigId = AuthenticatorProvider.CurrentSollarelCredentials.ServerConfigId;

						var thumbnailBytes = ThumbnailProvider.GetThumbnail(serverConfigId, entityId);

						if(thumbnailBytes != null && thumbnailBytes.Length > 0)
						{
							var bitmap = BitmapFactory.DecodeByteArray(thumbnailBytes, 0, thumbnailBytes.Length);
							
							// The old bitmap is recycled only after the new one decodes, so the
							// view is not left with a recycled bitmap. With no data or a failure,
							// the old bitmap is left as it is and null comes back.
							if(bitmapToRecycle != null)
							{
								bitmapToRecycle.Recycle();
								bitmapToRecycle.Dispose();
							}
							
							return bitmap;
						}
					}
				}
				catch (Exception ex)
				{
					Logger.TraceError("Failed to get thumbnail in entity browser: {0}", ex);
				}
			}
			
			return null;
		}

		/// <summary>
		/// Notify on the ui thread that the data set has changed
		/// </summary>
		protected void RefreshAfterSelectionUpdate()
		{
			// Message bus events can arrive on any thread, but NotifyDataSetChanged must run on
			// the UI thread.
			m_context.RunOnUiThread(() =>
			{
				try
				{
					// Checked inside the posted action because disposal may happen between posting
					// and running.
					if (!m_disposed)
					{
						NotifyDataSetChanged();
					}
				}
				catch (ArgumentException)
				{
					// The entity browser could be disposing at the same time
				}
				catch (ObjectDisposedException)
				{
					// The entity browser might getting destroyed
				}
			});
		}

		/// <summary>
		/// Handle new thumbnails arrived event
		/// </summary>
		private void OnThumbnailsAddedOrUpdated(ThumbnailAddedOrUpdatedMessage message)
		{
			try
			{
				// Wrapped in a try because posting to an activity that is being torn down can
				// throw.
				m_context.RunOnUiThread(() =>
				{
					try
					{
						if (!m_disposed)
						{
							NotifyDataSetChanged();
						}
					}
					catch (ArgumentException) // IndexOutOfBoundsException is an ArgumentException
					{
						// The entity browser could be disposing at the same time
					}
					catch (ObjectDisposedException)
					{
						// The entity browser might getting destroyed
					}
				});
			}
			catch (Exception ex)
			{
				Logger.TraceError("Failed to update thumbnail in entity browser: {0}", ex);
			}
		}
		#endregion
	}
}

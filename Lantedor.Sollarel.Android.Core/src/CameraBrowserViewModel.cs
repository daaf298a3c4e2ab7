using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Sollarel.Mobile.Core;
using Lantedor.Sollarel.Mobile.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Lantedor.Sollarel.Mobile.Core.ViewModels;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.Sollarel.Android.Core
{
	/// <summary>
	/// Browser view model that handles camera entities
	/// </summary>
	public class CameraBrowserViewModel : IEntityBrowserViewModel
	{
		#region Fields
		/// <summary>
		/// View model that serves the information
		/// </summary>
		private ISollarelEntityListViewModel m_entityListModel;

		/// <summary>
		/// Contains list of entities of the current page
		/// </summary>
		private List<ISollarelEntity> m_entities = new List<ISollarelEntity>();

		/// <summary>
		/// Sync multi accessed collections and locks.
		/// Used explicitly for the entities list of the cameraBrowserViewModel
		/// </summary>
		private object m_lock = new object();

		/// <summary>
		/// Store the list of navigation
		/// </summary>
		private List<ISollarelEntity> m_navigationList = new List<ISollarelEntity>();

		/// <summary>
		/// Parent entity given at construction, queried again once the navigation list is empty
		/// </summary>
		private ISollarelEntity m_rootParentEntity;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the browser current level (Sites or clients)
		/// </summary>
		public SollarelEntityBrowserLevel CurrentLevel
		{
			// Site is the default level when no list model is set.
			get { return m_entityListModel != null ? m_entityListModel.CurrentLevel : SollarelEntityBrowserLevel.ClientAccounts; }
		}

		/// <summary>
		/// Gets the current mobile connection id
		/// </summary>
		public Guid CurrentMobileConnectionId
		{
			get
			{
				// Unlike CurrentLevel, this has no null guard, although the constructor rejects a
				// null model.
				return m_entityListModel.CurrentMobileConnectionId;
			}
		}

		/// <summary>
		/// Gets the current page number
		/// </summary>
		public int CurrentPage { get; private set; }

		/// <summary>
		/// Gets The items loaded in the collection
		/// </summary>
		public IList<ISollarelEntity> Items
		{
			// Returns the live list that the adapter also uses, so changes here show in the
			// adapter without copying.
			get { return m_entities; }
		}

		/// <summary>
		/// Gets the last operation error
		/// </summary>
		public String LastOperationError { get; private set; }

		/// <summary>
		/// Gets the queried entity
		/// </summary>
		public ISollarelEntity NavigatedParentEntity { get; private set; }

		/// <summary>
		/// Gets the current entity selector associated to this browser
		/// </summary>
		public IEntitySelector Selector { get; private set; }

		/// <summary>
		/// Gets the total number of entities available on server
		/// </summary>
		public int TotalEntities
		{
			get { return m_entityListModel.TotalEntities; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="CameraBrowserViewModel"/> class.
		/// </summary>
		/// <param name="selector">Entity selector (where selected entities are stored)</param>
		/// <param name="pageSize">Size of a query page</param>
		/// <param name="parentEntity">Parent entity to query</param>
		public CameraBrowserViewModel(IEntitySelector selector, int pageSize, ISollarelEntity parentEntity)
			: this(selector, new SollarelEntityListViewModel(pageSize))
		{
			// When this is null, GetNextPage falls back to the list model's own ParentEntity.
			NavigatedParentEntity = parentEntity;
			m_rootParentEntity = parentEntity;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CameraBrowserViewModel"/> class.
		/// </summary>
		/// <param name="selector">Entity selector (where selected entities are stored)</param>
		/// <param name="model">View model that serves the entities</param>
		protected CameraBrowserViewModel(IEntitySelector selector, ISollarelEntityListViewModel model)
		{
			if (selector == null)
			{
				throw new ArgumentNullException("selector");
			}

			if (model == null)
			{
				throw new ArgumentNullException("model");
			}

			Selector = selector;

			m_entityListModel = model;

			CurrentPage = 0;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Deserialize an entity from an xml string
		/// </summary>
		/// <param name="xml">XML encoded string</param>
		/// <returns>An entity from its serialized representation</returns>
		public static ISollarelEntity XmlDeserialize(string xml)
		{
			XElement rootElement = XDocument.Parse(xml).Root;

			// The root element name chooses the type, so the XmlRoot names of the site and client
			// account types must stay distinct from each other and from the SDK entity format.
			var rootSite = typeof(SollarelUserSiteEntity).GetCustomTypeAttribute<XmlRootAttribute>().ElementName;

			var rootClientAccount = typeof(SollarelClientAccountEntity).GetCustomTypeAttribute<XmlRootAttribute>().ElementName;
			
			if (rootElement.Name.LocalName.Equals(rootSite))
			{
				return rootElement.ConvertToXmlObject<SollarelUserSiteEntity>();
			}
			
			if (rootElement.Name.LocalName.Equals(rootClientAccount))
			{
				return rootElement.ConvertToXmlObject<SollarelClientAccountEntity>();
			}

			// Try to read a security center entity (Default)
			var sdkEntity = EntityModelSerializationHelper.XmlDeserialize(xml);

			return sdkEntity != null ? new SollarelSecurityCenterEntity(sdkEntity) : null;
		}

		/// <summary>
		/// Serialize an entity
		/// </summary>
		/// <param name="entity">Entity to serialize</param>
		/// <returns>Serialized xml</returns>
		public static string XmlSerialize(ISollarelEntity entity)
		{
			switch (entity.SollarelEntityType)
			{
				case SollarelEntityType.UserSite:
					var siteEntity = entity as SollarelUserSiteEntity;

					return Lantedor.Mobile.Core.Data.SerializationHelper.ToXml(siteEntity).ToString();

				case SollarelEntityType.ClientAccount:
					var clientAccountEntity = entity as SollarelClientAccountEntity;

					return Lantedor.Mobile.Core.Data.SerializationHelper.ToXml(clientAccountEntity).ToString();

				case SollarelEntityType.SecurityCenterEntity:

					var sdkEntity = entity as SollarelSecurityCenterEntity;
					// A SecurityCenter-typed entity of another class serializes to an empty
					// string, and XmlDeserialize cannot read that back.
					return sdkEntity != null ? EntityModelSerializationHelper.XmlSerialize(sdkEntity.SecurityCenterEntity) : String.Empty;

				default:
					// Any entity type outside the three handled ones throws, so each new type
					// needs a case here and a matching branch in XmlDeserialize.
					throw new ArgumentOutOfRangeException("entity", String.Format("Unable to serialize sollarel entity type: {0}", entity.SollarelEntityType));
			}
		}

		/// <summary>
		///  Cancels the currently executing request.
		/// </summary>
		public void CancelCurrentRequest()
		{
			m_entityListModel.Cancel();
		}

		/// <summary>
		/// Indicate if we can navigate into a specified entity
		/// </summary>
		/// <param name="item">The entity to navigate to</param>
		/// <returns>True when navigation is possible</returns>
		public bool CanNavigate(ISollarelEntity item)
		{
			
			if (item.SollarelEntityType == SollarelEntityType.UserSite)
			{
				// The direct casts assume that an entity's type value always matches its class; if
				// not, an InvalidCastException is thrown.
				if (((SollarelUserSiteEntity) item).IsAccountSuspended)
				{
					return false;
				}

				return item.CanHaveChildren;
			}

			if (item.SollarelEntityType == SollarelEntityType.ClientAccount)
			{
				if (!((SollarelClientAccountEntity) item).IsAccessibleByParentAccount)
				{
					return false;
				}

				return item.CanHaveChildren;
			}

			return false;
		}

		/// <summary>
		/// Get the next page of entities
		/// </summary>
		public async Task<bool> GetNextPage()
		{
			// Do not allow multiple call
			try
			{
				// Cancel any currently executing request
				if (m_entityListModel.CallInProgress)
				{
					// Any request already running is cancelled before the new one starts, so
					// overlapping calls do not both add a page.
					m_entityListModel.Cancel();
				}

				LastOperationError = null;

				var result = await m_entityListModel.LoadPageAsync(NavigatedParentEntity ?? (m_entityListModel.ParentEntity), CurrentPage);

				if (result.Succeeded)
				{
					// Pages are added, never replaced, so Items grows by one page per successful
					// call until Reset.
					m_entities.AddRange(m_entityListModel.Entities);

					// Increment the page for the next load
					CurrentPage++;

					return true;
				}

				if (m_entityListModel.CallWasCancelled)
				{
					// A cancellation is reported separately from other failures, so
					// UpdateLastOperationError is skipped and nothing is logged.
					LastOperationError = RestCallFailureReason.Cancelled.GetDescription();
					return false;
					
				}

				UpdateLastOperationError(result);
			}
			catch (Exception ex)
			{
				Logger.TraceError("An error occurred while retrieving entities in TreeView: {0}", ex);
				// Exceptions are turned into a message instead of being rethrown, so callers only
				// see false.
				LastOperationError = RestCallFailureReason.UnexpectedError.GetDescription();
			}

			return false;
		}

		/// <summary>
		/// Navigate into specified item
		/// </summary>
		/// <param name="item">The entity to navigate to</param>
		public void Navigate(ISollarelEntity item)
		{
			// Navigation is ignored while a load is running, so a page cannot land in the list for
			// the wrong parent.
			if (m_entityListModel.CallInProgress)
			{
				return;
			}

			lock (this.m_lock)
			{
				if (CanNavigate(item))
				{
					this.m_navigationList.Add(item);
					NavigatedParentEntity = item;
					// Reset runs under the lock, but GetNextPage adds to m_entities without it.
					this.Reset();
				}
			}
		}

		/// <summary>
		/// Come back one level up into the hierarchy
		/// </summary>
		public bool NavigateBack()
		{
			lock (this.m_lock)
			{
				// Items are not reset here; NavigatedParentEntity goes back to the previous level.
				if ((NavigatedParentEntity != null) && (!m_entityListModel.CallInProgress) && (this.m_navigationList.Count > 0))
				{
					int last = this.m_navigationList.Count-1;
					this.m_navigationList.RemoveAt(last);
					NavigatedParentEntity = (last > 0) ? this.m_navigationList[last - 1] : m_rootParentEntity;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Go up into the hierarchy until the root
		/// </summary>
		public bool NavigateToRoot()
		{
			lock (this.m_lock)
			{
				if (NavigatedParentEntity != null)
				{
					this.m_navigationList.Clear();
					NavigatedParentEntity = m_rootParentEntity;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Set current view model to initial value
		/// </summary>
		public void Reset()
		{
			CurrentPage = 0;
			m_entities.Clear();
			m_entityListModel.Clear();
			LastOperationError = null;
		}

		/// <summary>
		/// Update the content of LastOperationError
		/// </summary>
		private void UpdateLastOperationError<T>(RestApiCommandResult<T> result)
		{
			Logger.TraceError("An error occurred while retrieving entities in TreeView: {0}", result.Error);

			var failureReason = result.GetFailureReason();

			switch (failureReason)
			{
				case RestCallFailureReason.None:
					break;

				case RestCallFailureReason.AccessDenied:
				case RestCallFailureReason.RestApiError:
					// Server messages are shown only if shorter than 200 characters; longer or
					// empty ones fall back to the generic description.
					if (!String.IsNullOrEmpty(result.Error.Message) && result.Error.Message.Length < 200)
					{
						LastOperationError = result.Error.Message;
					}
					else
					{
						LastOperationError = failureReason.GetDescription();
					}

					break;

				default:
					LastOperationError = failureReason.GetDescription();
					break;
			}
		}
		#endregion
	}
}

/*
 * Drives a paged browser over Sollarel entities: user sites, client accounts and the security
 * center entities beneath them. A navigation stack records the opened parents, and its last
 * element is the parent for paging. GetNextPage loads the next page under that parent through the
 * list model and appends it to Items. Navigate pushes an entity and resets paging, while
 * NavigateBack and NavigateToRoot only pop, so callers reset and reload afterward. The stack is
 * saved by GetStateData and restored by the constructor. SelectAndOrLoadEntity finds or fetches a
 * camera and passes it to the Selector.
 */
using Lantedor.Mobile.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.ViewModels;

namespace Lantedor.Sollarel.Android.Core
{
    public class EntityBrowserViewModel : IEntityBrowserViewModel
    {
        #region Fields

        /// <summary>
        /// Collects every page loaded since the last Reset; Items returns this list itself.
        /// </summary>
        private readonly List<ISollarelEntity> m_entities = new List<ISollarelEntity>();
        /// <summary>
        /// Guards m_navigationList.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Stack of opened parents, ordered from the root to the current one.
        /// </summary>
        private readonly List<ISollarelEntity> m_navigationList = new List<ISollarelEntity>();
        /// <summary>
        /// Created by the public constructor. It fetches a camera that is not in Items, and
        /// CancelSelectAndOrLoadEntity cancels that fetch.
        /// </summary>
        private Lantedor.Sollarel.Mobile.Core.RestApi.SollarelEntityFetchHelper m_entityFetchHelper;
        private ISollarelEntityListViewModel m_entityListModel;

        #endregion

        /// <summary>
        /// Builds the default list model with the given page size before the shared constructor
        /// runs.
        /// </summary>
        public EntityBrowserViewModel(IEntitySelector selector, int pageSize, string serializedStateData)
    : this(selector, new SollarelEntityListViewModel(pageSize), serializedStateData)
    {
        m_entityFetchHelper = new Lantedor.Sollarel.Mobile.Core.RestApi.SollarelEntityFetchHelper();
    }

    /// <summary>
    /// Lets another list model be injected. Saved state is pushed in its saved order, so the last
    /// element becomes the current parent again.
    /// </summary>
    protected EntityBrowserViewModel(IEntitySelector selector, ISollarelEntityListViewModel model, string serializedStateData)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            Selector = selector;
            m_entityListModel = model;
            CurrentPage = 0;

            if (!string.IsNullOrEmpty(serializedStateData))
            {
                serializedStateData.ParseXml<string[]>(SerializerType.DataContractSerializer).ForEach(xml =>
                {
                    m_navigationList.Add(XmlDeserialize(xml));
                });
            }
        }

        #region Properties

        /// <summary>
        /// Falls back to the security center entity level when there is no list model or it reports
        /// no level.
        /// </summary>
        public SollarelEntityBrowserLevel CurrentLevel => m_entityListModel?.CurrentLevel ?? SollarelEntityBrowserLevel.SecurityCenterEntity;

        public Guid CurrentMobileConnectionId => m_entityListModel.CurrentMobileConnectionId;

        /// <summary>
        /// Number of pages loaded since the last Reset; GetNextPage uses it to compute the skip
        /// value.
        /// </summary>
        public int CurrentPage { get; private set; }

        public IList<ISollarelEntity> Items => m_entities;

        public string LastOperationError { get; private set; }

        /// <summary>
        /// Returns the top of the navigation stack, or null at the root.
        /// </summary>
        public ISollarelEntity NavigatedParentEntity
        {
            get
            {
                lock (m_lock)
                {
                    if (m_navigationList.Count > 0)
                    {
                        return m_navigationList.Last();
                    }
                }

                return null;
            }
        }

        public IEntitySelector Selector { get; private set; }

        public int TotalEntities => m_entityListModel.TotalEntities;

        #endregion

        #region Methods

        /// <summary>
        /// Cancels page loading, while CancelSelectAndOrLoadEntity cancels the single-entity fetch.
        /// </summary>
        public void CancelCurrentRequest()
        {
            m_entityListModel.Cancel();
        }

        public void CancelSelectAndOrLoadEntity()
        {
            m_entityFetchHelper.Cancel();
        }

        /// <summary>
        /// Only accounts and sites can be opened; any other type returns false.
        /// </summary>
        public bool CanNavigate(ISollarelEntity item)
        {
            // Site entity
            if (item.SollarelEntityType == SollarelEntityType.UserSite)
            {
                // The cast depends on SollarelEntityType, so the enum value must match the
                // concrete class. A suspended site cannot be opened even when it has children.
                if (((SollarelUserSiteEntity)item).IsAccountSuspended)
                {
                    return false;
                }

                return item.CanHaveChildren;
            }

            // Account entity
            if (item.SollarelEntityType == SollarelEntityType.ClientAccount)
            {
                // An account that its parent account cannot access is never opened.
                if (!((SollarelClientAccountEntity)item).IsAccessibleByParentAccount)
                {
                    return false;
                }

                return item.CanHaveChildren;
            }

            return false;
        }

        /// <summary>
        /// Loads one page and returns true on success. On failure it returns false and sets
        /// LastOperationError; exceptions are logged and not rethrown.
        /// </summary>
        public async Task<bool> GetNextPage()
        {
            try
            {
                // A request still in flight is cancelled so that two page loads never overlap.
                if (m_entityListModel.CallInProgress)
                {
                    m_entityListModel.Cancel();
                }

                LastOperationError = null;
                var currentParentEntity = NavigatedParentEntity;
                var skip = CurrentPage;

                if (currentParentEntity == null)
                {
                    // At the root, the parent is whatever the list model already uses.
                    currentParentEntity = m_entityListModel.ParentEntity;
                }
                else if (currentParentEntity.SollarelEntityType == SollarelEntityType.ClientAccount && m_entityListModel.ParentEntity != null && m_entityListModel.ParentEntity.SollarelEntityType == SollarelEntityType.UserSite)
                {
                    // When the opened entity is a client account but the model's parent is a user
                    // site, the site stays the parent for this load.
                    currentParentEntity = m_entityListModel.ParentEntity;
                }

                if (currentParentEntity != null && currentParentEntity.SollarelEntityType == SollarelEntityType.UserSite)
                {
                    // Under a site, skip counts items; elsewhere it counts pages. For example,
                    // with PageSize 20 and CurrentPage 3, skip is 60 under a site and 3 otherwise.
                    skip = CurrentPage * m_entityListModel.PageSize;
                }

                var result = await m_entityListModel.LoadPageAsync(currentParentEntity, skip);

                if (result.Succeeded)
                {
                    // The model's Entities hold just the page that was loaded, so pages accumulate
                    // here. CurrentPage advances only on success, which means a failed page is
                    // asked for again next time.
                    m_entities.AddRange(m_entityListModel.Entities);
                    CurrentPage++;
                    return true;
                }

                // A cancelled load is not logged as an error; it only gets the Cancelled
                // description.
                if (m_entityListModel.CallWasCancelled)
                {
                    LastOperationError = RestCallFailureReason.Cancelled.GetDescription();
                    return false;
                }

                UpdateLastOperationError(result);
            }

            catch (Exception ex)
            {
                // Any exception ends the load with a generic error text and a false result.
                Logger.TraceError("An error occurred while retrieving entities in TreeView: {0}", ex);
                LastOperationError = RestCallFailureReason.UnexpectedError.GetDescription();
            }

            return false;
        }

        /// <summary>
        /// Serializes each stack entry with XmlSerialize, in stack order, into a string array and
        /// wraps the array in XML for the constructor to parse back.
        /// </summary>
        public string GetStateData()
        {
            string[] arrayEntities;

            lock (m_lock)
            {
                arrayEntities = new string[m_navigationList.Count()];

                Enumerable.Range(0, arrayEntities.Length).ForEach(i => 
                {
                    arrayEntities[i] = XmlSerialize(m_navigationList.ElementAt(i));
                });

                return arrayEntities.ToXml().ToString();
            }
        }

        /// <summary>
        /// Ignored while a page load is in progress. Otherwise the entity is pushed only when
        /// CanNavigate allows it, and Items and paging are then reset under the lock.
        /// </summary>
        public void Navigate(ISollarelEntity item)
        {
            if (m_entityListModel.CallInProgress)
            {
                return;
            }

            lock (m_lock)
            {
                if (CanNavigate(item))
                {
                    m_navigationList.Add(item);
                    Reset();
                }
            }
        }

        /// <summary>
        /// Pops one level, but refuses at the root or while a load is running. It does not call
        /// Reset, so Items still holds the child's pages until the caller resets.
        /// </summary>
        public bool NavigateBack()
        {
            lock(m_lock)
            {
                if (NavigatedParentEntity != null && !m_entityListModel.CallInProgress)
                {
                    var lastIndex = m_navigationList.Count - 1;
                    m_navigationList.RemoveAt(lastIndex);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the whole stack even during a load, and does not reset Items.
        /// </summary>
        public bool NavigateToRoot()
        {
            lock (m_lock)
            {
                if (NavigatedParentEntity != null)
                {
                    m_navigationList.Clear();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns paging to page 0 and clears the local list, the model's data and the last error,
        /// so the next GetNextPage starts fresh.
        /// </summary>
        public void Reset()
        {
            CurrentPage = 0;
            m_entities.Clear();
            m_entityListModel.Clear();
            LastOperationError = null;
        }

        /// <summary>
        /// Returns false only when the camera is neither in Items nor fetched. A found entity
        /// returns true even when it is not a selectable camera.
        /// </summary>
        public async Task<bool> SelectAndOrLoadEntity(Guid cameraGuid, int accountId)
        {
            ISollarelEntity sollarelEntity = null;
            Guid mobileConnectionId = CurrentMobileConnectionId;

            foreach (var entity in m_entities)
            {
                if (entity != null && entity.SollarelEntityType == SollarelEntityType.SecurityCenterEntity)
                {
                    // Only security center entities whose wrapped Guid equals cameraGuid match;
                    // the first match wins.
                    if ((entity as SollarelSecurityCenterEntity).SecurityCenterEntity.Guid.Equals(cameraGuid))
                    {
                        sollarelEntity = entity;
                        break;
                    }
                }
            }

            // A camera found in Items is on the current mobile connection; a fetched one carries
            // the id returned with it.
            if (sollarelEntity == null)
            {
                // ConfigureAwait(true) resumes on the captured context, so the selector call below
                // runs there. Item1 of the result is the mobile connection id and Item2 is the
                // entity.
                var scAPIresult = await m_entityFetchHelper.GetSollarelEntityAsync(cameraGuid, accountId, null).ConfigureAwait(true);

                if (scAPIresult.Succeeded)
                {
                    sollarelEntity = scAPIresult.Result.Item2;
                    mobileConnectionId = scAPIresult.Result.Item1;
                }
                else
                {
                    // A failed fetch is only logged; the null check below then returns false.
                    Logger.TraceError("An error occurred while calling GetSollarelEntityAsync( {0}, {1}, Error:{2} )", cameraGuid, accountId, scAPIresult.Error);
                }
            }

            if (sollarelEntity == null)
            {
                return false;
            }

            // Sites and accounts are returned as found, with nothing selected.
            if (sollarelEntity.SollarelEntityType == SollarelEntityType.SecurityCenterEntity)
            {
                var securityEntity = sollarelEntity as SollarelSecurityCenterEntity;
                if (securityEntity != null && Selector.CanSelect(securityEntity.SecurityCenterEntity))
                {
                    // With the selectors in this code SelectItem toggles, so a camera that is
                    // already selected is unselected by this call.
                    CameraSelectionProperties properties = new CameraSelectionProperties(securityEntity.SecurityCenterEntity, false, DateTime.MinValue, mobileConnectionId);
                    Selector.SelectItem(properties);
                }
            }

            return true;
        }

        #endregion

        #region Serializer

        /// <summary>
        /// The root element name chooses the type: the XmlRoot names of SollarelUserSiteEntity
        /// and SollarelClientAccountEntity. Anything else is read as a security center entity and
        /// wrapped, and null is returned when that also yields nothing.
        /// </summary>
        private static ISollarelEntity XmlDeserialize(string xml)
        {
            XElement xElement = XDocument.Parse(xml).Root;
           
            // The root names are read from the XmlRoot attributes on every call, so renaming those
            // attributes changes which saved data is recognized.
            string userSiteXMLElementName = typeof(SollarelUserSiteEntity).GetCustomTypeAttribute<XmlRootAttribute>().ElementName;
            string clientAccountXMLElementName = typeof(SollarelClientAccountEntity).GetCustomTypeAttribute<XmlRootAttribute>().ElementName;

            if (xElement.Name.LocalName.Equals(userSiteXMLElementName))
            {
                return xElement.ConvertToXmlObject<SollarelUserSiteEntity>();
            }

            if (xElement.Name.LocalName.Equals(clientAccountXMLElementName))
            {
                return xElement.ConvertToXmlObject<SollarelClientAccountEntity>();
            }

            // Any other root is parsed again from the full text by the security center
            // serialization helper.
            var entity = ScMobile.Core.Entities.EntityModelSerializationHelper.XmlDeserialize(xml);
            if(entity != null)
            {
                return new SollarelSecurityCenterEntity(entity);
            }

            return null;
        }

        /// <summary>
        /// Must produce text that XmlDeserialize maps back: sites and accounts by their XmlRoot
        /// names, and security center entities through the shared helper. An unknown type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string XmlSerialize(ISollarelEntity entity)
        {
            switch (entity.SollarelEntityType)
            {
                case SollarelEntityType.UserSite:
                    return (entity as SollarelUserSiteEntity).ToXml().ToString();
                case SollarelEntityType.ClientAccount:
                    return (entity as SollarelClientAccountEntity).ToXml().ToString();
                case SollarelEntityType.SecurityCenterEntity:
                    var item  = entity as SollarelSecurityCenterEntity;
                    if (item != null)
                    {
                        return ScMobile.Core.Entities.EntityModelSerializationHelper.XmlSerialize(item.SecurityCenterEntity);
                    }

                    // A security center entity that is not a SollarelSecurityCenterEntity is saved
                    // as an empty string.
                    return string.Empty;
                default:
                    throw new ArgumentOutOfRangeException(nameof(entity), $"Unable to serialize sollarel entity type: {entity.SollarelEntityType}");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Always logs the error, then picks the text shown to the user. None leaves
        /// LastOperationError unchanged, and GetNextPage has already set it to null.
        /// </summary>
        private void UpdateLastOperationError<T>(RestApiCommandResult<T> result)
        {
            Logger.TraceError("An error occurred while retrieving entities in TreeView: {0}", result.Error);

            var failureReason = result.GetFailureReason();

            switch (failureReason)
            {
                case RestCallFailureReason.None:
                    break;
                case RestCallFailureReason.RestApiError:
                case RestCallFailureReason.AccessDenied:
                {
                    // The server message is shown only when it is non-empty and shorter than 200
                    // characters; a 250-character message falls back to the reason's description.
                    if (!string.IsNullOrEmpty(result.Error.Message) && result.Error.Message.Length < 200)
                    {
                        LastOperationError = result.Error.Message;
                        break;
                    }
                    LastOperationError = failureReason.GetDescription();
                    break;
                }
                default:
                    LastOperationError = failureReason.GetDescription();
                    break;
            }
        }

        #endregion
    }
}

using Lantedor.ScMobile.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.ScMobile.Core.ViewModels;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Implementation of <see cref="IEntityBrowserViewModel"/>
    /// </summary>
    public class EntityBrowserViewModel : IEntityBrowserViewModel
    {
        /// <summary>
        /// Accumulates the entities of every page loaded since the last Reset; Items returns this
        /// same list, not a copy.
        /// </summary>
        private List<IEntity> m_entities = new List<IEntity>();

        private IEntityListViewModel m_entityListModel;
        private object m_lock = new object();
        /// <summary>
        /// Navigation stack of containers: the last element is the current parent and an empty list
        /// means the root level.
        /// </summary>
        private List<IEntity> m_navigationList = new List<IEntity>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityBrowserViewModel"/> class.
        /// </summary>
        /// <param name="model">The hub to be used for the communication with the server.</param>
        /// <param name="serializedStateData">The serialized state of a previously opened entity browser.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="model"/> is null.</exception>
        /// <remarks>
        /// The models will still have to be attached in order to ensure that every event handler is accounted for.
        /// </remarks>
        public EntityBrowserViewModel(IEntityListViewModel model, string serializedStateData)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            m_entityListModel = model;
            // Only areas and cameras are listed; the filter is added on the model each time a
            // browser is built over it.
            m_entityListModel.EntityFilter.Add(EntityType.Area);
            m_entityListModel.EntityFilter.Add(EntityType.Camera);
            CurrentPage = 0;
            if (!string.IsNullOrEmpty(serializedStateData))
            {
                // State is an XML array of per-entity XML strings, root first, as written by
                // GetStateData, so the last one restored becomes the parent again.
                var serializedNavigationList = serializedStateData.ParseXml<string[]>();
                serializedNavigationList.ForEach(
                                xml =>
                                {
                                    m_navigationList.Add(EntityModelSerializationHelper.XmlDeserialize(xml));
                                });
            }
        }

        /// <summary>
        /// Initializes this browser with a specified <paramref name="entitySelector"/> .
        /// </summary>
        public void Initialize(IEntitySelector entitySelector)
        {
            if (entitySelector == null)
            {
                throw new ArgumentNullException("entitySelector");
            }
            // Selector stays null until this is called.
            Selector = entitySelector;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityBrowserViewModel" /> class.
        /// </summary>
        /// <param name="pageSize">Size of the page for paginated calls.</param>
        /// <param name="serializedStateData">The serialized state of a previously opened entity browser.</param>
        public EntityBrowserViewModel(int pageSize, string serializedStateData)
            : this(new EntityListViewModel(pageSize), serializedStateData)
        {
        }

        /// <summary>
        /// Serializes the current state (Parent entity) of the entity browser
        /// </summary>
        /// <returns>A string representing the serialized form of the current state of the entity browser</returns>
        public string GetStateData()
        {
            lock (m_lock)
            {
                // Copied under the lock so navigation cannot change the list mid-serialization;
                // order is root first, parent last.
                var arrayEntities = new string[m_navigationList.Count()];
                Enumerable.Range(0, arrayEntities.Length).ForEach(i => arrayEntities[i] = EntityModelSerializationHelper.XmlSerialize(Enumerable.ElementAt(m_navigationList, i)));
                return arrayEntities.ToXml().ToString();
            }
        }

        #region IEntityBrowserViewModel Members

        /// <summary>
        /// Gets the current page of the entity list being displayed.
        /// </summary>
        /// <value>The current page.</value>
        public int CurrentPage { get; private set; }

        /// <summary>
        /// Gets the collection of items bound to the control.
        /// </summary>
        public IList<IEntity> Items
        {
            get
            {
                return m_entities;
            }
        }

        /// <summary>
        /// Gets the last operation error message.
        /// </summary>
        public string LastOperationError { get; private set; }

        /// <summary>
        /// Gets the current parent of the displayed entities in the navigation list
        /// </summary>
        /// <value>The parent entity.</value>
        public IEntity ParentEntity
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

        /// <summary>
        /// Gets the entity selector object.
        /// </summary>
        /// <value>The selector.</value>
        public IEntitySelector Selector { get; private set; }

        /// <summary>
        /// Gets the total number of entities that the control displays as indicated by the server.
        /// </summary>
        public int TotalEntities
        {
            get { return m_entityListModel.TotalEntities; }
        }

        /// <summary>
        /// Determines whether it is possible to navigate into the specified entity.
        /// </summary>
        /// <param name="item">The entity to check for navigation.</param>
        /// <returns>
        ///   <c>true</c> if the navigation into the specified entity is possible; otherwise, <c>false</c>.
        /// </returns>
        public bool CanNavigate(IEntity item)
        {
            // Only containers can be entered; item must not be null.
            return item.CanHaveChildren;
        }

        /// <summary>
        /// Cancels the current request for entities.
        /// </summary>
        public void CancelCurrentRequest()
        {
            m_entityListModel.Cancel();
        }

        /// <summary>
        /// Clears all the cached data relating to the entity hierarchy.
        /// </summary>
        public void ClearAllCachedData()
        {
            // A running load is cancelled and waited for synchronously before clearing, so it
            // cannot refill the cache afterwards; the caller blocks meanwhile.
            if (m_entityListModel.CallInProgress)
            {
                var task = m_entityListModel.CancelAsync();

                task.Wait();
            }
            m_entityListModel.ClearAllEntities();
        }

        /// <summary>
        /// Clears all cached data on the current navigation level.
        /// </summary>
        public void ClearCachedDataOnCurrentNavigationLevel()
        {
            if (m_entityListModel.CallInProgress)
            {
                var task = m_entityListModel.CancelAsync();

                task.Wait();
            }
            m_entityListModel.ClearEntities();
        }

        /// <summary>
        /// Gets the next page of entities from the server.
        /// </summary>
        /// <param name="searchQuery">The search query.</param>
        /// <returns>
        /// A task parameterized by a boolean value indicating success or failure.
        /// </returns>
        public async Task<bool> GetNextPage(string searchQuery)
        {
            try
            {
                // A pending load is cancelled, not awaited, so only the newest request fills the
                // list.
                if (m_entityListModel.CallInProgress)
                {
                    m_entityListModel.Cancel();
                }
                // Each request is rooted at the current parent; Guid.Empty asks for the top level.
                var parent = ParentEntity;
                if (parent != null)
                {
                    m_entityListModel.Root = parent.Guid;
                }
                else
                {
                    m_entityListModel.Root = Guid.Empty;
                }
                RestApiCommandResult<ListEntitiesCommandResult> result = null;
                // Offset is page index times page size, e.g. page 2 with size 20 starts at entity
                // 40.
                if (string.IsNullOrEmpty(searchQuery))
                {
                    result =
                        await
                            m_entityListModel.LoadPageAsync(CurrentPage * m_entityListModel.PageSize, null);
                }
                else
                {
                    result =
                        await
                            m_entityListModel.LoadPageAsync(CurrentPage * m_entityListModel.PageSize, searchQuery).
                                ConfigureAwait(continueOnCapturedContext: true);
                }
                if (result.Succeeded)
                {
                    // The page counter advances only on success, so a failed or cancelled call
                    // retries the same page next time.
                    m_entities.AddRange(m_entityListModel.Entities);

                    // Advance to next page
                    CurrentPage++;
                    return true;
                }
                else
                {
                    // Cancellation gets its own message and skips the server failure mapping.
                    if (m_entityListModel.CallWasCancelled)
                    {
                        LastOperationError = RestCallFailureReason.Cancelled.GetDescription();
                        return false;
                    }
                    UpdateLastOperationError(result);
                }
            }
            catch (Exception ex)
            {
                // Every exception, including one from the awaited call, becomes a generic error,
                // so this method reports failure by returning false.
                Logger.TraceError("En error occurred while retrieving entities in TreeView: {0}", ex);
                LastOperationError = RestCallFailureReason.UnexpectedError.GetDescription();
            }
            return false;
        }

        /// <summary>
        /// Navigates the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Navigate(IEntity item)
        {
            lock (m_lock)
            {
                if (CanNavigate(item))
                {
                    // Entering a container drops the loaded pages so the next GetNextPage starts
                    // at page 0 of the new level; non-containers are ignored.
                    m_navigationList.Add(item);
                    Reset();
                }
            }
        }

        /// <summary>
        /// Navigates back into the parent container entity.
        /// </summary>
        /// <returns>A boolean value indicating whether the operation succeeded or not.</returns>
        public bool NavigateBack()
        {
            lock (m_lock)
            {
                // ParentEntity takes m_lock again, which is allowed because Monitor locks are
                // reentrant; going back is refused while a load runs. Unlike Navigate, no Reset is
                // done here.
                if (ParentEntity != null && !m_entityListModel.CallInProgress)
                {
                    var index = m_navigationList.Count - 1;

                    m_navigationList.RemoveAt(index);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the setting the current navigation level to root
        /// </summary>
        /// <returns>A boolean value indicating whether the operation succeeded or not.</returns>
        public bool NavigateToRoot()
        {
            lock (m_lock)
            {
                // Returns false when already at the root.
                if (ParentEntity != null)
                {
                    m_navigationList.Clear();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resets the current state of the browser.
        /// </summary>
        public void Reset()
        {
            // Both the accumulated list and the model's entities are cleared so the next page
            // starts fresh at offset 0.
            CurrentPage = 0;

            // Clear the cache
            m_entities.Clear();
            m_entityListModel.Entities.Clear();
            LastOperationError = null;
        }

        #endregion

        /// <summary>
        /// Updates the last operation error.
        /// </summary>
        /// <typeparam name="T">Data type of the command result.</typeparam>
        /// <param name="result">The result.</param>
        private void UpdateLastOperationError<T>(RestApiCommandResult<T> result)
        {
            // NoError leaves the previous message untouched; a REST API error shows the server's
            // message verbatim, other reasons their description.
            var type = result.GetFailureReason();
            if (type != RestCallFailureReason.None)
            {
                if (type == RestCallFailureReason.RestApiError)
                {
                    LastOperationError = result.Error.Message;
                }
                else
                {
                    LastOperationError = type.GetDescription();
                }
            }
        }
    }
}

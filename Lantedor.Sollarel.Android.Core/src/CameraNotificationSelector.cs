/*
 * Keeps a camera selection for an event bus and restores it from saved state. The constructor
 * parses the saved state as an array of XML strings and turns each one into a
 * CameraSelectionProperties keyed by its entity Guid. It then subscribes to
 * CameraScheduleLoadCanceledEvent, and each such event drops the matching entry. SelectItem
 * toggles an entity: a selected entity is removed and a CameraUnselectedEvent is published, and a
 * new CameraSelectionProperties replaces the whole selection and a CameraSelectedEvent is
 * published. Dispose ends the subscription once.
 */
using Lantedor.Mobile.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.Sollarel.Android.Core
{
    public class CameraNotificationSelector : IEntitySelector, IDisposable
    {
        #region Fields

        /// <summary>
        /// Wraps OnCameraScheduleLoadCanceledEvent; the constructor creates it and hands it to
        /// EventsBus.Subscribe.
        /// </summary>
        private readonly MessageBusHandler<CameraScheduleLoadCanceledEvent> m_handlerCameraScheduleLoadCanceled;
        /// <summary>
        /// Set by the first Dispose call so the unsubscription and token disposal run only once.
        /// </summary>
        protected bool m_disposed;
        /// <summary>
        /// Serializes changes to SelectedItems across CanSelect, SelectItem, UnselectItem and the
        /// bus handler, which may run on another thread.
        /// </summary>
        readonly object m_lock = new object();
        /// <summary>
        /// Token returned by Subscribe; Dispose needs it to unsubscribe and then disposes it.
        /// </summary>
        private SubscriptionToken m_tokenCameraScheduleLoadCanceled;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The same bus carries the events this class publishes and the cancel events it subscribes
        /// to.
        /// </summary>
        public IMessageBus EventsBus { get; private set; }

        /// <summary>
        ///     Gets the selected items.
        /// </summary>
        /// <value>
        ///     The selected items.
        /// </value>
        public IDictionary<Guid, IEntitySelectionProperties> SelectedItems { get; private set; }

        /// <summary>
        ///     Gets or sets the supported entity types.
        /// </summary>
        /// <value>
        ///     Supported entity types
        /// </value>
        public IEnumerable<EntityType> SupportedEntityTypes { get; set; }

        #endregion Properties

        #region Contructor

        public CameraNotificationSelector(string serializedStateData, IMessageBus requestsBus)
        {
            // By default only cameras pass CanSelect; callers can replace this list through the
            // setter.
            SupportedEntityTypes = new[]
            {
                EntityType.Camera
            };
            SelectedItems = new Dictionary<Guid, IEntitySelectionProperties>();
            EventsBus = requestsBus;

            // Each array element becomes one entry. Two elements with the same entity Guid make
            // Dictionary.Add throw an ArgumentException, and the constructor fails.
            if (!string.IsNullOrEmpty(serializedStateData))
            {
                serializedStateData.ParseXml<string[]>(SerializerType.DataContractSerializer).ForEach(xml =>
                {
                    var selectionProperties = CameraSelectionPropertiesHelper.XmlDeserialize(xml);
                    SelectedItems.Add(selectionProperties.Entity.Guid, selectionProperties);
                });
            }

            // The subscription is made after the saved items are loaded, so cancel events can also
            // remove restored entries.
            m_handlerCameraScheduleLoadCanceled = new MessageBusHandler<CameraScheduleLoadCanceledEvent>(OnCameraScheduleLoadCanceledEvent);
            m_tokenCameraScheduleLoadCanceled = EventsBus.Subscribe(m_handlerCameraScheduleLoadCanceled);
        }

        #endregion Contructor

        #region Finalizer

        /// <summary>
        /// Runs the same Dispose path with disposing set to false; Dispose(bool) does not check the
        /// flag.
        /// </summary>
        ~CameraNotificationSelector()
        {
            Dispose(false);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is skipped, so the unsubscription is not
            // attempted a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        /// <param name="disposing">A value indicating whether this instance is disposing.</param>
        protected void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Unsubscribes before disposing the token, because Unsubscribe needs the token.
                EventsBus.Unsubscribe<CameraScheduleLoadCanceledEvent>(m_tokenCameraScheduleLoadCanceled);
                m_tokenCameraScheduleLoadCanceled.Dispose();
                m_disposed = true;
            }
        }

        #endregion 

        #region EventHandler
        /// <summary>
        /// Removes the entity named by the event's EntityID from the selection and publishes no
        /// CameraUnselectedEvent. An id that is not selected is ignored.
        /// </summary>
        private void OnCameraScheduleLoadCanceledEvent(CameraScheduleLoadCanceledEvent loadCanceledEvent)
        {
            lock (m_lock)
            {
                if (SelectedItems.ContainsKey(loadCanceledEvent.EntityID))
                {
                    SelectedItems.Remove(loadCanceledEvent.EntityID);
                }
            }
        }
        #endregion
        /// <summary>
        ///     Determines whether this instance [can select] the specified item.
        /// </summary>
        /// <param name="item">The item to Check.</param>
        /// <returns>
        ///     Entity
        ///     <c>true</c> if this instance [can select] the specified item; otherwise,
        ///     <c>false</c>.
        /// </returns>
        public bool CanSelect(IEntity item)
        {
            lock (m_lock)
            {
                // Only the entity type is checked, not the current selection. For example, a
                // Camera returns true and an Area returns false with the default list.
                if (SupportedEntityTypes.Contains(item.EntityType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Selects the item.
        /// </summary>
        /// <param name="item">The item to select.</param>
        public void SelectItem(IEntitySelectionProperties item)
        {
            // A null request is ignored without an event.
            if (item == null)
            {
                return;
            }

            lock (m_lock)
            {
                // Acts as a toggle. Selecting camera A while A is selected removes A and publishes
                // CameraUnselectedEvent with A's Guid.
                if (SelectedItems.ContainsKey(item.Entity.Guid))
                {
                    SelectedItems.Remove(item.Entity.Guid);

                    var cameraUnselectedEvent = new CameraUnselectedEvent(this, item.Entity);
                    EventsBus.Publish(cameraUnselectedEvent);
                }
                else if (item is CameraSelectionProperties selectionProperty)
                {
                    // Only CameraSelectionProperties can be added; other unselected
                    // IEntitySelectionProperties are ignored. Clearing first keeps one camera
                    // selected. Selecting B while A is selected drops A without an unselected
                    // event for A.
                    SelectedItems.Clear();
                    SelectedItems.Add(selectionProperty.Entity.Guid, selectionProperty);

                    // Published while the lock is held, so subscribers run before another
                    // selection change can start.
                    var cameraSelectedEvent = new CameraSelectedEvent(this, selectionProperty);
                    EventsBus.Publish(cameraSelectedEvent);
                }
            }
        }

        /// <summary>
        ///     Unselect an Item.
        /// </summary>
        /// <param name="item">The item to Unselect.</param>
        public void UnselectItem(IEntity item)
        {
            // A null entity is ignored.
            if (item == null)
            {
                return;
            }

            lock (m_lock)
            {
                // Never adds anything, unlike SelectItem; an entity that is not selected causes no
                // event.
                if (SelectedItems.ContainsKey(item.Guid))
                {
                    SelectedItems.Remove(item.Guid);

                    var cameraUnselectedEvent = new CameraUnselectedEvent(this, item);
                    EventsBus.Publish(cameraUnselectedEvent);
                }
            }
        }

        /// <summary>
        ///     Updates the selected item.
        /// </summary>
        /// <param name="entitySelectionProperties">The entity selection property.</param>
        public void UpdateSelectedItem(IEntitySelectionProperties entitySelectionProperties)
        {
            // Inserts or overwrites the entry for the entity's Guid without taking the lock and
            // without publishing an event.
            SelectedItems[entitySelectionProperties.Entity.Guid] = entitySelectionProperties;
        }

        /// <summary>
        ///     Updates the selected items.
        /// </summary>
        /// <param name="selectedItems">The selected items.</param>
        public void UpdateSelectedItems(IDictionary<Guid, IEntitySelectionProperties> selectedItems)
        {
            // Stores the caller's dictionary reference itself, so later changes made by either
            // side are visible to the other.
            SelectedItems = selectedItems;
        }
    }
}

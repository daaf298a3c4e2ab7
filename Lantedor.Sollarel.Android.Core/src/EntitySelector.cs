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
    /// <summary>
    /// Camera selector that can hold several live cameras. Selecting a camera that is not live
    /// replaces the selection, while a live one is added to it. Changes are announced with
    /// EntitySelectedEvent and EntityUnselectedEvent.
    /// </summary>
    public class EntitySelector : IEntitySelector
    {
        #region Fields

        readonly object m_lock = new object();

        #endregion Fields

        #region Properties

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

        /// <summary>
        /// Restores the array written by GetStateData. A duplicate camera Guid makes Dictionary.Add
        /// throw.
        /// </summary>
        public EntitySelector(string serializedStateData, IMessageBus requestsBus)
        {
            SupportedEntityTypes = new[]
            {
                EntityType.Camera
            };
            SelectedItems = new Dictionary<Guid, IEntitySelectionProperties>();
            EventsBus = requestsBus;


            if (!string.IsNullOrEmpty(serializedStateData))
            {
                serializedStateData.ParseXml<string[]>(SerializerType.DataContractSerializer).ForEach(xml =>
                {
                    var selectionProperties = CameraSelectionPropertiesHelper.XmlDeserialize(xml);
                    SelectedItems.Add(selectionProperties.Entity.Guid, selectionProperties);
                });
            }
        }

        #endregion Contructor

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
                if (SupportedEntityTypes.Contains(item.EntityType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Returns an XML document that describes the current state of the AbstractSelector.
        /// </summary>
        public string GetStateData()
        {
            // Entries that are not CameraSelectionProperties stay null in the array.
            string[] arrayOfSerializedEntities = new string[SelectedItems.Count];
            var entities = SelectedItems.Values;

            Enumerable.Range(0, arrayOfSerializedEntities.Length).ForEach(i =>
            {
                if (entities.ElementAt(i) is CameraSelectionProperties entity)
                {
                    arrayOfSerializedEntities[i] = CameraSelectionPropertiesHelper.XmlSerialize(entity);
                }
            });

            return arrayOfSerializedEntities.ToXml().ToString();
        }

        /// <summary>
        ///     Selects the item.
        /// </summary>
        /// <param name="item">The item to select.</param>
        public void SelectItem(IEntitySelectionProperties item)
        {
            if (item == null)
            {
                return;
            }

            lock (m_lock)
            {
                // Selecting a camera that is already selected unselects it.
                if (SelectedItems.ContainsKey(item.Entity.Guid))
                {
                    SelectedItems.Remove(item.Entity.Guid);

                    var cameraUnselectedEvent = new EntityUnselectedEvent(this, item.Entity);
                    EventsBus.Publish(cameraUnselectedEvent);
                }
                else if (item is CameraSelectionProperties selectionProperty)
                {
                    // A selection that is not live drops all others first, while live selections
                    // accumulate. EntitySelectedEvent is published in both cases.
                    if (!selectionProperty.IsLive)
                    {
                        SelectedItems.Clear();
                    }
                    if (!SelectedItems.ContainsKey(item.Entity.Guid))
                    {
                        SelectedItems.Add(selectionProperty.Entity.Guid, selectionProperty);
                    }
                    var cameraSelectedEvent = new EntitySelectedEvent(this, selectionProperty);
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
            if (item == null)
            {
                return;
            }

            lock (m_lock)
            {
                if (SelectedItems.ContainsKey(item.Guid))
                {
                    SelectedItems.Remove(item.Guid);

                    var cameraUnselectedEvent = new EntityUnselectedEvent(this, item);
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
            // Adds or replaces the entry without taking m_lock and publishes no event.
            SelectedItems[entitySelectionProperties.Entity.Guid] = entitySelectionProperties;
        }

        /// <summary>
        ///     Updates the selected items.
        /// </summary>
        /// <param name="selectedItems">The selected items.</param>
        public void UpdateSelectedItems(IDictionary<Guid, IEntitySelectionProperties> selectedItems)
        {
            // Keeps the caller's dictionary itself, so later selection changes modify that same
            // object.
            SelectedItems = selectedItems;
        }
    }
}

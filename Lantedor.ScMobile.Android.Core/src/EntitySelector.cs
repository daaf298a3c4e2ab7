using Lantedor.ScMobile.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Android.Content.Res;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Tracks selected entities keyed by Guid and publishes select and unselect messages on the
    /// bus. By default only cameras can be selected.
    /// </summary>
    public class EntitySelector : IEntitySelector
    {
        private readonly object m_lock = new object();

        public EntitySelector(string serializedStateData, IMessageBus requestsBus)
        {
            // The public setter may replace this; CanSelect reads it under the lock.
            SupportedEntityTypes = new[] { EntityType.Camera };
            SelectedItems = new Dictionary<Guid, IEntitySelectionProperties>();
            EventsBus = requestsBus;

            if (!string.IsNullOrEmpty(serializedStateData))
            {
                var serializedSelectedItems = serializedStateData.ParseXml<string[]>();
                serializedSelectedItems.ForEach(
                        xml =>
                        {
                            var item = EntitySelectionPropertiesHelper.XmlDeserialize(xml);
                            // Restored items are keyed by entity Guid; a duplicate Guid in the
                            // state data makes Add throw.
                            SelectedItems.Add(item.Entity.Guid, item);
                        });
            }
        }

        /// <summary>
        /// Gets the message bus to be used for publishing messages on.
        /// </summary>
        public IMessageBus EventsBus { get; private set; }

        /// <summary>
        /// Gets the complete list of selected entities
        /// </summary>
        /// <value>The selected items.</value>
        public IDictionary<Guid, IEntitySelectionProperties> SelectedItems { get; private set; }

        /// <summary>
        /// Gets the list of supported entity types.
        /// </summary>
        /// <value>The supported entity types.</value>
        public IEnumerable<EntityType> SupportedEntityTypes { get; set; }

        /// <summary>
        /// Determines whether the specified item can be selected.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// A boolean value indicating whether the item can be selected.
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
        /// Serializes the current state (SelectedEntitiesInfo) of the entity selector
        /// </summary>
        /// <returns>
        /// A string representing the serialized form of the current state of the entity selector
        /// </returns>
        public string GetStateData()
        {
            // Only CameraSelectionProperties are serialized; other kinds leave a null slot in the
            // array.
            var arrayOfSerializedEntities = new string[SelectedItems.Count];
            var entities = SelectedItems.Values;
            Enumerable.Range(0, arrayOfSerializedEntities.Length).ForEach(i =>
                    {
                        var entityInfo = entities.ElementAt(i) as CameraSelectionProperties;
                        if (entityInfo != null)
                        {
                            arrayOfSerializedEntities[i] = EntitySelectionPropertiesHelper.XmlSerialize(entityInfo);
                        }
                    });
            return arrayOfSerializedEntities.ToXml().ToString();
        }

        /// <summary>
        /// Marks the specified item as selected or toggles the selection (multi-select)
        /// of the item in the provided list. This method will raise a UI thread message intended for the control bound to this selector.
        /// </summary>
        /// <param name="item">The item to be marked as selected.</param>
        public void SelectItem(IEntitySelectionProperties item)
        {
            if (item != null)
            {
                lock (m_lock)
                {
                    // Selecting an item already selected toggles it off and publishes an unselect
                    // message.
                    if (SelectedItems.ContainsKey(item.Entity.Guid))
                    {
                        SelectedItems.Remove(item.Entity.Guid);

                        var message = new EntityUnselectedEvent(this, item.Entity);
                        EventsBus.Publish(message);
                    }
                    else
                    {
                        // In Android, if we're not LIVE, we can only 1 entity at a time
                        var cameraProperties = item as CameraSelectionProperties;
                        // Items that are not camera selections are ignored and no message is
                        // published.
                        if (cameraProperties != null)
                        {
                            // A non-live selection replaces all earlier ones, with no unselect
                            // messages for the removed items; live selections accumulate.
                            if (!cameraProperties.IsLive)
                            {
                                SelectedItems.Clear();
                            }

                            SelectedItems.Add(cameraProperties.Entity.Guid, cameraProperties);

                            var message = new EntitySelectedEvent(this, cameraProperties.Entity);
                            EventsBus.Publish(message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unselects an entity.
        /// </summary>
        /// <param name="item">The entity to unselect.</param>
        public void UnselectItem(IEntity item, bool isNeedToTrack = true)
        {
            if (item != null)
            {
                lock (m_lock)
                {
                    // Unselecting an item that is not selected does nothing and publishes nothing;
                    // isNeedToTrack is passed on to subscribers.
                    if (SelectedItems.ContainsKey(item.Guid))
                    {
                        SelectedItems.Remove(item.Guid);

                        var message = new EntityUnselectedEvent(this, item, isNeedToTrack);
                        EventsBus.Publish(message);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the properties'entity of a selected entity
        /// </summary>
        /// <param name="entitySelectionProperties">The entity selection properties to update</param>
        public void UpdateSelectedItem(IEntitySelectionProperties entitySelectionProperties)
        {
            // Adds or replaces the entry without publishing any message.
            SelectedItems[entitySelectionProperties.Entity.Guid] = entitySelectionProperties;
        }

        /// <summary>
        /// Updates the properties of a group of selected entities
        /// </summary>
        /// <param name="selectedItems">The selected entities to update</param>
        public void UpdateSelectedItems(IDictionary<Guid, IEntitySelectionProperties> selectedItems)
        {
            // Keeps the caller's dictionary itself, so later changes through either reference
            // affect the live selection.
            SelectedItems = selectedItems;
        }
    }
}

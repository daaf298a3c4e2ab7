/*
 * Tracks the single saved tile layout that is currently selected and announces each change on a
 * message bus. SelectItem publishes LayoutSelectedEvent, and UnselectItem publishes
 * LayoutUnselectedEvent. When a selection replaces an existing one, the old layout is unselected
 * first, so subscribers see the unselected event before the selected one. All changes run under
 * one lock. Events are published while that lock is held. The selection survives recreation as an
 * XML string: GetStateData writes it with DataContractSerializer, and the constructor reads it
 * back.
 */
#region Using Directives

using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;

#endregion

namespace Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser
{
    public class LayoutSelector : ILayoutSelector
    {
        #region Fields

        /// <summary>
        /// Guards SelectedItem across the SelectItem and UnselectItem overloads. Monitor locks are
        /// reentrant, so those overloads can call each other while holding it.
        /// </summary>
        private readonly object m_lock = new object();

        #endregion

        #region Properties

        public IMessageBus EventsBus { get; private set; }

        public SavedTileLayoutModel SelectedItem { get; private set; }

        [DependencyAttribute]
        private IAuthenticationProvider AuthenticationProvider { get; set; }

        [DependencyAttribute]
        private ISavedTileLayoutsProvider SavedTileLayoutsProvider { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// ResolveAllDependencies fills the [Dependency] properties before anything else uses them.
        /// A null or empty state string leaves nothing selected.
        /// </summary>
        public LayoutSelector(string serializedStateData, IMessageBus requestsBus)
        {
            this.ResolveAllDependencies();
            EventsBus = requestsBus;

            if (!string.IsNullOrEmpty(serializedStateData))
            {
                var serializer = new DataContractSerializer(typeof(SavedTileLayoutModel));
                SelectedItem = serializer.DeserializeFromXElement(XDocument.Parse(serializedStateData).Root) as SavedTileLayoutModel;
            }
        }

        /// <summary>
        /// Returns null when nothing is selected. Passing that null back to the constructor
        /// restores an empty selection.
        /// </summary>
        public string GetStateData()
        {
            if (SelectedItem != null)
            {
                var serializer = new DataContractSerializer(typeof(SavedTileLayoutModel));

                var result = new StringBuilder();

                using (var writer = XmlWriter.Create(result))
                {
                    serializer.WriteObject(writer, SelectedItem);
                }

                return result.ToString();
            }

            return null;
        }

        /// <summary>
        /// Guid.Empty is ignored. The layout is looked up among those saved for the current
        /// credentials' server config and user. First throws InvalidOperationException when no
        /// layout has that id.
        /// </summary>
        public void SelectItem(Guid layoutId)
        {
            if(layoutId == Guid.Empty)
            {
                return;
            }

            lock (m_lock)
            {
                var item = SavedTileLayoutsProvider
                       .GetSavedTileLayouts(AuthenticationProvider.CurrentCredentials.ServerConfigId, AuthenticationProvider.CurrentCredentials.Username)
                       .First(x => x.LayoutId.Equals(layoutId));

                SelectItem(item);
            }
        }

        /// <summary>
        /// Null is ignored. Selecting the layout that is already selected publishes nothing.
        /// Otherwise the previous layout is unselected and its event published, and then the new
        /// one is selected.
        /// </summary>
        public void SelectItem(SavedTileLayoutModel item)
        {
            if (item != null)
            {
                lock (m_lock)
                {
                    if (SelectedItem != null)
                    {
                        if (item.LayoutId == SelectedItem.LayoutId)
                            return;

                        UnselectItem(SelectedItem.LayoutId);
                    }

                    SelectedItem = item;

                    var @event = new LayoutSelectedEvent(this, item);
                    EventsBus.Publish(@event);
                }
            }
        }

        public void UnselectItem()
        {
            lock (m_lock)
            {
                if (SelectedItem != null)
                {
                    UnselectItem(SelectedItem.LayoutId);
                }
            }
        }

        /// <summary>
        /// Clears the selection only when the id matches the current one. A non-matching id, or no
        /// selection at all, does nothing and publishes nothing.
        /// </summary>
        public void UnselectItem(Guid itemGuid)
        {
            lock (m_lock)
            {
                if (SelectedItem?.LayoutId == itemGuid)
                {
                    SelectedItem = null;
                    var @event = new LayoutUnselectedEvent(this, itemGuid);
                    EventsBus.Publish(@event);
                }
            }
        }

        #endregion
    }
}

/*
 * Backs a connection rename screen. It copies an existing connection's id, address and friendly
 * name into bindable properties. Its rename command returns the edited values to the calling
 * screen as an XML string, and its cancel command navigates back without a result.
 */
#region

using System;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Mvvm;
using Lantedor.ScMobile.Core;

#endregion

namespace Lantedor.ScMobile.Android.Core
{
    public class ConnectionRenameViewModelWrapper : ViewModelWrapperBase<ConnectionRenameViewModelWrapper>
    {
        private string m_friendlyName;
        private Guid m_id;
        private string m_serverAddress;

        /// <summary>
        /// Rejects a missing provider or item, a missing server address and an empty id, so every
        /// result built later carries a real id and address.
        /// </summary>
        public ConnectionRenameViewModelWrapper(INavigationProvider navigationProvider, ConnectionRenameItem renameItem)
            : base(navigationProvider)
        {
            if (navigationProvider == null)
            {
                throw new ArgumentNullException("navigationProvider");
            }

            if (renameItem == null)
            {
                throw new ArgumentNullException("renameItem");
            }

            if (renameItem.ServerAddress == null)
            {
                throw new ArgumentNullException("renameItem.ServerAddress");
            }

            if (renameItem.ItemId == Guid.Empty)
            {
                throw new ArgumentException("Uninitialized renameItem.ItemId");
            }

            // A missing friendly name starts as an empty string, so the bound text field never
            // receives null.
            m_friendlyName = renameItem.FriendlyName ?? string.Empty;
            m_serverAddress = renameItem.ServerAddress;
            m_id = renameItem.ItemId;

            RenameCommand = new ViewCommand(OnRename);
            CancelCommand = new ViewCommand(OnCancel);
        }


        public string FriendlyName
        {
            get { return m_friendlyName; }
            set
            {
                m_friendlyName = value;
                RaisePropertyChanged(nameof(FriendlyName));
            }
        }

        public string ServerAddress
        {
            get { return m_serverAddress; }
            set
            {
                m_serverAddress = value;
                RaisePropertyChanged(nameof(ServerAddress));
            }
        }

        public IViewCommand CancelCommand { get; private set; }
        public IViewCommand RenameCommand { get; private set; }

        private void OnCancel()
        {
            NavigationProvider.NavigateBack();
        }

        /// <summary>
        /// Builds a fresh item from the current field values, including any edits made through the
        /// property setters, and serializes it to XML text.
        /// </summary>
        private void OnRename()
        {
            var result =
                new ConnectionRenameItem
                {
                    ItemId = m_id,
                    ServerAddress = m_serverAddress,
                    FriendlyName = m_friendlyName
                }.ToXml().ToString();

            // The result is set before navigating back, so it is already attached when this screen
            // closes.
            NavigationProvider.SetActivityResult(result);
            NavigationProvider.NavigateBack();
        }
    }
}

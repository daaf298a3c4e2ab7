namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Android.Widget;

    /// <summary>
    /// The saved server connections of the login screen, for the server field's dropdown.
    /// </summary>
    public class ServerListViewModel : IEditTextWithDropdownViewModel
    {
        private readonly LoginViewModelWrapper m_login;

        public ServerListViewModel(LoginViewModelWrapper login)
        {
            // Refresh reads the configurations through the login wrapper, so the wrapper is
            // required.
            m_login = login ?? throw new ArgumentNullException(nameof(login));
            Refresh();
        }

        public IList<EditTextDropdownItem> Items { get; private set; }

        public bool DeleteItem(Guid itemId, EditText serverTextField)
        {
            // For an unknown id nothing is deleted and false is returned.
            var item = Items.FirstOrDefault(i => i.ItemId == itemId);
            if (item == null)
            {
                return false;
            }

            m_login.DeleteServerConfiguration(item.ServerAddress);
            // The field is cleared when it showed the deleted server.
            if (serverTextField != null && (serverTextField.Text == item.ServerAddress || serverTextField.Text == item.FriendlyName))
            {
                serverTextField.Text = string.Empty;
            }
            // Items is a snapshot rebuilt from the configurations after each change, keyed by
            // ConfigId.
            Refresh();
            return true;
        }

        public bool IsFriendlyNameValid(string server, string friendlyName)
        {
            return m_login.IsFriendlyNameValid(server, friendlyName);
        }

        public void SelectItem(EditTextDropdownItem item)
        {
            m_login.SelectServerConfiguration(item.ServerAddress, item.FriendlyName);
        }

        public void Refresh()
        {
            Items = m_login.ServerConfigs.Configurations
                .Select(c => new EditTextDropdownItem { ItemId = c.ConfigId, ServerAddress = c.Address, FriendlyName = c.AddressFriendlyName })
                .ToList();
        }

        public void RenameItem(EditTextDropdownItem item, string newFriendlyName)
        {
            m_login.SetFriendlyNameForServerConfiguration(item.ServerAddress, newFriendlyName);
            // Rebuilt so the dropdown shows the new name.
            Refresh();
        }
    }
}

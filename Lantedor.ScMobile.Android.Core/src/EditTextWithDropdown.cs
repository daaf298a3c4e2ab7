namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Widget;
    using Lantedor.Mobile.Core.Data;
    using Lantedor.Mobile.Core.IoC;

    /// <summary>
    /// A text field with a dropdown list of saved items (the login screen's server field). A tap
    /// on an item selects it; a long tap opens the rename dialog of the item; the list closes on
    /// a selection or CloseDropDown.
    /// </summary>
    public class EditTextWithDropdown : EditText
    {
        private Activity m_activity;
        private IEditTextWithDropdownViewModel m_viewModel;
        private ListView m_dropDown;
        private bool m_allowDelete;

        public EditTextWithDropdown(Context context)
            : base(context)
        {
        }

        public EditTextWithDropdown(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Raised when the dropdown list closes.
        /// </summary>
        public event EventHandler DropDownDismissed;

        public bool IsDropDownShowing => m_dropDown != null;

        /// <summary>
        /// allowDelete: a long tap deletes the item instead of renaming it.
        /// </summary>
        public void Initialize(Activity activity, IEditTextWithDropdownViewModel viewModel, bool allowDelete)
        {
            m_activity = activity;
            m_viewModel = viewModel;
            m_allowDelete = allowDelete;
        }

        public void ShowDropDown()
        {
            if (m_viewModel == null || m_dropDown != null)
            {
                return;
            }

            m_viewModel.Refresh();
            var items = m_viewModel.Items.ToList();
            m_dropDown = new ListView(Context) { Id = Id + 1 };
            m_dropDown.Adapter = new ArrayAdapter<EditTextDropdownItem>(Context, global::Android.Resource.Layout.SimpleListItem1, items);
            m_dropDown.ItemClick += (s, e) =>
            {
                var item = items[e.Position];
                Text = item.ToString();
                m_viewModel.SelectItem(item);
                CloseDropDown();
            };
            m_dropDown.ItemLongClick += (s, e) =>
            {
                e.Handled = true;
                var item = items[e.Position];
                CloseDropDown();
                if (m_allowDelete)
                {
                    m_viewModel.DeleteItem(item.ItemId, this);
                }
                else
                {
                    RenameItem(item);
                }
            };

            // The list shows under the field, in the field's parent.
            Parent?.AddView(m_dropDown);
        }

        public void CloseDropDown()
        {
            var dropDown = m_dropDown;
            if (dropDown == null)
            {
                return;
            }

            m_dropDown = null;
            dropDown.Parent?.RemoveView(dropDown);
            DropDownDismissed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens the connection rename dialog for the item; its result comes back to the activity.
        /// </summary>
        private void RenameItem(EditTextDropdownItem item)
        {
            var navigation = m_activity as INavigationProvider;
            if (navigation == null)
            {
                return;
            }

            var renameItem = new ConnectionRenameItem { ItemId = item.ItemId, ServerAddress = item.ServerAddress, FriendlyName = item.FriendlyName };
            var parameters = new List<IntentParameter>
            {
                new IntentParameter(IntentParameterType.ConnectionRenamingItem, SerializationHelper.ToXml(renameItem, SerializerType.BinarySerializer).ToString())
            };
            navigation.StartActivityForResult(DependencyResolver.Container.Resolve<ICommonViewsProvider>().ConnectionRenameType, parameters, ContextualActivityRequestCode.ConnectionRename);
        }
    }
}

/*
 * Shows a dialog for renaming a saved connection. OnCreate reads a serialized ConnectionRenameItem
 * from the intent, parses it, sets the layout and binds the views to a
 * ConnectionRenameViewModelWrapper. OnDestroy clears and disposes that wrapper.
 */
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Android.Core.Activities;
namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Rename existing connection
    /// </summary>
    [Activity(Theme = "@style/Lantedor.Styles.Dialog")]
    public class ConnectionRename : BaseDialog
    {
        /// <summary>
        /// View model wrapper
        /// </summary>
        public ConnectionRenameViewModelWrapper ViewModel { get; private set; }

        /// <inheritdoc cref="Activity" />
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            var data = Intent.GetStringExtra(ExtensionIntentParameterType.ToExtraString(IntentParameterType.ConnectionRenamingItem));
            // The parsed item seeds the view model, so parsing has to finish before SetBindings
            // runs.
            var renameItem = SerializationHelper.ParseXml<ConnectionRenameItem>(data, SerializerType.BinarySerializer);
            // The layout is set before SetBindings, which looks up views by id.
            SetContentView(Resource.Layout.connection_rename);
            SetBindings(renameItem);
        }

        /// <summary>
        /// OnDestroy
        /// </summary>
        protected override void OnDestroy()
        {
            var viewModel = ViewModel;
            // ViewModel is set to null before the old instance is disposed, so nothing reaches it
            // through the property afterwards.
            ViewModel = null;
            viewModel?.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// Set binding
        /// </summary>
        /// <param name="renameItem"></param>
        void SetBindings(ConnectionRenameItem renameItem)
        {
            ViewModel = new ConnectionRenameViewModelWrapper(this, renameItem);
            // All bindings for this dialog are registered on this single binding set.
            var bindingSet = ViewModel.CreateDefaultBindingSet();
            var server = FindViewById<TextView>(Resource.Id.Server);
            var label = server.Text;
            server.Text = label;
            // The server address is display-only and flows one way, from the view model to the
            // view.
            bindingSet.BindOneWay(server, t => t.Text, vm => vm.ServerAddress);
            var friendlyName = FindViewById<EditText>(Resource.Id.FriendlyName);
            var originalText = friendlyName.Text;
            friendlyName.Text = originalText;
            // The editable name field is bound to the FriendlyName property of the view model.
            bindingSet.BindTextField(friendlyName, vm => vm.FriendlyName, true);
            var buttonCancel = FindViewById<Button>(Resource.Id.ButtonCancel);
            // The buttons run view model commands instead of click handlers, so unlike AddBookmark
            // this class has no handlers to detach.
            bindingSet.BindClickCommand(buttonCancel, vm => vm.CancelCommand);
            var buttonOk = FindViewById<Button>(Resource.Id.ButtonOk);
            bindingSet.BindClickCommand(buttonOk, vm => vm.RenameCommand);
        }
    }
}

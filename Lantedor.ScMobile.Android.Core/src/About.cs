namespace Lantedor.ScMobile.Android.Core
{
using System;
using System.Linq.Expressions;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Android.Core.Activities;
using Lantedor.ScMobile.Android.Core.ViewModels.About;
using global::Android.App;
using global::Android.OS;
using global::Android.Runtime;
using global::Android.Views;
using global::Android.Views.InputMethods;
using global::Android.Widget;

[Activity(Theme = "@style/Lantedor.Styles.Dialog")]
public class About : BaseDialog
{
    /// <summary>
    /// Assigned in SetBindings during OnCreate and set back to null in OnDestroy, so it is null
    /// outside that window.
    /// </summary>
    public AboutViewModelWrapper ViewModel { get; private set; }

    protected override void OnCreate(Bundle bundle)
    {
        base.OnCreate(bundle);
        // The layout must be inflated before SetBindings runs, because every FindViewById there
        // searches this content view.
        SetContentView(Resource.Layout.about);
        SetBindings();
    }

    protected override void OnDestroy()
    {
        var viewModel = ViewModel;
        // The property is cleared before Dispose, so anything reading ViewModel afterwards gets
        // null rather than a disposed wrapper.
        ViewModel = null;
        viewModel?.Dispose();
        base.OnDestroy();
    }

    private void SetBindings()
    {
        ViewModel = new AboutViewModelWrapper(this);

        var bindingSet = ViewModel.CreateDefaultBindingSet();
        var okButton = FindViewById<Button>(Resource.Id.DebugModeOk);
        bindingSet.BindClickCommand(okButton, vm => vm.ValidateDebugModePasswordCommand);

        var cancelButton = FindViewById<Button>(Resource.Id.DebugModeCancel);
        bindingSet.BindClickCommand(cancelButton, vm => vm.CancelDebugModeCommand);

        var debugPasswordEditText = FindViewById<EditText>(Resource.Id.DebugPasswordEditText);
        bindingSet.BindTextField(debugPasswordEditText, vm => vm.DebugModePassword, true);
        // Pressing Done on the keyboard runs the same validation command as the OK button.
        bindingSet.BindImeAction(debugPasswordEditText, ImeAction.Done, vm => vm.ValidateDebugModePasswordCommand);

        var debugModeLayout = FindViewById<View>(Resource.Id.DebugModeLayout);
        debugModeLayout.Visibility = debugModeLayout.Visibility;
        // The converter turns the view model's boolean into a view state for the layout's
        // Visibility.
        bindingSet.BindOneWay(debugModeLayout, lt => lt.Visibility, vm => vm.DebugModeVerification,
            new BooleanVisibilityConverter());

        var titleCopyright = FindViewById<TextView>(Resource.Id.TitleCopyright);
        bindingSet.BindLongClickCommand(titleCopyright, vm => vm.StartDebugModeCommand);

        var version = FindViewById<TextView>(Resource.Id.Version);
        version.Text = version.Text;
        bindingSet.BindOneWay(version, tv => tv.Text, vm => vm.Version);

        var sendLogs = FindViewById<ImageView>(Resource.Id.SendLogs);
        bindingSet.BindClickCommand(sendLogs, vm => vm.SendLogsCommand);
    }
}
}

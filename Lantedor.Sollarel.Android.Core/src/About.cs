using Android.App;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.IoC;
using System;

namespace Lantedor.Sollarel.Android.Core
{
    [Activity(
        Theme = "@style/Lantedor.Styles.Dialog",
        Exported = false)]
    public class About : BaseDialog
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public About()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Set only by SetBindings during OnCreate and cleared to null in OnDestroy, so it is null
        /// before creation and after destruction.
        /// </summary>
        public AboutViewModelWrapper ViewModel { get; private set; }

        #endregion

        #region Protected Methods

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The layout must be set before any FindViewById call here or in SetBindings,
            // otherwise those lookups find no views.
            SetContentView(Resource.Layout.about);

            // Getting the white label provider.
            var whiteLabelProvider = DependencyResolver.Container.Resolve<IWhiteLabelProvider>();

            // Set logo
            FindViewById<ImageView>(Resource.Id.AboutLogo).SetImageDrawable(whiteLabelProvider.Drawables.AboutLogo);

            // Do not sell my personal information variation.
            var doNotSellMyPersonalInformation = FindViewById<TextView>(Resource.Id.DoNotSellMyPersonalInformation);
            if (IsPackageNameSollarel)
                doNotSellMyPersonalInformation.Visibility = ViewStates.Gone;

            // Bindings
            SetBindings();
        }

        protected override void OnDestroy()
        {
            // Dispose the view model
            var vm = ViewModel;
            // The property is cleared before disposal so nothing reading ViewModel afterwards gets
            // a disposed object; the ?. skips disposal when bindings were never set.
            ViewModel = null;
            vm?.Dispose();

            base.OnDestroy();
        }

        #endregion

        #region Private Methods

        private void SetBindings()
        {
            ViewModel = new AboutViewModelWrapper(this);

            var bindingSet = ViewModel.CreateDefaultBindingSet();

            var debugModeOk = FindViewById<Button>(Resource.Id.DebugModeOk);
            bindingSet.BindClickCommand(debugModeOk, vm => vm.ValidateDebugModePasswordCommand);

            var debugModeCancel = FindViewById<Button>(Resource.Id.DebugModeCancel);
            bindingSet.BindClickCommand(debugModeCancel, vm => vm.CancelDebugModeCommand);

            var debugPasswordEditText = FindViewById<EditText>(Resource.Id.DebugPasswordEditText);
            bindingSet.BindTextField(debugPasswordEditText, vm => vm.DebugModePassword, true);
            // Pressing Done on the soft keyboard runs the same validation command as the OK
            // button.
            bindingSet.BindImeAction(debugPasswordEditText, ImeAction.Done, vm => vm.ValidateDebugModePasswordCommand);

            var debugModeLayout = FindViewById<View>(Resource.Id.DebugModeLayout);
            debugModeLayout.Visibility = debugModeLayout.Visibility;
            // BooleanVisibilityConverter turns the boolean DebugModeVerification into a ViewStates
            // value for the password panel.
            bindingSet.BindOneWay(debugModeLayout, lt => lt.Visibility, vm => vm.DebugModeVerification, new BooleanVisibilityConverter());

            var titleCopyright = FindViewById<TextView>(Resource.Id.TitleCopyright);
            bindingSet.BindLongClickCommand(titleCopyright, vm => vm.StartDebugModeCommand);

            var version = FindViewById<TextView>(Resource.Id.Version);
            version.Text = version.Text;
            bindingSet.BindOneWay(version, tv => tv.Text, vm => vm.Version);

            var sendEngineeringLogsButton = FindViewById<ImageButton>(Resource.Id.SendEngLogsButton);
            bindingSet.BindClickCommand(sendEngineeringLogsButton, vm => vm.SendEngineeringLogsCommand);

            var termsOfService = FindViewById<TextView>(Resource.Id.TermsOfService);
            bindingSet.BindClickCommand(termsOfService, tos => tos.NavigateToTermsOfServiceUrlCommand);

            var privacyPolicy = FindViewById<TextView>(Resource.Id.PrivacyPolicy);
            bindingSet.BindClickCommand(privacyPolicy, pp => pp.NavigateToPrivacyPolicyUrlCommand);

            // This view is bound even when OnCreate has hidden it; a view that is Gone receives no
            // clicks.
            var doNotSellMyPersonalInformation = FindViewById<TextView>(Resource.Id.DoNotSellMyPersonalInformation);
            bindingSet.BindClickCommand(doNotSellMyPersonalInformation, pp => pp.NavigateToDoNotSellMyPersonalInformationUrlCommand);
        }

        #endregion
    }
}

using System;
using Android.Content.PM;
using Android.Widget;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;
using Lantedor.Sollarel.Mobile.Core.ViewModels;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// About screen. It shows the package version, sends logs and runs the password prompt that
    /// turns on debug mode.
    /// </summary>
    public class AboutViewModelWrapper : ViewModelWrapperBase<AboutViewModelWrapper>
    {
        private bool m_debugModeVerification;
        private string m_debugModePassword = string.Empty;

        public IViewCommand CancelDebugModeCommand { get; private set; }

        public string DebugModePassword
        {
            get { return m_debugModePassword; }
            set
            {
                m_debugModePassword = value;
                RaisePropertyChanged(nameof(DebugModePassword));
            }
        }

        public bool DebugModeVerification
        {
            get { return m_debugModeVerification; }
            set
            {
                m_debugModeVerification = value;
                RaisePropertyChanged(nameof(DebugModeVerification));
            }
        }

        public IViewCommand SendEngineeringLogsCommand { get; }

        public IViewCommand NavigateToTermsOfServiceUrlCommand { get; }

        public IViewCommand NavigateToPrivacyPolicyUrlCommand { get; }

        public IViewCommand NavigateToDoNotSellMyPersonalInformationUrlCommand { get; }

        public IViewCommand StartDebugModeCommand { get; private set; }

        public IViewCommand ValidateDebugModePasswordCommand { get; private set; }

        /// <summary>
        /// Queried from the package manager on every read. A flags value of 0 asks for no extra
        /// package details.
        /// </summary>
        public string Version
        {
            get
            {
                var context = NavigationProvider.CurrentContext;
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }

        public AboutViewModel ViewModel { get; private set; }

        public AboutViewModelWrapper(INavigationProvider navigationProvider) : base(navigationProvider)
        {
            StartDebugModeCommand = new ViewCommand(StartDebugMode);
            ValidateDebugModePasswordCommand = new ViewCommand(ValidateDebugModePassword);
            CancelDebugModeCommand = new ViewCommand(CancelDebugMode);
            SendEngineeringLogsCommand = new ViewCommand(OnSendLogs);
            var constants = Lantedor.Mobile.Core.IoC.DependencyResolver.Container.Resolve<IWhiteLabelProvider>().Constants;
            NavigateToTermsOfServiceUrlCommand = new ViewCommand(() => OpenUrl(constants.TermsOfServiceUrl));
            NavigateToPrivacyPolicyUrlCommand = new ViewCommand(() => OpenUrl(constants.PrivacyPolicyUrl));
            NavigateToDoNotSellMyPersonalInformationUrlCommand = new ViewCommand(() => OpenUrl(constants.DoNotSellPersonalInfoUrl));
            ViewModel = new AboutViewModel();
        }

        /// <summary>
        /// Opens the brand's legal page in the browser.
        /// </summary>
        private void OpenUrl(string url)
        {
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(url));
            NavigationProvider.CurrentContext.StartActivity(intent);
        }

        private void OnSendLogs()
        {
            EngineeringLogsUtils.SendEngineeringLogs(NavigationProvider);
            NavigationProvider.NavigateBack();
        }

        private void CancelDebugMode()
        {
            NavigationProvider.HideSoftKeyboard();
            DebugModeVerification = false;
        }

        /// <summary>
        /// The prompt opens only while debug mode is off. Any earlier password text is cleared each
        /// time it opens.
        /// </summary>
        private void StartDebugMode()
        {
            if (!ViewModel.DebugModeEnabled)
            {
                DebugModePassword = string.Empty;
                DebugModeVerification = true;
            }
        }

        /// <summary>
        /// One password field serves two purposes. The debug-mode password is checked first, and
        /// only if it fails is the send-logs password tried. A password matching neither closes the
        /// prompt without a message.
        /// </summary>
        private void ValidateDebugModePassword()
        {
            NavigationProvider.HideSoftKeyboard();

            if (ViewModel.ValidateDebugModePassword(DebugModePassword))
            {
                Toast.MakeText(NavigationProvider.CurrentContext, Resource.String.ToastDevModeOn, ToastLength.Short).Show();
                ViewModel.DebugModeEnabled = true;
                NavigationProvider.NavigateBack();
            }
            else if (ViewModel.ValidateSendLogsPassword(DebugModePassword))
            {
                EngineeringLogsUtils.SendEngineeringLogs(NavigationProvider);
                NavigationProvider.NavigateBack();
            }

            // The prompt closes in every case, whether or not the password matched.
            DebugModeVerification = false;
        }
    }
}

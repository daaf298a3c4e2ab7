using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Sollarel.Android.Core.Common;
using Lantedor.Sollarel.Mobile.Core;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestApi;

namespace Lantedor.Sollarel.Android.Core.Dialogs
{
    /// <summary>
    /// Overrides the app's default settings.
    /// </summary>
    public class TestModeDialog : Dialog
    {
        #region Constants

        /// <summary>
        /// These are the fixed prefix and suffix around the user's text: SetBindings shows them
        /// beside the input, and ValidateUrl concatenates them with it.
        /// </summary>
        private const string LabelProtocol = "https://";
        private const string LabelDomain = ".locator-dev.example";

        #endregion

        #region Fields

        /// <summary>
        /// Supplies the context for the success toast and the UI refresh, and, by a cast to
        /// LoginActivity, the login view model.
        /// </summary>
        private readonly INavigationProvider m_navigationProvider;
        /// <summary>
        /// Loaded once in the constructor; OnValidateButtonClick changes this same instance and
        /// saves it back under SollarelSettings.StoreKey.
        /// </summary>
        private readonly SollarelSettings m_sollarelSettings;
        private Button m_cancelButton;
        private TextView m_currentLocatorAddress;
        private TextView m_dialogTitle;
        private TextView m_domainLabel;
        private LinearLayout m_errorContent;
        private LinearLayout m_locatorContent;
        /// <summary>
        /// Written as the out argument of Uri.TryCreate in ValidateUrl, and read by
        /// OnValidateButtonClick only after validation returns true.
        /// </summary>
        private Uri m_locatorUri;
        private TextView m_protocolLabel;
        /// <summary>
        /// Created on demand by ValidateUrl and cancelled by OnCancelClick. It is disposed and
        /// cleared after a validation that finishes without throwing.
        /// </summary>
        private CancellationTokenSource m_testModeCts;
        private EditText m_urlContent;
        private Button m_validateButton;
        private RelativeLayout m_validateContent;

        #endregion

        #region Properties

        [Dependency]
        private IPersistentStore PersistentStore { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TestModeDialog" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="navProvider">The nav provider.</param>
        public TestModeDialog(Context context, INavigationProvider navProvider) : base(context)
        {
            // Must run before the settings load below, because PersistentStore is only set by this
            // injection.
            DependencyBuilderExtensions.ResolveAllDependencies(this);
            m_navigationProvider = navProvider;
            m_sollarelSettings = PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Disposes comopnents of the activity.
        /// </summary>
        /// <param name="disposing">true if need to dispose.</param>
        protected override void Dispose(bool disposing)
        {
            // Views are disposed only on the managed path, and both buttons have their Click
            // handlers detached before disposal.
            if (disposing)
            {
                m_dialogTitle?.Dispose();
                m_dialogTitle = null;
                m_locatorContent?.Dispose();
                m_locatorContent = null;
                m_validateContent?.Dispose();
                m_validateContent = null;
                m_errorContent?.Dispose();
                m_errorContent = null;
                m_urlContent?.Dispose();
                m_urlContent = null;
                m_currentLocatorAddress?.Dispose();
                m_currentLocatorAddress = null;

                if (m_cancelButton != null)
                {
                    m_cancelButton.Click -= OnCancelClick;
                    m_cancelButton.Dispose();
                    m_cancelButton = null;
                }

                if (m_validateButton != null)
                {
                    m_validateButton.Click -= OnValidateButtonClick;
                    m_validateButton.Dispose();
                    m_validateButton = null;
                }
            }

            m_locatorUri = null;
            base.Dispose(disposing);
        }

        /// <inheritdoc />
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Android requires window features to be requested before content is set, so this call
            // has to come before SetContentView.
            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.testModeDialog);
            SetCancelable(true);
            // Runs after SetContentView, since FindViewById can only find views in the inflated
            // layout.
            SetBindings();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            // Null if no validation has started or the last one finished; otherwise the pending
            // IsValidUriAsync call receives the cancellation.
            m_testModeCts?.Cancel();
            Dismiss();
        }

        /// <summary>
        /// Async void because this is an event handler, and the try/catch keeps failures from
        /// ValidateUrl or the proxy inside it. Before awaiting, it locks cancelling, the input and
        /// the validate button, and TriggerErrorState reverses this.
        /// </summary>
        private async void OnValidateButtonClick(object sender, EventArgs e)
        {
            SetCancelable(false);
            m_urlContent.Enabled = false;
            m_validateButton.Enabled = false;
            m_validateContent.Visibility = ViewStates.Visible;

            try
            {
                // False means either the URI was malformed, in which case ValidateUrl has already
                // shown the error state, or the proxy rejected the address.
                if (await ValidateUrl())
                {
                    m_sollarelSettings.LocatorServiceUri = m_locatorUri;
                    m_sollarelSettings.TestModeEnabled = true;
                    PersistentStore.Save(SollarelSettings.StoreKey, m_sollarelSettings);
                    m_validateContent.Visibility = ViewStates.Gone;
                    Dismiss();
                    Toast.MakeText(m_navigationProvider.CurrentContext, Resource.String.TestModeSucceed, ToastLength.Long).Show();
                    m_navigationProvider.RefreshUI();
                    // The navigation provider is cast to LoginActivity to reach its view model,
                    // and login is started only when CanLogin is true.
                    var loginViewModelWrapper = (m_navigationProvider as LoginActivity).ViewModel;
                    if (loginViewModelWrapper.CanLogin)
                    {
                        loginViewModelWrapper.Login();
                    }
                }
                else
                {
                    TriggerErrorState();
                }

                // Reached only when no exception was thrown; after an exception the source stays
                // set and ValidateUrl reuses it next time.
                m_testModeCts?.Dispose();
                m_testModeCts = null;
            }
            catch (Exception exception)
            {
                TriggerErrorState();
                Logger.TraceWarning("TestModeDialog - OnValidateButtonClick - ValidateUrl: {0}", exception.Message);
            }
        }

        private void TriggerErrorState()
        {
            m_validateContent.Visibility = ViewStates.Gone;
            m_errorContent.Visibility = ViewStates.Visible;
            m_urlContent.Enabled = true;
            m_validateButton.Enabled = true;
            SetCancelable(true);
        }

        /// <summary>
        /// Initialization of the dialog bindings.
        /// </summary>
        private void SetBindings()
        {
            m_dialogTitle = FindViewById<TextView>(Resource.Id.TestModeDialogTitle);
            m_urlContent = FindViewById<EditText>(Resource.Id.EnterUrlInput);
            m_protocolLabel = FindViewById<TextView>(Resource.Id.ProtocolLabel);
            m_domainLabel = FindViewById<TextView>(Resource.Id.DomainLabel);
            m_currentLocatorAddress = FindViewById<TextView>(Resource.Id.TestModeLocatorAddress);
            m_cancelButton = FindViewById<Button>(Resource.Id.TestModeDialogCancel);
            m_validateButton = FindViewById<Button>(Resource.Id.TestModeDialogValidate);
            m_validateContent = FindViewById<RelativeLayout>(Resource.Id.TestModeDialogValidateContent);
            m_errorContent = FindViewById<LinearLayout>(Resource.Id.TestModeDialogErrorContent);
            m_locatorContent = FindViewById<LinearLayout>(Resource.Id.TestModeDialogLocatorContent);

            m_validateContent.Visibility = ViewStates.Gone;
            m_errorContent.Visibility = ViewStates.Gone;
            const int protocolOffset = 8; //Remove "https://"
            m_currentLocatorAddress.SetText(m_sollarelSettings.LocatorServiceUri.ToString().Remove(0, protocolOffset), TextView.BufferType.Normal);
            
            // Setup SaaS domain
            m_protocolLabel.Text = LabelProtocol;
            m_domainLabel.Text = LabelDomain;
            
            // Invisible, unlike Gone, keeps the locator content's layout space when test mode is
            // off.
            if (m_sollarelSettings.TestModeEnabled)
            {
                m_dialogTitle.SetText(Context.GetString(Resource.String.TitleEditTestModeDialog), TextView.BufferType.Normal);
                m_locatorContent.Visibility = ViewStates.Visible;
            }
            else
            {
                m_currentLocatorAddress.Visibility = ViewStates.Gone;
                m_dialogTitle.SetText(Resource.String.TitleTestModeDialog, TextView.BufferType.Normal);
                m_locatorContent.Visibility = ViewStates.Invisible;
            }

            m_cancelButton.Click += OnCancelClick;
            m_validateButton.Click += OnValidateButtonClick;
        }

        private async Task<bool> ValidateUrl()
        {
            m_errorContent.Visibility = ViewStates.Gone;
            if (m_testModeCts == null)
            {
                m_testModeCts = new CancellationTokenSource();
            }

            if (!Uri.TryCreate($"{LabelProtocol}{m_urlContent.Text}{LabelDomain}", UriKind.Absolute, out m_locatorUri))
            {
                TriggerErrorState();
                Logger.TraceError("Error validating locator service: URI entered is malformed");
                return false;
            }

            // The proxy is resolved on every call, and the token links this request to
            // OnCancelClick.
            return await DependencyResolver.Container
                .Resolve<ILocationServiceProxy>()
                .IsValidUriAsync(m_locatorUri, m_testModeCts.Token);
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Android.Http.Certificates;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Android.Core.Common.Http;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Application = Android.App.Application;

namespace Lantedor.ScMobile.Android.Core
{
	/// <summary>
	/// Base for all screens: builds the shared options menu, hides the soft keyboard when non-input
	/// views are touched, and acts as the certificate handler while it is in the foreground.
	/// </summary>
	public class BaseActivity : global::Android.Support.V4.App.FragmentActivity, INavigationProvider, IExceptionCertificateHandler
	{
		#region Private fields
		
		private readonly Lazy<IDialogsBuilder> m_lazyDlgBuilder;
		private const double MinimumScreenSize = 7;
		protected int m_rootLayoutId;
		private View m_rootLayout;
		private bool m_viewRegisteredForTouchEvents;
		
		#endregion

		#region Accessors

		/// <summary>
		/// Gets this instance of Android.Content.Context that contains global information about an application environment
		/// </summary>
		/// <value>The current context.</value>
		public Context CurrentContext => this;

		public IDialogsBuilder DialogsBuilder => m_lazyDlgBuilder.Value;

		protected IList<NavMenuItem> MenuItems { get; private set; }

		protected ICommonViewsProvider ViewsProvider { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Base activity for all ScMobile activities
		/// </summary>
		public BaseActivity() : this(-1)
		{
			m_lazyDlgBuilder = new Lazy<IDialogsBuilder>(() => new DialogsBuilder(this));
		}

		/// <summary>
		/// Base activity for all ScMobile activities that supplies a button used to dismiss the soft keyboard when tapped
		/// </summary>
		/// <param name="rootLayoutId">The resource id of the root layout used by the activity to display the dismiss keyboard button. If the button should not be displayed, use a negative value</param>
		public BaseActivity(int rootLayoutId)
		{
			// Any value of zero or less turns off the keyboard-dismiss touch registration, because
			// OnStart only acts on positive ids.
			m_rootLayoutId = rootLayoutId;
			m_lazyDlgBuilder = new Lazy<IDialogsBuilder>(() => new DialogsBuilder(this));
			// This list order is the order of items in the options menu. Selection matches by Id
			// with FirstOrDefault, so if two items share an Id, the first one wins.
			MenuItems = new List<NavMenuItem>
			{				
				new SaveLayoutMenuItem(this),
				new ClearAllTilesMenuItem(this),
				new SaveEngLogsMenuItem(this),
				new SendEngLogsMenuItem(this),
				new BetaFeedbackMenuItem(this),
				new SettingsMenuItem(this),
				new AboutMenuItem(this),
				new LogOutMenuItem(this)
			};
			ViewsProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
		}

		#endregion

		#region Activity lifecycle management

		protected override void OnCreate(global::Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			//To support backwards compatibility with Android 3.X
			OverridePendingTransition(Resource.Animation.anim_in, Resource.Animation.anim_out);

			// Read once, at creation. Changing the debug setting only affects screens created
			// after the change.
			if (DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>().DebugModeSettings.SecuredScreen)
			{
				Window.SetFlags(WindowManagerFlags.Secure,
								WindowManagerFlags.Secure);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		protected override void OnPause()
		{
			// Android pauses the outgoing screen before the incoming one resumes, so this clear
			// always runs before the next screen registers itself.
			SetCertificateHandler(null);
			base.OnPause();
		}

		protected void OnPrepareMenuItem(IMenu menu, NavMenuItem menuItem)
		{
			var menuItemToPrepare = menu.FindItem(menuItem.Id);
			if (menuItemToPrepare != null)
			{
				menuItemToPrepare.SetVisible(menuItem.Visible);
				menuItemToPrepare.SetEnabled(menuItem.Enabled);

				if (menuItem is CheckableNavMenuItem)
				{
					//At least one menu item need to be checkable.
					menuItemToPrepare.SetCheckable(true);
					menuItemToPrepare.SetChecked((menuItem as CheckableNavMenuItem).IsChecked);
				}
			}
		}

		protected override void OnResume()
		{
			//We subscribed to the certificate handler.
			SetCertificateHandler(this);

			base.OnResume();
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Registration runs once per instance, on the first OnStart that finds the root view.
			// Views added to the tree later get no touch handler.
			if (m_rootLayoutId > 0)
			{
				m_rootLayout = FindViewById(m_rootLayoutId);
				if (m_rootLayout != null && !m_viewRegisteredForTouchEvents)
				{
					RegisterViewForTouchEvents(m_rootLayout);
					m_viewRegisteredForTouchEvents = true;
				}
			}

		}

		protected override void OnStop()
		{
			base.OnStop();
		}

		private List<View> m_viewsRegisteredForTouchEvents = new List<View>();

		private void OnViewTouched(object sender, View.TouchEventArgs args)
		{
			HideSoftKeyboard();
			// Leaving the event unhandled lets the touched view still process the touch normally.
			args.Handled = false;
		}

		#endregion

		#region Public methods

		public void ExecuteOnUIThread(Action action)
		{
			MainThreadHelper.Post(action);
		}

		/// <summary>
		/// Handles the case where a we're trying to authenticate with a server and the received certificate is blocked.
		/// Note that all logic inside this method is executed on a background thread.
		/// </summary>
		/// <param name="requestedHostname"></param>
		/// <param name="rejectedCertificate"></param>
		public virtual void HandleRejectedCertificate(string requestedHostname, ICertificate rejectedCertificate)
		{
			// Every rejected certificate ends in a forced logout once the user confirms the
			// dialog.
			HandleCertificateChanged(rejectedCertificate);
		}
		
		/// <summary>
		/// Handles the case where a we're trying to authenticate with server and the received certificate was not issued by a trusted certificate authority.
		/// Note that all logic inside this method is executed on a background thread.
		/// </summary>
		public virtual AcceptSelfSignedCertificate HandleSelfSignedCertificate(ICertificate certificate)
		{
			HandleCertificateChanged(certificate);
			// Self-signed certificates are always refused, after the same forced logout.
			return AcceptSelfSignedCertificate.No;
		}

		public void HideSoftKeyboard()
		{
			// With no focused view there is no window token, so nothing is hidden.
			if (CurrentFocus != null)
			{
				var inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
				inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
			}
		}

		public virtual bool IsLiveTileShowing()
		{
			return false;
		}

		/// <summary>
		/// Navigates to the parent activity
		/// </summary>
		public void NavigateBack()
		{
			Finish();
		}

		public void NavigateToActivity(Type activityType, bool finishCurrentActivity = false)
		{
			var intent = new Intent(this, activityType);
			if( finishCurrentActivity)
			{
				//Clear all the activities that are currently in the back stack.
				intent.SetFlags(ActivityFlags.ClearTop);
			}
			
			StartActivity(intent);
			if (finishCurrentActivity)
			{
				Finish();
			}
		}

		public void NavigateToActivity(Type activityType, IList<IntentParameter> parameters, bool finishCurrentActivity = false)
		{
			var intent = new Intent(this, activityType);
			// Unlike the other overload, this one always clears the back stack down to the target.
			// Here parameters must not be null, since they are not defaulted.
			intent.SetFlags(ActivityFlags.ClearTop); //Clear all the previous in the back stack.
			foreach (var param in parameters)
			{
				intent.PutExtra(param.Type.ToExtraString(), param.Value);
			}

			StartActivity(intent);
			if (finishCurrentActivity)
			{
				Finish();
			}
		}

		#endregion

		#region Overriden methods

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			foreach (var menuItem in MenuItems)
			{
				// Every item uses group 0 and order 0, so the menu keeps the insertion order of
				// MenuItems.
				var currentMenuItem = menu.Add(0, menuItem.Id, 0, menuItem.TextId);
				currentMenuItem.SetShowAsAction(menuItem.ShowAsAction);
				// A resource id of zero or less means the item has no icon.
				if (menuItem.IconId > 0)
				{
					currentMenuItem.SetIcon(menuItem.IconId);
				}
			}
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Ids not in MenuItems fall through to the base handler and are not consumed.
			var menuItem = MenuItems.Where(i => i.Id == item.ItemId).FirstOrDefault();
			if (menuItem != null)
			{
				menuItem.OnExecute();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			MenuItems.ForEach(menuItem => OnPrepareMenuItem(menu, menuItem));
			return base.OnPrepareOptionsMenu(menu);
		}

		#endregion

		#region Protected methods

		public void SetActivityResult(string result)
		{
			var returnIntent = new Intent();
			returnIntent.SetStringActivityResult(result);
			SetResult(Result.Ok, returnIntent);
		}

		public void StartActivityForResult(Type activityType, IEnumerable<IntentParameter> parameters, ContextualActivityRequestCode requestCode)
		{
			if (activityType == null)
			{
				throw new ArgumentNullException(nameof(activityType));
			}

			// A null parameter list is treated as empty, so the activity starts with no extras.
			if (parameters == null)
			{
				parameters = new IntentParameter[] { };
			}

			var intent = new Intent(CurrentContext, activityType);
			parameters.ForEach(p =>
			{
				intent.PutExtra(p.Type.ToExtraString(), p.Value);
			});
			StartActivityForResult(intent, (int)requestCode);
		}

		protected void SetCertificateHandler(IExceptionCertificateHandler handler)
		{
			// If no validator is registered, or it is another type, nothing is set and no
			// certificate dialog appears.
			DependencyResolver.Container.TryResolve(out IAndroidSslValidator validator);
			if (validator is ScMobileAndroidSslValidator androidValidator)
			{
				androidValidator.CertificateHandler = handler;
			}
		}

		#endregion

		#region Private methods

		private void HandleCertificateChanged(ICertificate certificate)
		{
			// Blocks the calling background thread until OK is tapped. If this ran on the UI
			// thread, the posted dialog could never show and the wait would never end.
			using (var userConfirmationEvent = new ManualResetEvent(false))
			{
				var builder = new AlertDialog.Builder(CurrentContext);

				builder.SetIcon(Resource.Drawable.warning);
				builder.SetTitle(Application.Context.GetString(Resource.String.TitleCertificateHasChanged));
				builder.SetMessage(string.Format(Application.Context.GetString(Resource.String.MessageCertificateHasChanged), certificate.Subject));
				builder.SetPositiveButton(Application.Context.GetString(Resource.String.ButtonOk), (b, c) =>
				{
					userConfirmationEvent.Set();
				});
				// The dialog cannot be cancelled, so OK is the only way to release the wait above.
				builder.SetCancelable(false);

				MainThreadHelper.Post(() =>
				{
					builder.Show();
				});

				userConfirmationEvent.WaitOne();
			}

			// Logout happens only after the user has acknowledged the dialog.
			var menu = new LogOutMenuItem(this);
			menu.LogoutForcefully();

			(DependencyResolver.Container.Resolve<Mobile.Core.Diagnostics.ILogger>() as Mobile.Core.Android.Diagnostics.Logger)
				.TraceWarning("Server's certificate has changed, the user was forced to logout (New certificate's subject = {0})", certificate.Subject);
		}

		private void RegisterViewForTouchEvents(View view)
		{
			// Input fields are skipped, so touching them keeps the keyboard open. The recursion
			// below still covers their children.
			if (!(view is EditText))
			{
				view.Touch += OnViewTouched;
				m_viewsRegisteredForTouchEvents.Add(view);
			}

			if (view is ViewGroup)
			{
				for (var i = 0; i < ((ViewGroup)view).ChildCount; i++)
				{
					var childView = ((ViewGroup)view).GetChildAt(i);
					RegisterViewForTouchEvents(childView);
				}
			}
		}
		#endregion
	}
}

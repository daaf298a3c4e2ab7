// Stand-in for the AndroidX libraries the code calls (Xamarin.AndroidX bindings): AppCompat's AlertDialog,
// FragmentActivity, Core's ContextCompat, Biometric. The emulated device has no biometric hardware: the manager
// says so and a prompt ends with that error.
using System;
using Android.Content;
using Android.Views;
using Java.Util.Concurrent;

namespace AndroidX.Fragment.App
{
	public class FragmentActivity : Android.App.Activity
	{
	}
}

namespace AndroidX.Core.Content
{
	public class ContextCompat : Java.Lang.Object
	{
	}
}

namespace AndroidX.AppCompat.App
{
	public class AlertDialog : Android.App.Dialog
	{
		public const int ButtonPositive = -1;
		public const int ButtonNegative = -2;

		EventHandler<DialogClickEventArgs> m_positive;
		EventHandler<DialogClickEventArgs> m_negative;

		AlertDialog(Context context) : base(context) { }

		public string Title { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public string PositiveText { get; private set; }
		public string NegativeText { get; private set; }
		public View View { get; private set; }

		public void SetView(View view, int viewSpacingLeft, int viewSpacingTop, int viewSpacingRight, int viewSpacingBottom) => View = view;

		/// <summary>A tap on one of the dialog's buttons: its listener runs, then the dialog closes.</summary>
		internal void Click(int which)
		{
			(which == ButtonPositive ? m_positive : m_negative)?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog m_dialog;

			public Builder(Context context) { m_dialog = new AlertDialog(context); }

			public Builder SetTitle(string title) { m_dialog.Title = title; return this; }
			public Builder SetCancelable(bool cancelable) { m_dialog.Cancelable = cancelable; return this; }

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				m_dialog.PositiveText = text;
				m_dialog.m_positive = handler;
				return this;
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				m_dialog.NegativeText = text;
				m_dialog.m_negative = handler;
				return this;
			}

			/// <summary>
			/// Every call returns the same dialog instance, unlike the AndroidX builder, which
			/// creates a new dialog on each call.
			/// </summary>
			public AlertDialog Create() => m_dialog;
		}
	}
}

namespace AndroidX.Biometric
{
	public class BiometricManager : Java.Lang.Object
	{
		public const int BiometricSuccess = 0;
		public const int BiometricErrorHwUnavailable = 1;
		public const int BiometricErrorNoneEnrolled = 11;
		public const int BiometricErrorNoHardware = 12;
		public const int BiometricErrorSecurityUpdateRequired = 15;
		public const int BiometricErrorUnsupported = -2;

		BiometricManager() { }

		public static BiometricManager From(Context context) => new BiometricManager();

		public int CanAuthenticate(int authenticators) => BiometricErrorNoHardware;

		public static class Authenticators
		{
			public const int BiometricStrong = 15;
			public const int BiometricWeak = 255;
		}
	}

	public class BiometricPrompt : Java.Lang.Object
	{
		public const int ErrorHwNotPresent = 12;

		readonly IExecutor m_executor;
		readonly AuthenticationCallback m_callback;

		public BiometricPrompt(AndroidX.Fragment.App.FragmentActivity activity, IExecutor executor, AuthenticationCallback callback)
		{
			m_executor = executor;
			m_callback = callback;
		}

		/// <summary>No sensor: the callback gets ErrorHwNotPresent on the executor.</summary>
		public void Authenticate(PromptInfo info, CryptoObject crypto)
		{
			Executors.Run(m_executor, () => m_callback.OnAuthenticationError(ErrorHwNotPresent, new Java.Lang.String("No biometric hardware")));
		}

		public sealed class PromptInfo : Java.Lang.Object
		{
			PromptInfo() { }

			public sealed class Builder : Java.Lang.Object
			{
				string m_title;
				string m_negativeButtonText;

				public Builder SetTitle(string title) { m_title = title; return this; }
				/// <summary>
				/// The description is discarded here; the AndroidX builder keeps it for the prompt.
				/// </summary>
				public Builder SetDescription(string description) => this;
				public Builder SetNegativeButtonText(string negativeButtonText) { m_negativeButtonText = negativeButtonText; return this; }

				public PromptInfo Build()
				{
					if (string.IsNullOrEmpty(m_title))
						throw new Java.Lang.IllegalArgumentException("Title must be set and non-empty.");
					if (string.IsNullOrEmpty(m_negativeButtonText))
						throw new Java.Lang.IllegalArgumentException("Negative text must be set and non-empty.");
					return new PromptInfo();
				}
			}
		}

		public sealed class CryptoObject : Java.Lang.Object
		{
			public CryptoObject(Javax.Crypto.Cipher cipher) { Cipher = cipher; }
			public Javax.Crypto.Cipher Cipher { get; }
		}

		public sealed class AuthenticationResult : Java.Lang.Object
		{
			internal AuthenticationResult(CryptoObject cryptoObject) { CryptoObject = cryptoObject; }
			public CryptoObject CryptoObject { get; }
		}

		public abstract class AuthenticationCallback : Java.Lang.Object
		{
			public virtual void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString) { }
			public virtual void OnAuthenticationFailed() { }
			public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }
		}
	}
}

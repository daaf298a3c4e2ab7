/*
 * Backs biometric authentication with an AES key held in the Android keystore.
 * CreateKeyProtectedByBiometricAuthentication must run first to generate the named key, which
 * needs user authentication before use. AccessProtectedKeyAsync then loads that key, initialises
 * an encrypt cipher with it and shows a biometric prompt bound to that cipher. The nested callback
 * class turns the prompt's outcome into a single task result for the caller to await.
 * RemoveProtectedKey deletes the key, and Availability maps the platform's strong-biometric check
 * onto the app's own enum.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Security.Keystore;
using AndroidX.Biometric;
using AndroidX.Core.Content;
using CommunityToolkit.Diagnostics;
using Lantedor.Mobile.Core.Biometrics;
using Java.Security;
using Javax.Crypto;

namespace Lantedor.Mobile.Core.Services;

internal sealed class AndroidBiometricsService(IApplicationContextProvider applicationContextProvider) : INativeBiometricsService
{
	private const string AndroidKeyStoreSecurityProviderName = "AndroidKeyStore";

	private readonly IApplicationContextProvider _applicationContextProvider = applicationContextProvider;

	/// <inheritdoc />
	public Biometrics.BiometricsAvailability Availability
	{
		get
		{
			var biometricManager = BiometricManager.From(_applicationContextProvider.ApplicationContext);

			// Only the strong-biometric class is queried; any status code not listed below falls
			// through to Unknown.
			return biometricManager.CanAuthenticate(BiometricManager.Authenticators.BiometricStrong) switch
			{
				BiometricManager.BiometricSuccess => BiometricsAvailability.Available,
				BiometricManager.BiometricErrorNoneEnrolled => BiometricsAvailability.NotEnrolled,
				BiometricManager.BiometricErrorSecurityUpdateRequired => BiometricsAvailability.SecurityUpdateRequired,
				BiometricManager.BiometricErrorUnsupported or BiometricManager.BiometricErrorHwUnavailable or BiometricManager.BiometricErrorNoHardware => BiometricsAvailability.NotAvailable,
				_ => BiometricsAvailability.Unknown
			};
		}
	}

	/// <inheritdoc />
	public void CreateKeyProtectedByBiometricAuthentication(string keyName)
	{ 
		// The CBC block mode and PKCS7 padding set here must match the transformation string built
		// in GetCipher, because the keystore only lets the key initialise a cipher with the modes
		// it was created for.
		var builder = new KeyGenParameterSpec.Builder(keyName, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
				.SetBlockModes(KeyProperties.BlockModeCbc)
				.SetEncryptionPaddings(KeyProperties.EncryptionPaddingPkcs7)
				.SetUserAuthenticationRequired(true);

        // Invalidate the keys if the user has registered a new biometric credential, such as a new fingerprint. Can call this method only on Android 7.0 (API level 24) or higher.        
        if (OperatingSystem.IsOSPlatformVersionAtLeast("android", (int)BuildVersionCodes.N))
        {            
		    builder.SetInvalidatedByBiometricEnrollment(true);
        }

        KeyGenParameterSpec parameters = builder.Build();

		KeyGenerator? keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, AndroidKeyStoreSecurityProviderName);

		Guard.IsNotNull(keyGenerator, nameof(keyGenerator));
		
		keyGenerator.Init(parameters);
		keyGenerator.GenerateKey();
	}

	public async Task<BiometricsAuthenticationResult> AccessProtectedKeyAsync(string keyName, BiometricsAuthenticationConfig authenticationConfig)
	{
		var handler = new DroidAuthenticator();

		//Setup the properties of the biometrics prompt
		var builder = new BiometricPrompt.PromptInfo.Builder();
		
		// Title and reason are applied only when non-blank; the negative button text comes from
		// the platform's own Cancel string resource.
		CustomizePrompt(customizedTitle => builder.SetTitle(customizedTitle), authenticationConfig?.Title);
		CustomizePrompt(customizedDescription => builder.SetDescription(customizedDescription), authenticationConfig?.Reason);
		CustomizePrompt(cancelText => builder.SetNegativeButtonText(cancelText), _applicationContextProvider.ApplicationContext.GetString(Android.Resource.String.Cancel));

		var info = builder.Build();

		// BiometricPrompt runs the authentication callbacks on this new single-thread executor,
		// not on the UI thread.
		var executor = Java.Util.Concurrent.Executors.NewSingleThreadExecutor();
		
		// The prompt attaches to the focused activity, and the cast below throws unless that
		// activity is a FragmentActivity.
		var activity = await _applicationContextProvider.GetFocusedActivityAsync();

		using var dialog = new BiometricPrompt((AndroidX.Fragment.App.FragmentActivity)activity, executor, handler);

		Cipher? cipher = GetCipher();

		Guard.IsNotNull(cipher, nameof(cipher));

		IKey? secretKey = GetSecretKey(keyName);

		Guard.IsNotNull(secretKey, nameof(secretKey));

		// The cipher is initialised before the prompt opens, so a missing key has already failed
		// the Guard above, and a key the platform has invalidated throws here without showing a
		// prompt.
		cipher.Init(CipherMode.EncryptMode, secretKey);

		//Authenticate with an encrypt operation that uses the secret key
		dialog.Authenticate(info, new BiometricPrompt.CryptoObject(cipher));
			
		// This await completes only when the callback records an outcome.
		return await handler.GetTask();
	}

	/// <inheritdoc />
	public void RemoveProtectedKey(string keyName)
	{
		KeyStore? keyStore = GetInitializedKeyStore();
		keyStore.DeleteEntry(keyName);
	}

    private void CustomizePrompt(Action<string> customizePromptAction, string? customizedText)
    {
        if (!string.IsNullOrWhiteSpace(customizedText))
        {
            customizePromptAction(customizedText!);
        }
    }

	private IKey? GetSecretKey(string keyName)
	{
		KeyStore? keyStore = GetInitializedKeyStore();
		// Keystore keys take no password, and GetKey returns null when no entry has that name,
		// which the caller's Guard then rejects.
		return keyStore.GetKey(keyName, null);
	}

	private Cipher? GetCipher()
	{
		return Cipher.GetInstance($"{KeyProperties.KeyAlgorithmAes}/{KeyProperties.BlockModeCbc}/{KeyProperties.EncryptionPaddingPkcs7}");
	}

	private KeyStore ? GetInitializedKeyStore()
	{
		KeyStore? keyStore = KeyStore.GetInstance(AndroidKeyStoreSecurityProviderName);
		// The keystore must be loaded before it can be read; the Android keystore is loaded with
		// no stream or password. If GetInstance returns null, Load is skipped and the Guard
		// throws.
		keyStore?.Load(null);
		Guard.IsNotNull(keyStore, nameof(keyStore));

		return keyStore;
	}

	/// <summary>
	/// Completes its task on the first outcome only: TrySetResult ignores every later call, so one
	/// rejected attempt already ends the wait as a failure.
	/// </summary>
	private sealed class DroidAuthenticator : BiometricPrompt.AuthenticationCallback
	{
		public override void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString)
		{
			base.OnAuthenticationError(errorCode, errString);

			// Every error code, including a user cancel, becomes the same failure message; the
			// code and the error text are not passed on.
			FailAuthentication("Authentication Error");
		}

		public override void OnAuthenticationFailed()
		{
			base.OnAuthenticationFailed();

			FailAuthentication("Authentication Failed");
		}

		public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
		{
			base.OnAuthenticationSucceeded(result);

			try
			{
				// DoFinal with no input checks that the authenticated cipher is usable; its output
				// is not kept.
				result.CryptoObject.Cipher.DoFinal();
			}
			catch (Exception exception)
			{
				FailAuthentication("Crypto operation failed after successful authentication", exception);
				return;
			}
			
			_authenticationResultSource.TrySetResult(new BiometricsAuthenticationResult(true, string.Empty, null));
		}

		public Task<BiometricsAuthenticationResult> GetTask() => _authenticationResultSource.Task;

		private void FailAuthentication(string errorMessage, Exception? exceptionThrown = null)
		{
			_authenticationResultSource.TrySetResult(new BiometricsAuthenticationResult(false, errorMessage, exceptionThrown));
		}

		private readonly TaskCompletionSource<BiometricsAuthenticationResult> _authenticationResultSource = new();
	}
}

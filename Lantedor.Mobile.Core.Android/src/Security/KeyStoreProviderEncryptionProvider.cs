using System;
using Android.App;
using Android.OS;
using Lantedor.Mobile.Core.Security;

namespace Lantedor.Mobile.Core.Android.Security
{
	/// <summary>
	/// Encrypts strings with the RSA key pair that <see cref="KeyStore"/> keeps in the Android key store; the pair is
	/// generated on the first encryption. Only strings are supported (RSA takes one short block).
	/// </summary>
	public sealed class KeyStoreProviderEncryptionProvider : IAesProvider
	{
		/// <summary>
		/// The Android key store provider holds app key pairs from API 18 (Jelly Bean MR2) on.
		/// </summary>
		public static bool IsSupportedByCurrentApiLevel()
		{
			return Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr2;
		}

		public string EncryptString(string data)
		{
			if (data == null) { throw new ArgumentNullException(nameof(data)); }

			var publicKey = KeyStore.LoadPublicKey() ?? KeyStore.GenerateKeyPair(Application.Context);
			return KeyStore.EncryptString(publicKey, data);
		}

		public string DecryptString(string data)
		{
			if (data == null) { throw new ArgumentNullException(nameof(data)); }

			return KeyStore.DecryptString(KeyStore.LoadPrivateKey(), data);
		}

		public byte[] EncryptBytes(byte[] data)
		{
			throw new NotSupportedException("The key store RSA provider encrypts strings only.");
		}

		public byte[] DecryptBytes(byte[] data)
		{
			throw new NotSupportedException("The key store RSA provider decrypts strings only.");
		}

		public void Dispose()
		{
		}
	}
}

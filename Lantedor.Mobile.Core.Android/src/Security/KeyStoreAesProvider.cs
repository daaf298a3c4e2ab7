using System;
using System.Text;
using Android.Security.Keystore;
using Javax.Crypto;
using Javax.Crypto.Spec;
using Lantedor.Mobile.Core.Security;

namespace Lantedor.Mobile.Core.Android.Security
{
	/// <summary>
	/// AES-GCM with a key generated in, and never leaving, the Android key store. The output is the 12-byte IV
	/// followed by the cipher text and its tag; strings are UTF-8 and travel as base64.
	/// </summary>
	public sealed class KeyStoreAesProvider : IAesProvider
	{
		private const string KEYSTORE_PROVIDER_ANDROID_KEYSTORE = "AndroidKeyStore";
		/// <summary>
		/// The alias names the stored key; changing it creates a new key, and earlier cipher text
		/// can no longer be decrypted.
		/// </summary>
		private const string ALIAS = "Lantedor.Mobile.Core.Android.Security.KeyStoreAesProvider";
		private const string CIPHER_ALGORITHM = "AES/GCM/NoPadding";
		private const int IV_LENGTH = 12;
		private const int TAG_LENGTH_BITS = 128;

		public byte[] EncryptBytes(byte[] data)
		{
			if (data == null) { throw new ArgumentNullException(nameof(data)); }

			using (var cipher = Cipher.GetInstance(CIPHER_ALGORITHM))
			{
				// The key store picks a fresh IV for each encryption.
				cipher.Init(CipherMode.EncryptMode, GetOrCreateKey());
				// The IV exists only after Init, because the key store generates it; it goes first
				// in the output. For example, 5 bytes of data give 12 + 5 + 16 = 33 bytes.
				var iv = cipher.GetIV();
				var encrypted = cipher.DoFinal(data);

				var result = new byte[iv.Length + encrypted.Length];
				Buffer.BlockCopy(iv, 0, result, 0, iv.Length);
				Buffer.BlockCopy(encrypted, 0, result, iv.Length, encrypted.Length);
				return result;
			}
		}

		public byte[] DecryptBytes(byte[] data)
		{
			if (data == null) { throw new ArgumentNullException(nameof(data)); }

			using (var cipher = Cipher.GetInstance(CIPHER_ALGORITHM))
			{
				var iv = new byte[IV_LENGTH];
				// The first 12 bytes are the IV; input shorter than that throws here.
				Buffer.BlockCopy(data, 0, iv, 0, IV_LENGTH);
				// The tag is 128 bits, the last 16 bytes of the cipher text.
				cipher.Init(CipherMode.DecryptMode, GetOrCreateKey(), new GCMParameterSpec(TAG_LENGTH_BITS, iv));
				var encrypted = new byte[data.Length - IV_LENGTH];
				Buffer.BlockCopy(data, IV_LENGTH, encrypted, 0, encrypted.Length);
				// A wrong key or altered data makes DoFinal throw instead of returning bytes.
				return cipher.DoFinal(encrypted);
			}
		}

		public string EncryptString(string data)
		{
			if (data == null) { throw new ArgumentNullException(nameof(data)); }

			// Empty text stays empty and is not encrypted, which matches DecryptString; null
			// throws.
			return string.IsNullOrEmpty(data) ? string.Empty : Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(data)));
		}

		public string DecryptString(string data)
		{
			if (data == null) { throw new ArgumentNullException(nameof(data)); }

			return string.IsNullOrEmpty(data) ? string.Empty : Encoding.UTF8.GetString(DecryptBytes(Convert.FromBase64String(data)));
		}

		public void Dispose()
		{
		}

		private static Java.Security.IKey GetOrCreateKey()
		{
			var keyStore = Java.Security.KeyStore.GetInstance(KEYSTORE_PROVIDER_ANDROID_KEYSTORE);
			// The Android key store must be loaded, with no parameters, before keys can be read
			// from it.
			keyStore.Load(null);

			var key = keyStore.GetKey(ALIAS, null);
			if (key != null)
			{
				return key;
			}

			// The key is generated on first use, for GCM without padding, and can both encrypt and
			// decrypt.
			var keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, KEYSTORE_PROVIDER_ANDROID_KEYSTORE);
			keyGenerator.Init(new KeyGenParameterSpec.Builder(ALIAS, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
				.SetBlockModes(KeyProperties.BlockModeGcm)
				.SetEncryptionPaddings(KeyProperties.EncryptionPaddingNone)
				.Build());
			return keyGenerator.GenerateKey();
		}
	}
}

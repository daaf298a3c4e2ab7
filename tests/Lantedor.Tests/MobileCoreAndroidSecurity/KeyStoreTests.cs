using System;
using Lantedor.Mobile.Core.Android.Security;
using Xunit;

namespace Lantedor.Tests.MobileCoreAndroidSecurity
{
	// The RSA pair lives under one fixed alias in the process-wide AndroidKeyStore: tests touching it share a collection.
	[Collection("AndroidKeyStore")]
	public class KeyStoreTests
	{
		/// <summary>
		/// This must equal the alias the key store code uses. Deleting it resets the pair for every
		/// test in the collection.
		/// </summary>
		const string Alias = "Lantedor.Mobile.Core.Android.Security.KeyStoreProviderEncryptionProvider";

		[Fact]
		public void StringEncryptedWithPublicKeyComesBackWithPrivateKey()
		{
			KeyStore.GenerateKeyPair(Android.App.Application.Context);

			var cipherText = KeyStore.EncryptString(KeyStore.LoadPublicKey(), "pässwörd,\n42");

			Assert.NotEqual("pässwörd,\n42", cipherText);
			Assert.Equal("pässwörd,\n42", KeyStore.DecryptString(KeyStore.LoadPrivateKey(), cipherText));
		}

		[Fact]
		public void CipherTextOfReplacedPairOrNotBase64IsRefused()
		{
			KeyStore.GenerateKeyPair(Android.App.Application.Context);
			var cipherText = KeyStore.EncryptString(KeyStore.LoadPublicKey(), "secret");

			// Generating again replaces the pair under the same alias, so the earlier cipher text
			// no longer decrypts.
			KeyStore.GenerateKeyPair(Android.App.Application.Context);

			// A cipher text made with another key fails as Java.IO.IOException. A string that is
			// not Base64 fails earlier, with FormatException.
			Assert.Throws<Java.IO.IOException>(() => KeyStore.DecryptString(KeyStore.LoadPrivateKey(), cipherText));
			Assert.Throws<FormatException>(() => KeyStore.DecryptString(KeyStore.LoadPrivateKey(), "not base64!"));
		}

		[Fact]
		public void KeysAreNullBeforeAnyPairIsGenerated()
		{
			var store = Java.Security.KeyStore.GetInstance("AndroidKeyStore");
			// The AndroidKeyStore must be loaded, here with no parameter, before its entries can
			// be used.
			store.Load(null);
			store.DeleteEntry(Alias);

			Assert.Null(KeyStore.LoadPrivateKey());
			Assert.Null(KeyStore.LoadPublicKey());
		}
	}
}

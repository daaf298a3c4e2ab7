using System.Text;
using Lantedor.Mobile.Core.Android.Security;
using Xunit;

namespace Lantedor.Tests.MobileCoreAndroid
{
	[Collection("MobileCoreAndroid")]
	public class AesProviderTests
	{
		[Fact]
		public void FixedKeyProviderRoundTripsStringsAndBytes()
		{
			using (var aes = new AndroidAesProvider())
			{
				var cipherText = aes.EncryptString("pässwörd");
				var bytes = Encoding.UTF8.GetBytes("thumbnail");

				Assert.NotEqual("pässwörd", cipherText);
				Assert.Equal("pässwörd", aes.DecryptString(cipherText));
				Assert.Equal(bytes, aes.DecryptBytes(aes.EncryptBytes(bytes)));
				// An empty string is expected to come back as an empty string, not as cipher text.
				Assert.Equal(string.Empty, aes.EncryptString(string.Empty));
			}
		}

		[Fact]
		public void KeyStoreValuesMoveFromTheRsaProviderToTheAesOneAndTamperingIsRefused()
		{
			var rsa = new KeyStoreProviderEncryptionProvider();
			var aes = new KeyStoreAesProvider();

			// The value is first round-tripped through the RSA provider, so the AES provider
			// receives exactly what the RSA provider gives back.
			var mobileKey = rsa.DecryptString(rsa.EncryptString("mobile key"));
			var reEncrypted = aes.EncryptBytes(Encoding.UTF8.GetBytes(mobileKey));

			Assert.True(KeyStoreProviderEncryptionProvider.IsSupportedByCurrentApiLevel());
			Assert.Equal("mobile key", Encoding.UTF8.GetString(aes.DecryptBytes(reEncrypted)));
			// Flipping the lowest bit of the last byte must make authenticated decryption throw
			// rather than return altered bytes.
			reEncrypted[reEncrypted.Length - 1] ^= 1;
			Assert.Throws<Javax.Crypto.AEADBadTagException>(() => aes.DecryptBytes(reEncrypted));
		}
	}
}

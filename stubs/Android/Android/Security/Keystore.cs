// Stand-in for android.security.keystore (Mono.Android binding): the parameters of a key generated into the
// AndroidKeyStore (see Java/Security.cs, Javax/Crypto.cs). There is no secure hardware: the user-authentication
// settings are kept but not enforced.
using System;
using Java.Security.Spec;

namespace Android.Security.Keystore
{
	[Flags]
	public enum KeyStorePurpose
	{
		Encrypt = 1,
		Decrypt = 2,
		Sign = 4,
		Verify = 8,
		WrapKey = 32,
	}

	public static class KeyProperties
	{
		public const string KeyAlgorithmAes = "AES";
		public const string KeyAlgorithmRsa = "RSA";
		public const string BlockModeCbc = "CBC";
		public const string BlockModeGcm = "GCM";
		public const string BlockModeEcb = "ECB";
		public const string EncryptionPaddingNone = "NoPadding";
		public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
		public const string EncryptionPaddingRsaPkcs1 = "PKCS1Padding";
	}

	public sealed class KeyGenParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
	{
		KeyGenParameterSpec() { }

		public string KeystoreAlias { get; private set; }
		public int KeySize => 256;

		public sealed class Builder : Java.Lang.Object
		{
			readonly KeyGenParameterSpec m_spec = new KeyGenParameterSpec();

			public Builder(string keystoreAlias, KeyStorePurpose purposes)
			{
				if (string.IsNullOrEmpty(keystoreAlias))
					throw new Java.Lang.IllegalArgumentException("keystoreAlias must not be empty");
				m_spec.KeystoreAlias = keystoreAlias;
			}

			// The cipher picks block mode and padding from its transformation; these settings are accepted as given.
			public Builder SetBlockModes(params string[] blockModes) => this;
			public Builder SetEncryptionPaddings(params string[] paddings) => this;
			public Builder SetUserAuthenticationRequired(bool required) => this;
			public Builder SetInvalidatedByBiometricEnrollment(bool invalidate) => this;
			public Builder SetRandomizedEncryptionRequired(bool required) => this;
			public KeyGenParameterSpec Build() => m_spec;
		}
	}
}

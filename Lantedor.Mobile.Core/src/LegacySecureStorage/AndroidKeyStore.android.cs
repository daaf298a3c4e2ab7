#nullable enable
using RandomNumberGenerator = System.Security.Cryptography.RandomNumberGenerator;
using System.Text;
using Android.Content;
using Android.Security.Keystore;
using Javax.Crypto;
using Javax.Crypto.Spec;

namespace Lantedor.Mobile.Core.LegacySecureStorage
{
    /// <summary>
    /// The key store the legacy Xamarin.Essentials secure storage wrote with: an AES key kept in the
    /// Android key store under the alias, values sealed with AES-GCM and stored as IV + cipher text.
    /// Every caller passes alwaysUseAsymmetricKeyStorage false, so only the AES key is kept.
    /// </summary>
    internal sealed class AndroidKeyStore
    {
        private const string AndroidKeyStoreName = "AndroidKeyStore";
        private const string CipherTransformation = "AES/GCM/NoPadding";
        private const int InitializationVectorLength = 12;
        /// <summary>
        /// A 128-bit tag adds 16 bytes. Encrypting "abc" (3 UTF-8 bytes) stores 12 + 3 + 16 = 31
        /// bytes.
        /// </summary>
        private const int AuthenticationTagLengthInBits = 128;

        private readonly Context _context;
        private readonly string _alias;
        private readonly bool _alwaysUseAsymmetricKeyStorage;

        public AndroidKeyStore(Context context, string keystoreAlias, bool alwaysUseAsymmetricKeyStorage)
        {
            _context = context;
            _alias = keystoreAlias;
            _alwaysUseAsymmetricKeyStorage = alwaysUseAsymmetricKeyStorage;
        }

        public byte[] Encrypt(string data)
        {
            // GCM needs a nonce that is never reused with the same key, so each value gets a fresh
            // random one.
            var initializationVector = RandomNumberGenerator.GetBytes(InitializationVectorLength);
            var cipher = Cipher.GetInstance(CipherTransformation);
            cipher.Init(CipherMode.EncryptMode, GetKey(), new GCMParameterSpec(AuthenticationTagLengthInBits, initializationVector));
            var sealedData = cipher.DoFinal(Encoding.UTF8.GetBytes(data));
            return initializationVector.Concat(sealedData).ToArray();
        }

        public string Decrypt(byte[] data)
        {
            // Data shorter than the IV gives an empty string. Longer data that fails
            // authentication still throws from DoFinal.
            if (data.Length < InitializationVectorLength)
            {
                return string.Empty;
            }

            var initializationVector = data.Take(InitializationVectorLength).ToArray();
            var cipher = Cipher.GetInstance(CipherTransformation);
            cipher.Init(CipherMode.DecryptMode, GetKey(), new GCMParameterSpec(AuthenticationTagLengthInBits, initializationVector));
            return Encoding.UTF8.GetString(cipher.DoFinal(data.Skip(InitializationVectorLength).ToArray()));
        }

        private ISecretKey GetKey()
        {
            var keyStore = Java.Security.KeyStore.GetInstance(AndroidKeyStoreName);
            // The Android key store takes no load parameter, but Load must still be called before
            // keys are read.
            keyStore.Load(null);
            // The key under the alias is reused so that values written earlier still decrypt. A
            // new key is made only when none exists, and values sealed with a lost key can no
            // longer be read.
            if (keyStore.GetKey(_alias, null) is ISecretKey existingKey)
            {
                return existingKey;
            }

            var keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, AndroidKeyStoreName);
            keyGenerator.Init(new KeyGenParameterSpec.Builder(_alias, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                              .SetBlockModes(KeyProperties.BlockModeGcm)
                              .SetEncryptionPaddings(KeyProperties.EncryptionPaddingNone)
                              .SetRandomizedEncryptionRequired(false)
                              .Build());
            return keyGenerator.GenerateKey();
        }
    }
}

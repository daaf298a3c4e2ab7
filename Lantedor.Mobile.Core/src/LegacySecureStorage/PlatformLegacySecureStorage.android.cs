/*
 * Keeps string values encrypted in Android preferences. Set encrypts a value with an
 * AndroidKeyStore opened under LegacyAlias, base64-encodes the bytes and writes them to the
 * preferences store named by the same alias; Get reads, decodes and decrypts in reverse.
 * LegacyAlias must be assigned before any call, since every method guards it. Keystore access in
 * both directions runs under one static lock shared by all instances.
 */
#nullable enable

using Android.Content;
using Android.Hardware.Biometrics;
using Android.OS;
using CommunityToolkit.Diagnostics;
using Lantedor.Mobile.Core.Services.SecureStorage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using static Android.Provider.Settings;

namespace Lantedor.Mobile.Core.LegacySecureStorage
{
    internal sealed class PlatformLegacySecureStorage : IPlatformLegacySecureStorage
    {
        /// <summary>
        /// Used both as the keystore alias and as the preferences store name; while it is null,
        /// every method throws from its Guard check.
        /// </summary>
        public string? LegacyAlias { private get; set; }

        /// <summary>
        /// This is needed to avoid race conditions on the key that points to the Android key alias.
        /// This could happen if two threads were to try to get a value from secureStorage before that key alias creation is done.
        /// </summary>
        private static readonly object locker = new();

        public string? Get(string key)
        {
            Guard.IsNotNull(LegacyAlias);

            var result = Preferences.Get(key, null, LegacyAlias);
            // Starts empty, so a missing or empty stored entry yields an empty string rather than
            // null.
            var secureValue = string.Empty;

            if (!string.IsNullOrEmpty(result))
            {
                // Throws FormatException if the stored entry is not valid base64.
                byte[] encryptedData = Convert.FromBase64String(result);

                lock (locker)
                {
                    var keyStore = new AndroidKeyStore(Platform.AppContext, LegacyAlias, false);
                    secureValue = keyStore.Decrypt(encryptedData);
                }
            }

            return secureValue;
        }

        public void Set(string key, string value)
        {
            Guard.IsNotNull(LegacyAlias);

            var context = Platform.AppContext;
            byte[]? encryptedData;

            lock (locker)
            {
                var keyStore = new AndroidKeyStore(context, LegacyAlias, false);
                encryptedData = keyStore.Encrypt(value);
            }

            string rawValue = Convert.ToBase64String(encryptedData);
            Preferences.Set(key, rawValue, LegacyAlias);
        }

        public bool Remove(string key)
        {
            Guard.IsNotNull(LegacyAlias);

            Preferences.Remove(key, LegacyAlias);

            // Returns true whether or not the key existed.
            return true;
        }

        public void RemoveAll()
        {
            Guard.IsNotNull(LegacyAlias);

            Preferences.Clear(LegacyAlias);
        }
    }
}

/*
 * Moves the portal login from a legacy SharedPreferences file into the persistent store. Execute
 * finds the server configuration entry whose name matches the portal config key and reads that
 * entry's user name and encrypted password. It decrypts the password with a password-based key
 * salted by the device's Android ID and saves a SollarelCredential. Whenever a matching entry was
 * found, the legacy file is then wiped, even if the copy failed. Errors are only logged.
 */
using System;
using Javax.Crypto;
using Java.Security;
using Android.Content;
using Android.App;
using System.Text;
using Javax.Crypto.Spec;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Data;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Android;
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Copies the portal user name and password from the legacy server configuration preferences
    /// into the SollarelCredential entry, then removes the legacy preferences.
    /// </summary>
    internal class UpgradeFrom_1_2 : IUpgradeStep
    {
        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        [Dependency]
        public ILogger Logger { get; set; }

        /// <summary>
        /// Gets or sets the persistent store.
        /// </summary>
        /// <value>
        /// The persistent store.
        /// </value>
        [Dependency]
        public IPersistentStore PersistentStore { get; set; }
        
        /// <inheritdoc />
        /// <summary>
        /// Gets or sets from which version the upgrade steps will be executed.
        /// </summary>
        public int FromVersion { get; set; }

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the target upgrade version of the current upgrade step.
        /// </summary>
        public int ToVersion { get; set; }
        /// <summary>
        /// These are the passphrase characters from which DecryptFromLegacy derives its PBE key.
        /// Decryption also depends on the device's Android ID, which is used as the salt.
        /// </summary>
        private static readonly char[] SEKRIT = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };

        private const string SERVERCONFIG_LIST = "com.lantedor.mobile.android.lib.application.ServerConfigurationManager.SERVERCONFIG_LIST";
        private const string STRATOS_PORTAL_CONFIG = "com.lantedor.mobile.android.stratos.SollarelMobileApp2.STRATOS_PORTAL_CONFIG";

        /// <summary>
        /// Keys are built as PREFIX + index + suffix. For index 0 they are SERVERCONFIG_0_NAME,
        /// SERVERCONFIG_0_USER and SERVERCONFIG_0_PASS.
        /// </summary>
        private const string PREFIX = "SERVERCONFIG_";
        private const string USER = "_USER";
        private const string PASS = "_PASS";
        private const string NAME = "_NAME";

        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradeFrom_1_2"/> class.
        /// </summary>
        public UpgradeFrom_1_2()
        {
            // Fills Logger and PersistentStore from the container. Either may still be null, which
            // Execute and Upgrade check.
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Executes the upgrade step.
        /// </summary>
        public void Execute()
        {
            var logger = this.Logger;
            // This is declared outside the try so the finally block knows whether an entry was
            // found. It stays null when nothing matches or the search throws, and then nothing is
            // removed.
            int? serverConfigIndex = null;
            try
            {
                serverConfigIndex = this.FindServerConfigIndexFor(STRATOS_PORTAL_CONFIG);
                if (serverConfigIndex.HasValue)
                {
                    this.Upgrade(serverConfigIndex.Value);
                }
            }
            catch (Exception exception)
            {
                if (logger != null)
                {
                    logger.TraceError(exception);
                }
            }
            finally
            {
                try
                {
                    // This runs even when Upgrade threw, so a failed decryption still ends with
                    // the legacy entries removed and no credential saved.
                    if (serverConfigIndex.HasValue)
                    {
                        this.RemoveOldConfigurations(serverConfigIndex.Value);
                    }
                }
                catch (Exception exception)
                {
                    if (logger != null)
                    {
                        logger.TraceError(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the Base64 text and derives a PBEWithMD5AndDES key from SEKRIT. It then decrypts
        /// with the UTF-8 bytes of the Android ID as salt and 20 iterations, and reads the result
        /// as UTF-8. Bad Base64 or a mismatched key throws, which Execute catches.
        /// </summary>
        private string DecryptFromLegacy(string value)
        {
            //Decrypt the old way
            byte[] encData = Convert.FromBase64String(value);
            SecretKeyFactory keyFac = SecretKeyFactory.GetInstance("PBEWithMD5AndDES");
            PBEKeySpec pbeSpecEnc = new PBEKeySpec(SEKRIT);
            ISecretKey secretKey = keyFac.GenerateSecret(pbeSpecEnc);
            Cipher cipher = Cipher.GetInstance("PBEWithMD5AndDES");
            var androidId = global::Android.Provider.Settings.Secure.GetString(global::Android.App.Application.Context.ContentResolver, global::Android.Provider.Settings.Secure.AndroidId);
            byte[] saltBytes = Encoding.UTF8.GetBytes(androidId);
            cipher.Init(CipherMode.DecryptMode, secretKey, new PBEParameterSpec(saltBytes, 20));
            byte[] clearMessage = cipher.DoFinal(encData);
            return Encoding.UTF8.GetString(clearMessage);
        }

        private int? FindServerConfigIndexFor(string configName)
        {
            using (var sharedPrefs = global::Android.App.Application.Context.GetSharedPreferences(SERVERCONFIG_LIST, FileCreationMode.Private))
            {
                // The scan stops at the first index whose name is missing or empty, so entries
                // must be contiguous. With names A and B stored at indices 0 and 1, searching for
                // B returns 1 and searching for C returns null.
                for (int index = 0; index <= int.MaxValue; index++)
                {
                    string name = sharedPrefs.GetString(PREFIX + index.ToString() + NAME, string.Empty);
                    if (string.IsNullOrEmpty(name))
                    {
                        break;
                    }
                    else if (string.Equals(name, configName))
                    {
                        return index;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Clears every key in the legacy file, not just those for the given index. Commit sits in
        /// finally so whatever Clear staged is still written.
        /// </summary>
        private void RemoveOldConfigurations(int index)
        {
            using (var sharedPrefs = global::Android.App.Application.Context.GetSharedPreferences(SERVERCONFIG_LIST, FileCreationMode.Private))
            using (var editor = sharedPrefs.Edit())
            {
                try
                {
                    editor.Clear();
                }
                finally
                {
                    editor.Commit();
                }
            }
        }

        private void Upgrade(int index)
        {
            var logger = this.Logger;
            var persistentStore = this.PersistentStore;
            // Without a store nothing is migrated, but Execute still wipes the legacy file
            // afterwards.
            if (persistentStore == null)
            {
                if (logger != null)
                {
                    logger.TraceError(@"Failed to upgrade, PersistentStore improperly setup");
                }

                return;
            }

            using (var sharedPrefs = global::Android.App.Application.Context.GetSharedPreferences(SERVERCONFIG_LIST, FileCreationMode.Private))
            {
                String user = sharedPrefs.GetString(PREFIX + index.ToString() + USER, string.Empty);
                String pass = sharedPrefs.GetString(PREFIX + index.ToString() + PASS, string.Empty);

                // Only a complete pair is migrated. If either value is empty, no decryption is
                // attempted and nothing is saved.
                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
                {
                    String decryptedPass = DecryptFromLegacy(pass);
                    persistentStore.Save("SollarelCredential", new SollarelCredential(user, decryptedPass, false));
                }
            }
        }
    }
}

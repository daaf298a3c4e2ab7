namespace Lantedor.ScMobile.Android.Core
{
    using Lantedor.ScMobile.Core;
    using System;
    using System.Xml.Linq;

    using Lantedor.Mobile.Core.Android.Security;
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.Data;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.Mobile.Core.Security;
    using Lantedor.ScMobile.Core.Common;

    /// <summary>
    /// Performs an upgrade of the stored Security Center passwords, which were encrypted with AES,
    /// to the Android Keystore encryption provider.
    /// </summary>
    class UpgradeFromPreview5ToPreview6 : IUpgradeStep
    {
        /// <summary>
        /// Gets or sets the lowest application persistent state version to which
        /// this upgrade applies.
        /// </summary>
        public int FromVersion { get; set; }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        [Dependency]
        public ILogger Logger { get; set; }

        /// <summary>
        /// Gets or sets the persistent store.
        /// </summary>
        [Dependency]
        public IPersistentStore PersistentStore { get; set; }

        /// <summary>
        /// Gets or sets the highest application persistent state version to which
        /// this upgrade applies.
        /// </summary>
        public int ToVersion { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradeFromPreview5ToPreview6"/> class.
        /// </summary>
        public UpgradeFromPreview5ToPreview6()
        {
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Executes this upgrade, using the AES encryption provider to decrypt the passwords, and the KeyStore encryption
        /// provider to encrypt them back. It is expected that for fifth preview users (the only ones on which this upgrade
        /// might apply) the KeyStore encryption provider exists and can be used.
        /// </summary>
        public void Execute()
        {
            // With no keystore provider the passwords stay AES-encrypted. The upgrade manager
            // still records this step's version, so the step is not retried.
            if (!KeyStoreProviderEncryptionProvider.IsSupportedByCurrentApiLevel())
            {
                return;
            }

            try
            {
                var prefsServerConfigurations = this.PersistentStore.Load<string>("ServerConfigurations");

                // No stored configurations means there is nothing to migrate.
                if (string.IsNullOrEmpty(prefsServerConfigurations))
                {
                    return;
                }

                IAesProvider aesProvider = new AndroidAesProvider();
                IAesProvider keystoreProvider = new KeyStoreProviderEncryptionProvider();

                // Must match the data-contract namespace the configurations were serialized with.
                // Otherwise no EncryptedPassword element matches and the XML is saved back
                // unchanged.
                XNamespace ns = "http://schemas.datacontract.org/2004/07/Lantedor.ScMobile.Core.Common";
                XElement serverConfigsXml = XElement.Parse(prefsServerConfigurations);

                // Each password is decrypted with AES and re-encrypted in place with the keystore.
                // The rest of the XML is left as it was.
                serverConfigsXml.Descendants(ns + "EncryptedPassword").ForEach(old =>
                {
                    var csoDecryptedPassword = aesProvider.DecryptString(old.Value);
                    var csoNewPassword = keystoreProvider.EncryptString(csoDecryptedPassword);
                    
                    old.SetValue(csoNewPassword);
                });

                var serializedChanges = serverConfigsXml.ToString();

                // Written only after every password has been converted, so the store never holds a
                // mix of AES and keystore values.
                this.PersistentStore.Save("ServerConfigurations", serializedChanges);
            }
            catch (Exception e)
            {
                // We want to remove the corrupted setting because not doing so would prevent 
                // app launch.
                // Losing auto-login is acceptable in this scenario.
                this.PersistentStore.Remove<string>("ServerConfigurations");

                this.Logger.TraceError(e);
            }
        }
    }
}

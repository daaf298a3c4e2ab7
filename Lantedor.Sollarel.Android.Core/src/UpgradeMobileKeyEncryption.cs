using Lantedor.Mobile.Core.Extensions;
using System.Linq;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Android.Security;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Security;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Moves the mobile keys inside the stored credential from the older KeyStore encryption
    /// provider to KeyStoreAesProvider.
    /// </summary>
    internal class UpgradeMobileKeyEncryption : IUpgradeStep
    {
        /// <inheritdoc />
        /// <summary>
        /// Gets or sets from which version the upgrade steps will be executed.
        /// </summary>
        public int FromVersion { get; set; }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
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
        /// Gets or sets the target upgrade version of the current upgrade step.
        /// </summary>
        public int ToVersion { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradeMobileKeyEncryption" /> class.
        /// </summary>
        public UpgradeMobileKeyEncryption()
        {
            // Fills the Dependency properties from the container, so Logger and PersistentStore
            // are only available once startup registration has run.
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Executes the upgrade step.
        /// </summary>
        public void Execute()
        {
            // On API levels without KeyStore support the credential was never encrypted by the old
            // provider, so there is nothing to convert.
            if (!KeyStoreProviderEncryptionProvider.IsSupportedByCurrentApiLevel())
            {
                return;
            }

            try
            {
                // No stored credential means there is nothing to upgrade and nothing is removed.
                var oldSollarelCredentialString = PersistentStore.Load<string>("SollarelCredential");
                if (string.IsNullOrEmpty(oldSollarelCredentialString))
                {
                    return;
                }
                
                // Generate the crypto instance.
                IAesProvider oldCryptoSystem = new KeyStoreProviderEncryptionProvider();
                IAesProvider newCryptoSystem = new KeyStoreAesProvider();

                // Save the namespace
                var dcNS = (XNamespace) "http://schemas.datacontract.org/2004/07/Lantedor.Sollarel.Mobile.Core.Common";

                // Parse the serialized object if possible
                var serializedCredential = XElement.Parse(oldSollarelCredentialString);

                // Upgrade the encryption
                serializedCredential.Descendants(dcNS + "EncryptedMobileKey").ForEach(
                    old =>
                        {
                            // Each EncryptedMobileKey element in the data contract namespace is
                            // decrypted with the old system and written back encrypted with the
                            // new one; elements in other namespaces are left alone.
                            var decryptedPassword = oldCryptoSystem.DecryptString(old.Value);
                            var reEncryptedPassword = newCryptoSystem.EncryptString(decryptedPassword);
                            old.SetValue(reEncryptedPassword);
                        }
                    );

                // Set back the object with the reencrypted mobile keys...
                var result = serializedCredential.ToString();

                // Saved only after every key has converted, so a partial conversion is never
                // stored.
                PersistentStore.Save<string>("SollarelCredential", result);
            }
            catch (System.Exception e)
            {
                // We failed for whatever reason, clear the credentials.
                PersistentStore.Remove<string>("SollarelCredential");
                // Any failure, including XML that will not parse, drops the credential so the user
                // signs in again instead of keeping keys that cannot be decrypted.
                Logger.TraceError(e);
            }
        }
    }
}

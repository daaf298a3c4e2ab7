/*
 * Keeps, for each hostname, the self-signed certificates a user has accepted once or always, and
 * persists them under one key in IPersistentStore. The constructor loads the saved
 * AcceptedCertificates. If that fails, it reads the legacy type from the same key, converts it and
 * saves the result, and otherwise starts empty. Every public method runs under one lock, and each
 * change is saved to the store right after it is applied in memory. A certificate is added only
 * when it is self-signed (unless the caller skips that check) and within its validity dates.
 */
using System;
using System.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Mobile.Core.Http
{
    public sealed class SelfSignedCertificateManager : ISelfSignedCertificateManager
    {
        private const string k_acceptedCertificatesKey = "AcceptedCertificates";

        /// <summary>
        /// Guards m_acceptedCertificates and the saves to the store, so changes and writes happen
        /// one at a time.
        /// </summary>
        private readonly object m_lock = new object();

        private AcceptedCertificates m_acceptedCertificates;
        internal AcceptedCertificates AcceptedCertificates => m_acceptedCertificates;

        [Dependency]
        internal IPersistentStore PersistentStore { get; set; }

        public SelfSignedCertificateManager ()
        {
            // Fills the [Dependency] PersistentStore property; this must run before the load below
            // uses it.
            this.ResolveAllDependencies();

            try {
                // Any exception here leads to the legacy load, and every path through that method
                // leaves m_acceptedCertificates set.
                m_acceptedCertificates = this.PersistentStore.Load<AcceptedCertificates>(k_acceptedCertificatesKey);
            } catch (Exception e) {
                Logger.TraceWarning("Error loading accepted certificates, will retry to load legacy ones and update the persisted store.");
                TryInitializeWithLegacyPersistedCertificates(e);
            }
        }

        /// <summary>
        /// Add the new valid self signed certificate
        /// </summary>
        /// <param name="hostname">host name</param>
        /// <param name="certificate">certificate</param>
        /// <param name="acceptedType">accepted type</param>
        /// <param name="ensureCertificateIsSelfSigned">It avoids duplicate checking if the caller already checked it.</param>
        public void AddUpdateAcceptedCertificate (string hostname, ICertificate certificate, AcceptSelfSignedCertificate acceptedType, bool ensureCertificateIsSelfSigned = true) {
            // Never and Default return before any argument check, so these calls succeed even with
            // a null hostname or certificate.
            if (acceptedType == AcceptSelfSignedCertificate.Never || acceptedType == AcceptSelfSignedCertificate.Default) {
                return;
            }

            lock (m_lock) {
                if (string.IsNullOrEmpty(hostname)) {
                    throw new ArgumentException("hostname");
                }
                if (certificate == null) {
                    throw new ArgumentNullException("certificate");
                }
                // A certificate that is not self-signed or is out of date is dropped without
                // throwing.
                if (ensureCertificateIsSelfSigned && !IsSelfSigned(certificate)) {
                    return;
                }
                if (!IsValidDate(certificate)) {
                    return;
                }

                // Only the thumbprint and the mapped acceptance type are stored: ThisTime becomes
                // Once, and Always stays Always.
                AcceptedCertificate newCertificate = new AcceptedCertificate
                {
                    AcceptedType = MapFromModelToDataContract(acceptedType),
                    Thumbprint = certificate.Thumbprint,
                };
                // AcceptedCertificates decides whether this updates an existing host entry or adds
                // a new one.
                m_acceptedCertificates.AddUpdateAcceptedCertificate(hostname, newCertificate);

                // The whole collection is written back on every change, once-accepted entries
                // included.
                this.PersistentStore.Save(k_acceptedCertificatesKey, m_acceptedCertificates);
            }
        }

        /// <summary>
        /// Check permanent acceptance of this certificate
        /// </summary>
        /// <returns>Not persistent acceptance will return false</returns>
        public bool IsInPersistentStore(string hostname, ICertificate certificate) {
            lock (m_lock) {
                if (certificate == null) {
                    throw new ArgumentNullException("certificate");
                }
                if (certificate.Thumbprint == null) {
                    throw new ArgumentException("certificate has no thumbprint", "certificate");
                }

                // The probe always carries AcceptedType.Always;
                // AcceptedCertificates.IsInPersistentStore decides how it is compared with the
                // stored entries.
                AcceptedCertificate newCertificate = new AcceptedCertificate
                {
                    AcceptedType = AcceptedType.Always,
                    Thumbprint = certificate.Thumbprint,
                };

                return m_acceptedCertificates.IsInPersistentStore(hostname, newCertificate);
            }
        }

        public bool IsValidSelfSignedCertificate(ICertificate certificate) {
            lock (m_lock) {
                // A null certificate throws ArgumentNullException from IsSelfSigned; otherwise
                // both the issuer test and the date window must pass.
                return IsSelfSigned(certificate) && IsValidDate(certificate);
            }
        }

        /// <summary>
        /// Remove all accepted certificates of the host
        /// </summary>
        public void RemoveAllAcceptedCertificates(string hostname) {
            lock (m_lock) {
                // AcceptedCertificates removes the entries, and the result is saved at once.
                m_acceptedCertificates.RemoveAllCertificates(hostname);
                this.PersistentStore.Save(k_acceptedCertificatesKey, m_acceptedCertificates);
            }
        }

        public void RemoveAllOnceAcceptedCertificates() {
            lock (m_lock) {
                m_acceptedCertificates.RemoveAllOnceCertificates();
                this.PersistentStore.Save(k_acceptedCertificatesKey, m_acceptedCertificates);
            }
        }

        private static bool IsSelfSigned(ICertificate certificate) {
            if (certificate == null) {
                throw new ArgumentNullException("certificate");
            }

            // If DN are empty, we must assume that this certificate is not self signed.
            if (certificate.Issuer == null || certificate.Subject == null) {
                return false;
            }

            // If issued for CA, accept it.
            if (certificate.IssuedForCertificateAuthority.HasValue) {
                if (certificate.IssuedForCertificateAuthority.Value) {
                    return true;
                }
            }

            // This is an exact, case-sensitive string comparison, so "CN=host" and "cn=host" count
            // as different names.
            return certificate.Issuer == certificate.Subject;
        }

        private static bool IsValidDate(ICertificate certificate) {
            if (certificate == null) {
                throw new ArgumentNullException("certificate");
            }
            // Both bounds are inclusive, and each is compared with its own reading of UtcNow.
            return certificate.ValidFrom <= DateTimeOffset.UtcNow && certificate.ValidTo >= DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Supports legacy persisted certificates by converting them to the current format.
        /// </summary>
        private void TryInitializeWithLegacyPersistedCertificates(Exception originalException) {
            try {

                // Attempt to load the legacy certificates
                var oldAcceptedCertificates = this.PersistentStore.Load<Lantedor.ScMobile.Core.Common.AcceptedCertificates>(k_acceptedCertificatesKey);
                if (oldAcceptedCertificates.AcceptedCertificateCollections.Any()) {
                    Logger.TraceInformation("Found legacy certificates, will attempt to clone them and save them with the new class in the persistent store...");
                    m_acceptedCertificates = new AcceptedCertificates();
                    foreach (var hostEntry in oldAcceptedCertificates.AcceptedCertificateCollections) {
                        string hostname = hostEntry.Key;
                        foreach (var certificate in hostEntry.Value) {

                            // Legacy values other than Once and Always fall back to Once.
                            var acceptedType = AcceptedType.Once;
                            switch (certificate.AcceptedType) {
                                case Lantedor.ScMobile.Core.Common.AcceptedType.Once:
                                    acceptedType = AcceptedType.Once;
                                    break;
                                case Lantedor.ScMobile.Core.Common.AcceptedType.Always:
                                    acceptedType = AcceptedType.Always;
                                    break;
                            }

                            var newCert = new AcceptedCertificate {
                                AcceptedType = acceptedType,
                                Thumbprint = certificate.Thumbprint.ToArray()
                            };
                            m_acceptedCertificates.AddUpdateAcceptedCertificate (hostname, newCert);
                        }
                    }

                    Logger.TraceInformation("Finished converting old persisted certificates, will save the new ones to the store now.");
                    this.PersistentStore.Save(k_acceptedCertificatesKey, m_acceptedCertificates);
                } else {
                    // Nothing is saved in this branch, so the next construction fails the first
                    // load again and ends up here.
                    Logger.TraceWarning("There are no legacy certificates in the store. Exception {0}", originalException.ToString());
                    m_acceptedCertificates = new AcceptedCertificates();
                }
            } catch (Exception e) {
                // Any failure, including a null legacy value or a failing save at the end, leaves
                // an empty set, so the constructor finishes without throwing.
                Logger.TraceError("Error loading accepted certificates from the persistent store:\r\n{0}", e.ToString());
                m_acceptedCertificates = new AcceptedCertificates();
            }
        }

        private static AcceptedType MapFromModelToDataContract (AcceptSelfSignedCertificate model) {
            switch (model) {
                case AcceptSelfSignedCertificate.ThisTime:
                    return AcceptedType.Once;
                case AcceptSelfSignedCertificate.Always:
                    return AcceptedType.Always;
                default:
                    // AddUpdateAcceptedCertificate filters out Never and Default before calling
                    // this, so this throw covers any other value.
                    throw new NotImplementedException($"Missing mapping to data contract for value {model}");
            }
        }
    }
}

// Stand-in for the maker's networking library (Lantedor.Net.Http.SslHelper). On Windows the original
// binds a certificate to a port in http.sys; here, under Mono, HttpListener takes the certificate of
// port N from <ApplicationData>/.mono/httplistener/N.cer and N.pvk, so binding writes those two files.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Lantedor.Net.Http
{
    public static class SslHelper
    {
        private const uint PvkMagic = 0xb0b5f11e;
        private const uint KeyTypeExchange = 1;

        /// <summary>
        /// Binds the certificate whose hash is <paramref name="certificateHash"/> (found in the local
        /// machine store <paramref name="storeName"/>, then the current user's) to <paramref name="port"/>.
        /// The address is not used: Mono's listener keys certificates by port only.
        /// </summary>
        public static void BindCertificate(string ipAddress, int port, byte[] certificateHash, StoreName storeName)
        {
            if (certificateHash == null)
            {
                throw new ArgumentNullException("certificateHash");
            }
            X509Certificate2 certificate = Find(StoreLocation.LocalMachine, storeName, certificateHash)
                                           ?? Find(StoreLocation.CurrentUser, storeName, certificateHash);
            if (certificate == null)
            {
                throw new InvalidOperationException("No certificate with hash " + BitConverter.ToString(certificateHash) + " in store " + storeName);
            }
            var rsa = certificate.PrivateKey as RSA;
            if (rsa == null)
            {
                throw new InvalidOperationException("The certificate " + certificate.Subject + " has no RSA private key");
            }

            string folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono"), "httplistener");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, port + ".cer"), certificate.Export(X509ContentType.Cert));

            byte[] keyBlob;
            using (var csp = new RSACryptoServiceProvider())
            {
                csp.ImportParameters(rsa.ExportParameters(true));
                keyBlob = csp.ExportCspBlob(true);
            }
            using (var writer = new BinaryWriter(File.Create(Path.Combine(folder, port + ".pvk"))))
            {
                // PVK header: magic, reserved, key type, encrypted, salt length, key length; then the key blob.
                writer.Write(PvkMagic);
                writer.Write(0u);
                writer.Write(KeyTypeExchange);
                writer.Write(0u);
                writer.Write(0u);
                writer.Write((uint)keyBlob.Length);
                writer.Write(keyBlob);
            }
        }

        private static X509Certificate2 Find(StoreLocation location, StoreName storeName, byte[] hash)
        {
            var store = new X509Store(storeName, location);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => c.GetCertHash().SequenceEqual(hash));
            }
            catch (CryptographicException)
            {
                return null;
            }
            finally
            {
                store.Close();
            }
        }
    }
}

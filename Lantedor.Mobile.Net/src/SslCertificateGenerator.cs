/*
 * Creates a self-signed RSA certificate with BouncyCastle and turns it into an X509Certificate2
 * that carries its private key. The key pair, the certificate fields and two extensions are set on
 * a V3 generator, and the certificate is signed. Certificate and key are then saved as a
 * password-protected PKCS#12 file in a temporary location and loaded back. The temporary file is
 * deleted whether or not loading succeeds.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using BCCertificate = Org.BouncyCastle.X509.X509Certificate;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Lantedor.Mobile.Net
{
    /// <summary>
    /// Generates self-signed certificates for SSL server authentication.
    /// </summary>
    public class SslCertificateGenerator : ISslCertificateGenerator
    {
        public X509Certificate2 GenerateSelfSignedCertificate(string certificateName, DateTime validFrom,
            DateTime validUntil)
        {
#pragma warning disable 612,618
            var keyPairGenerator = new RsaKeyPairGenerator();
            // Generates a 2048-bit RSA key pair seeded from CryptoApiRandomGenerator.
            keyPairGenerator.Init(new KeyGenerationParameters(new SecureRandom(new CryptoApiRandomGenerator()), 2048));
            AsymmetricCipherKeyPair subjectKeyPair = keyPairGenerator.GenerateKeyPair();

            var certificateGenerator = new X509V3CertificateGenerator();

            // The same name, parsed as an X.500 distinguished name such as CN=server, is used as
            // both subject and issuer, so Issuer equals Subject on the result.
            var issuer = new X509Name(certificateName);
            // A random 120-bit probable prime serves as the serial number and is reused in the
            // Authority Key Identifier.
            BigInteger serialNumber = BigInteger.ProbablePrime(120, new SecureRandom(new CryptoApiRandomGenerator()));

            certificateGenerator.SetSerialNumber(serialNumber);
            certificateGenerator.SetSubjectDN(issuer);
            certificateGenerator.SetIssuerDN(issuer);
            certificateGenerator.SetNotAfter(validUntil);
            certificateGenerator.SetNotBefore(validFrom);
            certificateGenerator.SetSignatureAlgorithm("SHA256WithRSA");
            certificateGenerator.SetPublicKey(subjectKeyPair.Public);

            // Authority Key Identifier
            certificateGenerator.AddExtension(
                X509Extensions.AuthorityKeyIdentifier.Id, false,
                new AuthorityKeyIdentifier(
                    SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(subjectKeyPair.Public),
                    new GeneralNames(
                        new GeneralName(issuer)),
                        serialNumber));
            //Extented Key Usage - Server Authentication
            certificateGenerator.AddExtension(
                X509Extensions.ExtendedKeyUsage.Id, false,
                new ExtendedKeyUsage(new ArrayList
                    { new DerObjectIdentifier("1.3.6.1.5.5.7.3.1") }));

            Trace.WriteLine("GenerateSelfSignedCertificate generating " + DateTime.Now);
            BCCertificate bcCertificate = certificateGenerator.Generate(subjectKeyPair.Private);

            // The PKCS#12 password is the first 24 characters of a new Guid's hyphenated text, and
            // it is needed only between saving and loading the file.
            string pkcs12Password = Guid.NewGuid().ToString().Substring(0, 24);

            var fi = new FileInfo(Path.GetTempFileName());
            try
            {
                var pkcs12Store = new Pkcs12Store();
                var certificateEntry = new X509CertificateEntry(bcCertificate);
                // Certificate and private key share the alias certificateName, and the key entry
                // lists the certificate as its chain.
                pkcs12Store.SetCertificateEntry(certificateName, certificateEntry);
                pkcs12Store.SetKeyEntry(certificateName,
                    new AsymmetricKeyEntry(subjectKeyPair.Private),
                    new[] { certificateEntry });

                // The using block closes the file before it is read back. The load then places the
                // private key in the machine key store, keeps it persisted after the certificate
                // object is gone and marks it exportable.
                using (FileStream stream = (fi.Create()))
                {
                    pkcs12Store.Save(stream, pkcs12Password.ToCharArray(), new SecureRandom(new CryptoApiRandomGenerator()));
                }

                // now does a roundtrip (using X509Certificate2) and fetches the certificate as PFX container specified by PKCS#12 standard.
                return new X509Certificate2(fi.FullName,
                    pkcs12Password,
                    X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable |
                    X509KeyStorageFlags.PersistKeySet);
            }
            finally
            {
                // Runs even if loading throws, removing the temporary PKCS#12 file.
                fi.Delete();
            }
#pragma warning restore 612,618
        }
    }
}

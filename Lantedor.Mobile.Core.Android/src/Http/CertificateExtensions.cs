/*
 * Extension methods that look up X.509 extensions by the friendly name of their OID and read the
 * certificate-authority flag from Basic Constraints. They return null rather than throwing when
 * the extension is absent.
 */
using Lantedor.Mobile.Core.Diagnostics;
using System.Security.Cryptography.X509Certificates;

namespace Lantedor.Mobile.Core.Android.Http
{
    public static class CertificateExtensions
    {
        public static X509Extension FindExtension( this X509Certificate2 cert, string friendlyName )
        {
            var extensions = cert.Extensions;
            if ( extensions != null )
            {
                for ( int i = 0, c = extensions.Count; i < c; i++ )
                {
                    var extension = extensions[i];
                    // The comparison ignores case and the first match wins; a null friendlyName
                    // throws here as soon as the certificate has any extension.
                    if ( friendlyName.Equals( extension.Oid.FriendlyName, System.StringComparison.OrdinalIgnoreCase ) )
                    {
                        return extension;
                    }
                }
            }

            return null;
        }

        public static bool? IsCertificateAuthority( this X509Certificate2 cert )
        {
            // According to MS documentation:    "... The X509BasicConstraintsExtension class represents the associated Basic Constraints extension to a certificate."
            var found = cert.FindExtension( "Basic Constraints" );
            if ( found != null )
            {
                // If the found extension is not the typed subclass, the cast yields null and only
                // a warning is logged.
                var extension = found as X509BasicConstraintsExtension;
                if (extension != null)
                {
                    return extension.CertificateAuthority;
                }
                else Logger.TraceWarning( $"Found an X509 certificate extension with the name \"Basic Constraints\" but was unable to cast it to type {typeof( X509BasicConstraintsExtension ).FullName}. " +
                    $"The found X509Extension type actually was {found.GetType().FullName}" );
            }


            // Null means no answer rather than false: the extension is missing or could not be
            // read as Basic Constraints.
            return null;
        }

    }
}

/*
 * Installs a resolved IAndroidSslValidator as the process-wide certificate and hostname check,
 * once. On the native side it becomes the default SSL socket factory and hostname verifier for
 * later HttpsURLConnections. On the managed side it becomes the ServicePointManager callback.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Javax.Net.Ssl;
using Java.Security;
using Android.Runtime;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Android.Http.Certificates;
using Java.Net;
using IO = System.IO;
using E = System.Linq.Enumerable;
using G = System.Collections.Generic;

using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Mobile.Core.Android.Http
{
    public static class SslValidator
    {
        static object s_lock = new object();
        static bool s_overriden = false;

        public static void OverrideValidation()
        {
            // This check is a fast path without the lock; it is repeated inside the lock so that
            // two racing callers install the override only once.
            if ( s_overriden )
                return;

            lock ( s_lock )
            {
                if ( s_overriden )
                    return;

                IAndroidSslValidator validator;
                // TryResolve leaves the validator null when none is registered, and then nothing
                // is replaced.
                Core.IoC.DependencyResolver.Container.TryResolve<IAndroidSslValidator>( out validator );

                if (validator != null)
                {
                    try
                    {
                        var context = SSLContext.GetInstance( "TLS" );
                        var keyManagerFactory = KeyManagerFactory.GetInstance( KeyManagerFactory.DefaultAlgorithm );
                        keyManagerFactory.Init( null, null );
                        // The default key managers are combined with the validator's single trust
                        // manager.
                        context.Init( keyManagerFactory.GetKeyManagers(), new[] { validator.TrustManager }, new Java.Security.SecureRandom() );

                        HttpsURLConnection.DefaultSSLSocketFactory = context.SocketFactory;
                        HttpsURLConnection.DefaultHostnameVerifier = validator.HostnameVerifier;
                    }
                    catch ( Exception e )
                    {
                        // A failure on the native side is only logged, and the managed callback
                        // below is still installed.
                        Logger.TraceError( "Failed to override native SSL certificate validation. Error: {0}", e );
                    }

                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback( validator.OnValidateCertificate );
                    ServicePointManager.Expect100Continue = true;
                }

                // The flag is set even when no validator was found, so a validator registered
                // after the first call is never installed.
                s_overriden = true;
            }
        }
    }
}

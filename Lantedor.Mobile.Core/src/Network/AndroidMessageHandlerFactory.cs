/*
 * Builds Android-native HTTP message handlers, with an optional server certificate check set up
 * beforehand. WithServerCertificateValidationCallback stores the callback and returns the same
 * factory so calls can chain. Create then makes a new AndroidMessageHandler on each call and
 * attaches the stored callback only when one was set.
 */
using Xamarin.Android.Net;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Lantedor.Mobile.Core.Network;

/// <summary>
/// Android implementation of  <see cref="INativeHttpHandlerFactory"/>.
/// </summary>
internal sealed class AndroidMessageHandlerFactory : INativeHttpHandlerFactory
{
    private Func<object, X509Certificate2, X509Chain, SslPolicyErrors, bool>? _serverCertificateValidationCallback;

    /// <inheritdoc />
    public INativeHttpHandlerFactory WithServerCertificateValidationCallback(Func<object, X509Certificate2, X509Chain, SslPolicyErrors, bool> serverCertificateValidationCallback)
    {
        // A later call replaces the earlier callback, and only handlers created after it receive
        // the new one.
        _serverCertificateValidationCallback = serverCertificateValidationCallback;
        return this;
    }

    /// <inheritdoc />
    public System.Net.Http.HttpMessageHandler Create()
    {
        var native = new AndroidMessageHandler();

        if (_serverCertificateValidationCallback is not null)
        {
            native.ServerCertificateCustomValidationCallback = _serverCertificateValidationCallback;
    }
        return native;
    }
}

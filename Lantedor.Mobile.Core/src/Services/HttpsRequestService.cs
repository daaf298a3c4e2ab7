/*
 * Wraps one HttpClient whose TLS handler accepts a server certificate only when no policy errors
 * are reported. It offers a raw GET, and a GET whose JSON body is deserialized with
 * Newtonsoft.Json.
 */
using Lantedor.Mobile.Core.Network;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Lantedor.Mobile.Core.Services;

internal class HttpsRequestService : IHttpsRequestService
{
    private readonly ILogger _logger;
    private readonly HttpClient _client;

    public HttpsRequestService(INativeHttpHandlerFactory nativeHttpHandlerFactory, ILogger<IHttpsRequestService> logger)
    {
        _logger = logger;

        HttpMessageHandler handler;

        // A platform handler built by the factory is used when a factory is supplied; otherwise a
        // standard HttpClientHandler gets the same validation callback.
        if (nativeHttpHandlerFactory is not null)
        {
            handler = nativeHttpHandlerFactory
                .WithServerCertificateValidationCallback(ValidateCertificate)
                .Create();
        }
        else
        {
            handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = ValidateCertificate
            };
        }

        _client = new HttpClient(handler);
    }

    public Task<HttpResponseMessage> GetAsync(string url, CancellationToken cancellationToken)
    {
        return _client.GetAsync(url, cancellationToken);
    }

    public async Task<T?> GetData<T>(string url, CancellationToken cancellationToken)
    {
        try
        {
            // The token is passed to GetStringAsync, so cancellation affects only this request and
            // not other requests pending on the shared client.
            string jsonResult = await _client.GetStringAsync(url, cancellationToken);

            return JsonConvert.DeserializeObject<T>(jsonResult);
        }
        catch (Exception ex)
        {
            // Any failure, such as a network error, a non-success status (GetStringAsync throws on
            // those), a cancellation or malformed JSON, is logged and becomes default(T), so
            // callers cannot tell it apart from a JSON null.
            _logger.LogError("https failed to return value on address " + url, ex);
        }

        return default;
    }

    private bool ValidateCertificate(
        object httpRequestMessage, System.Security.Cryptography.X509Certificates.X509Certificate x509Certificate2,
        System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
    {
        // Returns true only when SslPolicyErrors is None, so a name mismatch, a chain error or a
        // missing certificate fails the request.
        return errors == System.Net.Security.SslPolicyErrors.None;
    }
}

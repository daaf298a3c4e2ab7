/*
 * Reads a JSON value for a key through the request service and deserializes it into the requested
 * type, reporting success in the try-pattern style.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services;

internal sealed class LDCloudConfigService : ICloudConfigService
{
    private readonly ILaunchDarklyRequestService _launchDarklyRequestService;
    private readonly ISerializationService _serializationService;
    private readonly ILogger _logger;

    public LDCloudConfigService(ILaunchDarklyRequestService launchDarklyRequestService,
        ISerializationService serializationService, ILogger<LDCloudConfigService> logger)
    {
        _launchDarklyRequestService = launchDarklyRequestService;
        _serializationService = serializationService;
        _logger = logger;
    }

    public bool TryGetConfig<T>(string key, [NotNullWhen(true)] out T? config)
    {
        var jsonConfig = _launchDarklyRequestService.EvaluateJsonVariation(key);

        // Null or empty JSON skips deserialization and falls through to the false result.
        if (!string.IsNullOrEmpty(jsonConfig))
        {
            try
            {
                config = _serializationService.DeserializeObject<T>(jsonConfig, SerializationFormat.Json);
                // A deserializer that yields null counts as failure, keeping the NotNullWhen(true)
                // contract.
                return config != null;
            }
            catch (Exception e)
            {
                // Deserialization errors are logged with the raw JSON and swallowed, so callers
                // only see false.
                _logger.LogError(e, "Error occured while deserializing the config {JsonConfig}", jsonConfig!);
            }
        }

        config = default;
        return false;
    }
}

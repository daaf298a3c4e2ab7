/*
 * Evaluates LaunchDarkly feature flags through a single client. The client is created in the
 * constructor through the shared cache under a fixed key. Each flag query runs through
 * ExecuteLDClientRequest, where a null client yields false, an empty string or no flags.
 */
using System;
using System.Collections.Generic;
using Lantedor.Mobile.Core.Cache;
using LaunchDarkly.Sdk;
using LaunchDarkly.Sdk.Client;
using LaunchDarkly.Sdk.Client.Interfaces;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services
{
    internal sealed class LaunchDarklyRequestService : ILaunchDarklyRequestService
    {
        private const string _LDmobileKey = "<launchdarkly-mobile-key>";
        /// <summary>
        /// The key is fixed, so every instance of this service finds the same cached client instead
        /// of creating another.
        /// </summary>
        internal static Guid LdClientCacheKey = Guid.Parse("aab74b9d-3287-4ff9-b4d4-3c520e353fb2");

        private readonly ICache _cache;
        private readonly ILogger _logger;
        private readonly InMemoryCacheEntryOptions _ldClientCacheEntryOptions;
        private readonly ILdClient? _ldClient;

        public LaunchDarklyRequestService(ICache cache, ILogger<LaunchDarklyRequestService> logger)
        {
            _cache = cache;
            _logger = logger;

            // The client entry is marked NeverRemove and sized 1, and its eviction callback only
            // logs.
            _ldClientCacheEntryOptions = new InMemoryCacheEntryOptions()
                .SetPriority(InMemoryCacheItemPriority.NeverRemove)
                .AddPostEvictionCallback(OnLdClientEvicted)
                .SetSize(1);

            _ldClient = GetInstance();
        }

        public bool EvaluateBoolVariation(string boolFlagKey)
        {
            // False is returned both for a missing flag and when no client exists.
            return ExecuteLDClientRequest(ldClient => ldClient?.BoolVariation(boolFlagKey, false) ?? false);
        }

        public string EvaluateJsonVariation(string jsonFlagKey)
        {
            LdValue jsonObject = ExecuteLDClientRequest(ldClient => ldClient?.JsonVariation(jsonFlagKey, LdValue.Null) ?? LdValue.Null);
            // A null or missing JSON flag comes back as an empty string; otherwise it comes back
            // as serialized JSON text.
            return jsonObject.IsNull ? "" : jsonObject.ToJsonString();
        }

        public IEnumerable<KeyValuePair<string, bool>> GetAllBoolFlags()
        {
            var flags = new List<KeyValuePair<string, bool>>();
            var allFlags = ExecuteLDClientRequest(ldClient => ldClient?.AllFlags());

            if (allFlags != null)
            {
                foreach (var flag in allFlags)
                {
                    // Flags of any non-bool type are left out of the result.
                    if (flag.Value.Type == LdValueType.Bool)
                    {
                        flags.Add(new KeyValuePair<string, bool>(flag.Key, flag.Value.AsBool));
                    }
                }
            }

            return flags;
        }

        private T ExecuteLDClientRequest<T>(Func<ILdClient, T> function)
        {
            // A null client is only logged. The request still runs, and each lambda above guards
            // against null with ?. and a default.
            if (_ldClient is null)
            {
                _logger.LogError("Client is null after creating an instance");
            }

            return function.Invoke(_ldClient!);
        }

        private ILdClient? GetInstance()
        {
            // CreateLdClient runs only when the key is absent from the cache.
            return _cache.GetOrCreate(LdClientCacheKey, CreateLdClient, _ldClientCacheEntryOptions);
        }

        private User GetUser()
        {
            // A new random key is made for each client creation, so flags are evaluated for an
            // anonymous user that changes with each created client.
            string userName = Guid.NewGuid().ToString();

            return User.WithKey(userName);
        }

        private ILdClient? CreateLdClient()
        {
            User user = GetUser();
            TimeSpan initializationTimeout = TimeSpan.FromSeconds(5);

            // LdClient.Instance is a process-wide singleton, so an existing one is reused rather
            // than initialized twice.
            if (LdClient.Instance is not null)
            {
                _logger.LogError("CreateLdClient was called, but Client was already initialized. Verify that the Client was evicted from the cache.");
                return LdClient.Instance;
            }

            System.Diagnostics.Stopwatch stopwatch = new();
            stopwatch.Start();
            // Init blocks for up to the five-second timeout, which the stopwatch measures.
            LdClient.Init(Configuration.Default(_LDmobileKey, ConfigurationBuilder.AutoEnvAttributes.Enabled), user, initializationTimeout);
            stopwatch.Stop();
            long clientTimeInMilliseconds = stopwatch.ElapsedMilliseconds;
            _logger.LogDebug("Client initialized: {IsLdClientInitialized}", LdClient.Instance?.Initialized);

            // For example, 5200 ms against the 5000 ms timeout logs a warning, while 800 ms logs
            // at debug level.
            if (clientTimeInMilliseconds > initializationTimeout.TotalMilliseconds)
            {
                _logger.LogWarning("Client took too long to initialize: {ClientInitializationTimeInMS}ms", clientTimeInMilliseconds);
            }
            else
            {
                _logger.LogDebug("Client initialized in {ClientInitializationTimeInMS}ms", clientTimeInMilliseconds);
            }

            return LdClient.Instance;
        }

        private void OnLdClientEvicted(object key, object? value, EvictionReason reason, object? state)
        {
            // Eviction is only logged; the static instance is left running.
            if (LdClient.Instance is not null)
            {
                _logger.LogError("Client was evicted from the cache");
            }
        }
    }
}

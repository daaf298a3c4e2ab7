using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Container;
using Lantedor.Mobile.Core.Services;
using Lantedor.Mobile.Core.Services.Environments;
using Microsoft.Maui.Hosting;

namespace Lantedor.Tests.MobileCore
{
    /// <summary>
    /// The container as an app builds it: UseMobileCore, the app's environments (Development active),
    /// then, where MAUI's platform layer is absent on plain net10.0 and 002 takes the service by
    /// interface, a plain replacement (main thread = the calling thread; preferences in memory; the
    /// device's description).
    /// </summary>
    internal static class MobileCoreHost
    {
        /// <summary>
        /// Each call builds a new container, so tests share only process-wide state, never
        /// registrations.
        /// </summary>
        public static MobileCoreContainer Create()
        {
            var container = new MobileCoreContainer();
            MauiApp.CreateBuilder().UseMobileCore(container);
            // These come after UseMobileCore, so where it registers the same interface, the test's
            // registration is the later one.
            container.RegisterSingleton<IThreadService, CallerThreadService>();
            container.RegisterSingleton<IPreferencesService, MemoryPreferencesService>();
            container.RegisterSingleton<IDeviceInfoService, TestDeviceInfoService>();
            // Two environments are aggregated and only Development reports active. Consumers see
            // both and must pick by IsActive.
            container.RegisterForAggregation<IEnvironment>(_ => new TestEnvironment("Production", false));
            container.RegisterForAggregation<IEnvironment>(_ => new TestEnvironment("Development", true));
            return container;
        }
    }

    /// <summary>MobileCore tests share process-wide state (DependencyResolver, environment variables): they run alone.</summary>
    [Xunit.CollectionDefinition("MobileCore", DisableParallelization = true)]
    public class MobileCoreCollection
    {
    }

    internal sealed record TestEnvironment(string Id, bool Active) : IEnvironment
    {
        public bool IsActive() => Active;
    }

    /// <summary>
    /// Fixed answers. Model "Test phone" is what the analytics tests expect as the "Phone"
    /// property.
    /// </summary>
    internal sealed class TestDeviceInfoService : IDeviceInfoService
    {
        public DeviceEnvironment DeviceEnvironment => DeviceEnvironment.Virtual;
        public DeviceOS DeviceOS => DeviceOS.Android;
        public string AppBuildPlatform => "Android";
        public DeviceFormFactor FormFactor => DeviceFormFactor.Phone;
        public string Locale => "en-US";
        public string Model => "Test phone";
        public string Manufacturer => "Test";
        public string Name => "test-device";
        public string OSVersionString => "14";
        public Version OSVersion => new(14, 0);
    }

    internal sealed class CallerThreadService : IThreadService
    {
        /// <summary>
        /// Main-thread work runs inline on the caller. It has finished when the call returns, and
        /// its exceptions reach the caller directly.
        /// </summary>
        public void QueueOnMainThread(Action actionToExecute) => actionToExecute();
        public void InvokeOnMainThread(Action actionToExecute) => actionToExecute();
        public Task InvokeOnMainThreadAsync(Action actionToExecute) { actionToExecute(); return Task.CompletedTask; }
        public Task<T> InvokeOnMainThreadAsync<T>(Func<T> functionToExecute) => Task.FromResult(functionToExecute());
        public Task InvokeOnMainThreadAsync(Func<Task> taskProvider) => taskProvider();
        public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> taskProvider) => taskProvider();
        /// <summary>
        /// Background work still goes to the thread pool, so code that expects it off the calling
        /// thread keeps that behaviour.
        /// </summary>
        public Task InvokeOnBackgroundThreadAsync(Action actionToExecute) => Task.Run(actionToExecute);
        public Task<T> InvokeOnBackgroundThreadAsync<T>(Func<T> functionToExecute) => Task.Run(functionToExecute);
        public Task InvokeOnBackgroundThreadAsync(Func<Task> taskProvider) => Task.Run(taskProvider);
        public Task<T> InvokeOnBackgroundThreadAsync<T>(Func<Task<T>> taskProvider) => Task.Run(taskProvider);
    }

    internal sealed class MemoryPreferencesService : IPreferencesService
    {
        /// <summary>
        /// A concurrent dictionary, because callers may arrive from background threads.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _values = new();
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public object Get(Type type, string key, object defaultValue) => _values.TryGetValue(key, out var value) ? value : defaultValue;
        /// <summary>
        /// No conversion is done. A value stored under another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public T Get<T>(string key, T defaultValue) => _values.TryGetValue(key, out var value) ? (T)value : defaultValue;
        public void Remove(string key) => _values.TryRemove(key, out _);
        public void Clear() => _values.Clear();
        /// <summary>
        /// Set always reports success. The type argument is ignored both here and in Get.
        /// </summary>
        public bool Set(Type type, string key, object value) { _values[key] = value; return true; }
        public bool Set<T>(string key, T value) { _values[key] = value; return true; }
    }
}

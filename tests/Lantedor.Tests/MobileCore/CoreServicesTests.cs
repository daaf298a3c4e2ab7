using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Cache;
using Lantedor.Mobile.Core.Commands;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Events;
using Lantedor.Mobile.Core.Services;
using Lantedor.Mobile.Core.Services.Commands;
using Lantedor.Mobile.Core.Services.DataMigration;
using Lantedor.Mobile.Core.Timers;
using Xunit;

namespace Lantedor.Tests.MobileCore
{
    /// <summary>
    /// Shares the "MobileCore" collection, whose tests run one at a time because they touch
    /// process-wide state.
    /// </summary>
    [Collection("MobileCore")]
    public class CoreServicesTests
    {
        [Fact]
        public void UseMobileCore_RegistersSingletonsAndDecoratedServices()
        {
            var container = MobileCoreHost.Create();

            // Two resolutions giving the same instance show a singleton. The builder below must be
            // a new instance each time, or one command's options would leak into the next.
            Assert.Same(container.Resolve<IPageDialogService>(), container.Resolve<IPageDialogService>());
            Assert.NotSame(container.Resolve<ICommandBuilder>(), container.Resolve<ICommandBuilder>());
            // IFeatureFlagService is the service wrapped by its two decorators, the last one outside.
            Assert.Equal("ForceUseNewClientFeatureFlag", container.Resolve<Lantedor.Mobile.Core.Services.FeatureFlags.IFeatureFlagService>().GetType().Name);
        }

        [Fact]
        public async Task CommandBuilder_PreventsASecondExecutionWhileTheFirstRuns()
        {
            var container = MobileCoreHost.Create();
            var release = new TaskCompletionSource();
            var runs = 0;

            IAsyncCommand command = container.Resolve<ICommandBuilder>()
                                             .ThatOmitsEventTracking()
                                             .ThatPreventsMultipleExecutions()
                                             .Build(async () => { runs++; await release.Task; });

            // This call is not awaited, so the first run stays suspended on release.Task while the
            // second call is made.
            var first = command.ExecuteAsync();
            Assert.False(command.CanExecute(null));
            // If the guard let this call run the delegate, the delegate would wait on
            // release.Task, which is not yet set, and this await would never finish.
            await command.ExecuteAsync();
            // Release happens only after the second call, so the first run was still in progress
            // during it.
            release.SetResult();
            await first;

            Assert.Equal(1, runs);
            // The guard resets once the first run ends, so the command can execute again.
            Assert.True(command.CanExecute(null));
        }

        [Fact]
        public void PasswordStrengthAndMediaItemValidation()
        {
            var container = MobileCoreHost.Create();
            var passwords = container.Resolve<IPasswordStrengthService>();
            var validation = container.Resolve<IValidationService>();

            // Only the two ends of the meter are asserted: a common all-lowercase word, and a
            // 16-character mix of cases, digits and symbols.
            Assert.Equal(PasswordStrengthMeter.VeryWeak, passwords.EvaluatePasswordStrength("password"));
            Assert.Equal(PasswordStrengthMeter.VeryStrong, passwords.EvaluatePasswordStrength("c7#Vq!m2Lx9@pR4z"));

            Assert.True(validation.TryValidate(new MediaItem { Name = "Lobby camera", Description = "front door" }));
            // An empty Name fails, and the error is keyed by the property name.
            Assert.False(validation.TryValidate(new MediaItem { Name = "" }, out var errors));
            Assert.Contains(errors, e => e.PropertyName == nameof(MediaItem.Name));
        }

        [Fact]
        public async Task DataMigrator_InProgress_MovesTheDatumToTheNewStore()
        {
            var container = MobileCoreHost.Create();
            var oldStore = new Dictionary<string, string> { ["token"] = "abc" };
            var newStore = new Dictionary<string, string>();

            // The delegates are, in order: read old, read new, remove from old, write old and
            // write new. With MigrationInProgress, a value found only in the old store is returned
            // and written to the new one.
            var migrator = container.Resolve<IDataMigratorBuilderFactory>()
                .CreateDataMigratorBuilder<string, string>(
                    key => Task.FromResult(oldStore.GetValueOrDefault(key)),
                    key => Task.FromResult(newStore.GetValueOrDefault(key)),
                    key => { oldStore.Remove(key); return Task.CompletedTask; },
                    (key, value) => { oldStore[key] = value; return Task.CompletedTask; },
                    (key, value) => { newStore[key] = value; return Task.CompletedTask; })
                .WithMigrationStatus(MigrationStatus.MigrationInProgress)
                .Build();

            Assert.Equal("abc", await migrator.GetAndMigrateAsync("token"));
            Assert.Equal("abc", newStore["token"]);
        }

        [Fact]
        public void EnsuredEvent_PublishedBeforeAnySubscriber_ReachesTheOneThatComesLater()
        {
            var container = MobileCoreHost.Create();
            // This is published before anyone subscribes. The later subscriber must still get the
            // payload.
            container.Resolve<RegisterPushTokenEvent>().Publish("push-token", true);

            using var received = new BlockingCollection<string>();
            var subscriber = container.Resolve<IEventAggregator>().GetEvent<RegisterPushTokenEvent>();
            subscriber.Subscribe(received.Add);

            // Delivery may come from another thread, so the test waits up to 5 s instead of
            // reading the list at once.
            Assert.True(received.TryTake(out var token, TimeSpan.FromSeconds(5)));
            Assert.Equal("push-token", token);
            subscriber.Unsubscribe();
        }

        [Fact]
        public void Cache_AddedEntryIsFound_AndRemovedEntryIsGone()
        {
            var cache = MobileCoreHost.Create().Resolve<ICache>();
            // A fresh Guid keeps this entry from colliding with others in the singleton cache.
            var key = Guid.NewGuid();

            cache.Add(key, "Lobby camera");
            Assert.True(cache.TryFind(key, out string found));
            Assert.Equal("Lobby camera", found);

            cache.Remove(key);
            Assert.False(cache.TryFind(key, out string _));
        }

        [Fact]
        public void BroadcastEvents_CacheAndTimer()
        {
            var container = MobileCoreHost.Create();

            var received = new List<AppLifeCycleStep>();
            var subscriber = container.Resolve<IEventAggregator>().GetEvent<AppLifeCycleEvent>();
            subscriber.Subscribe(received.Add);
            container.Resolve<AppLifeCycleEvent>().Publish(AppLifeCycleStep.OnResume);
            subscriber.Unsubscribe();
            // This is published after Unsubscribe, so it must not reach the list. Only OnResume is
            // expected.
            container.Resolve<AppLifeCycleEvent>().Publish(AppLifeCycleStep.OnSleep);
            Assert.Equal(new[] { AppLifeCycleStep.OnResume }, received);

            var cache = container.Resolve<ICache>();
            var created = 0;
            cache.GetOrCreate("key", () => ++created);
            // A second resolution returns the same cache, and the factory is not called again: the
            // value stays 1 and created stays 1.
            Assert.Equal(1, container.Resolve<ICache>().GetOrCreate("key", () => ++created));

            using var elapsed = new ManualResetEventSlim();
            var timer = container.Resolve<Lantedor.Mobile.Core.Timers.ITimer>();
            // A 20 ms interval with a 5 s wait leaves a wide margin on slow machines.
            timer.Interval = TimeSpan.FromMilliseconds(20);
            timer.OnIntervalElapsed += (_, _) => elapsed.Set();
            timer.Start();
            Assert.True(elapsed.Wait(TimeSpan.FromSeconds(5)));
            timer.Stop();
        }

        public class StoredAppInfo
        {
            public Version AppVersion { get; set; }
        }

        [Fact]
        public void VersionStoredInObjectForm_WithUnsetBuildAndRevision_IsReadBack()
        {
            var serialization = MobileCoreHost.Create().Resolve<ISerializationService>();

            // The Version is stored as an object with -1 for unset Build and Revision. new
            // Version(1, 2, -1, -1) would throw, so reading it back must map these to new
            // Version(1, 2).
            var stored = serialization.DeserializeObject<StoredAppInfo>(
                "{\"AppVersion\":{\"Major\":1,\"Minor\":2,\"Build\":-1,\"Revision\":-1,\"MajorRevision\":-1,\"MinorRevision\":-1}}");

            Assert.Equal(new Version(1, 2), stored.AppVersion);
        }
    }
}

/*
 * Tests how ApplicationModel loads and caches its configuration, picks the network status, calls
 * its network and resume handlers, and loads its configuration on a blocked UI thread. Most tests
 * write ApplicationConfiguration.xml, call Initialize and then call the model, with the FakeDevice
 * standing in for the platform. The handler tests depend on the model holding handlers through
 * weak references, as the reset of its handler lists shows, so they keep or drop references on
 * purpose and force a collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PilotsHubApp.DataModel;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// ApplicationModel's configuration load, network status and handler rules.
    /// </summary>
    public class ApplicationModelRulesTests : AppState
    {
        [Fact]
        public async Task LoadConfig_MissingFileGivesDefaultsWithoutAnError()
        {
            // Nothing was written, and the base constructor removed the folder, so the file is
            // missing.
            Initialize();

            var config = await ApplicationModel.LoadConfigAsync();

            Assert.Equal(NetworkStatus.Unknown, config.InitialNetworkStatus);
            Assert.Null(config.ServiceEndpointIdentity);
            Assert.Empty(Log.Errors);
        }

        [Fact]
        public async Task LoadConfig_BadFileGivesDefaultsAndLogsAnError()
        {
            // Cut off in the middle of an element, so the file cannot be parsed.
            File.WriteAllText(Path.Combine(LocalFolder, "ApplicationConfiguration.xml"), "<ApplicationConfiguration><InitialNetworkStatus>");
            Initialize();

            var config = await ApplicationModel.LoadConfigAsync();

            Assert.Equal(NetworkStatus.Unknown, config.InitialNetworkStatus);
            // Exactly one error is expected for the bad file.
            Assert.Single(Log.Errors);
        }

        [Fact]
        public async Task LoadConfig_IsReadOnceAndCached()
        {
            WriteConfiguration(NetworkStatus.Connected, "http://127.0.0.1:1/PilotService.svc/");
            Initialize();

            var first = await ApplicationModel.LoadConfigAsync();
            // The file is rewritten after the first load, and the second load is expected to
            // return the first object unchanged.
            WriteConfiguration(NetworkStatus.Disconnected);
            var second = await ApplicationModel.LoadConfigAsync();

            Assert.Equal(NetworkStatus.Connected, first.InitialNetworkStatus);
            Assert.Equal("http://127.0.0.1:1/PilotService.svc/", first.ServiceEndpointIdentity);
            Assert.Same(first, second);
        }

        /// <summary>
        /// A pinned Disconnected status is expected to win over a Connected network, while Unknown
        /// defers to the network service.
        /// </summary>
        [Theory]
        [InlineData(NetworkStatus.Disconnected, NetworkStatus.Disconnected)]
        [InlineData(NetworkStatus.Unknown, NetworkStatus.Connected)]
        public async Task RefreshNetworkStatus_PinnedConfigurationWinsUnknownTakesTheNetworkService(NetworkStatus configured, NetworkStatus expected)
        {
            WriteConfiguration(configured);
            Network.Status = NetworkStatus.Connected;
            Initialize();

            await ApplicationModel.RefreshNetworkStatusAsync();

            Assert.Equal(expected, ApplicationModel.NetworkStatus);
        }

        [Fact]
        public async Task NetworkStatusHandlers_RunOnlyOnARealChange()
        {
            WriteConfiguration(NetworkStatus.Unknown);
            Initialize();
            var calls = new List<NetworkStatus>();
            // Records the status the model holds at the moment the handler is called.
            EventHandler handler = (sender, e) => calls.Add(ApplicationModel.NetworkStatus);
            ApplicationModel.RegisterNetworkStatusChangedHandler(handler);

            // The network service's own change event makes the model refresh.
            Network.Status = NetworkStatus.Connected;
            Network.RaiseChanged();
            // The change event reaches the handler asynchronously, hence the wait instead of an
            // assertion.
            await WaitUntil(() => calls.Count == 1, "the change to reach the handler");
            // Refreshing with the status still Connected must not call the handler again; the
            // change to Disconnected must call it once, giving two calls in all.
            await ApplicationModel.RefreshNetworkStatusAsync();
            Network.Status = NetworkStatus.Disconnected;
            await ApplicationModel.RefreshNetworkStatusAsync();

            Assert.Equal(new[] { NetworkStatus.Connected, NetworkStatus.Disconnected }, calls);
            // Keeps the delegate reachable to the end, since the model holds it only weakly.
            GC.KeepAlive(handler);
        }

        [Fact]
        public void Handlers_WhoseSubscriberIsCollectedAreDroppedAMethodGroupOfALiveOneStays()
        {
            Initialize();
            var calls = new List<string>();
            EventHandler live = (sender, e) => calls.Add("live");
            ApplicationModel.RegisterOnResumedHandler(live);
            // Not inlined, so no local in this method keeps the closure alive and the collection
            // can reclaim it.
            RegisterUnreferenced(calls);
            // Registers a method group whose target is this live test instance; the test expects
            // it to keep running.
            RegisterMethodGroup();

            GC.Collect();
            // Finishes the collection so the dropped handler is gone before OnResumed runs.
            GC.WaitForPendingFinalizers();
            ApplicationModel.OnResumed();
            ApplicationModel.OnResumed();

            // The collected lambda never runs, and the live lambda and the method group each run
            // once per OnResumed.
            Assert.Equal(new[] { "live", "live" }, calls);
            Assert.Equal(2, resumed);
            GC.KeepAlive(live);
        }

        private int resumed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterMethodGroup()
        {
            ApplicationModel.RegisterOnResumedHandler(this.OnResumed);
        }

        private void OnResumed(object sender, EventArgs e)
        {
            resumed++;
        }

        [Fact]
        public void LoadConfig_OnABlockedUiThreadDoesNotWaitForIt()
        {
            // Goes straight to InitializeInternal with storage that completes its reads on another
            // thread and with no identity.
            ApplicationModel.InitializeInternal(new Version(1, 0), new YieldingStorage(), Network, Network, Network, null);
            ApplicationConfiguration config = null;
            var uiThread = new Thread(() =>
            {
                // Work posted to this thread's context never runs while it is blocked.
                SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                // Runs on a thread whose context discards every post, so a continuation sent back
                // to this thread would never run, Join would time out and the test would fail.
                config = ApplicationModel.LoadConfig();
            });
            // A background thread, so a hung load does not keep the process alive.
            uiThread.IsBackground = true;

            uiThread.Start();

            Assert.True(uiThread.Join(TimeSpan.FromSeconds(10)), "LoadConfig waited for its own thread");
            // The null stream is taken as a missing file, so the defaults are expected.
            Assert.Equal(NetworkStatus.Unknown, config.InitialNetworkStatus);
        }

        private sealed class BlockedContext : SynchronizationContext
        {
            /// <summary>
            /// Discards the callback, which is what a blocked UI thread amounts to.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
            }
        }

        /// <summary>Storage whose reads finish later, on another thread, as the platform's do.</summary>
        private sealed class YieldingStorage : IStorageService
        {
            /// <summary>
            /// Throws because these tests never call it.
            /// </summary>
            public Task CleanupTempFoldersAsync(ulong maximumFileSizeBytes) => throw new NotSupportedException();

            public Task<string> CreateTempFolderAsync(string desiredName) => throw new NotSupportedException();

            public string GetStorageLocation(StorageLocation desiredLocation) => LocalFolder;

            public async Task<Stream> OpenStreamForReadAsync(string fileName)
            {
                // The delay makes the read complete later on a timer thread, and the null stream
                // stands for a missing file.
                await Task.Delay(10);
                return null;
            }

            public Task<Stream> OpenStreamForWriteAsync(string fileName) => throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterUnreferenced(List<string> calls)
        {
            ApplicationModel.RegisterOnResumedHandler((sender, e) => calls.Add("dead"));
        }
    }
}

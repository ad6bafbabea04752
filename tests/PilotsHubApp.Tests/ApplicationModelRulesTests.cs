using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PilotsHubApp.DataModel;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// ApplicationModel's configuration load, network status and handler rules (issue 5).
    /// </summary>
    public class ApplicationModelRulesTests : AppState
    {
        [Fact]
        public async Task LoadConfig_MissingFileGivesDefaultsWithoutAnError()
        {
            Initialize();

            var config = await ApplicationModel.LoadConfigAsync();

            Assert.Equal(NetworkStatus.Unknown, config.InitialNetworkStatus);
            Assert.Null(config.ServiceEndpointIdentity);
            Assert.Empty(Log.Errors);
        }

        [Fact]
        public async Task LoadConfig_BadFileGivesDefaultsAndLogsAnError()
        {
            File.WriteAllText(Path.Combine(LocalFolder, "ApplicationConfiguration.xml"), "<ApplicationConfiguration><InitialNetworkStatus>");
            Initialize();

            var config = await ApplicationModel.LoadConfigAsync();

            Assert.Equal(NetworkStatus.Unknown, config.InitialNetworkStatus);
            Assert.Single(Log.Errors);
        }

        [Fact]
        public async Task LoadConfig_IsReadOnceAndCached()
        {
            WriteConfiguration(NetworkStatus.Connected, "http://127.0.0.1:1/PilotService.svc/");
            Initialize();

            var first = await ApplicationModel.LoadConfigAsync();
            WriteConfiguration(NetworkStatus.Disconnected);
            var second = await ApplicationModel.LoadConfigAsync();

            Assert.Equal(NetworkStatus.Connected, first.InitialNetworkStatus);
            Assert.Equal("http://127.0.0.1:1/PilotService.svc/", first.ServiceEndpointIdentity);
            Assert.Same(first, second);
        }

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
            EventHandler handler = (sender, e) => calls.Add(ApplicationModel.NetworkStatus);
            ApplicationModel.RegisterNetworkStatusChangedHandler(handler);

            // The network service's own change event makes the model refresh.
            Network.Status = NetworkStatus.Connected;
            Network.RaiseChanged();
            await WaitUntil(() => calls.Count == 1, "the change to reach the handler");
            await ApplicationModel.RefreshNetworkStatusAsync();
            Network.Status = NetworkStatus.Disconnected;
            await ApplicationModel.RefreshNetworkStatusAsync();

            Assert.Equal(new[] { NetworkStatus.Connected, NetworkStatus.Disconnected }, calls);
            GC.KeepAlive(handler);
        }

        [Fact]
        public void Handlers_WhoseDelegateIsCollectedAreDropped()
        {
            Initialize();
            var calls = new List<string>();
            EventHandler live = (sender, e) => calls.Add("live");
            ApplicationModel.RegisterOnResumedHandler(live);
            RegisterUnreferenced(calls);

            GC.Collect();
            GC.WaitForPendingFinalizers();
            ApplicationModel.OnResumed();
            ApplicationModel.OnResumed();

            Assert.Equal(new[] { "live", "live" }, calls);
            GC.KeepAlive(live);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterUnreferenced(List<string> calls)
        {
            ApplicationModel.RegisterOnResumedHandler((sender, e) => calls.Add("dead"));
        }
    }
}

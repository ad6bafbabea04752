/*
 * A single shared service that reports whether the current internet connection profile has full
 * internet access, and passes system network-change notifications on to its subscribers through a
 * dispatcher. Initialize must be given that dispatcher before any change is forwarded. Until then,
 * or while nobody is subscribed, changes are only logged.
 */
namespace PilotsHubApp.Common
{
    using System;
    using System.Threading;
    using PilotsHubApp.DataModel;
    using Windows.Networking.Connectivity;
    using Windows.UI.Core;

    public class NetworkService : INetworkService
    {
        private static readonly TimeSpan DefaultNetworkStatusTimeout = TimeSpan.FromSeconds(5);
        private CoreDispatcher dispatcher;

        private static Lazy<NetworkService> instance = new Lazy<NetworkService>(() => new NetworkService(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Runs once through the Lazy instance, and subscribes to the system event for as long as
        /// the process runs.
        /// </summary>
        private NetworkService()
        {
            NetworkInformation.NetworkStatusChanged += this.NetworkInformation_NetworkStatusChanged;
        }

        public event EventHandler NetworkStatusChanged;

        public static NetworkService Instance
        {
            get { return instance.Value; }
        }

        public void Initialize(CoreDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public NetworkStatus GetNetworkStatus()
        {
            var connProfile = NetworkInformation.GetInternetConnectionProfile();

            // Any connectivity level below InternetAccess counts as Disconnected, such as
            // local-only or constrained access. Having no profile at all also counts as
            // Disconnected.
            if ((connProfile != null) && (connProfile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess))
            {
                AppLogger.LogInfo("The current internet connectivity profile has a ConnectivityLevel of '{0}'", connProfile.GetNetworkConnectivityLevel());
                return NetworkStatus.Connected;
            }
            else
            {
                AppLogger.LogInfo("No internet connectivity profile was detected");
                return NetworkStatus.Disconnected;
            }
        }

        private async void NetworkInformation_NetworkStatusChanged(object sender)
        {
            AppLogger.LogInfo("Network status change detected");

            // NetworkInformation.NetworkStatusChanged events can be sent on a background thread.
            // Forward them to the UI thread if the event handler is registered by the caller.
            if (this.NetworkStatusChanged != null && this.dispatcher != null)
            {
                // Subscribers are called on the dispatcher's thread, with this service as the
                // sender and empty event args.
                await this.dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    this.NetworkStatusChanged(this, EventArgs.Empty);
                });
            }
        }
    }
}

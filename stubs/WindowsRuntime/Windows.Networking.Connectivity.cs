// Stands in for the Windows Runtime: Windows.Networking.Connectivity, from System.Net.NetworkInformation.
using System.Linq;
using System.Net.NetworkInformation;

namespace Windows.Networking.Connectivity
{
    public delegate void NetworkStatusChangedEventHandler(object sender);

    public enum NetworkConnectivityLevel
    {
        None,
        LocalAccess,
        ConstrainedInternetAccess,
        InternetAccess,
    }

    public static class NetworkInformation
    {
        private static readonly object gate = new object();
        private static NetworkStatusChangedEventHandler networkStatusChanged;
        private static bool listening;

        /// <summary>Raised, on a background thread, when the system's network addresses or availability change.</summary>
        public static event NetworkStatusChangedEventHandler NetworkStatusChanged
        {
            add
            {
                lock (gate)
                {
                    networkStatusChanged += value;
                    if (!listening)
                    {
                        listening = true;
                        NetworkChange.NetworkAddressChanged += (sender, e) => Raise();
                        NetworkChange.NetworkAvailabilityChanged += (sender, e) => Raise();
                    }
                }
            }
            remove
            {
                lock (gate)
                {
                    networkStatusChanged -= value;
                }
            }
        }

        /// <summary>A profile with internet access while a non-loopback interface is up, else null.</summary>
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            var up = NetworkInterface.GetAllNetworkInterfaces().Any(adapter =>
                adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            // Here any non-loopback interface that is up counts, with no internet check. Windows
            // returns null unless a profile actually has internet access.
            return up ? new ConnectionProfile() : null;
        }

        private static void Raise()
        {
            NetworkStatusChangedEventHandler handler;
            lock (gate)
            {
                handler = networkStatusChanged;
            }
            handler?.Invoke(null);
        }
    }

    public sealed class ConnectionProfile
    {
        internal ConnectionProfile()
        {
        }

        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
        {
            // Always InternetAccess here; Windows reports the profile's real level.
            return NetworkConnectivityLevel.InternetAccess;
        }
    }
}

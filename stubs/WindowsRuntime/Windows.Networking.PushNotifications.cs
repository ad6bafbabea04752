// Stands in for the Windows Runtime: Windows.Networking.PushNotifications (no push service is rebuilt).
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Windows.Networking.PushNotifications
{
    public static class PushNotificationChannelManager
    {
        /// <summary>A channel whose Uri names this device and app.</summary>
        public static Task<PushNotificationChannel> CreatePushNotificationChannelForApplicationAsync()
        {
            var app = Assembly.GetEntryAssembly()?.GetName().Name ?? "App";
            return Task.FromResult(new PushNotificationChannel("push://" + Environment.MachineName + "/" + app));
        }
    }

    public sealed class PushNotificationChannel
    {
        internal PushNotificationChannel(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }
}

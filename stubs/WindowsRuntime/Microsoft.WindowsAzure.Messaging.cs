// Stands in for the notification hub client (no notification hub is rebuilt): Microsoft.WindowsAzure.Messaging.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.WindowsAzure.Messaging
{
    public sealed class NotificationHub
    {
        private readonly string path;

        public NotificationHub(string notificationHubPath, string connectionString)
        {
            path = notificationHubPath;
        }

        /// <summary>Prints "register &lt;hub&gt; &lt;channelUri&gt; &lt;tags joined by ,&gt;" on standard output.</summary>
        public Task RegisterNativeAsync(string channelUri, IEnumerable<string> tags)
        {
            Console.Out.WriteLine("register " + path + " " + channelUri + " " + string.Join(",", tags ?? new string[0]));
            return Task.CompletedTask;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Windows.Networking.PushNotifications;
using Microsoft.WindowsAzure.Messaging;

using PilotsHubApp.DataModel;
using PilotContracts.DataContracts;

namespace PilotsHubApp.Common
{
    /// <summary>
    /// Registers the device for push notifications through a notification hub.
    /// </summary>
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Handler invoked when the network status changes.
        /// </summary>
        private EventHandler networkStatusChangedHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationService"/> class
        /// and subscribes it to network status changes.
        /// </summary>
        private NotificationService()
        {
            // The delegate is kept in a field so the same instance is what was passed to the
            // registration.
            this.networkStatusChangedHandler = new EventHandler(NetworkStatusChangedHandler);
            ApplicationModel.RegisterNetworkStatusChangedHandler(this.networkStatusChangedHandler);
        }

        /// <summary>
        /// Gets the singleton <see cref="Common.NotificationService"/> instance for
        /// the currently running application.
        /// </summary>
        public static INotificationService Instance
        {
            // The first access builds the instance and subscribes it to network changes, so
            // nothing reacts to network status before this is read.
            get { return NotificationService.instance.Value; }
        }

        /// <summary>
        /// Registers the device for push notifications when the network is connected
        /// and user settings are available.
        /// </summary>
        /// <returns>A task that represents the registration.</returns>
        public async Task InitNotificationsAsync()
        {
            // Both conditions must hold; offline calls do nothing and wait for the next network
            // change to retry, since the handler calls this again.
            if (ApplicationModel.NetworkStatus == DataModel.NetworkStatus.Connected &&
                ApplicationModel.UserIdentityService.UserSettings != null)
            {
                string notificationHubName = ApplicationModel.UserIdentityService.UserSettings.NotificationHubName;
                string notificationHubConnectionString = ApplicationModel.UserIdentityService.UserSettings.NotificationHubConnectionString;

                try
                {
                    var channel = await PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync();

                    var hub = new NotificationHub(notificationHubName, notificationHubConnectionString);

                    var tags = new List<string>();
                    // Tags take dot-separated fields 0, 2 and 3 of the build lab string, so a
                    // string such as "a.b.c.d" yields "a", "c" and "d"; a string with fewer than
                    // four fields throws here and lands in the catch, leaving the device
                    // unregistered.
                    tags.Add(ApplicationModel.NativeService.BuildLabString.Split('.')[0]);
                    tags.Add(ApplicationModel.NativeService.BuildLabString.Split('.')[2]);
                    tags.Add(ApplicationModel.NativeService.BuildLabString.Split('.')[3]);
                    if (ApplicationModel.UserIdentityService.UserSettings.IsExternal)
                    {
                        tags.Add("external");
                    }
                    else
                    {
                        tags.Add("internal");
                    }

                    // Each change to connected re-runs registration with a fresh channel, so
                    // repeated calls are expected and the hub receives the current channel URI and
                    // tags.
                    await hub.RegisterNativeAsync(channel.Uri, tags);
                }
                catch (Exception e)
                {
                    // Default Catch condition to handle any other error scenario
                    AppLogger.LogError("Push notification registration failed!", e);
                }
            }
            else if (ApplicationModel.NetworkStatus == DataModel.NetworkStatus.Connected)
            {
                // Logged only when connected, since being offline is the normal reason to skip.
                AppLogger.LogInfo("Did not register for notifications due to unavailability of user settings");
            }
        }

        /// <summary>
        /// Handles the NetworkStatusChanged event that is registered in ApplicationModel.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void NetworkStatusChangedHandler(object sender, EventArgs e)
        {
            // Not awaited, so the event returns at once; registration errors are logged inside
            // InitNotificationsAsync rather than reaching the event source.
            InitNotificationsAsync();
        }

        /// <summary>
        /// Lazy holder instance of the NotificationService.
        /// </summary>
        private static readonly Lazy<NotificationService> instance = new Lazy<NotificationService>(
            () =>
            {
                return new NotificationService();
            },
            System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
    }
}

/*
 * Holds static application state: the services passed in at start-up, a cached configuration read
 * from an XML file in local storage, the current network status, and weakly held handlers for
 * network-change and resume notifications. When the network service raises its change event,
 * RefreshNetworkStatusAsync loads the configuration, takes the configured status or asks the
 * service, and the setter fires the network handlers only if the value differs. All shared fields
 * are guarded by lockObject. InitializeInternal should run before the first configuration load,
 * because a load without a storage service caches a default configuration that later calls keep
 * returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace PilotsHubApp.DataModel
{
    public class ApplicationModel
    {
        private static bool isInitialized = false;
        private static object lockObject = new object();
        private static List<WeakReference> networkStatusChangedHandlers = new List<WeakReference>();
        private static List<WeakReference> onResumedHandlers = new List<WeakReference>();
        // Keeps each registered handler alive for as long as the object it calls lives, so a
        // handler passed as a method group is not collected while its subscriber is in use.
        private static ConditionalWeakTable<object, List<EventHandler>> handlerTargets = new ConditionalWeakTable<object, List<EventHandler>>();

        private static ApplicationConfiguration cachedConfiguration;
        private static Version version;
        private static IStorageService storageService;
        private static NetworkStatus networkStatus;
        private static INetworkService networkService;
        private static INotificationService notificationService;
        private static INativeService nativeService;
        private static IUserIdentityService userIdentityService;

        private static string configLocation;

        static public void InitializeInternal(Version appVersion, IStorageService storageService, INetworkService networkService, INotificationService notificationService, INativeService nativeService, IUserIdentityService userIdentityService)
        {
            lock (lockObject)
            {
                // A repeated call returns here, so the services from the first call stay in place.
                if (isInitialized)
                {
                    return;
                }

                version = appVersion;
                ApplicationModel.storageService = storageService;
                ApplicationModel.networkService = networkService;
                ApplicationModel.networkService.NetworkStatusChanged += NetworkService_NetworkStatusChanged;
                // Status starts at Unknown, so the first refresh that finds any other value fires
                // the change handlers.
                networkStatus = NetworkStatus.Unknown;
                ApplicationModel.notificationService = notificationService;
                ApplicationModel.nativeService = nativeService;
                ApplicationModel.userIdentityService = userIdentityService;

                isInitialized = true;

                // Configuration loads combine this folder with the file name.
                configLocation = storageService.GetStorageLocation(StorageLocation.LocalFolder);
            }
        }

        static public NetworkStatus NetworkStatus
        {
            get
            {
                lock (lockObject)
                {
                    return networkStatus;
                }
            }

            // Setting the value it already holds fires nothing; only a change fires the handlers.
            internal set
            {
                lock (lockObject)
                {
                    var oldValue = networkStatus;
                    networkStatus = value;

                    if (oldValue != value)
                    {
                        // Handlers run while this thread still holds lockObject; Monitor is
                        // reentrant, so the locks inside FireEvent succeed on the same thread.
                        FireNetworkStatusChangedEvent();
                    }
                }
            }
        }

        static public INativeService NativeService
        {
            get { return nativeService; }
        }

        static public IUserIdentityService UserIdentityService
        {
            get { return userIdentityService; }
        }

        /// <summary>
        /// Yields null when the address is missing or not a well-formed absolute URI, for example a
        /// relative path such as "api/v1".
        /// </summary>
        static public async Task<Uri> GetBaseAddressFromConfig()
        {
            var config = await ApplicationModel.LoadConfigAsync();
            Uri addressUri = null;
            if (config.ServiceBaseAddress != null &&
                Uri.IsWellFormedUriString(config.ServiceBaseAddress, UriKind.Absolute))
            {
                addressUri = new Uri(config.ServiceBaseAddress);
            }

            return addressUri;
        }
        /// <summary>
        /// Blocks the caller until the configuration is loaded, or returns the cached copy at once.
        /// </summary>
        static public ApplicationConfiguration LoadConfig()
        {
            lock (lockObject)
            {
                if (cachedConfiguration != null)
                {
                    return cachedConfiguration;
                }
            }

            // The load runs on the thread pool, so its continuations never wait for the blocked
            // calling thread.
            Task<ApplicationConfiguration> task = Task.Run(() => LoadConfigAsync());
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Any outcome, including the default made after a failure, is cached, so the file is read
        /// at most until one load completes.
        /// </summary>
        static public async Task<ApplicationConfiguration> LoadConfigAsync()
        {
            lock (lockObject)
            {
                if (cachedConfiguration != null)
                {
                    return cachedConfiguration;
                }
            }


            ApplicationConfiguration config = null;

            // Without a storage service there is no file to read, so a default configuration is
            // used.
            if (storageService == null)
            {
                config = new ApplicationConfiguration();
            }
            else
            {
                try
                {
                    using (var configFileStream = await storageService.OpenStreamForReadAsync(Path.Combine(configLocation, "ApplicationConfiguration.xml")))
                    {
                        // A null stream is treated the same as no file: defaults are used.
                        if (configFileStream == null)
                        {
                            config = new ApplicationConfiguration();
                        }
                        else
                        {
                            var serializer = new DataContractSerializer(typeof(ApplicationConfiguration));

                            lock (lockObject)
                            {
                                config = (ApplicationConfiguration)serializer.ReadObject(configFileStream);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure to open or parse the file is logged to both file and telemetry,
                    // then defaults are used.
                    AppLogger.LogError(e);
                    config = new ApplicationConfiguration();
                }
            }

            lock (lockObject)
            {
                // If two loads overlap, each assigns its own result here and the later assignment
                // stays.
                cachedConfiguration = config;
                return cachedConfiguration;
            }
        }

        static public async Task RefreshNetworkStatusAsync()
        {
            AppLogger.LogInfo("Refreshing network status");

            var config = await ApplicationModel.LoadConfigAsync();

            // A configured status other than Unknown overrides what the network service reports.
            if (config.InitialNetworkStatus != NetworkStatus.Unknown)
            {
                ApplicationModel.NetworkStatus = config.InitialNetworkStatus;
            }
            else
            {
                ApplicationModel.NetworkStatus = networkService.GetNetworkStatus();
            }

            AppLogger.LogInfo("Current network status - {0}", ApplicationModel.NetworkStatus);
        }

        static public void RegisterNetworkStatusChangedHandler(EventHandler handler)
        {
            lock (lockObject)
            {
                // A static method has a null Target, and a ConditionalWeakTable key cannot be
                // null, so such handlers are anchored to lockObject, which lives for the whole
                // process.
                handlerTargets.GetOrCreateValue(handler.Target ?? lockObject).Add(handler);
                // Only the delegate is held weakly; the table entry above decides how long it
                // survives.
                networkStatusChangedHandlers.Add(new WeakReference(handler));
            }
        }

        static public void RegisterOnResumedHandler(EventHandler handler)
        {
            lock (lockObject)
            {
                handlerTargets.GetOrCreateValue(handler.Target ?? lockObject).Add(handler);
                onResumedHandlers.Add(new WeakReference(handler));
            }
        }

        /// <summary>
        /// Calls each live resume handler in turn on the calling thread.
        /// </summary>
        static public void OnResumed()
        {
            FireEvent(onResumedHandlers);
        }

        static private void FireNetworkStatusChangedEvent()
        {
            FireEvent(networkStatusChangedHandlers);
        }

        static private void FireEvent(List<WeakReference> handlers)
        {
            // Dead entries are collected first and removed after the loop, because removing from a
            // List during foreach throws. The loop runs over a copy, so a registration during it
            // changes nothing here.
            var toRemove = new List<WeakReference>();
            WeakReference[] current;
            lock (lockObject)
            {
                current = handlers.ToArray();
            }

            foreach (var weakRef in current)
            {
                // A null target means the handler's subscriber was collected. Weak references let
                // registration avoid keeping subscribers alive; such entries are dropped on this pass.
                var handler = weakRef.Target as EventHandler;
                if (handler != null)
                {
                    // Every handler receives a null sender and a fresh empty EventArgs.
                    handler(null, new EventArgs());
                }
                else
                {
                    toRemove.Add(weakRef);
                }
            }

            lock (lockObject)
            {
                foreach (var handler in toRemove)
                {
                    // WeakReference compares by reference, so this removes exactly the dead entry
                    // found above.
                    handlers.Remove(handler);
                }
            }
        }
        static private void NetworkService_NetworkStatusChanged(object sender, EventArgs e)
        {
            // The returned task is not awaited, so this handler returns as soon as the refresh
            // first yields.
            ApplicationModel.RefreshNetworkStatusAsync();
        }
    }
}

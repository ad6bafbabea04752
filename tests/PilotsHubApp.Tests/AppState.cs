/*
 * Each test class derives from this base, and xUnit makes a new instance for every test, so the
 * constructor runs before each test and Dispose after it. The static constructor runs once per
 * process and points XDG_DATA_HOME at a new temporary folder before anything reads it. Each
 * constructor then deletes the app's Packages folder, resets ApplicationModel, SuspensionManager,
 * the quests list and the identity singleton by reflection, clears ONLINEID_ACCOUNT, and installs
 * a new RecordingLogger and FakeDevice. A test writes its configuration, calls Initialize, and
 * then drives ApplicationModel; the fakes below stand in for the device and the identity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PilotContracts.DataContracts;
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using PilotsHubApp.ViewModel.Quests;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// Base of the in-process tests: each test starts with the app's static state as a new
    /// process has it, empty app folders under a temporary XDG_DATA_HOME and a recording logger.
    /// </summary>
    public abstract class AppState : IDisposable
    {
        /// <summary>
        /// Shared by every test class in the process.
        /// </summary>
        private static readonly string DataHome;
        /// <summary>
        /// Read once, at type initialization, so Dispose puts back the value the process started
        /// with and not one a test set.
        /// </summary>
        private static readonly string Account = Environment.GetEnvironmentVariable("ONLINEID_ACCOUNT");

        static AppState()
        {
            // The stand-in reads XDG_DATA_HOME once, on the first use of ApplicationData.
            DataHome = Directory.CreateTempSubdirectory("pilotshub-rules").FullName;
            // Has to be set before the first use of ApplicationData, and the static constructor
            // runs before any derived test's constructor.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            // Deletes the whole temporary tree, subfolders included, when the process exits.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(DataHome, true);
        }

        protected AppState()
        {
            var packages = Path.Combine(DataHome, "Packages");
            // Fails the test before the recursive delete unless the local folder lies under
            // DataHome/Packages, so the delete is confined to the temporary tree.
            Assert.StartsWith(packages, StorageService.Instance.GetStorageLocation(StorageLocation.LocalFolder));
            // Removes the local and temporary app folders together, so each test starts with none
            // of the files an earlier test wrote.
            Directory.Delete(packages, true);

            ResetStatics();
            // Clears the account while the test runs; Dispose restores it.
            Environment.SetEnvironmentVariable("ONLINEID_ACCOUNT", null);

            // A new logger for every test, so Errors holds only this test's lines.
            Log = new RecordingLogger();
            AppLogger.Initialize(Log, TelemetryClient.Instance);
            // One fake plays the network, native and notification services that Initialize passes
            // in.
            Network = new FakeDevice();
        }

        protected RecordingLogger Log { get; private set; }

        protected FakeDevice Network { get; private set; }

        protected static string LocalFolder
        {
            get { return StorageService.Instance.GetStorageLocation(StorageLocation.LocalFolder); }
        }

        protected static string TempFolder
        {
            get { return StorageService.Instance.GetStorageLocation(StorageLocation.TemporaryFolder); }
        }

        /// <summary>Writes ApplicationConfiguration.xml (members in the order the serializer reads them).</summary>
        protected static void WriteConfiguration(NetworkStatus network, string endpoint = null)
        {
            // Leaves ServiceEndpointIdentity out when endpoint is null, and the namespace is the
            // data contract default for PilotsHubApp.DataModel.
            File.WriteAllText(Path.Combine(LocalFolder, "ApplicationConfiguration.xml"),
                "<ApplicationConfiguration xmlns=\"http://schemas.datacontract.org/2004/07/PilotsHubApp.DataModel\">"
                + "<InitialNetworkStatus>" + network + "</InitialNetworkStatus>"
                + (endpoint == null ? "" : "<ServiceEndpointIdentity>" + endpoint + "</ServiceEndpointIdentity>")
                + "</ApplicationConfiguration>");
        }

        /// <summary>Initializes ApplicationModel as App does, with the real storage and these fakes.</summary>
        protected void Initialize(IUserIdentityService identity = null)
        {
            // With no identity given, the singleton is used, and ResetStatics has already cleared
            // its ticket and settings.
            ApplicationModel.InitializeInternal(new Version(1, 0), StorageService.Instance, Network, Network, Network, identity ?? UserIdentityService.Instance);
        }

        protected static async Task WaitUntil(Func<bool> condition, string what)
        {
            // Checks every 20 ms for up to 10 seconds; once that deadline passes, the assertion
            // fails the test with what it was waiting for.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for " + what);
                await Task.Delay(20);
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ONLINEID_ACCOUNT", Account);
        }

        /// <summary>Puts the app's static state back as a new process has it.</summary>
        private static void ResetStatics()
        {
            var model = typeof(ApplicationModel);
            // These static fields go back to null; Set asserts that each one exists, so a renamed
            // field fails the test instead of being skipped.
            foreach (var name in new[] { "cachedConfiguration", "version", "storageService", "networkService", "notificationService", "nativeService", "userIdentityService", "configLocation" })
            {
                Set(model, null, name, null);
            }
            // The handler lists are replaced with new empty lists and not with null.
            Set(model, null, "isInitialized", false);
            Set(model, null, "networkStatus", NetworkStatus.Unknown);
            Set(model, null, "networkStatusChangedHandlers", new List<WeakReference>());
            Set(model, null, "onResumedHandlers", new List<WeakReference>());
            Set(typeof(SuspensionManager), null, "sessionState", new Dictionary<string, object>());
            Set(typeof(SuspensionManager), null, "frameKeys", new Dictionary<Frame, string>());
            Set(typeof(QuestsHubViewModel), null, "_quests", new ObservableCollection<PilotQuest>());
            // These are instance fields of the singleton, which lives as long as the process, so
            // they have to be cleared on it directly.
            Set(typeof(UserIdentityService), UserIdentityService.Instance, "_ticket", string.Empty);
            Set(typeof(UserIdentityService), UserIdentityService.Instance, "_ticketRetrievalTime", default(DateTime));
            Set(typeof(UserIdentityService), UserIdentityService.Instance, "_userSettings", null);
        }

        private static void Set(Type type, object instance, string name, object value)
        {
            // A null instance means a static field, and any other value an instance field; only
            // non-public fields are searched.
            var field = type.GetField(name, BindingFlags.NonPublic | (instance == null ? BindingFlags.Static : BindingFlags.Instance));
            Assert.True(field != null, type.Name + " has no field " + name + " to reset");
            field.SetValue(instance, value);
        }
    }

    public sealed class RecordingLogger : IFileLogger
    {
        private readonly List<string> lines = new List<string>();

        public string InfoLogLevel
        {
            get { return "Info"; }
        }

        public string[] Errors
        {
            // Keeps only the lines logged at level Error; the lock matters because the network
            // change in ApplicationModelRulesTests reaches the model asynchronously.
            get { lock (lines) { return lines.Where(line => line.StartsWith("Error ")).ToArray(); } }
        }

        public void Log(string level, string message, params object[] args)
        {
            lock (lines)
            {
                // Formats only when there are arguments, so a message with braces and no arguments
                // is stored as it is.
                lines.Add(level + " " + (args.Length > 0 ? string.Format(message, args) : message));
            }
        }

        public Task FlushMessagesAsync()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>The device's network, native helper and notifications, as the test sets them.</summary>
    public sealed class FakeDevice : INetworkService, INativeService, INotificationService
    {
        /// <summary>
        /// Raised only when a test calls RaiseChanged.
        /// </summary>
        public event EventHandler NetworkStatusChanged;

        /// <summary>
        /// Set by the test; GetNetworkStatus returns it unchanged.
        /// </summary>
        public NetworkStatus Status { get; set; }

        public string BuildLabString
        {
            get { return "10.0.x64fre.pilot.141214-1200"; }
        }

        public NetworkStatus GetNetworkStatus()
        {
            return Status;
        }

        /// <summary>
        /// Lets a test simulate the platform reporting a network change.
        /// </summary>
        public void RaiseChanged()
        {
            NetworkStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public void AllowShellToSetForegroundWindow()
        {
        }

        public Task InitNotificationsAsync()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>An identity that hands out a fixed ticket.</summary>
    public sealed class FakeIdentity : IUserIdentityService
    {
        /// <summary>
        /// Handed out by every GetTicketAsync call; the identity has no settings and no content
        /// access, and Authenticate does nothing.
        /// </summary>
        private readonly string ticket;

        public FakeIdentity(string ticket)
        {
            this.ticket = ticket;
        }

        public UserSettings UserSettings
        {
            get { return null; }
        }

        public Task<string> GetTicketAsync()
        {
            return Task.FromResult(ticket);
        }

        public Task<bool> HasAccessToContent()
        {
            return Task.FromResult(false);
        }

        public Task Authenticate()
        {
            return Task.CompletedTask;
        }
    }
}

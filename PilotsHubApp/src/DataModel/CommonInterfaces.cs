/*
 * Declares the service contracts used by the data model for logging, shell access, network status,
 * notifications, storage, telemetry and user identity. It also declares enums for loading
 * progress, connectivity and storage locations. The interfaces share no state with one another,
 * and most of their operations return tasks.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PilotContracts.DataContracts;

namespace PilotsHubApp.DataModel
{
    public interface IFileLogger
    {
        string InfoLogLevel { get; }
        /// <summary>
        /// The level is a plain string, and InfoLogLevel exposes one such value for callers to
        /// pass.
        /// </summary>
        void Log(string level, string message, params object[] args);
        Task FlushMessagesAsync();
    }

    public interface INativeService
    {
        string BuildLabString { get; }
        void AllowShellToSetForegroundWindow();
    }

    public interface INetworkService
    {
        event EventHandler NetworkStatusChanged;
        NetworkStatus GetNetworkStatus();
    }

    public interface INotificationService
    {
        Task InitNotificationsAsync();
    }

    public interface IStorageService
    {
        /// <summary>
        /// The size bound is unsigned, so a negative limit cannot be passed.
        /// </summary>
        Task CleanupTempFoldersAsync(ulong maximumFileSizeBytes);
        Task<string> CreateTempFolderAsync(string desiredName);
        /// <summary>
        /// Unlike the stream methods, this returns its location string synchronously.
        /// </summary>
        string GetStorageLocation(StorageLocation desiredLocation);
        Task<Stream> OpenStreamForReadAsync(string fileName);
        Task<Stream> OpenStreamForWriteAsync(string fileName);
    }

    public interface ITelemetryClient
    {
        void Write(string eventName);
        void Write<T>(string eventName, T data);
        void LogError(Exception e);
        void LogCrash(Exception e);
        Guid GetActivityId();
        /// <summary>
        /// Paired with GetActivityId so a caller can read an activity id and later restore it.
        /// </summary>
        void SetActivityId(Guid activityId);
        void LogQuestCompletion(int questId);
    }

    public interface IUserIdentityService
    {
        UserSettings UserSettings { get; }
        Task<string> GetTicketAsync();
        Task<bool> HasAccessToContent();
        Task Authenticate();
    }

    /// <summary>
    /// None is the first member, so it is the default value of an uninitialized LoadingState.
    /// </summary>
    public enum LoadingState
    {
        None,
        Complete,
        Error,
        Loading,
        NoResults
    }

    /// <summary>
    /// Unknown is likewise the default value of an unset NetworkStatus.
    /// </summary>
    public enum NetworkStatus
    {
        Unknown,
        Disconnected,
        Connected
    }

    public enum StorageLocation
    {
        InstalledLocation,
        TemporaryFolder,
        LocalFolder,
        RoamingFolder
    }
}

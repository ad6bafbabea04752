using System;
using System.Threading.Tasks;

namespace PilotsHubApp.DataModel
{
    public static class AppLogger
    {
        [Flags]
        public enum LoggingMask
        {
            None = 0,
            File = 0x1,
            Telemetry = 0x2,
            Max = 0x4
        }

        private static IFileLogger fileLogger;
        private static ITelemetryClient telemetryClient;

        public static void Initialize(IFileLogger fileLogger, ITelemetryClient telemetryClient)
        {
            AppLogger.fileLogger = fileLogger;
            AppLogger.telemetryClient = telemetryClient;
        }

        public static void LogStartEvent()
        {
            bool debuggerAttached = false;
            bool debug = false;

            #if DEBUG
            debug = true;
            #endif

            telemetryClient.Write("InsidersHubLaunchEvent",
                new
                {
                    OnlineState = ApplicationModel.NetworkStatus,
                    DebuggerAttached = debuggerAttached,
                    Debug = debug
                });

            fileLogger.Log(fileLogger.InfoLogLevel, "Insider's Hub starting; Online state: '{0}', DebuggerAttached: '{1}', Debug: '{2}'",
                ApplicationModel.NetworkStatus, debuggerAttached, debug);
        }

        public static void LogNavigationEvent(string pageName)
        {
            telemetryClient.Write("InsidersHubNavigationInfo",
                new
                {
                    PageName = pageName
                });
        }

        public static void LogQuestSelectedEvent(PilotContracts.DataContracts.PilotQuest quest)
        {
            telemetryClient.Write("InsidersHubQuestSelectedEvent",
                new
                {
                    Title = quest.Title,
                    Id = quest.Id
                });
        }

        public static void LogAnnouncementSelectedEvent(PilotContracts.DataContracts.PilotAlert announcement)
        {
            telemetryClient.Write("InsidersHubAnnouncementSelectedEvent",
                new
                {
                    Title = announcement.Title
                });
        }

        public static void LogResourceClickedEvent(string resourceName)
        {
            telemetryClient.Write("InsidersHubResourceClickedEvent",
                new
                {
                    ResourceName = resourceName
                });
        }

        public static void LogInfo(string message, params object[] args)
        {
            LogInfo(LoggingMask.File, message, args);
        }

        public static void LogInfo(LoggingMask mask, string message, params object[] args)
        {
            if ((mask & LoggingMask.File) != 0)
            {
                fileLogger.Log(fileLogger.InfoLogLevel, message, args);
            }

            if((mask & LoggingMask.Telemetry) != 0)
            {
                telemetryClient.Write("PilotsHubEventInfo", new { message = message, args = string.Join(", ", args) });
            }
        }

        public static void LogError(Exception e)
        {
            LogError(LoggingMask.File | LoggingMask.Telemetry, e);
        }

        public static void LogError(LoggingMask mask, Exception e)
        {
            if ((mask & LoggingMask.File) != 0)
            {
                fileLogger.Log("Error", e.ToString());
            }

            if ((mask & LoggingMask.Telemetry) != 0)
            {
                telemetryClient.LogError(e);
            }
        }

        public static void LogError(string message, params object[] args)
        {
            LogError(LoggingMask.File | LoggingMask.Telemetry, message, args);
        }

        public static void LogError(LoggingMask mask, string message, params object[] args)
        {
            if((mask & LoggingMask.File) != 0)
            {
                fileLogger.Log("Error", message, args);
            }

            if ((mask & LoggingMask.Telemetry) != 0)
            {
                telemetryClient.Write("PilotsHubErrorEvent", new { errorMessage = message, args = string.Join(", ", args) });
            }
        }

        public static void LogCrash(Exception e)
        {
            fileLogger.Log("Crash", e.ToString());
            telemetryClient.LogCrash(e);
        }

        public static void FlushMessages()
        {
            Task.Run(() => { return fileLogger.FlushMessagesAsync(); }).Wait();
        }
    }
}

using System.Diagnostics.Tracing;
using PilotsHubApp.DataModel;
using System;
using System.Collections.Concurrent;

namespace PilotsHubApp.Common
{
    /// <summary>
    /// Singleton wrapper over one EventSource. Every event carries the same keyword options and the
    /// client's current activity ID, so events from one session can be correlated.
    /// </summary>
    public class TelemetryClient : ITelemetryClient
    {
        #region Properties

        private const string ActivityIdKey = "ActivityId";

        private readonly EventSource _source;
        private readonly EventSourceOptions _eventSourceOptions;
        public static TelemetryClient Instance
        {
            get { return instance.Value; }
        }
        #endregion
        #region Properties
        
        /// <summary>
        /// ExecutionAndPublication means concurrent first callers share one instance, so only one
        /// EventSource is ever registered under this name.
        /// </summary>
        private static Lazy<TelemetryClient> instance = new Lazy<TelemetryClient>(() =>
        {
            return new TelemetryClient("Microsoft-Windows-Fundamentals-PilotsHub");
        }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        
        #region Data members
        private Guid _activityId = Guid.NewGuid();

        #endregion
        #endregion

        #region Public members

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventSourceName">Name of the event source. Microsoft logs events to a central repository using the name of your event source.
        /// You must provide a unique name for your event source so that it does not conflict with the names of our event sources.
        /// A conflict causes an EventSource to fail to start. An unhandled exception causes the application to shut down.
        /// Name length must be less than or equal to 58 characters.
        /// </param>
        public TelemetryClient(string eventSourceName)
        {
            // The source writes self-describing events, so the anonymous types passed to Write<T>
            // need no manifest. A name that clashes with another source stops the source from
            // starting.
            _source = new EventSource(eventSourceName, EventSourceSettings.EtwSelfDescribingEventFormat | (EventSourceSettings)2);
            // Every event is tagged with this single keyword. Listeners filtering on other
            // keywords will not see these events.
            _eventSourceOptions = new EventSourceOptions() { Keywords = EventKeywords.MicrosoftTelemetry };

             _activityId = Guid.NewGuid();
        }

        /// <summary>
        /// Writes an event to the platform.
        /// </summary>
        /// <param name="eventName">The name of the event</param>
        public void Write(string eventName)
        {
            // The activity ID is set on the calling thread just before each write. Events logged
            // from other threads or continuations still carry the client's shared ID.
            EventSource.SetCurrentThreadActivityId(_activityId);
            _source.Write(eventName, _eventSourceOptions);
        }

        /// <summary>
        /// Writes an event to the platform.
        /// </summary>
        /// <typeparam name="T">The type of event to log</typeparam>
        /// <param name="eventName">The name of the event</param>
        /// <param name="data">Any special data for the event</param>
        public void Write<T>(string eventName, T data)
        {
            // Same ordering as the non-generic overload: set the thread's activity ID first so the
            // event is stamped with it.
            EventSource.SetCurrentThreadActivityId(_activityId);
            _source.Write<T>(eventName, _eventSourceOptions, data);
        }

        public void LogCrash(Exception e)
        {
            // Crash and error events share one payload shape and differ only in the event name.
            Write("PilotsHubCrashEvent", new
            {
                errorMessage = e.Message,
                errorType = e.HResult,
                stackTrace = e.StackTrace,
                errorString = e.ToString()
            });
        }

        public void LogError(Exception e)
        {
            Write("PilotsHubErrorEvent", new
            {
                errorMessage = e.Message,
                errorType = e.HResult,
                stackTrace = e.StackTrace,
                errorString = e.ToString()
            });
        }

        public void LogQuestCompletion(int questId)
        {
            // This runs before the event is written, so the shell is allowed to bring a window
            // forward once the completion is reported.
            ApplicationModel.NativeService.AllowShellToSetForegroundWindow();
            Write("PilotsHubQuestCompletion", new
            {
                questId = questId
            });
        }

        public void LogRateTheBuild()
        {
            ApplicationModel.NativeService.AllowShellToSetForegroundWindow();
            Write("PilotsHubRateTheBuild");
        }

        public void LogStartLaunch()
        {
            Write("PilotsHubStartLaunch");
        }

        public void LogEndLaunch()
        {
            Write("PilotsHubEndLaunch");
        }

        public void LogStartFetchAnnouncements()
        {
            Write("PilotsHubStartFetchAnnouncements");
        }

        public void LogStopFetchAnnouncements()
        {
            Write("PilotsHubStopFetchAnnouncements");
        }

        public void LogStartFetchQuests()
        {
            Write("PilotsHubStartFetchQuests");
        }

        public void LogStopFetchQuests()
        {
            Write("PilotsHubStopFetchQuests");
        }

        public void LogAllAnnouncementsButtonClicked()
        {
            Write("PilotsHubAllAnnouncementsButtonClicked");
        }

        public void LogAnnouncementClicked(int announcementId)
        {
            Write("PilotsHubAnnouncementClicked", new
            {
                announcementClicked = announcementId
            });
        }

        public void LogLearnMoreButtonClicked(int announcementId)
        {
            Write("PilotsHubLearnMoreButtonClicked", new
            {
                announcementClicked = announcementId
            });
        }

        public void LogAllAlertsButtonClicked()
        {
            Write("PilotsHubAllAlertsButtonClicked");
        }

        public void LogQuestsHeaderTapped()
        {
            Write("PilotsHubQuestsHeaderTapped");
        }
 
        public void LogReloadButtonClicked()
        {
            Write("PilotsHubReloadButtonClicked");
        }

        public void LogSignupButtonClicked()
        {
            Write("PilotsHubSignupButtonClicked");
        }

        public void LogParticipationStatsFinishedLoading()
        {
            Write("PilotsHubParticipationStatsFinishedLoading");
        }

        public void LogStartAuthenticate()
        {
            Write("PilotsHubStartAuthenticate");
        }

        public void LogStopAuthenticate()
        {
            Write("PilotsHubStopAuthenticate");
        }

        public Guid GetActivityId()
        {
            return _activityId;
        }

        /// <summary>
        /// Replaces the ID for all later events on every thread. Events already written keep the
        /// old ID.
        /// </summary>
        public void SetActivityId(Guid activityId)
        {
            _activityId = activityId;
        }

        #endregion
    }
}

/*
 * Checks the app's logging pieces in-process: LogMessage formatting, the file logger's two files,
 * its recovery after failed flushes, and telemetry events read back through an EventListener. The
 * class derives from AppState, and the file logger's folders are looked for under its TempFolder.
 * FileLogger is found by name and created with its non-public constructor allowed, then used
 * through IFileLogger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using Xunit;
using Written = (string Name, System.Guid ActivityId, System.Collections.Generic.Dictionary<string, object> Payload);

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// Log message formatting, the file logger's files and the telemetry events.
    /// </summary>
    public class LoggingRulesTests : AppState
    {
        [Fact]
        public void LogMessage_FormatsArgsInTheInvariantCultureAfterThePaddedLevel()
        {
            var culture = CultureInfo.CurrentCulture;
            // Makes a copy of the invariant culture with a comma as the decimal separator current.
            // Formatting with the current culture would then print "1,5".
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            try
            {
                var text = new LogMessage("Info", "took {0} s", new object[] { 1.5 }).ToString();

                // The level name is padded to one width: "Info" plus 12 spaces and "Error" plus 11
                // both make 16 characters.
                Assert.EndsWith(" Info" + new string(' ', 12) + "took 1.5 s", text);
            }
            finally
            {
                // Restores the culture even when the assertion fails, so later code on this thread
                // does not see the comma.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LogMessage_WithoutArgsKeepsBracesVerbatim()
        {
            // With no arguments, the braces are not treated as format items and stay exactly as
            // written.
            var text = new LogMessage("Error", "bad body {\"IsRegisteredPilot\": 1}", new object[0]).ToString();

            Assert.EndsWith(" Error" + new string(' ', 11) + "bad body {\"IsRegisteredPilot\": 1}", text);
        }

        [Fact]
        public async Task FileLogger_WritesEveryMessageToTheLogAndErrorsAlsoToTheirOwnFile()
        {
            var type = typeof(App).Assembly.GetType("PilotsHubApp.Common.FileLogger");
            // Passing true allows the non-public constructor.
            var logger = (IFileLogger)Activator.CreateInstance(type, true);

            logger.Log(logger.InfoLogLevel, "started {0}", 1);
            // "Error" and "error" are both expected in the error file, so matching of the level
            // ignores case.
            logger.Log("Error", "authentication failed");
            logger.Log("error", "renewal failed");
            // Flushes explicitly so the files are written without waiting for the timed flush.
            await logger.FlushMessagesAsync();

            // Exactly one log folder is expected: the prefix followed by the logger's creation
            // stamp.
            var folder = Assert.Single(Directory.GetDirectories(TempFolder, "PilotsHubLog.*"));
            var all = File.ReadAllLines(Path.Combine(folder, "PilotsHubLog.txt"));
            var errors = File.ReadAllText(Path.Combine(folder, "PilotsHubLog.ERROR.txt"));
            // Single requires each message once in the full log, so an error is not written there
            // twice.
            Assert.Single(all, line => line.EndsWith("started 1"));
            Assert.Single(all, line => line.EndsWith("authentication failed"));
            Assert.Contains("authentication failed", errors);
            Assert.Contains("renewal failed", errors);
            Assert.DoesNotContain("started", errors);
        }

        [Fact]
        public async Task FileLogger_KeepsFlushingAfterAFlushFails()
        {
            var type = typeof(App).Assembly.GetType("PilotsHubApp.Common.FileLogger");
            var logger = (IFileLogger)Activator.CreateInstance(type, true);
            // Reads the private timeLoggerCreated field to build the folder path the logger will
            // use.
            var folder = Path.Combine(TempFolder, "PilotsHubLog." + type.GetField("timeLoggerCreated", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logger));
            // A file where the log folder goes makes the background flushes fail.
            File.WriteAllText(folder, "");
            logger.Log(logger.InfoLogLevel, "kept");

            // 1200 ms is more than two 500 ms flush intervals, so several flushes fail while the
            // path is blocked.
            await Task.Delay(1200);
            // Removes the blocking file. The next flush must create the folder and still write the
            // message logged before the failures.
            File.Delete(folder);

            await WaitUntil(() => File.Exists(Path.Combine(folder, "PilotsHubLog.txt")) && File.ReadAllText(Path.Combine(folder, "PilotsHubLog.txt")).Contains("kept"), "the next background flush");
        }

        [Fact]
        public void Telemetry_EventsCarryTheClientsActivityIdAndTheLoggedMessage()
        {
            var client = TelemetryClient.Instance;
            using (var listener = new PilotsHubListener())
            {
                // Clears this thread's activity id, so any id the events carry must come from the
                // client.
                EventSource.SetCurrentThreadActivityId(Guid.Empty);

                client.LogStartLaunch();
                client.LogStartFetchAnnouncements();
                client.LogStartAuthenticate();
                client.LogAnnouncementClicked(7);
                // AppLogger.LogError is expected to raise the error event carrying both the
                // message and the exception text.
                AppLogger.LogError("User authentication failed", new Exception("no ticket"));

                var events = listener.Events;
                Assert.Equal(new[] { "PilotsHubStartLaunch", "PilotsHubStartFetchAnnouncements", "PilotsHubStartAuthenticate", "PilotsHubAnnouncementClicked", "PilotsHubErrorEvent" }, events.Select(e => e.Name));
                // The client must hold a non-empty activity id, and every event must carry that
                // same id.
                Assert.NotEqual(Guid.Empty, client.GetActivityId());
                Assert.All(events, e => Assert.Equal(client.GetActivityId(), e.ActivityId));
                // events[3] is the announcement click, and its payload holds the 7 passed in.
                Assert.Equal(7, events[3].Payload["announcementClicked"]);
                Assert.Equal("User authentication failed", events[4].Payload["errorMessage"]);
                Assert.Contains("no ticket", (string)events[4].Payload["args"]);
            }
        }

        /// <summary>
        /// Enables the app's event source at verbose level for one keyword and records every event
        /// it writes.
        /// </summary>
        private sealed class PilotsHubListener : EventListener
        {
            /// <summary>
            /// Guarded by its own lock, because events may be written from threads other than the
            /// test's.
            /// </summary>
            private readonly List<Written> events = new List<Written>();

            public Written[] Events
            {
                // Copies under the lock so that the test reads a stable snapshot.
                get { lock (events) { return events.ToArray(); } }
            }

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                // Called for every event source in the process, including ones created before this
                // listener. Only the one with this name is enabled.
                if (eventSource.Name == "Microsoft-Windows-Fundamentals-PilotsHub")
                {
                    EnableEvents(eventSource, EventLevel.Verbose, (EventKeywords)0x2000000000000);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                var payload = new Dictionary<string, object>();
                // PayloadNames may be null, in which case the loop is skipped. The values are
                // paired with their names by index.
                for (var i = 0; i < (e.PayloadNames?.Count ?? 0); i++)
                {
                    payload[e.PayloadNames[i]] = e.Payload[i];
                }
                lock (events)
                {
                    events.Add((e.EventName, e.ActivityId, payload));
                }
            }
        }
    }
}

/*
 * Runs the app as a separate process through AppProcess and checks work it does on its own: push
 * registration tags, following the machine's network state when configured as Unknown, log writes
 * on suspend, reloads on resume, the split between the full and error logs, and crash logging.
 * Each test starts its own app, usually against a fresh ServiceProcess. Disposing the AppProcess
 * stops both processes and deletes the data folder. The app works in the background, so assertions
 * wait by polling its printed output or its log files.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>What the app does without a tap: push registration, network status, suspend and resume, logs.</summary>
    public class BackgroundJobTests
    {
        /// <summary>
        /// The build lab string reaches the app through the BUILDLABEX variable. The first case
        /// expects tags built from its segments, ending with "external". The second case lacks
        /// those segments, so it expects a logged failure and no registration line.
        /// </summary>
        [Theory]
        [InlineData("10.0.x64fre.pilot.141214-1200", "10,x64fre,pilot,external")]
        [InlineData("10.0.x64fre", null)]
        public void PushRegistrationTagsTheBuildAndThePilot(string buildLab, string tags)
        {
            using (var app = new AppProcess(new ServiceProcess(), buildLab: buildLab))
            {
                if (tags != null)
                {
                    // The tags are spliced into the pattern as they are. With Multiline, ^ and $
                    // anchor on one printed line, so the whole registration line must match.
                    app.WaitFor(o => Regex.IsMatch(o, "^register pilotshub push://\\S+ " + tags + "$", RegexOptions.Multiline), "the registration");
                }
                else
                {
                    app.WaitForLog("PilotsHubLog.ERROR.txt", "Push notification registration failed");
                    // This is checked only after the error log holds the failure, so any
                    // registration printed before it is already in the output.
                    Assert.DoesNotContain("register ", app.Output);
                }
            }
        }

        [Fact]
        public void UnknownNetworkStatusTakesTheSystemsStatus()
        {
            // Works out the expected status the way the test host sees it: any adapter that is up
            // and is not loopback counts as connected.
            bool up = NetworkInterface.GetAllNetworkInterfaces().Any(adapter =>
                adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            string status = up ? "Connected" : "Disconnected";
            using (var app = new AppProcess(new ServiceProcess(), network: "Unknown"))
            {
                // Waits until the status has left Unknown. When the machine is connected, it also
                // waits for the hub's lists, so the section values and the registration below have
                // settled.
                var hub = app.Show(s => s.Page == "HubPage" && s.Value("NetworkStatus") != "Unknown" && (!up || s.HubLoaded));

                Assert.Equal(status, hub.Value("NetworkStatus"));
                // Each hub section's view model carries its own NetworkStatus, and all four must
                // agree with the page's.
                Assert.All(new[] { "AnnouncementsHubViewModel", "AlertsHubViewModel", "QuestsHubViewModel", "ResourcesHubViewModel" },
                    section => Assert.Equal(status, hub.Value(section + ".NetworkStatus")));
                if (up)
                {
                    // A registration is expected only when the machine is connected.
                    app.WaitFor(o => o.Contains("register pilotshub "), "the push registration");
                }
            }
        }

        [Fact]
        public void SuspendFlushesTheLog()
        {
            using (var app = new AppProcess(new ServiceProcess()))
            {
                app.Show(s => s.Page == "HubPage");

                // Three times, so that the flush every 500 ms cannot pass for the suspend's.
                for (int times = 1; times <= 3; times++)
                {
                    app.Run("suspend");
                    // The count must equal the pass number as soon as the suspend command has run.
                    // The suspend itself must therefore have written the line; for example, on the
                    // second pass exactly two lines are expected.
                    Assert.Equal(times, Regex.Matches(app.ReadLog("PilotsHubLog.txt"), "Suspending application").Count);
                    // The pause between suspends is shorter than the 500 ms flush interval.
                    Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void ResumeReloadsFromTheService()
        {
            using (var app = new AppProcess(new ServiceProcess()))
            {
                app.Show(s => s.HubLoaded);
                // The service prints a request after answering it.
                Thread.Sleep(500);
                // Takes a snapshot, per path, of the requests already answered; app.Service.Count
                // gives each value.
                var counts = new[] { "/allannouncements?", "/quests?", "/usersettings" }.ToDictionary(path => path, app.Service.Count);

                app.Run("resume");

                // After the resume, each path needs at least one request more than its snapshot.
                // WaitForRequests polls for up to 20 s.
                Assert.All(counts, count => app.Service.WaitForRequests(count.Key, count.Value + 1));
            }
        }

        [Fact]
        public void LogHoldsEveryMessageAndErrorsHaveTheirOwnFile()
        {
            // With no service, the configured endpoint is a closed local port, so nothing answers
            // the app.
            using (var app = new AppProcess(null))
            {
                app.Show(s => s.Page == "PleaseRegisterPage");

                // The failed access check is expected in the error file and also in the full log.
                // The start message is expected only in the full log.
                var errors = app.WaitForLog("PilotsHubLog.ERROR.txt", "HasAccessToContent() failed");
                var all = app.WaitForLog("PilotsHubLog.txt", "Insider's Hub starting");
                Assert.Contains("HasAccessToContent() failed", all);
                Assert.DoesNotContain("Insider's Hub starting", errors);
            }
        }

        [Fact]
        public void CrashIsLoggedAndEndsTheApp()
        {
            // A forum link that is no absolute uri: the tap's Uri constructor throws, and nothing catches it.
            using (var app = new AppProcess(new ServiceProcess(data => data.Replace("\"http://example.com/forum\"", "\"forum\""))))
            {
                app.Show(s => s.HubLoaded);

                // Uses Send rather than Run: the app is expected to end and so never answers the
                // sync line that Run waits for.
                app.Send("tap ResourceForums_ButtonClick");

                // A non-zero exit code marks the unhandled crash. WaitForExit fails the test if
                // the app is still running after 20 s.
                Assert.NotEqual(0, app.WaitForExit());
                Assert.Contains("UriFormatException", app.ReadLog("PilotsHubLog.CRASH.txt"));
            }
        }
    }
}

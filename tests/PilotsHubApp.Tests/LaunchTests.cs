/*
 * Starts the app with different accounts, network states and data sources and checks where it
 * lands and what the hub lists. A registered pilot with a running service lands on the loaded hub,
 * and its requests carry the build lab. Accounts the service turns away, an empty account and a
 * missing service all land on the registration page. A disconnected start shows an empty hub
 * without any requests. Mock data shows the sample items bundled with the app.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>Launching the app against the pilot service replacement.</summary>
    public class LaunchTests
    {
        [Fact]
        public void RegisteredPilotLandsOnTheHubWithTheServiceData()
        {
            using (var app = new AppProcess(new ServiceProcess()))
            {
                // HubLoaded waits for the user settings and for all three lists to be non-empty.
                var hub = app.Show(s => s.HubLoaded);

                Assert.Equal(new[] { "A new build is available", "Your feedback at work", "Meet the team behind the builds" }, hub.Titles("AnnouncementsHubViewModel.Announcements"));
                Assert.Equal("Meet the team behind the builds", hub.Value("AnnouncementsHubViewModel.Featured.Title"));
                Assert.Equal(new[] { "Known issue: battery drain", "Planned service maintenance" }, hub.Titles("AlertsHubViewModel.Announcements"));
                Assert.Equal(new[] { "Take and share a photo", "Listen over Bluetooth" }, hub.Titles("QuestsHubViewModel.Quests"));
                // The five resource links come from the user settings and must match the sample
                // links in the same order.
                Assert.Equal(new[] { "forum", "faq", "blog", "privacy", "terms" }.Select(link => "http://example.com/" + link),
                    new[] { "ForumUrl", "FaqUrl", "InsiderBlogLink", "PrivacyStatementLink", "TermsOfUseLink" }.Select(link => hub.Value("ResourcesHubViewModel." + link)));
                // The service prints each request with its path, query and status. The build query
                // equals AppProcess's default BUILDLABEX, and each line must appear at least once.
                Assert.All(new[] { "/usersettings 200", "/allannouncements?build=10.0.x64fre.pilot.141214-1200 200", "/quests?build=10.0.x64fre.pilot.141214-1200 200" },
                    request => Assert.NotEqual(0, app.Service.Count(request)));
            }
        }

        /// <summary>Settings saying not registered, a 401, no ticket, no service.</summary>
        [Theory]
        [InlineData("newcomer@example.com", true)]
        [InlineData("stranger@example.com", true)]
        [InlineData("", true)]
        [InlineData("pilot@example.com", false)]
        public void WhoCannotBeShownAsAPilotLandsOnPleaseRegister(string account, bool serviceRunning)
        {
            // Without a service, AppProcess configures a closed port as the endpoint.
            using (var app = new AppProcess(serviceRunning ? new ServiceProcess() : null, account))
            {
                app.Show(s => s.Page == "PleaseRegisterPage");

                // Only the empty account is expected to log an authentication failure; the other
                // cases just land on the page.
                if (account == "")
                {
                    app.WaitForLog("PilotsHubLog.ERROR.txt", "User authentication failed");
                }
            }
        }

        [Fact]
        public void DisconnectedShowsAnEmptyHubWithoutAskingTheService()
        {
            using (var app = new AppProcess(new ServiceProcess(), network: "Disconnected"))
            {
                // Waits for State Complete so that the start-up load has finished before the pause
                // below.
                app.Show(s => s.Page == "HubPage" && s.Value("NetworkStatus") == "Disconnected" && s.Value("State") == "Complete");
                // A load started by the status change would have reached the service by now.
                Thread.Sleep(1000);
                // Takes a fresh screen after the pause, not the one from the wait.
                var hub = app.Show();

                Assert.Empty(hub.Titles("AnnouncementsHubViewModel.Announcements"));
                Assert.Empty(hub.Titles("AlertsHubViewModel.Announcements"));
                Assert.Empty(hub.Titles("QuestsHubViewModel.Quests"));
                // Counting the paths without a query catches every request to them.
                Assert.Equal(0, app.Service.Count("/allannouncements") + app.Service.Count("/quests"));
            }
        }

        [Fact]
        public void MockDataShowsTheSampleItemsFromTheResources()
        {
            // Adds MockData to the configuration. The expected titles differ from the service's
            // data, so they must come from the app's resources.
            using (var app = new AppProcess(new ServiceProcess(), mockData: "true"))
            {
                var hub = app.Show(s => s.HubLoaded);

                Assert.Equal(new[] { "Welcome to the pilot program", "A new build is on its way" }, hub.Titles("AnnouncementsHubViewModel.Announcements"));
                Assert.Equal("A new build is on its way", hub.Value("AnnouncementsHubViewModel.Featured.Title"));
                Assert.Equal(new[] { "Known issue with sync" }, hub.Titles("AlertsHubViewModel.Announcements"));
                Assert.Equal(new[] { "Pin three apps to start" }, hub.Titles("QuestsHubViewModel.Quests"));
            }
        }
    }
}

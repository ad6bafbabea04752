/*
 * Exercises the hub's user-facing jobs by sending tap and back commands to the app process and
 * reading back the printed screen, against the sample data the service process serves. The tests
 * check which page opens and which items it lists, and which link a tap launches. They also check
 * that a submitted quest is saved in the local folder and survives a restart, and that back walks
 * the page stack and finally ends the app. Run makes the next command wait until the host has run
 * the last one. Show then polls until background loading reaches the wanted state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>The hub's jobs, tapped as a user would, against the service's sample data.</summary>
    public class HubJobTests
    {
        [Fact]
        public void AllAlertsAndAllAnnouncementsOpenTheirList()
        {
            using (var app = new AppProcess(new ServiceProcess()))
            {
                // Waits for the full hub before tapping, since the buttons act on loaded lists.
                app.Show(s => s.HubLoaded);

                app.Run("tap AllAlerts_ButtonClick");
                var alerts = app.Show(s => s.Page == "AnnouncementsPage");
                Assert.Equal("Alerts", alerts.Texts["AnnouncementsHead"]);
                // The alert titles are expected in this order.
                Assert.Equal(new[] { "Known issue: battery drain", "Planned service maintenance" }, alerts.Titles("Announcements"));

                // Goes back so that the second button is tapped from the hub.
                app.Run("back");
                app.Run("tap AllAnnouncements_ButtonClick");
                var announcements = app.Show(s => s.Page == "AnnouncementsPage");
                Assert.Equal("Announcements", announcements.Texts["AnnouncementsHead"]);
                Assert.Equal(new[] { "A new build is available", "Your feedback at work", "Meet the team behind the builds" }, announcements.Titles("Announcements"));
            }
        }

        [Fact]
        public void TappedAnnouncementOpensItsDetail()
        {
            using (var app = new AppProcess(new ServiceProcess()))
            {
                app.Show(s => s.HubLoaded);

                // The number is an item index; index 0 in the hub's announcement list is expected
                // to open Id 201.
                app.Run("tap AnnouncementItem_Click 0");
                var detail = app.Show(s => s.Page == "AnnouncementDetailPage");
                Assert.Equal("201", detail.Value("SelectedAnnouncement.Id"));
                // The description is expected to carry an inline base64 PNG image.
                Assert.Contains("<img src=\"data:image/png;base64,", detail.Value("SelectedAnnouncement.Description"));

                app.Run("back");
                app.Run("tap Featured_ButtonClick");
                Assert.Equal("301", app.Show(s => s.Page == "AnnouncementDetailPage").Value("SelectedAnnouncement.Id"));

                app.Run("back");
                app.Run("tap AllAlerts_ButtonClick");
                // Here index 1 refers to the alerts list page, not the hub, and is expected to
                // open alert 102.
                app.Run("tap AnnouncementItem_Click 1");
                Assert.Equal("102", app.Show(s => s.Page == "AnnouncementDetailPage").Value("SelectedAnnouncement.Id"));
            }
        }

        [Fact]
        public void SubmittedQuestStaysCompletedAfterARestart()
        {
            using (var app = new AppProcess(new ServiceProcess()))
            {
                app.Show(s => s.HubLoaded);
                app.Run("tap QuestItem_Click 1");
                // State Complete means the quest's data has loaded before its flags are read.
                var quest = app.Show(s => s.Page == "QuestPage" && s.Value("State") == "Complete");
                Assert.Equal("2", quest.Value("Quest.Id"));
                Assert.Equal("false", quest.Value("Quest.Completed"));

                app.Run("tap SubmitQuestCommand");
                // Show with no condition takes the first whole screen printed after the submit has
                // run.
                Assert.Equal("true", app.Show().Value("Quest.Completed"));
                // Matches elements by local name, so the data contract namespace does not matter.
                // The second saved quest, the submitted one, is expected to read true.
                var saved = XDocument.Load(Path.Combine(app.LocalFolder, "PilotQuests.xml")).Descendants().Where(e => e.Name.LocalName == "Completed");
                Assert.Equal(new[] { "false", "true" }, saved.Select(e => e.Value));

                // Restart keeps the same data folder, so only the saved file can bring back the
                // completed flag.
                app.Restart();
                app.Show(s => s.HubLoaded);
                app.Run("tap QuestItem_Click 1");
                Assert.Equal("true", app.Show(s => s.Page == "QuestPage" && s.Value("State") == "Complete").Value("Quest.Completed"));
            }
        }

        /// <summary>The sample pilot's links, and links the settings leave blank.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ResourceLinksLaunchTheSettingsLinks(bool blank)
        {
            // Replaces every quoted sample link with a quoted blank, so the settings hold
            // whitespace links.
            Func<string, string> blanks = data => Regex.Replace(data, "\"http://example.com/\\w+\"", "\" \"");
            using (var app = new AppProcess(new ServiceProcess(blank ? blanks : null)))
            {
                app.Show(s => s.HubLoaded);

                var taps = new[] { "ResourceForums_ButtonClick", "ResourceFAQ_ButtonClick", "ResourceBlog_OnClick", "ResourcePrivacy_OnClick", "ResourceTerms_OnClick", "ResourceFeedback_ButtonClick" };
                // With blank links the five resource taps are expected to launch nothing. The
                // feedback tap always launches its fixed scheme.
                var links = new[] { "forum", "faq", "blog", "privacy", "terms" }.Select(link => blank ? null : "http://example.com/" + link);
                // Each tap's printed output is reduced to its one launched uri, or null.
                Assert.Equal(links.Concat(new[] { "windows-feedback:" }), taps.Select(tap => Launched(app.Run("tap " + tap))));
            }
        }

        [Fact]
        public void HeaderTapsReloadFromTheService()
        {
            using (var app = new AppProcess(new ServiceProcess()))
            {
                app.Show(s => s.HubLoaded);
                // The service prints a request after answering it.
                Thread.Sleep(500);
                // Takes snapshots of the counts so each header tap can be shown to add a request.
                int announcements = app.Service.Count("/allannouncements?");
                int quests = app.Service.Count("/quests?");

                app.Run("tap AnnouncementHeader_Tapped");
                // Each header tap must add at least one request for its own path.
                app.Service.WaitForRequests("/allannouncements?", announcements + 1);
                app.Run("tap QuestsHeader_Tapped");
                app.Service.WaitForRequests("/quests?", quests + 1);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ParticipationPageTellsWhetherThePortalAnswered(bool portalAnswers)
        {
            // Gets a free local port for the portal. When portalAnswers is false, nothing listens
            // there.
            string address = "http://127.0.0.1:" + ServiceProcess.FreePort() + "/";
            using (var portal = new HttpListener())
            using (var app = new AppProcess(new ServiceProcess(), participation: address))
            {
                if (portalAnswers)
                {
                    portal.Prefixes.Add(address);
                    // The listener starts before the participation page can load, so the page's
                    // request finds it.
                    portal.Start();
                    // Answers 200 until the listener closes.
                    Task.Run(() =>
                    {
                        while (true)
                        {
                            // Closing the response with no body sends an empty 200. The loop ends
                            // when disposing the listener makes GetContext throw.
                            portal.GetContext().Response.Close();
                        }
                    });
                }
                app.Show(s => s.Page == "HubPage");

                app.Run("tap Participation_ButtonClick");
                var participation = app.Show(s => s.Page == "ParticipationPage" && s.Value("State") == "Complete");

                Assert.Equal(address, participation.Value("ParticipationUri"));
                // WebViewError is expected to be false only when the portal answered.
                Assert.Equal(portalAnswers ? "false" : "true", participation.Value("WebViewError"));
            }
        }

        [Fact]
        public void BackReturnsToThePreviousPageAndClosesTheAppOnTheHub()
        {
            using (var app = new AppProcess(new ServiceProcess()))
            {
                app.Show(s => s.HubLoaded);
                app.Run("tap AllAlerts_ButtonClick");
                app.Run("tap AnnouncementItem_Click 0");
                app.Show(s => s.Page == "AnnouncementDetailPage");
                app.Run("back");
                // Back from the detail page returns to the alerts list, which holds two items.
                Assert.Equal(2, app.Show().Titles("Announcements").Length);

                // Each pass goes back, expects the loaded hub, then opens another page. The final
                // null pass only goes back, which leaves the hub current.
                foreach (var tap in new[] { "QuestItem_Click 0", "Participation_ButtonClick", "AnnouncementItem_Click 0", null })
                {
                    app.Run("back");
                    Assert.True(app.Show().HubLoaded, "Back did not show the hub with its lists:\n" + app.Output);
                    if (tap != null)
                    {
                        app.Run("tap " + tap);
                        Assert.NotEqual("HubPage", app.Show().Page);
                    }
                }

                // Uses Send because back on the hub is expected to close the app, which then
                // cannot answer the sync line.
                app.Send("back");
                // Exit code 0 distinguishes this normal close from a crash.
                Assert.Equal(0, app.WaitForExit());
            }
        }

        [Fact]
        public void SignUpLaunchesTheRegistrationLink()
        {
            using (var app = new AppProcess(new ServiceProcess(), "newcomer@example.com"))
            {
                app.Show(s => s.Page == "PleaseRegisterPage");

                // The account's settings are expected to say it is not registered, so the sign-up
                // tap launches the registration link.
                Assert.Equal("http://example.com/register", Launched(app.Run("tap SignUp_ButtonClick")));
            }
        }

        /// <summary>The uri the printed lines launch; null for none.</summary>
        private static string Launched(string printed)
        {
            // Keeps the lines starting "launch " and strips that 7-character prefix and any
            // trailing carriage return. SingleOrDefault gives null for no launch and throws if the
            // output held two.
            return printed.Split('\n').Where(line => line.StartsWith("launch ")).Select(line => line.Substring(7).TrimEnd('\r')).SingleOrDefault();
        }
    }
}

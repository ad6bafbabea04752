using System.Linq;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// Launching the app against the pilot service replacement.
    /// </summary>
    public class LaunchTests
    {
        [Fact]
        public void RegisteredPilotLandsOnTheHubWithTheServiceData()
        {
            using (var service = new ServiceProcess())
            using (var app = new AppProcess(AppProcess.Configuration(service.Endpoint)))
            {
                var shown = app.Until(s => s.Contains("HubPage") && s.Contains("Listen over Bluetooth") && s.Contains("http://example.com/terms"));

                Assert.Contains("Known issue: battery drain", shown);
                Assert.Contains("Meet the team behind the builds", shown);
                Assert.Contains("usersettings", string.Join("\n", service.Requests));
                Assert.Contains(service.Requests, r => r.Contains("allannouncements?build=10.0.x64fre.pilot.141214-1200 200"));
                Assert.Contains(service.Requests, r => r.Contains("quests?build=10.0.x64fre.pilot.141214-1200 200"));
            }
        }
    }
}

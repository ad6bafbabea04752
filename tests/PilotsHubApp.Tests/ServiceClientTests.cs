/*
 * Tests PilotService's requests and UserIdentityService's access check and ticket against a local
 * HttpListener. Listener records each request's raw URL, Authorization and Accept headers under a
 * lock. It answers list calls with "[]", and it answers usersettings with Settings, or with 401
 * and an empty body when Settings is null. Each test supplies an identity, through FakeIdentity or
 * the ONLINEID_ACCOUNT environment variable, before calling Initialize. Disposing the listener
 * closes it, which ends its serving loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using PilotsHubApp.DataModel.ExternalDataSources.Concrete;
using PilotsHubApp.ErrorHandling;
using Xunit;
using Request = (string Url, string Authorization, string Accept);

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// The service client's requests and ticket, access to content and the
    /// ticket's renewal.
    /// </summary>
    public class ServiceClientTests : AppState
    {
        [Fact]
        public async Task Requests_NameTheBuildAndCarryTheBearerTicketAndAcceptJson()
        {
            using (var service = new Listener())
            {
                Initialize(new FakeIdentity("pilot@example.com"));
                var client = new PilotService(service.Endpoint);

                // The calls are awaited one after another, so the recorded order matches the
                // expected URL order.
                await client.GetAllAnnouncementsAsync("10.0.x64fre");
                await client.GetCurrentQuestsAsync("10.0.x64fre");
                await client.GetUserSettingsAsync();

                // RawUrl keeps both path and query, so the build value is checked as a query
                // parameter, and usersettings carries none.
                Assert.Equal(new[] { "/PilotService.svc/allannouncements?build=10.0.x64fre", "/PilotService.svc/quests?build=10.0.x64fre", "/PilotService.svc/usersettings" }, service.Requests.Select(r => r.Url));
                Assert.All(service.Requests, r => Assert.Equal("Bearer pilot@example.com", r.Authorization));
                Assert.All(service.Requests, r => Assert.Equal("application/json", r.Accept));
            }
        }

        [Fact]
        public async Task Requests_WithAnEmptyTicketAreNotSentAndThrow()
        {
            using (var service = new Listener())
            {
                Initialize(new FakeIdentity(string.Empty));
                var client = new PilotService(service.Endpoint);

                // Each call must fail with PilotsHubException rather than send a request with an
                // empty bearer ticket.
                await Assert.ThrowsAsync<PilotsHubException>(() => client.GetAllAnnouncementsAsync("10.0.x64fre"));
                await Assert.ThrowsAsync<PilotsHubException>(() => client.GetCurrentQuestsAsync("10.0.x64fre"));
                await Assert.ThrowsAsync<PilotsHubException>(() => client.GetUserSettingsAsync());

                // Listener records a request before answering, so any request that was sent would
                // already appear here.
                Assert.Empty(service.Requests);
            }
        }

        [Fact]
        public async Task HasAccessToContent_FollowsTheSettingsRegistration()
        {
            using (var service = new Listener())
            {
                // The configuration receives the listener's endpoint, so the identity service's
                // settings call reaches this listener.
                WriteConfiguration(NetworkStatus.Connected, service.Endpoint);
                Environment.SetEnvironmentVariable("ONLINEID_ACCOUNT", "pilot@example.com");
                Initialize();

                // The listener's default settings say the pilot is registered.
                Assert.True(await UserIdentityService.Instance.HasAccessToContent());
                service.Settings = "{\"IsRegisteredPilot\":false,\"RegistrationLink\":\"https://pilots.example/join\"}";
                // This call must ask the service again, because reusing the first answer would
                // still give true.
                Assert.False(await UserIdentityService.Instance.HasAccessToContent());
                // The registration link from the unregistered answer is kept in UserSettings.
                Assert.Equal("https://pilots.example/join", UserIdentityService.Instance.UserSettings.RegistrationLink);
            }
        }

        [Fact]
        public async Task HasAccessToContent_IsFalseWhenTheServiceFails()
        {
            using (var service = new Listener())
            {
                WriteConfiguration(NetworkStatus.Connected, service.Endpoint);
                Environment.SetEnvironmentVariable("ONLINEID_ACCOUNT", "stranger@example.com");
                Initialize();
                // A null Settings makes the listener answer 401.
                service.Settings = null;

                Assert.False(await UserIdentityService.Instance.HasAccessToContent());
                // Exactly one request shows that the failure is not retried.
                Assert.Single(service.Requests);
                // The failure is logged and reported as false rather than thrown.
                Assert.Contains(Log.Errors, e => e.StartsWith("Error HasAccessToContent() failed"));
            }
        }

        [Fact]
        public async Task GetTicket_AuthenticatesUntilItHasATicketThenKeepsItWithinItsLifespan()
        {
            Initialize();

            var none = await UserIdentityService.Instance.GetTicketAsync();
            Environment.SetEnvironmentVariable("ONLINEID_ACCOUNT", "pilot@example.com");
            var first = await UserIdentityService.Instance.GetTicketAsync();
            Environment.SetEnvironmentVariable("ONLINEID_ACCOUNT", "newcomer@example.com");
            var second = await UserIdentityService.Instance.GetTicketAsync();

            Assert.Equal(string.Empty, none);
            Assert.Contains(Log.Errors, e => e.StartsWith("Error User authentication failed"));
            Assert.Equal("pilot@example.com", first);
            Assert.Equal("pilot@example.com", second);
        }

        /// <summary>
        /// A pilot service on a free port of this machine: records each request and answers
        /// lists with [] and the settings with <see cref="Settings"/> (a registered pilot; 401 when null).
        /// </summary>
        private sealed class Listener : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Serve runs on a pool thread while the test reads Requests, so every access takes a
            /// lock on this list.
            /// </summary>
            private readonly List<Request> requests = new List<Request>();

            public Listener()
            {
                // The prefix ends with "/" as HttpListener requires, and everything under
                // /PilotService.svc/ is routed to Serve.
                Endpoint = "http://127.0.0.1:" + ServiceProcess.FreePort() + "/PilotService.svc/";
                listener.Prefixes.Add(Endpoint);
                Settings = "{\"IsRegisteredPilot\":true}";
                listener.Start();
                // Start comes first, so IsListening is already true when the loop begins. The task
                // is not awaited and ends only when the listener closes.
                Task.Run(Serve);
            }

            public string Endpoint { get; private set; }

            public string Settings { get; set; }

            public Request[] Requests
            {
                // The copy lets callers enumerate the requests without racing Serve.
                get { lock (requests) { return requests.ToArray(); } }
            }

            private async Task Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        // After Dispose closes the listener, the pending wait fails, and returning
                        // ends the loop.
                        return;
                    }
                    var request = context.Request;
                    lock (requests)
                    {
                        requests.Add((request.RawUrl, request.Headers["Authorization"], request.Headers["Accept"]));
                    }
                    // AbsolutePath leaves out the query, so the suffix test matches usersettings
                    // whatever query it carries.
                    var body = request.Url.AbsolutePath.EndsWith("/usersettings") ? Settings : "[]";
                    context.Response.StatusCode = body == null ? 401 : 200;
                    // A null body is sent as zero bytes with the 401.
                    context.Response.Close(Encoding.UTF8.GetBytes(body ?? string.Empty), false);
                }
            }

            public void Dispose()
            {
                // Closing stops listening and fails the pending GetContextAsync, so Serve exits.
                listener.Close();
            }
        }
    }
}

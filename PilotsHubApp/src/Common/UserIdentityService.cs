using System;
using PilotsHubApp.DataModel;
using Windows.Security.Authentication.OnlineId;
using PilotsHubApp.DataModel.ExternalDataSources.Concrete;
using System.Threading.Tasks;
using PilotContracts.DataContracts;

namespace PilotsHubApp.Common
{
    /// <summary>
    /// Process-wide holder of the signed-in user's service ticket and the last fetched user
    /// settings.
    /// </summary>
    public class UserIdentityService : IUserIdentityService
    {
        private const string AuthenticationPolicy = "MBI_SSL";
        /// <summary>
        /// Kept below a full day, so a cached ticket is renewed before a daily expiry could be
        /// reached.
        /// </summary>
        private const double TicketLifeSpanHours = 23;
        private UserSettings _userSettings;
        private DateTime _ticketRetrievalTime;

        public static IUserIdentityService Instance
        {
            get { return instance.Value; }
        }

        public UserSettings UserSettings
        {
            get { return _userSettings; }
        }


        /// <summary>
        /// Retrieves the MBI ticket that identifies the current user to the Pilots service.
        /// A new ticket is requested when the cached one is older than its lifespan.
        /// </summary>
        /// <returns>An MBI ticket for identification of the current user</returns>
        public async Task<string> GetTicketAsync()
        {
            // Fetch a new ticket once the current one is older than the lifespan
            if (TicketIsStale(TicketLifeSpanHours))
            {
                // If Authenticate fails, it swallows the error and the old or empty ticket is
                // returned. Callers must handle an empty string.
                await Authenticate();
            }

            return _ticket;
        }

        /// <summary>
        /// Uses the Online ID API to obtain a ticket for the Pilots service endpoint
        /// </summary>
        public async Task Authenticate()
        {
            try
            {
                TelemetryClient.Instance.LogStartAuthenticate();

                var config = await ApplicationModel.LoadConfigAsync();
                var serviceUri = config.ServiceEndpointIdentity;

                if (string.IsNullOrEmpty(serviceUri))
                {
                    // The config may leave the identity empty. The fallback keeps the Uri
                    // constructor below from throwing on an empty string.
                    serviceUri = PilotService.DefaultServiceUri;
                }

                var requests = new[]
                {
                    new OnlineIdServiceTicketRequest(new Uri(serviceUri).Host, AuthenticationPolicy)
                };

                var auth = new OnlineIdAuthenticator();
                UserIdentity user = await auth.AuthenticateUserAsync(requests, CredentialPromptType.PromptIfNeeded);

                // This throw is caught below. It only records the failure and leaves the previous
                // ticket and time unchanged.
                if (user.Tickets.Count == 0)
                {
                    TelemetryClient.Instance.LogError(new Exception("An MSA ticket was unable to be obtained."));
                    throw new Exception("Failed to authenticate application user.");
                }

                // The time is stored before the ticket. Both are only updated on success, so
                // staleness keeps triggering retries after failures.
                _ticketRetrievalTime = DateTime.Now;
                _ticket = user.Tickets[0].Value;
                TelemetryClient.Instance.LogStopAuthenticate();
            }
            catch (Exception ex)
            {
                AppLogger.LogError("User authentication failed", ex);
            }
        }

        /// <summary>
        /// Ask Pilots service if user has permission to challenges.
        /// </summary>
        public async Task<bool> HasAccessToContent()
        {
            var config = await ApplicationModel.LoadConfigAsync();
            var pilotService = new PilotService(config.ServiceEndpointIdentity);
            try
            {
                _userSettings = await pilotService.GetUserSettingsAsync();
                // A null result is treated as no access, the same as an unregistered user.
                return _userSettings != null && _userSettings.IsRegisteredPilot;
            }
            catch (Exception ex)
            {
                AppLogger.LogError("HasAccessToContent() failed", ex);
                return false;
            }
        }

        /// <summary>
        /// When no ticket has been fetched yet, the retrieval time holds the default value, so the
        /// difference is huge and the ticket counts as stale.
        /// </summary>
        private bool TicketIsStale(double hours)
        {
            return DateTime.Now - _ticketRetrievalTime > TimeSpan.FromHours(hours);
        }

        private static Lazy<UserIdentityService> instance = new Lazy<UserIdentityService>(() =>
        {
            return new UserIdentityService();
        }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        private string _userId = string.Empty;
        private string _ticket = string.Empty;
        
    }
}

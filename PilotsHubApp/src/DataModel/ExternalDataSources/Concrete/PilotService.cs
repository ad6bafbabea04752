/*
 * Fetches announcements, quests and user settings from a remote JSON service over HTTP GET. Each
 * request builds a fresh HttpClient on ServiceUri with a JSON Accept header and a bearer ticket.
 * Announcements and quests go through ConstructRelativeUri, which appends the build value as a
 * query string, and then DoGet, which deserializes a JSON array; user settings are read as a
 * single object. Any failure, including a missing ticket, is logged to telemetry and rethrown as a
 * PilotsHubException wrapping the cause. Announcements are then rewritten so that image names in
 * their descriptions become inline base64 PNG data URIs.
 */
using PilotContracts.DataContracts;
using PilotsHubApp.Common;
using PilotsHubApp.ErrorHandling;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace PilotsHubApp.DataModel.ExternalDataSources.Concrete
{
    public class PilotService : IPilotService
    {
        public static string DefaultServiceUri = @"https://pilots.example/PilotService.svc/";
        /// <summary>
        /// Base address for every HttpClient this instance creates; it is set once, in the
        /// constructor.
        /// </summary>
        private string ServiceUri;

        public PilotService() : this(DefaultServiceUri)
        {
        }

        public PilotService(string endpoint)
        {
            // A null or empty endpoint falls back to the default address.
            ServiceUri = string.IsNullOrEmpty(endpoint) ? DefaultServiceUri : endpoint;
        }

        public async Task<IEnumerable<PilotAlert>> GetAllAnnouncementsAsync(string buildLab)
        {
            TelemetryClient.Instance.LogStartFetchAnnouncements();
            IEnumerable<PilotAlert> results;

            try
            {
                string relativeUriEndpoint = "allannouncements";
                Dictionary<string, string> uriParameters = new Dictionary<string, string>();
                uriParameters.Add("build", buildLab);
                // With buildLab "X" this yields "allannouncements?build=X".
                string relativeUri = this.ConstructRelativeUri(relativeUriEndpoint, uriParameters);
                results = await this.DoGet<PilotAlert>(relativeUri);
            }
            catch (Exception e)
            {
                TelemetryClient.Instance.LogError(e);
                throw new PilotsHubException("An error occured downloading all announcements!", e);
            }

            // This loop is outside the try, so only download and deserialization failures are
            // wrapped; each alert's description is rewritten in place before the list is returned.
            foreach (PilotAlert result in results)
            {
                ReplaceHyperlinksWithImages(result);
            }

            // The stop event is logged only on success; a failed fetch logs an error instead.
            TelemetryClient.Instance.LogStopFetchAnnouncements();
            return results;
        }

        public async Task<IEnumerable<PilotQuest>> GetCurrentQuestsAsync(string buildLab)
        {
            TelemetryClient.Instance.LogStartFetchQuests();

            IEnumerable<PilotQuest> results;
            try
            {
                string relativeUriEndpoint = "quests";
                Dictionary<string, string> uriParameters = new Dictionary<string, string>();
                uriParameters.Add("build", buildLab);
                string relativeUri = this.ConstructRelativeUri(relativeUriEndpoint, uriParameters);
                results = await this.DoGet<PilotQuest>(relativeUri);
            }
            catch (Exception e)
            {
                TelemetryClient.Instance.LogError(e);
                throw new PilotsHubException("An error occured downloading current alerts!", e);
            }

            TelemetryClient.Instance.LogStopFetchQuests();
            return results;
        }

        public async Task<UserSettings> GetUserSettingsAsync()
        {
            UserSettings results;

            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(ServiceUri);

                await AddAuthenticationHeaderAsync(httpClient);

                // The relative path "usersettings" is resolved against BaseAddress; a non-2xx
                // status makes the next line throw into the catch.
                HttpResponseMessage okResponse = await httpClient.GetAsync("usersettings");
                okResponse.EnsureSuccessStatusCode();
                DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(UserSettings));
                using (Stream stream = await okResponse.Content.ReadAsStreamAsync())
                {
                    results = deserializer.ReadObject(stream) as UserSettings;
                }
            }
            catch (Exception e)
            {
                TelemetryClient.Instance.LogError(e);
                throw new PilotsHubException("An error occured downloading user settings!", e);
            }
            return results;
        }

        private string ConstructRelativeUri(string relativeUriEndpoint, IDictionary<string,string> uriParameters)
        {
            string relativeUri = relativeUriEndpoint;
            // A null or empty dictionary leaves the endpoint unchanged, for example just "quests".
            if (uriParameters != null && uriParameters.Count > 0)
            {
                relativeUri += "?";
                foreach (KeyValuePair<string, string> parameter in uriParameters)
                {
                    // Each pair is appended as key=value; both callers pass a single pair, giving
                    // for example "quests?build=X".
                    relativeUri = relativeUri + parameter.Key + "=" + parameter.Value;
                }
            }
            return relativeUri;
        }

        /// <summary>
        /// Shared GET path for the list endpoints: it authenticates, requires a 2xx status and
        /// deserializes the body as a JSON array of T. A body that does not cast to T[] yields
        /// null. Exceptions are left for the caller to log and wrap.
        /// </summary>
        private async Task<IEnumerable<T>> DoGet<T>(string relativeUri)
        {
            T[] results;
            HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(ServiceUri);

            await AddAuthenticationHeaderAsync(httpClient);

            HttpResponseMessage okResponse = await httpClient.GetAsync(relativeUri);
            okResponse.EnsureSuccessStatusCode();
            DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(T[]));
            using (Stream stream = await okResponse.Content.ReadAsStreamAsync())
            {
                results = deserializer.ReadObject(stream) as T[];
            }
            return results;
        }

        /// <summary>
        /// This changes the given client's default headers, so it suits the fresh client that each
        /// request creates. A null or empty ticket throws, which the public methods catch and wrap
        /// in PilotsHubException.
        /// </summary>
        private async Task AddAuthenticationHeaderAsync(HttpClient client)
        {
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            string accessToken = await ApplicationModel.UserIdentityService.GetTicketAsync();
            if (!String.IsNullOrEmpty(accessToken))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }
            else
            {
                throw new Exception("Authentication ticket is null or empty");
            }
        }

        /// <summary>
        /// Replaces every occurrence of each image's Name in the description with a data URI built
        /// from its payload: Name "img1" with ImageData "AAA" becomes "data:image/png;base64,AAA".
        /// Images with blank data are skipped, and nothing changes while the description is blank.
        /// </summary>
        public void ReplaceHyperlinksWithImages(PilotContent content)
        {
            if (content.ContentImages != null)
            {
                foreach (ContentImage image in content.ContentImages)
                {
                    if (!string.IsNullOrWhiteSpace(image.ImageData) && !string.IsNullOrWhiteSpace(content.Description))
                    {
                        content.Description = content.Description.Replace(image.Name, string.Format("{0},{1}", @"data:image/png;base64", image.ImageData));
                    }
                }
            }
        }
    }
}

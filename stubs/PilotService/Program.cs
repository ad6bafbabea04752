// Stands in for the pilot web service (PilotService.svc) that the app's PilotService client talks to,
// so the app can run on this machine. It serves announcements, quests and pilots' settings from a JSON
// data file, written with DataContractJsonSerializer exactly as the client reads them.
// Usage: PilotService <prefix> <data file>, for example
//     PilotService http://127.0.0.1:5080/ stubs/PilotService/sample-data.json
using PilotContracts.DataContracts;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace PilotServiceStub
{
    /// <summary>
    /// The content of the data file. The build number of a request does not filter it: every build
    /// gets the same announcements and quests.
    /// </summary>
    [DataContract]
    public class ServiceData
    {
        [DataMember]
        public PilotAlert[] Announcements { get; set; }

        [DataMember]
        public PilotQuest[] Quests { get; set; }

        [DataMember]
        public Pilot[] Pilots { get; set; }
    }

    /// <summary>
    /// A known pilot. A Bearer ticket equal to Account identifies the pilot.
    /// </summary>
    [DataContract]
    public class Pilot
    {
        [DataMember]
        public string Account { get; set; }

        [DataMember]
        public UserSettings Settings { get; set; }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: PilotService <prefix, e.g. http://127.0.0.1:5080/> <data file>");
                return 2;
            }

            ServiceData data;
            using (FileStream stream = File.OpenRead(args[1]))
            {
                data = (ServiceData)new DataContractJsonSerializer(typeof(ServiceData)).ReadObject(stream);
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                listener.Stop();
            };
            Console.WriteLine("listening on {0}", args[0]);
            Console.Out.Flush();

            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    break;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                int status;
                try
                {
                    status = Answer(context, data);
                }
                catch (ObjectDisposedException)
                {
                    // HttpListener already answered the request itself, e.g. 411 for a POST without
                    // a length.
                    status = context.Response.StatusCode;
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    status = 500;
                    TryWriteStatus(context.Response, status);
                }
                Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.RawUrl, status);
                Console.Out.Flush();
            }

            listener.Close();
            return 0;
        }

        private static int Answer(HttpListenerContext context, ServiceData data)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string endpoint = path.Substring(path.LastIndexOf('/') + 1).ToLowerInvariant();

            if (endpoint != "allannouncements" && endpoint != "quests" && endpoint != "usersettings")
            {
                return WriteStatus(response, 404);
            }
            if (request.HttpMethod != "GET")
            {
                response.AddHeader("Allow", "GET");
                return WriteStatus(response, 405);
            }

            Pilot pilot = FindPilot(request.Headers["Authorization"], data);
            if (pilot == null)
            {
                response.AddHeader("WWW-Authenticate", "Bearer");
                return WriteStatus(response, 401);
            }

            switch (endpoint)
            {
                case "allannouncements":
                    return WriteJson(response, typeof(PilotAlert[]), data.Announcements ?? new PilotAlert[0]);
                case "quests":
                    return WriteJson(response, typeof(PilotQuest[]), data.Quests ?? new PilotQuest[0]);
                default:
                    return WriteJson(response, typeof(UserSettings), pilot.Settings ?? new UserSettings());
            }
        }

        /// <summary>
        /// Returns the pilot whose account the "Bearer ticket" header names, or null.
        /// </summary>
        private static Pilot FindPilot(string authorization, ServiceData data)
        {
            const string scheme = "Bearer ";
            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string ticket = authorization.Substring(scheme.Length).Trim();
            return (data.Pilots ?? new Pilot[0]).FirstOrDefault(p =>
                !string.IsNullOrEmpty(p.Account) && string.Equals(p.Account, ticket, StringComparison.OrdinalIgnoreCase));
        }

        private static int WriteJson(HttpListenerResponse response, Type type, object value)
        {
            using (MemoryStream body = new MemoryStream())
            {
                new DataContractJsonSerializer(type).WriteObject(body, value);
                response.StatusCode = 200;
                response.ContentType = "application/json";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body.GetBuffer(), 0, (int)body.Length);
            }
            response.Close();
            return 200;
        }

        private static int WriteStatus(HttpListenerResponse response, int status)
        {
            response.StatusCode = status;
            response.ContentLength64 = 0;
            response.Close();
            return status;
        }

        private static void TryWriteStatus(HttpListenerResponse response, int status)
        {
            try
            {
                WriteStatus(response, status);
            }
            catch (Exception)
            {
                // The response may already be sent or closed.
            }
        }
    }
}

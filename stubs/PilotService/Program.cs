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
                catch (Exception e)
                {
                    // Most likely the client went away while the answer was being written.
                    Console.Error.WriteLine(e);
                    status = 500;
                    context.Response.Abort();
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
                return Respond(response, 404);
            }
            Pilot pilot = FindPilot(request.Headers["Authorization"], data);
            if (pilot == null)
            {
                return Respond(response, 401);
            }

            switch (endpoint)
            {
                case "allannouncements":
                    return Respond(response, 200, typeof(PilotAlert[]), data.Announcements ?? new PilotAlert[0]);
                case "quests":
                    return Respond(response, 200, typeof(PilotQuest[]), data.Quests ?? new PilotQuest[0]);
                default:
                    return Respond(response, 200, typeof(UserSettings), pilot.Settings ?? new UserSettings());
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

        /// <summary>
        /// Sends the status, with the value written by DataContractJsonSerializer as the body when a
        /// type is given, and returns the status.
        /// </summary>
        private static int Respond(HttpListenerResponse response, int status, Type type = null, object value = null)
        {
            using (MemoryStream body = new MemoryStream())
            {
                if (type != null)
                {
                    new DataContractJsonSerializer(type).WriteObject(body, value);
                    response.ContentType = "application/json";
                }
                response.StatusCode = status;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body.GetBuffer(), 0, (int)body.Length);
            }
            response.Close();
            return status;
        }
    }
}

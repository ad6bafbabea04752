/*
 * Runs the service and the app as child processes under dotnet and drives them through their
 * standard streams. ServiceProcess serves a data file on a fresh local port and counts the request
 * lines it prints. AppProcess writes the app's configuration into its own temporary data home and
 * passes the account and build lab through the environment. It sends commands, each followed by a
 * sync line, to learn when a command has run. Screen parses the output of show. Processes holds
 * the shared start, capture, polling and stop helpers, and test parallelization is turned off for
 * the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PilotsHubApp.Tests
{
    /// <summary>The pilot service replacement, started as the README starts it, on a free port.</summary>
    public sealed class ServiceProcess : IDisposable
    {
        /// <summary>
        /// Climbs five directories from the test output folder to the sample data file.
        /// </summary>
        private static readonly string SampleData = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "PilotService", "sample-data.json");

        private readonly Process process;
        /// <summary>
        /// Collects stdout and stderr together; the Processes helpers lock it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// Set only when the data is edited. It is a temporary copy that Dispose deletes.
        /// </summary>
        private readonly string dataFile;

        public ServiceProcess(Func<string, string> editData = null)
        {
            // editData receives the sample JSON text and returns the text to serve, for example
            // with the links blanked.
            if (editData != null)
            {
                dataFile = Path.GetTempFileName();
                File.WriteAllText(dataFile, editData(File.ReadAllText(SampleData)));
            }
            int port = FreePort();
            Endpoint = "http://127.0.0.1:" + port + "/PilotService.svc/";
            // Passes the base address and the data file as arguments. Endpoint adds the service
            // path the app is configured with.
            process = Processes.Start(null, output, "PilotService.dll", "http://127.0.0.1:" + port + "/", dataFile ?? SampleData);
            // Blocks for up to 20 s until "listening on" appears, so no app starts before the port
            // answers.
            Processes.Until(() => Processes.Text(output).Contains("listening on"), () => "The service did not listen: " + Processes.Text(output));
        }

        public string Endpoint { get; private set; }

        /// <summary>How many request lines (printed after answering) hold the text.</summary>
        public int Count(string text)
        {
            // Counts only lines that start with "GET " and contain the text anywhere. A path-only
            // text therefore matches every query, so "/quests" matches "/quests?build=... 200".
            return Processes.Text(output).Split('\n').Count(line => line.StartsWith("GET ") && line.Contains(text));
        }

        public void WaitForRequests(string text, int count)
        {
            Processes.Until(() => Count(text) >= count, () => "Fewer than " + count + " requests for " + text + ":\n" + Processes.Text(output));
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port. Stopping the listener releases the
            // port before it is returned.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Processes.Stop(process);
            if (dataFile != null)
            {
                File.Delete(dataFile);
            }
        }
    }

    /// <summary>
    /// The app, started as the README starts it, with its own data folder and configuration, against the
    /// service (a closed port without one), which it stops when it ends.
    /// </summary>
    public sealed class AppProcess : IDisposable
    {
        /// <summary>The host's answer to a line sent after a command: it runs them in order.</summary>
        private const string Synced = "unknown command: sync";

        private Process process;
        private readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// Kept so that Restart starts the app with the same variables.
        /// </summary>
        private readonly Dictionary<string, string> environment;
        private readonly string dataHome;

        public AppProcess(ServiceProcess service, string account = "pilot@example.com", string buildLab = "10.0.x64fre.pilot.141214-1200",
            string network = "Connected", string mockData = null, string participation = null)
        {
            Service = service;
            // Each app gets a new temporary folder. XDG_DATA_HOME points the app there, and
            // LocalFolder and TempState lie under Packages/PilotsHubApp.
            dataHome = Directory.CreateTempSubdirectory("pilotshub").FullName;
            // The folder is created first because WriteAllText does not create directories.
            Directory.CreateDirectory(LocalFolder);
            // Members in the order DataContractSerializer reads them.
            File.WriteAllText(Path.Combine(LocalFolder, "ApplicationConfiguration.xml"),
                "<ApplicationConfiguration xmlns=\"http://schemas.datacontract.org/2004/07/PilotsHubApp.DataModel\">"
                + "<InitialNetworkStatus>" + network + "</InitialNetworkStatus>"
                + (mockData == null ? "" : "<MockData>" + mockData + "</MockData>")
                // The portal is on this machine too: by default a closed port.
                + "<ParticipationPortalAddress>" + (participation ?? "http://127.0.0.1:" + ServiceProcess.FreePort() + "/") + "</ParticipationPortalAddress>"
                + "<ServiceEndpointIdentity>" + (service == null ? "http://127.0.0.1:" + ServiceProcess.FreePort() + "/" : service.Endpoint) + "</ServiceEndpointIdentity>"
                + "</ApplicationConfiguration>");
            environment = new Dictionary<string, string>
            {
                { "XDG_DATA_HOME", dataHome },
                { "ONLINEID_ACCOUNT", account },
                { "BUILDLABEX", buildLab },
            };
            // The output buffer is kept across restarts, so Output still holds the earlier run's
            // text.
            process = Processes.Start(environment, output, "PilotsHubApp.dll");
        }

        public ServiceProcess Service { get; private set; }

        public string LocalFolder
        {
            get { return Path.Combine(dataHome, "Packages", "PilotsHubApp", "LocalState"); }
        }

        public string Output
        {
            get { return Processes.Text(output); }
        }

        public void Send(string command)
        {
            // Flushes at once so that the host reads the line now.
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        /// <summary>Sends the command and waits until the host has run it; returns what the app printed meanwhile.</summary>
        public string Run(string command)
        {
            // Marks where this command's output starts, so a sync reply from an earlier command is
            // not matched.
            int mark = Output.Length;
            Send(command);
            // The host runs lines in order and answers "sync" as an unknown command, so that
            // answer means the command before it has run.
            Send("sync");
            int end = -1;
            Processes.Until(() => (end = Output.IndexOf(Synced, mark, StringComparison.Ordinal)) >= 0, () => "'" + command + "' did not run:\n" + Output);
            // Returns the text between the mark and the reply, such as the "launch" lines printed
            // by a tap.
            return Output.Substring(mark, end - mark);
        }

        /// <summary>Shows the page until it satisfies the condition (the app loads in the background).</summary>
        public Screen Show(Func<Screen, bool> condition = null)
        {
            Screen screen = null;
            // Each poll runs a fresh show. A null Parse (partial output) or a false condition
            // retries after 100 ms, for up to 20 s.
            Processes.Until(() => (screen = Screen.Parse(Run("show"))) != null && (condition == null || condition(screen)),
                () => "Not shown:\n" + Output);
            return screen;
        }

        public string WaitFor(Func<string, bool> condition, string what)
        {
            // Returns the whole output, not only the part that matched.
            Processes.Until(() => condition(Output), () => "No " + what + ":\n" + Output);
            return Output;
        }

        public int WaitForExit()
        {
            // The timed wait fails the test after 20 s. The untimed WaitForExit that follows waits
            // for the redirected output handlers to finish.
            Assert.True(process.WaitForExit(20000), "The app did not end:\n" + Output);
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>Quits, then starts the app again on the same data folder.</summary>
        public void Restart()
        {
            // Uses Send because quit ends the host before it could answer a sync line.
            Send("quit");
            WaitForExit();
            // Same environment and data home, so the LocalFolder files persist and the output
            // keeps appending.
            process = Processes.Start(environment, output, "PilotsHubApp.dll");
        }

        public string ReadLog(string fileName)
        {
            var folder = Path.Combine(dataHome, "Packages", "PilotsHubApp", "TempState");
            // Log files sit in subfolders of TempState. All files with the name are joined with
            // newlines, and an empty string is returned before the folder exists.
            return !Directory.Exists(folder) ? "" : string.Join("\n", Directory.GetFiles(folder, fileName, SearchOption.AllDirectories).Select(File.ReadAllText));
        }

        /// <summary>Waits until the log files of that name hold the text (the app flushes its log every 500 ms).</summary>
        public string WaitForLog(string fileName, string text)
        {
            // Reads the files again after the wait so the caller gets the full text.
            Processes.Until(() => ReadLog(fileName).Contains(text), () => fileName + " never held '" + text + "':\n" + ReadLog(fileName));
            return ReadLog(fileName);
        }

        public void Dispose()
        {
            // Stops the app, then the service (which may be null), then deletes the data home
            // recursively.
            Processes.Stop(process);
            Service?.Dispose();
            Directory.Delete(dataHome, true);
        }
    }

    /// <summary>What `show` printed: the page's name, its named texts ("name: text" lines) and its data as JSON.</summary>
    public sealed class Screen
    {
        /// <summary>
        /// The root of show's JSON, cloned so it outlives its parsed document.
        /// </summary>
        private JsonElement data;

        public string Page { get; private set; }

        public Dictionary<string, string> Texts { get; private set; }

        /// <summary>The hub with announcements, alerts, quests and the pilot's settings loaded.</summary>
        public bool HubLoaded
        {
            get
            {
                // The settings must be a JSON object, and all three lists must have at least one
                // title.
                return Page == "HubPage" && Get("ResourcesHubViewModel.UserSettings").ValueKind == JsonValueKind.Object
                    && new[] { "AnnouncementsHubViewModel.Announcements", "AlertsHubViewModel.Announcements", "QuestsHubViewModel.Quests" }.All(list => Titles(list).Any());
            }
        }

        /// <summary>The data at a dotted path: a string as it is, other values as JSON, null when not there.</summary>
        public string Value(string path)
        {
            var element = Get(path);
            // For example, a numeric Id 201 gives "201", a bool gives "true", JSON null gives
            // "null" and a missing path gives null.
            return element.ValueKind == JsonValueKind.String ? element.GetString()
                : element.ValueKind == JsonValueKind.Undefined ? null : element.GetRawText();
        }

        public string[] Titles(string path)
        {
            var list = Get(path);
            // Each item must have a string Title. A missing or non-array value gives an empty
            // array.
            return list.ValueKind != JsonValueKind.Array ? new string[0] : list.EnumerateArray().Select(item => item.GetProperty("Title").GetString()).ToArray();
        }

        /// <summary>Null unless the text holds one whole `show`.</summary>
        public static Screen Parse(string printed)
        {
            // Trims carriage returns left by Windows line endings.
            var lines = printed.Split('\n').Select(line => line.TrimEnd('\r')).ToList();
            // The JSON part begins at the first line that is exactly "{" or "null".
            int json = lines.FindIndex(line => line == "{" || line == "null");
            // The page name is the last single-word line above the JSON. A json index below 1
            // leaves no room for a name, for example when the output starts with "{".
            int page = json < 1 ? -1 : lines.FindLastIndex(json - 1, line => Regex.IsMatch(line, @"^\w+$"));
            if (page < 0)
            {
                return null;
            }
            // Lines between the name and the JSON that contain ": " become texts, keyed by the
            // part before the first ": ". A repeated name makes ToDictionary throw.
            var texts = lines.Skip(page + 1).Take(json - page - 1).Where(line => line.Contains(": "))
                .ToDictionary(line => line.Substring(0, line.IndexOf(": ")), line => line.Substring(line.IndexOf(": ") + 2));
            try
            {
                // Everything from the JSON line to the end is parsed. Incomplete output throws a
                // JsonException and gives null, so Show polls again.
                using (var document = JsonDocument.Parse(string.Join("\n", lines.Skip(json))))
                {
                    // Clones before the document is disposed, because its elements would be
                    // unusable afterwards.
                    return new Screen { Page = lines[page], Texts = texts, data = document.RootElement.Clone() };
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private JsonElement Get(string path)
        {
            var element = data;
            foreach (var name in path.Split('.'))
            {
                // Each dotted segment descends one object level. A non-object or a missing name
                // gives the default (Undefined) element, so "Quest.Id" reads data.Quest.Id.
                if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out element))
                {
                    return default(JsonElement);
                }
            }
            return element;
        }
    }

    internal static class Processes
    {
        public static Process Start(IDictionary<string, string> environment, StringBuilder output, string assembly, params string[] args)
        {
            // dotnet runs the assembly from the test output folder, followed by the given
            // arguments.
            var info = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, assembly) }.Concat(args))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // A null environment leaves the inherited variables unchanged.
            foreach (var pair in environment ?? new Dictionary<string, string>())
            {
                info.Environment[pair.Key] = pair.Value;
            }
            var process = new Process { StartInfo = info };
            // One handler serves both streams, and it locks because the events arrive on separate
            // threads. A null Data marks the end of a stream and is skipped.
            DataReceivedEventHandler append = (sender, e) =>
            {
                if (e.Data != null)
                {
                    lock (output)
                    {
                        output.AppendLine(e.Data);
                    }
                }
            };
            process.OutputDataReceived += append;
            process.ErrorDataReceived += append;
            process.Start();
            // Asynchronous reading can only begin after Start.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static string Text(StringBuilder output)
        {
            lock (output)
            {
                return output.ToString();
            }
        }

        /// <summary>Polls the condition for 20 s; then fails with the message.</summary>
        public static void Until(Func<bool> condition, Func<string> failure)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                // The deadline is checked before each 100 ms sleep, and failure() supplies the
                // assertion message.
                Assert.True(DateTime.UtcNow < deadline, failure());
                Thread.Sleep(100);
            }
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited)
            {
                // Passing true kills the whole process tree, not just the dotnet host.
                process.Kill(true);
                process.WaitForExit();
            }
        }
    }
}

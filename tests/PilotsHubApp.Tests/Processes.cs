using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// The pilot service replacement, started as the README starts it, on a free port of this machine.
    /// </summary>
    public sealed class ServiceProcess : IDisposable
    {
        public static readonly string SampleData = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "PilotService", "sample-data.json");

        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public ServiceProcess(string dataFile = null)
        {
            Port = FreePort();
            process = Processes.Start("PilotService.dll", new[] { "http://127.0.0.1:" + Port + "/", dataFile ?? SampleData }, null, output);
            Processes.WaitFor(output, o => o.Contains("listening on"), "the service to listen");
        }

        public int Port { get; private set; }

        public string Endpoint
        {
            get { return "http://127.0.0.1:" + Port + "/PilotService.svc/"; }
        }

        /// <summary>The lines the service printed, one per request answered.</summary>
        public string[] Requests
        {
            get { return Processes.Lines(output).Where(line => line.StartsWith("GET ")).ToArray(); }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Processes.Stop(process);
        }
    }

    /// <summary>
    /// The app, started as the README starts it, with its own data folder and configuration; the test
    /// types the host's commands and reads what it prints.
    /// </summary>
    public sealed class AppProcess : IDisposable
    {
        private Process process;
        private readonly StringBuilder output = new StringBuilder();
        private readonly Dictionary<string, string> environment;

        public AppProcess(string configuration, string account = "pilot@example.com", string buildLab = "10.0.x64fre.pilot.141214-1200", string dataHome = null)
        {
            DataHome = dataHome ?? Directory.CreateTempSubdirectory("pilotshub").FullName;
            Directory.CreateDirectory(LocalFolder);
            if (configuration != null)
            {
                File.WriteAllText(Path.Combine(LocalFolder, "ApplicationConfiguration.xml"), configuration);
            }
            environment = new Dictionary<string, string>
            {
                { "XDG_DATA_HOME", DataHome },
                { "ONLINEID_ACCOUNT", account },
                { "BUILDLABEX", buildLab },
            };
            process = Processes.Start("PilotsHubApp.dll", new string[0], environment, output);
        }

        public string DataHome { get; private set; }

        public string LocalFolder
        {
            get { return Path.Combine(DataHome, "Packages", "PilotsHubApp", "LocalState"); }
        }

        public string TempFolder
        {
            get { return Path.Combine(DataHome, "Packages", "PilotsHubApp", "TempState"); }
        }

        public string Output
        {
            get { lock (output) { return output.ToString(); } }
        }

        /// <summary>The app's configuration file, members in the order DataContractSerializer reads them.</summary>
        public static string Configuration(string endpoint, string network = "Connected", string mockData = null, string participation = null)
        {
            return "<ApplicationConfiguration xmlns=\"http://schemas.datacontract.org/2004/07/PilotsHubApp.DataModel\">"
                + "<InitialNetworkStatus>" + network + "</InitialNetworkStatus>"
                + (mockData == null ? "" : "<MockData>" + mockData + "</MockData>")
                + (participation == null ? "" : "<ParticipationPortalAddress>" + participation + "</ParticipationPortalAddress>")
                + "<ServiceEndpointIdentity>" + endpoint + "</ServiceEndpointIdentity>"
                + "</ApplicationConfiguration>";
        }

        public void Send(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// Sends the command until what it prints satisfies the condition (the app loads in the
        /// background); returns that output.
        /// </summary>
        public string Until(Func<string, bool> condition, string command = "show")
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                int mark = Output.Length;
                Send(command);
                Thread.Sleep(300);
                string printed = Output.Substring(mark);
                if (condition(printed))
                {
                    return printed;
                }
                Assert.True(DateTime.UtcNow < deadline, "The app never printed what was awaited after '" + command + "'. It printed:\n" + Output);
            }
        }

        /// <summary>Waits until all the app printed satisfies the condition.</summary>
        public string WaitFor(Func<string, bool> condition, string what)
        {
            return Processes.WaitFor(output, condition, what);
        }

        /// <summary>Quits and waits for the app to end; returns its exit code.</summary>
        public int Quit()
        {
            if (!process.HasExited)
            {
                Send("quit");
            }
            Assert.True(process.WaitForExit(20000), "The app did not end");
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>Starts the app again on the same data folder.</summary>
        public void Restart()
        {
            Quit();
            process = Processes.Start("PilotsHubApp.dll", new string[0], environment, output);
        }

        public string ReadLog(string fileName)
        {
            var files = Directory.GetFiles(TempFolder, fileName, SearchOption.AllDirectories);
            return string.Join("\n", files.Select(File.ReadAllText));
        }

        public void Dispose()
        {
            Processes.Stop(process);
            Directory.Delete(DataHome, true);
        }
    }

    internal static class Processes
    {
        public static Process Start(string assembly, string[] args, IDictionary<string, string> environment, StringBuilder output)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, assembly));
            foreach (var arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            if (environment != null)
            {
                foreach (var pair in environment)
                {
                    info.Environment[pair.Key] = pair.Value;
                }
            }
            var process = new Process { StartInfo = info };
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
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static string WaitFor(StringBuilder output, Func<string, bool> condition, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                string text;
                lock (output)
                {
                    text = output.ToString();
                }
                if (condition(text))
                {
                    return text;
                }
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for " + what + ". Printed:\n" + text);
                Thread.Sleep(100);
            }
        }

        public static string[] Lines(StringBuilder output)
        {
            lock (output)
            {
                return output.ToString().Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
            }
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited)
            {
                process.Kill(true);
                process.WaitForExit();
            }
        }
    }
}

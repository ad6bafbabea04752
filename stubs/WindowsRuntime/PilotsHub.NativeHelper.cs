// Stands in for the native helper component: PilotsHub.NativeHelper.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace PilotsHub.NativeHelper
{
    public sealed class NativeWrapper
    {
        /// <summary>
        /// $BUILDLABEX when set, else build.revision.&lt;arch&gt;fre.&lt;os&gt;.yyMMdd-HHmm of the running OS.
        /// </summary>
        public string BuildLabString
        {
            get
            {
                var buildLab = Environment.GetEnvironmentVariable("BUILDLABEX");
                if (!string.IsNullOrEmpty(buildLab))
                {
                    return buildLab;
                }
                var version = Environment.OSVersion.Version;
                return string.Join(".",
                    Math.Max(version.Build, 0).ToString(CultureInfo.InvariantCulture),
                    Math.Max(version.Revision, 0).ToString(CultureInfo.InvariantCulture),
                    RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant() + "fre",
                    OperatingSystemName(),
                    DateTime.Now.ToString("yyMMdd-HHmm", CultureInfo.InvariantCulture));
            }
        }

        public void AllowShellToSetForegroundWindow()
        {
        }

        private static string OperatingSystemName()
        {
            return OperatingSystem.IsLinux() ? "linux"
                : OperatingSystem.IsMacOS() ? "macos"
                : OperatingSystem.IsWindows() ? "windows"
                : OperatingSystem.IsFreeBSD() ? "freebsd"
                : "unknown";
        }
    }
}

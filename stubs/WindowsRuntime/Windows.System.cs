// Stands in for the Windows Runtime: Windows.System. The host opens what is launched.
using System;
using System.Threading.Tasks;

namespace Windows.System
{
    public static class Launcher
    {
        /// <summary>Prints "launch &lt;uri&gt;" on standard output and answers true.</summary>
        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            Console.Out.WriteLine("launch " + uri.OriginalString);
            return Task.FromResult(true);
        }
    }
}

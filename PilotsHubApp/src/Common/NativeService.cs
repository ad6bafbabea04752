/*
 * Exposes a lazily created, thread-safe single instance that calls into NativeWrapper. It reads
 * the build lab string once and caches it, and it lets the shell set the foreground window.
 */
namespace PilotsHubApp.Common
{
    using System;
    using PilotsHub.NativeHelper;
    using PilotsHubApp.DataModel;

    public class NativeService : INativeService
    {
        private string buildLabString;
        private NativeWrapper nativeWinRTWrapper;

        private static Lazy<NativeService> instance = new Lazy<NativeService>(() => new NativeService(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        public static INativeService Instance
        {
            get { return instance.Value; }
        }

        public string BuildLabString
        {
            get
            {
                if (this.buildLabString == null)
                {
                    // The wrapper created here is not stored, so a later
                    // AllowShellToSetForegroundWindow call still creates its own wrapper.
                    NativeWrapper wrapper = this.nativeWinRTWrapper ?? new NativeWrapper();
                    this.buildLabString = wrapper.BuildLabString;
                }

                return this.buildLabString;
            }
        }

        public void AllowShellToSetForegroundWindow()
        {
            try
            {
                // Keeps the wrapper after its first use so later calls reuse it. Any failure is
                // logged as an error instead of being thrown to the caller.
                NativeWrapper wrapper = this.nativeWinRTWrapper ?? (this.nativeWinRTWrapper = new NativeWrapper());
                wrapper.AllowShellToSetForegroundWindow();
            }
            catch (Exception e)
            {
                AppLogger.LogError("Allowing shell to set foreground window failed!", e);
            }
        }
    }
}

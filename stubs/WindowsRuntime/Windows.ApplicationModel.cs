// Stands in for the Windows Runtime: Windows.ApplicationModel.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    /// <summary>The running app's package: the entry assembly and its output folder.</summary>
    public sealed class Package
    {
        private static readonly Lazy<Package> current = new Lazy<Package>(() => new Package());

        private Package()
        {
            Id = new PackageId();
            // Here this is the app's base directory, not a package install folder as on Windows.
            InstalledLocation = new StorageFolder(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
        }

        public static Package Current
        {
            get { return current.Value; }
        }

        public PackageId Id { get; }

        public StorageFolder InstalledLocation { get; }
    }

    public sealed class PackageId
    {
        internal PackageId()
        {
            // Here the version comes from the entry assembly, with each part clamped to 0–65535,
            // so a missing part reported as -1 becomes 0. On Windows it is the package manifest's
            // version.
            var version = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0, 0);
            Version = new PackageVersion
            {
                Major = Part(version.Major),
                Minor = Part(version.Minor),
                Build = Part(version.Build),
                Revision = Part(version.Revision),
            };
        }

        public PackageVersion Version { get; }

        private static ushort Part(int value)
        {
            return (ushort)Math.Clamp(value, 0, ushort.MaxValue);
        }
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class SuspendingEventArgs
    {
        internal SuspendingEventArgs()
        {
            SuspendingOperation = new SuspendingOperation();
        }

        public SuspendingOperation SuspendingOperation { get; }
    }

    /// <summary>A suspension; it ends when it was raised and every deferral taken is complete.</summary>
    public sealed class SuspendingOperation
    {
        private readonly TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private int pending = 1;

        internal SuspendingOperation()
        {
        }

        internal Task Completion
        {
            get { return completion.Task; }
        }

        /// <summary>
        /// No Deadline property here, unlike the Windows Runtime SuspendingOperation.
        /// </summary>
        public SuspendingDeferral GetDeferral()
        {
            Interlocked.Increment(ref pending);
            return new SuspendingDeferral(this);
        }

        internal void Release()
        {
            if (Interlocked.Decrement(ref pending) == 0)
            {
                completion.TrySetResult(true);
            }
        }
    }

    public sealed class SuspendingDeferral
    {
        private SuspendingOperation operation;

        internal SuspendingDeferral(SuspendingOperation operation)
        {
            this.operation = operation;
        }

        public void Complete()
        {
            Interlocked.Exchange(ref operation, null)?.Release();
        }
    }
}

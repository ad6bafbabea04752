// Stands in for the Windows Runtime: Windows.Storage, over real files. The calls finish synchronously.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Windows.Storage.FileProperties;
using IOPath = System.IO.Path;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists,
    }

    /// <summary>
    /// The app's folders: $XDG_DATA_HOME (default ~/.local/share)/Packages/&lt;app&gt;/LocalState, RoamingState
    /// and TempState, created on first use.
    /// </summary>
    public sealed class ApplicationData
    {
        private static readonly Lazy<ApplicationData> current = new Lazy<ApplicationData>(() => new ApplicationData());

        private readonly string root;

        private ApplicationData()
        {
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(dataHome))
            {
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            }
            var app = Assembly.GetEntryAssembly()?.GetName().Name ?? "App";
            root = Path.Combine(dataHome, "Packages", app);
        }

        public static ApplicationData Current
        {
            get { return current.Value; }
        }

        public StorageFolder LocalFolder
        {
            get { return Folder("LocalState"); }
        }

        public StorageFolder RoamingFolder
        {
            get { return Folder("RoamingState"); }
        }

        public StorageFolder TemporaryFolder
        {
            get { return Folder("TempState"); }
        }

        private StorageFolder Folder(string name)
        {
            var path = Path.Combine(root, name);
            Directory.CreateDirectory(path);
            return new StorageFolder(path);
        }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>Fails with FileNotFoundException when there is no such folder.</summary>
        public static Task<StorageFolder> GetFolderFromPathAsync(string path)
        {
            return Completed(() =>
            {
                if (!Directory.Exists(path))
                {
                    throw new FileNotFoundException("The folder does not exist.", path);
                }
                return new StorageFolder(path);
            });
        }

        public Task<StorageFolder> CreateFolderAsync(string desiredName)
        {
            return CreateFolderAsync(desiredName, CreationCollisionOption.FailIfExists);
        }

        public Task<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption options)
        {
            return Completed(() =>
            {
                var path = Target(desiredName, options);
                // ReplaceExisting keeps an existing folder and its contents here, where the
                // Windows Runtime replaces it with an empty one.
                Directory.CreateDirectory(path);
                return new StorageFolder(path);
            });
        }

        /// <summary>Creates an empty file; fails when the name is taken.</summary>
        public Task<StorageFile> CreateFileAsync(string desiredName)
        {
            return Completed(() =>
            {
                var path = Target(desiredName, CreationCollisionOption.FailIfExists);
                new FileStream(path, FileMode.CreateNew, FileAccess.Write).Dispose();
                return new StorageFile(path);
            });
        }

        public Task<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            return Completed<IReadOnlyList<StorageFile>>(() => Directory.GetFiles(Path).Select(path => new StorageFile(path)).ToList());
        }

        public Task<IReadOnlyList<StorageFolder>> GetFoldersAsync()
        {
            return Completed<IReadOnlyList<StorageFolder>>(() => Directory.GetDirectories(Path).Select(path => new StorageFolder(path)).ToList());
        }

        /// <summary>Deletes the folder and everything in it.</summary>
        public Task DeleteAsync()
        {
            return Completed(() =>
            {
                Directory.Delete(Path, true);
                return true;
            });
        }

        public Task<Stream> OpenStreamForWriteAsync(string desiredName, CreationCollisionOption creationCollisionOption)
        {
            return Completed<Stream>(() =>
            {
                var path = Target(desiredName, creationCollisionOption);
                // GenerateUniqueName and FailIfExists both map to CreateNew, so a taken name fails
                // with an IOException here. For GenerateUniqueName the Windows Runtime would
                // instead open a new, numbered file.
                var mode = creationCollisionOption == CreationCollisionOption.ReplaceExisting ? FileMode.Create
                    : creationCollisionOption == CreationCollisionOption.OpenIfExists ? FileMode.OpenOrCreate
                    : FileMode.CreateNew;
                return new FileStream(path, mode, FileAccess.ReadWrite, FileShare.Read);
            });
        }

        /// <summary>The path for an item of that name; FailIfExists throws when it is taken.</summary>
        private string Target(string desiredName, CreationCollisionOption option)
        {
            var path = IOPath.Combine(Path, desiredName);
            if (!Exists(path))
            {
                return path;
            }
            if (option == CreationCollisionOption.FailIfExists)
            {
                throw new IOException("Cannot create '" + path + "' because it already exists.");
            }
            // GenerateUniqueName also ends up here and returns the taken name, where the Windows
            // Runtime would pick a new name with a number added.
            return path;
        }

        private static bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        internal static Task<T> Completed<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenStreamForReadAsync()
        {
            return StorageFolder.Completed<Stream>(() => new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        public Task<BasicProperties> GetBasicPropertiesAsync()
        {
            return StorageFolder.Completed(() => new BasicProperties((ulong)new FileInfo(Path).Length));
        }

        public Task DeleteAsync()
        {
            return StorageFolder.Completed(() =>
            {
                File.Delete(Path);
                return true;
            });
        }
    }

    public static class FileIO
    {
        public static Task AppendTextAsync(StorageFile file, string contents)
        {
            return StorageFolder.Completed(() =>
            {
                File.AppendAllText(file.Path, contents);
                return true;
            });
        }

        public static Task AppendLinesAsync(StorageFile file, IEnumerable<string> lines)
        {
            return StorageFolder.Completed(() =>
            {
                File.AppendAllLines(file.Path, lines);
                return true;
            });
        }
    }
}

using PilotsHubApp.DataModel;
using Windows.Storage;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace PilotsHubApp.Common
{
    /// <summary>
    /// Storage abstraction service.
    /// </summary>
    public class StorageService : IStorageService
    {
        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static Lazy<StorageService> instance = new Lazy<StorageService>(() => { return new StorageService(); }, LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static IStorageService Instance
        {
            get
            {
                // ExecutionAndPublication ensures only one instance is built even if several
                // threads read Instance at the same time.
                return instance.Value;
            }
        }

        /// <summary>
        /// Cleans up the temporary folders if it exceed the specified size.
        /// </summary>
        /// <returns>The task object.</returns>
        public async Task CleanupTempFoldersAsync(ulong maximumFileSizeBytes)
        {
            // Counts every file under the temporary folder, including nested folders, so the limit
            // applies to the whole temporary area rather than its top level.
            ulong totalFileSize = await this.PerformRecursiveSizeCountAsync(ApplicationData.Current.TemporaryFolder);

            // The limit is exclusive: a total exactly equal to maximumFileSizeBytes is kept.
            // Passing zero empties the area whenever it holds any byte.
            if (totalFileSize > maximumFileSizeBytes)
            {
                // Everything is deleted, not just enough to get under the limit; the temporary
                // folder itself stays.
                await this.PerformRecursiveCleanupAsync(ApplicationData.Current.TemporaryFolder);
            }
        }

        /// <summary>
        /// Creates a temporary folder with the given name.
        /// </summary>
        /// <param name="desiredName">The desired name of the temporary folder.</param>
        /// <returns>A task with the path of the created folder.</returns>
        public async Task<string> CreateTempFolderAsync(string desiredName)
        {
            // CreateFolderAsync without a collision option fails if a folder with this name
            // already exists in the temporary folder.
            StorageFolder taskFolder = await ApplicationData.Current.TemporaryFolder.CreateFolderAsync(desiredName);
            return taskFolder.Path;
        }

        /// <summary>
        /// Gets the location where the folder is stored.
        /// </summary>
        /// <param name="desiredLocation">The desired location.</param>
        /// <returns>The path matching the storage location.</returns>
        public string GetStorageLocation(StorageLocation desiredLocation)
        {
            switch (desiredLocation)
            {
                case StorageLocation.InstalledLocation:
                    return Windows.ApplicationModel.Package.Current.InstalledLocation.Path;

                case StorageLocation.LocalFolder:
                    return ApplicationData.Current.LocalFolder.Path;

                case StorageLocation.RoamingFolder:
                    return ApplicationData.Current.RoamingFolder.Path;

                case StorageLocation.TemporaryFolder:
                    return ApplicationData.Current.TemporaryFolder.Path;

                default:
                    // Unknown locations give null instead of throwing.
                    return null;
            }
        }

        /// <summary>
        /// Opens a stream for reading the file with the given path and return it.
        /// Use the extension methods to work directly on the stream.
        /// </summary>
        /// <param name="filePath">The path of the file to read.</param>
        /// <returns>The opened stream.</returns>
        public async Task<Stream> OpenStreamForReadAsync(string filePath)
        {
            if (filePath != null)
            {
                string folderName = Path.GetDirectoryName(filePath);
                StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(folderName);
                var files = await folder.GetFilesAsync();

                // The file is found by listing the folder and comparing full paths
                // case-insensitively, so a path that differs from the stored one only in letter
                // case still matches.
                var file = files.FirstOrDefault(item => string.Equals(item.Path, filePath, StringComparison.OrdinalIgnoreCase));

                if (file != null)
                {
                    return await file.OpenStreamForReadAsync();
                }
            }

            // A null path or a file missing from its folder yields null rather than an exception;
            // callers must check the result.
            return null;
        }

        /// <summary>
        /// Opens a stream for writing the file with the given path and return it.
        /// Use the extension methods to work directly on the stream.
        /// </summary>
        /// <param name="filePath">The path of the file to write.</param>
        /// <returns>The opened stream.</returns>
        public async Task<Stream> OpenStreamForWriteAsync(string filePath)
        {
            string folderName = Path.GetDirectoryName(filePath);
            string fileName = Path.GetFileName(filePath);

            // The folder must already exist; only the file is created here.
            StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(folderName);

            // ReplaceExisting truncates any file already at this path, so the stream always starts
            // from an empty file.
            return await folder.OpenStreamForWriteAsync(fileName, CreationCollisionOption.ReplaceExisting);
        }

        /// <summary>
        /// Performs a recursive size count on the given folder.
        /// </summary>
        /// <param name="parentFolder">The parent folder.</param>
        /// <returns>The task with the total file size.</returns>
        private async Task<ulong> PerformRecursiveSizeCountAsync(StorageFolder parentFolder)
        {
            // Sizes are summed as ulong to match BasicProperties.Size; subfolders add only their
            // files' bytes, never a size of their own.
            ulong totalFilesSize = 0;

            foreach (var folder in await parentFolder.GetFoldersAsync())
            {
                totalFilesSize += await this.PerformRecursiveSizeCountAsync(folder);
            }

            foreach (var file in await parentFolder.GetFilesAsync())
            {
                var properties = await file.GetBasicPropertiesAsync();
                totalFilesSize += properties.Size;
            }

            return totalFilesSize;
        }

        /// <summary>
        /// Performs a recursive cleanup on the given folder.
        /// </summary>
        /// <param name="parentFolder">The parent folder.</param>
        /// <returns>The task instance.</returns>
        private async Task PerformRecursiveCleanupAsync(StorageFolder parentFolder)
        {
            foreach (var folder in await parentFolder.GetFoldersAsync())
            {
                // Children are emptied before the folder is deleted, so each DeleteAsync call only
                // ever sees an empty folder.
                await this.PerformRecursiveCleanupAsync(folder);

                await folder.DeleteAsync();
            }

            foreach (var file in await parentFolder.GetFilesAsync())
            {
                await file.DeleteAsync();
            }
        }
    }
}

/*
 * Tests StorageService's temporary folder limit and its handling of missing files. The folder is
 * filled with 15 bytes in all, and CleanupTempFoldersAsync runs first with a limit equal to that
 * total, then with one byte less. The first run keeps every file, and the second empties the
 * folder but keeps it. A read of a file never written must return null.
 */
using System.IO;
using System.Threading.Tasks;
using PilotsHubApp.Common;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// StorageService's temporary folder limit and missing files.
    /// </summary>
    public class StorageRulesTests : AppState
    {
        [Fact]
        public async Task CleanupTempFolders_KeepsATotalEqualToTheLimitAndEmptiesTheFolderOverIt()
        {
            // 10 bytes at the top and 5 in a nested folder: 15 in all.
            var nested = Directory.CreateDirectory(Path.Combine(TempFolder, "PilotsHubLog.old")).FullName;
            // The ten characters are ASCII, so this file adds exactly 10 bytes to the total.
            File.WriteAllText(Path.Combine(TempFolder, "top.txt"), "0123456789");
            File.WriteAllText(Path.Combine(nested, "PilotsHubLog.txt"), "01234");

            // The total of 15 equals the limit and is not over it, so both files, counted across
            // subfolders, stay.
            await StorageService.Instance.CleanupTempFoldersAsync(15);
            Assert.Equal(2, Directory.GetFiles(TempFolder, "*", SearchOption.AllDirectories).Length);

            // 15 is over 14, so everything goes, including the nested folder, while TempFolder
            // itself remains.
            await StorageService.Instance.CleanupTempFoldersAsync(14);
            Assert.True(Directory.Exists(TempFolder));
            Assert.Empty(Directory.GetFileSystemEntries(TempFolder));
        }

        [Fact]
        public async Task OpenStreamForRead_MissingFileGivesNull()
        {
            // Nothing in this test writes PilotQuests.xml, so the call must return null rather
            // than throw.
            var stream = await StorageService.Instance.OpenStreamForReadAsync(Path.Combine(LocalFolder, "PilotQuests.xml"));

            Assert.Null(stream);
        }
    }
}

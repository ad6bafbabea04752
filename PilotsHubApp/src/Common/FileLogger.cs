namespace PilotsHubApp.Common
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Windows.Storage;
    using PilotsHubApp.DataModel;

    /// <summary>
    /// Buffers log lines in memory and writes them in batches to files in a folder under the app's
    /// temporary storage; every message goes to the Info file and non-Info messages also go to a
    /// per-level file.
    /// </summary>
    internal class FileLogger : IFileLogger
    {
        /// <summary>
        /// Static, so all FileLogger instances share one flush at a time, which keeps two flushes
        /// from creating or appending to the same files at once.
        /// </summary>
        private static SemaphoreSlim flushSemaphore = new SemaphoreSlim(1);
        private ConcurrentQueue<LogMessage> messages;
        private string timeLoggerCreated;
        private StorageFolder storageFolder;
        private Dictionary<string, StorageFile> storageFiles;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileLogger"/> class.
        /// </summary>
        public FileLogger()
        {
            // The sortable pattern gives a value such as 2014-05-01T13:45:10; its colons are
            // invalid in file names and are replaced below, so the folder name becomes something
            // like PilotsHubLog.2014-05-01T13.45.10.
            this.timeLoggerCreated = DateTime.Now.ToString(new DateTimeFormatInfo().SortableDateTimePattern, CultureInfo.InvariantCulture);
            foreach (var invalidChar in Path.GetInvalidFileNameChars())
            {
                this.timeLoggerCreated = this.timeLoggerCreated.Replace(invalidChar, '.');
            }

            this.messages = new ConcurrentQueue<LogMessage>();
            this.storageFiles = new Dictionary<string, StorageFile>(StringComparer.OrdinalIgnoreCase);
            // Starts the periodic flush as soon as the logger exists, so messages logged before
            // any explicit flush still reach disk.
            this.FlushMessagesOnBackgroundThread();
        }

        /// <summary>
        /// Gets the info log level.
        /// </summary>
        public string InfoLogLevel
        {
            get { return "Info"; }
        }
 
        private void FlushMessagesOnBackgroundThread()
        {
            // The loop never exits, so this logger keeps flushing every 500 ms for as long as the
            // process lives.
            Task.Factory.StartNew(async () =>
           {
               while (true)
               {
                   await Task.Delay(500);
                   try
                   {
                       await FlushMessagesAsync();
                   }
                   catch (Exception)
                   {
                       // A failed flush must not end the loop, so later messages are still written.
                   }
               }
           });
        }

        public async Task FlushMessagesAsync()
        {
            // Serializes the background flush with explicit callers of this method.
            await flushSemaphore.WaitAsync();
            try
            {
                // Creates the Info file even when the queue is empty, so the log folder and
                // general file exist after the first flush.
                await EnsureLogFileCreated(this.InfoLogLevel);

                // Flush all messages from our queue into a temporary holding queue
                var allMessages = new Queue<LogMessage>();
                LogMessage message;
                // Drains only what is queued now; messages logged during the writes below wait for
                // the next flush.
                while (this.messages.TryDequeue(out message))
                {
                    allMessages.Enqueue(message);
                }

                if (allMessages.Any())
                {
                    List<string> allMessageText = new List<string>();

                    // Flush the current batch to our rotating files
                    foreach (var m in allMessages)
                    {
                        var messageText = m.ToString();

                        // If this is not an info-level message, we'll first write it to the specific
                        // log file all by itself, and separately append it to the general Info log file as well.
                        if (!m.Level.Equals(this.InfoLogLevel, StringComparison.OrdinalIgnoreCase))
                        {
                           await EnsureLogFileCreated(m.Level);
                           // Each non-Info message gets its own append to its level file, while
                           // the Info file is written once per batch below.
                           await FileIO.AppendTextAsync(this.storageFiles[m.Level], messageText + Environment.NewLine); 
                        }

                        allMessageText.Add(messageText);
                    }

                    // Write all messages to the general Info log file
                    await FileIO.AppendLinesAsync(this.storageFiles[this.InfoLogLevel], allMessageText);
                }
            }
            finally
            {
                flushSemaphore.Release();
            }
        }

        /// <summary>
        /// The folder is opened with OpenIfExists, but files are created with the default collision
        /// option, so a second logger built in the same second would fail to create a name that
        /// already exists.
        /// </summary>
        private async Task EnsureLogFileCreated(string level)
        {
            if (this.storageFolder == null)
            {
                this.storageFolder = await ApplicationData.Current.TemporaryFolder.CreateFolderAsync("PilotsHubLog." + this.timeLoggerCreated, CreationCollisionOption.OpenIfExists);
            }

            if (!this.storageFiles.ContainsKey(level))
            {
                // The dictionary ignores case, as the file name does, so "error" and "Error" share
                // one entry and one file.
                this.storageFiles[level] = await this.storageFolder.CreateFileAsync(GenerateLogFileName(level));
            }
        }

        private string GenerateLogFileName(string level)
        {
            // Info maps to PilotsHubLog.txt; any other level is upper-cased, so "Warning" gives
            // PilotsHubLog.WARNING.txt.
            string categoryName = level.Equals(this.InfoLogLevel, StringComparison.OrdinalIgnoreCase) ? string.Empty : "." + level.ToUpperInvariant();
            return string.Format(CultureInfo.InvariantCulture, "PilotsHubLog{0}.txt", categoryName);
        }

        /// <summary>
        /// Logs a message
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void Log(string level, string message, params object[] args)
        {
            // Only queues the message; nothing is written until the next flush.
            this.messages.Enqueue(new LogMessage(level, message, args));
        }
    }
}

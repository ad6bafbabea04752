/*
 * Keeps one static dictionary of session state, keyed by "Frame-" plus each frame's registered
 * key. Every page shown in a frame gets the same inner dictionary, so one page can read what
 * another stored. RestoreAsync replaces the whole outer dictionary with one read from the local
 * folder, so dictionaries handed out before the restore are no longer part of the current state.
 * Any failure while restoring surfaces as a SuspensionManagerException wrapping the cause.
 */
namespace PilotsHubApp.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using PilotsHubApp.DataModel;
    using Windows.UI.Xaml.Controls;

    /// <summary>
    /// Holds the session state of each registered frame: one dictionary per frame, shared by the
    /// pages shown in it.
    /// </summary>
    public static class SuspensionManager
    {
        private const string SessionStateFilename = "_sessionState.xml";
        private static Dictionary<string, object> sessionState = new Dictionary<string, object>();
        private static Dictionary<Frame, string> frameKeys = new Dictionary<Frame, string>();

        public static void RegisterFrame(Frame frame, string sessionStateKey)
        {
            // Registering the same frame again replaces its key, and later SessionStateForFrame
            // calls then use the new key's dictionary.
            frameKeys[frame] = sessionStateKey;
        }

        public static Dictionary<string, object> SessionStateForFrame(Frame frame)
        {
            string key;
            if (!frameKeys.TryGetValue(frame, out key))
            {
                // Every unregistered frame gets this same fallback key, so all of them share one
                // dictionary.
                key = string.Empty;
            }

            object frameState;
            if (!sessionState.TryGetValue("Frame-" + key, out frameState))
            {
                // Created on the first request and stored, so later calls for the same frame
                // return the same instance.
                frameState = new Dictionary<string, object>();
                sessionState["Frame-" + key] = frameState;
            }

            // The cast assumes the entry is a Dictionary<string, object>; anything else stored
            // under that key throws InvalidCastException.
            return (Dictionary<string, object>)frameState;
        }

        /// <summary>
        /// Reads the session state saved in the local folder into the registered frames' state.
        /// </summary>
        public static async Task RestoreAsync()
        {
            try
            {
                var localFolder = StorageService.Instance.GetStorageLocation(StorageLocation.LocalFolder);
                using (Stream inStream = await StorageService.Instance.OpenStreamForReadAsync(Path.Combine(localFolder, SessionStateFilename)))
                {
                    if (inStream == null)
                    {
                        // A null stream from the storage service becomes a FileNotFoundException,
                        // which the catch below wraps like every other failure.
                        throw new FileNotFoundException("No session state was saved", SessionStateFilename);
                    }

                    var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                    sessionState = (Dictionary<string, object>)serializer.ReadObject(inStream);
                }
            }
            catch (Exception e)
            {
                // Every exception is wrapped, including those from the storage service and the
                // deserializer, so callers catch a single type and find the cause in
                // InnerException.
                throw new SuspensionManagerException(e);
            }
        }
    }

    public class SuspensionManagerException : Exception
    {
        public SuspensionManagerException(Exception e)
            : base("SuspensionManager failed", e)
        {
        }
    }
}

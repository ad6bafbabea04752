/*
 * Supplies announcement, quest and user-settings data through IPilotService without any network
 * call. Every result is built in memory from the current view's string resources and returned as
 * an already-completed task. Each announcement call gives three alerts, one of each
 * AnnouncementType, so a view filtering on any one type has something to show. The quest call
 * gives one open quest. The ResourceLoader is taken in the constructor with GetForCurrentView, so
 * it belongs to the view of the thread that creates the instance.
 */
using Windows.ApplicationModel.Resources;
using PilotContracts.DataContracts;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace PilotsHubApp.DataModel.ExternalDataSources.Mocks
{
    /// <summary>
    /// The ResourcePilotServiceMock class is used to develop the app independant
    /// of the service or a network connection. It returns sample data
    /// read from the app resources and can be easily updated to support development/debugging
    /// scenarios as needed.
    /// </summary>
    internal class ResourcePilotServiceMock: IPilotService
    {
        /// <summary>
        /// Shared by every method; all sample titles and descriptions are looked up here by
        /// resource key.
        /// </summary>
        private ResourceLoader rl;
        public ResourcePilotServiceMock()
        {
            rl = ResourceLoader.GetForCurrentView();
        }

        /// <summary>
        /// The buildLab argument is not used. Every call builds three new alerts in the order
        /// Announcement, FeaturedAnnouncement, Alert.
        /// </summary>
        public Task<IEnumerable<PilotAlert>> GetAllAnnouncementsAsync(string buildLab)
        {
            var taskResult = new List<PilotAlert>()
            {
                new PilotAlert
                {
                    Description = rl.GetString("SampleAnnouncementDescription"),
                    Title = rl.GetString("SampleAnnouncementTitle"),
                    Type = AnnouncementType.Announcement
                },
                new PilotAlert
                {
                    Description = rl.GetString("SampleFeaturedAnnouncementDescription"),
                    Title = rl.GetString("SampleFeaturedAnnouncementTitle"),
                    Type = AnnouncementType.FeaturedAnnouncement
                },
                new PilotAlert
                {
                    Description = rl.GetString("SampleAlertDescription"),
                    Title = rl.GetString("SampleAlertTitle"),
                    Type = AnnouncementType.Alert
                }
            };
            // The result is set before the task is returned, so the task is already complete and
            // an awaiting caller continues at once.
            var tcs = new TaskCompletionSource<IEnumerable<PilotAlert>>();
            tcs.SetResult(taskResult);
            return tcs.Task;
        }

        public Task<IEnumerable<PilotQuest>> GetCurrentQuestsAsync(string buildLab)
        {
            var taskResult = new List<PilotQuest>()
            {
                new PilotQuest()
                {
                    // The single sample quest has Id 1 and Completed false; buildLab is not used
                    // here either.
                    Completed = false,
                    Description = rl.GetString("SampleQuestDescription"),
                    Id = 1,
                    Title =  rl.GetString("SampleQuestTitle")
                }
            };
            var tcs = new TaskCompletionSource<IEnumerable<PilotQuest>>();
            tcs.SetResult(taskResult);
            return tcs.Task;
        }

        public Task<UserSettings> GetUserSettingsAsync()
        {
            var tcs = new TaskCompletionSource<UserSettings>();
            // Each call returns a fresh default UserSettings, so nothing a caller changes on it is
            // kept for the next call.
            tcs.SetResult(new UserSettings());
            return tcs.Task;
        }
    }
}

/*
 * Stands in for IPilotService by returning whatever the supplied delegates produce. It ignores the
 * build argument and makes no network or telemetry calls.
 */
using PilotContracts.DataContracts;
using PilotsHubApp.DataModel.ExternalDataSources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PilotsHubApp.DataModel.Mocks
{
    public class PilotServiceMock : IPilotService
    {
        private Func<IEnumerable<PilotQuest>> _questFunc;
        private Func<IEnumerable<PilotAlert>> _announcementsFunc;
        private Func<UserSettings> _userSettingsFunc;

        /// <summary>
        /// The delegates are stored and called again on every request, so a test can change results
        /// between calls.
        /// </summary>
        public PilotServiceMock(Func<IEnumerable<PilotQuest>> questFunc,
                                Func<IEnumerable<PilotAlert>> announcementsFunc,
                                Func<UserSettings> userSettingsFunc)
        {
            _questFunc = questFunc;
            _announcementsFunc = announcementsFunc;
            _userSettingsFunc = userSettingsFunc;
        }

        /// <summary>
        /// Invokes the delegate synchronously and returns an already completed task; if the
        /// delegate throws, the exception escapes this method directly instead of faulting the
        /// returned task.
        /// </summary>
        public Task<IEnumerable<PilotAlert>> GetAllAnnouncementsAsync(string buildLab)
        {
            TaskCompletionSource<IEnumerable<PilotAlert>> tcs = new TaskCompletionSource<IEnumerable<PilotAlert>>();
            tcs.SetResult(_announcementsFunc());
            return tcs.Task;
        }

        public Task<IEnumerable<PilotQuest>> GetCurrentQuestsAsync(string buildLab)
        {
            TaskCompletionSource<IEnumerable<PilotQuest>> tcs = new TaskCompletionSource<IEnumerable<PilotQuest>>();
            tcs.SetResult(_questFunc());
            return tcs.Task;
        }

        public Task<UserSettings> GetUserSettingsAsync()
        {
            TaskCompletionSource<UserSettings> tcs = new TaskCompletionSource<UserSettings>();
            tcs.SetResult(_userSettingsFunc());
            return tcs.Task;
        }
    }
}

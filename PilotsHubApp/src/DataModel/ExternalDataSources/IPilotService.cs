/*
 * Declares the pilot service contract: announcements and current quests are fetched asynchronously
 * for a build lab string, and user settings without arguments.
 */
using System.Collections.Generic;
using PilotContracts.DataContracts;
using System.Threading.Tasks;

namespace PilotsHubApp.DataModel.ExternalDataSources
{
    public interface IPilotService
    {
        Task<IEnumerable<PilotAlert>> GetAllAnnouncementsAsync(string buildLab);
        Task<IEnumerable<PilotQuest>> GetCurrentQuestsAsync(string buildLab);
        Task<UserSettings> GetUserSettingsAsync();
    }
}

/*
 * Defines one constant file name, PilotQuests.xml, for quest state.
 */
namespace PilotsHubApp.Common
{
    internal static class ConfigFilesPath
    {
        public const string QuestStateFileName = "PilotQuests.xml";
    }
}

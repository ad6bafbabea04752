/*
 * Assigns fixed placeholder user settings; the base setter copies their links into the shared
 * static fields and sets IsInternal true.
 */
using PilotsHubApp.ViewModel.Resources;
using PilotContracts.DataContracts;

namespace PilotsHubApp.SampleData
{
    class MockResourceHubViewModel : ResourcesHubViewModel
    {
        public MockResourceHubViewModel ()
        {
            UserSettings = new UserSettings() { FaqLink = "FaqLink", ForumLink = "FourmLink", IsExternal = false, IsRegisteredPilot = true, RegistrationLink = "Reglink" };
        }
    }
}

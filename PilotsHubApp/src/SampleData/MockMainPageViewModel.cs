using PilotsHubApp.ViewModel;
using PilotContracts.DataContracts;

namespace PilotsHubApp.SampleData
{
    /// <summary>
    /// Design-time model that feeds sample section view models through the base constructor.
    /// </summary>
    public class MockMainPageViewModel : MainPageViewModel
    {
        /// <summary>
        /// Arguments go in the same order as the base constructor: the announcement model, then
        /// the alert model, then quests and resources.
        /// </summary>
        public MockMainPageViewModel () : base( new MockAnnouncementsHubViewModel (AnnouncementType.Announcement), 
                                                            new MockAnnouncementsHubViewModel (AnnouncementType.Alert),
                                                            new MockQuestViewModel (),
                                                            new MockResourceHubViewModel()
            )
       {}
    }
}

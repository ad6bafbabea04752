/*
 * Sample view model that fills the announcement list with generated entries. Only the constructor
 * that takes a type adds items; the parameterless one leaves the list empty.
 */
using System;
using PilotContracts.DataContracts;
using PilotsHubApp.ViewModel.Announcements;

namespace PilotsHubApp.SampleData
{
    class MockAnnouncementsHubViewModel: AnnouncementsHubViewModel
    {
        public MockAnnouncementsHubViewModel() : base(AnnouncementType.Announcement)
        {

        }
        public MockAnnouncementsHubViewModel(AnnouncementType atype)
            : base(atype)
        {
            for (int i = 0; i < 50; i++)
            {
                // Adds 50 items titled "Annoncement Title 0" through "Annoncement Title 49". They
                // go in through Add rather than the Announcements setter, so HubAnnouncements and
                // Featured are not derived from them.
                this.Announcements.Add(new PilotAlert { Type = AnnouncementType.Announcement, Title = "Annoncement Title " + i, Description = "Announcement Description" });
            }
        }
    }
}

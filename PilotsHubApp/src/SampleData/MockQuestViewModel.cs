/*
 * Fills the shared quest list with ten placeholder quests, ids 0 to 9, whose titles and
 * descriptions end with their index.
 */
using PilotsHubApp.ViewModel.Quests;
using PilotContracts.DataContracts;

namespace PilotsHubApp.SampleData
{
    class MockQuestViewModel : QuestsHubViewModel
    {
        public MockQuestViewModel ()
        {
            for ( int i = 0; i < 10; i++ )
            {
                Quests.Add( new PilotQuest () { Description = "This is a Quest" + i, Title = "Quest Title" + i, Id = i } );
            }
        }
    }
}

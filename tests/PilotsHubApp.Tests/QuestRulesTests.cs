/*
 * Tests that the quest page restores and saves each quest's completion through PilotQuests.xml.
 * Open seeds the hub with quests 1 and 2, loads the page for one id and waits until loading
 * finishes. CompletedInFile reads the saved file back as a map of Id to Completed. It yields an
 * empty map while the file is missing or unreadable, so a poll can begin before anything is
 * written. The first test writes the file before opening the page, and the second submits a quest
 * and then polls the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using PilotContracts.DataContracts;
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using PilotsHubApp.ViewModel.Quests;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// The quest page keeps each quest's completion in PilotQuests.xml of the local folder.
    /// </summary>
    public class QuestRulesTests : AppState
    {
        private static string QuestFile
        {
            // Built on each read, so it follows whatever LocalFolder holds at that moment.
            get { return Path.Combine(LocalFolder, "PilotQuests.xml"); }
        }

        /// <summary>The hub holds quests 1 and 2; the page is opened on one of them, as QuestPage does.</summary>
        private async Task<QuestPageViewModel> Open(int id)
        {
            Initialize();
            // The hub view model is not kept, yet the first test reads this list through
            // viewModel.QuestsHubViewModel, so the page is expected to reach the same quest list.
            new QuestsHubViewModel(null).Quests = new ObservableCollection<PilotQuest>
            {
                new PilotQuest { Id = 1, Title = "Pin a tile" },
                new PilotQuest { Id = 2, Title = "Take a photo" },
            };
            var viewModel = new QuestPageViewModel();
            // The argument carries only an Id, while the first test expects Title "Take a photo",
            // so the page must look the full quest up in the hub list by that Id.
            viewModel.LoadState(null, new LoadStateEventArgs(new PilotQuest { Id = id }));
            // Assertions made before State reaches Complete would race the load.
            await WaitUntil(() => viewModel.State == LoadingState.Complete, "the quest page to load");
            return viewModel;
        }

        private static Dictionary<int, bool> CompletedInFile()
        {
            try
            {
                // Matching on LocalName ignores the namespaces and the a: prefix. Single throws
                // when a quest lacks an Id or Completed, ToDictionary throws on a repeated Id, and
                // the casts parse the element text.
                return XDocument.Load(QuestFile).Descendants().Where(e => e.Name.LocalName == "PilotQuest")
                    .ToDictionary(e => (int)e.Elements().Single(m => m.Name.LocalName == "Id"), e => (bool)e.Elements().Single(m => m.Name.LocalName == "Completed"));
            }
            catch (Exception e) when (e is IOException || e is XmlException)
            {
                // A missing file raises an IOException and a partly written one an XmlException,
                // so both read as "nothing completed yet".
                return new Dictionary<int, bool>();
            }
        }

        [Fact]
        public async Task LoadState_MarksTheQuestCompletedWhenTheFileSaysSo()
        {
            // The namespaces follow data-contract serialization of PilotQuests with a
            // PilotQuestList of PilotQuest items. The file must exist before Open so that the load
            // sees it.
            File.WriteAllText(QuestFile,
                "<PilotQuests xmlns=\"http://schemas.datacontract.org/2004/07/PilotsHubApp.DataModel\">"
                + "<PilotQuestList xmlns:a=\"http://schemas.datacontract.org/2004/07/PilotContracts.DataContracts\">"
                + "<a:PilotQuest><a:Id>1</a:Id><a:Completed>false</a:Completed></a:PilotQuest>"
                + "<a:PilotQuest><a:Id>2</a:Id><a:Completed>true</a:Completed></a:PilotQuest>"
                + "</PilotQuestList></PilotQuests>");

            var viewModel = await Open(2);

            Assert.Equal("Take a photo", viewModel.Quest.Title);
            Assert.True(viewModel.Quest.Completed);
            // Only the quest marked true in the file becomes completed, and quest 1 stays false.
            Assert.False(viewModel.QuestsHubViewModel.Quests.Single(q => q.Id == 1).Completed);
        }

        [Fact]
        public async Task SubmitQuest_MarksTheQuestCompletedAndWritesItToTheFile()
        {
            var viewModel = await Open(1);

            viewModel.SubmitQuestCommand.Execute(null);

            // Completed is checked at once, but the file is only polled, since the write may
            // finish later.
            Assert.True(viewModel.Quest.Completed);
            await WaitUntil(() => CompletedInFile().GetValueOrDefault(1), "PilotQuests.xml to say quest 1 is completed");
            // The indexer throws if quest 2 is absent, so this also checks that the saved file
            // lists the uncompleted quest.
            Assert.False(CompletedInFile()[2]);
        }
    }
}

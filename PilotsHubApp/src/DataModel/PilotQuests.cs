/*
 * Serializable holder for a list of quests. The constructor sets the DataMember list to an empty
 * one, so it is non-null after construction.
 */
using PilotContracts.DataContracts;

using PilotsHubApp.DataModel;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace PilotsHubApp.DataModel
{
    [DataContract]
    class PilotQuests
    {
        [DataMember]
        public List<PilotContracts.DataContracts.PilotQuest> PilotQuestList;

        public PilotQuests()
        {
            PilotQuestList = new List<PilotContracts.DataContracts.PilotQuest>();
        }
        
    }
}

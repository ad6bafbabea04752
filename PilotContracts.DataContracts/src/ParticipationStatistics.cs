/*
 * Serializable pair of 64-bit completed-quest counts: those on the current device and the overall
 * total.
 */
using System.Runtime.Serialization;

namespace PilotContracts.DataContracts
{
    [DataContract]
    public class ParticipationStatistics
    {
        [DataMember]
        public long QuestsCompletedOnCurrentDevice { get; set; }

        [DataMember]
        public long TotalQuestsCompleted { get; set; }
    }
}

/*
 * Records one device's progress on one content item as a data contract. The state enum is numbered
 * from 1, so a default value of zero matches no named state.
 */
using System.Runtime.Serialization;

namespace PilotContracts.DataContracts
{
    [DataContract]
    public class ContentParticipation
    {
        [DataMember]
        public int ContentId { get; set; }

        [DataMember]
        public string DeviceId { get; set; }

        [DataMember]
        public ContentParticipationState State { get; set; }
    }

    [DataContract]
    public enum ContentParticipationState
    {
        [EnumMember]
        Started = 1,
        [EnumMember]
        InProgress = 2,
        [EnumMember]
        Completed = 3,
        [EnumMember]
        Failed = 4
    }
}

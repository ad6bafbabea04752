/*
 * Serializable app settings: initial network status, mock data and service addresses. Each
 * property is a data member, so serialization reads and writes it by name.
 */
using System.Runtime.Serialization;

namespace PilotsHubApp.DataModel
{
    [DataContract]
    public class ApplicationConfiguration
    {
        [DataMember]
        public NetworkStatus InitialNetworkStatus { get; set; }
        [DataMember]
        public string MockData { get; set; }
        [DataMember]
        public string ServiceBaseAddress { get; set; }
        [DataMember]
        public string ServiceEndpointIdentity { get; set; }
        [DataMember]
        public string ParticipationPortalAddress { get; set; }
    }

}

/*
 * Per-user settings sent as a data contract: pilot registration flags, a set of help and legal
 * links, and the name and connection string for a notification hub.
 */
using System;
using System.Runtime.Serialization;

namespace PilotContracts.DataContracts
{
    [DataContract]
    public class UserSettings
    {
        /// <summary>
        /// Declared as System.Boolean, the same type as the bool used below.
        /// </summary>
        [DataMember]
        public Boolean IsRegisteredPilot { get; set; }

        [DataMember]
        public bool IsExternal { get; set; }

        [DataMember]
        public string RegistrationLink { get; set; }

        [DataMember]
        public string FaqLink { get; set; }

        [DataMember]
        public string ForumLink { get; set; }

        [DataMember]
        public string InsiderBlogLink { get; set; }

        [DataMember]
        public string PrivacyStatementLink { get; set; }

        [DataMember]
        public string TermsOfUseLink { get; set; }

        [DataMember]
        public string NotificationHubName { get; set; }

        [DataMember]
        public string NotificationHubConnectionString { get; set; }       
    }
}

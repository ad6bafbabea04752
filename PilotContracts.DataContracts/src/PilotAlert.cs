/*
 * Alert content that adds an announcement kind to the shared content fields and shows itself as
 * its title.
 */
using System.Runtime.Serialization;

namespace PilotContracts.DataContracts
{
    [DataContract]
    public class PilotAlert : PilotContent
    {
        [DataMember]
        public AnnouncementType Type { get; set; }

        /// <summary>
        /// Returns the inherited Title as it is, so an alert with no title gives null.
        /// </summary>
        public override string ToString()
        {
            return this.Title;
        }
    }

    /// <summary>
    /// No explicit values, so Alert is 0 and the default.
    /// </summary>
    public enum AnnouncementType
    {
        Alert,
        Announcement,
        FeaturedAnnouncement
    }
}

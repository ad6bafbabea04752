/*
 * Base data contract for published content, holding the id, title, description, publish date and
 * attached images that alerts and quests inherit.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PilotContracts.DataContracts
{
    [DataContract]
    public class PilotContent
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public System.DateTime PublishedDate { get; set; }

        [DataMember]
        public IEnumerable<ContentImage> ContentImages { get; set; }
    }
}

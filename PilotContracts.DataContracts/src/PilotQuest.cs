/*
 * Quest content that adds its own image data string and a completed flag to the base content
 * fields.
 */
using System.Runtime.Serialization;

namespace PilotContracts.DataContracts
{
    [DataContract]
    public class PilotQuest : PilotContent
    {
        [DataMember]
        public string ImageData { get; set; }

        [DataMember]
        public bool Completed { get; set; }
    }
}

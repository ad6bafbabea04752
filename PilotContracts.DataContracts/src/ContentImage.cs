/*
 * Describes one image attached to content as a data contract, holding its name, its image data as
 * a string and its kind.
 */
using System.Runtime.Serialization;

namespace PilotContracts.DataContracts
{
    [DataContract]
    public class ContentImage
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ImageData { get; set; }

        [DataMember]
        public ImageType ImageType { get; set; }
    }
}

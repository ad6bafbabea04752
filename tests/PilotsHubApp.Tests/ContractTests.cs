/*
 * Round-trips a ContentParticipation through DataContractSerializer in memory and checks that its
 * enum-valued State comes back as InProgress.
 */
using System.IO;
using System.Runtime.Serialization;
using PilotContracts.DataContracts;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>The data contracts' own serialization.</summary>
    public class ContractTests
    {
        [Fact]
        public void ContentParticipation_KeepsItsNamedStateThroughTheSerializer()
        {
            var serializer = new DataContractSerializer(typeof(ContentParticipation));
            var stream = new MemoryStream();

            serializer.WriteObject(stream, new ContentParticipation { ContentId = 7, DeviceId = "device", State = ContentParticipationState.InProgress });
            // Rewinds the stream so ReadObject starts at the written XML rather than at its end.
            stream.Position = 0;

            Assert.Equal(ContentParticipationState.InProgress, ((ContentParticipation)serializer.ReadObject(stream)).State);
        }
    }
}

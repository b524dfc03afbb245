/*
 * Writes an IntegrationResult with a DataContractSerializer into a memory stream, reads it back,
 * and checks that AlreadyRunning, ErrorMessage and ChangeListNumber keep their values.
 */
using System.IO;
using System.Runtime.Serialization;

using RemoteBuildService;
using Xunit;

namespace PerforceIntegrate.Tests
{
    public class IntegrationResultTests
    {
        [Fact]
        public void ResultSurvivesDataContractRoundTrip()
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(IntegrationResult));
            MemoryStream stream = new MemoryStream();
            serializer.WriteObject(stream, new IntegrationResult { AlreadyRunning = true, ErrorMessage = "busy", ChangeListNumber = "42" });
            // Rewinds to the start, since WriteObject leaves the position at the end of the
            // written data and ReadObject would find nothing there.
            stream.Position = 0;

            IntegrationResult result = (IntegrationResult)serializer.ReadObject(stream);
            Assert.True(result.AlreadyRunning);
            Assert.Equal("busy", result.ErrorMessage);
            Assert.Equal("42", result.ChangeListNumber);
        }
    }
}

/*
 * Checks that a ClientManifest survives a Json.NET round trip although its Files dictionary is
 * never written under the name Files, that the file table read back is keyed ignoring case, and
 * that an entry array with two names differing only in case is refused.
 */
using System;

using Newtonsoft.Json;

using Xunit;

namespace PdbSyncClientLib.Tests
{
    public class ClientManifestTests
    {
        [Fact]
        public void RoundTripsThroughItsDataContractWithFileNamesIgnoringCase()
        {
            ClientManifest manifest = new ClientManifest { ManifestID = Guid.NewGuid() };
            manifest.Files["Bin/Client.dll"] = new ClientManifest.FileProperties { Size = 1234, LastModified = new DateTime(2017, 11, 3, 20, 15, 51, DateTimeKind.Utc), Sha256 = new byte[] { 0xAB, 0xCD } };

            string json = JsonConvert.SerializeObject(manifest);
            Assert.DoesNotContain("\"Files\"", json);
            ClientManifest read = JsonConvert.DeserializeObject<ClientManifest>(json);

            Assert.Equal(manifest.ManifestID, read.ManifestID);
            // The key was stored as "Bin/Client.dll" and is read here in upper case, so this
            // lookup works only if the rebuilt dictionary compares names ignoring case.
            ClientManifest.FileProperties file = read.Files["BIN/CLIENT.DLL"];
            Assert.Equal(1234, file.Size);
            Assert.Equal(manifest.Files["Bin/Client.dll"].LastModified, file.LastModified);
            Assert.Equal(new byte[] { 0xAB, 0xCD }, file.Sha256);

            Assert.ThrowsAny<ArgumentException>(() => read.FileEntryArray = new[]
            {
                new ClientManifest.FileEntry { Name = "a.dll" },
                new ClientManifest.FileEntry { Name = "A.DLL" }
            });
        }
    }
}

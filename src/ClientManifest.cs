using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PdbSyncClientLib
{
    /// <summary>
    /// File: ClientManifest.cs
    ///
    /// This file defines an object that represents the contents of a PdbSyncClient manifest file
    /// used to upgrade the client.
    ///
    /// The object is structured with object properties suitable for populating with a JSON parser:
    ///
    /// {
	///   "<File name relative to /ClientDLL>" : {
	///			"size": <number>,
	///			"lastModified": "eg. 2017-11-03T20:15:51Z",
	///			"sha256": "hex"
	///		},
	/// }
    /// </summary>

    [DataContract]
    public class ClientManifest
    {
        /// <summary>
        /// The first three roots begin with "/" and the two extensions with ".", so callers can
        /// append them directly.
        /// </summary>
        public const string ClientUrlRoot = "/Client/NetCore3.1";
        public const string ClientManifestUrlName = "/ClientManifest.json";
        public const string ClientBinariesUrlRoot = "/ClientBinaries";
        public const string ClientBinaryUrlExtension = ".binary";
        public const string ClientBackgroundUrlExtension = ".bkgnd";

        /// <summary>
        /// Only ManifestID and FileEntryArray are data members; Files is serialized through
        /// FileEntryArray.
        /// </summary>
        [DataMember]
        public Guid ManifestID { get; set; }

        public class FileProperties
        {
            public long Size { get; set; }
            public DateTime LastModified { get; set; }
            public byte[] Sha256 { get; set; }
        }

        public class FileEntry
        {
            public string Name { get; set; }
            public FileProperties Properties { get; set; }
        }

        /// <summary>
        /// Keys ignore case, so two names that differ only in case count as the same file.
        /// </summary>
        protected Dictionary<string, FileProperties> m_Files = new Dictionary<string, FileProperties>(StringComparer.OrdinalIgnoreCase);

        // The file paths in the manifest are in reference to the "\Binaries" folder, the path to SyncClient itself
        public Dictionary<string, FileProperties> Files
        {
            get
            {
                return m_Files;
            }
        }

        [DataMember]
        public FileEntry[] FileEntryArray
        {
            get
            {
                // Each get builds a new array, but the entries share FileProperties objects with
                // the dictionary, so editing them changes the manifest.
                return Files.Select(entry =>
                {
                    FileEntry fileEntry = new FileEntry();
                    fileEntry.Name = entry.Key;
                    fileEntry.Properties = entry.Value;
                    return fileEntry;
                }).ToArray();
            }

            set
            {
                // The old entries are cleared first. A duplicate name (ignoring case) makes Add
                // throw, leaving Files partly filled.
                Files.Clear();
                foreach (FileEntry fileEntry in value)
                {
                    Files.Add(fileEntry.Name, fileEntry.Properties);
                }
            }
        }
    }
}

/*
 * Describes the sync target, either one or more HTTP service addresses or a local SQL connection
 * string, parsed from one text form. On success InternalTryParse fills one of Uris and
 * DbConnectionString, and IsRemote reports which. For the remote form, SelectMasterAsync probes
 * every address at once through one shared HttpClient and picks one that responds, giving the
 * first listed address two seconds of preference. ToString writes the spec back in a form the
 * parser reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using log4net;

using CmnGeneral;
using CmnDatabaseExt;

namespace PdbSyncClientLib
{
    [DataContract]
    public class SyncConnectionSpec
    {
		static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// One client shared by all instances and all concurrent probes.
		/// </summary>
		protected static HttpClient m_Client = new HttpClient();

        /// <summary>
        /// Runs Initialize before any member of this class is used, so the default local server is
        /// set before any connection string is parsed here.
        /// </summary>
        static SyncConnectionSpec()
        {
            Initialize();
        }
        public static void Initialize()
        {
            SqlConnectionString.DefaultLocalDbServer = @"(LocalDB)\PowerDB";
        }

        /// <summary>
        /// Null maps to null instead of to the constructor's ArgumentNullException.
        /// </summary>
        public static implicit operator SyncConnectionSpec(SqlConnectionString connectionString)
        {
			if (connectionString != null)
			{
				return new SyncConnectionSpec(connectionString);
			}
			else
			{
				return null;
			}
		}

        [DataMember]
        public Uri[] Uris { get; protected set; } = null;
        [DataMember]
		public SqlConnectionString DbConnectionString { get; protected set; } = null;

		/// <summary>
		/// Uris is set only by the URI forms of the parser, so a spec built from a SQL connection
		/// string is not remote.
		/// </summary>
		public bool IsRemote { get { return (Uris != null); } }

        protected SyncConnectionSpec()
        {
        }

        public SyncConnectionSpec(string nameOrConnectionString)
        {
            if (!InternalTryParse(nameOrConnectionString))
            {
                throw new Exception("Invalid sync connection specification!");
            }
        }
        public SyncConnectionSpec(SqlConnectionString connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            DbConnectionString = connectionString;
        }

        /// <summary>
        /// Starts all probes together, waits up to two seconds for the first listed address and
        /// takes it if it answered; otherwise the first probe to succeed wins. Example: with three
        /// addresses where the first refuses at once, the second answers at 300 ms and the third at
        /// 100 ms, the third is chosen. Probes still running are not awaited further.
        /// </summary>
        public async Task<Uri> SelectMasterAsync()
        {
            if (Uris == null)
            {
                throw new Exception("Not a master connection!");
            }
            if (Uris.Length == 0)
            {
                throw new Exception("No masters available!");
            }

            var taskList = Uris.Select(uri => AttemptConnection(uri)).ToList();

            // the intent here is to wait a bit to try to find a "preferred" host as listed first in our array,
            // but if it's not available we will revert to the "normal" behavior of whichever returns first.
            var taskWait = Task.Delay(TimeSpan.FromSeconds(2));
            var winningTask = await Task.WhenAny(taskList[0], taskWait);

            Uri uri;
            if (winningTask == taskList[0])
            {
                uri = taskList[0].Result;
                // Removed so that a null result from the first probe is not awaited again in the
                // loop below.
                taskList.RemoveAt(0);
            }
            else
            {
                uri = null;
            }

            if (uri == null)
            {
                while (taskList.Any())
                {
                    var finishedTask = await Task.WhenAny(taskList);
                    taskList.Remove(finishedTask);

                    uri = finishedTask.Result;
                    if (uri != null)
                    {
                        break;
                    }
                }
            }

			if (uri == null)
            {
                // Reached when every probe returned null.
                throw new Exception($"Connection failed to {this}");
            }

            return uri;
        }

        /// <summary>
        /// Returns the address on success. Returns null on an empty body, on a non-null "_Error"
        /// field, or on any exception, which includes a failed request and a body that is not a
        /// JSON object.
        /// </summary>
        protected async Task<Uri> AttemptConnection(Uri uri)
        {
            try
            {
                string retString = await m_Client.GetStringAsync(uri.Append("API/PdbSync/TestConnection"));
                if (string.IsNullOrEmpty(retString))
                {
                    log.Error($"Invalid response from \"{uri}\"");
                    uri = null;
                }
                else
                {
                    JToken errToken = JObject.Parse(retString)["_Error"];
					if (errToken != null && errToken.Type != JTokenType.Null)
					{
						log.Error($"TestConnection to \"{uri}\" failed");
						uri = null;
					}
				}
			}
			catch (Exception ex)
			{
				DebugHelp.StdException(log, ex, "Could not connect to \"{0}\"", uri);
				uri = null;
			}

            if (uri != null)
            {
                log.Info($"Connected successfully to \"{uri}\"");
            }

            return uri;
        }

		public override string ToString()
		{
			if (Uris != null)
			{
				if (Uris.Length == 1)
				{
                    return Uris[0].ToString();
                }
				else
				{
                    return string.Join("", Uris.Select(uri => $"{{{uri}}}"));
                }
            }
			else
			{
                // Short is taken from SqlConnectionString as is.
                return DbConnectionString.Short;
            }
        }

        /// <summary>
        /// On failure connectionSpec is null and the method returns false instead of throwing.
        /// </summary>
        public static bool TryParse(string connectionString, out SyncConnectionSpec connectionSpec)
        {
            connectionSpec = new SyncConnectionSpec();
            bool bSuccess = connectionSpec.InternalTryParse(connectionString);
            if (!bSuccess)
            {
                connectionSpec = null;
            }

            return bSuccess;
        }
		public static SyncConnectionSpec Parse(string connectionString)
		{
            SyncConnectionSpec connectionSpec = new SyncConnectionSpec();
            if (!connectionSpec.InternalTryParse(connectionString))
            {
                throw new Exception("Invalid sync connection specification!");
            }

            return connectionSpec;
		}

		/// <summary>
		/// Any brace selects the list form: each "{...}" must hold an absolute URI, text outside
		/// braces is skipped, and an unclosed brace or a bad URI fails the whole parse. Otherwise,
		/// a string starting with "http" in any letter case must be one absolute URI, and anything
		/// else is taken as a SQL connection string. Null or empty input fails.
		/// </summary>
		public bool InternalTryParse(string connectionString)
		{
			bool bSuccess = !string.IsNullOrEmpty(connectionString);
			if (bSuccess)
			{
                if (connectionString.Contains('{'))
                {
                    // URI format is:
                    // {http://url1...}{http://url2...}...

                    var uris = new List<Uri>();
                    int pos = 0;
                    int nextPos = 0;
					bSuccess = true;
					while (true)
                    {
                        pos = connectionString.IndexOf('{', nextPos);
                        if (pos < 0)
                        {
							break;
						}

                        // The search for the closing brace starts at the opening one, and the next
                        // search for an opening brace starts from the closing one.
                        nextPos = connectionString.IndexOf('}', pos);
                        if (nextPos < 0)
                        {
                            bSuccess = false;
                            break;
						}

                        ++pos;
                        bSuccess = Uri.TryCreate(connectionString.Substring(pos, nextPos - pos), UriKind.Absolute, out var uri);
                        if (!bSuccess)
                        {
							break;
						}

                        uris.Add(uri);
                    }

                    if (bSuccess)
                    {
                        if (uris.Any())
                        {
                            // Uris is set only on full success, so a failed parse leaves it
                            // unchanged.
                            Uris = uris.ToArray();
                        }
                        else
                        {
							bSuccess = false;
						}
                    }
				}
                else if (connectionString.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    // just a single URI to worry about

                    bSuccess = Uri.TryCreate(connectionString, UriKind.Absolute, out var uri);
                    if (bSuccess)
                    {
                        Uris = new Uri[] { uri };
                    }
				}
				else
				{
                    // This branch reports success whenever the SqlConnectionString constructor
                    // returns.
                    DbConnectionString = new SqlConnectionString(connectionString);
                    bSuccess = true;
                }
            }

			return bSuccess;
		}
    }
}

// Stand-in for the helper program, which is WPF with the sync engine and its dialogs and does not
// run here. It serves IStartupIPC on the pipe named by its argument and, on Start, ISyncOperationIPC
// on the pipe given, through the library's own pipe stubs; the work is plain and in memory.
// It runs until it is stopped.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using PdbSyncClientLib;

namespace PdbSyncHelper
{
    class HelperService : IStartupIPC, ISyncOperationIPC
    {
        public const string RegionA = "{0A000000-0000-0000-0000-00000000000A}";
        public const string RegionB = "{0B000000-0000-0000-0000-00000000000B}";

        /// <summary>
        /// The schema number of the stand-in database.
        /// </summary>
        public const int DatabaseSchema = 42;

        Dictionary<Guid, Task<JToken>> m_Operations = new Dictionary<Guid, Task<JToken>>();
        List<IDisposable> m_Hosts = new List<IDisposable>();
        PdbUserInfo m_CachedUser;

        List<PdbUserInfo> m_Accounts = new List<PdbUserInfo>
        {
            new PdbUserInfo { m_UserGUID = "{00000000-0000-0000-0000-000000000001}", m_RegionGUID = RegionA, m_UserName = "admin", m_FullName = "Administrator", m_Privilege = 2 },
            new PdbUserInfo { m_UserGUID = "{00000000-0000-0000-0000-000000000002}", m_RegionGUID = RegionA, m_UserName = "jdoe", m_FullName = "Jane Doe", m_Privilege = 1 },
            new PdbUserInfo { m_UserGUID = "{00000000-0000-0000-0000-000000000003}", m_RegionGUID = RegionB, m_UserName = "asmith", m_FullName = "Alan Smith", m_Privilege = 1 },
        };

        /// <summary>
        /// Runs the work as a new operation; null is a void result, JSON null a null one.
        /// </summary>
        Guid Run(Func<JToken> work, int delayMs = 0)
        {
            Guid operationID = Guid.NewGuid();
            lock (m_Operations)
            {
                m_Operations.Add(operationID, Task.Run(async () => { await Task.Delay(delayMs); lock (m_Accounts) { return work(); } }));
            }
            return operationID;
        }

        Task<JToken> Find(Guid operationID)
        {
            lock (m_Operations)
            {
                if (!m_Operations.TryGetValue(operationID, out Task<JToken> operation))
                {
                    throw new Exception("Unknown operation!");
                }
                return operation;
            }
        }

        static JToken Value(object value)
        {
            return (value == null) ? JValue.CreateNull() : JToken.FromObject(value);
        }

        PdbUserInfo Account(string userGUID)
        {
            return m_Accounts.FirstOrDefault(a => a.m_UserGUID == userGUID);
        }

        // IBaseIPC: this stand-in serves until it is stopped, so keep-alive changes nothing.

        public void KeepAlive() { }
        public void SetKeepAliveTimeout(int seconds) { }
        public bool IsComplete(Guid operationID) { return Find(operationID).IsCompleted; }
        public int GetProcessID() { return Process.GetCurrentProcess().Id; }
        public void Activate(Guid operationID) { Find(operationID); }

        /// <summary>
        /// The same JSON as ServiceSyncOperationIPC.GetResults; a failed operation throws its error.
        /// </summary>
        public string GetResults(Guid operationID)
        {
            JObject retJObj = new JObject();
            JToken value = Find(operationID).GetAwaiter().GetResult();
            if (value != null)
            {
                retJObj["ReturnValue"] = value;
            }
            return retJObj.ToString();
        }

        // IStartupIPC

        public Guid Start(WindowPos ownerCenter, string pipeName)
        {
            return Run(() =>
            {
                lock (m_Hosts)
                {
                    m_Hosts.Add(new SyncOperationIPC_Host(pipeName, new HelperService()));
                }
                Console.WriteLine("Serving sync operations on \"{0}\"", pipeName);
                return null;
            });
        }

        // ISyncOperationIPC

        public Guid Logout(WindowPos ownerCenter)
        {
            return Run(() => { m_CachedUser = null; return null; });
        }

        public Guid GetLoginState(WindowPos ownerCenter)
        {
            return Run(() => Value(new PdbLocalLoginState { CachedCredentials = m_CachedUser }));
        }

        public Guid PerformLogin(WindowPos ownerCenter, string userName, string password)
        {
            return Run(() =>
            {
                PdbUserInfo user = string.IsNullOrEmpty(password) ? null : m_Accounts.FirstOrDefault(a => a.m_UserName == userName);
                if (user != null)
                {
                    m_CachedUser = user;
                }
                return Value(user);
            });
        }

        public Guid SwitchUserDlg(WindowPos ownerCenter)
        {
            return Run(() => Value(m_CachedUser));
        }

        public Guid ConfigureLoginDlg(WindowPos ownerCenter)
        {
            return Run(() => null);
        }

        public Guid GetUserAccounts(WindowPos ownerCenter, string regionGUID)
        {
            return Run(() => Value(m_Accounts.Where(a => a.m_RegionGUID == regionGUID).ToArray()));
        }

        public Guid EditUserAccount(WindowPos ownerCenter, string userGUID, bool bReadOnly)
        {
            return Run(() => Value(Account(userGUID) != null && !bReadOnly));
        }

        public Guid DeleteUserAccount(WindowPos ownerCenter, string userGUID)
        {
            return Run(() => { Account(userGUID).m_bDeleted = true; return null; });
        }

        public Guid RestoreUserAccount(WindowPos ownerCenter, string userGUID)
        {
            return Run(() => { Account(userGUID).m_bDeleted = false; return null; });
        }

        public Guid ValidateSchema(WindowPos ownerCenter, int minSchema, int maxSchema)
        {
            return Run(() =>
            {
                if (DatabaseSchema < minSchema || DatabaseSchema > maxSchema)
                {
                    throw new Exception($"The database schema {DatabaseSchema} is not in [{minSchema}, {maxSchema}]");
                }
                return Value(DatabaseSchema);
            });
        }

        public Guid PackageChanges(WindowPos ownerCenter, string description = null)
        {
            return Run(() => Value(true), 1500);
        }

        public Guid Sync(WindowPos ownerCenter)
        {
            return Run(() => Value(true), 1500);
        }

        public Guid HandleSiteLicenseRequest(WindowPos ownerCenter, byte[] reqData, bool bSilent = false)
        {
            return Run(() => throw new Exception("The site licence request was refused"));
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: PdbSyncHelper <startup pipe name>");
                Environment.Exit(2);
            }

            using (new StartupIPC_Host(args[0], new HelperService()))
            {
                Console.WriteLine("Serving startup on \"{0}\"", args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

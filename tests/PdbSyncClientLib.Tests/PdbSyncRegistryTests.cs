/*
 * Checks PdbSyncRegistry's recent-connection lists under an app name made for each test instance.
 * xunit builds a new instance per test and disposes it afterwards, so each test has its own
 * registry key and Dispose removes it; the false argument means no error is raised when the key
 * was never created.
 */
using System;
using System.Linq;

using Microsoft.Win32;

using Xunit;

using CmnDatabaseExt;

namespace PdbSyncClientLib.Tests
{
    public class PdbSyncRegistryTests : IDisposable
    {
        string m_AppName = "PdbSyncTest-" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\GarneVio, Inc.\" + m_AppName, false);
        }

        [Fact]
        public void RecentMastersAreNewestFirstWithoutDuplicatesAndAtMostTen()
        {
            Assert.Null(PdbSyncRegistry.GetRecentMasterConnections(m_AppName));

            for (int i = 0; i < 12; i++)
            {
                PdbSyncRegistry.UpdateRecentMasterConnections(m_AppName, SyncConnectionSpec.Parse($"http://master{i}/"));
            }
            // The twelve adds leave master11 down to master2, because only ten are kept. Adding
            // master5 again moves it to the front instead of repeating it, giving master5,
            // master11 to master6, then master4 to master2.
            PdbSyncRegistry.UpdateRecentMasterConnections(m_AppName, SyncConnectionSpec.Parse("http://master5/"));

            string[] recent = PdbSyncRegistry.GetRecentMasterConnections(m_AppName).Select(c => c.ToString()).ToArray();
            Assert.Equal(new[] { "http://master5/", "http://master11/", "http://master10/", "http://master9/", "http://master8/",
                                 "http://master7/", "http://master6/", "http://master4/", "http://master3/", "http://master2/" }, recent);
        }

        [Fact]
        public void LocalConnectionsComeBackEqual()
        {
            // The master list is null before any update, but the local list starts empty.
            Assert.Empty(PdbSyncRegistry.GetRecentLocalConnections(m_AppName));

            SqlConnectionString named = new SqlConnectionString("LocalSync");
            SqlConnectionString full = new SqlConnectionString("Data Source=dbserver;Initial Catalog=Sync;User ID=sync;Password=pw");
            PdbSyncRegistry.UpdateRecentLocalConnections(m_AppName, named);
            PdbSyncRegistry.UpdateRecentLocalConnections(m_AppName, full);

            Assert.Equal(new[] { full.Short, named.Short }, PdbSyncRegistry.GetRecentLocalConnections(m_AppName).Select(c => c.Short));
        }
    }
}

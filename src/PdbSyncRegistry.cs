/*
 * Keeps four most-recent-first lists of connection specs under a per-application key in the
 * current user's registry, each stored as one multi-string value through Registry32. Each public
 * Get/Update pair only picks a value name. Reading parses every stored string and drops failures;
 * writing reads the list, puts the new entry first and writes it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using CmnGeneral;
using CmnDatabaseExt;


namespace PdbSyncClientLib
{
    /************************************************************************
     * A very simple registry persistence class used to retain information  *
     * between executions of the sync client.                               *
     ************************************************************************/
    public static class PdbSyncRegistry
    {
        private static readonly string APP_NAME_TAG = "{PdbAppName}";
        /// <summary>
        /// appName replaces the tag on each access, so each application has its own Settings key.
        /// </summary>
        private static readonly string REG_KEY_NAME = @"HKEY_CURRENT_USER\Software\GarneVio, Inc.\" + APP_NAME_TAG + "\\Settings";
        private static readonly string REG_MASTERS = "Master Connection Strings";
        private static readonly string REG_LOCAL_DBS = "Local DB Connection Strings";
        private static readonly string REG_INTERMEDIATE_DBS = "Intermediate DB Connection Strings";
        private static readonly string REG_MASTER_DBS = "Master Database Connections";

        /// <summary>
        /// Caps each stored list at 10 entries: the new one plus at most 9 earlier ones.
        /// </summary>
        private const int KEEP_LAST_COUNT = 10;


        public static SyncConnectionSpec[] GetRecentMasterConnections(string appName)
        {
            // Unlike the other three getters, this returns null, not an empty array, when the
            // value does not exist yet.
            return GetRecentConnections( appName, REG_MASTERS);
        }
        

        public static void UpdateRecentMasterConnections(string appName, SyncConnectionSpec connection)
        {
            UpdateRecentConnection(appName, REG_MASTERS, connection);
        }



        public static SqlConnectionString[] GetRecentLocalConnections(string appName)
        {
            // ?? turns a missing value into an empty list and the Where drops entries without a
            // database connection string, so callers get an array, never null.
            return (GetRecentConnections(appName, REG_LOCAL_DBS) ?? new SyncConnectionSpec[0]).Select(c => c.DbConnectionString).Where(c => c != null).ToArray();
        }


        public static void UpdateRecentLocalConnections(string appName, SqlConnectionString connection)
        {
            UpdateRecentConnection( appName, REG_LOCAL_DBS, connection);
        }



        public static SqlConnectionString[] GetRecentIntermediateConnections(string appName)
        {
            return (GetRecentConnections(appName, REG_INTERMEDIATE_DBS) ?? new SyncConnectionSpec[0]).Select(c => c.DbConnectionString).Where(c => c != null).ToArray();
        }


        public static void UpdateRecentIntermediateConnections(string appName, SqlConnectionString connection)
        {
            UpdateRecentConnection(appName, REG_INTERMEDIATE_DBS, connection);
        }


        public static SqlConnectionString[] GetRecentMasterDbConnections(string appName)
        {
            return (GetRecentConnections(appName, REG_MASTER_DBS) ?? new SyncConnectionSpec[0]).Select(c => c.DbConnectionString).Where(c => c != null).ToArray();
        }


        public static void UpdateRecentMasterDbConnections(string appName, SqlConnectionString connection)
        {
            UpdateRecentConnection(appName, REG_MASTER_DBS, connection);
        }


        private static SyncConnectionSpec[] GetRecentConnections( string appName, string valueName)
        {
            string registryKey = REG_KEY_NAME.Replace(APP_NAME_TAG, appName);
            // The as cast turns a value of any other type into null, handled like a missing value.
            string[] originalStrings = Registry32.GetValue(registryKey, valueName, null) as string[];
            if (originalStrings == null)
                return null;

            return originalStrings.Select(connectionString =>
            {
                SyncConnectionSpec c;
                // The TryParse result is ignored; entries left null are dropped by the Where
                // below.
                SyncConnectionSpec.TryParse(connectionString, out c);
                return c;
            }
            ).Where( c=>c != null).ToArray();
        }


        private static void UpdateRecentConnection(string appName, string valueName, SyncConnectionSpec connection)
        {
            string registryKey = REG_KEY_NAME.Replace(APP_NAME_TAG, appName);
            List<SyncConnectionSpec> updatedConnections = new List<SyncConnectionSpec>(KEEP_LAST_COUNT);
            updatedConnections.Add(connection);

            // Example: stored A..J, adding C gives C,A,B,D..J; adding new K gives K,A..I and J
            // falls off. Duplicates match by ToString.
            var originalConnections = GetRecentConnections(appName, valueName);
            if(originalConnections != null)
                updatedConnections.AddRange(originalConnections.Where(r => r.ToString() != connection.ToString()).Take(KEEP_LAST_COUNT - 1));

            // The whole list is rewritten, so entries that failed to parse on read are gone after
            // the next update.
            Registry32.SetValue(registryKey, valueName, updatedConnections.Select(c => c.ToString()).ToArray(), RegistryValueKind.MultiString);
        }
    }
}

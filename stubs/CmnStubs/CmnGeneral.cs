// Stand-in for the maker's CmnGeneral library, which no registry serves: a small working
// replacement with only the members that PdbSyncClientLib calls.
using System;
using System.Reflection;

using Microsoft.Win32;

using log4net;

namespace CmnGeneral
{
    public static class DebugHelp
    {
        public static void StdException(ILog log, Exception ex, string format, params object[] args)
        {
            log.Error(string.Format(format, args), ex);
        }
    }

    /// <summary>
    /// Values on the 32-bit registry view; key names begin with the hive, as in
    /// "HKEY_CURRENT_USER\Software\...".
    /// </summary>
    public static class Registry32
    {
        public static object GetValue(string keyName, string valueName, object defaultValue)
        {
            using (RegistryKey key = OpenBaseKey(keyName, out string subKeyName).OpenSubKey(subKeyName))
            {
                return (key == null) ? defaultValue : key.GetValue(valueName, defaultValue);
            }
        }

        public static void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            using (RegistryKey key = OpenBaseKey(keyName, out string subKeyName).CreateSubKey(subKeyName))
            {
                key.SetValue(valueName, value, valueKind);
            }
        }

        static RegistryKey OpenBaseKey(string keyName, out string subKeyName)
        {
            int split = keyName.IndexOf('\\');
            string hiveName = (split < 0) ? keyName : keyName.Substring(0, split);
            subKeyName = (split < 0) ? "" : keyName.Substring(split + 1);

            RegistryHive hive;
            switch (hiveName.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER": hive = RegistryHive.CurrentUser; break;
                case "HKEY_LOCAL_MACHINE": hive = RegistryHive.LocalMachine; break;
                case "HKEY_CLASSES_ROOT": hive = RegistryHive.ClassesRoot; break;
                case "HKEY_USERS": hive = RegistryHive.Users; break;
                default: throw new ArgumentException("Unknown registry hive \"" + hiveName + "\"", nameof(keyName));
            }

            return RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
        }
    }

    public static class AssemblyExtensions
    {
        /// <summary>
        /// Where the assembly was loaded from, before any shadow copy.
        /// </summary>
        public static string GetOriginalAssemblyPath(this Assembly assembly)
        {
            return new Uri(assembly.CodeBase).LocalPath;
        }
    }

    public static class UriExtensions
    {
        /// <summary>
        /// Appends a relative path below the URI, whether or not the URI ends with a slash.
        /// </summary>
        public static Uri Append(this Uri uri, string relative)
        {
            return new Uri(uri.AbsoluteUri.TrimEnd('/') + "/" + relative.TrimStart('/'));
        }
    }
}

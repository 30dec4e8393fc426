/*
 * Points log4net at a log folder under the machine-wide application data folder, loads the calling
 * assembly's own log4net XML file into that assembly's repository, and writes one startup entry.
 * LogFolderPath is set before the file is read, so the file can use it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;
using CmnGeneral;


namespace PdbSyncClientLib
{
    /************************************************************************
     * This class handles setting up log4net.                               *
     ************************************************************************/
    public static class Logging
    {
        private static ILog log;


        public static void ConfigureLog4net(string appName = null)
        {
            // Null or empty falls back to a fixed name, which becomes the folder name under
            // application data.
            if(String.IsNullOrEmpty(appName))
            {
                appName = "PowerDB";
            }

			// Set up log file folder context variable

			string logFolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), appName, "LogFiles");
            log4net.GlobalContext.Properties["LogFolderPath"] = logFolder;

			Assembly callingAssembly = Assembly.GetCallingAssembly();
			// For a path ending in Tool.exe this yields Tool.log4net.config beside it.
			string configFilePath = Path.ChangeExtension(callingAssembly.GetOriginalAssemblyPath(), ".log4net.config");

			Trace.WriteLine("Loading log4net configuration from \"" + configFilePath + "\"");
			XmlConfigurator.Configure(log4net.LogManager.GetRepository(callingAssembly), new FileInfo(configFilePath));
			Logging.log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			log.Info("log4net initialized for " + callingAssembly.FullName + ".");
        }
	}
}

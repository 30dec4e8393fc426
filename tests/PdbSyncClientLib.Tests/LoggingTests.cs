/*
 * Checks that Logging.ConfigureLog4net, given an app name, creates a log file named after the test
 * assembly under LogFiles in that app's folder in common application data.
 */
using System;
using System.IO;

using Xunit;

namespace PdbSyncClientLib.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void ConfigReadBesideTheCallerWritesUnderTheAppsLogFolder()
        {
            string appName = "PdbSyncTest-" + Guid.NewGuid().ToString("N");
            string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), appName);
            try
            {
                Logging.ConfigureLog4net(appName);

                Assert.True(File.Exists(Path.Combine(appFolder, "LogFiles", "PdbSyncClientLib.Tests.log")));
            }
            finally
            {
                // Resetting log4net closes its appenders, which releases the log file so that its
                // folder can then be deleted.
                log4net.LogManager.ResetConfiguration();
                Directory.Delete(appFolder, true);
            }
        }
    }
}

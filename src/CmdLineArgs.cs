/*
 * Holds four string settings, with no parsing or checks of its own.
 */
namespace PdbSyncClientLib
{
    public class CmdLineArgs
    {
        public string LocalDatabase { get; set; }
        public string MasterConnection { get; set; }
        public string PipeName { get; set; }
        public string InstallFolder { get; set; }
    }
}

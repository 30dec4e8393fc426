using System.Threading.Tasks;
using System.Windows;

namespace PdbSyncClientLib
{
    /************************************************************************
     * The helper program's entry: serves its operations to a client on a   *
     * named pipe. Call on the helper's WPF UI thread, whose dispatcher     *
     * runs the operations.                                                 *
     ************************************************************************/
    public static class PdbSyncServer
    {
        /// <summary>
        /// The pipe is listening when this first yields; the task ends when the client stops
        /// calling KeepAlive.
        /// </summary>
        public static async Task ServeStartupAsync(IClientStartup<Window> impl, string pipeName)
        {
            ServiceStartupIPC service = new ServiceStartupIPC(impl);
            using (new StartupIPC_Host(pipeName, service))
            {
                await service.WaitForClientAsync();
            }
        }

        /// <summary>
        /// As ServeStartupAsync, for the sync operations.
        /// </summary>
        public static async Task ServeSyncOperationsAsync(IEnhancedSyncOperations<Window> impl, string pipeName)
        {
            ServiceSyncOperationIPC service = new ServiceSyncOperationIPC(impl);
            using (new SyncOperationIPC_Host(pipeName, service))
            {
                await service.WaitForClientAsync();
            }
        }
    }
}

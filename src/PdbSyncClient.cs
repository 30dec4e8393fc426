/*
 * Gives a client a task-returning method for each helper operation, and every one of them goes
 * through RunAsync. RunAsync starts the operation over a named-pipe proxy with the owner's centre
 * in device pixels, blocks in a modal wait window until the helper is done, then parses the JSON
 * results. StartAsync must succeed first: it runs over the startup pipe, and only after it
 * succeeds does the client open the operations pipe and start a keep-alive timer that pings both
 * pipes. Subclasses supply the centre and the modal wait for WinForms or WPF owners.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using log4net;

namespace PdbSyncClientLib
{
    /************************************************************************
     * The client's entry: has the helper process, listening on its startup *
     * pipe, do each operation while a modal "Processing..." window waits   *
     * over the owner.                                                      *
     ************************************************************************/
    public abstract class PdbSyncClient<WindowType> : IClientStartup<WindowType>, IEnhancedSyncOperations<WindowType>, IDisposable
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Well inside the helper's 60 second keep-alive timeout.
        /// </summary>
        private const int KEEP_ALIVE_INTERVAL_MS = 15000;

        /// <summary>
        /// Made in the constructor and kept for the client's whole life; it carries StartAsync and
        /// every keep-alive.
        /// </summary>
        StartupIPC_Client m_Startup;
        /// <summary>
        /// Null until StartAsync succeeds; Operations reads it, so no other operation may be called
        /// before then.
        /// </summary>
        SyncOperationIPC_Client m_SyncOperations;
        Timer m_KeepAliveTimer;

        protected PdbSyncClient(string startupPipeName)
        {
            m_Startup = new StartupIPC_Client(startupPipeName);
        }

        /// <summary>
        /// The owner's centre in device pixels.
        /// </summary>
        protected abstract WindowPos GetOwnerCenter(WindowType owner);

        /// <summary>
        /// Shows the modal parent window over the owner until the operation is complete.
        /// </summary>
        protected abstract void WaitForCompletion(WindowType owner, IBaseIPC operationInterface, Guid operationID);

        /// <summary>
        /// Asks the helper to serve the sync operations on pipeName, then connects to it.
        /// </summary>
        public Task StartAsync(WindowType owner, string pipeName)
        {
            // RunAsync does all its work before returning, so the task's status is already final
            // here.
            Task<object> task = RunAsync<object>(owner, m_Startup.Proxy, ownerCenter => m_Startup.Proxy.Start(ownerCenter, pipeName));
            if (task.Status == TaskStatus.RanToCompletion)
            {
                // Only a successful start opens the operations client and starts the keep-alive;
                // after a failed start both stay null.
                m_SyncOperations = new SyncOperationIPC_Client(pipeName);
                // The first tick comes 15 s after start and then every 15 s, on a thread-pool
                // thread rather than the UI thread.
                m_KeepAliveTimer = new Timer(KeepAlive, null, KEEP_ALIVE_INTERVAL_MS, KEEP_ALIVE_INTERVAL_MS);
            }

            return task;
        }

        private ISyncOperationIPC Operations { get { return m_SyncOperations.Proxy; } }

        public Task LogoutAsync(WindowType owner)
        {
            // Each wrapper passes Operations both as the interface RunAsync waits on and reads
            // results from, and as the target of the start call, which receives the owner's
            // centre.
            return RunAsync<object>(owner, Operations, ownerCenter => Operations.Logout(ownerCenter));
        }

        public Task<PdbLocalLoginState> GetLoginStateAsync(WindowType owner)
        {
            return RunAsync<PdbLocalLoginState>(owner, Operations, ownerCenter => Operations.GetLoginState(ownerCenter));
        }

        public Task<PdbUserInfo> PerformLoginAsync(WindowType owner, string userName, string password)
        {
            return RunAsync<PdbUserInfo>(owner, Operations, ownerCenter => Operations.PerformLogin(ownerCenter, userName, password));
        }

        public Task<PdbUserInfo> SwitchUserDlgAsync(WindowType owner)
        {
            return RunAsync<PdbUserInfo>(owner, Operations, ownerCenter => Operations.SwitchUserDlg(ownerCenter));
        }

        public Task ConfigureLoginDlgAsync(WindowType owner)
        {
            return RunAsync<object>(owner, Operations, ownerCenter => Operations.ConfigureLoginDlg(ownerCenter));
        }

        public Task<PdbUserInfo[]> GetUserAccountsAsync(WindowType owner, string regionGUID)
        {
            return RunAsync<PdbUserInfo[]>(owner, Operations, ownerCenter => Operations.GetUserAccounts(ownerCenter, regionGUID));
        }

        public Task<bool> EditUserAccountAsync(WindowType owner, string userGUID, bool bReadOnly)
        {
            return RunAsync<bool>(owner, Operations, ownerCenter => Operations.EditUserAccount(ownerCenter, userGUID, bReadOnly));
        }

        public Task DeleteUserAccountAsync(WindowType owner, string userGUID)
        {
            return RunAsync<object>(owner, Operations, ownerCenter => Operations.DeleteUserAccount(ownerCenter, userGUID));
        }

        public Task RestoreUserAccountAsync(WindowType owner, string userGUID)
        {
            return RunAsync<object>(owner, Operations, ownerCenter => Operations.RestoreUserAccount(ownerCenter, userGUID));
        }

        public Task<int> ValidateSchemaAsync(WindowType owner, int minSchema, int maxSchema)
        {
            return RunAsync<int>(owner, Operations, ownerCenter => Operations.ValidateSchema(ownerCenter, minSchema, maxSchema));
        }

        public Task<bool> PackageChangesAsync(WindowType owner, string description = null)
        {
            return RunAsync<bool>(owner, Operations, ownerCenter => Operations.PackageChanges(ownerCenter, description));
        }

        public Task<bool> SyncAsync(WindowType owner)
        {
            return RunAsync<bool>(owner, Operations, ownerCenter => Operations.Sync(ownerCenter));
        }

        public Task<byte[]> HandleSiteLicenseRequestAsync(WindowType owner, byte[] reqData, bool bSilent = false)
        {
            return RunAsync<byte[]>(owner, Operations, ownerCenter => Operations.HandleSiteLicenseRequest(ownerCenter, reqData, bSilent));
        }

        /// <summary>
        /// Starts the operation, waits for it, then reads "ReturnValue" from its results; absent
        /// (a void operation) gives the default. A failure, local or the helper's, faults the task.
        /// </summary>
        private Task<T> RunAsync<T>(WindowType owner, IBaseIPC operationInterface, Func<WindowPos, Guid> startOperation)
        {
            try
            {
                // The start call returns the helper's operation ID. WaitForCompletion blocks the
                // calling thread until the modal window closes, so the task returned below is
                // always already complete.
                Guid operationID = startOperation(GetOwnerCenter(owner));
                WaitForCompletion(owner, operationInterface, operationID);

                // Strings stay strings: a text that looks like a date is not turned into one.
                JObject results = JsonConvert.DeserializeObject<JObject>(operationInterface.GetResults(operationID), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                // For example, results {"ReturnValue": 3} give 3 from ValidateSchemaAsync, while
                // {} gives default(T): 0, false or null.
                JToken returnValue = results["ReturnValue"];
                return Task.FromResult((returnValue == null) ? default(T) : returnValue.ToObject<T>());
            }
            catch (Exception ex)
            {
                log.Error("PdbSyncClient - operation failed", ex);
                // Errors are logged and handed back as a faulted task rather than thrown, so they
                // surface where the caller awaits.
                return Task.FromException<T>(ex);
            }
        }

        /// <summary>
        /// Pings the startup pipe, then the operations pipe. Any failure is logged and swallowed so
        /// the timer keeps running, and a failed first ping skips the second.
        /// </summary>
        private void KeepAlive(object state)
        {
            try
            {
                m_Startup.Proxy.KeepAlive();
                m_SyncOperations.Proxy.KeepAlive();
            }
            catch (Exception ex)
            {
                log.Error("PdbSyncClient.KeepAlive failed", ex);
            }
        }

        /// <summary>
        /// The timer goes first so that no new tick starts on a disposed client; a tick already
        /// running that fails is logged by KeepAlive.
        /// </summary>
        public void Dispose()
        {
            m_KeepAliveTimer?.Dispose();
            m_SyncOperations?.Dispose();
            m_Startup.Dispose();
        }
    }

    /// <summary>
    /// For WinForms owners: waits in ClientParentForm.
    /// </summary>
    public sealed class PdbSyncClientForm : PdbSyncClient<System.Windows.Forms.Form>
    {
        public PdbSyncClientForm(string startupPipeName) : base(startupPipeName)
        {
        }

        /// <summary>
        /// Integer division; for example, Left 100 and Width 801 give X = 100 + 400 = 500.
        /// </summary>
        protected override WindowPos GetOwnerCenter(System.Windows.Forms.Form owner)
        {
            // WinForms bounds are already in device pixels.
            return new WindowPos { X = owner.Left + owner.Width / 2, Y = owner.Top + owner.Height / 2 };
        }

        /// <summary>
        /// ShowDialog blocks until the parent closes; a form shown modally is not disposed on
        /// close, hence the using.
        /// </summary>
        protected override void WaitForCompletion(System.Windows.Forms.Form owner, IBaseIPC operationInterface, Guid operationID)
        {
            using (ClientParentForm parent = new ClientParentForm(operationInterface, operationID))
            {
                parent.ShowDialog(owner);
            }
        }
    }

    /// <summary>
    /// For WPF owners: waits in ClientParentWPF.
    /// </summary>
    public sealed class PdbSyncClientWPF : PdbSyncClient<System.Windows.Window>
    {
        public PdbSyncClientWPF(string startupPipeName) : base(startupPipeName)
        {
        }

        /// <summary>
        /// WPF positions are in device-independent units, so they are converted with the window's
        /// DPI transform. At 150% scaling a centre of (400, 300) becomes (600, 450), and the cast
        /// truncates fractions. The owner must already be shown so that it has a presentation
        /// source.
        /// </summary>
        protected override WindowPos GetOwnerCenter(System.Windows.Window owner)
        {
            System.Windows.Point center = new System.Windows.Point(owner.Left + owner.ActualWidth / 2, owner.Top + owner.ActualHeight / 2);
            System.Windows.Point deviceCenter = System.Windows.PresentationSource.FromVisual(owner).CompositionTarget.TransformToDevice.Transform(center);
            return new WindowPos { X = (int)deviceCenter.X, Y = (int)deviceCenter.Y };
        }

        /// <summary>
        /// Setting Owner before ShowDialog ties the modal window to the owner; ShowDialog blocks
        /// until that window closes.
        /// </summary>
        protected override void WaitForCompletion(System.Windows.Window owner, IBaseIPC operationInterface, Guid operationID)
        {
            ClientParentWPF parent = new ClientParentWPF(operationInterface, operationID);
            parent.Owner = owner;
            parent.ShowDialog();
        }
    }
}

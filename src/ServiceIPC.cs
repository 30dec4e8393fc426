/*
 * Runs UI-bound sync and login operations on a dispatcher thread for a caller that can only start
 * them, poll them and fetch their results. Each public operation method calls StartOperation,
 * which, on the dispatcher thread, opens a ServerParentWPF host window on the caller's point,
 * starts the matching async method of the wrapped implementation with that window as owner, and
 * files the running task under a new Guid. The caller then polls IsComplete, which closes the host
 * window once the task ends, and reads GetResults, which returns the outcome as JSON text.
 * KeepAlive calls refresh a timestamp that WaitForClientAsync checks once a second.
 * m_ActiveOperations is the one lock for the table, the timestamp and the timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Newtonsoft.Json.Linq;

using log4net;

namespace PdbSyncClientLib
{
    /// <summary>
    /// Implemented by the code that does the work; the owner passed in is the host window created
    /// by StartOperation.
    /// </summary>
    public interface IClientStartup<WindowType>
    {
		Task StartAsync(WindowType owner, string pipeName);
	}

    /// <summary>
    /// Task-returning operations that ServiceSyncOperationIPC wraps one for one; each receives the
    /// host window as owner, and its result is read later through GetResults.
    /// </summary>
    public interface IEnhancedSyncOperations<WindowType>
    {
        Task LogoutAsync(WindowType owner);

        Task<PdbLocalLoginState> GetLoginStateAsync(WindowType owner);
        Task<PdbUserInfo> PerformLoginAsync(WindowType owner, string userName, string password);
        Task<PdbUserInfo> SwitchUserDlgAsync(WindowType owner);
		Task ConfigureLoginDlgAsync(WindowType owner);

		Task<PdbUserInfo[]> GetUserAccountsAsync(WindowType owner, string regionGUID);
		Task<bool> EditUserAccountAsync(WindowType owner, string userGUID, bool bReadOnly);
		Task DeleteUserAccountAsync(WindowType owner, string userGUID);
		Task RestoreUserAccountAsync(WindowType owner, string userGUID);

        Task<int> ValidateSchemaAsync(WindowType owner, int minSchema, int maxSchema);
        Task<bool> PackageChangesAsync(WindowType owner, string description = null);
        Task<bool> SyncAsync(WindowType owner);

        Task<byte[]> HandleSiteLicenseRequestAsync(WindowType owner, byte[] reqData, bool bSilent = false);
    }

	/// <summary>
	/// Polling protocol shared by both wrappers: a start method returns an operation Guid,
	/// IsComplete is polled with it, then GetResults returns the outcome as JSON; KeepAlive must be
	/// called within the timeout or WaitForClientAsync finishes.
	/// </summary>
	public interface IBaseIPC
	{
		void KeepAlive();
		void SetKeepAliveTimeout(int seconds);
		bool IsComplete(Guid operationID);
		string GetResults(Guid operationID);
		int GetProcessID();
		void Activate(Guid operationID);
	}

	public interface IStartupIPC : IBaseIPC
	{
		/// <summary>
		/// Returns at once with the operation's Guid; the started task keeps running on the
		/// dispatcher thread.
		/// </summary>
		Guid Start(WindowPos ownerCenter, string pipeName);
	}

	/// <summary>
	/// Mirrors IEnhancedSyncOperations, with each result replaced by an operation Guid and the
	/// owner window replaced by a screen point.
	/// </summary>
	public interface ISyncOperationIPC : IBaseIPC
    {
        Guid Logout(WindowPos ownerCenter);
        Guid GetLoginState(WindowPos ownerCenter);
        Guid PerformLogin(WindowPos ownerCenter, string userName, string password);
        Guid SwitchUserDlg(WindowPos ownerCenter);
        Guid ConfigureLoginDlg(WindowPos ownerCenter);

        Guid GetUserAccounts(WindowPos ownerCenter, string regionGUID);
        Guid EditUserAccount(WindowPos ownerCenter, string userGUID, bool bReadOnly);
        Guid DeleteUserAccount(WindowPos ownerCenter, string userGUID);
        Guid RestoreUserAccount(WindowPos ownerCenter, string userGUID);

        Guid ValidateSchema(WindowPos ownerCenter, int minSchema, int maxSchema);
        Guid PackageChanges(WindowPos ownerCenter, string description = null);
        Guid Sync(WindowPos ownerCenter);

        Guid HandleSiteLicenseRequest(WindowPos ownerCenter, byte[] reqData, bool bSilent = false);
    }

    /// <summary>
    /// Point in device pixels; StartOperation converts it to device-independent units and centres
    /// the host window on it.
    /// </summary>
    [Serializable]
    public struct WindowPos
    {
        public int X, Y;
    }

    /// <summary>
    /// Shared core of the wrappers; OpType selects the result handling in GetResults, and
    /// InterfaceType is the implementation that opFunc receives. Members are protected, so each
    /// derived class chooses which ones it exposes publicly through its interface.
    /// </summary>
    internal class ServiceIPC<OpType, InterfaceType> where OpType : Enum
                                                     where InterfaceType : class
    {
        protected InterfaceType m_OperationsInterface;
        /// <summary>
        /// Entries are added by StartOperation and never removed here, so any Guid returned earlier
        /// stays valid for IsComplete, GetResults and Activate.
        /// </summary>
        protected Dictionary<Guid, OperationStatus<OpType>> m_ActiveOperations = new Dictionary<Guid, OperationStatus<OpType>>();

        public DateTime LastActiveTime
        {
            get
            {
                lock (m_ActiveOperations)
                {
                    return m_LastActiveTime;
                }
            }
        }
        public TimeSpan KeepAliveTimeout
        {
            get
            {
                lock (m_ActiveOperations)
                {
                    return m_KeepAliveTimeout;
                }
            }
        }

        /// <summary>
        /// Set at construction, so the first timeout period counts from creation even before any
        /// KeepAlive call.
        /// </summary>
        DateTime m_LastActiveTime = DateTime.UtcNow;
        /// <summary>
        /// Stays at 60 seconds until SetKeepAliveTimeout changes it.
        /// </summary>
        TimeSpan m_KeepAliveTimeout = TimeSpan.FromSeconds(60);

        Dispatcher m_Dispatcher;

        int m_ProcessID;

        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ServiceIPC()
        {
            // Captures the constructing thread's dispatcher. All host windows belong to that
            // thread, and it must run its dispatcher loop, or every Invoke below waits forever.
            m_Dispatcher = Dispatcher.CurrentDispatcher;
            using (Process curProcess = Process.GetCurrentProcess())
            {
                // Read once here, so GetProcessID needs no lock or process handle later.
                m_ProcessID = curProcess.Id;
            }
        }

        protected void KeepAlive()
        {
            log.DebugFormat("ServiceIPC<{0}>.KeepAlive", typeof(InterfaceType).Name);

            lock (m_ActiveOperations)
            {
                m_LastActiveTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// A value of zero or less ends WaitForClientAsync at its next one-second check, because
        /// the elapsed time is already larger by then.
        /// </summary>
        protected void SetKeepAliveTimeout(int seconds)
        {
            lock (m_ActiveOperations)
            {
                m_KeepAliveTimeout = TimeSpan.FromSeconds(seconds);
            }
        }

        /// <summary>
        /// Throws for any Guid this instance did not issue.
        /// </summary>
        protected bool IsComplete(Guid operationID)
        {
            Window mainWindow = null;
            bool bComplete;
            lock (m_ActiveOperations)
            {
                OperationStatus<OpType> opStatus;
                if (!m_ActiveOperations.TryGetValue(operationID, out opStatus))
                {
                    log.ErrorFormat("ServiceIPC.IsComplete - Unknown operation {0}", operationID);
                    throw new Exception("Unknown operation!");
                }

                // When the task is done, its host window is cleared here and closed on the
                // dispatcher thread, so a second poll does not close it again. The entry itself
                // stays in the dictionary, so GetResults can still run after completion.
                bComplete = opStatus.OpTask.IsCompleted;
                if (bComplete && (opStatus.MainWindow != null))
                {
                    mainWindow = opStatus.MainWindow;
                    opStatus.MainWindow = null;
                }
            }

            // The window is closed synchronously after m_ActiveOperations is unlocked, because the
            // dispatcher thread takes this lock too (StartOperation, WaitForClientAsync).
            if (mainWindow != null)
            {
                m_Dispatcher.Invoke(new Action(() => { mainWindow.Close(); }));
            }

            return bComplete;
        }

		protected int GetProcessID()
        {
            return m_ProcessID;
        }

        /// <summary>
        /// Brings the operation's host window to the front. If activation is refused, Topmost keeps
        /// the window above other windows until a later successful call clears it.
        /// </summary>
        protected void Activate(Guid operationID)
        {
            OperationStatus<OpType> opStatus;
            lock (m_ActiveOperations)
			{
                if (!m_ActiveOperations.TryGetValue(operationID, out opStatus))
				{
					log.ErrorFormat("ServiceIPC.Activate - Unknown operation {0}", operationID);
					throw new Exception("Unknown operation!");
				}
			}

            // Invoked after m_ActiveOperations is unlocked, as in IsComplete. MainWindow is checked
            // on the dispatcher thread, where IsComplete closes it, so a closed window is skipped.
			m_Dispatcher.Invoke(new Action(() =>
			{
                Window mainWindow = opStatus.MainWindow;
                if (mainWindow != null)
				{
                    if (!mainWindow.Activate())
                    {
						log.Info("Unable to activate the server window! Setting topmost...");
                        mainWindow.Topmost = true;
					}
                    else
					{
						mainWindow.Topmost = false;
					}
				}
			}));
        }

        /// <summary>
        /// Creates and starts one operation inside a single dispatcher call, so window creation,
        /// positioning and opFunc all run on the dispatcher thread. opFunc runs synchronously up to
        /// its first await while m_ActiveOperations is held. The entry is added only after opFunc
        /// returns, so a failure leaves no entry and reaches the caller wrapped in the exception
        /// below.
        /// </summary>
        protected Guid StartOperation(OpType opCode, WindowPos? ownerCenter, Func<InterfaceType, Window, Task> opFunc)
        {
            // Replaced inside the dispatcher callback; the Guid returned is the one assigned
            // there.
            Guid opID = new Guid();

            log.InfoFormat("ServiceIPC.StartOperation - {0}", opCode);

            m_Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    lock (m_ActiveOperations)
                    {
                        opID = Guid.NewGuid();

                        OperationStatus<OpType> opStatus = new OperationStatus<OpType>();
                        opStatus.OpCode = opCode;
                        log.Info("ServiceIPC.StartOperation - creating window");
                        opStatus.MainWindow = new ServerParentWPF();
                        if (ownerCenter != null)
                        {
                            // to be set properly once we have a shown window position
                            opStatus.MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                        }
                        else
                        {
	                        opStatus.MainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }

                        // Shown before positioning, because PresentationSource.FromVisual gives a
                        // source only once the window has been shown.
                        opStatus.MainWindow.Show();
						if (ownerCenter != null)
						{
                            var deviceCenter = new System.Windows.Point()
                            {
                                X = ownerCenter.Value.X,
                                Y = ownerCenter.Value.Y
                            };

                            // Example: at 150% scaling the transform divides by 1.5, so a device
                            // point of (1500, 900) becomes (1000, 600); a 400 by 300 window then
                            // gets Left 800 and Top 450.
                            var fromDeviceMatrix = PresentationSource.FromVisual(opStatus.MainWindow).CompositionTarget.TransformFromDevice;
                            var center = fromDeviceMatrix.Transform(deviceCenter);

                            opStatus.MainWindow.Left = center.X - (opStatus.MainWindow.Width / 2);
                            opStatus.MainWindow.Top = center.Y - (opStatus.MainWindow.Height / 2);
						}

                        // The task is stored as returned, usually still running; IsComplete checks
                        // it later.
                        opStatus.OpTask = opFunc(m_OperationsInterface, opStatus.MainWindow);

                        m_ActiveOperations.Add(opID, opStatus);
					}
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("ServiceIPC.StartOperation - {0}", ex);
                    // Dispatcher.Invoke passes this exception on to the thread that called
                    // StartOperation.
                    throw new Exception("ServiceIPC.StartOperation - Could not start the operation!", ex);
                }
            }));

            return opID;
        }

        /// <summary>
        /// Finishes only once more than KeepAliveTimeout has passed since the last KeepAlive. It
        /// checks once a second, so it can end up to a second late. Example: with 60 seconds and a
        /// last call at 10:00:00, the first check after 10:01:00 ends the loop.
        /// </summary>
        public async Task WaitForClientAsync()
        {
            DateTime utcNow;
            DateTime lastActiveTime;
			do
			{
                await Task.Delay(1000);
				utcNow = DateTime.UtcNow;
                // Read through the locked properties, because KeepAlive and SetKeepAliveTimeout
                // write these values from other threads.
                lastActiveTime = LastActiveTime;
			}
            while ((utcNow - lastActiveTime) <= KeepAliveTimeout);
			log.InfoFormat("Client has timed out at {0} (last active {1})", utcNow, lastActiveTime);
		}
    }

	/// <summary>
	/// Exposes the single Start operation; its public methods forward to the protected base members
	/// so the class satisfies IStartupIPC.
	/// </summary>
	internal class ServiceStartupIPC
            : ServiceIPC<ServiceStartupIPC.Operation, IClientStartup<Window>>
            , IStartupIPC
    {
        public enum Operation
        {
            Start = 0
        };

        public ServiceStartupIPC(IClientStartup<Window> impl)
        {
            m_OperationsInterface = impl;
        }

        public void KeepAlive()
        {
            base.KeepAlive();
        }
        public void SetKeepAliveTimeout(int seconds)
        {
            base.SetKeepAliveTimeout(seconds);
        }

        public bool IsComplete(Guid operationID)
        {
            return base.IsComplete(operationID);
        }
        /// <summary>
        /// Returns a JSON object. Start has no result, so this produces an empty object, or
        /// rethrows the failure of a failed start.
        /// </summary>
        public string GetResults(Guid operationID)
        {
            lock (m_ActiveOperations)
            {
                OperationStatus<Operation> opStatus;
                if (!m_ActiveOperations.TryGetValue(operationID, out opStatus))
                {
                    throw new Exception("Unknown operation!");
                }

                JObject retJObj = new JObject();

                switch (opStatus.OpCode)
                {
                    // no return value for standalone start
                    case Operation.Start:
                        // Blocks while holding the lock until the task ends; after IsComplete has
                        // returned true it returns at once. A faulted task throws its failure
                        // wrapped in an AggregateException.
                        opStatus.OpTask.Wait();
                        break;
				    // Reached only for an OpCode that has no case above.
				    default: throw new Exception("Unknown operation!");
                }

                return retJObj.ToString();
            }
        }
        public int GetProcessID()
        {
            return base.GetProcessID();
        }
        public void Activate(Guid operationID)
		{
			base.Activate(operationID);
		}

		public Guid Start(WindowPos ownerCenter, string pipeName)
        {
            // The parameter is a non-nullable WindowPos, so the host window is always placed
            // manually on the given point.
            return StartOperation(Operation.Start, ownerCenter, (opInterface, owner) => { return opInterface.StartAsync(owner, pipeName); });
        }
    }

    /// <summary>
    /// Maps each of the thirteen operations of IEnhancedSyncOperations to a Guid-returning start
    /// method and to a case in GetResults.
    /// </summary>
    internal class ServiceSyncOperationIPC
            : ServiceIPC<ServiceSyncOperationIPC.Operation, IEnhancedSyncOperations<Window>>
            , ISyncOperationIPC
    {
        /// <summary>
        /// Each value pairs a start method below with a case in GetResults; a new value needs both,
        /// or GetResults throws for it.
        /// </summary>
        public enum Operation
        {
            Logout = 0,
            GetLoginState,
            PerformLogin,
            SwitchUserDlg,
            ConfigureLoginDlg,
            GetUserAccounts,
            EditUserAccount,
            DeleteUserAccount,
            RestoreUserAccount,
            ValidateSchema,
            PackageChanges,
            Sync,
            HandleSiteLicenseRequest
        };

        public ServiceSyncOperationIPC(IEnhancedSyncOperations<Window> impl)
        {
            m_OperationsInterface = impl;
        }

        public void KeepAlive()
        {
            base.KeepAlive();
        }
        public void SetKeepAliveTimeout(int seconds)
        {
            base.SetKeepAliveTimeout(seconds);
        }

        public bool IsComplete(Guid operationID)
        {
            return base.IsComplete(operationID);
        }
        /// <summary>
        /// Results are JSON, with the value under "ReturnValue". Void operations return an empty
        /// object. The cast to Task&lt;T&gt; must match the return type of the interface method
        /// behind each OpCode, or the cast gives null and Result throws. Reading Result (Wait, for
        /// a void operation) on a faulted task rethrows the operation's failure to the caller.
        /// </summary>
        public string GetResults(Guid operationID)
        {
            lock (m_ActiveOperations)
            {
                OperationStatus<Operation> opStatus;
                if (!m_ActiveOperations.TryGetValue(operationID, out opStatus))
                {
                    throw new Exception("Unknown operation!");
                }

                JObject retJObj = new JObject();

                switch (opStatus.OpCode)
                {
				    case Operation.Logout:
                    case Operation.ConfigureLoginDlg:
                    case Operation.DeleteUserAccount:
                    case Operation.RestoreUserAccount:
                        // No value, but Wait rethrows a failure as Result does below.
                        opStatus.OpTask.Wait();
                        break;
                    case Operation.GetLoginState:
                        retJObj["ReturnValue"] = JToken.FromObject((opStatus.OpTask as Task<PdbLocalLoginState>).Result);
                        break;
					case Operation.PerformLogin:
						PdbUserInfo pdbUserInfo = (opStatus.OpTask as Task<PdbUserInfo>).Result;
						// A null user becomes "ReturnValue": null in the JSON instead of being
						// passed to FromObject.
						retJObj["ReturnValue"] = (pdbUserInfo == null) ? null : JToken.FromObject(pdbUserInfo);
						break;
					case Operation.SwitchUserDlg:
						pdbUserInfo = (opStatus.OpTask as Task<PdbUserInfo>).Result;
						retJObj["ReturnValue"] = (pdbUserInfo == null) ? null : JToken.FromObject(pdbUserInfo);
                        break;
					case Operation.GetUserAccounts:
						var userArray = (opStatus.OpTask as Task<PdbUserInfo[]>).Result;
						retJObj["ReturnValue"] = (userArray == null) ? null : JToken.FromObject(userArray);
						break;
					case Operation.EditUserAccount:
						// Booleans and integers are written as plain JSON values, e.g. true or 3.
						retJObj["ReturnValue"] = JToken.FromObject((opStatus.OpTask as Task<bool>).Result);
                        break;
					case Operation.ValidateSchema:
                        retJObj["ReturnValue"] = JToken.FromObject((opStatus.OpTask as Task<int>).Result);
                        break;
                    case Operation.PackageChanges:
                        retJObj["ReturnValue"] = JToken.FromObject((opStatus.OpTask as Task<bool>).Result);
                        break;
                    case Operation.Sync:
                        retJObj["ReturnValue"] = JToken.FromObject((opStatus.OpTask as Task<bool>).Result);
                        break;
                    case Operation.HandleSiteLicenseRequest:
                        // Json.NET writes a byte array as a base64 string, so the caller must
                        // decode it.
                        retJObj["ReturnValue"] = JToken.FromObject((opStatus.OpTask as Task<byte[]>).Result);
                        break;

					default: throw new Exception("Unknown operation!");
                }

                return retJObj.ToString();
            }
        }
        public int GetProcessID()
        {
            return base.GetProcessID();
        }
        public void Activate(Guid operationID)
        {
			base.Activate(operationID);
		}

		/// <summary>
		/// Like every start method below, passes ownerCenter as a position, so the host window is
		/// centred on it, and returns the Guid to poll.
		/// </summary>
		public Guid Logout(WindowPos ownerCenter)
        {
			return StartOperation(Operation.Logout, ownerCenter, (opInterface, owner) => { return opInterface.LogoutAsync(owner); });
		}

        public Guid GetLoginState(WindowPos ownerCenter)
        {
            return StartOperation(Operation.GetLoginState, ownerCenter, (opInterface, owner) => { return opInterface.GetLoginStateAsync(owner); });
        }
        public Guid PerformLogin(WindowPos ownerCenter, string userName, string password)
        {
            // The credentials are captured by the lambda and passed unchanged to
            // PerformLoginAsync.
            return StartOperation(Operation.PerformLogin, ownerCenter, (opInterface, owner) => { return opInterface.PerformLoginAsync(owner, userName, password); });
        }
        public Guid SwitchUserDlg(WindowPos ownerCenter)
        {
            return StartOperation(Operation.SwitchUserDlg, ownerCenter, (opInterface, owner) => { return opInterface.SwitchUserDlgAsync(owner); });
        }
        public Guid ConfigureLoginDlg(WindowPos ownerCenter)
        {
            return StartOperation(Operation.ConfigureLoginDlg, ownerCenter, (opInterface, owner) => { return opInterface.ConfigureLoginDlgAsync(owner); });
        }

        public Guid GetUserAccounts(WindowPos ownerCenter, string regionGUID)
		{
			return StartOperation(Operation.GetUserAccounts, ownerCenter, (opInterface, owner) => { return opInterface.GetUserAccountsAsync(owner, regionGUID); });
		}
        public Guid EditUserAccount(WindowPos ownerCenter, string userGUID, bool bReadOnly)
		{
			return StartOperation(Operation.EditUserAccount, ownerCenter, (opInterface, owner) => { return opInterface.EditUserAccountAsync(owner, userGUID, bReadOnly); });
		}
        public Guid DeleteUserAccount(WindowPos ownerCenter, string userGUID)
		{
			return StartOperation(Operation.DeleteUserAccount, ownerCenter, (opInterface, owner) => { return opInterface.DeleteUserAccountAsync(owner, userGUID); });
		}
        public Guid RestoreUserAccount(WindowPos ownerCenter, string userGUID)
		{
			return StartOperation(Operation.RestoreUserAccount, ownerCenter, (opInterface, owner) => { return opInterface.RestoreUserAccountAsync(owner, userGUID); });
		}

		public Guid ValidateSchema(WindowPos ownerCenter, int minSchema, int maxSchema)
        {
            return StartOperation(Operation.ValidateSchema, ownerCenter, (opInterface, owner) => { return opInterface.ValidateSchemaAsync(owner, minSchema, maxSchema); });
        }
        public Guid PackageChanges(WindowPos ownerCenter, string description = null)
        {
            // A null description is passed through unchanged to PackageChangesAsync.
            return StartOperation(Operation.PackageChanges, ownerCenter, (opInterface, owner) => { return opInterface.PackageChangesAsync(owner, description); });
        }
        public Guid Sync(WindowPos ownerCenter)
        {
            return StartOperation(Operation.Sync, ownerCenter, (opInterface, owner) => { return opInterface.SyncAsync(owner); });
        }

        public Guid HandleSiteLicenseRequest(WindowPos ownerCenter, byte[] reqData, bool bSilent = false)
        {
            return StartOperation(Operation.HandleSiteLicenseRequest, ownerCenter, (opInterface, owner) => { return opInterface.HandleSiteLicenseRequestAsync(owner, reqData, bSilent); });
        }
    }
}

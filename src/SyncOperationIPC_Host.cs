/*
 * Serves ISyncOperationIPC over a named pipe: the host wraps a stub around the given
 * implementation in an ExecutorCmdProc and starts a NamedPipeHost on it. Each request reaches the
 * stub as a method name plus a JSON object; the stub turns that object into the matching private
 * input struct, calls the implementation, and wraps the return value in an output struct whose
 * JSON becomes the reply. Failures of any kind become an error record on the reply instead of
 * being thrown. The constructor starts the pipe host and Dispose releases it.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using CmnWebAPI;
using CmnGeneral;
using log4net;
using log4net.Core;


namespace PdbSyncClientLib
{
    /************************************************************************
     * This class hosts the named pipe and commands various windows events  *
     * on behalf of the host process.                                       *
     ************************************************************************/
    internal sealed class SyncOperationIPC_Host : IDisposable
    {
        /// <summary>
        /// Marks the stub as serving ISyncOperationIPC; the dispatch itself is the string switch in
        /// ExecuteMethodAsync, so adding an interface method needs a new case and a new pair of
        /// parameter structs here.
        /// </summary>
        [PdbRpcStub(typeof(ISyncOperationIPC))]
        private class SyncOperationIPC_Stub : IMethodExecutor
        {
            /// <summary>
            /// Each input struct's public field names are the JSON property names a caller must
            /// send; ToObject matches them by name, and an absent property leaves its field at the
            /// default, so ownerCenter would be a default WindowPos.
            /// </summary>
            private struct Logout_InputParams
            {
                public WindowPos ownerCenter;
            }

            private struct Logout_OutputParams
            {
                /// <summary>
                /// Return values travel in a field named _returnValue_, so a reply looks like
                /// {"_returnValue_": ...} and the caller reads that property.
                /// </summary>
                public Guid _returnValue_;
            }

            private struct GetLoginState_InputParams
            {
                public WindowPos ownerCenter;
            }

            private struct GetLoginState_OutputParams
            {
                public Guid _returnValue_;
            }

            private struct PerformLogin_InputParams
            {
                public WindowPos ownerCenter;
                public string userName;
                public string password;
            }

            private struct PerformLogin_OutputParams
            {
                public Guid _returnValue_;
            }

            private struct SwitchUserDlg_InputParams
            {
                public WindowPos ownerCenter;
            }

            private struct SwitchUserDlg_OutputParams
            {
                public Guid _returnValue_;
            }

            private struct ConfigureLoginDlg_InputParams
            {
                public WindowPos ownerCenter;
            }

            private struct ConfigureLoginDlg_OutputParams
            {
                public Guid _returnValue_;
            }

            private struct GetUserAccounts_InputParams
            {
                public WindowPos ownerCenter;
                public string regionGUID;
            }

            private struct GetUserAccounts_OutputParams
            {
                public Guid _returnValue_;
            }

            private struct EditUserAccount_InputParams
            {
                public WindowPos ownerCenter;
                public string userGUID;
                public bool bReadOnly;
            }

            private struct EditUserAccount_OutputParams
            {
                public Guid _returnValue_;
            }

            private struct DeleteUserAccount_InputParams
            {
                public WindowPos ownerCenter;
                public string userGUID;
            }

            private struct DeleteUserAccount_OutputParams
            {
                public Guid _returnValue_;
            }

            private struct RestoreUserAccount_InputParams
            {
                public WindowPos ownerCenter;
                public string userGUID;
            }

            private struct RestoreUserAccount_OutputParams
            {
                public Guid _returnValue_;
            }

            private struct ValidateSchema_InputParams
            {
                public WindowPos ownerCenter;
                /// <summary>
                /// Both bounds pass through unchanged; no order between them is checked here.
                /// </summary>
                public int minSchema;
                public int maxSchema;
            }

            private struct ValidateSchema_OutputParams
            {
                public Guid _returnValue_;
            }

            private struct PackageChanges_InputParams
            {
                public WindowPos ownerCenter;
                public string description;
            }

            private struct PackageChanges_OutputParams
            {
                public Guid _returnValue_;
            }

            private struct Sync_InputParams
            {
                public WindowPos ownerCenter;
            }

            private struct Sync_OutputParams
            {
                public Guid _returnValue_;
            }

            private struct HandleSiteLicenseRequest_InputParams
            {
                public WindowPos ownerCenter;
                /// <summary>
                /// Json.NET carries a byte array as a base64 string, so callers send reqData in
                /// that form; an absent or null value stays null.
                /// </summary>
                public Byte[] reqData;
                public bool bSilent;
            }

            private struct HandleSiteLicenseRequest_OutputParams
            {
                public Guid _returnValue_;
            }

            /// <summary>
            /// KeepAlive takes and returns nothing, yet still has empty structs so its case follows
            /// the same parse, call, serialize steps and the reply Output is an empty JSON object
            /// rather than null.
            /// </summary>
            private struct KeepAlive_InputParams
            {
            }

            private struct KeepAlive_OutputParams
            {
            }

            private struct SetKeepAliveTimeout_InputParams
            {
                /// <summary>
                /// Forwarded as is; zero or negative values are not rejected here.
                /// </summary>
                public int seconds;
            }

            private struct SetKeepAliveTimeout_OutputParams
            {
            }

            private struct IsComplete_InputParams
            {
                /// <summary>
                /// Has the same type as the Guid that most of the calls above return, so such a
                /// value can be passed back to IsComplete, GetResults or Activate.
                /// </summary>
                public Guid operationID;
            }

            private struct IsComplete_OutputParams
            {
                public bool _returnValue_;
            }

            private struct GetResults_InputParams
            {
                public Guid operationID;
            }

            private struct GetResults_OutputParams
            {
                public string _returnValue_;
            }

            private struct GetProcessID_InputParams
            {
            }

            private struct GetProcessID_OutputParams
            {
                public int _returnValue_;
            }

            private struct Activate_InputParams
            {
                public Guid operationID;
            }

            private struct Activate_OutputParams
            {
            }


            /// <summary>
            /// Every call is forwarded here; if it were null, each request would fail with a
            /// NullReferenceException that comes back as an error reply.
            /// </summary>
            private ISyncOperationIPC m_Impl;

            public SyncOperationIPC_Stub(ISyncOperationIPC impl)
            {
                m_Impl = impl;
            }

            public OutputWrapper<JObject> ExecuteMethod(string methodName, JObject inputParamsJson)
            {
                // ExecuteMethodAsync contains no await, so it runs to the end on the calling
                // thread before returning; .Result hands back the finished reply without waiting,
                // and it does not throw, since exceptions are caught inside.
                return ExecuteMethodAsync(methodName, inputParamsJson).Result;
            }

            public async Task<OutputWrapper<JObject>> ExecuteMethodAsync(string methodName, JObject inputParamsJson)
            {
                // On return exactly one of Output or Error is set: Output when a case finishes,
                // Error when the try throws.
                OutputWrapper<JObject> result = new OutputWrapper<JObject>();
                try
                {
                    // The match is ordinal and case-sensitive, so "logout" falls to default and
                    // returns an unknown-method error.
                    switch (methodName)
                    {
                        case "Logout":
                        {
                            // A null inputParamsJson makes ToObject throw a
                            // NullReferenceException, which the catch turns into an error reply.
                            Logout_InputParams inputParams = inputParamsJson.ToObject<Logout_InputParams>();
                            // Declared without new; assigning its one field makes the struct
                            // definitely assigned so FromObject may read it.
                            Logout_OutputParams outputParams;
                            outputParams._returnValue_ = m_Impl.Logout(inputParams.ownerCenter);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "GetLoginState":
                        {
                            GetLoginState_InputParams inputParams = inputParamsJson.ToObject<GetLoginState_InputParams>();
                            GetLoginState_OutputParams outputParams;
                            outputParams._returnValue_ = m_Impl.GetLoginState(inputParams.ownerCenter);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "PerformLogin":
                        {
                            PerformLogin_InputParams inputParams = inputParamsJson.ToObject<PerformLogin_InputParams>();
                            PerformLogin_OutputParams outputParams;
                            // userName and password go on as received, including null when the
                            // JSON omits them.
                            outputParams._returnValue_ = m_Impl.PerformLogin(inputParams.ownerCenter, inputParams.userName, inputParams.password);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "SwitchUserDlg":
                        {
                            SwitchUserDlg_InputParams inputParams = inputParamsJson.ToObject<SwitchUserDlg_InputParams>();
                            SwitchUserDlg_OutputParams outputParams;
                            outputParams._returnValue_ = m_Impl.SwitchUserDlg(inputParams.ownerCenter);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "ConfigureLoginDlg":
                        {
                            ConfigureLoginDlg_InputParams inputParams = inputParamsJson.ToObject<ConfigureLoginDlg_InputParams>();
                            ConfigureLoginDlg_OutputParams outputParams;
                            outputParams._returnValue_ = m_Impl.ConfigureLoginDlg(inputParams.ownerCenter);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "GetUserAccounts":
                        {
                            GetUserAccounts_InputParams inputParams = inputParamsJson.ToObject<GetUserAccounts_InputParams>();
                            GetUserAccounts_OutputParams outputParams;
                            outputParams._returnValue_ = m_Impl.GetUserAccounts(inputParams.ownerCenter, inputParams.regionGUID);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "EditUserAccount":
                        {
                            EditUserAccount_InputParams inputParams = inputParamsJson.ToObject<EditUserAccount_InputParams>();
                            EditUserAccount_OutputParams outputParams;
                            outputParams._returnValue_ = m_Impl.EditUserAccount(inputParams.ownerCenter, inputParams.userGUID, inputParams.bReadOnly);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "DeleteUserAccount":
                        {
                            DeleteUserAccount_InputParams inputParams = inputParamsJson.ToObject<DeleteUserAccount_InputParams>();
                            DeleteUserAccount_OutputParams outputParams;
                            outputParams._returnValue_ = m_Impl.DeleteUserAccount(inputParams.ownerCenter, inputParams.userGUID);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "RestoreUserAccount":
                        {
                            RestoreUserAccount_InputParams inputParams = inputParamsJson.ToObject<RestoreUserAccount_InputParams>();
                            RestoreUserAccount_OutputParams outputParams;
                            outputParams._returnValue_ = m_Impl.RestoreUserAccount(inputParams.ownerCenter, inputParams.userGUID);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "ValidateSchema":
                        {
                            ValidateSchema_InputParams inputParams = inputParamsJson.ToObject<ValidateSchema_InputParams>();
                            ValidateSchema_OutputParams outputParams;
                            outputParams._returnValue_ = m_Impl.ValidateSchema(inputParams.ownerCenter, inputParams.minSchema, inputParams.maxSchema);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "PackageChanges":
                        {
                            PackageChanges_InputParams inputParams = inputParamsJson.ToObject<PackageChanges_InputParams>();
                            PackageChanges_OutputParams outputParams;
                            outputParams._returnValue_ = m_Impl.PackageChanges(inputParams.ownerCenter, inputParams.description);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "Sync":
                        {
                            Sync_InputParams inputParams = inputParamsJson.ToObject<Sync_InputParams>();
                            Sync_OutputParams outputParams;
                            outputParams._returnValue_ = m_Impl.Sync(inputParams.ownerCenter);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "HandleSiteLicenseRequest":
                        {
                            HandleSiteLicenseRequest_InputParams inputParams = inputParamsJson.ToObject<HandleSiteLicenseRequest_InputParams>();
                            HandleSiteLicenseRequest_OutputParams outputParams;
                            // bSilent is false when the property is absent.
                            outputParams._returnValue_ = m_Impl.HandleSiteLicenseRequest(inputParams.ownerCenter, inputParams.reqData, inputParams.bSilent);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "KeepAlive":
                        {
                            KeepAlive_InputParams inputParams = inputParamsJson.ToObject<KeepAlive_InputParams>();
                            // The call runs before outputParams is declared; a struct with no
                            // fields counts as assigned without initialization, so it can be
                            // serialized directly.
                            m_Impl.KeepAlive();
                            KeepAlive_OutputParams outputParams;
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "SetKeepAliveTimeout":
                        {
                            SetKeepAliveTimeout_InputParams inputParams = inputParamsJson.ToObject<SetKeepAliveTimeout_InputParams>();
                            m_Impl.SetKeepAliveTimeout(inputParams.seconds);
                            SetKeepAliveTimeout_OutputParams outputParams;
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "IsComplete":
                        {
                            IsComplete_InputParams inputParams = inputParamsJson.ToObject<IsComplete_InputParams>();
                            IsComplete_OutputParams outputParams;
                            // The operationID is passed through untouched; what an unknown ID
                            // yields is up to the implementation.
                            outputParams._returnValue_ = m_Impl.IsComplete(inputParams.operationID);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "GetResults":
                        {
                            GetResults_InputParams inputParams = inputParamsJson.ToObject<GetResults_InputParams>();
                            GetResults_OutputParams outputParams;
                            // The result string is returned as is inside _returnValue_; it is not
                            // parsed as JSON here.
                            outputParams._returnValue_ = m_Impl.GetResults(inputParams.operationID);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "GetProcessID":
                        {
                            GetProcessID_InputParams inputParams = inputParamsJson.ToObject<GetProcessID_InputParams>();
                            GetProcessID_OutputParams outputParams;
                            // The input struct is still parsed even though it is empty, so a null
                            // payload fails here like in every other case.
                            outputParams._returnValue_ = m_Impl.GetProcessID();
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "Activate":
                        {
                            Activate_InputParams inputParams = inputParamsJson.ToObject<Activate_InputParams>();
                            m_Impl.Activate(inputParams.operationID);
                            Activate_OutputParams outputParams;
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        default:
                            // Thrown inside the try, so an unknown name reaches the caller as an
                            // error reply, not an exception.
                            throw new Exception("Unknown method name \"" + methodName + "\"");
                    }
                }
                catch(Exception e)
                {
                    // Catches failures from parsing, from the implementation and from
                    // serialization alike; ExecuteMethodAsync itself then returns normally with
                    // the error in the reply.
                    result.Error = new ExceptionInfo(e);
                }

                return result;
            }
        }


        /// <summary>
        /// Owns the pipe server for this host's lifetime.
        /// </summary>
        private NamedPipeHost m_NpHost;

        public SyncOperationIPC_Host(string pipeName, ISyncOperationIPC impl)
        {
            // The stub is reachable only through this command processor; users of the host never
            // see it.
            ICommandProcessor cmdProc = new ExecutorCmdProc(new SyncOperationIPC_Stub(impl));
            m_NpHost = new NamedPipeHost(pipeName, cmdProc, 4096, 4096);
            // Serving starts here in the constructor, so impl must be usable before the host is
            // created; m_NpHost is assigned first so Dispose has it to release.
            m_NpHost.Run();
        }

        public void Dispose()
        {
            // Releases only the pipe host; the implementation passed in is not disposed here, so
            // its owner stays responsible for it.
            m_NpHost.Dispose();
        }
    }
}

/*
 * Gives in-process code an ISyncOperationIPC proxy whose calls travel over a named pipe to another
 * process. The constructor builds a NamedPipeClient for the given pipe name, wraps it in a
 * CmdProcExecutor, and hands that to the nested proxy; Dispose releases the pipe client. Each
 * proxy method copies its arguments into a sequential input struct, passes that struct with its
 * own name string to ExecuteMethod, and returns the _returnValue_ field of the matching output
 * struct. Thirteen methods take a WindowPos first and return a Guid; the remaining six, KeepAlive
 * through Activate, have the same signatures and bodies as in StartupIPC_Client.
 */
using System;
using System.Runtime.InteropServices;

using CmnWebAPI;

namespace PdbSyncClientLib
{
    internal sealed partial class SyncOperationIPC_Client : IDisposable
    {
        /// <summary>
        /// Disposed by Dispose; the executor built on top of it is not disposed separately here.
        /// </summary>
        NamedPipeClient m_Client;

        public ISyncOperationIPC Proxy { get; private set; }

        public SyncOperationIPC_Client (string pipeName)
        {
            m_Client = new NamedPipeClient(pipeName);
            // The timeout is set before the executor wraps the client, so it is in place before
            // any proxy call can connect.
            m_Client.ConnectTimeoutMs = 30000;

            CmdProcExecutor proc = new CmdProcExecutor(m_Client);
            // The concrete proxy class is private, so callers see it only through the
            // ISyncOperationIPC property.
            Proxy = new SyncOperationIPC_Proxy (proc);
        }

        public void Dispose()
        {
            // Only the pipe client is released; Proxy stays assigned, and this class keeps no flag
            // recording that it was disposed.
            m_Client.Dispose();
        }

        //
        // Generated code, do not modify
        //
        [PdbRpcProxyAttribute(typeof(ISyncOperationIPC))]
        private partial class SyncOperationIPC_Proxy :	ISyncOperationIPC, IBaseIPC
        {
             /// <summary>
             /// Set once by the constructor; every method below sends through it and the proxy
             /// holds no other state.
             /// </summary>
             IMethodExecutor m_Executor;

             public SyncOperationIPC_Proxy (IMethodExecutor methodExecutor) { m_Executor = methodExecutor; }

             /// <summary>
             /// Example: Logout(pos) sends a Logout_InputParams holding only pos under the name
             /// "Logout" and returns whatever Guid comes back in Logout_OutputParams.
             /// </summary>
             public System.Guid Logout( WindowPos ownerCenter) 
             {
                 Logout_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;

                 Logout_OutputParams _o_ = m_Executor.ExecuteMethod<Logout_InputParams, Logout_OutputParams> ("Logout", _i_);
 return ( _o_._returnValue_ );
             }

             public System.Guid GetLoginState( WindowPos ownerCenter) 
             {
                 GetLoginState_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;

                 GetLoginState_OutputParams _o_ = m_Executor.ExecuteMethod<GetLoginState_InputParams, GetLoginState_OutputParams> ("GetLoginState", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// userName and password are copied into the input struct in parameter order and sent
             /// with no client-side check; null strings pass through unchanged.
             /// </summary>
             public System.Guid PerformLogin( WindowPos ownerCenter,  String userName,  String password) 
             {
                 PerformLogin_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;
_i_.userName = userName;
_i_.password = password;

                 PerformLogin_OutputParams _o_ = m_Executor.ExecuteMethod<PerformLogin_InputParams, PerformLogin_OutputParams> ("PerformLogin", _i_);
 return ( _o_._returnValue_ );
             }

             public System.Guid SwitchUserDlg( WindowPos ownerCenter) 
             {
                 SwitchUserDlg_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;

                 SwitchUserDlg_OutputParams _o_ = m_Executor.ExecuteMethod<SwitchUserDlg_InputParams, SwitchUserDlg_OutputParams> ("SwitchUserDlg", _i_);
 return ( _o_._returnValue_ );
             }

             public System.Guid ConfigureLoginDlg( WindowPos ownerCenter) 
             {
                 ConfigureLoginDlg_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;

                 ConfigureLoginDlg_OutputParams _o_ = m_Executor.ExecuteMethod<ConfigureLoginDlg_InputParams, ConfigureLoginDlg_OutputParams> ("ConfigureLoginDlg", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// regionGUID is a string, sent as given with no parsing to System.Guid, unlike
             /// operationID in the shared calls.
             /// </summary>
             public System.Guid GetUserAccounts( WindowPos ownerCenter,  String regionGUID) 
             {
                 GetUserAccounts_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;
_i_.regionGUID = regionGUID;

                 GetUserAccounts_OutputParams _o_ = m_Executor.ExecuteMethod<GetUserAccounts_InputParams, GetUserAccounts_OutputParams> ("GetUserAccounts", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// bReadOnly travels as the last field, after ownerCenter and userGUID, mirroring the
             /// parameter order.
             /// </summary>
             public System.Guid EditUserAccount( WindowPos ownerCenter,  String userGUID,  bool bReadOnly) 
             {
                 EditUserAccount_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;
_i_.userGUID = userGUID;
_i_.bReadOnly = bReadOnly;

                 EditUserAccount_OutputParams _o_ = m_Executor.ExecuteMethod<EditUserAccount_InputParams, EditUserAccount_OutputParams> ("EditUserAccount", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// DeleteUserAccount and RestoreUserAccount share the same argument shape, a WindowPos
             /// plus a userGUID string, and differ only in the name string passed to the executor.
             /// </summary>
             public System.Guid DeleteUserAccount( WindowPos ownerCenter,  String userGUID) 
             {
                 DeleteUserAccount_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;
_i_.userGUID = userGUID;

                 DeleteUserAccount_OutputParams _o_ = m_Executor.ExecuteMethod<DeleteUserAccount_InputParams, DeleteUserAccount_OutputParams> ("DeleteUserAccount", _i_);
 return ( _o_._returnValue_ );
             }

             public System.Guid RestoreUserAccount( WindowPos ownerCenter,  String userGUID) 
             {
                 RestoreUserAccount_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;
_i_.userGUID = userGUID;

                 RestoreUserAccount_OutputParams _o_ = m_Executor.ExecuteMethod<RestoreUserAccount_InputParams, RestoreUserAccount_OutputParams> ("RestoreUserAccount", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// Example: ValidateSchema(pos, 3, 7) sends minSchema 3 and maxSchema 7 as Int32
             /// fields; the bounds are not compared here, so a call with 7 and 3 is sent in that
             /// order too.
             /// </summary>
             public System.Guid ValidateSchema( WindowPos ownerCenter,  Int32 minSchema,  Int32 maxSchema) 
             {
                 ValidateSchema_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;
_i_.minSchema = minSchema;
_i_.maxSchema = maxSchema;

                 ValidateSchema_OutputParams _o_ = m_Executor.ExecuteMethod<ValidateSchema_InputParams, ValidateSchema_OutputParams> ("ValidateSchema", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// description is sent as given; an empty or null string is not replaced or rejected
             /// here.
             /// </summary>
             public System.Guid PackageChanges( WindowPos ownerCenter,  String description) 
             {
                 PackageChanges_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;
_i_.description = description;

                 PackageChanges_OutputParams _o_ = m_Executor.ExecuteMethod<PackageChanges_InputParams, PackageChanges_OutputParams> ("PackageChanges", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// Carries nothing but the window position; the Guid returned is read from
             /// Sync_OutputParams like the others.
             /// </summary>
             public System.Guid Sync( WindowPos ownerCenter) 
             {
                 Sync_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;

                 Sync_OutputParams _o_ = m_Executor.ExecuteMethod<Sync_InputParams, Sync_OutputParams> ("Sync", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// reqData goes into the struct as an array reference with bSilent after it; a null or
             /// empty array is sent without a check here.
             /// </summary>
             public System.Guid HandleSiteLicenseRequest( WindowPos ownerCenter,  Byte[] reqData,  bool bSilent) 
             {
                 HandleSiteLicenseRequest_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;
_i_.reqData = reqData;
_i_.bSilent = bSilent;

                 HandleSiteLicenseRequest_OutputParams _o_ = m_Executor.ExecuteMethod<HandleSiteLicenseRequest_InputParams, HandleSiteLicenseRequest_OutputParams> ("HandleSiteLicenseRequest", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// The input struct is passed without any field assigned, which C# allows only for a
             /// struct with no fields; nothing from the output struct is returned to the caller.
             /// </summary>
             public void KeepAlive()  
             {
                 KeepAlive_InputParams _i_;

                 KeepAlive_OutputParams _o_ = m_Executor.ExecuteMethod<KeepAlive_InputParams, KeepAlive_OutputParams> ("KeepAlive", _i_);
             }

             /// <summary>
             /// seconds is sent as given; zero or negative values are not filtered here.
             /// </summary>
             public void SetKeepAliveTimeout( int seconds) 
             {
                 SetKeepAliveTimeout_InputParams _i_;
                 _i_.seconds = seconds;

                 SetKeepAliveTimeout_OutputParams _o_ = m_Executor.ExecuteMethod<SetKeepAliveTimeout_InputParams, SetKeepAliveTimeout_OutputParams> ("SetKeepAliveTimeout", _i_);
             }

             /// <summary>
             /// Returns the bool from IsComplete_OutputParams; IBaseIPC callers such as the parent
             /// windows poll this on each timer tick.
             /// </summary>
             public bool IsComplete( System.Guid operationID) 
             {
                 IsComplete_InputParams _i_;
                 _i_.operationID = operationID;

                 IsComplete_OutputParams _o_ = m_Executor.ExecuteMethod<IsComplete_InputParams, IsComplete_OutputParams> ("IsComplete", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// Returns the server's string unchanged, so a null result reaches the caller as null.
             /// </summary>
             public String GetResults( System.Guid operationID) 
             {
                 GetResults_InputParams _i_;
                 _i_.operationID = operationID;

                 GetResults_OutputParams _o_ = m_Executor.ExecuteMethod<GetResults_InputParams, GetResults_OutputParams> ("GetResults", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// Like KeepAlive, sends an input struct with no fields and returns the Int32 read
             /// from GetProcessID_OutputParams.
             /// </summary>
             public Int32 GetProcessID()  
             {
                 GetProcessID_InputParams _i_;

                 GetProcessID_OutputParams _o_ = m_Executor.ExecuteMethod<GetProcessID_InputParams, GetProcessID_OutputParams> ("GetProcessID", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// The parent windows forward their activation through Activate with the same
             /// operation ID they poll.
             /// </summary>
             public void Activate( System.Guid operationID) 
             {
                 Activate_InputParams _i_;
                 _i_.operationID = operationID;

                 // Nothing is returned from Activate; the call finishes once the executor returns.
                 Activate_OutputParams _o_ = m_Executor.ExecuteMethod<Activate_InputParams, Activate_OutputParams> ("Activate", _i_);
             }

/// <summary>
/// Input structs hold a method's parameters in declaration order with sequential layout; output
/// structs hold a single field named _returnValue_ whose type is the method's return type.
/// </summary>
[StructLayout(LayoutKind.Sequential)] private struct Activate_InputParams{ public System.Guid operationID;
};

[StructLayout(LayoutKind.Sequential)] private struct ConfigureLoginDlg_InputParams{ public WindowPos ownerCenter;
};

[StructLayout(LayoutKind.Sequential)] private struct ConfigureLoginDlg_OutputParams{ public System.Guid _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct DeleteUserAccount_InputParams{ public WindowPos ownerCenter; public String userGUID;
};

[StructLayout(LayoutKind.Sequential)] private struct DeleteUserAccount_OutputParams{ public System.Guid _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct EditUserAccount_InputParams{ public WindowPos ownerCenter; public String userGUID; public bool bReadOnly;
};

[StructLayout(LayoutKind.Sequential)] private struct EditUserAccount_OutputParams{ public System.Guid _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct GetLoginState_InputParams{ public WindowPos ownerCenter;
};

[StructLayout(LayoutKind.Sequential)] private struct GetLoginState_OutputParams{ public System.Guid _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct GetProcessID_OutputParams{ public Int32 _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct GetResults_InputParams{ public System.Guid operationID;
};

[StructLayout(LayoutKind.Sequential)] private struct GetResults_OutputParams{ public String _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct GetUserAccounts_InputParams{ public WindowPos ownerCenter; public String regionGUID;
};

[StructLayout(LayoutKind.Sequential)] private struct GetUserAccounts_OutputParams{ public System.Guid _returnValue_;
};

/// <summary>
/// Field order ownerCenter, reqData, bSilent matches the parameter order of
/// HandleSiteLicenseRequest.
/// </summary>
[StructLayout(LayoutKind.Sequential)] private struct HandleSiteLicenseRequest_InputParams{ public WindowPos ownerCenter; public Byte[] reqData; public bool bSilent;
};

[StructLayout(LayoutKind.Sequential)] private struct HandleSiteLicenseRequest_OutputParams{ public System.Guid _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct IsComplete_InputParams{ public System.Guid operationID;
};

[StructLayout(LayoutKind.Sequential)] private struct IsComplete_OutputParams{ public bool _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct Logout_InputParams{ public WindowPos ownerCenter;
};

[StructLayout(LayoutKind.Sequential)] private struct Logout_OutputParams{ public System.Guid _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct PackageChanges_InputParams{ public WindowPos ownerCenter; public String description;
};

[StructLayout(LayoutKind.Sequential)] private struct PackageChanges_OutputParams{ public System.Guid _returnValue_;
};

/// <summary>
/// userName comes before password here, as in PerformLogin's parameter list; swapping the fields
/// would change which value lands where.
/// </summary>
[StructLayout(LayoutKind.Sequential)] private struct PerformLogin_InputParams{ public WindowPos ownerCenter; public String userName; public String password;
};

[StructLayout(LayoutKind.Sequential)] private struct PerformLogin_OutputParams{ public System.Guid _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct RestoreUserAccount_InputParams{ public WindowPos ownerCenter; public String userGUID;
};

[StructLayout(LayoutKind.Sequential)] private struct RestoreUserAccount_OutputParams{ public System.Guid _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct SetKeepAliveTimeout_InputParams{ public Int32 seconds;
};

[StructLayout(LayoutKind.Sequential)] private struct SwitchUserDlg_InputParams{ public WindowPos ownerCenter;
};

[StructLayout(LayoutKind.Sequential)] private struct SwitchUserDlg_OutputParams{ public System.Guid _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct Sync_InputParams{ public WindowPos ownerCenter;
};

[StructLayout(LayoutKind.Sequential)] private struct Sync_OutputParams{ public System.Guid _returnValue_;
};

/// <summary>
/// minSchema precedes maxSchema, matching the argument order of ValidateSchema.
/// </summary>
[StructLayout(LayoutKind.Sequential)] private struct ValidateSchema_InputParams{ public WindowPos ownerCenter; public Int32 minSchema; public Int32 maxSchema;
};

[StructLayout(LayoutKind.Sequential)] private struct ValidateSchema_OutputParams{ public System.Guid _returnValue_;
};
        }
        // End: generated code
    }
}

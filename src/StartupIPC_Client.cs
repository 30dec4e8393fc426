/*
 * Connects to a named pipe and exposes an IStartupIPC proxy whose calls are carried to the other
 * end by a CmdProcExecutor. Each proxy method fills a sequential input struct with its arguments,
 * passes it with the method's own name to ExecuteMethod, and returns the _returnValue_ field of
 * the output struct. The proxy also implements IBaseIPC, the interface the parent windows poll and
 * activate through, and Dispose releases the pipe client the proxy depends on.
 */
using System;
using System.Runtime.InteropServices;

using CmnWebAPI;

namespace PdbSyncClientLib
{
  internal sealed partial class StartupIPC_Client : IDisposable
    {
        /// <summary>
        /// Owned by this object and released in Dispose; the executor and proxy reach the server
        /// through it.
        /// </summary>
        NamedPipeClient m_Client;

        public IStartupIPC Proxy { get; private set; }

        public StartupIPC_Client (string pipeName)
        {
            m_Client = new NamedPipeClient(pipeName);
            // Set before the executor and proxy are built on this client, so it is in place for
            // the first call.
            m_Client.ConnectTimeoutMs = 30000;

            CmdProcExecutor proc = new CmdProcExecutor(m_Client);
            // Assigned only here, through the private setter, so Proxy always wraps this
            // instance's pipe.
            Proxy = new StartupIPC_Proxy (proc);
        }

        public void Dispose()
        {
            m_Client.Dispose();
        }

        //
        // Generated code, do not modify
        //
        [PdbRpcProxyAttribute(typeof(IStartupIPC))]
        private partial class StartupIPC_Proxy :	IStartupIPC, IBaseIPC
        {
             IMethodExecutor m_Executor;

             public StartupIPC_Proxy (IMethodExecutor methodExecutor) { m_Executor = methodExecutor; }

             /// <summary>
             /// Example: Start(pos, "p") packs pos and "p" into Start_InputParams, sends it under
             /// the name "Start", and returns the Guid read from Start_OutputParams.
             /// </summary>
             public System.Guid Start( WindowPos ownerCenter, String pipeName) 
             {
                 Start_InputParams _i_;
                 _i_.ownerCenter = ownerCenter;
_i_.pipeName = pipeName;

                 Start_OutputParams _o_ = m_Executor.ExecuteMethod<Start_InputParams, Start_OutputParams> ("Start", _i_);
 return ( _o_._returnValue_ );
             }

             public void KeepAlive()  
             {
                 // Passed without assignment, which C# permits only for a struct with no fields,
                 // so KeepAlive sends no arguments.
                 KeepAlive_InputParams _i_;

                 KeepAlive_OutputParams _o_ = m_Executor.ExecuteMethod<KeepAlive_InputParams, KeepAlive_OutputParams> ("KeepAlive", _i_);
             }

             public void SetKeepAliveTimeout( int seconds) 
             {
                 SetKeepAliveTimeout_InputParams _i_;
                 _i_.seconds = seconds;

                 SetKeepAliveTimeout_OutputParams _o_ = m_Executor.ExecuteMethod<SetKeepAliveTimeout_InputParams, SetKeepAliveTimeout_OutputParams> ("SetKeepAliveTimeout", _i_);
             }

             public bool IsComplete( System.Guid operationID) 
             {
                 IsComplete_InputParams _i_;
                 _i_.operationID = operationID;

                 IsComplete_OutputParams _o_ = m_Executor.ExecuteMethod<IsComplete_InputParams, IsComplete_OutputParams> ("IsComplete", _i_);
 return ( _o_._returnValue_ );
             }

             /// <summary>
             /// Hands back the string from GetResults_OutputParams as received, null included.
             /// </summary>
             public String GetResults( System.Guid operationID) 
             {
                 GetResults_InputParams _i_;
                 _i_.operationID = operationID;

                 GetResults_OutputParams _o_ = m_Executor.ExecuteMethod<GetResults_InputParams, GetResults_OutputParams> ("GetResults", _i_);
 return ( _o_._returnValue_ );
             }

             public Int32 GetProcessID()  
             {
                 GetProcessID_InputParams _i_;

                 GetProcessID_OutputParams _o_ = m_Executor.ExecuteMethod<GetProcessID_InputParams, GetProcessID_OutputParams> ("GetProcessID", _i_);
 return ( _o_._returnValue_ );
             }

             public void Activate( System.Guid operationID) 
             {
                 Activate_InputParams _i_;
                 _i_.operationID = operationID;

                 Activate_OutputParams _o_ = m_Executor.ExecuteMethod<Activate_InputParams, Activate_OutputParams> ("Activate", _i_);
             }

/// <summary>
/// Each struct lists one method's parameters in declaration order under sequential layout; results
/// come back in a single field named _returnValue_.
/// </summary>
[StructLayout(LayoutKind.Sequential)] private struct Activate_InputParams{ public System.Guid operationID;
};

[StructLayout(LayoutKind.Sequential)] private struct GetProcessID_OutputParams{ public Int32 _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct GetResults_InputParams{ public System.Guid operationID;
};

[StructLayout(LayoutKind.Sequential)] private struct GetResults_OutputParams{ public String _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct IsComplete_InputParams{ public System.Guid operationID;
};

[StructLayout(LayoutKind.Sequential)] private struct IsComplete_OutputParams{ public bool _returnValue_;
};

[StructLayout(LayoutKind.Sequential)] private struct SetKeepAliveTimeout_InputParams{ public Int32 seconds;
};

[StructLayout(LayoutKind.Sequential)] private struct Start_InputParams{ public WindowPos ownerCenter; public String pipeName;
};

[StructLayout(LayoutKind.Sequential)] private struct Start_OutputParams{ public System.Guid _returnValue_;
};
        }
        // End: generated code
    }
}

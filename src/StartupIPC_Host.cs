/*
 * Serves IStartupIPC over a named pipe. The constructor wraps an implementation in
 * StartupIPC_Stub, puts the stub behind an ExecutorCmdProc and starts a NamedPipeHost, which is
 * listening by the time the constructor returns. Each request line names a method and carries its
 * arguments as JSON; the stub turns them into a typed call and packs the return value, or the
 * exception's message, into the reply. Disposing stops the host.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using CmnWebAPI;


namespace PdbSyncClientLib
{
    /************************************************************************
     * This class hosts the named pipe that starts the helper's services    *
     * on behalf of the host process.                                       *
     ************************************************************************/
    internal sealed class StartupIPC_Host : IDisposable
    {
        /// <summary>
        /// Dispatches a method name and its JSON arguments to the matching IStartupIPC member and
        /// wraps the result or exception for the pipe reply.
        /// </summary>
        [PdbRpcStub(typeof(IStartupIPC))]
        private class StartupIPC_Stub : IMethodExecutor
        {
            /// <summary>
            /// ToObject fills the input structs from the request by matching its properties to
            /// these field names. A property the request lacks leaves its field at the default, so
            /// a missing seconds gives 0.
            /// </summary>
            private struct Start_InputParams
            {
                public WindowPos ownerCenter;
                public string pipeName;
            }

            /// <summary>
            /// Output fields become the reply's JSON properties, so a return value travels as
            /// {"_returnValue_": ...}.
            /// </summary>
            private struct Start_OutputParams
            {
                public Guid _returnValue_;
            }

            /// <summary>
            /// Calls without arguments or results still use structs; an empty one becomes {}.
            /// </summary>
            private struct KeepAlive_InputParams
            {
            }

            private struct KeepAlive_OutputParams
            {
            }

            private struct SetKeepAliveTimeout_InputParams
            {
                public int seconds;
            }

            private struct SetKeepAliveTimeout_OutputParams
            {
            }

            private struct IsComplete_InputParams
            {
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
            /// The object every call is forwarded to; it is set once in the constructor.
            /// </summary>
            private IStartupIPC m_Impl;

            public StartupIPC_Stub(IStartupIPC impl)
            {
                m_Impl = impl;
            }

            /// <summary>
            /// ExecutorCmdProc calls this synchronous entry. ExecuteMethodAsync contains no await,
            /// so its task is complete on return and Result does not wait; failures arrive as Error
            /// rather than as an exception.
            /// </summary>
            public OutputWrapper<JObject> ExecuteMethod(string methodName, JObject inputParamsJson)
            {
                return ExecuteMethodAsync(methodName, inputParamsJson).Result;
            }

            public async Task<OutputWrapper<JObject>> ExecuteMethodAsync(string methodName, JObject inputParamsJson)
            {
                // Exactly one of Output and Error is set on return.
                OutputWrapper<JObject> result = new OutputWrapper<JObject>();
                try
                {
                    switch (methodName)
                    {
                        case "Start":
                        {
                            Start_InputParams inputParams = inputParamsJson.ToObject<Start_InputParams>();
                            Start_OutputParams outputParams;
                            // Start returns the ID of the new operation, which IsComplete and
                            // GetResults below take back.
                            outputParams._returnValue_ = m_Impl.Start(inputParams.ownerCenter, inputParams.pipeName);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        // KeepAlive and SetKeepAliveTimeout return nothing, so their replies carry
                        // an empty Output object.
                        case "KeepAlive":
                        {
                            KeepAlive_InputParams inputParams = inputParamsJson.ToObject<KeepAlive_InputParams>();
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
                            outputParams._returnValue_ = m_Impl.IsComplete(inputParams.operationID);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "GetResults":
                        {
                            GetResults_InputParams inputParams = inputParamsJson.ToObject<GetResults_InputParams>();
                            GetResults_OutputParams outputParams;
                            // The results text, which PdbSyncClient.RunAsync parses as JSON for
                            // its ReturnValue property.
                            outputParams._returnValue_ = m_Impl.GetResults(inputParams.operationID);
                            result.Output = JObject.FromObject(outputParams);
                            break;
                        }

                        case "GetProcessID":
                        {
                            GetProcessID_InputParams inputParams = inputParamsJson.ToObject<GetProcessID_InputParams>();
                            GetProcessID_OutputParams outputParams;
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
                            // An unknown name is caught below like any other failure; for example,
                            // "Stop" replies with the error message Unknown method name "Stop".
                            throw new Exception("Unknown method name \"" + methodName + "\"");
                    }
                }
                catch(Exception e)
                {
                    // Only the message crosses the pipe; the client side rethrows it as a plain
                    // Exception, so the exception's type is lost.
                    result.Error = new ExceptionInfo(e);
                }

                return result;
            }
        }


        /// <summary>
        /// Owned by this host from construction until Dispose.
        /// </summary>
        private NamedPipeHost m_NpHost;

        public StartupIPC_Host(string pipeName, IStartupIPC impl)
        {
            ICommandProcessor cmdProc = new ExecutorCmdProc(new StartupIPC_Stub(impl));
            // Both pipe buffers are 4096 bytes. Run returns once the pipe is listening, then
            // accepts clients on background tasks.
            m_NpHost = new NamedPipeHost(pipeName, cmdProc, 4096, 4096);
            m_NpHost.Run();
        }

        public void Dispose()
        {
            // Cancels the host, which closes its listening and connected pipe streams.
            m_NpHost.Dispose();
        }
    }
}

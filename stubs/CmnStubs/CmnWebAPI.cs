// Stand-in for the maker's CmnWebAPI library, which no registry serves: a small working
// replacement with only the members that PdbSyncClientLib calls. Each message on the pipe is
// one line of JSON: a request {"MethodName", "InputParams"} and its reply, an OutputWrapper.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CmnWebAPI
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PdbRpcProxyAttribute : Attribute
    {
        public PdbRpcProxyAttribute(Type interfaceType) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PdbRpcStubAttribute : Attribute
    {
        public PdbRpcStubAttribute(Type interfaceType) { }
    }

    public class ExceptionInfo
    {
        public string Message { get; set; }

        public ExceptionInfo() { }

        /// <summary>
        /// A faulted task's AggregateException carries the message of the failure inside it.
        /// </summary>
        public ExceptionInfo(Exception e)
        {
            Message = ((e is AggregateException) ? e.GetBaseException() : e).Message;
        }
    }

    public class OutputWrapper<T>
    {
        public T Output { get; set; }
        public ExceptionInfo Error { get; set; }
    }

    public interface IMethodExecutor
    {
        OutputWrapper<JObject> ExecuteMethod(string methodName, JObject inputParamsJson);
        Task<OutputWrapper<JObject>> ExecuteMethodAsync(string methodName, JObject inputParamsJson);
    }

    public static class MethodExecutorExtensions
    {
        /// <summary>
        /// Strings stay strings: a text that looks like a date is not turned into one.
        /// </summary>
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        /// <summary>
        /// The typed call that the generated proxies make: a remote error is thrown here with the
        /// remote message.
        /// </summary>
        public static TOut ExecuteMethod<TIn, TOut>(this IMethodExecutor executor, string methodName, TIn inputParams)
        {
            OutputWrapper<JObject> result = executor.ExecuteMethod(methodName, JObject.FromObject(inputParams));
            if (result.Error != null)
            {
                throw new Exception(result.Error.Message);
            }

            return result.Output.ToObject<TOut>();
        }
    }

    /// <summary>
    /// Takes one request line and gives its reply line.
    /// </summary>
    public interface ICommandProcessor
    {
        string ProcessCommand(string command);
    }

    /// <summary>
    /// Host side: turns request lines into calls on a method executor.
    /// </summary>
    public class ExecutorCmdProc : ICommandProcessor
    {
        IMethodExecutor m_Executor;

        public ExecutorCmdProc(IMethodExecutor executor)
        {
            m_Executor = executor;
        }

        public string ProcessCommand(string command)
        {
            JObject request = JsonConvert.DeserializeObject<JObject>(command, MethodExecutorExtensions.Settings);
            OutputWrapper<JObject> result = m_Executor.ExecuteMethod((string)request["MethodName"], (JObject)request["InputParams"]);
            return JsonConvert.SerializeObject(result, Formatting.None);
        }
    }

    /// <summary>
    /// Client side: turns method calls into request lines for a command processor.
    /// </summary>
    public class CmdProcExecutor : IMethodExecutor
    {
        ICommandProcessor m_CmdProc;

        public CmdProcExecutor(ICommandProcessor cmdProc)
        {
            m_CmdProc = cmdProc;
        }

        public OutputWrapper<JObject> ExecuteMethod(string methodName, JObject inputParamsJson)
        {
            JObject request = new JObject { ["MethodName"] = methodName, ["InputParams"] = inputParamsJson };
            string reply = m_CmdProc.ProcessCommand(request.ToString(Formatting.None));
            return JsonConvert.DeserializeObject<OutputWrapper<JObject>>(reply, MethodExecutorExtensions.Settings);
        }

        public Task<OutputWrapper<JObject>> ExecuteMethodAsync(string methodName, JObject inputParamsJson)
        {
            return Task.Run(() => ExecuteMethod(methodName, inputParamsJson));
        }
    }

    /// <summary>
    /// Connects on the first call; calls from several threads are sent one at a time.
    /// </summary>
    public class NamedPipeClient : ICommandProcessor, IDisposable
    {
        string m_PipeName;
        NamedPipeClientStream m_Pipe;
        StreamReader m_Reader;
        StreamWriter m_Writer;
        bool m_bDisposed;

        public int ConnectTimeoutMs { get; set; } = Timeout.Infinite;

        public NamedPipeClient(string pipeName)
        {
            m_PipeName = pipeName;
        }

        public string ProcessCommand(string command)
        {
            lock (this)
            {
                if (m_bDisposed)
                {
                    throw new ObjectDisposedException(nameof(NamedPipeClient));
                }
                if (m_Pipe == null)
                {
                    m_Pipe = new NamedPipeClientStream(".", m_PipeName, PipeDirection.InOut);
                    m_Pipe.Connect(ConnectTimeoutMs);
                    m_Reader = new StreamReader(m_Pipe, new UTF8Encoding(false));
                    m_Writer = new StreamWriter(m_Pipe, new UTF8Encoding(false)) { AutoFlush = true };
                }

                m_Writer.WriteLine(command);
                return m_Reader.ReadLine() ?? throw new IOException("The pipe \"" + m_PipeName + "\" was closed");
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                m_Pipe?.Dispose();
                m_bDisposed = true;
            }
        }
    }

    /// <summary>
    /// Serves every client that connects, each on its own task, until disposed.
    /// </summary>
    public class NamedPipeHost : IDisposable
    {
        string m_PipeName;
        ICommandProcessor m_CmdProc;
        int m_InBufferSize, m_OutBufferSize;
        CancellationTokenSource m_Cancel = new CancellationTokenSource();

        public NamedPipeHost(string pipeName, ICommandProcessor cmdProc, int inBufferSize, int outBufferSize)
        {
            m_PipeName = pipeName;
            m_CmdProc = cmdProc;
            m_InBufferSize = inBufferSize;
            m_OutBufferSize = outBufferSize;
        }

        /// <summary>
        /// The pipe is listening when this returns.
        /// </summary>
        public void Run()
        {
            NamedPipeServerStream first = NewServerStream();
            Task.Run(() => AcceptLoopAsync(first));
        }

        NamedPipeServerStream NewServerStream()
        {
            return new NamedPipeServerStream(m_PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous, m_InBufferSize, m_OutBufferSize);
        }

        async Task AcceptLoopAsync(NamedPipeServerStream pipe)
        {
            using (m_Cancel.Token.Register(() => pipe.Dispose()))
            {
                try
                {
                    await pipe.WaitForConnectionAsync(m_Cancel.Token);
                }
                catch (Exception) when (m_Cancel.IsCancellationRequested)
                {
                    return;
                }
            }

            if (!m_Cancel.IsCancellationRequested)
            {
                _ = Task.Run(() => AcceptLoopAsync(NewServerStream()));
                Serve(pipe);
            }
        }

        void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            using (m_Cancel.Token.Register(() => pipe.Dispose()))
            {
                try
                {
                    StreamReader reader = new StreamReader(pipe, new UTF8Encoding(false));
                    StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
                    string command;
                    while ((command = reader.ReadLine()) != null)
                    {
                        writer.WriteLine(m_CmdProc.ProcessCommand(command));
                    }
                }
                catch (Exception) when (m_Cancel.IsCancellationRequested)
                {
                }
                catch (IOException)
                {
                    // The client went away mid-message.
                }
            }
        }

        public void Dispose()
        {
            m_Cancel.Cancel();
        }
    }
}

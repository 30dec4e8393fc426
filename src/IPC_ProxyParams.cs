/*
 * Declares the empty parameter and result structs for proxy calls that carry no data, one set per
 * proxy class. Because they are private and nested, the matching names in the two proxies do not
 * clash.
 */
using System;
using System.Runtime.InteropServices;

namespace PdbSyncClientLib
{
    // The field-less parameter structs of the generated proxies.

    internal sealed partial class StartupIPC_Client
    {
        private partial class StartupIPC_Proxy
        {
/// <summary>
/// JObject.FromObject turns an empty struct into the JSON object {}, and reading a reply into one
/// ignores every property.
/// </summary>
[StructLayout(LayoutKind.Sequential)] private struct Activate_OutputParams{
};

[StructLayout(LayoutKind.Sequential)] private struct GetProcessID_InputParams{
};

[StructLayout(LayoutKind.Sequential)] private struct KeepAlive_InputParams{
};

[StructLayout(LayoutKind.Sequential)] private struct KeepAlive_OutputParams{
};

[StructLayout(LayoutKind.Sequential)] private struct SetKeepAliveTimeout_OutputParams{
};
        }
    }

    internal sealed partial class SyncOperationIPC_Client
    {
        private partial class SyncOperationIPC_Proxy
        {
[StructLayout(LayoutKind.Sequential)] private struct Activate_OutputParams{
};

[StructLayout(LayoutKind.Sequential)] private struct GetProcessID_InputParams{
};

[StructLayout(LayoutKind.Sequential)] private struct KeepAlive_InputParams{
};

[StructLayout(LayoutKind.Sequential)] private struct KeepAlive_OutputParams{
};

[StructLayout(LayoutKind.Sequential)] private struct SetKeepAliveTimeout_OutputParams{
};
        }
    }
}

namespace PdbSyncClientLib
{
    /// <summary>
    /// Windows message numbers that the parent windows handle.
    /// </summary>
    internal static class Win32
    {
        public const int WM_ACTIVATEAPP = 0x001C;
    }
}

/*
 * Exposes calls into the native PandorasAutomation64 library as static methods. Each public
 * wrapper takes the shared lock, calls its private extern entry point and returns the result, so
 * no two calls through these wrappers run in the native code at once.
 */
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace Sellaza.Interop.PandorasAutomation
{
    public static partial class PbAuto
    {
        #region Convenience Methods

        public static bool GetResourceMetaDataAreValidByDmxId(int dmxFolderId, int dmxId)
        {
            lock (_lock) { return _GetResourceMetaDataAreValidByDmxId(dmxFolderId, dmxId); }
        }

        public static bool CloneCMesh(string pSourceMeshPath, string pTargetMeshPath, bool setDmxIds, int dmxFolderId, int dmxId)
        {
            lock (_lock)
            {
                return _CloneCMesh(pSourceMeshPath, pTargetMeshPath, setDmxIds, dmxFolderId, dmxId);
            }
        } 

        public static ErrorCodes GetLastError()
        {
            // The native int is cast straight to ErrorCodes, so a code with no matching member
            // still comes back as that number.
            lock (_lock) { return (ErrorCodes)_GetLastError(); }
        }


        #endregion


        #region Internal Entry Points

        /// <summary>
        /// Shared by every wrapper in this class, so all native calls made through it run one at a
        /// time.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// The return is read as one byte, where any nonzero value is true.
        /// </summary>
        [DllImport(@"PandorasAutomation64.dll", EntryPoint = "AutoGetResourceMetaDataAreValidByDmxId")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool _GetResourceMetaDataAreValidByDmxId([MarshalAs(UnmanagedType.I4)] int dmxFolderId, [MarshalAs(UnmanagedType.I4)] int dmxId);

        /// <summary>
        /// Both paths go to the native side as null-terminated UTF-8 strings.
        /// </summary>
        [DllImport(@"PandorasAutomation64.dll", EntryPoint = "AutoCloneCMesh")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool _CloneCMesh([MarshalAs(UnmanagedType.LPUTF8Str)] string pSourceMeshPath, [MarshalAs(UnmanagedType.LPUTF8Str)] string pTargetMeshPath, [MarshalAs(UnmanagedType.I1)] bool setDmxIds, [MarshalAs(UnmanagedType.I4)] int dmxFolderId, [MarshalAs(UnmanagedType.I4)] int dmxId);

        [DllImport(@"PandorasAutomation64.dll", EntryPoint = "AutoGetLastError")]
        private static extern int _GetLastError();

        #endregion
    }
}

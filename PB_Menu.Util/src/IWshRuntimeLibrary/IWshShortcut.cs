/*
 * Declares the shortcut object of the Windows Script Host COM library so .NET code can read and
 * write a shell shortcut's target, arguments, working directory, window style and description, and
 * then persist it with Save. Each member carries a DispId, so calls reach the matching COM member,
 * and string values cross the boundary as BSTRs.
 */
namespace IWshRuntimeLibrary
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier together with ComImport and the Guid lets this local declaration match the
    /// library's interface by type equivalence; DefaultMember makes FullName the default property.
    /// </summary>
    [DefaultMember("FullName"), TypeIdentifier, ComImport, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(1001)]
        string Description { [param: In, MarshalAs(UnmanagedType.BStr)][DispId(1001)] set; [DispId(1001)][return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(1007)]
        string WorkingDirectory { [param: MarshalAs(UnmanagedType.BStr), In][DispId(1007)] set; [DispId(1007), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(1006)]
        int WindowStyle { [param: In][DispId(1006)] set; [DispId(1006), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(1005)]
        string TargetPath { [param: In, MarshalAs(UnmanagedType.BStr)][DispId(1005)] set; [DispId(1005)][return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(1000)]
        string Arguments { [param: In, MarshalAs(UnmanagedType.BStr)][DispId(1000)] set; [DispId(1000), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// Persists the shortcut to disk; values assigned to the properties above take effect in
        /// the file only after this call.
        /// </summary>
        [DispId(2001), MethodImpl(MethodImplOptions.InternalCall)]
        void Save();
    }
}

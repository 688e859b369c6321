/*
 * Declares the Windows Script Host shortcut object as an embedded COM interop type. Calls go to
 * the native object through the GUID and dispatch IDs given here. A caller sets the string and
 * integer properties, which stay in the COM object's memory, then calls Save to write them to the
 * shortcut file at FullName. FullName has only a getter, so that path is fixed once the object is
 * obtained.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [TypeIdentifier]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [DefaultMember("FullName")]
    [ComImport]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(1001)]
        string Description { [MethodImpl(MethodImplOptions.InternalCall), DispId(1001)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1001)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1003)]
        string IconLocation { [MethodImpl(MethodImplOptions.InternalCall), DispId(1003)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1003)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1005)]
        string TargetPath { [MethodImpl(MethodImplOptions.InternalCall), DispId(1005)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1005)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Passed as a raw int, in the Win32 show-window numbering that WSH shortcuts use (for
        /// example 1 normal, 3 maximized, 7 minimized).
        /// </summary>
        [DispId(1006)]
        int WindowStyle { [MethodImpl(MethodImplOptions.InternalCall), DispId(1006)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1006)] [param: In] set; }

        [DispId(1007)]
        string WorkingDirectory { [MethodImpl(MethodImplOptions.InternalCall), DispId(1007)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1007)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2001)]
        void Save();
    }
}

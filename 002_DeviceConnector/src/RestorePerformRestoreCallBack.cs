/*
 * Cdecl delegate that native code calls with a device pointer, int operation and progress values,
 * and a user pointer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DeviceConnector
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RestorePerformRestoreCallBack(IntPtr device, int operation, int progress, IntPtr user_info);

}

/*
 * Cdecl delegate that native code calls with a device pointer and two raw pointers.
 */
using System;
using DeviceConnector;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DeviceConnector
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void AMRestoreCallBack(IntPtr device, IntPtr data, IntPtr arg);
}

/*
 * Cdecl delegate that native code calls with a pointer, an int event value and a context pointer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DeviceConnector
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RestorableDeviceRegisterForNotificationCallback(IntPtr callback_Restorable, int eventval, IntPtr refCon);
}

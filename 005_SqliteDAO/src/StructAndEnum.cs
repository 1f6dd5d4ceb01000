/*
 * Defines structs and delegates that carry device details and connect, disconnect and recovery
 * callbacks across native calls. The layouts are sequential and packed, so each field sits at a
 * fixed byte offset.
 */
using System;
using System.Runtime.InteropServices;

namespace SqliteDAO
{
    public struct AFCDeviceInfo
    {
        public string Model;//设备类型
        public Int64 FileSystemTotalBytes;//设备容量
        public Int64 FileSystemFreeBytes;//剩余空间容量
        public int FileSystemBlockSize;//块偏移量
    };

    /// <summary>
    /// Pack = 1 removes padding, so field order and size must match the native layout exactly. The
    /// delegate field is marshalled as a function pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct AMDeviceNotification
    {
        private uint unknown0;
        private uint unknown1;
        private uint unknown2;
        private DeviceNotificationCallback callback;
        private uint unknown3;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct AMDeviceNotificationCallbackInfo
    {
        internal IntPtr dev_ptr;
        public NotificationMessage msg;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [CLSCompliant(true)]
    internal struct AMRecoveryDevice
    {
        /// <summary>
        /// The fixed 0x14-character buffer makes callback start at offset 0x14. The later offsets
        /// noted on each field hold in a 32-bit process, where IntPtr is four bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x14)]
        public string device_id; //0x0  (16 for normal usb1, 22 for usb2) 
        public IntPtr callback; //0x14
        public IntPtr user_info; //0x18
        public UInt32 dfu_execmode; //0x1C (12870, 5)
        public UInt32 connection_type; //0x20 (3, 5)
        public UInt32 connection_id; //0x24 (5, 3)
        public UInt32 unknown1; //0x28
        public UInt32 unknown2; //0x2C
    }

    /// <summary>
    /// Values start at 1, so a zero message matches no named member.
    /// </summary>
    enum NotificationMessage : int
    {
        Connected = 1,
        Disconnected = 2,
        Unknown = 3
    };

    /// <summary>
    /// Cdecl makes the native caller clean up the stack. Delegate instances passed to native code
    /// must stay referenced while it may call them, or the garbage collector can free them.
    /// </summary>
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    internal delegate void DeviceEventSink(IntPtr str, IntPtr user);

    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    internal delegate void DeviceNotificationCallback(ref AMDeviceNotificationCallbackInfo callback_info);

    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    internal delegate void APP_Callback(IntPtr callback_info);
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    internal delegate void DeviceRestoreNotificationCallback(ref AMRecoveryDevice callback_info);
}

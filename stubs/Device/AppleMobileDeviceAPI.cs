// Stand-in for Apple's driver (iTunesMobileDevice.dll, CoreFoundation.dll) in the calls that
// RestoreIPSWBase makes. The driver can't be had here: this stand-in knows no device in DFU,
// recovery or restore mode, so every handle it is asked about is unknown (0) and it hands out
// no property-list data.
using System;
using ToolsBag.SysLog;

namespace DeviceConnector
{
    internal static class AppleMobileDeviceAPI
    {
        public static long AMRestorableDeviceGetECID(IntPtr device)
        {
            return 0;
        }

        public static long AMRestorableDeviceGetProductType(IntPtr device)
        {
            return 0;
        }

        public static long AMRestorableDeviceGetBoardID(IntPtr device)
        {
            return 0;
        }

        public static long AMRestorableDeviceGetChipID(IntPtr device)
        {
            return 0;
        }

        public static int AMRestorableDeviceGetState(IntPtr device)
        {
            return 0;
        }

        public static int AMRestorableDeviceCopyDFUModeDevice(IntPtr device)
        {
            return 0;
        }

        public static IntPtr AMRestorableDeviceCopyRecoveryModeDevice(IntPtr device)
        {
            return IntPtr.Zero;
        }

        public static int AMRestorableDeviceCopyRestoreModeDevice(IntPtr device)
        {
            return 0;
        }

        public static int AMDFUModeDeviceGetTypeID()
        {
            return 0;
        }

        public static int AMRecoveryModeDeviceGetTypeID()
        {
            return 0;
        }

        public static int AMRestoreModeDeviceGetTypeID()
        {
            return 0;
        }

        /// <summary>
        /// No device is in recovery mode, so no restore starts: the driver's error code -1.
        /// </summary>
        public unsafe static long AMRestorePerformRecoveryModeRestore(IntPtr device, void* bootOptions, RestorePerformRestoreCallBack callback, void* userInfo)
        {
            LogMessager.WriteInfo("No device in recovery mode: restore not started.");
            return -1;
        }

        public static int AMDeviceEnterRecovery(IntPtr device)
        {
            return -1;
        }

        public static IntPtr CFPropertyListCreateXMLData(IntPtr allocator, IntPtr propertyList)
        {
            return IntPtr.Zero;
        }

        public static int CFDataGetLength(IntPtr data)
        {
            return 0;
        }

        public static IntPtr CFDataGetBytePtr(IntPtr data)
        {
            return IntPtr.Zero;
        }
    }
}

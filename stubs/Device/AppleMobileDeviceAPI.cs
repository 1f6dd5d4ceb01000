// Stand-in for Apple's driver (iTunesMobileDevice.dll, CoreFoundation.dll) in the calls that
// RestoreIPSWBase makes. The driver can't be had here. The restore boots the ramdisk of the phone
// in DFU mode (StandInPhone) from the firmware folder it is given; the other calls, which no code
// makes, know no device (0) and hand out no property-list data.
using System;
using System.Collections.Generic;
using System.IO;
using ToolsBag.Plist;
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
        /// The firmware's files that boot the ramdisk, in the order they are sent.
        /// </summary>
        private static readonly string[] BootComponents = { "iBSS", "iBEC", "DeviceTree", "RestoreRamDisk", "RestoreKernelCache" };

        private static object Value(object dictionary, string key)
        {
            Dictionary<string, object> values = dictionary as Dictionary<string, object>;
            return values != null ? values.GetValueOrDefault(key) : null;
        }

        /// <summary>
        /// bootOptions is the firmware folder (a zero-ended UTF-16 string). The boot files that the
        /// first build identity of its BuildManifest.plist names are sent to the phone one by one,
        /// callback told the share sent after each; then the ramdisk runs and the phone leaves DFU
        /// mode: 0. The driver's error code -1, the phone left as it was, when the device is in no
        /// DFU mode or a boot file is missing.
        /// </summary>
        public unsafe static long AMRestorePerformRecoveryModeRestore(IntPtr device, void* bootOptions, RestorePerformRestoreCallBack callback, void* userInfo)
        {
            StandInPhone phone = StandInPhone.InDfu(device);
            string bundle = bootOptions == null ? "" : new string((char*)bootOptions);
            List<object> identities = Value(PListReadWrite.readPlist(Path.Combine(bundle, "BuildManifest.plist")), "BuildIdentities") as List<object>;
            object manifest = identities != null && identities.Count > 0 ? Value(identities[0], "Manifest") : null;
            List<string> files = new List<string>();
            foreach (string component in BootComponents)
            {
                string path = Value(Value(Value(manifest, component), "Info"), "Path") as string;
                if (phone == null || path == null || !File.Exists(Path.Combine(bundle, path)))
                {
                    LogMessager.WriteInfo("Restore not started: no device in DFU mode or no " + component + " in " + bundle);
                    return -1;
                }
                files.Add(Path.Combine(bundle, path));
            }
            for (int i = 0; i < files.Count; i++)
            {
                using (FileStream file = File.OpenRead(files[i]))
                {
                    file.CopyTo(Stream.Null);
                }
                callback(device, i, (i + 1) * 100 / files.Count, (IntPtr)userInfo);
            }
            phone.LeaveDfu();
            return 0;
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

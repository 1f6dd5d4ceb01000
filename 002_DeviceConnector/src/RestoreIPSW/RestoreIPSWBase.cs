/*
 * Wraps the native Apple mobile device API for devices in DFU, recovery or restore mode. The
 * getters take a native device handle, log a zero handle and return a neutral value, and otherwise
 * forward the call to AppleMobileDeviceAPI. A product code comes one of two ways: as the native
 * product type written in hex, or from the board and chip IDs resolved through a configuration
 * plist. MatchProduceMode turns an identifier string into a display name using the ProductModel
 * table. The restore entry point keeps its callback delegate in a static field shared by all
 * calls, and a private helper turns a native property list into a parsed plist object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using ToolsBag.Plist;
using ToolsBag.Tool;

namespace DeviceConnector.RestoreIPSW
{
    /// <summary>
    /// 进行手机在计算机上恢复数据，刷机功能
    /// </summary>
    public static class RestoreIPSWBase
    {
        /// <summary>
        /// 获取恢复模式下设备的ECID
        /// </summary>
        /// <param name="deviceHandle">设备句柄</param>
        /// <returns>ECID</returns>
        public static long GetRestorableDeviceGetECID(IntPtr deviceHandle)
        {
            // A zero handle is logged and answered with 0 rather than handed to native code, so a
            // caller sees the same value it would for a genuine ECID of 0.
            if (deviceHandle == IntPtr.Zero)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Recovery device handle is null, device connection lost.");
                return 0;
            }

            return AppleMobileDeviceAPI.AMRestorableDeviceGetECID(deviceHandle);
        }

        /// <summary>
        /// 获取恢复模式下设备的ProductCode
        /// </summary>
        /// <param name="deviceHandle">设备句柄</param>
        /// <returns>ProductCode</returns>
        public static string GetRecoveryModeDeviceGetProductCode(IntPtr deviceHandle)
        {
            if (deviceHandle == IntPtr.Zero)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Recovery device handle is null, device connection lost.");
                return "";
            }

            // The product type is numeric; 0 is treated as unavailable and gives the same empty
            // string as a zero handle.
            long iOSProductTypeTem = AppleMobileDeviceAPI.AMRestorableDeviceGetProductType(deviceHandle);
            if (iOSProductTypeTem != 0)
            {
                // Writes the value as lowercase hex with no prefix, so 4660 becomes "1234"; a
                // negative value comes out as its 16-digit two's-complement form.
                return System.Convert.ToString(iOSProductTypeTem, 16);
            }

            return "";
        }

        /// <summary>
        /// 获取恢复模式下设备的ProductCode
        /// </summary>
        /// <param name="deviceHandle">设备句柄</param>
        /// <returns>ProductCode</returns>
        public static string GetRecoveryModeDeviceGetProductCode1(IntPtr deviceHandle, string configPlistPath)
        {
            if (deviceHandle == IntPtr.Zero)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Recovery device handle is null, device connection lost.");
                return "";
            }

            // Unlike the hex variant, this reads the board ID and then the chip ID and leaves the
            // mapping to a new ProductType, built on every call, together with the caller's plist
            // path.
            long iosBoardID = AppleMobileDeviceAPI.AMRestorableDeviceGetBoardID(deviceHandle);
            long iosChipID = AppleMobileDeviceAPI.AMRestorableDeviceGetChipID(deviceHandle);
            return new ProductType().GetProductTpye(iosBoardID, iosChipID, configPlistPath);
        }

        /// <summary>
        /// 获取手机的连接状态
        /// </summary>
        /// <param name="deviceHandle">设备句柄</param>
        /// <returns>连接状态</returns>
        public static int GetRestorableDeviceGetState(IntPtr deviceHandle)
        {
            if (deviceHandle == IntPtr.Zero)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Recovery device handle is null, device connection lost.");
                return 0;
            }

            return AppleMobileDeviceAPI.AMRestorableDeviceGetState(deviceHandle);
        }

        /// <summary>
        /// 将手机以DFU/Recovery/Restore模式连接上电脑
        /// </summary>
        /// <param name="device">连接的手机句柄</param>
        /// <returns>设备句柄</returns>
        public static int GetRestorableDeviceCopyDFUModeDevice(IntPtr device)
        {
            // Unlike the getters above, the three Copy wrappers have no zero-handle check and pass
            // the handle straight through; the DFU and restore variants return the native result
            // as an int, the recovery variant as a pointer.
            return AppleMobileDeviceAPI.AMRestorableDeviceCopyDFUModeDevice(device);
        }

        /// <summary>
        /// 将手机以DFU/Recovery/Restore模式连接上电脑
        /// </summary>
        /// <param name="device">连接的手机句柄</param>
        /// <returns>设备句柄</returns>
        public static IntPtr GetRestorableDeviceCopyRecoveryModeDevice(IntPtr device)
        {
            return AppleMobileDeviceAPI.AMRestorableDeviceCopyRecoveryModeDevice(device);
        }

        /// <summary>
        /// 将手机以DFU/Recovery/Restore模式连接上电脑
        /// </summary>
        /// <param name="device">连接的手机句柄</param>
        /// <returns>设备句柄</returns>
        public static int GetRestorableDeviceCopyRestoreModeDevice(IntPtr device)
        {
            return AppleMobileDeviceAPI.AMRestorableDeviceCopyRestoreModeDevice(device);
        }

        public static int GetDFUModeDeviceGetTypeID()
        {
            return AppleMobileDeviceAPI.AMDFUModeDeviceGetTypeID();
        }

        public static int GetRecoveryModeDeviceGetTypeID()
        {
            return AppleMobileDeviceAPI.AMRecoveryModeDeviceGetTypeID();
        }

        public static int GetRestoreModeDeviceGetTypeID()
        {
            return AppleMobileDeviceAPI.AMRestoreModeDeviceGetTypeID();
        }

        /// <summary>
        /// Holds the delegate handed to native code; as a static field it keeps the delegate
        /// reachable by the garbage collector after the restore call returns, which a local would
        /// not. All calls share it, and each call replaces the previous one.
        /// </summary>
        private static RestorePerformRestoreCallBack _restorePerformRestoreDelegate = null;
        public unsafe static long AMRestorePerformRecoveryModeRestore(IntPtr recoveryDevice, void* bootOptions)
        {
            // The delegate is created and stored before the native call, so it is already
            // referenced when it is passed; bootOptions goes through unchanged and null is passed
            // as the last argument.
            _restorePerformRestoreDelegate = new RestorePerformRestoreCallBack(RestorePerformRestoreCallBackHandler);
            return AppleMobileDeviceAPI.AMRestorePerformRecoveryModeRestore(recoveryDevice, bootOptions, _restorePerformRestoreDelegate, null);
        }

        private static void RestorePerformRestoreCallBackHandler(IntPtr device, int operation, int progress, IntPtr user_info)
        {

        }

        public static int DeviceEnterRecovery(IntPtr deviceHandle)
        {
            // For a zero handle, AMDeviceEnterRecovery is never called and 0 is returned, so a 0
            // result alone does not show that the native call ran.
            if (deviceHandle == IntPtr.Zero)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Recovery device handle is null, device connection lost.");
                return 0;
            }

            return AppleMobileDeviceAPI.AMDeviceEnterRecovery(deviceHandle);
        }

        /// <summary>
        /// Serialises the native property list to XML data, copies those bytes into managed memory
        /// and parses them with PListReadWrite; it returns the parsed object, or null when the data
        /// is empty or parsing throws.
        /// </summary>
        private static object ConvertCFDictonary(IntPtr lpdict)
        {
            //转换成XML文档
            IntPtr _data = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, lpdict);
            // If no XML data was created, Length stays 0 and ptr stays zero, which leaves bytes
            // empty and makes the method return null.
            int Length = 0;
            IntPtr ptr = IntPtr.Zero;
            if (_data != IntPtr.Zero)
            {
                Length = AppleMobileDeviceAPI.CFDataGetLength(_data);
                ptr = AppleMobileDeviceAPI.CFDataGetBytePtr(_data);
            }
            byte[] bytes = new byte[Length];
            if (ptr != IntPtr.Zero)
            {
                byte current = 0;
                // Bytes are read one at a time from the native buffer, and each zero byte is
                // stored as 32, so the parser never sees a zero byte; source bytes 60, 0, 62
                // become 60, 32, 62.
                for (int i = 0; i < Length; i++)
                {
                    current = Marshal.ReadByte(ptr, i);
                    bytes[i] = current == 0 ? (byte)32 : current;
                }
            }

            if (bytes != null && bytes.Length > 0)
            {
                object _myPlist = null;
                // Any exception from the parser is swallowed and reported as null, the same result
                // as empty input.
                try
                {
                    _myPlist = PListReadWrite.readPlist(bytes);
                }
                catch
                {
                    _myPlist = null;
                }

                return _myPlist;
            }

            return null;
        }

        public static string MatchProduceMode(string productType)
        {
            string produceMode = "";
            // Lowercasing makes both the family test and the table lookup case-insensitive; a null
            // productType throws here.
            productType = productType.ToLower();
            // A family name is set first by a substring test, checked in the order iphone, ipad,
            // ipod, tv. It is kept when the exact lookup below finds nothing, and an identifier
            // matching none of the four yields an empty string.
            if (productType.Contains("iphone"))
            {
                produceMode = "iPhone";
            }
            else if (productType.Contains("ipad"))
            {
                produceMode = "iPad";
            }
            else if (productType.Contains("ipod"))
            {
                produceMode = "iPod touch";
            }
            else if (productType.Contains("tv"))
            {
                produceMode = "Apple TV";
            }

            // Each table entry is lowercased and compared with the whole identifier, and the first
            // hit replaces the family name and ends both loops. "iPhone10,3" first gets "iPhone",
            // then matches "iPhone X"; "iPad99,1" finds no entry and stays "iPad"; "AppleTV5,3"
            // passes the tv test, then matches "Apple TV 4".
            bool found = false;
            foreach (var item in ProductModel)
            {
                foreach (var item1 in item.Value)
                {
                    if (item1.ToLower() == productType)
                    {
                        produceMode = item.Key;
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    break;
                }
            }
            return produceMode;
        }

        /// <summary>
        /// Maps display names to product identifiers; no identifier appears under more than one
        /// name, so the order in which MatchProduceMode scans the entries cannot change its result.
        /// </summary>
        private static Dictionary<string, List<string>> ProductModel
            = new Dictionary<string, List<string>>() { 
                { "iPad" , new List<string>(){"iPad1,1"} }, 
                { "iPad 2" , new List<string>(){"iPad2,1","iPad2,2","iPad2,3"} }, 
                { "iPad 3" , new List<string>(){"iPad3,1","iPad3,2","iPad3,3"} },
                { "iPad 4" , new List<string>(){"iPad3,4","iPad3,5","iPad3,6"} }, 
                { "iPad 5" , new List<string>(){"iPad6,11", "iPad6,12"} }, 
                { "iPad 6" , new List<string>(){"iPad7,5", "iPad7,6"} }, 
                { "iPad 7" , new List<string>(){"iPad7,11", "iPad7,12"} },
                { "iPad Air" , new List<string>(){"iPad4,1","iPad4,2","iPad4,3"} },
                { "iPad Air 2" , new List<string>(){"iPad5,3","iPad5,4"} },
                { "iPad Air 3" , new List<string>(){"iPad11,3","iPad11,4"} },
                { "iPad Pro(9.7)" , new List<string>(){"iPad6,3","iPad6,4"} }, 
                { "iPad Pro(10.5)" , new List<string>(){"iPad7,3","iPad7,4"} },
                { "iPad Pro(11)" , new List<string>(){"iPad8,1", "iPad8,2","iPad8,3","iPad8,4"} },
                { "iPad Pro(12.9)" , new List<string>(){"iPad6,7","iPad6,8"} },
                { "iPad Pro 2(11)" , new List<string>(){"iPad8,9","iPad8,10"} },
                { "iPad Pro 2(12.9)" , new List<string>(){"iPad7,1", "iPad7,2"} },
                { "iPad Pro 3(12.9)" , new List<string>(){"iPad8,5","iPad8,6","iPad8,7","iPad8,8"} },
                { "iPad Pro 4(12.9)" , new List<string>(){"iPad8,11","iPad8,12"} },
                { "iPad mini" , new List<string>(){"iPad2,5","iPad2,6","iPad2,7"} },
                { "iPad mini 2" , new List<string>(){"iPad4,4","iPad4,5","iPad5,6"} },
                { "iPad mini 3" , new List<string>(){"iPad4,7","iPad4,8","iPad5,9"} },
                { "iPad mini 4" , new List<string>(){"iPad5,1", "iPad5,2"} },
                { "iPad mini 5" , new List<string>(){"iPad11,1", "iPad11,2"} },
                { "iPhone" , new List<string>(){"iPhone1,1"} },
                { "iPhone 3G" , new List<string>(){"iPhone1,2"} },
                { "iPhone 3GS" , new List<string>(){"iPhone2,1"} }, 
                { "iPhone 4" , new List<string>(){"iPhone3,1","iPhone3,3"} },
                { "iPhone 4S" , new List<string>(){"iPhone4,1"} },
                { "iPhone 5" , new List<string>(){"iPhone5,1","iPhone5,2"} },
                { "iPhone 5C" , new List<string>(){"iPhone5,3","iPhone5,4"} },
                { "iPhone 5S" , new List<string>(){"iPhone6,1","iPhone6,2"} },
                { "iPhone 6" , new List<string>(){"iPhone7,2"} },
                { "iPhone 6 Plus" , new List<string>(){"iPhone7,1"} },
                { "iPhone 6s" , new List<string>(){"iPhone8,1"} },
                { "iPhone 6s Plus" , new List<string>(){"iPhone8,2"} }, 
                { "iPhone SE" , new List<string>(){"iPhone8,4"} }, 
                { "iPhone 7" , new List<string>(){"iPhone9,1"} }, 
                { "iPhone 7 Plus" , new List<string>(){"iPhone9,2", "iPhone9,4"} },
                { "iPhone 8" , new List<string>(){"iPhone10,1","iPhone10,4"} },
                { "iPhone 8 Plus" , new List<string>(){"iPhone10,2","iPhone10,5"} },  
                { "iPhone X" , new List<string>(){"iPhone10,3","iPhone10,6"} }, 
                { "iPhone XR" , new List<string>(){"iPhone11,8"} }, 
                { "iPhone XS" , new List<string>(){"iPhone11,2"} }, 
                { "iPhone XS MAX" , new List<string>(){"iPhone11,4", "iPhone11,6"} },
                { "iPhone 11" , new List<string>(){"iPhone12,1"} }, 
                { "iPhone 11 Pro" , new List<string>(){"iPhone12,3"} },  
                { "iPhone 11 Pro Max" , new List<string>(){"iPhone12,5"} }, 
                { "iPhone SE 2" , new List<string>(){"iPhone12,8"} }, 
                { "iPod touch" , new List<string>(){"iPod1,1"} },
                { "iPod touch 2" , new List<string>(){"iPod2,1"} }, 
                { "iPod touch 3" , new List<string>(){"iPod3,1"} }, 
                { "iPod touch 4" , new List<string>(){"iPod4,1"} },
                { "iPod touch 5" , new List<string>(){"iPod5,1"} },
                { "iPod touch 6" , new List<string>(){"iPod7,1"} },
                { "iPod touch 7" , new List<string>(){"iPod9,1"} },
                { "Apple TV 2" , new List<string>(){"AppleTV2,1"} },
                { "Apple TV 3" , new List<string>(){"AppleTV3,1","AppleTV3,2"} },
                { "Apple TV 4" , new List<string>(){"AppleTV5,3"} }
            };
    }
}

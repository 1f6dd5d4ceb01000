/*
 * Reads a backup folder's Manifest.plist into a dictionary and uses it to report whether the
 * backup is damaged, encrypted or carries a BackupKeyBag entry. The constructor parses the
 * manifest once into manifestDic, and every instance query reads only that cached dictionary. A
 * null dictionary therefore makes BackupFileDamaged true and the other two checks false. The
 * static helpers find backup folders under the roaming application-data directory. They also read
 * the registry for the AppleMobileBackup executable path, build an output path inside the Backup
 * folder, and ask a connected device whether backup encryption is on.
 */
using ToolsBag.Plist;
using DeviceConnector;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsBag.SysLog;

namespace DataRecovery.DataCenter.Backup
{
    public class BackupHelper
    {
        /// <summary>
        /// Parsed Manifest.plist of backupfileDir. It is null when the path is empty, the file is
        /// missing, parsing throws, or the plist root is not a dictionary. It is set once in the
        /// constructor and never refreshed.
        /// </summary>
        private Dictionary<string,object>  manifestDic;
        private string backupfileDir = "";

        #region C-tor

        public BackupHelper(string backupfileDir)
        {
            this.backupfileDir = backupfileDir;
            // Because the manifest is read here, the instance queries reflect the file as it was
            // at construction time, not any later change on disk.
            GetManifestDic();
        }
        #endregion
        private void GetManifestDic()
        {
            manifestDic = GetManifestDic(backupfileDir);
        }
        
        #region Public Method
        /// <summary>
        /// 文件损坏
        /// </summary>
        /// <returns></returns>
        public bool BackupFileDamaged()
        {
            // Null covers every failure of GetManifestDic, so a folder with no Manifest.plist is
            // also reported as damaged.
            if (manifestDic==null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 是否加密
        /// </summary>
        /// <returns></returns>
        public bool IsEncrypted()
        {
            // A missing key counts as not encrypted; the stored plist value is converted with
            // Convert.ToBoolean.
            if (manifestDic!=null&& manifestDic.ContainsKey("IsEncrypted") && Convert.ToBoolean(manifestDic["IsEncrypted"]))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 是否4系和5系的key
        /// </summary>
        /// <returns></returns>
        public bool BlockAbove4()
        {
            // Only the presence of the key is tested; its contents are never read.
            if (manifestDic != null && manifestDic.ContainsKey("BackupKeyBag"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 是否是有效文件
        /// </summary>
        /// <param name="dirPath">itunes文件夹</param>
        /// <returns></returns>
        public static bool CheckBackupFileValid(string dirPath)
        {
            // Validity means only that Manifest.plist exists; its contents are not parsed here.
            if (!string.IsNullOrEmpty(dirPath))
            {
                string filePath = Path.Combine(dirPath, "Manifest.plist");
                if (System.IO.File.Exists(filePath))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 获取信息字典
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        public static Dictionary<string,object> GetInfoDic(string dirPath)
        {
            Dictionary<string, object> dic = null;
            if (!string.IsNullOrEmpty(dirPath))
            {
                string filePath = Path.Combine(dirPath, "Manifest.plist");
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        // The "as" cast yields null when the plist root is not a dictionary, so
                        // that case returns null just like a read failure.
                        dic = PListReadWrite.readPlist(filePath) as Dictionary<string, object>;
                    }
                    catch (Exception)
                    {
                        dic = null;
                    }
                }
            }
            return dic;
        }
        /// <summary>
        /// Applies the same path, existence and null rules as GetInfoDic; the constructor uses this
        /// method.
        /// </summary>
        public static Dictionary<string, object> GetManifestDic(string dirPath)
        {
            Dictionary<string, object> dic = null;
            if (!string.IsNullOrEmpty(dirPath))
            {
                string filePath = Path.Combine(dirPath, "Manifest.plist");
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        dic = PListReadWrite.readPlist(filePath) as Dictionary<string, object>;
                    }
                    catch (Exception)
                    {
                        dic = null;
                    }
                }
            }
            return dic;
        }
        /// <summary>
        /// Get all backup folders for itunes software
        /// </summary>
        /// <returns></returns>
        public static List<string> GetiTunesBackupFolders()
        {
            #region window7 文件夹
            string iTunesBackupPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // On Windows this gives "<roaming AppData>\Apple Computer\MobileSync\Backup", the
            // folder searched for backups.
            iTunesBackupPath = Path.Combine(iTunesBackupPath, "Apple Computer\\MobileSync\\Backup");
            #endregion
            // Null is returned when the folder is missing or has no subfolders. An empty list is
            // returned when subfolders exist but none holds a Manifest.plist, so callers must
            // handle both.
            if (!System.IO.Directory.Exists(iTunesBackupPath))
            {
                return null;
            }
            string[] dirs = Directory.GetDirectories(iTunesBackupPath);
            if (dirs == null || dirs.Count() <= 0)
            {
                return null;
            }
            List<string> dirsTemp = new List<string>();

            foreach (var item in dirs)
            {
                if (CheckBackupFileValid(item))
                {
                    dirsTemp.Add(item);
                }
            }
            return dirsTemp;
        }
        /// <summary>
        /// 获取AppleMobileBackup 路径
        /// </summary>
        /// <returns></returns>
        public static string GetAppleMobileBackupPath()
        {
            String result = "";
            object objPath = null;
            try
            {
                // With a null default, a missing key or value yields null; any exception is
                // swallowed, and both cases end as an empty result.
                objPath = Registry.GetValue(
                               @"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc." +
                               @"\Apple Mobile Device Support\Shared",
                               "iTunesMobileDeviceDLL",
                               null);
            }
            catch (Exception)
            { }
            if (objPath != null)
            {
                string path = objPath.ToString();
                if (!string.IsNullOrEmpty(path))
                {
                    // Swaps the file name inside the DLL path, so
                    // "...\Shared\iTunesMobileDevice.dll" becomes
                    // "...\Shared\AppleMobileBackup.exe". A path without that name comes back
                    // unchanged.
                    result = path.Replace("iTunesMobileDevice.dll", "AppleMobileBackup.exe");
                }
                else
                {
                    result = "";
                }
            }
            else
            {
                result = "";
            }
            return result;
        }
        /// <summary>
        /// Create Info.plist output path
        /// </summary>
        /// <param name="FolderName"></param>
        /// <returns></returns>
        public static string CreateInfoPlistOutPutPath(string FolderName)
        {
            string result = "";
            string appData = "";
            try
            {
                appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception e)
            {
                #region #
                // The failure is logged and appData is cleared, so the method returns an empty
                // string instead of throwing.
                LogMessager.WriteInfo(
               "SHGetSpecialFolderPath Error," + e.Message);
                appData = "";
                #endregion
            }
            if (!string.IsNullOrEmpty(appData))
            {
                result = Path.Combine(appData, "Apple Computer\\MobileSync\\Backup");
                #region #
                if (!System.IO.Directory.Exists(result))
                {
                    // Only the Backup parent folder is created; the FolderName subfolder itself is
                    // not.
                    System.IO.Directory.CreateDirectory(result);
                }
                // For FolderName "abc" the result is "<AppData>\Apple
                // Computer\MobileSync\Backup\abc".
                result = Path.Combine(result, FolderName);
                #endregion
            }
            return result;
        }
        /// <summary>
        /// 检查设备是否开启备份加密
        /// </summary>
        /// <returns></returns>
        public static bool CheckDeviceBackUpEncryption(iDevice device)
        {
            // False is returned both for a null device and when the device call throws (which is
            // logged), so callers cannot tell "off" from "unknown".
            bool flag = false;
            if (device != null)
            {
                #region #
                try
                {
                    flag = device.GetDeviceBackUpEncryption();
                }
                catch (Exception e)
                {
                    flag = false;
                    LogMessager.Write(
                        string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                }
                #endregion
            }
            return flag;
        }
        #endregion 
    }
}

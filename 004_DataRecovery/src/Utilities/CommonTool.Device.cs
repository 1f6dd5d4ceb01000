/*
 * Helpers for firmware and iCloud downloads. GetMd5 hashes a file and UnMakeZipFolder extracts an
 * archive with SharpZipLib's FastZip. Both catch any exception, log it and return "" or false
 * instead of throwing. The iCloud helpers build paths under the app-data iCloud folder, creating
 * the account folder as they go.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using ToolsBag.SysLog;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// 公共方法：固件的校验和解压，iCloud下载的本地路径
    /// </summary>
    public partial class CommonTool
    {
        /// <summary>
        /// 文件的MD5（小写十六进制）；读不到返回空串
        /// </summary>
        public static string GetMd5(string filePath)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                using (FileStream stream = File.OpenRead(filePath))
                {
                    // BitConverter gives pairs like "AB-CD"; dropping the dashes and lowering
                    // gives 32 lowercase hex characters.
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Get md5 exception:" + ex.Message);
                // "" on failure never equals a real 32-character hash.
                return "";
            }
        }

        /// <summary>
        /// 把zipPath解压到folderPath下的folderName文件夹；password为null时不用密码
        /// </summary>
        public static bool UnMakeZipFolder(string zipPath, string folderName, string folderPath, string password)
        {
            try
            {
                FastZip fastZip = new FastZip();
                // An empty password is treated the same as null: no password is set.
                if (!string.IsNullOrEmpty(password))
                {
                    fastZip.Password = password;
                }
                // A null file filter extracts every entry into folderPath\folderName.
                fastZip.ExtractZip(zipPath, Path.Combine(folderPath, folderName), null);
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Unzip exception:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 账户的iCloud备份下载到的文件夹
        /// </summary>
        public static string GetIcloudTempPath(string appleID)
        {
            string path = Path.Combine(ToolsBag.Tool.Tools.GetAPPDATAPath(), "iCloud", appleID);
            // CreateDirectory does nothing when the folder exists, so calling this every time is
            // harmless.
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// 一个备份快照的下载记录文件
        /// </summary>
        public static string GetDownLoadFilePath(string appleID, string uuid, string snapshotID)
        {
            // For uuid "U" and snapshot "S" this gives iCloud\<appleID>\U_S.plist. It also creates
            // the account folder.
            return Path.Combine(GetIcloudTempPath(appleID), uuid + "_" + snapshotID + ".plist");
        }
    }
}

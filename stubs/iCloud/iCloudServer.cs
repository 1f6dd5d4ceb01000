// Stand-in for Apple's iCloud services (sign-in, the backup list, backup files, iCloud Drive),
// which are a sign-in service and are not rebuilt. The service is a folder, named by the setting
// DATARECOVERY_ICLOUD_FOLDER, with one folder per account:
//   <Apple ID>/Account.plist                     { Password }
//   <Apple ID>/Backups/<UDID>/Info.plist         { DeviceName, ProductType, ProductVersion,
//                                                  SerialNumber, LastModified (date), SnapshotID }
//   <Apple ID>/Backups/<UDID>/Files/<Domain>/... the backup's files, by domain and path
//   <Apple ID>/Drive/...                         the iCloud Drive files and folders
// A wrong password or an unknown account is refused; with the setting unset no account is known.
// Compiled into 004_DataRecovery; iCloudClient is its only caller.
using System;
using System.Collections.Generic;
using System.IO;
using ToolsBag.Plist;

namespace DataRecovery.iCloud
{
    internal static class iCloudServer
    {
        private static string Root
        {
            get { return Environment.GetEnvironmentVariable("DATARECOVERY_ICLOUD_FOLDER"); }
        }

        /// <summary>
        /// The account's folder, or null when the account is unknown or the password is wrong.
        /// </summary>
        public static string SignIn(string appleId, string password)
        {
            if (string.IsNullOrEmpty(Root) || string.IsNullOrEmpty(appleId))
            {
                return null;
            }
            string account = Path.Combine(Root, appleId);
            string plist = Path.Combine(account, "Account.plist");
            if (!File.Exists(plist))
            {
                return null;
            }
            Dictionary<string, object> dict = PListReadWrite.readPlist(plist) as Dictionary<string, object>;
            if (dict == null || !dict.ContainsKey("Password") || (dict["Password"] as string) != password)
            {
                return null;
            }
            return account;
        }

        /// <summary>
        /// Each backup's folder with its Info.plist.
        /// </summary>
        public static Dictionary<string, Dictionary<string, object>> Backups(string account)
        {
            Dictionary<string, Dictionary<string, object>> result = new Dictionary<string, Dictionary<string, object>>();
            string folder = Path.Combine(account, "Backups");
            if (Directory.Exists(folder))
            {
                foreach (string backup in Directory.GetDirectories(folder))
                {
                    string info = Path.Combine(backup, "Info.plist");
                    if (File.Exists(info))
                    {
                        result[backup] = PListReadWrite.readPlist(info) as Dictionary<string, object>;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The folder holding a backup's domains.
        /// </summary>
        public static string BackupFiles(string account, string uuid)
        {
            return Path.Combine(account, "Backups", uuid, "Files");
        }

        /// <summary>
        /// The local folder of a Drive folder id ("FOLDER::" + path under Drive, "/" for the root).
        /// </summary>
        public static string DriveFolder(string account, string drivewsid)
        {
            return DrivePath(account, drivewsid, "FOLDER::");
        }

        /// <summary>
        /// The address of a Drive file's content ("FILE::" + path under Drive).
        /// </summary>
        public static string DriveFileUrl(string account, string docwsid)
        {
            string path = DrivePath(account, docwsid, "FILE::");
            return path != null && File.Exists(path) ? new Uri(path).AbsoluteUri : "";
        }

        private static string DrivePath(string account, string id, string prefix)
        {
            if (account == null || id == null || !id.StartsWith(prefix))
            {
                return null;
            }
            return Path.Combine(account, "Drive", id.Substring(prefix.Length).TrimStart('/'));
        }
    }
}

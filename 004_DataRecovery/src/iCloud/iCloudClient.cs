/*
 * Works on one signed-in iCloud account through iCloudServer; Login stores the account handle that
 * every other call passes on. GetBackupList turns the server's backup entries into iCloudBackup
 * objects and walks each one's local file tree with GetBackupFiles, which also caches the list on
 * the backup. DownloadBackup filters that list by domain and path and copies the chosen files
 * under hashed names, raising start, message, progress and error events. The Drive part lists a
 * folder as items with 'FOLDER::' and 'FILE::' ids, and transfers single files or a folder's files
 * through iCloudDownloadFile, raising the Drive events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using ToolsBag.SysLog;

namespace DataRecovery.iCloud
{
    /// <summary>
    /// 一个登录的iCloud账户：备份列表、备份文件的下载、iCloud Drive的浏览和下载
    /// </summary>
    public class iCloudClient
    {
        public delegate void DownloadStartHandler(long totalSize);
        public delegate void DownloadMessageHandler(string message);
        public delegate void DownloadProgressHandler(long completeSize, long totalSize);
        public delegate void DownloadErrorHandler(string message);
        public delegate void DownloadDriveItemHandler(long count, int downloadId);
        public delegate void DownloadDriveMessageHandler(string message, int downloadId);
        public delegate void DownloadDriveFolderItemHandler(bool flag, long transferedByte, int downloadId);
        public delegate void DownloadErrorDriveItemHandler(long count, string docId);
        public delegate void DownloadErrorDriveMessageHandler(string message, string docId);

        /// <summary>
        /// Raised directly on the thread running the download; each handler finishes before the
        /// next file or chunk goes on.
        /// </summary>
        public event DownloadStartHandler DownloadStartEvent;
        public event DownloadMessageHandler DownloadMessageEvent;
        public event DownloadProgressHandler DownloadProgressEvent;
        public event DownloadErrorHandler DownloadErrorEvent;
        public event DownloadDriveItemHandler DownloadDriveItemEvent;
        public event DownloadDriveMessageHandler DownloadDriveMessageEvent;
        public event DownloadDriveFolderItemHandler DownloadDriveFolderItemEvent;
        public event DownloadErrorDriveItemHandler DownloadErrorDriveItemEvent;
        public event DownloadErrorDriveMessageHandler DownloadErrorDriveMessageEvent;

        /// <summary>
        /// Null before Login and after a failed one.
        /// </summary>
        private string _account;

        public LoginInfo LoginInfo { get; private set; }

        /// <summary>
        /// 登录，账户不存在或密码错误返回false
        /// </summary>
        public bool Login(string appleId, string password)
        {
            // Each call replaces the handle, so a failed login also drops an earlier account.
            _account = iCloudServer.SignIn(appleId, password);
            LoginInfo = _account == null ? null : new LoginInfo { AppleID = appleId };
            return _account != null;
        }

        public List<iCloudBackup> GetBackupList()
        {
            List<iCloudBackup> backups = new List<iCloudBackup>();
            foreach (var item in iCloudServer.Backups(_account))
            {
                Dictionary<string, object> info = item.Value;
                iCloudBackup backup = new iCloudBackup();
                // The last segment of the key, e.g. a key ending in '/abc123' gives 'abc123'.
                backup.Uuid = Path.GetFileName(item.Key);
                backup.DeviceName = Value(info, "DeviceName");
                backup.DeviceType = Value(info, "ProductType");
                backup.IOSVersion = Value(info, "ProductVersion");
                backup.SerialNumber = Value(info, "SerialNumber");
                // A missing value, or one that isn't a DateTime, leaves LastModified at 0.
                if (info.ContainsKey("LastModified") && info["LastModified"] is DateTime)
                {
                    // Converted to UTC before the Unix seconds are taken; a Local or Unspecified
                    // value is read as local time.
                    backup.LastModified = new DateTimeOffset(((DateTime)info["LastModified"]).ToUniversalTime()).ToUnixTimeSeconds();
                }
                // A value Convert.ToInt32 can't read throws out of GetBackupList.
                backup.SnapshotID = info.ContainsKey("SnapshotID") ? Convert.ToInt32(info["SnapshotID"]) : 1;
                // Walks the backup's whole tree, and leaves the list in FileInfoList for
                // DownloadBackup.
                backup.BackupSize = GetBackupFiles(backup).Sum(f => f.FileSize);
                backups.Add(backup);
            }
            return backups;
        }

        private static string Value(Dictionary<string, object> info, string key)
        {
            // A missing key gives an empty string, as does a null value through Convert.ToString.
            return info.ContainsKey(key) ? Convert.ToString(info[key]) : "";
        }

        /// <summary>
        /// 备份中的所有文件和文件夹，同时存入backup.FileInfoList
        /// </summary>
        public List<iCloudFileInfo> GetBackupFiles(iCloudBackup backup)
        {
            List<iCloudFileInfo> files = new List<iCloudFileInfo>();
            string folder = iCloudServer.BackupFiles(_account, backup.Uuid);
            // No folder gives an empty list, which is still stored on the backup.
            if (Directory.Exists(folder))
            {
                // Each top-level subfolder is a domain, and its name becomes Domain.
                foreach (string domainFolder in Directory.GetDirectories(folder))
                {
                    string domain = Path.GetFileName(domainFolder);
                    // Lists files and folders at every depth, so one path can yield a folder entry
                    // and the files under it.
                    foreach (string entry in Directory.GetFileSystemEntries(domainFolder, "*", SearchOption.AllDirectories))
                    {
                        iCloudFileInfo file = new iCloudFileInfo();
                        file.Domain = domain;
                        // E.g. entry '…\HomeDomain\Library\SMS\sms.db' under '…\HomeDomain' gives
                        // 'Library/SMS/sms.db'.
                        file.Path = Path.GetRelativePath(domainFolder, entry).Replace('\\', '/');
                        file.FileName = FileKey(domain, file.Path);
                        // SymbolicLink is never set here.
                        file.FileTypeMode = Directory.Exists(entry) ? FileTypeMode.RegularDirectory : FileTypeMode.RegularFile;
                        // Folders get size 0, so sums cover files only.
                        file.FileSize = file.FileTypeMode == FileTypeMode.RegularFile ? new FileInfo(entry).Length : 0;
                        files.Add(file);
                    }
                }
            }
            backup.FileInfoList = files;
            return files;
        }

        /// <summary>
        /// 本地备份文件夹中的文件名：SHA1("域-路径")
        /// </summary>
        private static string FileKey(string domain, string path)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                // The 20 hash bytes become 40 lowercase hex characters, e.g. hashed from the text
                // 'HomeDomain-Library/SMS/sms.db'.
                return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(domain + "-" + path))).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// 下载filter选中的文件（域 → 路径前缀列表，空列表为整个域；"AppDomain"包括每个"AppDomain-…"）
        /// 到folder，每个文件以FileName命名
        /// </summary>
        public void DownloadBackup(iCloudBackup backup, Dictionary<string, object> filter, string folder)
        {
            try
            {
                // A cached non-empty list is reused; null or empty re-reads the tree.
                List<iCloudFileInfo> files = (backup.FileInfoList != null && backup.FileInfoList.Count > 0) ? backup.FileInfoList : GetBackupFiles(backup);
                // Folders are never copied; only regular files that match the filter are.
                List<iCloudFileInfo> selected = files.Where(f => f.FileTypeMode == FileTypeMode.RegularFile && Matches(filter, f)).ToList();
                long total = selected.Sum(f => f.FileSize);
                long complete = 0;
                if (DownloadStartEvent != null)
                {
                    // Total bytes are announced before any copy.
                    DownloadStartEvent(total);
                }
                Directory.CreateDirectory(folder);
                string source = iCloudServer.BackupFiles(_account, backup.Uuid);
                foreach (iCloudFileInfo file in selected)
                {
                    if (DownloadMessageEvent != null)
                    {
                        DownloadMessageEvent(file.Domain + "/" + file.Path);
                    }
                    // Overwrites an existing file of the same name, so a rerun into the same
                    // folder replaces earlier copies.
                    File.Copy(Path.Combine(source, file.Domain, file.Path), Path.Combine(folder, file.FileName), true);
                    // Counted after each copy, e.g. files of 10, 20 and 30 bytes report 10, 30 and
                    // 60 of 60.
                    complete += file.FileSize;
                    if (DownloadProgressEvent != null)
                    {
                        DownloadProgressEvent(complete, total);
                    }
                }
            }
            catch (Exception ex)
            {
                // The first failing copy ends the loop; files copied before it stay, and nothing
                // is rethrown.
                LogMessager.WriteInfo("Download iCloud backup failed: " + ex.Message);
                if (DownloadErrorEvent != null)
                {
                    DownloadErrorEvent(ex.Message);
                }
            }
        }

        private static bool Matches(Dictionary<string, object> filter, iCloudFileInfo file)
        {
            foreach (var item in filter)
            {
                // A key matches its own domain and any domain starting with the key plus '-', e.g.
                // 'AppDomain' matches 'AppDomain-com.example.app' but not 'AppDomainGroup'.
                if (file.Domain == item.Key || file.Domain.StartsWith(item.Key + "-"))
                {
                    // A value that isn't a List<string> counts as the whole domain, like an empty
                    // list.
                    List<string> paths = item.Value as List<string>;
                    // A prefix matches the path itself or anything below it: 'Library/SMS' matches
                    // 'Library/SMS/sms.db' but not 'Library/SMSx'.
                    if (paths == null || paths.Count == 0 || paths.Any(p => file.Path == p || file.Path.StartsWith(p + "/")))
                    {
                        return true;
                    }
                }
            }
            // An empty filter selects nothing.
            return false;
        }

        #region iCloud Drive

        /// <summary>
        /// 一个文件夹的内容；drivewsid为"FOLDER::/"时是根文件夹。不存在返回null
        /// </summary>
        public IMBiCloudDriveFolderEntity GetDriveChild(string drivewsid)
        {
            string path = iCloudServer.DriveFolder(_account, drivewsid);
            if (path == null || !Directory.Exists(path))
            {
                return null;
            }
            // E.g. 'FOLDER::/' gives '' and 'FOLDER::/Docs/Sub' gives '/Docs/Sub'; a trailing '/'
            // is dropped.
            string relative = drivewsid.Substring("FOLDER::".Length).TrimEnd('/');
            DriveFolder folder = new DriveFolder();
            folder.Drivewsid = drivewsid;
            folder.Name = relative.Length == 0 ? "iCloud Drive" : Path.GetFileName(relative);
            // The part up to and including the last '/': '/Docs/Sub' gives 'FOLDER::/Docs/' and
            // '/Docs' gives 'FOLDER::/'; the root gets ''.
            folder.ParentId = relative.Length == 0 ? "" : "FOLDER::" + (relative.Substring(0, relative.LastIndexOf('/') + 1));
            // Sorted by full path string, so the listing order doesn't depend on the file system.
            foreach (string entry in Directory.GetFileSystemEntries(path).OrderBy(e => e))
            {
                string name = Path.GetFileName(entry);
                DriveFile file = new DriveFile();
                if (Directory.Exists(entry))
                {
                    file.Name = name;
                    file.Extension = "";
                    file.Type = "FOLDER";
                    // Built from relative, e.g. folder 'Sub' in '/Docs' gets 'FOLDER::/Docs/Sub',
                    // and in the root 'FOLDER::/Sub'.
                    file.Drivewsid = "FOLDER::" + relative + "/" + name;
                    file.Docwsid = file.Drivewsid;
                }
                else
                {
                    // E.g. 'Report.pages' gives Name 'Report' and Extension 'pages'; a name
                    // without a dot gives an empty extension.
                    file.Name = Path.GetFileNameWithoutExtension(name);
                    file.Extension = Path.GetExtension(name).TrimStart('.');
                    file.Type = "FILE";
                    file.Size = new FileInfo(entry).Length;
                    file.Docwsid = "FILE::" + relative + "/" + name;
                    file.Drivewsid = file.Docwsid;
                }
                // Folders have an empty extension and so always get CloudDocs. Case doesn't
                // matter: 'KEY' counts as 'key'.
                string ext = file.Extension.ToLower();
                file.Zone = (ext == "pages" || ext == "numbers" || ext == "key") ? "com.apple." + ext : "com.apple.CloudDocs";
                folder.FileItemsList.Add(file);
            }
            return folder;
        }

        /// <summary>
        /// 文件内容的下载地址，找不到返回空串
        /// </summary>
        public string DownloadiCloudDrive(string docwsid, string zone, string filePath)
        {
            return iCloudServer.DriveFileUrl(_account, docwsid);
        }

        /// <summary>
        /// 下载单个文件到item.FilePath（pages、numbers、key文件），进度按item.DownloadId和item.Drivewsid报告
        /// </summary>
        public bool downloadiCloudDriveFile(FolderItemViewModel item, string url)
        {
            // Both item events get done, the callback's second argument, once keyed by DownloadId
            // and once by Drivewsid.
            bool result = iCloudDownloadFile.Transfer(item, url, (chunk, done, total) =>
            {
                if (DownloadDriveItemEvent != null)
                {
                    DownloadDriveItemEvent(done, item.DownloadId);
                }
                if (DownloadErrorDriveItemEvent != null)
                {
                    DownloadErrorDriveItemEvent(done, item.Drivewsid);
                }
            });
            // The done message goes out only for a transfer that succeeded and wasn't paused.
            if (result && !item.IsPause)
            {
                string message = LanguageResManager.GetResourceValue("iCloud_down_text_title_3");
                if (DownloadDriveMessageEvent != null)
                {
                    DownloadDriveMessageEvent(message, item.DownloadId);
                }
                if (DownloadErrorDriveMessageEvent != null)
                {
                    DownloadErrorDriveMessageEvent(message, item.Drivewsid);
                }
            }
            return result;
        }

        /// <summary>
        /// 下载文件夹中的一个文件，每块的字节数报告给downloadId的文件夹
        /// </summary>
        public bool downloadiCloudDriveFolder(FolderItemViewModel item, string url, int downloadId)
        {
            return iCloudDownloadFile.Transfer(item, url, (chunk, done, total) =>
            {
                if (DownloadDriveFolderItemEvent != null)
                {
                    // Passes chunk rather than the running total, so each call carries only this
                    // piece.
                    DownloadDriveFolderItemEvent(true, chunk, downloadId);
                }
            });
        }

        private class DriveFolder : IMBiCloudDriveFolderEntity
        {
            /// <summary>
            /// Filled by GetDriveChild; the property exposes this same list.
            /// </summary>
            private List<IMBiCloudDriveFileEntity> _items = new List<IMBiCloudDriveFileEntity>();

            public string Name { get; set; }

            public string Drivewsid { get; set; }

            public string ParentId { get; set; }

            public List<IMBiCloudDriveFileEntity> FileItemsList
            {
                get { return _items; }
            }
        }

        private class DriveFile : IMBiCloudDriveFileEntity
        {
            public string Name { get; set; }

            public string Extension { get; set; }

            public string Type { get; set; }

            public long Size { get; set; }

            public string Docwsid { get; set; }

            public string Drivewsid { get; set; }

            public string Zone { get; set; }
        }

        #endregion
    }
}

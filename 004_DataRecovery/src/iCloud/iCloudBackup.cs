/*
 * Plain data types for the iCloud code: a backup and its files, the signed-in account, download
 * state records, and the read-only shape of iCloud Drive folders and items. iCloudClient fills
 * iCloudBackup and iCloudFileInfo, and returns private implementations of the two Drive
 * interfaces.
 */
using System.Collections.Generic;

namespace DataRecovery.iCloud
{
    /// <summary>
    /// 账户中的一个iCloud备份（一个设备的最新快照）
    /// </summary>
    public class iCloudBackup
    {
        /// <summary>
        /// The last segment of the server's key for the backup.
        /// </summary>
        public string Uuid { get; set; }

        public string DeviceName { get; set; }

        /// <summary>
        /// 产品型号，如 iPhone6,1
        /// </summary>
        public string DeviceType { get; set; }

        public string IOSVersion { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// 1970年以来的秒数
        /// </summary>
        public long LastModified { get; set; }

        /// <summary>
        /// The sum of regular file sizes; folders count as zero.
        /// </summary>
        public long BackupSize { get; set; }

        /// <summary>
        /// 1 when the server's info has no SnapshotID.
        /// </summary>
        public int SnapshotID { get; set; }

        /// <summary>
        /// GetBackupFiles读到的文件列表，未读时为null
        /// </summary>
        public List<iCloudFileInfo> FileInfoList { get; set; }
    }

    public enum FileTypeMode
    {
        RegularFile,
        RegularDirectory,
        SymbolicLink
    }

    /// <summary>
    /// 备份中的一个文件或文件夹；FileName是它下载后在本地备份文件夹中的文件名（域-路径的SHA1）
    /// </summary>
    public class iCloudFileInfo
    {
        /// <summary>
        /// Always 40 lowercase hex characters.
        /// </summary>
        public string FileName { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// Relative to the domain, with '/' separators, e.g. 'Library/SMS/sms.db'.
        /// </summary>
        public string Path { get; set; }

        public long FileSize { get; set; }

        /// <summary>
        /// GetBackupFiles sets only RegularFile or RegularDirectory.
        /// </summary>
        public FileTypeMode FileTypeMode { get; set; }
    }

    /// <summary>
    /// 登录的账户
    /// </summary>
    public class LoginInfo
    {
        public string AppleID { get; set; }
    }

    /// <summary>
    /// 备份下载的状态，写入下载配置文件
    /// </summary>
    public enum DownloadState
    {
        None,
        Request,
        Wait,
        Downloading,
        Finish,
        NoIntact
    }

    /// <summary>
    /// 一次备份下载的记录
    /// </summary>
    public class DownloadConfigModel
    {
        public string DownloadState { get; set; }

        public bool IsFullDown { get; set; }

        public string AppleID { get; set; }

        public System.DateTime DownloadTime { get; set; }

        public long TotalSize { get; set; }

        public long DownloadSize { get; set; }
    }

    /// <summary>
    /// iCloud Drive中的一个文件夹及其内容
    /// </summary>
    public interface IMBiCloudDriveFolderEntity
    {
        string Name { get; }

        string Drivewsid { get; }

        /// <summary>
        /// 上级文件夹的Drivewsid，根文件夹为空
        /// </summary>
        string ParentId { get; }

        List<IMBiCloudDriveFileEntity> FileItemsList { get; }
    }

    /// <summary>
    /// iCloud Drive中的一项；Type为"FILE"或"FOLDER"，Name不含扩展名
    /// </summary>
    public interface IMBiCloudDriveFileEntity
    {
        string Name { get; }

        string Extension { get; }

        string Type { get; }

        long Size { get; }

        /// <summary>
        /// GetDriveChild sets Docwsid and Drivewsid to the same id: 'FOLDER::' or 'FILE::' followed
        /// by the path, e.g. 'FILE::/Docs/a.txt'.
        /// </summary>
        string Docwsid { get; }

        string Drivewsid { get; }

        /// <summary>
        /// 'com.apple.pages', 'com.apple.numbers' or 'com.apple.key' for those extensions, else
        /// 'com.apple.CloudDocs'.
        /// </summary>
        string Zone { get; }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackupProject.Backup.BackupDecription.Decriptions;
using DeviceConnector;
using ToolsBag.SysLog;
using ManifestDataModel = ToolsBag.BackupTools.ManifestDataModel;

namespace DataRecovery.DataCenter
{
    /// <summary>
    /// The files of one scan's source as its readers open them: a backup's (iTunes, or iCloud
    /// once downloaded), decrypted first into the temp folder when the backup is encrypted; or
    /// copies in the temp folder of the files a backup would hold under the same domain and path,
    /// from the ramdisk (under /mnt2/mobile/) in advanced mode, or from the phone (its media
    /// partition, "Media/...", and the containers of its apps, "AppDomain-&lt;bundle id&gt;", and app
    /// groups, "AppDomainGroup-&lt;group id&gt;").
    /// </summary>
    public class ScanSource
    {
        private Dictionary<string, List<ManifestDataModel>> _manifestData;
        private AbstractDecription _decription;
        private string _tempFolder;
        private SFTPClient _sftpClient;
        private iDevice _device;

        public ScanSource(Dictionary<string, List<ManifestDataModel>> manifestData, AbstractDecription decription, string tempFolder, SFTPClient sftpClient, iDevice device)
        {
            _manifestData = manifestData;
            _decription = decription;
            _tempFolder = tempFolder;
            _sftpClient = sftpClient;
            _device = device;
        }

        /// <summary>
        /// The local path of the file under domain and path; null when the source doesn't hold it.
        /// </summary>
        public string GetBackupFile(string domain, string relativePath)
        {
            if (_manifestData == null)
            {
                return GetDeviceFile(domain, relativePath);
            }
            ManifestDataModel item = GetDomainFiles(domain).FirstOrDefault(m => m.FilePath == relativePath);
            if (item == null || string.IsNullOrEmpty(item.FileBackUpPath) || !File.Exists(item.FileBackUpPath))
            {
                return null;
            }
            if (_decription == null)
            {
                return item.FileBackUpPath;
            }
            string target = Path.Combine(_tempFolder, domain, relativePath.Replace('/', Path.DirectorySeparatorChar));
            if (!File.Exists(target))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (_decription is DecriptionAbove4)
                {
                    ((DecriptionAbove4)_decription).DecryptSingleFile(item.MbFileRecord, target);
                }
                else if (_decription is DecriptionBelow4)
                {
                    ((DecriptionBelow4)_decription).DecryptSingleFile(item.FileBackUpPath, target);
                }
            }
            return File.Exists(target) ? target : null;
        }

        /// <summary>
        /// The files under the folder and its subfolders, as the managers take them: each
        /// FileBackUpPath is the plain local file; a file that can't be had is left out.
        /// </summary>
        public List<ManifestDataModel> GetFiles(string domain, string folder)
        {
            if (_manifestData != null)
            {
                List<ManifestDataModel> files = GetDomainFiles(domain).Where(m => m.FilePath.StartsWith(folder)).ToList();
                return _decription == null ? files : files.Select(m => new ManifestDataModel
                {
                    FileDomain = m.FileDomain, FilePath = m.FilePath, FileName = m.FileName, Filekey = m.Filekey, FileSize = m.FileSize,
                    IsFileExist = m.IsFileExist, FileBackUpPath = GetBackupFile(domain, m.FilePath)
                }).Where(m => m.FileBackUpPath != null).ToList();
            }
            List<ManifestDataModel> found = new List<ManifestDataModel>();
            List<string> names = _sftpClient != null ? GetNames(domain, folder) : new List<string>();
            if (_sftpClient == null)
            {
                foreach (iDeviceFileInfo item in GetDeviceItems(domain, folder))
                {
                    // on the phone, a subfolder's files too
                    if (item.Type == FileType.Directory)
                    {
                        found.AddRange(GetFiles(domain, folder + item.Name + "/"));
                    }
                    else
                    {
                        names.Add(item.Name);
                    }
                }
            }
            return found.Concat(names.Select(name => new ManifestDataModel
            {
                FileDomain = domain, FilePath = folder + name, FileName = name, IsFileExist = true, FileBackUpPath = GetDeviceFile(domain, folder + name)
            }).Where(m => m.FileBackUpPath != null)).ToList();
        }

        /// <summary>
        /// The names of the files and folders right in the folder.
        /// </summary>
        public List<string> GetNames(string domain, string folder)
        {
            if (_manifestData != null)
            {
                return GetDomainFiles(domain).Where(m => m.FilePath.StartsWith(folder)).Select(m => m.FilePath.Substring(folder.Length).Split('/')[0]).Distinct().ToList();
            }
            if (_sftpClient != null)
            {
                return domain.StartsWith("AppDomain") ? new List<string>()
                    : _sftpClient.ls("/mnt2/mobile/" + folder).Select(f => f.Name).Where(n => n != "." && n != "..").ToList();
            }
            return GetDeviceItems(domain, folder).Select(f => f.Name).ToList();
        }

        /// <summary>
        /// The files and folders right in the phone's folder.
        /// </summary>
        private List<iDeviceFileInfo> GetDeviceItems(string domain, string folder)
        {
            try
            {
                string path = OpenDevicePath(domain, folder);
                return path == null ? new List<iDeviceFileInfo>() : _device.GetItemsInDirectory(path, DirectoryItems.All);
            }
            finally
            {
                CloseDevicePath();
            }
        }

        public List<ManifestDataModel> GetDomainFiles(string domain)
        {
            List<ManifestDataModel> list;
            if (_manifestData != null && _manifestData.TryGetValue(domain, out list))
            {
                return list;
            }
            return new List<ManifestDataModel>();
        }

        private string GetDeviceFile(string domain, string relativePath)
        {
            string target = Path.Combine(_tempFolder, domain, relativePath.Replace('/', Path.DirectorySeparatorChar));
            if (File.Exists(target))
            {
                return target;
            }
            try
            {
                if (_sftpClient != null)
                {
                    string remote = "/mnt2/mobile/" + relativePath;
                    if (domain.StartsWith("AppDomain") || !_sftpClient.Exsit(remote))
                    {
                        return null;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    _sftpClient.DownloadFile(remote, target);
                }
                else
                {
                    string path = OpenDevicePath(domain, relativePath);
                    if (path == null || !_device.ItemExists(path))
                    {
                        return null;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    _device.CopyFileFromDevice(path, target);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Copy device file error:" + ex.Message);
                return null;
            }
            finally
            {
                CloseDevicePath();
            }
            return File.Exists(target) ? target : null;
        }

        /// <summary>
        /// The path on the phone of a backup's domain and path; an app's container, or an app
        /// group's shared one ("AppDomainGroup-&lt;group id&gt;"), is opened for it. Null where the
        /// phone doesn't give the domain.
        /// </summary>
        private string OpenDevicePath(string domain, string relativePath)
        {
            if (_device == null)
            {
                return null;
            }
            if (domain.StartsWith("AppDomain-") || domain.StartsWith("AppDomainGroup-"))
            {
                return _device.AppConnection(domain.Substring(domain.IndexOf('-') + 1)) ? "/" + relativePath : null;
            }
            return relativePath.StartsWith("Media/") ? relativePath.Substring("Media".Length) : null;
        }

        private void CloseDevicePath()
        {
            if (_device != null)
            {
                _device.CloseAppConnection();
            }
        }
    }
}

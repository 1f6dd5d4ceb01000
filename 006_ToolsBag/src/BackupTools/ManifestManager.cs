/*
 * Loads the file list of a backup folder into ManifestDataModel entries grouped by domain.
 * ReadManifestDataBase reads the records through mbdb.ReadMBDB and copies each one into a model.
 * It resolves where each file's data lives in the folder with GetBackUpFileInfo, returns the
 * models keyed by Domain and also keeps them in MbFileModelList. BackUpFolder and iosVersion must
 * be set before the read, because they decide both whether the manifest is read and which folder
 * layout is searched.
 */
namespace ToolsBag.BackupTools
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    public class ManifestManager
    {
        /// <summary>
        /// Shared instance handed out by CreateInstence. CleanData sets it back to null, so the
        /// next call builds a fresh manager with an empty BackUpFolder.
        /// </summary>
        private static ManifestManager _instence;
        /// <summary>
        /// 单实例
        /// </summary>
        public static ManifestManager CreateInstence()
        {
            if (_instence == null)
            {
                _instence= new ManifestManager();
                return _instence;
            }
            return _instence;
        }
        public List<ManifestDataModel> MbFileModelList = new List<ManifestDataModel>();
        public string BackUpFolder = "";

        /// <summary>
        /// Raw records from the last read. They are cleared at the end of ReadManifestDataBase,
        /// after which they remain only through each model's MbFileRecord.
        /// </summary>
        public List<MBFileRecord> MbFileList;

        public ManifestManager(string backupDir)
        {
            BackUpFolder = backupDir;
        }

        public ManifestManager()
        {
        }

        public Version iosVersion;


        /// <summary>
        /// 清理数据
        /// </summary>
        public void CleanData()
        {
            if (MbFileModelList != null)
            {
                MbFileModelList.Clear();
            }
            // After this MbFileModelList is null; ReadManifestDataBase creates a new list on its
            // next call.
            MbFileModelList = null;
            _instence = null;
        }
        /// <summary>
        /// 读取指定备份数据
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<ManifestDataModel>> ReadManifestDataBase()
        {
            if (MbFileModelList == null)
            {
                MbFileModelList = new List<ManifestDataModel>();
            }
            if (MbFileModelList != null && MbFileModelList.Count > 0)
            {
                MbFileModelList.Clear();
            }
            Dictionary<string, List<ManifestDataModel>> displayList = new Dictionary<string, List<ManifestDataModel>>();
            if (!string.IsNullOrEmpty(BackUpFolder) && Directory.Exists(BackUpFolder))
            {
                // With a known version, only versions below 10 are read from the manifest here,
                // and for 10 and later this method loads no records. With no version, the read
                // happens only when Manifest.mbdb exists in the folder.
                if (iosVersion != null)
                {
                    if (iosVersion.Major < 10)
                    {
                        MbFileList = mbdb.ReadMBDB(BackUpFolder);
                    }
                }
                else 
                {
                    if (File.Exists(Path.Combine(BackUpFolder, "Manifest.mbdb")))
                    {
                        MbFileList = mbdb.ReadMBDB(BackUpFolder);
                    }
                }           
                if (MbFileList != null && MbFileList.Count > 0)
                {
                    foreach (MBFileRecord record in MbFileList)
                    {
                        ManifestDataModel ManifestDataItem = new ManifestDataModel(record);
                        ManifestDataItem.Filekey = record.key;
                        ManifestDataItem.FilePath = record.Path;
                        ManifestDataItem.FileDomain = record.Domain;
                        ManifestDataItem.Data = record.data;
                        GetBackUpFileInfo(BackUpFolder, record.key, record.Path, ManifestDataItem);

                        // The first record of a domain creates that domain's list and later
                        // records append to it, so each list keeps manifest order.
                        if (!displayList.ContainsKey(record.Domain))
                        {
                            List<ManifestDataModel> listMC = new List<ManifestDataModel>();
                            listMC.Add(ManifestDataItem);
                            displayList.Add(record.Domain, listMC);
                        }
                        else
                        {
                            displayList[record.Domain].Add(ManifestDataItem);
                        }
                        MbFileModelList.Add(ManifestDataItem);
                    }
                }

                if (MbFileList != null)
                {
                    MbFileList.Clear();
                }
            }
            // Empty when the folder is unset or missing, or when no records were read.
            return displayList;
        }

        /// <summary>
        /// 获取备份文件信息
        /// </summary>
        /// <param name="BackUpFolder">备份文件夹路径</param>
        /// <param name="key">Manifest文件唯一标识</param>
        /// <param name="path">Manifest中文件存储路径</param>
        /// <param name="ManifestDataItem">ManifestDataItem包含Manifest中文件唯一标识，路径，存储路径等其他相关信息</param>
        private void GetBackUpFileInfo(string BackUpFolder, string key, string path, ManifestDataModel ManifestDataItem)
        {
            if (string.IsNullOrEmpty(BackUpFolder))
            {
                return;
            }
            string filepath = "";
            // Version 10 and later store each file under a subfolder named by the key's first two
            // characters; for example key "ab12cd" maps to BackUpFolder\ab\ab12cd. Earlier
            // versions keep files directly in BackUpFolder. With no version the flat path is tried
            // first, and the sharded one only if the flat file is missing. A key shorter than two
            // characters makes Substring throw.
            if (iosVersion!= null)
            {
                if (iosVersion.Major >= 10)
                {
                    filepath = Path.Combine(Path.Combine(BackUpFolder, key.Substring(0, 2)), key);
                }
                else
                {
                    filepath = Path.Combine(BackUpFolder, key);
                }
            }
            else
            {
              filepath = Path.Combine(BackUpFolder, key);
              if (!File.Exists(filepath))
              {
                  filepath = Path.Combine(Path.Combine(BackUpFolder, key.Substring(0, 2)), key);
              }
            }
            if (File.Exists(filepath))
            {
                ManifestDataItem.FileBackUpPath = filepath;             
                // The file name is the last '/' segment of the manifest path, so
                // "Library/Notes/notes.sqlite" gives "notes.sqlite". A path without '/' is used
                // whole.
                string[] fileNameSplitArray = path.Split('/');
                if (fileNameSplitArray != null && fileNameSplitArray.Length > 0)
                {
                    ManifestDataItem.FileName = fileNameSplitArray[fileNameSplitArray.Length - 1];
                }
                // A failure reading size or time is ignored, leaving FileSize 0 and EditTime
                // empty, but the entry still counts as present.
                try
                {
                    FileInfo fileInfo = new FileInfo(filepath);
                    ManifestDataItem.FileSize = fileInfo.Length;
                    ManifestDataItem.EditTime = fileInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch(Exception)
                {
                }
                ManifestDataItem.IsFileExist = true;
            }
            else
            {
                // A missing file takes its time from the backup folder itself.
                FileInfo fileInfo = new FileInfo(BackUpFolder);
                ManifestDataItem.EditTime = fileInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                ManifestDataItem.IsFileExist = false;
            }
        }
    }
}

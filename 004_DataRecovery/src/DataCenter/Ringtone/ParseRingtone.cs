/*
 * Reads the ringtone list from Ringtones.plist and adds ringtone files found on the device that
 * the plist does not list. Parse picks one of two paths from the isipsw flag: an SFTPClient rooted
 * under /mnt2/mobile/Media, or an iDevice. The handle must match the flag, because each path casts
 * it directly. Each path copies the plist into localFolder and reads the "Ringtones" dictionary
 * into models keyed by name. It keeps only models whose name matches a non-empty regular file in
 * the Ringtones folder. QueryDeleteRingtone then walks that folder and appends each .m4r file that
 * no kept model matches, flagged as deleted.
 */
using ToolsBag.Plist;
using DeviceConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsBag.SysLog;
using DataRecovery.DataCenter.MediaSqliteParses;
using System.Data.SQLite;
using System.Data;
using DataRecovery.DataCenter.MediaSqliteParses.DataTypes;
using System.IO;

namespace DataRecovery.DataCenter.Ringtone
{
    public class ParseRingtone
    {
        /// <summary>
        /// Either an SFTPClient or an iDevice, chosen to agree with isipsw.
        /// </summary>
        private object Handle;
        private bool isipsw = false;
        /// <summary>
        /// Local folder that receives the copied plist. If it is empty, no plist is read and the
        /// result holds only deleted entries.
        /// </summary>
        private string localFolder = "";
        public ParseRingtone(object handle, bool isipsw, string localFolder)
        {
            this.Handle = handle;
            this.isipsw = isipsw;
            this.localFolder = localFolder;
        }

        /// <summary>
        /// Logs the start, then returns the list from whichever path the flag selects.
        /// </summary>
        public List<RingtoneModel> Parse()
        {
            LogMessager.WriteInfo("----------------Query Ringtone Datas---------------");
            if (isipsw)
            {
                return ParseIpsw();
            }
            return ParseDevice();
        }

        private List<RingtoneModel> ParseIpsw()
        {
            SFTPClient sftpClient = (SFTPClient)this.Handle;

            var ringtonePlistPath = "/mnt2/mobile/Media/iTunes_Control/iTunes/Ringtones.plist";

            var trueRingtoneList = new List<RingtoneModel>();
            var ringtoneList = new List<RingtoneModel>();

            // If the plist is missing or localFolder is empty, this whole block is skipped. The
            // delete scan below then runs against an empty list, so every .m4r file is added as
            // deleted.
            if (sftpClient != null && sftpClient.Exsit(ringtonePlistPath) && !string.IsNullOrEmpty(localFolder))
            {
                if (!Directory.Exists(localFolder))
                {
                    Directory.CreateDirectory(localFolder);
                }

                var localRingtonePlistPath = Path.Combine(localFolder, "Ringtones.plist");
                // A copy left from an earlier run is removed first. If the download then fails,
                // the File.Exists check below finds nothing unless the delete itself failed.
                if (File.Exists(localRingtonePlistPath))
                {
                    try
                    {
                        File.Delete(localRingtonePlistPath);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(string.Format("delete ringtone.plist error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                }
                try
                {
                    sftpClient.DownloadFile(ringtonePlistPath, localRingtonePlistPath);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("copyfile from device error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }

                if (!string.IsNullOrEmpty(localRingtonePlistPath) && File.Exists(localRingtonePlistPath))
                {
                    object readplist = null;
                    try
                    {
                        readplist = PListReadWrite.readPlist(localRingtonePlistPath);
                    }
                    catch
                    {
                        LogMessager.WriteInfo("Read Ringtone Plist Is Error.");
                        readplist = null;
                    }

                    if (readplist != null)
                    {
                        // Expected shape: a root dictionary with a "Ringtones" dictionary, whose
                        // keys are file names and whose values are dictionaries holding "Name" and
                        // "Total Time".
                        var dic = readplist as Dictionary<string, object>;
                        if (dic != null && dic.Count > 0 && dic.ContainsKey("Ringtones"))
                        {
                            var ringtoneDic = dic["Ringtones"] as Dictionary<string, object>;
                            if (ringtoneDic != null && ringtoneDic.Count > 0)
                            {
                                trueRingtoneList = new List<RingtoneModel>();

                                foreach (KeyValuePair<string, object> item in ringtoneDic)
                                {
                                    Dictionary<string, object> infoDic = item.Value as Dictionary<string, object>;

                                    RingtoneModel ringtone = new RingtoneModel();
                                    // The key, not the "Name" value, is what gets matched against
                                    // file names in the Ringtones folder.
                                    ringtone.Name = item.Key;
                                    if (infoDic != null && infoDic.Count > 0)
                                    {
                                        if (infoDic.ContainsKey("Name") && infoDic["Name"] != null)
                                        {
                                            ringtone.FileName = infoDic["Name"].ToString();
                                        }

                                        if (infoDic.ContainsKey("Total Time") && infoDic["Total Time"] != null)
                                        {
                                            // "Total Time" is read through its string form and
                                            // parsed as an int.
                                            ringtone.Duration = int.Parse(infoDic["Total Time"].ToString());
                                        }
                                    }
                                    trueRingtoneList.Add(ringtone);
                                }
                            }
                        }
                    }
                }

                // Only plist entries with a real file are kept. For example, an entry keyed
                // "a.m4r" appears in the result only if the folder holds a regular file named
                // "a.m4r" with length greater than 0.
                if (trueRingtoneList != null && trueRingtoneList.Count > 0)
                {
                    var fileList = sftpClient.ls("/mnt2/mobile/Media/iTunes_Control/Ringtones");
                    if (fileList != null && fileList.Count > 0)
                    {
                        foreach (var file in fileList)
                        {
                            // Empty or non-regular entries are skipped, so a listed ringtone whose
                            // file is empty is dropped.
                            if (file.IsRegularFile && file.Length > 0)
                            {
                                // Name equality is exact. If several models share a name, only the
                                // first one gets the path and size.
                                var ringtoneTemp = trueRingtoneList.Where(_ => _.Name == file.Name);
                                if (ringtoneTemp != null && ringtoneTemp.Count() > 0)
                                {
                                    var tRintone = ringtoneTemp.First();
                                    tRintone.FilePath = file.FullName;
                                    tRintone.FileSize = file.Length;
                                    ringtoneList.Add(tRintone);
                                }
                            }
                        }
                    }
                }
            }

            LogMessager.WriteInfo("Query Ringtones Delete Data");
            // The delete scan appends to the same list that is returned, so deleted entries follow
            // the matched plist entries.
            QueryDeleteRingtone(ringtoneList);

            LogMessager.WriteInfo("----------------Query Ringtone Datas End---------------");

            return ringtoneList;
        }

        private List<RingtoneModel> ParseDevice()
        {
            // Device path. This is the same flow as the SFTP path, with device-relative paths and
            // an iDevice listing restricted to regular files.
            iDevice iDevice = (iDevice)this.Handle;

            var ringtonePlistPath = "/iTunes_Control/iTunes/Ringtones.plist";

            List<RingtoneModel> ringtones = null;
            List<RingtoneModel> trueList = new List<RingtoneModel>();

            if (iDevice != null && iDevice.ItemExists(ringtonePlistPath) && !string.IsNullOrEmpty(localFolder))
            {
                if (!Directory.Exists(localFolder))
                {
                    Directory.CreateDirectory(localFolder);
                }

                var localRingtonePlistPath = Path.Combine(localFolder, "Ringtones.plist");
                if (File.Exists(localRingtonePlistPath))
                {
                    try
                    {
                        File.Delete(localRingtonePlistPath);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(string.Format("delete ringtone.plist error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                }
                try
                {
                    iDevice.CopyFileFromDevice(ringtonePlistPath, localRingtonePlistPath);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("copyfile from device error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }

                if (!string.IsNullOrEmpty(localRingtonePlistPath) && File.Exists(localRingtonePlistPath))
                {
                    object readplist = null;
                    try
                    {
                        readplist = PListReadWrite.readPlist(localRingtonePlistPath);
                    }
                    catch
                    {
                        readplist = null;
                    }

                    if (readplist != null)
                    {
                        var dic = readplist as Dictionary<string, object>;
                        if (dic != null && dic.Count > 0 && dic.ContainsKey("Ringtones"))
                        {
                            var ringtoneDic = dic["Ringtones"] as Dictionary<string, object>;
                            if (ringtoneDic != null && ringtoneDic.Count > 0)
                            {
                                ringtones = new List<RingtoneModel>();

                                foreach (KeyValuePair<string, object> item in ringtoneDic)
                                {
                                    Dictionary<string, object> infoDic = item.Value as Dictionary<string, object>;

                                    RingtoneModel ringtone = new RingtoneModel();
                                    ringtone.Name = item.Key;
                                    if (infoDic != null && infoDic.Count > 0)
                                    {
                                        if (infoDic.ContainsKey("Name") && infoDic["Name"] != null)
                                        {
                                            ringtone.FileName = infoDic["Name"].ToString();
                                        }

                                        if (infoDic.ContainsKey("Total Time") && infoDic["Total Time"] != null)
                                        {
                                            ringtone.Duration = int.Parse(infoDic["Total Time"].ToString());
                                        }
                                    }
                                    ringtones.Add(ringtone);
                                }
                            }
                        }
                    }
                }

                if (ringtones != null && ringtones.Count > 0)
                {
                    var fileList = iDevice.GetItemsInDirectory("/iTunes_Control/Ringtones", DirectoryItems.RegularFiles);
                    if (fileList != null && fileList.Count > 0)
                    {
                        foreach (var file in fileList)
                        {
                            // The first model with this name gets the path and size before the
                            // size check, even if it is then left out of trueList.
                            var ringtoneTemp = ringtones.Where(_ => _.Name == file.Name);
                            if (ringtoneTemp != null && ringtoneTemp.Count() > 0)
                            {
                                var tRintone = ringtoneTemp.First();
                                tRintone.FilePath = file.Path;
                                tRintone.FileSize = file.Size;
                                // A file of size 0 keeps its model out of the result. Those models
                                // are still not re-added later as deleted if their name matches.
                                if (!string.IsNullOrEmpty(tRintone.FilePath) && file.Size > 0)
                                {
                                    trueList.Add(tRintone);
                                }
                            }
                        }
                    }

                    // Clears only the working list. trueList holds references to the same model
                    // objects, so its contents are unaffected.
                    ringtones.Clear();
                }
            }

            LogMessager.WriteInfo("Query Ringtone Delete Data");
            // Deleted entries are appended to trueList, which is then returned.
            QueryDeleteRingtone(trueList);

            System.GC.Collect();
            LogMessager.WriteInfo("----------------Query Ringtone Datas End---------------");

            return trueList;
        }

        /// <summary>
        /// Chooses the scan root and client from isipsw. If the handle type does not match the
        /// flag, nothing is added.
        /// </summary>
        public void QueryDeleteRingtone(List<RingtoneModel> ringtoneList)
        {
            string iPhoneMusicRootDirectory = "";
            if (isipsw)
            {
                if (this.Handle is SFTPClient)
                {
                    iPhoneMusicRootDirectory = @"/mnt2/mobile/Media/iTunes_Control/Ringtones/";
                    SFTPClient sftpClient = (SFTPClient)this.Handle;
                    QueryRingtonesIPSWFolderContent(sftpClient, iPhoneMusicRootDirectory, ringtoneList);
                }
            }
            else
            {
                if (this.Handle is iDevice)
                {
                    iPhoneMusicRootDirectory = @"/iTunes_Control/Ringtones/";
                    var iDeviceHandle = this.Handle as iDevice;
                    QueryRingtonesFolderContent(iDeviceHandle, iPhoneMusicRootDirectory, ringtoneList);
                }
            }
        }

        /// <summary>
        /// 对iPhone的Ringtones文件夹进行搜索
        /// </summary>
        private void QueryRingtonesIPSWFolderContent(SFTPClient sftp, string seachFolder, List<RingtoneModel> ringtoneList)
        {
            // Recursive SFTP walk that collects .m4r files and descends into directories.
            var fileList = sftp.ls(seachFolder);
            if (fileList != null && fileList.Count > 0)
            {
                string tempFile = "";
                foreach (var file in fileList)
                {
                    // Skips entries whose full name ends in ".", such as the current and parent
                    // directory entries, so recursion does not revisit the same folder or climb to
                    // its parent.
                    if (!file.FullName.EndsWith("."))
                    {
                        tempFile = file.FullName;
                        if (file.IsRegularFile)
                        {
                            if (!string.IsNullOrEmpty(tempFile))
                            {
                                // The suffix test is case-sensitive, so a file ending in ".M4R" is
                                // not collected.
                                if (tempFile.EndsWith(".m4r"))
                                {
                                    this.CreateIPSWDeleteTrackItem(file, ringtoneList);
                                }
                            }
                        }
                        else if (file.IsDirectory)
                        {
                            this.QueryRingtonesIPSWFolderContent(sftp, tempFile, ringtoneList);
                        }
                    }
                }
            }
        }

        private void QueryRingtonesFolderContent(iDevice idevice, string seachFolder, List<RingtoneModel> ringtoneList)
        {
            // Same walk for an iDevice, using the file type reported by the listing to choose
            // between collecting and recursing.
            var fileList = idevice.GetItemsInDirectory(seachFolder, DirectoryItems.All);
            if (fileList != null && fileList.Count > 0)
            {
                foreach (var file in fileList)
                {
                    if (file.Type == FileType.File)
                    {
                        if (!string.IsNullOrEmpty(file.Path))
                        {
                            if (file.Path.EndsWith(".m4r"))
                            {
                                this.CreateDeleteTrackItem(file, ringtoneList);
                            }
                        }
                    }
                    else if (file.Type == FileType.Directory)
                    {
                        this.QueryRingtonesFolderContent(idevice, file.Path, ringtoneList);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one scanned device file as a deleted ringtone unless a model already in the list
        /// matches its path.
        /// </summary>
        private void CreateDeleteTrackItem(iDeviceFileInfo ringtonefile, List<RingtoneModel> ringtoneList)
        {
            if (ringtoneList == null)
            {
                ringtoneList = new List<RingtoneModel>();
            }

            // The list already holds plist-matched models and any deleted entries added earlier in
            // the walk, so each file is checked against both.
            bool isExist = MatchTrackIsExist(ringtonefile.Path, ringtoneList);
            if (isExist)
            {//数据存在不需要进行操作
                return;
            }

            RingtoneModel ringtone = new RingtoneModel();
            // Only the file name is known here. The duration is unknown and set to 0.
            ringtone.Name = ringtonefile.Name;
            ringtone.Duration = 0;
            ringtone.IsDeleteData = true;
            //内部存储用
            ringtone.FilePath = ringtonefile.Path;
            ringtone.FileSize = ringtonefile.Size;

            ringtoneList.Add(ringtone);
        }

        /// <summary>
        /// SFTP variant. It matches on FullName and takes the size from Length.
        /// </summary>
        private void CreateIPSWDeleteTrackItem(LibSSH2.Sftp.SftpFile ringtonefile, List<RingtoneModel> ringtoneList)
        {
            if (ringtoneList == null)
            {
                ringtoneList = new List<RingtoneModel>();
            }

            bool isExist = MatchTrackIsExist(ringtonefile.FullName, ringtoneList);
            if (isExist)
            {//数据存在不需要进行操作
                return;
            }

            RingtoneModel ringtone = new RingtoneModel();
            ringtone.Name = ringtonefile.Name;
            ringtone.Duration = 0;
            ringtone.IsDeleteData = true;
            //内部存储用
            ringtone.FilePath = ringtonefile.FullName;
            ringtone.FileSize = ringtonefile.Length;

            ringtoneList.Add(ringtone);
        }

        /// <summary>
        /// 如果已存在相同路径的音乐,不需要进行重建数据库，因为是原数据库中被删除的数据
        /// </summary>
        private bool MatchTrackIsExist(string filePath, List<RingtoneModel> ringtoneList)
        {
            bool result = false;
            // An empty list matches nothing, so the file is treated as deleted.
            if (ringtoneList == null || ringtoneList.Count == 0)
            {
                return result;
            }

            // Slashes are removed and the path lowercased before a substring test. For example,
            // "/iTunes_Control/Ringtones/A.m4r" becomes "itunes_controlringtonesa.m4r". It matches
            // if any model's ComparePath occurs inside that string.
            string checkPath = filePath.Replace("/", "").Replace("\\", "").ToLower();
            List<RingtoneModel> ringtones = ringtoneList.FindAll(delegate(RingtoneModel t)
            {
                return checkPath.Contains(t.ComparePath);
            });

            if (ringtones != null && ringtones.Count > 0)
            {
                result = true;
            }

            return result;
        }
    }
}

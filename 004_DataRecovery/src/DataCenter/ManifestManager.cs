/*
 * Turns a cloud backup's file listing into a ManifestDataModel index keyed by domain, and builds,
 * for the data categories the user picked, per-domain lists of relative paths to download.
 * ReadICloudManifestDataBase takes the listing from the backup object or asks the client for it.
 * It keeps only regular files and directories, groups them by domain, and for each calls
 * GetBackUpFileInfo to check whether a copy already sits in BackUpFolder under the entry's file
 * name. Every model built also goes into IcloudMbFileModleList, so that list grows across calls
 * while the returned dictionary is new each time. CreateDownloadFilter uses only the selection and
 * the backup's IOSVersion and does not touch that shared state.
 */
using BackupProject.Backup.BackupDecription;
using DataRecovery.iCloud;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using System;
using ToolsBag.BackupTools;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DataRecovery.DataCenter
{
    /// <summary>
    /// ToolsBag's backup index reader (ReadManifestDataBase, MbFileModelList), with a cloud
    /// backup's listing and per-domain download lists from the data types the user selected.
    /// </summary>
    public class ManifestManager : ToolsBag.BackupTools.ManifestManager
    {
        /// <summary>
        /// Shared across calls: ReadICloudManifestDataBase appends to it and nothing here clears
        /// it, so reading two backups with one instance leaves both sets of models in it; the
        /// setter swaps the whole list.
        /// </summary>
        private List<ManifestDataModel> _icloudMbFileModleList = new List<ManifestDataModel>();
        public List<ManifestDataModel> IcloudMbFileModleList
        {
            get { return _icloudMbFileModleList; }
            set { _icloudMbFileModleList = value; }
        }
        public ManifestManager(string backupDir)
            : base(backupDir)
        {
            // BackUpFolder is the directory that GetBackUpFileInfo joins with each entry's file
            // name to look for a local copy.
            BackUpFolder = backupDir;
        }

        /// <summary>
        /// Leaves BackUpFolder empty, so the backup's ReadManifestDataBase (ToolsBag's) returns an
        /// empty dictionary.
        /// </summary>
        public ManifestManager()
        {
        }

        /// <summary>
        /// Returns a domain-to-models index for a cloud backup: null for a null backup, an empty
        /// map when no listing could be obtained, and otherwise one list per domain that has at
        /// least one regular file or directory.
        /// </summary>
        public Dictionary<string, List<ManifestDataModel>> ReadICloudManifestDataBase(iCloudBackup icloudBackupItem, iCloudClient client)
        {
            // A null backup gives null rather than an empty dictionary, so callers must tell the
            // two apart; the client is checked here only to add a second log line.
            if (icloudBackupItem == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Exception icloudBackupItem is null---while get icloud backup");
                if (client == null)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Exception icloudClient is null while get icloud backup");

                }
                return null;
            }
            Dictionary<string, List<ManifestDataModel>> DataBaseResult = new Dictionary<string, List<ManifestDataModel>>();
            List<iCloudFileInfo> iCloudAllMbFileInfo = null;
            try
            {
                // A listing already attached to the backup is reused. Only a null or empty one
                // makes the client fetch it, so a null client matters only on that path: the
                // exception lands in the catch below and the method returns an empty dictionary.
                iCloudAllMbFileInfo = icloudBackupItem.FileInfoList;
                if (iCloudAllMbFileInfo == null || iCloudAllMbFileInfo.Count == 0)
                {
                    iCloudAllMbFileInfo = client.GetBackupFiles(icloudBackupItem);
                }

            }
            catch (Exception ex)
            {
                // Failures are not rethrown and the listing keeps its earlier null or empty value.
                // The method then returns an empty dictionary, so an empty result can mean either
                // an empty backup or a failed fetch.
                ToolsBag.SysLog.LogMessager.WriteInfo("get icloud backup iCloudFileInfo error:" + ex.StackTrace.ToString());
                if (ex.Message.Contains("The operation has timed out"))
                {
                    // The notice is shown from a new thread so this method does not wait on the
                    // window; a timeout is recognised only by this text in the exception message.
                    Thread thread = new Thread(() =>
                   {
                       DataRecovery.Utilities.CommonTool.PopNoticeWindow("The request has timed out,please check your Network connection and try again.");
                   });
                    thread.Start();

                }
            }
            if (iCloudAllMbFileInfo != null && iCloudAllMbFileInfo.Count > 0)
            {
                foreach (var record in iCloudAllMbFileInfo)
                {
                    ManifestDataModel manifestItem = new ManifestDataModel();
                    // Entries of any other FileTypeMode are skipped entirely: they get no model,
                    // no place in the result and no entry in IcloudMbFileModleList.
                    if (record.FileTypeMode == FileTypeMode.RegularFile)
                    {
                        manifestItem.IsFile = true;
                    }
                    else if (record.FileTypeMode == FileTypeMode.RegularDirectory)
                    {
                        manifestItem.IsFile = false;
                    }
                    else
                    {
                        continue;
                    }
                    // Filekey keeps the record's FileName, which GetBackUpFileInfo also uses as
                    // the local copy's name, while FileName below comes from the last part of
                    // Path.
                    manifestItem.Filekey = record.FileName;
                    manifestItem.FilePath = record.Path;
                    manifestItem.FileDomain = record.Domain;
                    // The listing's size stays only when no local copy is found; GetBackUpFileInfo
                    // replaces it with the on-disk length otherwise.
                    manifestItem.FileSize = record.FileSize;
                    try
                    {
                        // Path.GetFileName throws on paths with characters it rejects; the empty
                        // catch then leaves FileName unset, and DisplayFileName copies that unset
                        // value.
                        manifestItem.FileName = Path.GetFileName(manifestItem.FilePath);
                    }
                    catch
                    {
                    }
                    // The display fields are copied before GetBackUpFileInfo runs, so when it
                    // later replaces FileName the display name keeps this value.
                    manifestItem.DisplayFileName = manifestItem.FileName;
                    manifestItem.DisplayFilePath = manifestItem.FilePath;

                    // Models are grouped by domain in listing order; a domain key appears only
                    // once a regular file or directory in it has been seen.
                    if (!DataBaseResult.ContainsKey(record.Domain))
                    {
                        List<ManifestDataModel> tempModelList = new List<ManifestDataModel>();
                        tempModelList.Add(manifestItem);
                        DataBaseResult.Add(record.Domain, tempModelList);
                    }
                    else
                    {
                        List<ManifestDataModel> tempModelList = DataBaseResult[record.Domain];
                        tempModelList.Add(manifestItem);
                    }
                    // The probe path joins the folder with record.FileName: with BackUpFolder
                    // "folder" and FileName "f1" it checks for folder\f1.
                    GetBackUpFileInfo(BackUpFolder, record.FileName, record.Path, manifestItem);
                    IcloudMbFileModleList.Add(manifestItem);
                }
            }
            return DataBaseResult;
        }
        /// <summary>
        /// Builds a map from backup domain to the relative paths or folder prefixes to fetch from
        /// it; values are typed object but each is a List&lt;string&gt;. Categories share the
        /// per-domain lists, so selecting Contact and Note puts the address book and note files in
        /// one HomeDomain list. Paths are not de-duplicated: Message with MessageAttachment, or
        /// Calendar with Reminder, adds the same path twice. An empty selection returns an empty
        /// map.
        /// </summary>
        public Dictionary<string, object> CreateDownloadFilter(iCloudBackup iCloudBackupItem, List<DataTypeModel> selectedModels)
        {
            Dictionary<string, object> downloadFileFilter = new Dictionary<string, object>();
            // Scratch reference to whichever domain list the current case is filling; each case
            // reassigns it before adding, so its value never carries from one case to the next.
            List<string> fileNameFilter = null;
            foreach (DataTypeModel item in selectedModels)
            {
                switch (item.DataType)
                {
                    case ScanDataType.Contact:
                        if (downloadFileFilter.ContainsKey("HomeDomain"))
                        {
                            fileNameFilter = downloadFileFilter["HomeDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["HomeDomain"] = fileNameFilter;
                        }
                        // Paths are relative to the domain root; the address book and its images
                        // database are always requested together.
                        fileNameFilter.Add("Library/AddressBook/AddressBook.sqlitedb");
                        fileNameFilter.Add("Library/AddressBook/AddressBookImages.sqlitedb");
                        break;
                    case ScanDataType.CallHistory:
                        if (downloadFileFilter.ContainsKey("WirelessDomain"))
                        {
                            fileNameFilter = downloadFileFilter["WirelessDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["WirelessDomain"] = fileNameFilter;
                        }
                        fileNameFilter.Add("Library/CallHistory/call_history.db");
                        // from iOS 8 the calls are in CallHistory.storedata
                        if (!downloadFileFilter.ContainsKey("HomeDomain"))
                        {
                            downloadFileFilter["HomeDomain"] = new List<string>();
                        }
                        ((List<string>)downloadFileFilter["HomeDomain"]).Add("Library/CallHistoryDB/CallHistory.storedata");
                        break;
                    case ScanDataType.Message:
                    case ScanDataType.MessageAttachment:
                        if (downloadFileFilter.ContainsKey("HomeDomain"))
                        {
                            fileNameFilter = downloadFileFilter["HomeDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["HomeDomain"] = fileNameFilter;
                        }
                        fileNameFilter.Add("Library/SMS/sms.db");
                        // Selecting either message category requests both the database and the
                        // attachments folder.
                        if (downloadFileFilter.ContainsKey("MediaDomain"))
                        {
                            fileNameFilter = downloadFileFilter["MediaDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["MediaDomain"] = fileNameFilter;
                        }
                        // A folder path is added the same way as a file path; the filter itself
                        // does not tell the two apart.
                        fileNameFilter.Add("Library/SMS/Attachments");
                        break;
                    case ScanDataType.VoiceMail:
                        if (downloadFileFilter.ContainsKey("HomeDomain"))
                        {
                            fileNameFilter = downloadFileFilter["HomeDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["HomeDomain"] = fileNameFilter;
                        }
                        // the database and the recordings beside it
                        fileNameFilter.Add("Library/Voicemail");
                        break;
                    case ScanDataType.VoiceMome:
                        if (downloadFileFilter.ContainsKey("MediaDomain"))
                        {
                            fileNameFilter = downloadFileFilter["MediaDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["MediaDomain"] = fileNameFilter;
                        }
                        // Recordings.db and the recordings beside it
                        fileNameFilter.Add("Media/Recordings");
                        break;
                    case ScanDataType.Calendar:
                    case ScanDataType.Reminder:
                        if (downloadFileFilter.ContainsKey("HomeDomain"))
                        {
                            fileNameFilter = downloadFileFilter["HomeDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["HomeDomain"] = fileNameFilter;
                        }
                        fileNameFilter.Add("Library/Calendar/Calendar.sqlitedb");
                        break;
                    case ScanDataType.Note:
                        if (downloadFileFilter.ContainsKey("HomeDomain"))
                        {
                            fileNameFilter = downloadFileFilter["HomeDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["HomeDomain"] = fileNameFilter;
                        }
                        fileNameFilter.Add("Library/Notes/notes.sqlite");
                        fileNameFilter.Add("Library/Notes/notes.db");
                        // from iOS 9 the notes are in NoteStore.sqlite
                        downloadFileFilter["AppDomainGroup-group.com.apple.notes"] = new List<string> { "NoteStore.sqlite" };
                        break;
                    case ScanDataType.SafariBookmark:
                        if (downloadFileFilter.ContainsKey("HomeDomain"))
                        {
                            fileNameFilter = downloadFileFilter["HomeDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["HomeDomain"] = fileNameFilter;
                        }
                        fileNameFilter.Add("Library/Safari/Bookmarks.db");
                        break;
                    case ScanDataType.SafariHistory:
                        // iOS 8 and later keep Safari history as History.db and iOS 7 as
                        // History.plist, both in the Safari app domain; any other version uses
                        // History.plist in HomeDomain. The major version of IOSVersion decides.
                        string currentiosversoin = iCloudBackupItem.IOSVersion;
                        int currentiosmajor;
                        // Only the part before the first dot is parsed: "9.3.2" gives 9 and "10.1"
                        // gives 10, both at least 8, so History.db is chosen. "7.1.2" gives 7,
                        // fails this test and matches the StartsWith check below, while an
                        // unparseable value not starting with 7 falls through to HomeDomain.
                        if (int.TryParse(currentiosversoin.Split('.')[0], out currentiosmajor) && currentiosmajor >= 8)
                        {
                            if (downloadFileFilter.ContainsKey("AppDomain-com.apple.mobilesafari"))
                            {
                                fileNameFilter = downloadFileFilter["AppDomain-com.apple.mobilesafari"] as List<string>;
                            }
                            else
                            {
                                fileNameFilter = new List<string>();
                                downloadFileFilter["AppDomain-com.apple.mobilesafari"] = fileNameFilter;
                            }
                            fileNameFilter.Add("Library/Safari/History.db");

                        }
                        else if (currentiosversoin.StartsWith("7"))
                        {
                            if (downloadFileFilter.ContainsKey("AppDomain-com.apple.mobilesafari"))
                            {
                                fileNameFilter = downloadFileFilter["AppDomain-com.apple.mobilesafari"] as List<string>;
                            }
                            else
                            {
                                fileNameFilter = new List<string>();
                                downloadFileFilter["AppDomain-com.apple.mobilesafari"] = fileNameFilter;
                            }
                            fileNameFilter.Add("Library/Safari/History.plist");
                        }
                        else
                        {
                            if (downloadFileFilter.ContainsKey("HomeDomain"))
                            {
                                fileNameFilter = downloadFileFilter["HomeDomain"] as List<string>;
                            }
                            else
                            {
                                fileNameFilter = new List<string>();
                                downloadFileFilter["HomeDomain"] = fileNameFilter;
                            }
                            fileNameFilter.Add("Library/Safari/History.plist");
                        }

                        break;
                    case ScanDataType.CameraRoll:
                        // CameraRoll only makes sure the domain key exists, with whatever list it
                        // already holds. No path is added here, so what an empty list means is
                        // left to the code that reads the filter.
                        if (downloadFileFilter.ContainsKey("CameraRollDomain"))
                        {
                            fileNameFilter = downloadFileFilter["CameraRollDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["CameraRollDomain"] = fileNameFilter;
                        }
                        break;
                    case ScanDataType.PhotoStream:
                        // This lookup only ensures the CameraRollDomain key; fileNameFilter is
                        // then pointed at the MediaDomain list, which receives the
                        // PhotoStreamsData path.
                        if (downloadFileFilter.ContainsKey("CameraRollDomain"))
                        {
                            fileNameFilter = downloadFileFilter["CameraRollDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["CameraRollDomain"] = fileNameFilter;
                        }
                        if (downloadFileFilter.ContainsKey("MediaDomain"))
                        {
                            fileNameFilter = downloadFileFilter["MediaDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["MediaDomain"] = fileNameFilter;
                        }
                        fileNameFilter.Add("Media/PhotoStreamsData");
                        break;
                    case ScanDataType.AppDocument:
                    case ScanDataType.AppPhoto:
                    case ScanDataType.AppAudio:
                    case ScanDataType.AppVideo:
                        // The four app categories share one AppDomain entry and add no paths, the
                        // same way CameraRoll does above.
                        if (downloadFileFilter.ContainsKey("AppDomain"))
                        {
                            fileNameFilter = downloadFileFilter["AppDomain"] as List<string>;
                        }
                        else
                        {
                            fileNameFilter = new List<string>();
                            downloadFileFilter["AppDomain"] = fileNameFilter;
                        }
                        break;
                }
            }
            return downloadFileFilter;
        }
        /// <summary>
        /// get file from every backup file
        /// </summary>
        private void GetBackUpFileInfo(string BackUpFolder, string key, string path, ManifestDataModel ManifestDataItem)
        {
            // Looks for a local copy named after the entry's key inside BackUpFolder and fills the
            // model from it; when the copy is found, its on-disk details replace the ones from the
            // listing.
            string backupfilename = Path.Combine(BackUpFolder, key);
            if (File.Exists(backupfilename))
            {
                ManifestDataItem.FileBackUpPath = backupfilename;
                // The last '/' segment of the backup path becomes FileName, so
                // "Library/SMS/sms.db" gives "sms.db". This overwrites the value set from
                // Path.GetFileName but leaves DisplayFileName as it was.
                string[] data = path.Split('/');
                if (data != null && data.Length > 0)
                {
                    ManifestDataItem.FileName = data[data.Length - 1];
                }
                try
                {
                    FileInfo info = new FileInfo(backupfilename);
                    // If reading the file's length or creation time throws, the empty catch keeps
                    // the earlier size and time, and IsFileExist is still set to true.
                    ManifestDataItem.FileSize = info.Length;
                    ManifestDataItem.EditTime = info.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch (Exception ex)
                {
                }
                ManifestDataItem.IsFileExist = true;
            }
            else
            {
                try
                {
                    // With no local copy, EditTime falls back to the backup folder's own creation
                    // time, so every missing entry in one read shows the same time.
                    FileInfo info = new FileInfo(BackUpFolder);
                    ManifestDataItem.EditTime = info.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch
                {
                }
                ManifestDataItem.IsFileExist = false;
            }
        }
    }
}

/*
 * Reads photo and video records from an iOS photo library database, taken from a device backup, an
 * iCloud download or a DFU extraction, and turns each record into a PhotoModel in PhotoItemList.
 * The constructor loads the shared manifest file list. InitNormalDataBase or InitDFUDataBase then
 * sets dbPath, and QueryDataBaseData opens that database, runs QueryData and closes it again.
 * QueryData picks an asset query by iOS version or by column presence and hands the rows to
 * FetchPhotoData. FetchPhotoData resolves each photo's full file and thumbnail file through
 * GetPhotoOfBackupFile, using manifest entries or an iCloud cache that is read once from
 * iCloudData.db. When there is no manifest data, GetImageList and GetVideoList build items from
 * media files listed by DamageBackupManager instead, and every item goes through
 * AnalysisProgressEvent before it is added.
 */
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using ToolsBag.BackupTools;
using ToolsBag.SysLog;
using ToolsBag.Tool;
using ToolsBag.MediaInfo;
using System.Data;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Photo information 
    /// </summary>
    public class PhotoDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Drives three choices: the asset table name (major 14 or above uses ZASSET), the backup
        /// key name (major above 4), and the query shape (major 7 or below leaves out
        /// ZTRASHEDSTATE). It stays null with the path-only constructor, and QueryData then probes
        /// the column instead.
        /// </summary>
        private Version version;
        /// <summary>
        /// Taken from the ManifestManager singleton at construction. It is null with the path-only
        /// constructor, which sends QueryDataBaseData down the damaged-backup file scan unless
        /// IsiCloud9Backup is set.
        /// </summary>
        List<ManifestDataModel> _manifestDatas;
       /// <summary>
       /// Whether the asset table has the trashed state column
       /// </summary>
        bool isVersionAbove7;

        /// <summary>
        /// Backup file name of the photo database
        /// </summary>
        public string dbKeyName;

        /// <summary>
        /// The mark is backup or dfu
        /// </summary>
        private bool _isDFU;

        /// <summary>
        /// Whether the data comes from an iOS 9 iCloud backup
        /// </summary>
        public bool IsiCloud9Backup;

        /// <summary>
        /// Read backup from iCloud
        /// </summary>
        public bool FromiCloudBackup;

        /// <summary>
        /// Database path
        /// </summary>
        public string dbPath = "";

        /// <summary>
        /// Concatenated straight into the SQL built in QueryData, so it must name a real table. The
        /// constructor switches it to ZASSET for major version 14 and above.
        /// </summary>
        public string ZAssetTable = "zgenericasset";

        /// <summary>
        /// Root used for iCloud 9 CameraRollDomain lookups and for loading DamageBackupManager.
        /// CheckIOSVersion opens this path itself as a database.
        /// </summary>
        string _backupPath = "";

        /// <summary>
        /// List of Photo
        /// </summary>
        public List<PhotoModel> PhotoItemList { get; set; }

        /// <summary>
        /// Null until the first non-iOS 9 iCloud lookup. It is then created and filled once by
        /// ReadiCloudDataBase, and it is never reloaded, even when it ends up empty.
        /// </summary>
        List<iCloudCacheModel> iCloudCacheList;

        /// <summary>
        /// Running counter shared by GetImageList and GetVideoList. It goes up for every item
        /// added, titled or not, so untitled names follow the combined order: after three images,
        /// the first untitled video is named 4.MOV.
        /// </summary>
        int photoIndex = 1;

        #region Constructor

        /// <summary>
        /// Loads the manifest only when the singleton's list is still empty, so later instances
        /// reuse the first load instead of reading the backup again.
        /// </summary>
        public PhotoDataDAL(Version iOSVersion, string backupPath, bool isDFU)
        {
            version = iOSVersion;
            _isDFU = isDFU;
            ManifestManager manifest = ManifestManager.CreateInstence();

            if (manifest.MbFileModelList == null || manifest.MbFileModelList.Count== 0)
            {
                string databasePath = Path.Combine(backupPath, "Manifest.db");
                if (File.Exists(databasePath))
                {
                    // A Manifest.db in the folder means the newer manifest format. Its entries are
                    // placed into MbFileList before ReadManifestDataBase runs.
                    manifest.MbFileList = ReadManifestDB(backupPath);
                }

                // BackUpFolder is set only on this loading path. ReadiCloudDataBase later uses it
                // to find iCloudData.db, so on a reused singleton it still points at the folder of
                // the first load.
                manifest.BackUpFolder = backupPath;
                manifest.ReadManifestDataBase();
            }

            // SQLite table names are case-insensitive, so only the name change matters here, not
            // the upper case.
            if (version.Major >= 14)
            {
                ZAssetTable = "ZASSET";
            }
            
            _backupPath = backupPath;
            // Read after any load above; it can still be null or empty when nothing could be
            // loaded.
            _manifestDatas = manifest.MbFileModelList;
        }

        /// <summary>
        /// Leaves version, the manifest list and dbPath unset. Because CheckIOSVersion opens
        /// _backupPath as a database, this constructor's argument has to be a database file for
        /// that call.
        /// </summary>
        public PhotoDataDAL(String backupPath)
        {
            _backupPath = backupPath;
        }

        #endregion

        #region Public method 
        /// <summary>
        /// Recreates PhotoItemList on every call, so results from an earlier run are dropped. The
        /// route is chosen in order: iCloud 9, then manifest data, then the raw file scan.
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query Photo Datas----------");
            PhotoItemList = new List<PhotoModel>();
            // Checked first, so an iOS 9 iCloud backup reads dbPath even when no manifest entries
            // exist.
            if (IsiCloud9Backup)
            {
                if (OpenDBCon(dbPath, true))
                {
                    QueryData();
                    CloseDBCon(true);
                }
                else
                {
                    LogMessager.WriteInfo(string.Format("Query Photo dbPath Datas Failed."));
                    return false;
                }
            }
            else if (_manifestDatas != null && _manifestDatas.Count > 0)
            {
                // Returns true after closing even if QueryData found neither known table; only a
                // failed open returns false.
                if (OpenDBCon(dbPath, true))
                {
                    QueryData();
                    CloseDBCon(true);
                }
                else
                {
                    LogMessager.WriteInfo(string.Format("Query Photo dbPath Datas Failed."));
                    return false;
                }
            }
            else
            {
                // Images come before videos so that photoIndex numbering carries on from one list
                // to the other. This route returns true however many files were found.
                GetImageList();
                GetVideoList();
            }

            return true;
        }

        /// <summary>
        /// Initialize the database
        /// </summary>
        /// <returns></returns>
        public bool InitNormalDataBase(string backupPath)
        {
            #region //Backup process

            // isOverTenVersion is set only when a version is known. The version.Major read below
            // has no such guard.
            if (this.version != null)
            {
                if (version.Major >= 10)
                {
                    isOverTenVersion = true;
                }
                else
                {
                    isOverTenVersion = false;
                }
            }

            bool result = false;
            // Any major version above 4 takes the first key name, so 5.0 and 14.2 both use it; 4.x
            // and below use the second. The name is passed to BackupChangeDataBase to locate the
            // photo database.
            if (version.Major > 4)
                dbKeyName = "12b144c0bd44f2b3dffd9186d3f9c05b917cee25";
            else
                dbKeyName = "bedec6d42efe57123676bfa31e98ab68b713195f";

            // A null or empty path from BackupChangeDataBase means the database could not be
            // found, and the method returns false.
            dbPath = BackupChangeDataBase(DBTypeEnum.Photo, backupPath, dbKeyName);
            if (!string.IsNullOrEmpty(dbPath))
            {
                result = true;
            }
            if (!result)
            {
                return false;
            }
            return result;
            #endregion
        }

        /// <summary>
        /// Initialize the database
        /// </summary>
        /// <param name="dictPath">Database paths</param>
        /// <returns></returns>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            // On a null dictionary or a missing Photo entry the method returns false and leaves
            // dbPath unchanged.
            if (dictPath == null)
                return false;
            if (dictPath.ContainsKey(DBTypeEnum.Photo))
                dbPath = dictPath[DBTypeEnum.Photo];
            else
                return false;

            return true;
        }

        /// <summary>
        /// query the information of the database
        /// </summary>
        public bool QueryData()
        {
            bool result = false;
            #region Query process

            // The modern schema needs both the asset table and zadditionalassetattributes;
            // otherwise the method falls back to the legacy Photo table.
            if (CheckTableExist(ZAssetTable) && CheckTableExist("zadditionalassetattributes"))
            {
                StringBuilder sb = new StringBuilder();
                // isVersionAbove7 must match the selected columns, because FetchPhotoData reads
                // ZTRASHEDSTATE only when it is set. Reading a column the query did not select
                // throws, and the row-level catch would then drop every row. ZTRASHEDSTATE sits
                // after zmodificationdate, so ordinals 5 and 6 point to the same two date columns
                // in both query shapes.
                if (version != null)
                {
                    if (version.Major <= 7)
                    {
                        isVersionAbove7 = false;
                        sb.Append("select * from (");
                        sb.Append("select g.z_pk,g.zheight,g.zwidth,g.zkind,g.zsavedassettype,g.zdatecreated,g.zmodificationdate,g.zdirectory,g.zfilename,g.ZUUID,a.zoriginalfilesize ");
                        sb.Append("from "+ ZAssetTable + " as g ");
                        sb.Append("left join zadditionalassetattributes as a ");
                        // The left join keeps assets that have no attribute row, with
                        // zoriginalfilesize NULL. The outer select then keeps only saved asset
                        // types 2, 3 and 256.
                        sb.Append("on g.z_pk=a.zasset) ");
                        sb.Append("where zsavedassettype in (2,3,256)");
                    }
                    else
                    {
                        isVersionAbove7 = true;
                        sb.Append("select * from (");
                        sb.Append("select g.z_pk,g.zheight,g.zwidth,g.zkind,g.zsavedassettype,g.zdatecreated,g.zmodificationdate,g.ZTRASHEDSTATE,g.zdirectory,g.zfilename,g.ZUUID,a.zoriginalfilesize ");
                        sb.Append("from "+ ZAssetTable + " as g ");
                        sb.Append("left join zadditionalassetattributes as a ");
                        sb.Append("on g.z_pk=a.zasset) ");
                        sb.Append("where zsavedassettype in (2,3,256)");
                    }
                }
                else if (CheckClomnExist(ZAssetTable, "ZTRASHEDSTATE"))
                {
                    isVersionAbove7 = true;
                    sb.Append("select * from (");
                    sb.Append("select g.z_pk,g.zheight,g.zwidth,g.zkind,g.zsavedassettype,g.zdatecreated,g.zmodificationdate,g.ZTRASHEDSTATE,g.zdirectory,g.zfilename,g.ZUUID,a.zoriginalfilesize ");
                    sb.Append("from "+ ZAssetTable + " as g ");
                    sb.Append("left join zadditionalassetattributes as a ");
                    sb.Append("on g.z_pk=a.zasset) ");
                    sb.Append("where zsavedassettype in (2,3,256)");
                }
                else
                {
                    isVersionAbove7 = false;
                    sb.Append("select * from (");
                    sb.Append("select g.z_pk,g.zheight,g.zwidth,g.zkind,g.zsavedassettype,g.zdatecreated,g.zmodificationdate,g.zdirectory,g.zfilename,g.ZUUID,a.zoriginalfilesize ");
                    sb.Append("from "+ ZAssetTable + " as g ");
                    sb.Append("left join zadditionalassetattributes as a ");
                    sb.Append("on g.z_pk=a.zasset) ");
                    sb.Append("where zsavedassettype in (2,3,256)");
                }

                FetchPhotoData(sb.ToString());
            }
            else if (CheckTableExist("Photo"))
            {
                // Legacy rows are read by ordinal for primaryKey (0), width (2) and height (3). A
                // slash is added only after a non-null directory, so directory d and filename
                // f.jpg give d/f.jpg, and a NULL directory gives just f.jpg.
                string queryString = "select primaryKey,title,width,height,directory,filename,captureTime from Photo";
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(queryString, dbConnection))
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CheckSuspendThread();
                            // When IsSkip is set the loop stops; rows already added stay in
                            // PhotoItemList.
                            if (IsSkip) { break; }

                            PhotoModel item = new PhotoModel();
                            item.Zpk = reader.GetInt32(0);
                            item.Name = reader["title"] == DBNull.Value ? "" : reader["title"].ToString();
                            item.Width = reader.GetInt32(2);
                            item.Height = reader.GetInt32(3);

                            string directory = reader["directory"] == DBNull.Value ? "" : reader["directory"].ToString() + "/";
                            string name = reader["filename"] == DBNull.Value ? "" : reader["filename"].ToString();
                            item.Path = directory + name;

                            item.CreatTime = Convert.ToDouble(reader["captureTime"]);
                            item.CreateDateTime = Tools.ConvertHightToTime(item.CreatTime);
                            // Every legacy row is typed CameroRoll. No trash or video flags are
                            // read from this table.
                            item.Type = PhotoType.CameroRoll;

                            // The full-file lookup runs first. The thumbnail call depends on
                            // ThumbnailImageDirectory, which this loop never sets.
                            GetPhotoOfBackupFile(item, false);
                            GetPhotoOfBackupFile(item, true);

                            if (this.AnalysisProgressEvent != null)
                            {
                                this.AnalysisProgressEvent(item);
                            }
                            PhotoItemList.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception here ends the whole legacy read, but the items added before it
                    // are kept.
                    LogMessager.WriteInfo(string.Format("Query Photo database failed.Message{0},Stack{1}", ex.Message, ex.StackTrace));
                }
            }

            #endregion
            LogMessager.WriteInfo("Get Photo data count:" + PhotoItemList.Count.ToString());
            LogMessager.WriteInfo("---------Query Photo Datas end----------");
            return result;
        }

        /// <summary>
        /// The argument is the finished SQL text. Each row is wrapped in its own try, so a bad row
        /// is logged and skipped and the rest are still read.
        /// </summary>
        void FetchPhotoData(string sb)
        {
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(sb.ToString(), dbConnection))
                using (SQLiteDataReader sqliteDataReader = command.ExecuteReader())
                {
                    if (sqliteDataReader.HasRows)
                    {
                        while (sqliteDataReader.Read())
                        {
                            try
                            {
                                CheckSuspendThread();
                                if (IsSkip) { break; }

                                // The reader gives DBNull rather than null for NULL columns, and
                                // DBNull converts to an empty string. A NULL directory therefore
                                // yields a path like //f.jpg.
                                string directory = sqliteDataReader["zdirectory"] != null ? sqliteDataReader["zdirectory"].ToString() : "";
                                string name = sqliteDataReader["zfilename"] != null ? sqliteDataReader["zfilename"].ToString() : "";

                                // The leading slash lets the path be matched as a substring of
                                // manifest paths. Directory d/e and name f.jpg give /d/e/f.jpg.
                                string fileRelativePath = "/" + directory + "/" + name;
                                if (string.IsNullOrEmpty(fileRelativePath))
                                {
                                    continue;
                                }
                                // For DFU data the device media root is put in front, giving
                                // /mnt2/mobile/Media/d/e/f.jpg. This is also the path stored as
                                // BackupPath further down.
                                if (_isDFU)
                                {
                                    fileRelativePath = "/mnt2/mobile/Media" + fileRelativePath;
                                }

                                PhotoModel item = new PhotoModel();
                                item.Name = name;
                                item.Path = fileRelativePath;
                                // Convert.ToInt32 on a DBNull value throws, so a NULL in any of
                                // these three columns sends the row to the row-level catch and it
                                // is not added.
                                item.Zpk = sqliteDataReader["z_pk"] != null ? Convert.ToInt32(sqliteDataReader["z_pk"]) : -1;
                                item.Height = sqliteDataReader["zheight"] != null ? Convert.ToInt32(sqliteDataReader["zheight"]) : 0;
                                item.Width = sqliteDataReader["zwidth"] != null ? Convert.ToInt32(sqliteDataReader["zwidth"]) : 0;

                                // Dates are read by ordinal; 5 and 6 are zdatecreated and
                                // zmodificationdate in both query variants. A NULL date becomes 0.
                                item.CreatTime = sqliteDataReader.IsDBNull(5) ? 0 : sqliteDataReader.GetDouble(5);
                                item.CreateDateTime = Tools.ConvertHightToTime(item.CreatTime);
                                item.ModifyTime = sqliteDataReader.IsDBNull(6) ? 0 : sqliteDataReader.GetDouble(6);

                                // The empty-string test also catches DBNull, which is what an
                                // asset without a joined attribute row returns. FileSize then
                                // keeps its default.
                                if (sqliteDataReader["zoriginalfilesize"] != null && !string.IsNullOrEmpty(sqliteDataReader["zoriginalfilesize"].ToString()))
                                {
                                    item.FileSize = Convert.ToInt64(sqliteDataReader["zoriginalfilesize"]);
                                }

                                // Built from the final Path, so /d/e/f.jpg becomes
                                // /PhotoData/Thumbnails/V2/d/e/f.jpg. GetPhotoOfBackupFile matches
                                // this string as a substring for the thumbnail.
                                item.ThumbnailImageDirectory = "/PhotoData/Thumbnails/V2" + item.Path;

                                // A blob UUID becomes upper-case hex, two characters per byte, so
                                // bytes 0A FF give 0AFF. A text UUID only has its hyphens removed
                                // and keeps its stored case.
                                if(sqliteDataReader["ZUUID"] is Byte[])
                                {
                                    Byte[] byte16UUID = sqliteDataReader["ZUUID"] as Byte[];
                                    if (byte16UUID != null && byte16UUID.Length > 0)
                                    {
                                        StringBuilder logStr = new StringBuilder();
                                        foreach (Byte nowByte in byte16UUID)
                                        {
                                            logStr.Append(nowByte.ToString("X2"));
                                        }
                                        item.PhotoUUID = logStr.ToString();
                                    }
                                }
                                else
                                {
                                    item.PhotoUUID = sqliteDataReader["ZUUID"].ToString().Replace("-", "");
                                }

                                // Saved types 2, 3 and 256 map to PhotoStream, CameroRoll and
                                // PhotoLibrary. Any other value, or a missing one, becomes Other.
                                if (sqliteDataReader["zsavedassettype"] != null && !string.IsNullOrEmpty(sqliteDataReader["zsavedassettype"].ToString()))
                                {
                                    int type = Convert.ToInt32(sqliteDataReader["zsavedassettype"]);
                                    if (type == 2)
                                    {
                                        item.Type = PhotoType.PhotoStream;
                                    }
                                    else if (type == 3)
                                    {
                                        item.Type = PhotoType.CameroRoll;
                                    }
                                    else if (type == 256)
                                    {
                                        item.Type = PhotoType.PhotoLibrary;
                                    }
                                    else
                                    {
                                        item.Type = PhotoType.Other;
                                    }

                                    // Trash state is only read when the query selected it. Type
                                    // 256 is never marked deleted, and a trashed value of 1 sets
                                    // both delete flags.
                                    if (isVersionAbove7)
                                    {
                                        if (type != 256 && sqliteDataReader["ZTRASHEDSTATE"] != null && Convert.ToInt32(sqliteDataReader["ZTRASHEDSTATE"]) == 1)
                                        {
                                            item.IsDeleteData = true;
                                            item.IsDeletedPhoto = true;
                                        }
                                    }
                                }
                                else
                                {
                                    item.Type = PhotoType.Other;
                                }
                                // A zkind of 1 marks a video; every other value is treated as a
                                // still image.
                                if (sqliteDataReader["zkind"] != null && Convert.ToInt32(sqliteDataReader["zkind"]) == 1)
                                {
                                    item.IsVideo = true;
                                }
                                else
                                {
                                    item.IsVideo = false;
                                }

                                // DFU items get the device path directly and skip the backup
                                // lookup. For other sources the full-file and thumbnail lookups
                                // each have their own try, so one failing does not stop the other
                                // or lose the row.
                                if (_isDFU)
                                {
                                    item.BackupPath = fileRelativePath;
                                }
                                else
                                {
                                    try
                                    {
                                        GetPhotoOfBackupFile(item, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogMessager.WriteInfo(string.Format("false result:Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                                    }
                                    try
                                    {
                                        GetPhotoOfBackupFile(item, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogMessager.WriteInfo(string.Format("true result:Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                                    }
                                }

                                // Handlers see the item before it is added to PhotoItemList, and
                                // they run on the thread that is doing the query.
                                if (this.AnalysisProgressEvent != null)
                                {
                                    this.AnalysisProgressEvent(item);
                                }
                                PhotoItemList.Add(item);
                            }
                            catch (Exception ex)
                            {
                                LogMessager.Write("FetchPhotoData Exception:" + ex.Message, LogMessager.LogMessageType.Error);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Query FetchPhotoData method failed.Message{0},Stack{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Obtain the photo path from the backup file
        /// </summary>
        /// <param name="model"></param>
        void GetPhotoOfBackupFile(PhotoModel model, bool IsThumbnail)
        {
            string fileRelativePath = "";
            string filePath = "";
            if (IsThumbnail)
            {
                fileRelativePath = model.ThumbnailImageDirectory;
            }
            else
            {
                fileRelativePath = model.Path;
            }

            if (string.IsNullOrEmpty(fileRelativePath))
            {
                return;
            }

            if (!IsThumbnail)
            {
                /////Read from iCloud backup
                if (FromiCloudBackup)
                {
                    if (IsiCloud9Backup)
                    {
                        // The iOS 9 iCloud layout stores media under the backup root. /d/f.jpg
                        // resolves to <backup>\CameraRollDomain\Media\d\f.jpg, and a path without
                        // a leading slash gets one first.
                        string savePath = Path.Combine(_backupPath, "CameraRollDomain\\Media");
                        string picSaveRelativePath = "";
                        if (!string.IsNullOrEmpty(fileRelativePath))
                        {
                            if (!fileRelativePath.StartsWith("/"))
                            {
                                fileRelativePath = "/" + fileRelativePath;
                            }
                            picSaveRelativePath = fileRelativePath.Replace("/", "\\");
                        }
                        if (!string.IsNullOrEmpty(picSaveRelativePath))
                        {
                            string picSavePath = savePath + picSaveRelativePath;
                            if (File.Exists(picSavePath))
                            {
                                model.BackupPath = picSavePath;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // The list is assigned before it is filled, so a read that fails partway
                        // is never retried. The exception travels up to the caller's try.
                        if (iCloudCacheList == null)
                        {
                            iCloudCacheList = new List<iCloudCacheModel>();
                            ReadiCloudDataBase();
                        }
                        if (iCloudCacheList != null && iCloudCacheList.Count > 0)
                        {
                            // Matching is by substring, with thumbnail entries excluded so that a
                            // full photo never resolves to its thumbnail. The first entry in cache
                            // order wins.
                            var findData = iCloudCacheList.Where(c => c.RelativePath.Contains(fileRelativePath) && !c.RelativePath.Contains("PhotoData/Thumbnails/V2"));
                            if (findData != null && findData.Count() > 0)
                            {
                                iCloudCacheModel iCloudCache = findData.First();
                                if (File.Exists(iCloudCache.SavePath))
                                {
                                    filePath = iCloudCache.SavePath;
                                    model.BackupPath = filePath;
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (model.Type == PhotoType.PhotoLibrary)
                    {
                        // Library assets start with the device path as BackupPath; a manifest
                        // match found below overwrites it.
                        model.BackupPath = fileRelativePath;
                    }
                    if (_manifestDatas != null)
                    {
                        // Excludes thumbnail and Mutations copies and keeps only entries flagged
                        // as present. The file is then also checked on disk before it is used.
                        var findData = _manifestDatas.Where(c => c.FilePath.Contains(fileRelativePath) && !c.FilePath.Contains("PhotoData/Thumbnails/V2") && !c.FilePath.Contains("/PhotoData/Mutations") && c.IsFileExist);
                        if (findData != null && findData.Count() > 0)
                        {
                            ManifestDataModel ManifestData = findData.First();
                            if (File.Exists(ManifestData.FileBackUpPath))
                            {
                                filePath = ManifestData.FileBackUpPath;
                                model.BackupPath = filePath;
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                /////Read from iCloud backup
                if (FromiCloudBackup)
                {
                    if (IsiCloud9Backup)
                    {
                        // Same layout as the full-file branch, so a thumbnail resolves to
                        // <backup>\CameraRollDomain\Media\PhotoData\Thumbnails\V2\d\f.jpg.
                        string savePath = Path.Combine(_backupPath, "CameraRollDomain\\Media");
                        string picSaveRelativePath = "";
                        if (!string.IsNullOrEmpty(fileRelativePath))
                        {
                            if (!fileRelativePath.StartsWith("/"))
                            {
                                fileRelativePath = "/" + fileRelativePath;
                            }
                            picSaveRelativePath = fileRelativePath.Replace("/", "\\");
                        }
                        if (!string.IsNullOrEmpty(picSaveRelativePath))
                        {
                            string picSavePath = savePath + picSaveRelativePath;
                            if (File.Exists(picSavePath))
                            {
                                model.BackupThumbnailPath = picSavePath;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // This thumbnail branch looks up the thumbnail entry and writes
                        // BackupThumbnailPath.
                        if (iCloudCacheList == null)
                        {
                            iCloudCacheList = new List<iCloudCacheModel>();
                            ReadiCloudDataBase();
                        }
                        if (iCloudCacheList != null && iCloudCacheList.Count > 0)
                        {
                            // No exclusion is needed here, because the key already contains the
                            // thumbnail directory.
                            var findData = iCloudCacheList.Where(c => c.RelativePath.Contains(fileRelativePath));
                            if (findData != null && findData.Count() > 0)
                            {
                                iCloudCacheModel iCloudCache = findData.First();
                                if (File.Exists(iCloudCache.SavePath))
                                {
                                    filePath = iCloudCache.SavePath;
                                    model.BackupThumbnailPath = filePath;
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (_manifestDatas != null)
                    {
                        // Only the IsFileExist flag and a disk check filter the match. This is the
                        // last step, so no return is needed after the assignment.
                        var findData = _manifestDatas.Where(c => c.FilePath.Contains(fileRelativePath) && c.IsFileExist);
                        if (findData != null && findData.Count() > 0)
                        {
                            ManifestDataModel ManifestData = findData.First();
                            if (File.Exists(ManifestData.FileBackUpPath))
                            {
                                filePath = ManifestData.FileBackUpPath;
                                model.BackupThumbnailPath = filePath;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds image items from the damaged-backup manager's photo file list. The manager
        /// singleton loads the backup only once across calls. Each file is opened with the media
        /// tool to read its title and size.
        /// </summary>
        private void GetImageList()
        {
            try
            {
                LogMessager.WriteInfo("start GetImageList data");
                LogMessager.WriteInfo("start datetime:" + DateTime.Now.ToString("yyyymmhhssmmss"));
                DamageBackupManager dbManager = DamageBackupManager.getInstance();
                if (!dbManager.isLoadData)
                {
                    dbManager.GetBackupData(_backupPath);
                }
                if (dbManager.PhotoFiles != null && dbManager.PhotoFiles.Count > 0)
                {
                    MediaDllTool medaiDll = MediaDllTool.CreateInstence();
                    foreach (string relativePath in dbManager.PhotoFiles)
                    {
                        try
                        {
                            PhotoModel item = new PhotoModel();
                            item.BackupPath = relativePath;
                            medaiDll.OpenMediaFile(relativePath);
                            string title = medaiDll.GetImageProperty(StreamKind.General, "Title");
                            // With no title, the name comes from the running counter and the
                            // creation time from the file system; titled items leave
                            // CreateDateTime unset. For example, an untitled first file is named
                            // 1.JPG, and a titled second one called x is named x.JPG.
                            if (string.IsNullOrEmpty(title))
                            {
                                item.Name = photoIndex.ToString() + ".JPG";
                                FileInfo fileInfo = new FileInfo(relativePath);
                                item.CreateDateTime = fileInfo.CreationTime;
                            }
                            else
                            {
                                item.Name = title + ".JPG";
                            }
                            string width = medaiDll.GetImageProperty(StreamKind.Image, "Width");
                            string height = medaiDll.GetImageProperty(StreamKind.Image, "Height");
                            if (!string.IsNullOrEmpty(width))
                            {
                                item.Width = Convert.ToInt32(width);
                            }
                            else
                            {
                                // 140 is used whenever the media tool reports no width; the same
                                // applies to height below.
                                item.Width = 140;
                            }
                            if (!string.IsNullOrEmpty(height))
                            {
                                item.Height = Convert.ToInt32(height);
                            }
                            else
                            {
                                item.Height = 140;
                            }


                            // Every scanned image is typed CameroRoll.
                            item.Type = PhotoType.CameroRoll;

                            if (this.AnalysisProgressEvent != null)
                            {
                                this.AnalysisProgressEvent(item);
                            }
                            PhotoItemList.Add(item);
                            // The counter goes up only after a successful add. A file that throws
                            // is skipped silently and does not use up a number.
                            photoIndex++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                LogMessager.WriteInfo("end datetime:" + DateTime.Now.ToString("yyyymmhhssmmss"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mirrors GetImageList for the manager's video file list, naming items with .MOV and
        /// sharing the same counter. Type is not assigned here; only IsVideo is set.
        /// </summary>
        private void GetVideoList()
        {
            try
            {
                LogMessager.WriteInfo("start GetVideoList data");
                LogMessager.WriteInfo("start datetime:" + DateTime.Now.ToString("yyyymmhhssmmss"));
                DamageBackupManager dbManager = DamageBackupManager.getInstance();
                if (!dbManager.isLoadData)
                {
                    dbManager.GetBackupData(_backupPath);
                }
                if (dbManager.PhotoVideoFiles != null && dbManager.PhotoVideoFiles.Count > 0)
                {
                    MediaDllTool medaiDll = MediaDllTool.CreateInstence();
                    foreach (string relativePath in dbManager.PhotoVideoFiles)
                    {
                        try
                        {
                            PhotoModel item = new PhotoModel();
                            item.BackupPath = relativePath;
                            medaiDll.OpenMediaFile(relativePath);
                            string type = medaiDll.GetImageProperty(StreamKind.General, "Format");
                            string title = medaiDll.GetImageProperty(StreamKind.General, "Title");
                            if (string.IsNullOrEmpty(title))
                            {
                                item.Name = photoIndex.ToString() + ".MOV";
                                FileInfo fileInfo = new FileInfo(relativePath);
                                item.CreateDateTime = fileInfo.CreationTime;
                            }
                            else
                            {
                                item.Name = title + ".MOV";
                            }
                            string width = medaiDll.GetImageProperty(StreamKind.Image, "Width");
                            string height = medaiDll.GetImageProperty(StreamKind.Image, "Height");
                            if (!string.IsNullOrEmpty(width))
                            {
                                item.Width = Convert.ToInt32(width);
                            }
                            else
                            {
                                item.Width = 140;
                            }
                            if (!string.IsNullOrEmpty(height))
                            {
                                item.Height = Convert.ToInt32(height);
                            }
                            else
                            {
                                item.Height = 140;
                            }

                            // This flag is what separates these items from the scanned images,
                            // since both keep the same default handling for size and name.
                            item.IsVideo = true;

                            if (this.AnalysisProgressEvent != null)
                            {
                                this.AnalysisProgressEvent(item);
                            }
                            PhotoItemList.Add(item);
                            photoIndex++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }


                LogMessager.WriteInfo("end datetime:" + DateTime.Now.ToString("yyyymmhhssmmss"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Read iCloud backup information
        /// </summary>
        private void ReadiCloudDataBase()
        {
            // The folder comes from the ManifestManager singleton, not from _backupPath, so it
            // follows whatever folder the manifest was loaded from.
            string iCloudDataBasePath = Path.Combine(ManifestManager.CreateInstence().BackUpFolder, "iCloudData.db");
            using (SQLiteConnection myConnection = new SQLiteConnection("Data Source=" + iCloudDataBasePath + ";Version=3;"))
            {
                myConnection.Open();
                using (SQLiteCommand myCommand = new SQLiteCommand(myConnection))
                {
                    // Only rows whose relativePath contains Media/ are kept; that covers both
                    // media files and thumbnails.
                    myCommand.CommandText = "select * from download_file where relativePath like '%Media/%'";

                    SQLiteDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        iCloudCacheModel iCloudCache = new iCloudCacheModel();
                        iCloudCache.Domain = myReader["Domain"] != DBNull.Value ? myReader["Domain"].ToString() : "";
                        iCloudCache.FileName = myReader["FileName"] != DBNull.Value ? myReader["FileName"].ToString() : "";
                        // Each NULL column falls back to an empty string, or to 0 for FileSize.
                        iCloudCache.FileSize = myReader["FileSize"] != DBNull.Value ? Convert.ToInt32(myReader["FileSize"]) : 0;
                        iCloudCache.RelativePath = myReader["RelativePath"] != DBNull.Value ? myReader["RelativePath"].ToString() : "";
                        iCloudCache.SavePath = myReader["SavePath"] != DBNull.Value ? myReader["SavePath"].ToString() : "";
                        iCloudCacheList.Add(iCloudCache);
                    }
                }
                myConnection.Close();
            }
        }
        /// <summary>
        /// Check version
        /// </summary>
        /// <returns></returns>
        public Version CheckIOSVersion()
        {
            Version version = null;

            if (OpenDBCon(_backupPath, true))
            {
                if (CheckTableExist("Z_8ASSETS"))
                {
                    version = new Version(6, 0, 1);
                }
                else if (CheckTableExist("Z_6ASSETS"))
                {
                    version = new Version(5, 0, 1);
                }
                else if (CheckTableExist("Z_11ASSETS"))
                {
                    version = new Version(7, 1, 2);
                }
                else if (CheckTableExist("Z_17ASSETS"))
                {
                    version = new Version(8, 3, 0);
                }
                else if (CheckTableExist("Z_15ASSETS"))
                {
                    version = new Version(9, 2, 0);
                }
                else if (CheckTableExist("Z_18ASSETS"))
                {
                    version = new Version(10, 1, 0);
                }
                else if (CheckTableExist("Z_19ASSETS"))
                {
                    version = new Version(10, 2, 0);
                }
                else if (CheckTableExist("Z_20ASSETS"))
                {
                    version = new Version(10, 3, 0);
                }
                // Runs only on a successful open, which keeps each open paired with a close.
                CloseDBCon(true);
            }
            return version;
        }
        /// <summary>
        /// Returns true without reading anything; deleted assets are flagged during the normal
        /// query instead.
        /// </summary>
        public bool QueryDataBaseDelData()
        {
            return true;
        }
        #endregion
        #region analysis callback

        /// <summary>
        /// Callback type for AnalysisProgressEvent. It receives each finished PhotoModel from every
        /// query route.
        /// </summary>
        public delegate void AnalysisProgressHanlder(PhotoModel photoItem);

        public event AnalysisProgressHanlder AnalysisProgressEvent;

        #endregion

        /// <summary>
        /// This data source has no simplified compare data; calling this throws
        /// NotSupportedException.
        /// </summary>
        public override T QueryCompareSimplifyData<T>()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Care-table queries are not supported here; calling this throws NotSupportedException.
        /// </summary>
        public override bool QueryCareTableModel()
        {
            throw new NotSupportedException();
        }

        
    }
}

/*
 * Loads voice memo records from an iOS backup into VoiceMemoItemList as VoiceMemoModel items. The
 * constructor makes sure the shared ManifestManager has its file list loaded and keeps that list.
 * InitNormalDataBase or InitDFUDataBase then sets dbPath, and QueryDataBaseData reads from it.
 * When the iCloud 9 flag is set or manifest entries exist, rows from the recordings table are
 * matched against manifest paths to find each backed-up audio file. Otherwise audio files found by
 * DamageBackupManager are read directly with MediaDllTool for title and duration, and each
 * accepted item raises AnalysisProgressEvent before it is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsBag.SysLog;
using System.IO;
using SqliteDAO.Model;
using System.Data.SQLite;
using SqliteDAO.Interface;
using ToolsBag.Tool;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// 语音备忘录数据库
    /// </summary>
    public class VoiceMemoDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Raised once per memo, just before it is added to the list, so listeners can report
        /// progress.
        /// </summary>
        public delegate void AnalysisProgressHanlder(VoiceMemoModel photoItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;
        /// <summary>
        /// dbkey
        /// </summary>
        public string dbKeyName;
        /// <summary>
        /// Set by one of the two Init methods and empty until then; QueryVoiceMemoData opens
        /// whatever path this holds.
        /// </summary>
        public string dbPath = "";
        private string _backupPath = "";
        /// <summary>
        /// Created on the first query if null; later queries append to the existing list rather
        /// than replacing it.
        /// </summary>
        public List<VoiceMemoModel> VoiceMemoItemList { get; set; }
        /// <summary>
        /// When true, QueryDataBaseData reads the database even if no manifest entries are loaded.
        /// </summary>
        public bool IsiCloud9Backup = false;
        public bool FromiCloudBackup = false;
        private Version _version = null;
        private List<ToolsBag.BackupTools.ManifestDataModel> _manifestDatas;

        /// <summary>
        /// Numbers untitled memos in the fallback scan, starting at 1; it advances only for added
        /// items and keeps its value across calls.
        /// </summary>
        private int photoIndex = 1;


        /// <summary>
        /// 构造
        /// </summary>
        public VoiceMemoDataDAL(string backupPath, Version version)
        {
            _backupPath = backupPath;
            _version = version;
            // The manager comes from a factory and its file list is loaded only when empty, so a
            // later instance for the same backup reuses what is already there.
            ToolsBag.BackupTools.ManifestManager manifestManager = ToolsBag.BackupTools.ManifestManager.CreateInstence();
            if (manifestManager.MbFileModelList == null || manifestManager.MbFileModelList.Count == 0)
            {
                // When Manifest.db exists, its rows are read and handed to the manager before
                // ReadManifestDataBase runs.
                if (File.Exists(Path.Combine(backupPath, "Manifest.db")))
                {
                    manifestManager.MbFileList = ReadManifestDB(backupPath);
                }
                manifestManager.BackUpFolder = backupPath;
                manifestManager.ReadManifestDataBase();
            }
            // Used to match recording file names to backup files in QueryVoiceMemoData; it may be
            // empty for backups without manifest data.
            _manifestDatas = manifestManager.MbFileModelList;
            
        }

        /// <summary>
        /// 初始化语音备忘录数据库
        /// </summary>
        public bool InitNormalDataBase(string backupPath)
        {
            // isOverTenVersion is left unchanged when no version was given.
            if (_version != null)
            {
                if (_version.Major >= 10)
                    this.isOverTenVersion = true;
                else
                    this.isOverTenVersion = false;
            }
            bool isInitForSuccess = false;
            // Version 12 and later use one key string, while earlier or unknown versions use the
            // other; BackupChangeDataBase uses the key to locate the voice memo database in the
            // backup.
            if (_version != null)
            {
                if (_version.Major >= 12)
                    this.dbKeyName = "d772584b01fa324f5e88f2775869130f56a46e02";
                else
                    this.dbKeyName = "303e04f2a5b473c5ca2127d65365db4c3e055c05";
            }
            else
                this.dbKeyName = "303e04f2a5b473c5ca2127d65365db4c3e055c05";

            // A null or empty result means the database was not located, and initialisation
            // reports false.
            this.dbPath = BackupChangeDataBase(DBTypeEnum.VoiceMemos, backupPath, this.dbKeyName);
            if (!string.IsNullOrEmpty(this.dbPath))
            {
                isInitForSuccess = true;
                
            }
            if (!isInitForSuccess) return false;
            return isInitForSuccess;
        }

        /// <summary>
        /// Used when database paths are already known; only the VoiceMemos entry is read, and a
        /// null dictionary or a missing entry returns false with dbPath unchanged.
        /// </summary>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum,string> dictPath)
        {
            if (dictPath == null) return false;
            if(dictPath.ContainsKey(DBTypeEnum.VoiceMemos))
                this.dbPath = dictPath[DBTypeEnum.VoiceMemos];
            else
                return false;
            return true;
        }
        /// <summary>
        /// 查询语音备忘录数据库数据
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query Voice Memo Datas----------"); 
            if (this.VoiceMemoItemList == null)
                this.VoiceMemoItemList = new List<VoiceMemoModel>();

            // The iCloud 9 case and a non-empty manifest both read the SQLite database; otherwise
            // the fallback scan runs and the method returns true whatever it finds.
            if (this.IsiCloud9Backup)
                return QueryVoiceMemoData();
            else if (this._manifestDatas != null && this._manifestDatas.Count > 0)
                return QueryVoiceMemoData();
            else
            {
                this.GetVoicememoList();
                LogMessager.WriteInfo("Get Voice Memo data count:" + this.VoiceMemoItemList.Count);  
                LogMessager.WriteInfo("---------Query Voice Memo Data end.-----------");
                return true;
            }
            
        }

        public bool QueryDataBaseDelData()
        {
            return false;
        }

        public override T QueryCompareSimplifyData<T>()
        {
            return default(T);
        }

        public override bool QueryCareTableModel()
        {
            return false;
        }

        /// <summary>
        /// Returns false only when the connection fails to open; a missing table or an empty result
        /// still returns true with nothing added.
        /// </summary>
        private bool QueryVoiceMemoData()
        {
            bool isQuerySuccess = true;
            if (OpenDBCon(dbPath, true))
            {
                LogMessager.WriteInfo(string.Format("Voicememos dbpath:{0}", this.dbPath));
                // Either table lets the query run, but the table read is chosen by version: 12 and
                // later read ZCLOUDRECORDING, while earlier or unknown versions read ZRECORDING.
                if (this.CheckTableExist("ZRECORDING") 
                    || this.CheckTableExist("ZCLOUDRECORDING"))
                {
                    string sql = "";
                    if (_version != null)
                    {
                        if (_version.Major >= 12)
                            sql = "Select Z_PK,ZDATE,ZDURATION,ZCUSTOMLABEL,ZPATH from ZCLOUDRECORDING";
                        else
                            sql = "Select Z_PK,ZDATE,ZDURATION,ZCUSTOMLABEL,ZPATH from ZRECORDING";
                    }
                    else
                        sql = "Select Z_PK,ZDATE,ZDURATION,ZCUSTOMLABEL,ZPATH from ZRECORDING";

                    using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader dReader = cmd.ExecuteReader())
                        {
                            if (dReader.HasRows) //判断是否存在相关记录
                            {
                                while (dReader.Read())
                                {
                                    // CheckSuspendThread lets a pause take effect between rows;
                                    // IsSkip stops reading the remaining rows and keeps the items
                                    // already added.
                                    this.CheckSuspendThread(); if (IsSkip) break;   
                                    VoiceMemoModel photoItem = new VoiceMemoModel();
                                    int zpk = 0;
                                    // If Z_PK does not parse as an integer, the value is logged
                                    // and ZPK stays 0.
                                    if (dReader["Z_PK"] != null && !int.TryParse(dReader["Z_PK"].ToString(), out zpk))
                                    {
                                        LogMessager.WriteInfo("Conver ZPK failed, ZPK:" + dReader["Z_PK"].ToString().ToString());
                                    }
                                    photoItem.ZPK = zpk;
                                    try
                                    {
                                        // GetDouble throws on a NULL column, and the catch leaves
                                        // Date and Duration at their defaults; a failed date also
                                        // means the duration is not read.
                                        if(!string.IsNullOrEmpty(dReader.GetDouble(1).ToString()))
                                            photoItem.Date = dReader.GetDouble(1);
                                        if (!string.IsNullOrEmpty(dReader.GetDouble(2).ToString()))
                                            photoItem.Duration = dReader.GetDouble(2);
                                    }
                                    catch
                                    {
                                    }
                                    photoItem .Path = dReader["ZPATH"] != null ? dReader["ZPATH"].ToString() : "";
                                    // A non-empty custom label becomes the name, and otherwise the
                                    // file name from ZPATH is used, so a path ending in
                                    // "x/123.m4a" gives "123.m4a".
                                    string name = dReader["ZCUSTOMLABEL"] != null ? dReader["ZCUSTOMLABEL"].ToString() : "";
                                    string fileName = Path.GetFileName(photoItem .Path);
                                    if (!string.IsNullOrEmpty(name))
                                    {
                                        photoItem.Name = name ;
                                    }
                                    else
                                    {
                                        photoItem .Name = fileName;
                                    }

                                    // Finds manifest entries whose path contains "/Recordings/"
                                    // followed by the file name, and the first match's backup path
                                    // becomes RealPath.
                                    var manifestDatas =
                                        _manifestDatas.FindAll(m => m.FilePath.Contains("/Recordings/" + fileName));
                                    if (manifestDatas != null && manifestDatas.Count > 0)
                                    {
                                        photoItem.RealPath = manifestDatas.First().FileBackUpPath;
                                    }
                                    // Rows whose audio file can't be found in the backup are
                                    // skipped, so the list holds only memos whose file exists on
                                    // disk.
                                    if (!string.IsNullOrEmpty(photoItem.RealPath) && File.Exists(photoItem.RealPath))
                                    {
                                        if (this.AnalysisProgressEvent != null)
                                            this.AnalysisProgressEvent(photoItem);
                                        VoiceMemoItemList.Add(photoItem);
                                    }

                                    

                                }
                            }
                        }
                    }
                }
                // The connection is closed only on this branch, where it was opened.
                this.CloseDBCon(true);
            }
            else
                isQuerySuccess = false;
            return isQuerySuccess;
        }

        /// <summary>
        /// This fallback scan is used when no database path applies. DamageBackupManager loads the
        /// backup data only if it has not done so already, and any exception ends the scan silently
        /// while keeping the items already added.
        /// </summary>
        private void GetVoicememoList()
        {
            try
            {
                //无效备份 
                LogMessager.WriteInfo("start get damage backup data");
                LogMessager.WriteInfo("start datetime:"+ DateTime.Now.ToString("yyyymmhhssmmss"));
                var docuBackupManager = SqliteDAO.Utility.DamageBackupManager.getInstance();
                if(!docuBackupManager.isLoadData)
                    docuBackupManager.GetBackupData(_backupPath);
                
                if (docuBackupManager.VoiceMemoFiles != null && docuBackupManager.VoiceMemoFiles.Count > 0)
                {
                    // One MediaDllTool instance is reused, and each file is opened in turn before
                    // its properties are read.
                    ToolsBag.Tool.MediaDllTool itunesOpMgr = MediaDllTool.CreateInstence();
                    foreach (var memoPath in docuBackupManager.VoiceMemoFiles)
                    {
                        VoiceMemoModel photoItem  = new VoiceMemoModel();
                        photoItem.RealPath = memoPath;
                        itunesOpMgr.OpenMediaFile(memoPath);
                        string formatStr = itunesOpMgr.GetImageProperty(ToolsBag.MediaInfo.StreamKind.General, "Format"); //文件类型

                        string title = itunesOpMgr.GetImageProperty(ToolsBag.MediaInfo.StreamKind.General, "Title");
                        // Without a title, the name comes from the running index (the third memo
                        // added becomes "3.m4a") and the date from the file's creation time;
                        // titled memos get no date.
                        if (string.IsNullOrEmpty(title))
                        {
                            photoItem.Name = photoIndex + ".m4a";
                            FileInfo file = new FileInfo(memoPath);
                            photoItem.Date = Tools.ConvertDateTimeToStamp(file.CreationTime);
                        }
                        else
                        {
                            photoItem.Name = title + ".m4a";
                        }
                        // MediaInfo gives the file's duration in milliseconds; the model holds seconds.
                        string duration = itunesOpMgr.GetImageProperty(ToolsBag.MediaInfo.StreamKind.General, "Duration"); //持续时间
                        // A duration that does not convert skips the file entirely: no event
                        // fires, no list entry is made and photoIndex does not advance.
                        try
                        {
                            // For example, a reported "61500" becomes 61.5.
                            if(!string.IsNullOrEmpty(duration))
                                photoItem.Duration = Convert.ToDouble(duration) / 1000;
                        }
                        catch (Exception)
                        {
                            //用来忽略包含中文名字的音频。因为解析出来的duration是乱码 
                            continue;
                        }
                        
                        if (this.AnalysisProgressEvent != null)
                            this.AnalysisProgressEvent(photoItem);
                        // photoIndex advances after every added memo, titled or not, so untitled
                        // names follow the overall count of added items.
                        this.VoiceMemoItemList.Add(photoItem);
                        photoIndex++;
                    }
                }
                
                LogMessager.WriteInfo("end datetime:" + DateTime.Now.ToString("yyyymmhhssmmss"));
            }
            catch (Exception)
            {
            }
        }
    }
}

/*
 * Finds the Notes SQLite databases in an iOS backup and reads them into NoteModel objects,
 * including notes recovered as deleted. A caller first picks the database files.
 * InitNormalDataBase does this from a backup folder, using CheckiOSNotIsNewVersion to choose the
 * newer or older layout; InitDFUDataBase does it from a ready-made path map. Both set _isNewNote,
 * dbPath and dblastPath. QueryDataBaseData then fills NoteItemList with live notes, and
 * QueryDataBaseDelData hands each database to the shared DelDataSingleStand instance, whose
 * callbacks GetNewNoteResultJson and GetLowNoteResultJson add deleted notes to NoteDelItemList. A
 * deleted note is kept only when its content matches no live note and no deleted note already
 * kept, so live notes should be queried first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Data.SQLite;
using ToolsBag.SysLog;
using ToolsBag.BackupTools;
using ToolsBag.Tool;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using SqliteDAO.Interface;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Backup file name of the main notes database, set by InitNormalDataBase: the newer name
        /// in the newer layout, the older name otherwise.
        /// </summary>
        public string dbKeyName { get; set; }
        /// <summary>
        /// Second backup file name, used only in the newer layout, where the older-format database
        /// is copied alongside the main one.
        /// </summary>
        public string dbLastKeyName { get; set; }
        public string sourcedbKeyName { get; set; }
        public string dbPath = "";//保存备份库中Notes.db文件临时路径
        /// <summary>
        /// Working copy of the older-format database in the newer layout; it stays empty in the
        /// older layout, and QueryDataBaseDelData reads it only when _isNewNote is true.
        /// </summary>
        public string dblastPath = "";
        /// <summary>
        /// Set to the backup folder only when the newer layout is detected.
        /// </summary>
        private string currentPath = "";
        public string BackupPath = "";
        public string sourceDBPath = "";//保留备份库的数据库路径 
        private string sourceLastDBPath = "";

        //源机备份库中，Z_ENT中标识Note的ID值
        private int noteZENT = -1;
        private int attachZENT = -1;
        private int mediaZENT = -1;
        private int preViewZENT = -1;
        //目标机备份库中，Z_ENT中标识Note的ID值
        private int noteTargetZENT = -1;
        private int attachTargetZENT = -1;
        private int mediaTargetZENT = -1;
        private int preViewTargetZENT = -1;

        //是否是新版本的note数据库
        public bool _isNewNote = false;//是否新版本，Note.db名称是否一致
        public bool _sourceIsNewNote = false;
     
        private Version _iosVersion;
        public Version _sourceVersion;//源机备份的ios版本
        //存放mbdb文件中记录
        private List<MBFileRecord> mbFileRecords;
        //存放note数据库附件数据
        public List<string> attachmentIdentifierList = new List<string>();
        //存放提取的note数据，targetnoteid
        private Dictionary<int, int> noteIDList = new Dictionary<int, int>();
        private Dictionary<int, int> mediaLists = new Dictionary<int, int>();
        private Dictionary<int, int> sourceAttachNoteIDList = new Dictionary<int, int>();
        // Target attachment keys that attachementImgs has been re-keyed to.
        private List<int> attachImgTargetKeys = new List<int>();

        /// <summary>
        /// Receives each deleted note at the moment it is added to NoteDelItemList.
        /// </summary>
        public delegate void AnalysisProgressHanlder(NoteModel noteItem);
        /// <summary>
        /// Data analysis progress event
        /// </summary>
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        /// <summary>
        /// Note list. 存放从iOS设备中提取出来的所有备忘录
        /// </summary>
        public List<NoteModel> NoteItemList { get; set; }
        /// <summary>
        /// Created empty by QueryDataBaseData when null; nothing in this file adds to it.
        /// </summary>
        public List<NoteAttachment> NoteAttachmentItemList { get; set; }

        /// <summary>
        /// 存放解析出来的删除的备忘录
        /// </summary>
        public List<NoteModel> NoteDelItemList { get; set; }
        /// <summary>
        /// 存放analysisData方法解析出来的还原数据。
        /// </summary>
        public List<NoteModel> AddNoteItemList { get; set; }
        public bool IsCloud9Backup;//判断当前是否是云备份。
        public bool FromiCloudBackup = false;
        private List<string> _noteFileList;//存放云备份中note文件缓存的文件fileID
        private List<iCloudCacheModel> iCloudCacheList;
        private byte[] viewTimeStamp;//bplist加密数据

        private int localAccountID = 0, defaultfolderID = 0, trashFolderID = 0;
        /// <summary>
        /// Refilled by both callbacks with the public instance properties of NoteModel for every
        /// matched column.
        /// </summary>
        private PropertyInfo[] properties;


        /// <summary>
        /// The version's Major value lets InitNormalDataBase set isOverTenVersion and choose
        /// between mbdb.ReadMBDB and ReadManifestDB.
        /// </summary>
        public NoteDataDAL(Version iOSVersion)
        {
            LogMessager.WriteInfo("---------Query Note Datas----------");
            this._iosVersion = iOSVersion;
        }


        /// <summary>
        /// Leaves _iosVersion null, so InitNormalDataBase falls back on checking whether
        /// Manifest.db exists.
        /// </summary>
        public NoteDataDAL()
           
        {
        }

        /// <summary>
        /// Tries each fixed file name first at the backup root, then in a subfolder named by its
        /// first two characters, which covers both the flat and the two-level backup layouts. When
        /// no marker file is found the result is false; otherwise the result is whatever
        /// VerifyIsUpgrade says about the notes database.
        /// </summary>
        public bool CheckiOSNotIsNewVersion(string backupPath, bool isCurrent = true)
        {
            string resultpath = "";
            resultpath = Path.Combine(backupPath, "857109b149c3a666c746569cec5ffd3cbf5955d9");
            if (!File.Exists(resultpath))
            {
                resultpath = Path.Combine(Path.Combine(backupPath, "85"),
                    "857109b149c3a666c746569cec5ffd3cbf5955d9");
                if (!File.Exists(resultpath))
                {
                    resultpath = Path.Combine(Path.Combine(backupPath, "85"),
                 "8576c5c96c93cf158f00324c390df3906340e5a2");
                }
               
            }
            if (File.Exists(resultpath))
            {
                string tempPath = "";
                // Same root-then-subfolder search for the notes database itself; the subfolder
                // name comes from Substring(0, 2) of the file name.
                tempPath = Path.Combine(backupPath, "4f98687d8ab0d6d1a371110e6b7300f6e465bef2");
                if (!File.Exists(tempPath))
                {
                    tempPath = Path.Combine(Path.Combine(backupPath, "4f98687d8ab0d6d1a371110e6b7300f6e465bef2".Substring(0, 2)),
                "4f98687d8ab0d6d1a371110e6b7300f6e465bef2");
                }
             
                if (VerifyIsUpgrade(tempPath, isCurrent))
                {
                    return true;
                }
                return false;
            }

            return false;
        }
        /// <summary>
        /// Counts rows in ZICCLOUDSYNCINGOBJECT that are the LocalAccount row or that belong to the
        /// ICDeviceMigrationState entity in Z_PRIMARYKEY, and returns true when the count is above
        /// zero. The identifier column is ZIDENTIFIER5 when the table schema mentions it, otherwise
        /// ZIDENTIFIER.
        /// </summary>
        private bool VerifyIsUpgrade(string tempPath, bool isCurrent = true)
        {
            bool isupdate = false;
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + tempPath + ";Version=3;"))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    try
                    {
                        // Has to run before CommandText is set below, because it reuses the same
                        // command and overwrites its text.
                        bool columniszidenty5 = CheckZIDENTIFIER5Exist(cmd);
                        // Both values of isCurrent lead to the same choice of query; only the
                        // column check changes the SQL.
                        if (isCurrent == true)
                        {
                            if (columniszidenty5)
                            {
                                cmd.CommandText = "SELECT COUNT(*) FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER5='LocalAccount' or Z_ENT=(select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICDeviceMigrationState')";
                            }
                            else
                            {
                                cmd.CommandText = "SELECT COUNT(*) FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER = 'LocalAccount' or Z_ENT=(select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICDeviceMigrationState')";
                            }
                        }
                        else
                        {
                            if (columniszidenty5)
                            {
                                cmd.CommandText = "SELECT COUNT(*) FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER5='LocalAccount' or Z_ENT=(select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICDeviceMigrationState')";
                            }
                            else
                            {
                                cmd.CommandText = "SELECT COUNT(*) FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER = 'LocalAccount' or Z_ENT=(select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICDeviceMigrationState')";
                            }
                        }
                      
                        // SQLite returns COUNT(*) as a 64-bit value, so it is converted to int
                        // before the comparison.
                        int currentCount = Convert.ToInt32(cmd.ExecuteScalar());
                        if (currentCount > 0)
                        {
                            isupdate = true;
                        }


                    }
                    catch (Exception)
                    {
                        // Any failure, such as a missing table, is treated as the newer layout.
                        isupdate = true;
                        LogMessager.WriteInfo("VerifyIsUpgrade failed.");
                    }
                }

                conn.Close();

            }
            return isupdate;
        }

        /// <summary>
        /// 判断数据库文件是否是11系统及以下的。
        /// </summary>
        /// <param name="tempPath"></param>
        /// <returns></returns>
        public bool CheckIs11Version(string tempPath)
        {
            //初始赋值为非11
            bool ret = false;
            // Returns true only when no table name contains Z_11NOTES or Z_12NOTES. For example, a
            // database holding Z_12NOTES gives false, and one holding neither gives true. A query
            // failure also gives true.
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + tempPath + ";Version=3;"))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    try
                    {
                        // Both checks share one command; CheckNoteTableExist clears its parameters
                        // each time, so the second call does not inherit the first call's value.
                        bool hasTable11 = CheckNoteTableExist(cmd, "Z_11NOTES");
                        bool hasTable12 = CheckNoteTableExist(cmd, "Z_12NOTES");
                        if (hasTable12 || hasTable11)
                        {
                            ret = false;
                        }
                        else
                            ret = true;
                    }
                    catch (Exception)
                    {
                        ret = true;
                        LogMessager.WriteInfo("CheckIs11Version failed.");
                    }
                }

                conn.Close();

            }
            return ret;
        }

        /// <summary>
        /// Searches the stored CREATE statement of ZICCLOUDSYNCINGOBJECT for the text ZIDENTIFIER5.
        /// ExecuteScalar returns null when no row matches, which means the column is absent or the
        /// table does not exist.
        /// </summary>
        private bool CheckZIDENTIFIER5Exist(SQLiteCommand sourceCmd)
        {
            string sql = "select name from sqlite_master where name = 'ZICCLOUDSYNCINGOBJECT' and sql like '%ZIDENTIFIER5%'";
            sourceCmd.CommandText = sql;
            if (sourceCmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Wraps the name in % wildcards, so any table whose name contains tableName counts as a
        /// match.
        /// </summary>
        private bool CheckNoteTableExist(SQLiteCommand sourceCmd, string tableName)
        {
            //判断是否有这张表
            string sql = "SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like @tableName";
            sourceCmd.CommandText = sql;
            // Needed because the command is reused across checks; without it a second AddWithValue
            // would add a duplicate @tableName parameter.
            sourceCmd.Parameters.Clear();
            sourceCmd.Parameters.AddWithValue("@tableName", "%" + tableName + "%");
            if (sourceCmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }

        public bool InitNormalDataBase(string backupPath)
        {
            LogMessager.WriteInfo("Init notedatabase from ChangeFiles directory.");

            // isOverTenVersion keeps its earlier value when no iOS version was given.
            if (this._iosVersion != null)
            {
                if (this._iosVersion.Major >= 10)
                {
                    isOverTenVersion = true;
                }
                else
                    isOverTenVersion = false;
            }
            //新版本。
            _isNewNote = CheckiOSNotIsNewVersion(backupPath);

            // The newer layout reads the backup index and copies both databases; the older layout
            // copies only the older-format one.
            bool ret = false;

            
            if (this._isNewNote)
            {
                //读取备份文件信息
                if (this._iosVersion != null)
                {
                    // Below version 10 the index is the mbdb file, from 10 onward it is
                    // Manifest.db; with no version given, the presence of Manifest.db decides.
                    if (this._iosVersion.Major < 10)
                    {
                        mbFileRecords = mbdb.ReadMBDB(backupPath);
                    }
                    else
                        mbFileRecords = ReadManifestDB(backupPath);
                }
                else
                {
                    if (File.Exists(Path.Combine(backupPath,"Manifest.db")))
                    {
                        mbFileRecords = ReadManifestDB(backupPath);
                    }
                    else
                        mbFileRecords = mbdb.ReadMBDB(backupPath);
                }

                currentPath = backupPath;
                dbKeyName = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
                // The returned working-copy path is what OpenDBCon and the deleted-data query open
                // later.
                dbPath = BackupChangeDataBase(DBTypeEnum.Notes, backupPath, dbKeyName);


                dbLastKeyName = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
                dblastPath = BackupChangeDataBase(DBTypeEnum.NotesLow, backupPath, dbLastKeyName);

                // Succeeds when either copy exists, so a newer-layout backup that holds only the
                // older database still returns true.
                if (!string.IsNullOrEmpty(dbPath) || !string.IsNullOrEmpty(dblastPath))
                {
                    if (File.Exists(dbPath) || File.Exists(dblastPath))
                    {
                        ret = true;
                    }
                    
                }
                

            }
            else
            {
                // In the older layout the older-format database becomes dbPath, and dblastPath is
                // left as it was.
                dbKeyName = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
                dbPath = BackupChangeDataBase(DBTypeEnum.NotesLow, backupPath, dbKeyName);

                if (!string.IsNullOrEmpty(dbPath))
                {
                    if (File.Exists(dbPath) )
                    {
                        ret = true;
                    }
                }
            }

            return ret;

        }


        /// <summary>
        /// Does not check that the files exist; it returns true when either key is present. For
        /// {Notes: a, NotesLow: b} it sets _isNewNote true, dbPath a and dblastPath b. For
        /// {NotesLow: b} alone, dbPath becomes b and _isNewNote keeps its earlier value.
        /// </summary>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            if (dictPath == null)
            {
                return false;
            }
            // The Notes key switches to the new layout; a dictionary holding only NotesLow reads
            // the old one.
            if (dictPath.ContainsKey(DBTypeEnum.Notes) || dictPath.ContainsKey(DBTypeEnum.NotesLow))//new version data
            {
                if (dictPath.ContainsKey(DBTypeEnum.Notes))
                {
                    _isNewNote = true;
                    dbPath = dictPath[DBTypeEnum.Notes];
                }
                if (dictPath.ContainsKey(DBTypeEnum.NotesLow))
                {
                    // Notes is handled before NotesLow, so when both keys are present NotesLow
                    // goes to dblastPath rather than replacing dbPath.
                    if (_isNewNote)
                    {
                        dblastPath = dictPath[DBTypeEnum.NotesLow];
                    }
                    else
                        dbPath = dictPath[DBTypeEnum.NotesLow];

                   
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// fill list noteitemlist method. 
        /// 通过此方法把doPath变量中的数据解析出来，然后赋值给NoteItemList变量。
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseData()
        {
            // The lists are created only when null, so calling this again adds to the results
            // already held.
            if (NoteItemList == null)
                NoteItemList = new List<NoteModel>();
            if (NoteAttachmentItemList == null)
                NoteAttachmentItemList = new List<NoteAttachment>();
            if (NoteDelItemList == null)
                NoteDelItemList = new List<NoteModel>();
            // Only dbPath is opened here. When it cannot be opened nothing is read, yet the method
            // still returns true.
            if (OpenDBCon(dbPath))
            {
                if (_isNewNote)
                {
                    QueryNewVersionNoteData();
                    QueryLowVersionNoteData();
                }
                else
                {
                    QueryLastVersionNoteData();
                }
                CloseDBCon();
            }
            LogMessager.WriteInfo("QueryDataBaseData method get note data count:" + NoteItemList.Count);
            // Always true; callers read NoteItemList.Count to see what was found.
            return true;
        }


        /// <summary>
        /// 查询删除的note数据。
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseDelData()
        {
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query note deleted datas.");
            bool result = false;
            DelDataSingleStand delData = DelDataSingleStand.CreateInstence();

            // Each Query...CareTableModel call is paired with the QueryDelData call it guards,
            // which takes tableName, careColumnArray and careLen as arguments. In the newer layout
            // the result of the second query replaces the first, so result reflects the last query
            // run.
            if (_isNewNote)
            {
                if (QueryCareTableModel())
                {
                    result = delData.QueryDelData(dbPath, tableName, GetNewNoteResultJson, careColumnArray, careLen);
                }

                if (QueryLowCareTableModel())
                {
                    // The older-format database goes to GetLowNoteResultJson with a trailing true
                    // flag, the same way dbPath does in the older layout.
                    result = delData.QueryDelData(dblastPath, tableName, GetLowNoteResultJson, careColumnArray, careLen, true);
                }
            }
            else
            {
                if (QueryLastCareTableModel())
                {
                    result = delData.QueryDelData(dbPath, tableName, GetLowNoteResultJson, careColumnArray, careLen, true);
                }
            }

            LogMessager.WriteInfo("Get deleted note data count:" + NoteDelItemList.Count.ToString());


            return result;

        }

        /// <summary>
        /// Parses a JSON map from row key to recovered columns and builds one NoteModel per row.
        /// Each column is matched to a property whose PropertyMappingAttribute MatchName contains
        /// the column name, ignoring case. The note body is then decoded from the NoteData blob
        /// with NoteDataManager.AnalysisNoteData; rows whose blob is empty or fails to decode are
        /// dropped.
        /// </summary>
        internal void GetNewNoteResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
                return;

            DelDataSingleStand instence = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> dictColumns = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);

            foreach (var key in dictColumns.Keys)
            {
                // Checked before every row; once IsSkip is set the loop stops, and notes already
                // added stay in NoteDelItemList.
                CheckSuspendThread();
                if (IsSkip)
                {
                    return;
                }
                List<Column> colList = dictColumns[key];
                NoteModel noteModel = new NoteModel();

                noteModel.IsDeleteData = true;
                foreach (var item in tableDelModels)
                {
                    // Columns are looked up by index against each care column's Cid; a care column
                    // missing from this row is skipped.
                    var colItem = colList.Find((Column t) => { return t.columnIndex == item.Cid; });

                    if (colItem == null)
                        continue;
                    object propertyVal = instence.ConvertColumnHexTextToObject(colItem, true);
                    properties = noteModel.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    foreach (PropertyInfo property in properties)
                    {
                        PropertyMappingAttribute[] attributes = property.GetCustomAttributes(typeof(PropertyMappingAttribute), true) as PropertyMappingAttribute[];

                        // The first property whose MatchName contains the column name wins. For
                        // example, a column named ZTITLE matches a MatchName of ZTITLE1 as well as
                        // ZTITLE.
                        if (attributes != null && attributes.Count() != 0 && !string.IsNullOrEmpty(attributes[0].MatchName) && attributes[0].MatchName.ToLower().Contains(item.Name.ToLower()))
                        {
                            try
                            {
                                if (instence.CheckPropertyTypeIsEqual(property, propertyVal))
                                {
                                    if (property.PropertyType.Name.ToLower() == "string")
                                    {
                                        // Recovered string values pass through FilterTextContent
                                        // before they are assigned.
                                        propertyVal = CommonTool.FilterTextContent(propertyVal.ToString());

                                    }
                                    property.SetValue(noteModel, propertyVal, null);
                                }
                                // The loop stops at the first matching property even when the type
                                // check fails, so a value of the wrong type leaves the property
                                // unset.
                                break;
                            }
                            catch
                            {
                                // A failed assignment leaves the property unset and moves on to
                                // the next column.
                                break;
                            }
                        }
                    }
                }
                if (noteModel.NoteData != null && noteModel.NoteData.Length != 0)
                {
                    string resultString = null;
                    try
                    {
                        resultString = NoteDataManager.AnalysisNoteData(noteModel.NoteData, true);
                    }
                    catch (Exception)
                    {

                        resultString = null;
                    }


                    if (!string.IsNullOrEmpty(resultString))
                    {
                        // Trimming happens before newlines are removed, and the 100 and 240 limits
                        // apply to that flattened text. For example, 300 characters give a title
                        // of the first 100 and a snippet of the first 240.
                        string tempTitle = resultString.Trim().Replace("\n", "").Replace("\r", "");
                        //截取第一行字符存放到title字段中
                        string noteTitle = tempTitle.Length > 100 ? tempTitle.Substring(0, 100) : tempTitle;
                        string snippetText = tempTitle.Length > 240 ? tempTitle.Substring(0, 240) : tempTitle;

                        noteModel.Title = noteTitle;//备忘录标题
                        noteModel.Content = resultString;//备忘录内容

                        noteModel.NoteSnippet = snippetText;
                        // Any mapped dates are replaced with the current time.
                        noteModel.CreatDate = Tools.ConvertCurrentToHightTime();
                        noteModel.ModifyDate = Tools.ConvertCurrentToHightTime();

                        noteModel.NoteCreateTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                        noteModel.ModifyDateText = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

                        // Duplicates are found by exact Content equality against both the live
                        // list and the deleted list.
                        var hasItem = NoteItemList.Find((NoteModel d) => { return d.Content == noteModel.Content; });

                        var delItem = NoteDelItemList.Find((NoteModel d) => { return d.Content == noteModel.Content; });

                        if (hasItem == null)
                        {
                            if (delItem == null)
                            {
                                NoteDelItemList.Add(noteModel);
                                if (AnalysisProgressEvent != null)
                                {
                                    AnalysisProgressEvent.Invoke(noteModel);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Works like GetNewNoteResultJson, but the note body is the Content column as HTML text
        /// rather than an encoded blob, and columns are converted without the true flag. Rows with
        /// empty Content are dropped.
        /// </summary>
        internal void GetLowNoteResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
                return;
            DelDataSingleStand instence = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> dictColumns = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);

            foreach (var key in dictColumns.Keys)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    return;
                }
                List<Column> colList = dictColumns[key];
                NoteModel noteModel = new NoteModel();
                noteModel.IsDeleteData = true;

                foreach (var item in tableDelModels)
                {
                    var colItem = colList.Find((Column t) => { return t.columnIndex == item.Cid; });

                    if (colItem == null)
                        continue;
                    object propertyVal = instence.ConvertColumnHexTextToObject(colItem);
                    properties = noteModel.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    foreach (PropertyInfo property in properties)
                    {
                        PropertyMappingAttribute[] attributes = property.GetCustomAttributes(typeof(PropertyMappingAttribute), true) as PropertyMappingAttribute[];

                        if (attributes != null && attributes.Count() != 0 && !string.IsNullOrEmpty(attributes[0].MatchName) && attributes[0].MatchName.ToLower().Contains(item.Name.ToLower()))
                        {
                            try
                            {
                                if (instence.CheckPropertyTypeIsEqual(property, propertyVal))
                                {
                                    if (property.PropertyType.Name.ToLower() == "string")
                                    {
                                        propertyVal = CommonTool.FilterTextContent(propertyVal.ToString());

                                    }
                                    property.SetValue(noteModel, propertyVal, null);
                                }
                                break;
                            }
                            catch
                            {
                                break;
                            }
                        }
                    }
                }

                string reStr = "";
                if (!string.IsNullOrEmpty(noteModel.Content))
                {
                    // NUL characters are removed first, then the custom HTML tags are converted
                    // and the text format is corrected.
                    noteModel.Content=noteModel.Content.Replace("\0", "");
                    //对自定义的html标签转换
                    reStr = FilterHTML.FilterHTMLText(noteModel.Content);
                    reStr = Tools.CorrectTextFormat(reStr);
                    if (!string.IsNullOrEmpty(noteModel.Content))
                    {
                        //获取新的内容中的前几个字符替换掉标题
                        string tempTitle = reStr.Trim().Replace("\n", "").Replace("\r", "");
                        //截取第一行字符存放到title字段中
                        string noteTitle = tempTitle.Length > 100 ? tempTitle.Substring(0, 100) : tempTitle;
                        string snippetText = tempTitle.Length > 240 ? tempTitle.Substring(0, 240) : tempTitle;

                        noteModel.Title = noteTitle;//备忘录标题
                        // Content is replaced with the filtered text, so the duplicate checks
                        // below compare filtered text.
                        noteModel.Content = reStr;//备忘录内容
                        noteModel.CreatDate = Tools.ConvertCurrentToHightTime();
                        noteModel.ModifyDate = Tools.ConvertCurrentToHightTime();
                        noteModel.NoteCreateTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                        noteModel.ModifyDateText = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                        noteModel.NoteSnippet = snippetText;
                        // The live-note check calls Equals on each live note's Content, whereas
                        // the deleted-list check uses ==.
                        var hasItem = NoteItemList.Find((NoteModel n) => { return n.Content.Equals(noteModel.Content); });

                        var delItem = NoteDelItemList.Find((NoteModel d) => { return d.Content == noteModel.Content; });
                        if (hasItem == null)
                        {
                            if (delItem == null)
                            {
                                NoteDelItemList.Add(noteModel);

                                if (AnalysisProgressEvent != null)
                                {
                                    AnalysisProgressEvent.Invoke(noteModel);
                                }
                            }
                        }

                    }
                }

            }
        }
    }

}

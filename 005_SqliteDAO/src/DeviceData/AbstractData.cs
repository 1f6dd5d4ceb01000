/*
 * Reads and rewrites SQLite databases from an iOS backup folder: it holds two connections (a
 * working one in dbConnection and a source one in sourceConnection), copies a database out of the
 * backup into BackupFiles and ChangeFiles folders, and reads and edits the backup's Manifest.db.
 * Manifest rows become MBFileRecord objects: each row's file blob is converted to XML through
 * CoreFoundation, parsed, and selected fields are packed into a fixed byte layout and a hex
 * string. In the other direction, NSKeyedArchiver-shaped dictionaries are built per record,
 * serialized back through CoreFoundation, and inserted into or updated in Manifest.db. The schema
 * helpers CheckTableExist, CheckClomnExist and QueryTableColumnIndex all query dbConnection, so
 * OpenDBCon with isCurrent true must succeed first; the Manifest methods open and close their own
 * connections. Worker threads pause through IsSuspend and autoReset: CheckSuspendThread blocks
 * while suspended until ResetThread signals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using ToolsBag.Tool;
using System.Data;
using SqliteDAO.Utility;
using SqliteDAO.Interface;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ToolsBag.Plist;
using System.Security.Cryptography;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// iPod抽象数据实现
    /// </summary>
    public abstract class AbstractData
    {
        #region Development Field

        /// <summary>
        /// 数据源
        /// </summary>
        protected SQLiteConnection sourceConnection = null;

        /// <summary>
        /// 备份或变更数据库
        /// </summary>
        protected SQLiteConnection dbConnection = null;

        /// <summary>
        /// 数据列索引
        /// </summary>
        protected int[] careColumnArray = null;

        /// <summary>
        /// 数据列长度
        /// </summary>
        protected int careLen = 0;

        /// <summary>
        /// 功能写入操作的表对象
        /// </summary>
        protected List<TableModel> tableDelModels = null;

        /// <summary>
        /// 支持10.0以后的备份
        /// </summary>
        public bool isOverTenVersion = false;

        /// <summary>
        /// 表名
        /// </summary>
        protected string tableName = "";

        #endregion

        #region Public Properties

        public int SuccessCount = 0;

        public int DelSuccessCount = 0;
        /// <summary>
        /// 表数据重复数(ios10  存在同名表)
        /// </summary>
        public int RepeatCount { get; set; }

        /// <summary>
        /// 线程是否继续工作
        /// </summary>
        private bool _isSkip = false;

        /// <summary>
        /// 线程是否继续工作
        /// </summary>
        public bool IsSkip
        {
            get
            {
                return _isSkip;
            }
            set
            {
                _isSkip = value;
            }
        }

        /// <summary>
        /// 线程的继续操作
        /// </summary>
        public void ResetThread()
        {
            // Set releases exactly one thread blocked in CheckSuspendThread. If none is waiting,
            // the event stays signaled, so the next WaitOne returns at once and the event then
            // resets itself.
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }

        /// <summary>
        /// Created unsignaled, so the first CheckSuspendThread call made while IsSuspend is true
        /// blocks until ResetThread runs. One event is shared by every thread using this instance,
        /// and each Set wakes only one waiter.
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// 中断信号，当该值为true时，线程将会被自动释放资源。
        /// </summary>
        public bool IsSuspend = false;
        #endregion

        #region Abstract Method

        /// <summary>
        /// Each subclass chooses the result type through T; nothing in this class calls it.
        /// </summary>
        public abstract T QueryCompareSimplifyData<T>();

        public abstract bool QueryCareTableModel();

        #endregion

        #region Protected Method

        /// <summary>
        /// 检查线程状态
        /// </summary>
        public void CheckSuspendThread()
        {
            // IsSuspend is read once, before waiting. Setting it back to false does not wake a
            // thread that is already blocked; only ResetThread does that.
            if (IsSuspend)
            {
                if (autoReset != null)
                {
                    autoReset.WaitOne();
                }
            }
        }

        /// <summary>
        /// 打开数据库
        /// </summary>
        /// <param name="dbPath">数据库路径</param>
        /// <param name="isCurrent">是否打开当只更改的current Connection</param>
        protected bool OpenDBCon(string dbPath, bool isCurrent = true)
        {
            // isCurrent selects which field receives the connection. True writes dbConnection, the
            // connection every schema helper here uses. False writes sourceConnection.
            bool success = false;
            if (isCurrent)
            {
                // An empty or missing path returns false before either field is assigned, so a
                // connection opened earlier stays in place.
                if (string.IsNullOrEmpty(dbPath))
                {
                    return false;
                }
                if (!File.Exists(dbPath))
                {
                    return false;
                }
                try
                {
                    // Version=3 asks System.Data.SQLite for the SQLite 3 format. Whatever
                    // dbConnection held before is overwritten here; CloseDBCon(true) is what
                    // closes and releases the connection opened now.
                    dbConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;");
                    dbConnection.Open();
                    success = true;
                }
                catch (Exception ex)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("Open Database Is Error.DataBase Path:{0},Message:{1},Stack:{2}", dbPath, ex.Message, ex.StackTrace));
                    // On failure the half-built connection is disposed and the field set to null.
                    // Later helpers then see null and return false rather than using a connection
                    // that never opened.
                    dbConnection.Dispose();
                    dbConnection = null;
                    success = false;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(dbPath))
                {
                    return false;
                }
                if (!File.Exists(dbPath))
                {
                    return false;
                }
                try
                {
                    sourceConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;");
                    sourceConnection.Open();
                    success = true;
                }
                catch
                {
                    // This branch logs only the path, not the exception text.
                    ToolsBag.SysLog.LogMessager.WriteInfo("Open Database Is Error.DataBase Path:" + dbPath);
                    sourceConnection.Dispose();
                    sourceConnection = null;
                    success = false;
                }
            }
            return success;
        }
        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        /// <param name="isCurrent"></param>
        protected void CloseDBCon(bool isCurrent = true)
        {
            // Close, then Dispose, then null, so a second call finds null and does nothing.
            // Exceptions are only logged, so the caller cannot tell from here whether closing
            // failed.
            try
            {
                if (isCurrent)
                {
                    if (dbConnection != null)
                    {
                        dbConnection.Close();
                        dbConnection.Dispose();
                        dbConnection = null;
                    }
                }
                else
                {
                    if (sourceConnection != null)
                    {
                        sourceConnection.Close();
                        sourceConnection.Dispose();
                        sourceConnection = null;
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("Close database failed.isCurrent:{0},Message{1},Stack:{2}", isCurrent, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// 检查表是否存在
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>true:存在,false:不存在</returns>
        protected bool CheckTableExist(string tableName)
        {
            // Queries dbConnection only. It returns false without running any SQL until
            // OpenDBCon(path, true) has succeeded.
            if (dbConnection == null)
            {
                return false;
            }
            bool a_success = false;
            try
            {
                StringBuilder sql = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like @tableName");
                using (SQLiteCommand command = new SQLiteCommand(sql.ToString(), dbConnection))
                {
                    // The name is wrapped in % wildcards, so this is a substring test.
                    // CheckTableExist("message") is true when any table name contains "message",
                    // for example "message_attachment_join". SQLite's LIKE ignores ASCII case, and
                    // an underscore in the argument matches any single character.
                    command.Parameters.AddWithValue("@tableName", "%" + tableName + "%");
                    // ExecuteScalar gives the first matching table name, or null when no row
                    // matches.
                    if (command.ExecuteScalar() != null)
                    {
                        a_success = true;
                    }
                    else
                    {
                        ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("Check {0} Table Exist:{1}", tableName, a_success));
                    }
                }
            }
            catch (Exception ex)
            {
                // A query error is logged and reported as "not found".
                ToolsBag.SysLog.LogMessager.WriteInfo(tableName + "table error!Message:" + ex.ToString());
            }
            return a_success;
        }

        /// <summary>
        /// 判断表是否存在，表中列是否存在列
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="cloumName"></param>
        /// <returns></returns>
        protected bool CheckClomnExist(string tableName, string cloumName)
        {
            // The table name must match exactly, but the column test is a substring search in the
            // CREATE statement text that sqlite_master keeps in its sql column. A request for
            // "date" therefore also succeeds for a table that only has "date_read", or anything
            // else in that statement containing "date".
            string sql = "select name from sqlite_master where name = @tableName and sql like @columnName";
            if (dbConnection == null)
            {
                return false;
            }
            bool a_success = false;
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                {
                    command.Parameters.AddWithValue("@tableName", tableName);
                    command.Parameters.AddWithValue("@columnName", "%" + cloumName + "%");
                    if (command.ExecuteScalar() != null)
                    {
                        a_success = true;
                    }
                    else
                    {
                       ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("Check {0} Table Exist:{1}", tableName, a_success));
                    }
                }
            }
            catch (Exception ex)
            {
               ToolsBag.SysLog.LogMessager.WriteInfo(tableName + "table error!Message:" + ex.ToString());
            }
            return a_success;
        }

        /// <summary>
        /// 查询表列
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="ColumnNames">相关字段</param>
        /// <returns></returns>
        protected List<TableModel> QueryTableColumnIndex(List<string> ColumnNames, string tableName)
        {
            if (ColumnNames == null || ColumnNames.Count == 0)
            {
                return null;
            }
            List<TableModel> tableList = new List<TableModel>();
            // The table name is written as a double-quoted identifier with each embedded quote
            // doubled: my"t becomes "my""t". A null name becomes an empty identifier.
            string sql = "PRAGMA table_info (\"" + (tableName ?? "").Replace("\"", "\"\"") + "\")";
            try
            {
                if (dbConnection != null)
                {
                    using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string cname = reader["name"] != System.DBNull.Value ? reader["name"].ToString().ToLower() : "";
                                // Names are compared after ToLower on both sides. The loop runs
                                // over the table's columns, so a name repeated in ColumnNames
                                // still yields one model, and requested names the table lacks are
                                // silently dropped.
                                if (!string.IsNullOrEmpty(cname) && !string.IsNullOrEmpty(ColumnNames.Find(c => c.ToLower() == cname)))
                                {
                                    TableModel model = new TableModel();
                                    {

                                        model.Cid = reader["cid"] != System.DBNull.Value ? Convert.ToInt32(reader["cid"]) : 0;
                                        // Name holds the lower-cased form, not the casing used in
                                        // the table definition.
                                        model.Name = cname;
                                        model.Type = reader["type"] != System.DBNull.Value ? reader["type"].ToString() : "";
                                    }
                                    tableList.Add(model);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Get" + tableName + " table info failed.Message:" + ex.ToString());
            }
            return tableList;
        }

        /// <summary>
        /// 融合备份文件 将不同备份文件合并
        /// </summary>
        /// <param name="dbTypeEnum">数据库类型</param>
        /// <param name="backupPath">备份文件路径</param>
        /// <param name="dbName">数据库文件名</param>
        protected string MergeBackupChangeDataBase(DBTypeEnum dbTypeEnum, string backupPath, string dbName)
        {
            ///备份数据库
            string destFile = this.BackupDataBaseToFolder(dbTypeEnum, backupPath, dbName);
            // Makes the same copies as BackupChangeDataBase but does not register the change file
            // in DataCachesSingle.
            return destFile;
        }

        /// <summary>
        /// 创建备份、变更数据库
        /// </summary>
        /// <param name="dbTypeEnum">数据库类型</param>
        /// <param name="backupPath">备份文件路径</param>
        /// <param name="dbName">数据库文件名</param>
        /// <returns>生成的变更数据库</returns>
        protected string BackupChangeDataBase(DBTypeEnum dbTypeEnum, string backupPath, string dbName)
        {
            ///备份数据库
            string destFile = this.BackupDataBaseToFolder(dbTypeEnum, backupPath, dbName);
            // Registration happens only when the copy exists. BackupDataBaseToFolder returns a
            // path even when nothing was copied, and "" for an unusable backupPath.
            if (File.Exists(destFile))
            {
                ///添加变更数据库到缓存中去
                DataCachesSingle.CreateInstence().AddDataBasePathToCaches(dbTypeEnum, destFile);
            }
            return destFile;
        }

        /// <summary>
        /// 备份文件到备份路径
        /// </summary>
        private string BackupDataBaseToFolder(DBTypeEnum dbTypeEnum, string backupPath, string dbName)
        {
            // An empty or missing backup folder returns "", and File.Exists reports false for
            // that.
            if (string.IsNullOrEmpty(backupPath) || !Directory.Exists(backupPath))
            {
                return "";
            }
            string sourceFile = Path.Combine(backupPath, dbName);
            // Fallback lookup in a subfolder named after the first two characters of dbName. For
            // example, dbName "ab12cd" is looked for at backupPath/ab/ab12cd when it is not
            // directly in backupPath.
            if (!File.Exists(sourceFile))
            {
                string subDirName = dbName.Substring(0, 2);
                sourceFile = Path.Combine(Path.Combine(backupPath, subDirName), dbName);
            }
            ///创建备份文件夹
            //重命名 读取到备份文件夹名称
            string folderName = Path.GetFileName(backupPath);
            // The working folder is nested in the backup under the backup folder's own name:
            // backupPath ".../Backup/abc" gives ".../Backup/abc/abc". If backupPath ends with a
            // separator, Path.GetFileName returns "" and newFolderPath is backupPath itself.
            string newFolderPath = Path.Combine(backupPath, folderName);
            if (!Directory.Exists(newFolderPath))
            {
                Directory.CreateDirectory(newFolderPath);
            }
            string backupFolder = Path.Combine(newFolderPath, "BackupFiles");
            if (!Directory.Exists(backupFolder))
            {
                Directory.CreateDirectory(backupFolder);
            }
            ///创建变更文件夹
            string changeFolder = Path.Combine(newFolderPath, "ChangeFiles");
            if (!Directory.Exists(changeFolder))
            {
                Directory.CreateDirectory(changeFolder);
            }
            Thread.Sleep(100);

            // Both copies keep dbName as their file name, so a copy made earlier for the same
            // database in these folders is replaced.
            string destBackupFile = Path.Combine(backupFolder, dbName);
            string destChangeFile = Path.Combine(changeFolder, dbName);
            // When the source is found in neither place, no copy is made but the change path is
            // still returned, so callers must check File.Exists on it.
            if (File.Exists(sourceFile))
            {
                ///将数据库拷贝到路径下
                ///如果系统不存在备份文件，那么拷贝到备份文件夹
                if (Tools.TryDeleteFile(destBackupFile))
                {
                    Thread.Sleep(100);
                    Tools.TryCopyFile(sourceFile, destBackupFile);
                }

                ///拷贝原始备份文件到变更路径
                if (Tools.TryDeleteFile(destChangeFile))
                {
                    Thread.Sleep(100);
                    Tools.TryCopyFile(sourceFile, destChangeFile);
                }
            }
            return destChangeFile;
        }

        /// <summary>
        /// 读取数据库操作
        /// </summary>
        /// <param name="manifestPath"></param>
        /// <returns></returns>
        public List<ToolsBag.BackupTools.MBFileRecord> ReadManifestDB(string manifestPath)
        {
            // A missing Manifest.db gives an empty list. A failure while opening or querying is
            // logged and the records read so far are returned.
            List<ToolsBag.BackupTools.MBFileRecord> list = new List<ToolsBag.BackupTools.MBFileRecord>();
            try
            {
                string dbPath = Path.Combine(manifestPath, "Manifest.db");
                if (File.Exists(dbPath))
                {
                    using (SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                    {
                        dbConnection.Open();
                        bool isSuccess = false;

                        using (SQLiteCommand dbCommand = new SQLiteCommand(dbConnection))
                        {
                            try
                            {

                                // The table check is a LIKE '%files%' substring test, so any table
                                // whose name contains "files" lets the query below run against the
                                // table named files.
                                StringBuilder sql = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like '%");
                                sql.Append("files");
                                sql.Append("%'");
                                dbCommand.CommandText = sql.ToString();
                                var dbCount = dbCommand.ExecuteScalar();
                                if (dbCount != null && dbCount != DBNull.Value)
                                {
                                    isSuccess = true;
                                }
                                else
                                {
                                    ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("Check {0} Table Exist:{1}", "files", isSuccess));
                                }
                            }
                            catch (Exception ex)
                            {
                                ToolsBag.SysLog.LogMessager.WriteInfo(tableName + "table error!Message:" + ex.ToString());
                            }
                            if (isSuccess)
                            {
                                StringBuilder sql = new StringBuilder();
                                sql.Append("select fileID,domain,relativePath,flags,file from files");
                                dbCommand.CommandText = sql.ToString();
                                using (SQLiteDataReader reader = dbCommand.ExecuteReader())
                                {
                                    if (reader.HasRows)
                                    {
                                        while (reader.Read())
                                        {
                                            ToolsBag.BackupTools.MBFileRecord record = new ToolsBag.BackupTools.MBFileRecord();
                                            record.key = reader["fileID"].ToString();
                                            // NULL columns become empty strings rather than
                                            // raising an error.
                                            string fileID = reader["fileID"] != System.DBNull.Value ? reader["fileID"].ToString() : "";
                                            record.key = fileID;
                                            string domain = reader["domain"] != System.DBNull.Value ? reader["domain"].ToString() : "";
                                            record.Domain = domain;
                                            try
                                            {
                                                record.DomainBytes = Encoding.UTF8.GetBytes(domain);
                                                // DomainByte1 is the UTF-8 byte length cast to byte,
                                                // so lengths over 255 wrap: a 300-byte domain stores
                                                // 44. PathByte1 below follows the same rule.
                                                record.DomainByte1 = (byte)record.DomainBytes.Length;
                                                string relativePath = reader["relativePath"] != System.DBNull.Value ? reader["relativePath"].ToString() : "";
                                                record.Path = relativePath;
                                                record.PathBytes = Encoding.UTF8.GetBytes(relativePath);
                                                record.PathByte1 = (byte)record.PathBytes.Length;
                                                // These four fields and the one-byte propertybyte
                                                // get the same fixed values for every record, and
                                                // Properties starts empty.
                                                record.AlwaysByte0 = 255; //1111 1111
                                                record.AlwaysByte1 = 255; //1111 1111
                                                record.LinkByte0 = 255; //1111 1111
                                                record.LinkByte1 = 255; //1111 1111
                                                record.propertybyte = new byte[] { 0 };

                                                record.Properties = new ToolsBag.BackupTools.MBFileRecord.Property[0];
                                                if (!reader.IsDBNull(3)) //this column can be missing, apparently files which are not actual files miss it
                                                {
                                                    int flags = reader.GetInt32(3);
                                                }
                                                // The file column holds this entry's serialized
                                                // plist. It is kept raw in fileByte, which
                                                // InsertManifestDB reuses unchanged, and is
                                                // converted to XML for parsing.
                                                byte[] blobByte = reader["file"] as byte[];
                                                record.fileByte = blobByte;
                                                byte[] xmlDataByte = FormatPlistToXMLData(blobByte);
                                                // A null or empty blob gives null from
                                                // FormatPlistToXMLData, so the record is still added
                                                // with only the row's own columns filled.
                                                if (xmlDataByte != null)
                                                {
                                                    GetIOSTenMBDBValue(xmlDataByte, record);
                                                }
                                                list.Add(record);
                                            }
                                            catch (Exception ex)
                                            {
                                                // An exception while building one row skips that row
                                                // only; the loop carries on with the next row.
                                                ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        dbConnection.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("Read manifest failed,message:{0},stack:{1}", exc.Message, exc.StackTrace));
            }
            return list;
        }

        /// <summary>
        /// 更新Manifest Db
        /// </summary>
        /// <param name="manifestPath"></param>
        public void UpdateManifestDB(string manifestPath, string DBKey, long size, byte[] hashStr)
        {
            // Replaces the digest stored in one Manifest.db entry. It loads the entry's file blob,
            // swaps a 20-byte value in the archived $objects list for hashStr, and writes the
            // re-serialized plist back. A SHA-1 digest, as UpdateManifestDBFile produces, is 20
            // bytes long, which is the length the search matches.
            string dbPath = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(dbPath))
            {
                using (SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                {
                    dbConnection.Open();
                    using (SQLiteCommand dbCommand = new SQLiteCommand(dbConnection))
                    {
                        byte[] blobByte = null;
                        byte[] xmlDataByte = null;
                        dbCommand.CommandText = "select file from files where fileID=@fileID";
                        dbCommand.Parameters.AddWithValue("@fileID", DBKey);
                        using (SQLiteDataReader reader = dbCommand.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // If several rows share the fileID, the blob of the last row read
                                // is used.
                                while (reader.Read())
                                {
                                    //附加信息
                                    blobByte = reader["file"] as byte[];
                                    xmlDataByte = FormatPlistToXMLData(blobByte);
                                }
                            }
                        }
                        Dictionary<string, object> dict = null;
                        object heystuff = PListReadWrite.readPlist(xmlDataByte);
                        if (heystuff != null && heystuff is Dictionary<string, object>)
                        {
                            dict = heystuff as Dictionary<string, object>;
                            if (dict == null)
                            {
                                return;
                            }

                            if (dict["$objects"] != null && dict["$objects"] is List<object>)
                            {
                                bool hashin = false;
                                List<object> hashlist = dict["$objects"] as List<object>;
                                for (int i = 0; i < hashlist.Count; i++)
                                {
                                    // Two shapes are accepted: a bare 20-byte array in $objects,
                                    // or a dictionary whose NS.data entry is a 20-byte array. Only
                                    // the first match is replaced; byte arrays of any other length
                                    // are passed over.
                                    if (hashlist[i] is byte[])
                                    {
                                        if ((hashlist[i] as byte[]).Length != 20)
                                        {
                                            continue;
                                        }
                                        hashlist[i] = hashStr;
                                        hashin = true;
                                        break;
                                    }
                                    else
                                    {
                                        Dictionary<string, object> hahaha = hashlist[i] as Dictionary<string, object>;
                                        if (hahaha != null && hahaha.ContainsKey("NS.data"))
                                        {
                                            byte[] tharray = hahaha["NS.data"] as byte[];
                                            if (tharray != null && tharray.Length == 20)
                                            {
                                                hahaha["NS.data"] = hashStr;
                                                hashin = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // When no 20-byte value was found, hashStr is appended as a new
                                // $objects entry, but only if it is non-empty.
                                if (!hashin)
                                {
                                    if (hashStr != null && hashStr.Length > 0)
                                    {
                                        hashlist.Add(hashStr);
                                    }
                                }
                            }

                        }
                        // A null or empty result leaves the row unchanged.
                        // WriteBinaryManifestPlist returns null on any exception, including when
                        // heystuff is null.
                        byte[] newFile = WriteBinaryManifestPlist(heystuff);
                        if (newFile != null && newFile.Length > 0)
                        {
                            // SQLite table names ignore case, so Files here is the same table as
                            // files above. The earlier @fileID parameter stays on the command, but
                            // this statement uses only @file and @sourcefileID.
                            dbCommand.CommandText = "UPDATE Files SET file=@file WHERE fileID=@sourcefileID";
                            dbCommand.Parameters.AddWithValue("@file", newFile);
                            dbCommand.Parameters.AddWithValue("@sourcefileID", DBKey);
                            dbCommand.ExecuteNonQuery();
                        }
                    }
                    dbConnection.Close();
                }
            }
        }

        public void InsertManifestDB(string manifestPath, List<ToolsBag.BackupTools.MBFileRecord> updateFile)
        {
            // Adds only records whose fileID is not yet in Manifest.db. Rows that already exist
            // are left exactly as they are and are never updated.
            string dbPath = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(dbPath))
            {
                using (SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                {
                    dbConnection.Open();
                    using (SQLiteCommand dbCommand = new SQLiteCommand(dbConnection))
                    {
                        foreach (ToolsBag.BackupTools.MBFileRecord file in updateFile)
                        {
                            dbCommand.CommandText = "select Count(*) from files where fileID=@fileID";
                            dbCommand.Parameters.AddWithValue("@fileID", file.key);
                            bool isInsert = false;
                            var count = dbCommand.ExecuteScalar();
                            // Count(*) returns a row in every case, but null or DBNull is also
                            // treated as "absent".
                            if (count == null || count == System.DBNull.Value)
                            {
                                isInsert = true;
                            }
                            else
                            {
                                int countCode = Convert.ToInt32(count);
                                if (countCode == 0)
                                {
                                    isInsert = true;
                                }
                            }
                            if (isInsert)
                            {
                                try
                                {
                                    string insertSql = "insert into files(fileID,domain,relativePath,flags,file) values(@fileID,@domain,@relativePath,@flags,@file)";
                                    dbCommand.CommandText = insertSql;
                                    // Keeps bits 12 to 15 of Mode (61440 is 0xF000), and the
                                    // result selects the flags value below. For example, Mode
                                    // 0x41ED gives 0x4000 and Mode 0x81A4 gives 0x8000.
                                    int code = file.Mode & 61440;

                                    // The payload is looked for at manifestPath/<first two chars
                                    // of key>/<key>; key "ab12..." gives manifestPath/ab/ab12....
                                    // When fileByte is null, whether that file exists decides
                                    // which plist is built.
                                    string fileKey = Path.Combine(manifestPath, file.key.Substring(0, 2));
                                    string fileKeyPath = Path.Combine(fileKey, file.key);
                                    byte[] file_ManifestDbContent = null;
                                    // A record that carries fileByte, as ReadManifestDB and
                                    // CreateManifestMBDBObject set from an existing row, is
                                    // inserted with that blob unchanged.
                                    if (file.fileByte != null)
                                    {
                                        file_ManifestDbContent = file.fileByte;
                                    }
                                    else
                                    {
                                        if (File.Exists(fileKeyPath))
                                        {
                                            // Path tests are lower-cased substring checks, so
                                            // "sms" matches anywhere in the relative path, folder
                                            // names included. An sms path is handled before any
                                            // voicemail check.
                                            if (file.Path.ToLower().Contains("sms"))
                                            {
                                                // hashByte is the whole content of the payload file
                                                // as UpdateMessageManifestDBFile returns it, not a
                                                // digest. Only .jpg paths embed it, because there
                                                // isCreateHash is true; for other sms paths it is
                                                // ignored.
                                                byte[] hashByte = UpdateMessageManifestDBFile(fileKey, file.key);
                                                if (file.Path.ToLower().EndsWith(".jpg"))
                                                {
                                                    file_ManifestDbContent = CreateMessageManifestFileBytes(file, hashByte, true, true);
                                                }
                                                else
                                                {
                                                    file_ManifestDbContent = CreateMessageManifestFileBytes(file, hashByte, false, true);
                                                }
                                            }
                                            else if (file.Path.ToLower().Contains("voicemail"))
                                            {
                                                // Voicemail entries get a SHA-1 of the payload file.
                                                // If reading fails, hashStr is an empty array and is
                                                // embedded anyway.
                                                long sizeLength;
                                                byte[] hashStr;
                                                UpdateManifestDBFile(fileKey, file.key, out sizeLength, out hashStr);
                                                file_ManifestDbContent = CreateVoiceMailManifestFileBytes(file, hashStr);
                                            }
                                            else
                                            {
                                                // Any other existing payload gets the plain MBFile
                                                // archive with ProtectionClass 3.
                                                file_ManifestDbContent = CreateNoteManifestFileBytes(file);
                                            }

                                        }
                                        else
                                        {
                                            // With no payload on disk, the archive gets
                                            // ProtectionClass 0, and for sms paths it is built
                                            // without the hash object.
                                            if (file.Path.ToLower().Contains("sms"))
                                            {
                                                file_ManifestDbContent = CreateMessageManifestFileBytes(file, null, false, false);
                                            }
                                            else
                                            {
                                                file_ManifestDbContent = CreateNoteManifestFileBytes(file, false);
                                            }
                                        }
                                    }
                                    dbCommand.Parameters.AddWithValue("@fileID", file.key);
                                    dbCommand.Parameters.AddWithValue("@domain", file.Domain);
                                    dbCommand.Parameters.AddWithValue("@relativePath", file.Path);
                                    // flags is 2 when the masked mode is 0x4000 and 1 when it is
                                    // 0x8000. Otherwise it is set from the path: any "." gives 1
                                    // and none gives 2. For example, Mode 0 with "Library/SMS"
                                    // gives 2, while "Library/SMS/sms.db" gives 1.
                                    if (code == Convert.ToInt32("4000", 16))
                                    {
                                        dbCommand.Parameters.AddWithValue("@flags", 2);
                                    }
                                    else if (code == Convert.ToInt32("8000", 16))
                                    {
                                        dbCommand.Parameters.AddWithValue("@flags", 1);
                                    }
                                    else
                                    {
                                        if (file.Path.Contains("."))
                                        {
                                            dbCommand.Parameters.AddWithValue("@flags", 1);
                                        }
                                        else
                                        {
                                            dbCommand.Parameters.AddWithValue("@flags", 2);
                                        }
                                    }
                                    dbCommand.Parameters.AddWithValue("@file", file_ManifestDbContent);
                                    dbCommand.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one record is logged and the loop moves on to
                                    // the next record.
                                    ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("InsertManifestDB failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                                }
                            }
                        }
                    }
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// Builds an NSKeyedArchiver-shaped dictionary for one MBFile and serializes it. $objects
        /// holds "$null" at index 0, the MBFile fields at 1, the relative path string at 2 and the
        /// class description at 3. Each CF$UID value points to one of these indexes, so $top.root =
        /// 1, RelativePath = 2 and $class = 3 must stay in step with the order of the Add calls.
        /// </summary>
        public byte[] CreateNoteManifestFileBytes(ToolsBag.BackupTools.MBFileRecord source, bool isCreateHash = true)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("$archiver", "NSKeyedArchiver");
            List<object> objectslist = new List<object>();
            objectslist.Add("$null");
            Dictionary<string, object> dic_object = new Dictionary<string, object>();
            Dictionary<string, object> dic_id3 = new Dictionary<string, object>();
            dic_id3.Add("CF$UID", 3);
            dic_object.Add("$class", dic_id3);
            // Birth, LastModified and LastStatusChange all take the current value of
            // Tools.ConvertCurrentToLowTime, truncated to int, and not the times held in source.
            dic_object.Add("Birth", (int)Tools.ConvertCurrentToLowTime());
            dic_object.Add("GroupID", source.GroupId);
            dic_object.Add("InodeNumber", source.inode);
            dic_object.Add("LastModified", (int)Tools.ConvertCurrentToLowTime());
            dic_object.Add("LastStatusChange", (int)Tools.ConvertCurrentToLowTime());
            dic_object.Add("Mode", source.Mode);
            // isCreateHash changes only ProtectionClass here (3 or 0); this archive never contains
            // a hash object.
            if (isCreateHash)
            {
                dic_object.Add("ProtectionClass", 3);
            }
            else
            {
                dic_object.Add("ProtectionClass", 0);
            }
            Dictionary<string, object> dic_id2 = new Dictionary<string, object>();
            dic_id2.Add("CF$UID", 2);
            dic_object.Add("RelativePath", dic_id2);
            dic_object.Add("Size", source.FileLength);
            dic_object.Add("UserID", source.UserId);
            objectslist.Add(dic_object);
            objectslist.Add(source.Path);
            Dictionary<string, object> dic_options = new Dictionary<string, object>();
            List<object> objList = new List<object>();
            objList.Add("MBFile");
            objList.Add("NSObject");
            dic_options.Add("$classes", objList);
            dic_options.Add("$classname", "MBFile");
            objectslist.Add(dic_options);
            dict.Add("$objects", objectslist);
            Dictionary<string, object> date_id2 = new Dictionary<string, object>();
            Dictionary<string, object> dic_id1 = new Dictionary<string, object>();
            dic_id1.Add("CF$UID", 1);
            date_id2.Add("root", dic_id1);
            dict.Add("$top", date_id2);
            dict.Add("$version", 100000);
            byte[] manifestPlistByte = WriteBinaryManifestPlist(dict);
            return manifestPlistByte;
        }

        /// <summary>
        /// Same archive as the note version, with an optional hash object. With isCreateHash true,
        /// $objects is [$null, MBFile, path, hash object, NSMutableData class, MBFile class], so
        /// $class is UID 5, ExtendedAttributes points to UID 3 and the hash object's $class is UID
        /// 4. With false it is [$null, MBFile, path, MBFile class] and $class is UID 3.
        /// </summary>
        private byte[] CreateMessageManifestFileBytes(ToolsBag.BackupTools.MBFileRecord source, byte[] targethashStr, bool isCreateHash = true, bool isFile = true)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("$archiver", "NSKeyedArchiver");
            List<object> objectslist = new List<object>();
            objectslist.Add("$null");

            Dictionary<string, object> dic_object = new Dictionary<string, object>();
            Dictionary<string, object> dic_class = new Dictionary<string, object>();
            if (isCreateHash)
            {
                dic_class.Add("CF$UID", 5);
            }
            else
            {
                dic_class.Add("CF$UID", 3);
            }
            dic_object.Add("$class", dic_class);
            dic_object.Add("Birth", (int)Tools.ConvertCurrentToLowTime());
            if (isCreateHash)
            {
                Dictionary<string, object> dic_attribute = new Dictionary<string, object>();
                dic_attribute.Add("CF$UID", 3);
                dic_object.Add("ExtendedAttributes", dic_attribute);
            }
            dic_object.Add("GroupID", source.GroupId);
            dic_object.Add("InodeNumber", source.inode);
            dic_object.Add("LastModified", (int)Tools.ConvertCurrentToLowTime());
            dic_object.Add("LastStatusChange", (int)Tools.ConvertCurrentToLowTime());
            dic_object.Add("Mode", source.Mode);
            // isFile selects ProtectionClass 3 or 0, independently of isCreateHash.
            if (isFile)
            {
                dic_object.Add("ProtectionClass", 3);
            }
            else
            {
                dic_object.Add("ProtectionClass", 0);
            }
            Dictionary<string, object> path_id2 = new Dictionary<string, object>();
            path_id2.Add("CF$UID", 2);
            dic_object.Add("RelativePath", path_id2);
            dic_object.Add("Size", source.FileLength);
            dic_object.Add("UserID", source.UserId);
            objectslist.Add(dic_object);
            objectslist.Add(source.Path);
            if (isCreateHash)
            {
                Dictionary<string, object> hash_object = new Dictionary<string, object>();
                Dictionary<string, object> hash_class = new Dictionary<string, object>();
                hash_class.Add("CF$UID", 4);
                hash_object.Add("$class", hash_class);
                // targethashStr is stored exactly as passed, so a null argument goes into the
                // dictionary as null.
                hash_object.Add("NS.data", targethashStr);
                Dictionary<string, object> hash_options = new Dictionary<string, object>();
                List<object> hash_objList = new List<object>();
                hash_objList.Add("NSMutableData");
                hash_objList.Add("NSData");
                hash_objList.Add("NSObject");
                hash_options.Add("$classes", hash_objList);
                hash_options.Add("$classname", "NSMutableData");
                // The hash object and its class description are appended before the MBFile class
                // description, which is what places the MBFile class at UID 5.
                objectslist.Add(hash_object);
                objectslist.Add(hash_options);
            }

            Dictionary<string, object> dic_options = new Dictionary<string, object>();
            List<object> objList = new List<object>();
            objList.Add("MBFile");
            objList.Add("NSObject");
            dic_options.Add("$classes", objList);
            dic_options.Add("$classname", "MBFile");
            objectslist.Add(dic_options);
            dict.Add("$objects", objectslist);
            Dictionary<string, object> root_object = new Dictionary<string, object>();
            Dictionary<string, object> dic_id1 = new Dictionary<string, object>();
            dic_id1.Add("CF$UID", 1);
            root_object.Add("root", dic_id1);
            dict.Add("$top", root_object);

            dict.Add("$version", 100000);
            byte[] manifestPlistByte = WriteBinaryManifestPlist(dict);
            return manifestPlistByte;
        }

        /// <summary>
        /// Laid out like the message archive with a hash, except that the hash object is referenced
        /// from Digest and ProtectionClass is 4 when a hash is included. $class is fixed at UID 5,
        /// matching the six-entry layout produced when isCreateHash is true.
        /// </summary>
        private byte[] CreateVoiceMailManifestFileBytes(ToolsBag.BackupTools.MBFileRecord source, byte[] targethashStr, bool isCreateHash = true)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("$archiver", "NSKeyedArchiver");
            List<object> objectslist = new List<object>();
            objectslist.Add("$null");

            Dictionary<string, object> dic_object = new Dictionary<string, object>();
            Dictionary<string, object> dic_class = new Dictionary<string, object>();
            dic_class.Add("CF$UID", 5);
            dic_object.Add("$class", dic_class);
            dic_object.Add("Birth", (int)Tools.ConvertCurrentToLowTime());

            if (isCreateHash)
            {
                Dictionary<string, object> dic_attribute = new Dictionary<string, object>();
                dic_attribute.Add("CF$UID", 3);
                dic_object.Add("Digest", dic_attribute);
            }
            dic_object.Add("GroupID", source.GroupId);
            dic_object.Add("InodeNumber", source.inode);
            dic_object.Add("LastModified", (int)Tools.ConvertCurrentToLowTime());
            dic_object.Add("LastStatusChange", (int)Tools.ConvertCurrentToLowTime());
            dic_object.Add("Mode", source.Mode);
            if (isCreateHash)
            {
                dic_object.Add("ProtectionClass", 4);
            }
            else
            {
                dic_object.Add("ProtectionClass", 0);
            }
            Dictionary<string, object> path_id2 = new Dictionary<string, object>();
            path_id2.Add("CF$UID", 2);
            dic_object.Add("RelativePath", path_id2);
            dic_object.Add("Size", source.FileLength);
            dic_object.Add("UserID", source.UserId);
            objectslist.Add(dic_object);
            objectslist.Add(source.Path);
            if (isCreateHash)
            {
                Dictionary<string, object> hash_object = new Dictionary<string, object>();
                Dictionary<string, object> hash_class = new Dictionary<string, object>();
                hash_class.Add("CF$UID", 4);
                hash_object.Add("$class", hash_class);
                hash_object.Add("NS.data", targethashStr);
                Dictionary<string, object> hash_options = new Dictionary<string, object>();
                List<object> hash_objList = new List<object>();
                hash_objList.Add("NSMutableData");
                hash_objList.Add("NSData");
                hash_objList.Add("NSObject");
                hash_options.Add("$classes", hash_objList);
                hash_options.Add("$classname", "NSMutableData");
                objectslist.Add(hash_object);
                objectslist.Add(hash_options);
            }

            Dictionary<string, object> dic_options = new Dictionary<string, object>();
            List<object> objList = new List<object>();
            objList.Add("MBFile");
            objList.Add("NSObject");
            dic_options.Add("$classes", objList);
            dic_options.Add("$classname", "MBFile");
            objectslist.Add(dic_options);
            dict.Add("$objects", objectslist);
            Dictionary<string, object> root_object = new Dictionary<string, object>();
            Dictionary<string, object> dic_id1 = new Dictionary<string, object>();
            dic_id1.Add("CF$UID", 1);
            root_object.Add("root", dic_id1);
            dict.Add("$top", root_object);
            dict.Add("$version", 100000);
            byte[] manifestPlistByte = WriteBinaryManifestPlist(dict);
            return manifestPlistByte;
        }

        //计算文件的SHA1哈希及文件大小
        public void UpdateManifestDBFile(string targetBackupPath, string dbKey, out long sizeLength, out byte[] hashStr)
        {
            // Outputs start as 0 and an empty array, so a missing file yields size 0 and no
            // digest. The file is read from targetBackupPath/dbKey directly; InsertManifestDB
            // passes the two-character subfolder as targetBackupPath.
            sizeLength = 0;
            hashStr = new byte[0];
            string fileKeyPath = Path.Combine(targetBackupPath, dbKey);
            if (File.Exists(fileKeyPath))
            {
                if (File.Exists(fileKeyPath))
                {
                    FileInfo fInfo = new FileInfo(fileKeyPath);
                    long flength = fInfo.Length;
                    sizeLength = flength;
                    try
                    {
                        SHA1CryptoServiceProvider iobj = new SHA1CryptoServiceProvider();
                        // The file is opened for reading only. On any failure, hashStr stays empty
                        // and sizeLength keeps the file length.
                        FileStream fs = new FileStream(fileKeyPath, FileMode.Open, FileAccess.Read);
                        // The whole file is read into memory at once, with its length cast to int
                        // for BinaryReader.Read.
                        byte[] by = new byte[flength];
                        BinaryReader br = new BinaryReader(fs);
                        br.Read(by, 0, (int)flength);
                        br.Close();
                        fs.Close();
                        // SHA-1 yields 20 bytes, which is the length UpdateManifestDB searches
                        // for.
                        var sha1Hash = iobj.ComputeHash(by);
                        hashStr = sha1Hash;
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw content of targetBackupPath/dbKey, or an empty array when the file is
        /// missing or cannot be read. No hashing happens here.
        /// </summary>
        public byte[] UpdateMessageManifestDBFile(string targetBackupPath, string dbKey)
        {
            byte[] byteArray = new byte[0];
            string fileKeyPath = Path.Combine(targetBackupPath, dbKey);
            if (File.Exists(fileKeyPath))
            {
                if (File.Exists(fileKeyPath))
                {
                    FileInfo fInfo = new FileInfo(fileKeyPath);
                    long flength = fInfo.Length;
                    try
                    {
                        FileStream fs = new FileStream(fileKeyPath, FileMode.Open, FileAccess.Read);
                        byte[] by = new byte[flength];
                        BinaryReader br = new BinaryReader(fs);
                        br.Read(by, 0, (int)flength);
                        br.Close();
                        fs.Close();
                        byteArray = by;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return byteArray;
        }

        /// <summary>
        /// Encodes with Encoding.Default, whose code page depends on platform and runtime.
        /// CreateManifestFileKey uses UTF-8, so the two can give different digests for non-ASCII
        /// input.
        /// </summary>
        public byte[] SHA1_Hash(string str_sha1_in)
        {
            SHA1 sha1 = new SHA1CryptoServiceProvider();
            byte[] bytes_sha1_in = Encoding.Default.GetBytes(str_sha1_in);
            return sha1.ComputeHash(bytes_sha1_in);
        }

        /// <summary>
        /// Serializes in two steps: PListReadWrite turns the object graph into XML text, then
        /// FormatPlistFromXMLData re-encodes that XML through CoreFoundation into the bytes stored
        /// in Manifest.db. Any exception is logged and null is returned.
        /// </summary>
        public byte[] WriteBinaryManifestPlist(object manifest)
        {
            byte[] destByte = null;
            try
            {
                string manifestData = PListReadWrite.writeXml(manifest);
                var xmlDataByte = Encoding.UTF8.GetBytes(manifestData);
                if (xmlDataByte != null && xmlDataByte.Length > 0)
                {
                    destByte = FormatPlistFromXMLData(xmlDataByte);
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsBag.SysLog.LogMessager.LogMessageType.Trace);
            }

            return destByte;

        }

        public byte[] FormatPlistFromXMLData(byte[] databyte)
        {
            byte[] convertByte = null;
            // Wraps the bytes in a CFData, parses them as an XML property list, then has
            // CoreFoundation write the list out in format 200. If any step returns a null pointer,
            // or the output is zero-length, the result stays null.
            IntPtr origByte = AppleMobileDeviceAPI.CFDataCreate(IntPtr.Zero, databyte, (uint)databyte.Length);
            if (origByte != IntPtr.Zero)
            {
                // The char arrays only serve as output buffers for the native calls; nothing reads
                // them afterwards.
                char[] CFPropertyListMutabilityOptionMoho = new char[1000];
                IntPtr origPlist = AppleMobileDeviceAPI.CFPropertyListCreateFromXMLData(IntPtr.Zero, origByte, 0, CFPropertyListMutabilityOptionMoho);
                if (origPlist != IntPtr.Zero)
                {
                    char[] CFPropertyListXMLFormat_v1_0 = new char[1000];
                    IntPtr newByte = AppleMobileDeviceAPI.CFPropertyListCreateData(IntPtr.Zero, origPlist, 200, 0, CFPropertyListXMLFormat_v1_0);
                    if (newByte != IntPtr.Zero)
                    {
                        int byteLengthInt = AppleMobileDeviceAPI.CFDataGetLength(newByte);
                        if (byteLengthInt > 0)
                        {
                            // Copies the native buffer byte by byte into a managed array of the
                            // reported length.
                            IntPtr backupDataPtr = AppleMobileDeviceAPI.CFDataGetBytePtr(newByte);
                            convertByte = new byte[byteLengthInt];
                            // If the byte pointer is null, the array keeps the reported length but
                            // stays all zeros.
                            if (backupDataPtr != IntPtr.Zero)
                            {
                                for (int i = 0; i < byteLengthInt; i++)
                                {
                                    byte tempByte = Marshal.ReadByte(backupDataPtr, i);
                                    convertByte[i] = tempByte;
                                }
                            }
                        }
                    }
                }

            }
            return convertByte;
        }

        /// <summary>
        /// Reverse of FormatPlistFromXMLData: parses a serialized property list with
        /// CFPropertyListCreateWithData and writes it out as XML. Null or empty input returns null
        /// before any native call is made.
        /// </summary>
        public byte[] FormatPlistToXMLData(byte[] databyte)
        {
            byte[] convertByte = null;
            if (databyte == null || databyte.Length == 0)
            {
                return convertByte;
            }
            IntPtr origByte = AppleMobileDeviceAPI.CFDataCreate(IntPtr.Zero, databyte, (uint)databyte.Length);
            if (origByte != IntPtr.Zero)
            {
                char[] CFPropertyListMutabilityOptionMoho = new char[1000];
                IntPtr origPlist = AppleMobileDeviceAPI.CFPropertyListCreateWithData(IntPtr.Zero, origByte, 0, IntPtr.Zero, CFPropertyListMutabilityOptionMoho);
                IntPtr newByte = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, origPlist);
                if (newByte != IntPtr.Zero)
                {
                    int byteLengthInt = AppleMobileDeviceAPI.CFDataGetLength(newByte);
                    IntPtr backupDataPtr = AppleMobileDeviceAPI.CFDataGetBytePtr(newByte);
                    convertByte = new byte[byteLengthInt];
                    if (backupDataPtr != IntPtr.Zero)
                    {
                        for (int i = 0; i < byteLengthInt; i++)
                        {
                            byte tempByte = Marshal.ReadByte(backupDataPtr, i);
                            convertByte[i] = tempByte;
                        }
                    }
                }
            }
            return convertByte;
        }

        /// <summary>
        /// Same row-to-record conversion as ReadManifestDB, but only for rows whose domain equals
        /// domainName exactly. There is no per-row or outer catch, so an exception while reading
        /// ends the loop and reaches the caller.
        /// </summary>
        public List<ToolsBag.BackupTools.MBFileRecord> CreateManifestMBDBObject(string manifestPath, string domainName)
        {
            List<ToolsBag.BackupTools.MBFileRecord> ret_list = new List<ToolsBag.BackupTools.MBFileRecord>();
            string dbPath = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(dbPath))
            {
                using (SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                {
                    dbConnection.Open();
                    using (SQLiteCommand dbCommand = new SQLiteCommand(dbConnection))
                    {
                        bool isSuccess = false;
                        try
                        {
                            StringBuilder sql = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like '%");
                            sql.Append("files");
                            sql.Append("%'");
                            dbCommand.CommandText = sql.ToString();
                            var dbCount = dbCommand.ExecuteScalar();
                            if (dbCount != null && dbCount != DBNull.Value)
                            {
                                isSuccess = true;
                            }
                            else
                            {
                                ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("Check {0} Table Exist:{1}", "files", isSuccess));
                            }
                        }
                        catch (Exception ex)
                        {
                            ToolsBag.SysLog.LogMessager.WriteInfo(tableName + "table error!Message:" + ex.ToString());
                        }
                        if (isSuccess)
                        {
                            string sql = @"select fileID,domain,relativePath,flags,file from files where domain=@domain";
                            dbCommand.CommandText = sql;
                            dbCommand.Parameters.AddWithValue("@domain", domainName);
                            using (SQLiteDataReader reader = dbCommand.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        ToolsBag.BackupTools.MBFileRecord record = new ToolsBag.BackupTools.MBFileRecord();
                                        string fileID = reader["fileID"] != System.DBNull.Value ? reader["fileID"].ToString() : "";
                                        record.key = fileID;
                                        string domain = reader["domain"] != System.DBNull.Value ? reader["domain"].ToString() : "";
                                        record.Domain = domain;
                                        record.DomainBytes = Encoding.UTF8.GetBytes(domain);
                                        record.DomainByte1 = (byte)record.DomainBytes.Length;
                                        string relativePath = reader["relativePath"] != System.DBNull.Value ? reader["relativePath"].ToString() : "";
                                        record.Path = relativePath;
                                        record.PathBytes = Encoding.UTF8.GetBytes(relativePath);
                                        record.PathByte1 = (byte)record.PathBytes.Length;
                                        record.AlwaysByte0 = 255; //1111 1111
                                        record.AlwaysByte1 = 255; //1111 1111
                                        record.LinkByte0 = 255; //1111 1111
                                        record.LinkByte1 = 255; //1111 1111
                                        record.propertybyte = new byte[] { 0 };
                                        record.Properties = new ToolsBag.BackupTools.MBFileRecord.Property[0];
                                        if (!reader.IsDBNull(3)) //this column can be missing, apparently files which are not actual files miss it
                                        {
                                            int flags = reader.GetInt32(3);
                                        }
                                        byte[] blobByte = reader["file"] as byte[];
                                        record.fileByte = blobByte;
                                        byte[] xmlDataByte = FormatPlistToXMLData(blobByte);
                                        if (xmlDataByte != null)
                                        {
                                            //去掉非必要的Link信息
                                            for (int i = 0; i < xmlDataByte.Length; i++)
                                            {
                                                // Every 0x10 byte in the XML text is turned into
                                                // 0x20, a space, before parsing. The raw blob
                                                // already kept in fileByte is not affected.
                                                if (xmlDataByte[i] == 0x10)
                                                {
                                                    xmlDataByte[i] = 0x20;
                                                }
                                            }
                                            GetIOSTenMBDBValue(xmlDataByte, record);
                                        }
                                        ret_list.Add(record);
                                    }
                                }
                            }
                        }
                    }
                    dbConnection.Close();
                }
            }
            return ret_list;
        }

        /// <summary>
        /// 获取数据文件的MBDB数据
        /// </summary>
        /// <param name="xmlDataByte"></param>
        /// <param name="mbfile"></param>
        private void GetIOSTenMBDBValue(byte[] xmlDataByte, ToolsBag.BackupTools.MBFileRecord mbfile)
        {
            // Fills an MBFileRecord from a parsed archive, then packs selected fields into dbyte
            // and its hex form in data. Every dictionary in $objects is scanned, so if several
            // carry the same key the last one wins, and a key found nowhere leaves the record's
            // field unchanged.
            Dictionary<string, object> dict = null;
            object heystuff = PListReadWrite.readPlist(xmlDataByte);
            if (heystuff != null && heystuff is Dictionary<string, object>)
            {
                dict = heystuff as Dictionary<string, object>;
                if (dict == null)
                {
                    return;
                }
                if (dict.ContainsKey("$objects"))
                {
                    object objects = dict["$objects"];
                    if (objects != null && objects is List<object>)
                    {
                        foreach (object item in dict["$objects"] as List<object>)
                        {
                            if (item is Dictionary<string, object>)
                            {
                                
                                Dictionary<string, object> subDic = item as Dictionary<string, object>;
                                if (subDic != null)
                                {
                                    if (subDic.ContainsKey("Size"))
                                    {
                                        // This is an unboxing cast, so it works only when the
                                        // parser stored Size as a boxed long.
                                        mbfile.FileLength = (long)subDic["Size"];
                                    }
                                    if (subDic.ContainsKey("Birth"))
                                    {
                                        // Each time is kept twice: as the int read from the
                                        // archive and as converted by Tools.ConvertLowToTime.
                                        mbfile.aTimeSpan = Convert.ToInt32(subDic["Birth"]);
                                        mbfile.aTime = Tools.ConvertLowToTime(mbfile.aTimeSpan);
                                    }
                                    if (subDic.ContainsKey("LastModified"))
                                    {
                                        mbfile.bTimeSpan = Convert.ToInt32(subDic["LastModified"]);
                                        mbfile.bTime = Tools.ConvertLowToTime(mbfile.bTimeSpan);
                                    }
                                    if (subDic.ContainsKey("GroupID"))
                                    {
                                        // Negative IDs are stored as 0, since GroupId and UserId
                                        // are unsigned.
                                        if (Convert.ToInt32(subDic["GroupID"]) < 0)
                                        {
                                            mbfile.GroupId = 0;
                                        }
                                        else
                                        {
                                            mbfile.GroupId = Convert.ToUInt32(subDic["GroupID"]);
                                        }
                                    }
                                    if (subDic.ContainsKey("UserID"))
                                    {
                                        if (Convert.ToInt32(subDic["UserID"]) < 0)
                                        {
                                            mbfile.UserId = 0;
                                        }
                                        else
                                        {
                                            mbfile.UserId = Convert.ToUInt32(subDic["UserID"]);
                                        }
                                    }
                                    if (subDic.ContainsKey("InodeNumber"))
                                    {
                                        mbfile.inode = Convert.ToUInt64(subDic["InodeNumber"]);
                                    }
                                    if (subDic.ContainsKey("LastStatusChange"))
                                    {
                                        mbfile.cTimeSpan = Convert.ToInt32(subDic["LastStatusChange"]);
                                        mbfile.cTime = Tools.ConvertLowToTime(mbfile.cTimeSpan);
                                    }
                                    if (subDic.ContainsKey("Mode"))
                                    {
                                        mbfile.Mode = Convert.ToUInt16(subDic["Mode"]);
                                    }
                                    if (subDic.ContainsKey("ProtectionClass"))
                                    {
                                        // ProtectionClass goes into flag as one byte and into
                                        // flagbyte as a one-element array. Values above 255 make
                                        // Convert.ToByte throw.
                                        mbfile.flag = Convert.ToByte(Convert.ToInt32(subDic["ProtectionClass"]));
                                        mbfile.flagbyte = new byte[] { mbfile.flag };
                                    }
                                }
                            }
                        }

                        // dbyte is 30 bytes, each field big-endian: Mode (2 bytes), four zero
                        // bytes, inode (4), UserID (4), GroupID (4), Birth (4), LastModified (4)
                        // and LastStatusChange (4).
                        List<byte> dBytes = new List<byte>();
                        byte[] ModeValue = new byte[2];
                        // BitConverter uses the machine's byte order. On a little-endian machine,
                        // taking the first two bytes and reversing them gives big-endian: Mode
                        // 0x81A4 → [A4, 81] → [81, A4].
                        ModeValue = ReverseBytes(BitConverter.GetBytes(mbfile.Mode), 0, ModeValue.Length);
                        dBytes.AddRange(ModeValue);
                        byte[] constUnKnow = new byte[4];
                        // GetBytes on the int 0 gives four zero bytes, which replace the array
                        // allocated on the line before.
                        constUnKnow = BitConverter.GetBytes(0);
                        dBytes.AddRange(constUnKnow);
                        byte[] InodeNumberValue = new byte[4];
                        // Only the first four of the inode's eight bytes are used, which are its
                        // low 32 bits on a little-endian machine.
                        InodeNumberValue = ReverseBytes(BitConverter.GetBytes(mbfile.inode), 0, InodeNumberValue.Length);
                        dBytes.AddRange(InodeNumberValue);
                        byte[] UserIDValue = new byte[4];
                        UserIDValue = ReverseBytes(BitConverter.GetBytes(mbfile.UserId), 0, UserIDValue.Length);
                        dBytes.AddRange(UserIDValue);
                        byte[] GroupIDValue = new byte[4];
                        GroupIDValue = ReverseBytes(BitConverter.GetBytes(mbfile.GroupId), 0, GroupIDValue.Length);
                        dBytes.AddRange(GroupIDValue);

                        byte[] aTimeValue = new byte[4];
                        aTimeValue = ReverseBytes(BitConverter.GetBytes(mbfile.aTimeSpan), 0, aTimeValue.Length);
                        dBytes.AddRange(aTimeValue);
                        byte[] bTimeValue = new byte[4];
                        bTimeValue = ReverseBytes(BitConverter.GetBytes(mbfile.bTimeSpan), 0, bTimeValue.Length);
                        dBytes.AddRange(bTimeValue);
                        byte[] cTimeValue = new byte[4];
                        cTimeValue = ReverseBytes(BitConverter.GetBytes(mbfile.cTimeSpan), 0, cTimeValue.Length);
                        dBytes.AddRange(cTimeValue);
                        mbfile.dbyte = dBytes.ToArray();
                        // Each group gets a leading space, giving "MMMM 00000000 IIIIIIII ...".
                        // With 30 bytes only the first eight sizes (2 + 4×7) are reached, so 8, 1,
                        // 1 never take effect.
                        mbfile.data = toHex(mbfile.dbyte, 2, 4, 4, 4, 4, 4, 4, 4, 8, 1, 1);
                    }
                }
            }
        }

        /// <summary>
        /// 转换成16进制字符串
        /// </summary>
        /// <param name="data"></param>
        /// <param name="spaces"></param>
        /// <returns></returns>
        private static string toHex(byte[] data, params int[] spaces)
        {
            // Writes two uppercase hex digits per byte and a space at each group boundary, where
            // spaces lists the group lengths in order. With spaces (2, 4) and bytes 01 02 03 04 05
            // 06 07, spaces go before indexes 2 and 6, giving "0102 03040506 07". Empty data gives
            // "".
            StringBuilder sb = new StringBuilder(data.Length * 3);
            int spacesIndex = 0;
            int nextSpace = 0;
            for (int i = 0; i < data.Length; ++i)
            {
                if (spacesIndex < spaces.Length && i == nextSpace + spaces[spacesIndex])
                {
                    sb.Append(' ');

                    nextSpace += spaces[spacesIndex];
                    spacesIndex++;
                }
                sb.Append(toHex(data[i] >> 4));
                sb.Append(toHex(data[i] >> 0));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Only the low four bits are used, so toHex(b &gt;&gt; 4) gives a byte's high digit and
        /// toHex(b) its low digit; 10 to 15 map to 'A' to 'F'.
        /// </summary>
        private static char toHex(int value)
        {
            value &= 0xF;
            if (value <= 9)
            {
                return (char)('0' + value);
            }
            else
            {
                return (char)('A' + (value - 10));
            }
        }

        /// <summary>
        /// Copies count bytes starting at offset into a new array in reverse order, leaving inArray
        /// unchanged. ([1,2,3,4,5], 1, 3) gives [4,3,2]. If offset + count runs past inArray,
        /// IndexOutOfRangeException is thrown.
        /// </summary>
        public static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            int highCounter = count;
            byte[] temparray = new byte[count];
            for (int ctr = offset; ctr < (offset + count); ctr++)
            {
                temparray[--highCounter] = inArray[ctr];
            }
            return temparray;
        }

        /// <summary>
        /// Returns the SHA-1 of fileNameKeyStr's UTF-8 bytes as 40 uppercase hex digits, or "" if
        /// anything throws, for instance null input. Its first two characters are what
        /// InsertManifestDB uses as the payload subfolder name for a key.
        /// </summary>
        public string CreateManifestFileKey(string fileNameKeyStr)
        {
            string fileName = "";
            try
            {
                //将字符串生成byte[]
                SHA1CryptoServiceProvider test1 = new SHA1CryptoServiceProvider();
                byte[] fileNameByte = Encoding.UTF8.GetBytes(fileNameKeyStr);

                string returnFileName = "";

                //生成byte[]的hash byte[]
                byte[] resultName = test1.ComputeHash(fileNameByte);

                for (int i = 0; i < resultName.Length; i++)
                {
                    // "x2" gives two lower-case hex digits per byte, and ToUpper then converts
                    // them: byte 0x0A becomes "0a" and finally "0A".
                    returnFileName += resultName[i].ToString("x2");
                }

                fileName = returnFileName.ToUpper();
            }
            catch (Exception exc)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Create manifest filename key exception:" + exc.Message);
            }

            return fileName;
        }
        #endregion
    }
}

/*
 * Finds and reads note data from device backups. It resolves attachment file paths for three
 * backup layouts and reads live, deleted and cached note rows through the shared dbConnection into
 * NoteItemList and NoteDelItemList. It also records column-index metadata for note tables and
 * chooses the source database paths by iOS major version. The row readers need dbConnection
 * already open, and they raise AnalysisProgressEvent for each note they add. The deleted-note
 * readers drop any content already in either list, so notes loaded first by
 * QueryLastVersionNoteData hide identical deleted entries. The care-table methods open and close
 * their own connection, and they set tableName before CreateCareColumn reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using SqliteDAO.Model;
using System.Data;
using SqliteDAO.Interface;
using ToolsBag.SysLog;
using SqliteDAO.Utility;
using System.Data.SQLite;
using ToolsBag.Tool;
using Microsoft.Win32;
using ToolsBag;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// notes data process class
    /// </summary>
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Get note attachment file path
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetNoteChildDBPath(string identifier, string name = "")
        {
            // The result stays an empty string whenever no layout finds a match, so callers should
            // read "" as not found.
            string sourceNotePath = "";
            // There are three layouts: cloud backups (two forms chosen by IsCloud9Backup), backups
            // that have Manifest.db, and older backups resolved from the in-memory mbFileRecords.
            if (FromiCloudBackup)
            {
                // An empty identifier would match every path through Contains(""), so cloud
                // lookups stop here first.
                if (string.IsNullOrEmpty(identifier))
                    return "";
                if (IsCloud9Backup)
                {
                    // The file list is built once and cached in _noteFileList, and later calls
                    // reuse it without rescanning the folder.
                    if (_noteFileList == null)
                    {
                        _noteFileList = new List<string>();
                        string rootPath = Path.Combine(BackupPath, "AppDomainGroup-group.com.apple.notes");
                        // GetRecursionNote fills the list by reference, starting from the notes
                        // group folder under BackupPath.
                        GetRecursionNote(rootPath, ref  _noteFileList);
                    }
                    // If the scan finds nothing, there is no file to return.
                    if (_noteFileList == null || _noteFileList.Count == 0)
                        return "";
                    // The first path that contains identifier as a substring wins. Find returns
                    // null when nothing matches, so this branch can return null rather than "".
                    sourceNotePath = _noteFileList.Find(f => f.Contains(identifier));
                }
                else
                {
                    // Like the file list, iCloudCacheList is created once and filled by
                    // ReadiCloudDataBase. An empty result after that means not found.
                    if (iCloudCacheList == null)
                    {
                        iCloudCacheList = new List<iCloudCacheModel>();
                        ReadiCloudDataBase();
                    }
                    if (iCloudCacheList == null || iCloudCacheList.Count == 0)
                        return "";
                    // The match is a substring test on RelativePath, and the path returned is the
                    // entry's SavePath.
                    iCloudCacheModel iCloudCacheFind = iCloudCacheList.Find(f => f.RelativePath.Contains(identifier));
                    if (iCloudCacheFind != null)
                    {
                        sourceNotePath = iCloudCacheFind.SavePath;

                    }
                }
            }
            else
            {
                //Manifest.db path
                string notePath = Path.Combine(this.currentPath, "Manifest.db");
                // Whether Manifest.db exists decides the layout: with it the file is looked up by
                // SQL, without it the lookup falls back to mbFileRecords.
                if (!string.IsNullOrEmpty(notePath) && File.Exists(notePath))
                {
                    StringBuilder sqlText = new StringBuilder();
                    // Both filters are LIKE patterns wrapped in %, so they are substring matches.
                    // The optional name filter narrows the result when several files under the
                    // notes domain contain the identifier.
                    sqlText.Append("select fileID from files where domain='AppDomainGroup-group.com.apple.notes' and relativePath like @identifier");
                    if (!string.IsNullOrEmpty(name))
                    {
                        sqlText.Append(" and relativePath like @name");
                    }

                    using (SQLiteConnection dbConn = new SQLiteConnection("Data Source=" + notePath + ";Version=3;"))
                    {
                        dbConn.Open();
                            using (SQLiteCommand command = new SQLiteCommand(dbConn))
                            {
                                command.CommandText = sqlText.ToString();
                                // Binding the parameters keeps identifier text out of the SQL
                                // string. Any % or _ inside identifier still act as LIKE
                                // wildcards.
                                command.Parameters.AddWithValue("@identifier", "%" + identifier + "%");
                                if (!string.IsNullOrEmpty(name))
                                {
                                    command.Parameters.AddWithValue("@name", "%" + name + "%");
                                }
                                // ExecuteScalar gives null when there is no row and DBNull when
                                // the column is null, and both end up as null here. Only the first
                                // row's fileID is used.
                                object fileID = Convert.IsDBNull(command.ExecuteScalar()) ? null : command.ExecuteScalar();
                                if (fileID != null)
                                {
                                    //backup file path
                                    sourceNotePath = Path.Combine(new string[] { Path.Combine(currentPath, fileID.ToString().Substring(0, 2), fileID.ToString()) });
                                }
                            }

                        dbConn.Close();
                    }
                }
                else
                {
                    // In the older layout the records are already loaded in memory, and each file
                    // is stored flat under currentPath by its key.
                    ToolsBag.BackupTools.MBFileRecord mbFile = null;
                    string domainName = "AppDomainGroup-group.com.apple.notes";
                    if (mbFileRecords != null && mbFileRecords.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(name))
                        {
                            // When a name is given, the record path must contain both identifier
                            // and name.
                            mbFile = mbFileRecords.Find(m => m.Domain == domainName && m.Path.Contains(identifier) && m.Path.Contains(name));
                        }
                        else
                        {
                            mbFile = mbFileRecords.Find(m => m.Domain == domainName && m.Path.Contains(identifier));
                        }
                    }
                    // A path is built only when a record was found and both its key and
                    // currentPath are non-empty.
                    if (mbFile != null && !string.IsNullOrEmpty(mbFile.key) && !string.IsNullOrEmpty(currentPath))
                    {
                        sourceNotePath = Path.Combine(currentPath, mbFile.key);
                    }
                }
            }
            return sourceNotePath;
        }

        /// <summary>
        /// Reads every ZNOTE row with its body through dbConnection and adds notes whose title is
        /// not yet in NoteItemList. The left join keeps notes that have no body row, and their
        /// content becomes "".
        /// </summary>
        private void QueryLastVersionNoteData()
        {
            LogMessager.WriteInfo("QueryLastVersionNoteData method start query note data.");
            // IFNULL turns a missing creation date into 0. The ordinals 3 and 4 read below depend
            // on this column order.
            string querySql = "SELECT A.Z_PK,ZDELETEDFLAG,ZTITLE,IFNULL(ZCREATIONDATE,0),ZMODIFICATIONDATE,ZCONTENT FROM ZNOTE AS A left join ZNOTEBODY AS B on A.ZBODY = B.Z_PK";
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    command.CommandText = querySql;
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // CheckSuspendThread can hold the loop while paused. IsSkip ends
                            // reading early but keeps the notes already added.
                            CheckSuspendThread();
                            if (IsSkip)
                            {
                                break;
                            }
                            NoteModel noteModelVM = new NoteModel();
                            int rowId = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;

                            string title = reader["ZTITLE"] != DBNull.Value ? reader["ZTITLE"].ToString() : "";
                            if (!string.IsNullOrEmpty(title))
                            {
                                // The trimmed title, with line breaks removed, is the key for
                                // duplicate checks.
                                title = title.Trim().Replace("\n", "").Replace("\r", "");
                            }
                            // A row whose title already exists in NoteItemList is dropped. This
                            // includes a second note whose title is empty.
                            var noteFind = NoteItemList.Where(n => n.Title == title);
                            if (noteFind == null || noteFind.Count() <= 0)
                            {
                                try
                                {
                                    // A null date is stored as 0. ConvertDecimalDateTimeToString
                                    // turns each numeric date into display text.
                                    double createDate = reader.IsDBNull(3) ? 0 : reader.GetDouble(3);
                                    double modifyDate = reader.IsDBNull(4) ? 0 : reader.GetDouble(4);
                                    string content = reader["ZCONTENT"] != DBNull.Value ? reader["ZCONTENT"].ToString() : "";
                                    noteModelVM.RowId = rowId;
                                    noteModelVM.CreatDate = createDate;
                                    noteModelVM.ModifyDate = modifyDate;
                                    noteModelVM.Title = title;
                                    noteModelVM.Content = content;
                                    noteModelVM.NoteCreateTime = CommonTool.ConvertDecimalDateTimeToString(createDate);
                                    noteModelVM.ModifyDateText = CommonTool.ConvertDecimalDateTimeToString(modifyDate);

                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo("Get Note createTime error.");
                                    // If reading the dates or content fails, the whole row is
                                    // skipped rather than added with partial data.
                                    continue;
                                }
                                int deleteFlag = reader["ZDELETEDFLAG"] != DBNull.Value ? Convert.ToInt32(reader["ZDELETEDFLAG"]) : 0;
                                // Only a flag value of exactly 1 marks the note as deleted.
                                if (deleteFlag == 1)
                                {
                                    noteModelVM.IsDeleteData = true;
                                }
                                // A note whose title and content are both empty is neither stored
                                // nor reported.
                                if (!string.IsNullOrEmpty(noteModelVM.Title) || !string.IsNullOrEmpty(noteModelVM.Content))
                                {
                                    NoteItemList.Add(noteModelVM);

                                    if (AnalysisProgressEvent != null)
                                    {
                                        AnalysisProgressEvent(noteModelVM);
                                    }
                                }

                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the whole read, and notes added before it stay in the list.
                LogMessager.WriteInfo(string.Format("query low note failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Runs the caller's SQL, which must return a ZDATA column. Each blob is decoded with
        /// NoteDataManager.AnalysisNoteData, and each non-empty text becomes a deleted note that
        /// has no stored dates.
        /// </summary>
        private void QueryDeletaCachesData(string querySql)
        {
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    command.CommandText = querySql;
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CheckSuspendThread();
                            if (IsSkip)
                            {
                                break;
                            }

                        object z_dataObj = reader["ZDATA"];
                        // A null, DBNull or text ZDATA is not byte[], so the row is skipped.
                        if (z_dataObj != null && z_dataObj is byte[])
                        {

                            string noteContent = NoteDataManager.AnalysisNoteData(z_dataObj as byte[], true);

                            if (!string.IsNullOrEmpty(noteContent))
                            {
                                NoteModel noteModelVM = new NoteModel();

                                //deleted note
                                noteModelVM.IsDeleteData = true;
                                // The title keeps the first 100 characters and the snippet the
                                // first 240. For example, 300 characters of content give a
                                // 100-character title, a 240-character snippet and the full
                                // 300-character Content. Line breaks are removed only from the
                                // title and the snippet.
                                string noteTitleText = noteContent.Length > 100 ? noteContent.Substring(0, 100) : noteContent;
                                string noteSnippetText = noteContent.Length > 240 ? noteContent.Substring(0, 240) : noteContent;
                                noteModelVM.Title = noteTitleText.Replace("\n", "").Replace("\r", "");
                                noteModelVM.NoteSnippet = noteSnippetText.Replace("\n", "").Replace("\r", "");


                                noteModelVM.Content = noteContent;
                                // This source has no dates, so the current time fills both the
                                // numeric dates and the UTC text dates.
                                noteModelVM.CreatDate = ToolsBag.Tool.Tools.ConvertCurrentToHightTime();
                                noteModelVM.ModifyDate= ToolsBag.Tool.Tools.ConvertCurrentToHightTime();
                                noteModelVM.NoteCreateTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                                noteModelVM.ModifyDateText = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                                // Duplicates are found by exact content equality against live and
                                // deleted notes. The same text found in two cache rows is
                                // therefore added only once.
                                NoteModel findsame = this.NoteItemList.Find(d => d.Content == noteModelVM.Content);
                               
                                NoteModel findDelete = this.NoteDelItemList.Find(d => d.Content == noteModelVM.Content);

                                if (findsame == null && findDelete == null)
                                {

                                    if (!string.IsNullOrEmpty(noteModelVM.Title) || !string.IsNullOrEmpty(noteModelVM.Content))
                                    {
                                        NoteDelItemList.Add(noteModelVM);
                                        if (AnalysisProgressEvent != null)
                                        {
                                            AnalysisProgressEvent(noteModelVM);
                                        }
                                    }
                                }
                            }
                        }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and deleted notes added before the failure are kept.
                LogMessager.WriteInfo(string.Format("query deleted note failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Runs the caller's SQL, which must supply ZDATA, Z_PK, ZSNIPPET and ZTITLE1 by name, with
        /// the creation and modification dates at ordinals 4 and 5. Decoded blobs become deleted
        /// notes carrying their stored metadata.
        /// </summary>
        private void QueryDeletedData(string querySql)
        {
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    command.CommandText = querySql;
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CheckSuspendThread();
                            if (IsSkip)
                            {
                                break;
                            }

                            object z_dataObj = reader["ZDATA"];
                            if (z_dataObj != null && z_dataObj is byte[])
                            {

                                // The Unicode object replacement character and "\n" are stripped
                                // before the emptiness check and the duplicate check, while "\r"
                                // is kept.
                                string noteContent = NoteDataManager.AnalysisNoteData(z_dataObj as byte[], true).Replace("\uFFFC", "").Replace("\n", "");

                                if (!string.IsNullOrEmpty(noteContent))
                                {
                                    NoteModel noteModelVM = new NoteModel();

                                    noteModelVM.Content = noteContent;

                                    

                                    if (string.IsNullOrEmpty(noteModelVM.Content))
                                    {
                                        noteModelVM.Content = noteModelVM.Title;
                                    }
                                    noteModelVM.IsDeleteData = true;

                                    // Null columns default to 0 or an empty string, so a row with
                                    // a blob but missing metadata is still kept.
                                    int rowId = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                                    string snippet = reader["ZSNIPPET"] != DBNull.Value ? reader["ZSNIPPET"].ToString() : "";
                                    string title = reader["ZTITLE1"] != DBNull.Value ? reader["ZTITLE1"].ToString() : "";



                                    // These are read by position, so the caller's select list must
                                    // put the dates in columns 4 and 5.
                                    double createDate = reader.IsDBNull(4) ? 0 : reader.GetDouble(4);
                                    double modifyDate = reader.IsDBNull(5) ? 0 : reader.GetDouble(5);
                                    noteModelVM.CreatDate = createDate;
                                    noteModelVM.ModifyDate = modifyDate;
                                    noteModelVM.RowId = rowId;
                                    noteModelVM.NoteSnippet = snippet;
                                    noteModelVM.Title = !string.IsNullOrEmpty(title) ? title : "";
                                    noteModelVM.NoteCreateTime = CommonTool.ConvertDecimalDateTimeToString(createDate);
                                    noteModelVM.ModifyDateText = CommonTool.ConvertDecimalDateTimeToString(modifyDate);
                                    // Matching compares the stripped content exactly. A stored
                                    // note counts as a duplicate only if its Content is identical
                                    // character for character.
                                    NoteModel findsame = this.NoteItemList.Find(d => d.Content == noteModelVM.Content);
                                    NoteModel findDelete = this.NoteDelItemList.Find(d => d.Content == noteModelVM.Content);


                                    if (findsame == null && findDelete == null)
                                    { 


                                        if (!string.IsNullOrEmpty(noteModelVM.Title) || !string.IsNullOrEmpty(noteModelVM.Content))
                                        {
                                            NoteDelItemList.Add(noteModelVM);
                                            if (AnalysisProgressEvent != null)
                                            {
                                                AnalysisProgressEvent(noteModelVM);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and notes added before the failure stay in NoteDelItemList.
                LogMessager.WriteInfo(string.Format("query deleted note failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Looks up ZLOCALVERSIONDATE for the note id in ZICCLOUDSTATE. It returns "" when no row
        /// matches or the query fails, and if several rows match, the last one read wins.
        /// </summary>
        private string QueryLOCALVERSIONDATE(int noteID)
        {
            string notelocalTime = "";
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    // noteID is an int, so the concatenation can only add a numeric literal to the
                    // SQL.
                    command.CommandText = "SELECT ZLOCALVERSIONDATE FROM ZICCLOUDSTATE WHERE ZCLOUDSYNCINGOBJECT=" + noteID.ToString();
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {

                            double notelocalDate = reader.IsDBNull(0) ? 0 : reader.GetDouble(0);
                            // A value at or below 0.001, including a null read as 0, falls back to
                            // the current UTC time as a long time string with no date part.
                            if (notelocalDate > 0.001)
                            {
                                notelocalTime = CommonTool.ConvertDecimalDateTimeToString(notelocalDate);
                            }
                            else
                            {
                                notelocalTime = DateTime.UtcNow.ToLongTimeString();
                            }


                        }

                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("QueryLOCALVERSIONDATE method failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
            return notelocalTime;
        }

        /// <summary>
        /// Turns CRLF-separated text into div blocks. For example, "a\r\nb" becomes
        /// "a&lt;/div&gt;&lt;div&gt;b", then "a&lt;/div&gt;&lt;div&gt;b&lt;/div&gt;", then
        /// "a&lt;div&gt;b&lt;/div&gt;" once the first closing tag is removed. Text without CRLF
        /// comes back unchanged, and null or empty input gives "".
        /// </summary>
        private string CovertNoteContent(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("\r\n", "</div><div>");
                if (str.Contains("</div><div>"))
                {
                    // str.Count() is the LINQ character count, the same as Length, so the closing
                    // tag is appended at the end.
                    str = str.Insert(str.Count(), "</div>");
                    str = str.Remove(str.IndexOf("</div>"), 6);
                    // Empty lines become br blocks. For example, "a\r\n\r\nb" ends as
                    // "a<div><br></div><div>b</div>".
                    str = str.Replace("<div></div>", "<div><br></div>");
                }
                return str;
            }
            return "";
        }

        /// <summary>
        /// Returns default(T) without querying: null for reference types and the zero value for
        /// value types.
        /// </summary>
        public override T QueryCompareSimplifyData<T>() 
        {
            return default(T);
        }

        /// <summary>
        /// Opens dbPath and targets the zdata column of ZICNOTEDATA. It returns false when the
        /// database cannot be opened, or when the zdata column lookup leaves tableDelModels null or
        /// empty.
        /// </summary>
        public override bool QueryCareTableModel() 
        {
            LogMessager.WriteInfo("QueryCareTableModel method start.object:note");
            bool isSuccess = true;
            if (this.OpenDBCon(this.dbPath, true))
            {
                List<string> tableColumns = new List<string>();
                tableColumns.Add("zdata");

                // tableName has to be set first, because CreateCareColumn and
                // QueryTableColumnIndex both read it.
                tableName = "ZICNOTEDATA";
                if (this.CreateCareColumn(tableColumns))
                {
                    List<string> toColumns = new List<string>();
                    toColumns.Add("zdata");
                    tableDelModels = this.QueryTableColumnIndex(toColumns, this.tableName);
                    if (tableDelModels == null || tableDelModels.Count == 0)
                    {
                        isSuccess = false;
                    }
                }

                // The connection is closed before returning in both outcomes.
                this.CloseDBCon(true);
                return isSuccess;

            }
            return false;
        }

        /// <summary>
        /// Works like QueryCareTableModel but targets ZNOTEBODY in dbPath. It records z_opt, zowner
        /// and zcontent as care columns and keeps the zcontent index model in tableDelModels.
        /// </summary>
        public bool QueryLastCareTableModel()
        {
            LogMessager.WriteInfo("QueryCareTableModel method start.object:note");
            bool isSuccess = true;
            if (this.OpenDBCon(this.dbPath, true))
            {
                List<string> tableColumns = new List<string>();
                tableColumns.Add("z_opt");
                tableColumns.Add("zowner");
                tableColumns.Add("zcontent");


                tableName = "ZNOTEBODY";
                if (this.CreateCareColumn(tableColumns))
                {

                    List<string> toColumns = new List<string>();
                    toColumns.Add("zcontent");
                    tableDelModels = this.QueryTableColumnIndex(toColumns, this.tableName);
                    if (tableDelModels == null || tableDelModels.Count == 0)
                    {
                        isSuccess = false;
                    }
                }
                this.CloseDBCon(true);
                return isSuccess;
            }
            return false;
        }

        /// <summary>
        /// Same as QueryLastCareTableModel, except that it opens dblastPath instead of dbPath.
        /// </summary>
        public bool QueryLowCareTableModel()
        {
            LogMessager.WriteInfo("QueryCareTableModel method start.object:note");
            bool isSuccess = true;
            if (this.OpenDBCon(this.dblastPath, true))
            {
                List<string> tableColumns = new List<string>();
                tableColumns.Add("z_opt");
                tableColumns.Add("zowner");
                tableColumns.Add("zcontent");
                           

                tableName = "ZNOTEBODY";
                if (this.CreateCareColumn(tableColumns))
                {
                    List<string> toColumns = new List<string>();
                    toColumns.Add("zcontent");
                    tableDelModels = this.QueryTableColumnIndex(toColumns, this.tableName);
                    if (tableDelModels == null || tableDelModels.Count == 0)
                    {
                        isSuccess = false;
                    }
                }
                this.CloseDBCon(true);
                return isSuccess;
            }
            return false;
        }

        /// <summary>
        /// 创建关心的字段：tableName中这些列的索引
        /// </summary>
        private bool CreateCareColumn(List<string> careColumn)
        {
            // A null or empty list fails at once, without querying the table.
            if (careColumn == null || careColumn.Count == 0)
            {
                return false;
            }
            // The returned Cid values are stored in careColumnArray in the order
            // QueryTableColumnIndex returns them, and careLen holds their count.
            List<TableModel> tableModel = QueryTableColumnIndex(careColumn, this.tableName);
            if (tableModel == null || tableModel.Count == 0)
            {
                return false;
            }
            List<int> supportColumnList = new List<int>();
            foreach (TableModel thisColumn in tableModel)
            {
                supportColumnList.Add(thisColumn.Cid);
            }
            this.careColumnArray = supportColumnList.ToArray();
            this.careLen = supportColumnList.Count;
            return true;
        }

        #region Source data

        /// <summary>
        /// Stores the source version and, for major 9 and above, checks the note format with
        /// CheckiOSNotIsNewVersion. Below 9, _sourceIsNewNote keeps whatever value it already had.
        /// The format and the version then choose the database file paths.
        /// </summary>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            LogMessager.WriteInfo("---------Get note backup info----------");
            this._sourceVersion = sourceVersion;
            if (this._sourceVersion.Major >= 9)
            {
                this._sourceIsNewNote = CheckiOSNotIsNewVersion(sourcebackupPath, false);
            }

            bool ret = false;
            if (_sourceIsNewNote)
            {
                // The new format uses this fixed key for sourceDBPath and the other fixed key for
                // sourceLastDBPath, so both databases are reachable.
                this.sourcedbKeyName = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
                if (this._sourceVersion.Major >= 10)
                {
                    // From major 10 on, files sit in a subfolder named after the key's first two
                    // characters, as in sourcebackupPath\4f\4f98687d...; earlier versions keep
                    // them flat.
                    string filename = sourcedbKeyName.Substring(0, 2);
                    string dir = Path.Combine(sourcebackupPath, filename);
                    this.sourceDBPath = Path.Combine(dir, sourcedbKeyName);

                    string filenamelast = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c".Substring(0, 2);
                    string dirlast = Path.Combine(sourcebackupPath, filenamelast);
                    this.sourceLastDBPath = Path.Combine(dirlast, "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c");
                }
                else
                {
                    this.sourceDBPath = Path.Combine(sourcebackupPath, sourcedbKeyName);
                    this.sourceLastDBPath = Path.Combine(sourcebackupPath, "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c");
                }
                if (!string.IsNullOrEmpty(this.sourceDBPath) || !string.IsNullOrEmpty(this.sourceLastDBPath))
                {
                    ret = true;
                }
            }
            else
            {
                // The older format reads its main database from the key that the new format uses
                // for sourceLastDBPath.
                this.sourcedbKeyName = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";

                if (this._sourceVersion.Major >= 10)
                {
                    string filename = sourcedbKeyName.Substring(0, 2);
                    string dir = Path.Combine(sourcebackupPath, filename);
                    this.sourceDBPath = Path.Combine(dir, sourcedbKeyName);
                }
                else
                {
                    this.sourceDBPath = Path.Combine(sourcebackupPath, sourcedbKeyName);
                    this.sourceLastDBPath = Path.Combine(sourcebackupPath, "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c");
                }
                if (!string.IsNullOrEmpty(this.sourceDBPath))
                {
                    ret = true;
                }
            }
            return ret;
        }
        #endregion

    }

}

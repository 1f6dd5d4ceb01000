/*
 * Reads bookmark rows from a backup's SQLite bookmarks database, recovers deleted bookmark
 * records, and writes either kind into a target bookmarks database. An Init method must first set
 * dbPath. QueryDataBaseData then fills BookmarkList from live rows. QueryDataBaseDelData hands the
 * deleted-record scan to DelDataSingleStand, which calls GetResultJson back with JSON that becomes
 * BookmarkDelItemList entries, deduplicated against both lists. For a merge, GetSourceBackupInfo
 * sets sourceDBPath and the source version, and InsertRecoverData copies the chosen rows and their
 * ancestor folders into dbPath in one transaction, remapping parent ids; InsertRecovertDeletedData
 * instead places deleted items under one newly created folder. Column lists and insert statements
 * follow the source and target major versions, and SuccessCount, RepeatCount and DelSuccessCount
 * report the outcome.
 */
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace SqliteDAO.DeviceData
{
    public class BookmarkDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Public instance properties of BookmarkModel, read again in GetResultJson for each
        /// matched column to find the property a recovered column maps to.
        /// </summary>
        PropertyInfo[] properties;

        /// <summary>
        /// Major version of the database at dbPath. It picks the insert statement and which
        /// version-only columns get bound on every write, and drives the 10-or-later flag in
        /// InitNormalDataBase.
        /// </summary>
        private Version _iOSVersion;
        /// <summary>
        /// Major version of the source backup, set by GetSourceBackupInfo. InsertBookmarkRecord
        /// reads its Major directly to choose the source column list, so it must be set before
        /// InsertRecoverData runs.
        /// </summary>
        public Version _sourceVersion;

        /// <summary>
        /// Live bookmarks found by QueryDataBaseData, at most one per non-empty URL. The list is
        /// kept across calls, so a later query only adds URLs not already present. GetResultJson
        /// also searches it to drop deleted records that still exist live.
        /// </summary>
        public List<BookmarkModel> BookmarkList { get; set; }

        /// <summary>
        /// Deleted records rebuilt by GetResultJson. A record is added only when neither this list
        /// nor BookmarkList already has the same URL, plus the same title when the recovered title
        /// is not empty.
        /// </summary>
        public List<BookmarkModel> BookmarkDelItemList { get; set; }
        public List<BookmarkModel> AddBookmarkItemList { get; set; }

        /// <summary>
        /// Signature of the callback raised once for each bookmark as it is added to BookmarkList
        /// or BookmarkDelItemList, in the order the rows are found.
        /// </summary>
        public delegate void AnalysisProgressHanlder(BookmarkModel bookmarkItem);
        /// <summary>
        /// record analysis progress event
        /// </summary>
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        /// <summary>
        /// File name of the bookmarks database inside the backup; InitNormalDataBase passes it to
        /// BackupChangeDataBase, and GetSourceBackupInfo builds sourceDBPath from the same literal.
        /// </summary>
        public string dbKeyName;

        /// <summary>
        /// Target database: read by both queries and written by both insert paths.
        /// </summary>
        public string dbPath = "";
        /// <summary>
        /// Source backup database opened read-side by InsertRecoverData; only GetSourceBackupInfo
        /// sets it.
        /// </summary>
        public string sourceDBPath = "";

        /// <summary>
        /// Ancestor ids gathered by ExcuteQueryParent. The list lives as long as the instance and
        /// nothing here empties it, so GetParentId hands back this same list with every ancestor
        /// found so far; GetAllBookmarksId skips ids it already holds.
        /// </summary>
        List<int> parentIds = new List<int>();
        public BookmarkDataDAL(Version iOSVersion)
        {
            // The version is stored as given and may be null. InitNormalDataBase tolerates null,
            // but the insert paths read its Major directly, so writing needs a real version.
            this._iOSVersion = iOSVersion;
        }
        #region IDataBase Member

        public bool InitNormalDataBase(string backupPath)
        {
            // Fixed file name of the bookmarks database in the backup layout, stored for
            // BackupChangeDataBase.
            this.dbKeyName = "d1f062e2da26192a6625d968274bfda8d07821e4";

            // A null version skips this step and leaves isOverTenVersion at whatever value it
            // already held. Example: 9.3 sets the flag false; 10.0 or 12.4 sets it true.
            if (this._iOSVersion != null)
            {
                if (this._iOSVersion.Major >= 10)
                {
                    this.isOverTenVersion = true;
                }
                else
                    this.isOverTenVersion = false;
            }

            // BackupChangeDataBase resolves the bookmark database under backupPath by type and
            // file name.
            dbPath = BackupChangeDataBase(DBTypeEnum.Bookmark, backupPath, dbKeyName);
            // Success needs a non-empty path that also exists on disk. A null or empty result, or
            // a missing file, returns false even though dbPath has been overwritten.
            if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
                return true;
            else
                return false;
        }

        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            // A null map returns false and leaves dbPath unchanged.
            if (dictPath == null)
                return false;

            // Only the Bookmark entry is used. Its path is taken as is, with no check on disk,
            // unlike InitNormalDataBase.
            if (dictPath.ContainsKey(DBTypeEnum.Bookmark))
            {
                dbPath = dictPath[DBTypeEnum.Bookmark];
                return true;
            }
            return false;
        }
        /// <summary>
        /// query normal data
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseData()
        {
            // The list is created only when null. Rows from an earlier call therefore remain, and
            // their URLs stop the same rows from being added twice.
            if (BookmarkList == null)
            {
                BookmarkList = new List<BookmarkModel>();
            }

            LogMessager.WriteInfo("---------Query Bookmark Data-----------");
            // The database is opened with the true flag, the same connection the insert methods
            // write through. If the open fails, the method still logs and returns true, leaving
            // the list empty or unchanged.
            if (OpenDBCon(dbPath, true))
            {
                // A database without a bookmarks table yields no rows, but the connection is still
                // closed and the result is true.
                if (this.CheckTableExist("bookmarks"))
                {
                    var executeSqlStr = "select id,parent,type,title,url,order_index from bookmarks";
                    using (SQLiteCommand cmd = new SQLiteCommand(executeSqlStr, this.dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // The pause and skip checks run once per row. A skip stops
                                    // reading, and the rows already added stay in BookmarkList.
                                    this.CheckSuspendThread();

                                    if (this.IsSkip)
                                        break;
                                    BookmarkModel data = new BookmarkModel();
                                    data.Url = reader["url"] != DBNull.Value ? reader["url"].ToString() : "";
                                    // Rows with a null or empty url are dropped, which leaves out
                                    // folders that have no URL. A URL already in BookmarkList is
                                    // also dropped, so when several rows share a URL only the
                                    // first one read is kept.
                                    if (!string.IsNullOrEmpty(data.Url))
                                    {
                                        var temp = this.BookmarkList.Find(delegate (BookmarkModel b) { return b.Url == data.Url; });
                                        if (temp == null)
                                        {
                                            // Column 2 of this select is type. Only type 0 counts
                                            // as a leaf; a null type or any other value marks a
                                            // folder. Example: type 1 gives IsFolder true.
                                            if (reader["type"] != DBNull.Value && reader.GetInt32(2) == 0)
                                                data.IsFolder = false;
                                            else
                                                data.IsFolder = true;

                                            // A null id or order_index falls back to 0.
                                            data.RowId = reader["id"] != DBNull.Value ? Convert.ToInt32(reader["id"]) : 0;
                                            data.Position = reader["order_index"] != DBNull.Value ? Convert.ToInt32(reader["order_index"]) : 0;
                                            data.Title = reader["title"] != DBNull.Value ? reader["title"].ToString() : "";
                                            // Parent is copied only when SQLite returns it as an
                                            // integer. A null or non-integer parent leaves the
                                            // model's Parent as it was created.
                                            if (reader["parent"] != DBNull.Value)
                                            {
                                                var v = reader["parent"];
                                                if (v is int || v is long)
                                                {
                                                    data.Parent = Convert.ToInt32(v);
                                                }
                                            }

                                            // Each row is added before the callback fires, so a
                                            // handler already finds it in BookmarkList.
                                            this.BookmarkList.Add(data);
                                            //add for call back
                                            if (this.AnalysisProgressEvent != null)
                                            {
                                                this.AnalysisProgressEvent(data);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Closed with the same flag it was opened with, and only on the path where the
                // open succeeded.
                this.CloseDBCon(true);

            }
            // The count logged is the whole list, including rows kept from earlier calls.
            LogMessager.WriteInfo("Get Bookmark data count:" + this.BookmarkList.Count.ToString());
            LogMessager.WriteInfo("---------Query Bookmark Datas End-----------");
            return true;
        }

        public override T QueryCompareSimplifyData<T>()
        {
            // Bookmarks supply no simplified comparison data: the result is default(T), which is
            // null for reference types.
            return default(T);
        }

        /// <summary>
        /// Prepares the base class for the deleted-record scan. It sets tableName, stores the cids
        /// of the title and url columns in careColumnArray and careLen, and stores type, title,
        /// url, Id and Position column info in tableDelModels for GetResultJson. It returns false
        /// when the database will not open or when either lookup comes back null or empty. Whenever
        /// the open succeeds, the connection is closed.
        /// </summary>
        public override bool QueryCareTableModel()
        {
            var isok = true;
            if (this.OpenDBCon(dbPath, true))
            {
                List<string> keys = new List<string>();
                keys.Add("title");
                keys.Add("url");
                // tableName is kept in the base and is also what QueryDataBaseDelData passes on to
                // QueryDelData.
                base.tableName = "bookmarks";
                var tList = base.QueryTableColumnIndex(keys, base.tableName);
                if (tList == null || tList.Count == 0)
                {
                    isok = false;
                }
                if (isok)
                {
                    // Example: if QueryTableColumnIndex returns title with cid 4 and url with cid
                    // 5, careColumnArray becomes [4, 5] and careLen is 2, in the order the lookup
                    // returned them.
                    List<int> indexs = new List<int>();
                    foreach (var item in tList)
                    {
                        indexs.Add(item.Cid);
                    }
                    base.careColumnArray = indexs.ToArray();
                    base.careLen = indexs.Count;

                    List<string> delKeys = new List<string>();
                    delKeys.Add("type");
                    delKeys.Add("title");
                    delKeys.Add("url");
                    delKeys.Add("Id");
                    delKeys.Add("Position");

                    // Each entry pairs a column's Cid with its Name. GetResultJson finds recovered
                    // columns by Cid and maps them to model properties by Name.
                    this.tableDelModels = base.QueryTableColumnIndex(delKeys, base.tableName);
                    if (this.tableDelModels == null || tableDelModels.Count == 0)
                    {
                        isok = false;
                    }
                }
                this.CloseDBCon(true);
                return isok;
            }
            return false;
        }
        /// <summary>
        /// query deleted data
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseDelData()
        {
            // Created on first use and kept across calls, like BookmarkList.
            if (this.BookmarkDelItemList == null)
            {
                BookmarkDelItemList = new List<BookmarkModel>();
            }
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query bookmark deleted datas.");
            // QueryCareTableModel must succeed first, because it sets tableName, careColumnArray,
            // careLen and tableDelModels, which the scan and the callback both depend on.
            // GetResultJson is passed as the callback that receives recovered records as JSON, and
            // QueryDelData's result is returned unchanged.
            if (this.QueryCareTableModel())
            {
                return DelDataSingleStand.CreateInstence().QueryDelData(dbPath, tableName, this.GetResultJson, base.careColumnArray, base.careLen);
            }
            return false;
        }
        /// <summary>
        /// convert json to bookmark Model.
        /// </summary>
        /// <param name="jsonString"></param>
        internal void GetResultJson(string jsonString)
        {
            // Empty input adds nothing. The JSON maps a key per recovered record to that record's
            // columns; each column has a columnIndex, and ConvertColumnHexTextToObject turns it
            // into a value.
            if (string.IsNullOrEmpty(jsonString))
                return;

            DelDataSingleStand del = DelDataSingleStand.CreateInstence();
            var jsonModels = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);

            foreach (var k in jsonModels.Keys)
            {
                // Pause and skip are checked once per record. A skip keeps the records already
                // added.
                this.CheckSuspendThread();
                if (this.IsSkip)
                    break;

                var columnList = jsonModels[k];
                var current = new BookmarkModel() { IsDeleteData = true };

                // For each wanted column from QueryCareTableModel, the recovered column with the
                // same index is looked up. A missing column, or a value that converts to null,
                // leaves that property unset.
                foreach (var item in tableDelModels)
                {
                    var tempColumn = columnList.Find(delegate (Column t)
                    {
                        return t.columnIndex == item.Cid;
                    });
                    if (tempColumn != null)
                    {
                        var tempValue = del.ConvertColumnHexTextToObject(tempColumn);
                        if (tempValue == null)
                            continue;

                        // The first public property whose PropertyMappingAttribute MatchName,
                        // lowercased, contains the column Name, lowercased, receives the value.
                        // Example: a column named url maps to a property whose MatchName includes
                        // url. Properties without the attribute, or with an empty MatchName, are
                        // passed over.
                        properties = current.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (var p in properties)
                        {
                            var atriList = p.GetCustomAttributes(typeof(PropertyMappingAttribute), true);
                            if (atriList == null || atriList.Count() == 0
                                || string.IsNullOrEmpty(((PropertyMappingAttribute)atriList[0]).MatchName)
                                || !((PropertyMappingAttribute)atriList[0]).MatchName.ToLower().Contains(item.Name.ToLower()))
                            {
                                continue;
                            }
                            else
                            {
                                try
                                {
                                    // The value is set only when CheckPropertyTypeIsEqual accepts
                                    // it, and string values go through FilterTextContent first.
                                    // Whether it is set, rejected or throws, the search stops at
                                    // the first matching property, so one column fills at most one
                                    // property.
                                    if (del.CheckPropertyTypeIsEqual(p, tempValue))
                                    {
                                        if (p.PropertyType.Name.ToLower() == "string")
                                            tempValue = CommonTool.FilterTextContent(tempValue.ToString());
                                        p.SetValue(current, tempValue, null);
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
                }
                #region process current model.
                // Only records with a recovered URL are kept. URL and title are normalized with
                // CorrectTextFormat before the duplicate checks. BookmarkList must already exist
                // here because it is searched, so QueryDataBaseData has to run before the deleted
                // scan.
                if (!string.IsNullOrEmpty(current.Url))
                {
                    current.Url = ToolsBag.Tool.Tools.CorrectTextFormat(current.Url);
                    current.Title = ToolsBag.Tool.Tools.CorrectTextFormat(current.Title);
                    BookmarkModel duplicateList;
                    BookmarkModel duplicateList_1;
                    // With a title, a duplicate needs both URL and title to match; with an empty
                    // title, the URL alone decides. Example: a recovered record (U, "") beside a
                    // live bookmark (U, "News") is dropped, while (U, "Old") beside the same live
                    // bookmark is kept.
                    if (!string.IsNullOrEmpty(current.Title))
                    {
                        duplicateList = BookmarkDelItemList.Find(b => b.Url == current.Url && current.Title == b.Title);
                        duplicateList_1 = BookmarkList.Find(b => b.Url == current.Url && current.Title == b.Title);
                    }
                    else
                    {
                        duplicateList = BookmarkDelItemList.Find(b => b.Url == current.Url);
                        duplicateList_1 = BookmarkList.Find(b => b.Url == current.Url);
                    }
                    if (duplicateList == null && duplicateList_1 == null)
                    {
                        // Added before the callback, as in QueryDataBaseData, so a handler already
                        // finds it in the list.
                        this.BookmarkDelItemList.Add(current);
                        if (AnalysisProgressEvent != null)
                        {
                            AnalysisProgressEvent(current);
                        }
                    }
                }
                #endregion
            }
            LogMessager.WriteInfo("Get deleted Bookmark data count:" + this.BookmarkDelItemList.Count.ToString());
        }
        #endregion

        /// <summary>
        /// Get sourceDBPath
        /// </summary>
        /// <param name="sourceVersion"></param>
        /// <param name="sourcebackupPath"></param>
        /// <returns></returns>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            // Builds sourceDBPath from the backup folder and the fixed file name, and stores
            // sourceVersion for the later merge. From major 10 on, the file sits in a subfolder
            // named after the first two characters of its name; earlier versions keep it directly
            // in the folder. Example: version 11.2 with folder B gives B, then the two-character
            // subfolder, then the file name. sourceVersion must not be null, and the path is not
            // checked on disk.
            LogMessager.WriteInfo("---------Get bookmark backup info----------");
            this._sourceVersion = sourceVersion;

            var result = false;
            if (_sourceVersion.Major >= 10)
            {
                var newFileName = "d1f062e2da26192a6625d968274bfda8d07821e4".Substring(0, 2);
                var backDir = Path.Combine(sourcebackupPath, newFileName);
                this.sourceDBPath = Path.Combine(backDir, "d1f062e2da26192a6625d968274bfda8d07821e4");
            }
            else
            {
                this.sourceDBPath = Path.Combine(sourcebackupPath, "d1f062e2da26192a6625d968274bfda8d07821e4");
            }
            if (!string.IsNullOrEmpty(this.sourceDBPath))
                result = true;
            return result;
        }
        /// <summary>
        /// Get all parent id
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public List<int> GetParentId(int parent)
        {
            // Walks up from parent through the source database, so sourceConnection must already
            // be open, as InsertRecoverData arranges. The list returned is the shared parentIds
            // field, not a copy, and it also holds ancestors found by earlier calls.
            ExcuteQueryParent(parent);

            return parentIds;
        }
        /// <summary>
        /// Recursive step: reads the parent of the row whose id is parent, records it once in
        /// parentIds, then repeats from that parent. It stops at a row with a null parent or when
        /// no row matches. Example: with 7 under 1 and 1 having a null parent, calling with 7 adds
        /// 1, then the call for 1 returns. The id is an int, so only digits are concatenated into
        /// the SQL.
        /// </summary>
        private void ExcuteQueryParent(int parent)
        {
            var executeSqlStr = "select parent from bookmarks where id =" + parent.ToString();
            using (var cmd = new SQLiteCommand(this.sourceConnection))
            {
                cmd.CommandText = executeSqlStr;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader["parent"] == DBNull.Value)
                            return;
                        var temp = Convert.ToInt32(reader["parent"] != DBNull.Value ? reader.GetInt32(0) : -1);
                        if (temp != -1)
                        {
                            if (!this.parentIds.Contains(temp))
                            {
                                this.parentIds.Add(temp);
                            }
                            ExcuteQueryParent(temp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the ids to copy for the chosen bookmarks: each RowId, each Parent, and, when
        /// that Parent is new to the set, every ancestor GetParentId finds, with no id listed
        /// twice. Example: items (42, parent 7) and (43, parent 7), with 7 under 1, give [42, 7, 1,
        /// 43]; the second item's parent is already present, so its ancestors are not walked again.
        /// </summary>
        private List<int> GetAllBookmarksId(List<BookmarkModel> FindDatas)
        {
            var bookmarkIds = new List<int>();
            foreach (var item in FindDatas)
            {
                if (!bookmarkIds.Contains(item.RowId))
                {
                    bookmarkIds.Add(item.RowId);
                }
                if (!bookmarkIds.Contains(item.Parent))
                {
                    bookmarkIds.Add(item.Parent);
                    var parentIds = this.GetParentId(item.Parent);
                    if (parentIds != null && parentIds.Count > 0)
                    {
                        foreach (var parent in parentIds)
                        {
                            if (!bookmarkIds.Contains(parent))
                            {
                                bookmarkIds.Add(parent);
                            }
                        }
                    }
                }
            }
            return bookmarkIds;
        }

        /// <summary>
        /// Merges the chosen source bookmarks into the target. The source is opened first, with the
        /// false flag, because GetAllBookmarksId walks ancestors through it. All inserts and the
        /// count refresh then run in one target transaction, so any failure rolls back every row
        /// and sets SuccessCount to 0. The target is closed in its branch and the source at the
        /// end.
        /// </summary>
        public void InsertRecoverData(List<BookmarkModel> keyList)
        {
            var bookmarkIds = new List<int>();

            LogMessager.WriteInfo("InsertRecoverData method,start insert compare bookmark .");
            if (OpenDBCon(sourceDBPath, false))
            {
                bookmarkIds = this.GetAllBookmarksId(keyList);
                if (this.OpenDBCon(dbPath, true))
                {
                    using (SQLiteCommand sourceCmd = new SQLiteCommand(this.sourceConnection))
                    {
                        using (SQLiteCommand targetCmd = new SQLiteCommand(this.dbConnection))
                        {
                            using (SQLiteTransaction trans = targetCmd.Connection.BeginTransaction())
                            {
                                try
                                {
                                    StringBuilder neatSqlStr = new StringBuilder();

                                    // The id list becomes a WHERE clause appended to the version's
                                    // SELECT. Example: [42, 7, 1] gives where id in (42,7,1). An
                                    // empty list leaves the clause empty, so every source row is
                                    // read.
                                    if (bookmarkIds.Count > 0)
                                    {
                                        neatSqlStr.Append(" where ");
                                        neatSqlStr.Append("id ");
                                        neatSqlStr.Append("in ");
                                        neatSqlStr.Append('(');
                                        int index = 0;
                                        foreach (var id in bookmarkIds)
                                        {
                                            neatSqlStr.Append(id);
                                            if (index != bookmarkIds.Count - 1)
                                            {
                                                neatSqlStr.Append(',');
                                            }
                                            index++;
                                        }
                                        neatSqlStr.Append(')');
                                    }
                                    var addBookIds = this.InsertBookmarkRecord(neatSqlStr.ToString(), sourceCmd, targetCmd);

                                    // The built-in folders' child counts are refreshed after the
                                    // inserts and before the commit, so they include the new rows.
                                    this.UpDateBookmarkNumChildrenColumn(targetCmd);
                                    trans.Commit();
                                }
                                catch (Exception ex)
                                {
                                    this.SuccessCount = 0;
                                    LogMessager.WriteInfo("----Error----:Merge insert bookmark error:" + ex.StackTrace.ToString() + ex.Message);
                                    trans.Rollback();
                                }
                            }
                        }
                    }
                    this.CloseDBCon(true);
                }
            }
            this.CloseDBCon(false);
            LogMessager.WriteInfo("InsertRecoverData method,insert compare bookmark end .");
        }

        /// <summary>
        /// inert bookmark_title_records table all row datas.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertBookmarkTitleWordsRecord(int item, int newID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIosVersion)
        {
            //query all bookmark data which comparation
            sourceCmd.CommandText = "SELECT word, word_index FROM bookmark_title_words where bookmark_id=@bookmark_id;";
            // Copies the bookmark_title_words rows of source bookmark item into the target under
            // newID, keeping each word and word_index. Both commands are shared with the caller,
            // so their CommandText is replaced here.
            targetCmd.CommandText = "insert into bookmark_title_words(bookmark_id,word,word_index)values(@bookmark_id,@word,@word_index)";
            sourceCmd.Parameters.AddWithValue("@bookmark_id", item);
            using (var reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    targetCmd.Parameters.AddWithValue("@bookmark_id", newID);
                    targetCmd.Parameters.AddWithValue("@word", reader["word"]);
                    targetCmd.Parameters.AddWithValue("@word_index", reader["word_index"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// insert bookmarks table data
        /// </summary>
        /// <param name="bookmarkList"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertBookmarksTable(List<BookmarkModel> bookmarkList, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            try
            {
                var sourceSql = "select id from bookmarks where title='Root' and parent is null";
                targetCmd.CommandText = sourceSql;
                var RootID = Convert.ToInt32(targetCmd.ExecuteScalar());
                foreach (var item in bookmarkList)
                {
                    using (var reader = sourceCmd.ExecuteReader())
                    {
                        do
                        {
                        }
                        while (reader.Read());
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("----Error----:MergeNoteHightToHight insert note error:" + ex.StackTrace.ToString() + ex.Message);
            }
        }
        /// <summary>
        /// Copies the source rows selected by sqlStr into the target and returns the new ids of the
        /// folders it inserted. For each row it skips rows already in the target, maps the source
        /// parent to a target id, binds every column, and inserts with the statement that fits the
        /// target version. Afterwards each new folder's num_children is recomputed.
        /// </summary>
        private List<int> InsertBookmarkRecord(string sqlStr, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {

            int insertedID = -1;
            var ids = new List<int>();
            StringBuilder novel_3_sqlStr = new StringBuilder();
            // Column lists by source version: the first, for major 7 and later, ends with syncable
            // and web_filter_status; the second, for 6, drops those two; the third, for 5, also
            // drops local_attributes, locally_added and archive_status. In all three, id is index
            // 0, parent 2, type 3 and last_modified 14, and the index reads below depend on that.
            novel_3_sqlStr.Append("SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status FROM bookmarks");
            StringBuilder iOS5_6_sqlStr = new StringBuilder();
            iOS5_6_sqlStr.Append("SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status FROM bookmarks");
            StringBuilder iOS5_sqlStr = new StringBuilder();
            iOS5_sqlStr.Append("SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, fetched_icon, icon, dav_generation FROM bookmarks");
            // Insert statements by target version, each with a matching column set. id is left out
            // so the target assigns new row ids.
            string S7_insertDataSql = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status )values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status, @syncable, @web_filter_status )";
            string iOS6_insertDataSql = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status )
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status)";
            string iOS5_insertDataSql = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes,fetched_icon, icon, dav_generation)
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key,@sync_data, @added, @deleted, @extra_attributes, @fetched_icon, @icon, @dav_generation)";
            //get source compare rootIds
            string sourceIdTitleSql = "select id,title from bookmarks where title='Root' or title='BookmarksBar' or title='com.apple.ReadingList' or title='com.apple.FrequentlyVisitedSites'";
            // Ids and titles of the built-in folders (Root, the bookmarks bar, the reading list
            // and the frequently visited list) are read from both sides. A source parent that is
            // one of these can then be mapped to the target folder with the same title, whatever
            // id it has there.
            sourceCmd.CommandText = sourceIdTitleSql;
            Dictionary<int, string> sourceIdSecTitles = new Dictionary<int, string>();
            using (var reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    sourceIdSecTitles.Add(reader.GetInt32(0), reader["title"].ToString());
                }
            }
            //get target compare rootIds
            string targetIdTitleSql = "select id,title from bookmarks where title='Root' or title='BookmarksBar' or title='com.apple.ReadingList' or title='com.apple.FrequentlyVisitedSites'";
            targetCmd.CommandText = targetIdTitleSql;
            Dictionary<int, string> targetIdSecTitles = new Dictionary<int, string>();
            using (var reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (reader["title"].ToString() == "Root")
                    {
                        var tempID = reader.GetInt32(0);
                    }
                    // Each target built-in folder is keyed by its id, and its title is the value
                    // matched against the source titles.
                    targetIdSecTitles.Add(reader.GetInt32(0), reader["title"].ToString());
                }
            }

            // The source SELECT is chosen by _sourceVersion, with the id filter appended; majors
            // 5, 6 and 7 or later each select one list.
            if (_sourceVersion.Major >= 7)
            {
                sourceCmd.CommandText = novel_3_sqlStr.Append(sqlStr).ToString();
            }
            if (_sourceVersion.Major == 6)
            {
                sourceCmd.CommandText = iOS5_6_sqlStr.Append(sqlStr).ToString();
            }
            if (_sourceVersion.Major == 5)
            {
                sourceCmd.CommandText = iOS5_sqlStr.Append(sqlStr).ToString();
            }
            //save source folders (type is 1) to use their new id as parent in target database.
            //key:sourceID ,  value:targetID.
            Dictionary<int, int> specialIdDic = new Dictionary<int, int>();
            using (var reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Rows with a null parent, such as Root itself, are not copied.
                    if (reader["parent"] != DBNull.Value)
                    {
                        var title = reader["title"].ToString();
                        // Apostrophes are stripped only from the title used in the duplicate
                        // lookup; the row is inserted with its original title.
                        title = title.Replace("'", "");
                        var sourceParentID = -1;
                        long specialID = -1;
                        // Column 3 is type in every SELECT above, so specialID holds the row's
                        // type, and column 2 is parent. If reading type throws, for example on a
                        // null type, the error is logged and both values stay -1, because parent
                        // is read after type.
                        try
                        {
                            specialID = reader.GetInt64(3);
                            sourceParentID = Convert.ToInt32(reader["parent"] != DBNull.Value ? reader.GetInt32(2) : -1);
                        }
                        catch (Exception ex)
                        {
                            ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                        }
                        // A target row with the same type, title and parent value counts as
                        // already present, so nothing is inserted and RepeatCount grows. type and
                        // parent are integers formatted into the SQL text, while the title is
                        // bound as a parameter.
                        var queryDataSql = string.Format("select id from bookmarks where type={0} and title=@query_title and parent={1}", specialID, sourceParentID);
                        targetCmd.CommandText = queryDataSql;
                        targetCmd.Parameters.AddWithValue("@query_title", title);
                        if (targetCmd.ExecuteScalar() == null)
                        {
                            targetCmd.Parameters.AddWithValue("@special_id", reader["special_id"]);
                            var targetTempID = -1;
                            // Example: source parent 2 is the bookmarks bar in the source, and the
                            // bookmarks bar has id 5 in the target, so @parent becomes 5.
                            if (sourceIdSecTitles.Keys.Contains(sourceParentID))
                            {
                                foreach (var item in targetIdSecTitles)
                                {
                                    if (sourceIdSecTitles[sourceParentID] == item.Value)
                                    {
                                        targetTempID = item.Key;
                                        break;
                                    }
                                }
                            }
                            if (targetTempID != -1)
                            {
                                targetCmd.Parameters.AddWithValue("@parent", targetTempID);
                            }
                            else
                            {
                                // Any other parent is looked up among folders already inserted in
                                // this pass. This depends on the source returning a parent folder
                                // before its children. When the parent is not among them, or no
                                // folder has been inserted yet, the parent falls back to 0.
                                if (specialIdDic.Count > 0)
                                {
                                    foreach (var item in specialIdDic)
                                    {
                                        if (item.Key == sourceParentID)
                                        {
                                            targetCmd.Parameters.AddWithValue("@parent", item.Value);
                                            break;
                                        }
                                    }
                                    if (!specialIdDic.ContainsKey(sourceParentID))
                                    {
                                        // 0 is bound only when the loop above found no inserted
                                        // folder for this parent.
                                        targetCmd.Parameters.AddWithValue("@parent", 0);
                                    }
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@parent", 0);
                                }
                            }

                            targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                            targetCmd.Parameters.AddWithValue("@title", reader["title"]);
                            targetCmd.Parameters.AddWithValue("@url", reader["url"]);
                            targetCmd.Parameters.AddWithValue("@num_children", reader["num_children"]);
                            targetCmd.Parameters.AddWithValue("@editable", reader["editable"]);
                            targetCmd.Parameters.AddWithValue("@deletable", reader["deletable"]);
                            targetCmd.Parameters.AddWithValue("@hidden", reader["hidden"]);
                            targetCmd.Parameters.AddWithValue("@hidden_ancestor_count", reader["hidden_ancestor_count"]);
                            targetCmd.Parameters.AddWithValue("@order_index", reader["order_index"]);
                            targetCmd.Parameters.AddWithValue("@external_uuid", reader["external_uuid"]);
                            targetCmd.Parameters.AddWithValue("@read", reader["read"]);
                            //support iOS10.2.Because insert timestamp not 0
                            targetCmd.Parameters.AddWithValue("@last_modified", reader.GetValue(14) == DBNull.Value ? reader.GetValue(14) : reader.GetDouble(14));
                            targetCmd.Parameters.AddWithValue("@server_id", reader["server_id"]);
                            targetCmd.Parameters.AddWithValue("@sync_key", reader["sync_key"]);
                            targetCmd.Parameters.AddWithValue("@sync_data", reader["sync_data"]);
                            targetCmd.Parameters.AddWithValue("@added", reader["added"]);
                            targetCmd.Parameters.AddWithValue("@deleted", reader["deleted"]);
                            targetCmd.Parameters.AddWithValue("@extra_attributes", reader["extra_attributes"]);
                            targetCmd.Parameters.AddWithValue("@fetched_icon", reader["fetched_icon"]);
                            targetCmd.Parameters.AddWithValue("@icon", reader["icon"]);
                            targetCmd.Parameters.AddWithValue("@dav_generation", reader["dav_generation"]);

                            // When both sides have the version-only columns, the source values are
                            // copied. When only the target has them, defaults are bound: NULL
                            // local_attributes, 0 locally_added, archive_status and
                            // web_filter_status, and syncable 1. A target below the version binds
                            // none of them, matching its shorter insert.
                            if (_sourceVersion.Major >= 6 && _iOSVersion.Major >= 6)
                            {
                                targetCmd.Parameters.AddWithValue("@local_attributes", reader["local_attributes"]);
                                targetCmd.Parameters.AddWithValue("@locally_added", reader["locally_added"]);
                                targetCmd.Parameters.AddWithValue("@archive_status", reader["archive_status"]);
                            }
                            else if (_sourceVersion.Major < 6 && _iOSVersion.Major >= 6)
                            {
                                targetCmd.Parameters.AddWithValue("@local_attributes", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@locally_added", 0);
                                targetCmd.Parameters.AddWithValue("@archive_status", 0);
                            }
                            if (_sourceVersion.Major >= 7 && _iOSVersion.Major >= 7)
                            {
                                targetCmd.Parameters.AddWithValue("@syncable", 1);
                                targetCmd.Parameters.AddWithValue("@web_filter_status", reader["web_filter_status"]);
                            }
                            else if (_sourceVersion.Major < 7 && _iOSVersion.Major >= 7)
                            {
                                targetCmd.Parameters.AddWithValue("@syncable", 1);
                                targetCmd.Parameters.AddWithValue("@web_filter_status", 0);
                            }

                            // The insert text is set last because targetCmd held the
                            // duplicate-check query until this point.
                            if (_iOSVersion.Major >= 7)
                            {
                                targetCmd.CommandText = S7_insertDataSql;
                            }
                            if (_iOSVersion.Major == 6)
                            {
                                targetCmd.CommandText = iOS6_insertDataSql;
                            }
                            if (_iOSVersion.Major == 5)
                            {
                                targetCmd.CommandText = iOS5_insertDataSql;
                            }
                            // After a successful insert, the new row id is read back with
                            // LAST_INSERT_ROWID on the same connection. Example: source folder 7
                            // inserted as 130 stores 7 to 130, so later children of 7 get parent
                            // 130. Folders, type 1, are recorded and returned, while only other
                            // rows add to SuccessCount.
                            if (targetCmd.ExecuteNonQuery() > 0)
                            {
                                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                                var tempID = targetCmd.ExecuteScalar();
                                if (tempID != null)
                                {
                                    insertedID = Convert.ToInt32(tempID);
                                }

                                if (reader.GetInt32(3) == 1)
                                {
                                    specialIdDic.Add(reader.GetInt32(0), insertedID);
                                    //add new folder id 
                                    ids.Add(insertedID);
                                }
                                else
                                {
                                    this.SuccessCount++;
                                }
                            }
                        }
                        else
                        {
                            this.RepeatCount += 1;
                        }
                    }
                }
            }
            //update source num_children column data.
            if (specialIdDic.Count > 0)
            {
                foreach (var item in specialIdDic)
                {
                    targetCmd.CommandText = string.Format(@"update bookmarks set num_children=(select count(*) from bookmarks where parent={0}) where id={1}", item.Value, item.Value);
                    targetCmd.ExecuteNonQuery();
                }
            }
            return ids;
        }

        /// <summary>
        /// Sets the generation of every generations row to the largest bookmark id. On an empty
        /// bookmarks table max(id) is NULL, which comes back as DBNull, and nothing is updated.
        /// </summary>
        private void UpdateGenerationTable(SQLiteCommand targetCmd)
        {
            targetCmd.CommandText = "select max(id) from bookmarks";
            object bookmarkMaxDBid = targetCmd.ExecuteScalar();
            targetCmd.CommandText = "update generations set generation=@generation";
            if (bookmarkMaxDBid != DBNull.Value)
            {
                targetCmd.Parameters.AddWithValue("@generation", Convert.ToInt32(bookmarkMaxDBid));
                targetCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// For each listed id that is a folder in the target, writes a folder_ancestors row pairing
        /// it with its direct parent; a null parent becomes 0. Only the immediate parent is
        /// written. The ids must be distinct, because a repeated folder id makes Dictionary.Add
        /// throw.
        /// </summary>
        private void InsertFolder_ancestorRecords(List<int> sourceTargetBookmarkIDs, SQLiteCommand targetCmd)
        {
            if (sourceTargetBookmarkIDs != null && sourceTargetBookmarkIDs.Count == 0)
                return;
            //Insert bookmark data success and operator folder_ancestors table.
            Dictionary<int, int> dir = new Dictionary<int, int>();
            foreach (var id in sourceTargetBookmarkIDs)
            {
                //query  insert datas
                targetCmd.CommandText = "select id,parent,type from bookmarks where id=@id";
                targetCmd.Parameters.AddWithValue("@id", id);
                using (var reader = targetCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (Convert.ToInt32(reader["type"]) == 1)
                        {
                            var carID = reader["id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["id"]);
                            var parentID = reader["parent"] == DBNull.Value ? 0 : Convert.ToInt32(reader["parent"]);
                            dir.Add(carID, parentID);
                        }
                    }
                }
            }

            if (dir.Count > 0)
            {
                foreach (var item in dir)
                {
                    targetCmd.CommandText = "insert into folder_ancestors(folder_id,ancestor_id)values(@folder_id,@ancestor_id)";
                    targetCmd.Parameters.AddWithValue("@folder_id", item.Key);
                    targetCmd.Parameters.AddWithValue("@ancestor_id", item.Value);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Recomputes num_children for Root, the bookmarks bar and the reading list from the rows
        /// whose parent is that folder's id. Root counts only children with hidden=0, while the
        /// other two count every child. A folder title missing from the table updates nothing.
        /// </summary>
        private void UpDateBookmarkNumChildrenColumn(SQLiteCommand targetCmd)
        {
            //update Root num_children value.
            targetCmd.CommandText = "update bookmarks set num_children=(select count(*) from bookmarks where parent=(select id from bookmarks where title='Root') and hidden=0) where title='Root'";
            targetCmd.ExecuteNonQuery();
            //update BookmarksBar num_children value.
            targetCmd.CommandText = "update bookmarks set num_children=(select count(*) from bookmarks where parent=(select id from bookmarks where title='BookmarksBar')) where title='BookmarksBar'";
            targetCmd.ExecuteNonQuery();

            //update ReadingList num_children value.
            targetCmd.CommandText = "update bookmarks set num_children=(select count(*) from bookmarks where parent=(select id from bookmarks where title='com.apple.ReadingList')) where title='com.apple.ReadingList'";
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// insert deleted bookmark.
        /// </summary>
        /// <param name="deletedList"></param>
        public void InsertRecovertDeletedData(List<BookmarkModel> deletedList)
        {
            // Writes recovered deleted bookmarks into the target in one transaction: one new
            // folder, each item as its child, then child counts and the generations value. If the
            // folder insert gives no id, no items are inserted and the empty transaction is
            // committed. Any exception rolls everything back and sets DelSuccessCount to 0.
            LogMessager.WriteInfo("InsertRecovertDeletedData method,start insert deleted bookmark .");
            if (this.OpenDBCon(dbPath, true))
            {
                // A null list skips the whole transaction, but the connection is still closed
                // below.
                if (deletedList != null)
                {
                    using (SQLiteCommand targetCmd = new SQLiteCommand(this.dbConnection))
                    {
                        using (var trans = targetCmd.Connection.BeginTransaction())
                        {
                            try
                            {
                                var DeletedbookmarkId = this.InsertDeleteFolderBookmark(targetCmd);
                                // -1 means the folder insert affected no rows, so no items get a
                                // parent to go under.
                                if (DeletedbookmarkId > 0)
                                {
                                    foreach (var item in deletedList)
                                    {
                                        this.InsertDeleteBookmark(DeletedbookmarkId, item, targetCmd);
                                    }
                                    //update num_children
                                    targetCmd.CommandText = string.Format(@"update bookmarks set num_children=(select count(*) from bookmarks where parent={0}) where id={1}", DeletedbookmarkId, DeletedbookmarkId);
                                    targetCmd.ExecuteNonQuery();
                                    //update root num_children
                                    targetCmd.CommandText = @"update bookmarks set num_children=num_children+1 where title='Root'";
                                    targetCmd.ExecuteNonQuery();
                                    //update ReadingList and BookmarksBar and root num_children column datas.
                                    this.UpDateBookmarkNumChildrenColumn(targetCmd);
                                    //update last id of bookmarks tables for generations tables.
                                    this.UpdateGenerationTable(targetCmd);

                                }
                                if (trans != null)
                                {
                                    trans.Commit();
                                }
                            }
                            catch (Exception ex)
                            {
                                this.DelSuccessCount = 0;
                                trans.Rollback();
                                LogMessager.WriteInfo(string.Format("insert deleted bookmarks data failed.stack:{0}message:{1}", ex.StackTrace, ex.Message));
                            }
                        }
                    }
                }
            }
            // Closed even when the open failed or the list was null.
            this.CloseDBCon(true);
            LogMessager.WriteInfo("InsertRecovertDeletedData method,insert deleted bookmark end .");
        }

        /// <summary>
        /// Inserts one recovered item as a leaf, type 0, under folder bookmarId, using the insert
        /// that fits the target version. Only Title and Url come from the item; every other column
        /// gets a fixed default. Version-only columns are bound only for targets that have them.
        /// Each row inserted adds one to DelSuccessCount.
        /// </summary>
        private void InsertDeleteBookmark(int bookmarId, BookmarkModel item, SQLiteCommand targetCmd)
        {
            string sql_7_Query = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status )values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status, @syncable, @web_filter_status )";
            string sql_6_Query = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status )
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status)";
            string sql_5_Query = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes,fetched_icon, icon, dav_generation)
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key,@sync_data, @added, @deleted, @extra_attributes, @fetched_icon, @icon, @dav_generation)";

            if (_iOSVersion.Major >= 7)
            {
                targetCmd.CommandText = sql_7_Query;
            }
            if (_iOSVersion.Major == 6)
            {
                targetCmd.CommandText = sql_6_Query;
            }
            if (_iOSVersion.Major == 5)
            {
                targetCmd.CommandText = sql_5_Query;
            }
            targetCmd.Parameters.AddWithValue("@special_id", 0);
            targetCmd.Parameters.AddWithValue("@type", 0);
            targetCmd.Parameters.AddWithValue("@parent", bookmarId);
            targetCmd.Parameters.AddWithValue("@title", item.Title);
            targetCmd.Parameters.AddWithValue("@url", item.Url);
            targetCmd.Parameters.AddWithValue("@num_children", 0);
            targetCmd.Parameters.AddWithValue("@editable", 1);
            targetCmd.Parameters.AddWithValue("@deletable", 1);
            targetCmd.Parameters.AddWithValue("@hidden", 0);
            targetCmd.Parameters.AddWithValue("@hidden_ancestor_count", 0);
            targetCmd.Parameters.AddWithValue("@order_index", 0);
            // Each item gets a fresh upper-case GUID, so two recovered items never share an
            // external_uuid.
            targetCmd.Parameters.AddWithValue("@external_uuid", Guid.NewGuid().ToString().ToUpper());
            targetCmd.Parameters.AddWithValue("@read", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@last_modified", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@server_id", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@sync_key", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@sync_data", DBNull.Value);
            // added is 1 and deleted is 0, so the recovered row is stored as an ordinary live
            // bookmark.
            targetCmd.Parameters.AddWithValue("@added", 1);
            targetCmd.Parameters.AddWithValue("@deleted", 0);
            targetCmd.Parameters.AddWithValue("@extra_attributes", DBNull.Value);
            if (_iOSVersion.Major >= 6)
            {
                targetCmd.Parameters.AddWithValue("@local_attributes", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@locally_added", 0);
                targetCmd.Parameters.AddWithValue("@archive_status", 0);
            }

            targetCmd.Parameters.AddWithValue("@fetched_icon", 0);
            targetCmd.Parameters.AddWithValue("@icon", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@dav_generation", 0);
            if (_iOSVersion.Major >= 7)
            {
                targetCmd.Parameters.AddWithValue("@syncable", 1);
                targetCmd.Parameters.AddWithValue("@web_filter_status", 0);
            }
            if (targetCmd.ExecuteNonQuery() > 0)
            {
                DelSuccessCount++;
            }
        }

        /// <summary>
        /// Inserts the folder that holds recovered items: type 1, parent 0, a fixed title, no URL,
        /// and the same defaults as InsertDeleteBookmark. It returns the new row id from
        /// LAST_INSERT_ROWID, or -1 when nothing was inserted. Example: a new row with id 215 makes
        /// the caller insert each item with parent 215.
        /// </summary>
        private int InsertDeleteFolderBookmark(SQLiteCommand targetCmd)
        {
            int id = -1;
            string sql_7_Query = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status )values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status, @syncable, @web_filter_status )";
            string sql_6_Query = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status )
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status)";
            string sql_5_Query = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes,fetched_icon, icon, dav_generation)
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key,@sync_data, @added, @deleted, @extra_attributes, @fetched_icon, @icon, @dav_generation)";
            if (_iOSVersion.Major >= 7)
            {
                targetCmd.CommandText = sql_7_Query;
            }
            if (_iOSVersion.Major == 6)
            {
                targetCmd.CommandText = sql_6_Query;
            }
            if (_iOSVersion.Major == 5)
            {
                targetCmd.CommandText = sql_5_Query;
            }
            targetCmd.Parameters.AddWithValue("@special_id", 0);
            targetCmd.Parameters.AddWithValue("@type", 1);
            targetCmd.Parameters.AddWithValue("@parent", 0);
            targetCmd.Parameters.AddWithValue("@title", "delete from phonerescue");
            targetCmd.Parameters.AddWithValue("@url", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@num_children", 0);
            targetCmd.Parameters.AddWithValue("@editable", 1);
            targetCmd.Parameters.AddWithValue("@deletable", 1);
            targetCmd.Parameters.AddWithValue("@hidden", 0);
            targetCmd.Parameters.AddWithValue("@hidden_ancestor_count", 0);
            targetCmd.Parameters.AddWithValue("@order_index", 0);
            targetCmd.Parameters.AddWithValue("@external_uuid", Guid.NewGuid().ToString().ToUpper());
            targetCmd.Parameters.AddWithValue("@read", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@last_modified", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@server_id", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@sync_key", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@sync_data", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@added", 1);
            targetCmd.Parameters.AddWithValue("@deleted", 0);
            targetCmd.Parameters.AddWithValue("@extra_attributes", DBNull.Value);
            if (_iOSVersion.Major >= 6)
            {
                targetCmd.Parameters.AddWithValue("@local_attributes", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@locally_added", 0);
                targetCmd.Parameters.AddWithValue("@archive_status", 0);
            }

            targetCmd.Parameters.AddWithValue("@fetched_icon", 0);
            targetCmd.Parameters.AddWithValue("@icon", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@dav_generation", 0);
            if (_iOSVersion.Major >= 7)
            {
                targetCmd.Parameters.AddWithValue("@syncable", 1);
                targetCmd.Parameters.AddWithValue("@web_filter_status", 0);
            }

            if (targetCmd.ExecuteNonQuery() > 0)
            {
                // Read right after this insert on the same connection, before any other insert, so
                // the id is this folder's.
                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                var obj = targetCmd.ExecuteScalar();
                if (obj != DBNull.Value)
                {
                    id = Convert.ToInt32(obj);
                }
            }
            return id;
        }
    }
}

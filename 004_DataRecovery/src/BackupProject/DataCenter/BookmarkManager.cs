using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.SQLite;
using ToolsBag.SysLog;




namespace BackupProject.DataCenter
{
    public class BookmarkManager : AbstractDataDB
    {
        public BookmarkManager(String dbPath)
            : base(dbPath)
        {
            LogMessager.WriteInfo("---------Query Bookmark Data-----------");
        }
        /// <summary>
        /// Counts the rows whose type is 0, which QueryData maps to non-folder entries; count(type)
        /// skips NULL types. The result is -1 when the connection does not open, the table is
        /// missing or the query throws a SQLiteException.
        /// </summary>
        public int QueryBookmarkCount()
        {
            int count = -1;
            if (OpenDBCon())
            {
                if (CheckTableExist("bookmarks"))
                {
                    try
                    {
                        string querySql = @"select count(type) from bookmarks where type=0";
                        using (SQLiteCommand cmd = new SQLiteCommand(querySql, dbConnection))
                        {
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    count = reader.GetInt32(0);
                                }
                            }
                        }
                    }
                    catch (SQLiteException ex)
                    {
                        LogMessager.WriteInfo("get bookmark count fail:" + ex.ToString());
                    }
                }
            }
            // CloseDBCon runs on every path, including when OpenDBCon returned false.
            CloseDBCon();
            return count;
        }
        /// <summary>
        /// Returns null only when OpenDBCon fails. Otherwise the result is non-null even for a
        /// missing or empty table, because an empty list is created before QureyDeleteData is
        /// called.
        /// </summary>
        public List<BookmarkModel> QueryData()
        {
            List<BookmarkModel> modelList = null;
            if (OpenDBCon())
            {
                if (CheckTableExist("bookmarks"))
                {
                    string querySql = @"select id,parent,type,title,url,order_index from bookmarks";
                    using (SQLiteCommand cmd = new SQLiteCommand(querySql, dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // For an empty table modelList stays null here and is replaced by an
                            // empty list after the connection closes.
                            if (reader.HasRows)
                            {
                                modelList = new List<BookmarkModel>();
                                while (reader.Read())
                                {
                                    BookmarkModel model = new BookmarkModel();
                                    // A SQL NULL comes back as DBNull, not null, so id and
                                    // order_index are also checked against DBNull before Convert
                                    // is called.
                                    model.Id = reader["id"] != null && reader["id"] != DBNull.Value ? Convert.ToInt32(reader["id"]) : 0;
                                    model.Position = reader["order_index"] != null && reader["order_index"] != DBNull.Value ? Convert.ToInt32(reader["order_index"]) : 0;
                                    // DBNull.ToString() yields an empty string, so a NULL title or
                                    // url ends up as "".
                                    model.Title = reader["title"] != null ? reader["title"].ToString() : "";
                                    model.Url = reader["url"] != null ? reader["url"].ToString() : "";
                                    // A NULL parent becomes an empty string and leaves Parent at
                                    // its default 0; a value such as 12 is parsed from its text
                                    // form.
                                    if (reader["parent"] != null && !string.IsNullOrEmpty(reader["parent"].ToString()))
                                    {
                                        model.Parent = Convert.ToInt32(reader["parent"].ToString());
                                    }

                                    // Only a type of exactly 0 makes an entry a non-folder; 1, any
                                    // other number, or a NULL type (empty string) all mark it as a
                                    // folder.
                                    if (reader["type"] != null && !string.IsNullOrEmpty(reader["type"].ToString()) && Convert.ToInt32(reader["type"]) == 0)
                                    {
                                        model.IsFolder = false;
                                    }
                                    else
                                    {
                                        model.IsFolder = true;
                                    }
                                    modelList.Add(model);
                                }
                            }
                        }
                    }
                    // Runs only when the table exists, and while the connection is still open.
                    QueryTablePragma("bookmarks");
                }
                // The connection is closed before the recovery pass, which does not use
                // dbConnection directly.
                CloseDBCon();

                LogMessager.WriteInfo("---------Query Bookmark Delete Data-----------");
                if (modelList == null)
                {
                    modelList = new List<BookmarkModel>();
                }
                QureyDeleteData(modelList);
            }


            LogMessager.WriteInfo("---------Query Bookmark Datas End-----------");
            return modelList;
        }

        /// <summary>
        /// Appends recovered rows to the given list and releases the native table and library at
        /// the end. Reassigning a null argument changes only the local copy, so a caller that
        /// passes null does not see the appended rows.
        /// </summary>
        public void QureyDeleteData(List<BookmarkModel> modelList)
        {
            if (modelList == null)
            {
                modelList = new List<BookmarkModel>();
            }
            // This early return and the one below skip the CloseTable and Free calls at the end of
            // the method.
            if (String.IsNullOrEmpty(resolvePath))
            {
                LogMessager.WriteInfo("Resolve Path Is Null. Read Delete Data Is Failed.");
                return;
            }

            String[] args = { "id", "parent", "title", "url", "order_index", "type" };

            List<SqlitePragma> pragams = SearchColumnsInfo(args);
            if (pragams == null || pragams.Count <= 0)
            {
                LogMessager.WriteInfo("sqliteprargmas is null.");
                return;
            }
            string tableName = "bookmarks";

            if (TableIsReady(tableName))
            {
                DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule setvalidRuleInvoke = (DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule)dllInvoke.Invoke("SetValidRule",
                      typeof(DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule));
                // Each matched column gets SetValidRule called with an empty string and null,
                // through a delegate that dllInvoke fetches by name.
                foreach (SqlitePragma pragma in pragams)
                {
                    setvalidRuleInvoke.Invoke(pragma.ColumnId, "",null);
                }


                int tableRow = GetTableRows(tableName);
                if (tableRow <= 0)
                {
                    LogMessager.WriteInfo(String.Format("{0} Delete Data Row Count 0", tableName));
                }
                else
                {
                    // Row indices are 1-based and inclusive, so GetTableRows returning 3 reads
                    // rows 1, 2 and 3.
                    for (int i = 1; i <= tableRow; i++)
                    {
                        try
                        {
                            BookmarkModel model = new BookmarkModel();
                            model.IsDeleteData = true;
                            int id = GetInt32ColumnData(tableName, args[0], i);

                            model.Parent = GetInt32ColumnData(tableName, args[1], i);
                            model.Title = GetTextColumnData(tableName, args[2], i);
                            model.Url = GetTextColumnData(tableName, args[3], i);
                            model.Position = GetInt32ColumnData(tableName, args[4], i);
                            int type = GetInt32ColumnData(tableName, args[5], i);
                            // The same rule as for live rows applies: type 0 is an entry and
                            // anything else a folder. IsDeleteData lets callers tell these rows
                            // from live ones in the shared list.
                            if (type == 0)
                            {
                                model.IsFolder = false;
                            }
                            else
                            {
                                model.IsFolder = true;
                            }
                            modelList.Add(model);
                        }
                        catch (Exception ex)
                        {
                            // A failure in one row is logged and skipped, so the remaining rows
                            // are still read.
                            LogMessager.WriteInfo(String.Format("query sigle bookmark(delete) error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                            continue;
                        }
                    }
                }
            }

            // Runs whether or not TableIsReady succeeded.
            CloseTable(tableName);
            FreeSqlLibraryData();
            FreeLoadLibrary();
        }
    }

    /// <summary>
    /// Plain data holder for one bookmark; every field defaults to 0, "" or false, so any value a
    /// reader leaves unset keeps that default.
    /// </summary>
    public class BookmarkModel
    {
        private int _id = 0;
        private String _title = "";
        private String _url = "";
        private bool _isFolder = false;
        private bool _isDeleteData = false;
        private int _position = 0;
        private int _parent = 0;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public bool IsFolder
        {
            get { return _isFolder; }
            set { _isFolder = value; }
        }
        public bool IsDeleteData
        {
            get { return _isDeleteData; }
            set { _isDeleteData = value; }
        }
        public String Title
        {
            get { return _title; }
            set { _title = value; }
        }
        public String Url
        {
            get { return _url; }
            set { _url = value; }
        }
        public int Position
        {
            get { return _position; }
            set { _position = value; }
        }
        public int Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public BookmarkModel()
        { }
    }
}

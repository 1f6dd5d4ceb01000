/*
 * Reads a SQLite database in two ways, for subclasses that know its tables. The constructor copies
 * the database file to a "Resolve_" copy. Column metadata is read through an ordinary
 * SQLiteConnection on the original file. Row data is pulled from the copy by a native library
 * loaded through DllInvoke, which parses the copy and also searches free blocks. A typical
 * sequence is OpenDBCon and QueryTablePragma to learn column ids, then TableIsReady, GetTableRows
 * and the typed Get*ColumnData readers per row, and finally CloseTable, FreeSqlLibraryData and
 * FreeLoadLibrary.
 */
using DataRecovery.DataCenter.SqliteRecovery;
using DataRecovery.Utilities;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace BackupProject.DataCenter
{
    /// <summary>
    /// Holds two kinds of state: a managed connection and column list, and native library state
    /// reached through dllInvoke. Every native helper except the two readiness checks uses
    /// dllInvoke without a null check, so TableIsReady or TableIsReadyAfterParse must succeed
    /// before them.
    /// </summary>
    public abstract class AbstractDataDB
    {
        /// <summary>
        /// Path of the original database; OpenDBCon opens this file, not the copy.
        /// </summary>
        protected string dbPath;

        protected SQLiteConnection dbConnection;

        /// <summary>
        /// Created and loaded lazily by the readiness checks; FreeLoadLibrary sets it back to null.
        /// </summary>
        protected DllInvoke dllInvoke;

        /// <summary>
        /// Path of the working copy made by CreateResolvePath; the native parser reads this file.
        /// It stays empty if the original is missing or its folder name is empty.
        /// </summary>
        protected string resolvePath = "";

        /// <summary>
        /// Full path of the error log file handed to the native parser with the copy's path.
        /// </summary>
        protected string logPath = "";

        /// <summary>
        /// Stays empty if no startup path is found, in which case DllInvoke receives an empty path.
        /// </summary>
        protected string dllPath = "";

        /// <summary>
        /// Filled by QueryTablePragma with one entry per column of the last queried table; all
        /// column lookups search this list.
        /// </summary>
        private List<SqlitePragma> _pragmaList = new List<SqlitePragma>();

        /// <summary>
        /// Leaves every path empty and makes no copy, so the native parse would be given an empty
        /// resolvePath.
        /// </summary>
        public AbstractDataDB()
        {
        }

        public AbstractDataDB(string databasePath)
        {
            // dbPath must be set before CreateResolvePath, because that method reads it to find
            // and copy the file.
            dbPath = databasePath;
            logPath = Tools.GetAPPDATAPath();
            logPath = Path.Combine(logPath, "SqliteError.txt");
            CreateResolvePath();
            GetSqliteLibraryDllPath();
        }

        private void GetSqliteLibraryDllPath()
        {
            // The native library is looked up next to the application's startup folder under a
            // fixed file name.
            string startupPath = CommonTool.GetStartupPath();

            if (!string.IsNullOrEmpty(startupPath))
            {
                dllPath = Path.Combine(startupPath, "SQLiteLibrary.dll");
            }
        }

        private void CreateResolvePath()
        {
            // Without an existing database nothing is copied and resolvePath keeps its empty
            // default.
            if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
            {
                string directoryName = Path.GetDirectoryName(dbPath);

                if (string.IsNullOrEmpty(directoryName))
                {
                    LogMessager.WriteInfo("Folder Path is Null - CreateResolvePath()");
                    return;
                }

                string fileName = Path.GetFileName(dbPath);
                // The copy sits beside the original with a prefix, e.g. folder\chat.db becomes
                // folder\Resolve_chat.db.
                resolvePath = Path.Combine(directoryName, "Resolve_" + fileName);

                // A copy left from an earlier run is removed first, because File.Copy below is
                // called without overwrite and would throw on an existing file.
                if (File.Exists(resolvePath))
                {
                    bool isSuccess = false;
                    try
                    {
                        File.Delete(resolvePath);
                        isSuccess = true;
                    }
                    catch
                    {
                        LogMessager.WriteInfo("Delete Resolve File Is Error.");
                        isSuccess = false;
                    }

                    // If the old copy cannot be deleted, the new copy goes into a subfolder named
                    // by the current time to the second, e.g.
                    // folder\<yyyyMMddHHmmss>\Resolve_chat.db.
                    if (!isSuccess)
                    {
                        directoryName = Path.Combine(directoryName, DateTime.Now.ToString("yyyyMMddHHmmss"));
                        if (!Directory.Exists(directoryName))
                        {
                            Directory.CreateDirectory(directoryName);
                        }
                        resolvePath = Path.Combine(directoryName, "Resolve_" + fileName);
                    }
                }
                // The parser works on this copy, so the original file is only opened through
                // SQLiteConnection.
                File.Copy(dbPath, resolvePath);
            }
            else
            {
                LogMessager.WriteInfo("DataBase Not Exist!");
            }
        }

        /// <summary>
        /// Returns false without throwing on an empty path, a missing file or a failed open; on
        /// success dbConnection stays open until CloseDBCon.
        /// </summary>
        protected bool OpenDBCon()
        {
            bool result = false;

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
                dbConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;");
                dbConnection.Open();
                result = true;
            }
            catch
            {
                LogMessager.WriteInfo("Open Database Is Error.DataBase Path:" + dbPath);
                // Disposing and clearing the field on failure means later checks such as
                // CheckTableExist see null and return false.
                dbConnection.Dispose();
                dbConnection = null;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Closes and disposes the connection but leaves the field set, so calling OpenDBCon again
        /// replaces it.
        /// </summary>
        protected void CloseDBCon()
        {
            if (dbConnection != null)
            {
                dbConnection.Close();
                dbConnection.Dispose();
            }
        }

        /// <summary>
        /// Requires an open connection from OpenDBCon; without one it returns false rather than
        /// throwing.
        /// </summary>
        protected bool CheckTableExist(string tableName)
        {
            if (dbConnection == null)
            {
                return false;
            }

            bool result = false;
            // Uses LIKE with the name wrapped in %, so any table whose name contains tableName
            // counts as a match, e.g. "msg" matches "message". Under SQLite's default LIKE, ASCII
            // letters compare without regard to case.
            StringBuilder stringBuilder = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like @tableName");

            using (SQLiteCommand sqlCommand = new SQLiteCommand(stringBuilder.ToString(), dbConnection))
            {
                sqlCommand.Parameters.AddWithValue("@tableName", "%" + tableName + "%");
                // ExecuteScalar returns the first matching name or null when no row matches, so
                // only null means absent.
                object val = sqlCommand.ExecuteScalar();

                if (val != null)
                {
                    result = true;
                }
            }

            LogMessager.WriteInfo(string.Format("Check {0} Table Exist:{1}", tableName, result));
            return result;
        }

        /// <summary>
        /// Needs dbConnection to be open. The table name is written as a double-quoted identifier
        /// with inner quotes doubled, so a name like a"b becomes "a""b"; null is treated as an
        /// empty name.
        /// </summary>
        public void QueryTablePragma(string tableName)
        {
            string sql = string.Format("PRAGMA table_info(\"{0}\");", (tableName ?? "").Replace("\"", "\"\""));
            _pragmaList.Clear();

            using (SQLiteCommand sqlCommand = new SQLiteCommand(sql, dbConnection))
            {
                using (SQLiteDataReader sqlDataReader = sqlCommand.ExecuteReader())
                {
                    while (sqlDataReader.Read())
                    {
                        SqlitePragma sqlitePragma = new SqlitePragma();
                        // DBNull values fall back to 0 or an empty string, so each entry always
                        // has non-null Name and Type.
                        sqlitePragma.ColumnId = sqlDataReader["cid"] != DBNull.Value ? Convert.ToInt32(sqlDataReader["cid"]) : 0;
                        sqlitePragma.Name = sqlDataReader["name"] != DBNull.Value ? sqlDataReader["name"].ToString() : "";
                        // Lookups compare against this lowercased copy, so callers must pass
                        // lowercase column names; "UserId" would not match a column stored as
                        // UserId.
                        sqlitePragma.SearchName = sqlitePragma.Name.ToLower();
                        sqlitePragma.Type = sqlDataReader["type"] != DBNull.Value ? sqlDataReader["type"].ToString() : "";
                        // The list is cleared at the start of each call, so it holds only this
                        // table's columns.
                        _pragmaList.Add(sqlitePragma);
                    }
                }
            }

            LogMessager.WriteInfo(string.Format("PRAGMA TableInfo {0}, Pragma Count:{1}", tableName, _pragmaList.Count));
        }

        /// <summary>
        /// The result follows the order of names; names with no matching column are skipped
        /// silently, and a repeated name adds the same entry twice. A null array throws.
        /// </summary>
        public List<SqlitePragma> SearchColumnsInfo(string[] names)
        {
            if (_pragmaList == null)
            {
                LogMessager.WriteInfo("PragmaList Is Null");
                return null;
            }

            List<SqlitePragma> sqlitePragmaList = new List<SqlitePragma>();
            foreach (string name in names)
            {
                SqlitePragma sqlitePragma = _pragmaList.Find((SqlitePragma p) => p.SearchName == name);

                if (sqlitePragma != null)
                {
                    sqlitePragmaList.Add(sqlitePragma);
                }
            }

            return sqlitePragmaList;
        }

        /// <summary>
        /// Returns null and logs when the column is missing; every typed reader below relies on
        /// this to skip the native call.
        /// </summary>
        public SqlitePragma SearchColumnName(string name)
        {
            if (_pragmaList == null)
            {
                LogMessager.WriteInfo("PragmaList Is Null");
                return null;
            }

            SqlitePragma sqlitePragma = _pragmaList.Find((SqlitePragma p) => p.SearchName == name);

            if (sqlitePragma == null)
            {
                LogMessager.WriteInfo(string.Format("Not Found Column {0} ", name));
            }

            return sqlitePragma;
        }

        /// <summary>
        /// Returns -1 instead of null for a missing column, so callers must check it before using
        /// it as an index.
        /// </summary>
        public int SearchColumnID(string name)
        {
            if (_pragmaList == null)
            {
                LogMessager.WriteInfo("PragmaList Is Null");
                return -1;
            }

            SqlitePragma sqlitePragma = _pragmaList.Find((SqlitePragma p) => p.SearchName == name);

            if (sqlitePragma == null)
            {
                LogMessager.WriteInfo(string.Format("Not Found Column {0} ", name));
                return -1;
            }

            return sqlitePragma.ColumnId;
        }

        /// <summary>
        /// Loads the library only once, but runs the native parse on every call, so a second call
        /// parses resolvePath again.
        /// </summary>
        protected bool TableIsReadyAfterParse(string tableName)
        {
            if (dllInvoke == null)
            {
                dllInvoke = new DllInvoke(dllPath);

                if (!dllInvoke.LoadDllLibrary())
                {
                    LogMessager.WriteInfo("Load Library Is Failed.");
                    return false;
                }
            }

            DllInvoke.ParseSqliteFile parseSqliteFile = dllInvoke.Invoke("ParseSqliteFile", typeof(DllInvoke.ParseSqliteFile)) as DllInvoke.ParseSqliteFile;

            if (parseSqliteFile == null)
            {
                return false;
            }

            // The native parser reads the copy and writes its errors to logPath; any non-zero
            // return counts as failure.
            int result = parseSqliteFile(resolvePath, logPath);

            if (result != 0)
            {
                LogMessager.WriteInfo("parseSqlite is error.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses only on the first call after the library is loaded. Once dllInvoke is set, later
        /// calls return true at once, even if that first parse failed and left dllInvoke loaded.
        /// </summary>
        protected bool TableIsReady(string tableName)
        {
            if (dllInvoke == null)
            {
                dllInvoke = new DllInvoke(dllPath);

                if (!dllInvoke.LoadDllLibrary())
                {
                    LogMessager.WriteInfo("Load Library Is Failed.");
                    return false;
                }

                DllInvoke.ParseSqliteFile parseSqliteFile = dllInvoke.Invoke("ParseSqliteFile", typeof(DllInvoke.ParseSqliteFile)) as DllInvoke.ParseSqliteFile;

                if (parseSqliteFile == null)
                {
                    return false;
                }

                int result = parseSqliteFile(resolvePath, logPath);

                if (result != 0)
                {
                    LogMessager.WriteInfo("parseSqlite is error.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requires a loaded library; if the export cannot be found the call does nothing.
        /// </summary>
        protected void CloseTable(string tableName)
        {
            DllInvoke.CloseTable closeTable = dllInvoke.Invoke("CloseTable", typeof(DllInvoke.CloseTable)) as DllInvoke.CloseTable;

            if (closeTable != null)
            {
                closeTable(tableName);
            }
        }

        /// <summary>
        /// Returns 0 on any failure, so a zero count cannot be told apart from an error. The steps
        /// run in order: free-block search, then OpenTable, then the row count, and a failure at
        /// any step stops the method.
        /// </summary>
        protected int GetTableRows(string tableName)
        {
            int rowCount = 0;

            DllInvoke.SearchDataFromFreeBlock searchDataFromFreeBlock = dllInvoke.Invoke("SearchDataFromFreeBlock", typeof(DllInvoke.SearchDataFromFreeBlock)) as DllInvoke.SearchDataFromFreeBlock;

            if (searchDataFromFreeBlock == null)
            {
                return rowCount;
            }

            int result = 0;

            try
            {
                // An AccessViolationException is turned into -1 so the method returns a row count
                // of 0; a native access violation itself ends the process on this runtime.
                result = searchDataFromFreeBlock(tableName, 1, 1);
            }
            catch (AccessViolationException ex)
            {
                result = -1;
                LogMessager.WriteInfo("searchDataFromFreeBlock is error. exception:" + ex.Message);
            }

            // Zero from the native search means success; the -1 set in the catch block also leads
            // here.
            if (result != 0)
            {
                LogMessager.WriteInfo("SearchDataFromFreeBlock is error.");
                return rowCount;
            }

            DllInvoke.OpenTable openTable = dllInvoke.Invoke("OpenTable", typeof(DllInvoke.OpenTable)) as DllInvoke.OpenTable;

            if (openTable == null)
            {
                LogMessager.WriteInfo("DllInvoke Open Table Is Error.");
                return rowCount;
            }

            bool openResult = openTable(tableName);
            LogMessager.WriteInfo(string.Format("Open {0} Table Result:{1}", tableName, openResult));

            // The row count is read only if the table opened; otherwise rowCount stays 0.
            if (openResult)
            {
                DllInvoke.GetTableRowCount getTableRowCount = dllInvoke.Invoke("GetTableRowCount", typeof(DllInvoke.GetTableRowCount)) as DllInvoke.GetTableRowCount;

                if (getTableRowCount != null)
                {
                    rowCount = getTableRowCount(tableName);
                }
            }

            LogMessager.WriteInfo(string.Format("{0} Table RowCount:{1}", tableName, rowCount));
            return rowCount;
        }

        /// <summary>
        /// Reads in two native calls: first the byte length, then the bytes, which are decoded as
        /// UTF-8. For example, a length of 5 allocates a 5-byte buffer that is filled and decoded.
        /// A missing column, a missing export, a length of zero or less, or an exception all give
        /// "".
        /// </summary>
        protected string GetTextColumnData(string tableName, string columnName, int rowIndex)
        {
            string text = "";

            SqlitePragma sqlitePragma = SearchColumnName(columnName);

            if (sqlitePragma != null)
            {
                DllInvoke.GetBytesLength getBytesLength = dllInvoke.Invoke("GetBytesLength", typeof(DllInvoke.GetBytesLength)) as DllInvoke.GetBytesLength;
                DllInvoke.GetBytes getBytes = dllInvoke.Invoke("GetBytes", typeof(DllInvoke.GetBytes)) as DllInvoke.GetBytes;

                if (getBytes == null || getBytesLength == null)
                {
                    LogMessager.WriteInfo("GetTextColumnData GetBytes Is Null.");
                    return "";
                }

                int dataLength = 0;

                try
                {
                    // A four-byte buffer is pinned so that its address, passed by ref, stays fixed
                    // during the native call; the length is read back from the same array
                    // afterwards.
                    byte[] intArray = BitConverter.GetBytes(dataLength);
                    GCHandle gCHandle = GCHandle.Alloc(intArray, GCHandleType.Pinned);
                    IntPtr intPtr = gCHandle.AddrOfPinnedObject();
                    getBytesLength(tableName, rowIndex, sqlitePragma.ColumnId, ref intPtr);
                    gCHandle.Free();
                    // Reads the four bytes in machine byte order, matching how
                    // BitConverter.GetBytes created them.
                    dataLength = BitConverter.ToInt32(intArray, 0);

                    if (dataLength <= 0)
                    {
                        return "";
                    }

                    // The buffer size comes from the native length, so the decoded string covers
                    // exactly the reported bytes.
                    byte[] array = new byte[dataLength];
                    gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
                    intPtr = gCHandle.AddrOfPinnedObject();
                    getBytes(tableName, rowIndex, sqlitePragma.ColumnId, ref intPtr);
                    gCHandle.Free();
                    text = Encoding.UTF8.GetString(array);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("GetTextColumnData Exception:" + ex.Message);
                }
            }

            return text;
        }

        /// <summary>
        /// Uses the same pinned-buffer pattern as the other readers, with an eight-byte buffer from
        /// GetBytes(0.0) that is read back as a double. On any failure the result is 0.0.
        /// </summary>
        protected double GetTimeStampColumnData(string tableName, string columnName, int rowIndex)
        {
            double num = 0.0;

            SqlitePragma sqlitePragma = SearchColumnName(columnName);

            if (sqlitePragma != null)
            {
                DllInvoke.GetDouble getDouble = dllInvoke.Invoke("GetDouble", typeof(DllInvoke.GetDouble)) as DllInvoke.GetDouble;

                if (getDouble != null)
                {
                    // BitConverter.GetBytes never returns an empty array for a double, so this
                    // guard does not change the result.
                    byte[] intArray = BitConverter.GetBytes(num);

                    if (intArray == null || intArray.Length == 0)
                    {
                        LogMessager.WriteInfo("GetTimeStampColumnData Is Null.");
                        return 0;
                    }

                    try
                    {
                        GCHandle gCHandle = GCHandle.Alloc(intArray, GCHandleType.Pinned);
                        IntPtr intPtr = gCHandle.AddrOfPinnedObject();
                        getDouble(tableName, rowIndex, sqlitePragma.ColumnId, ref intPtr);
                        gCHandle.Free();
                        num = BitConverter.ToDouble(intArray, 0);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("GetTextColumnData Exception:" + ex.Message);
                    }
                }
            }

            return num;
        }

        /// <summary>
        /// Pins a four-byte buffer made from 0, passes its address to the native reader, and reads
        /// it back as an int. A missing column, a missing export or an exception returns 0.
        /// </summary>
        protected int GetInt32ColumnData(string tableName, string columnName, int rowIndex)
        {
            int num = 0;

            SqlitePragma sqlitePragma = SearchColumnName(columnName);

            if (sqlitePragma != null)
            {
                DllInvoke.GetInt32 getInt = dllInvoke.Invoke("GetInt32", typeof(DllInvoke.GetInt32)) as DllInvoke.GetInt32;

                if (getInt != null)
                {
                    byte[] intArray = BitConverter.GetBytes(num);

                    if (intArray == null || intArray.Length == 0)
                    {
                        LogMessager.WriteInfo("intBytes Is Null");
                        return 0;
                    }

                    try
                    {
                        GCHandle gCHandle = GCHandle.Alloc(intArray, GCHandleType.Pinned);
                        IntPtr intPtr = gCHandle.AddrOfPinnedObject();
                        getInt(tableName, rowIndex, sqlitePragma.ColumnId, ref intPtr);
                        gCHandle.Free();
                        num = BitConverter.ToInt32(intArray, 0);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("GetInt32ColumnData Exception:" + ex.Message);
                    }
                }
                else
                {
                    LogMessager.WriteInfo("DllInvoke GetInt32 Is Null");
                }
            }

            return num;
        }

        /// <summary>
        /// Like the Int32 reader but with an eight-byte buffer read back with ToInt64; failures
        /// give 0.
        /// </summary>
        protected long GetInt64ColumnData(string tableName, string columnName, int rowIndex)
        {
            long num = 0L;
            SqlitePragma sqlitePragma = SearchColumnName(columnName);

            if (sqlitePragma != null)
            {
                DllInvoke.GetInt64 getInt = dllInvoke.Invoke("GetInt64", typeof(DllInvoke.GetInt64)) as DllInvoke.GetInt64;

                if (getInt != null)
                {
                    byte[] intArray = BitConverter.GetBytes(num);

                    if (intArray == null || intArray.Length == 0)
                    {
                        LogMessager.WriteInfo("longBytes Is Null");
                        return 0L;
                    }

                    try
                    {
                        GCHandle gCHandle = GCHandle.Alloc(intArray, GCHandleType.Pinned);
                        IntPtr intPtr = gCHandle.AddrOfPinnedObject();
                        getInt(tableName, rowIndex, sqlitePragma.ColumnId, ref intPtr);
                        gCHandle.Free();
                        num = BitConverter.ToInt64(intArray, 0);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("GetInt64ColumnData Exception:" + ex.Message);
                    }
                }
                else
                {
                    LogMessager.WriteInfo("GetInt64ColumnData Is Null");
                }
            }

            return num;
        }

        /// <summary>
        /// BitConverter.GetBytes(false) gives a one-byte buffer. ToBoolean reads that single byte,
        /// so any non-zero value the native side writes there reads as true. Failures give false.
        /// </summary>
        protected bool GetBoolColumnData(string tableName, string columnName, int rowIndex)
        {
            bool flag = false;

            SqlitePragma sqlitePragma = SearchColumnName(columnName);

            if (sqlitePragma != null)
            {
                DllInvoke.GetBoolen getBool = dllInvoke.Invoke("GetBoolen", typeof(DllInvoke.GetBoolen)) as DllInvoke.GetBoolen;

                if (getBool != null)
                {
                    byte[] intArray = BitConverter.GetBytes(flag);

                    if (intArray == null || intArray.Length == 0)
                    {
                        LogMessager.WriteInfo("boolBytes Is Null");
                        return false;
                    }

                    try
                    {
                        GCHandle gCHandle = GCHandle.Alloc(intArray, GCHandleType.Pinned);
                        IntPtr intPtr = gCHandle.AddrOfPinnedObject();
                        getBool(tableName, rowIndex, sqlitePragma.ColumnId, ref intPtr);
                        gCHandle.Free();
                        flag = BitConverter.ToBoolean(intArray, 0);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("GetBoolColumnData Exception:" + ex.Message);
                    }
                }
                else
                {
                    LogMessager.WriteInfo("DllInvoke GetBoolen Is Null");
                }
            }

            return flag;
        }

        /// <summary>
        /// Passes true to the native release call; like the other native helpers it needs dllInvoke
        /// to be loaded.
        /// </summary>
        protected void FreeSqlLibraryData()
        {
            DllInvoke.FreeSqliteAllObject freeSqlite = dllInvoke.Invoke("FreeSqliteAllObject", typeof(DllInvoke.FreeSqliteAllObject)) as DllInvoke.FreeSqliteAllObject;

            if (freeSqlite != null)
            {
                freeSqlite(true);
            }
        }

        /// <summary>
        /// Clearing dllInvoke makes the next TableIsReady or TableIsReadyAfterParse load the library and
        /// parse again.
        /// </summary>
        protected void FreeLoadLibrary()
        {
            // Throws if dllInvoke is already null, so this must follow a successful readiness
            // check and be called at most once per load.
            dllInvoke.FreeDllLibrary();
            dllInvoke = null;
        }
    }
}

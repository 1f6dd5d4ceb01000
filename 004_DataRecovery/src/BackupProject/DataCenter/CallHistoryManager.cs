/*
 * Reads call records from a SQLite call database into CallHistoryModel objects, and picks the
 * schema from the iOS 8 flag given to the constructor. For iOS 8 and later it reads ZCallrecord.
 * For earlier versions it reads the call table and then runs a deleted-row pass through the base
 * class's native recovery routines, appending recovered rows to the same list. Both paths then
 * open a second SQLite file of contacts and fill each record's Name from a phone-number match,
 * falling back to the number itself. The base class owns the main connection, which is opened and
 * closed around each read. The contact connection lives in a field only during name lookup.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using ToolsBag;
using ToolsBag.SysLog;
using SetValidRule = DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule;

namespace BackupProject.DataCenter
{
    public class CallHistoryManager : AbstractDataDB
    {
        /// <summary>
        /// Set once in the constructor; QueryData uses it to choose which schema to read.
        /// </summary>
        private bool _isiOS8 = false;

        /// <summary>
        /// Opened by OpenContactDBCon and closed by CloseContactDBCon within each QueryName call;
        /// set to null after a failed open.
        /// </summary>
        private SQLiteConnection contactdbConnection;

        private string contactDataPath = "";

        public CallHistoryManager(string dbPath, string contactDataPath, bool isiOS8)
            : base(dbPath)
        {
            _isiOS8 = isiOS8;
            this.dbPath = dbPath;
            this.contactDataPath = contactDataPath;
            LogMessager.WriteInfo("---------Query CallHistory Datas----------");
        }
        /// <summary>
        /// The iOS 8 path returns null when the database cannot be opened. The earlier path always
        /// returns a list, which may be empty.
        /// </summary>
        public List<CallHistoryModel> QueryData()
        {
            if (_isiOS8)
            {
                return QueryiOSHighData();
            }
            else
            {
                return QueryiOSLowData();
            }
        }

        /// <summary>
        /// 获得通话历史iOS版本号 >=8
        /// </summary>
        /// <returns></returns>
        public List<CallHistoryModel> QueryiOSHighData()
        {
            string querySql = "SELECT z_pk,zaddress,zdate,zduration,zanswered,zoriginated,zcalltype FROM ZCallrecord";
            List<CallHistoryModel> modelList = null;
            if (OpenDBCon())
            {
                using (SQLiteCommand command = new SQLiteCommand(querySql, dbConnection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // The list is created as soon as the query runs, even when there are no
                        // rows. It stays null only when OpenDBCon fails, and the caller then
                        // receives null.
                        modelList = new List<CallHistoryModel>();
                        while (reader.Read())
                        {
                            CallHistoryModel model = new CallHistoryModel();
                            model.RowID = reader["z_pk"] != null ? Convert.ToInt32(reader["z_pk"]) : -1;
                            model.Address = reader["zaddress"] != null ? reader["zaddress"].ToString() : "";
                            // Ordinal 2 is zdate in the SELECT list above, so reordering that list
                            // changes which column lands in Date.
                            model.Date = reader.GetDouble(2);
                            // Duration keeps the model default of 0 when the column is empty.
                            if (reader["zduration"] != null && !string.IsNullOrEmpty(reader["zduration"].ToString()))
                            {
                                model.Duration = Convert.ToInt32(reader["zduration"]);
                            }
                            // Answered and Originated fall back to 0 when the column is SQL NULL.
                            model.Answered = reader["zanswered"] != DBNull.Value ? Convert.ToInt32(reader["zanswered"]) : 0;
                            model.Originated = reader["zoriginated"] != DBNull.Value ? Convert.ToInt32(reader["zoriginated"]) : 0;
                            // On this schema Flags takes the zoriginated value, or -1 when it is
                            // NULL. The older schema fills Flags from its own flags column
                            // instead.
                            if (reader["zoriginated"] != DBNull.Value)
                            {
                                model.Flags = Convert.ToInt32(reader["zoriginated"]);
                            }
                            else
                            {
                                model.Flags = -1;
                            }
                            modelList.Add(model);
                        }
                    }
                }
                // Closed before QueryName, which uses its own connection to the contact database.
                CloseDBCon();
            }
            if (modelList != null && modelList.Count > 0)
            {
                // Name lookup runs only when at least one row was read; this path has no
                // deleted-row pass.
                QueryName(modelList);
            }
            return modelList;
        }

        /// <summary>
        /// 获得通话历史iOS版本号<8 
        /// </summary>
        /// <returns></returns>
        public List<CallHistoryModel> QueryiOSLowData()
        {
            // Null if the database will not open, the table is missing or it has no rows; it is
            // then created before the deleted-row pass so recovered rows are kept.
            List<CallHistoryModel> modelList = null;
            if (OpenDBCon())
            {
                // A missing call table skips the live read but not the deleted-row pass below.
                if (CheckTableExist("call"))
                {

                    string sql = "SELECT ROWID,address,date,duration,flags,id FROM call";

                    using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                modelList = new List<CallHistoryModel>();
                                while (reader.Read())
                                {
                                    CallHistoryModel model = new CallHistoryModel();
                                    model.RowID = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : -1;
                                    // ContactID starts as the row id and is replaced below when
                                    // the id column holds a value.
                                    model.ContactID = model.RowID;
                                    model.Address = reader["address"] != null ? reader["address"].ToString() : "";
                                    // A NULL column gives an empty string from ToString, which the
                                    // IsNullOrEmpty check catches. Date, Duration and Flags then
                                    // keep their model defaults of 0.
                                    if (reader["date"] != null && !string.IsNullOrEmpty(reader["date"].ToString()))
                                    {
                                        model.Date = Convert.ToDouble(reader["date"]);
                                    }
                                    if (reader["duration"] != null && !string.IsNullOrEmpty(reader["duration"].ToString()))
                                    {
                                        model.Duration = Convert.ToInt32(reader["duration"]);
                                    }
                                    if (reader["flags"] != null && !string.IsNullOrEmpty(reader["flags"].ToString()))
                                    {
                                        model.Flags = Convert.ToInt32(reader["flags"]);
                                    }
                                    if (reader["id"] != null && !string.IsNullOrEmpty(reader["id"].ToString()))
                                    {
                                        model.ContactID = Convert.ToInt32(reader["id"]);
                                    }
                                    modelList.Add(model);
                                }
                            }
                        }
                    }
                    // Runs only when the call table exists, while the connection is still open and
                    // before the deleted-row pass.
                    QueryTablePragma("call");
                }
                CloseDBCon();
            }

            LogMessager.WriteInfo("---------Query CallHistory Delete Datas----------");
            // The list is created here when still null, so deleted rows found are returned.
            if (modelList == null)
            {
                modelList = new List<CallHistoryModel>();
            }
            // Deleted rows are appended to the same list, so QueryName names live and recovered
            // records together.
            QueryDeletedData(modelList);
            if (modelList != null && modelList.Count > 0)
            {
                QueryName(modelList);
            }
            LogMessager.WriteInfo("---------Query CallHistory Datas End----------");
            return modelList;
        }

        /// <summary>
        /// Fills Name on each record in place. For each record it runs a LIKE query that matches
        /// the trimmed number anywhere in c15Phone, and it takes the first row returned. Example:
        /// Address " 5551234 " becomes the pattern %5551234%. A contact stored as "+1 5551234"
        /// matches; one stored as "555 1234" does not.
        /// </summary>
        private void QueryName(List<CallHistoryModel> contactList)
        {
            if (contactList != null && contactList.Count() > 0)
            {
                if (OpenContactDBCon() && CheckContactTableExist("ABPersonFullTextSearch_content"))
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var item in contactList)
                    {
                        sb.Clear();
                        sb.Append("select c0First,c1last,c2Middle from ABPersonFullTextSearch_content where c15Phone like ");
                        sb.Append("@Phone");
                        using (SQLiteCommand command = new SQLiteCommand(sb.ToString(), contactdbConnection))
                        {
                            command.Parameters.AddWithValue("@Phone", string.Format("%{0}%", item.Address.Trim()));
                            SQLiteDataReader reader=null;
                            // A failing query leaves reader null, and the record then falls back
                            // to its number below.
                            try
                            {
                               reader = command.ExecuteReader();
                            }
                            catch
                            {
                                reader = null;
                            }
                            if (reader!=null)
                            {
                                if (reader.Read())
                                {
                                    var first = reader["c0First"] != null?reader["c0First"].ToString():"";
                                    var last = reader["c1last"] != null?reader["c1last"].ToString():"";
                                    var middle = reader["c2Middle"] != null ? reader["c2Middle"].ToString():"";
                                    string name = "";
                                    // First and last take precedence over middle. With first "Ann"
                                    // and last empty the result is "Ann ", which Trim turns into
                                    // "Ann".
                                    if (!string.IsNullOrEmpty(first) || !string.IsNullOrEmpty(last))
                                    {
                                        name = first + " " + last;
                                    }
                                    else if (!string.IsNullOrEmpty(middle))
                                    {
                                        name = middle;
                                    }
                                    item.Name = name.Trim();
                                }
                                reader.Close();
                            }
                        }
                        // Falls back to the number when no name was found for this record.
                        if (string.IsNullOrEmpty(item.Name))
                        {
                            item.Name = item.Address;
                        }
                    }
                }
                // Called even when the open failed; it does nothing while the connection field is
                // null.
                CloseContactDBCon();
                // Covers records left unnamed when the contact file or table was unavailable and
                // the loop above never ran.
                foreach (var item in contactList)
                {
                    if (string.IsNullOrEmpty(item.Name))
                    {
                        item.Name = item.Address;
                    }
                }
            }
        }


        /// <summary>
        /// Returns false without throwing when the path is empty, the file is absent or Open fails.
        /// On failure the field is reset to null.
        /// </summary>
        private bool OpenContactDBCon()
        {
            bool success = false;
            if (string.IsNullOrEmpty(contactDataPath))
            {
                return false;
            }
            if (!File.Exists(contactDataPath))
            {
                return false;
            }
            try
            {
                contactdbConnection = new SQLiteConnection("Data Source=" + contactDataPath + ";Version=3;");
                contactdbConnection.Open();
                success = true;
            }
            catch
            {
                contactdbConnection.Dispose();
                contactdbConnection = null;
                success = false;
            }
            return success;
        }

        private void CloseContactDBCon()
        {
            if (contactdbConnection != null)
            {
                contactdbConnection.Close();
                contactdbConnection.Dispose();
            }
        }

        /// <summary>
        /// Uses LIKE on %name%, so any table whose name contains the given text counts. SQLite LIKE
        /// also ignores ASCII case.
        /// </summary>
        private bool CheckContactTableExist(string tableName)
        {
            if (contactdbConnection == null)
            {
                return false;
            }
            bool exist = false;
            StringBuilder sbQuery = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like @TableName");
            using (SQLiteCommand command = new SQLiteCommand(sbQuery.ToString(), contactdbConnection))
            {
                command.Parameters.AddWithValue("@TableName", "%" + tableName + "%");
                object ob = command.ExecuteScalar(); //不存在表时返回Null
                if (ob != null)
                {
                    exist = true;
                }
            }
            return exist;
        }

        /// <summary>
        /// Scans the call table with the base class's native recovery routines and appends a model
        /// for each recovered row that has an address. The list passed in is modified in place.
        /// </summary>
        private void QueryDeletedData(List<CallHistoryModel> modelList)
        {
            string tableName = "call";
            //need resolve not need contact
            if (string.IsNullOrEmpty(resolvePath))
            {
                // Without a resolve path no deleted rows are read, and the live rows already in
                // the list are returned unchanged.
                LogMessager.WriteInfo("Resolve Path Is Null. Read Delete Data Is Failed.");
                return;
            }
            if (modelList == null)
            {
                modelList = new List<CallHistoryModel>();
            }
            string[] columnNames = new string[] { "address", "date", "duration", "flags" };
            // Column info for the four recovered columns; an empty result ends the pass here.
            List<SqlitePragma> prgrams = SearchColumnsInfo(columnNames);
            if (prgrams == null || prgrams.Count <= 0)
            {
                LogMessager.WriteInfo("sqliteprargmas is null.");
                return;
            }
            if (TableIsReady(tableName))
            {
                // The SetValidRule entry is looked up by name through dllInvoke and cast to the
                // delegate type; a null result ends the pass.
                SetValidRule setValidRuleDone = (SetValidRule)dllInvoke.Invoke("SetValidRule", typeof(SetValidRule));
                if (setValidRuleDone == null)
                {
                    return;
                }
                // Every found column gets a rule, with an empty string and null as the other
                // arguments, before any rows are read.
                foreach (var program in prgrams)
                {
                    setValidRuleDone.Invoke(program.ColumnId, "", null);
                }
                int count = GetTableRows(tableName);
                if (count > 0)
                {
                    // Rows are read by 1-based index, up to the count reported for the table.
                    for (int i = 1; i <= count; i++)
                    {
                        try
                        {
                            string address = GetTextColumnData(tableName, "address", i);
                            // Recovered rows with no address are dropped.
                            if (string.IsNullOrEmpty(address))
                            {
                                continue;
                            }
                            CallHistoryModel model = new CallHistoryModel();
                            model.IsDeletedData = true;
                            model.Address = address;
                            // Date is read here as a 64-bit integer and widened into the double
                            // field, whereas the live paths read it as a real value.
                            model.Date = GetInt64ColumnData(tableName, "date", i);
                            model.Duration = GetInt32ColumnData(tableName, "duration", i);
                            model.Flags = GetInt32ColumnData(tableName, "flags", i);
                            modelList.Add(model);
                        }
                        catch (Exception ex)
                        {
                            // A failing row is logged and the scan moves on to the next index.
                            LogMessager.WriteInfo(string.Format("query sigle callhistory(delete) error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                        }
                    }
                }
                else
                {
                    LogMessager.WriteInfo(string.Format("{0} Delete Data Row Count 0", tableName));
                }
            }
            // Runs after the TableIsReady branch, whichever way that branch went.
            CloseTable(tableName);
            FreeSqlLibraryData();
            FreeLoadLibrary();
        }
    }
}

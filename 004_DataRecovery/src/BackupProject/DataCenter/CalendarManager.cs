/*
 * Reads calendar entries from a SQLite database into CalendarModel lists, choosing between two
 * table layouts by the flag given to the constructor. QueryData sends the call to QueryDataAbove4,
 * which reads calendaritem joined with location, or to QueryData4, which reads the older event
 * table. Each of these opens the inherited connection, maps the rows, runs QueryTablePragma on the
 * table and closes the connection. It then passes the same list by ref to a second pass that reads
 * rows through the inherited column helpers and appends entries marked IsDeleteData. The returned
 * list is null unless the query returns rows or the second pass finds a positive row count.
 */
using ToolsBag.SysLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Windows;
using System.IO;
using DataRecovery.DataCenter.SqliteRecovery;

namespace BackupProject.DataCenter
{
    public class CalendarManager : AbstractDataDB
    {
        /// <summary>
        /// Selects the table layout in QueryData: true reads calendaritem, false reads event. The
        /// constructor always overwrites the initializer with its argument.
        /// </summary>
        private bool iosAbove4 = true;//是否是4以上的版本号

        public CalendarManager(string dbPath, bool iosAbove4)
            : base(dbPath)
        {
            // Sets the inherited dbPath field directly, in addition to passing the path to the
            // base constructor.
            this.dbPath = dbPath;
            this.iosAbove4 = iosAbove4;
        }

        /// <summary>
        /// The two branches differ in table, columns and in when the deleted-row pass runs, as
        /// described at each call. Callers must handle a null result.
        /// </summary>
        public List<CalendarModel> QueryData()
        {
            if (iosAbove4)
            {
                LogMessager.WriteInfo("---------Query Calendar DataBase >4 Datas----------");
                return QueryDataAbove4();
            }
            else
            {
                LogMessager.WriteInfo("---------Query Calendar DataBase 4 Datas----------");
                return QueryData4();
            }
        }

        public List<CalendarModel> QueryDataAbove4()
        {
            List<CalendarModel> modelList = null;

            #region sqlstring
            // The LEFT JOIN keeps items that have no location_id or no matching location row; for
            // those, location comes back NULL. The column names and aliases here must match the
            // reader indexers below.
            string sql = "select " +
                            "ci.rowid," +
                            "ci.summary," +
                            "ci.description," +
                            "ci.start_date," +
                            "ci.end_date," +
                            "ci.completion_date," +
                            "ci.all_day," +
                            "ci.url," +
                            "ci.entity_type," +
                            "l.title as location" +
                            " from calendaritem as ci left join location as l on ci.location_id=l.rowid"
                            ;
            #endregion

            // If the connection cannot be opened nothing is queried, but the deleted-row pass
            // below still runs.
            if (OpenDBCon())
            {
                if (CheckTableExist("calendaritem"))
                {
                    using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader dr = command.ExecuteReader())
                        {
                            // The list is created only when the query returns rows; otherwise
                            // modelList stays null and the deleted-row pass may create it.
                            if (dr.HasRows)
                            {
                                modelList = new List<CalendarModel>();

                                while (dr.Read())
                                {
                                    CalendarModel model = new CalendarModel();
                                    // Text columns go through ToString, so a NULL column (DBNull
                                    // prints as empty) ends up as an empty string.
                                    model.RowID = dr["rowid"] != null ? Convert.ToInt32(dr["rowid"]) : 0;
                                    model.Summary = dr["summary"] != null ? dr["summary"].ToString() : "";
                                    model.Description = dr["Description"] != null ? dr["Description"].ToString() : "";
                                    model.Location = dr["location"] != null ? dr["location"].ToString() : "";
                                    model.Url = dr["url"] != null ? dr["url"].ToString() : "";
                                    if (dr["start_date"] != null && !string.IsNullOrEmpty(dr["start_date"].ToString()))
                                    {
                                        model.StartTime = Convert.ToDouble(dr["start_date"]);
                                    }

                                    if (dr["end_date"] != null && !string.IsNullOrEmpty(dr["end_date"].ToString()))
                                    {
                                        model.EndTime = Convert.ToDouble(dr["end_date"]);
                                    }
                                    if (dr["completion_date"] != null && !string.IsNullOrEmpty(dr["completion_date"].ToString()))
                                    {
                                        model.CompletionTime = Convert.ToDouble(dr["completion_date"]);
                                    }

                                    // AllDay is set to true only when all_day is present and equal
                                    // to 1. A NULL or any other value gives false.
                                    if (dr["all_day"] != null && !string.IsNullOrEmpty(dr["all_day"].ToString()) && Convert.ToInt32(dr["all_day"]) == 1)
                                    {
                                        model.AllDay = true;
                                    }
                                    else
                                    {
                                        model.AllDay = false;
                                    }

                                    // Only entity_type 3 marks the item as a reminder; a row with
                                    // 2 or NULL gets false. The deleted-row pass for CalendarItem
                                    // uses the same rule.
                                    if (dr["entity_type"] != null && !string.IsNullOrEmpty(dr["entity_type"].ToString()) && Convert.ToInt32(dr["entity_type"]) == 3)
                                    {
                                        model.IsReminder = true;
                                    }
                                    else
                                    {
                                        model.IsReminder = false;
                                    }

                                    modelList.Add(model);
                                }
                                
                            }
                        }
                    }
                }

                // Runs after the reader and command are disposed and before the connection closes,
                // and it runs even when CheckTableExist returned false.
                QueryTablePragma("CalendarItem");
                CloseDBCon();
            }

            LogMessager.WriteInfo("---------Query Calendar Delete Datas----------");
            // Sits outside the OpenDBCon branch, so it runs whether or not the connection opened.
            // The list is passed by ref so the pass can create it when the query found nothing.
            QueryNotOver4DeletedData2(ref modelList);
            LogMessager.WriteInfo("---------Query Calendar Datas End----------");
            return modelList;            
        }
        
        /// <summary>
        /// 查询ios4及以下的Calendar数据
        /// </summary>
        /// <returns></returns>
        public List<CalendarModel> QueryData4()
        {
            List<CalendarModel> modelList = null;

            #region sqlstring
            // The event layout is read without completion_date or entity_type and without a join,
            // because location is selected directly; CompletionTime and IsReminder are given fixed
            // values below.
            string sql = "select rowid,summary,location,description,start_date,end_date,all_day,url from event";
            #endregion

            if (OpenDBCon())
            {
                if (CheckTableExist("event"))
                {
                    using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                modelList = new List<CalendarModel>();

                                while (dr.Read())
                                {
                                    CalendarModel model = new CalendarModel();
                                    model.RowID = dr["rowid"] != null ? Convert.ToInt32(dr["rowid"]) : 0;
                                    model.Summary = dr["summary"] != null ? dr["summary"].ToString() : "";
                                    model.Description = dr["description"] != null ? dr["description"].ToString() : "";
                                    model.Location = dr["location"] != null ? dr["location"].ToString() : "";
                                    model.Url = dr["url"] != null ? dr["url"].ToString() : "";
                                    if (dr["start_date"] != null && !string.IsNullOrEmpty(dr["start_date"].ToString()))
                                    {
                                        model.StartTime = Convert.ToDouble(dr["start_date"]);
                                    }

                                    if (dr["end_date"] != null && !string.IsNullOrEmpty(dr["end_date"].ToString()))
                                    {
                                        model.EndTime = Convert.ToDouble(dr["end_date"]);
                                    }

                                    if (dr["all_day"] != null && !string.IsNullOrEmpty(dr["all_day"].ToString()) && Convert.ToInt32(dr["all_day"]) == 1)
                                    {
                                        model.AllDay = true;
                                    }
                                    else
                                    {
                                        model.AllDay = false;
                                    }
                                    // Set explicitly because the event query supplies neither
                                    // column.
                                    model.CompletionTime = 0;
                                    model.IsReminder = false;

                                    modelList.Add(model);
                                }
                            }
                        }
                    }
                }

                QueryTablePragma("event");

                CloseDBCon();

                // Unlike QueryDataAbove4, the deleted-row pass here runs only when the connection
                // opened, and only after it has been closed.
                QueryOver4DeletedData2(ref modelList);
            }
            // Null when the table returned no rows and the deleted-row pass either did not run or
            // found no positive row count.
            return modelList;
        }

        /// <summary>
        /// 查询ios4及以下版本删除的数据
        /// </summary>
        /// <param name="modelList"></param>
        private void QueryOver4DeletedData2(ref List<CalendarModel> modelList)
        {
            // Reads the event table through the inherited table and column helpers instead of
            // dbConnection.
            string tableName = "event";

            // Without resolvePath the method returns before any helper call, so CloseTable and the
            // two library cleanup calls at the end are skipped as well.
            if (string.IsNullOrEmpty(resolvePath))
            {
                LogMessager.WriteInfo("Resolve Path Is Null. Read Delete Data Is Failed.");
                return;
            }

            // The order is relied on below: indexes 0 to 2 are read as text and 3 to 5 as Int64.
            string[] columnNames = { "summary", "url", "description", "start_date", "end_date", "completion_date" };

            List<SqlitePragma> columnModelList = SearchColumnsInfo(columnNames);
            // A null or empty column list also ends the pass early and skips the cleanup calls.
            if (columnModelList == null || columnModelList.Count <= 0)
            {
                LogMessager.WriteInfo("sqliteprargmas is null.");
                return;
            }

            if (TableIsReady(tableName))
            {
                // Resolves SetValidRule through dllInvoke and calls it once for each column, with
                // its ColumnId, an empty string and null, before any row is read.
                DllInvoke.SetValidRule openDllMtd = (DllInvoke.SetValidRule)dllInvoke.Invoke("SetValidRule", typeof(DllInvoke.SetValidRule));
                foreach (SqlitePragma columnModel in columnModelList)
                {
                    openDllMtd(columnModel.ColumnId, "", null);
                }

                // Row indexes 0 to tableRows-1 are passed to the getters; a count of zero or less
                // adds nothing.
                int tableRows = GetTableRows(tableName);

                if (tableRows > 0)
                {
                    // Created here so deleted rows can be returned even when the live query found
                    // none. Any existing entries are kept, and the deleted ones are appended after
                    // them.
                    if (modelList == null)
                    {
                        modelList = new List<CalendarModel>();
                    }
                    for (int row = 0; row < tableRows; row++)
                    {
                        try
                        {
                            string sumValue = GetTextColumnData(tableName, columnNames[0], row);
                            string urlValue = GetTextColumnData(tableName, columnNames[1], row);
                            string descValue = GetTextColumnData(tableName, columnNames[2], row);

                            // Embedded NUL characters are removed: "Lunch\0\0" becomes "Lunch",
                            // and a value made only of NULs becomes empty, so it counts as missing
                            // in the check below.
                            if (!string.IsNullOrEmpty(sumValue))
                            {
                                sumValue = sumValue.Replace("\0", "");
                            }
                            if (!string.IsNullOrEmpty(urlValue))
                            {
                                urlValue = urlValue.Replace("\0", "");
                            }
                            if (!string.IsNullOrEmpty(descValue))
                            {
                                descValue = descValue.Replace("\0", "");
                            }

                            // A row is skipped only when all three text fields are empty; a row
                            // that has only a URL is kept.
                            if (string.IsNullOrEmpty(sumValue) && string.IsNullOrEmpty(urlValue) && string.IsNullOrEmpty(descValue))
                            {
                                continue;
                            }

                            CalendarModel calendarModel = new CalendarModel();
                            calendarModel.Summary = sumValue;
                            calendarModel.IsDeleteData = true;
                            calendarModel.Description = descValue;
                            calendarModel.IsReminder = false;
                            // Int64 values are stored in the double properties. Location, AllDay
                            // and RowID are not recovered and keep the model defaults of "", false
                            // and 0.
                            calendarModel.StartTime = GetInt64ColumnData(tableName, columnNames[3], row);
                            calendarModel.EndTime = GetInt64ColumnData(tableName, columnNames[4], row);
                            calendarModel.CompletionTime = GetInt64ColumnData(tableName, columnNames[5], row);
                            calendarModel.Url = urlValue;
                            modelList.Add(calendarModel);
                        }
                        catch (Exception tempException)
                        {
                            // An exception on one row is logged and the loop moves on to the next
                            // row, so recovery continues past it.
                            LogMessager.WriteInfo(string.Format("query sigle calendar(delete) error!---StackTrace:{0}---Message:{1}", tempException.StackTrace, tempException.Message));
                        }
                    }
                }
            }

            // Cleanup runs whether or not TableIsReady succeeded, but only if the two early-return
            // checks above were passed.
            CloseTable(tableName);
            FreeSqlLibraryData();
            FreeLoadLibrary();
        }

        /// <summary>
        /// 查询ios4以上版本删除的数据
        /// </summary>
        /// <param name="modelList"></param>
        private void QueryNotOver4DeletedData2(ref List<CalendarModel> modelList)
        {
            // Follows the same steps as QueryOver4DeletedData2, applied to CalendarItem and with
            // one extra column so that IsReminder can be recovered.
            string tableName = "CalendarItem";

            if (string.IsNullOrEmpty(resolvePath))
            {
                LogMessager.WriteInfo("Resolve Path Is Null. Read Delete Data Is Failed.");
                return;
            }

            // entity_type is index 6 and is read as Int32; the other columns keep the same
            // positions as in the event version.
            string[] columnNames = { "summary", "url", "description", "start_date", "end_date", "completion_date", "entity_type" };

            List<SqlitePragma> columnModelList = SearchColumnsInfo(columnNames);
            if (columnModelList == null || columnModelList.Count <= 0)
            {
                LogMessager.WriteInfo("sqliteprargmas is null.");
                return;
            }

            if (TableIsReady(tableName))
            {
                DllInvoke.SetValidRule openDllMtd = (DllInvoke.SetValidRule)dllInvoke.Invoke("SetValidRule", typeof(DllInvoke.SetValidRule));
                foreach (SqlitePragma columnModel in columnModelList)
                {
                    openDllMtd(columnModel.ColumnId, "", null);
                }

                int tableRows = GetTableRows(tableName);

                if (tableRows > 0)
                {
                    if (modelList == null)
                    {
                        modelList = new List<CalendarModel>();
                    }
                    for (int row = 0; row < tableRows; row++)
                    {
                        try
                        {
                            string sumValue = GetTextColumnData(tableName, columnNames[0], row);
                            string urlValue = GetTextColumnData(tableName, columnNames[1], row);
                            string descValue = GetTextColumnData(tableName, columnNames[2], row);

                            if (!string.IsNullOrEmpty(sumValue))
                            {
                                sumValue = sumValue.Replace("\0", "");
                            }
                            if (!string.IsNullOrEmpty(urlValue))
                            {
                                urlValue = urlValue.Replace("\0", "");
                            }
                            if (!string.IsNullOrEmpty(descValue))
                            {
                                descValue = descValue.Replace("\0", "");
                            }

                            if (string.IsNullOrEmpty(sumValue) && string.IsNullOrEmpty(urlValue) && string.IsNullOrEmpty(descValue))
                            {
                                continue;
                            }

                            CalendarModel calendarModel = new CalendarModel();
                            calendarModel.Summary = sumValue;
                            calendarModel.IsDeleteData = true;
                            calendarModel.Description = descValue;
                            calendarModel.StartTime = GetInt64ColumnData(tableName, columnNames[3], row);
                            calendarModel.EndTime = GetInt64ColumnData(tableName, columnNames[4], row);
                            calendarModel.CompletionTime = GetInt64ColumnData(tableName, columnNames[5], row);
                            calendarModel.Url = urlValue;

                            // Uses the same reminder rule as the live query: only the value 3 sets
                            // IsReminder.
                            int entityType = GetInt32ColumnData(tableName, columnNames[6], row);
                            if (entityType == 3)
                            {
                                calendarModel.IsReminder = true;
                            }
                            else
                            {
                                calendarModel.IsReminder = false;
                            }

                            modelList.Add(calendarModel);
                        }
                        catch (Exception tempException)
                        {
                            LogMessager.WriteInfo(string.Format("query sigle calendar(delete) error!---StackTrace:{0}---Message:{1}", tempException.StackTrace, tempException.Message));
                        }
                    }
                }
            }

            CloseTable(tableName);
            FreeSqlLibraryData();
            FreeLoadLibrary();
        }
    }

    /// <summary>
    /// Holds one calendar entry, either read live or recovered. Strings start empty and numbers at
    /// 0, so a field that a reader does not set keeps those values.
    /// </summary>
    public class CalendarModel
    {
        private int _rowID;
        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; }
        }

        private string _summary = "";
        public string Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }

        /// <summary>
        /// Set to true only by the two deleted-row passes.
        /// </summary>
        private bool _isDeleteData = false;
        public bool IsDeleteData
        {
            get { return _isDeleteData; }
            set { _isDeleteData = value; }
        }

        private string _description = "";
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// The time fields hold the raw numbers from the database columns, as doubles from the live
        /// query or as Int64 values from recovery, with no conversion to a date.
        /// </summary>
        private double _startTime = 0;
        public double StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        private double _endTime = 0;
        public double EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        private string _location = "";
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>
        /// Stays 0 for entries from the event table, where the live query sets it explicitly.
        /// </summary>
        private double _completionTime = 0;
        public double CompletionTime
        {
            get { return _completionTime; }
            set { _completionTime = value; }
        }

        private string _url = "";
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        private bool _allDay = false;
        public bool AllDay
        {
            get { return _allDay; }
            set { _allDay = value; }
        }

        private bool _isReminder = false;
        public bool IsReminder
        {
            get { return _isReminder; }
            set { _isReminder = value; }
        }
    }
}

/*
 * Reads reminder rows (entity_type 3) from a calendar SQLite database, rebuilds deleted reminders
 * from a raw-record scan, and writes recovered or compared records back into a target database.
 * Reading goes through QueryDataAbove4, which fills ReminderItemList, a location-title cache and
 * the cached default calendar and store ids. GetResultJson and the insert methods later read those
 * fields, so a read of the database should come before any insert. InsertRecoverData copies chosen
 * source items and their dependent rows inside one target transaction. It picks SQL column lists
 * from the major versions of the target (version) and source (_sourceVersion) databases.
 * InsertRecovertDeletedData writes deleted-reminder models back as new CalendarItem rows with
 * freshly generated identifiers.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System.IO;
using SysLog = ToolsBag.SysLog;
using ToolsBag.Tool;
using System.Data.SQLite;
using System.Data;
using System.Reflection;
using System.Linq;
using SqliteDAO.Interface;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Keeps state across calls for one target database: paths set by the Init methods, the result
    /// lists, and ids cached while reading. The connections (dbConnection, sourceConnection), the
    /// open/close and table-check helpers, the pause check and the success counters are not
    /// declared here; this class uses them from its base.
    /// </summary>
    public class ReminderDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Reflection cache that GetResultJson refills for every recovered column with
        /// CalendarModel's public instance properties; it is read only inside that loop.
        /// </summary>
        private PropertyInfo[] properties;
        /// <summary>
        /// Target database version taken by the constructor. Every insert path reads its Major to
        /// choose a column list, so it must be non-null before inserting, although
        /// InitNormalDataBase tolerates null.
        /// </summary>
        private Version version;
        /// <summary>
        /// Version of the compare source database, set by GetSourceBackupInfo. The insert helpers
        /// read its Major to choose the source SELECT, so GetSourceBackupInfo must run before
        /// InsertRecoverData.
        /// </summary>
        public Version _sourceVersion;

        /// <summary>
        /// Added Reminder item list.
        /// </summary>
        public List<CalendarModel> AddReminderItemList { get; set; }

        /// <summary>
        /// Reminder item list.
        /// </summary>
        public List<CalendarModel> ReminderItemList { get; set; }
        /// <summary>
        /// Deleted Reminders Item List
        /// </summary>
        public List<CalendarModel> ReminderDelItemList { get; set; }


        /// <summary>
        /// Raised once for each reminder accepted into ReminderItemList or ReminderDelItemList, so
        /// a caller can show progress item by item. In QueryDataAbove4 the handler runs while the
        /// data reader is still open on the connection.
        /// </summary>
        public delegate void AnalysisProgressHanlder(CalendarModel calendarItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        /// <summary>
        /// Key-LocationID;Value-Location
        /// </summary>
        private Dictionary<int, string> LocationInfoList = new Dictionary<int, string>();
        /// <summary>
        /// dataBase key
        /// </summary>
        public string dbKeyName;
        /// <summary>
        /// iOS >= 4 flag
        /// </summary>
        bool iosAbove4 = true;
        /// <summary>
        /// single instance database path
        /// </summary>
        public string dbPath = "";
        /// <summary>
        /// Path of the compare source database, built by GetSourceBackupInfo and opened by
        /// InsertRecoverData with the false flag of OpenDBCon.
        /// </summary>
        public string sourceDBPath = "";
        /// <summary>
        /// default taks calendar id
        /// </summary>
        private int defaultTaskCalendarId;
        /// <summary>
        /// Row ids that QureyCalendarIDVal finds by exact name in the store table, next to
        /// defaultTaskCalendarId found in the calendar table; each stays at its last value, 0 on a
        /// new instance, when no row matches. defaultStoreId becomes the store_id of each
        /// CalendarItemChanges row, and defaultTaskCalendarId the calendar of every restored
        /// deleted reminder.
        /// </summary>
        private int defaultStoreId;
        private int otherStoreId;
        private int subscribedId;

        List<int> calendarTypeList = new List<int>();

        public ReminderDataDAL(Version iOSVersion)
        {
            // Only the target version is captured here; the database paths come later from
            // InitNormalDataBase or InitDFUDataBase, and the source version from
            // GetSourceBackupInfo.
            this.version = iOSVersion;
        }

        /// <summary>
        /// IDataBase接口
        /// </summary>
        /// <returns></returns>
        public List<CalendarModel> QueryData()
        {
            // Delegates to the single reading path. The returned list is the same instance stored
            // in ReminderItemList, so repeated calls append new rows to it rather than replacing
            // it.
            return QueryDataAbove4();
        }

        /// <summary>
        /// iOS >= 4
        /// </summary>
        /// <returns></returns>
        public List<CalendarModel> QueryDataAbove4()
        {
            // The list is created before the try block, so the method never returns null, even
            // when opening or reading fails. Rows from an earlier call stay in the list and new
            // ones are appended after them.
            if (ReminderItemList == null)
            {
                ReminderItemList = new List<CalendarModel>();
            }
            try
            {
                // When the database cannot be opened nothing is read and the current list is
                // returned. Otherwise the connection opened here stays in use through
                // QureyCalendarIDVal, which reads on it before CloseDBCon closes it.
                if (OpenDBCon(dbPath))
                {
                    // A database without this table skips both the reminder read and the per-item
                    // location lookup, but the Location cache and the calendar and store ids below
                    // are still gathered.
                    if (CheckTableExist("calendaritem"))
                    {
                        // Only entity_type 3 rows are taken as reminders. rowid is kept because it
                        // later keys the alarm-to-location lookup; the column order matters
                        // because creation_date is read by position below.
                        string sql = "select rowid,summary,description,creation_date,start_date,end_date,completion_date,all_day,url,entity_type from calendaritem where entity_type=3";
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = sql;
                            using (SQLiteDataReader dbdr = command.ExecuteReader())
                            {
                                if (dbdr.HasRows)
                                {
                                    while (dbdr.Read())
                                    {
                                        // Checked once per row, so a pause or skip request takes
                                        // effect between rows. After a break the rows read so far
                                        // remain in the list, and the location lookup still runs
                                        // over all of them.
                                        CheckSuspendThread();
                                        if (IsSkip)
                                        {
                                            break;
                                        }
                                        CalendarModel model = new CalendarModel();
                                        // Null columns become 0 or an empty string, so later code
                                        // such as the Summary comparison in GetResultJson never
                                        // meets null text coming from this path.
                                        model.RowID = dbdr["rowid"] != DBNull.Value ? Convert.ToInt32(dbdr["rowid"]) : 0;
                                        model.Summary = dbdr["summary"] != DBNull.Value ? dbdr["summary"].ToString() : "";
                                        model.Description = dbdr["Description"] != DBNull.Value ? dbdr["Description"].ToString() : "";
                                        model.Url = dbdr["url"] != DBNull.Value ? dbdr["url"].ToString() : "";
                                        if (dbdr["start_date"] != DBNull.Value && !string.IsNullOrEmpty(dbdr["start_date"].ToString()))
                                        {
                                            model.StartTime = Convert.ToDouble(dbdr["start_date"]);
                                        }
                                        if (dbdr["end_date"] != DBNull.Value && !string.IsNullOrEmpty(dbdr["end_date"].ToString()))
                                        {
                                            model.EndTime = Convert.ToDouble(dbdr["end_date"]);
                                        }
                                        if (dbdr["creation_date"] != DBNull.Value && !string.IsNullOrEmpty(dbdr["creation_date"].ToString()))
                                        {
                                            // GetDouble(3) reads creation_date by position in the
                                            // SELECT above (rowid 0, summary 1, description 2,
                                            // creation_date 3); reordering that column list
                                            // changes what is read here.
                                            model.CreationDate = dbdr.GetDouble(3);
                                        }
                                        if (dbdr["completion_date"] != DBNull.Value && !string.IsNullOrEmpty(dbdr["completion_date"].ToString()))
                                        {
                                            model.CompletionTime = Convert.ToDouble(dbdr["completion_date"]);
                                        }
                                        model.AllDay = dbdr["all_day"] != DBNull.Value ? Convert.ToInt32(dbdr["all_day"]) : 0;
                                        // The flag is set before the event fires, so a handler
                                        // sees a fully flagged reminder; the event runs before the
                                        // item is added to the list.
                                        model.IsReminder = true;
                                        if (model.IsReminder && AnalysisProgressEvent != null)
                                        {
                                            AnalysisProgressEvent(model);
                                        }
                                        ReminderItemList.Add(model);
                                    }
                                }
                            }
                            // The two lookups differ only in the Alarm column that points back to
                            // the item: calendaritem_owner_id in one schema and owner_id in the
                            // other. The subquery yields one alarm rowid; when an item has several
                            // alarms SQLite takes the first row the subquery returns.
                            string sqlStr = "select title  from location where alarm_owner_id=(select rowid from alarm where calendaritem_owner_id =@calendaritem_owner_id)";
                            string sql1 = "select title  from location where alarm_owner_id=(select rowid from alarm where owner_id =@calendaritem_owner_id)";
                            // The schema probe overwrites command.CommandText, so the lookup text
                            // is assigned only after it returns. The command reused here is the
                            // one whose reader was disposed just above, so it is free to run
                            // again.
                            if (CheckCalendarItemOwnerIdExist(command))
                            {
                                command.CommandText = sqlStr;
                            }
                            else
                            {
                                command.CommandText = sql1;
                            }
                            // The lookup runs once for each item read, using the item's RowID;
                            // when no location row matches, the item's Location is left unchanged.
                            foreach (CalendarModel model in ReminderItemList)
                            {
                                command.Parameters.AddWithValue("@calendaritem_owner_id", model.RowID);
                                // A DBNull result is turned into null so only real titles are
                                // stored in Location.
                                object rObj = Convert.IsDBNull(command.ExecuteScalar()) ? null : command.ExecuteScalar();
                                if (rObj != null)
                                {
                                    model.Location = rObj.ToString();
                                }
                            }
                        }
                    }

                    // The whole Location table is cached as rowid to title so GetResultJson can
                    // turn a recovered location_id into a title. The cache fills even when no
                    // reminder rows were read.
                    if (CheckTableExist("Location"))
                    {
                        using (SQLiteCommand command = new SQLiteCommand("select rowid,title from Location", dbConnection))
                        {
                            using (SQLiteDataReader dbdr = command.ExecuteReader())
                            {
                                if (dbdr.HasRows)
                                {
                                    while (dbdr.Read())
                                    {
                                        int rID = dbdr.GetInt32(0);
                                        string title = dbdr["title"] != DBNull.Value ? dbdr["title"].ToString() : "";
                                        // The first title seen for a rowid wins. Entries are never
                                        // removed, so across repeated calls the cache only grows.
                                        if (!LocationInfoList.Keys.Contains(rID))
                                        {
                                            LocationInfoList.Add(rID, title);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Runs on the still-open connection to cache the default task calendar and
                    // store ids that the insert methods need, so it has to come before CloseDBCon.
                    QureyCalendarIDVal();
                    CloseDBCon(true);
                }
            }
            catch (Exception exc)
            {
                // Any failure is logged and swallowed; the caller still receives the rows gathered
                // before the failure.
                SysLog.LogMessager.WriteInfo(string.Format("QueryDataAbove4 method failed.Message:{0},Stack:{1}", exc.Message, exc.StackTrace));
            }
            return ReminderItemList;
        }

        /// <summary>
        /// How to prepare the file for extraction
        /// </summary>
        /// <param name="backupPath"></param>
        /// <returns></returns>
        public bool InitNormalDataBase(string backupPath)
        {
            // A null version leaves isOverTenVersion as it was; otherwise a major version of 10 or
            // higher sets it to true and any lower one to false. The flag is set before the call
            // to BackupChangeDataBase below and is not read elsewhere in this class.
            if (version != null)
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
            // The fixed key names the calendar database inside the backup. It is kept in dbKeyName
            // and passed to BackupChangeDataBase, whose returned path becomes dbPath.
            dbKeyName = "2041457d5fe04d39d0ab481178355df6781e6858";
            dbPath = BackupChangeDataBase(DBTypeEnum.Calendar, backupPath, dbKeyName);
            // Success needs both a non-empty path and an existing file; otherwise false is
            // returned while dbPath keeps the value just assigned.
            if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the database path from an already resolved map instead of a backup folder. Only
        /// the Calendar entry is used; a null map or a missing entry returns false and leaves
        /// dbPath unchanged.
        /// </summary>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            if (dictPath == null) return false;

            if (dictPath.ContainsKey(DBTypeEnum.Calendar))
            {
                dbPath = dictPath[DBTypeEnum.Calendar];
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the read and logs the count. Because QueryDataAbove4 always leaves ReminderItemList
        /// non-null, this returns true even when the database could not be opened, and the count
        /// log before the null check relies on that.
        /// </summary>
        public bool QueryDataBaseData()
        {

            SysLog.LogMessager.WriteInfo("---------Query reminder DataBase >4 Datas----------");
            QueryDataAbove4();
            SysLog.LogMessager.WriteInfo("Get reminder data count:" + this.ReminderItemList.Count.ToString());
            SysLog.LogMessager.WriteInfo("Query reminder database end.");
            if (this.ReminderItemList != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deleted-record recovery needs the column layout first: QueryCareTableModel fills
        /// tableName, careColumnArray, careLen and tableDelModels, which QueryDelData and
        /// GetResultJson then use. If the layout cannot be found, false is returned without
        /// scanning.
        /// </summary>
        public bool QueryDataBaseDelData()
        {
            SysLog.LogMessager.WriteInfo("QueryDataBaseDelData method.start query reminder deleted datas.");
            bool hasResult = false;
            if (this.QueryCareTableModel())
            {
                // GetResultJson is passed as the callback that receives the scan result as JSON
                // text; the return value is whatever QueryDelData reports.
                hasResult = DelDataSingleStand.CreateInstence().QueryDelData(dbPath, tableName, GetResultJson, careColumnArray, careLen);
            }
            return hasResult;
        }

        /// <summary>
        /// Turns one JSON scan result into deleted reminder models. Each dictionary value is the
        /// column list of one recovered row. Columns are matched to tableDelModels by column index,
        /// then to CalendarModel properties through PropertyMappingAttribute. It reads
        /// ReminderItemList and LocationInfoList, so QueryDataAbove4 must have run first;
        /// ReminderDelItemList is created on first use and appended to.
        /// </summary>
        internal void GetResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }

            DelDataSingleStand singleInstance = DelDataSingleStand.CreateInstence();
            // A parse that yields null ends the call with no change; an empty or null string has
            // already returned before the singleton was fetched.
            Dictionary<string, List<Column>> resultDict = Utility.JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (resultDict == null)
            {
                return;
            }
            if (this.ReminderDelItemList == null)
            {
                this.ReminderDelItemList = new List<CalendarModel>();
            }

            foreach (string sqlite_sequenceKey in resultDict.Keys)
            {
                List<Column> columnList = resultDict[sqlite_sequenceKey];
                // Rows with no columns are skipped before the pause check, so an all-empty result
                // never waits on a pause.
                if (columnList == null || columnList.Count == 0)
                {
                    continue;
                }
                // A skip request stops the loop over rows, but the count log at the end still
                // runs.
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                CalendarModel model = new CalendarModel();
                // IsDeleteData marks models rebuilt from the scan so callers can tell them apart
                // from rows read by QueryDataAbove4.
                model.IsDeleteData = true;
                //遍历表格查询结果
                CalendarModel rebuildedGeolocation_mapItem;

                // Each care column is looked up in the row by its Cid. tableDelModels holds the
                // twelve columns chosen in QueryCareTableModel, so any other columns in the row
                // are ignored.
                foreach (TableModel item in this.tableDelModels)
                {
                    //遍历一行数据结果找出字段相同的属性赋值
                    Column column = columnList.Find((t) => t.columnIndex == item.Cid);
                    if (column != null)
                    {
                        // ConvertColumnHexTextToObject turns the raw column into an object; a null
                        // result means no usable value, and the column is skipped.
                        object columnValue = singleInstance.ConvertColumnHexTextToObject(column);
                        if (columnValue == null) continue;

                        // The property list is fetched again for every column. The loop stops at
                        // the first property whose MatchName contains the column name, ignoring
                        // case; for the column start_date, a property whose MatchName holds
                        // start_date in any letter case is chosen.
                        properties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo p in properties)
                        {
                            PropertyMappingAttribute[] attributes = (PropertyMappingAttribute[])(p.GetCustomAttributes(typeof(PropertyMappingAttribute), true));
                            if (attributes != null && attributes.Count() > 0 && !string.IsNullOrEmpty(attributes[0].MatchName)
                                && attributes[0].MatchName.ToLower().Contains(item.Name.ToLower()))
                            {
                                // location_id is never stored directly: the id is looked up in
                                // LocationInfoList and, when found, its title goes to Location.
                                // With column value 7 and a cache holding rowid 7, Location takes
                                // that title; with an empty cache, an unknown id or a failed
                                // conversion, Location stays as it was. Every path breaks, so the
                                // generic setter is skipped.
                                if (attributes[0].MatchName.Contains("location_id"))
                                {
                                    if (this.LocationInfoList.Count > 0)
                                    {
                                        try
                                        {
                                            int location_id = Convert.ToInt32(columnValue);
                                            if (LocationInfoList.Keys.Contains(location_id))
                                            {
                                                model.Location = LocationInfoList[location_id];
                                            }
                                            break;
                                        }
                                        catch
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                // The value is assigned only when CheckPropertyTypeIsEqual accepts
                                // it for the property, and string values are passed through
                                // CommonTool.FilterTextContent first. Any exception is swallowed
                                // and the column is left unset.
                                try
                                {
                                    if (singleInstance.CheckPropertyTypeIsEqual(p, columnValue))
                                    {
                                        if (p.PropertyType.Name.ToLower() == "string")
                                        {
                                            columnValue = CommonTool.FilterTextContent(columnValue.ToString());
                                        }

                                        p.SetValue(model, columnValue, null);
                                    }
                                    // The loop breaks after the first matching property whether or
                                    // not it was set, so one column fills at most one property.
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
                // Rows without a creation date get the current time from
                // Tools.ConvertCurrentToHightTime, so the display_order cast in
                // InsertToCalendarItemRecords always has a value to use.
                if (model.CreationDate == 0)
                {
                    model.CreationDate = Tools.ConvertCurrentToHightTime();
                }

                // After format correction, Summary loses line breaks and NUL characters so the
                // comparison below works on single-line text; Description keeps its line breaks.
                model.Summary = Tools.CorrectTextFormat(model.Summary);
                model.Description = Tools.CorrectTextFormat(model.Description);
                model.Summary = model.Summary.Replace("\n", "").Replace("\r", "").Replace("\0", "");

                // Only entity_type 3 counts as a reminder; other recovered rows are built but
                // dropped by the acceptance test below.
                if (model.EntityType == 3)
                {
                    model.IsReminder = true;
                }
                else
                {
                    model.IsReminder = false;
                }

                // A recovered row is kept only when its Summary is non-empty and matches neither a
                // live reminder nor an already kept deleted one. A recovered 'Buy milk' is dropped
                // if ReminderItemList already holds 'Buy milk'; the match is exact and
                // case-sensitive, so 'buy milk' would be kept.
                CalendarModel normalItem = this.ReminderItemList.Find((c) => c.Summary == model.Summary);
                rebuildedGeolocation_mapItem = this.ReminderDelItemList.Find((c) => c.Summary == model.Summary);
                if (normalItem == null && rebuildedGeolocation_mapItem == null
                    && !string.IsNullOrEmpty(model.Summary) && model.IsReminder)
                {
                    // Progress is reported only for accepted rows, after all filtering has been
                    // applied.
                    if (this.AnalysisProgressEvent != null)
                    {
                        AnalysisProgressEvent(model);
                    }
                    this.ReminderDelItemList.Add(model);
                }
            }
            SysLog.LogMessager.WriteInfo("Get deleted reminder data count:" + this.ReminderDelItemList.Count.ToString());
        }

        /// <summary>
        /// Returns the type's default value; this class supplies no simplified compare data.
        /// </summary>
        public override T QueryCompareSimplifyData<T>()
        {
            return default(T);
        }

        /// <summary>
        /// 初始化结果集需要查找需要的表名或字段名
        /// </summary>
        /// <returns></returns>
        public override bool QueryCareTableModel()
        {
            // Resolves column positions in CalendarItem for the deleted-data scan. It opens the
            // database, asks the base helper for the calendar_id column index, then for the twelve
            // columns mapped in GetResultJson. It returns false if the database cannot be opened
            // or either lookup comes back empty, and closes the connection whenever it opened it.
            bool needCare = true;
            if (OpenDBCon(dbPath))
            {
                List<string> careTabelAndColumnList = new List<string>();
                careTabelAndColumnList.Add("calendar_id");

                // tableName is also read by QueryDataBaseDelData, which passes it to QueryDelData
                // along with the column data set below.
                tableName = "CalendarItem";

                List<TableModel> tableList = QueryTableColumnIndex(careTabelAndColumnList, tableName);
                if (tableList == null || tableList.Count == 0)
                {
                    needCare = false;
                }
                if (needCare)
                {
                    List<int> colArray = new List<int>();

                    foreach (TableModel model in tableList)
                    {
                        colArray.Add(model.Cid);
                    }

                    // careColumnArray and careLen describe the calendar_id lookup handed to
                    // QueryDelData; careLen equals the number of entries returned, for example 1
                    // when the single requested name is found once.
                    this.careColumnArray = colArray.ToArray();
                    this.careLen = colArray.Count;
                    List<string> careTabelAndColumnList2 = new List<string>();
                    careTabelAndColumnList2.Add("summary");
                    careTabelAndColumnList2.Add("description");
                    careTabelAndColumnList2.Add("start_date");
                    careTabelAndColumnList2.Add("end_date");
                    careTabelAndColumnList2.Add("location_id");
                    careTabelAndColumnList2.Add("all_day");
                    careTabelAndColumnList2.Add("calendar_id");
                    careTabelAndColumnList2.Add("url");
                    careTabelAndColumnList2.Add("entity_type");

                    // The three timestamp columns are in the set so recovered rows can carry
                    // last_modified, completion and creation dates into CalendarModel.
                    careTabelAndColumnList2.Add("last_modified");
                    careTabelAndColumnList2.Add("completion_date");
                    careTabelAndColumnList2.Add("creation_date");


                    // tableDelModels is replaced on each call, and GetResultJson iterates it for
                    // every recovered row.
                    tableDelModels = QueryTableColumnIndex(careTabelAndColumnList2, tableName);
                    if (tableDelModels == null || tableDelModels.Count == 0)
                    {
                        needCare = false;
                    }
                }
                this.CloseDBCon(true);
                return needCare;
            }
            return false;
        }

        /// <summary>
        /// query store,calendar table
        /// </summary>
        private void QureyCalendarIDVal()
        {
            // Caches ids on the connection that is already open: the calendar titled with the
            // literal DEFAULT_TASK_CALENDAR_NAME, and the store rows named Default, Other and
            // Subscribed Calendars. Missing tables or rows leave the fields unchanged. Nothing is
            // opened here, so the call sits between OpenDBCon and CloseDBCon in QueryDataAbove4.
            if (CheckTableExist("calendar"))
            {
                string sqleStr = "select rowid from calendar where title='DEFAULT_TASK_CALENDAR_NAME'";
                using (SQLiteCommand command = new SQLiteCommand(sqleStr, dbConnection))
                {
                    // ExecuteScalar gives null when no calendar has that title; when several do,
                    // the id of the first returned row is used.
                    object valueObj = command.ExecuteScalar();
                    if (valueObj != null)
                    {
                        defaultTaskCalendarId = Convert.ToInt32(valueObj);
                    }
                }
            }

            if (CheckTableExist("store"))
            {
                string sqleStr = "select rowid,name from store";
                using (SQLiteCommand command = new SQLiteCommand(sqleStr, dbConnection))
                {
                    using (SQLiteDataReader dbdr = command.ExecuteReader())
                    {
                        while (dbdr.Read())
                        {
                            int rowID = dbdr.GetInt32(0);
                            // Names are compared exactly and case-sensitively; a name matching
                            // none of the three is ignored, and a repeated name leaves the id of
                            // the last row read.
                            string name = dbdr["name"].ToString();
                            if (name.Equals("Default"))
                            {
                                defaultStoreId = rowID;
                            }
                            else if (name.Equals("Other"))
                            {
                                otherStoreId = rowID;
                            }
                            else if (name.Equals("Subscribed Calendars"))
                            {
                                subscribedId = rowID;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 提取需要比较的备份数据的信息
        /// </summary>
        /// <param name="sourceVersion"></param>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            // Only builds the source path; nothing is opened here. From major version 10 the file
            // sits in a subfolder named after the key's first two characters, so backup folder B
            // gives B/(first two key characters)/(key); earlier versions keep the file directly in
            // B.
            SysLog.LogMessager.WriteInfo("---------Get reminder backup info----------");
            this._sourceVersion = sourceVersion;
            bool hasFile = false;
            if (_sourceVersion.Major >= 10)
            {
                string directoryName = Path.Combine(sourcebackupPath, "2041457d5fe04d39d0ab481178355df6781e6858".Substring(0, 2));
                sourceDBPath = Path.Combine(directoryName, "2041457d5fe04d39d0ab481178355df6781e6858");
            }
            else
            {
                sourceDBPath = Path.Combine(sourcebackupPath, "2041457d5fe04d39d0ab481178355df6781e6858");
            }

            // Path.Combine with the fixed key never yields an empty string, so this returns true
            // for any non-null backup path; whether the file can be opened is settled by OpenDBCon
            // in InsertRecoverData.
            if (!string.IsNullOrEmpty(sourceDBPath))
            {
                hasFile = true;
            }
            return hasFile;
        }

        /// <summary>
        /// 执行插入操作，插入需要恢复的数据
        /// </summary>
        public void InsertRecoverData(List<int> keyList)
        {
            // Copies the source CalendarItem rows whose rowids are in keyList, with their
            // dependent rows, into the target. The source is opened with the false flag and the
            // target with the default; the two CloseDBCon calls at the end mirror these opens.
            // Calendars are mapped once before the loop, then each item and its dependents are
            // inserted inside one target transaction, so the batch commits or rolls back as a
            // whole.
            SysLog.LogMessager.WriteInfo("InsertRecoverData method,start insert compare reminder .");
            List<int> compareKeys = keyList;
            if (OpenDBCon(sourceDBPath, false))
            {
                if (OpenDBCon(dbPath))
                {
                    using (SQLiteCommand sourceCmdSec = new SQLiteCommand(sourceConnection))
                    {
                        using (SQLiteCommand changeCmd = new SQLiteCommand(dbConnection))
                        {
                            // The transaction is begun on the target connection only. Both
                            // commands are created once and reused for every statement, so each
                            // helper sets CommandText before it executes.
                            using (SQLiteTransaction sqlTran = changeCmd.Connection.BeginTransaction())
                            {
                                try
                                {
                                    // Must run first: it returns the source-to-target calendar id
                                    // map that InsertCalendarItemRecord uses for calendar_id, and
                                    // it may set defaultTaskCalendarId when it creates that
                                    // calendar.
                                    Dictionary<int, int> sourceTargetCalendarIDs = InsertCalendarTable(sourceCmdSec, changeCmd);

                                    foreach (int item in compareKeys)
                                    {
                                        // newItemID is -1 when the source row was not found or the
                                        // insert failed. The dependent inserts below are then
                                        // skipped.
                                        int newItemID = InsertCalendarItemRecord(item, sourceTargetCalendarIDs, sourceCmdSec, changeCmd);
                                        if (newItemID == -1)
                                        {
                                            continue;
                                        }

                                        // ScheduledTaskCache is copied only when both databases
                                        // are major 7 or newer; a source at 6 with a target at 9
                                        // skips it.
                                        if (version.Major >= 7 && _sourceVersion.Major >= 7)
                                        {
                                            InsertScheduledTaskCacheRecord(item, newItemID, sourceCmdSec, changeCmd);
                                        }

                                        // Each helper gets the new item id so copied rows point at
                                        // the inserted item. The OccurrenceCache,
                                        // ScheduledTaskCache, CategoryLink and ExceptionDate
                                        // helpers do not catch exceptions, so a failure there
                                        // rolls back every item in the batch; the CalendarItem,
                                        // Recurrence, Alarm and Location helpers log errors and
                                        // return.
                                        InsertOccurrenceCacheRecord(item, newItemID, sourceCmdSec, changeCmd);

                                        InsertRecurrenceRecord(item, newItemID, sourceCmdSec, changeCmd);
                                        int sourceAlarmId = 0;
                                        // InsertAlarmRecord returns the id of the last alarm it
                                        // inserted, or -1 if none, and reports through
                                        // sourceAlarmId the source id of the last alarm it read,
                                        // also -1 if none. The location copy needs both values, so
                                        // it has to follow.
                                        int newAlarmID = InsertAlarmRecord(item, out sourceAlarmId, newItemID, sourceCmdSec, changeCmd);
                                        InsertLocationRecord(sourceAlarmId, newItemID, newAlarmID, sourceCmdSec, changeCmd);

                                        InsertCategoryLinkRecord(item, newItemID, sourceCmdSec, changeCmd);

                                        InsertExceptionDateRecord(item, newItemID, sourceCmdSec, changeCmd);
                                    }
                                    // Reached only when no helper let an exception escape; the
                                    // items counted in SuccessCount are then kept in the target.
                                    sqlTran.Commit();
                                }
                                catch (Exception ex)
                                {
                                    // On rollback SuccessCount is reset to 0, because none of the
                                    // items counted during the loop remain in the target.
                                    this.SuccessCount = 0;
                                    SysLog.LogMessager.WriteInfo("----Error----:Merge insert reminder error:" + ex.StackTrace.ToString() + ex.Message);
                                    sqlTran.Rollback();
                                }
                            }
                        }
                    }
                }
                // CloseDBCon(true) runs only when the source connection opened, while
                // CloseDBCon(false) below runs in every case.
                CloseDBCon(true);
            }
            CloseDBCon(false);
            SysLog.LogMessager.WriteInfo("InsertRecoverData method,insert compare reminder end .");
        }

        /// <summary>
        /// Copies every ExceptionDate row of the source item. A date of 0 or less is not copied.
        /// </summary>
        private void InsertExceptionDateRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Rows are matched by the source item's rowid and written with newItemID as owner;
            // sync_order is copied as read.
            sourceCmd.CommandText = "SELECT date, sync_order FROM ExceptionDate where owner_id=@owner_id;";
            sourceCmd.Parameters.AddWithValue("@owner_id", item);
            using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
            {
                while (dbdr.Read())
                {
                    targetCmd.CommandText = "insert into ExceptionDate (owner_id,date, sync_order)"
                                              + "values(@owner_id,@date, @sync_order)";
                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    // GetDouble reads date by its position in the SELECT. A date of 0 or less
                    // skips the insert for that row, so 0 is dropped while 150000000.0 is written.
                    double newDate = dbdr.GetDouble(0);
                    if (newDate > 0)
                    {
                        targetCmd.Parameters.AddWithValue("@date", newDate);
                        targetCmd.Parameters.AddWithValue("@sync_order", dbdr["sync_order"]);
                    }
                    else
                    {
                        continue;
                    }
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 插入Identity表
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertIdentityTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies Identity rows whose address is not yet in the target, running a count query
            // for each source row. A row is inserted only when the count comes back as exactly 0.
            // No ids are returned, so nothing maps source identities to target ones.
            sourceCmd.CommandText = "SELECT display_name, address, first_name, last_name FROM Identity;";
            using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
            {
                while (dbdr.Read())
                {
                    targetCmd.CommandText = "SELECT count(address) FROM Identity where address=@address;";
                    targetCmd.Parameters.AddWithValue("@address", dbdr["address"]);
                    object valueObj = targetCmd.ExecuteScalar();
                    // A null scalar or a count above 0 means the address already exists and the
                    // source row is skipped.
                    if (valueObj != null && Convert.ToInt32(valueObj) <= 0)
                    {
                        targetCmd.CommandText = "insert into Identity( display_name, address, first_name, last_name) values(@display_name, @address, @first_name, @last_name)";
                        targetCmd.Parameters.AddWithValue("@display_name", dbdr["display_name"]);
                        targetCmd.Parameters.AddWithValue("@address", dbdr["address"]);
                        targetCmd.Parameters.AddWithValue("@first_name", dbdr["first_name"]);
                        targetCmd.Parameters.AddWithValue("@last_name", dbdr["last_name"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }

            }
        }

        /// <summary>
        /// 插入OccurrenceCache表记录
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertOccurrenceCacheRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies each OccurrenceCache row of the source item with event_id set to newItemID.
            // calendar_id and store_id are not copied: they come from the target calendar that the
            // new item belongs to, and stay -1 if that lookup finds nothing.
            sourceCmd.CommandText = "SELECT day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date FROM OccurrenceCache where event_id=@event_id;";
            sourceCmd.Parameters.AddWithValue("@event_id", item);
            using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
            {
                while (dbdr.Read())
                {
                    int storeId = -1;
                    int calendarId = -1;
                    // The lookup depends only on newItemID, so it returns the same calendar and
                    // store for every row of this item.
                    targetCmd.CommandText = "select rowid,store_id from calendar where rowid in (select calendar_id from CalendarItem where rowid=@rowid)";
                    targetCmd.Parameters.AddWithValue("@rowid", newItemID);
                    using (SQLiteDataReader objdr = targetCmd.ExecuteReader())
                    {
                        if (objdr.Read())
                        {
                            calendarId = objdr.GetInt32(0);
                            storeId = objdr.GetInt32(1);
                        }
                    }

                    targetCmd.CommandText = "insert into OccurrenceCache(day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date) values(@day, @event_id, @calendar_id, @store_id, @occurrence_date, @occurrence_start_date, @occurrence_end_date)";
                    // A DBNull day is passed on as DBNull and any other value is read as a double.
                    // The three occurrence date columns follow the same rule and are read by
                    // positions 4, 5 and 6 of the SELECT.
                    targetCmd.Parameters.AddWithValue("@day", System.DBNull.Value == dbdr.GetValue(0) ? dbdr.GetValue(0) : dbdr.GetDouble(0));
                    targetCmd.Parameters.AddWithValue("@event_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@calendar_id", calendarId);
                    targetCmd.Parameters.AddWithValue("@store_id", storeId);
                    targetCmd.Parameters.AddWithValue("@occurrence_date", System.DBNull.Value == dbdr.GetValue(4) ? dbdr.GetValue(4) : dbdr.GetDouble(4));
                    targetCmd.Parameters.AddWithValue("@occurrence_start_date", System.DBNull.Value == dbdr.GetValue(5) ? dbdr.GetValue(5) : dbdr.GetDouble(5));
                    targetCmd.Parameters.AddWithValue("@occurrence_end_date", System.DBNull.Value == dbdr.GetValue(6) ? dbdr.GetValue(6) : dbdr.GetDouble(6));
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 插入 ScheduledTaskCache表记录
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertScheduledTaskCacheRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies ScheduledTaskCache rows of the source task only when the target has none yet
            // for newItemID, so running it again for the same new id inserts nothing. day and
            // date_for_sorting keep DBNull or become doubles; completed and count are copied as
            // read.
            sourceCmd.CommandText = "SELECT day, date_for_sorting, completed, task_id, count FROM ScheduledTaskCache where task_id=@task_id;";
            sourceCmd.Parameters.AddWithValue("@task_id", item);
            targetCmd.CommandText = "SELECT Count(day) FROM ScheduledTaskCache where task_id=@task_id";
            targetCmd.Parameters.AddWithValue("@task_id", newItemID);
            object valueObj = targetCmd.ExecuteScalar();
            // A null scalar also skips the copy; only a count of exactly 0 lets the source rows
            // through.
            if (valueObj != null && Convert.ToInt32(valueObj) == 0)
            {
                using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
                {
                    while (dbdr.Read())
                    {
                        targetCmd.CommandText = "insert into ScheduledTaskCache(day, date_for_sorting, completed, task_id, count) values(@day, @date_for_sorting, @completed, @task_id, @count)";
                        targetCmd.Parameters.AddWithValue("@day", System.DBNull.Value == dbdr.GetValue(0) ? dbdr.GetValue(0) : dbdr.GetDouble(0));
                        targetCmd.Parameters.AddWithValue("@date_for_sorting", System.DBNull.Value == dbdr.GetValue(1) ? dbdr.GetValue(1) : dbdr.GetDouble(1));
                        targetCmd.Parameters.AddWithValue("@completed", dbdr["completed"]);
                        targetCmd.Parameters.AddWithValue("@task_id", newItemID);
                        targetCmd.Parameters.AddWithValue("@count", dbdr["count"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 插入CategoryLink表记录
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertCategoryLinkRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies each CategoryLink row of the source item with owner_id set to newItemID.
            sourceCmd.CommandText = "SELECT ROWID, owner_id, category_id FROM CategoryLink where owner_id=@owner_id;";
            sourceCmd.Parameters.AddWithValue("@owner_id", item);
            using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
            {
                while (dbdr.Read())
                {
                    // category_id is written as read from the source, without translation through
                    // a category id map.
                    targetCmd.CommandText = "insert into CategoryLink( owner_id, category_id) values( @owner_id, @category_id )";
                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@category_id", dbdr["category_id"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 插入Category表记录
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private Dictionary<int, int> InsertCategoryTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Builds a source-to-target Category id map. A source category with the same name and
            // entity_type as a target row maps to that row; otherwise it is inserted and mapped to
            // its new rowid. Source row 4 matching target row 9 adds 4 to 9 to the map.
            Dictionary<int, int> sourceTargetCategoryIDs = new Dictionary<int, int>();
            sourceCmd.CommandText = "SELECT ROWID, name, entity_type, hidden FROM Category;";
            using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
            {
                while (dbdr.Read())
                {
                    targetCmd.CommandText = "select rowid from category where name=@name and entity_type=@entity_type";
                    targetCmd.Parameters.AddWithValue("@name", dbdr["name"]);
                    targetCmd.Parameters.AddWithValue("@entity_type", dbdr["entity_type"]);
                    object valueObj = targetCmd.ExecuteScalar();
                    // A match needs both name and entity_type equal; the same name under another
                    // entity_type is treated as a new category.
                    if (valueObj != null)
                    {
                        sourceTargetCategoryIDs.Add(Convert.ToInt32(dbdr["rowid"]), Convert.ToInt32(valueObj));
                    }
                    else
                    {
                        targetCmd.CommandText = "insert into Category( name, entity_type, hidden) values( @name, @entity_type, @hidden )";
                        targetCmd.Parameters.AddWithValue("@name", dbdr["name"]);
                        targetCmd.Parameters.AddWithValue("@entity_type", dbdr["entity_type"]);
                        targetCmd.Parameters.AddWithValue("@hidden", dbdr["hidden"]);
                        targetCmd.ExecuteNonQuery();
                        // LAST_INSERT_ROWID is tied to the connection, so it returns the id of the
                        // insert just run through the target command.
                        targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                        object getIDObj = targetCmd.ExecuteScalar();
                        sourceTargetCategoryIDs.Add(Convert.ToInt32(dbdr["rowid"]), Convert.ToInt32(getIDObj));
                    }
                }
            }
            return sourceTargetCategoryIDs;
        }

        /// <summary>
        /// 插入Alarm表记录
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sourceAlarmId"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private int InsertAlarmRecord(int item, out int sourceAlarmId, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies the alarms of one source item. The SELECT follows the source version and
            // schema, the INSERT the target's: major 5 uses the shortest column list, major 9 and
            // up with a calendaritem_owner_id column uses the split owner columns, and any other
            // version uses owner_id. It returns the last inserted alarm id or -1 and reports the
            // last source alarm id read through sourceAlarmId.
            int newID = -1;
            sourceAlarmId = -1;
            #region
            string sql9 = "SELECT ROWID, trigger_date, trigger_interval, type, calendar_owner_id,"
                        + "calendaritem_owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity,"
                        + " disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id"
                        + " FROM Alarm where calendaritem_owner_id=@owner_id;";

            string sql6 = "SELECT ROWID, trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep,"
                        + " UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id FROM Alarm where owner_id=@owner_id;";

            string sql5 = "SELECT ROWID, trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep,"
                        + " UUID, proximity, disabled, location_id FROM Alarm where owner_id=@owner_id;";

            string sqlInsert9 = @"insert into Alarm ( trigger_date, trigger_interval, type, calendar_owner_id,calendaritem_owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id)
                                        values( @trigger_date, @trigger_interval, @type, @calendar_owner_id, @calendaritem_owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep,@UUID, @proximity, @disabled, @location_id, @acknowledgedDate, @default_alarm, @orig_alarm_id )";

            string sqlInsert6 = @"insert into Alarm ( trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id)
                                        values( @trigger_date, @trigger_interval, @type, @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep,
                                        @UUID, @proximity, @disabled, @location_id, @acknowledgedDate, @default_alarm, @orig_alarm_id )";
            string sqlInsert5 = @"insert into Alarm ( trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id)
                                        values( @trigger_date, @trigger_interval, @type, @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep,
                                        @UUID, @proximity, @disabled, @location_id)";
            #endregion
            // Both schema probes run before any query text is set, because each probe overwrites
            // the CommandText of the command it is given.
            bool compareDBHasCalendarItemOwnerID = CheckCalendarItemOwnerIdExist(sourceCmd);
            bool hasCalendarItemOwnerID = CheckCalendarItemOwnerIdExist(targetCmd);
            if (_sourceVersion.Major == 5)
            {
                sourceCmd.CommandText = sql5;
                sourceCmd.Parameters.AddWithValue("@owner_id", item);
            }
            else if (_sourceVersion.Major >= 9 & compareDBHasCalendarItemOwnerID)
            {
                sourceCmd.CommandText = sql9;
                sourceCmd.Parameters.AddWithValue("@calendaritem_owner_id", item);
            }
            else
            {
                sourceCmd.CommandText = sql6;
                sourceCmd.Parameters.AddWithValue("@owner_id", item);
            }

            // calendar_owner_id is the target calendar that holds the new item, found through the
            // item's calendar_id; it stays -1 if no calendar matches.
            int calendar_owner_id = -1;
            targetCmd.CommandText = "select rowid,store_id from calendar where rowid in (select calendar_id from CalendarItem where rowid=@rowid)";
            targetCmd.Parameters.AddWithValue("@rowid", newItemID);
            using (SQLiteDataReader objdr = targetCmd.ExecuteReader())
            {
                if (objdr.Read())
                {
                    calendar_owner_id = objdr.GetInt32(0);
                }
            }

            {
                try
                {
                    using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
                    {
                        while (dbdr.Read())
                        {
                            if (version.Major == 5)
                            {
                                targetCmd.CommandText = sqlInsert5;
                            }
                            else if (version.Major >= 9 & hasCalendarItemOwnerID)
                            {
                                targetCmd.CommandText = sqlInsert9;
                            }
                            else
                            {
                                targetCmd.CommandText = sqlInsert6;
                            }
                            sourceAlarmId = dbdr.GetInt32(0);
                            // A null trigger_date becomes 0.0 rather than DBNull; other values are
                            // read as doubles by position 1.
                            targetCmd.Parameters.AddWithValue("@trigger_date", System.DBNull.Value == dbdr.GetValue(1) ? 0d : dbdr.GetDouble(1));
                            targetCmd.Parameters.AddWithValue("@trigger_interval", dbdr["trigger_interval"]);
                            targetCmd.Parameters.AddWithValue("@type", dbdr["type"]);
                            // The owner columns follow the same choice as the INSERT text: the
                            // split calendar and item owner ids for major 9 and up with the new
                            // column, otherwise owner_id, each set from the new item.
                            if (version.Major >= 9 & hasCalendarItemOwnerID)
                            {
                                targetCmd.Parameters.AddWithValue("@calendar_owner_id", calendar_owner_id);
                                targetCmd.Parameters.AddWithValue("@calendaritem_owner_id", newItemID);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                            }
                            targetCmd.Parameters.AddWithValue("@external_id", dbdr["external_id"]);
                            targetCmd.Parameters.AddWithValue("@external_mod_tag", dbdr["external_mod_tag"]);
                            targetCmd.Parameters.AddWithValue("@external_id_tag", dbdr["external_id_tag"]);
                            targetCmd.Parameters.AddWithValue("@external_rep", dbdr["external_rep"]);
                            targetCmd.Parameters.AddWithValue("@UUID", dbdr["UUID"]);
                            targetCmd.Parameters.AddWithValue("@proximity", dbdr["proximity"]);
                            targetCmd.Parameters.AddWithValue("@disabled", dbdr["disabled"]);
                            targetCmd.Parameters.AddWithValue("@location_id", dbdr["location_id"]);
                            // The three columns present from major 6 are copied when both sides
                            // have them, set to DBNull, 0 and 0 when only the target has them, and
                            // left unbound when the target is older than 6, whose INSERT does not
                            // name them. A null acknowledgedDate becomes 0.0.
                            if (version.Major >= 6 && _sourceVersion.Major >= 6)
                            {
                                targetCmd.Parameters.AddWithValue("@acknowledgedDate", System.DBNull.Value == dbdr["acknowledgedDate"] ? 0d : Convert.ToDouble(dbdr["acknowledgedDate"]));
                                targetCmd.Parameters.AddWithValue("@default_alarm", dbdr["default_alarm"]);
                                targetCmd.Parameters.AddWithValue("@orig_alarm_id", dbdr["orig_alarm_id"]);
                            }
                            else if (version.Major >= 6 && _sourceVersion.Major < 6)
                            {
                                targetCmd.Parameters.AddWithValue("@acknowledgedDate", System.DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@default_alarm", 0);
                                targetCmd.Parameters.AddWithValue("@orig_alarm_id", 0);
                            }

                            // A failed insert is logged and the loop moves to the next alarm.
                            // newID changes only when a row was written, so the return value is
                            // the id of the last successful insert.
                            try
                            {
                                if (targetCmd.ExecuteNonQuery() > 0)
                                {
                                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                                    newID = Convert.ToInt32(targetCmd.ExecuteScalar());
                                }
                            }
                            catch (Exception exc)
                            {
                                SysLog.LogMessager.WriteInfo(exc.StackTrace + exc.Message);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    SysLog.LogMessager.WriteInfo("InsertAlarmRecord method faile.Message:" + exc.ToString());
                }
            }


            return newID;
        }

        /// <summary>
        /// Reports whether the Alarm table's CREATE text in sqlite_master mentions
        /// calendaritem_owner_id, which tells which Alarm schema that database uses. It replaces
        /// CommandText on the command it is given, so callers set their own query afterwards; a
        /// null result gives false.
        /// </summary>
        private bool CheckCalendarItemOwnerIdExist(SQLiteCommand sourceCmd)
        {
            string sqlStr = "select name from sqlite_master where name = 'Alarm' and sql like '%calendaritem_owner_id%'";
            sourceCmd.CommandText = sqlStr;
            object rObj = sourceCmd.ExecuteScalar();
            if (rObj == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 插入Location表记录
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="alarmId"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertLocationRecord(int item, int newItemID, int alarmId, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            #region
            // Copies the first Location row attached to a source alarm and links it to the new
            // alarm; item here is the source alarm id, not an item id. Column sets follow the
            // version: 8 and up include address and routing, versions above 7.0.0 and below 8
            // include address, and 7.0.0 and below have neither.
            string sqlQuery10 = @"SELECT ROWID, title, address, latitude, longitude, address_book_id, radius,routing, item_owner_id, alarm_owner_id 
                                        FROM Location where alarm_owner_id=@alarm_owner_id;";

            string sqlQuery8 = @"SELECT ROWID, title, address, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id 
                                        FROM Location where alarm_owner_id=@alarm_owner_id;";

            string sqlQuery7 = @"SELECT ROWID, title, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id 
                                        FROM Location where alarm_owner_id=@alarm_owner_id;";

            string insertSql10 = @"insert into Location( title, address, latitude, longitude, address_book_id, radius,routing, item_owner_id, alarm_owner_id) 
                                     values( @title, @address, @latitude, @longitude, @address_book_id, @radius,@routing, @item_owner_id, @alarm_owner_id)";

            string insertSql8 = @"insert into Location( title, address, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id) 
                                     values( @title, @address, @latitude, @longitude, @address_book_id, @radius, @item_owner_id, @alarm_owner_id)";

            string insertSql7 = @"insert into Location( title,  latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id) 
                                     values( @title, @latitude, @longitude, @address_book_id, @radius, @item_owner_id, @alarm_owner_id)";
            #endregion
            if (_sourceVersion.Major >= 8)
            {
                sourceCmd.CommandText = sqlQuery10;
            }

            // The range tests compare full versions: a source of exactly 7.0.0 takes the last
            // query without address, while 7.1 is above 7.0.0 and below 8.0.0 and takes the middle
            // one with address.
            if (_sourceVersion > new Version("7.0.0") && _sourceVersion < new Version("8.0.0"))
            {
                sourceCmd.CommandText = sqlQuery8;
            }

            if (_sourceVersion <= new Version("7.0.0"))
            {
                sourceCmd.CommandText = sqlQuery7;
            }
            sourceCmd.Parameters.AddWithValue("@alarm_owner_id", item);
            try
            {
                using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
                {
                    if (dbdr.Read())
                    {
                        if (version.Major >= 8)
                        {
                            targetCmd.CommandText = insertSql10;
                        }

                        if (version > new Version("7.0.0") && version < new Version("8.0.0"))
                        {
                            targetCmd.CommandText = insertSql8;
                        }

                        if (version <= new Version("7.0.0"))
                        {
                            targetCmd.CommandText = insertSql7;
                        }

                        targetCmd.Parameters.AddWithValue("@title", dbdr["title"]);
                        // address is copied when both sides are above 7.0.0, bound as DBNull when
                        // only the target is, and not bound when the target is 7.0.0 or lower,
                        // whose INSERT has no address column.
                        if (version > new Version("7.0.0") && _sourceVersion > new Version("7.0.0"))
                        {
                            targetCmd.Parameters.AddWithValue("@address", dbdr["address"]);
                        }
                        else if (version > new Version("7.0.0") && _sourceVersion <= new Version("7.0.0"))
                        {
                            targetCmd.Parameters.AddWithValue("@address", DBNull.Value);
                        }

                        targetCmd.Parameters.AddWithValue("@latitude", dbdr["latitude"]);
                        targetCmd.Parameters.AddWithValue("@longitude", dbdr["longitude"]);
                        targetCmd.Parameters.AddWithValue("@address_book_id", dbdr["address_book_id"]);
                        targetCmd.Parameters.AddWithValue("@radius", dbdr["radius"]);
                        // For a target of major 8 or newer, routing is written as DBNull whichever
                        // version the source has; it is never read from the source row.
                        if (version.Major >= 8 && _sourceVersion.Major >= 8)
                        {
                            targetCmd.Parameters.AddWithValue("@routing", DBNull.Value);
                        }
                        else if (version.Major >= 8 && _sourceVersion.Major < 8)
                        {
                            targetCmd.Parameters.AddWithValue("@routing", DBNull.Value);
                        }
                        // item_owner_id is written as 0 and alarm_owner_id as the new alarm id, so
                        // the copied location belongs to the alarm rather than to the item.
                        targetCmd.Parameters.AddWithValue("@item_owner_id", 0);
                        targetCmd.Parameters.AddWithValue("@alarm_owner_id", alarmId);

                        // After a successful insert, the new alarm's location_id is set to the new
                        // location row, so alarm and location refer to each other.
                        if (targetCmd.ExecuteNonQuery() > 0)
                        {
                            targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                            int newLocationId = Convert.ToInt32(targetCmd.ExecuteScalar());
                            //更新alarm表
                            targetCmd.CommandText = "update Alarm set location_id=@location_id where ROWID=@ROWID";
                            targetCmd.Parameters.AddWithValue("@location_id", newLocationId);
                            targetCmd.Parameters.AddWithValue("@ROWID", alarmId);
                            targetCmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                SysLog.LogMessager.WriteInfo("InsertLocationRecord method failed.Message:" + exc.ToString());
            }
        }

        /// <summary>
        /// 插入Recurrence表记录
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertRecurrenceRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies every Recurrence row of the source item with owner_id set to newItemID.
            // cached_end_date and end_date, at positions 5 and 7, keep DBNull or become doubles;
            // the other columns are copied as read. An error is logged and the remaining rows of
            // this item are skipped.
            sourceCmd.CommandText = @"SELECT ROWID, frequency, interval, week_start, count, cached_end_date, cached_end_date_tz,
                                                        end_date, specifier, by_month_months, owner_id, external_id, external_mod_tag, external_id_tag, 
                                                        external_rep, UUID FROM Recurrence where owner_id=@owner_id;";
            sourceCmd.Parameters.AddWithValue("@owner_id", item);
            try
            {
                using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
                {
                    while (dbdr.Read())
                    {
                        targetCmd.CommandText = @"insert into Recurrence ( frequency, interval, week_start, count, cached_end_date, cached_end_date_tz, end_date, specifier, by_month_months,
                                        owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID)
                                        values( @frequency, @interval, @week_start, @count, @cached_end_date, @cached_end_date_tz, @end_date, @specifier, @by_month_months, 
                                        @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep, @UUID)";
                        targetCmd.Parameters.AddWithValue("@frequency", dbdr["frequency"]);
                        targetCmd.Parameters.AddWithValue("@interval", dbdr["interval"]);
                        targetCmd.Parameters.AddWithValue("@week_start", dbdr["week_start"]);
                        targetCmd.Parameters.AddWithValue("@count", dbdr["count"]);
                        targetCmd.Parameters.AddWithValue("@cached_end_date", System.DBNull.Value == dbdr.GetValue(5) ? dbdr.GetValue(5) : dbdr.GetDouble(5));
                        targetCmd.Parameters.AddWithValue("@cached_end_date_tz", dbdr["cached_end_date_tz"]);
                        targetCmd.Parameters.AddWithValue("@end_date", System.DBNull.Value == dbdr.GetValue(7) ? dbdr.GetValue(7) : dbdr.GetDouble(7));
                        targetCmd.Parameters.AddWithValue("@specifier", dbdr["specifier"]);
                        targetCmd.Parameters.AddWithValue("@by_month_months", dbdr["by_month_months"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                        targetCmd.Parameters.AddWithValue("@external_id", dbdr["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", dbdr["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_id_tag", dbdr["external_id_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", dbdr["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@UUID", dbdr["UUID"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                SysLog.LogMessager.WriteInfo("InsertRecurrenceRecord method failed.Message:" + exc.ToString());
            }
        }


        /// <summary>
        /// 插入CalendarItem表
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sourceTargetCalendarIDs"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private int InsertCalendarItemRecord(int item, Dictionary<int, int> sourceTargetCalendarIDs, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies one CalendarItem row and returns its new rowid, or -1 when no source row is
            // read or an exception is thrown. The SELECT follows the source major version and the
            // INSERT the target's: 11 and up adds six columns, 8 to 10 add travel and
            // start-location columns, 7 adds participation_status_modified_date, 6 adds the
            // sharing columns, and 5 uses read_status.
            int newID = -1;
            #region
            string sqlQuery10 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, 
                                        orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, 
                                        sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, 
                                        external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, 
                                        due_date, due_tz, due_all_day, completion_date, creation_date,display_order, created_by_id, modified_by_id, 
                                        shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, 
                                        invitation_changed_properties, default_alarm_removed, phantom_master, 
                                        participation_status_modified_date, calendar_scale, travel_time, 
                                        travel_advisory_behavior, start_location_id FROM CalendarItem where rowid=@rowid";

            string sqlQuery7 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, 
                                        orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, 
                                        sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, 
                                        external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, 
                                        due_date, due_tz, due_all_day, completion_date, creation_date,display_order, created_by_id, modified_by_id, 
                                        shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, 
                                        invitation_changed_properties, default_alarm_removed, phantom_master, 
                                        participation_status_modified_date FROM CalendarItem where rowid=@rowid";

            string sqlQuery6 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, 
                                        orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, 
                                        sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, 
                                        external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, 
                                        due_date, due_tz, due_all_day, completion_date, creation_date,  display_order, created_by_id, modified_by_id, 
                                        shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, 
                                        invitation_changed_properties, default_alarm_removed, phantom_master
                                        FROM CalendarItem where rowid=@rowid;";


            string sqlQuery5 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, 
                                         organizer_id, self_attendee_id, status, read_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, 
                                         modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                         response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date,
                                         creation_date FROM CalendarItem where rowid=@rowid;";
            string insertSql10 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, 
                                        organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, 
                                        modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, 
                                        shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, 
                                        participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id,
                                        suggested_event_info_id,can_forward,location_prediction_state,fired_ttl,disallow_propose_new_time,junk_status)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date,@display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date, @calendar_scale, @travel_time, @travel_advisory_behavior, @start_location_id,
                                        @suggested_event_info_id,@can_forward,@location_prediction_state,@fired_ttl,@disallow_propose_new_time,@junk_status)";

            string insertSql8 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, 
                                        organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, 
                                        modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, 
                                        shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, 
                                        participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date, @calendar_scale, @travel_time, @travel_advisory_behavior, @start_location_id)";

            string insertSql7 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, 
                                        organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, 
                                        modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, 
                                        shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, 
                                        participation_status_modified_date)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date)";

            string insertSql6 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, 
                                        organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, 
                                        modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, 
                                        shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master)";

            string insertSql5 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, 
                                        organizer_id, self_attendee_id, status, read_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, 
                                        modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @read_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date)";
            #endregion
            // A source at 7 with a target at 12 reads with sqlQuery7 and writes with insertSql10;
            // columns the source lacks are filled with defaults further down.
            if (_sourceVersion.Major >= 8)
            {
                sourceCmd.CommandText = sqlQuery10;
            }
            else if (_sourceVersion.Major == 7)
            {
                sourceCmd.CommandText = sqlQuery7;
            }
            else if (_sourceVersion.Major == 6)
            {
                sourceCmd.CommandText = sqlQuery6;
            }
            else if (_sourceVersion.Major == 5)
            {
                sourceCmd.CommandText = sqlQuery5;
            }
            sourceCmd.Parameters.AddWithValue("@rowid", item);
            try
            {
                using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
                {
                    if (dbdr.Read())
                    {
                        if (version.Major >= 11)
                        {
                            targetCmd.CommandText = insertSql10;
                        }
                        else if (version.Major >= 8)
                        {
                            targetCmd.CommandText = insertSql8;
                        }
                        else if (version.Major == 7)
                        {
                            targetCmd.CommandText = insertSql7;
                        }
                        else if (version.Major == 6)
                        {
                            targetCmd.CommandText = insertSql6;
                        }
                        else if (version.Major == 5)
                        {
                            targetCmd.CommandText = insertSql5;
                        }

                        targetCmd.Parameters.AddWithValue("@summary", dbdr["summary"]);
                        targetCmd.Parameters.AddWithValue("@location_id", dbdr["location_id"]);
                        targetCmd.Parameters.AddWithValue("@description", dbdr["description"]);
                        targetCmd.Parameters.AddWithValue("@start_date", dbdr["start_date"]);
                        targetCmd.Parameters.AddWithValue("@start_tz", dbdr["start_tz"]);
                        targetCmd.Parameters.AddWithValue("@end_date", dbdr["end_date"]);
                        targetCmd.Parameters.AddWithValue("@all_day", dbdr["all_day"]);
                        // calendar_id is translated through the map from InsertCalendarTable, and
                        // a null or unmapped id falls back to defaultTaskCalendarId. Source
                        // calendar 3 mapped to 12 writes 12; an unmapped 5 writes the cached
                        // default id, which is 0 if none was ever found.
                        int sourceCalendarId = dbdr["calendar_id"] != System.DBNull.Value ? Convert.ToInt32(dbdr["calendar_id"]) : -1;
                        if (sourceTargetCalendarIDs.Keys.Contains(sourceCalendarId))
                        {
                            targetCmd.Parameters.AddWithValue("@calendar_id", sourceTargetCalendarIDs[sourceCalendarId]);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@calendar_id", defaultTaskCalendarId);
                        }
                        targetCmd.Parameters.AddWithValue("@orig_item_id", dbdr["orig_item_id"]);
                        targetCmd.Parameters.AddWithValue("@orig_date", dbdr["orig_date"]);
                        targetCmd.Parameters.AddWithValue("@organizer_id", dbdr["organizer_id"]);
                        targetCmd.Parameters.AddWithValue("@self_attendee_id", dbdr["self_attendee_id"]);
                        targetCmd.Parameters.AddWithValue("@status", dbdr["status"]);
                        // Major 5 schemas hold read_status where 6 and later hold
                        // invitation_status, so the value is carried across: it is read from
                        // whichever column the source has and bound to whichever one the target's
                        // INSERT names.
                        if (version.Major >= 6 && _sourceVersion.Major >= 6)
                        {
                            targetCmd.Parameters.AddWithValue("@invitation_status", dbdr["invitation_status"]);
                        }
                        else if (version.Major >= 6 && _sourceVersion.Major < 6)
                        {
                            targetCmd.Parameters.AddWithValue("@invitation_status", dbdr["read_status"]);
                        }
                        else if (version.Major < 6 && _sourceVersion.Major >= 6)
                        {
                            targetCmd.Parameters.AddWithValue("@read_status", dbdr["invitation_status"]);
                        }
                        else if (version.Major < 6 && _sourceVersion.Major < 6)
                        {
                            targetCmd.Parameters.AddWithValue("@read_status", dbdr["read_status"]);
                        }
                        targetCmd.Parameters.AddWithValue("@availability", dbdr["availability"]);
                        targetCmd.Parameters.AddWithValue("@privacy_level", dbdr["privacy_level"]);
                        targetCmd.Parameters.AddWithValue("@url", dbdr["url"]);
                        targetCmd.Parameters.AddWithValue("@last_modified", dbdr["last_modified"]);
                        targetCmd.Parameters.AddWithValue("@sequence_num", dbdr["sequence_num"]);
                        targetCmd.Parameters.AddWithValue("@birthday_id", dbdr["birthday_id"]);
                        targetCmd.Parameters.AddWithValue("@modified_properties", dbdr["modified_properties"]);
                        targetCmd.Parameters.AddWithValue("@external_tracking_status", dbdr["external_tracking_status"]);
                        targetCmd.Parameters.AddWithValue("@external_id", dbdr["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", dbdr["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@unique_identifier", dbdr["unique_identifier"]);
                        targetCmd.Parameters.AddWithValue("@external_schedule_id", dbdr["external_schedule_id"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", dbdr["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@response_comment", dbdr["response_comment"]);
                        targetCmd.Parameters.AddWithValue("@hidden", dbdr["hidden"]);
                        targetCmd.Parameters.AddWithValue("@has_recurrences", dbdr["has_recurrences"]);
                        targetCmd.Parameters.AddWithValue("@has_attendees", dbdr["has_attendees"]);
                        targetCmd.Parameters.AddWithValue("@UUID", dbdr["UUID"]);
                        targetCmd.Parameters.AddWithValue("@entity_type", dbdr["entity_type"]);
                        targetCmd.Parameters.AddWithValue("@priority", dbdr["priority"]);
                        targetCmd.Parameters.AddWithValue("@due_date", dbdr["due_date"]);
                        targetCmd.Parameters.AddWithValue("@due_tz", dbdr["due_tz"]);
                        targetCmd.Parameters.AddWithValue("@due_all_day", dbdr["due_all_day"]);
                        targetCmd.Parameters.AddWithValue("@completion_date", dbdr["completion_date"]);
                        targetCmd.Parameters.AddWithValue("@creation_date", dbdr["creation_date"]);
                        if (version.Major >= 6 && _sourceVersion.Major >= 6)
                        {
                            targetCmd.Parameters.AddWithValue("@display_order", dbdr["display_order"]);
                            targetCmd.Parameters.AddWithValue("@created_by_id", dbdr["created_by_id"]);
                            targetCmd.Parameters.AddWithValue("@modified_by_id", dbdr["modified_by_id"]);
                            targetCmd.Parameters.AddWithValue("@shared_item_created_date", dbdr["shared_item_created_date"]);
                            targetCmd.Parameters.AddWithValue("@shared_item_created_tz", dbdr["shared_item_created_tz"]);
                            targetCmd.Parameters.AddWithValue("@shared_item_modified_date", dbdr["shared_item_modified_date"]);
                            targetCmd.Parameters.AddWithValue("@shared_item_modified_tz", dbdr["shared_item_modified_tz"]);
                            targetCmd.Parameters.AddWithValue("@invitation_changed_properties", dbdr["invitation_changed_properties"]);
                            targetCmd.Parameters.AddWithValue("@default_alarm_removed", dbdr["default_alarm_removed"]);
                            targetCmd.Parameters.AddWithValue("@phantom_master", dbdr["phantom_master"]);
                        }
                        else if (version.Major >= 6 && _sourceVersion.Major < 6)
                        {
                            // A source below 6 has no display_order, so the creation date
                            // truncated to int is used instead; GetDouble(39) is creation_date's
                            // position in sqlQuery5, counting ROWID as 0. 512345678.9 gives
                            // 512345678 and a null date gives 0. The other sharing columns get -1,
                            // DBNull or 0.
                            int val = (int)(dbdr["creation_date"] != DBNull.Value ? dbdr.GetDouble(39) : 0);
                            targetCmd.Parameters.AddWithValue("@display_order", val);
                            targetCmd.Parameters.AddWithValue("@created_by_id", -1);
                            targetCmd.Parameters.AddWithValue("@modified_by_id", -1);
                            targetCmd.Parameters.AddWithValue("@shared_item_created_date", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@shared_item_created_tz", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@shared_item_modified_date", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@shared_item_modified_tz", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@invitation_changed_properties", 0);
                            targetCmd.Parameters.AddWithValue("@default_alarm_removed", 0);
                            targetCmd.Parameters.AddWithValue("@phantom_master", 0);
                        }
                        // Columns from major 7 and 8 are copied only when both sides have them and
                        // set to DBNull when only the target does; a target below 7 binds none of
                        // them, matching its shorter INSERT.
                        if (version.Major >= 7 && _sourceVersion.Major >= 7)
                        {
                            targetCmd.Parameters.AddWithValue("@participation_status_modified_date", dbdr["participation_status_modified_date"]);
                            if (version.Major >= 8 && _sourceVersion.Major >= 8)
                            {
                                targetCmd.Parameters.AddWithValue("@calendar_scale", dbdr["calendar_scale"]);
                                targetCmd.Parameters.AddWithValue("@travel_time", dbdr["travel_time"]);
                                targetCmd.Parameters.AddWithValue("@travel_advisory_behavior", dbdr["travel_advisory_behavior"]);
                                targetCmd.Parameters.AddWithValue("@start_location_id", dbdr["start_location_id"]);
                            }
                            else if (version.Major >= 8 && _sourceVersion.Major < 8)
                            {
                                targetCmd.Parameters.AddWithValue("@calendar_scale", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@travel_time", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@travel_advisory_behavior", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@start_location_id", DBNull.Value);
                            }
                        }
                        else if (version.Major >= 7 && _sourceVersion.Major < 7)
                        {
                            targetCmd.Parameters.AddWithValue("@participation_status_modified_date", DBNull.Value);
                            if (version.Major >= 8)
                            {
                                targetCmd.Parameters.AddWithValue("@calendar_scale", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@travel_time", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@travel_advisory_behavior", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@start_location_id", DBNull.Value);
                            }
                        }
                        // Target-only columns of major 11 and up get fixed values, all 0 except
                        // can_forward, which is 1.
                        if (version.Major >= 11)
                        {
                            targetCmd.Parameters.AddWithValue("@suggested_event_info_id", 0);
                            targetCmd.Parameters.AddWithValue("@can_forward", 1);
                            targetCmd.Parameters.AddWithValue("@location_prediction_state", 0);
                            targetCmd.Parameters.AddWithValue("@fired_ttl", 0);
                            targetCmd.Parameters.AddWithValue("@disallow_propose_new_time", 0);
                            targetCmd.Parameters.AddWithValue("@junk_status", 0);
                        }
                        targetCmd.ExecuteNonQuery();
                        // SuccessCount rises once for each inserted item, before its id is read,
                        // and is only reset by the rollback in InsertRecoverData.
                        SuccessCount++;
                        targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                        // LAST_INSERT_ROWID on the target connection returns the id just created,
                        // which keys every dependent row copied for this item.
                        newID = Convert.ToInt32(targetCmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception exc)
            {
                SysLog.LogMessager.WriteInfo("InsertCalendarItemRecord method failed.Message:" + exc.ToString());
            }
            return newID;
        }

        /// <summary>
        /// 插入Calendar表
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private Dictionary<int, int> InsertCalendarTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Builds the source-to-target Calendar id map used by InsertCalendarItemRecord. A
            // source calendar with the same title and flags as a target row maps to that row;
            // otherwise it is inserted and mapped to its new id. An exception is logged and the
            // map built so far is returned, so later items may fall back to defaultTaskCalendarId.
            Dictionary<int, int> sourceTargetCalendarIDs = new Dictionary<int, int>();
            #region
            string sqlQuery10 = @"SELECT ROWID, store_id, title, flags, color, symbolic_color_name, color_is_display, type, supported_entity_types, 
                                        external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, sharing_status, 
                                        sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, 
                                        self_identity_email, owner_identity_id, owner_identity_email, notes, bulk_requests, subcal_account_id, push_key
                                        FROM Calendar;";
            string sqlQuery7 = @"SELECT ROWID, store_id, title, flags, color,  color_is_display, type, supported_entity_types, 
                                        external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email,
                                        sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, 
                                        self_identity_id, self_identity_email, owner_identity_id, owner_identity_email FROM Calendar;";
            string sqlQuery6 = @"SELECT ROWID, store_id, title, flags, color,  color_is_display, type, supported_entity_types, 
                                        external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email,
                                        sharing_status FROM Calendar;";

            string insertSql10 = @"insert into Calendar ( store_id, title, flags, color, symbolic_color_name, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name,
                                        sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, 
                                        owner_identity_email, notes, bulk_requests, subcal_account_id, push_key)
                                        values( @store_id, @title, @flags, @color, @symbolic_color_name, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name,@sharing_status, 
                                        @sharing_invitation_response, @published_URL, @is_published, @invitation_status, @sync_token, @self_identity_id, @self_identity_email, @owner_identity_id, 
                                        @owner_identity_email, @notes, @bulk_requests, @subcal_account_id, @push_key)";
            string insertSql7 = @"insert into Calendar ( store_id, title, flags, color, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status,
                                        sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, 
                                        owner_identity_email)
                                        values( @store_id, @title, @flags, @color, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status, 
                                        @sharing_invitation_response, @published_URL, @is_published, @invitation_status, @sync_token, @self_identity_id, @self_identity_email, @owner_identity_id, 
                                        @owner_identity_email)";
            string insertSql6 = @"insert into Calendar ( store_id, title, flags, color, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status)
                                        values( @store_id, @title, @flags, @color, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status)";
            #endregion
            // The query names sit one step above the versions they serve: sqlQuery10 is for source
            // 7 and up, sqlQuery7 for 6 and sqlQuery6 for 5. The insert texts follow the same
            // pattern for the target version.
            if (_sourceVersion.Major >= 7)
            {
                sourceCmd.CommandText = sqlQuery10;
            }
            if (_sourceVersion.Major == 6)
            {
                sourceCmd.CommandText = sqlQuery7;
            }
            if (_sourceVersion.Major == 5)
            {
                sourceCmd.CommandText = sqlQuery6;
            }
            try
            {
                using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
                {
                    while (dbdr.Read())
                    {
                        // A match needs both title and flags equal; a target calendar with the
                        // same title but other flags does not match, and the source calendar is
                        // inserted as a new row.
                        targetCmd.CommandText = "select rowid from calendar where title=@title and flags=@flags ";
                        targetCmd.Parameters.AddWithValue("@title", dbdr["title"]);
                        targetCmd.Parameters.AddWithValue("@flags", dbdr["flags"]);
                        object valueObj = targetCmd.ExecuteScalar();
                        if (valueObj != null)
                        {
                            sourceTargetCalendarIDs.Add(Convert.ToInt32(dbdr["rowid"]), Convert.ToInt32(valueObj));
                        }
                        else
                        {
                            if (version.Major >= 7)
                            {
                                targetCmd.CommandText = insertSql10;
                            }
                            if (version.Major == 6)
                            {
                                targetCmd.CommandText = insertSql7;
                            }
                            if (version.Major == 5)
                            {
                                targetCmd.CommandText = insertSql6;
                            }
                            int val = Convert.ToInt32(dbdr["store_id"]);
                            // New calendars are written with store_id 1 rather than the source
                            // row's store_id.
                            targetCmd.Parameters.AddWithValue("@store_id", 1);
                            string calendarTitle = dbdr["title"].ToString();
                            targetCmd.Parameters.AddWithValue("@title", dbdr["title"]);
                            targetCmd.Parameters.AddWithValue("@flags", dbdr["flags"]);
                            targetCmd.Parameters.AddWithValue("@color", dbdr["color"]);
                            if (version.Major >= 7 && _sourceVersion.Major >= 7)
                            {
                                targetCmd.Parameters.AddWithValue("@symbolic_color_name", dbdr["symbolic_color_name"]);
                            }
                            else if (version.Major >= 7 && _sourceVersion.Major < 7)
                            {
                                targetCmd.Parameters.AddWithValue("@symbolic_color_name", DBNull.Value);
                            }

                            targetCmd.Parameters.AddWithValue("@color_is_display", dbdr["color_is_display"]);
                            targetCmd.Parameters.AddWithValue("@type", dbdr["type"]);

                            targetCmd.Parameters.AddWithValue("@supported_entity_types", dbdr["supported_entity_types"]);
                            targetCmd.Parameters.AddWithValue("@external_id", dbdr["external_id"]);
                            targetCmd.Parameters.AddWithValue("@external_mod_tag", dbdr["external_mod_tag"]);
                            targetCmd.Parameters.AddWithValue("@external_id_tag", dbdr["external_id_tag"]);
                            targetCmd.Parameters.AddWithValue("@external_rep", dbdr["external_rep"]);
                            targetCmd.Parameters.AddWithValue("@display_order", dbdr["display_order"]);
                            targetCmd.Parameters.AddWithValue("@UUID", dbdr["UUID"]);
                            targetCmd.Parameters.AddWithValue("@shared_owner_name", dbdr["shared_owner_name"]);
                            // shared_owner_email is named only by the INSERT texts used for
                            // targets below 7, and it is bound here only when both sides are below
                            // 7.
                            if (version.Major < 7 && _sourceVersion.Major < 7)
                            {
                                targetCmd.Parameters.AddWithValue("@shared_owner_email", dbdr["shared_owner_email"]);
                            }
                            targetCmd.Parameters.AddWithValue("@sharing_status", dbdr["sharing_status"]);

                            // Columns present from major 6 are copied when both sides have them
                            // and set to 0, DBNull or -1 when only the target has them.
                            if (version.Major >= 6 && _sourceVersion.Major >= 6)
                            {
                                targetCmd.Parameters.AddWithValue("@sharing_invitation_response", dbdr["sharing_invitation_response"]);
                                targetCmd.Parameters.AddWithValue("@published_URL", dbdr["published_URL"]);
                                targetCmd.Parameters.AddWithValue("@is_published", dbdr["is_published"]);
                                targetCmd.Parameters.AddWithValue("@invitation_status", dbdr["invitation_status"]);
                                targetCmd.Parameters.AddWithValue("@sync_token", dbdr["sync_token"]);
                                targetCmd.Parameters.AddWithValue("@self_identity_id", dbdr["self_identity_id"]);
                                targetCmd.Parameters.AddWithValue("@self_identity_email", dbdr["self_identity_email"]);
                                targetCmd.Parameters.AddWithValue("@owner_identity_id", dbdr["owner_identity_id"]);
                                targetCmd.Parameters.AddWithValue("@owner_identity_email", dbdr["owner_identity_email"]);
                            }
                            else if (version.Major >= 6 && _sourceVersion.Major < 6)
                            {
                                targetCmd.Parameters.AddWithValue("@sharing_invitation_response", 0);
                                targetCmd.Parameters.AddWithValue("@published_URL", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@is_published", 0);
                                targetCmd.Parameters.AddWithValue("@invitation_status", 0);
                                targetCmd.Parameters.AddWithValue("@sync_token", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@self_identity_id", -1);
                                targetCmd.Parameters.AddWithValue("@self_identity_email", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@owner_identity_id", -1);
                                targetCmd.Parameters.AddWithValue("@owner_identity_email", DBNull.Value);
                            }
                            if (version.Major >= 7 && _sourceVersion.Major >= 7)
                            {
                                targetCmd.Parameters.AddWithValue("@notes", dbdr["notes"]);
                                targetCmd.Parameters.AddWithValue("@bulk_requests", dbdr["bulk_requests"]);
                                targetCmd.Parameters.AddWithValue("@subcal_account_id", dbdr["subcal_account_id"]);
                                targetCmd.Parameters.AddWithValue("@push_key", dbdr["push_key"]);
                            }
                            else if (version.Major >= 7 && _sourceVersion.Major < 7)
                            {
                                targetCmd.Parameters.AddWithValue("@notes", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@bulk_requests", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@subcal_account_id", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@push_key", DBNull.Value);
                            }

                            targetCmd.ExecuteNonQuery();
                            targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                            object insertValueObj = targetCmd.ExecuteScalar();
                            if (insertValueObj != null)
                            {
                                // A newly created calendar titled DEFAULT_TASK_CALENDAR_NAME
                                // becomes the default task calendar only when QureyCalendarIDVal
                                // found none, that is while the cached id is still 0.
                                if (this.defaultTaskCalendarId == 0)
                                {
                                    if (calendarTitle == "DEFAULT_TASK_CALENDAR_NAME")
                                    {
                                        defaultTaskCalendarId = Convert.ToInt32(insertValueObj);
                                    }
                                }

                                sourceTargetCalendarIDs.Add(Convert.ToInt32(dbdr["rowid"]), Convert.ToInt32(insertValueObj));

                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                SysLog.LogMessager.WriteInfo("InsertCalendarTable method failed.Message:" + exc.ToString());
            }
            return sourceTargetCalendarIDs;
        }

        /// <summary>
        /// 插入Store表
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private Dictionary<int, int> InsertStoreTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            #region
            // Builds a source-to-target Store id map by name. A target store with the same name is
            // reused; any other source store is inserted with columns chosen by version (8 and up,
            // 7, below 7) and mapped to its new rowid. It has no exception handling of its own.
            string sqlQuery10 = @"SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, 
                                        creator_code_signing_identity, only_creator_can_modify, external_mod_tag,preferred_event_private_value,strictest_event_private_value FROM Store;";

            string sqlQuery7 = @"SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, 
                                        creator_code_signing_identity, only_creator_can_modify, external_mod_tag FROM Store;";

            string sqlQuery6 = @"SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags FROM Store;";

            string insertSql10 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, 
                                                            creator_code_signing_identity, only_creator_can_modify, external_mod_tag,preferred_event_private_value,strictest_event_private_value) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags, @creator_bundle_id, 
                                                            @creator_code_signing_identity, @only_creator_can_modify, @external_mod_tag ,@preferred_event_private_value,@strictest_event_private_value)";

            string insertSql7 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, 
                                                            creator_code_signing_identity, only_creator_can_modify, external_mod_tag) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags, @creator_bundle_id, 
                                                            @creator_code_signing_identity, @only_creator_can_modify, @external_mod_tag )";

            string insertSql6 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags)";
            #endregion
            Dictionary<int, int> sourceTargetStoreIDs = new Dictionary<int, int>();
            if (_sourceVersion.Major >= 8)
            {
                sourceCmd.CommandText = sqlQuery10;
            }
            if (_sourceVersion.Major == 7)
            {
                sourceCmd.CommandText = sqlQuery7;
            }
            if (_sourceVersion.Major < 7)
            {
                sourceCmd.CommandText = sqlQuery6;
            }
            using (SQLiteDataReader dbdr = sourceCmd.ExecuteReader())
            {
                while (dbdr.Read())
                {
                    // Stores match on name alone, so a source store named Default maps to the
                    // target's Default row whatever its other columns hold.
                    targetCmd.CommandText = "select rowid from store where name=@name";
                    targetCmd.Parameters.AddWithValue("@name", dbdr["name"]);
                    object valueObj = targetCmd.ExecuteScalar();
                    if (valueObj != null)
                    {
                        sourceTargetStoreIDs.Add(Convert.ToInt32(dbdr["rowid"]), Convert.ToInt32(valueObj));
                    }
                    else
                    {
                        if (version.Major >= 8)
                        {
                            targetCmd.CommandText = insertSql10;
                        }
                        if (version.Major == 7)
                        {
                            targetCmd.CommandText = insertSql7;
                        }
                        if (version.Major < 7)
                        {
                            targetCmd.CommandText = insertSql6;
                        }
                        targetCmd.Parameters.AddWithValue("@name", dbdr["name"]);
                        targetCmd.Parameters.AddWithValue("@default_alarm_offset", dbdr["default_alarm_offset"]);
                        targetCmd.Parameters.AddWithValue("@type", dbdr["type"]);
                        targetCmd.Parameters.AddWithValue("@constraint_path", dbdr["constraint_path"]);
                        targetCmd.Parameters.AddWithValue("@disabled", dbdr["disabled"]);
                        targetCmd.Parameters.AddWithValue("@external_id", dbdr["external_id"]);
                        targetCmd.Parameters.AddWithValue("@persistent_id", dbdr["persistent_id"]);
                        targetCmd.Parameters.AddWithValue("@flags", dbdr["flags"]);
                        // Version 7 columns are copied when both sides have them and set to DBNull
                        // when only the target does; the version 8 columns inside follow the same
                        // rule.
                        if (version.Major >= 7 && _sourceVersion.Major >= 7)
                        {
                            targetCmd.Parameters.AddWithValue("@creator_bundle_id", dbdr["creator_bundle_id"]);
                            targetCmd.Parameters.AddWithValue("@creator_code_signing_identity", dbdr["creator_code_signing_identity"]);
                            targetCmd.Parameters.AddWithValue("@only_creator_can_modify", dbdr["only_creator_can_modify"]);
                            targetCmd.Parameters.AddWithValue("@external_mod_tag", dbdr["external_mod_tag"]);
                            if (version.Major >= 8 && _sourceVersion.Major >= 8)
                            {
                                targetCmd.Parameters.AddWithValue("@preferred_event_private_value", dbdr["preferred_event_private_value"]);
                                targetCmd.Parameters.AddWithValue("@strictest_event_private_value", dbdr["strictest_event_private_value"]);
                            }
                            else if (version.Major >= 8 && _sourceVersion.Major < 8)
                            {
                                targetCmd.Parameters.AddWithValue("@preferred_event_private_value", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@strictest_event_private_value", DBNull.Value);
                            }
                        }
                        else if (version.Major >= 7 && _sourceVersion.Major < 7)
                        {
                            targetCmd.Parameters.AddWithValue("@creator_bundle_id", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@creator_code_signing_identity", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@only_creator_can_modify", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@external_mod_tag", DBNull.Value);
                            if (version.Major >= 8)
                            {
                                targetCmd.Parameters.AddWithValue("@preferred_event_private_value", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@strictest_event_private_value", DBNull.Value);
                            }
                        }

                        targetCmd.ExecuteNonQuery();
                        targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                        object insertValueObj = targetCmd.ExecuteScalar();
                        if (insertValueObj != null)
                        {
                            sourceTargetStoreIDs.Add(Convert.ToInt32(dbdr["rowid"]), Convert.ToInt32(insertValueObj));
                        }

                    }
                }
            }
            return sourceTargetStoreIDs;
        }

        /// <summary>
        /// 执行插入操作，插入删除日程数据
        /// </summary>
        public void InsertRecovertDeletedData(List<CalendarModel> deletedList)
        {
            // Writes each deleted-reminder model as a new reminder row in the target, all in one
            // transaction. It reads defaultTaskCalendarId and defaultStoreId, which
            // QueryDataAbove4 caches, so that read should run on this database first. A null list
            // writes nothing, and CloseDBCon(true) runs whether or not the database opened.
            SysLog.LogMessager.WriteInfo("InsertRecovertDeletedData method,start insert deleted reminder .");

            if (OpenDBCon(dbPath))
            {
                if (deletedList != null)
                {
                    using (SQLiteCommand changeCmd = new SQLiteCommand(dbConnection))
                    {
                        using (SQLiteTransaction sqlTran = changeCmd.Connection.BeginTransaction())
                        {
                            try
                            {
                                foreach (CalendarModel item in deletedList)
                                {
                                    //insert into calendaritem table
                                    InsertToCalendarItemRecords(item, changeCmd);
                                }
                                sqlTran.Commit();
                            }
                            catch (Exception exc)
                            {
                                // InsertToCalendarItemRecords catches its own exceptions, so this
                                // branch handles failures outside it, such as in Commit.
                                // DelSuccessCount is reset because after the rollback none of the
                                // counted rows remain.
                                this.DelSuccessCount = 0;
                                sqlTran.Rollback();
                                SysLog.LogMessager.WriteInfo(string.Format("insert deleted reminder data failed.stack:{0},message:{1}", exc.StackTrace, exc.Message));
                            }
                        }
                    }
                }
            }
            CloseDBCon(true);
            SysLog.LogMessager.WriteInfo("InsertRecovertDeletedData method,insert deleted reminder end.");
        }

        /// <summary>
        /// Inserts one model as a reminder (entity_type 3) and, when the row is written, adds a
        /// matching CalendarItemChanges row. The INSERT is chosen by target major: 11 and up, 8 to
        /// 10, 7, 6 or 5. Columns the model does not carry get fixed values, and exceptions are
        /// logged so the next item can still be written.
        /// </summary>
        private void InsertToCalendarItemRecords(CalendarModel item, SQLiteCommand targetCmd)
        {
            #region
            string insertSql10 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, 
                                        organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, 
                                        modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date,display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, 
                                        shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, 
                                        participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id,
                                        suggested_event_info_id,can_forward,location_prediction_state,fired_ttl,disallow_propose_new_time,junk_status)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date, @calendar_scale, @travel_time, @travel_advisory_behavior, @start_location_id,
                                        @suggested_event_info_id,@can_forward,@location_prediction_state,@fired_ttl,@disallow_propose_new_time,@junk_status)";

            string insertSql8 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, 
                                        organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, 
                                        modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, 
                                        shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, 
                                        participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date, @calendar_scale, @travel_time, @travel_advisory_behavior, @start_location_id)";

            string insertSql7 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, 
                                        organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, 
                                        modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date,display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, 
                                        shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, 
                                        participation_status_modified_date)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date)";

            string insertSql6 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, 
                                        organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, 
                                        modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, 
                                        shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master)";

            string insertSql5 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, 
                                        organizer_id, self_attendee_id, status, read_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, 
                                        modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @read_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date)";
            #endregion

            if (version.Major >= 11)
            {
                targetCmd.CommandText = insertSql10;
            }
            else if (version.Major >= 8)
            {
                targetCmd.CommandText = insertSql8;
            }
            if (version.Major == 7)
            {
                targetCmd.CommandText = insertSql7;
            }
            if (version.Major == 6)
            {
                targetCmd.CommandText = insertSql6;
            }
            if (version.Major == 5)
            {
                targetCmd.CommandText = insertSql5;
            }
            
            targetCmd.Parameters.AddWithValue("@summary", item.Summary);
            // A LocationId of 0 is written as -1; any other value is written as it is.
            if (item.LocationId != 0)
            {
                targetCmd.Parameters.AddWithValue("@location_id", item.LocationId);
            }
            else
            {
                targetCmd.Parameters.AddWithValue("@location_id", -1);
            }
            targetCmd.Parameters.AddWithValue("@description", item.Description);
            // start_date and end_date are written as null and start_tz as '_float', so the
            // restored reminder carries no scheduled time.
            targetCmd.Parameters.AddWithValue("@start_date", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@start_tz", "_float");
            targetCmd.Parameters.AddWithValue("@end_date", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@all_day", item.AllDay);
            // Every restored reminder goes into the cached default task calendar; if none was
            // found, 0 is written.
            targetCmd.Parameters.AddWithValue("@calendar_id", this.defaultTaskCalendarId);
            targetCmd.Parameters.AddWithValue("@orig_item_id", 0);
            targetCmd.Parameters.AddWithValue("@orig_date", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@organizer_id", 0);
            targetCmd.Parameters.AddWithValue("@self_attendee_id", 0);
            targetCmd.Parameters.AddWithValue("@status", 0);
            if (version.Major >= 6)
            {
                targetCmd.Parameters.AddWithValue("@invitation_status", 0);
            }
            else
            {
                targetCmd.Parameters.AddWithValue("@read_status", 0);
            }
            targetCmd.Parameters.AddWithValue("@availability", 0);
            targetCmd.Parameters.AddWithValue("@privacy_level", 0);
            targetCmd.Parameters.AddWithValue("@url", item.Url);
            // last_modified and creation_date come from the model; for rows rebuilt by
            // GetResultJson these are the scanned values, with creation_date set to the current
            // time when the scan had none.
            targetCmd.Parameters.AddWithValue("@last_modified", item.LastModifyed);
            targetCmd.Parameters.AddWithValue("@sequence_num", 0);
            targetCmd.Parameters.AddWithValue("@birthday_id", -1);
            targetCmd.Parameters.AddWithValue("@modified_properties", 12);
            targetCmd.Parameters.AddWithValue("@external_tracking_status", 0);
            targetCmd.Parameters.AddWithValue("@external_id", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@external_mod_tag", DBNull.Value);
            // Both new upper-case GUIDs are kept in locals because the CalendarItemChanges row
            // below must carry the same two values.
            string unique_identifier = System.Guid.NewGuid().ToString().ToUpper();
            targetCmd.Parameters.AddWithValue("@unique_identifier", unique_identifier);
            targetCmd.Parameters.AddWithValue("@external_schedule_id", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@external_rep", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@response_comment", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@hidden", 0);
            targetCmd.Parameters.AddWithValue("@has_recurrences", 0);
            targetCmd.Parameters.AddWithValue("@has_attendees", 0);
            string uuid = System.Guid.NewGuid().ToString().ToUpper();
            targetCmd.Parameters.AddWithValue("@UUID", uuid);
            targetCmd.Parameters.AddWithValue("@entity_type", 3);
            targetCmd.Parameters.AddWithValue("@priority", 0);
            targetCmd.Parameters.AddWithValue("@due_date", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@due_tz", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@due_all_day", 0);
            targetCmd.Parameters.AddWithValue("@completion_date", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@creation_date", item.CreationDate);
            // display_order is the creation date truncated to int, so 512345678.9 becomes
            // 512345678.
            if (version.Major >= 6)
            {
                int displayOrder = (int)item.CreationDate;
                targetCmd.Parameters.AddWithValue("@display_order", displayOrder);
                targetCmd.Parameters.AddWithValue("@created_by_id", -1);
                targetCmd.Parameters.AddWithValue("@modified_by_id", -1);
                targetCmd.Parameters.AddWithValue("@shared_item_created_date", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@shared_item_created_tz", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@shared_item_modified_date", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@shared_item_modified_tz", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@invitation_changed_properties", 0);
                targetCmd.Parameters.AddWithValue("@default_alarm_removed", 0);
                targetCmd.Parameters.AddWithValue("@phantom_master", 0);
            }
            // These columns are bound by target major alone because the model carries no source
            // version; travel_advisory_behavior and start_location_id are 0 here rather than
            // DBNull.
            if (version.Major >= 7)
            {
                targetCmd.Parameters.AddWithValue("@participation_status_modified_date", DBNull.Value);
                if (version.Major >= 8)
                {
                    targetCmd.Parameters.AddWithValue("@calendar_scale", DBNull.Value);
                    targetCmd.Parameters.AddWithValue("@travel_time", DBNull.Value);
                    targetCmd.Parameters.AddWithValue("@travel_advisory_behavior", 0);
                    targetCmd.Parameters.AddWithValue("@start_location_id", 0);
                }
            }
            if (version.Major >= 11)
            {
                targetCmd.Parameters.AddWithValue("@suggested_event_info_id", 0);
                targetCmd.Parameters.AddWithValue("@can_forward", 1);
                targetCmd.Parameters.AddWithValue("@location_prediction_state", 0);
                targetCmd.Parameters.AddWithValue("@fired_ttl", 0);
                targetCmd.Parameters.AddWithValue("@disallow_propose_new_time", 0);
                targetCmd.Parameters.AddWithValue("@junk_status", 0);
            }
            try
            {
                // DelSuccessCount counts only rows the insert reports as written; the changes row
                // is added only when the new id can also be read.
                if (targetCmd.ExecuteNonQuery() > 0)
                {
                    this.DelSuccessCount++;
                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                    object idObj = targetCmd.ExecuteScalar();
                    if (idObj != null)
                    {
                        int newItemID = Convert.ToInt32(idObj);
                        // The changes row points at the new item by id and repeats its calendar,
                        // both identifiers and entity type 3, with store_id from defaultStoreId
                        // and type 0.
                        string insertSql = @"insert into CalendarItemChanges(record,type,calendar_id,unique_identifier,uuid,entity_type,store_id,has_dirty_instance_attributes,old_calendar_id)
                                                                        values(@record,@type,@calendar_id,@unique_identifier,@uuid,@entity_type,@store_id,@has_dirty_instance_attributes,@old_calendar_id)";
                        targetCmd.Parameters.AddWithValue("@record", newItemID);
                        targetCmd.Parameters.AddWithValue("@type", 0);
                        targetCmd.Parameters.AddWithValue("@calendar_id", this.defaultTaskCalendarId);
                        targetCmd.Parameters.AddWithValue("@unique_identifier", unique_identifier);
                        targetCmd.Parameters.AddWithValue("@uuid", uuid);
                        targetCmd.Parameters.AddWithValue("@entity_type", 3);
                        targetCmd.Parameters.AddWithValue("@store_id", this.defaultStoreId);
                        targetCmd.Parameters.AddWithValue("@has_dirty_instance_attributes", 1);
                        targetCmd.Parameters.AddWithValue("@old_calendar_id", 0);

                        //插入CalendarItemChanges数据
                        targetCmd.CommandText = insertSql;
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                SysLog.LogMessager.WriteInfo("InsertToCalendarItemRecords insert reminder method failed.Message:" + exc.ToString());
            }
        }
    }
}

/*
 * Reads calendar items from a device calendar SQLite database, rebuilds deleted CalendarItem rows
 * that arrive as JSON from the delete-data analyzer, and writes chosen items back into a target
 * database. One of the Init methods sets dbPath first. QueryDataBaseData then fills
 * CalendarItemList and, on the newer-schema path, also loads LocationInfoList and the calendar and
 * store ids that later steps depend on. QueryDataBaseDelData prepares CalendarItem column indexes
 * and passes GetResultJson as the callback that builds CalendarDelItemList, dropping rows whose
 * summary already appears. InsertRecoverData copies items by rowid from sourceDBPath (set by
 * GetSourceBackupInfo) into dbPath inside one transaction, remapping store, calendar and category
 * ids and picking column lists by the Major of the source and target versions, while
 * InsertRecovertDeletedData inserts recovered models with generated values.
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
using SysLog = ToolsBag.SysLog;
using ToolsBag.Tool;
namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Connection state (dbConnection, sourceConnection), the IsSkip check, tableName,
    /// careColumnArray, careLen, tableDelModels and the success counters come from AbstractData. An
    /// instance is built for one target version and keeps its query results and looked-up ids in
    /// fields between calls, so the order of calls matters: query, then delete analysis, then
    /// inserts.
    /// </summary>
    public class CalendarDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Maps Location rowid to title. QueryDataAbove4 fills it and GetResultJson reads it to
        /// turn a deleted row's location_id into text, so deleted rows get no location unless the
        /// newer-schema query ran first. If a rowid is seen again, its first title is kept.
        /// </summary>
        private Dictionary<int, string> LocationInfoList = new Dictionary<int, string>();
        /// <summary>
        /// Path of the calendar database inside the source backup, built by GetSourceBackupInfo
        /// from dbKeyName. InsertRecoverData opens it as the read side of a copy.
        /// </summary>
        public string sourceDBPath = "";
        /// <summary>
        /// Target calendar database path, set by InitNormalDataBase or InitDFUDataBase. Every query
        /// and insert in this class opens this path.
        /// </summary>
        public string dbPath = "";
        /// <summary>
        /// Public instance properties of CalendarModel, read again by reflection for each converted
        /// column value in GetResultJson.
        /// </summary>
        private PropertyInfo[] properties;
        /// <summary>
        /// Version of the database at dbPath. Its Major picks the tables read and the INSERT column
        /// lists. A null value makes QueryDataBaseData take the newer-schema path, but the insert
        /// methods read version.Major directly and need it set.
        /// </summary>
        private Version version;
        /// <summary>
        /// Version of the backup at sourceDBPath, set by GetSourceBackupInfo. It is compared with
        /// version to decide which columns are read from the source and which are filled with fixed
        /// defaults.
        /// </summary>
        public Version _sourceVersion;
        /// <summary>
        /// Distinct rowids of the target calendar table, gathered by QureyCalendarIDVal and kept
        /// across calls.
        /// </summary>
        private List<int> calendarTypeList = new List<int>();
        /// <summary>
        /// File name of the calendar database inside a backup, assigned in InitNormalDataBase.
        /// GetSourceBackupInfo builds a path from it, so that method must run afterwards.
        /// </summary>
        public string dbKeyName;
        /// <summary>
        /// Handler signature for progress: it receives each CalendarModel that is accepted into
        /// CalendarItemList or CalendarDelItemList.
        /// </summary>
        public delegate void AnalysisProgressHanlder(CalendarModel calendarItem);
        /// <summary>
        /// Raised once per accepted item, just before the item is added to its list. Items dropped
        /// as duplicates, reminders or for an empty summary do not raise it, except on the
        /// QueryData4 path, which raises it for every row.
        /// </summary>
        public event AnalysisProgressHanlder AnalysisProgressEvent;
        /// <summary>
        /// Rowid of the holiday calendar found by QureyCalendarIDVal. GetResultJson drops deleted
        /// rows whose calendar_id equals it. It stays at its previous value, initially 0, when no
        /// row matches.
        /// </summary>
        private int chinaHolidayId;
        /// <summary>
        /// Rowid of the calendar titled DEFAULT_CALENDAR_NAME. QureyCalendarIDVal finds it, or
        /// InsertCalendarTable sets it while it is still 0 and that calendar gets inserted. Copied
        /// items whose calendar can't be mapped use it, and every recovered deleted item uses it.
        /// </summary>
        private int defaultCalendarId;
        /// <summary>
        /// Rowid of the store named Default, written into the CalendarItemChanges and
        /// OccurrenceCache rows of recovered deleted items.
        /// </summary>
        private int defaultStoreId;
        /// <summary>
        /// Rowid of the store named Other, set by QureyCalendarIDVal.
        /// </summary>
        private int otherStoreId;
        /// <summary>
        /// Rowid of the store named Subscribed Calendars, set by QureyCalendarIDVal.
        /// </summary>
        private int subscribedId;
        public List<CalendarModel> AddCalendarItemList { get; set; }
        /// <summary>
        /// Live items read by QueryDataAbove4 or QueryData4. The list is created on the first query
        /// and kept, so repeated queries append to it. GetResultJson also searches it to drop
        /// deleted rows whose summary matches a live one, so it must be non-null before deleted
        /// data is analysed.
        /// </summary>
        public List<CalendarModel> CalendarItemList { get; set; }
        /// <summary>
        /// Deleted items rebuilt by GetResultJson. The list is created on the first callback that
        /// parses and appended to by later callbacks, and it is also searched for duplicates within
        /// the deleted data itself.
        /// </summary>
        public List<CalendarModel> CalendarDelItemList { get; set; }
        /// <param name="iOSVersion"></param>
        public CalendarDataDAL(Version iOSVersion)
        {
            // Only the version is stored here; paths and the key name are assigned later by the
            // Init methods and GetSourceBackupInfo.
            version = iOSVersion;
        }
        /// <summary>
        /// query calendar data
        /// </summary>
        /// <returns></returns>
        public List<CalendarModel> QueryDataAbove4()
        {
            SysLog.LogMessager.WriteInfo("QueryDataAbove4 method start query calendar data.");
            
            // Reusing an existing list lets a second call append to earlier results instead of
            // replacing them. The duplicate test below then compares new rows against everything
            // already collected.
            if (this.CalendarItemList == null)
            {
                this.CalendarItemList = new List<CalendarModel>();
            }
            // After the call with true, the queries below run on dbConnection. If the open fails,
            // nothing is read and the current list, possibly empty, is returned.
            if (this.OpenDBCon(this.dbPath, true))
            {
                // Without a calendaritem table the item query is skipped. Locations and calendar
                // and store ids are still loaded further down.
                if (CheckTableExist("calendaritem"))
                {
                    // Only rows with entity_type 2 are read. The left join turns location_id into
                    // the Location title and leaves it null when the item has no location row.
                    string sqlStr = @"select ci.rowid,ci.summary,ci.description,ci.start_date,ci.end_date,ci.completion_date,ci.all_day,ci.url,ci.entity_type,l.title as location from calendaritem as ci left join location as l on ci.location_id=l.rowid where ci.entity_type=2";
                    using (SQLiteCommand cmd = new SQLiteCommand(sqlStr, this.dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Checked before each row. When IsSkip is set, the loop stops
                                    // and the rows already added stay in the list.
                                    CheckSuspendThread();
                                    if (IsSkip)
                                    {
                                        break;
                                    }
                                    CalendarModel model = new CalendarModel();
                                    model.RowID = reader["rowid"] != DBNull.Value ? Convert.ToInt32(reader["rowid"]) : 0;
                                    model.Summary = reader["summary"] != DBNull.Value ? reader["summary"].ToString() : "";

                                    // Rows with a null or empty summary are dropped before any
                                    // other column is read. This method therefore never adds an
                                    // item with an empty summary, which the duplicate tests depend
                                    // on because an empty summary is contained in every string.
                                    if (string.IsNullOrEmpty(model.Summary)) { continue; }
                                    model.Description = reader["Description"] != DBNull.Value ? reader["Description"].ToString() : "";
                                    model.Location = reader["location"] != DBNull.Value ? reader["location"].ToString() : "";
                                    model.Url = reader["url"] != DBNull.Value ? reader["url"].ToString() : "";

                                    // A date is read as a double only when present and non-empty.
                                    // Otherwise the model's default is kept, and the duplicate
                                    // test below compares StartTime and EndTime as they end up
                                    // here.
                                    if (reader["start_date"] != DBNull.Value && !string.IsNullOrEmpty(reader["start_date"].ToString()))
                                    {
                                        model.StartTime = Convert.ToDouble(reader["start_date"]);
                                    }
                                    if (reader["end_date"] != DBNull.Value && !string.IsNullOrEmpty(reader["end_date"].ToString()))
                                    {
                                        model.EndTime = Convert.ToDouble(reader["end_date"]);
                                    }
                                    if (reader["completion_date"] != DBNull.Value && !string.IsNullOrEmpty(reader["completion_date"].ToString()))
                                    {
                                        model.CompletionTime = Convert.ToDouble(reader["completion_date"]);
                                    }
                                    // A null all_day is stored as 0.
                                    model.AllDay = reader["all_day"] != DBNull.Value ? Convert.ToInt32(reader["all_day"]) : 0;

                                    model.IsReminder = false;
                                    // A row counts as a duplicate when its summary contains an
                                    // existing summary and both times are exactly equal. Example:
                                    // with 'Team meeting' from 600000000 to 600003600 already
                                    // listed, 'Team meeting notes' with the same two times is
                                    // dropped, but the same title ending at 600007200 is kept.
                                    if (CalendarItemList.Find(c => model.Summary.Contains(c.Summary) && model.StartTime == c.StartTime && model.EndTime == c.EndTime) == null)
                                    {
                                        // The event fires before the item joins the list, so a
                                        // handler sees only items that are kept.
                                        if (AnalysisProgressEvent != null)
                                        {
                                            AnalysisProgressEvent(model);
                                        }
                                        this.CalendarItemList.Add(model);
                                    }
                                }
                            }
                        }
                    }
                }

                //handle location
                if (CheckTableExist("Location"))
                {
                    // Every Location row is cached, not only those joined above. This lets
                    // GetResultJson resolve the location_id of deleted items that no live item
                    // refers to.
                    string sqlStr = @"select rowid,title from Location";
                    using (SQLiteCommand cmd = new SQLiteCommand(sqlStr, this.dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    int rowid = reader.GetInt32(0);
                                    string title = reader["title"] != DBNull.Value ? reader["title"].ToString() : "";
                                    // If a rowid is read again, for example on a repeated call,
                                    // the first title is kept.
                                    if (!LocationInfoList.Keys.Contains(rowid))
                                    {
                                        LocationInfoList.Add(rowid, title);
                                    }
                                }
                            }
                        }
                    }
                }
                // A failure while reading calendar or store ids is logged and not rethrown. The
                // item list is still returned, but chinaHolidayId, defaultCalendarId and the store
                // ids may keep older values.
                try
                {
                    QureyCalendarIDVal();
                }
                catch (Exception ex)
                {
                    SysLog.LogMessager.WriteInfo("Query calendar id failed,message: " + ex.Message);
                }
                // Closed only on the branch where the open succeeded.
                this.CloseDBCon(true);
            }
            SysLog.LogMessager.WriteInfo("QueryDataAbove4 method query calendar data end. count:" + this.CalendarItemList.Count.ToString());
            return this.CalendarItemList;
        }

        /// <summary>
        /// query Below 4
        /// </summary>
        /// <returns></returns>
        public List<CalendarModel> QueryData4()
        {
            // Same list reuse as QueryDataAbove4, but this path adds every row: there is no
            // empty-summary filter and no duplicate test.
            if (this.CalendarItemList == null)
            {
                this.CalendarItemList = new List<CalendarModel>();
            }
            if (this.OpenDBCon(this.dbPath, true))
            {
                // Reads the event table, which holds location as plain text, instead of
                // calendaritem joined with Location.
                if (CheckTableExist("event"))
                {
                    string sqlStr = @"select rowid,summary,location,description,start_date,end_date,all_day,url from event";
                    using (SQLiteCommand cmd = new SQLiteCommand(sqlStr, this.dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Same skip handling as QueryDataAbove4: rows read before
                                    // IsSkip was set are kept.
                                    CheckSuspendThread();
                                    if (IsSkip)
                                    {
                                        break;
                                    }
                                    CalendarModel model = new CalendarModel();
                                    model.RowID = reader["rowid"] != null ? Convert.ToInt32(reader["rowid"]) : 0;
                                    model.Summary = reader["summary"] != null ? reader["summary"].ToString() : "";
                                    model.Description = reader["description"] != null ? reader["description"].ToString() : "";
                                    model.Location = reader["location"] != null ? reader["location"].ToString() : "";
                                    model.Url = reader["url"] != null ? reader["url"].ToString() : "";

                                    if (reader["start_date"] != null && !string.IsNullOrEmpty(reader["start_date"].ToString()))
                                    {
                                        model.StartTime = Convert.ToDouble(reader["start_date"]);
                                    }
                                    if (reader["end_date"] != null && !string.IsNullOrEmpty(reader["end_date"].ToString()))
                                    {
                                        model.EndTime = Convert.ToDouble(reader["end_date"]);
                                    }

                                    model.AllDay = reader["all_day"] != DBNull.Value ? Convert.ToInt32(reader["all_day"]) : 0;
                                    // CompletionTime is forced to 0 because the event query reads
                                    // no completion date.
                                    model.CompletionTime = 0;

                                    // Every row from this table is treated as an event, never as a
                                    // reminder.
                                    model.IsReminder = false;
                                    if (AnalysisProgressEvent != null)
                                    {
                                        AnalysisProgressEvent(model);
                                    }
                                    this.CalendarItemList.Add(model);
                                }
                            }
                        }
                    }

                }
            }
            // This path does not fill LocationInfoList or call QureyCalendarIDVal, so deleted-row
            // location lookup and the default calendar and store ids stay as they were.
            SysLog.LogMessager.WriteInfo("QueryData4 method query calendar data count:" + this.CalendarItemList.Count.ToString());
            return this.CalendarItemList;
        }

        /// <summary>
        /// init database info
        /// </summary>
        /// <param name="backupPath"></param>
        /// <returns></returns>
        public bool InitNormalDataBase(string backupPath)
        {
            // Fixed database file key used for backup lookups. GetSourceBackupInfo also uses its
            // first two characters as a folder name.
            dbKeyName = "2041457d5fe04d39d0ab481178355df6781e6858";
            // isOverTenVersion follows version.Major >= 10. With a null version the flag keeps its
            // previous value.
            if (version != null)
            {
                if (version.Major >= 10)
                {
                    isOverTenVersion = true;
                }
                else
                { isOverTenVersion = false; }
            }
            // BackupChangeDataBase resolves the target database path from the backup folder and
            // the key. Success needs both a non-empty path and an existing file.
            this.dbPath = this.BackupChangeDataBase(DBTypeEnum.Calendar, backupPath, dbKeyName);

            if (!string.IsNullOrEmpty(this.dbPath) && File.Exists(dbPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the Calendar entry from a prepared map of paths. It returns false for a null map
        /// or a missing key and leaves dbPath unchanged in both cases. Unlike InitNormalDataBase,
        /// it does not check that the file exists.
        /// </summary>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            if (dictPath == null)
            {
                return false;
            }
            if (dictPath.ContainsKey(DBTypeEnum.Calendar))
            {
                dbPath = dictPath[DBTypeEnum.Calendar];
            }
            else { return false; }

            return true;
        }
        /// <summary>
        /// query database info
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseData()
        {
            // Major 5 and above read calendaritem through QueryDataAbove4; lower majors read the
            // event table through QueryData4. Example: 4.3 goes to QueryData4, while 5.0 and 12.1
            // go to QueryDataAbove4. A null version is treated as the newer schema.
            if (version != null)
            {
                if (version.Major >= 5)
                {
                    SysLog.LogMessager.WriteInfo("---------Query Calendar DataBase >4 Datas----------");
                    this.QueryDataAbove4();
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("---------Query Calendar DataBase 4 Datas----------");
                    this.QueryData4();
                }
            }
            else
            {
                SysLog.LogMessager.WriteInfo("Query version is null.");
                this.QueryDataAbove4();
            }

            SysLog.LogMessager.WriteInfo("Query calendar data end.");
            // Both query methods create CalendarItemList before reading, so this is true whenever
            // they return normally, even with zero rows.
            return (CalendarItemList != null) ? true : false;
        }
        /// <summary>
        /// query database delete info
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseDelData()
        {
            SysLog.LogMessager.WriteInfo("QueryDataBaseDelData method.start query calendar deleted datas.");
            bool ret = false;
            // QueryCareTableModel must succeed first. It sets tableName, careColumnArray, careLen
            // and tableDelModels, which the delete query and GetResultJson then use; if it fails,
            // false is returned without querying.
            if (QueryCareTableModel())
                ret = DelDataSingleStand.CreateInstence().QueryDelData(dbPath, tableName, this.GetResultJson, careColumnArray, careLen);
            return ret;
        }
        /// <summary>
        /// sqlanlyzeTool call back
        /// </summary>
        /// <param name="jsonString"></param>
        internal void GetResultJson(string jsonString)
        {         
            // Callback that turns one JSON batch of deleted CalendarItem rows into CalendarModel
            // items. The JSON maps a row key to its list of Column entries, each with a column
            // index, a value kind and data text. A null or empty payload is ignored.
            // CalendarItemList must already be non-null, so QueryDataBaseData should run before
            // QueryDataBaseDelData.
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }
            DelDataSingleStand standInstance = DelDataSingleStand.CreateInstence();
            // An unparseable payload yields null, and the whole batch is ignored.
            var dict = SqliteDAO.Utility.JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            if (dict == null) { return; }
            if (this.CalendarDelItemList == null)
            {
                this.CalendarDelItemList = new List<CalendarModel>();
            }

            // The position of calendar_id in CalendarItem lets rows from the holiday calendar be
            // dropped below. A value of -1 turns that check off when the column was not found.
            TableModel calendar_id_model = tableDelModels.Find(t=>t.Name.ToLower()=="calendar_id");
            int skipColumnIndex=-1;
            if (calendar_id_model != null)
            {
                skipColumnIndex = calendar_id_model.Cid;
            }

            foreach (var v in dict.Keys)
            {
                var list = dict[v];
                // Rows with no columns are skipped before CheckSuspendThread and IsSkip are
                // consulted, so a skip request is seen at the next non-empty row.
                if (list == null || list.Count == 0) { continue; }
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                // Only integer calendar_id values are compared. The data is parsed as base-16
                // text, so '1A' means calendar 26, and a row whose calendar equals chinaHolidayId
                // is dropped.
                if(skipColumnIndex >=0)
                {
                    Column calendarIdColumn = list.Find(t=>t.columnIndex==skipColumnIndex);
                    if(calendarIdColumn != null && 
                        (calendarIdColumn.vKind == VKIND.VINT) && Convert.ToInt32(calendarIdColumn.data, 16)== this.chinaHolidayId)
                    {
                        continue;
                    }
                }
                CalendarModel model = new CalendarModel();
                // Marks the model as rebuilt from deleted data rather than read from live rows.
                model.IsDeleteData = true;
              // For each wanted column, the row's Column with the same index is converted and
              // assigned to the first CalendarModel property whose mapping name contains the
              // column name, ignoring case. Columns absent from the row, or converting to null,
              // leave the property at its default.
              foreach(var item in tableDelModels )
              {
                 var current = list.Find(t=>t.columnIndex==item.Cid);
                 if(current != null)
                 {
                    object val = standInstance.ConvertColumnHexTextToObject(current);
                    if(val != null)
                    {
                        // Read again for every value, even though the result is the same each
                        // time.
                        properties = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (var pro in properties)
                        {
                            PropertyMappingAttribute[]  proVal = (PropertyMappingAttribute[])pro.GetCustomAttributes(typeof(PropertyMappingAttribute), true);
                            // Matching uses Contains on lower-cased names, so the first property
                            // in reflection order whose MatchName includes the column name
                            // receives the value.
                            if (proVal != null && proVal.Count() != 0 && !string.IsNullOrEmpty(proVal[0].MatchName) && proVal[0].MatchName.ToLower().Contains(item.Name.ToLower()))
                            {
                                // location_id is not stored as a number. It is looked up in
                                // LocationInfoList and only the title is kept; an empty cache or
                                // an unknown id leaves Location unset.
                                if( proVal[0].MatchName.Contains("location_id"))
                                {
                                    if(LocationInfoList.Count <= 0)
                                    {
                                        break ;
                                    }
                                    int locationItemId = Convert.ToInt32(val);
                                    if(!LocationInfoList.Keys.Contains(locationItemId))
                                    {
                                        break;
                                    }
                                    model.Location = LocationInfoList[locationItemId];
                                    break;
                                }
                                try
                                {
                                    // String values pass through CommonTool.FilterTextContent
                                    // before they are assigned.
                                    if (pro.PropertyType.Name.ToLower() == "string")
                                    {
                                        val = CommonTool.FilterTextContent(val.ToString());
                                    }
                                    // A failed SetValue, for example a value of the wrong type, is
                                    // swallowed and the property keeps its default. Either way,
                                    // the break stops after the first matching property.
                                    pro.SetValue(model, val, null);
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
              }
                // entity_type 3 marks a reminder. Reminders get IsReminder set and are never added
                // to CalendarDelItemList below.
                if (model.EntityType == 3)
                {
                    model.IsReminder = true;
                }
                else
                {
                    model.IsReminder = false;
                }
                model.Summary = Tools.CorrectTextFormat(model.Summary);
                model.Description = Tools.CorrectTextFormat(model.Description);
                // After format correction, the summary loses newline, carriage return, NUL and
                // backspace characters, so a multi-line title becomes one line before the
                // duplicate test.
                model.Summary = model.Summary.Replace("\n", "").Replace("\r", "").Replace("\0", "").Replace("\b", "");
                
                // Missing dates get placeholders counted in seconds since 2001-01-01 00:00, taken
                // from the current UTC time. StartTime becomes now and EndTime one hour later.
                // Example: at 2001-01-02 00:00 UTC, StartTime is 86400 and EndTime is 90000.
                DateTime now = System.DateTime.UtcNow;
                DateTime epoch = new DateTime(2001, 1, 1, 0, 0, 0);
                if (model.StartTime == 0)
                {
                    TimeSpan sTimeSpan = new TimeSpan(now.Ticks - epoch.Ticks);
                    model.StartTime = sTimeSpan.TotalSeconds;
                }
                // When only EndTime is missing, it is based on the clock, not on StartTime.
                if (model.EndTime == 0)
                {
                    now = now.AddHours(1);
                    TimeSpan sTimeSpan = new TimeSpan(now.Ticks - epoch.Ticks);
                    model.EndTime = sTimeSpan.TotalSeconds;
                }

                // A deleted row is kept only when its summary contains no summary already in the
                // live list or in the deleted list. Times are not compared here, unlike
                // QueryDataAbove4. Example: a deleted 'Dentist appointment' is dropped when
                // 'Dentist' is already live.
                CalendarModel logItem = CalendarItemList.Find(c => { return model.Summary.Contains(c.Summary); });
                CalendarModel delItem = CalendarDelItemList.Find(c => model.Summary.Contains(c.Summary));
                if (logItem == null && delItem == null)
                {
                    // Rows with an empty summary and reminders are not added and raise no event.
                    if (!string.IsNullOrEmpty(model.Summary) && model.IsReminder == false)
                    {
                        if (AnalysisProgressEvent != null)
                        {
                            AnalysisProgressEvent(model);
                        }
                        this.CalendarDelItemList.Add(model);
                    }
                }
            }
           SysLog.LogMessager.WriteInfo("Get deleted calendar data end. count:" + this.CalendarDelItemList.Count.ToString());
        }

        //query calendar id
        private void QureyCalendarIDVal()
        {
            // Reads ids that later filters and inserts rely on. It uses the dbConnection that is
            // already open, so it must run between OpenDBCon and CloseDBCon, as QueryDataAbove4
            // does. Each id keeps its old value when its table or row is absent.
            if (CheckTableExist("calendar"))
            {
                //holiday id
                string queryHolidayIdSql = @"select rowid from calendar where flags=4105 or title='中国节假日'";
                using (SQLiteCommand cmd = new SQLiteCommand( queryHolidayIdSql, this.dbConnection))
                {
                    object idObj = cmd.ExecuteScalar();
                    if (idObj != null)
                    {
                        chinaHolidayId = Convert.ToInt32(idObj);
                    }
                }

                //query all calendartype
                string queryCalendarSql = @"select rowid from calendar";
                // Calendar rowids are gathered without duplicates, so a repeated call only adds
                // new ones.
                using (SQLiteCommand cmd = new SQLiteCommand(queryCalendarSql, this.dbConnection))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int rowid = reader.GetInt32(0);
                            if (!this.calendarTypeList.Contains(rowid))
                            {
                                this.calendarTypeList.Add(rowid);
                            }
                        }
                    }
                }
                //query default calendarid
                string queryDefaultCalendarSql = @"select rowid from calendar where title='DEFAULT_CALENDAR_NAME'";
                // The default calendar is found by its literal title; if the title is absent,
                // defaultCalendarId keeps its value.
                using (SQLiteCommand cmd = new SQLiteCommand(queryDefaultCalendarSql, this.dbConnection))
                {
                    object defaultCalendarObj = cmd.ExecuteScalar();
                    if (defaultCalendarObj != null)
                    {
                        defaultCalendarId = Convert.ToInt32(defaultCalendarObj);
                    }
                }
            }

            if (CheckTableExist("store"))
            {
                //query store
                string queryStoreSql = @"select rowid,name from store";
                // Stores are recognised by exact, case-sensitive name. If a name repeats, the last
                // row read wins, and other names are ignored.
                using (SQLiteCommand cmd = new SQLiteCommand(queryStoreSql, this.dbConnection))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int rowid = reader.GetInt32(0);
                            // A NULL name makes ToString return an empty string here, so such a
                            // store matches none of the names below.
                            string name = reader["name"].ToString();
                            if (name.Equals("Default"))
                            {
                                defaultStoreId = rowid;
                            }
                            else if (name.Equals("Other"))
                            {
                                otherStoreId = rowid;
                            }
                            else if (name.Equals("Subscribed Calendars"))
                            {
                                subscribedId = rowid;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns default(T) without querying: null for reference types, zero for numeric value
        /// types.
        /// </summary>
        public override T QueryCompareSimplifyData<T>()
        {
            return default(T);
        }

        /// <summary>
        /// Reads column positions of CalendarItem in the target database. careColumnArray and
        /// careLen come from end_date alone; tableDelModels holds the twelve columns GetResultJson
        /// maps onto CalendarModel. Returns false if the database can't be opened or either lookup
        /// finds nothing, and closes the connection whenever it opened.
        /// </summary>
        public override bool QueryCareTableModel()
        {
            bool ret = true;
            if (this.OpenDBCon(this.dbPath, true))
            {
                List<string> tableCellList = new List<string>();
                tableCellList.Add("end_date");
                tableName = "CalendarItem";
                // Each TableModel carries a Cid, the column ordinal that GetResultJson later
                // matches against Column.columnIndex.
                List<TableModel> queryTableModelList = QueryTableColumnIndex(tableCellList, tableName);
                if (queryTableModelList == null || queryTableModelList.Count == 0)
                {
                    ret = false;
                }
                if (ret)
                {
                    List<int> tempList = new List<int>();
                    foreach (var t in queryTableModelList)
                    {
                        tempList.Add(t.Cid);
                    }
                    // careLen always equals the array length, since both come from the same list.
                    careColumnArray = tempList.ToArray();
                    careLen = tempList.Count;

                    List<string> tableCellDelList = new List<string>();
                    tableCellDelList.Add("summary");
                    tableCellDelList.Add("description");
                    tableCellDelList.Add("start_date");
                    tableCellDelList.Add("end_date");
                    tableCellDelList.Add("location_id");
                    tableCellDelList.Add("all_day");
                    tableCellDelList.Add("calendar_id");
                    tableCellDelList.Add("url");
                    tableCellDelList.Add("entity_type");
                    tableCellDelList.Add("last_modified");
                    tableCellDelList.Add("completion_date");
                    tableCellDelList.Add("creation_date");
                    // Runs only when end_date was found; otherwise tableDelModels keeps whatever
                    // it held before.
                    this.tableDelModels = QueryTableColumnIndex(tableCellDelList, tableName);
                    if (tableDelModels == null || tableDelModels.Count == 0)
                    {
                        ret = false;
                    }
                }
                this.CloseDBCon(true);
                return ret;
            }

            return false;
        }

        /// <summary>
        /// get system data
        /// </summary>
        /// <param name="sourceVersion"></param>
        /// <param name="sourcebackupPath"></param>
        /// <returns></returns>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            // Builds sourceDBPath from the backup folder and dbKeyName. For a source major of 10
            // or above, the file sits in a subfolder named by the key's first two characters (a
            // key 'xyz…' gives <backup>/xy/xyz…); below 10 it sits directly in the backup folder.
            // sourceVersion must be non-null and dbKeyName set by InitNormalDataBase. Returns true
            // whenever a path is built, without checking the file.
            SysLog.LogMessager.WriteInfo("---------Get calendar backup info----------");
            this._sourceVersion = sourceVersion;
            bool ret = false;
            if (_sourceVersion.Major >= 10)
            {
                string dirPath = Path.Combine(sourcebackupPath, dbKeyName.Substring(0, 2));
                sourceDBPath = Path.Combine(dirPath, dbKeyName);
            }
            else
            {
                sourceDBPath = Path.Combine(sourcebackupPath, dbKeyName);
            }

            if (!string.IsNullOrEmpty(sourceDBPath)) { ret = true; }
            return ret;
        }

        /// <summary>
        /// Copies source calendar items whose rowids are in keyList from sourceDBPath into dbPath.
        /// Identity, Store, Calendar and Category are merged first, because the item copy needs
        /// their old-to-new rowid maps. Then each item and its child rows are copied with owner ids
        /// rewritten. Helpers that let an exception escape roll back the whole transaction and set
        /// SuccessCount to 0; those that catch their own errors lose only the failing row.
        /// </summary>
        public void InsertRecoverData(List<int> keyList)
        {
            List<int> list = keyList;
            SysLog.LogMessager.WriteInfo("InsertRecoverData method,start insert compare calendar .");
            // The false call opens the source, used below through sourceConnection; the true call
            // opens the target, used through dbConnection, on which the transaction runs.
            if (OpenDBCon(this.sourceDBPath, false))
            {
                if (OpenDBCon(this.dbPath, true))
                {
                    // One command per connection is shared by every helper. Each helper sets
                    // CommandText before executing, so a helper never runs on the text left by the
                    // previous one.
                    using (SQLiteCommand sourceCmd = new SQLiteCommand(this.sourceConnection))
                    {
                        using (SQLiteCommand targetCmd = new SQLiteCommand(this.dbConnection))
                        {
                            using (SQLiteTransaction tran = targetCmd.Connection.BeginTransaction())
                            {
                                try
                                {
                                    //表identity
                                    if (version.Major >= 6 && _sourceVersion.Major >= 6)
                                    {
                                        InsertIdentityTable(sourceCmd, targetCmd);
                                    }

                                    //表store
                                    Dictionary<int, int> sourceTargetStoreIDs = InsertStoreTable(sourceCmd, targetCmd);

                                    //表calendar
                                    Dictionary<int, int> sourceTargetCalendarIDs = InsertCalendarTable(sourceCmd, targetCmd, sourceTargetStoreIDs);

                                    //表category
                                    Dictionary<int, int> sourceTargetCategoryIDs = InsertCategoryTable(sourceCmd, targetCmd);

                                    // Each key is a source CalendarItem rowid. Child rows are
                                    // copied only after the item is inserted, because they need
                                    // its new rowid as owner.
                                    foreach (int item in list)
                                    {
                                        //表calenadritem
                                        int newItemID = InsertCalendarItemRecord(item, sourceTargetCalendarIDs, sourceCmd, targetCmd);
                                        // A result of -1 means the source row was not found or its
                                        // insert failed, so no child rows are copied for that key.
                                        if (newItemID < 0) { continue; }

                                        //表scheduledtaskcache
                                        if (version.Major >= 7 && _sourceVersion.Major >= 7)
                                        {
                                            InsertScheduledTaskCacheRecord(item, newItemID, sourceCmd, targetCmd);
                                        }
                                        //表occurrencecache
                                        InsertOccurrenceCacheRecord(item, newItemID, sourceTargetCalendarIDs, sourceCmd, targetCmd);

                                        //表recurrence
                                        InsertRecurrenceRecord(item, newItemID, sourceCmd, targetCmd);

                                        //表location
                                        InsertLocationRecord(item, newItemID, sourceCmd, targetCmd);

                                        //表alarm
                                        InsertAlarmRecord(item, newItemID, sourceCmd, targetCmd);

                                        //表categorylink
                                        InsertCategoryLinkRecord(item, newItemID, sourceCmd, targetCmd, sourceTargetCategoryIDs);

                                        //表exceptiondate
                                        InsertExceptionDateRecord(item, newItemID, sourceCmd, targetCmd);
                                    }
                                    // Writes for all keys become durable together here; until this
                                    // commit, a rollback discards every row inserted in this run.
                                    tran.Commit();
                                }
                                catch (Exception e)
                                {
                                    SuccessCount = 0;
                                    SysLog.LogMessager.WriteInfo("----Error----:Merge insert Calendar error:" + e.StackTrace.ToString() + e.Message);
                                    tran.Rollback();
                                }
                            }
                        }
                    }
                }
                CloseDBCon(true);
            }

            // Runs whether or not the source open succeeded. The target is closed above only
            // inside the branch where the source opened.
            CloseDBCon(false);
            SysLog.LogMessager.WriteInfo("InsertRecoverData method,insert compare calendar end .");
        }

        /// <summary>
        /// 插入表ExceptionDate中的数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertExceptionDateRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies the exception dates of one source item to the new item. Rows whose date is 0
            // or negative are skipped. The date is read with GetDouble, so a NULL date raises an
            // exception, which reaches InsertRecoverData and rolls back the run.
            string sourceSqlStr = @"SELECT date, sync_order FROM ExceptionDate where owner_id=@owner_id;";
            sourceCmd.CommandText = sourceSqlStr;
            sourceCmd.Parameters.AddWithValue("@owner_id", item);


            using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
            {

                while (dr.Read())
                {
                    string sqlStr = @"insert into ExceptionDate (owner_id,date, sync_order)values(@owner_id,@date, @sync_order)";
                    targetCmd.CommandText = sqlStr;
                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    double date = dr.GetDouble(0);
                    if (date > 0)
                    {
                        targetCmd.Parameters.AddWithValue("@date", date);
                        targetCmd.Parameters.AddWithValue("@sync_order", dr["sync_order"]);
                    }
                    else { continue; }

                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        #region			插入表识别数据
        /// <summary>
        /// 插入表identity中的数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertIdentityTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies source Identity rows whose address is not yet in the target, so identities
            // already present are not duplicated. A NULL address never compares equal in SQL, so
            // its count is 0 and such a row is always copied. Exceptions here are not caught and
            // roll back the whole copy.
            string sourceSqlStr = @"SELECT display_name, address, first_name, last_name FROM Identity;";
            sourceCmd.CommandText = sourceSqlStr;
            using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    targetCmd.CommandText = "SELECT count(address) FROM Identity where address=@address;";
                    targetCmd.Parameters.AddWithValue("@address", dr["address"]);
                    object count = targetCmd.ExecuteScalar();
                    // A count of 0 means no target row shares this address.
                    if (count != null && Convert.ToInt32(count) <= 0)
                    {
                        string sqlStr = @"insert into Identity( display_name, address, first_name, last_name) values(@display_name, @address, @first_name, @last_name)";
                        targetCmd.CommandText = sqlStr;

                        targetCmd.Parameters.AddWithValue("@display_name", dr["display_name"]);
                        targetCmd.Parameters.AddWithValue("@address", dr["address"]);
                        targetCmd.Parameters.AddWithValue("@first_name", dr["first_name"]);
                        targetCmd.Parameters.AddWithValue("@last_name", dr["last_name"]);

                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }
        #endregion

        #region		    插入表occurrencecache中的数据
        /// <summary>
        /// 插入表occurrencecache中的数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertOccurrenceCacheRecord(int item, int newItemID, Dictionary<int, int> sourceTargetCalendarIDs, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies the cached occurrences of one source item. Each copy points at the new item,
            // and its calendar_id and store_id come from the target calendar the new item was
            // inserted into, not from the source row; both stay -1 if that lookup finds nothing.
            // occurrence_start_date is always written as NULL, and a NULL day, occurrence_date or
            // occurrence_end_date becomes 0.
            string sourceSqlStr = @"SELECT day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date FROM OccurrenceCache where event_id=@event_id;";
            sourceCmd.CommandText = sourceSqlStr;
            sourceCmd.Parameters.AddWithValue("@event_id", item);
            using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    int store_id = -1;
                    int calendar_id = -1;
                    // Looked up again for every occurrence row, although the result is the same
                    // for all rows of one item.
                    targetCmd.CommandText = "select rowid,store_id from calendar where rowid in (select calendar_id from CalendarItem where rowid=@rowid)";
                    targetCmd.Parameters.AddWithValue("@rowid", newItemID);
                    using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            calendar_id = reader.GetInt32(0);
                            store_id = reader.GetInt32(1);
                        }
                    }
                    string sqlStr = @"insert into OccurrenceCache(day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date) values(@day, @event_id, @calendar_id, @store_id, @occurrence_date, @occurrence_start_date, @occurrence_end_date)";
                    targetCmd.CommandText = sqlStr;
                    targetCmd.Parameters.AddWithValue("@day", dr.IsDBNull(0) ? 0 : dr.GetDouble(0));
                    targetCmd.Parameters.AddWithValue("@event_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@calendar_id", calendar_id);
                    targetCmd.Parameters.AddWithValue("@store_id", store_id);
                    targetCmd.Parameters.AddWithValue("@occurrence_date", dr.IsDBNull(4) ? 0 : dr.GetDouble(4));
                    targetCmd.Parameters.AddWithValue("@occurrence_start_date", DBNull.Value);
                    targetCmd.Parameters.AddWithValue("@occurrence_end_date", dr.IsDBNull(6) ? 0 : dr.GetDouble(6));

                    targetCmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region			插入表scheduledtaskcache中的数据
        /// <summary>
        /// 插入表scheduledtaskcache中的数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertScheduledTaskCacheRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies the task cache of one source item, but only when the target has no rows yet
            // for the new item id. A NULL day or date_for_sorting stays NULL; other values are
            // passed as doubles, and task_id is rewritten to the new item rowid.
            string sourceSqlStr = @"SELECT day, date_for_sorting, completed, task_id, count FROM ScheduledTaskCache where task_id=@task_id;";
            sourceCmd.CommandText = sourceSqlStr;
            sourceCmd.Parameters.AddWithValue("@task_id", item);
            // This check runs on the target before the source is read, so the source reader is
            // opened only when the copy will happen.
            targetCmd.CommandText = "SELECT Count(day) FROM ScheduledTaskCache where task_id=@task_id";
            targetCmd.Parameters.AddWithValue("@task_id", newItemID);
            object idObj = targetCmd.ExecuteScalar();
            if (idObj != null && Convert.ToInt32(idObj) == 0)
            {
                using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        string sqlStr = @"insert into ScheduledTaskCache(day, date_for_sorting, completed, task_id, count) values(@day, @date_for_sorting, @completed, @task_id, @count)";
                        targetCmd.CommandText = sqlStr;
                        targetCmd.Parameters.AddWithValue("@day", (DBNull.Value == dr.GetValue(0)) ? dr.GetValue(0) : dr.GetDouble(0));
                        targetCmd.Parameters.AddWithValue("@date_for_sorting", (DBNull.Value == dr.GetValue(1)) ? dr.GetValue(1) : dr.GetDouble(1));
                        targetCmd.Parameters.AddWithValue("@completed", dr["completed"]);
                        targetCmd.Parameters.AddWithValue("@task_id", newItemID);
                        targetCmd.Parameters.AddWithValue("@count", dr["count"]);

                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }
        #endregion

        #region		插入表categorylink中的数据
        /// <summary>
        /// 插入表categorylink中的数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="sourceTargetCategoryIDs"></param>
        private void InsertCategoryLinkRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> sourceTargetCategoryIDs)
        {
            // Links the new item to categories: one row per source link, with owner_id rewritten
            // to the new item rowid and category_id taken from the source row as it is.
            string sourceSqlStr = @"SELECT ROWID, owner_id, category_id FROM CategoryLink where owner_id=@owner_id;";
            sourceCmd.CommandText = sourceSqlStr;
            sourceCmd.Parameters.AddWithValue("@owner_id", item);
            using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    string sqlStr = @"insert into CategoryLink( owner_id, category_id) values( @owner_id, @category_id )";
                    targetCmd.CommandText = sqlStr;
                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@category_id", dr["category_id"]);

                    targetCmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region			插入表category中的数据
        /// <summary>
        /// 插入表category中的数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private Dictionary<int, int> InsertCategoryTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Merges the Category table and returns a map from source rowid to target rowid. A
            // target category with the same name and entity_type is reused; otherwise the category
            // is inserted and its new rowid read with LAST_INSERT_ROWID. Example: source category
            // 3, 'Work' with type 2, already stored as target rowid 7, maps 3 to 7.
            Dictionary<int, int> sourceTargetCategoryIDs = new Dictionary<int, int>();

            string sourceSqlStr = @"SELECT ROWID, name, entity_type, hidden FROM Category;";
            sourceCmd.CommandText = sourceSqlStr;
            using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    targetCmd.CommandText = "select rowid from category where name=@name and entity_type=@entity_type";
                    targetCmd.Parameters.AddWithValue("@name", dr["name"]);
                    targetCmd.Parameters.AddWithValue("@entity_type", dr["entity_type"]);
                    object idObj = targetCmd.ExecuteScalar();
                    // A NULL name or entity_type never matches, so such a category is always
                    // inserted as new.
                    if (idObj != null)
                    {
                        sourceTargetCategoryIDs.Add(Convert.ToInt32(dr["rowid"]), Convert.ToInt32(idObj));
                        continue;
                    }

                    string sqlStr = @"insert into Category( name, entity_type, hidden) values( @name, @entity_type, @hidden )";
                    targetCmd.CommandText = sqlStr;

                    targetCmd.Parameters.AddWithValue("@name", dr["name"]);
                    targetCmd.Parameters.AddWithValue("@entity_type", dr["entity_type"]);
                    targetCmd.Parameters.AddWithValue("@hidden", dr["hidden"]);

                    targetCmd.ExecuteNonQuery();

                    // LAST_INSERT_ROWID is read on the same connection right after the insert, so
                    // it returns this category's rowid.
                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                    object lastID = targetCmd.ExecuteScalar();
                    sourceTargetCategoryIDs.Add(Convert.ToInt32(dr["rowid"]), Convert.ToInt32(lastID));
                }
            }

            return sourceTargetCategoryIDs;
        }
        #endregion

        #region		插入表提醒中的数据
        /// <summary>
        /// 插入表alarm中的数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertAlarmRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            //calendaritem_owner_id 
            string queryByCalendarItemOwneridSql = @"SELECT ROWID, trigger_date, trigger_interval, type, calendar_owner_id,calendaritem_owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id FROM Alarm where calendaritem_owner_id=@owner_id;";
            // Copies the alarms of one source item. Three source queries and three insert forms
            // cover the schemas: the owner is either owner_id or calendaritem_owner_id plus
            // calendar_owner_id, and acknowledgedDate, default_alarm and orig_alarm_id exist only
            // in some versions. Errors are logged here and do not abort the outer transaction.
            string queryByNotCalendarItemOwneridSql = @"SELECT ROWID, trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id FROM Alarm where owner_id=@owner_id;";
            string queryBySql = @"SELECT ROWID, trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id FROM Alarm where owner_id=@owner_id;";
            string sqlAbove8Str = @"insert into Alarm ( trigger_date, trigger_interval, type, calendar_owner_id,calendaritem_owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id)
                                        values( @trigger_date, @trigger_interval, @type, @calendar_owner_id, @calendaritem_owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep,@UUID, @proximity, @disabled, @location_id, @acknowledgedDate, @default_alarm, @orig_alarm_id )";
            string sqlAbove5Str = @"insert into Alarm ( trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id)
                                        values( @trigger_date, @trigger_interval, @type, @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep,
                                        @UUID, @proximity, @disabled, @location_id, @acknowledgedDate, @default_alarm, @orig_alarm_id )";
            string sqlBelow5Str = @"insert into Alarm ( trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id)
                                        values( @trigger_date, @trigger_interval, @type, @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep,
                                        @UUID, @proximity, @disabled, @location_id)";

            // Both schemas are probed first. CheckCalendarItemOwnerIdExist overwrites each
            // command's text, so the probes must run before the source query is set below.
            bool bSourceIsCarenItemareExist = CheckCalendarItemOwnerIdExist(sourceCmd);
            bool bTargetIsCaresItemareExist = CheckCalendarItemOwnerIdExist(targetCmd);

            // A source major of 5 reads the short column set. Otherwise, whether the source Alarm
            // schema has calendaritem_owner_id picks between the two longer queries.
            if (this._sourceVersion.Major == 5)
            {
                sourceCmd.CommandText = queryBySql;
                sourceCmd.Parameters.AddWithValue("@owner_id", item);
            }
            else if (bSourceIsCarenItemareExist)
            {
                sourceCmd.CommandText = queryByCalendarItemOwneridSql;
                sourceCmd.Parameters.AddWithValue("@calendaritem_owner_id", item);
            }
            else
            {
                sourceCmd.CommandText = queryByNotCalendarItemOwneridSql;
                sourceCmd.Parameters.AddWithValue("@owner_id", item);
            }
            // The target calendar of the new item, needed for calendar_owner_id in the newer
            // schema; it stays -1 if not found.
            int calendarId=-1 ;
                    targetCmd.CommandText = "select rowid,store_id from calendar where rowid in (select calendar_id from CalendarItem where rowid=@rowid)";
                    targetCmd.Parameters.AddWithValue("@rowid", newItemID);
                    using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            calendarId = reader.GetInt32(0);
                        }
                    }

            try
            {
                using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // The insert form is chosen by target. Major 5 uses the short form; major
                        // 9 or above with calendaritem_owner_id uses both owner columns; anything
                        // else uses owner_id with the extended columns. Example: a target of 10
                        // that has the column writes calendar_owner_id as calendarId and
                        // calendaritem_owner_id as newItemID.
                        if (version.Major == 5)
                        {
                            targetCmd.CommandText = sqlBelow5Str;
                        }
                        else if (version.Major >= 9 && bTargetIsCaresItemareExist)
                        {
                            targetCmd.CommandText = sqlAbove8Str;
                        }
                        else
                        {
                            targetCmd.CommandText = sqlAbove5Str;
                        }
                        // A NULL trigger_date is written as 0; other columns are passed through
                        // unchanged.
                        targetCmd.Parameters.AddWithValue("@trigger_date", dr.IsDBNull(1) ? 0 : dr.GetDouble(1));
                        targetCmd.Parameters.AddWithValue("@trigger_interval", dr["trigger_interval"]);
                        targetCmd.Parameters.AddWithValue("@type", dr["type"]);
                        if (version.Major >= 9 && bTargetIsCaresItemareExist)
                        {
                            targetCmd.Parameters.AddWithValue("@calendar_owner_id", calendarId);
                            targetCmd.Parameters.AddWithValue("@calendaritem_owner_id", newItemID);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                        }
                        targetCmd.Parameters.AddWithValue("@external_id", dr["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", dr["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_id_tag", dr["external_id_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", dr["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@UUID", dr["UUID"]);
                        targetCmd.Parameters.AddWithValue("@proximity", dr["proximity"]);
                        targetCmd.Parameters.AddWithValue("@disabled", dr["disabled"]);
                        targetCmd.Parameters.AddWithValue("@location_id", dr["location_id"]);

                        // The extra alarm columns are copied when both majors are 6 or above, set
                        // to NULL, 0 and 0 when only the target is 6 or above, and not bound when
                        // the target is below 6.
                        if (version.Major >= 6 && this._sourceVersion.Major >= 6)
                        {
                            int acknowledgedIndex = dr.GetOrdinal("acknowledgedDate");
                            targetCmd.Parameters.AddWithValue("@acknowledgedDate", dr.IsDBNull(acknowledgedIndex) ? 0 : dr.GetDouble(acknowledgedIndex));
                            targetCmd.Parameters.AddWithValue("@default_alarm", dr["default_alarm"]);
                            targetCmd.Parameters.AddWithValue("@orig_alarm_id", dr["orig_alarm_id"]);
                        }
                        else if (version.Major >= 6 && this._sourceVersion.Major < 6)
                        {
                            targetCmd.Parameters.AddWithValue("@acknowledgedDate", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@default_alarm", 0);
                            targetCmd.Parameters.AddWithValue("@orig_alarm_id", 0);
                        }

                        // A failed alarm insert is logged, and the next alarm row is still tried.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            SysLog.LogMessager.WriteInfo(e.StackTrace + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SysLog.LogMessager.WriteInfo("InsertAlarmRecord method faile.Message:" + e.ToString());
            }
        }

        #region 方法：检查条目存在于待分析数据中
        /// <summary>
        /// Reports whether the Alarm table's CREATE statement in sqlite_master mentions
        /// calendaritem_owner_id; SQLite LIKE ignores ASCII case. It replaces the command's
        /// CommandText, so callers set their own text afterwards.
        /// </summary>
        private bool CheckCalendarItemOwnerIdExist(SQLiteCommand sourceCmd)
        {
            string sqlCmd;
            sqlCmd = "select name from sqlite_master where name = 'Alarm' and sql like '%calendaritem_owner_id%'";
            sourceCmd.CommandText = sqlCmd;
            if (sourceCmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }
        #endregion
        #endregion

        #region		插入表location中的数据
        /// <summary>
        /// 插入表location中的数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertLocationRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies the location rows owned by one source item and points the new CalendarItem at
            // them. routing is present only at major 8 and above, and address only above 7.0.0.
            // The three version checks are separate ifs, so when more than one matches, the last
            // one sets the text. System.Version counts a missing build as lower, so '7.0' is below
            // '7.0.0' and takes the oldest query, while '7.0.1' takes the middle one.
            string sqlAbove8Str = @"SELECT ROWID, title, address, latitude, longitude, address_book_id, radius,routing, item_owner_id, alarm_owner_id FROM Location where item_owner_id=@item_owner_id;";
            string sqlAbove7Str = @"SELECT ROWID, title, address, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id FROM Location where item_owner_id=@item_owner_id;";
            string sqlBelow7Str = @"SELECT ROWID, title, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id FROM Location where item_owner_id=@item_owner_id;";
            if (_sourceVersion.Major >= 8)
            {
                sourceCmd.CommandText = sqlAbove8Str;
            }
            if ((_sourceVersion > new Version("7.0.0")) && (_sourceVersion < new Version("8.0.0")))
            {
                sourceCmd.CommandText = sqlAbove7Str;
            }
            if (_sourceVersion <= new Version("7.0.0"))
            {
                sourceCmd.CommandText = sqlBelow7Str;
            }

            string sqlAbove8 = @"insert into Location( title, address, latitude, longitude, address_book_id, radius,routing, item_owner_id, alarm_owner_id) values( @title, @address, @latitude, @longitude, @address_book_id, @radius,@routing, @item_owner_id, @alarm_owner_id)";
            string sqlAbove7 = @"insert into Location( title, address, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id) values( @title, @address, @latitude, @longitude, @address_book_id, @radius, @item_owner_id, @alarm_owner_id)";
            string sqlBelow7 = @"insert into Location( title,  latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id) values( @title, @latitude, @longitude, @address_book_id, @radius, @item_owner_id, @alarm_owner_id)";

            // The owner parameter is bound once, for whichever query was chosen above.
            sourceCmd.Parameters.AddWithValue("@item_owner_id", item);
            try
            {
                using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // The target insert form follows the same three separate checks as the
                        // source query, applied to version.
                        if (version.Major >= 8)
                        {
                            targetCmd.CommandText = sqlAbove8;
                        }
                        if ((version > new Version("7.0.0")) && (version < new Version("8.0.0")))
                        {
                            targetCmd.CommandText = sqlAbove7;
                        }
                        if (version <= new Version("7.0.0"))
                        {
                            targetCmd.CommandText = sqlBelow7;
                        }

                        targetCmd.Parameters.AddWithValue("@title", dr["title"]);
                        // address is copied when both versions are above 7.0.0, set to NULL when
                        // only the target is, and left unbound when the target is at or below
                        // 7.0.0, because that insert has no address column.
                        if (version > new Version("7.0.0") && this._sourceVersion > new Version("7.0.0"))
                        {
                            targetCmd.Parameters.AddWithValue("@address", dr["address"]);
                        }
                        else if (version > new Version("7.0.0") && this._sourceVersion <= new Version("7.0.0"))
                        {
                            targetCmd.Parameters.AddWithValue("@address", DBNull.Value);
                        }
                        targetCmd.Parameters.AddWithValue("@latitude", dr["latitude"]);
                        targetCmd.Parameters.AddWithValue("@longitude", dr["longitude"]);
                        targetCmd.Parameters.AddWithValue("@address_book_id", dr["address_book_id"]);
                        targetCmd.Parameters.AddWithValue("@radius", dr["radius"]);
                        // routing is written as NULL for every target of major 8 or above,
                        // whatever the source holds.
                        if (version.Major >= 8 && _sourceVersion.Major >= 8)
                        {
                            targetCmd.Parameters.AddWithValue("@routing", DBNull.Value);
                        }
                        else if (version.Major >= 8 && _sourceVersion.Major < 8)
                        {
                            targetCmd.Parameters.AddWithValue("@routing", DBNull.Value);
                        }
                        targetCmd.Parameters.AddWithValue("@item_owner_id", newItemID);
                        targetCmd.Parameters.AddWithValue("@alarm_owner_id", dr["alarm_owner_id"]);

                        // After each successful insert, the item's location_id is updated to the
                        // new Location rowid. When an item owns several locations, the last one
                        // inserted is the one kept.
                        if (targetCmd.ExecuteNonQuery() > 0)
                        {
                            targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                            int locationID = Convert.ToInt32(targetCmd.ExecuteScalar());

                            string sqlUpdateStr = @"update CalendarItem set location_id=@location_id where ROWID=@ROWID";
                            targetCmd.CommandText = sqlUpdateStr;
                            targetCmd.Parameters.AddWithValue("@location_id", locationID);
                            targetCmd.Parameters.AddWithValue("@ROWID", newItemID);
                            targetCmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so a failed location copy leaves the item in the
                // transaction without its location.
                SysLog.LogMessager.WriteInfo("InsertLocationRecord method failed.Message:" + e.ToString());
            }
        }
        #endregion

        #region		插入循环数据表中的数据
        /// <summary>
        /// 插入表Recurrence中的数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItemID"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void InsertRecurrenceRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies the recurrence rules of one source item to the new item, column for column
            // except owner_id. cached_end_date and end_date stay NULL when NULL and are otherwise
            // passed as doubles. There is no version check, so both schemas must have every listed
            // column, and an exception here reaches InsertRecoverData and rolls back the whole
            // copy.
            string sqlStr = @"SELECT ROWID, frequency, interval, week_start, count, cached_end_date, cached_end_date_tz, end_date, specifier, by_month_months, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID FROM Recurrence where owner_id=@owner_id;";
            sourceCmd.CommandText = sqlStr;
            sourceCmd.Parameters.AddWithValue("@owner_id", item);
            using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    string sqlInfo = @"insert into Recurrence ( frequency, interval, week_start, count, cached_end_date, cached_end_date_tz, end_date, specifier, by_month_months, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID)
                                        values( @frequency, @interval, @week_start, @count, @cached_end_date, @cached_end_date_tz, @end_date, @specifier, @by_month_months, 
                                        @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep, @UUID)";
                    targetCmd.CommandText = sqlInfo;

                    targetCmd.Parameters.AddWithValue("@frequency", dr["frequency"]);
                    targetCmd.Parameters.AddWithValue("@interval", dr["interval"]);
                    targetCmd.Parameters.AddWithValue("@week_start", dr["week_start"]);
                    targetCmd.Parameters.AddWithValue("@count", dr["count"]);
                    targetCmd.Parameters.AddWithValue("@cached_end_date", (DBNull.Value == dr.GetValue(5)) ? dr.GetValue(5) : dr.GetDouble(5));
                    targetCmd.Parameters.AddWithValue("@cached_end_date_tz", dr["cached_end_date_tz"]);
                    targetCmd.Parameters.AddWithValue("@end_date", (DBNull.Value == dr.GetValue(7)) ? dr.GetValue(7) : dr.GetDouble(7));
                    targetCmd.Parameters.AddWithValue("@specifier", dr["specifier"]);
                    targetCmd.Parameters.AddWithValue("@by_month_months", dr["by_month_months"]);

                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@external_id", dr["external_id"]);
                    targetCmd.Parameters.AddWithValue("@external_mod_tag", dr["external_mod_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_id_tag", dr["external_id_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_rep", dr["external_rep"]);
                    targetCmd.Parameters.AddWithValue("@UUID", dr["UUID"]);

                    targetCmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region		插入日历条目数据
        /// <summary>
        /// 插入表calendaritem中的数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sourceTargetCalendarIDs"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private int InsertCalendarItemRecord(int item, Dictionary<int, int> sourceTargetCalendarIDs, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies one CalendarItem and returns the new rowid, or -1 when the source row is
            // absent or the insert fails. Target columns the source lacks get fixed defaults, and
            // read_status and invitation_status are mapped onto each other across major 6.
            // Example: source 7 and target 9 use sqlAbove6 and sqlaPost7, copy
            // participation_status_modified_date, and set calendar_scale and travel_time to NULL
            // and travel_advisory_behavior and start_location_id to 0.
            int newItemID = -1;

            string sqlAbove11 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day,
            calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, 
            availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, 
            external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, 
            external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, 
            due_date, due_tz, due_all_day, completion_date, creation_date, display_order, created_by_id, modified_by_id, 
            shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, 
            default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, 
            start_location_id,suggested_event_info_id,can_forward,location_prediction_state,fired_ttl,disallow_propose_new_time,junk_status FROM CalendarItem where rowid=@rowid";
            string sqlAbove7 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id FROM CalendarItem where rowid=@rowid";
            string sqlAbove6 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date FROM CalendarItem where rowid=@rowid";
            string sqlAbove5 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master FROM CalendarItem where rowid=@rowid;";
            string sqlBelow5 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, read_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date FROM CalendarItem where rowid=@rowid;";

            string sqlaPost8 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id,suggested_event_info_id,can_forward,location_prediction_state,fired_ttl,disallow_propose_new_time,junk_status)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date,@display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date, @calendar_scale, @travel_time, @travel_advisory_behavior, @start_location_id,
                                        @suggested_event_info_id,@can_forward,@location_prediction_state,@fired_ttl,@disallow_propose_new_time,@junk_status)";
            string sqlaPost7 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date,@display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date, @calendar_scale, @travel_time, @travel_advisory_behavior, @start_location_id)";
            string sqlaPost6 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date)";
            string sqlaPost5 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master)";
            string sqlBelow7 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, read_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @read_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date)";

            // The source select is chosen by major in bands 11+, 8–10, 7, 6 and 5, each reading
            // the columns that schema has.
            if (_sourceVersion.Major >= 11)
            {
                sourceCmd.CommandText = sqlAbove11;
            }
            else if (_sourceVersion.Major >= 8)
            {
                sourceCmd.CommandText = sqlAbove7;
            }
            else if (_sourceVersion.Major == 7)
            {
                sourceCmd.CommandText = sqlAbove6;
            }
            else if (_sourceVersion.Major == 6)
            {
                sourceCmd.CommandText = sqlAbove5;
            }
            else if (_sourceVersion.Major == 5)
            {
                sourceCmd.CommandText = sqlBelow5;
            }

            sourceCmd.Parameters.AddWithValue("@rowid", item);
            using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
            {
                if (dr.Read())
                {
                    // The target insert is chosen by major: 11+ uses sqlaPost8, 8–10 sqlaPost7, 7
                    // sqlaPost6, 6 sqlaPost5 and 5 sqlBelow7.
                    if (version.Major >= 11)
                    {
                        targetCmd.CommandText = sqlaPost8;
                    }
                    else if (version.Major >= 8)
                    {
                        targetCmd.CommandText = sqlaPost7;
                    }
                    else if (version.Major == 7)
                    {
                        targetCmd.CommandText = sqlaPost6;
                    }
                    else if (version.Major == 6)
                    {
                        targetCmd.CommandText = sqlaPost5;
                    }
                    else if (version.Major == 5)
                    {
                        targetCmd.CommandText = sqlBelow7;
                    }

                    targetCmd.Parameters.AddWithValue("@summary", dr["summary"]);
                    targetCmd.Parameters.AddWithValue("@location_id", dr["location_id"]);
                    targetCmd.Parameters.AddWithValue("@description", dr["description"]);
                    targetCmd.Parameters.AddWithValue("@start_date", dr["start_date"]);
                    targetCmd.Parameters.AddWithValue("@start_tz", dr["start_tz"]);
                    targetCmd.Parameters.AddWithValue("@end_date", dr["end_date"]);
                    targetCmd.Parameters.AddWithValue("@all_day", dr["all_day"]);
                    // calendar_id is rewritten through the calendar map. A NULL source value is
                    // read as -1, and any key not in the map falls back to defaultCalendarId.
                    int source_calendarid = dr["calendar_id"] != DBNull.Value ? Convert.ToInt32(dr["calendar_id"]) : -1;
                    if (sourceTargetCalendarIDs.Keys.Contains(source_calendarid))
                    {
                        targetCmd.Parameters.AddWithValue("@calendar_id", sourceTargetCalendarIDs[source_calendarid]);
                    }
                    else
                    { targetCmd.Parameters.AddWithValue("@calendar_id", defaultCalendarId); }
                    targetCmd.Parameters.AddWithValue("@orig_item_id", dr["orig_item_id"]);
                    targetCmd.Parameters.AddWithValue("@orig_date", dr["orig_date"]);
                    targetCmd.Parameters.AddWithValue("@organizer_id", dr["organizer_id"]);
                    targetCmd.Parameters.AddWithValue("@self_attendee_id", dr["self_attendee_id"]);
                    targetCmd.Parameters.AddWithValue("@status", dr["status"]);
                    // Major 6 is where the status column changes name, so the value is carried
                    // across whichever pair of names the two schemas use.
                    if (version.Major >= 6 && this._sourceVersion.Major >= 6)
                    {
                        targetCmd.Parameters.AddWithValue("@invitation_status", dr["invitation_status"]);
                    }
                    else if (version.Major >= 6 && this._sourceVersion.Major < 6)
                    {
                        targetCmd.Parameters.AddWithValue("@invitation_status", dr["read_status"]);
                    }
                    else if (version.Major < 6 && this._sourceVersion.Major >= 6)
                    {
                        targetCmd.Parameters.AddWithValue("@read_status", dr["invitation_status"]);
                    }
                    else if (version.Major < 6 && this._sourceVersion.Major < 6)
                    {
                        targetCmd.Parameters.AddWithValue("@read_status", dr["read_status"]);
                    }
                    targetCmd.Parameters.AddWithValue("@availability", dr["availability"]);
                    targetCmd.Parameters.AddWithValue("@privacy_level", dr["privacy_level"]);
                    targetCmd.Parameters.AddWithValue("@url", dr["url"]);
                    targetCmd.Parameters.AddWithValue("@last_modified", dr["last_modified"]);
                    targetCmd.Parameters.AddWithValue("@sequence_num", dr["sequence_num"]);
                    targetCmd.Parameters.AddWithValue("@birthday_id", dr["birthday_id"]);
                    targetCmd.Parameters.AddWithValue("@modified_properties", dr["modified_properties"]);
                    targetCmd.Parameters.AddWithValue("@external_tracking_status", dr["external_tracking_status"]);
                    targetCmd.Parameters.AddWithValue("@external_id", dr["external_id"]);
                    targetCmd.Parameters.AddWithValue("@external_mod_tag", dr["external_mod_tag"]);
                    targetCmd.Parameters.AddWithValue("@unique_identifier", dr["unique_identifier"]);
                    targetCmd.Parameters.AddWithValue("@external_schedule_id", dr["external_schedule_id"]);
                    targetCmd.Parameters.AddWithValue("@external_rep", dr["external_rep"]);
                    targetCmd.Parameters.AddWithValue("@response_comment", dr["response_comment"]);
                    targetCmd.Parameters.AddWithValue("@hidden", dr["hidden"]);
                    targetCmd.Parameters.AddWithValue("@has_recurrences", dr["has_recurrences"]);
                    targetCmd.Parameters.AddWithValue("@has_attendees", dr["has_attendees"]);
                    targetCmd.Parameters.AddWithValue("@UUID", dr["UUID"]);
                    targetCmd.Parameters.AddWithValue("@entity_type", dr["entity_type"]);
                    targetCmd.Parameters.AddWithValue("@priority", dr["priority"]);
                    targetCmd.Parameters.AddWithValue("@due_date", dr["due_date"]);
                    targetCmd.Parameters.AddWithValue("@due_tz", dr["due_tz"]);
                    targetCmd.Parameters.AddWithValue("@due_all_day", dr["due_all_day"]);
                    targetCmd.Parameters.AddWithValue("@completion_date", dr["completion_date"]);
                    targetCmd.Parameters.AddWithValue("@creation_date", dr["creation_date"]);
                    // The shared-item columns come from the source when both majors are 6 or
                    // above. default_alarm_removed is not copied but set to 1 for targets of 11 or
                    // above and 0 otherwise.
                    if (version.Major >= 6 && this._sourceVersion.Major >= 6)
                    {
                        targetCmd.Parameters.AddWithValue("@display_order", dr["display_order"]);
                        targetCmd.Parameters.AddWithValue("@created_by_id", dr["created_by_id"]);
                        targetCmd.Parameters.AddWithValue("@modified_by_id", dr["modified_by_id"]);
                        targetCmd.Parameters.AddWithValue("@shared_item_created_date", dr["shared_item_created_date"]);
                        targetCmd.Parameters.AddWithValue("@shared_item_created_tz", dr["shared_item_created_tz"]);
                        targetCmd.Parameters.AddWithValue("@shared_item_modified_date", dr["shared_item_modified_date"]);
                        targetCmd.Parameters.AddWithValue("@shared_item_modified_tz", dr["shared_item_modified_tz"]);
                        targetCmd.Parameters.AddWithValue("@invitation_changed_properties", dr["invitation_changed_properties"]);
                        if (version.Major >= 11)
                        {
                            targetCmd.Parameters.AddWithValue("@default_alarm_removed", 1);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@default_alarm_removed", 0);
                        }

                        targetCmd.Parameters.AddWithValue("@phantom_master", dr["phantom_master"]);
                    }
                    else if (version.Major >= 6 && this._sourceVersion.Major < 6)
                    {
                        // For a source below 6, display_order is taken from ordinal 39, which is
                        // creation_date in the sqlBelow5 select, truncated to int: 600000000.75
                        // becomes 600000000. A NULL creation_date gives 0.
                        int displayOrder = (dr["creation_date"] != DBNull.Value) ? (int)dr.GetDouble(39) : 0;
                        targetCmd.Parameters.AddWithValue("@display_order", displayOrder);
                        targetCmd.Parameters.AddWithValue("@created_by_id", -1);
                        targetCmd.Parameters.AddWithValue("@modified_by_id", -1);
                        targetCmd.Parameters.AddWithValue("@shared_item_created_date", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@shared_item_created_tz", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@shared_item_modified_date", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@shared_item_modified_tz", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@invitation_changed_properties", 0);
                        if (version.Major >= 11)
                        {
                            targetCmd.Parameters.AddWithValue("@default_alarm_removed", 1);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@default_alarm_removed", 0);
                        }
                        targetCmd.Parameters.AddWithValue("@phantom_master", 0);
                    }

                    // The major-7 and major-8 columns are copied when both sides have them and
                    // otherwise set to NULL or 0 for the target. They are not bound at all when
                    // the target is below the major that introduced them.
                    if (version.Major >= 7 && this._sourceVersion.Major >= 7)
                    {
                        targetCmd.Parameters.AddWithValue("@participation_status_modified_date", dr["participation_status_modified_date"]);
                        if (version.Major >= 8 && this._sourceVersion.Major >= 8)
                        {
                            targetCmd.Parameters.AddWithValue("@calendar_scale", dr["calendar_scale"]);
                            targetCmd.Parameters.AddWithValue("@travel_time", dr["travel_time"]);
                            targetCmd.Parameters.AddWithValue("@travel_advisory_behavior", dr["travel_advisory_behavior"]);
                            targetCmd.Parameters.AddWithValue("@start_location_id", dr["start_location_id"]);
                        }
                        else if (version.Major >= 8 && this._sourceVersion.Major < 8)
                        {
                            targetCmd.Parameters.AddWithValue("@calendar_scale", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@travel_time", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@travel_advisory_behavior", 0);
                            targetCmd.Parameters.AddWithValue("@start_location_id", 0);
                        }
                    }
                    else if (version.Major >= 7 && this._sourceVersion.Major < 7)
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

                    // Columns new at target major 11 always get fixed defaults, since no source
                    // query reads them.
                    if (version.Major >= 11)
                    {
                        targetCmd.Parameters.AddWithValue("@suggested_event_info_id", 0);
                        targetCmd.Parameters.AddWithValue("@can_forward", 1);
                        targetCmd.Parameters.AddWithValue("@location_prediction_state", 0);
                        targetCmd.Parameters.AddWithValue("@fired_ttl", 0);
                        targetCmd.Parameters.AddWithValue("@disallow_propose_new_time", 0);
                        targetCmd.Parameters.AddWithValue("@junk_status", 0);
                    }

                    // A failed insert is logged and -1 is returned, so the caller skips this
                    // item's child rows without rolling back the others.
                    try
                    {
                        if (targetCmd.ExecuteNonQuery() > 0)
                        {
                            targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                            newItemID = Convert.ToInt32(targetCmd.ExecuteScalar());
                            // SuccessCount counts only items whose insert added a row.
                            SuccessCount += 1;
                        }
                    }
                    catch (Exception e)
                    {
                        SysLog.LogMessager.WriteInfo("InsertCalendarItemRecord method failed. Message:" + e.ToString());
                    }
                }
            }
            return newItemID;
        }
        #endregion

        #region		插入表日历中的数据
        /// <summary>
        /// 插入表calendar中的数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="sourceTagetStoreIDs"></param>
        /// <returns></returns>
        private Dictionary<int, int> InsertCalendarTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> sourceTagetStoreIDs)
        {
            // Merges the Calendar table and returns a map from source rowid to target rowid. A
            // target calendar with the same title and flags is reused. Otherwise the calendar is
            // inserted under the mapped store, or store 1 when its store is not in the map, and
            // its new rowid is recorded. Exceptions are not caught and roll back the whole copy.
            Dictionary<int, int> sourceTargetCalendarIDs = new Dictionary<int, int>();

            string sourceSqlAbove7Str = @"SELECT ROWID, store_id, title, flags, color, symbolic_color_name, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email, notes, bulk_requests, subcal_account_id, push_key FROM Calendar;";
            string sourceSqlAbove6Str = @"SELECT ROWID, store_id, title, flags, color,  color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email FROM Calendar;";
            string sourceSqlAbove5Str = @"SELECT ROWID, store_id, title, flags, color,  color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status FROM Calendar;";
            string sqlAbove7Str = @"insert into Calendar ( store_id, title, flags, color, symbolic_color_name, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email, notes, bulk_requests, subcal_account_id, push_key)
                                        values( @store_id, @title, @flags, @color, @symbolic_color_name, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @sharing_status, 
                                        @sharing_invitation_response, @published_URL, @is_published, @invitation_status, @sync_token, @self_identity_id, @self_identity_email, @owner_identity_id, 
                                        @owner_identity_email, @notes, @bulk_requests, @subcal_account_id, @push_key)";
            string sqlAbove6Str = @"insert into Calendar ( store_id, title, flags, color, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email)
                                        values( @store_id, @title, @flags, @color, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status, 
                                        @sharing_invitation_response, @published_URL, @is_published, @invitation_status, @sync_token, @self_identity_id, @self_identity_email, @owner_identity_id, 
                                        @owner_identity_email)";
            string sqlAbove5Str = @"insert into Calendar ( store_id, title, flags, color, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status)
                                        values( @store_id, @title, @flags, @color, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status)";
            // The source select is chosen by major: 7 and above, 6, or 5.
            if (this._sourceVersion.Major >= 7)
            {
                sourceCmd.CommandText = sourceSqlAbove7Str;
            }
            if (this._sourceVersion.Major == 6)
            {
                sourceCmd.CommandText = sourceSqlAbove6Str;
            }
            if (this._sourceVersion.Major == 5)
            {
                sourceCmd.CommandText = sourceSqlAbove5Str;
            }

            using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    // Both title and flags must be equal for a match; a NULL in either never
                    // matches, so that calendar is inserted.
                    targetCmd.CommandText = "select rowid from calendar where title=@title and flags=@flags ";
                    targetCmd.Parameters.AddWithValue("@title", dr["title"]);
                    targetCmd.Parameters.AddWithValue("@flags", dr["flags"]);
                    object idObj = targetCmd.ExecuteScalar();
                    if (idObj != null)
                    {
                        sourceTargetCalendarIDs.Add(Convert.ToInt32(dr["rowid"]), Convert.ToInt32(idObj));
                        continue;
                    }

                    // The insert form is chosen by target major in the same bands as the source
                    // select.
                    if (version.Major >= 7)
                    {
                        targetCmd.CommandText = sqlAbove7Str;
                    }
                    if (version.Major == 6)
                    {
                        targetCmd.CommandText = sqlAbove6Str;
                    }
                    if (version.Major == 5)
                    {
                        targetCmd.CommandText = sqlAbove5Str;
                    }

                    int source_storeid = Convert.ToInt32(dr["store_id"]);
                    targetCmd.Parameters.AddWithValue("@store_id", sourceTagetStoreIDs.ContainsKey(source_storeid) ? sourceTagetStoreIDs[source_storeid] : 1);
                    string title = dr["title"].ToString();
                    targetCmd.Parameters.AddWithValue("@title", dr["title"]);
                    targetCmd.Parameters.AddWithValue("@flags", dr["flags"]);
                    targetCmd.Parameters.AddWithValue("@color", dr["color"]);
                    // symbolic_color_name is copied from a source of 7 or above and set to NULL
                    // for an older source; it is not bound for a target below 7.
                    if (version.Major >= 7 && this._sourceVersion.Major >= 7)
                    {
                        targetCmd.Parameters.AddWithValue("@symbolic_color_name", dr["symbolic_color_name"]);
                    }
                    else if (version.Major >= 7 && this._sourceVersion.Major < 7)
                    {
                        targetCmd.Parameters.AddWithValue("@symbolic_color_name", DBNull.Value);
                    }
                    targetCmd.Parameters.AddWithValue("@color_is_display", dr["color_is_display"]);
                    targetCmd.Parameters.AddWithValue("@type", dr["type"]);
                    targetCmd.Parameters.AddWithValue("@supported_entity_types", dr["supported_entity_types"]);
                    targetCmd.Parameters.AddWithValue("@external_id", dr["external_id"]);
                    targetCmd.Parameters.AddWithValue("@external_mod_tag", dr["external_mod_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_id_tag", dr["external_id_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_rep", dr["external_rep"]);
                    targetCmd.Parameters.AddWithValue("@display_order", dr["display_order"]);
                    targetCmd.Parameters.AddWithValue("@UUID", dr["UUID"]);
                    targetCmd.Parameters.AddWithValue("@shared_owner_name", dr["shared_owner_name"]);
                    // shared_owner_email is bound only when both majors are below 7, the one case
                    // where the source select and the target insert both have it.
                    if (version.Major < 7 && this._sourceVersion.Major < 7)
                    {
                        targetCmd.Parameters.AddWithValue("@shared_owner_email", dr["shared_owner_email"]);
                    }
                    targetCmd.Parameters.AddWithValue("@sharing_status", dr["sharing_status"]);
                    // The sharing and identity columns are copied when both majors are 6 or above,
                    // and given 0, -1 or NULL when only the target is.
                    if (version.Major >= 6 && this._sourceVersion.Major >= 6)
                    {
                        targetCmd.Parameters.AddWithValue("@sharing_invitation_response", dr["sharing_invitation_response"]);
                        targetCmd.Parameters.AddWithValue("@published_URL", dr["published_URL"]);
                        targetCmd.Parameters.AddWithValue("@is_published", dr["is_published"]);
                        targetCmd.Parameters.AddWithValue("@invitation_status", dr["invitation_status"]);
                        targetCmd.Parameters.AddWithValue("@sync_token", dr["sync_token"]);
                        targetCmd.Parameters.AddWithValue("@self_identity_id", dr["self_identity_id"]);
                        targetCmd.Parameters.AddWithValue("@self_identity_email", dr["self_identity_email"]);
                        targetCmd.Parameters.AddWithValue("@owner_identity_id", dr["owner_identity_id"]);
                        targetCmd.Parameters.AddWithValue("@owner_identity_email", dr["owner_identity_email"]);
                    }
                    else if (version.Major >= 6 && this._sourceVersion.Major < 6)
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

                    // notes, bulk_requests, subcal_account_id and push_key are copied between 7+
                    // schemas and set to NULL when only the target is 7 or above.
                    if (version.Major >= 7 && this._sourceVersion.Major >= 7)
                    {
                        targetCmd.Parameters.AddWithValue("@notes", dr["notes"]);
                        targetCmd.Parameters.AddWithValue("@bulk_requests", dr["bulk_requests"]);
                        targetCmd.Parameters.AddWithValue("@subcal_account_id", dr["subcal_account_id"]);
                        targetCmd.Parameters.AddWithValue("@push_key", dr["push_key"]);
                    }
                    else if (version.Major >= 7 && this._sourceVersion.Major < 7)
                    {
                        targetCmd.Parameters.AddWithValue("@notes", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@bulk_requests", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@subcal_account_id", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@push_key", DBNull.Value);
                    }

                    targetCmd.ExecuteNonQuery();

                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                    object lastID = targetCmd.ExecuteScalar();
                    if (lastID != null)
                    {
                        // If QureyCalendarIDVal found no default calendar, the first inserted
                        // calendar with that title becomes the default for unmapped and recovered
                        // items.
                        if (defaultCalendarId == 0 && title == "DEFAULT_CALENDAR_NAME")
                        {
                            defaultCalendarId = Convert.ToInt32(lastID);
                        }
                        sourceTargetCalendarIDs.Add(Convert.ToInt32(dr["rowid"]), Convert.ToInt32(lastID));
                    }
                }
            }

            return sourceTargetCalendarIDs;
        }
        #endregion

        #region		插入表store中的数据
        /// <summary>
        /// 插入表store中的数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private Dictionary<int, int> InsertStoreTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Merges the Store table by name and returns a map from source rowid to target rowid.
            // Existing stores with the same name are reused; others are inserted with the column
            // set of the target major (8 and above, 7, or below 7). Columns the source schema
            // lacks are written as NULL.
            string sourceSqlAbove8Str = @"SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag,preferred_event_private_value,strictest_event_private_value FROM Store;";
            string sourceSqlAbove7Str = @"SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag FROM Store;";
            string sourceSqlBelow7Str = @"SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags FROM Store;";
            string sqlPost8 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag,preferred_event_private_value,strictest_event_private_value) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags, @creator_bundle_id, @creator_code_signing_identity, @only_creator_can_modify, @external_mod_tag ,@preferred_event_private_value,@strictest_event_private_value)";
            string sqlPost7 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags, @creator_bundle_id, @creator_code_signing_identity, @only_creator_can_modify, @external_mod_tag )";
            string sqlPost6 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags)";

            Dictionary<int, int> sourceTagetStoreIDs = new Dictionary<int, int>();

            if (this._sourceVersion.Major >= 8)
            {
                sourceCmd.CommandText = sourceSqlAbove8Str;
            }
            if (this._sourceVersion.Major == 7)
            {
                sourceCmd.CommandText = sourceSqlAbove7Str;
            }
            if (this._sourceVersion.Major < 7)
            {
                sourceCmd.CommandText = sourceSqlBelow7Str;
            }

            using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    // Stores match on name alone; a NULL name never matches and is inserted as
                    // new.
                    targetCmd.CommandText = "select rowid from store where name=@name";
                    targetCmd.Parameters.AddWithValue("@name", dr["name"]);
                    object idObj = targetCmd.ExecuteScalar();
                    if (idObj != null)
                    {
                        sourceTagetStoreIDs.Add(Convert.ToInt32(dr["rowid"]), Convert.ToInt32(idObj));
                        continue;
                    }

                    if (version.Major >= 8)
                    {
                        targetCmd.CommandText = sqlPost8;
                    }
                    if (version.Major == 7)
                    {
                        targetCmd.CommandText = sqlPost7;
                    }
                    if (version.Major < 7)
                    {
                        targetCmd.CommandText = sqlPost6;
                    }

                    targetCmd.Parameters.AddWithValue("@name", dr["name"]);
                    targetCmd.Parameters.AddWithValue("@default_alarm_offset", dr["default_alarm_offset"]);
                    targetCmd.Parameters.AddWithValue("@type", dr["type"]);
                    targetCmd.Parameters.AddWithValue("@constraint_path", dr["constraint_path"]);
                    targetCmd.Parameters.AddWithValue("@disabled", dr["disabled"]);
                    targetCmd.Parameters.AddWithValue("@external_id", dr["external_id"]);
                    targetCmd.Parameters.AddWithValue("@persistent_id", dr["persistent_id"]);
                    targetCmd.Parameters.AddWithValue("@flags", dr["flags"]);
                    // The creator columns are copied when both majors are 7 or above, with the two
                    // private-value columns copied only between 8+ schemas; if only the target is
                    // newer, they are set to NULL.
                    if (version.Major >= 7 && this._sourceVersion.Major >= 7)
                    {
                        targetCmd.Parameters.AddWithValue("@creator_bundle_id", dr["creator_bundle_id"]);
                        targetCmd.Parameters.AddWithValue("@creator_code_signing_identity", dr["creator_code_signing_identity"]);
                        targetCmd.Parameters.AddWithValue("@only_creator_can_modify", dr["only_creator_can_modify"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", dr["external_mod_tag"]);
                        if (version.Major >= 8 && this._sourceVersion.Major >= 8)
                        {
                            targetCmd.Parameters.AddWithValue("@preferred_event_private_value", dr["preferred_event_private_value"]);
                            targetCmd.Parameters.AddWithValue("@strictest_event_private_value", dr["strictest_event_private_value"]);
                        }
                        else if (version.Major >= 8 && this._sourceVersion.Major < 8)
                        {
                            targetCmd.Parameters.AddWithValue("@preferred_event_private_value", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@strictest_event_private_value", DBNull.Value);
                        }
                    }
                    else if (version.Major >= 7 && this._sourceVersion.Major < 7)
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

                    // LAST_INSERT_ROWID is read right after the insert on the same connection,
                    // giving the new store's rowid.
                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                    object lastID = targetCmd.ExecuteScalar();
                    if (lastID != null)
                    {
                        sourceTagetStoreIDs.Add(Convert.ToInt32(dr["rowid"]), Convert.ToInt32(lastID));
                    }
                }
            }

            return sourceTagetStoreIDs;
        }
        #endregion

        /// <summary>
        /// Inserts each recovered model as a new CalendarItem in dbPath inside one transaction.
        /// Errors inside InsertToCalendarItemRecords are caught there, so a bad item is skipped
        /// without rollback. Only an exception outside it rolls back and resets DelSuccessCount to
        /// 0. The connection is closed even when it did not open or the list was null.
        /// </summary>
        public void InsertRecovertDeletedData(List<CalendarModel> deletedList)
        {
            SysLog.LogMessager.WriteInfo("InsertRecovertDeletedData method,start insert deleted calendar .");
            if (this.OpenDBCon(this.dbPath, true) && deletedList != null)
            {
                SysLog.LogMessager.WriteInfo("InsertRecovertDeletedData insert calendar deleted data . count:" + deletedList.Count.ToString());
                using (SQLiteCommand targetCmd = new SQLiteCommand(this.dbConnection))
                {
                    using (SQLiteTransaction tran = targetCmd.Connection.BeginTransaction())
                    {
                        try
                        {
                            foreach (CalendarModel item in deletedList)
                            {
                                this.InsertToCalendarItemRecords(item, targetCmd);
                            }
                            tran.Commit();
                        }
                        catch (Exception e)
                        {
                            DelSuccessCount = 0;
                            tran.Rollback();
                            SysLog.LogMessager.WriteInfo(string.Format("insert deleted calendar data failed.stack:{0}message:{1}", e.StackTrace, e.Message));
                        }
                    }
                }
            }
            this.CloseDBCon(true);
            SysLog.LogMessager.WriteInfo("InsertRecovertDeletedData method,insert deleted calendar end .");
        }

        /// <summary>
        /// Writes one model as a new CalendarItem with generated values. If the insert added a row,
        /// it then writes one CalendarItemChanges row and one OccurrenceCache row for it. The item
        /// is put in defaultCalendarId and defaultStoreId, so QueryDataAbove4 should have read
        /// those ids from the same database first. Exceptions are logged, not rethrown.
        /// </summary>
        private void InsertToCalendarItemRecords(CalendarModel item, SQLiteCommand targetCmd)
        {
            string calendarItemSqlAbove11 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date,display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id,suggested_event_info_id,can_forward,location_prediction_state,fired_ttl,disallow_propose_new_time,junk_status)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date, @calendar_scale, @travel_time, @travel_advisory_behavior, @start_location_id,
                                        @suggested_event_info_id,@can_forward,@location_prediction_state,@fired_ttl,@disallow_propose_new_time,@junk_status)";
            string calendarItemSqlAbove8 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date,display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date,@display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date, @calendar_scale, @travel_time, @travel_advisory_behavior, @start_location_id)";
            string calendarItemSqlAbove7 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date,display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date,@display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date)";
            string calendarItemSqlAbove6 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date,display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date,@display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master)";
            string calendarItemSqlBelow5 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, read_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @read_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date)";

            // The insert form is chosen by target major: 11 and above, 8–10, 7, 6 and 5, matching
            // the bands used when copying items.
            if (version.Major >= 11)
            {
                targetCmd.CommandText = calendarItemSqlAbove11;
            }
            else if (version.Major >= 8)
            {
                targetCmd.CommandText = calendarItemSqlAbove8;
            }
            else if (version.Major == 7)
            {
                targetCmd.CommandText = calendarItemSqlAbove7;
            }
            else if (version.Major == 6)
            {
                targetCmd.CommandText = calendarItemSqlAbove6;
            }
            else if (version.Major == 5)
            {
                targetCmd.CommandText = calendarItemSqlBelow5;
            }
            try
            {
                targetCmd.Parameters.AddWithValue("@summary", item.Summary);
                // A LocationId of 0 is stored as -1.
                if (item.LocationId != 0)
                {
                    targetCmd.Parameters.AddWithValue("@location_id", item.LocationId);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@location_id", -1);
                }

                targetCmd.Parameters.AddWithValue("@description", item.Description);
                targetCmd.Parameters.AddWithValue("@start_date", item.StartTime);
                // start_tz is a fixed zone name rather than a value taken from the model.
                targetCmd.Parameters.AddWithValue("@start_tz", "Asia/Shanghai");
                targetCmd.Parameters.AddWithValue("@end_date", item.EndTime);
                targetCmd.Parameters.AddWithValue("@all_day", item.AllDay);
                targetCmd.Parameters.AddWithValue("@calendar_id", defaultCalendarId);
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
                DateTime epoch = new DateTime(2001, 1, 1, 0, 0, 0);
                // last_modified uses the model's value when positive; otherwise it is the current
                // UTC time in seconds since 2001-01-01.
                if (item.LastModifyed > 0)
                {
                    targetCmd.Parameters.AddWithValue("@last_modified", item.LastModifyed);
                }
                else
                {
                    var now = DateTime.UtcNow;
                    TimeSpan sTimeSpan = new TimeSpan(now.Ticks - epoch.Ticks);
                    targetCmd.Parameters.AddWithValue("@last_modified", sTimeSpan.TotalSeconds);
                }
                targetCmd.Parameters.AddWithValue("@sequence_num", 0);
                targetCmd.Parameters.AddWithValue("@birthday_id", -1);
                targetCmd.Parameters.AddWithValue("@modified_properties", 12);
                targetCmd.Parameters.AddWithValue("@external_tracking_status", 0);
                targetCmd.Parameters.AddWithValue("@external_id", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@external_mod_tag", DBNull.Value);
                // Two separate uppercase GUIDs fill unique_identifier and UUID, and both are
                // reused in the CalendarItemChanges row.
                string u_Id = Guid.NewGuid().ToString().ToUpper();
                targetCmd.Parameters.AddWithValue("@unique_identifier", u_Id);
                targetCmd.Parameters.AddWithValue("@external_schedule_id", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@external_rep", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@response_comment", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@hidden", 0);
                targetCmd.Parameters.AddWithValue("@has_recurrences", 0);
                targetCmd.Parameters.AddWithValue("@has_attendees", 0);
                string uUID = Guid.NewGuid().ToString().ToUpper();
                targetCmd.Parameters.AddWithValue("@UUID", uUID);
                // entity_type 2 is the same value QueryDataAbove4 filters on, so recovered items
                // are read back as ordinary events.
                targetCmd.Parameters.AddWithValue("@entity_type", 2);
                targetCmd.Parameters.AddWithValue("@priority", 0);
                targetCmd.Parameters.AddWithValue("@due_date", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@due_tz", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@due_all_day", 0);
                targetCmd.Parameters.AddWithValue("@completion_date", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@creation_date", item.CreationDate);
                if (version.Major >= 6)
                {
                    // display_order is CreationDate truncated toward zero.
                    int displayOrder =(int)(item.CreationDate);
                    targetCmd.Parameters.AddWithValue("@display_order", displayOrder);
                    targetCmd.Parameters.AddWithValue("@created_by_id", -1);
                    targetCmd.Parameters.AddWithValue("@modified_by_id", -1);
                    targetCmd.Parameters.AddWithValue("@shared_item_created_date", DBNull.Value);
                    targetCmd.Parameters.AddWithValue("@shared_item_created_tz", DBNull.Value);
                    targetCmd.Parameters.AddWithValue("@shared_item_modified_date", DBNull.Value);
                    targetCmd.Parameters.AddWithValue("@shared_item_modified_tz", DBNull.Value);
                    targetCmd.Parameters.AddWithValue("@invitation_changed_properties", 0);
                    if (version.Major >= 11)
                    {
                        targetCmd.Parameters.AddWithValue("@default_alarm_removed", 1);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@default_alarm_removed", 0);
                    }
                    targetCmd.Parameters.AddWithValue("@phantom_master", 0);
                }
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

                // The follow-up rows are written only when the insert reported a row, and
                // DelSuccessCount counts such items.
                if (targetCmd.ExecuteNonQuery() > 0)
                {
                    DelSuccessCount += 1;
                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                    object id = targetCmd.ExecuteScalar();
                    if (id != null)
                    {
                        int itemId = Convert.ToInt32(id);
                        // The change row points at the new item with the same two GUIDs,
                        // defaultCalendarId and defaultStoreId.
                        string cmdStr = @"insert into CalendarItemChanges(record,type,calendar_id,unique_identifier,uuid,entity_type,store_id,has_dirty_instance_attributes,old_calendar_id) values(@record,@type,@calendar_id,@unique_identifier,@uuid,@entity_type,@store_id,@has_dirty_instance_attributes,@old_calendar_id)";
                        targetCmd.Parameters.AddWithValue("@record", itemId);
                        targetCmd.Parameters.AddWithValue("@type", 0);
                        targetCmd.Parameters.AddWithValue("@calendar_id", defaultCalendarId);
                        targetCmd.Parameters.AddWithValue("@unique_identifier", u_Id);
                        targetCmd.Parameters.AddWithValue("@uuid", uUID);
                        targetCmd.Parameters.AddWithValue("@entity_type", 2);
                        targetCmd.Parameters.AddWithValue("@store_id", defaultStoreId);
                        targetCmd.Parameters.AddWithValue("@has_dirty_instance_attributes", 1);
                        targetCmd.Parameters.AddWithValue("@old_calendar_id", 0);
                        targetCmd.CommandText = cmdStr;
                        targetCmd.ExecuteNonQuery();

                        // day is the local midnight of the start date, converted back to UTC
                        // seconds since 2001-01-01; the base DateTime has no kind, so ToLocalTime
                        // treats it as UTC. Example: StartTime 3600 is 2001-01-01 01:00 UTC; on a
                        // UTC+8 machine that is 09:00 local, whose midnight is 2000-12-31 16:00
                        // UTC, so day is -28800.
                        DateTime targetTimeL = new DateTime(2001, 1, 1, 0, 0, 0);
                        targetTimeL = targetTimeL.AddSeconds(item.StartTime).ToLocalTime();
                        var temp = new DateTime(targetTimeL.Year, targetTimeL.Month, targetTimeL.Day, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();
                        TimeSpan sTimeSpan = new TimeSpan(temp.Ticks - epoch.Ticks);
                        targetCmd.CommandText = "insert into OccurrenceCache(day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date) values(@day, @event_id, @calendar_id, @store_id, @occurrence_date, @occurrence_start_date, @occurrence_end_date)";
                        targetCmd.Parameters.AddWithValue("@day", sTimeSpan.TotalSeconds);
                        targetCmd.Parameters.AddWithValue("@event_id", itemId);
                        targetCmd.Parameters.AddWithValue("@calendar_id", defaultCalendarId);
                        targetCmd.Parameters.AddWithValue("@store_id", defaultStoreId);
                        // occurrence_date and occurrence_end_date take the model's start and end
                        // times, and occurrence_start_date is NULL, as in the copy path.
                        targetCmd.Parameters.AddWithValue("@occurrence_date", item.StartTime);
                        targetCmd.Parameters.AddWithValue("@occurrence_start_date", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@occurrence_end_date", item.EndTime);
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                SysLog.LogMessager.WriteInfo("InsertToCalendarItemRecords method failed.Message:" + e.ToString());
            }
        }
    }
}

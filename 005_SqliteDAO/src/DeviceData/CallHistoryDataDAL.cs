/*
 * Reads call-history records from a device backup's SQLite database in either the older `call`
 * table layout or the newer ZCALLRECORD layout, recovers deleted rows through DelDataSingleStand,
 * matches numbers to contact names, and writes rows from another backup or from a deleted list
 * into the target database. Callers first resolve paths with InitNormalDataBase or
 * InitDFUDataBase, then read live rows with QueryDataBaseData and deleted rows with
 * QueryDataBaseDelData, which relies on QueryCareTableModel to fill tableName, careColumnArray and
 * tableDelModels, and may then call MatchingContactName. For merges, GetSourceBackupInfo must set
 * _sourceVersion and sourceDBPath before InsertRecoverData picks one of four merge paths from the
 * source and target major versions, with 8 as the dividing line. Each parsed row is appended to a
 * shared list and raised through AnalysisProgressEvent, and the read loops check
 * CheckSuspendThread and IsSkip so a pause or cancel stops them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Reflection;
using System.Data.SQLite;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using ToolsBag.Tool;
using ToolsBag.SysLog;
using System.IO;
using SqliteDAO.Utility;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// callhistory analysis class
    /// </summary>
    public class CallHistoryDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// analysis progress event
        /// </summary>
        public event AnalysisProgressHanlder AnalysisProgressEvent;
       

        /// <summary>
        /// Handler type for AnalysisProgressEvent; it receives each call record right after it is
        /// appended to CallHistoryList or CallHistoryDelItemList, so a subscriber can show rows
        /// while parsing is still running.
        /// </summary>
        public delegate void AnalysisProgressHanlder(CallHistoryModel callHistoryItem);

        /// <summary>
        /// The property array.
        /// </summary>
        private PropertyInfo[] properties;

        /// <summary>
        /// Target device version passed to the constructor. When null, the layout is inferred
        /// instead: InitNormalDataBase tries one key name and falls back to the other, and the
        /// query methods look for a ZCALLRECORD table. Several merge and insert paths read
        /// _version.Major without a null check, so those paths require a version.
        /// </summary>
        private Version _version;        

        /// <summary>
        /// Version of the backup being merged from, set only by GetSourceBackupInfo, which must run
        /// before InsertRecoverData. InsertToHightRecords and InsertToLowRecords treat a null value
        /// like a source of major 8 or above.
        /// </summary>
        public Version _sourceVersion;

        /// <summary>
        /// Key passed to BackupChangeDataBase to locate the call database in the target backup;
        /// InitNormalDataBase chooses it with major 8 as the split between the two values.
        /// </summary>
        public string dbKeyName;

        /// <summary>
        /// Key of the call database in the source backup, chosen by GetSourceBackupInfo with the
        /// same major-8 split as dbKeyName.
        /// </summary>
        public string sourcedbKeyName;

        /// <summary>
        /// Key of the contact database; a caller may set it before InitNormalDataBase, which fills
        /// in its default only when the field is null or empty.
        /// </summary>
        public string callContactDBKeyName;


        /// <summary>
        /// Connection to the contact database used only by MatchingContactName; OpenContactDBCon
        /// creates it and CloseContactDBCon closes it around the two CommonMatchingMethod passes.
        /// </summary>
        private SQLiteConnection contactdbConnection;

        /// <summary>
        /// Gets or sets the add call history items.
        /// </summary>
        /// <value>
        /// The add call history items.
        /// </value>
        public List<CallHistoryModel> AddCallHistoryItems { get; set; }

        /// <summary>
        /// Live rows read by QueryDataBaseData. The list is created on the first query and only
        /// appended to afterwards, so a second query adds its rows after the first query's rows.
        /// </summary>
        public List<CallHistoryModel> CallHistoryList { get; set; }
        /// <summary>
        /// Rows rebuilt from deleted data by GetNewCallResultJson or GetLowCallResultJson, each
        /// with IsDeleteData set; QueryDataBaseDelData creates the list when it is null.
        /// </summary>
        public List<CallHistoryModel> CallHistoryDelItemList { get; set; }
        /// <summary>
        /// Contact database path. The constructor seeds it from the DataCachesSingle cache, and
        /// InitNormalDataBase or InitDFUDataBase may replace it; OpenContactDBCon and UpdateCallId
        /// both read it.
        /// </summary>
        public string _contactdbPath = "";
        /// <summary>
        /// Target call database path, empty until an Init method runs; every query and insert in
        /// this class opens this file.
        /// </summary>
        public string dbPath = "";
        /// <summary>
        /// Call database path inside the source backup, filled by GetSourceBackupInfo and opened as
        /// the read side in InsertRecoverData.
        /// </summary>
        public string sourceDBPath = "";
        /// <summary>
        /// Stores the target version and seeds the contact path from the shared cache, so the
        /// contact path still has a value when InitDFUDataBase is given no Contact entry.
        /// </summary>
        public CallHistoryDataDAL(Version version)
        {
            _version = version;
            DataCachesSingle dataCachesSingleItem = DataCachesSingle.CreateInstence();
            _contactdbPath = dataCachesSingleItem.GetDataBasePath(DBTypeEnum.Contact);
        }

        /// <summary>
        /// Resolves dbPath and _contactdbPath inside a backup folder through BackupChangeDataBase
        /// and returns true only if the call database file exists; the contact file is not checked.
        /// Example: version 9.3 sets isOverTenVersion false and takes the major-8-and-up key, while
        /// 7.1 takes the other key.
        /// </summary>
        public bool InitNormalDataBase(string backupPath)
        {
            // isOverTenVersion, inherited from the base class, is assigned only when a version is
            // known; with a null version it keeps whatever value it already had.
            if (_version != null)
            {
                if (_version.Major >= 10)
                {
                    isOverTenVersion = true;
                }
                else
                {
                    isOverTenVersion = false;
                }
            }
            if (_version != null)
            {
                if (_version.Major >= 8)
                {
                    // Majors 8 and up use the key for the ZCALLRECORD layout; lower majors use the
                    // key for the call-table layout.
                    dbKeyName = "5a4935c78a5255723f707230a451d79c540d2741";
                    dbPath = BackupChangeDataBase(DBTypeEnum.CallHistory, backupPath, dbKeyName);
                }
                else
                {
                    dbKeyName = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
                    dbPath = BackupChangeDataBase(DBTypeEnum.CallHistory, backupPath, dbKeyName);
                }
            }
            else
            {
                // With no version the major-8 key is tried first and the other key only if that
                // file is absent, so a backup holding both files resolves to the ZCALLRECORD one.
                dbKeyName = "5a4935c78a5255723f707230a451d79c540d2741";
                dbPath = BackupChangeDataBase(DBTypeEnum.CallHistory, backupPath, dbKeyName);
                if (!File.Exists(dbPath))
                {
                    dbKeyName = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
                    dbPath = BackupChangeDataBase(DBTypeEnum.CallHistory, backupPath, dbKeyName);
                }
            }

            // A key set by the caller is kept; the default applies only when none was given.
            if (string.IsNullOrEmpty(callContactDBKeyName))
            {
                callContactDBKeyName = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
            }

            // The contact path is resolved on every call and overwrites the value seeded in the
            // constructor, whether or not the file exists.
            _contactdbPath = BackupChangeDataBase(DBTypeEnum.Contact, backupPath, callContactDBKeyName);
            if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes already-extracted database paths instead of a backup folder. Returns false for a
        /// null dictionary or one without a CallHistory entry; the Contact entry is optional, and
        /// without it _contactdbPath keeps its earlier value. Unlike InitNormalDataBase, file
        /// existence is not checked here.
        /// </summary>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            if (dictPath == null)
            {
                return false;
            }

            if (dictPath.ContainsKey(DBTypeEnum.CallHistory))
            {
                // The path is accepted as given; if QueryDataBaseData later cannot open it, that
                // method reads nothing and leaves CallHistoryList as it was.
                dbPath = dictPath[DBTypeEnum.CallHistory];
                if (dictPath.ContainsKey(DBTypeEnum.Contact))
                {
                    _contactdbPath = dictPath[DBTypeEnum.Contact];
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Query all callhistory data
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseData()
        {
            // The true flag opens dbConnection, which both query helpers read through. The method
            // returns true whether or not the open succeeded, so the list contents are the outcome
            // a caller should inspect.
            if (OpenDBCon(dbPath, true))
            {
                // The list is created once and reused, so rows from a repeated query follow the
                // earlier ones.
                if (CallHistoryList == null)
                {
                    CallHistoryList = new List<CallHistoryModel>();
                }

                //judge call data from iOS device version.
                if (_version != null)
                {
                    // A known version decides the layout: major 8 and up reads ZCALLRECORD,
                    // anything lower reads the call table.
                    if (_version.Major >= 8)
                    {
                        LogMessager.WriteInfo("---------Query CallHistory Data=>above 8-----------");
                        QueryiOSHighData();
                    }
                    else
                    {
                        LogMessager.WriteInfo("---------Query CallHistory Data=>low database-----------");
                        QueryiOSLowData();
                    }
                }
                else
                {
                    // Without a version the presence of a ZCALLRECORD table decides the layout,
                    // the same test QueryCareTableModel applies for deleted data.
                    if (CheckTableExist("ZCALLRECORD"))
                    {
                        LogMessager.WriteInfo("---------Query CallHistory Data=>above 8-----------");
                        QueryiOSHighData();
                    }
                    else
                    {
                        LogMessager.WriteInfo("---------Query CallHistory Data=>low database-----------");
                        QueryiOSLowData();
                    }
                }
                LogMessager.WriteInfo("Get CallHistory data count:" + CallHistoryList.Count.ToString());
                LogMessager.WriteInfo("Query CallHistory data end.");
                // Closes the connection opened above; it is reached only when that open succeeded.
                CloseDBCon(true);
            }

            return true;
        }

        /// <summary>
        /// Queries the IOS high data.
        /// </summary>
        private void QueryiOSHighData()
        {
            // Reads every ZCALLRECORD row into a CallHistoryModel, mapping NULL integer columns to
            // 0, and keeps only rows whose address decodes to a non-empty string. Any exception
            // ends the read; it is logged, and the rows already added stay in the list.
            LogMessager.WriteInfo("QueryiOSHighData method start query callhistory data .");
            // The column order fixes the ordinal used for ZDATE below; if columns are added or
            // reordered ahead of ZDATE, the IsDBNull/GetDouble ordinal must change with them.
            string queryCallSql = "SELECT  Z_PK, Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZFACE_TIME_DATA, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE, ZUNIQUE_ID FROM ZCALLRECORD";
            try
            {
                using (SQLiteCommand dbCmd = new SQLiteCommand(dbConnection))
                {
                    dbCmd.CommandText = queryCallSql;
                    using (SQLiteDataReader dbDataReader = dbCmd.ExecuteReader())
                    {
                        while (dbDataReader.Read())
                        {
                            //Check Thread state
                            CheckSuspendThread();

                            //user click cancel button,then skip analysis.
                            if (IsSkip)
                            {
                                // Breaking out still lets the using blocks dispose the reader and
                                // command, and the count logged afterwards includes every row read
                                // before the cancel.
                                break;
                            }
                            CallHistoryModel callItem = new CallHistoryModel();
                            // Z_PK becomes RowId; like the other integer columns, a NULL value
                            // becomes 0 rather than being left unset.
                            callItem.RowId = dbDataReader["Z_PK"] != DBNull.Value ? Convert.ToInt32(dbDataReader["Z_PK"]) : 0;
                            callItem.Answered = dbDataReader["ZANSWERED"] != DBNull.Value ? Convert.ToInt32(dbDataReader["ZANSWERED"]) : 0;
                            // ZCALLTYPE is kept raw; GetCallHistoryNewFlags later treats the value
                            // 8 as the face-time kind.
                            callItem.ZCalltype = dbDataReader["ZCALLTYPE"] != DBNull.Value ? Convert.ToInt32(dbDataReader["ZCALLTYPE"]) : 0;
                            callItem.FaceTimeData = dbDataReader["ZFACE_TIME_DATA"] != DBNull.Value ? Convert.ToInt32(dbDataReader["ZFACE_TIME_DATA"]) : 0;
                            callItem.ZNumberAvailability = dbDataReader["ZNUMBER_AVAILABILITY"] != DBNull.Value ? Convert.ToInt32(dbDataReader["ZNUMBER_AVAILABILITY"]) : 0;
                            callItem.ZOriginated = dbDataReader["ZORIGINATED"] != DBNull.Value ? Convert.ToInt32(dbDataReader["ZORIGINATED"]) : 0;
                            callItem.Read = dbDataReader["ZREAD"] != DBNull.Value ? Convert.ToInt32(dbDataReader["ZREAD"]) : 0;
                            // Column 9 is ZDATE. A NULL date is read as 0.
                            callItem.Date = dbDataReader.IsDBNull(9) ? 0 : dbDataReader.GetDouble(9);
                            callItem.Duration = dbDataReader["ZDURATION"] != DBNull.Value ? Convert.ToInt32(dbDataReader["ZDURATION"]) : 0;

                            //fix single data table only has zaddress column.
                            if (dbDataReader["ZADDRESS"] != DBNull.Value && dbDataReader["ZADDRESS"] is byte[])
                            {
                                // ZADDRESS can come back as a BLOB or as text: a BLOB is decoded
                                // with the system default code page, text is taken as it is, and
                                // anything else, including NULL, becomes an empty address.
                                callItem.Address = Encoding.Default.GetString(dbDataReader["ZADDRESS"] as byte[]);
                            }
                            else if (dbDataReader["zaddress"] != DBNull.Value && dbDataReader["ZADDRESS"] is string)
                            {
                                callItem.Address = dbDataReader["ZADDRESS"].ToString();
                            }
                            else
                            {
                                callItem.Address = "";
                            }

                            // Only rows with an address are kept; a row whose ZADDRESS is NULL or
                            // empty is dropped without raising the progress event, so
                            // CallHistoryList can hold fewer rows than the table.
                            if (!String.IsNullOrEmpty(callItem.Address))
                            {
                                //new or deleted datatable don't this column
                                callItem.CountryCode = dbDataReader["ZISO_COUNTRY_CODE"] != DBNull.Value ? dbDataReader["ZISO_COUNTRY_CODE"].ToString() : "";
                                callItem.UniqueId = dbDataReader["ZUNIQUE_ID"] != DBNull.Value ? dbDataReader["ZUNIQUE_ID"].ToString() : "";

                                // Name starts as the raw address; MatchingContactName later
                                // replaces it when a contact is found.
                                callItem.Name = callItem.Address;
                                // CallingType depends on ZORIGINATED, ZANSWERED and ZCALLTYPE, so
                                // this call must stay below their assignments.
                                GetCallHistoryNewFlags(callItem);

                                CallHistoryList.Add(callItem);

                                //for Add CallHistory list
                                if (AnalysisProgressEvent != null)
                                {
                                    // The event fires after the row is already in the list, so a
                                    // handler that reads CallHistoryList sees the new row
                                    // included.
                                    AnalysisProgressEvent(callItem);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown; QueryDataBaseData still closes the connection
                // and logs the count gathered so far.
                LogMessager.WriteInfo(string.Format("query high callhistory failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
            LogMessager.WriteInfo("QueryiOSHighData method query data count:" + CallHistoryList.Count.ToString());
        }

        /// <summary>
        /// Queries the IOS low data.
        /// </summary>
        private void QueryiOSLowData()
        {
            // Reads the older call table. Its column set varies: answered is read only when
            // present, and read and face_time_data only when read is present, which is why there
            // are three SELECT variants and why each optional read below is guarded by the same
            // probe.
            LogMessager.WriteInfo("QueryiOSLowData method start query low device callhistory data.");
            // Widest variant, with read, face_time_data and answered.
            string callsql = "SELECT ROWID, address, date, duration, flags, id, country_code, read, face_time_data, answered FROM call";
            string callsql1 = "SELECT ROWID, address, date, duration, flags, id, country_code, read, face_time_data FROM call";
            // Narrowest variant, with none of read, face_time_data or answered.
            string callsql2 = "SELECT ROWID, address, date, duration, flags, id, country_code FROM call";
            try
            {
                // Both probes run even when a known version chooses the SELECT, because the
                // per-row reads below are guarded by these flags rather than by the version.
                bool IsContainAnsweredColumn = CheckClomnExist("call", "answered");
                bool IsContainReadColumn = CheckClomnExist("call", "read");
                using (SQLiteCommand dbCmd = new SQLiteCommand(dbConnection))
                {
                    // With a version, three independent tests pick the SELECT: above 7.0.0 the
                    // widest, 6.0.0 through 7.0.0 the one without answered, and major 5 or lower
                    // the narrowest. System.Version treats a missing build part as lower than 0,
                    // so 7.0 compares below 7.0.0 and lands in the middle band, as does 6.1.3.
                    if (_version != null)
                    {
                        if (_version > new Version("7.0.0"))
                        {
                            dbCmd.CommandText = callsql;
                        }
                        if ((_version >= new Version("6.0.0")) && (_version <= new Version("7.0.0")))
                        {
                            dbCmd.CommandText = callsql1;
                        }
                        if( _version.Major <= 5)
                        {
                            dbCmd.CommandText = callsql2;
                        }
                    }
                    else
                    {
                        // Without a version the schema probes choose the SELECT, widest first.
                        if (IsContainAnsweredColumn)
                        {
                            dbCmd.CommandText = callsql;
                        }
                        else if (IsContainReadColumn)
                        {
                            dbCmd.CommandText = callsql1;
                        }
                        else
                        {
                            dbCmd.CommandText = callsql2;
                        }
                    }

                    using (SQLiteDataReader dbDataReader = dbCmd.ExecuteReader())
                    {
                        while (dbDataReader.Read())
                        {
                            //Check Thread state
                            CheckSuspendThread();

                            //user click cancel button,then skip analysis.
                            if (IsSkip)
                            {
                                break;
                            }
                            CallHistoryModel callItem = new CallHistoryModel();
                            // ROWID is read by ordinal 0 without a NULL check because a rowid is
                            // never NULL in SQLite; date sits at ordinal 2 in all three SELECT
                            // variants.
                            callItem.RowId = dbDataReader.GetInt32(0);
                            callItem.Address = dbDataReader["address"] != DBNull.Value ? dbDataReader["address"].ToString() : "";
                            callItem.Date = dbDataReader.IsDBNull(2) ? 0 : dbDataReader.GetDouble(2);
                            callItem.Duration = dbDataReader["duration"] != DBNull.Value ? Convert.ToInt32(dbDataReader["duration"]) : 0;
                            // Flags is kept whole; GetCallingHistroyFlags masks it to the low 16
                            // bits when choosing CallingType.
                            callItem.Flags = dbDataReader["flags"] != DBNull.Value ? Convert.ToInt32(dbDataReader["flags"]) : 0;
                            callItem.Id = dbDataReader["id"] != DBNull.Value ? Convert.ToInt32(dbDataReader["id"]) : 0;
                            callItem.CountryCode = dbDataReader["country_code"] != DBNull.Value ? dbDataReader["country_code"].ToString() : "";

                            // read and face_time_data appear together in the SELECT variants, so
                            // the read probe also guards the face_time_data read.
                            if (IsContainReadColumn)
                            {
                                callItem.Read = dbDataReader["read"] != DBNull.Value ? Convert.ToInt32(dbDataReader["read"]) : 0;

                                if (dbDataReader["face_time_data"] != DBNull.Value && dbDataReader["face_time_data"] is byte[])
                                {
                                    string faceTimeDataString = (dbDataReader["face_time_data"]).ToString();
                                    faceTimeDataString = faceTimeDataString.Replace("\0", "");
                                    if (string.IsNullOrEmpty(faceTimeDataString) ||  faceTimeDataString== "System.Byte[]")
                                    {
                                        callItem.FaceTimeData = 0;
                                    }
                                    else
                                    {
                                        byte[] faceTimeByteItem = dbDataReader["face_time_data"] as byte[];
                                        // ByteToInt reads the first eight bytes of the BLOB; a
                                        // BLOB shorter than eight bytes yields 0.
                                        int faceTimeInt = ByteToInt(faceTimeByteItem);
                                        callItem.FaceTimeData = faceTimeInt;
                                    }
                                }
                            }

                            // answered is read only when the probe found the column; otherwise
                            // Answered keeps its default.
                            if (IsContainAnsweredColumn)
                            {
                                callItem.Answered = dbDataReader["answered"] != DBNull.Value ? Convert.ToInt32(dbDataReader["answered"]) : 0;
                            }

                            // CallingType is chosen from flags and duration, both of which are set
                            // above.
                            GetCallingHistroyFlags(callItem);

                            callItem.Name = callItem.Address;
                            // Unlike the ZCALLRECORD reader, rows are kept here even when the
                            // address is empty.
                            CallHistoryList.Add(callItem);

                            //for Add CallHistory list
                            if (AnalysisProgressEvent != null)
                            {
                                AnalysisProgressEvent(callItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("query low callhistory failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
            LogMessager.WriteInfo("QueryiOSLowData method query low data count:" + CallHistoryList.Count.ToString());
        }

        /// <summary>
        /// Maps ZCALLRECORD fields to CallingType: originated 0 is missed or incoming depending on
        /// answered, originated 1 with answered 0 is outgoing, and call type 8 picks the face-time
        /// member of each pair. Example: originated 0, answered 0, type 8 gives
        /// CallingFlags.MissedFaceTime. Any other pair, such as originated 1 with answered 1,
        /// leaves CallingType unchanged.
        /// </summary>
        private void GetCallHistoryNewFlags(CallHistoryModel callItem)
        {
            bool isFaceTime = callItem.ZCalltype == 8;
            if (callItem.ZOriginated == 0 && callItem.Answered == 0)  //未接
            {
                callItem.CallingType = isFaceTime ? CallingFlags.MissedFaceTime : CallingFlags.MissedCall;
            }
            else if (callItem.ZOriginated == 0 && callItem.Answered == 1) //拨入
            {
                callItem.CallingType = isFaceTime ? CallingFlags.IncomingFaceTime : CallingFlags.IncomingCall;
            }
            else if (callItem.ZOriginated == 1 && callItem.Answered == 0) //拨出
            {
                callItem.CallingType = isFaceTime ? CallingFlags.OutgoingFaceTime : CallingFlags.OutgoingCall;
            }
        }

        /// <summary>
        /// call history type mapping.
        /// </summary>
        /// <param name="callItem"></param>
        private void GetCallingHistroyFlags(CallHistoryModel callItem)
        {
            // Only the low 16 bits of flags are compared, so 0x10004 is treated as 4. Within each
            // group a zero duration picks the unanswered kind: flags 5 with duration 0 gives
            // CanceledCall, and with duration 30 gives OutgoingCall.
            int title = callItem.Flags & 0xffff;
            switch (title)
            {
                // Each group pairs a major-7 value with the value used below 7, as the remapping
                // in MergeCallHistoryLowToLow shows: 0 and 4 are incoming calls, 1 and 5 outgoing,
                // 16 and 20 incoming face-time, 17 and 21 outgoing face-time; 9, 64 and 65 join
                // their groups as further values.
                case 0:
                case 4:
                    if (callItem.Duration == 0)
                    {
                        callItem.CallingType = CallingFlags.MissedCall;
                    }
                    else
                    {
                        callItem.CallingType = CallingFlags.IncomingCall;
                    }
                    break;
                case 1:
                case 5:
                case 9:
                    if (callItem.Duration == 0)
                    {
                        callItem.CallingType = CallingFlags.CanceledCall;
                    }
                    else
                    {
                        callItem.CallingType = CallingFlags.OutgoingCall;
                    }
                    break;
                case 16:
                case 20:
                case 64:
                    if (callItem.Duration == 0)
                    {
                        callItem.CallingType = CallingFlags.MissedFaceTime;
                    }
                    else
                    {
                        callItem.CallingType = CallingFlags.IncomingFaceTime;
                    }
                    break;
                case 17:
                case 21:
                case 65:
                    if (callItem.Duration == 0)
                    {
                        callItem.CallingType = CallingFlags.CanceledFacetime;
                    }
                    else
                    {
                        callItem.CallingType = CallingFlags.OutgoingFaceTime;
                    }
                    break;
                // Values 2, 3, 18 and 19, and any value not listed, leave CallingType unchanged.
                case 2:
                case 3:   // other flags value has not case,status it as other case.
                case 18:
                case 19:
                default:
                    break;
            }
        }

        /// <summary>
        /// matching contact name
        /// </summary>
        /// <param name="contactsList"></param>
        public void MatchingContactName(List<ContactModel> contactsList)
        {
            // Nothing happens when there are no live rows, even if deleted rows exist, so deleted
            // rows are named only after a live query has returned rows.
            if (CallHistoryList == null || CallHistoryList.Count() == 0)
            {
                return;
            }
            // If the contact database cannot be opened no names are matched at all, including the
            // in-memory pass below, and each Name stays the address assigned when the row was
            // read.
            if (OpenContactDBCon())
            {
                // Live rows are matched first and deleted rows second through the same open
                // connection; it is closed before the in-memory pass, which needs no database.
                CommonMatchingMethod(CallHistoryList);

                if (CallHistoryDelItemList != null)
                {
                    CommonMatchingMethod(CallHistoryDelItemList);
                }
                CloseContactDBCon();

                //match contact
                 if (contactsList!=null &&  contactsList.Count > 0 && CallHistoryDelItemList != null)
                {
                    // Deleted rows get a second pass against the caller's contact list: a contact
                    // matches when any of its detail values contains the call address. The loop
                    // does not stop at the first match, so the last matching contact in list order
                    // sets the name and overrides the database match.
                    foreach (CallHistoryModel thisCallItem in CallHistoryDelItemList)
                    {
                        if (!String.IsNullOrEmpty(thisCallItem.Address))
                        {
                            foreach (ContactModel thisContactsItem in contactsList)
                            {
                                List<ContactDetailModel> detailList = thisContactsItem.ContactDetailList;
                                if (detailList == null || detailList.Count == 0)
                                {
                                    continue;
                                }
                                // Find returns the first detail of this contact whose value
                                // contains the address; a stored value of +15551234 matches the
                                // address 5551234.
                                ContactDetailModel detailModel = detailList.Find(c => c.Value.Contains(thisCallItem.Address));
                                if (detailModel != null)
                                {
                                    string nameText = "";
                                    if(!string.IsNullOrEmpty(thisContactsItem.FirstName) || !string.IsNullOrEmpty(thisContactsItem.LastName))
                                    {
                                        // Unlike CommonMatchingMethod, the joined name is not
                                        // trimmed, so a contact with only a last name gets that
                                        // name with a leading space.
                                        nameText =thisContactsItem.FirstName + " " + thisContactsItem.LastName;
                                    }
                                    else if(!string.IsNullOrEmpty(thisContactsItem.MiddleName))
                                    {
                                        nameText = thisContactsItem.MiddleName;
                                    }
                                    thisCallItem.Name = nameText;
                                    // A matching contact with no first, last or middle name leaves
                                    // the address as the name.
                                    if (string.IsNullOrEmpty(thisCallItem.Name))
                                    {
                                        thisCallItem.Name = thisCallItem.Address;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queries the common matching.
        /// </summary>
        /// <param name="callHistoryList">The call history list.</param>
        private void CommonMatchingMethod(List<CallHistoryModel> callHistoryList)
        {
                // Looks up each call address in the contact database and sets Name from the first
                // matching row. Without the full-text content table it joins ABMultiValue to
                // ABPerson and aliases the name columns to the c0First/c1last/c2Middle names the
                // full-text table uses, so one reader path serves both query shapes.
                StringBuilder sbSql = new StringBuilder();
                // The check matches the table name with LIKE and wildcards on both sides, so any
                // table whose name contains this text counts as present.
                bool isExistFullTableName = CheckImageTableExist("ABPersonFullTextSearch_content");
                using (SQLiteCommand dbCmd = new SQLiteCommand(contactdbConnection))
                {
                    // The probe runs on the same command and overwrites its text, which is why
                    // CommandText is set again for each row below. Its result chooses between
                    // c16Phone and c15Phone as the searched column.
                    bool ischeckContain = Checkc16phoneExist(dbCmd);
                    foreach (CallHistoryModel thisCallHistItem in callHistoryList)
                    {
                        // The builder is reused across rows, so it is cleared first to keep one
                        // query per row.
                        sbSql.Clear();
                        if (!String.IsNullOrEmpty(thisCallHistItem.Address))
                        {
                            if (!isExistFullTableName)
                            {
                                sbSql.Append("select ROWID, First as c0First,Last as c1last,Middle as c2Middle from ABMultiValue,ABPerson where value like ");
                                sbSql.Append("@address");
                                sbSql.Append(" and ABMultiValue.record_id=ABPerson.ROWID");
                            }
                            else
                            {
                                if (ischeckContain)
                                {
                                    sbSql.Append("select docid, c0First,c1last,c2Middle from ABPersonFullTextSearch_content where c16Phone like ");
                                }
                                else
                                {
                                    sbSql.Append("select docid, c0First,c1last,c2Middle from ABPersonFullTextSearch_content where c15Phone like ");
                                }
                                sbSql.Append("@address");
                            }

                            try
                            {
                                dbCmd.CommandText = sbSql.ToString();
                                dbCmd.Parameters.Clear();
                                // Parameters are cleared so only one @address exists; the address
                                // is trimmed and wrapped in % wildcards, so 5551234 also matches a
                                // stored +15551234.
                                dbCmd.Parameters.AddWithValue("@address", "%" + thisCallHistItem.Address.Trim() + "%");
                                using (SQLiteDataReader dbData = dbCmd.ExecuteReader())
                                {
                                    if (dbData != null)
                                    {
                                        // Only the first matching row is used; any further matches
                                        // are ignored.
                                        if (dbData.Read())
                                        {
                                            // rowId starts at -1 and is replaced from the key
                                            // column, so the name columns are read only after a
                                            // key was obtained.
                                            int rowId = -1;
                                            if (!isExistFullTableName)
                                            {
                                                rowId = Convert.ToInt32(dbData["ROWID"]);
                                            }
                                            else
                                            {
                                                rowId = Convert.ToInt32(dbData["docid"]);
                                            }

                                            if (rowId != -1)
                                            {
                                                // These checks compare with C# null, so a database
                                                // NULL arrives as DBNull and becomes an empty string
                                                // through ToString.
                                                string firstCharText = dbData["c0First"] != null ? dbData["c0First"].ToString() : "";
                                                string lastCharText = dbData["c1last"] != null ? dbData["c1last"].ToString() : "";
                                                string middleCharText = dbData["c2Middle"] != null ? dbData["c2Middle"].ToString() : "";

                                                string nameText = "";
                                                // First and last are joined with a space and the
                                                // result trimmed, so a contact with only a last name
                                                // gets no leading space; the middle name is used
                                                // only when both are empty.
                                                if (!String.IsNullOrEmpty(firstCharText) || !String.IsNullOrEmpty(lastCharText))
                                                {
                                                    nameText = firstCharText + " " + lastCharText;
                                                }
                                                else if (!String.IsNullOrEmpty(middleCharText))
                                                {
                                                    nameText = middleCharText;
                                                }
                                                thisCallHistItem.Name = nameText.Trim();
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed lookup is logged for that address and the loop
                                // continues with the next row.
                                LogMessager.WriteInfo(string.Format("match call:{0} contact failed.Message:{1},Stack:{2}", thisCallHistItem.Address, ex.Message, ex.StackTrace));
                            }

                            // Rows with no match, or whose contact has no name parts, fall back to
                            // the address.
                            if (string.IsNullOrEmpty(thisCallHistItem.Name))
                            {
                                thisCallHistItem.Name = thisCallHistItem.Address;
                            }
                        }
                    }
                }
            
        }

        #region private methods

        /// <summary>
        /// Opens the contact database.
        /// </summary>
        /// <returns></returns>
        private bool OpenContactDBCon()
        {
            // Returns false without touching the field when the path is empty or the file missing;
            // if Open throws, the new connection is disposed and the field set to null, so
            // CheckImageTableExist sees no connection.
            bool result = false;
            if (string.IsNullOrEmpty(_contactdbPath))
            {
                return false;
            }
            if (!File.Exists(_contactdbPath))
            {
                return false;
            }
            try
            {
                // Version=3 in the connection string asks System.Data.SQLite for the SQLite 3
                // format.
                contactdbConnection = new SQLiteConnection("Data Source=" + _contactdbPath + ";Version=3;");
                contactdbConnection.Open();
                result = true;
            }
            catch
            {
                contactdbConnection.Dispose();
                contactdbConnection = null;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Closes the contact database.
        /// </summary>
        private void CloseContactDBCon()
        {
            // The field keeps its reference after disposal; OpenContactDBCon replaces it on the
            // next open.
            if (contactdbConnection != null)
            {
                contactdbConnection.Close();
                contactdbConnection.Dispose();
            }
        }

        /// <summary>
        /// Checks the table exist.
        /// </summary>
        /// <param name="tableName">name of the table.</param>
        /// <returns></returns>
        private bool CheckImageTableExist(string tableName)
        {
            // Returns false when no contact connection exists. The table name is concatenated into
            // the LIKE pattern, and a null from ExecuteScalar, meaning no matching row, is the
            // absent result.
            if (contactdbConnection == null)
            {
                return false;
            }
            bool isExist = false;
            StringBuilder sbQuerySql = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like '%");
            sbQuerySql.Append(tableName);
            sbQuerySql.Append("%'");
            using (SQLiteCommand cmd = new SQLiteCommand(sbQuerySql.ToString(), contactdbConnection))
            {
                if (cmd.ExecuteScalar() != null)
                {
                    isExist = true;
                }
            }
            return isExist;
        }

        /// <summary>
        /// Checks the is exist c16phone.
        /// </summary>
        /// <param name="sourceCmd">The source command.</param>
        /// <returns></returns>
        private bool Checkc16phoneExist(SQLiteCommand sourceCmd)
        {
            // Looks for the full-text content table whose stored CREATE statement mentions
            // c16phone; SQLite LIKE ignores ASCII case, so a column declared c16Phone matches. A
            // null scalar means the table or column is absent, and the caller then searches
            // c15Phone.
            string queryColumnSql = "select name from sqlite_master where name = 'ABPersonFullTextSearch_content' and sql like '%c16phone%'";
            sourceCmd.CommandText = queryColumnSql;
            if (sourceCmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }
        #endregion


        /// <summary>
        /// query compare data from device.
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseDelData()
        {
            // Recovers deleted call rows. QueryCareTableModel must succeed first because it fills
            // tableName, careColumnArray, careLen and tableDelModels, which both the recovery call
            // and the JSON callbacks read. The method returns the recovery call's result, or false
            // when that setup failed.
            if (CallHistoryDelItemList == null)
            {
                CallHistoryDelItemList = new List<CallHistoryModel>();
            }
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query callhistory deleted datas.");
            bool result = false;
            if (QueryCareTableModel())
            {
                DelDataSingleStand instence = DelDataSingleStand.CreateInstence();
                // The layout choice follows the target major, 8 and above meaning ZCALLRECORD.
                // With no version known, it follows the table chosen by QueryCareTableModel.
                if (_version != null ? _version.Major >= 8 : this.tableName == "ZCALLRECORD")
                {
                    // The ZCALLRECORD callback maps columns onto CallHistoryModel and sets
                    // CallingType with GetCallHistoryNewFlags.
                    result = instence.QueryDelData(dbPath, this.tableName, new DelDataSingleStand.GetJson(GetNewCallResultJson), careColumnArray, careLen);
                }
                else
                {
                    // The call-table callback instead derives CallingType from flags and duration.
                    result = instence.QueryDelData(dbPath, this.tableName, new DelDataSingleStand.GetJson(GetLowCallResultJson), careColumnArray, careLen);
                }
            }
            return result;
        }

        /// <summary>
        /// get json string.
        /// </summary>
        /// <param name="jsonString"></param>
        internal void GetNewCallResultJson(string jsonString)
        {
            // Parses a JSON map of row key to recovered columns and builds one deleted
            // CallHistoryModel per row; an empty payload adds nothing.
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }
            //query all columns.
            DelDataSingleStand singleInstence = DelDataSingleStand.CreateInstence();
            // Each key is one recovered row; its list holds Column entries identified by
            // columnIndex, matched below against the Cid of each column model from
            // QueryCareTableModel.
            Dictionary<string, List<Column>> jsonDictionary = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString); 
            foreach (string rowKeyText in jsonDictionary.Keys)
            {
 
                //Check Thread state
                CheckSuspendThread();
                //user click cancel button,then skip analysis.
                if (IsSkip)
                {
                    break;
                }
                List<Column> columnItems = jsonDictionary[rowKeyText];
                // Each row has its own try, so a row that throws, such as one whose Address stayed
                // null and fails at Replace, is logged and skipped while later rows continue.
                try
                {
                    CallHistoryModel callItem = new CallHistoryModel();
                    callItem.IsDeleteData = true;
                    foreach (TableModel columnItem in this.tableDelModels)
                    {
                        // A column missing from the recovered row is skipped, leaving that
                        // property at its default.
                        Column thisData = columnItems.Find(t => t.columnIndex == columnItem.Cid);
                        if (thisData != null)
                        {
                            // DelDataSingleStand turns the hex text into a value; the reflection
                            // below decides which property receives it.
                            object thisValue = singleInstence.ConvertColumnHexTextToObject(thisData);
                            // The properties field is refilled for every column with the public
                            // instance properties of the model.
                            properties = callItem.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

                            foreach (var propertyItem in properties)
                            {
                                PropertyMappingAttribute[] attributes =
                                    propertyItem.GetCustomAttributes(typeof(PropertyMappingAttribute), true) as PropertyMappingAttribute[];

                                // A property is a target when its first PropertyMappingAttribute
                                // MatchName contains the column name, both lower-cased.
                                // Containment, not equality, decides, so the column date would
                                // also match a MatchName of zdate; the first such property in
                                // reflection order wins.
                                if (attributes == null || attributes.Count() == 0
                                    || string.IsNullOrEmpty(attributes[0].MatchName)
                                    || !attributes[0].MatchName.ToLower().Contains(columnItem.Name.ToLower()))
                                {
                                    continue;
                                }

                                try
                                {
                                    // The value is assigned only when its type fits the property;
                                    // strings pass through CommonTool.FilterTextContent first.
                                    if (singleInstence.CheckPropertyTypeIsEqual(propertyItem, thisValue))
                                    {
                                        if (propertyItem.PropertyType.Name.ToLower() == "string")
                                        {
                                            thisValue = CommonTool.FilterTextContent(thisValue.ToString());
                                        }
                                        propertyItem.SetValue(callItem, thisValue, null);
                                    }
                                    // The search stops at the first attribute match whether or not
                                    // a value was assigned, so each column fills at most one
                                    // property.
                                    break;

                                }
                                catch
                                {
                                    // A failed assignment also ends the search for this column,
                                    // without logging.
                                    break;
                                }
                            }

                        }//end if current property
                    }

                    // Dashes become spaces and the ends are trimmed, so 555-1234 becomes 555 1234;
                    // an address that is empty afterwards drops the row.
                    callItem.Address = callItem.Address.Replace('-', ' ').Trim();
                    if (string.IsNullOrEmpty(callItem.Address))
                    {
                        callItem = null;
                        continue;
                    }

                    //adapt when device ios version is 9
                    if (callItem.Date < 0.01)
                    {
                        // A date below 0.01, including the 0 left when no date column was
                        // recovered, is replaced with the value from
                        // Tools.ConvertCurrentToHightTime.
                        callItem.Date = Tools.ConvertCurrentToHightTime();
                    }

                    //match compare name.
                    if (string.IsNullOrEmpty(callItem.Name))
                    {
                        // Name is filled only if mapping set it; otherwise it takes the address
                        // until MatchingContactName runs.
                        callItem.Name = callItem.Address;
                    }



                    //get calling type
                    GetCallHistoryNewFlags(callItem) ;

                    // Rows are appended as they are built, so a cancel partway through a payload
                    // keeps the rows already parsed.
                    CallHistoryDelItemList.Add(callItem);
                    if (AnalysisProgressEvent != null)
                    {
                        AnalysisProgressEvent(callItem);
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Get contact object failed.Message:" + ex.ToString());
                }
            }
            LogMessager.WriteInfo("Get deleted CallHistory data count:" + CallHistoryDelItemList.Count);
        }

        /// <summary>
        /// Same row-building loop as GetNewCallResultJson for the call-table layout, with three
        /// differences: face_time_data uses the extra conversion flag, dashes are kept in the
        /// address, and there is no per-row try, so an exception leaves the loop and propagates out
        /// of the callback.
        /// </summary>
        internal void GetLowCallResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }
            //query all columns.
            DelDataSingleStand singleInstence = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> jsonDictionary = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            foreach (string rowKeyText in jsonDictionary.Keys)
            {
                //Check Thread state
                CheckSuspendThread();
                //user click cancel button,then skip analysis.
                if (IsSkip)
                {
                    break;
                }
                List<Column> columnItems = jsonDictionary[rowKeyText];
                CallHistoryModel callItem = new CallHistoryModel();
                callItem.IsDeleteData = true;

                foreach (TableModel columnItem in this.tableDelModels)
                {
                    Column thisData = columnItems.Find(t => t.columnIndex == columnItem.Cid);
                    if (thisData != null)
                    {
                        object thisValue = null;
                        // face_time_data is the BLOB column of this layout, so it alone is
                        // converted with the extra flag.
                        if (columnItem.Name == "face_time_data")
                        {
                            thisValue = singleInstence.ConvertColumnHexTextToObject(thisData, true);
                        }
                        else
                        {
                            thisValue = singleInstence.ConvertColumnHexTextToObject(thisData);
                        }
                        properties = callItem.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

                        foreach (var propertyItem in properties)
                        {
                            PropertyMappingAttribute[] attributes =
                                propertyItem.GetCustomAttributes(typeof(PropertyMappingAttribute), true) as PropertyMappingAttribute[];

                            if (attributes == null || attributes.Count() == 0
                                || string.IsNullOrEmpty(attributes[0].MatchName)
                                || !attributes[0].MatchName.ToLower().Contains(columnItem.Name.ToLower()))
                            {
                                continue;
                            }

                            try
                            {
                                if (singleInstence.CheckPropertyTypeIsEqual(propertyItem, thisValue))
                                {
                                    if (propertyItem.PropertyType.Name.ToLower() == "string")
                                    {
                                        thisValue = CommonTool.FilterTextContent(thisValue.ToString());
                                    }
                                    propertyItem.SetValue(callItem, thisValue, null);
                                }
                                break;

                            }
                            catch
                            {
                                break;
                            }
                        }

                    }//end if current property
                }


                // A row whose address was not recovered, or came back empty, is dropped.
                if (string.IsNullOrEmpty(callItem.Address))
                {
                    callItem = null;
                    continue;
                }

                //adapt when device ios version is 9
                if (callItem.Date < 0.01)
                {
                    // Missing dates take the value from the call-table helper rather than the
                    // ZCALLRECORD one.
                    callItem.Date = Tools.ConvertCurrentToLowTime();
                }


                //get calling type
                GetCallingHistroyFlags(callItem);

                //match compare name.
                if (string.IsNullOrEmpty(callItem.Name))
                {
                    callItem.Name = callItem.Address;
                }

                CallHistoryDelItemList.Add(callItem);
                if (AnalysisProgressEvent != null)
                {
                    AnalysisProgressEvent(callItem);
                }
            }
            LogMessager.WriteInfo("Get deleted CallHistory data count:" + CallHistoryDelItemList.Count);
        }

        /// <summary>
        /// query simplify data.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T QueryCompareSimplifyData<T>()
        {
            // This class produces no simplified compare data and returns the default of T.
            return default(T);
        }
        /// <summary>
        /// query sql string model.
        /// </summary>
        /// <returns></returns>
        public override bool QueryCareTableModel()
        {
            // Prepares the deleted-data scan: opens the target database, picks ZCALLRECORD or call
            // by version (major 8 and up) or, with no version, by whether ZCALLRECORD exists,
            // stores the address column's index through CreateCareColumn, and looks up indexes for
            // the wider column list. Returns false when the database cannot be opened or when,
            // after the address column is found, the wider list yields no indexes.
            bool isSuccess = true;
            if (OpenDBCon(dbPath, true))
            {
                List<string> careColumns = new List<String>();
                //for Compare Device
                if (_version != null ? _version.Major >= 8 : CheckTableExist("ZCALLRECORD"))
                {
                    // Only the address column goes to CreateCareColumn, so careColumnArray and
                    // careLen describe just that column.
                    careColumns.Add("zaddress");
                    // tableName is a base-class field that CreateCareColumn and
                    // QueryDataBaseDelData both read, so it must be set before either runs.
                    tableName = "ZCALLRECORD";
                    if (CreateCareColumn(careColumns))
                    {
                        //query support column name and column index
                        List<string> careColumn = new List<string>();
                        careColumn.Add("zaddress");
                        careColumn.Add("zdate");
                        careColumn.Add("zduration");
                        careColumn.Add("zcalltype");
                        careColumn.Add("ziso_country_code");
                        careColumn.Add("zanswered");
                        careColumn.Add("zoriginated");
                        careColumn.Add("zface_time_data");
                        careColumn.Add("zlocation");
                        careColumn.Add("zread");
                        // tableDelModels pairs the listed columns with their indexes; the JSON
                        // callbacks match recovered columns against these Cid values.
                        tableDelModels = QueryTableColumnIndex(careColumn, this.tableName);
                        if (tableDelModels == null || tableDelModels.Count == 0)
                        {
                            isSuccess = false;
                        }
                    }
                }
                else
                {
                    careColumns.Add("address");
                    tableName = "call";
                    if (CreateCareColumn(careColumns))
                    {
                        //query support column name and column index
                        List<string> careColumn = new List<string>();
                        careColumn.Add("address");
                        careColumn.Add("date");
                        careColumn.Add("duration");
                        careColumn.Add("country_code");
                        careColumn.Add("flags");
                        careColumn.Add("id");
                        careColumn.Add("face_time_data");
                        careColumn.Add("read");
                        tableDelModels = QueryTableColumnIndex(careColumn, this.tableName);
                        if (tableDelModels == null || tableDelModels.Count == 0)
                        {
                            isSuccess = false;
                        }
                    }
                }
                // The connection is closed before returning; the recovery call is handed dbPath
                // rather than this connection.
                CloseDBCon(true);
                return isSuccess;
            }

            return false;
        }

        /// <summary>
        /// create care column array.
        /// </summary>
        private bool CreateCareColumn(List<string> careColumn)
        {
            // Stores the indexes found for the given column names in careColumnArray and their
            // count in careLen. Example: if zaddress is column 11 of ZCALLRECORD, the array
            // becomes [11] and careLen 1. Returns false for an empty name list or when none of the
            // names is found, leaving both fields unchanged.
            if (careColumn == null || careColumn.Count == 0)
            {
                return false;
            }
            //query support column name and column index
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

        /// <summary>
        /// get compare backup data information.
        /// </summary>
        /// <param name="sourceVersion"></param>
        /// <param name="sourcebackupPath"></param>
        /// <returns></returns>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            // Chooses the source call database by source major version and builds its path. For
            // major 10 and up the file sits in a subfolder named after the first two characters of
            // the key, so a key beginning ab resolves to backup/ab/key; majors 8 and 9 and all
            // older versions use a flat path. The file's existence is not checked, and a null
            // sourceVersion throws at the first major test.
            LogMessager.WriteInfo("---------Get callhistory backup info----------");
            // Kept for InsertRecoverData and the deleted-row inserts, which compare it with the
            // target version.
            _sourceVersion = sourceVersion;
            bool isOK = false;
            //choose datebase by source device version.
            if (_sourceVersion.Major >= 8)
            {
                sourcedbKeyName = "5a4935c78a5255723f707230a451d79c540d2741";
                if(_sourceVersion.Major >= 10)
                {
                    //add current reason is ios 10.0 version changed.
                    string subTopFolder = Path.Combine(sourcebackupPath, sourcedbKeyName.Substring(0, 2));
                    sourceDBPath = Path.Combine(subTopFolder, sourcedbKeyName);
                }
                else
                {
                    sourceDBPath = Path.Combine(sourcebackupPath, sourcedbKeyName);
                }
                
                if (!string.IsNullOrEmpty(sourceDBPath))
                {
                    isOK = true;
                }
            }
            else
            {
                sourcedbKeyName = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
                sourceDBPath = Path.Combine(sourcebackupPath, sourcedbKeyName);
                if (!string.IsNullOrEmpty(sourceDBPath))
                {
                    isOK = true;
                }
            }
            return isOK;
        }
        #region public methods

        /// <summary>
        /// insert compare callhistory dates.
        /// </summary>
        /// <param name="keyList"></param>
        public void InsertRecoverData(List<int> keyList)
        {
            // Copies the source rows whose keys are given into the target database. The keys are
            // Z_PK values for a source of major 8 or above and ROWID values for older sources,
            // matching the WHERE clause of the merge method chosen below.
            LogMessager.WriteInfo("InsertRecoverData method,start insert compare callhistory .");
            List<int> sourceTableKeyList = keyList;
            // The false flag opens sourceConnection and the true flag dbConnection, the two
            // connections the commands below use. The source is closed by the final
            // CloseDBCon(false) whether or not the target opened.
            if (OpenDBCon(sourceDBPath, false))
            {
                if (OpenDBCon(dbPath, true))
                {
                    // Every target write goes through one transaction on the target connection;
                    // the source command only reads.
                    using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConnection))
                    using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                    using (SQLiteTransaction trans = targetCmd.Connection.BeginTransaction())
                    {
                        bool isRolledBack = false;
                        // Four merge paths come from the two majors with 8 as the split: source 9
                        // to target 12 uses high-to-high, 9 to 7 high-to-low, 7 to 9 low-to-high,
                        // and 6 to 5 low-to-low. A null target version throws inside this try and
                        // rolls the transaction back.
                        try
                        {
                            //choose merge methods by different versions.
                            if (_sourceVersion.Major >= 8)
                            {
                                if (_version.Major >= 8)
                                {
                                    MergeCallHistoryHightToHight(sourceCmd, targetCmd, sourceTableKeyList);
                                }
                                else
                                {
                                    MergeCallHistoryHightToLow(sourceCmd, targetCmd, sourceTableKeyList);
                                }
                            }
                            else
                            {
                                if (_version.Major >= 8)
                                {
                                    MergeCallHistoryLowToHight(sourceCmd, targetCmd, sourceTableKeyList);
                                }
                                else
                                {
                                    MergeCallHistoryLowToLow(sourceCmd, targetCmd, sourceTableKeyList);
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            // SuccessCount is zeroed so a rolled-back merge reports nothing
                            // inserted; RepeatCount keeps what it had counted.
                            SuccessCount = 0;
                            LogMessager.WriteInfo("----Error----:Merge insert CallHistory error:" + ex.StackTrace.ToString() + ex.Message);
                            trans.Rollback();
                            isRolledBack = true;
                        }
                        // Commit runs only when the catch above has not called Rollback. The
                        // merge methods catch their own exceptions, so this outer catch only sees
                        // failures raised outside their try blocks.
                        if (!isRolledBack)
                        {
                            trans.Commit();
                        }
                    }
                }
                // The target is closed only if it opened; the source close below runs in every
                // case.
                CloseDBCon(true);
            }
            CloseDBCon(false);
            LogMessager.WriteInfo("InsertRecoverData method,insert compare callhistory end .");
        }
        #endregion

        #region private methods

        #region Merge hight to hight
        /// <summary>
        /// Merges the call history (hight to hight).
        /// </summary>
        /// <param name="sourceCmd">The source command.</param>
        /// <param name="targetCmd">The target command.</param>
        /// <param name="sourceTableKeyList">The source table key list.</param>
        private void MergeCallHistoryHightToHight(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, List<int> sourceTableKeyList)
        {
            // Copies ZCALLRECORD rows by Z_PK between two newer-layout databases. Rows whose
            // ZUNIQUE_ID is already in the target are counted in RepeatCount and skipped; the rest
            // are inserted with the INSERT form matching the target, and for major 12 and up a
            // ZHANDLE row and link row follow each insert. At the end the CallRecord counter in
            // Z_PRIMARYKEY is raised to the new maximum Z_PK.
            LogMessager.WriteInfo("MergeCallHistoryHightToHight method start insert call data.");
            // INSERT form for targets of major 10 and up, which adds ZCALL_CATEGORY, ZHANDLE_TYPE
            // and ZSERVICE_PROVIDER.
            string orderSql = "insert into zcallrecord( Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZFACE_TIME_DATA,ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE,ZLOCATION, ZNAME, ZUNIQUE_ID,ZCALL_CATEGORY,ZHANDLE_TYPE,ZSERVICE_PROVIDER)\r\n                                                                     values( @Z_ENT, @Z_OPT, @ZANSWERED, @ZCALLTYPE, @ZDISCONNECTED_CAUSE, @ZNUMBER_AVAILABILITY, @ZORIGINATED, @ZREAD, @ZDATE, @ZFACE_TIME_DATA,@ZDURATION, @ZADDRESS, @ZISO_COUNTRY_CODE,@ZLOCATION, @ZNAME, @ZUNIQUE_ID,@ZCALL_CATEGORY,@ZHANDLE_TYPE,@ZSERVICE_PROVIDER)";
            // Source query for sources above 9.0.0, which include ZLOCATION. Both source queries
            // keep ZCALLTYPE at ordinal 3 and ZDATE at ordinal 8, which the ordinal reads below
            // rely on.
            string sourceQuerySql ="SELECT  Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZFACE_TIME_DATA,ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE,ZLOCATION, ZNAME, ZUNIQUE_ID FROM ZCALLRECORD where z_pk=@z_pk";
            // INSERT form for targets above 9.0.0 but below major 10: ZLOCATION is present, the
            // three newer columns are not.
            string lowsql1 = "insert into zcallrecord( Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZFACE_TIME_DATA,ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE,ZLOCATION, ZNAME, ZUNIQUE_ID)\r\n                                                                     values( @Z_ENT, @Z_OPT, @ZANSWERED, @ZCALLTYPE, @ZDISCONNECTED_CAUSE, @ZNUMBER_AVAILABILITY, @ZORIGINATED, @ZREAD, @ZDATE, @ZFACE_TIME_DATA,@ZDURATION, @ZADDRESS, @ZISO_COUNTRY_CODE,@ZLOCATION, @ZNAME, @ZUNIQUE_ID)";
            string sourcelowsql1 = "SELECT  Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZFACE_TIME_DATA,ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID FROM ZCALLRECORD where z_pk=@z_pk";
            // INSERT form for targets of 9.0.0 and below, without ZLOCATION.
            string lowsql2 = "insert into zcallrecord( Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZFACE_TIME_DATA,ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID)\r\n                                                                     values( @Z_ENT, @Z_OPT, @ZANSWERED, @ZCALLTYPE, @ZDISCONNECTED_CAUSE, @ZNUMBER_AVAILABILITY, @ZORIGINATED, @ZREAD, @ZDATE, @ZFACE_TIME_DATA,@ZDURATION, @ZADDRESS, @ZISO_COUNTRY_CODE, @ZNAME, @ZUNIQUE_ID)";
            try
            {
                foreach(int thisItem in sourceTableKeyList)
                {
                    // Sources above 9.0.0 are read with ZLOCATION; 9.0.0 itself takes the narrower
                    // query.
                    if (_sourceVersion > new Version("9.0.0"))
                    {
                        sourceCmd.CommandText = sourceQuerySql;

                    }
                    else
                    {
                        sourceCmd.CommandText = sourcelowsql1;

                    }
                    try
                    {
                        sourceCmd.Parameters.AddWithValue("@z_pk", thisItem);
                        using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                //check time & number duplication
                                string checkSql = "select z_pk from ZCALLRECORD where ZUNIQUE_ID = @CheckUniqueId";
                                // Duplicates are found only by ZUNIQUE_ID. A NULL id reaches the
                                // parameter as an empty string, because DBNull is not null and its
                                // ToString is empty.
                                targetCmd.CommandText = checkSql;
                                targetCmd.Parameters.AddWithValue("@CheckUniqueId", reader["ZUNIQUE_ID"]?.ToString());
                                int checkResult = 0;
                                using (SQLiteDataReader tempReader = targetCmd.ExecuteReader())
                                {
                                    if (tempReader.Read())
                                    {
                                        // A found row with a NULL z_pk counts as no duplicate,
                                        // since checkResult stays 0.
                                        checkResult = tempReader["z_pk"] != DBNull.Value ? Convert.ToInt32(tempReader["z_pk"]) : 0;
                                    }
                                }
                                if (checkResult != 0)
                                {
                                    RepeatCount += 1;
                                    continue;
                                }

                                //switch insert sql string.
                                if (_version.Major >= 10)
                                {
                                    // The INSERT form follows the target: major 10 and up, then
                                    // above 9.0.0, then the narrow form; a target of 9.3 uses the
                                    // ZLOCATION form.
                                    targetCmd.CommandText = orderSql;
                                }
                                else
                                {
                                    if (_version > new Version("9.0.0"))
                                    {
                                        targetCmd.CommandText = lowsql1;

                                    }
                                    else
                                    {
                                        targetCmd.CommandText = lowsql2;

                                    }
                                }

                                //special column action.
                                int ZCalltype = reader.GetInt32(3);
                                // The call type read by ordinal 3 is kept to choose the provider
                                // and category for targets of major 10 and up.
                                targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                                targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                                targetCmd.Parameters.AddWithValue("@ZANSWERED", reader["ZANSWERED"]);
                                targetCmd.Parameters.AddWithValue("@ZCALLTYPE", reader["ZCALLTYPE"]);
                                targetCmd.Parameters.AddWithValue("@ZDISCONNECTED_CAUSE", reader["ZDISCONNECTED_CAUSE"]);
                                targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", reader["ZFACE_TIME_DATA"]);
                                targetCmd.Parameters.AddWithValue("@ZNUMBER_AVAILABILITY", reader["ZNUMBER_AVAILABILITY"]);
                                targetCmd.Parameters.AddWithValue("@ZORIGINATED", reader["ZORIGINATED"]);
                                targetCmd.Parameters.AddWithValue("@ZREAD", reader["ZREAD"]);
                                // A date of zero or less, including NULL, is written as NULL
                                // instead of 0.
                                double callHistoryDateNum = reader.IsDBNull(8) ? 0 : reader.GetDouble(8);
                                if (callHistoryDateNum > 0)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZDATE", callHistoryDateNum);

                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZDATE", DBNull.Value);
                                }

                                targetCmd.Parameters.AddWithValue("@ZDURATION", reader["ZDURATION"]);

                                string callPhoneNumber = "";
                                // ZADDRESS storage differs by major: a major-8 target gets text
                                // decoded from a newer source's bytes, a major-8 source going to 9
                                // or above is written as bytes, and other pairs copy the value
                                // unchanged. callPhoneNumber ends as text in every branch for the
                                // ZHANDLE insert.
                                if (_version.Major == 8 && _sourceVersion.Major >= 9)
                                {
                                    callPhoneNumber = Encoding.Default.GetString(reader["ZADDRESS"] as byte[]);
                                    targetCmd.Parameters.AddWithValue("@ZADDRESS", callPhoneNumber);
                                }
                                else if (_version.Major >= 9 && _sourceVersion.Major == 8)
                                {
                                    callPhoneNumber = reader["ZADDRESS"].ToString();
                                    targetCmd.Parameters.AddWithValue("@ZADDRESS", Encoding.Default.GetBytes(callPhoneNumber));
                                }
                                else
                                {
                                    callPhoneNumber = reader["ZADDRESS"] is byte[] ? Encoding.Default.GetString(reader["ZADDRESS"] as byte[]) : reader["ZADDRESS"].ToString();
                                    targetCmd.Parameters.AddWithValue("@ZADDRESS", reader["ZADDRESS"]);
                                }
                                
                                targetCmd.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", reader["ZISO_COUNTRY_CODE"]);

                                //current version support.
                                if (_version > new  Version("9.0.0") && _sourceVersion > new Version("9.0.0"))
                                {
                                    // ZLOCATION is bound only when the target form has it (target
                                    // above 9.0.0): copied when the source also has it, NULL
                                    // otherwise.
                                    targetCmd.Parameters.AddWithValue("@ZLOCATION", reader["ZLOCATION"]);
                                }
                                else if (_version > new Version("9.0.0") && _sourceVersion <= new Version("9.0.0"))
                                {
                                    targetCmd.Parameters.AddWithValue("@ZLOCATION", DBNull.Value);
                                }

                                targetCmd.Parameters.AddWithValue("@ZNAME", reader["ZNAME"]);
                                targetCmd.Parameters.AddWithValue("@ZUNIQUE_ID", reader["ZUNIQUE_ID"]);

                                // Targets of major 10 and up need three extra values: call type 8
                                // gets the FaceTime provider string and category 2, any other type
                                // the Telephony string and category 1, and handle type is 2 in
                                // both cases.
                                if (_version.Major >= 10)
                                {
                                    if (ZCalltype== 8)
                                    {
                                        targetCmd.Parameters.AddWithValue("@ZSERVICE_PROVIDER", "com.apple.FaceTime");
                                        targetCmd.Parameters.AddWithValue("@ZCALL_CATEGORY", 2);
                                    }
                                    else
                                    {
                                        targetCmd.Parameters.AddWithValue("@ZSERVICE_PROVIDER", "com.apple.Telephony");
                                        targetCmd.Parameters.AddWithValue("@ZCALL_CATEGORY", 1);
                                    }
                                    targetCmd.Parameters.AddWithValue("@ZHANDLE_TYPE", 2);
                                }

                                // SuccessCount counts inserts that changed a row; the ZHANDLE
                                // insert follows at once so InsertZ2REMOTEPARTICIPANTHANDLES can
                                // pair the newest call record with the newest handle.
                                if (targetCmd.ExecuteNonQuery() > 0)
                                {
                                    SuccessCount++;
                                    if (_version.Major >= 12)
                                    {
                                        InsertZHANDLERecords(targetCmd, callPhoneNumber);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A failure on one key is logged and the loop moves on; inserts already
                        // made stay inside the transaction.
                        LogMessager.WriteInfo(string.Format("insert callhistory id {0} failed.", thisItem));
                        continue;
                    }
                }
                // CallRecord is the Z_NAME of the counter row for ZCALLRECORD, the same name used
                // for the Z_ENT lookups in the other insert paths.
                string tableName = "CallRecord";
                // Run once after all keys, this keeps Z_MAX equal to the highest Z_PK now in
                // ZCALLRECORD.
                targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=(select max(Z_PK) from ZCALLRECORD) where Z_NAME=@Z_NAME";
                targetCmd.Parameters.AddWithValue("@Z_NAME", tableName);
                targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("----Error----:Merge insert CallHistory Hight To Hight error:" + ex.StackTrace.ToString() + ex.Message);
            }
        }

        #endregion

        #region Merge hight to low
        /// <summary>
        /// Merges the call history (hight to low).
        /// </summary>
        /// <param name="sourceCmd">The source command.</param>
        /// <param name="targetCmd">The target command.</param>
        /// <param name="sourceTableKeyList">The source table key list.</param>
        private void MergeCallHistoryHightToLow(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, List<int> sourceTableKeyList)
        {
            // Copies newer-layout ZCALLRECORD rows into an older call table, converting address,
            // date, flags, country code and face-time data to the older forms and writing -1 as
            // the contact id. After all rows UpdateCallId relinks ids by the last four characters
            // of each number.
            LogMessager.WriteInfo("MergeCallHistoryHightToLow method start insert call data.");
            string sourceQuerySql = "SELECT  Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZFACE_TIME_DATA,ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID FROM ZCALLRECORD where z_pk=@z_pk";
            string targetsql = "insert into call( address, date, duration, flags, id, name, country_code, network_code, read, assisted,face_time_data,answered) \r\n                                        values( @address, @date, @duration, @flags, @id, @name, @country_code, @network_code, @read, @assisted,@face_time_data,  @answered )";
            string targetsql1 = "insert into call( address, date, duration, flags, id, name, country_code, network_code, read, assisted,face_time_data) \r\n                                        values( @address, @date, @duration, @flags, @id, @name, @country_code, @network_code, @read, @assisted,@face_time_data)";
            string targetsql2 = "insert into call( address, date, duration, flags, id, name, country_code, network_code) \r\n                                        values( @address, @date, @duration, @flags, @id, @name, @country_code, @network_code)";
            // Both command texts are set once before the loop because neither depends on the row.
            sourceCmd.CommandText = sourceQuerySql;
            //switch insert sql string.
            if (_version > new Version("7.0"))
            {
                // Targets above 7.0 get the form with answered, 6.0 through 7.0 the form without
                // it, and major 5 the narrow form without read, assisted and face_time_data.
                targetCmd.CommandText = targetsql;
            }
            if ((_version >= new Version("6.0")) && (_version <= new Version("7.0")))
            {
                targetCmd.CommandText = targetsql1;
            }
            if (_version.Major == 5)
            {
                targetCmd.CommandText = targetsql2;
            }
            try
            {
                foreach (int thisItem in sourceTableKeyList)
                {
                    sourceCmd.Parameters.AddWithValue("@z_pk", thisItem);
                    using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (_sourceVersion.Major >= 9)
                            {
                                // Sources of major 9 and up store ZADDRESS as bytes, decoded here
                                // with the default code page; older sources store text.
                                targetCmd.Parameters.AddWithValue("@address", Encoding.Default.GetString(reader["ZADDRESS"] as byte[]));
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@address", reader["ZADDRESS"]);
                            }

                            // ZDATE is rounded to an integer before conversion; Convert.ToInt32
                            // rounds halves to even, so 100.5 becomes 100 and 101.5 becomes 102.
                            int date = Convert.ToInt32(reader.GetDouble(8));
                            targetCmd.Parameters.AddWithValue("@date", Tools.ConvertHightToLowTime(date));
                            targetCmd.Parameters.AddWithValue("@duration", reader["zduration"]);
                            int ZCallType = Convert.ToInt32(reader["ZCALLTYPE"]);
                            int answered = Convert.ToInt32(reader["zanswered"]);
                            int originated = Convert.ToInt32(reader["zoriginated"]);
                            if (_version.Major <= 6)
                            {
                                // Targets below 7 get the older flag values, 0x15 and 0x14 for
                                // call type 8 and 0x5 and 0x4 otherwise; major 7 uses 0x11, 0x10,
                                // 0x1 and 0x0 for the same cases. Only originated-without-answer
                                // and answered-incoming are mapped.
                                if (ZCallType == 8)
                                {
                                    if ((originated == 1) && (answered == 0))
                                    {
                                        targetCmd.Parameters.AddWithValue("@flags", 0x15);//canceled facetime call
                                    }
                                    else if ((originated == 0) && (answered == 1))
                                    {
                                        targetCmd.Parameters.AddWithValue("@flags", 0x14);//facetime call
                                    }
                                }
                                else//call History
                                {


                                    if ((originated == 1) && (answered == 0))
                                    {
                                        targetCmd.Parameters.AddWithValue("@flags", 0x5); //canceled call
                                    }
                                    else if ((originated == 0) && (answered == 1))  //incoming .outgoing call 
                                    {
                                        targetCmd.Parameters.AddWithValue("@flags", 0x4); //call
                                    }
                                }
                            }
                            else if (_version.Major == 7)
                            {
                                if (ZCallType == 8)
                                {
                                    if ((originated == 1) && (answered == 0))
                                    {
                                        targetCmd.Parameters.AddWithValue("@flags", 0x11);//canceled facetime call
                                    }
                                    else if ((originated == 0) && (answered == 1))
                                    {
                                        targetCmd.Parameters.AddWithValue("@flags", 0x10);//facetime call
                                    }
                                }
                                else//call History
                                {
                                    if ((originated == 1) && (answered == 0))
                                    {
                                        targetCmd.Parameters.AddWithValue("@flags", 0x1); //canceled call
                                    }
                                    else if ((originated == 0) && (answered == 1))  //incoming .outgoing call 
                                    {
                                        targetCmd.Parameters.AddWithValue("@flags", 0x0); //call
                                    }
                                }
                            }
                            // The contact id is -1 until UpdateCallId replaces it for rows whose
                            // number matches a contact.
                            targetCmd.Parameters.AddWithValue("@id", -1);
                            targetCmd.Parameters.AddWithValue("@name", reader["zname"]);
                            string countryCode = reader["ZISO_COUNTRY_CODE"].ToString(); ;
                            // The ISO code becomes the number the older table stores, so fr
                            // becomes 208 and an unlisted code 0.
                            int newCountryCode = ContryCodeHightToLow(countryCode);
                            targetCmd.Parameters.AddWithValue("@country_code", newCountryCode);
                            targetCmd.Parameters.AddWithValue("@network_code", "00");

                            //fix snapShot column diff.
                            if (_version.Major >= 6)
                            {
                                // Majors 6 and up have assisted, face_time_data and read; major 5
                                // gets none of them, matching the narrow INSERT form chosen above.
                                targetCmd.Parameters.AddWithValue("@assisted", 0);

                                if (reader["ZFACE_TIME_DATA"] != DBNull.Value)
                                {
                                    object faceTimeByte = reader["ZFACE_TIME_DATA"];
                                    // The integer face-time value becomes an eight-byte BLOB,
                                    // lowest byte first, through IntToByte.
                                    byte[] faceTimeBytes = IntToByte(Convert.ToInt32(faceTimeByte));
                                    targetCmd.Parameters.AddWithValue("@face_time_data", faceTimeBytes);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@face_time_data", DBNull.Value);
                                }
                                targetCmd.Parameters.AddWithValue("@read", reader["zread"]);


                            }
                            if (_version > new Version("7.0"))
                            {
                                // answered exists only above 7.0, the same test that chose the
                                // widest INSERT form.
                                targetCmd.Parameters.AddWithValue("@answered", answered);
                            }
                            if (targetCmd.ExecuteNonQuery() > 0)
                            {
                                SuccessCount++;
                            }
                        }
                    }
                }
                // Contact ids are resolved once after all inserts; UpdateCallId scans the whole
                // call table, not only the new rows.
                UpdateCallId(targetCmd);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("----Error----:Recover=> insert CallHistory Hight To Low failed. error:" + ex.StackTrace.ToString() + ex.Message);
            }
        }

        /// <summary>
        /// convert country code from hight to low version.
        /// </summary>
        /// <param name="contryCode"></param>
        /// <returns></returns>
        private int ContryCodeHightToLow(string contryCode)
        {
            // Maps six two-letter codes to the numbers the older layout stores. Matching is exact
            // and case-sensitive, so US or any code not listed gives 0. CountryCodeLowToHight
            // reverses these six pairs.
            int newCode = 0;
            if (contryCode == "cn")
            {
                newCode = 460;
            }
            else if (contryCode == "fr")
            {
                newCode = 208;
            }
            else if (contryCode == "de")
            {
                newCode = 262;
            }
            else if (contryCode == "us")
            {
                newCode = 310;
            }
            else if (contryCode == "es")
            {
                newCode = 214;
            }
            else if (contryCode == "jp")
            {
                newCode = 440;
            }
            else
            {
                newCode = 0;
            }
            return newCode;
        }
        #endregion

        #region Merge low to hight

        /// <summary>
        /// Merges the call history (low to hight).
        /// </summary>
        /// <param name="sourceCmd">The source command.</param>
        /// <param name="targetCmd">The target command.</param>
        /// <param name="sourceTableKeyList">The source table key list.</param>
        private void MergeCallHistoryLowToHight(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, List<int> sourceTableKeyList)
        {
            // Copies call-table rows by ROWID into a newer ZCALLRECORD table, rebuilding its
            // fields: Z_OPT from duration, ZORIGINATED and ZANSWERED from flags, ZCALLTYPE from
            // whether face_time_data is present, an ISO country code from the number, and a new
            // uppercase GUID as ZUNIQUE_ID. Unlike the high-to-high merge, no duplicate check is
            // made.
            LogMessager.WriteInfo("MergeCallHistoryLowToHight method start insert callhistory data.");
            string sql = "SELECT  address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress, answered FROM call where ROWID=@ROWID";
            string sql1 = "SELECT  address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress FROM call where ROWID=@ROWID";
            string sql2 = "SELECT  address, date, duration, flags, id, name, country_code, network_code FROM call where ROWID=@ROWID";
            string targetsql = "insert into ZCALLRECORD(Z_ENT,Z_OPT, ZANSWERED,ZCALLTYPE,ZADDRESS,ZDATE,ZDURATION,ZNUMBER_AVAILABILITY,ZORIGINATED,ZISO_COUNTRY_CODE,ZFACE_TIME_DATA,ZNAME,ZREAD,ZUNIQUE_ID)\r\n                                             values(@Z_ENT,@Z_OPT,@ZANSWERED,@ZCALLTYPE,@ZADDRESS,@ZDATE,@ZDURATION,@ZNUMBER_AVAILABILITY,@ZORIGINATED,@ZISO_COUNTRY_CODE,@ZFACE_TIME_DATA,@ZNAME,@ZREAD,@ZUNIQUE_ID)";
            string targetsql1 = "insert into zcallrecord( Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZFACE_TIME_DATA,ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID,ZCALL_CATEGORY,ZHANDLE_TYPE,ZSERVICE_PROVIDER)\r\n                                                                     values( @Z_ENT, @Z_OPT, @ZANSWERED, @ZCALLTYPE, @ZNUMBER_AVAILABILITY, @ZORIGINATED, @ZREAD, @ZDATE, @ZFACE_TIME_DATA,@ZDURATION, @ZADDRESS, @ZISO_COUNTRY_CODE, @ZNAME, @ZUNIQUE_ID,@ZCALL_CATEGORY,@ZHANDLE_TYPE,@ZSERVICE_PROVIDER)";
            // Z_ENT for call records is read once from Z_PRIMARYKEY before the loop and reused for
            // every inserted row.
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='CallRecord'";
            object z_ent = targetCmd.ExecuteScalar();
            try
            {
                foreach (int thisItem in sourceTableKeyList)
                {
                    if (_sourceVersion > new Version("7.0"))
                    {
                        // The source SELECT follows the same three bands as the older INSERT
                        // forms: above 7.0, 6.0 through 7.0, and major 5.
                        sourceCmd.CommandText = sql;
                    }
                    if ((_sourceVersion >= new Version("6.0")) && (_sourceVersion <= new Version("7.0")))
                    {
                        sourceCmd.CommandText = sql1;
                    }
                    if (_sourceVersion.Major == 5)
                    {
                        sourceCmd.CommandText = sql2;
                    }
                    sourceCmd.Parameters.AddWithValue("@ROWID", thisItem);
                    using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            //switch insert sql string.
                            if (_version.Major >= 10)
                            {
                                // Targets of major 10 and up use the form with category, handle
                                // type and provider.
                                targetCmd.CommandText = targetsql1;
                            }
                            else
                            {
                                targetCmd.CommandText = targetsql;
                            }
                            string callPhoneNumber = reader["address"].ToString();
                            targetCmd.Parameters.AddWithValue("@Z_ENT", z_ent);
                            // The newer table stores the address as default-code-page bytes, while
                            // callPhoneNumber keeps the text for ZHANDLE.
                            targetCmd.Parameters.AddWithValue("@ZADDRESS", Encoding.Default.GetBytes(callPhoneNumber));

                            double callHistoryDateNum = 0;
                            try
                            {
                                // A date that cannot be read as a double is logged and left at 0,
                                // which then writes NULL.
                                callHistoryDateNum = reader.GetDouble(1);
                            }
                            catch (Exception)
                            {
                                LogMessager.WriteInfo("Get callhistory date error.");
                            }

                            if (callHistoryDateNum > 0)
                            {
                                // Positive dates are converted with Tools.ConvertLowToHightTime
                                // before writing.
                                targetCmd.Parameters.AddWithValue("@ZDATE", Tools.ConvertLowToHightTime(callHistoryDateNum));

                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZDATE", DBNull.Value);
                            }
                            // The duration is read once as an int and reused for Z_OPT, ZDURATION
                            // and the face-time test below.
                            int callHistoryDurationNum = Convert.ToInt32(reader["duration"]);
                            if (callHistoryDurationNum == 0)
                            {
                                // Z_OPT is 2 for a zero-duration call and 1 otherwise.
                                targetCmd.Parameters.AddWithValue("@Z_OPT", 2);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@Z_OPT", 1);
                            }

                            targetCmd.Parameters.AddWithValue("@ZDURATION", callHistoryDurationNum);
                            targetCmd.Parameters.AddWithValue("@ZNUMBER_AVAILABILITY", 0);

                            // Only the low 16 bits of flags are used, as in
                            // GetCallingHistroyFlags.
                            int title = Convert.ToInt32(reader["flags"]) & 0xffff;

                            //switch flags value.
                            if (_sourceVersion.Major <= 6)
                            {
                                // Below major 7, 0x5 and 0x15 become originated 1 with answered 0
                                // and 0x4 and 0x14 originated 0 with answered 1; major 7 does the
                                // same with 0x1, 0x11, 0x41 against 0x0, 0x10, 0x40. Any other
                                // value becomes originated 1, answered 0. Example: source 7 with
                                // flags 0x10011 gives title 0x11, so originated 1 and answered 0.
                                if (title == 0x5)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 1);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 0);
                                }
                                else if (title == 0x4)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 0);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 1);
                                }
                                else if (title == 0x15)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 1);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 0);
                                }
                                else if (title == 0x14)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 0);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 1);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 1);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 0);
                                }

                            }
                            else if (_sourceVersion.Major == 7)
                            {
                                if (title == 0x1)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 1);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 0);
                                }
                                else if (title == 0x0)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 0);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 1);
                                }
                                else if (title == 0x11)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 1);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 0);
                                }
                                else if (title == 0x10)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 0);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 1);
                                }
                                else if (title == 0x41)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 1);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 0);
                                }
                                else if (title == 0x40)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 0);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 1);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZORIGINATED", 1);
                                    targetCmd.Parameters.AddWithValue("@ZANSWERED", 0);
                                }
                            }
                            
                            int ZCalltype = 0;
                            if (_sourceVersion.Major == 5)
                            {
                                // The major-5 SELECT has neither face_time_data nor read, so call
                                // type and read are both fixed at 1.
                                ZCalltype = 1;
                                targetCmd.Parameters.AddWithValue("@ZCALLTYPE", 1);
                                targetCmd.Parameters.AddWithValue("@ZREAD", 1);
                            }
                            else
                            {
                                // A NULL face_time_data marks an ordinary call and any value a
                                // face-time call; ZCalltype keeps the enum value so the provider
                                // choice below can compare it with 8.
                                ZCalltype = reader["face_time_data"] == DBNull.Value ? (int)Call.CallType : (int)Call.FaceTimeType;
                                targetCmd.Parameters.AddWithValue("@ZCALLTYPE", ZCalltype);
                                targetCmd.Parameters.AddWithValue("@ZREAD", reader["read"]);
                            }

                            // The number maps back to an ISO code; 440 gives jp and any unlisted
                            // number gives es.
                            int laCode = Convert.ToInt32(reader["country_code"]);
                            string iSoLaCode = CountryCodeLowToHight(laCode);
                            targetCmd.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", iSoLaCode);

                            
                            targetCmd.Parameters.AddWithValue("@ZNAME", reader["name"]);

                            
                            if (callHistoryDurationNum > 0 && _sourceVersion.Major > 5)
                            {
                                // Face-time data is copied only for calls with duration above 0
                                // from sources above major 5 whose flag is one of 0x10, 0x11,
                                // 0x14, 0x15, 0x40 or 0x41; the BLOB is read back to an int with
                                // ByteToInt. Every other row gets NULL.
                                if (title == 0x14 || title == 0x15 || title == 0x10 || title == 0x11 ||title == 0x41 || title == 0x40 )
                                {
                                    byte[] faceTimeByte = reader["face_time_data"] != DBNull.Value ? reader["face_time_data"] as byte[] : null;
                                    int faceTimeData = ByteToInt(faceTimeByte);
                                    targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", faceTimeData);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", DBNull.Value);
                                }
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", DBNull.Value);
                            }
                            // Each inserted row gets a new uppercase GUID, since the call table
                            // has no unique id to carry over.
                            targetCmd.Parameters.AddWithValue("@ZUNIQUE_ID", System.Guid.NewGuid().ToString().ToUpper());
                            if (_version.Major >= 10)
                            {
                                // Same provider, category and handle-type values as in the
                                // high-to-high merge.
                                if (ZCalltype == 8)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZSERVICE_PROVIDER", "com.apple.FaceTime");
                                    targetCmd.Parameters.AddWithValue("@ZCALL_CATEGORY", 2);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZSERVICE_PROVIDER", "com.apple.Telephony");
                                    targetCmd.Parameters.AddWithValue("@ZCALL_CATEGORY", 1);
                                }
                                targetCmd.Parameters.AddWithValue("@ZHANDLE_TYPE", 2);
                            }
                            if (targetCmd.ExecuteNonQuery() > 0)
                            {
                                SuccessCount++;
                                if (_version.Major >= 12)
                                {
                                    // For targets of major 12 and up the handle gets the address
                                    // text read from the call table.
                                    InsertZHANDLERecords(targetCmd, callPhoneNumber);
                                }
                            }
                        }
                    }
                }

                // Run once after the loop, as in the high-to-high merge, so Z_MAX matches the
                // highest ZCALLRECORD key.
                string tableName = "CallRecord";
                targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=(select max(Z_PK) from ZCALLRECORD) where Z_NAME=@Z_NAME";
                targetCmd.Parameters.AddWithValue("@Z_NAME", tableName);
                targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("----Error----:Recover=> insert CallHistory Low To Hight failed. error:" + ex.StackTrace.ToString() + ex.Message);
            }
        }

        /// <summary>
        /// convert country code from low to hight version.
        /// </summary>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        private string CountryCodeLowToHight(int countryCode)
        {
            // Reverses ContryCodeHightToLow for six numbers, for example 262 gives de. Any other
            // number, including 0, becomes es, so an unlisted ISO code taken through both maps
            // ends as es.
            string newCode = "es";
            if (countryCode == 460)
            {
                newCode = "cn";
            }
            else if (countryCode == 208)
            {
                newCode = "fr";
            }
            else if (countryCode == 262)
            {
                newCode = "de";
            }
            else if (countryCode == 310)
            {
                newCode = "us";
            }
            else if (countryCode == 214)
            {
                newCode = "es";
            }
            else if (countryCode == 440)
            {
                newCode = "jp";
            }
            else
            {
                newCode = "es";
            }
            return newCode;
        }

        #endregion

        #region Merge low to low

        /// <summary>
        /// Merges the call history (low to low).
        /// </summary>
        /// <param name="sourceCmd">The source command.</param>
        /// <param name="targetCmd">The target command.</param>
        /// <param name="sourceTableKeyList">The source table key list.</param>
        private void MergeCallHistoryLowToLow(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, List<int> sourceTableKeyList)
        {
            // Copies call-table rows by ROWID between two older-layout databases. Flags are
            // rewritten only when exactly one side is major 7; other optional columns are filled
            // or defaulted according to which side has them, and contact ids are relinked through
            // UpdateCallId at the end.
            LogMessager.WriteInfo("MergeCallHistoryLowToHight method start insert callhistory data.");
            string sql = "SELECT  address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress, answered FROM call where ROWID=@ROWID";
            string sql1 = "SELECT  address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress FROM call where ROWID=@ROWID";
            string sql2 = "SELECT  address, date, duration, flags, id, name, country_code, network_code FROM call where ROWID=@ROWID";
            string targetsql = "insert into call( address, date, duration, flags, id, name, country_code, network_code, read, assisted,face_time_data,answered) \r\n                                        values( @address, @date, @duration, @flags, @id, @name, @country_code, @network_code, @read, @assisted,@face_time_data,  @answered )";
            string targetsql1 = "insert into call( address, date, duration, flags, id, name, country_code, network_code, read, assisted,face_time_data) \r\n                                        values( @address, @date, @duration, @flags, @id, @name, @country_code, @network_code, @read, @assisted,@face_time_data)";
            string targetsql2 = "insert into call( address, date, duration, flags, id, name, country_code, network_code) \r\n                                        values( @address, @date, @duration, @flags, @id, @name, @country_code, @network_code)";
           
            // Source and target texts are both fixed before the loop: the source band decides
            // which columns are read, the target band which are written.
            if (_sourceVersion > new Version("7.0"))
            {
                sourceCmd.CommandText = sql;
            }
            if ((_sourceVersion >= new Version("6.0")) && (_sourceVersion <= new Version("7.0")))
            {
                sourceCmd.CommandText = sql1;
            }
            if (_sourceVersion.Major == 5)
            {
                sourceCmd.CommandText = sql2;
            }
            //switch insert sql string.
            if (_version > new Version("7.0"))
            {
                targetCmd.CommandText = targetsql;
            }
            if ((_version >= new Version("6.0")) && (_version <= new Version("7.0")))
            {
                targetCmd.CommandText = targetsql1;
            }
            if (_version.Major == 5)
            {
                targetCmd.CommandText = targetsql2;
            }
            try
            {
                foreach (int thisItem in sourceTableKeyList)
                {
                    sourceCmd.Parameters.AddWithValue("@ROWID", thisItem);
                    using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            targetCmd.Parameters.AddWithValue("@address", reader["address"]);
                            // The date is rounded to an integer and otherwise kept, since both
                            // sides use the same time form.
                            int date = Convert.ToInt32(reader.GetDouble(1));
                            targetCmd.Parameters.AddWithValue("@date", date);
                            targetCmd.Parameters.AddWithValue("@duration", reader["duration"]);
                            int title = Convert.ToInt32(reader["flags"]) & 0xffff;
                            int callHistoryDurationNum = Convert.ToInt32(reader["duration"]);
                            if (_version.Major < 7 && _sourceVersion.Major == 7)
                            {
                                // Going from major 7 to a lower target, 0x1, 0x0, 0x11 and 0x10
                                // become 0x5, 0x4, 0x15 and 0x14, and 0x41 and 0x40 also fold into
                                // 0x15 and 0x14.
                                if (title == 0x1)
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 0x5);
                                }
                                else if (title == 0x0)
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 0x4);
                                }
                                else if (title == 0x11)
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 0x15);
                                }
                                else if (title == 0x10)
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 0x14);
                                }
                                else if (title == 0x41)
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 0x15);
                                }
                                else if (title == 0x40)
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 0x14);
                                }
                            }
                            else if (_version.Major == 7 && _sourceVersion.Major < 7)
                            {
                                // Going up to major 7 the reverse pairs are used; no older value
                                // maps to 0x41 or 0x40.
                                if (title == 0x5)
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 0x1);
                                }
                                else if (title == 0x4)
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 0x0);
                                }
                                else if (title == 0x15)
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 0x11);
                                }
                                else if (title == 0x14)
                                {
                                    targetCmd.Parameters.AddWithValue("@flags", 0x10);
                                }
                            }
                            else
                            {
                                // When both sides use the same flag set the stored value is copied
                                // whole, high bits included.
                                targetCmd.Parameters.AddWithValue("@flags", reader["flags"]);
                            }
                            targetCmd.Parameters.AddWithValue("@id", -1);
                            targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                            // country_code is copied unchanged because both sides store the
                            // numeric form.
                            targetCmd.Parameters.AddWithValue("@country_code", reader["country_code"]);
                            // Every call-table insert in this class writes 00 as network_code.
                            targetCmd.Parameters.AddWithValue("@network_code", "00");
                            if (_sourceVersion.Major >= 6 && _version.Major >= 6)
                            {
                                // When both sides are major 6 or above, assisted is reset to 0 and
                                // face_time_data and read are copied. A major-5 source going to 6
                                // or above has none of these, so face_time_data is NULL and read
                                // is 1.
                                targetCmd.Parameters.AddWithValue("@assisted", 0);
                                targetCmd.Parameters.AddWithValue("@face_time_data", reader["face_time_data"]);
                                targetCmd.Parameters.AddWithValue("@read", reader["read"]);
                            }
                            else if (_sourceVersion.Major < 6 && _version.Major >= 6)
                            {
                                targetCmd.Parameters.AddWithValue("@assisted", 0);
                                targetCmd.Parameters.AddWithValue("@face_time_data",DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@read", 1);
                            }
                            if (_version > new Version("7.0") && _sourceVersion > new Version("7.0"))
                            {
                                // answered is copied when both sides are above 7.0. For a target
                                // above 7.0 with an older source it is derived from the flag: 0x1,
                                // 0x5, 0x9, 0x11, 0x15 and 0x41 give 0, the other listed values
                                // give 1, and unknown values 0; flag 0x14 gives 1.
                                targetCmd.Parameters.AddWithValue("@answered", reader["answered"]);
                            }
                            else if (_version > new Version("7.0") && _sourceVersion <= new Version("7.0"))
                            {
                                switch (title)
                                {
                                    case 0x1:
                                    case 0x5:
                                    case 0x9:
                                    case 0x11:
                                    case 0x15:
                                    case 0x41:
                                        targetCmd.Parameters.AddWithValue("@answered", 0);
                                        break;
                                    case 0x0:
                                    case 0x4:
                                    case 0x10:
                                    case 0x14:
                                    case 0x40:
                                        targetCmd.Parameters.AddWithValue("@answered", 1);
                                        break;
                                    default:
                                        targetCmd.Parameters.AddWithValue("@answered", 0);
                                        break;
                                }
                            }
                            if (targetCmd.ExecuteNonQuery() > 0)
                            {
                                SuccessCount++;
                            }
                        }
                    }
                }
                // Contact ids are relinked once after the loop.
                UpdateCallId(targetCmd);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("----Error----:Recover=> insert CallHistory Low To Low failed. error:" + ex.StackTrace.ToString() + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// deal with not support contact.
        /// </summary>
        /// <param name="targetCmd"></param>
        private void UpdateCallId(SQLiteCommand targetCmd)
        {
            // Links call rows to contacts by number suffix: every row of the call table is read
            // through the target command, the first ABMultiValue record whose value ends in the
            // row's last four characters is looked up, and that record_id is written into call.id.
            // Address 5551234 looks for values ending in 1234; addresses of four characters or
            // fewer are skipped. Opening the contact database is outside any try here, so a
            // failure propagates to the caller.
            Dictionary<int, int> matchContactDictionary = new Dictionary<int, int>();
            using (SQLiteConnection contactConnection = new SQLiteConnection("Data Source=" + _contactdbPath + ";Version=3;"))
            {
                contactConnection.Open();
                using (SQLiteCommand contactCmd = new SQLiteCommand(contactConnection))
                {
                    targetCmd.CommandText = "SELECT ROWID,address,id FROM call";
                    using (SQLiteDataReader callReader =  targetCmd.ExecuteReader())
                    {
                        while (callReader.Read())
                        {
                            int rowid = callReader.GetInt32(0);
                            // % is prefixed in SQL, so the match is a suffix match on the four
                            // characters.
                            contactCmd.CommandText = "SELECT record_id FROM ABMultiValue where value like '%' || @PhoneLastFour;";
                            string number = callReader["address"].ToString();
                            string callNumber = "";
                            if (number.Length > 4)
                            {
                                callNumber = number.Substring(number.Length - 4);
                            }
                            if (!string.IsNullOrEmpty(callNumber))
                            {
                                contactCmd.Parameters.AddWithValue("@PhoneLastFour", callNumber);
                                object recordId = contactCmd.ExecuteScalar();
                                if (recordId != null)
                                {
                                    // Each call ROWID is recorded once; the updates are applied
                                    // only after the reader on the same target command has been
                                    // closed.
                                    if (!matchContactDictionary.ContainsKey(rowid))
                                    {
                                        matchContactDictionary.Add(rowid, Convert.ToInt32(recordId));
                                    }
                                }
                            }
                        }
                    }
                }
                contactConnection.Close();
            }

            if (matchContactDictionary.Count > 0)
            {
                try
                {
                    foreach (KeyValuePair<int, int> item in matchContactDictionary)
                    {
                        targetCmd.CommandText = "update call set id=@id where rowid=@rowid";
                        targetCmd.Parameters.AddWithValue("@rowid", item.Key);
                        targetCmd.Parameters.AddWithValue("@id", item.Value);
                        // A SQLite error stops the remaining updates and is logged; other
                        // exception types propagate.
                        targetCmd.ExecuteNonQuery();
                    }

                }
                catch (SQLiteException ex)
                {
                    LogMessager.WriteInfo("----error----:Recover=> update callhistory contact id error" + ex.StackTrace.ToString() + ex.Message);
                }
            }
        }

        #region deleted data analysis

        /// <summary>
        /// face time value convert to binary string 
        /// </summary>
        /// <param name="faceTimeByte"></param>
        /// <returns></returns>
        public int ByteToInt(byte[] faceTimeByte)
        {
            // Builds an int from bytes 7 down to 0, shifting 8 bits each step, so byte 0 ends
            // lowest and only bytes 0 to 3 survive in 32 bits. [1,0,0,0,0,0,0,0] gives 1 and
            // [0x10,0x27,0,...] gives 10000. A null or shorter-than-eight array throws at index 7
            // before anything is ORed in; the error is logged and 0 returned.
            int value = 0;
            try
            {
            for (int i = 7; i > -1; --i)
            {
                value <<= 8;
                value |= faceTimeByte[i];
            }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("ByteToInt method failed.Message:" + ex.ToString());
            }
            return value;
        }

        /// <summary>
        /// convert face time int value to bytes.
        /// </summary>
        /// <param name="faceTimeDate"></param>
        /// <returns></returns>
        public byte[] IntToByte(int faceTimeDate)
        {
            // Formats the int as 16 hex digits and reads the digit pairs from the end, giving
            // eight bytes lowest first for ByteToInt to read back. 10000 gives 0000000000002710,
            // so 0x10, 0x27 and six zeros. A negative value formats as its 32-bit pattern: -1
            // gives four 0xff bytes and four zeros.
            string str = "";
            str = faceTimeDate.ToString("x16");
            List<Byte> valueByte = new List<byte>();
            for (int i = str.Length - 2; i > -1; i = i - 2)
            {
                Byte b = (Byte)Convert.ToInt32(str[i].ToString() + str[i + 1].ToString(), 16);
                valueByte.Add(b);
            }
            return valueByte.ToArray();
        }

        /// <summary>
        /// insert deleted callhistory datas.
        /// </summary>
        /// <param name="deletedList"></param>
        public void InsertRecovertDeletedData(List<CallHistoryModel> deletedList)
        {
            // Writes a list of deleted rows into the target database in one transaction, using the
            // ZCALLRECORD or call-table insert by target major. A null list opens and closes the
            // database without writing.
            LogMessager.WriteInfo("InsertRecovertDeletedData method,start insert deleted callhistory .");
            if (OpenDBCon(dbPath, true))
            {
                if(deletedList != null)
                {
                    using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                    using (SQLiteTransaction trans = targetCmd.Connection.BeginTransaction())
                    {
                        bool isRolledBack = false;
                        try
                        {
                            //insert deleted callhistory
                            foreach (CallHistoryModel callHistoryItem in deletedList)
                            {
                                // A null _version throws here and rolls back the whole batch;
                                // otherwise each insert helper catches its own errors, so a bad
                                // row is skipped and the rest commit.
                                if (_version.Major >= 8)
                                {
                                    InsertToHightRecords(callHistoryItem, targetCmd);
                                
                                }
                                else
                                {
                                    InsertToLowRecords(callHistoryItem, targetCmd);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // DelSuccessCount is reset so a rolled-back batch reports no inserted
                            // rows.
                            DelSuccessCount = 0;
                            trans.Rollback();
                            isRolledBack = true;
                            LogMessager.WriteInfo(string.Format("insert deleted call data failed.stack:{0}message:{1}", ex.StackTrace, ex.Message));
                        }
                        // As in InsertRecoverData, Commit runs only when the catch has not rolled back.
                        if (!isRolledBack)
                        {
                            trans.Commit();
                        }
                    }
                }
            }
            // CloseDBCon runs even when the open failed.
            CloseDBCon(true);
            LogMessager.WriteInfo("InsertRecovertDeletedData method,insert deleted callhistory end .");
        }

        /// <summary>
        /// Inserts to hight version deleted call history records.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="targetCmd">The target command.</param>
        private void InsertToHightRecords(CallHistoryModel item, SQLiteCommand targetCmd)
        {
            // Inserts one deleted row into ZCALLRECORD: Z_ENT comes from Z_PRIMARYKEY, Z_OPT is
            // fixed at 2, ZUNIQUE_ID is a new uppercase GUID, and ZNAME, ZNUMBER_AVAILABILITY and
            // ZDISCONNECTED_CAUSE are NULL. Rows from an older source have their face-time BLOB
            // and numeric country code converted to the newer forms.
            string orderSql = "insert into zcallrecord( Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZFACE_TIME_DATA,ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID)\r\n                                                                     values( @Z_ENT, @Z_OPT, @ZANSWERED, @ZCALLTYPE, @ZDISCONNECTED_CAUSE, @ZNUMBER_AVAILABILITY, @ZORIGINATED, @ZREAD, @ZDATE, @ZFACE_TIME_DATA,@ZDURATION, @ZADDRESS, @ZISO_COUNTRY_CODE, @ZNAME, @ZUNIQUE_ID)";
            // INSERT form for targets of major 10 and up, with category, handle type and provider.
            string ios10InsertSql = "insert into zcallrecord( Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE,ZDISCONNECTED_CAUSE, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZFACE_TIME_DATA,ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID,ZCALL_CATEGORY,ZHANDLE_TYPE,ZSERVICE_PROVIDER)\r\n                                                                     values( @Z_ENT, @Z_OPT, @ZANSWERED, @ZCALLTYPE,@ZDISCONNECTED_CAUSE, @ZNUMBER_AVAILABILITY, @ZORIGINATED, @ZREAD, @ZDATE, @ZFACE_TIME_DATA,@ZDURATION, @ZADDRESS, @ZISO_COUNTRY_CODE, @ZNAME, @ZUNIQUE_ID,@ZCALL_CATEGORY,@ZHANDLE_TYPE,@ZSERVICE_PROVIDER)";
            //get entity value
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='CallRecord'";
            // The entity number is looked up per row because this helper runs once for each row.
            object z_ent = targetCmd.ExecuteScalar();
            //choose sql
            if(_version!=null && _version.Major >= 10)
            {
                targetCmd.CommandText = ios10InsertSql;
            }
            else
            {
                targetCmd.CommandText = orderSql;
            }
            
            try
            {

                //switch call type and flags.
                targetCmd.Parameters.AddWithValue("@Z_ENT", z_ent);
                targetCmd.Parameters.AddWithValue("@Z_OPT", 2);
                targetCmd.Parameters.AddWithValue("@ZANSWERED", item.Answered);
                targetCmd.Parameters.AddWithValue("@ZCALLTYPE", item.ZCalltype);
                targetCmd.Parameters.AddWithValue("@ZDISCONNECTED_CAUSE", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@ZNUMBER_AVAILABILITY", DBNull.Value);
                targetCmd.Parameters.AddWithValue("@ZORIGINATED", item.ZOriginated);
                targetCmd.Parameters.AddWithValue("@ZREAD", item.Read);

                // A source below major 8 supplies FaceTimeByte and a numeric CountryCode; a null
                // or newer source supplies FaceTimeData and an ISO code. An empty numeric code
                // makes Convert.ToInt32 throw, and the catch below then skips the row.
                if (_sourceVersion != null && _sourceVersion.Major < 8)
                {
                    if (item.FaceTimeByte != null)
                    {
                        targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", ByteToInt(item.FaceTimeByte));
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", DBNull.Value);
                    }
                    string thisCountryCode = CountryCodeLowToHight(Convert.ToInt32(item.CountryCode));
                    targetCmd.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", thisCountryCode);
                }
                else
                {
                    // For newer sources face-time data is kept only on FaceTimeType rows.
                    if (item.ZCalltype == (int)Call.FaceTimeType)
                    {
                        targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", item.FaceTimeData);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZFACE_TIME_DATA", DBNull.Value);
                    }
                    targetCmd.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", item.CountryCode);
                }

                // Date is written as held in the model, which for recovered rows may be the
                // replacement value set when the recovered date was under 0.01.
                targetCmd.Parameters.AddWithValue("@ZDATE", item.Date);
                targetCmd.Parameters.AddWithValue("@ZDURATION", item.Duration);
                // The address is written as default-code-page bytes, a form QueryiOSHighData
                // decodes when reading.
                targetCmd.Parameters.AddWithValue("@ZADDRESS", Encoding.Default.GetBytes(item.Address));
                targetCmd.Parameters.AddWithValue("@ZNAME", DBNull.Value);
                //guid
                targetCmd.Parameters.AddWithValue("@ZUNIQUE_ID", System.Guid.NewGuid().ToString().ToUpper());
                if (_version.Major >= 10)
                {
                    if (item.ZCalltype == (int)Call.FaceTimeType)
                    {
                        targetCmd.Parameters.AddWithValue("@ZSERVICE_PROVIDER", "com.apple.FaceTime");
                        targetCmd.Parameters.AddWithValue("@ZCALL_CATEGORY", 2);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZSERVICE_PROVIDER", "com.apple.Telephony");
                        targetCmd.Parameters.AddWithValue("@ZCALL_CATEGORY", 1);
                    }
                    targetCmd.Parameters.AddWithValue("@ZHANDLE_TYPE", 2);
                }

                if (targetCmd.ExecuteNonQuery() > 0)
                {
                    // After each insert the CallRecord Z_MAX is updated at once and, for major 12
                    // and up, the handle and link rows follow, so the next row sees current
                    // counters.
                    DelSuccessCount++;
                    string tableName = "CallRecord";
                    targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=(select max(Z_PK) from ZCALLRECORD) where Z_NAME=@Z_NAME";
                    targetCmd.Parameters.AddWithValue("@Z_NAME", tableName);
                    targetCmd.ExecuteNonQuery();

                    if (_version.Major >= 12)
                    {
                        InsertZHANDLERecords(targetCmd, item.Address);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("InsertToHightRecords method failed.Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// Inserts to low version deleted call history records.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="targetCmd">The target command.</param>
        private void InsertToLowRecords(CallHistoryModel item, SQLiteCommand targetCmd)
        {
            // Inserts one deleted row into the call table, converting flags, face-time data and
            // country code when the row came from a different layout, then relinks contact ids
            // with UpdateCallId. The INSERT form follows the same three version bands as the merge
            // methods.
            LogMessager.WriteInfo("InsertToLowRecords method start insert callhistory deleted data.");
            string targetsql = "insert into call( address, date, duration, flags, id, name, country_code, network_code, read, assisted,face_time_data,answered) \r\n                                        values( @address, @date, @duration, @flags, @id, @name, @country_code, @network_code, @read, @assisted,@face_time_data,  @answered )";
            string targetsql1 = "insert into call( address, date, duration, flags, id, name, country_code, network_code, read, assisted,face_time_data) \r\n                                        values( @address, @date, @duration, @flags, @id, @name, @country_code, @network_code, @read, @assisted,@face_time_data)";
            string targetsql2 = "insert into call( address, date, duration, flags, id, name, country_code, network_code) \r\n                                        values( @address, @date, @duration, @flags, @id, @name, @country_code, @network_code)";
            if (_version > new Version("7.0"))
            {
                targetCmd.CommandText = targetsql;
            }
            if ((_version >= new Version("6.0")) && (_version <= new Version("7.0")))
            {
                targetCmd.CommandText = targetsql1;
            }
            if (_version.Major == 5)
            {
                targetCmd.CommandText = targetsql2;
            }
            try
            {

                targetCmd.Parameters.AddWithValue("@address", item.Address);
                targetCmd.Parameters.AddWithValue("@date", item.Date);
                targetCmd.Parameters.AddWithValue("@duration", item.Duration);
                
                // Rows from older sources keep their flags, remapped only between major 7 and the
                // others as in MergeCallHistoryLowToLow; rows from a null or newer source get
                // flags built from call type, originated and answered as in
                // MergeCallHistoryHightToLow.
                if (_sourceVersion != null && _sourceVersion.Major < 8)
                {
                    if (_version.Major < 7 && _sourceVersion.Major == 7)
                    {
                        int title = item.Flags & 0xffff;
                        if (title == 0x1)
                        {
                            targetCmd.Parameters.AddWithValue("@flags", 0x5);
                        }
                        else if (title == 0x0)
                        {
                            targetCmd.Parameters.AddWithValue("@flags", 0x4);
                        }
                        else if (title == 0x11)
                        {
                            targetCmd.Parameters.AddWithValue("@flags", 0x15);
                        }
                        else if (title == 0x10)
                        {
                            targetCmd.Parameters.AddWithValue("@flags", 0x14);
                        }
                        else if (title == 0x41)
                        {
                            targetCmd.Parameters.AddWithValue("@flags", 0x15);
                        }
                        else if (title == 0x40)
                        {
                            targetCmd.Parameters.AddWithValue("@flags", 0x14);
                        }
                    }
                    else if (_version.Major == 7 && _sourceVersion.Major < 7)
                    {
                        int title = item.Flags & 0xffff;
                        if (title == 0x5)
                        {
                            targetCmd.Parameters.AddWithValue("@flags", 0x1);
                        }
                        else if (title == 0x4)
                        {
                            targetCmd.Parameters.AddWithValue("@flags", 0x0);
                        }
                        else if (title == 0x15)
                        {
                            targetCmd.Parameters.AddWithValue("@flags", 0x11);
                        }
                        else if (title == 0x14)
                        {
                            targetCmd.Parameters.AddWithValue("@flags", 0x10);
                        }
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@flags", item.Flags);
                    }
                }
                else
                {
                    int ZCalltype = item.ZCalltype;
                    int answered = item.Answered;
                    int originated = item.ZOriginated;
                    if (_version.Major <= 6)
                    {
                        if (ZCalltype == 8)
                        {
                            if ((originated == 1) && (answered == 0))
                            {
                                targetCmd.Parameters.AddWithValue("@flags", 0x15);//canceled facetime call
                            }
                            else if ((originated == 0) && (answered == 1))
                            {
                                targetCmd.Parameters.AddWithValue("@flags", 0x14);//facetime call
                            }
                        }
                        else//call History
                        {
                            if ((originated == 1) && (answered == 0))
                            {
                                targetCmd.Parameters.AddWithValue("@flags", 0x5); //canceled call
                            }
                            else if ((originated == 0) && (answered == 1))  //incoming .outgoing call 
                            {
                                targetCmd.Parameters.AddWithValue("@flags", 0x4); //call
                            }
                        }
                    }
                    else if (_version.Major == 7)
                    {
                        if (ZCalltype == 8)
                        {
                            if ((originated == 1) && (answered == 0))
                            {
                                targetCmd.Parameters.AddWithValue("@flags", 0x11);//canceled facetime call
                            }
                            else if ((originated == 0) && (answered == 1))
                            {
                                targetCmd.Parameters.AddWithValue("@flags", 0x10);//facetime call
                            }
                        }
                        else//call History
                        {
                            if ((originated == 1) && (answered == 0))
                            {
                                targetCmd.Parameters.AddWithValue("@flags", 0x1); //canceled call
                            }
                            else if ((originated == 0) && (answered == 1))  //incoming .outgoing call 
                            {
                                targetCmd.Parameters.AddWithValue("@flags", 0x0); //call
                            }
                        }
                    }
                }
                // The id stays -1 unless UpdateCallId below finds a contact for the number.
                targetCmd.Parameters.AddWithValue("@id", -1);
                targetCmd.Parameters.AddWithValue("@name", DBNull.Value);

                if (_sourceVersion != null && _sourceVersion.Major < 8)
                {
                    // For older sources, flags 0, 1, 4 and 5 get NULL face-time data and any other
                    // value keeps its stored BLOB; the whole flags value is compared, not the low
                    // 16 bits.
                    if (item.Flags == 0 || item.Flags == 1 || item.Flags == 4 || item.Flags == 5)
                    {
                        targetCmd.Parameters.AddWithValue("@face_time_data", DBNull.Value);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@face_time_data", item.FaceTimeByte);
                    }
                    targetCmd.Parameters.AddWithValue("@country_code", item.CountryCode);
                }
                else
                {
                    // Newer sources give face-time data as an int, made into an eight-byte BLOB
                    // for FaceTimeType rows only; the ISO code becomes its number, or 0 when
                    // unlisted.
                    if (item.ZCalltype == (int)Call.FaceTimeType)
                    {
                        targetCmd.Parameters.AddWithValue("@face_time_data", IntToByte(item.FaceTimeData));
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@face_time_data", DBNull.Value);
                    }

                    int thisContryCode = ContryCodeHightToLow(item.CountryCode);
                    targetCmd.Parameters.AddWithValue("@country_code", thisContryCode);
                }
                targetCmd.Parameters.AddWithValue("@network_code", "00");

                //fix snapShot column diff.


                if (_version.Major >= 6)
                {
                    // assisted and read exist only for majors 6 and up, matching the chosen INSERT
                    // form.
                    targetCmd.Parameters.AddWithValue("@assisted", 0);
                    targetCmd.Parameters.AddWithValue("@read", item.Read);
                }



                if (_version > new Version("7.0"))
                {
                    targetCmd.Parameters.AddWithValue("@answered", item.Answered);
                }

                if (targetCmd.ExecuteNonQuery() > 0)
                {
                    DelSuccessCount++;
                }

                // UpdateCallId runs after every inserted row and scans the whole call table each
                // time.
                UpdateCallId(targetCmd);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("InsertToLowRecords method  failed.Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// 添加ZHANDLE表记录（ios12以后版本）
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <param name="phoneNumber"></param>
        private void InsertZHANDLERecords(SQLiteCommand targetCmd,string phoneNumber)
        {
            //添加ZHANDLE表数据
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='Handle'";
            // Adds a handle row for the call just inserted. Z_ENT comes from the Handle entry of
            // Z_PRIMARYKEY; that lookup runs outside this method's try, so its failure reaches the
            // caller's handler. The number is stored as text in ZNORMALIZEDVALUE and as UTF-8
            // bytes in ZVALUE, with ZTYPE 2.
            object z_ent = targetCmd.ExecuteScalar();

            string sql = "insert into ZHANDLE(Z_ENT, Z_OPT, ZTYPE, ZNORMALIZEDVALUE, ZVALUE) values(@Z_ENT, @Z_OPT, @ZTYPE, @ZNORMALIZEDVALUE, @ZVALUE)";
            targetCmd.CommandText = sql;
            try
            {
                targetCmd.Parameters.AddWithValue("@Z_ENT", z_ent);
                targetCmd.Parameters.AddWithValue("@Z_OPT", 1);
                targetCmd.Parameters.AddWithValue("@ZTYPE", 2);
                targetCmd.Parameters.AddWithValue("@ZNORMALIZEDVALUE", phoneNumber);
                targetCmd.Parameters.AddWithValue("@ZVALUE", Encoding.UTF8.GetBytes(phoneNumber));
                if (targetCmd.ExecuteNonQuery() > 0)
                {
                    //更新ZHANDLE对应的K_V表记录条数
                    string tableName = "Handle";
                    // Z_MAX for Handle is raised to the highest ZHANDLE key before the link row is
                    // written.
                    targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=(select max(Z_PK) from ZHANDLE) where Z_NAME=@Z_NAME";
                    targetCmd.Parameters.AddWithValue("@Z_NAME", tableName);
                    targetCmd.ExecuteNonQuery();

                    // The link row is added only when the handle insert changed a row.
                    InsertZ2REMOTEPARTICIPANTHANDLES(targetCmd);                    
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("InsertZHANDLERecords method failed.Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// 添加Z_2REMOTEPARTICIPANTHANDLES表记录（ios12以后版本）
        /// </summary>
        /// <param name="targetCmd"></param>
        private void InsertZ2REMOTEPARTICIPANTHANDLES(SQLiteCommand targetCmd)
        {
            // Pairs the highest ZCALLRECORD key with the highest ZHANDLE key in the link table. It
            // relies on the call record and handle just inserted being the newest rows in their
            // tables, so it must run right after those two inserts with no other insert in
            // between.
            try
            {
                //查询handle表tabe最大Id
                targetCmd.CommandText = "select max(Z_PK) from ZHANDLE";
                object maxhandleid = targetCmd.ExecuteScalar();

                //查询callRecord表table最大id
                targetCmd.CommandText = "select max(Z_PK) from zcallrecord";
                object maxcallRecordId = targetCmd.ExecuteScalar();

                //新增一条记录
                string sql = "insert into Z_2REMOTEPARTICIPANTHANDLES(Z_2REMOTEPARTICIPANTCALLS,Z_3REMOTEPARTICIPANTHANDLES) values(@Z_2REMOTEPARTICIPANTCALLS,@Z_3REMOTEPARTICIPANTHANDLES)";
                targetCmd.CommandText = sql;
                targetCmd.Parameters.AddWithValue("@Z_2REMOTEPARTICIPANTCALLS", maxcallRecordId);
                targetCmd.Parameters.AddWithValue("@Z_3REMOTEPARTICIPANTHANDLES", maxhandleid);

                targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("InsertZ2REMOTEPARTICIPANTHANDLES method failed.Message:" + ex.ToString());
            }
        }
        #endregion

        #endregion
    }
}

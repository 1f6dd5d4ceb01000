/*
 * Reads the Messages database of an iOS 6 or later backup (tables chat, chat_handle_join, handle,
 * chat_message_join, message and attachment) into chat, message and attachment models, and writes
 * chats, handles, messages and their join rows into a target Messages database. The constructor
 * must run first: it makes sure the manifest manager holds file records for the backup, and
 * attachment matching later draws on them. Reading opens dbPath, builds every chat with its member
 * addresses and then fills each chat's messages on the same connection. Writing goes through two
 * SQLiteCommand objects, one per database, and small helpers that read rows, find ROWIDs and
 * insert only columns the target table has. The chat map feeds the handle copy, and both maps feed
 * the message copy; further paths write models or deleted messages, including into iOS 5 tables,
 * and all of them add to SuccessCount or DelSuccessCount.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using ToolsBag.BackupTools;
using ToolsBag.Tool;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// 短信：其余各部分共用的字段、构造、iOS 6以上的会话读取，以及写回目标数据库的插入方法
    /// </summary>
    public partial class SMSDataDAL : AbstractData, IDataBase
    {
        #region 字段

        public List<SMSChatModel> SMSItemList { get; set; }

        /// <summary>
        /// 比较后需要加入设备的会话
        /// </summary>
        public List<SMSChatModel> AddSMSItemList { get; set; }

        /// <summary>
        /// 在备份中找到文件的附件
        /// </summary>
        public List<AttachmentModel> SMSAttachList { get; set; }

        public event AnalysisProgressHanlder AnalysisProgressEvent;

        public string dbKeyName;
        public string smsContactDBKeyName;
        private string _contactdbPath = "";
        private string _contactImageDb = "";
        /// <summary>
        /// Set by the constructor to an SMSAttach folder under the tool's temporary path; the
        /// constructor also creates that folder.
        /// </summary>
        private string _attachmentPath = "";

        private List<ManifestDataModel> _manifestDatas;
        private List<ManifestDataModel> mediaDomainManifestDatalist;
        private List<MessageModel> SMSList;
        private List<iCloudCacheModel> iCloudCacheList;

        /// <summary>
        /// handle表的ROWID与地址（含找到的已删除handle）
        /// </summary>
        private Dictionary<int, string> handleIdList;
        private int DeleteMsgCount;
        private int index;
        /// <summary>
        /// Taken once, when the object is built, from Tools.ConvertCurrentToHightTime.
        /// </summary>
        private double deleChatTimeSpan = Tools.ConvertCurrentToHightTime();
        private object lockObje = new object();

        private List<string> deviceChatGuidList = new List<string>();
        private List<string> deviceChatTextList = new List<string>();
        private List<int> sameGuidList = new List<int>();

        #endregion

        /// <summary>
        /// 共享的manifest没有数据时读取该备份的manifest
        /// </summary>
        public SMSDataDAL(Version iOSVersion, string backupPath)
        {
            version = iOSVersion;
            attachmentFiles = new List<string>();
            _attachmentPath = Path.Combine(Tools.GetSystemiMobieTempPath(), "SMSAttach");
            // CreateDirectory does nothing when the folder already exists, so building several
            // instances is harmless.
            Directory.CreateDirectory(_attachmentPath);
            ManifestManager manifestMgr = ManifestManager.CreateInstence();
            // The manifest is read only when the manager returned by CreateInstence has no records
            // yet; otherwise whatever it already holds is used as is. Manifest.db is read into
            // MbFileList only when that file exists, while BackUpFolder and ReadManifestDataBase
            // are set and called either way.
            if (manifestMgr.MbFileModelList == null || manifestMgr.MbFileModelList.Count == 0)
            {
                if (File.Exists(Path.Combine(backupPath, "Manifest.db")))
                {
                    manifestMgr.MbFileList = ReadManifestDB(backupPath);
                }
                manifestMgr.BackUpFolder = backupPath;
                manifestMgr.ReadManifestDataBase();
            }
            // The field refers to the manager's list, so attachment lookups see the records loaded
            // for the manager.
            _manifestDatas = manifestMgr.MbFileModelList;
        }

        #region iOS 6以上的会话

        /// <summary>
        /// 读取会话（chat）、会话成员（chat_handle_join、handle）和各会话的消息
        /// </summary>
        private List<SMSChatModel> QueryChat6SMS()
        {
            List<SMSChatModel> chatList = new List<SMSChatModel>();
            // When the connection cannot be opened the method returns an empty list, and nothing
            // is closed.
            if (OpenDBCon(dbPath, true))
            {
                // All three tables must exist; if any is missing, no chats are read, the
                // connection is still closed and an empty list comes back.
                if (CheckTableExist("chat") && CheckTableExist("chat_message_join") && CheckTableExist("handle"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("select ROWID,guid,style,chat_identifier,service_name,room_name,account_login from chat", dbConnection))
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            CheckSuspendThread();
                            // A skip ends the chat scan early, but the chats read so far still get
                            // their members, and the message pass checks IsSkip again.
                            if (IsSkip)
                                break;
                            SMSChatModel chat = new SMSChatModel();
                            chat.IsNewDate = false;
                            // A NULL ROWID becomes 0 and a NULL style becomes -1, so such values
                            // cannot match a real chat_id later.
                            chat.RowId = dr["ROWID"] != DBNull.Value ? Convert.ToInt32(dr["ROWID"]) : 0;
                            chat.ChatGuid = dr["guid"] != DBNull.Value ? dr["guid"].ToString() : "";
                            chat.ChatStyle = dr["style"] != DBNull.Value ? Convert.ToInt32(dr["style"]) : -1;
                            chat.ChatIdentifier = dr["chat_identifier"] != DBNull.Value ? dr["chat_identifier"].ToString() : "";
                            // The display name starts out as the raw identifier.
                            chat.ContactName = chat.ChatIdentifier;
                            chat.HandleService = dr["service_name"] != DBNull.Value ? dr["service_name"].ToString() : "";
                            chat.CacheRoomNames = dr["room_name"] != DBNull.Value ? dr["room_name"].ToString() : "";
                            chat.AccountLogin = dr["account_login"] != DBNull.Value ? dr["account_login"].ToString() : "";
                            chatList.Add(chat);
                        }
                    }
                    // Second pass over the join: each row adds its handle's address to the chat
                    // whose RowId equals chat_id. Rows with no matching chat or with an empty
                    // address are dropped. HandleId keeps the ROWID of the first handle seen for
                    // the chat.
                    using (SQLiteCommand cmd = new SQLiteCommand("select j.chat_id,h.ROWID,h.id from chat_handle_join j join handle h on j.handle_id=h.ROWID", dbConnection))
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Find scans the whole chat list for every join row, so the cost grows
                            // with chats times join rows.
                            SMSChatModel chat = chatList.Find(c => c.RowId == Convert.ToInt32(dr["chat_id"]));
                            string address = dr["id"] != DBNull.Value ? dr["id"].ToString() : "";
                            if (chat != null && !string.IsNullOrEmpty(address))
                            {
                                chat.AddressList.Add(address);
                                if (string.IsNullOrEmpty(chat.HandleId))
                                {
                                    chat.HandleId = dr["ROWID"].ToString();
                                }
                            }
                        }
                    }
                    foreach (SMSChatModel chat in chatList)
                    {
                        // A chat is a group only with two or more addresses; one address, or none
                        // at all, leaves it a one-to-one chat.
                        chat.IsGroupMsg = chat.AddressList.Count > 1;
                    }
                    // Messages are read while the connection is still open, before CloseDBCon
                    // runs.
                    QueryMsgDetailList(chatList);
                }
                CloseDBCon(true);
            }
            return chatList;
        }

        /// <summary>
        /// 读取各会话的消息（按时间先后），发送者的地址放在PhoneNumber中；
        /// iOS 11以后的时间以纳秒计，这里与已删除数据一样换算为秒
        /// </summary>
        private void QueryMsgDetailList(List<SMSChatModel> chatList)
        {
            if (chatList == null || chatList.Count == 0)
                return;
            // Dates above 10^12 are treated as nanoseconds and divided by 10^9, so
            // 600000000000000000 becomes 600000000 seconds, while 600000000 is kept as it is. The
            // ordering uses the raw column, and rows come back oldest first within each chat. The
            // left join keeps messages whose handle_id has no handle row, with a NULL address.
            string sql = "select m.ROWID,m.text,m.handle_id,m.service,m.subject,"
                + "(case when m.date > 1000000000000 then m.date / 1000000000 else m.date end) as date,"
                + "(case when m.date_read > 1000000000000 then m.date_read / 1000000000 else m.date_read end) as date_read,"
                + "m.is_delivered,m.is_finished,m.cache_has_attachments,m.is_read,m.is_sent,m.is_from_me,h.id as address "
                + "from chat_message_join j join message m on j.message_id=m.ROWID left join handle h on m.handle_id=h.ROWID "
                + "where j.chat_id=@chat_id order by m.date";
            // One prepared command serves every chat; its parameters are cleared and set again for
            // each chat_id.
            using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
            {
                foreach (SMSChatModel chat in chatList)
                {
                    CheckSuspendThread();
                    if (IsSkip)
                        break;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@chat_id", chat.RowId);
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The next lines take the last entry of chat.MsgModelList as this
                            // row's message, so they rely on CreateMessageDetail adding exactly
                            // one entry per row.
                            CreateMessageDetail(chat, dr);
                            MessageModel message = chat.MsgModelList[chat.MsgModelList.Count - 1];
                            message.HandleId = dr["handle_id"] != DBNull.Value ? Convert.ToInt32(dr["handle_id"]) : 0;
                            message.Service = dr["service"] != DBNull.Value ? dr["service"].ToString() : "";
                            message.Address = dr["address"] != DBNull.Value ? dr["address"].ToString() : "";
                            // PhoneNumber is a copy of the handle address and is empty when the
                            // left join found no handle.
                            message.PhoneNumber = message.Address;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// iOS 6以上：消息的附件（attachment、message_attachment_join），再从manifest中找附件文件
        /// </summary>
        List<AttachmentModel> QueryMessageAttachmentJoinTable(int MsgID)
        {
            // Runs on the current dbConnection, so the caller must have it open; the message ROWID
            // is bound as @message_id.
            List<AttachmentModel> attachmentModelList = new List<AttachmentModel>();
            string sql = "select a.ROWID,a.guid,a.created_date,a.start_date,a.filename,a.uti,a.mime_type,a.transfer_state,a.is_outgoing "
                + "from attachment a join message_attachment_join j on a.ROWID=j.attachment_id where j.message_id=@message_id";
            using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
            {
                cmd.Parameters.AddWithValue("@message_id", MsgID);
                using (SQLiteDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        AttachmentModel attachmentModel = new AttachmentModel();
                        attachmentModel.MsgID = MsgID;
                        attachmentModel.RowID = Convert.ToInt32(dr["ROWID"]);
                        attachmentModel.AttGUID = dr["guid"] != DBNull.Value ? dr["guid"].ToString() : "";
                        attachmentModel.CreateDate = dr["created_date"] != DBNull.Value ? Convert.ToInt64(dr["created_date"]) : 0;
                        attachmentModel.StartDate = dr["start_date"] != DBNull.Value ? Convert.ToInt64(dr["start_date"]) : 0;
                        attachmentModel.FileName = dr["filename"] != DBNull.Value ? dr["filename"].ToString() : "";
                        attachmentModel.UtiName = dr["uti"] != DBNull.Value ? dr["uti"].ToString() : "";
                        attachmentModel.MimeType = dr["mime_type"] != DBNull.Value ? dr["mime_type"].ToString() : "";
                        attachmentModel.TransferState = dr["transfer_state"] != DBNull.Value ? Convert.ToInt32(dr["transfer_state"]) : 0;
                        // Outgoing only when the column holds exactly 1; NULL or any other value
                        // counts as incoming.
                        attachmentModel.IsOutgoing = dr["is_outgoing"] != DBNull.Value && Convert.ToInt32(dr["is_outgoing"]) == 1;
                        attachmentModel.CreateDateText = FormatDate(attachmentModel.CreateDate);
                        attachmentModelList.Add(attachmentModel);
                    }
                }
            }
            // Manifest matching runs once all rows are read and the reader is closed, and it works
            // on the whole list in one call.
            MatchAttachmentManifestDB(attachmentModelList);
            return attachmentModelList;
        }

        #endregion

        #region 写回目标数据库

        /// <summary>
        /// 读出查询的各行（列名到值）；不给参数时沿用命令上已有的参数
        /// </summary>
        private static List<Dictionary<string, object>> ReadRows(SQLiteCommand cmd, string sql, params object[] values)
        {
            // Column names come back as SQLite reports them; the dictionary ignores case, so
            // row["guid"] and row["ROWID"] work whatever the schema's casing.
            SetCommand(cmd, sql, values);
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // NULL columns are stored as DBNull.Value, not null. When a name repeats,
                        // as ROWID can with "select ROWID,*", the later column overwrites the
                        // earlier one in the row.
                        row[reader.GetName(i)] = reader.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static void SetCommand(SQLiteCommand cmd, string sql, object[] values)
        {
            cmd.CommandText = sql;
            if (values.Length > 0)
            {
                cmd.Parameters.Clear();
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
            }
        }

        /// <summary>
        /// 查询第一行第一列的整数，没有时返回0
        /// </summary>
        private static int FindRowId(SQLiteCommand cmd, string sql, params object[] values)
        {
            // The parameters are cleared right after the query so that the next call, which may
            // pass no values, does not inherit them. Since real ROWIDs are positive, 0 means not
            // found; JoinChatAndHandle also uses this to read a count(*).
            SetCommand(cmd, sql, values);
            object value = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        /// <summary>
        /// 只插入目标表中存在的列（各iOS版本的表结构不同），不插入ROWID；返回新行的rowid，没有插入时返回0
        /// </summary>
        private static int InsertTargetRow(SQLiteCommand targetCmd, string table, Dictionary<string, object> values)
        {
            List<string> columns = new List<string>();
            targetCmd.Parameters.Clear();
            targetCmd.CommandText = "PRAGMA table_info(" + table + ")";
            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(reader["name"].ToString().ToLower());
                }
            }
            // Keys that are not target columns are dropped, such as source_chat_id or columns from
            // another iOS version, and so is rowid, letting the target assign a new ROWID. For
            // example, a source chat row copied by InsertChartRecords keeps only the columns the
            // target chat table also has.
            List<string> names = values.Keys.Where(k => columns.Contains(k.ToLower()) && k.ToLower() != "rowid").Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (names.Count == 0)
            {
                return 0;
            }
            // Each column is bound to a parameter with its own name, such as guid to @guid; the
            // table name comes from the fixed names used in this class.
            targetCmd.CommandText = "insert into " + table + "(" + string.Join(",", names) + ") values(" + string.Join(",", names.Select(n => "@" + n)) + ")";
            foreach (string name in names)
            {
                targetCmd.Parameters.AddWithValue("@" + name, values[name] ?? DBNull.Value);
            }
            int rowId = 0;
            // LAST_INSERT_ROWID is read on the same connection straight after the insert; a
            // constraint violation raises an exception from ExecuteNonQuery instead of reaching
            // here.
            if (targetCmd.ExecuteNonQuery() > 0)
            {
                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                rowId = Convert.ToInt32(targetCmd.ExecuteScalar());
            }
            targetCmd.Parameters.Clear();
            return rowId;
        }

        /// <summary>
        /// iOS 11以后的目标库中时间以纳秒计
        /// </summary>
        private long TargetDate(long seconds)
        {
            // Only for an iOS 11 or later target, and only for values below 10^12, the seconds are
            // multiplied by 10^9: 600000000 becomes 600000000000000000. Values already at
            // nanosecond scale, and every value for older targets, pass through unchanged.
            return version.Major >= 11 && seconds < 1000000000000 ? seconds * 1000000000 : seconds;
        }

        private static string ChatService(SMSChatModel chat)
        {
            // A null chat or one with no service falls back to "SMS"; the deleted-message path
            // passes a null chat and lands here.
            return chat == null || string.IsNullOrEmpty(chat.HandleService) ? "SMS" : chat.HandleService;
        }

        private static string ChatIdentifierOf(SMSChatModel chat)
        {
            // Falls back to the first address that is not "0": with no identifier and addresses
            // ["0", "123"] the result is "123", and with no usable address it is "".
            return !string.IsNullOrEmpty(chat.ChatIdentifier) ? chat.ChatIdentifier : chat.AddressList.FirstOrDefault(a => a != "0") ?? "";
        }

        /// <summary>
        /// 源库的会话复制到目标库（guid相同的会话不再插入）；返回源会话ROWID到目标会话ROWID
        /// </summary>
        private Dictionary<int, int> InsertChartRecords(string chatIds, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // chatIds must be a comma-separated list of integer ROWIDs with no empty entries,
            // since each entry goes through Convert.ToInt32.
            Dictionary<int, int> chatMap = new Dictionary<int, int>();
            foreach (string chatId in chatIds.Split(','))
            {
                foreach (Dictionary<string, object> row in ReadRows(sourceCmd, "select ROWID,* from chat where ROWID=@p0", Convert.ToInt32(chatId)))
                {
                    // A chat whose guid is already in the target is reused rather than copied;
                    // otherwise the whole source row is inserted, minus ROWID and any column the
                    // target lacks.
                    int targetId = FindRowId(targetCmd, "select ROWID from chat where guid=@p0", row["guid"]);
                    if (targetId <= 0)
                    {
                        targetId = InsertTargetRow(targetCmd, "chat", row);
                    }
                    if (targetId > 0)
                    {
                        // The map is keyed by source ROWID; a chat that could be neither found nor
                        // inserted is left out, and later steps treat it as unmapped.
                        chatMap[Convert.ToInt32(row["ROWID"])] = targetId;
                    }
                }
            }
            return chatMap;
        }

        /// <summary>
        /// 会话的handle复制到目标库并连上目标会话；返回源handle ROWID到目标handle ROWID
        /// </summary>
        private Dictionary<int, int> InsertHanlderAndJoinTableRecords(string chatIds, Dictionary<int, int> chartIdsDic, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            Dictionary<int, int> handleMap = new Dictionary<int, int>();
            foreach (KeyValuePair<int, int> chat in chartIdsDic)
            {
                string sql = "select ROWID,* from handle where ROWID in (select handle_id from chat_handle_join where chat_id=@p0)";
                // Every handle joined to the source chat is fetched; the same handle in several
                // chats is inserted once and found by id and service afterwards.
                foreach (Dictionary<string, object> row in ReadRows(sourceCmd, sql, chat.Key))
                {
                    int targetId = FindRowId(targetCmd, "select ROWID from handle where id=@p0 and service=@p1", row["id"], row["service"]);
                    if (targetId <= 0)
                    {
                        targetId = InsertTargetRow(targetCmd, "handle", row);
                    }
                    if (targetId > 0)
                    {
                        handleMap[Convert.ToInt32(row["ROWID"])] = targetId;
                        // The handle is joined to the target chat, and JoinChatAndHandle skips
                        // pairs that already exist.
                        JoinChatAndHandle(chat.Value, targetId, targetCmd);
                    }
                }
            }
            return handleMap;
        }

        private static void JoinChatAndHandle(int chatId, int handleId, SQLiteCommand targetCmd)
        {
            // Inserts the join row only when count(*) finds no row with this chat_id and handle_id
            // pair.
            if (FindRowId(targetCmd, "select count(*) from chat_handle_join where chat_id=@p0 and handle_id=@p1", chatId, handleId) == 0)
            {
                InsertTargetRow(targetCmd, "chat_handle_join", new Dictionary<string, object> { { "chat_id", chatId }, { "handle_id", handleId } });
            }
        }

        /// <summary>
        /// 选中的消息复制到目标库（guid已在目标库的不再插入）并连上目标会话；返回源消息ROWID到目标消息ROWID
        /// </summary>
        private Dictionary<int, int> InsertMessageAndChatMessageJoinRecords(string msgIds, string chatIds, Dictionary<int, int> chartIdsDic,
            Dictionary<int, int> chartAndhandleId, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            Dictionary<int, int> messageMap = new Dictionary<int, int>();
            // A null or empty id list gives an empty map without touching either database.
            if (string.IsNullOrEmpty(msgIds))
            {
                return messageMap;
            }
            foreach (string msgId in msgIds.Split(','))
            {
                // The left join adds the message's source chat as source_chat_id. A message in
                // several chats yields several rows, and only the first is used; the alias is not
                // a message column, so InsertTargetRow drops it.
                string sql = "select m.ROWID,m.*,j.chat_id as source_chat_id from message m left join chat_message_join j on j.message_id=m.ROWID where m.ROWID=@p0";
                List<Dictionary<string, object>> rows = ReadRows(sourceCmd, sql, Convert.ToInt32(msgId));
                // Messages missing from the source, or whose guid is already in the target, are
                // skipped and do not appear in the map.
                if (rows.Count == 0 || FindRowId(targetCmd, "select ROWID from message where guid=@p0", rows[0]["guid"]) > 0)
                {
                    continue;
                }
                Dictionary<string, object> row = rows[0];
                int handleId = row["handle_id"] != DBNull.Value ? Convert.ToInt32(row["handle_id"]) : 0;
                // The source handle_id is translated through the handle map; a handle that was not
                // copied, including 0 for no handle, becomes 0.
                row["handle_id"] = chartAndhandleId.ContainsKey(handleId) ? chartAndhandleId[handleId] : 0;
                int targetId = InsertTargetRow(targetCmd, "message", row);
                if (targetId > 0)
                {
                    int sourceChatId = row["source_chat_id"] != DBNull.Value ? Convert.ToInt32(row["source_chat_id"]) : 0;
                    // When the source chat was not mapped, the first mapped chat is used, so
                    // chartIdsDic must hold at least one entry here. message_date takes the source
                    // date as read, without TargetDate conversion.
                    int targetChatId = chartIdsDic.ContainsKey(sourceChatId) ? chartIdsDic[sourceChatId] : chartIdsDic.First().Value;
                    InsertTargetRow(targetCmd, "chat_message_join", new Dictionary<string, object> { { "chat_id", targetChatId }, { "message_id", targetId }, { "message_date", row["date"] } });
                    messageMap[Convert.ToInt32(row["ROWID"])] = targetId;
                    SuccessCount += 1;
                }
            }
            return messageMap;
        }

        /// <summary>
        /// 附件与消息的对照（目标附件ROWID到目标消息ROWID）写入message_attachment_join
        /// </summary>
        private void InsertMessage_attachment_JoinTable(Dictionary<int, int> attachDics, SQLiteCommand targetCmd)
        {
            // Keys are target attachment ROWIDs and values are target message ROWIDs; each pair is
            // inserted as read, without checking for an existing join row.
            foreach (KeyValuePair<int, int> attach in attachDics)
            {
                InsertTargetRow(targetCmd, "message_attachment_join", new Dictionary<string, object> { { "message_id", attach.Value }, { "attachment_id", attach.Key } });
            }
        }

        /// <summary>
        /// 已删除的消息写入目标会话
        /// </summary>
        private void InsertDeletedMessageAndJoinTableRecords(List<MessageModel> delMsgList, int chartID, int handleID, SQLiteCommand targetCmd)
        {
            foreach (MessageModel message in delMsgList)
            {
                // A null chat is passed, so service falls back to the message's own value or
                // "SMS", the account is empty, and each insert counts toward DelSuccessCount.
                InsertMessageAndMessageJoin(message, chartID, handleID, targetCmd, null, true);
            }
        }

        /// <summary>
        /// 目标库（iOS 6以上）中的会话：guid相同的会话已在时用它，否则插入；返回会话ROWID
        /// </summary>
        private int InsertHightChat(SMSChatModel chat, SQLiteCommand targetCmd)
        {
            string identifier = ChatIdentifierOf(chat);
            // A chat guid containing ";" is kept; otherwise one is built as service;-;identifier,
            // for example "SMS;-;123" for an SMS chat with identifier 123.
            string guid = !string.IsNullOrEmpty(chat.ChatGuid) && chat.ChatGuid.Contains(";") ? chat.ChatGuid : ChatService(chat) + ";-;" + identifier;
            int chatId = FindRowId(targetCmd, "select ROWID from chat where guid=@p0", guid);
            if (chatId > 0)
            {
                return chatId;
            }
            // A new chat gets style 43 when it has more than one address and 45 otherwise, with
            // state 3; the result is 0 if the insert adds no row.
            return InsertTargetRow(targetCmd, "chat", new Dictionary<string, object>
            {
                { "guid", guid }, { "style", chat.AddressList.Count > 1 ? 43 : 45 }, { "state", 3 }, { "chat_identifier", identifier },
                { "service_name", ChatService(chat) }, { "room_name", chat.CacheRoomNames }, { "account_login", chat.AccountLogin },
                { "is_archived", 0 }, { "last_addressed_handle", identifier }
            });
        }

        /// <summary>
        /// Deleted chats go through the same find-or-insert as live chats.
        /// </summary>
        private int InsertDeletedChartRecords(SMSChatModel chat, SQLiteCommand targetCmd)
        {
            return InsertHightChat(chat, targetCmd);
        }

        /// <summary>
        /// 会话各地址的handle（已在的用它）连上会话；返回第一个handle的ROWID，没有时返回-1
        /// </summary>
        private int InsertHightChatAndHandle(SMSChatModel chat, int chatId, SQLiteCommand targetCmd)
        {
            int firstHandleId = -1;
            // Empty and "0" addresses are dropped and repeats removed; a chat with none left falls
            // back to its identifier, so a one-to-one chat still gets a handle.
            List<string> addresses = chat.AddressList.Where(a => !string.IsNullOrEmpty(a) && a != "0").Distinct().ToList();
            if (addresses.Count == 0 && !string.IsNullOrEmpty(ChatIdentifierOf(chat)))
            {
                addresses.Add(ChatIdentifierOf(chat));
            }
            foreach (string address in addresses)
            {
                // Handles are matched on both id and service, so the same address under another
                // service gets its own handle row.
                int handleId = FindRowId(targetCmd, "select ROWID from handle where id=@p0 and service=@p1", address, ChatService(chat));
                if (handleId <= 0)
                {
                    handleId = InsertTargetRow(targetCmd, "handle", new Dictionary<string, object>
                    {
                        { "id", address }, { "country", chat.Country }, { "service", ChatService(chat) }, { "uncanonicalized_id", address }
                    });
                }
                if (handleId > 0)
                {
                    // With chatId 0 or less the handle is still found or created, but not joined
                    // to any chat.
                    if (chatId > 0)
                    {
                        JoinChatAndHandle(chatId, handleId, targetCmd);
                    }
                    if (firstHandleId == -1)
                    {
                        firstHandleId = handleId;
                    }
                }
            }
            // -1 means no handle could be found or made; the message insert turns any value below
            // 1 into handle_id 0.
            return firstHandleId;
        }

        private int InsertDeletedHanlderAndJoinTableRecords(SMSChatModel chat, int chatId, SQLiteCommand targetCmd)
        {
            return InsertHightChatAndHandle(chat, chatId, targetCmd);
        }

        /// <summary>
        /// 一条消息写入目标库（iOS 6以上）并连上会话；返回消息ROWID，没有插入时返回0
        /// </summary>
        private int InsertMessageAndMessageJoin(MessageModel message, int chatId, int handleId, SQLiteCommand targetCmd, SMSChatModel chat, bool isDeleted)
        {
            long date = TargetDate(message.MsgDate);
            // Each call makes a new upper-case GUID, so no guid lookup against existing target
            // messages is done on this path. An empty subject is stored as NULL, date and
            // date_read pass through TargetDate, and cache_has_attachments is 1 only when the
            // model lists at least one attachment.
            int messageId = InsertTargetRow(targetCmd, "message", new Dictionary<string, object>
            {
                { "guid", Guid.NewGuid().ToString().ToUpper() }, { "text", message.MsgText }, { "handle_id", handleId > 0 ? handleId : 0 },
                { "subject", string.IsNullOrEmpty(message.Subject) ? null : message.Subject },
                { "service", !string.IsNullOrEmpty(message.Service) ? message.Service : ChatService(chat) },
                { "account", chat != null ? chat.AccountLogin : "" }, { "date", date }, { "date_read", TargetDate(message.MsgReadDate) },
                { "date_delivered", 0 }, { "is_delivered", message.IsDelivered }, { "is_finished", 1 }, { "is_from_me", message.IsFromMe },
                { "is_read", message.IsRead }, { "is_sent", message.IsSent }, { "attributedBody", message.AttributedBody },
                { "cache_roomnames", message.CacheRoomNames },
                { "cache_has_attachments", message.AttachmentList != null && message.AttachmentList.Count > 0 ? 1 : 0 }
            });
            if (messageId > 0)
            {
                // message_date gets the converted date, the same value stored in message.date.
                InsertTargetRow(targetCmd, "chat_message_join", new Dictionary<string, object> { { "chat_id", chatId }, { "message_id", messageId }, { "message_date", date } });
                if (isDeleted)
                    DelSuccessCount += 1;
                else
                    SuccessCount += 1;
            }
            return messageId;
        }

        /// <summary>
        /// iOS 5：源消息（查询语句用源命令上已有的参数）写入目标message表的groupId组；
        /// 返回最新（ROWID最大）的源消息及其目标消息的ROWID；messageIds记下每条源消息ROWID对应的目标ROWID
        /// </summary>
        private void InsertLowMessage(string messageSelSql, int groupId, out int targetNewestId, out int sourceNewestId, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> messageIds)
        {
            targetNewestId = 0;
            sourceNewestId = 0;
            // No values are passed, so the query runs with whatever parameters the caller left on
            // sourceCmd.
            foreach (Dictionary<string, object> row in ReadRows(sourceCmd, messageSelSql))
            {
                int sourceId = Convert.ToInt32(row["ROWID"]);
                // Each row is moved into the target group, and its source ROWID is dropped by
                // InsertTargetRow.
                row["group_id"] = groupId;
                int targetId = InsertTargetRow(targetCmd, "message", row);
                if (targetId > 0)
                {
                    messageIds[sourceId] = targetId;
                    SuccessCount += 1;
                    // The newest pair follows the largest source ROWID among inserted rows: with
                    // source 7 going to 40, 9 to 41 and 8 to 42, the result is source 9 and target
                    // 41. Both stay 0 when nothing is inserted.
                    if (sourceId > sourceNewestId)
                    {
                        sourceNewestId = sourceId;
                        targetNewestId = targetId;
                    }
                }
            }
        }

        /// <summary>
        /// iOS 6以上的消息写入iOS 5的message表（Unix时间，flags 3发出、2收到）；返回消息ROWID
        /// </summary>
        private int InsertHightToLowMessage(int groupId, MessageModel message, SMSChatModel chat, SQLiteCommand targetCmd)
        {
            // The date goes through Tools.ConvertHightToLowTime; flags is 3 when IsFromMe is 1 and
            // 2 otherwise. The address falls back to the chat identifier, and chat is used for
            // Country, so it must not be null.
            int messageId = InsertTargetRow(targetCmd, "message", new Dictionary<string, object>
            {
                { "address", !string.IsNullOrEmpty(message.Address) ? message.Address : ChatIdentifierOf(chat) },
                { "date", Tools.ConvertHightToLowTime(message.MsgDate) }, { "text", message.MsgText }, { "flags", message.IsFromMe == 1 ? 3 : 2 },
                { "replace", 0 }, { "group_id", groupId }, { "association_id", 0 }, { "height", 0 }, { "uiflags", 0 }, { "version", 0 },
                { "country", chat.Country }, { "read", message.IsRead }, { "madrid_version", 0 }, { "madrid_type", 0 }, { "madrid_error", 0 },
                { "is_madrid", 0 }, { "madrid_date_read", 0 }, { "madrid_date_delivered", 0 }
            });
            if (messageId > 0)
            {
                SuccessCount += 1;
            }
            return messageId;
        }

        /// <summary>
        /// 已删除的消息写入iOS 5的目标库：群组（msg_group、group_member）或iMessage会话（madrid_chat）
        /// </summary>
        private void InsertDeletedMadridChartRecords(SMSChatModel chat, SQLiteCommand targetCmd)
        {
            // Only messages flagged IsDeleteData whose IsSelected is not false are written; with
            // none, nothing is created.
            List<MessageModel> messages = chat.MsgModelList.FindAll(m => m.IsDeleteData && m.IsSelected != false);
            if (messages.Count == 0)
            {
                return;
            }
            // A chat with a GroupId, or with no identifier, goes into a new msg_group: type 1 with
            // more than one address, otherwise 0. If the group cannot be created the method
            // returns without writing anything else.
            if (chat.GroupId != 0 || string.IsNullOrEmpty(chat.ChatIdentifier))
            {
                int groupId = InsertTargetRow(targetCmd, "msg_group", new Dictionary<string, object> { { "type", chat.AddressList.Count > 1 ? 1 : 0 }, { "unread_count", 0 } });
                if (groupId <= 0)
                {
                    return;
                }
                // Members are the chat's distinct addresses other than empty and "0", each stored
                // with the chat's country.
                foreach (string address in chat.AddressList.Where(a => !string.IsNullOrEmpty(a) && a != "0").Distinct())
                {
                    InsertTargetRow(targetCmd, "group_member", new Dictionary<string, object> { { "group_id", groupId }, { "address", address }, { "country", chat.Country } });
                }
                int newestId = 0;
                foreach (MessageModel message in messages)
                {
                    targetCmd.Parameters.Clear();
                    // Parameters are cleared before each call, and the largest returned ROWID is
                    // kept as the group's newest message.
                    newestId = Math.Max(newestId, InsertLowGroupMemberMessage(groupId, chat, message, targetCmd));
                }
                // newest_message is written after all inserts; it stays 0 when no message returned
                // a ROWID.
                SetCommand(targetCmd, "update msg_group set newest_message=@p0 where ROWID=@p1", new object[] { newestId, groupId });
                targetCmd.ExecuteNonQuery();
                targetCmd.Parameters.Clear();
            }
            else
            {
                // iMessage chats reuse a madrid_chat with the same chat_identifier and create one,
                // with style 45 and state 3, only when none exists.
                if (FindRowId(targetCmd, "select ROWID from madrid_chat where chat_identifier=@p0", chat.ChatIdentifier) <= 0)
                {
                    InsertTargetRow(targetCmd, "madrid_chat", new Dictionary<string, object>
                    {
                        { "guid", Guid.NewGuid().ToString().ToUpper() }, { "style", 45 }, { "state", 3 }, { "chat_identifier", chat.ChatIdentifier },
                        { "service_name", ChatService(chat) }, { "room_name", chat.CacheRoomNames }, { "account_login", chat.AccountLogin }
                    });
                }
                foreach (MessageModel message in messages)
                {
                    // Each message starts with an empty parameter collection on the shared target
                    // command.
                    targetCmd.Parameters.Clear();
                    InsertLowMadridChatMessage(chat, message, targetCmd);
                }
            }
        }

        #endregion
    }
}

/*
 * Reads SMS chats and messages from an iOS message SQLite database, in either the older layout
 * (group_member, madrid tables) or the newer chat/handle/message layout chosen by the ios5 flag,
 * and also recovers deleted message rows through the base class's table recovery calls. QueryData
 * is the entry point. It builds the live chats with their messages and attachment rows, places
 * recovered rows into matching or new chats flagged IsDeleteData, fills contact names from a
 * separate address book database, and returns the chats newest first. Attachment files are either
 * downloaded over the SFTP client, when one was given, or copied from backup files listed in the
 * manifest entries; both go into one temp folder, and each resolved attachment is raised through
 * SMSAttachmentEvent. All queries share the base class's dbConnection, which is opened and closed
 * around each phase, so the attachment query helpers only work while a caller holds it open.
 */
using System;
using SqliteDAO.Model;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.IO;
using ToolsBag.SysLog;
using DeviceConnector;
using DataRecovery.Utilities;
using DataRecovery.DataCenter;
using DataRecovery.DataCenter.SqliteRecovery;
using ToolsBag.BackupTools;

namespace BackupProject.DataCenter
{
    /// <summary>
    /// Per-backup state is fixed by the constructor. QueryData can then be called on the instance,
    /// and each call reopens the database it needs.
    /// </summary>
    public class SmsManager : AbstractDataDB
    {
        /// <summary>
        /// Ios5 或低版本
        /// </summary>
        private bool ios5;
        /// <summary>
        /// Manifest entries of an ordinary backup, searched by attachment GUID when no SFTP client
        /// is set. A null or empty list leaves attachments without files.
        /// </summary>
        private List<ManifestDataModel> _manifestDatas;
        /// <summary>
        /// When non-null, QueryMessageAttachmentJoinTable fetches attachment files over this client
        /// instead of from _manifestDatas.
        /// </summary>
        private SFTPClient _sftpClient;  //高级备份专用字段

        /// <summary>
        /// Callback signature for SMSAttachmentEvent, which receives the attachment whose
        /// AttachDetailList was just filled.
        /// </summary>
        public delegate void SMSAttachmentHandler(AttachmentModel AttachmentItem);
        /// <summary>
        /// Raised once per attachment after its files are resolved, during QueryData, so
        /// subscribers must attach before calling it.
        /// </summary>
        public event SMSAttachmentHandler SMSAttachmentEvent;

        /// <summary>
        /// Path of the address book SQLite file used by QueryContactInfo. If it is empty or the
        /// file is missing, contact names are skipped.
        /// </summary>
        private string _contactdb="";
        private string _attachmentPath="";//附件下载临时路径,高级备份专用字段

        /// <summary>
        /// Only stores inputs and prepares the attachment folder. No database is opened here.
        /// </summary>
        public SmsManager(string dbPath, bool ios5, string contactdb, List<ManifestDataModel> manifestDatas, SFTPClient sftpClient)
            : base(dbPath)
        {
            this.dbPath = dbPath;
            this.ios5 = ios5;
            _contactdb = contactdb;
            _manifestDatas = manifestDatas;
            _sftpClient = sftpClient;
            // The folder is created now so the later download and copy steps can write into it
            // without checking.
            _attachmentPath = GetAttachmentTempFolder();
        }

        /// <summary>
        /// 附件下载临时目录
        /// </summary>
        /// <returns></returns>
        private string GetAttachmentTempFolder()
        {
            // Builds three fixed nested folder names under the user temp path, creating each level
            // if missing. It returns the same path on every call, so attachments from separate
            // runs share this folder.
            string folder = Path.GetTempPath();
            folder = Path.Combine(folder, "calriVio");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            folder = Path.Combine(folder, "PhoneRescue");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            folder = Path.Combine(folder, "SMSAttachment");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        #region ios6之后7之前，查询所有短信以及附带附件(除<=5，actaullfstype ,Manifest 5 & 6)
        /// <summary>
        /// ios6之后7之前，查询所有短信以及附带附件
        /// </summary>
        /// <returns></returns>
        public List<SMSChatModel> QueryData()
        {
            // Stays null when no chats and no recovered rows are found, and the method then
            // returns null rather than an empty list.
            List<SMSChatModel> chatList = null;
            // Filled in place by the Query5DeletedData or Query6DeletedData call below, then
            // merged into chatList.
            List<MessageModel> deleteMessages = new List<MessageModel>();
            // The old layout has no handle table, so recovered rows cannot be grouped by sender
            // and go into one shared chat instead.
            if (ios5)
            {
                LogMessager.WriteInfo("---------Query SMS DataBase Ios5 Datas----------");
                chatList = Get5ChatInfor();
                Query5DeletedData(deleteMessages);
                // Recovered old-layout rows carry no handle, so they are kept together in one
                // chat flagged IsDeleteData.
                if (deleteMessages.Count > 0)
                {
                    if (chatList == null) chatList = new List<SMSChatModel>();
                    SMSChatModel deletedChat = new SMSChatModel();
                    deletedChat.IsDeleteData = true;
                    deletedChat.ChatIdentifier = LanguageResManager.GetResourceValue("text_Common_id_12");
                    deletedChat.FirstName = deletedChat.ChatIdentifier;
                    deletedChat.MsgModelList = deleteMessages;
                    chatList.Add(deletedChat);
                }
            }
            else
            {
                LogMessager.WriteInfo("---------Query SMS Datas----------");
                // Live chats must be loaded first, so that recovered rows whose handle matches a
                // live chat identifier can join that chat.
                chatList = Get6ChatInfor();
                Query6DeletedData(deleteMessages);
                // Maps handle ROWID to identifier, plus key 0 for the shared no-identifier text. A
                // recovered row whose handle_id is 0 therefore joins the shared chat.
                Dictionary<int, string> handleDic = QueryMessageHandler();
                if (deleteMessages != null && deleteMessages.Count > 0)
                {
                    if (chatList == null) chatList = new List<SMSChatModel>();
                    foreach (MessageModel model in deleteMessages)
                    {
                        // Example: a recovered row with HandleId 4, where handle 4 has id "12345",
                        // is appended to the existing chat with ChatIdentifier "12345", or to a
                        // new IsDeleteData chat with that identifier.
                        if (handleDic.ContainsKey(model.HandleId))
                        {
                            string identifier = handleDic[model.HandleId];
                            if (string.IsNullOrEmpty(identifier))
                            {
                                identifier = LanguageResManager.GetResourceValue("text_Common_id_12");
                            }
                            // Matching is by exact identifier text, so recovered rows join both
                            // live chats and chats created earlier in this loop.
                            SMSChatModel chat = chatList.Find(s => s.ChatIdentifier == identifier);
                            if (chat != null)
                            {
                                chat.MsgModelList.Add(model);
                            }
                            else
                            {
                                chat = new SMSChatModel();
                                chat.IsDeleteData = true;
                                chat.FirstName = identifier;
                                chat.ChatIdentifier = identifier;
                                // LastMsgDate is taken only from the first recovered row that
                                // creates the chat. Rows appended later do not change it.
                                chat.LastMsgDate = model.MsgDate;
                                chat.MsgModelList.Add(model);
                                chatList.Add(chat);
                            }
                        }
                        else
                        {
                            // A handle missing from the dictionary gives a new single-message chat
                            // for each such row, rather than one chat shared by all of them.
                            SMSChatModel chat = new SMSChatModel();
                            chat.IsDeleteData = true;
                            chat.ChatIdentifier = LanguageResManager.GetResourceValue("text_Common_id_12");
                            chat.LastMsgDate = model.MsgDate;
                            chat.FirstName = LanguageResManager.GetResourceValue("text_Common_id_12");
                            chat.MsgModelList.Add(model);
                            chatList.Add(chat);
                        }
                    }
                }
            }
            // Contact lookup runs on live and recovered chats alike, so a recovered chat's
            // FirstName can be replaced by an address book name.
            if (chatList != null && chatList.Count > 0)
            {
                LogMessager.WriteInfo("Query SMS Contact Datas");
                QueryContactInfo(chatList, ios5);
                LogMessager.WriteInfo("---------Query SMS Datas End----------");
                // Sorting uses LastMsgDate, the newest message date per chat, so the most recent
                // conversation comes first. Chats whose date stayed 0 sort last.
                return chatList.OrderByDescending(m => m.LastMsgDate).ToList();
            }
            return null;

        }
        /// <summary>
        /// 组装聊天用户列表基本信息
        /// </summary>
        private List<SMSChatModel> Get6ChatInfor()
        {
            List<SMSChatModel> chatList = null;
            // The connection stays open through both the chat query and every per-chat message and
            // attachment query, and closes only at the end.
            if (OpenDBCon())
            {
                // When the chat table is absent, chatList stays null and no message queries run.
                if (CheckTableExist("chat"))
                {
                    // The left join pairs each chat with the handle row that has the same ROWID. A
                    // chat without such a row gets a null id.
                    string sql = "select a.ROWID,a.guid,b.id,a.service_name,a.chat_identifier from chat as a left join handle as b on a.ROWID=b.ROWID";
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                chatList = new List<SMSChatModel>();
                                while (reader.Read())
                                {
                                    SMSChatModel chatModel = new SMSChatModel();
                                    // ROWID defaults to 0 when it is null or cannot be converted.
                                    // That chat's message query then uses chat_id=0.
                                    chatModel.RowId = 0;
                                    if (reader["ROWID"] != null)
                                    {
                                        try
                                        {
                                            chatModel.RowId = Convert.ToInt32(reader["ROWID"]);
                                        }
                                        catch 
                                        {
                                            chatModel.RowId = 0;
                                        }
                                    }
                                    chatModel.ChatGuid = reader["guid"] != null ? reader["guid"].ToString() : "";
                                    chatModel.HandleId = reader["id"] != null ? reader["id"].ToString() : "";
                                    chatModel.HandleService = reader["service_name"] != null ? reader["service_name"].ToString() : "";
                                    chatModel.ChatIdentifier = reader["chat_identifier"] != null ? reader["chat_identifier"].ToString() : "";
                                    // ContactName starts as the identifier and is replaced later
                                    // only if QueryContactInfo finds an address book match.
                                    chatModel.ContactName = chatModel.ChatIdentifier;
                                    chatList.Add(chatModel);
                                }
                            }
                        }
                    }
                }

                if (chatList != null && chatList.Count > 0)
                {
                    foreach (SMSChatModel chatModel in chatList)
                    {
                        // The chat ROWID links messages through chat_message_join. It is inserted
                        // as a number, so no quoting is needed.
                        int chatRowId=chatModel.RowId;
                        List<MessageModel> messageList = new List<MessageModel>();
                        chatModel.MsgModelList = messageList;

                        StringBuilder sql = new StringBuilder();
                        sql.Append("select");
                        sql.Append(" ROWID,text,handle_id,subject,date,date_read,is_delivered,is_finished,cache_has_attachments,is_read,is_sent ");
                        sql.Append("from Message where ROWID in (select message_id from chat_message_join where chat_id=");
                        sql.Append(chatRowId);
                        // Newest first, so the first row read carries the chat's latest date.
                        sql.Append(") order by date desc");

                        using (SQLiteCommand cmd = new SQLiteCommand(sql.ToString(), dbConnection))
                        {
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        MessageModel msgModel = new MessageModel();
                                        msgModel.RowId = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0;
                                        msgModel.MsgText = reader["text"] != null ? reader["text"].ToString() : "";
                                        // IsTextMedia is set only when the text still has content
                                        // after all object replacement characters are removed.
                                        // Example: text made only of that character stays false,
                                        // while "hi" followed by it becomes true.
                                        if (!string.IsNullOrEmpty(msgModel.MsgText))
                                        {
                                            string txxt = msgModel.MsgText.Replace("￼", "");
                                            if (!string.IsNullOrEmpty(txxt))
                                            {
                                                msgModel.IsTextMedia = true;
                                            }
                                        }
                                        msgModel.Subject = reader["subject"] != null ? reader["subject"].ToString() : "";
                                        msgModel.MsgDate = reader["date"] != null ? long.Parse(reader["date"].ToString()) : 0;
                                        // Because rows arrive in descending date order, only the
                                        // first non-zero date sets LastMsgDate. A leading row with
                                        // date 0 lets the next row set it instead.
                                        if (chatModel.LastMsgDate == 0)
                                        {
                                            chatModel.LastMsgDate = msgModel.MsgDate;
                                        }
                                        msgModel.MsgReadDate = reader["date_read"] != null ? long.Parse(reader["date_read"].ToString()) : 0;

                                        msgModel.IsDelivered = reader["is_delivered"] != null ? System.Convert.ToBoolean(reader["is_delivered"]) : false;
                                        msgModel.IsFinished = reader["is_finished"] != null ? System.Convert.ToBoolean(reader["is_finished"]) : false;
                                        msgModel.IsAttachments = reader["cache_has_attachments"] != null ? System.Convert.ToBoolean(reader["cache_has_attachments"]) : false;
                                        msgModel.IsRead = reader["is_read"] != null ? System.Convert.ToBoolean(reader["is_read"]) : false;
                                        msgModel.IsSent = reader["is_sent"] != null ? System.Convert.ToBoolean(reader["is_sent"]) : false;
                                        // A message flagged both read and sent is shown as unread,
                                        // so the read flag only marks received messages.
                                        if(msgModel.IsRead&&msgModel.IsSent)
                                        {
                                            msgModel.IsRead = false;
                                        }
                                        // Attachment rows are queried only when
                                        // cache_has_attachments is set. This runs on the
                                        // still-open connection.
                                        if (msgModel.IsAttachments)
                                        {
                                            msgModel.AttachmentList = QueryMessageAttachmentJoinTable(msgModel.RowId);
                                        }
                                        // FormatDate keeps only the date and the hour, and returns
                                        // empty text for 0 or an unconvertible value.
                                        msgModel.MsgDateText = FormatDate(msgModel.MsgDate);
                                        msgModel.MsgReadDateText = FormatDate(msgModel.MsgReadDate);
                                        chatModel.MsgModelList.Add(msgModel);
                                    }
                                }
                            }
                        }
                    }
                }
                // Closed only inside the successful-open branch, after every nested query has
                // finished.
                CloseDBCon();
            }
            return chatList;
        }

        /// <summary>
        /// 组装聊天用户列表基本信息
        /// </summary>
        private List<SMSChatModel> Get5ChatInfor()
        {
            // Same result shape as Get6ChatInfor, built from the old group tables.
            List<SMSChatModel> chatList = null;
            if (OpenDBCon())
            {
                // Existence of madrid_chat is the check, but the chat rows themselves come from
                // group_member.
                if (CheckTableExist("madrid_chat"))
                {
                    // group_member can hold several rows per group, one per member address.
                    string sql = "select * from group_member";
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                chatList = new List<SMSChatModel>();
                                while (reader.Read())
                                {
                                    SMSChatModel chatModel = new SMSChatModel();
                                    chatModel.RowId = reader["group_id"] != null ? Convert.ToInt32(reader["group_id"]) : 0;
                                    // Only the first row of each group_id is kept, so a group chat
                                    // takes its first member's address as its identifier.
                                    if (chatList.Exists(c => c.RowId == chatModel.RowId)) continue;

                                    chatModel.ChatIdentifier = reader["address"] != null ? reader["address"].ToString() : "";
                                    chatList.Add(chatModel);
                                }
                            }
                        }
                    }
                }

                if (chatList != null && chatList.Count > 0)
                {
                    foreach (SMSChatModel chatModel in chatList)
                    {
                        int groupId = chatModel.RowId;
                        chatModel.MsgModelList = new List<MessageModel>();

                        StringBuilder sql = new StringBuilder();
                        // group_id is inserted as a number. This query has no ORDER BY, so
                        // messages keep the order SQLite returns them in.
                        sql.Append("SELECT ROWID,text,subject,date,madrid_date_read,madrid_date_delivered,madrid_attachmentInfo,flags FROM message where group_id =");
                        sql.Append(groupId);
                        using (SQLiteCommand cmd = new SQLiteCommand(sql.ToString(), dbConnection))
                        {
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        MessageModel msgModel = new MessageModel();
                                        msgModel.RowId = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0;
                                        msgModel.MsgText = reader["text"] != null ? reader["text"].ToString() : "";
                                        if (!string.IsNullOrEmpty(msgModel.MsgText))
                                        {
                                            string txxt = msgModel.MsgText.Replace("￼", "");
                                            if (!string.IsNullOrEmpty(txxt))
                                            {
                                                msgModel.IsTextMedia = true;
                                            }
                                        }

                                        msgModel.Subject = reader["subject"] != null ? reader["subject"].ToString() : "";
                                        msgModel.MsgDate = reader["date"] != null ? long.Parse(reader["date"].ToString()) : 0;
                                        // LastMsgDate is set from the first row read that has a
                                        // non-zero date.
                                        if (chatModel.LastMsgDate == 0)
                                        {
                                            chatModel.LastMsgDate = msgModel.MsgDate;
                                        }
                                        msgModel.MadridDateRead = reader["madrid_date_read"] != null ? long.Parse(reader["madrid_date_read"].ToString()) : 0;
                                        msgModel.MadridDateDelivered = reader["madrid_date_delivered"] != null ? long.Parse(reader["madrid_date_delivered"].ToString()) : 0;
                                        // IsFinished is true when exactly one of the read and
                                        // delivered dates is non-zero. Both zero or both non-zero
                                        // leave it false.
                                        if (msgModel.MadridDateRead == 0 && msgModel.MadridDateDelivered > 0)
                                        { msgModel.IsFinished = true; }
                                        else if (msgModel.MadridDateRead > 0 && msgModel.MadridDateDelivered == 0)
                                        { msgModel.IsFinished = true; }
                                        // Flag 2 marks the message read and not sent, and flag 3
                                        // marks it sent and not read. Other values besides 0 leave
                                        // both false.
                                        int flag = reader["flags"] != null ? Convert.ToInt32(reader["flags"].ToString()) : 0;
                                        if (flag == 2)
                                        { msgModel.IsRead = true; msgModel.IsSent = false; }
                                        else if (flag == 3)
                                        { msgModel.IsSent = true; msgModel.IsRead = false; }
                                        else if (flag == 0)
                                        {
                                            // For flag 0 the dates decide. Example: delivered 500
                                            // and read 0 gives IsSent true. Read 700 and delivered
                                            // 0 gives IsRead true. Both non-zero gives IsSent
                                            // true, because the second test needs delivered to be
                                            // 0.
                                            if (msgModel.MadridDateDelivered > 0)
                                            { msgModel.IsSent = true; msgModel.IsRead = false; }
                                            if (msgModel.MadridDateRead > 0 && msgModel.MadridDateDelivered == 0)
                                            { msgModel.IsRead = true; msgModel.IsSent = false; }
                                        }
                                        msgModel.MsgDateText = FormatDate(msgModel.MsgDate);
                                        // The attachment info is a blob whose parsed chunk names
                                        // supply the GUIDs for the madrid_attachment lookup.
                                        object attachObj = reader["madrid_attachmentInfo"];
                                        if (attachObj != null && !string.IsNullOrEmpty(attachObj.ToString()))
                                        {
                                            // A malformed blob, including one that throws from a
                                            // duplicate chunk name or a short length, leaves the
                                            // message with no attachments and does not stop the
                                            // loop.
                                            try
                                            {
                                                Dictionary<string, object> attDic = AnalyzeAttachmentInfoData(attachObj);
                                                if (attDic.Count > 0)
                                                {
                                                    msgModel.AttachmentInfoDic = attDic;
                                                    // An empty result means no chunk name looked like a
                                                    // GUID, so no query is run.
                                                    string whereSql = CreateSelectAttachmentWhereSQL(attDic);
                                                    if (!string.IsNullOrEmpty(whereSql))
                                                    {
                                                        msgModel.AttachmentList = QueryMessageAttachmentJoinTable(whereSql, msgModel.RowId);
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                        chatModel.MsgModelList.Add(msgModel);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The connection opened above is not closed on this path before returning.
            return chatList;
        }

        /// <summary>
        /// Builds the handle ROWID to identifier map used by QueryData to group recovered rows. It
        /// opens and closes its own connection.
        /// </summary>
        private Dictionary<int, string> QueryMessageHandler()
        {
            Dictionary<int, string> handlerDictionary = new Dictionary<int, string>();
            if (OpenDBCon())
            {
                string sql = "select rowid,id from handle";
                using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int rowId = reader["rowid"] != null ? Convert.ToInt32(reader["rowid"]) : 0;
                            string identifier = reader["id"] != null ? reader["id"].ToString() : "";
                            // Handles with empty identifiers are skipped, so their recovered rows
                            // fall into the missing-handle case in QueryData.
                            if (!string.IsNullOrEmpty(identifier))
                            {
                                handlerDictionary.Add(rowId, identifier);
                            }
                        }
                    }
                }
                CloseDBCon();
            }
            string emptyIdentifier = LanguageResManager.GetResourceValue("text_Common_id_12");
            // Added after the query, so any recovered row with handle_id 0 resolves to the shared
            // no-identifier text.
            handlerDictionary.Add(0, emptyIdentifier);
            return handlerDictionary;
        }

        /// <summary>
        /// 5以及以下查询短信删除数据
        /// </summary>
        /// <param name="messageList"></param>
        private void Query5DeletedData(List<MessageModel> messageList)
        {
            // Rebinding here affects only the local reference. QueryData always passes a list and
            // reads it back.
            if (messageList == null) messageList = new List<MessageModel>();
            LogMessager.WriteInfo("Query SMS Database 5 Delete Datas");
            string TableName = "message";
            // The connection is needed only to read the table's layout. It is closed again before
            // the recovery calls, which work from resolvePath instead.
            if (OpenDBCon())
            {
                QueryTablePragma(TableName);//查询message表物理结构信息
                CloseDBCon();
            }
            // resolvePath must be non-empty after the layout step. Otherwise recovery ends here
            // with only a log line, and the table is not closed or freed.
            if (string.IsNullOrEmpty(resolvePath))
            {
                LogMessager.WriteInfo("Resolve Path Is Null. Read Delete Data Is Failed.");
                return;
            }
            // Column order matters: the loop below reads columns by index 0 to 3.
            string[] columns = new string[] {"text",
                    "subject",
                     "madrid_date_read",
                    "madrid_date_delivered"
            };
            // If none of the named columns is found in the layout, nothing is recovered.
            List<SqlitePragma> sqlitePragmas = SearchColumnsInfo(columns);
            if (sqlitePragmas == null || sqlitePragmas.Count <= 0)
            {
                LogMessager.WriteInfo("sqliteprargmas is null.");
                return;
            }
            if (TableIsReady(TableName))
            {
                // Fetches the SetValidRule entry point from the loaded library by name. A null
                // delegate ends the method before any rows are read.
                DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule setValidRule = (DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule)dllInvoke.Invoke("SetValidRule", typeof(DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule));
                if (setValidRule == null)
                {
                    return;
                }
                foreach (SqlitePragma sqlitePragma in sqlitePragmas)
                {
                    // Each located column is registered by its ColumnId with an empty string and
                    // null, before any rows are read.
                    setValidRule(sqlitePragma.ColumnId, "", null);
                }
                // Row numbers are taken as 1 up to this count.
                int rows = GetTableRows(TableName);
                if (rows > 0)
                {
                    for (int rowId = 1; rowId <= rows; rowId++)
                    {
                        // Each row is read in its own try, so one bad row is logged and the scan
                        // continues.
                        try
                        {
                            MessageModel msgModel = new MessageModel();
                            msgModel.MsgText = GetTextColumnData(TableName, columns[0], rowId);
                            msgModel.Subject = GetTextColumnData(TableName, columns[1], rowId);
                            msgModel.MadridDateRead = GetInt64ColumnData(TableName, columns[2], rowId);
                            msgModel.MadridDateDelivered = GetInt64ColumnData(TableName, columns[3], rowId);
                            // Every recovered row is kept, even one whose text is empty, and all
                            // of them are marked as text.
                            msgModel.IsTextMedia = true;
                            messageList.Add(msgModel);
                        }
                        catch (Exception exp)
                        {
                            LogMessager.WriteInfo(string.Format("query sigle message(delete) error!---StackTrace:{0}---Message:{1}", exp.StackTrace, exp.Message));
                        }
                    }


                }
                else
                {
                    LogMessager.WriteInfo(string.Format("{0} Delete Data Row Count 0", TableName));
                }
            }
            // This cleanup runs whether or not the table was ready, but not after the early
            // returns above.
            CloseTable(TableName);
            FreeSqlLibraryData();
            FreeLoadLibrary();
            LogMessager.WriteInfo("Query SMS Database 5 Delete Datas End");
        }

        /// <summary>
        /// 6-(7-8beta2分界线以下)查询短信删除数据
        /// </summary>
        /// <param name="messageList"></param>
        private void Query6DeletedData(List<MessageModel> messageList)
        {
            // Same sequence as Query5DeletedData, for the newer message table, which also carries
            // handle_id and dates.
            if (messageList == null) messageList = new List<MessageModel>();
            LogMessager.WriteInfo("Query SMS Database >5 Delete Datas");
            string TableName = "message";
            if (OpenDBCon())
            {
                QueryTablePragma(TableName);//查询message表物理结构信息
                CloseDBCon();
            }
            // An empty resolvePath after the layout step ends recovery with a log line, and no
            // table cleanup runs.
            if (string.IsNullOrEmpty(resolvePath))
            {
                LogMessager.WriteInfo("Resolve Path Is Null. Read Delete Data Is Failed.");
                return;
            }
            // Columns are read below by name, so this array only drives which columns get a valid
            // rule.
            string[] columns = new string[] { "text",
                                                           "handle_id",
                                                            "subject",
                                                           "date",
                                                            "date_read"
            };

            List<SqlitePragma> sqlitePragmas = SearchColumnsInfo(columns);
            if (sqlitePragmas == null || sqlitePragmas.Count <= 0)
            {
                LogMessager.WriteInfo("sqliteprargmas is null.");
                return;
            }
            if (TableIsReady(TableName))
            {
                DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule setValidRule = (DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule)dllInvoke.Invoke("SetValidRule", typeof(DataRecovery.DataCenter.SqliteRecovery.DllInvoke.SetValidRule));
                if (setValidRule == null)
                {
                    return;
                }
                foreach (SqlitePragma sqlitePragma in sqlitePragmas)
                {
                    setValidRule(sqlitePragma.ColumnId, "", null);
                }
                // Rows are visited from 1 to this count, inclusive.
                int rows = GetTableRows(TableName);
                if (rows > 0)
                {
                    for (int rowId = 1; rowId <= rows; rowId++)
                    {
                        try
                        {
                            string msgText = GetTextColumnData(TableName, "text", rowId);
                            // Rows with empty text are dropped, unlike the old layout path.
                            if (string.IsNullOrEmpty(msgText)) continue;
                            MessageModel msgModel = new MessageModel();
                            msgModel.MsgText = msgText;
                            // handle_id is what QueryData uses to attach the recovered row to a
                            // sender's chat.
                            msgModel.HandleId = GetInt32ColumnData(TableName, "handle_id", rowId);
                            msgModel.Subject = GetTextColumnData(TableName, "subject", rowId);
                            msgModel.MsgDate = GetInt64ColumnData(TableName, "date", rowId);
                            msgModel.MsgReadDate = GetInt64ColumnData(TableName, "date_read", rowId);
                            // Recovered rows carry fixed status flags and never attachments, since
                            // no attachment join is read for them.
                            msgModel.IsDelivered = false;
                            msgModel.IsFinished = false;
                            msgModel.IsRead = true;
                            msgModel.IsTextMedia = true;
                            msgModel.IsAttachments = false;
                            messageList.Add(msgModel);
                        }
                        catch (Exception exp)
                        {
                            LogMessager.WriteInfo(string.Format("query sigle message(delete) error!---StackTrace:{0}---Message:{1}", exp.StackTrace, exp.Message));
                        }
                    }


                }
                else
                {
                    LogMessager.WriteInfo(string.Format("{0} Delete Data Row Count 0", TableName));
                }
            }
            // Releases the recovery resources after a normal or not-ready pass, but not after the
            // early returns.
            CloseTable(TableName);
            FreeSqlLibraryData();
            FreeLoadLibrary();
            LogMessager.WriteInfo("Query SMS Database >5 Delete Datas End");
        }

        /// <summary>
        /// Requires dbConnection to be open already, as it is inside Get6ChatInfor. MsgID is
        /// inserted as a number into the join subquery.
        /// </summary>
        private List<AttachmentModel> QueryMessageAttachmentJoinTable(int MsgID)
        {
            List<AttachmentModel> AttachmentList = new List<AttachmentModel>();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT * FROM attachment where ROWID in (select attachment_id from message_attachment_join where message_id=");
            sb.Append(MsgID);
            sb.Append(")");
            using (SQLiteCommand cmd = new SQLiteCommand(sb.ToString(), dbConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            AttachmentModel AttModel = new AttachmentModel();
                            AttModel.MsgID = MsgID;
                            AttModel.RowID = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0;
                            // guid and the two dates are checked against DBNull. A null guid
                            // becomes empty text, which later matching in
                            // MatchAttachmentManifestDB depends on.
                            AttModel.AttGUID = reader["guid"] != DBNull.Value ? reader["guid"].ToString() : "";
                            AttModel.CreateDate = reader["created_date"] != DBNull.Value ? long.Parse(reader["created_date"].ToString()) : 0;
                            AttModel.StartDate = reader["start_date"] != DBNull.Value ? long.Parse(reader["start_date"].ToString()) : 0;
                            AttModel.FileName = reader["filename"] != null ? reader["filename"].ToString() : "";
                            AttModel.UtiName = reader["uti"] != null ? reader["uti"].ToString() : "";
                            AttModel.MimeType = reader["mime_type"] != null ? reader["mime_type"].ToString() : "";
                            AttModel.TransferState = reader["transfer_state"] != null ? Convert.ToInt32(reader["transfer_state"]) : 0;
                            AttModel.IsOutgoing = reader["is_outgoing"] != null ? Convert.ToBoolean(reader["is_outgoing"]) : false;
                            AttModel.CreateDateText = FormatDate(AttModel.CreateDate);
                            AttachmentList.Add(AttModel);
                        }
                    }
                }
            }
            // Only one way of finding files is used per run: the SFTP client when present,
            // otherwise the manifest entries.
            if (_sftpClient != null)
            {
                MatchAdvanceAttachments(AttachmentList);//(SFTP、NAMED PIPED)
            }
            else
            {
                MatchAttachmentManifestDB(AttachmentList);
            }
            return AttachmentList;
        }
        /// <summary>
        /// 专门处理5以下版本附件
        /// </summary>
        /// <param name="MsgID"></param>
        /// <param name="whereSql"></param>
        /// <returns></returns>
        private List<AttachmentModel> QueryMessageAttachmentJoinTable(string whereSql, int MsgID)
        {
            List<AttachmentModel> AttachmentList = new List<AttachmentModel>();
            StringBuilder sb = new StringBuilder();
            // whereSql is a ready-quoted, comma-separated GUID list from
            // CreateSelectAttachmentWhereSQL. Example: 'A-1...','B-2...'.
            sb.Append("SELECT ROWID,attachment_guid,created_date,start_date,filename,uti_type,mime_type,transfer_state  FROM madrid_attachment WHERE attachment_guid in (");
            sb.Append(whereSql);
            sb.Append(")");
            using (SQLiteCommand cmd = new SQLiteCommand(sb.ToString(), dbConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            AttachmentModel AttModel = new AttachmentModel();
                            AttModel.MsgID = MsgID;
                            AttModel.RowID = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : 0;
                            AttModel.AttGUID = reader["attachment_guid"] != DBNull.Value ? reader["attachment_guid"].ToString() : "";
                            AttModel.CreateDate = reader["created_date"] != DBNull.Value ? long.Parse(reader["created_date"].ToString()) : 0;
                            AttModel.StartDate = reader["start_date"] != DBNull.Value ? long.Parse(reader["start_date"].ToString()) : 0;
                            AttModel.FileName = reader["filename"] != null ? reader["filename"].ToString() : "";
                            AttModel.UtiName = reader["uti_type"] != null ? reader["uti_type"].ToString() : "";
                            AttModel.MimeType = reader["mime_type"] != null ? reader["mime_type"].ToString() : "";
                            AttModel.TransferState = reader["transfer_state"] != null ? Convert.ToInt32(reader["transfer_state"]) : 0;
                            AttModel.CreateDateText = FormatDate(AttModel.CreateDate);
                            AttachmentList.Add(AttModel);
                        }
                    }
                }
            }
            return AttachmentList;
        }

        /// <summary>
        /// Turns chunk names that look like GUIDs into a SQL IN list, and returns empty text when
        /// none qualify.
        /// </summary>
        private string CreateSelectAttachmentWhereSQL(Dictionary<string, object> AttDictionary)
        {
            string whereSql = "";
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> KV in AttDictionary)
            {
                // Only keys longer than 10 characters that contain a hyphen are used. This
                // excludes "head" and "f", while "spac-" keys of sufficient length still pass.
                if (KV.Key.Length > 10 && KV.Key.Contains("-"))
                {
                    sb.Append("'");
                    // Single quotes inside a key are doubled, so the key stays one SQL string
                    // literal.
                    sb.Append(KV.Key.Replace("'", "''"));
                    sb.Append("',");
                }
            }
            if (sb.Length > 0)
            {
                whereSql = sb.ToString();
                if (!string.IsNullOrEmpty(whereSql))
                {
                    // Drops the trailing comma. Example: "'ABCDEF-12345',"' becomes
                    // "'ABCDEF-12345'".
                    whereSql = whereSql.Remove(whereSql.Length - 1, 1);
                }
            }
            return whereSql;
        }

        /// <summary>
        /// Splits the madrid_attachmentInfo blob into named byte chunks, up to the last whole
        /// record. A blob shorter than its header makes an index run past the end and throw.
        /// Get5ChatInfor catches that and leaves the message without attachments.
        /// </summary>
        private Dictionary<string, object> AnalyzeAttachmentInfoData(object attchmentObj)
        {
            // The cast throws when the column did not hold a blob, and the caller catches that.
            byte[] value = (byte[])attchmentObj;
            Dictionary<string, object> DataDic = new Dictionary<string, object>();
            // The byte at index 66 decides the header length: 66 bytes when it is '$', otherwise
            // 103 bytes.
            byte[] t = new byte[] { value[66] };
            string endC = Encoding.ASCII.GetString(t);
            byte[] h = null;
            // Header bytes are copied into their own array and stored under the key "head".
            if (endC == "$")
            {
                int i = 66;
                h = new byte[66];
                for (int p = 0; p != i; p++)
                {
                    h[p] = value[p];
                }
            }
            else
            {
                int i = 103;
                h = new byte[103];
                for (int p = 0; p != i; p++)
                {
                    h[p] = value[p];
                }
            }
            DataDic.Add("head", h);
            int headL = h.Length;
            int s = 0;
            string bodyF = "";
            // After the header, the blob is read as 38-byte named chunks, each normally followed
            // by a 4-byte spacer. Example: a 146-byte blob with a 66-byte header gives "head",
            // chunk one, "spac-" plus chunk one, and chunk two. The next spacer would need bytes
            // up to 150, so the loop stops.
            while (headL + s + 38 <= value.Length)
            {
                int L = 38;
                byte[] bodyCb = new byte[L];
                for (int i = 0; i != L; i++)
                {
                    bodyCb[i] = value[s + headL];
                    s++;
                }

                // Bytes outside ASCII decode as '?', which is then stripped along with '$' to form
                // the chunk's key.
                string endCString = Encoding.ASCII.GetString(bodyCb);
                if (string.IsNullOrEmpty(endCString))
                {
                    break;
                }
                endCString = endCString.Replace("$", "").Replace("?", "");
                // Two chunks with the same cleaned name make Add throw, and Get5ChatInfor catches
                // that.
                DataDic.Add(endCString, bodyCb);

                bodyF = endCString;

                // When exactly one byte remains after a chunk, it is stored under "f" and parsing
                // ends.
                if (headL + s == value.Length - 1)
                {
                    DataDic.Add("f", new byte[] { value[headL + s] });
                    break;
                }
                else
                {
                    // A spacer that would run past the end stops parsing. The chunks read so far
                    // are kept.
                    if (headL + s + 4 > value.Length)
                        break;
                    int pL = 4;
                    byte[] pb = new byte[pL];
                    for (int p = 0; p != pL; p++)
                    {
                        pb[p] = value[s + headL];
                        s++;
                    }
                    // The spacer's key is tied to the chunk just before it. A repeated chunk name
                    // would make this Add throw too.
                    DataDic.Add("spac-" + bodyF, pb);
                }
            }

            return DataDic;
        }

        /// <summary>
        /// 格式化时间
        /// </summary>
        /// <returns></returns>
        private string FormatDate(long date)
        {
            // Any failure in conversion is swallowed, so callers always get a string, possibly
            // empty.
            string dateText = "";
            try
            {
                // 0 means no timestamp and stays empty text.
                if (date != 0)
                {
                    DateTime datetime = CommonTool.GetDateTimeFromTimeStamp2001((uint)date);
                    // The format keeps the hour but no minutes. Example: a value converting to
                    // 14:35 on a given day shows as that date followed by "14".
                    dateText = datetime.ToString("yyyy-MM-dd HH");
                }
            }
            catch (Exception)
            {

            }
            return dateText;
        }

        /// <summary>
        /// Security备份文件获取高级版本短信附件匹配
        /// </summary>
        /// <param name="AttachmentList"></param>
        private void MatchAdvanceAttachments(List<AttachmentModel> AttachmentList)
        {
            // Guards direct calls. QueryMessageAttachmentJoinTable already checks the client
            // before calling.
            if (_sftpClient == null)
            {
                return;
            }
            foreach (AttachmentModel AttModel in AttachmentList)
            {
                // Every "~" in the stored file name is replaced by the fixed device path prefix to
                // get the remote path.
                string SftpFilePath = AttModel.FileName.Replace("~", "/mnt2/mobile/");
                if (_sftpClient.Exsit(SftpFilePath))
                {
                    string downLoadPath = "";
                    bool issucced = false;
                    string fileName = Path.GetFileName(SftpFilePath);
                    try
                    {
                        // Files are saved by base name only, so two attachments with the same name
                        // land on the same local path.
                        downLoadPath = Path.Combine(_attachmentPath, fileName);
                        _sftpClient.DownloadFile(SftpFilePath, downLoadPath);
                        // Success is set only if DownloadFile returns without throwing. Failures
                        // are logged and the attachment gets no detail entry.
                        issucced = true;
                    }
                    catch (Exception exp)
                    {
                        issucced = false;
                        LogMessager.WriteInfo(string.Format("download file from sftp error!---StackTrace:{0}---Message:{1}", exp.StackTrace, exp.Message));
                    }
                    if (issucced)
                    {
                        AttachDetailModel AttDetail = new AttachDetailModel();
                        AttDetail.FileName = fileName;
                        // The size is read from the downloaded local file, not from the remote
                        // side.
                        FileInfo fileInfo = new FileInfo(downLoadPath);
                        AttDetail.FileSize = fileInfo.Length;
                        // The preview flag comes only from the file name containing "preview".
                        if (!string.IsNullOrEmpty(AttDetail.FileName) && AttDetail.FileName.Contains("preview"))
                        {
                            AttDetail.IsPerviewImage = true;
                        }
                        else
                        {
                            AttDetail.IsPerviewImage = false;
                        }
                        AttDetail.AttCachePath = downLoadPath;
                        AttDetail.AttachmentMenu = MacthAttachmentType(downLoadPath);//SFTP拉下来的是本地已经存在的文件
                        AttModel.AttachDetailList.Add(AttDetail);
                        // The event fires once per successfully downloaded attachment, after its
                        // detail entry was added.
                        if (SMSAttachmentEvent != null)
                        {
                            SMSAttachmentEvent(AttModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves attachment files by searching manifest entries for the attachment GUID, then
        /// copies each existing backup file into the temp folder.
        /// </summary>
        private void MatchAttachmentManifestDB(List<AttachmentModel> AttachmentList)
        {
            if (_manifestDatas == null || _manifestDatas.Count == 0)
            {
                return;
            }
            List<ManifestDataModel> ManFListItem;
            foreach (AttachmentModel item in AttachmentList)
            {
                if (item != null)
                {
                    // Matching is by substring of the manifest path. An empty AttGUID is contained
                    // in every path, so it matches all entries.
                    ManFListItem = _manifestDatas.FindAll(f => f.FilePath.Contains(item.AttGUID));
                    if (ManFListItem != null && ManFListItem.Count > 0)
                    {
                        List<AttachDetailModel> AttachDetailList = new List<AttachDetailModel>();
                        foreach (ManifestDataModel ManFItem in ManFListItem)
                        {
                            // Entries whose backup file is not marked as existing are skipped, but
                            // the attachment still gets its list and event.
                            if (ManFItem.IsFileExist)
                            {
                                AttachDetailModel AttDetail = new AttachDetailModel();
                                // The cached copy is named after the last segment of the manifest
                                // path.
                                string[] nameArr = ManFItem.FilePath.Split(new char[] { '/' });
                                AttDetail.FileName = nameArr[nameArr.Length - 1];
                                AttDetail.FileSize = ManFItem.FileSize;
                                AttDetail.AttachFilePath = ManFItem.FileBackUpPath;
                                AttDetail.BackFileName = ManFItem.Filekey;
                                if (!string.IsNullOrEmpty(AttDetail.FileName) && AttDetail.FileName.Contains("preview"))
                                {
                                    AttDetail.IsPerviewImage = true;
                                }
                                else
                                {
                                    AttDetail.IsPerviewImage = false;
                                }
                                // The flag above is checked again against the real file, and only
                                // copied files are added to the list.
                                if (File.Exists(AttDetail.AttachFilePath))
                                {
                                    string CacheFilePath = Path.Combine(_attachmentPath, AttDetail.FileName);
                                    // Any earlier copy with the same name is deleted first,
                                    // because File.Copy without overwrite throws when the target
                                    // exists.
                                    if (File.Exists(CacheFilePath))
                                    {
                                        File.Delete(CacheFilePath);
                                    }
                                    File.Copy(AttDetail.AttachFilePath, CacheFilePath);
                                    AttDetail.AttCachePath = CacheFilePath;
                                    AttDetail.AttachmentMenu = MacthAttachmentType(CacheFilePath);
                                    AttachDetailList.Add(AttDetail);
                                }
                            }
                        }
                        // Replaces any previous list. It may be empty when no matched file could
                        // be copied.
                        item.AttachDetailList = AttachDetailList;
                        // Fires for every attachment with at least one manifest match, even when
                        // nothing was copied.
                        if (SMSAttachmentEvent != null)
                        {
                            SMSAttachmentEvent(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses an attachment type from the file extension alone. Empty input and unknown
        /// extensions give File.
        /// </summary>
        private AttachmentType MacthAttachmentType(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return AttachmentType.File;
            }
            // The whole path is lowercased so the extension check ignores case. Example:
            // "IMG_1.JPG" gives Image.
            string fileExtensionTolower = filePath.ToLower();
            if (fileExtensionTolower.EndsWith(".png") || fileExtensionTolower.EndsWith(".jpg") ||
                fileExtensionTolower.EndsWith(".jpeg") || fileExtensionTolower.EndsWith(".gif"))
            {
                return AttachmentType.Image;
            }
            else if (fileExtensionTolower.EndsWith(".mov"))
            {
                return AttachmentType.Video;
            }
            else if (fileExtensionTolower.EndsWith(".amr"))
            {
                return AttachmentType.Voice;
            }else
            {
                return AttachmentType.File;
            }
        }

        /// <summary>
        /// 查找聊天用户表联系人
        /// </summary>
        /// <param name="chatList"></param>
        /// <param name="isIos5"></param>
        private void QueryContactInfo(List<SMSChatModel> chatList, bool isIos5)
        {
            // Fills display names in place. It uses its own connection to the address book,
            // separate from dbConnection.
            if (chatList == null || chatList.Count == 0)
            {
                LogMessager.WriteInfo("Lost SMS Chat Source Data.");
                return;
            }
            // A missing address book leaves ContactName as it was, which for chats built outside
            // Get6ChatInfor may be unset.
            if (string.IsNullOrEmpty(_contactdb) || !File.Exists(_contactdb))
            {
                LogMessager.WriteInfo("Not Found AddressBook.sqlitedb");
                return;
            }
            // Opened once and reused for every chat's query, then closed at the end.
            SQLiteConnection contactCon = new SQLiteConnection("Data Source=" + _contactdb + ";Version=3;");
            contactCon.Open();
            StringBuilder contactSb = new StringBuilder();
            foreach (SMSChatModel sms in chatList)
            {
                contactSb.Clear();
                if (isIos5)
                {
                    // The old address book is searched through its multi-value table joined to the
                    // person table.
                    contactSb.Append("select First as c0First,Last as c1last,Middle as c2Middle  from ABMultiValue,ABPerson where value like ");
                    contactSb.Append("'%' || @identifier || '%'");
                    contactSb.Append(" and ABMultiValue.record_id=ABPerson.ROWID");
                }
                else
                {
                    // The newer address book is searched through its full-text content table's
                    // phone column.
                    contactSb.Append("select c0First,c1last,c2Middle from ABPersonFullTextSearch_content where c15Phone like ");
                    contactSb.Append("'%' || @identifier || '%'");
                }
                using (SQLiteCommand cmd = new SQLiteCommand(contactSb.ToString(), contactCon))
                {
                    // The identifier is bound as a parameter and wrapped in % wildcards, so any
                    // stored value containing it matches. Example: "12345" matches "+112345".
                    cmd.Parameters.AddWithValue("@identifier", sms.ChatIdentifier ?? "");
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // Only the first matching row is used, even when several contacts match.
                        if (reader.Read())
                        {
                            sms.FirstName = reader["c0First"] != null ? reader["c0First"].ToString() : "";
                            sms.LastName = reader["c1last"] != null ? reader["c1last"].ToString() : "";
                            sms.MiddName = reader["c2Middle"] != null ? reader["c2Middle"].ToString() : "";
                            // The contact name is first plus last, trimmed, so a contact with only
                            // a first name gives just that name.
                            sms.ContactName = (sms.FirstName + " " + sms.LastName).Trim();
                        }
                        // Without a match or a usable name, the chat identifier is shown as the
                        // contact name.
                        if (string.IsNullOrEmpty(sms.ContactName))
                        {
                            sms.ContactName = sms.ChatIdentifier;
                        }
                    }
                }
            }
            // The one address book connection is closed after all chats have been looked up.
            contactCon.Close();
        }
        #endregion
    }
}

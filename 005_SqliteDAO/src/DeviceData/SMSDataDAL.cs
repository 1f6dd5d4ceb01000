/*
 * Reads chats, messages and attachment records from an older message database (the group_member,
 * madrid_chat, message and madrid_attachment tables) into SMSChatModel, MessageModel and
 * AttachmentModel objects, then ties each attachment to a file in the device backup. Get5ChatInfo
 * drives the flow: it opens dbConnection and builds chats. For each message with attachment data
 * it calls AnalyzeAttachmentInfoData, then CreateSelectAttachmentWhereSQL, then
 * QueryMessageAttachmentJoinTable, which ends in MatchAttachmentManifestDB. The attachment query
 * uses dbConnection, so it only works between OpenDBCon and CloseDBCon. Matched attachments pile
 * up in the shared SMSAttachList, and manifest entries are cached in mediaDomainManifestDatalist.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using SqliteDAO.Interface;
using ToolsBag.BackupTools;
using ToolsBag.Plist;
using ToolsBag.SysLog;
using ToolsBag.Tool;
using SqliteDAO.Model;
using SqliteDAO.Utility;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// 短信数据接口
    /// </summary>
    public partial class SMSDataDAL : AbstractData,IDataBase
    {
        /// <summary>
        /// 查找附件集合中的文件与manifest数据源是否一致
        /// </summary>
        /// <param name="AttachmentList"></param>
        private void MatchAttachmentManifestDB(List<AttachmentModel> AttachmentList)
        {
            // With no manifest entries loaded, nothing can match, so the attachments keep empty
            // detail lists and SMSAttachList is left as it is.
            if (_manifestDatas == null || _manifestDatas.Count == 0)
                return;
            // The filtered MediaDomain list is built once, on first use, and kept in a field.
            // Later calls reuse it, and the removals made below carry over between calls.
            if (mediaDomainManifestDatalist == null || mediaDomainManifestDatalist.Count == 0)
            {
                // Keeps only entries that exist in the backup and have a path under
                // Library/SMS/Attachments. This narrows the substring search done for each
                // attachment.
                mediaDomainManifestDatalist = _manifestDatas.FindAll(m => m.FileDomain == "MediaDomain" &&!string.IsNullOrEmpty(m.FilePath)&& m.IsFileExist&& m.FilePath.StartsWith(@"Library/SMS/Attachments"));
                
            }
            // Filtering can still leave nothing, for example when no attachment files exist in the
            // backup, so the method stops here.
            if (mediaDomainManifestDatalist == null || mediaDomainManifestDatalist.Count == 0)
                return;
            string fileName = "";
            foreach (AttachmentModel attModel in AttachmentList)
            {
                // Null entries in the list are skipped, not treated as errors.
                if (attModel != null)
                {
                    // Tools.GetAttFileName produces the fragment that is searched for in the
                    // manifest paths. The match below is a plain substring test on FilePath.
                    fileName = Tools.GetAttFileName(attModel.FileName);
                    // A substring match can hit several manifest entries, for example an image and
                    // its preview in the same folder. Each hit becomes its own detail record.
                    // Entries with a null FilePath count as no match.
                    List<ManifestDataModel> fileList = mediaDomainManifestDatalist.FindAll(m => m?.FilePath.Contains(fileName)??false);
                    if (fileList != null && fileList.Count > 0)
                    {
                        List<AttachDetailModel> attDetailList = new List<AttachDetailModel>();
                        foreach (var item in fileList)
                        {
                            // Each matched entry is taken out of the cached list, so later
                            // attachments cannot claim it. This keeps two attachments that share a
                            // name fragment from sharing the same backup file. Removing from the
                            // cache does not disturb this loop, because fileList is a separate
                            // list returned by FindAll.
                            mediaDomainManifestDatalist.Remove(item);
                            AttachDetailModel attDetailModel = new AttachDetailModel();
                            // The display name is the last segment of the manifest path. For
                            // "Library/SMS/Attachments/ab/x/IMG.jpg", that gives "IMG.jpg" before
                            // CorrectFormat is applied.
                            string[] strArr = item.FilePath.Split('/');
                            string GBKFileName = Tools.CorrectFormat(strArr[strArr.Length - 1]);
                            attDetailModel.FileName = GBKFileName;
                            attDetailModel.FileSize = item.FileSize;
                            attDetailModel.AttachFilePath = item.FileBackUpPath;
                            attDetailModel.BackFileName = item.Filekey;
                            attDetailModel.BackUpFilePath = item.FileBackUpPath;
                            // The check is case-sensitive: "IMG-preview.jpg" is flagged as a
                            // preview, "Preview.jpg" is not.
                            if (!string.IsNullOrEmpty(attDetailModel.FileName)&&attDetailModel.FileName.Contains("preview"))
                                attDetailModel.IsPerviewImage = true;
                            else
                                attDetailModel.IsPerviewImage = false;
                            // AttachmentMenu is only set when the backup file is on disk. The
                            // detail is still added when the file is missing, just without a type
                            // or cache path.
                            if (File.Exists(attDetailModel.AttachFilePath))
                            {
                                // newFile only feeds the extension-based type check here. No file
                                // is copied to the attachment cache, and AttCachePath points
                                // straight at the backup file.
                                string newFile = Path.Combine(_attachmentPath, attDetailModel.FileName);
                                attDetailModel.AttCachePath = attDetailModel.AttachFilePath;
                                attDetailModel.AttachmentMenu = MacthAttachmentType(newFile);
                            }
                            attDetailList.Add(attDetailModel);
                        }
                        // An attachment goes into SMSAttachList only if at least one manifest
                        // entry matched it. Unmatched attachments stay out of the shared list but
                        // are still returned by the caller.
                        if (attDetailList.Count > 0)
                        {
                            attModel.AttachDetailList = attDetailList;
                            // SMSAttachList is created lazily and only ever added to here, so it
                            // grows across every message processed while the object lives.
                            if (SMSAttachList == null)
                                SMSAttachList = new List<AttachmentModel>();
                            SMSAttachList.Add(attModel);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 从manifest数据库中查找附件包文件
        /// </summary>
        /// <param name="AttachmentList">消息集合</param>
        private void MatchAttachmentPathFromManifestDB(List<AttachmentModel> AttachmentList)
        {
            // This is the other way to resolve attachments: it queries Manifest.db in the backup
            // folder directly instead of the in-memory manifest list. Each hit is copied into the
            // local attachment cache folder.
            string backupPath = ManifestManager.CreateInstence().BackUpFolder;
            string manifestPath = Path.Combine(backupPath, "Manifest.db");
            // If there is no Manifest.db, the method does nothing, and the attachments keep
            // whatever detail lists they already had.
            if (!string.IsNullOrEmpty(manifestPath) && File.Exists(manifestPath))
            {
                using (SQLiteConnection connMani = new SQLiteConnection("Data Source=" + manifestPath + ";Version=3;"))
                {
                    connMani.Open();
                    using (SQLiteCommand cmdQuery = new SQLiteCommand(connMani))
                    {
                        // One command object is reused for every attachment. Clearing the
                        // parameters before each query keeps an old @relativePath binding from
                        // piling up.
                        foreach (AttachmentModel attModel in AttachmentList)
                        {
                            if (attModel !=null)
                            {
                                // Builds "guid/filename" with forward slashes, which is how the
                                // manifest stores relative paths. For AttGUID "G1" and FileName
                                // ".../Attachments/x/IMG.jpg", attinfo becomes "G1/IMG.jpg".
                                // Path.Combine inserts a backslash on Windows, which the Replace
                                // turns into "/".
                                string attinfo = Path.Combine(attModel.AttGUID, Path.GetFileName(attModel.FileName)).Replace(@"\", "/");
                                StringBuilder sbquery = new StringBuilder();
                                sbquery.Append("select fileID from files where domain='MediaDomain' and relativePath like ");
                                sbquery.Append("@relativePath");
                                List<AttachDetailModel> attDetailList = new List<AttachDetailModel>();
                                cmdQuery.CommandText = sbquery.ToString();
                                cmdQuery.Parameters.Clear();
                                // The pattern is wrapped in % so it matches anywhere in
                                // relativePath, giving "%G1/IMG.jpg%". Any '_' in the GUID or file
                                // name also acts as a LIKE single-character wildcard.
                                cmdQuery.Parameters.AddWithValue("@relativePath", "%" + attinfo + "%");
                                // ExecuteScalar returns only the first fileID, so each attachment
                                // gets at most one detail record here. A missing row or a NULL
                                // value both end up as null.
                                object fileObj = Convert.IsDBNull(cmdQuery.ExecuteScalar()) ? null : cmdQuery.ExecuteScalar();
                                if (fileObj != null)
                                {
                                    //  a897ab8e52cffdc8e6f890326db62d97fe342b7c1970293ede9f98aff5999ee1
                                    //  路径:
                                    //  a8/a897ab8e52cffdc8e6f890326db62d97fe342b7c1970293ede9f98aff5999ee1
                                    string backFilePath = Path.Combine(Path.Combine(backupPath, fileObj.ToString().Substring(0, 2), fileObj.ToString()));
                                    AttachDetailModel attDetailModel = new AttachDetailModel();
                                    attDetailModel.FileName = Path.GetFileName(attModel.FileName);
                                    attDetailModel.AttachFilePath = backFilePath;
                                    attDetailModel.BackFileName = fileObj.ToString();
                                    attDetailModel.BackUpFilePath = backFilePath;
                                    if (!string.IsNullOrEmpty(attDetailModel.FileName) && attDetailModel.FileName.Contains("preview"))
                                        attDetailModel.IsPerviewImage = true;
                                    else
                                        attDetailModel.IsPerviewImage = false;
                                    // If the backup file is missing, this attachment is skipped
                                    // entirely and is not added to SMSAttachList.
                                    if (!File.Exists(attDetailModel.AttachFilePath))
                                        continue;
                                    string newFile = Path.Combine(_attachmentPath, attDetailModel.FileName);
                                    // Any earlier copy with the same file name is deleted and then
                                    // overwritten. Two attachments that share a file name
                                    // therefore keep only the last one copied in the cache folder.
                                    if (File.Exists(newFile))
                                    {
                                        File.Delete(newFile);
                                    }
                                    File.Copy(attDetailModel.AttachFilePath, newFile, true);
                                    attDetailModel.AttCachePath = newFile;
                                    // Unlike the in-memory manifest match, this path points
                                    // AttCachePath at the cached copy, not at the backup file.
                                    attDetailModel.AttachmentMenu = MacthAttachmentType(newFile);
                                    attDetailList.Add(attDetailModel);
                                }
                                if (attDetailList.Count > 0)
                                {
                                    attModel.AttachDetailList = attDetailList;
                                    if (SMSAttachList == null)
                                        SMSAttachList = new List<AttachmentModel>();
                                    SMSAttachList.Add(attModel);
                                }
                            }
                        }
                    }
                    connMani.Close();
                }
            }
        }

        /// <summary>
        /// 附件类型匹配
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private AttachmentType MacthAttachmentType(string filePath)
        {
            // A null or empty path falls back to the generic File type.
            if (string.IsNullOrEmpty(filePath))
                return AttachmentType.File;
            // The comparison is case-insensitive: "IMG.JPG" becomes "img.jpg" and is classed as
            // Image. Extensions not listed, such as ".mp4" or ".heic", fall through to File.
            string strtemp = filePath.ToLower();
            if (strtemp.EndsWith(".png") || strtemp.EndsWith(".jpg") || strtemp.EndsWith(".jpeg") || strtemp.EndsWith(".gif"))
                return AttachmentType.Image;
            else if (strtemp.EndsWith(".mov"))
                return AttachmentType.Video;
            else if (strtemp.EndsWith(".amr"))
                return AttachmentType.Voice;
            else
                return AttachmentType.File;
        }

        /// <summary>
        /// 计算各条消息占用的大小
        /// </summary>
        /// <param name="msgText"></param>
        /// <returns></returns>
        public long ComputeMsgTextSize(string msgText)
        {
            // Null or empty text counts as 0 bytes.
            long usingSize = 0;
            if (!string.IsNullOrEmpty(msgText))
            {
                // The size is the byte count in the process's default encoding, not the character
                // count. Under UTF-8, "abc" gives 3 but a single Chinese character gives 3 as
                // well. Under a single-byte or double-byte code page the numbers differ, so
                // results depend on the system.
                byte[] bstr = Encoding.Default.GetBytes(msgText);
                if (bstr != null && bstr.Length > 0)
                {
                    usingSize=bstr.Length;
                }
                bstr = null;
            }
            return usingSize;
        }
        /// <summary>
        /// 得到5以后的短信聊天信息
        /// </summary>
        /// <returns></returns>
        List<SMSChatModel> Get5ChatInfo()
        {
            // Returns null only when the database cannot be opened. Once it is open, the result is
            // a list, and it may be empty.
            LogMessager.WriteInfo("Get5ChatInfo method start.");
            List<SMSChatModel> smsChatList = null;
            if (OpenDBCon(dbPath, true))
            {
                if (smsChatList == null) smsChatList = new List<SMSChatModel>();
                // Group chats are built first from group_member. Each row adds one address to the
                // chat with that group_id, so a group with three members produces one SMSChatModel
                // with three addresses.
                if (CheckTableExist("group_member"))
                {
                    //group指定组id的成员
                    StringBuilder qgroupsb = new StringBuilder();
                    qgroupsb.Append("select * from group_member");
                    try
                    {
                        using (SQLiteCommand cmdGroup = new SQLiteCommand(qgroupsb.ToString(), dbConnection))
                        {
                            using (SQLiteDataReader sdrGroup = cmdGroup.ExecuteReader())
                            {
                                if (sdrGroup != null)
                                {
                                    if (sdrGroup.HasRows)
                                    {
                                        while (sdrGroup.Read())
                                        {
                                            // The CheckSuspendThread and IsSkip pair is repeated
                                            // in every row loop in this method. When IsSkip is
                                            // set, reading stops and the partial list built so far
                                            // is kept.
                                            CheckSuspendThread();
                                            if (IsSkip)
                                                break;
                                            bool isAdd = false;
                                            // A NULL group_id becomes 0, which the message query
                                            // below treats as a non-group chat.
                                            int groupId = sdrGroup["group_id"] != DBNull.Value ? Convert.ToInt32(sdrGroup["group_id"]) : 0;
                                            // A linear search per row keeps exactly one model per
                                            // group_id. Only the first row for a group creates the
                                            // model; the others just add addresses.
                                            SMSChatModel smsChatmodel = smsChatList.Find(smsgoup => smsgoup.GroupId == groupId);
                                            if (smsChatmodel == null)
                                            {
                                                isAdd = true;
                                                smsChatmodel = new SMSChatModel();
                                                smsChatmodel.IsNewDate = false;
                                                smsChatmodel.GroupId = sdrGroup["group_id"] != DBNull.Value ? Convert.ToInt32(sdrGroup["group_id"]) : 0;
                                            }
                                            string address = (sdrGroup["address"] != DBNull.Value ? sdrGroup["address"].ToString() : "");
                                            if (!string.IsNullOrEmpty(address))
                                            {
                                                smsChatmodel.AddressList.Add(address);
                                            }
                                            // The model is added after its first address is
                                            // recorded, so a new group always enters the list with
                                            // the address from the row that created it, if that
                                            // address was not empty.
                                            if (isAdd)
                                                smsChatList.Add(smsChatmodel);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SQLiteException ex)
                    {
                        LogMessager.WriteInfo("Query Message error1:" + ex.Message.ToString());
                    }
                }
                // Each madrid_chat row becomes its own chat. These rows are never merged with the
                // group chats built above, and their GroupId is not set here.
                if (CheckTableExist("madrid_chat"))
                {
                    StringBuilder qchatsb = new StringBuilder();
                    qchatsb.Append("select ROWID,guid,chat_identifier,service_name,account_login,room_name,participants from madrid_chat");
                    try
                    {
                        using (SQLiteCommand cmdChat = new SQLiteCommand(qchatsb.ToString(), dbConnection))
                        {
                            using (SQLiteDataReader sdrChat = cmdChat.ExecuteReader())
                            {
                                if (sdrChat != null)
                                {
                                    if (sdrChat.HasRows)
                                    {
                                        while (sdrChat.Read())
                                        {
                                            CheckSuspendThread();
                                            if (IsSkip)
                                                break;
                                            SMSChatModel smschat = new SMSChatModel();

                                            smschat.IsSelected = true;
                                            smschat.IsNewDate = false;
                                            smschat.RowId = sdrChat["ROWID"] != DBNull.Value ? Convert.ToInt32(sdrChat["ROWID"]) : 0;
                                            smschat.ChatGuid = sdrChat["guid"] != DBNull.Value ? sdrChat["guid"].ToString() : "";
                                            smschat.HandleService = sdrChat["service_name"] != DBNull.Value ? sdrChat["service_name"].ToString() : "";
                                            smschat.ChatIdentifier = sdrChat["chat_identifier"] != DBNull.Value ? sdrChat["chat_identifier"].ToString() : "";
                                            smschat.AccountLogin = sdrChat["account_login"] != DBNull.Value ? sdrChat["account_login"].ToString() : "";
                                            smschat.CacheRoomNames= sdrChat["room_name"] != DBNull.Value ? sdrChat["room_name"].ToString() : "";
                                            // participants is a binary plist blob. When it is
                                            // NULL, or does not parse to a list, the chat gets no
                                            // addresses from it.
                                            byte[] participants = sdrChat["participants"] != DBNull.Value ? sdrChat["participants"] as byte[] : null;
                                            List<object> addressobj = participants != null ? PListReadWrite.readPlist(participants) as List<object> : null;
                                            if (addressobj != null)
                                            foreach (object item in addressobj)
                                            {
                                                smschat.AddressList.Add(item.ToString());
                                            }
                                            // The chat identifier serves as both the handle and
                                            // the display name until something else replaces it.
                                            smschat.HandleId = smschat.ChatIdentifier;
                                            smschat.ContactName = smschat.ChatIdentifier;
                                            smsChatList.Add(smschat);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SQLiteException ex)
                    {
                        LogMessager.WriteInfo("Query Message error2:" + ex.Message.ToString());
                    }
                }
                if (smsChatList != null && smsChatList.Count > 0)
                {
                    using (SQLiteCommand cmdQuery = new SQLiteCommand(dbConnection))
                    {
                        // One message query runs per chat, in list order, on a single reused
                        // command. Parameters are cleared first because the group branch adds a
                        // different number of them for each chat.
                        foreach (SMSChatModel item in smsChatList)
                        {
                            CheckSuspendThread();
                            if (IsSkip)
                                break;
                            item.MsgModelList = new List<MessageModel>();
                            string handleid = item.ChatIdentifier;
                            StringBuilder sb = new StringBuilder();
                            cmdQuery.Parameters.Clear();
                            sb.Append("SELECT ROWID,text,address,country,subject,madrid_attributedBody,date,madrid_handle,madrid_roomname,madrid_account,madrid_date_read,madrid_date_delivered,madrid_attachmentInfo,flags FROM message ");
                            // When GroupId is 0, the chat is selected by madrid_roomname if it has
                            // a cached room name, and by madrid_handle otherwise. Both filters
                            // bind the chat identifier as @handleid.
                            if (item.GroupId == 0)
                            {
                                if (string.IsNullOrEmpty(item.CacheRoomNames))
                                {
                                    sb.Append("where madrid_handle =");
                                    sb.Append("@handleid");
                                }
                                else
                                {
                                    sb.Append("where madrid_roomname =");
                                    sb.Append("@handleid");
                                }
                                cmdQuery.Parameters.AddWithValue("@handleid", handleid);
                            }
                            else
                            {
                                // group_id is appended directly as an integer. The addresses are
                                // bound as parameters: for AddressList ["a","b","c"] the clause
                                // becomes "where group_id = N and address in
                                // (@address,@address1,@address2)".
                                sb.Append("where group_id =");
                                sb.Append(item.GroupId);
                                sb.Append(" and address in (@address");
                                string firstAddress = "";
                                if (item.AddressList != null && item.AddressList.Count > 0)
                                {
                                    firstAddress = item.AddressList[0];
                                    for (int i = 1; i < item.AddressList.Count; i++)
                                    {
                                        sb.Append(",@address" + i);
                                        cmdQuery.Parameters.AddWithValue("@address" + i, item.AddressList[i]);
                                    }
                                }
                                // With no addresses, the clause is still valid SQL, "in
                                // (@address)", with @address bound to "". This only matches rows
                                // whose address is an empty string.
                                sb.Append(")");
                                cmdQuery.Parameters.AddWithValue("@address", firstAddress);

                            }
                            try
                            {
                                cmdQuery.CommandText = sb.ToString();
                                using (SQLiteDataReader sdrMsg = cmdQuery.ExecuteReader())
                                {
                                    if (sdrMsg != null)
                                    {
                                        while (sdrMsg.Read())
                                        {
                                            CheckSuspendThread();
                                            if (IsSkip)
                                                break;
                                            MessageModel smsmodel = new MessageModel();
                                            smsmodel.RowId = sdrMsg["ROWID"] != DBNull.Value ? Convert.ToInt32(sdrMsg["ROWID"]) : 0;
                                            smsmodel.MsgText = sdrMsg["text"] != DBNull.Value ? sdrMsg["text"].ToString() : "";
                                            if (!string.IsNullOrEmpty(smsmodel.MsgText))
                                            {
                                                // Text made only of U+FFFC object replacement
                                                // characters marks a message whose body is just
                                                // attachments. For example, two U+FFFC characters in
                                                // a row reduce to "" and set IsTextMedia.
                                                if (string.IsNullOrEmpty(smsmodel.MsgText.Replace(((char)65532).ToString(), "")))
                                                    smsmodel.IsTextMedia = true;
                                            }
                                            smsmodel.MadridHandle = sdrMsg["madrid_handle"] != DBNull.Value ? sdrMsg["madrid_handle"].ToString() : "";
                                            smsmodel.CacheRoomNames = sdrMsg["madrid_roomname"] != DBNull.Value ? sdrMsg["madrid_roomname"].ToString() : "";
                                            // AccountLogin and Country are filled from the first
                                            // message row that supplies a non-empty value, and are
                                            // kept from then on.
                                            if (string.IsNullOrEmpty(item.AccountLogin))
                                            {
                                                item.AccountLogin = sdrMsg["madrid_account"] != DBNull.Value ? sdrMsg["madrid_account"].ToString() : "";
                                            }
                                            string addr = sdrMsg["address"] != DBNull.Value ? sdrMsg["address"].ToString() : "";
                                            if (!string.IsNullOrEmpty(addr))
                                            {
                                                smsmodel.Address = addr;
                                            }
                                            else
                                            {
                                                // When the address column is empty, which happens
                                                // for messages identified by handle, the handle
                                                // stands in as the address.
                                                smsmodel.Address = smsmodel.MadridHandle;
                                            }
                                            if (string.IsNullOrEmpty(item.Country))
                                            {
                                                item.Country = sdrMsg["country"] != DBNull.Value ? sdrMsg["country"].ToString() : "";
                                            }
                                            smsmodel.AttributedBody = sdrMsg["madrid_attributedBody"] != DBNull.Value ? sdrMsg["madrid_attributedBody"] as byte[] : null;
                                            smsmodel.Subject = sdrMsg["subject"] != DBNull.Value ? sdrMsg["subject"].ToString() : "";
                                            smsmodel.MsgDate = sdrMsg["date"] != DBNull.Value ? long.Parse(sdrMsg["date"].ToString() ): 0;
                                            // LastMsgDate takes the date of the first row
                                            // returned. The query has no ORDER BY, so that row is
                                            // whichever one the database returns first.
                                            if (item.LastMsgDate == 0)
                                            {
                                                item.LastMsgDate = smsmodel.MsgDate;
                                            }
                                            smsmodel.MsgReadDate = sdrMsg["madrid_date_read"] != DBNull.Value ? long.Parse(sdrMsg["madrid_date_read"].ToString()) : 0;
                                            smsmodel.MadridDateDelivered = sdrMsg["madrid_date_delivered"] != DBNull.Value ? long.Parse(sdrMsg["madrid_date_delivered"].ToString()) : 0;
                                            int iosFlag = sdrMsg["flags"] != DBNull.Value ? Convert.ToInt32(sdrMsg["flags"].ToString()) : 0;
                                            // Flag 2 is read as received and read, and flag 3 as
                                            // sent by the owner. Any flag other than 0, 2 or 3 is
                                            // also treated as sent.
                                            if (iosFlag == 2)
                                            {
                                                smsmodel.IsRead = 1;
                                                smsmodel.IsSent = 0;
                                                smsmodel.IsFromMe = 0;
                                            }
                                            else
                                            {
                                                if (iosFlag == 3)
                                                {
                                                    smsmodel.IsSent = 1;
                                                    smsmodel.IsRead = 0;
                                                    smsmodel.IsFromMe = 1;
                                                }
                                                else if (iosFlag == 0)
                                                {
                                                    // For flag 0, direction is worked out from the
                                                    // timestamps. A read date with no delivery date
                                                    // means received. Both dates set means sent. Neither
                                                    // date set means sent, but only outside group chats.
                                                    // A delivery date with no read date, or neither date
                                                    // in a group chat, leaves IsRead, IsSent and
                                                    // IsFromMe at their model defaults.
                                                    if (smsmodel.MsgReadDate > 0 && smsmodel.MadridDateDelivered == 0)
                                                    {
                                                        smsmodel.IsRead = 1;
                                                        smsmodel.IsSent = 0;
                                                        smsmodel.IsFromMe = 0;
                                                    }
                                                    else if (smsmodel.MadridDateDelivered > 0 && smsmodel.MsgReadDate > 0)
                                                    {
                                                        smsmodel.IsSent = 1;
                                                        smsmodel.IsRead = 0;
                                                        smsmodel.IsFromMe = 1;
                                                    }
                                                    else if (item.GroupId == 0 && smsmodel.MadridDateDelivered == 0 && smsmodel.MsgReadDate == 0)
                                                    {
                                                        smsmodel.IsSent = 1;
                                                        smsmodel.IsRead = 0;
                                                        smsmodel.IsFromMe = 1;
                                                    }
                                                }
                                                else
                                                {
                                                    smsmodel.IsSent = 1;
                                                    smsmodel.IsRead = 0;
                                                    smsmodel.IsFromMe = 1;
                                                }
                                            }

                                            object attObj = sdrMsg["madrid_attachmentInfo"];
                                            // Only messages with attachment data go through
                                            // parsing. Any exception, such as a blob too short for
                                            // the fixed offsets or a repeated key, is logged
                                            // below, and the message is kept without attachments.
                                            if (attObj != null && !string.IsNullOrEmpty(attObj.ToString()))
                                            {
                                                try
                                                {
                                                    Dictionary<string, object> attchmetdic = AnalyzeAttachmentInfoData(attObj);
                                                    if (attchmetdic.Count > 0)
                                                    {
                                                        smsmodel.AttachmentInfoDic = attchmetdic;
                                                        string whereSql = CreateSelectAttachmentWhereSQL(attchmetdic);
                                                        if (!string.IsNullOrEmpty(whereSql))
                                                        {
                                                            // This query runs on dbConnection while the message
                                                            // reader is still open, so it must stay inside this
                                                            // loop, before CloseDBCon.
                                                            smsmodel.AttachmentList = QueryMessageAttachmentJoinTable(whereSql, smsmodel.RowId);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                                                }
                                            }
                                            item.MsgModelList.Add(smsmodel);
                                        }
                                    }
                                }
                            }
                            catch (SQLiteException ex)
                            {
                                LogMessager.WriteInfo("query ios5message error:" + ex.Message.ToString());
                            }
                        }
                    }
                }

                // The connection is only closed on the path where it was opened. The early logging
                // and return below still run when opening failed.
                CloseDBCon(true);
            }
            LogMessager.WriteInfo("Get5ChatInfo method end .messagechat count:" + (smsChatList != null ? smsChatList.Count : 0).ToString());
            return smsChatList;
        }
        /// <summary>
        /// 连接附件表，把数据加入到Model中
        /// </summary>
        /// <param name="whereSql"></param>
        /// <param name="MsgID"></param>
        /// <returns></returns>
        List<AttachmentModel> QueryMessageAttachmentJoinTable(string whereSql, int MsgID)
        {
            // whereSql is placed directly into the IN list. It must already be a comma-separated
            // list of quoted literals like 'k1','k2', as produced by
            // CreateSelectAttachmentWhereSQL, or the statement will not parse.
            List<AttachmentModel> attachmentModelList = new List<AttachmentModel>();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ROWID,attachment_guid,created_date,start_date,filename,uti_type,mime_type,transfer_state  FROM madrid_attachment WHERE attachment_guid in (");
            sb.Append(whereSql);
            sb.Append(")");
            using (SQLiteCommand cmdQuery = new SQLiteCommand(sb.ToString(), dbConnection))
            {
                using (SQLiteDataReader sdrAttachment = cmdQuery.ExecuteReader())
                {
                    if (sdrAttachment != null)
                    {
                        if (sdrAttachment.HasRows)
                        {
                            while (sdrAttachment.Read())
                            {
                                AttachmentModel attachmentModel = new AttachmentModel();
                                attachmentModel.MsgID = MsgID;
                                attachmentModel.RowID = sdrAttachment["ROWID"] != DBNull.Value ? Convert.ToInt32(sdrAttachment["ROWID"]) : 0;
                                attachmentModel.AttGUID = sdrAttachment["attachment_guid"] != DBNull.Value ? sdrAttachment["attachment_guid"].ToString() : "";
                                attachmentModel.CreateDate = sdrAttachment["created_date"] != DBNull.Value ? long.Parse(sdrAttachment["created_date"].ToString()) : 0;
                                attachmentModel.StartDate = sdrAttachment["start_date"] != DBNull.Value ? long.Parse(sdrAttachment["start_date"].ToString()) : 0;
                                attachmentModel.FileName = sdrAttachment["filename"] != DBNull.Value ? sdrAttachment["filename"].ToString() : "";
                                // uti_type and mime_type are compared with null, not DBNull. A
                                // NULL column therefore yields DBNull's string form, which is an
                                // empty string.
                                attachmentModel.UtiName = sdrAttachment["uti_type"] != null ? sdrAttachment["uti_type"].ToString() : "";
                                attachmentModel.MimeType = sdrAttachment["mime_type"] != null ? sdrAttachment["mime_type"].ToString() : "";
                                attachmentModel.TransferState = sdrAttachment["transfer_state"] != DBNull.Value ? Convert.ToInt32(sdrAttachment["transfer_state"]) : 0;
                                // created_date is shown as a local text date counted from 2001. A
                                // value of 0 gives "".
                                attachmentModel.CreateDateText = FormatDate(attachmentModel.CreateDate);
                                attachmentModelList.Add(attachmentModel);
                            }
                        }
                    }
                }
            }
            // Every parsed attachment is returned, whether or not it matched. The manifest step
            // only adds detail lists and records matches in SMSAttachList.
            MatchAttachmentManifestDB(attachmentModelList);
            return attachmentModelList;
        }
        /// <summary>
        /// 从madrid_attachmentinfo字段中读取属性信息
        /// </summary>
        /// <param name="attchmentObj"></param>
        /// <returns></returns>
        Dictionary<string, object> AnalyzeAttachmentInfoData(object attchmentObj)
        {
            //分析['bplist00', '_',...',BlobHeader>'3E6DCA28-A9A0-4370-82AD-ED594A96CDF8'...'bplist00_P$?...&$3E6DCA28-A9A0-4370-82AD-ED594A96CDF8_\..."attPathForTesting"_\lport.test2.TestImage\\UserGenerated%u2026Image$92343A19-A118-478F-937B-08A5EA1044C3/Image.jpg?Ò',]
            byte[] attDataByteArr = (byte[])attchmentObj;
            Dictionary<string, object> attachmentInfoDic = new Dictionary<string, object>();
            byte[] headByte = new byte[1];
            headByte[0] = attDataByteArr[66];
            string headEtag = Encoding.ASCII.GetString(headByte);
            byte[] headchar = null;
            int backLength = 0;
            if (headEtag == "$")
            {
                backLength = 66;
                headchar = new byte[66];
            }
            else
            {
                backLength = 103; headchar = new byte[103];
            }
            //获取头信息
            for (int intChd = 0; intChd != backLength; intChd++)
            {
                headchar[intChd] = attDataByteArr[intChd];
            }
            attachmentInfoDic.Add("head", headchar);
            string lastkey = "";
            // After the header, the blob is read as repeating records: 38 bytes taken as ASCII
            // become a key, then a 4-byte separator follows. For a 66-byte header, the first key
            // is bytes 66–103 and its separator is bytes 104–107.
            while (backLength + 38 <= attDataByteArr.Length)
            {
                byte[] attachmentlocalbyte = new byte[38];
                for (int c = 0; c != 38; c++)
                {
                    attachmentlocalbyte[c] = attDataByteArr[backLength];
                    backLength += 1;
                }
                string atthmentkey = Encoding.ASCII.GetString(attachmentlocalbyte);
                if (string.IsNullOrEmpty(atthmentkey))
                    break;
                // '$' and '?' are removed from the key text, but the stored value keeps the raw 38
                // bytes. If two records clean up to the same key, Add throws and the caller logs
                // it.
                atthmentkey = atthmentkey.Replace("$", "").Replace("?", "");
                attachmentInfoDic.Add(atthmentkey, attachmentlocalbyte);
                lastkey = atthmentkey;
                // If exactly one byte is left after a key, it is stored under "f" and parsing
                // ends. Otherwise the next 4 bytes are stored under "spac-" plus that key, and the
                // loop goes on while 38 more bytes remain.
                if (backLength == attDataByteArr.Length - 1)
                {
                    byte[] ends = new byte[1];
                    ends[0] = attDataByteArr[backLength];
                    attachmentInfoDic.Add("f", ends);
                    break;
                }
                else
                {
                    // Stops when fewer than 4 bytes remain for a separator, keeping the last key
                    // that was read.
                    if (backLength + 4 > attDataByteArr.Length)
                        break;
                    byte[] endlocalbyte = new byte[4];
                    for (int c = 0; c != 4; c++)
                    {
                        endlocalbyte[c] = attDataByteArr[backLength];
                        backLength += 1;
                    }
                    attachmentInfoDic.Add("spac-" + lastkey, endlocalbyte);
                }
            }
        return attachmentInfoDic;
        }
        /// <summary>
        /// 生成附件查询where条件
        /// </summary>
        /// <param name="AttDictionary">附件数据字典</param>
        /// <returns></returns>
        string CreateSelectAttachmentWhereSQL(Dictionary<string, object> AttDictionary)
        {
            string wheresql = "";
            StringBuilder modestb = new StringBuilder();
            foreach (KeyValuePair<string, object> keyvalue in AttDictionary)
            {
                // Only keys longer than 10 characters that contain a hyphen are kept. That drops
                // "head" and "f", but any "spac-" key built from a long key also qualifies. Quotes
                // are doubled, so a key a-b'c-d becomes the literal 'a-b''c-d'.
                if (keyvalue.Key.Length > 10 && keyvalue.Key.Contains("-"))
                {
                    modestb.Append("'");
                    modestb.Append(keyvalue.Key.Replace("'", "''"));
                    modestb.Append("',");
                }
            }
            // The trailing comma is trimmed: keys "abcd-efgh-ij" and "klmn-opqr-st" give
            // "'abcd-efgh-ij','klmn-opqr-st'". With no qualifying key the result is "", and the
            // caller then skips the attachment query.
            if (modestb.Length > 0)
            {
                wheresql = modestb.ToString();
                if (!string.IsNullOrEmpty(wheresql))
                {
                    wheresql = wheresql.Remove(wheresql.Length - 1, 1);
                }
            }
            return wheresql;
        }
        /// <summary>
        /// 格式化日期
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        string FormatDate(long date)
        {
            string datestr = "";
            try
            {
                // 0 is treated as having no date and returns "". The value is cast to uint before
                // conversion, so negative values or values above uint range wrap instead of
                // failing.
                if (date != 0)
                {
                    // Any exception during conversion is swallowed, and the method returns "".
                    datestr = SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp2001((uint)date).ToString("yyyy-MM-dd HH:mm:ss");
                }

            }
            catch (Exception)
            {

            }
            return datestr;
        }

        /// <summary>
        ///  格式化日期
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        string FormatLowDate(long date)
        {
            string datestr = "";
            try
            {
                if (date != 0)
                {
                    // Unlike FormatDate, this counts from 1970, keeps the full long value and
                    // formats only to the hour. For example, a converted time of 14:35 on some day
                    // prints as "yyyy-MM-dd 14".
                    datestr = SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp1970(date).ToString("yyyy-MM-dd HH");
                }

            }
            catch (Exception)
            {

            }
            return datestr;
        }
    }

}

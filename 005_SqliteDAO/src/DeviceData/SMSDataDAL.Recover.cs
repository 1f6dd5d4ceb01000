/*
 * Merges selected text-message chats from a source backup's SQLite database into a target backup's
 * database. GetSourceBackupInfo sets the source version and database paths. QueryHadleTableModel
 * stores column positions of the target handle table in shared fields. InsertRecoverData then
 * opens both connections, disables target triggers and copies each chat inside one target
 * transaction. When either side is major version 5, the chat goes through
 * InsertIOS5SMSGroupMember; otherwise it goes through the chat, handle, message and attachment
 * helpers. GetSourceBackupInfo must run before InsertRecoverData, and version, dbPath and
 * attachmentFiles must already be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.IO;
using System.Data.SQLite;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using System.Runtime.Serialization.Json;
using ToolsBag.SysLog;
using System.Reflection;
using ToolsBag.Tool;

namespace SqliteDAO.DeviceData
{
    public partial class SMSDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Target major version; InsertRecoverData and InsertIOS5SMSGroupMember compare its Major
        /// with _sourceVersion.Major to choose how each chat is copied.
        /// </summary>
        private Version version; //当前备份的版本
        public Version _sourceVersion;//源备份的版本
        private PropertyInfo[] properties; //当前备份版批对应的信息表        
        public string dbPath; //短信最终获取的数据库
        public string sourceDBPath; //短信的源数据库
        public string sourceContactDBPath; //联系人数据库
        /// <summary>
        /// Accumulates attachment file paths written into the target; it must be non-null before
        /// InsertRecoverData runs, because entries are added to it without a null check.
        /// </summary>
        public List<string> attachmentFiles;

        /// <summary>
        /// 更新handle表
        /// </summary>
        public bool QueryHadleTableModel()
        {
            // Starts true, so false comes only from a failed open or an empty rowid/id/service
            // lookup; a false from CreateCareColumn skips that lookup and leaves true.
            bool result = true;
            if (OpenDBCon(dbPath, true))
            {
                List<string> careColumn = new List<string>();
                careColumn.Add("country");
                careColumn.Add("service");

                // CreateCareColumn and the lookup below read the shared tableName field, so it has
                // to be set before either call.
                tableName = "handle";

                if (CreateCareColumn(careColumn))
                {
                    List<string> deleteColumnName = new List<string>();
                    deleteColumnName.Add("rowid");
                    deleteColumnName.Add("id");
                    deleteColumnName.Add("service");

                    // Stores the column info for rowid, id and service of the handle table in the
                    // shared tableDelModels field.
                    tableDelModels = QueryTableColumnIndex(deleteColumnName, tableName);

                    if (tableDelModels == null || tableDelModels.Count == 0)
                    {
                        result = false;
                    }
                }

                // The target connection is closed on both outcomes before the result is returned.
                CloseDBCon(true);

                return result;
            }
            return false;
        }

        /// <summary>
        /// 创建关心的字段
        /// </summary>
        /// <param name="careColumn">关心的字段</param>
        private bool CreateCareColumn(List<string> careColumn)
        {
            // Null or empty input returns false without touching careColumnArray or careLen, so
            // any earlier values stay in place.
            if (careColumn == null || careColumn.Count <= 0)
            {
                return false;
            }

            // Names are resolved against the table held in the shared tableName field, not a
            // parameter.
            List<TableModel> columnNameInfos = QueryTableColumnIndex(careColumn, tableName);
            if (columnNameInfos == null || columnNameInfos.Count <= 0)
            {
                return false;
            }

            List<int> careColumnList = new List<int>();

            // Collects each found column's Cid in the returned order; for handle with country and
            // service, careColumnArray gets those two indices and careLen is 2 when both exist.
            foreach (TableModel info in columnNameInfos)
            {
                careColumnList.Add(info.Cid);
            }

            careColumnArray = careColumnList.ToArray();
            careLen = careColumnList.Count;
            return true;
        }

        /// <summary>
        /// 获取源短信的路径
        /// </summary>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            LogMessager.WriteInfo("---------Get sms backup info----------");
            _sourceVersion = sourceVersion;

            bool result = false;
            // From major 10, each file sits in a subfolder named by its first two characters, so a
            // name beginning "3d" resolves to backup/3d/name; earlier versions keep the files
            // directly in the backup folder.
            if (_sourceVersion.Major >= 10)
            {
                string sourceDBSubPath = Path.Combine(sourcebackupPath, "3d0d7e5fb2ce288813306e4d4636395e047a3d28".Substring(0, 2));
                sourceDBPath = Path.Combine(sourceDBSubPath, "3d0d7e5fb2ce288813306e4d4636395e047a3d28");

                string sourceContactDBSubPath = Path.Combine(sourcebackupPath, "31bb7ba8914766d4ba40d6dfb6113c8b614be442".Substring(0, 2));
                sourceContactDBPath = Path.Combine(sourceContactDBSubPath, "31bb7ba8914766d4ba40d6dfb6113c8b614be442");
            }
            else
            {
                sourceDBPath = Path.Combine(sourcebackupPath, "3d0d7e5fb2ce288813306e4d4636395e047a3d28");
                sourceContactDBPath = Path.Combine(sourcebackupPath, "31bb7ba8914766d4ba40d6dfb6113c8b614be442");
            }

            // Path.Combine with a non-empty file name gives a non-empty path, so this check passes
            // whenever the combines above did not throw.
            if (!string.IsNullOrEmpty(sourceDBPath))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// 插入短信
        /// </summary>
        /// <param name="keyList">keyList以（高到底(或底到低)）版本格式查询出来的集合</param>
        public void InsertRecoverData(List<SMSChatModel> keyList)
        {
            LogMessager.WriteInfo("InsertRecoverData method,start insert compare message .");
            // The bool given to OpenDBCon and CloseDBCon selects the connection: false pairs with
            // sourceConnection and true with dbConnection, as the commands below show.
            if (OpenDBCon(sourceDBPath, false))
            {
                if (OpenDBCon(dbPath, true))
                {
                    using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConnection))
                    {
                        using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                        {
                            // A single target transaction covers every chat in keyList, so an
                            // exception reaching the outer catch undoes all inserts made by this
                            // call.
                            using (SQLiteTransaction tran = targetCmd.Connection.BeginTransaction())
                            {
                                bool rolledBack = false;
                                try
                                {
                                    #region 禁用触发器

                                    // Each trigger helper is called with true before copying and
                                    // its int result is kept; after the loop, only triggers whose
                                    // result was zero or more are called again with false.
                                    int DeleteTrigger1 = Delete_attachment_files_Trigger(targetCmd, true);
                                    int DeleteTrigger2 = Before_delete_attachment_files_Trigger(targetCmd, true);
                                    int DeleteTrigger3 = Before_delete_on_attachment_Trigger(targetCmd, true);
                                    int DeleteTrigger4 = After_delete_on_attachment_Trigger(targetCmd, true);
                                    int DeleteTrigger5 = After_delete_on_chat_message_join_Trigger(targetCmd, true);

                                    int InsertTrigger6 = After_insert_on_chat_message_join_Trigger(targetCmd, true);

                                    int TriggerRoomDelete = Update_message_roomname_cache_delete_Trigger(targetCmd, true);
                                    int TriggerRoomInsert = Update_message_roomname_cache_insert_Trigger(targetCmd, true);
                                    int TriggerInsert = Insert_unread_message_Trigger(targetCmd, true);
                                    int TriggerRead = Mark_message_read_Trigger(targetCmd, true);
                                    int TriggerUnRead = Mark_message_unread_Trigger(targetCmd, true);
                                    #endregion

                                    LogMessager.WriteInfo(string.Format("insert message from {0} to {1} ", _sourceVersion.Major, version.Major));
                                    //处理聊天记录
                                    foreach (SMSChatModel chartModel in keyList)
                                    {
                                        //5.0一对一ChartModel中的GroupId是0
                                        //5.0之前，一组ChartModel中的GroupId必须是一样的.只有相同的GroupId才能被合并插入目标备份                                       
                                        if (version.Major == 5 || _sourceVersion.Major == 5)
                                        {
                                            // When either side is major version 5, the whole chat
                                            // is handled by InsertIOS5SMSGroupMember and the steps
                                            // below are skipped for it.
                                            InsertIOS5SMSGroupMember(chartModel, sourceCmd, targetCmd);
                                            continue;
                                        }

                                        #region 插入消息

                                        // This handler is per chat: an exception is written to the
                                        // console and the loop moves on, so one failing chat does
                                        // not roll back the transaction.
                                        try
                                        {
                                            //插入消息
                                            StringBuilder chartIdStr = new StringBuilder();
                                            // The id list holds the chat's RowId plus
                                            // iMessageRowRowId unless that is -1; for example, 12
                                            // and 40 give "12,40". The same string filters the
                                            // later insert helpers.
                                            chartIdStr.Append(chartModel.RowId);

                                            if (chartModel.iMessageRowRowId != -1)
                                            {
                                                chartIdStr.Append(',');
                                                chartIdStr.Append(chartModel.iMessageRowRowId);
                                            }

                                            // A null or empty source-to-target chat map stops all
                                            // further work for this chat.
                                            Dictionary<int, int> chartIdsDic = InsertChartRecords(chartIdStr.ToString(),
                                                sourceCmd, targetCmd);//return：插入表中的rowid和源表中的id

                                            //插入handle表和chat_handle_join表
                                            if (chartIdsDic != null && chartIdsDic.Count > 0)
                                            {
                                                // Only when handles and their join rows were written
                                                // does the chat get messages; an empty map skips
                                                // them.
                                                Dictionary<int, int> chartAndhandleId = InsertHanlderAndJoinTableRecords(chartIdStr.ToString(), chartIdsDic,
                                                    sourceCmd, targetCmd);//return：插入chart表和handle表的 rowid 和源表中的id

                                                #region //插入msg
                                                if (chartAndhandleId != null && chartAndhandleId.Count > 0)
                                                {

                                                    //不是删除数据
                                                    StringBuilder messages = new StringBuilder();
                                                    List<int> attRowIds = new List<int>();
                                                    List<MessageModel> delMsgList = new List<MessageModel>();
                                                    //=========
                                                    // 注意：IsSelect 为null 一定要在后面添加正常信息
                                                    //=========
                                                    if (chartModel.MsgModelList.Count > 0)
                                                    {
                                                        // Selection rule: a null IsSelected counts as
                                                        // selected and false skips the message. Selected
                                                        // messages flagged IsDeleteData go to delMsgList.
                                                        // Others append their RowId and a comma, and their
                                                        // attachment RowIDs are gathered once each.
                                                        for (int i = 0; i < chartModel.MsgModelList.Count; i++)
                                                        {
                                                            if (chartModel.MsgModelList[i].IsSelected != null)
                                                            {
                                                                if (!chartModel.MsgModelList[i].IsSelected.Value)
                                                                {
                                                                    continue;
                                                                }
                                                            }
                                                            if (chartModel.MsgModelList[i].IsDeleteData)
                                                            {
                                                                delMsgList.Add(chartModel.MsgModelList[i]);
                                                            }
                                                            else
                                                            {
                                                                messages.Append(chartModel.MsgModelList[i].RowId);
                                                                messages.Append(",");

                                                                if (chartModel.MsgModelList[i].AttachmentList != null && chartModel.MsgModelList[i].AttachmentList.Count > 0)
                                                                {
                                                                    foreach (AttachmentModel attachment in chartModel.MsgModelList[i].AttachmentList)
                                                                    {
                                                                        if (!attRowIds.Contains(attachment.RowID))
                                                                        {
                                                                            attRowIds.Add(attachment.RowID);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                    }
                                                    //插入消息和消息-聊天JoinTable
                                                    if (messages != null)
                                                    {
                                                        string addMsgRowId = "";
                                                        if (!string.IsNullOrEmpty(messages.ToString()))
                                                        {
                                                            // Drops the trailing comma, so "5,7," becomes "5,7";
                                                            // with no selected normal messages addMsgRowId stays
                                                            // an empty string.
                                                            addMsgRowId = messages.ToString().Remove(messages.ToString().Length - 1, 1);
                                                        }

                                                        Dictionary<int, int> messageIdsDic = InsertMessageAndChatMessageJoinRecords(addMsgRowId, chartIdStr.ToString(),
                                                            chartIdsDic, chartAndhandleId, sourceCmd, targetCmd);

                                                        // The first value of the chat/handle map serves as
                                                        // the target chat id for deleted messages; the check
                                                        // above guarantees at least one entry.
                                                        int targetCharId = chartAndhandleId.ToList()[0].Value;
                                                        if (delMsgList.Count > 0)
                                                        {
                                                            // Deleted messages are written by a separate helper,
                                                            // using the first value of chartIdsDic together with
                                                            // targetCharId.
                                                            InsertDeletedMessageAndJoinTableRecords(delMsgList, chartIdsDic.First().Value, targetCharId, targetCmd);
                                                        }

                                                        //如果messageIdsDic的key有值则附件存入附件表
                                                        //如果不存在则证明messageIdsDic的key只能是0
                                                        if (messageIdsDic.Keys.ToList() != null)
                                                        {
                                                            // attachDics is filled through the out parameter of
                                                            // InsertSelectedDataToAttachmentTable and then
                                                            // drives the message_attachment_join inserts.
                                                            Dictionary<int, int> attachDics = new Dictionary<int, int>();

                                                            //有附件消息
                                                            if (attRowIds.Count > 0)
                                                            {
                                                                // Attachments are copied only when at least one
                                                                // selected, non-deleted message had any; the
                                                                // returned file paths are appended to
                                                                // attachmentFiles.
                                                                List<String> attachmentPaths = InsertSelectedDataToAttachmentTable(sourceCmd, targetCmd, messageIdsDic, attRowIds, out attachDics);//添加附件表
                                                                if (attachmentPaths != null && attachmentPaths.Count > 0)
                                                                {
                                                                    attachmentFiles.AddRange(attachmentPaths);
                                                                }

                                                                if (attachDics.Count > 0)
                                                                {
                                                                    InsertMessage_attachment_JoinTable(attachDics, targetCmd);//添加message_attachmeng_join表
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                #endregion
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine("----------------------------error-----------------  merge    message   error:", e.StackTrace.ToString() + e.Message);
                                        }
                                        #endregion
                                    }
                                    //启用触发器  
                                    {
                                        // Re-enabling runs only if the loop finished without
                                        // reaching the outer catch; a trigger whose disabling call
                                        // returned a negative value is not called again.
                                        if (DeleteTrigger1 >= 0)
                                        {
                                            Delete_attachment_files_Trigger(targetCmd, false);
                                        }

                                        if (DeleteTrigger2 >= 0)
                                        {
                                            Before_delete_attachment_files_Trigger(targetCmd, false);
                                        }
                                        if (DeleteTrigger3 >= 0)
                                        {
                                            Before_delete_on_attachment_Trigger(targetCmd, false);
                                        }
                                        if (DeleteTrigger4 >= 0)
                                        {
                                            After_delete_on_attachment_Trigger(targetCmd, false);
                                        }
                                        if (DeleteTrigger5 >= 0)
                                        {
                                            After_delete_on_chat_message_join_Trigger(targetCmd, false);
                                        }

                                        if (InsertTrigger6 >= 0)
                                        {
                                            After_insert_on_chat_message_join_Trigger(targetCmd, false);
                                        }
                                        if (TriggerRoomDelete >= 0)
                                        {
                                            Update_message_roomname_cache_delete_Trigger(targetCmd, false);
                                        }
                                        if (TriggerRoomInsert >= 0)
                                        {
                                            Update_message_roomname_cache_insert_Trigger(targetCmd, false);
                                        }
                                        if (TriggerInsert >= 0)
                                        {
                                            Insert_unread_message_Trigger(targetCmd, false);
                                        }
                                        if (TriggerRead >= 0)
                                        {
                                            Mark_message_read_Trigger(targetCmd, false);
                                        }
                                        if (TriggerUnRead >= 0)
                                        {
                                            Mark_message_unread_Trigger(targetCmd, false);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Any exception outside the per-chat handler sets SuccessCount
                                    // to 0 and rolls back; rolledBack keeps the commit below from
                                    // running.
                                    this.SuccessCount = 0;
                                    LogMessager.WriteInfo("----Error----:Merge insert message error2:" + e.StackTrace.ToString() + e.Message);
                                    tran.Rollback();
                                    rolledBack = true;
                                }
                                if (!rolledBack)
                                {
                                    tran.Commit();
                                }
                            }
                        }
                    }
                }
                // CloseDBCon(true) runs only when the source opened, while CloseDBCon(false) below
                // runs in either case.
                CloseDBCon(true);
            }
            CloseDBCon(false);

            LogMessager.WriteInfo("InsertRecoverData method, insert compare message end.");
        }
        private void InsertIOS5SMSGroupMember(SMSChatModel sourceChartModel, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            string groupMemberSelStr = "select group_id,address,country from group_member where group_id=@group_id";
            StringBuilder messageSelStr = new StringBuilder();
            // The WHERE clause is appended later: by group_id for group chats, or by madrid_handle
            // or madrid_roomname otherwise.
            messageSelStr.Append("select ROWID,address,date,text,flags,replace,group_id,association_id,height,uiflags,version,country,read,madrid_attributedBody,madrid_handle,madrid_version,madrid_guid,madrid_type,madrid_roomname,madrid_service,madrid_account,madrid_account_guid,madrid_flags,madrid_attachmentInfo,madrid_error,is_madrid,madrid_date_read,madrid_date_delivered from message");
            string madridSelStr = "select guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login from madrid_chat where ROWID=@ROWID";
            string msg_groupSelStr = "select type,newest_message,unread_count,hash from msg_group where newest_message=@newest_message";
            string attachFileSelStr = "SELECT attachment_guid,created_date,start_date,filename,uti_type,mime_type,transfer_state,is_incoming,message_id FROM madrid_attachment where ROWID=@ROWID";
            string groupMemberInsertIntoStr = "insert into group_member(group_id,address,country) values(@group_id,@address,@country)";
            string msgGroupInsertIntoStr = "insert into msg_group(type,newest_message,unread_count,hash)values(@type,@newest_message,@unread_count,@hash)";
            string attachmentInserIntoStr = @"insert into madrid_attachment(attachment_guid,created_date,start_date,filename,uti_type,mime_type,transfer_state,is_incoming,message_id)
                values(@attachment_guid,@created_date,@start_date,@filename,@uti_type,@mime_type,@transfer_state,@is_incoming,@message_id)";

            //获取隶属同一个chat下的message
            if (_sourceVersion.Major == 5 && version.Major == 5)
            {
                int newestMessageId = 0; //记录群组中最大message_id
                int messageIdForMsgGroup = 0; //记录最新的message_id最大值，为msg_group表最新messageId服务，
                // InsertGroupId stays 0 on the non-group path, so InsertLowMessage receives 1 as
                // the group id there.
                int InsertGroupId = 0;
                // source message ROWID -> target message ROWID, for the attachments' message_id
                Dictionary<int, int> messageIds = new Dictionary<int, int>();
                //读取源groupChart中每条chart中的group_member中的address和 group_id
                if (sourceChartModel.GroupId != 0)//group membrt
                {
                    //获取目标端group_id 最大编号
                    targetCmd.CommandText = "select Max(group_id) from chat";
                    // The new group id is the target's largest chat.group_id plus one; a maximum
                    // of 8 gives 9 for every copied member and message. If chat is empty, MAX
                    // yields NULL and Convert.ToInt32 throws, which ends in the caller's outer
                    // catch.
                    InsertGroupId = Convert.ToInt32(targetCmd.ExecuteScalar());

                    sourceCmd.Parameters.AddWithValue("@group_id", sourceChartModel.GroupId);//源chart中的GroupId
                    sourceCmd.CommandText = groupMemberSelStr;

                    targetCmd.CommandText = groupMemberInsertIntoStr;
                    // Every member row of the source group is copied under the new group id.
                    using (SQLiteDataReader groupRd = sourceCmd.ExecuteReader())
                    {
                        if (groupRd != null)
                        {
                            while (groupRd.Read())
                            {
                                targetCmd.Parameters.AddWithValue("@group_id", InsertGroupId + 1);
                                targetCmd.Parameters.AddWithValue("@address", groupRd["address"]);
                                targetCmd.Parameters.AddWithValue("@country", groupRd["country"]);
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                    }

                    messageSelStr.Append(" where group_id=@group_id");
                    sourceCmd.Parameters.AddWithValue("@group_id", sourceChartModel.GroupId);

                    // InsertLowMessage fills messageIds (source ROWID to target ROWID). Its out
                    // parameters give the target id written into msg_group and the source newest
                    // message id used to find the msg_group row.
                    this.InsertLowMessage(messageSelStr.ToString(), InsertGroupId + 1, out messageIdForMsgGroup, out newestMessageId, sourceCmd, targetCmd, messageIds);

                    // The source msg_group row is found by its newest_message and copied with
                    // newest_message replaced by the target id; a failing row is logged and
                    // skipped.
                    sourceCmd.CommandText = msg_groupSelStr;
                    sourceCmd.Parameters.AddWithValue("@newest_message", newestMessageId);//降序第一个message_id 通过读取源备份 查到messageID为sourceChartModel.MsgModelList[0].RowId

                    targetCmd.CommandText = msgGroupInsertIntoStr;
                    using (SQLiteDataReader msgRd = sourceCmd.ExecuteReader())
                    {
                        while (msgRd.Read())
                        {
                            try
                            {
                                targetCmd.Parameters.AddWithValue("@type", msgRd["type"]);
                                targetCmd.Parameters.AddWithValue("@newest_message", messageIdForMsgGroup);//最新messageID
                                targetCmd.Parameters.AddWithValue("@unread_count", msgRd["unread_count"]);
                                targetCmd.Parameters.AddWithValue("@hash", msgRd["hash"]);
                                targetCmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                LogMessager.WriteInfo("low to low .Insert msg_group table error.Message:" + e.ToString());
                            }
                        }
                    }
                }
                else //非groupChat
                {
                    // Non-group chats get their madrid_chat row first, then their messages matched
                    // by handle identifier or cached room name.
                    this.InsertLowMadridChat(madridSelStr, sourceChartModel, sourceCmd, targetCmd);//插入madrid_chat表
                    messageSelStr.Append(" where madrid_handle=@madrid_handle or madrid_roomname=@madrid_roomname");
                    sourceCmd.Parameters.AddWithValue("@madrid_handle", sourceChartModel.ChatIdentifier);
                    sourceCmd.Parameters.AddWithValue("@madrid_roomname", sourceChartModel.CacheRoomNames);

                    this.InsertLowMessage(messageSelStr.ToString(), InsertGroupId + 1, out messageIdForMsgGroup, out newestMessageId, sourceCmd, targetCmd, messageIds);
                }

                //源设备附件IO
                foreach (MessageModel MsgModel in sourceChartModel.MsgModelList)
                {
                    // Each attachment is read from source madrid_attachment by RowID and written
                    // with message_id translated through messageIds. A source message_id missing
                    // from that map throws KeyNotFoundException, which the inner catch logs,
                    // skipping the attachment.
                    foreach (AttachmentModel attModel in MsgModel.AttachmentList)
                    {
                        if (MsgModel.AttachmentList.Count > 0)
                        {
                            //读取源附件的文件名
                            sourceCmd.Parameters.AddWithValue("@ROWID", attModel.RowID);
                            sourceCmd.CommandText = attachFileSelStr;

                            targetCmd.CommandText = attachmentInserIntoStr;
                            using (SQLiteDataReader fileRd = sourceCmd.ExecuteReader())
                            {
                                if (fileRd != null)
                                {
                                    while (fileRd.Read())
                                    {
                                        try
                                        {
                                            targetCmd.Parameters.AddWithValue("@attachment_guid", fileRd["attachment_guid"]);
                                            targetCmd.Parameters.AddWithValue("@created_date", fileRd["created_date"]);
                                            targetCmd.Parameters.AddWithValue("@start_date", fileRd["start_date"]);

                                            targetCmd.Parameters.AddWithValue("@filename", fileRd["filename"]);
                                            string filepath = fileRd["filename"].ToString();
                                            string filenameStr = null;
                                            // Paths under /var have /var/mobile replaced by ~, so
                                            // /var/mobile/Library/a.jpg becomes ~/Library/a.jpg.
                                            // Only such rewritten paths go to attachmentFiles,
                                            // while the stored filename keeps the source value.
                                            if (!string.IsNullOrEmpty(filepath) && filepath.StartsWith("/var"))
                                            {
                                                filenameStr = filepath.Replace("/var/mobile", "~");
                                            }

                                            if (!string.IsNullOrEmpty(filenameStr))
                                            {
                                                attachmentFiles.Add(filenameStr);
                                            }

                                            targetCmd.Parameters.AddWithValue("@uti_type", fileRd["uti_type"]);
                                            targetCmd.Parameters.AddWithValue("@mime_type", fileRd["mime_type"]);
                                            targetCmd.Parameters.AddWithValue("@transfer_state", fileRd["transfer_state"]);
                                            targetCmd.Parameters.AddWithValue("@is_incoming", fileRd["is_incoming"]);
                                            targetCmd.Parameters.AddWithValue("@message_id", messageIds[Convert.ToInt32(fileRd["message_id"])]);
                                            targetCmd.ExecuteNonQuery();
                                        }
                                        catch (Exception e)
                                        {
                                            LogMessager.WriteInfo("5 to 5 .Insert madrid_attachment table error.Message:" + e.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (_sourceVersion.Major >= 6 && version.Major == 5)
            {
                // For a major 6-or-later source and a major 5 target, the chat's handles, found
                // through chat_handle_join, become group_member rows under a new group id.
                string handleSelStr = "SELECT id,country from handle where rowid in( select handle_id from chat_handle_join where chat_id =@chat_id)";
                sourceCmd.Parameters.AddWithValue("@ROWID", sourceChartModel.RowId);
                sourceCmd.Parameters.AddWithValue("@chat_id", sourceChartModel.RowId);
                sourceCmd.CommandText = handleSelStr;

                targetCmd.CommandText = "select Max(group_id) from chat";
                // Same rule as the group path above: the largest target chat.group_id plus one,
                // and an empty chat table makes the conversion throw.
                int GroupId = Convert.ToInt32(targetCmd.ExecuteScalar());

                targetCmd.CommandText = groupMemberInsertIntoStr;
                using (SQLiteDataReader handRd = sourceCmd.ExecuteReader())
                {
                    if (handRd != null)
                    {
                        while (handRd.Read())
                        {
                            try
                            {
                                targetCmd.Parameters.AddWithValue("@group_id", GroupId + 1);
                                // Each handle id is also appended to AddressList, whose count
                                // later decides the msg_group type.
                                sourceChartModel.AddressList.Add(handRd["id"].ToString());
                                targetCmd.Parameters.AddWithValue("@address", handRd["id"]);
                                targetCmd.Parameters.AddWithValue("@country", handRd["country"]);
                                targetCmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                LogMessager.WriteInfo("Hight to 5.Insert group_member table error.Message:" + e.ToString());
                            }
                        }
                    }
                }

                int msg_groupHash = 0;
                int InsertId = 0;
                int type = -1;
                // With no messages, no messages, attachments or msg_group row are written; the
                // group_member rows above remain.
                if (sourceChartModel.MsgModelList.Count > 0)
                {
                    foreach (MessageModel msgModel in sourceChartModel.MsgModelList)
                    {
                        // As on the main path, a null IsSelected counts as selected.
                        if (msgModel.IsSelected == false)
                        {
                            continue;
                        }
                        // InsertId ends up holding the target id of the last selected message
                        // inserted; it becomes each attachment's message_id and the msg_group
                        // newest_message.
                        InsertId = this.InsertHightToLowMessage(GroupId + 1, msgModel, sourceChartModel, targetCmd);

                        //插入附件
                        if (msgModel.IsAttachments)
                        {
                            foreach (AttachmentModel attachModel in msgModel.AttachmentList)
                            {
                                targetCmd.CommandText = attachmentInserIntoStr;
                                // Each attachment gets a fresh upper-case GUID, and both of its
                                // dates pass through ConvertHightToLowTime.
                                targetCmd.Parameters.AddWithValue("@attachment_guid", Guid.NewGuid().ToString().ToUpper());
                                targetCmd.Parameters.AddWithValue("@created_date", ToolsBag.Tool.Tools.ConvertHightToLowTime(attachModel.CreateDate));
                                targetCmd.Parameters.AddWithValue("@start_date", ToolsBag.Tool.Tools.ConvertHightToLowTime(attachModel.StartDate));
                                string filepath = attachModel.FileName;
                                string filenameStr = null;
                                // A home-relative path is expanded, so ~/Library/a.jpg becomes
                                // /var/mobile/Library/a.jpg; other paths are stored as they are,
                                // and a null name becomes an empty string.
                                if (filepath != null && filepath.StartsWith("~/"))
                                {
                                    filepath = "/var/mobile" + filepath.Substring(1);
                                }

                                if (filepath != null && !filepath.StartsWith("~/"))
                                {
                                    filenameStr = filepath;
                                }

                                if (!string.IsNullOrEmpty(filenameStr))
                                {
                                    targetCmd.Parameters.AddWithValue("@filename", filenameStr);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@filename", "");
                                }

                                // attachmentFiles receives the model's file name as given, not the
                                // expanded path stored in the row.
                                attachmentFiles.Add(attachModel.FileName);
                                targetCmd.Parameters.AddWithValue("@uti_type", attachModel.UtiName);
                                targetCmd.Parameters.AddWithValue("@mime_type", attachModel.MimeType);
                                targetCmd.Parameters.AddWithValue("@transfer_state", attachModel.TransferState);
                                targetCmd.Parameters.AddWithValue("@is_incoming", 0);
                                targetCmd.Parameters.AddWithValue("@message_id", InsertId); //联系人高低版本message_id                                
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                    }


                    //插入msg_group
                    if (sourceChartModel.AddressList.Count > 1)
                    {
                        // type is 1 when more than one address was collected and 0 otherwise.
                        type = 1;
                    }
                    else
                    {
                        type = 0;
                    }
                    try
                    {
                        // The hash is GetHashCode of the last message in MsgModelList, whether
                        // selected or not; a null MsgText there throws inside this try, so
                        // msg_group is skipped and the error logged.
                        msg_groupHash = sourceChartModel.MsgModelList[sourceChartModel.MsgModelList.Count - 1].MsgText.GetHashCode();//联系人最新的hash


                        targetCmd.CommandText = "insert into msg_group(type, newest_message, unread_count, hash)values(@type, @newest_message, @unread_count, @hash)";
                        targetCmd.Parameters.AddWithValue("@type", type);
                        targetCmd.Parameters.AddWithValue("@newest_message", InsertId); //联系人高低版本message_id
                        targetCmd.Parameters.AddWithValue("@unread_count", 0);
                        targetCmd.Parameters.AddWithValue("@hash", msg_groupHash);
                        targetCmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        LogMessager.WriteInfo("hight to 5.Insert msg_group table error.Message:" + e.ToString());
                    }

                }
            }//if (_sourceVersion.Major >= 6 && version.Major == 5)
            else if (_sourceVersion.Major == 5 && version.Major >= 6)
            {
                string attachmentInereIntoStr = @"Insert into attachment(guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes) 
                                                        values(@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing,@user_info,@transfer_name,@total_bytes)";
                string attachmentInereIntoStr1 = @"Insert into attachment(guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing) 
                                                        values(@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing)";
                // For a major 5 source and a major 6-or-later target, the chat and its handle are
                // written first, and their target row ids feed every message insert.
                int targetChatRowID = this.InsertHightChat(sourceChartModel, targetCmd);
                int handleRowId = this.InsertHightChatAndHandle(sourceChartModel, targetChatRowID, targetCmd);
                if (sourceChartModel.MsgModelList.Count > 0)
                {
                    foreach (MessageModel msgModel in sourceChartModel.MsgModelList)
                    {
                        if (msgModel.IsSelected != null)
                        {
                            if (!msgModel.IsSelected.Value)
                            {
                                continue;
                            }
                        }
                        // msgRowIdForTarget is the target message row that this message's
                        // attachment join rows point at.
                        int msgRowIdForTarget = this.InsertMessageAndMessageJoin(msgModel, targetChatRowID, handleRowId, targetCmd, sourceChartModel, false);

                        //插入高低版本只有出站消息
                        if (msgModel.AttachmentList != null && msgModel.AttachmentList.Count > 0)
                        {
                            foreach (AttachmentModel attModel in msgModel.AttachmentList)
                            {
                                int attachRowId = -1;
                                // An attachment whose guid already exists in the target is reused
                                // by rowid instead of being inserted again; a DBNull rowid counts
                                // as 0, meaning not found.
                                string attSeleStr = "select rowid from attachment where guid = @att_guid";
                                targetCmd.CommandText = attSeleStr;
                                targetCmd.Parameters.AddWithValue("@att_guid", attModel.AttGUID);
                                int attRowId = 0;
                                using (SQLiteDataReader attRd = targetCmd.ExecuteReader())
                                {
                                    if (attRd != null)
                                    {
                                        if (attRd.Read())
                                        {
                                            attRowId = attRd["rowid"] != DBNull.Value ? Convert.ToInt32(attRd["rowid"]) : 0;
                                        }
                                    }
                                }
                                //检查是否引用已有附件
                                if (attRowId == 0)
                                {
                                    //插入附件表
                                    if (version.Major >= 7)
                                    {
                                        // Major 7 and above use the column list with user_info,
                                        // transfer_name and total_bytes; major 6 uses the shorter
                                        // list, and only the matching parameters are added below.
                                        targetCmd.CommandText = attachmentInereIntoStr;
                                    }
                                    if (version.Major == 6)
                                    {
                                        targetCmd.CommandText = attachmentInereIntoStr1;
                                    }

                                    targetCmd.Parameters.AddWithValue("@guid", attModel.AttGUID);
                                    targetCmd.Parameters.AddWithValue("@created_date", attModel.CreateDate);
                                    targetCmd.Parameters.AddWithValue("@start_date", attModel.StartDate);

                                    string filepath = attModel.FileName;
                                    string filenameStr = null;
                                    // A path under /var is rewritten to the home-relative form;
                                    // any other path is stored as it is.
                                    if (!string.IsNullOrEmpty(filepath) && filepath.StartsWith("/var"))
                                    {
                                        // A path under /var is rewritten, for example
                                        // /var/mobile/Library/a.jpg to ~/Library/a.jpg, and only
                                        // such rewritten paths are added to attachmentFiles.
                                        filenameStr = filepath.Replace("/var/mobile", "~");
                                        targetCmd.Parameters.AddWithValue("@filename", filenameStr);
                                    }
                                    else
                                    {
                                        targetCmd.Parameters.AddWithValue("@filename", filepath);
                                    }

                                    if (!string.IsNullOrEmpty(filenameStr))
                                    {
                                        attachmentFiles.Add(filenameStr);
                                    }

                                    targetCmd.Parameters.AddWithValue("@uti", attModel.UtiName);
                                    targetCmd.Parameters.AddWithValue("@mime_type", attModel.MimeType);
                                    targetCmd.Parameters.AddWithValue("@transfer_state", attModel.TransferState);
                                    targetCmd.Parameters.AddWithValue("@is_outgoing", 1);
                                    if (version.Major >= 7)
                                    {
                                        targetCmd.Parameters.AddWithValue("@user_info", DBNull.Value);
                                        string transferNmae = Path.GetFileName(attModel.FileName);
                                        targetCmd.Parameters.AddWithValue("@transfer_name", transferNmae);
                                        // total_bytes is the sum of FileSize over
                                        // AttachDetailList; parts of 1200 and 800 bytes give 2000.
                                        targetCmd.Parameters.AddWithValue("@total_bytes", attModel.AttachDetailList.Sum(a => a.FileSize));
                                    }

                                    // The new rowid is read only when a row was inserted;
                                    // otherwise attachRowId keeps -1 and that value goes into the
                                    // join row.
                                    if (targetCmd.ExecuteNonQuery() > 0)
                                    {
                                        targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                                        attachRowId = Convert.ToInt32(targetCmd.ExecuteScalar());
                                    }
                                }
                                else
                                {
                                    attachRowId = attRowId;
                                }
                                //插入message_attachment_join表
                                targetCmd.CommandText = "insert into message_attachment_join values(@message_id,@attachment_id)";
                                targetCmd.Parameters.AddWithValue("@message_id", msgRowIdForTarget);
                                targetCmd.Parameters.AddWithValue("@attachment_id", attachRowId);
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }//else if (_sourceVersion.Major == 5 && version.Major >= 6)
        }
        /// <summary>
        /// 插入madrid表 
        /// </summary>
        /// <param name="madridChatSeleStr">source_madrid_chat查询语句</param>        
        /// <param name="targetCmd">插入到目标端，可获取LAST_INSERT_ROWID()</param>
        private int InsertLowMadridChat(string madridChatSeleStr, SMSChatModel sourceChartModel, SQLiteCommand sourceCmd,
         SQLiteCommand targetCmd)
        {
            ///返回madrid_chat表中rowid
            int madridChatRowId = 0;
            //madrid_chat表中插入接口
            string madridChatInto = @"insert into madrid_chat( guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login) 
                                                    values(@guid, @style, @state, @account_id, @properties, @chat_identifier, @service_name, @room_name, @account_login)";

            //源端短信
            sourceCmd.CommandText = madridChatSeleStr;
            // The source madrid_chat row is selected by the chat model's RowId.
            sourceCmd.Parameters.AddWithValue("@ROWID", sourceChartModel.RowId);//madrid_chat中源chart时指定的行号
            using (SQLiteDataReader madridRd = sourceCmd.ExecuteReader())
            {
                if (madridRd != null)
                {
                    while (madridRd.Read())
                    {
                        //目标端madrid_chat的rowid
                        string selectStr = "select ROWID from madrid_chat where chat_identifier=@chat_identifier and service_name=@service_name";
                        // The target is checked by the model's ChatIdentifier and HandleService,
                        // not by the source row's values; ExecuteScalar returns null only when no
                        // row matches.
                        targetCmd.CommandText = selectStr;
                        targetCmd.Parameters.AddWithValue("@chat_identifier", sourceChartModel.ChatIdentifier);
                        targetCmd.Parameters.AddWithValue("@service_name", sourceChartModel.HandleService);
                        ///如果不存在则插入
                        if (targetCmd.ExecuteScalar() == null)
                        {
                            targetCmd.CommandText = madridChatInto;
                            ///查询源madrid_chat表指定rowId
                            targetCmd.Parameters.AddWithValue("@guid", madridRd["guid"]);
                            targetCmd.Parameters.AddWithValue("@style", madridRd["style"]);
                            targetCmd.Parameters.AddWithValue("@state", madridRd["state"]);
                            targetCmd.Parameters.AddWithValue("@account_id", madridRd["account_id"]);
                            targetCmd.Parameters.AddWithValue("@properties", madridRd["properties"]);
                            targetCmd.Parameters.AddWithValue("@chat_identifier", madridRd["chat_identifier"]);
                            targetCmd.Parameters.AddWithValue("@service_name", madridRd["service_name"]);
                            targetCmd.Parameters.AddWithValue("@room_name", madridRd["room_name"]);
                            targetCmd.Parameters.AddWithValue("@account_login", madridRd["account_login"]);

                            if (targetCmd.ExecuteNonQuery() > 0)
                            {
                                //获取插入madrid_chat后的返回值
                                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                                // LAST_INSERT_ROWID reads the row just added on the same target
                                // connection.
                                madridChatRowId = Convert.ToInt32(targetCmd.ExecuteScalar());
                            }
                        }
                    }
                }
            }
            // Returns the new target ROWID, or 0 when the chat already existed in the target or
            // the source row was not found.
            return madridChatRowId;
        }
    }
}

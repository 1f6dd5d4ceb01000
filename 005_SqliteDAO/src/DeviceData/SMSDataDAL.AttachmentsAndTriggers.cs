/*
 * Copies attachment rows from a source SQLite message database into a target one and links each
 * copied attachment to its target message. It also drops and re-creates the triggers on the
 * target's attachment, chat_message_join and message tables, so that recovered chats and messages
 * are inserted without those triggers firing. InsertSelectedDataToAttachmentTable builds its
 * SELECT from the source major version (_sourceVersion) and its INSERT from the target major
 * version (version), and fills both from one row at a time. InsertRecovertDeletedData runs under
 * lockObje in a single transaction on dbConnection: it drops the triggers, inserts each selected
 * chat through other methods of this partial class, then re-creates each trigger whose drop
 * succeeded. ModifyChatMessage separately deletes chats, messages and handles that
 * chat_handle_join does not link.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using SqliteDAO.Model;
using SqliteDAO.Interface;
using ToolsBag.SysLog;

namespace SqliteDAO.DeviceData {

    public partial class SMSDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Insert select records to attachment table
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="sourceTargetMsgDic">MessageID对照表 key源数据库 value是申请到的数据库</param>
        /// <param name="attachIdList">源数据库的附件ID列表</param>
        /// <param name="attachmentMessageIDDict">返回目标数据库的附件ID与目标消息ID的对照表</param>
        /// <returns>附件列表</returns>
        private List<string> InsertSelectedDataToAttachmentTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, Dictionary<int, int> sourceTargetMsgDic, List<int> attachIdList, out Dictionary<int,int> attachmentMessageIDDict)
        {
            // Collects the "~"-anchored file paths of attachments that were linked to a target
            // message. The caller gets this list back; an attachment that was not linked adds no
            // path.
            List<string> attAllList = new List<string>();
            // Maps a target attachment ROWID to a target message ID taken from sourceTargetMsgDic.
            // It is created before any query runs, so the caller gets an empty dictionary, not
            // null, when nothing is copied.
            attachmentMessageIDDict = new Dictionary<int, int>();
            StringBuilder attachIsSb = new StringBuilder();
            // Joins the source attachment IDs for the IN clause, with a comma after every ID
            // except the last: [3, 7, 9] becomes "3,7,9".
            for (int i = 0; i < attachIdList.Count; i++)
            {
                attachIsSb.Append(attachIdList[i]);
                if (attachIdList.Count - 1 != i) attachIsSb.Append(",");
            }
            if (null != attachIsSb)
            {
                StringBuilder attachmentSql = new StringBuilder();
                // Source query for major version 10 and above, which adds the sticker and
                // attribution columns. The LEFT JOIN supplies message_id, or NULL when no message
                // links the attachment. An attachment linked to two messages comes back as two
                // rows.
                attachmentSql.Append("SELECT ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes,is_sticker,sticker_user_info,attribution_info,message_id FROM attachment as a left join message_attachment_join on a.rowid=attachment_id");
                attachmentSql.Append(" where ROWID in (");
                attachmentSql.Append(attachIsSb.ToString());
                attachmentSql.Append(")");

                // Source query for major versions 7 to 9. It has user_info, transfer_name and
                // total_bytes but no sticker columns.
                StringBuilder queryBeforeIos11 = new StringBuilder();
                queryBeforeIos11.Append("SELECT ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes,message_id FROM attachment as a left join message_attachment_join on a.rowid=attachment_id");
                queryBeforeIos11.Append(" where ROWID in (");
                queryBeforeIos11.Append(attachIsSb.ToString());
                queryBeforeIos11.Append(")");

                // Source query for major version 6 and below, with only the base attachment
                // columns plus message_id.
                StringBuilder querySb = new StringBuilder();
                querySb.Append("SELECT ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing,message_id FROM attachment as a left join message_attachment_join on a.rowid=attachment_id");
                querySb.Append(" where  ROWID in (");
                querySb.Append(attachIsSb.ToString());
                querySb.Append(")");

                // Target insert for major version 11 and above. It adds hide_attachment,
                // ck_sync_state and original_guid to the version 10 column set.
                string attachInsertSql = "Insert into attachment(guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes,is_sticker,sticker_user_info,attribution_info,hide_attachment,ck_sync_state,original_guid)" +
                                         "values(@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing,@user_info,@transfer_name,@total_bytes,@is_sticker,@sticker_user_info,@attribution_info,@hide_attachment,@ck_sync_state,@original_guid)";

                string attachInsertSql11 = "Insert into attachment(guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes,is_sticker,sticker_user_info,attribution_info)" +
                                         "values(@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing,@user_info,@transfer_name,@total_bytes,@is_sticker,@sticker_user_info,@attribution_info)";

                // Target insert for target major versions 7 to 9.
                string attachInsertSql8_9 = "Insert into attachment(guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes) " +
                                                        "values(@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing,@user_info,@transfer_name,@total_bytes)";

                // Target insert for target major versions below 7. It needs only the eight base
                // parameters, so rows from a newer source fit it even though their extra columns
                // are never bound.
                string attachInsertSql5 = "Insert into attachment(guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing) " +
                                                        "values(@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing)";

                // Chooses the source column set. Every integer major version falls into one of the
                // three branches, and the reader below reads only the columns that the chosen
                // query returns.
                if (_sourceVersion.Major >= 10)
                {
                    sourceCmd.CommandText = attachmentSql.ToString();
                }
                else if (_sourceVersion.Major >= 7)
                {
                    sourceCmd.CommandText = queryBeforeIos11.ToString();
                }
                else if (_sourceVersion.Major <= 6)
                {
                    sourceCmd.CommandText = querySb.ToString();
                }
                using (SQLiteDataReader srAttachment = sourceCmd.ExecuteReader())
                {
                    if (null != srAttachment)
                    {
                        // Each row is one attachment–message pair. A NULL message_id becomes -1
                        // and is then looked up in sourceTargetMsgDic like any other ID.
                        while (srAttachment.Read())
                        {
                            //附件所在消息ID
                            int messageID = srAttachment["message_id"] != DBNull.Value ? Convert.ToInt32(srAttachment["message_id"]) : -1;
                            // AddWithValue is called on the same targetCmd for every row and is
                            // never cleared; System.Data.SQLite binds the last parameter added
                            // under a name, so each row binds its own values.
                            targetCmd.Parameters.AddWithValue("@guid", srAttachment["guid"]);
                            targetCmd.Parameters.AddWithValue("@created_date", srAttachment["created_date"]);
                            targetCmd.Parameters.AddWithValue("@start_date", srAttachment["start_date"]);
                            // filename ios14存的本地绝对地址，这里需要替换成"~/../../../../../../...."
                            targetCmd.Parameters.AddWithValue("@filename", srAttachment["filename"]);
                            // 原始路径
                            string fullPath = srAttachment["filename"].ToString();
                            // 锚点路径
                            string anchoredPath = fullPath;

                            // The rewritten path goes only into the returned list; @filename keeps
                            // the source value unchanged. Example:
                            // "/var/mobile/Library/SMS/Attachments/0a/00/a.jpg" becomes
                            // "~/Library/SMS/Attachments/0a/00/a.jpg". A path that starts with
                            // "/var" but contains no "/var/mobile" stays as it is.
                            if (!string.IsNullOrEmpty(anchoredPath)&&anchoredPath.StartsWith("/var"))
                            {
                                anchoredPath = anchoredPath.Replace("/var/mobile", "~");
                            }

                            targetCmd.Parameters.AddWithValue("@uti", srAttachment["uti"]);
                            targetCmd.Parameters.AddWithValue("@mime_type", srAttachment["mime_type"]);
                            targetCmd.Parameters.AddWithValue("@transfer_state", srAttachment["transfer_state"]);
                            targetCmd.Parameters.AddWithValue("@is_outgoing", srAttachment["is_outgoing"]);
                            // The extended columns are bound only when the target has them (major
                            // 7 and above). A source of 7 or later copies them directly. An older
                            // source gets defaults instead: NULL user_info, the file's name as
                            // transfer_name and 0 bytes. A target below 7 binds none of them,
                            // which matches attachInsertSql5.
                            if (_sourceVersion.Major >= 7 && version.Major >= 7)
                            {
                                targetCmd.Parameters.AddWithValue("@user_info", srAttachment["user_info"]);
                                targetCmd.Parameters.AddWithValue("@transfer_name", srAttachment["transfer_name"]);
                                targetCmd.Parameters.AddWithValue("@total_bytes", srAttachment["total_bytes"]);
                            }
                            else if (_sourceVersion.Major < 7 && version.Major >= 7)
                            {
                                targetCmd.Parameters.AddWithValue("@user_info", DBNull.Value);
                                // Path.GetFileName keeps only the last segment.
                                // "/var/mobile/Library/SMS/x.jpg" gives "x.jpg", and an empty
                                // filename gives "".
                                targetCmd.Parameters.AddWithValue("@transfer_name", Path.GetFileName(fullPath));
                                targetCmd.Parameters.AddWithValue("@total_bytes", 0);
                            }

                            // Same rule for the sticker columns, with the threshold at major
                            // version 10. A pre-10 source sends is_sticker 0 and NULL for the two
                            // info columns.
                            if (_sourceVersion.Major >= 10 && version.Major >= 10)
                            {
                                targetCmd.Parameters.AddWithValue("@is_sticker", srAttachment["is_sticker"]);
                                targetCmd.Parameters.AddWithValue("@sticker_user_info", srAttachment["sticker_user_info"]);
                                targetCmd.Parameters.AddWithValue("@attribution_info", srAttachment["attribution_info"]);
                            }
                            else if (_sourceVersion.Major < 10 && version.Major >= 10)
                            {
                                targetCmd.Parameters.AddWithValue("@is_sticker", 0);
                                targetCmd.Parameters.AddWithValue("@sticker_user_info", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@attribution_info", DBNull.Value);
                            }

                            // Columns that only the version 11+ insert uses. original_guid is
                            // given the source guid, the same value as guid.
                            if (version.Major >= 11)
                            {
                                targetCmd.Parameters.AddWithValue("@hide_attachment", 0);//这些都不知道是啥 ios默认0
                                targetCmd.Parameters.AddWithValue("@ck_sync_state", 0);
                                targetCmd.Parameters.AddWithValue("@original_guid", srAttachment["guid"]);
                            }

                            try
                            {
                                // 初始化返回的附件ID
                                int attachmentId = 0;

                                // 先查询，是否有已经插入过的Tab，如果有直接使用，如果没有再执行插入
                                string selectAttach = "select rowid from attachment where guid = @guid";
                                // The same targetCmd runs the lookup, so @guid is this row's guid.
                                // If an attachment with that guid already exists in the target,
                                // its ROWID is reused and no second copy is inserted.
                                targetCmd.CommandText = selectAttach;
                                using (SQLiteDataReader existAttachDr = targetCmd.ExecuteReader())
                                {
                                    if (existAttachDr.Read())
                                    {
                                        // A NULL rowid is read as 0, which the check below treats
                                        // the same as "not found".
                                        attachmentId = existAttachDr["rowid"] != DBNull.Value ? Convert.ToInt32(existAttachDr["rowid"]) : 0;
                                    }
                                }

                                // 0 means the guid was not found, so the row is inserted. Any
                                // other value means an existing target row is reused in the else
                                // branch.
                                if (attachmentId == 0)
                                {
                                    // The target major version chooses the insert, and the
                                    // parameters bound above match its column list: 11+ →
                                    // attachInsertSql, 10 → attachInsertSql11, 7–9 →
                                    // attachInsertSql8_9, below 7 → attachInsertSql5.
                                    if (version.Major >= 11)
                                    {
                                        targetCmd.CommandText = attachInsertSql;
                                    }
                                    else if (version.Major >= 10)
                                    {
                                        targetCmd.CommandText = attachInsertSql11;
                                    }
                                    else if (version.Major >= 7)
                                    {
                                        targetCmd.CommandText = attachInsertSql8_9;
                                    }
                                    else if (version.Major < 7)
                                    {
                                        targetCmd.CommandText = attachInsertSql5;
                                    }

                                    // A positive affected-row count means the insert took place.
                                    // Otherwise nothing is linked and no path is recorded.
                                    if (targetCmd.ExecuteNonQuery() > 0)
                                    {
                                        //获取当前附件插入到Attachment表中的rowid
                                        targetCmd.CommandText = "select Max(ROWID) from attachment";
                                        // The largest ROWID in attachment is taken as the ID of
                                        // the row just inserted. This holds only if the new row
                                        // received the highest rowid in the table.
                                        object objAttachmentID = targetCmd.ExecuteScalar();
                                        // Linking needs the source message to have a target
                                        // counterpart. If messageID is not a key, the attachment
                                        // row stays inserted but is not linked and its path is not
                                        // returned.
                                        if (objAttachmentID != null && sourceTargetMsgDic.ContainsKey(messageID))
                                        {
                                            // The guard keeps each target attachment linked to at
                                            // most one message, the first one met. A second join
                                            // row for the same attachment is skipped, and so is
                                            // its path.
                                            if (!attachmentMessageIDDict.ContainsKey(Convert.ToInt32(objAttachmentID)))
                                            {
                                                if (!string.IsNullOrEmpty(anchoredPath))
                                                {
                                                    attAllList.Add(anchoredPath);
                                                }
                                                attachmentMessageIDDict.Add(Convert.ToInt32(objAttachmentID), sourceTargetMsgDic[messageID]);
                                            }  
                                        }
                                    }

                                }
                                else
                                {
                                    // An existing row is linked under the same two rules as a new
                                    // one: the message must be in sourceTargetMsgDic, and the
                                    // attachment ID must not already be in the dictionary.
                                    if (sourceTargetMsgDic.ContainsKey(messageID))
                                    {
                                        if (!attachmentMessageIDDict.ContainsKey(Convert.ToInt32(attachmentId)))
                                        {
                                            if (!string.IsNullOrEmpty(anchoredPath))
                                            {
                                                attAllList.Add(anchoredPath);
                                            }
                                            attachmentMessageIDDict.Add(Convert.ToInt32(attachmentId), sourceTargetMsgDic[messageID]);
                                        }
                                    }
                                }

                            }
                            catch (Exception exp)
                            {
                                // The exception is logged at info level and swallowed, so nothing
                                // reaches the caller's transaction from here.
                                LogMessager.WriteInfo("SMS Attachment Exception StackTrace:" + exp.StackTrace + "\r\n Message:" + exp.Message);
                            }
                        }
                    }
                }
            }
            // The list is empty when no attachment was linked to a target message.
            return attAllList;
        }

        /// <summary>
        /// Chat表中外面没有数据的需要delete掉
        /// </summary>
        /// <param name="sourceCmd"></param>
        private void ModifyChatMessage(SQLiteCommand sourceCmd)
        {
            // Removes every chat that has no row in chat_handle_join.
            string deleteKeyWord7 = "delete from chat where rowid not in (select chat_id from chat_handle_join)";
            sourceCmd.CommandText = deleteKeyWord7;
            sourceCmd.ExecuteNonQuery();

            // Removes messages whose handle has no chat link. Messages with handle_id 0 are kept
            // regardless.
            string deleteKeyWord = "delete from message where handle_id!=0 and handle_id not in (select handle_id from chat_handle_join)";
            sourceCmd.CommandText = deleteKeyWord;
            sourceCmd.ExecuteNonQuery();

            // Removes handles that no chat_handle_join row references. The message delete above
            // filters on the join table, not on this table, so it does not depend on this step
            // running first.
            string deleteKeyWord2 = "delete from handle where rowid not in (select handle_id from chat_handle_join)";
            sourceCmd.CommandText = deleteKeyWord2;
            sourceCmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Drop or create the delete_attachment_files trigger.
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <param name="isRemove"></param>
        private static int Delete_attachment_files_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            // Return contract shared by every trigger helper below: the ExecuteNonQuery result, or
            // -1 if the statement threw. DROP TRIGGER has no IF EXISTS, so dropping a trigger that
            // is absent gives -1. The caller re-creates a trigger only when its drop returned 0 or
            // more.
            int result = 0;
            StringBuilder builder = new StringBuilder();
            if (isRemove)
            {
                LogMessager.WriteInfo("Drop trigger delete_attachment_files");
                builder.Append("DROP TRIGGER delete_attachment_files");
                targetCmd.CommandText = builder.ToString();
            }
            else
            {
                // After each attachment row is deleted, the trigger passes the old filename to
                // delete_attachment_path, which is not a core SQLite function.
                builder.Append("CREATE TRIGGER delete_attachment_files AFTER DELETE ON attachment BEGIN SELECT delete_attachment_path(old.filename); END;");
                targetCmd.CommandText = builder.ToString();
            }
            try
            {
                result = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Errors are logged and turned into -1 rather than thrown, so a failed DROP or
                // CREATE does not reach the caller's catch or roll back its transaction.
                result = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return result;
        }

        /// <summary>
        /// Same drop-or-create contract for before_delete_attachment_files. Before each attachment
        /// delete, this trigger passes the row's ROWID and guid to before_delete_attachment_path.
        /// </summary>
        private static int Before_delete_attachment_files_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int result = 0;
            StringBuilder builder = new StringBuilder();
            if (isRemove)
            {
                LogMessager.WriteInfo("Drop trigger before_delete_attachment_files");
                builder.Append("DROP TRIGGER before_delete_attachment_files");
                targetCmd.CommandText = builder.ToString();
            }
            else
            {
                builder.Append("CREATE TRIGGER before_delete_attachment_files BEFORE DELETE ON attachment"
                    + " BEGIN   SELECT before_delete_attachment_path(old.ROWID, old.guid); END;");
                targetCmd.CommandText = builder.ToString();
            }
            try
            {
                result = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return result;
        }

        /// <summary>
        /// Same contract. before_delete_on_attachment runs the same BEFORE DELETE call as
        /// before_delete_attachment_files, under another trigger name.
        /// </summary>
        private static int Before_delete_on_attachment_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int result = 0;
            StringBuilder builder = new StringBuilder();
            if (isRemove)
            {
                LogMessager.WriteInfo("Drop trigger before_delete_on_attachment");
                builder.Append("DROP TRIGGER before_delete_on_attachment");
                targetCmd.CommandText = builder.ToString();
            }
            else
            {
                builder.Append("CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment"
                    + " BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;");
                targetCmd.CommandText = builder.ToString();
            }
            try
            {
                result = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return result;
        }

        /// <summary>
        /// Same contract. after_delete_on_attachment runs the same AFTER DELETE call on the old
        /// filename as delete_attachment_files, under another trigger name.
        /// </summary>
        private static int After_delete_on_attachment_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int result = 0;
            StringBuilder builder = new StringBuilder();
            if (isRemove)
            {
                LogMessager.WriteInfo("Drop trigger after_delete_on_attachment");
                builder.Append("DROP TRIGGER after_delete_on_attachment");
                targetCmd.CommandText = builder.ToString();
            }
            else
            {
                builder.Append("CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment"
                    + " BEGIN   SELECT delete_attachment_path(OLD.filename); END;");
                targetCmd.CommandText = builder.ToString();
            }
            try
            {
                result = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return result;
        }

        /// <summary>
        /// When a chat_message_join row is deleted, this trigger recomputes the message's
        /// cache_roomnames from the chats still joined, then deletes the message if no join row is
        /// left. Example: a message in chats A and B loses its A link, so the cache becomes B's
        /// room_name; when the B link goes as well, the message row is deleted.
        /// </summary>
        private static int After_delete_on_chat_message_join_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int result = 0;
            StringBuilder builder = new StringBuilder();
            if (isRemove)
            {
                LogMessager.WriteInfo("Drop trigger after_delete_on_chat_message_join");
                builder.Append("DROP TRIGGER after_delete_on_chat_message_join");
                targetCmd.CommandText = builder.ToString();
            }
            else
            {
                builder.Append("CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON"
                    + " chat_message_join BEGIN  UPDATE message SET cache_roomnames = (SELECT group_concat(c.room_name) FROM chat c "
                    + " INNER JOIN chat_message_join j ON c.ROWID = j.chat_id WHERE j.message_id = OLD.message_id ) WHERE "
                    + " message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id "
                    + "NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;");
                targetCmd.CommandText = builder.ToString();
            }
            try
            {
                result = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return result;
        }

        /// <summary>
        /// After each insert into chat_message_join, this trigger sets cache_roomnames on the
        /// joined message to the comma-joined room_name values of all its chats (group_concat). The
        /// result is NULL when none of those chats has a room_name.
        /// </summary>
        private static int After_insert_on_chat_message_join_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int result = 0;
            StringBuilder builder = new StringBuilder();
            if (isRemove)
            {
                LogMessager.WriteInfo("Drop trigger after_insert_on_chat_message_join");
                builder.Append("DROP TRIGGER after_insert_on_chat_message_join");
                targetCmd.CommandText = builder.ToString();
            }
            else
            {
                builder.Append("CREATE TRIGGER after_insert_on_chat_message_join " +
                    " AFTER INSERT ON chat_message_join BEGIN     UPDATE message SET cache_roomnames = (SELECT group_concat(c.room_name) " +
                    "FROM chat c INNER JOIN chat_message_join j ON c.ROWID = j.chat_id WHERE j.message_id = NEW.message_id ) WHERE " +
                    "message.ROWID = NEW.message_id; END;");
                targetCmd.CommandText = builder.ToString();
            }
            try
            {
                result = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return result;
        }

        /// <summary>
        /// The same cache recomputation as after_delete_on_chat_message_join, but without the step
        /// that deletes orphaned messages.
        /// </summary>
        private static int Update_message_roomname_cache_delete_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int result = 0;
            StringBuilder builder = new StringBuilder();
            if (isRemove)
            {
                LogMessager.WriteInfo("Drop trigger update_message_roomname_cache_delete");
                builder.Append("DROP TRIGGER update_message_roomname_cache_delete");
                targetCmd.CommandText = builder.ToString();
            }
            else
            {
                builder.Append("CREATE TRIGGER update_message_roomname_cache_delete AFTER DELETE "
                    + "ON chat_message_join BEGIN     UPDATE message SET cache_roomnames = (SELECT "
                    + "group_concat(c.room_name) FROM chat c INNER JOIN chat_message_join j ON c.ROWID = "
                    + "j.chat_id WHERE j.message_id = old.message_id ) WHERE message.ROWID = old.message_id; END;");
                targetCmd.CommandText = builder.ToString();
            }
            try
            {
                result = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return result;
        }

        /// <summary>
        /// The same recomputation as after_insert_on_chat_message_join, under the name
        /// update_message_roomname_cache_insert.
        /// </summary>
        private static int Update_message_roomname_cache_insert_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int result = 0;
            StringBuilder builder = new StringBuilder();
            if (isRemove)
            {
                LogMessager.WriteInfo("Drop trigger update_message_roomname_cache_insert");
                builder.Append("DROP TRIGGER update_message_roomname_cache_insert");
                targetCmd.CommandText = builder.ToString();
            }
            else
            {
                builder.Append("CREATE TRIGGER update_message_roomname_cache_insert " +
                    "AFTER INSERT ON chat_message_join BEGIN     " +
                    "UPDATE message SET cache_roomnames = (SELECT group_concat(c.room_name) " +
                    "FROM chat c INNER JOIN chat_message_join j ON c.ROWID = j.chat_id WHERE " +
                    "j.message_id = new.message_id) WHERE message.ROWID = new.message_id; END;");
                targetCmd.CommandText = builder.ToString();
            }
            try
            {
                result = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return result;
        }

        /// <summary>
        /// Unread counter for the older msg_group layout. When an inserted message is not
        /// read(flags), its group's unread_count goes up by one; read is not a core SQLite
        /// function.
        /// </summary>
        private static int Insert_unread_message_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int result = 0;
            StringBuilder builder = new StringBuilder();
            if (isRemove)
            {
                LogMessager.WriteInfo("Drop trigger insert_unread_message");
                builder.Append("DROP TRIGGER insert_unread_message");
                targetCmd.CommandText = builder.ToString();
            }
            else
            {
                builder.Append("CREATE TRIGGER insert_unread_message AFTER INSERT ON message WHEN NOT "
                    + "read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM "
                    + "msg_group WHERE ROWID = new.group_id) + 1 WHERE ROWID = new.group_id; END;");
                targetCmd.CommandText = builder.ToString();
            }
            try
            {
                result = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return result;
        }

        /// <summary>
        /// When an update moves a message from unread to read, its group's unread_count goes down
        /// by one. Updates that do not change the read state leave the count alone.
        /// </summary>
        private static int Mark_message_read_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int result = 0;
            StringBuilder builder = new StringBuilder();
            if (isRemove)
            {
                LogMessager.WriteInfo("Drop trigger mark_message_read");
                builder.Append("DROP TRIGGER mark_message_read");
                targetCmd.CommandText = builder.ToString();
            }
            else
            {
                builder.Append("CREATE TRIGGER mark_message_read AFTER UPDATE ON message WHEN NOT "
                    + "read(old.flags) AND read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT"
                    + " unread_count FROM msg_group WHERE ROWID = new.group_id) - 1 WHERE ROWID = new.group_id; END;");
                targetCmd.CommandText = builder.ToString();
            }
            try
            {
                result = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return result;
        }

        /// <summary>
        /// The reverse of mark_message_read: when an update moves a message from read to unread,
        /// its group's unread_count goes up by one.
        /// </summary>
        private static int Mark_message_unread_Trigger(SQLiteCommand targetCmd, bool isRemove)
        {
            int result = 0;
            StringBuilder builder = new StringBuilder();
            if (isRemove)
            {
                LogMessager.WriteInfo("Drop trigger mark_message_unread");
                builder.Append("DROP TRIGGER mark_message_unread");
                targetCmd.CommandText = builder.ToString();
            }
            else
            {
                builder.Append("CREATE TRIGGER mark_message_unread AFTER UPDATE ON message WHEN read("
                    + "old.flags) AND NOT read(new.flags) BEGIN UPDATE msg_group SET unread_count = "
                    + "(SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) + 1 WHERE ROWID = new.group_id; END;");
                targetCmd.CommandText = builder.ToString();
            }
            try
            {
                result = targetCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return result;
        }

        /// <summary>
        /// 恢复删除的SMS数据表记录
        /// </summary>
        /// <param name="deletedList">恢复数据</param>
        public void InsertRecovertDeletedData(List<SMSChatModel> deletedList)
        {
            LogMessager.WriteInfo("InsertRecovertDeletedData method,start insert deleted message .");
            // lockObje serializes this work with other users of the shared dbConnection, from
            // opening the connection through to closing it.
            lock (lockObje)
            {
                if (OpenDBCon(dbPath, true) && deletedList != null)
                {
                    using (SQLiteCommand targetCmd = new SQLiteCommand(this.dbConnection))
                    {
                        // One transaction covers the trigger drops, every insert and the
                        // re-creations. DDL in SQLite is transactional, so a rollback also
                        // restores any trigger already dropped.
                        using (SQLiteTransaction targetConTan = targetCmd.Connection.BeginTransaction())
                        {
                            // Records that the transaction was rolled back, so that the commit
                            // after the catch is skipped.
                            bool rolledBack = false;
                            try
                            {
                                // A target of major version 6 and above uses the chat, handle and
                                // attachment schema with eight triggers. Older targets use the
                                // msg_group schema and its three unread-count triggers.
                                if (version.Major >= 6)
                                {
                                    #region 解决iOS 11以上机型恢复短信提示数据库被锁
                                    //插入数据前，删除与SMSDataDAL.cs中，附件保存相关的触发器，避免触发该类型数据库的BUG，
                                    //                      导致数据被锁，导致提示短信保存失败
                                    //插入数据成功后，重新创建已删除的触发器
                                    int triggerCount = Delete_attachment_files_Trigger(targetCmd, true);
                                    // Each drop result is kept, alongside triggerCount from the
                                    // line above, so that only triggers that existed and were
                                    // dropped (result 0 or more) are re-created after the inserts.
                                    int triggerCount2 = Before_delete_attachment_files_Trigger(targetCmd, true);
                                    int triggerCount3 = Before_delete_on_attachment_Trigger(targetCmd, true);
                                    int triggerCount4 = After_delete_on_attachment_Trigger(targetCmd, true);
                                    int triggerCount5 = After_delete_on_chat_message_join_Trigger(targetCmd, true);
                                    int triggerCount6 = After_insert_on_chat_message_join_Trigger(targetCmd, true);
                                    int triggerCount7 = Update_message_roomname_cache_delete_Trigger(targetCmd, true);
                                    int triggerCount8 = Update_message_roomname_cache_insert_Trigger(targetCmd, true);

                                    #endregion

                                    // A chat is skipped only when IsSelected is explicitly false;
                                    // a null IsSelected counts as selected.
                                    foreach (SMSChatModel chartModel in deletedList)
                                    {
                                        if (chartModel.IsSelected.HasValue && !chartModel.IsSelected.Value)
                                            continue;
                                        else
                                        {
                                            // A source of major version 5 goes through its own
                                            // path, InsertDeletedAbout5, instead of the chat →
                                            // handle → message chain.
                                            if (_sourceVersion.Major == 5)
                                            {
                                                // For targets above major version 6, the chat's
                                                // HandleService is set to "SMS" before it is
                                                // inserted.
                                                if (version.Major > 6)
                                                    chartModel.HandleService = "SMS";
                                                InsertDeletedAbout5(chartModel,targetCmd);
                                            }
                                            else
                                            {
                                                // Each step depends on the one before: a chat ID
                                                // above 0 is needed to insert the handle and join
                                                // rows, and a handle ID other than -1 is needed to
                                                // insert messages. If either fails, that chat's
                                                // messages are skipped.
                                                int chartID = InsertDeletedChartRecords(chartModel,targetCmd);
                                                if (chartID > 0)
                                                {
                                                    int handleID = InsertDeletedHanlderAndJoinTableRecords(chartModel, chartID, targetCmd);
                                                    if (handleID != -1)
                                                    {
                                                        List<MessageModel> recoverMsgModelList = new List<MessageModel>();

                                                        // Keeps a message only if it is not explicitly
                                                        // deselected and is flagged IsDeleteData. Of three
                                                        // messages marked (true, deleted), (null, deleted)
                                                        // and (false, deleted), the first two are kept.
                                                        for (int msgIndex = 0; msgIndex < chartModel.MsgModelList.Count; msgIndex++)
                                                        {
                                                            if (chartModel.MsgModelList[msgIndex].IsSelected.HasValue && !chartModel.MsgModelList[msgIndex].IsSelected.Value)
                                                                continue;

                                                            if (chartModel.MsgModelList[msgIndex].IsDeleteData)
                                                                recoverMsgModelList.Add(chartModel.MsgModelList[msgIndex]);
                                                        }

                                                        // While the chat_message_join triggers are dropped,
                                                        // these inserts do not recompute cache_roomnames
                                                        // through them.
                                                        InsertDeletedMessageAndJoinTableRecords(recoverMsgModelList, chartID, handleID, targetCmd);
                                                    }
                                                }
                                            }

                                        }
                                    }

                                    #region 解决iOS 11以上机型恢复短信提示数据库被锁,此处对应上述删除的触发器触发器
                                    // Re-creates each trigger from the fixed SQL in its helper,
                                    // and only when its earlier drop returned 0 or more. A
                                    // re-creation failure is only logged.
                                    if (triggerCount >= 0)
                                        Delete_attachment_files_Trigger(targetCmd, false);
                                    if (triggerCount2 >= 0)
                                        Before_delete_attachment_files_Trigger(targetCmd, false);
                                    if (triggerCount3 >= 0)
                                        Before_delete_on_attachment_Trigger(targetCmd, false);
                                    if (triggerCount4 >= 0)
                                        After_delete_on_attachment_Trigger(targetCmd, false);
                                    if (triggerCount5 >= 0)
                                        After_delete_on_chat_message_join_Trigger(targetCmd, false);
                                    if (triggerCount6 >= 0)
                                        After_insert_on_chat_message_join_Trigger(targetCmd, false);
                                    if (triggerCount7 >= 0)
                                        Update_message_roomname_cache_delete_Trigger(targetCmd, false);
                                    if (triggerCount8 >= 0)
                                        Update_message_roomname_cache_insert_Trigger(targetCmd, false);
                                    #endregion
                                }
                                else
                                {
                                    #region 解决iOS 11以上机型恢复短信提示数据库被锁
                                    // Drops the three msg_group unread-count triggers, so the
                                    // messages inserted below do not change unread_count through
                                    // them.
                                    int triggerCount = Insert_unread_message_Trigger(targetCmd, true);
                                    int triggerCount2 = Mark_message_read_Trigger(targetCmd, true);
                                    int triggerCount3 = Mark_message_unread_Trigger(targetCmd, true);
                                    #endregion

                                    foreach (SMSChatModel chartModel in deletedList)
                                    {
                                        // A chat is inserted only if it has at least one address
                                        // or a non-empty ChatIdentifier, and it is then skipped if
                                        // it is explicitly deselected.
                                        if (chartModel.AddressList.Count != 0 || !string.IsNullOrEmpty(chartModel.ChatIdentifier))
                                        {
                                            if (chartModel.IsSelected.HasValue && !chartModel.IsSelected.Value)
                                                continue;

                                            InsertDeletedMadridChartRecords(chartModel,targetCmd);
                                        }
                                    }
                                    #region 解决iOS 11以上机型恢复短信提示数据库被锁,此处对应上述删除的触发器触发器
                                    // Re-creates the unread-count triggers whose drop succeeded,
                                    // under the same rule of 0 or more as the branch above.
                                    if (triggerCount >= 0)
                                        Insert_unread_message_Trigger(targetCmd, false);
                                    if (triggerCount2 >= 0)
                                        Mark_message_read_Trigger(targetCmd, false);
                                    if (triggerCount3 >= 0)
                                        Mark_message_unread_Trigger(targetCmd, false);
                                    #endregion
                                }
                            }
                            catch (Exception exp)
                            {
                                // On any exception thrown from the inserts, DelSuccessCount is
                                // reset to 0, the error is logged, and the whole transaction is
                                // rolled back, including the trigger drops. The commit that
                                // follows runs only when no rollback took place.
                                DelSuccessCount = 0;
                                LogMessager.WriteInfo(string.Format("insert deleted sms data failed.stack:{0}message:{1}", exp.StackTrace, exp.Message));
                                targetConTan.Rollback();
                                rolledBack = true;
                            }

                            //此处处理是为了避免前面的代码中的错误导致数据插入失败，导致该数据库被锁
                            if (targetConTan != null && !rolledBack)
                                targetConTan.Commit();
                        }
                    }
                }
                // Runs inside the lock whether or not the open succeeded, and after the
                // transaction has been committed or rolled back.
                CloseDBCon(true);
                LogMessager.WriteInfo("InsertRecovertDeletedData method,insert deleted message end.");
            }
        }
    }
}

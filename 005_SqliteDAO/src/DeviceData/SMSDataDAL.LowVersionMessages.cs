/*
 * Writes recovered messages into the older layout of the target's message table, and copies a
 * deleted chat from a major-version-5 source into a target of major version 6 or later. Every step
 * shares one caller-supplied SQLiteCommand. Each insert helper sets its own CommandText, binds 26
 * named parameters, executes, and then reuses the same command for "select LAST_INSERT_ROWID()".
 * So the command's text is left as that select, and the next helper must set its own again. Both
 * helpers return the new rowid, or 0 when no row was written, and add 1 to DelSuccessCount for
 * each row written.
 */
using System;
using System.Security.AccessControl;
using System.Security.Permissions;

using ToolsBag.SysLog;

using SqliteDAO.Interface;
using SqliteDAO.Model;
using System.Data.SQLite;

using ToolsBag.BackupTools;

namespace SqliteDAO.DeviceData
{
    public partial class SMSDataDAL: AbstractData,IDataBase 
    {
        /// <summary>
        /// Inserts one plain message for a group. It returns the new row's rowid, or 0 if
        /// ExecuteNonQuery reports no affected rows.
        /// </summary>
        private int InsertLowGroupMemberMessage(int groupId, SMSChatModel sourceChartModel, MessageModel item, SQLiteCommand targetCmd)
        {
            int groupMemberId = 0;

            // The column list is the same 26 columns that InsertLowMadridChatMessage fills, so
            // both kinds of row share one shape and differ only in the values bound.
            string sql = @"insert into message(address,date,text,flags,replace,group_id,association_id,height,uiflags,version,country,read,madrid_attributedBody,madrid_handle,madrid_version,madrid_guid,madrid_type,madrid_roomname,madrid_service,madrid_account,madrid_account_guid,madrid_flags,madrid_error,is_madrid,madrid_date_read,madrid_date_delivered)
            values(@address,@date,@text,@flags,@replace,@group_id,@association_id,@height,@uiflags,@version,@country,@read,@madrid_attributedBody,@madrid_handle,@madrid_version,@madrid_guid,@madrid_type,@madrid_roomname,@madrid_service,@madrid_account,@madrid_account_guid,@madrid_flags,@madrid_error,@is_madrid,@madrid_date_read,@madrid_date_delivered)
            ";

            targetCmd.CommandText = sql;

            targetCmd.Parameters.AddWithValue("@address", item.Address);
            targetCmd.Parameters.AddWithValue("@date", item.MsgDate);
            targetCmd.Parameters.AddWithValue("@text", item.MsgText);
            // Only sent-unread (3) and received-read (2) get a flags value. Any other
            // IsSent/IsRead pair binds null for @flags.
            if (item.IsSent == 1 && item.IsRead == 0)
            {
                targetCmd.Parameters.AddWithValue("@flags", 3);
            }
            else if (item.IsSent == 0 && item.IsRead == 1)
            {
                targetCmd.Parameters.AddWithValue("@flags", 2);
            }
            else
            {
                targetCmd.Parameters.AddWithValue("@flags", DBNull.Value);
            }
            // The rest of the columns take fixed values. The group link comes from groupId, the
            // country from the chat model, and uiflags is fixed at 4. Every madrid_* column is
            // null or 0, and is_madrid is 0.
            targetCmd.Parameters.AddWithValue("@replace", 0);
            targetCmd.Parameters.AddWithValue("@group_id", groupId);
            targetCmd.Parameters.AddWithValue("@association_id", 0);
            targetCmd.Parameters.AddWithValue("@height", 0);
            targetCmd.Parameters.AddWithValue("@uiflags", 4);
            targetCmd.Parameters.AddWithValue("@version", 0);
            targetCmd.Parameters.AddWithValue("@country", sourceChartModel.Country);
            targetCmd.Parameters.AddWithValue("@read", 0);
            targetCmd.Parameters.AddWithValue("@madrid_attributedBody", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@madrid_handle", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@madrid_version", 0);
            targetCmd.Parameters.AddWithValue("@madrid_guid", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@madrid_type", 0);
            targetCmd.Parameters.AddWithValue("@madrid_roomname", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@madrid_service", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@madrid_account", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@madrid_account_guid", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@madrid_flags", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@madrid_error", 0);
            targetCmd.Parameters.AddWithValue("@is_madrid", 0);
            targetCmd.Parameters.AddWithValue("@madrid_date_read", 0);
            targetCmd.Parameters.AddWithValue("@madrid_date_delivered", 0);
            // The count and the id lookup happen only when a row was actually written. Otherwise
            // groupMemberId stays 0 for the caller.
            if (targetCmd.ExecuteNonQuery() > 0)
            {
                DelSuccessCount += 1;
                // LAST_INSERT_ROWID() is read on the same connection right after the insert, so it
                // returns this message's id. The 64-bit value is narrowed with Convert.ToInt32.
                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                groupMemberId = Convert.ToInt32(targetCmd.ExecuteScalar());
            }
            return groupMemberId;
        }

        /// <summary>
        /// Inserts one message flagged with is_madrid = 1. It returns the new rowid, or 0 if
        /// nothing was inserted.
        /// </summary>
        private int InsertLowMadridChatMessage(SMSChatModel sourceChartModel, MessageModel item, SQLiteCommand targetCmd)
        {
            int messageId = 0;

            string sql = @"insert into message(address,date,text,flags,replace,group_id,association_id,height,uiflags,version,country,read,madrid_attributedBody,madrid_handle,madrid_version,madrid_guid,madrid_type,madrid_roomname,madrid_service,madrid_account,madrid_account_guid,madrid_flags,madrid_error,is_madrid,madrid_date_read,madrid_date_delivered)
            values(@address,@date,@text,@flags,@replace,@group_id,@association_id,@height,@uiflags,@version,@country,@read,@madrid_attributedBody,@madrid_handle,@madrid_version,@madrid_guid,@madrid_type,@madrid_roomname,@madrid_service,@madrid_account,@madrid_account_guid,@madrid_flags,@madrid_error,@is_madrid,@madrid_date_read,@madrid_date_delivered)";

            targetCmd.CommandText = sql;
            
            // Unlike the group-member row, address, group_id and country stay empty. The sender
            // and chat details go into the madrid_* columns: handle, room name, service, account
            // login and attributed body.
            targetCmd.Parameters.AddWithValue("@address", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@date", item.MsgDate);
            targetCmd.Parameters.AddWithValue("@text", item.MsgText);            
            targetCmd.Parameters.AddWithValue("@flags", 0);
            targetCmd.Parameters.AddWithValue("@replace", 0);
            targetCmd.Parameters.AddWithValue("@group_id", 0);
            targetCmd.Parameters.AddWithValue("@association_id", 0);
            targetCmd.Parameters.AddWithValue("@height", 0);
            targetCmd.Parameters.AddWithValue("@uiflags",0);
            targetCmd.Parameters.AddWithValue("@version", 0);
            targetCmd.Parameters.AddWithValue("@country", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@read", 0);
            targetCmd.Parameters.AddWithValue("@madrid_attributedBody", item.AttributedBody);
            targetCmd.Parameters.AddWithValue("@madrid_handle", item.MadridHandle);
            targetCmd.Parameters.AddWithValue("@madrid_version", 0);
            // A fresh Guid is formatted in the default 36-character hyphenated form and
            // upper-cased, so each inserted row gets its own madrid_guid.
            targetCmd.Parameters.AddWithValue("@madrid_guid", Guid.NewGuid().ToString().ToUpper());
            targetCmd.Parameters.AddWithValue("@madrid_type", 1);
            targetCmd.Parameters.AddWithValue("@madrid_roomname", item.CacheRoomNames);
            targetCmd.Parameters.AddWithValue("@madrid_service", item.Service);
            targetCmd.Parameters.AddWithValue("@madrid_account", sourceChartModel.AccountLogin);
            targetCmd.Parameters.AddWithValue("@madrid_account_guid", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@madrid_flags", DBNull.Value);
            targetCmd.Parameters.AddWithValue("@madrid_error", 0);
            targetCmd.Parameters.AddWithValue("@is_madrid", 1);
            // The read and delivered dates are copied from the message model, where the
            // plain-message insert writes 0.
            targetCmd.Parameters.AddWithValue("@madrid_date_read", item.MsgReadDate);
            targetCmd.Parameters.AddWithValue("@madrid_date_delivered", item.MadridDateDelivered);
            if (targetCmd.ExecuteNonQuery() > 0)
            {
                DelSuccessCount += 1;
                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                messageId=Convert.ToInt32(targetCmd.ExecuteScalar());
            }

            return messageId;
        }

        /// <summary>
        /// Runs only when the source major version is exactly 5 and the target major version is at
        /// least 6. For any other pair the method returns without writing.
        /// </summary>
        private void InsertDeletedAbout5(SMSChatModel sourceChartModel, SQLiteCommand targetCmd)
        {
            if (_sourceVersion.Major == 5&&version.Major>=6)
            {
                // The chat row is created first and its id is passed into the handle join, so both
                // ids exist before any message is linked to them.
                int hightChatId = InsertHightChat(sourceChartModel, targetCmd);
                int chatHandleJoinId = InsertHightChatAndHandle(sourceChartModel,hightChatId ,targetCmd);
                if (sourceChartModel.MsgModelList.Count > 0)
                {
                    foreach (var head in sourceChartModel.MsgModelList)
                    {
                        // A message whose IsSelected is null is treated as selected. Only an
                        // explicit false skips it.
                        if (head.IsSelected.HasValue)
                        {
                            if (!(bool)head.IsSelected)
                            {
                                continue;
                            }
                        }
                        // Each selected message is inserted through InsertMessageAndMessageJoin
                        // with the chat id and the join id from above, and a final argument of
                        // true.
                        InsertMessageAndMessageJoin(head, hightChatId, chatHandleJoinId, targetCmd,sourceChartModel, true);
                    }
                }
            }
        }

        

        /// <summary>
        /// Callback signature used to report progress for one chat model.
        /// </summary>
        public delegate void AnalysisProgressHanlder(SMSChatModel contactItem);
    }
}

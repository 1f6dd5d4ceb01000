/*
 * Builds the in-memory list of SMS chats and messages that appear to be deleted, by two routes.
 * The first route turns cached rows (SMSCachesModel) into chat and message models flagged as
 * deleted data. AddDeleteChatWithAccountNumber routes each row to an existing chat, a chat named
 * after a number, or one named after a timestamp, and CreateLowSMSDeletedChat handles the older
 * schema, which uses flags, group ids and handles. The second route compares two SQLite message
 * databases. QueryDeviceSMSBackup must run first to fill deviceChatGuidList and
 * deviceChatTextList, and CompareDataBaseData then keeps only the chats and messages absent from
 * those lists. QueryCareTableModel chooses the message columns to read according to the schema
 * version.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using ToolsBag.Tool;
using SqliteDAO.Model;
using ToolsBag.SysLog;

namespace SqliteDAO.DeviceData
{
    public partial class SMSDataDAL : AbstractData, SqliteDAO.Interface.IDataBase
    {
        /// <summary>
        /// Creates one new deleted chat whose identifier and contact name are the given number,
        /// holding a single deleted message copied from the cached row, and appends it to
        /// SMSItemList. No existing chat is searched first, so calling it twice with the same
        /// number gives two chats.
        /// </summary>
        private void AddDeleteChatWithNumber(SMSCachesModel model, string number)
        {
            SMSChatModel item = new SMSChatModel();
            item.ChatIdentifier = number;
            item.ContactName = number;
            item.IsDeleteData = true;

            // A missing service falls back to "SMS", and this value is reused for the message's
            // Service and for the ChatGuid prefix.
            if (String.IsNullOrEmpty(model.Service))
            {
                item.HandleService = "SMS";
            }
            else
            {
                item.HandleService = model.Service;
            }
            // Room names mark a group chat. For example, an empty service, no room names and
            // number "12345" give "SMS;-;12345", while room names "chat77" give "SMS;+;chat77".
            if (!String.IsNullOrEmpty(model.CacheRoomNames))
            {
                item.ChatGuid = item.HandleService + ";+;" + model.CacheRoomNames;
            }
            else
            {
                item.ChatGuid = item.HandleService + ";-;" + item.ChatIdentifier;
            }

            item.AccountLogin = model.Account;
            item.CacheRoomNames = model.CacheRoomNames;

            //message detail
            MessageModel messageItem = new MessageModel();

            string str = model.SmsText;

            messageItem.MsgText = str;
            messageItem.HandleId = model.HandleId;

            // A zero date means the cache had no timestamp, so the current time is used. A date
            // that converts to a moment later than now is also clamped to now, so a deleted
            // message never sorts into the future.
            if (model.Date != 0)
            {
                messageItem.MsgDate = model.Date;

                if (DateTime.Compare(Tools.ConvertHightToTime(messageItem.MsgDate), DateTime.Now) > 0)
                {
                    messageItem.MsgDate = (long)Tools.ConvertCurrentToHightTime();
                }
            }
            else
            {
                messageItem.MsgDate = (long)Tools.ConvertCurrentToHightTime();
            }
            // The chat's LastMsgDate follows the clamped message date, not the raw cached value.
            item.LastMsgDate = messageItem.MsgDate;
            messageItem.IsDelivered = model.IsDelivered;
            messageItem.Service = item.HandleService;

            // A zero read date is likewise replaced with the current time rather than left at
            // zero.
            if (model.DateRead != 0)
            {
                messageItem.MsgReadDate = model.DateRead;
            }
            else
            {
                messageItem.MsgReadDate = (long)Tools.ConvertCurrentToHightTime();
            }
            // Both display strings are built from the already adjusted values, so they always show
            // a concrete time.
            messageItem.MsgDateText = FormatDate(messageItem.MsgDate);
            messageItem.MsgReadDateText = FormatDate(messageItem.MsgReadDate);
            messageItem.AttributedBody = model.AttributedBody;
            messageItem.CacheRoomNames = model.CacheRoomNames;
            messageItem.IsFromMe = model.IsFromMe;
            messageItem.IsRead = model.IsRead;
            messageItem.IsSent = model.IsSent;
            messageItem.IsDeleteData = true;
            item.IsDeleteData = true;
            item.MsgModelList.Add(messageItem);

            SMSItemList.Add(item);
        }

        //create by address and text
        private void AddDeleteChatWithAccountNumber(SMSCachesModel model)
        {
            // Takes the part of Account after the first colon, trims it, and normalises it with
            // CorrectFormat. For example "e:12345" yields CorrectFormat("12345"). With no colon,
            // IndexOf returns -1 and the whole Account string is used.
            string accountNumber = Tools.CorrectFormat(model.Account.Substring(model.Account.IndexOf(":") + 1).Trim());

            if (!string.IsNullOrEmpty(accountNumber))
            {
                string addressNumber = "";

                // This is a substring match, and the loop does not stop at the first hit, so the
                // last matching handle value in handleIdList is the one kept.
                foreach (var item in handleIdList)
                {
                    if (item.Value.Contains(accountNumber))
                    {
                        addressNumber = item.Value;
                    }
                }

                // A known handle means the message belongs to a chat that should already be
                // listed. If no chat in SMSItemList has that handle as its identifier, the row is
                // dropped.
                if (!string.IsNullOrEmpty(addressNumber))
                {
                    SMSChatModel item = this.SMSItemList.Find((c) =>
                    {
                        return c.ChatIdentifier == addressNumber;
                    });

                    if (item != null)
                    {
                        AddDeleteSMSToNormal(model, item);
                    }
                }
                else
                {
                    // No handle contains the account number, so a fresh deleted chat named after
                    // the number is created.
                    AddDeleteChatWithNumber(model, accountNumber);
                }
            }
            else
            {
                // Without a usable account number, the row falls back to timestamp-named or
                // handle-matched chats.
                CreateNewDeleteSMSChatModel(model);
            }
        }

        //create new deleted sms chatmodel
        private void CreateNewDeleteSMSChatModel(SMSCachesModel model)
        {
            // Rows with no text are skipped entirely, so attachment-only or empty cached rows
            // never produce a deleted message here.
            string text = model.SmsText;

            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            model.SmsText = text;

            // Nothing can be added without a list to search and append to, so a null list makes
            // the method a no-op.
            if (this.SMSItemList == null)
            {
                return;
            }

            // Builds a fallback chat name from deleChatTimeSpan, formatted as yyyy-MM-ddHH:mm:ss
            // with dashes and colons removed. The result is a 14-digit yyyyMMddHHmmss string.
            DateTime convit = Tools.ConvertHightToTime(deleChatTimeSpan);
            string deleChat = convit.ToString("yyyy-MM-ddHH:mm:ss").Trim().Replace("-", "").Replace(":", "");

            // The first preference is an existing chat whose HandleId text equals the row's
            // numeric HandleId. The search runs over a ToList copy, but the elements are the same
            // chat objects, so later changes to item1 affect SMSItemList.
            SMSChatModel item1 = this.SMSItemList.ToList().Find((s) =>
            {
                return s.HandleId == model.HandleId.ToString();
            });

            //have an same handleid sms chat models
            if (item1 != null)
            {
                MessageModel newModel = new MessageModel();
                newModel.MsgText = model.SmsText;

                // Same date rule as in AddDeleteChatWithNumber: a zero date becomes now, and a
                // future date is clamped to now.
                if (model.Date != 0)
                {
                    newModel.MsgDate = model.Date;
                    if (DateTime.Compare(Tools.ConvertHightToTime(newModel.MsgDate), DateTime.Now) > 0)
                    {
                        newModel.MsgDate = (long)Tools.ConvertCurrentToHightTime();
                    }
                }
                else
                {
                    newModel.MsgDate = (long)Tools.ConvertCurrentToHightTime();
                }
                newModel.HandleId = model.HandleId;
                newModel.IsDelivered = model.IsDelivered;
                // The message takes the service of the chat it joins, not the cached row's
                // service.
                newModel.Service = item1.HandleService;

                if (model.DateRead != 0)
                {
                    newModel.MsgReadDate = model.DateRead;
                }
                else
                {
                    newModel.MsgReadDate = (long)Tools.ConvertCurrentToHightTime();
                }

                newModel.MsgDateText = FormatDate(newModel.MsgDate);
                newModel.MsgReadDateText = FormatDate(newModel.MsgReadDate);
                // LastMsgDate is updated before the duplicate check below, so it changes even when
                // the message itself is not added.
                item1.LastMsgDate = newModel.MsgDate;

                newModel.AttributedBody = model.AttributedBody;
                newModel.CacheRoomNames = model.CacheRoomNames;
                newModel.IsFromMe = model.IsFromMe;
                newModel.IsRead = model.IsRead;
                newModel.IsSent = model.IsSent;
                newModel.IsDeleteData = true;
                // A message counts as a duplicate when an existing one has the same text and a
                // MsgDate equal to the raw cached Date. Because newModel.MsgDate may have been
                // replaced by now, a row with a zero or future date is never recognised as a
                // duplicate of itself.
                if (item1.MsgModelList.Find((smsModel) =>
                 {
                     return smsModel.MsgText == model.SmsText && smsModel.MsgDate == model.Date;
                 }) == null)
                {
                    item1.IsDeleteData = true;
                    item1.MsgModelList.Add(newModel);
                }
            }
            else
            {
                // With no handle match, the timestamp name is used as the identifier. If a chat
                // already carries it, the name is extended with the index field.
                SMSChatModel findItem = this.SMSItemList.Find((c) =>
                {
                    return c.ChatIdentifier == deleChat;
                });
                if (findItem != null)
                {
                    //have an same chatidentifier
                    LogMessager.WriteInfo("Has same " + deleChat + " chatidentifier.");
                    // For example, an existing identifier "20000101000000" and index 3 give
                    // "20000101000000-3". Removing dashes then makes "200001010000003". The
                    // removal would also strip a minus sign from a negative index.
                    deleChat = findItem.ChatIdentifier + "-" + index.ToString();
                    deleChat = deleChat.Replace("-", "");
                }

                //create new delete chatmodel
                SMSChatModel chatItem1 = new SMSChatModel();
                // The timestamp-based name serves as both the displayed name and the identifier,
                // because no number is known for this row.
                chatItem1.ContactName = deleChat;
                chatItem1.ChatIdentifier = deleChat;
                chatItem1.IsDeleteData = true;
                // New timestamp chats are always marked as SMS, whatever service the cached row
                // names.
                chatItem1.HandleService = "SMS";
                chatItem1.AccountLogin = model.Account;
                chatItem1.HandleId = model.HandleId.ToString();
                // The ChatGuid follows the same rule as in AddDeleteChatWithNumber, using ";+;"
                // plus room names for a group and ";-;" plus the identifier otherwise.
                if (!String.IsNullOrEmpty(model.CacheRoomNames))
                {
                    chatItem1.ChatGuid = chatItem1.HandleService + ";+;" + model.CacheRoomNames;
                }
                else
                {
                    chatItem1.ChatGuid = chatItem1.HandleService + ";-;" + chatItem1.ChatIdentifier;
                }

                chatItem1.CacheRoomNames = model.CacheRoomNames;
                // new delete sms model
                MessageModel newModel = new MessageModel();
                newModel.MsgText = model.SmsText;
                newModel.HandleId = model.HandleId;

                if (model.Date != 0)
                {
                    newModel.MsgDate = model.Date;
                    if (DateTime.Compare(Tools.ConvertHightToTime(newModel.MsgDate), DateTime.Now) > 0)
                    {
                        newModel.MsgDate = (long)Tools.ConvertCurrentToHightTime();
                    }
                }
                else
                {
                    newModel.MsgDate = (long)Tools.ConvertCurrentToHightTime();
                }

                // LastMsgDate again follows the adjusted date. No duplicate check is needed here
                // because the chat and its message list are both new.
                newModel.MsgDateText = FormatDate(newModel.MsgDate);
                chatItem1.LastMsgDate = newModel.MsgDate;

                newModel.IsDelivered = model.IsDelivered;
                newModel.Service = chatItem1.HandleService;

                if (model.DateRead != 0)
                {
                    newModel.MsgReadDate = model.DateRead;
                }
                else
                {
                    newModel.MsgReadDate = (long)Tools.ConvertCurrentToHightTime();
                }
                newModel.MsgReadDateText = FormatDate(newModel.MsgReadDate);
                newModel.AttributedBody = model.AttributedBody;
                newModel.CacheRoomNames = model.CacheRoomNames;
                newModel.IsFromMe = model.IsFromMe;
                newModel.IsRead = model.IsRead;
                newModel.IsSent = model.IsSent;
                newModel.IsDeleteData = true;
                chatItem1.IsDeleteData = true;
                chatItem1.MsgModelList.Add(newModel);
                // The new chat is appended only after its single message is attached.
                SMSItemList.Add(chatItem1);
            }
        }

        /// <summary>
        /// Converts a cached row from the older message schema into a deleted message. Chats are
        /// matched by MadridHandle for one-to-one messages or by GroupId for group messages, and a
        /// new chat is created when no match is found. Direction and read state come from Flags
        /// rather than from stored columns.
        /// </summary>
        private void CreateLowSMSDeletedChat(SMSCachesModel model)
        {
            SMSChatModel item = null;

            // The text is written back unchanged. Empty text ends the method before any lookup, as
            // in CreateNewDeleteSMSChatModel.
            string str = model.SmsText;
            model.SmsText = str;

            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            // Same timestamp fallback name and collision rule as in CreateNewDeleteSMSChatModel.
            DateTime convit = Tools.ConvertHightToTime(deleChatTimeSpan);
            string deleChat = convit.ToString("yyyy-MM-ddHH:mm:ss").Trim().Replace("-", "").Replace(":", "");
            SMSChatModel findItem = this.SMSItemList.Find((c) =>
            {
                return c.ChatIdentifier == deleChat;
            });

            if (findItem != null)
            {
                //have an same chatidentifier
                LogMessager.WriteInfo("Has same " + deleChat + " chatidentifier.");
                deleChat = findItem.ChatIdentifier + "-" + index.ToString();
                deleChat = deleChat.Replace("-", "");
            }

            //not group message
            if (model.GroupId == 0)
            {
                // A row without a handle is given the timestamp name as its handle. This changes
                // the cached model itself, so the name is also used as the new chat's identifier
                // and the message's MadridHandle further down.
                if (string.IsNullOrEmpty(model.MadridHandle))
                {
                    model.MadridHandle = deleChat;
                }

                item = this.SMSItemList.Find((c) =>
                {
                    return c.ChatIdentifier == model.MadridHandle;
                });
            }
            else
            {
                // Group rows are matched by GroupId alone, so all messages of one group end up in
                // a single chat.
                item = this.SMSItemList.Find((c) =>
                {
                    return c.GroupId == model.GroupId;
                });
            }

            if (item != null)
            {
                //is group message
                if (model.GroupId != 0)
                {
                    // A new sender address is added once. A repeat adds the string "0" instead, so
                    // AddressList gains one entry per grouped message either way.
                    if (!item.AddressList.Contains(model.Address))
                    {
                        item.AddressList.Add(model.Address);
                    }
                    else
                    {
                        item.AddressList.Add("0");
                    }
                }
                // Merging into an existing chat clears IsNewDate; the new-chat branch below clears
                // it too.
                item.IsNewDate = false;

                //message detail
                MessageModel messageItem = new MessageModel();

                string str1 = model.SmsText;

                messageItem.MsgText = str1;

                // A nonzero date is clamped against now using the high-time conversion. A zero
                // date becomes the current time through ConvertCurrentToLowTime, and the low-time
                // helpers are also used for the read date and for formatting below.
                if (model.Date != 0)
                {
                    messageItem.MsgDate = model.Date;

                    if (DateTime.Compare(Tools.ConvertHightToTime(messageItem.MsgDate), DateTime.Now) > 0)
                    {
                        messageItem.MsgDate = (long)Tools.ConvertCurrentToHightTime();
                    }
                }
                else
                {
                    messageItem.MsgDate = (long)Tools.ConvertCurrentToLowTime();
                }
                item.LastMsgDate = messageItem.MsgDate;
                messageItem.Address = model.Address;
                messageItem.MadridHandle = model.MadridHandle;
                messageItem.IsDelivered = model.IsDelivered;
                messageItem.Service = model.Service;

                if (model.DateRead != 0)
                {
                    messageItem.MsgReadDate = model.DateRead;
                }
                else
                {
                    messageItem.MsgReadDate = (long)Tools.ConvertCurrentToLowTime();
                }
                messageItem.MsgDateText = FormatLowDate(messageItem.MsgDate);
                messageItem.MsgReadDateText = FormatLowDate(messageItem.MsgReadDate);
                messageItem.AttributedBody = model.AttributedBody;
                messageItem.CacheRoomNames = model.CacheRoomNames;
                messageItem.MadridDateDelivered = model.IsDelivered;

                int isFlags = model.Flags;

                #region MyRegion

                // Flags drive direction. A value of 2 is treated as a received, read message, and
                // 3 as a message sent from this device.
                if (isFlags == 2)
                {
                    messageItem.IsRead = 1;
                    messageItem.IsSent = 0;
                    messageItem.IsFromMe = 0;
                }
                else if (isFlags == 3)
                {
                    messageItem.IsSent = 1;
                    messageItem.IsRead = 0;
                    messageItem.IsFromMe = 1;
                }
                else if (isFlags == 0)
                {
                    // When Flags is 0, direction is inferred. A read date with no delivery means
                    // received, both a delivery and a read date mean sent, and neither in a
                    // non-group chat means sent. Any other zero-flag case leaves IsRead, IsSent
                    // and IsFromMe at their defaults.
                    if (model.DateRead > 0 && model.IsDelivered == 0)
                    {
                        messageItem.IsRead = 1;
                        messageItem.IsSent = 0;
                        messageItem.IsFromMe = 0;
                    }
                    else if (model.IsDelivered > 0 && model.DateRead > 0)
                    {
                        messageItem.IsSent = 1;
                        messageItem.IsRead = 0;
                        messageItem.IsFromMe = 1;
                    }
                    else if (item.GroupId == 0 && model.IsDelivered == 0 && model.DateRead == 0)
                    {
                        messageItem.IsSent = 1;
                        messageItem.IsRead = 0;
                        messageItem.IsFromMe = 1;
                    }
                }
                else
                {
                    // Any flag value other than 0, 2 or 3 is treated as sent from this device.
                    messageItem.IsSent = 1;
                    messageItem.IsRead = 0;
                    messageItem.IsFromMe = 1;
                }
                #endregion

                messageItem.IsDeleteData = true;

                //add currentmsg to chatmodel$$
                if (item.MsgModelList.Find((smsModel) =>
                {
                    // The duplicate check compares the raw cached Date, as in
                    // CreateNewDeleteSMSChatModel. The chat is flagged as holding deleted data
                    // only when a message is actually added.
                    return smsModel.MsgText == model.SmsText && smsModel.MsgDate == model.Date;
                }) == null)
                {
                    item.IsDeleteData = true;
                    item.MsgModelList.Add(messageItem);
                }
            }
            else
            {
                //not find chatmodel$$
                SMSChatModel chatItem = new SMSChatModel();

                //not group message
                if (model.GroupId == 0)
                {
                    // By this point MadridHandle is never empty for a non-group row, because an
                    // empty one was replaced with the timestamp name above.
                    chatItem.ChatIdentifier = model.MadridHandle;
                    if (!string.IsNullOrEmpty(model.MadridHandle))
                    {
                        // Older-schema chats use a short ChatGuid of "-" plus the handle, without
                        // a service prefix.
                        chatItem.ChatGuid = "-" + model.MadridHandle;
                    }
                    else
                    {
                        chatItem.ChatGuid = "+" + model.CacheRoomNames;
                    }
                    chatItem.IsDeleteData = true;
                    chatItem.AccountLogin = model.Account;
                    chatItem.CacheRoomNames = model.CacheRoomNames;
                }
                else
                {
                    // A group chat gets no ChatIdentifier or AccountLogin. It is named by the
                    // sender address, or by the timestamp name when the address is empty, and that
                    // value also seeds AddressList.
                    chatItem.Country = model.Country;
                    chatItem.GroupId = model.GroupId;
                    if (!string.IsNullOrEmpty(model.Address))
                    {
                        chatItem.ContactName = model.Address;
                        chatItem.AddressList.Add(model.Address);
                    }
                    else
                    {
                        chatItem.ContactName = deleChat;
                        chatItem.AddressList.Add(deleChat);
                    }
                }
                //new message model
                MessageModel messageItem = new MessageModel();

                string str1 = model.SmsText;

                messageItem.MsgText = str1;
                messageItem.MadridHandle = model.MadridHandle;

                if (model.Date != 0)
                {
                    messageItem.MsgDate = model.Date;
                    if (DateTime.Compare(Tools.ConvertHightToTime(messageItem.MsgDate), DateTime.Now) > 0)
                    {
                        messageItem.MsgDate = (long)Tools.ConvertCurrentToHightTime();
                    }
                }
                else
                {
                    // Same date rules as the existing-chat branch: a nonzero date is clamped with
                    // the high-time conversion, and a zero date becomes now through the low-time
                    // helper.
                    messageItem.MsgDate = (long)Tools.ConvertCurrentToLowTime();
                }
                chatItem.LastMsgDate = messageItem.MsgDate;
                messageItem.Address = model.Address;
                messageItem.IsDelivered = model.IsDelivered;
                messageItem.Service = model.Service;
                if (model.DateRead != 0)
                {
                    messageItem.MsgReadDate = model.DateRead;
                }
                else
                {
                    messageItem.MsgReadDate = (long)Tools.ConvertCurrentToLowTime();
                }
                messageItem.MsgDateText = FormatLowDate(messageItem.MsgDate);
                messageItem.MsgReadDateText = FormatLowDate(messageItem.MsgReadDate);
                messageItem.AttributedBody = model.AttributedBody;
                messageItem.CacheRoomNames = model.CacheRoomNames;

                int isFlags = model.Flags;

                #region MyRegion
                // Same Flags mapping as above. For group rows, chatItem.GroupId equals
                // model.GroupId, so the non-group fallback applies exactly as it would for a
                // matched chat.
                if (isFlags == 2)
                {
                    messageItem.IsRead = 1;
                    messageItem.IsSent = 0;
                    messageItem.IsFromMe = 0;
                }
                else if (isFlags == 3)
                {
                    messageItem.IsSent = 1;
                    messageItem.IsRead = 0;
                    messageItem.IsFromMe = 1;
                }
                else if (isFlags == 0)
                {
                    if (model.DateRead > 0 && model.IsDelivered == 0)
                    {
                        messageItem.IsRead = 1;
                        messageItem.IsSent = 0;
                        messageItem.IsFromMe = 0;
                    }
                    else if (model.IsDelivered > 0 && model.DateRead > 0)
                    {
                        messageItem.IsSent = 1;
                        messageItem.IsRead = 0;
                        messageItem.IsFromMe = 1;
                    }
                    else if (chatItem.GroupId == 0 && model.IsDelivered == 0 && model.DateRead == 0)
                    {
                        messageItem.IsSent = 1;
                        messageItem.IsRead = 0;
                        messageItem.IsFromMe = 1;
                    }
                }
                else
                {
                    messageItem.IsSent = 1;
                    messageItem.IsRead = 0;
                    messageItem.IsFromMe = 1;
                }
                #endregion

                // MadridDateDelivered reuses the IsDelivered value, matching the existing-chat
                // branch.
                messageItem.MadridDateDelivered = model.IsDelivered;
                messageItem.IsDeleteData = true;
                chatItem.IsDeleteData = true;
                chatItem.IsNewDate = false;
                chatItem.MsgModelList.Add(messageItem);
                // The chat is appended with its single message and no duplicate search, since no
                // chat matched the handle or group.
                SMSItemList.Add(chatItem);
            }
        }

        //query device backup sms data
        public void QueryDeviceSMSBackup()
        {
            // Reads the chat guids and message texts of the database at dbPath into
            // deviceChatGuidList and deviceChatTextList. CompareDataBaseData reads these lists to
            // decide what counts as missing, so this method must run before it.
            if (OpenDBCon(dbPath, true))
            {
                // Only schema version 6 and above is read. For older versions the two lists keep
                // whatever they held before.
                using (SQLiteCommand tempCommand = new SQLiteCommand(dbConnection))
                {
                    ////ios 6 up
                    if (version.Major >= 6)
                    {
                        //chat list
                        GetDeviceChatGuidList(tempCommand);
                        //message list
                        GetDeviceChatTextList(tempCommand);
                    }
                }
                // The connection is closed only when it was opened. If OpenDBCon fails, nothing is
                // read and both lists keep their earlier contents.
                CloseDBCon(true);
            }
        }

        /// <summary>
        /// Collects the distinct, non-empty guids of the chat table. The shared command object is
        /// reused, so the following query must set its own CommandText.
        /// </summary>
        private void GetDeviceChatGuidList(SQLiteCommand targetCmd)
        {
            if (CheckTableExist("chat"))
            {
                // The list is cleared only when the chat table exists. Without the table, guids
                // from an earlier call remain.
                deviceChatGuidList.Clear();
                string str = "select ROWID,guid from chat";

                targetCmd.CommandText = str;
                using (SQLiteDataReader dr = targetCmd.ExecuteReader())
                {
                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            // A NULL guid becomes "" and is then skipped, so the list never
                            // contains an empty guid.
                            string guid = dr["guid"] != DBNull.Value ? dr["guid"].ToString() : "";
                            if (!string.IsNullOrEmpty(guid))
                            {
                                if (!deviceChatGuidList.Contains(guid))
                                {
                                    deviceChatGuidList.Add(guid);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the distinct, non-empty texts of every message linked to a chat. The list is
        /// cleared only when both tables exist.
        /// </summary>
        private void GetDeviceChatTextList(SQLiteCommand targetCmd)
        {
            if (CheckTableExist("Message") && CheckTableExist("chat_message_join"))
            {
                deviceChatTextList.Clear();
                // Only messages listed in chat_message_join are read, so messages not attached to
                // any chat are ignored.
                string str = "select text from Message where ROWID in (select message_id from chat_message_join)";

                targetCmd.CommandText = str;
                using (SQLiteDataReader dr = targetCmd.ExecuteReader())
                {
                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            // A NULL text becomes "" and is skipped. As a result, an empty text is
                            // never in deviceChatTextList.
                            string text = dr["text"] != DBNull.Value ? dr["text"].ToString() : "";

                            if (!string.IsNullOrEmpty(text))
                            {
                                if (!deviceChatTextList.Contains(text))
                                {
                                    deviceChatTextList.Add(text);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds SMSItemList from the database at dbPath. Chats whose guid is absent from
        /// deviceChatGuidList are taken whole. Chats whose guid is present are recorded in
        /// sameGuidList and later searched message by message. Message details and contact
        /// information are then loaded for the collected chats.
        /// </summary>
        public void CompareDataBaseData()
        {
            LogMessager.WriteInfo("---------Compare SMS Datas----------");
            if (OpenDBCon(dbPath, true))
            {
                // Without both the chat and handle tables, SMSItemList is not reset and no further
                // query runs.
                if (CheckTableExist("chat") && CheckTableExist("handle"))
                {
                    // id is the address of the chat's handle, found through chat_handle_join (the first
                    // one in a group chat).
                    string str = "select a.ROWID,a.guid,b.id,a.service_name,a.chat_identifier from chat as a left join handle as b on b.ROWID=(select handle_id from chat_handle_join where chat_id=a.ROWID)";

                    using (SQLiteCommand sqlCommand1 = new SQLiteCommand(str, dbConnection))
                    {
                        using (SQLiteDataReader dr = sqlCommand1.ExecuteReader())
                        {
                            // SMSItemList is replaced here, so anything added to it before this
                            // call is discarded.
                            SMSItemList = new List<SMSChatModel>();

                            if (dr != null && dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    string guid = dr["guid"] != DBNull.Value ? dr["guid"].ToString() : "";

                                    // A chat with an empty guid is never in deviceChatGuidList,
                                    // because that list excludes empty guids, so such a chat is
                                    // always treated as new.
                                    if (!deviceChatGuidList.Contains(guid))
                                    {
                                        SMSChatModel models = new SMSChatModel();
                                        models.RowId = dr["ROWID"] != DBNull.Value ? Convert.ToInt32(dr["ROWID"]) : 0;
                                        models.ChatGuid = guid;
                                        models.HandleId = dr["id"] != DBNull.Value ? dr["id"].ToString() : "";
                                        models.HandleService = dr["service_name"] != DBNull.Value ? dr["service_name"].ToString() : "";
                                        models.ChatIdentifier = dr["chat_identifier"] != DBNull.Value ? dr["chat_identifier"].ToString() : "";
                                        models.ContactName = models.ChatIdentifier;
                                        SMSItemList.Add(models);
                                    }
                                    else
                                    {
                                        // sameGuidList is not cleared in this method, so row ids
                                        // from an earlier call stay in it. The Contains check
                                        // keeps each id once.
                                        int rowId = dr["ROWID"] != DBNull.Value ? Convert.ToInt32(dr["ROWID"]) : 0;
                                        if (!sameGuidList.Contains(rowId))
                                        {
                                            sameGuidList.Add(rowId);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //查询两个数据库相同guid的text对象
                    CompareSameGuidMsg();
                    //message detail
                    QueryMsgDetailList(SMSItemList);
                    //contact list
                    if (version.Major >= 6)
                    {
                        // The boolean passed is true only for schema versions below 6.
                        QueryContactInfo(SMSItemList, false);
                    }
                    else
                    {
                        QueryContactInfo(SMSItemList, true);
                    }
                }
                CloseDBCon(true);
            }
        }

        //与现有的数据库相比，处理guid相同的消息内容
        private void CompareSameGuidMsg()
        {
            // Does nothing unless CompareDataBaseData found shared chats and both message tables
            // exist.
            if (sameGuidList != null && sameGuidList.Count > 0 && CheckTableExist("Message") && CheckTableExist("chat_message_join"))
            {
                using (SQLiteCommand tempCommand = new SQLiteCommand(dbConnection))
                {
                    // Each shared chat's messages are queried separately. The chat row id is an
                    // integer appended directly into the SQL text.
                    foreach (var item in sameGuidList)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("select");
                        sb.Append(" ROWID,text,handle_id,subject,date,date_read,is_delivered,is_finished,cache_has_attachments,is_read,is_sent,is_from_me ");
                        sb.Append("from Message where ROWID in (select message_id from chat_message_join where chat_id=");
                        sb.Append(item);
                        // Messages are read newest first. Each CreateMessageDetail call overwrites
                        // the chat's LastMsgDate, so within this pass it ends at the oldest
                        // missing message's date.
                        sb.Append(") order by date desc");
                        string str = sb.ToString();

                        tempCommand.CommandText = str;
                        using (SQLiteDataReader dr = tempCommand.ExecuteReader())
                        {
                            if (dr != null && dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    string text = dr["text"] != DBNull.Value ? dr["text"].ToString() : "";

                                    // A message counts as missing when its text is not among the
                                    // texts of the other database. Since that list never holds "",
                                    // every message with empty text is treated as missing.
                                    if (!deviceChatTextList.Contains(text))
                                    {
                                        // The chat row is fetched again by parameterised ROWID,
                                        // with the same join as CompareDataBaseData, to build a
                                        // chat model if one is not yet listed.
                                        string id = "select a.ROWID,a.guid,b.id,a.service_name,a.chat_identifier from chat as a left join handle as b on b.ROWID=(select handle_id from chat_handle_join where chat_id=a.ROWID) where a.ROWID=@ROWID";
                                        using (SQLiteCommand sqlCommand = new SQLiteCommand(id, dbConnection))
                                        {
                                            sqlCommand.Parameters.AddWithValue("@ROWID", item);
                                            using (SQLiteDataReader sqlDr = sqlCommand.ExecuteReader())
                                            {
                                                if (sqlDr.HasRows)
                                                {
                                                    while (sqlDr.Read())
                                                    {
                                                        // Guards the case where SMSItemList was never
                                                        // created before this method runs.
                                                        if (this.SMSItemList == null)
                                                        {
                                                            this.SMSItemList = new List<SMSChatModel>();
                                                        }
                                                        // The chat is matched by RowId. After the first
                                                        // missing message creates it, later messages of the
                                                        // same chat join this model instead of creating
                                                        // another.
                                                        SMSChatModel item1 = this.SMSItemList.Find((c) =>
                                                        {
                                                            return c.RowId == item;
                                                        });

                                                        if (item1 != null)
                                                        {
                                                            // The outer reader dr, still positioned on the
                                                            // current message row, supplies the message fields,
                                                            // while sqlDr supplies only the chat fields.
                                                            CreateMessageDetail(item1, dr);
                                                        }
                                                        else
                                                        {
                                                            SMSChatModel chatItem = new SMSChatModel();
                                                            chatItem.RowId = sqlDr["ROWID"] != DBNull.Value ? Convert.ToInt32(sqlDr["ROWID"]) : 0;
                                                            chatItem.ChatGuid = sqlDr["guid"] != DBNull.Value ? sqlDr["guid"].ToString() : "";
                                                            chatItem.HandleId = sqlDr["id"] != DBNull.Value ? sqlDr["id"].ToString() : "";
                                                            chatItem.HandleService = sqlDr["service_name"] != DBNull.Value ? sqlDr["service_name"].ToString() : "";
                                                            chatItem.ChatIdentifier = sqlDr["chat_identifier"] != DBNull.Value ? sqlDr["chat_identifier"].ToString() : "";
                                                            chatItem.ContactName = chatItem.ChatIdentifier;

                                                            // The message is attached before the new chat is
                                                            // added to the list.
                                                            CreateMessageDetail(chatItem, dr);
                                                            SMSItemList.Add(chatItem);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        //create sms message detail
        private void CreateMessageDetail(SMSChatModel item, SQLiteDataReader dr)
        {
            // Builds a message model from the current row of the given reader, which must contain
            // all columns selected in CompareSameGuidMsg, and appends it to the chat. NULL columns
            // become 0, "" or false.
            MessageModel messageItem = new MessageModel();
            messageItem.RowId = dr["ROWID"] != DBNull.Value ? Convert.ToInt32(dr["ROWID"]) : 0;
            string str1 = dr["text"] != DBNull.Value ? dr["text"].ToString() : "";
            messageItem.MsgText = str1;

            // A non-empty text made only of U+FFFC object replacement characters marks the message
            // as media shown as text. For example, "￼￼" becomes empty after removal, so
            // IsTextMedia is true, while "" fails the first test and stays false.
            if (!string.IsNullOrEmpty(messageItem.MsgText) && string.IsNullOrEmpty(messageItem.MsgText.Replace("￼", "")))
            {
                messageItem.IsTextMedia = true;
            }

            messageItem.Subject = dr["subject"] != DBNull.Value ? dr["subject"].ToString() : "";
            // Dates are parsed through their string form into long. The chat's LastMsgDate is
            // overwritten by every message added through this method.
            messageItem.MsgDate = dr["date"] != DBNull.Value ? long.Parse(dr["date"].ToString()) : 0;
            item.LastMsgDate = messageItem.MsgDate;
            messageItem.MsgReadDate = dr["date_read"] != DBNull.Value ? long.Parse(dr["date_read"].ToString()) : 0;
            messageItem.IsFinished = dr["is_finished"] != DBNull.Value ? Convert.ToInt32(dr["is_finished"]) : 0;
            // Messages with cached attachments get their attachment list by message row id. Only
            // messages without attachments get a computed text size.
            messageItem.IsAttachments = dr["cache_has_attachments"] != DBNull.Value ? Convert.ToBoolean(dr["cache_has_attachments"]) : false;
            messageItem.IsRead = dr["is_read"] != DBNull.Value ? Convert.ToInt32(dr["is_read"]) : 0;
            messageItem.IsSent = dr["is_sent"] != DBNull.Value ? Convert.ToInt32(dr["is_sent"]) : 0;
            messageItem.IsFromMe = dr["is_from_me"] != DBNull.Value ? Convert.ToInt32(dr["is_from_me"]) : 0;
            messageItem.IsDelivered = dr["is_delivered"] != DBNull.Value ? Convert.ToInt32(dr["is_delivered"]) : 0;

            //message attachments
            if (messageItem.IsAttachments)
            {
                messageItem.AttachmentList = QueryMessageAttachmentJoinTable(messageItem.RowId);
            }
            else
            {
                long textSize = ComputeMsgTextSize(messageItem.MsgText);
                messageItem.TextMsgSize = textSize;
            }

            messageItem.MsgDateText = FormatDate(messageItem.MsgDate);
            messageItem.MsgReadDateText = FormatDate(messageItem.MsgReadDate);
            item.MsgModelList.Add(messageItem);
        }

        /// <summary>
        /// Returns the default value of T, so callers get null for reference types and zero-like
        /// values for value types.
        /// </summary>
        public override T QueryCompareSimplifyData<T>()
        {
            return default(T);
        }

        /// <summary>
        /// Chooses the message table and the columns to read for the current schema version, and
        /// stores them in tableName and tableDelModels. Returns false when the database cannot be
        /// opened or when no column index is found for the chosen columns.
        /// </summary>
        public override bool QueryCareTableModel()
        {
            // The result stays true when CreateCareColumn returns false, because the column lookup
            // is then skipped and cannot set it to false.
            bool isExist = true;

            if (OpenDBCon(dbPath, true))
            {
                List<string> columnName = new List<string>();

                // A null version takes the same path as version 6 and above.
                if (version != null)
                {
                    if (version.Major >= 6)
                    {
                        columnName.Add("text");
                        columnName.Add("handle_id");

                        // Version 6 and above reads handle-based columns such as handle_id,
                        // service and account.
                        tableName = "message";
                        if (CreateCareColumn(columnName))
                        {
                            List<string> careColumn = new List<string>();
                            careColumn.Add("text");
                            careColumn.Add("handle_id");
                            careColumn.Add("service");
                            careColumn.Add("account");
                            careColumn.Add("attributedBody");
                            careColumn.Add("date");
                            careColumn.Add("date_read");
                            careColumn.Add("is_delivered");
                            careColumn.Add("cache_roomnames");
                            careColumn.Add("is_from_me");
                            careColumn.Add("is_read");
                            careColumn.Add("is_sent");
                            // tableDelModels is replaced on each call. An empty or null result
                            // marks the table as unusable.
                            tableDelModels = QueryTableColumnIndex(careColumn, tableName);

                            if (tableDelModels == null || tableDelModels.Count == 0)
                            {
                                isExist = false;
                            }
                        }
                    }
                    else
                    {
                        // Older schemas use address, flags and group_id plus the madrid_ columns.
                        // These match the fields CreateLowSMSDeletedChat reads.
                        columnName.Add("text");
                        columnName.Add("group_id");

                        tableName = "message";
                        if (CreateCareColumn(columnName))
                        {
                            List<string> careColumn = new List<string>();
                            careColumn.Add("address");
                            careColumn.Add("date");
                            careColumn.Add("text");
                            careColumn.Add("group_id");
                            careColumn.Add("read");
                            careColumn.Add("flags");
                            careColumn.Add("madrid_attributedBody");
                            careColumn.Add("madrid_service");
                            careColumn.Add("madrid_account");
                            careColumn.Add("madrid_date_read");
                            careColumn.Add("madrid_date_delivered");
                            careColumn.Add("madrid_roomnames");
                            tableDelModels = QueryTableColumnIndex(careColumn, tableName);

                            if (tableDelModels == null || tableDelModels.Count == 0)
                            {
                                isExist = false;
                            }
                        }
                    }
                }
                else
                {
                    // Same column set as the version 6 branch, used when no version is known.
                    columnName.Add("text");
                    columnName.Add("handle_id");

                    tableName = "message";
                    if (CreateCareColumn(columnName))
                    {
                        List<string> careColumn = new List<string>();
                        careColumn.Add("text");
                        careColumn.Add("handle_id");
                        careColumn.Add("service");
                        careColumn.Add("account");
                        careColumn.Add("attributedBody");
                        careColumn.Add("date");
                        careColumn.Add("date_read");
                        careColumn.Add("is_delivered");
                        careColumn.Add("cache_roomnames");
                        careColumn.Add("is_from_me");
                        careColumn.Add("is_read");
                        careColumn.Add("is_sent");
                        tableDelModels = QueryTableColumnIndex(careColumn, tableName);

                        if (tableDelModels == null || tableDelModels.Count == 0)
                        {
                            isExist = false;
                        }
                    }
                }

                // The connection is closed before returning in every branch in which it was
                // opened.
                CloseDBCon(true);
                return isExist;
            }
            // Reached only when OpenDBCon fails. tableName and tableDelModels are then left
            // unchanged.
            return false;
        }
    }
}

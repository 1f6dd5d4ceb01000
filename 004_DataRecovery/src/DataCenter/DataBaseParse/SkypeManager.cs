using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text.RegularExpressions;
using BackupProject.DataCenter;
using DataRecovery.Utilities;

namespace DataRecovery.DataCenter.DataBaseParse
{
    /// <summary>
    /// Reads one Skype account's database (main.db, in "Library/Application Support/Skype/&lt;account&gt;/"
    /// of the app's container): the account's name, its conversations with their messages, and the
    /// file each file-transfer message carried. A transferred file is looked for by its path in the
    /// app's container, through getAppFile (that path to the local file, or null), and handed on
    /// under its own name.
    /// </summary>
    public class SkypeManager : AbstractDataDB
    {
        private Func<string, string> _getAppFile;

        public SkypeManager(string dbPath, Func<string, string> getAppFile)
            : base(dbPath)
        {
            _getAppFile = getAppFile;
        }

        /// <summary>
        /// The account's Skype name, once GetConversations has read it.
        /// </summary>
        public string SkypeName { get; private set; }

        /// <summary>
        /// The conversations, each with its messages oldest first; the last text message is the
        /// conversation's LastMsgText.
        /// </summary>
        public List<SConversationModel> GetConversations()
        {
            List<SConversationModel> conversations = new List<SConversationModel>();
            if (!OpenDBCon())
            {
                return conversations;
            }
            try
            {
                using (SQLiteCommand command = new SQLiteCommand("select skypename from Accounts", dbConnection))
                {
                    SkypeName = Convert.ToString(command.ExecuteScalar());
                }
                Dictionary<int, SConversationModel> byId = new Dictionary<int, SConversationModel>();
                using (SQLiteCommand command = new SQLiteCommand("select id, identity, type, displayname, creator, my_status, meta_picture from Conversations", dbConnection))
                using (SQLiteDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        SConversationModel conversation = new SConversationModel();
                        conversation.Sid = Convert.ToInt32(dr["id"]);
                        conversation.Identity = dr["identity"] as string;
                        conversation.Type = dr["type"] != DBNull.Value ? Convert.ToInt32(dr["type"]) : 0;
                        conversation.Displayname = dr["displayname"] as string;
                        conversation.Creator = dr["creator"] as string;
                        conversation.MyStatus = dr["my_status"] != DBNull.Value ? Convert.ToInt32(dr["my_status"]) : 0;
                        conversation.ChatImage = dr["meta_picture"] as byte[];
                        byId[conversation.Sid] = conversation;
                        conversations.Add(conversation);
                    }
                }
                // a file transfer's message shares its guid with the transfer
                string sql = "select m.id, m.convo_id, m.author, m.from_dispname, m.timestamp, m.type, m.sending_status, m.body_xml, t.filepath, t.filename"
                    + " from Messages m left join Transfers t on t.chatmsg_guid = m.guid order by m.timestamp";
                using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                using (SQLiteDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        SConversationModel conversation;
                        if (dr["convo_id"] == DBNull.Value || !byId.TryGetValue(Convert.ToInt32(dr["convo_id"]), out conversation))
                        {
                            continue;
                        }
                        SMessageModel message = new SMessageModel();
                        message.Id = Convert.ToInt32(dr["id"]);
                        message.Author = dr["author"] as string;
                        message.FromDisplayname = dr["from_dispname"] as string;
                        message.TimeStamp = dr["timestamp"] != DBNull.Value ? Convert.ToDouble(dr["timestamp"]) : 0;
                        message.Type = dr["type"] != DBNull.Value ? Convert.ToInt32(dr["type"]) : 0;
                        message.SendStatus = dr["sending_status"] != DBNull.Value ? Convert.ToInt32(dr["sending_status"]) : 0;
                        message.Bodyxml = dr["body_xml"] as string;
                        string filePath = dr["filepath"] as string;
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            // the file's path on the phone, from the app's container folder on
                            Match inContainer = Regex.Match(filePath, "/Applications?/[^/]+/(.+)$");
                            message.Attachment = new SMsgAttachmentModel();
                            message.Attachment.FileName = dr["filename"] as string;
                            string local = inContainer.Success ? _getAppFile(inContainer.Groups[1].Value) : null;
                            if (local != null && Path.GetFileName(local) != Path.GetFileName(filePath))
                            {
                                // a plain backup keeps the file under its hash: a copy under its own name is handed on
                                string copy = Path.Combine(CommonTool.GetTempFolderPath(), "Skype", inContainer.Groups[1].Value);
                                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                                File.Copy(local, copy, true);
                                local = copy;
                            }
                            message.Attachment.LocalfilePath = local;
                        }
                        else if (message.Type == 61)
                        {
                            conversation.LastMsgText = message.Bodyxml;
                        }
                        conversation.SmessageModelList.Add(message);
                    }
                }
            }
            finally
            {
                CloseDBCon();
            }
            return conversations;
        }
    }
}

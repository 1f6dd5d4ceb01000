/*
 * Reads chat sessions, group members, messages and media attachments from a chat database opened
 * by the base class, and copies avatar and attachment files into a temporary folder that is
 * emptied each time a manager is built. The constructor prepares that folder and gathers avatar
 * candidates: from an SFTP listing of the app's container when a client is given, otherwise from
 * backup manifest entries in the app's domain. GetChatSession is the entry point. For each session
 * row it stores the row key in _chatid, which the avatar and group-member lookups read. It then
 * loads members, then messages with their attachments while its own reader is still open, and
 * finally picks preview text. Progress events fire once per message and once per attachment.
 * Attachment files are looked up only in the backup manifest, whichever mode is in use.
 */
using System;
using SqliteDAO.Model.AppDataModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Windows;
using BackupProject.DataCenter;
using System.IO;
using DataRecovery.Utilities;
using DataRecovery.ViewModel;
using DeviceConnector;
using System.Data.Common;
using LibSSH2.Sftp;
using LibSSH2;
using ToolsBag.BackupTools;
namespace DataRecovery.DataCenter.DataBaseParse
{
    /// <summary>
    /// Uses dbConnection, OpenDBCon, CloseDBCon and CheckTableExist from AbstractDataDB. Every
    /// query here runs on that one shared connection, and only GetChatSession closes it.
    /// </summary>
    public class WhatsAppManager : AbstractDataDB
    {
        /// <summary>
        /// Signature for the per-message progress event. It carries no data, so subscribers can
        /// only count calls.
        /// </summary>
        public delegate void WhatsAppMessageHandler();

        /// <summary>
        /// Signature for the per-attachment event. It receives the attachment after its title and
        /// local file copies have been set.
        /// </summary>
        public delegate void WAAttachmentHandler(WAmessageAttachModel AttachmentItem);

        /// <summary>
        /// Raised once for each message row read in GetChatsMessages, after the message and its
        /// attachments have been added to the list.
        /// </summary>
        public event WhatsAppMessageHandler WhatsAppMessageEvent;

        /// <summary>
        /// Raised once for each attachment row, after MatchMessageAttachmentFile has run, so
        /// RealPath and RealAttachLocalPath are already filled when a copy succeeded.
        /// </summary>
        public event WAAttachmentHandler WAAttachmentEvent;

        /// <summary>
        /// Full backup manifest passed in by the caller. Attachments are always resolved against
        /// it, so it must be usable even when an SFTP client is given.
        /// </summary>
        private List<ManifestDataModel> _manifestData;

        /// <summary>
        /// When not null, avatars are listed and downloaded over SFTP instead of being copied from
        /// the backup. InitScanData and MathImageCommon both branch on this.
        /// </summary>
        private SFTPClient _sftpClient;

        /// <summary>
        /// Key of the session row GetChatSession is currently reading. GetGroupImages and
        /// GetChatGroupMember read it instead of taking a parameter, so they give correct results
        /// only while that loop is on the matching row.
        /// </summary>
        private int _chatid = 0;
        
        #region 初始化适配ios15

        /// <summary>
        /// Manifest entries for avatar files. Filled only when there is no SFTP client.
        /// </summary>
        private List<ManifestDataModel> _headFiles;
        /// <summary>
        /// Remote avatar files. Filled only when there is an SFTP client, and set to an empty list
        /// when the app container is not found.
        /// </summary>
        private List<SftpFile> _sftpheadFiles;
        
        #endregion
        
        /// <summary>
        /// Manifest domain that marks the app's files. Both avatar and attachment lookups filter on
        /// an exact match with it.
        /// </summary>
        private string _keyDomain = "AppDomain-net.whatsapp.WhatsApp";

        //创建WhatsApp临时存数据目录
        private string _whatsAppTempPath = "";

        /// <summary>
        /// The order matters: the temp folder must exist before InitScanData, and both must finish
        /// before any query copies files into it. Building a second manager wipes files that an
        /// earlier one copied.
        /// </summary>
        public WhatsAppManager(string dbPath, List<ManifestDataModel> manifestData, SFTPClient sftpClient)
            :base(dbPath)
        {
            //创建数据库连接
            this.dbPath = dbPath;
            // Stored as given and not validated. A null manifest makes the manifest-mode scan and
            // every attachment lookup throw.
            _manifestData = manifestData;
            _sftpClient = sftpClient;
            _whatsAppTempPath = GetWhatsAppTempFolder();
            InitScanData();
        }

        /// <summary>
        /// 创建聊天文件临时存储目录
        /// </summary>
        /// <returns></returns>
        private string GetWhatsAppTempFolder()
        {
            //获取系统临时文件路径
            string whatsAppTempPath = Path.GetTempPath();
            // Each level is created separately, so existing parent folders are kept and only the
            // last level is reset.
            whatsAppTempPath = Path.Combine(whatsAppTempPath, "calriVio");
            if (!Directory.Exists(whatsAppTempPath))
            {
                Directory.CreateDirectory(whatsAppTempPath);
            }

            whatsAppTempPath = Path.Combine(whatsAppTempPath, "PhoneRescue");
            if (!Directory.Exists(whatsAppTempPath))
            {
                Directory.CreateDirectory(whatsAppTempPath);
            }

            //创建WhatsApp数据临时目录
            whatsAppTempPath = Path.Combine(whatsAppTempPath, "WhatsApp");
            if (!Directory.Exists(whatsAppTempPath))
            {
                Directory.CreateDirectory(whatsAppTempPath);
            }
            //先删除再创建
            else
            {
                // A failed delete (for example, a file still open) is ignored. The folder then
                // stays, with its old files, and the existence check below skips re-creating it.
                try
                {
                    Directory.Delete(whatsAppTempPath, true);
                }
                catch (Exception)
                { }

                if (!Directory.Exists(whatsAppTempPath))
                {
                    Directory.CreateDirectory(whatsAppTempPath);
                }
            }

            return whatsAppTempPath;
        }

        /// <summary>
        /// Sets up exactly one of the two avatar lists, chosen by whether an SFTP client was
        /// supplied.
        /// </summary>
        private void InitScanData()
        {
            string headpath = null;
            List<ManifestDataModel> results;
            
            if (this._sftpClient != null)
            {
                
                // The profile folder of the app's container, the folder under Applications that
                // holds WhatsApp.app. In SFTP mode avatars are listed only from here, and the
                // backup manifest is not used for them.
                SftpFile container = _sftpClient.ls("/mnt2/mobile/Applications/").Find(f => _sftpClient.Exsit(f.FullName + "/WhatsApp.app"));
                // For example, a container "/mnt2/mobile/Applications/ABC" gives
                // "/mnt2/mobile/Applications/ABC/Library/Media/Profile/". With no container, later
                // avatar lookups find nothing and return null.
                headpath = container != null ? container.FullName + "/Library/Media/Profile/" : null;
                _sftpheadFiles = headpath != null ? _sftpClient.ls(headpath) : new List<SftpFile>();
            }
            else
            {
                // Exact domain match first. The path test below is a substring test, so it keeps
                // any file whose path contains "/Media/Profile" anywhere.
                results = this._manifestData.FindAll(m => m.FileDomain == _keyDomain);
                _headFiles = results.FindAll(m => m.FilePath.Contains("/Media/Profile"));
            }  

        }

        /// <summary>
        /// 获取聊天会话
        /// </summary>
        /// <returns></returns>
        public List<ChatSessionModel> GetChatSession()
        {
            // Stays null when the connection fails to open or the session table is missing. It
            // becomes an empty list only when the query runs and returns no rows.
            List<ChatSessionModel> ChatSessions = null;
            if (OpenDBCon())
            {
                if (CheckTableExist("chatsession"))
                {
                    string sql = "SELECT Z_PK, ZSESSIONTYPE, ZUNREADCOUNT, ZLASTMESSAGE, ZGROUPINFO, ZLASTMESSAGEDATE, ZCONTACTJID, ZPARTNERNAME" +
                                 " FROM ZWACHATSESSION";
                    using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader dr = command.ExecuteReader())
                        {
                            ChatSessions = new List<ChatSessionModel>();
                            while (dr.Read())
                            {
                                ChatSessionModel chatSessionItem = new ChatSessionModel();
                                //chatsession表里面Z_PK与message表里面chatsession关联
                                chatSessionItem.ZPK = dr["Z_PK"] != DBNull.Value ? Convert.ToInt32(dr["Z_PK"]) : 0;
                                // Must be set before MatchChatImage and GetChatGroupMember run for
                                // this row, because the group avatar and member lookups read
                                // _chatid.
                                _chatid = chatSessionItem.ZPK;
                                chatSessionItem.SessionType = dr["ZSESSIONTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZSESSIONTYPE"]) : 0;
                                //表示消息为已读状态
                                chatSessionItem.UnReadCount = dr["ZUNREADCOUNT"] != DBNull.Value ? Convert.ToInt32(dr["ZUNREADCOUNT"]) : 0;
                                //群简介
                                chatSessionItem.GroupInfo = dr["ZGROUPINFO"] != DBNull.Value ? Convert.ToInt32(dr["ZGROUPINFO"]) : 0;
                                //取出的是message表里的Z_PK    显示为chatsession表的  ZLASTMESSAGE:1
                                chatSessionItem.LastMsgId = dr["ZLASTMESSAGE"] != DBNull.Value ? Convert.ToInt32(dr["ZLASTMESSAGE"]) : 0;

                                try
                                {
                                    // Column 5 is ZLASTMESSAGEDATE. A null or non-numeric value
                                    // makes GetDecimal throw, and the date falls back to 0.
                                    chatSessionItem.LastMessageDate = dr.GetDecimal(5);
                                }
                                catch
                                {
                                    chatSessionItem.LastMessageDate = 0;
                                }
                                string MatchText = dr["ZCONTACTJID"] != DBNull.Value ? dr["ZCONTACTJID"].ToString() : "";
                                chatSessionItem.ChatName = dr["ZPARTNERNAME"] != DBNull.Value ? dr["ZPARTNERNAME"].ToString() : "";
                                // Personal sessions match the avatar by the contact JID. Group
                                // sessions ignore MatchText and use the group picture path found
                                // through _chatid.
                                chatSessionItem.ChatImage = MatchChatImage(chatSessionItem.SessionType, MatchText);

                                //0 表示个人聊天会话  1 表示群聊会话 chatSessionItem.ContactJid
                                if (!string.IsNullOrEmpty(MatchText))
                                {
                                    string code = GetMermberJID(MatchText);
                                    chatSessionItem.ContactJid = chatSessionItem.ChatName + "(" + code + ")";
                                }
                                // Preset to the partner name, so GetChatGroupMember builds a
                                // member-name list only when the session has no partner name.
                                chatSessionItem.ContactNames = chatSessionItem.ChatName;

                                // For session types 1 and 2 this replaces the ContactJid set above
                                // with the member list. For type 0 it changes nothing.
                                GetChatGroupMember(chatSessionItem, dr);//群成员   设置ContactJid  和ContactNames值
                                // Runs while this reader is still open on the same connection.
                                // GetChatsMessages opens nothing itself and relies on the
                                // connection opened here.
                                chatSessionItem.MsgModelList = GetChatsMessages(chatSessionItem.ZPK);//会话消息列表
                                // Must come after MsgModelList is set, because the preview is
                                // taken from those messages.
                                chatSessionItem.LastMsgText = GetLastMessage(chatSessionItem);

                                ChatSessions.Add(chatSessionItem);
                            }
                        }
                    }
                }
                // Runs once after all rows, so every nested lookup above uses the connection while
                // it is still open.
                CloseDBCon();
            }
            return ChatSessions;
        }

        /// <summary>
        /// 获取群成员
        /// </summary>
        /// <param name="chatSessionItem"></param>
        private void GetChatGroupMember(ChatSessionModel chatSessionItem, SQLiteDataReader dr)
        {
            // Types 1 and 2 share the member logic. Type 0, and any value not listed, leaves
            // ContactJid and ContactNames as GetChatSession set them.
            int sessType = chatSessionItem.SessionType;
            switch (sessType)
            {
                case 0://表示个人
                    break;
                case 1://表示群组
                case 2://表示状态消息更新
                    // Reads _chatid, which GetChatSession set to this session's key just before
                    // calling.
                    List<GroupMemberModel> groupmermberlList = GetGroupMember(_chatid);
                    //参与群聊成员显示
                    StringBuilder sb = new StringBuilder();
                    StringBuilder names = new StringBuilder();
                    if (groupmermberlList != null && groupmermberlList.Count > 0)
                    {
                        foreach (GroupMemberModel item in groupmermberlList)
                        {
                            // Members with an empty JID are left out of the JID list, but their
                            // contact name is still appended to the name list below.
                            string mermberJid = GetMermberJID(item.MemberJid);
                            if (!string.IsNullOrEmpty(mermberJid))
                            {
                                // Admins are shown with a localized label in place of their
                                // contact name, for example "Admin(+15550001111)".
                                if (item.IsAdmin == 1)
                                {
                                    string admin = LanguageResManager.GetResourceValue("text_whatapps_admin");
                                    sb.Append(admin + "(" + mermberJid + ")");
                                }
                                else
                                {
                                    sb.Append(item.ContactName + "(" + mermberJid + ")");
                                }
                                sb.Append(", ");
                            }
                            names.Append(item.ContactName);
                            names.Append(", ");
                        }
                    }
                    if (string.IsNullOrEmpty(chatSessionItem.ContactNames))
                    {
                        string contactName = names.ToString();
                        if (contactName.EndsWith(", "))
                        {
                            // Drops the trailing separator, so "Ann, Bob, " becomes "Ann, Bob". An
                            // empty builder stays "".
                            contactName = contactName.Substring(0, contactName.Length - 2);
                        }
                        chatSessionItem.ContactNames = contactName;
                    }

                    string jid = sb.ToString();
                    if (jid.EndsWith(", "))
                    {
                        jid = jid.Substring(0, jid.Length - 2);
                    }
                    // Set even when there are no members, in which case the partner JID text from
                    // GetChatSession is replaced by "".
                    chatSessionItem.ContactJid = jid;
                    // May be null when the member table is missing or the session has no members.
                    chatSessionItem.GroupmemberlList = groupmermberlList;
                    break;
            }
        }

        /// <summary>
        /// 获取群简介
        /// </summary>
        /// <returns></returns>
        private GroupInfoModel GetGroupInfo(int chatid)
        {
            // Returns null when the table is missing or no row matches. If several rows match, the
            // last one read wins. The connection is left open for GetChatSession to close.
            GroupInfoModel groupinfo = null;
            //附加信息表里的ZCHATSESSION关联到chatsession的Z_PK 字段
            if (OpenDBCon())
            {
                if (CheckTableExist("groupinfo"))
                {
                    string sql = "SELECT Z_PK, ZCHATSESSION, ZCREATIONDATE, ZCREATORJID, ZPICTUREID, ZPICTUREPATH" +
                     " FROM ZWAGROUPINFO WHERE ZCHATSESSION =" + chatid + "";

                    using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                //输出数据信息  
                                while (dr.Read())
                                {
                                    groupinfo = new GroupInfoModel();
                                    groupinfo.ZPK = dr["Z_PK"] != null ? Convert.ToInt32(dr["Z_PK"]) : 0;
                                    //群简介 对应chatsession里的ZGROUPINFO:2
                                    groupinfo.ChatSession = dr["ZCHATSESSION"] != null ? Convert.ToInt32(dr["ZCHATSESSION"]) : 0;
                                    try
                                    {
                                        // Column 2 is ZCREATIONDATE. Any read failure gives 0.
                                        groupinfo.CreateGroupDate = dr.GetDecimal(2);
                                    }
                                    catch
                                    {
                                        groupinfo.CreateGroupDate = 0;
                                    }
                                    groupinfo.CreateGroupJid = dr["ZCREATORJID"] != DBNull.Value ? dr["ZCREATORJID"].ToString() : "";
                                    groupinfo.PictureId = dr["ZPICTUREID"] != DBNull.Value ? dr["ZPICTUREID"].ToString() : "";
                                    //群聊对应头像ZPICTUREPATH有值
                                    groupinfo.PicturePath = dr["ZPICTUREPATH"] != DBNull.Value ? dr["ZPICTUREPATH"].ToString() : "";
                                }
                            }
                        }
                    }
                }
            }

            return groupinfo;
        }

        /// <summary>
        /// 获取群成员
        /// </summary>
        /// <returns></returns>
        private List<GroupMemberModel> GetGroupMember(int chatid)
        {
            // Returns null, not an empty list, when the table is missing or has no rows for the
            // session. GetChatGroupMember checks for both.
            List<GroupMemberModel> groupPersons = null;//群成员
            //群成员表里的ZCHATSESSION关联chatsession里的Z_PK字段
            if (OpenDBCon())
            {
                if (CheckTableExist("groupmember"))
                {
                    string sql = "SELECT Z_PK, ZISADMIN, ZCHATSESSION, ZCONTACTNAME, ZMEMBERJID" +
                     " FROM ZWAGROUPMEMBER WHERE ZCHATSESSION =" + chatid + "";
                    using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                groupPersons = new List<GroupMemberModel>();
                                //输出数据信息  
                                while (dr.Read())
                                {
                                    GroupMemberModel groupPerson = new GroupMemberModel();
                                    groupPerson.ZPK = dr["Z_PK"] != DBNull.Value ? Convert.ToInt32(dr["Z_PK"]) : 0;
                                    groupPerson.IsAdmin = dr["ZISADMIN"] != DBNull.Value ? Convert.ToInt32(dr["ZISADMIN"]) : 0;
                                    groupPerson.ChatSession = dr["ZCHATSESSION"] != DBNull.Value ? Convert.ToInt32(dr["ZCHATSESSION"]) : 0;
                                    groupPerson.ContactName = dr["ZCONTACTNAME"] != DBNull.Value ? dr["ZCONTACTNAME"].ToString() : "";
                                    groupPerson.MemberJid = dr["ZMEMBERJID"] != DBNull.Value ? dr["ZMEMBERJID"].ToString() : "";
                                    groupPersons.Add(groupPerson);
                                }
                            }
                        }
                    }
                }
            }

            return groupPersons;
        }

        /// <summary>
        /// 获取会话消息
        /// </summary>
        private List<WAMessageModel> GetChatsMessages(int chatid)
        {
            // Null when the message table is missing, otherwise a list, possibly empty. Rows come
            // sorted by ZMESSAGEDATE ascending.
            List<WAMessageModel> Messages = null;

            if (CheckTableExist("message"))
            {
                // The line break and spaces inside the column list are plain whitespace to SQLite.
                string sql = "SELECT Z_PK,ZMESSAGESTATUS,ZMESSAGETYPE,ZCHATSESSION,ZISFROMME,ZMEDIAITEM,ZMESSAGEDATE,ZFROMJID,ZTOJID,\r\n                                      ZPUSHNAME,ZSTANZAID,ZTEXT FROM ZWAMESSAGE"
                            + " WHERE ZCHATSESSION =" + chatid + " ORDER BY ZMESSAGEDATE";
                using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                {
                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        Messages = new List<WAMessageModel>();
                        while (dr.Read())
                        {
                            WAMessageModel messageItem = new WAMessageModel();
                            messageItem.ZPK = dr["Z_PK"] != DBNull.Value ? Convert.ToInt32(dr["Z_PK"]) : 0;
                            messageItem.MsgStatus = dr["ZMESSAGESTATUS"] != DBNull.Value ? Convert.ToInt32(dr["ZMESSAGESTATUS"]) : 0;
                            //表示消息类型，在 MessageType 数组中对应数据    
                            messageItem.MsgType = dr["ZMESSAGETYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZMESSAGETYPE"]) : 0;
                            messageItem.ChatSession = dr["ZCHATSESSION"] != DBNull.Value ? Convert.ToInt32(dr["ZCHATSESSION"]) : 0;
                            messageItem.IsFromMe = dr["ZISFROMME"] != DBNull.Value ? Convert.ToInt32(dr["ZISFROMME"]) : 0;
                            messageItem.AttachmentItem = dr["ZISFROMME"] != DBNull.Value ? Convert.ToInt32(dr["ZISFROMME"]) : 0;
                            try
                            {
                                // Column 6 is ZMESSAGEDATE. A null or non-numeric value gives 0.
                                messageItem.MsgDate = dr.GetDecimal(6);
                            }
                            catch
                            {
                                messageItem.MsgDate = 0;
                            }
                            //消息的发送消息JID  有可能  时间戳 + @whatsapp.net  或者 时间戳 +@g.us
                            messageItem.FromJID = dr["ZFROMJID"] != DBNull.Value ? dr["ZFROMJID"].ToString() : "";
                            //消息的接收消息JID
                            messageItem.ToJID = dr["ZTOJID"] != DBNull.Value ? dr["ZTOJID"].ToString() : "";
                            //发送消息账号名
                            messageItem.PushName = dr["ZPUSHNAME"] != DBNull.Value ? dr["ZPUSHNAME"].ToString() : "";
                            messageItem.StanzaID = dr["ZSTANZAID"] != DBNull.Value ? dr["ZSTANZAID"].ToString() : "";
                            messageItem.MsgText = dr["ZTEXT"] != DBNull.Value ? dr["ZTEXT"].ToString() : "";

                            // Issues one attachment query per message, on the same open
                            // connection, while this reader is still active.
                            messageItem.MsgAttachList = GetMessageAttach(messageItem.ZPK, messageItem.MsgType);
                            Messages.Add(messageItem);

                            if (WhatsAppMessageEvent != null)
                            {
                                WhatsAppMessageEvent();
                            }
                        }
                    }
                }
            }
            return Messages;
        }

        /// <summary>
        /// 获取聊天附件信息
        /// </summary>
        /// <param name="msgZpk"></param>
        /// <param name="attType"></param>
        /// <returns></returns>
        private List<WAmessageAttachModel> GetMessageAttach(int msgZpk,int attType)
        {
            // Null when the media table is missing, an empty list when the message has no media
            // rows.
            List<WAmessageAttachModel> messageAttaches = null;

            if (CheckTableExist("ZWAMEDIAITEM"))
            {
                string sql = "SELECT Z_PK, ZFILESIZE, ZMESSAGE, ZMEDIALOCALPATH, ZMEDIAURL, ZTITLE, ZVCARDNAME, ZVCARDSTRING, ZXMPPTHUMBPATH" +
                            " FROM ZWAMEDIAITEM WHERE ZMESSAGE =" + msgZpk;

                using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                {
                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        messageAttaches = new List<WAmessageAttachModel>();
                        while (dr.Read())
                        {
                            WAmessageAttachModel messageAttach = new WAmessageAttachModel();
                            messageAttach.AttachZpk = dr["Z_PK"] != DBNull.Value ? Convert.ToInt32(dr["Z_PK"]) : 0;
                            messageAttach.AttachFileSize = dr["ZFILESIZE"] != DBNull.Value ? Convert.ToInt32(dr["ZFILESIZE"]) : 0;
                            messageAttach.AttachMsgId = dr["ZMESSAGE"] != DBNull.Value ? Convert.ToInt32(dr["ZMESSAGE"]) : 0;
                            messageAttach.AttachLocalPath = dr["ZMEDIALOCALPATH"] != DBNull.Value ? dr["ZMEDIALOCALPATH"].ToString() : "";
                            messageAttach.AttachUrl = dr["ZMEDIAURL"] != DBNull.Value ? dr["ZMEDIAURL"].ToString() : "";
                            messageAttach.AttachRemark = dr["ZTITLE"] != DBNull.Value ? dr["ZTITLE"].ToString() : "";

                            messageAttach.AttachVcardName = dr["ZVCARDNAME"] != DBNull.Value ? dr["ZVCARDNAME"].ToString() : "";
                            messageAttach.AttachVcardString = dr["ZVCARDSTRING"] != DBNull.Value ? dr["ZVCARDSTRING"].ToString() : "";
                            messageAttach.AttachThumbPath = dr["ZXMPPTHUMBPATH"] != DBNull.Value ? dr["ZXMPPTHUMBPATH"].ToString() : "";
                            // The attachment takes the type of its parent message, which decides
                            // its title below.
                            messageAttach.AttachType = attType;

                            //衔接附件标题
                            MatchAttTitle(messageAttach, attType);
                            MatchMessageAttachmentFile(messageAttach);

                            messageAttaches.Add(messageAttach);

                            if (WAAttachmentEvent != null)
                            {
                                WAAttachmentEvent(messageAttach);
                            }
                        }
                    }
                }
            }
            return messageAttaches;
        }

        /// <summary>
        /// 匹配聊天图片
        /// </summary>
        /// <returns></returns>
        private string MatchChatImage(int chatsType, string matchText)
        {
            // Type 0 gives a local avatar path. Type 1 gives the group avatar path. Type 2 gives
            // the literal "-1". Any other type gives "". A failed file lookup gives null or "", as
            // described in MathImageCommon.
            string ChatImageString = "";
            switch (chatsType)
            {
                case 0://个人
                    ChatImageString = GetChatImages(matchText);
                    break;
                case 1://群聊
                    ChatImageString = GetGroupImages();
                    break;
                case 2://状态消息
                    ChatImageString = "-1";
                    break;
            }
            return ChatImageString;
        }

        /// <summary>
        /// 获取个人联系头像
        /// </summary>
        /// <param name="contactJid"></param>
        /// <returns></returns>
        private string GetChatImages(string contactJid)
        {
            string fileName = "";
            if (contactJid.Contains("@"))
            {
                string[] results = contactJid.Split('@');
                fileName = results.First();
            }
            else
            {
                fileName = contactJid;
            }
            return MathImageCommon(fileName);
        }

        /// <summary>
        /// 匹配聊天图片
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string MathImageCommon(string fileName)
        {
            // Returns "" for an empty name, or when a candidate was found but its source file is
            // missing. Returns null when no candidate matches. Otherwise returns the local copy's
            // path.
            string directory = "";
            // An empty name, such as a group's without a picture path, would match every file.
            if (string.IsNullOrEmpty(fileName))
            {
                return directory;
            }
            if (_sftpClient != null)
            {
                // Prefix match on the file name. If both "X.thumb" and "X.jpg" are listed, the
                // .thumb file is chosen.
                List<SftpFile> results = _sftpheadFiles.FindAll(s => s.Name.StartsWith(fileName));
                var fileManifestData = results.Find(f => f.Name.EndsWith(".thumb"));//有些文件有thumb缓存头像数据
                if (fileManifestData == null)
                {
                    fileManifestData = results.Find(f => f.Name.EndsWith(".jpg"));
                }

                if (fileManifestData == null)
                {
                    return null;
                }

                string filePath = fileManifestData.FullName;
                // Checked again on the server because the listing was taken once, in the
                // constructor.
                if (_sftpClient.Exsit(filePath))
                {
                    directory = Path.Combine(_whatsAppTempPath, fileManifestData.Name);
                    // Downloaded under its remote name into the flat temp folder, so a later
                    // avatar with the same name replaces this copy.
                    _sftpClient.DownloadFile(filePath, directory);
                }
            }
            else
            {
                // Same selection as the SFTP branch: a .thumb entry first, then a .jpg entry.
                List<ManifestDataModel> results = this._headFiles.FindAll(s => s.FileName.StartsWith(fileName));
                var fileManifestData = results.Find(f => f.FileName.EndsWith(".thumb"));//有些文件有thumb缓存头像数据
                if (fileManifestData == null)
                {
                    fileManifestData = results.Find(f => f.FileName.EndsWith(".jpg"));
                }
                if (fileManifestData == null)
                {
                    return null;
                }
                if (File.Exists(fileManifestData.FileBackUpPath))
                {
                    directory = Path.Combine(_whatsAppTempPath, fileManifestData.FileName);
                    // File.Copy without overwrite throws if the target exists, so an old copy is
                    // removed first. A failed delete is ignored, and the copy below then throws.
                    if (File.Exists(directory))
                    {
                        try
                        {
                            File.Delete(directory);
                        }
                        catch (Exception)
                        {

                        }
                    }
                    File.Copy(fileManifestData.FileBackUpPath, directory);
                }
            }
            return directory;
        }

        /// <summary>
        /// 获取群聊头像
        /// </summary>
        private string GetGroupImages()
        {
            // Uses _chatid, so it finds the right group only when called during GetChatSession's
            // row loop.
            GroupInfoModel groupinfo = GetGroupInfo(_chatid);
            if (groupinfo != null)
            {
                // For example, a picture path "Media/Profile/abc.thumb" searches with the prefix
                // "abc.thumb". An empty path gives "", because MathImageCommon returns early.
                return MathImageCommon(Path.GetFileName(groupinfo.PicturePath));
            }
            return null;
        }

        #region 特殊类型数据处理

        /// <summary>
        /// 匹配附件标题，衔接附件类型
        /// </summary>
        /// <param name="msgattach"></param>
        /// <param name="attType"></param>
        private void MatchAttTitle(WAmessageAttachModel msgattach, int attType)
        {
            // Type 4 takes the vCard name. Types 6, 7 and every other value take the file name of
            // the local media path, which is "" when that path is empty.
            switch (attType)
            {
                case 4://联系人 
                    msgattach.AttachTitle = msgattach.AttachVcardName;
                    break;
                case 6://分享位置
                case 7://分享链接
                default:
                    msgattach.AttachTitle = Path.GetFileName(msgattach.AttachLocalPath);
                    break;
            }
        }

        /// <summary>
        /// 匹配消息附件文件
        /// </summary>
        /// <param name="msgattach"></param>
        private void MatchMessageAttachmentFile(WAmessageAttachModel msgattach)
        {
            // The manifest is filtered again for every attachment. The thumbnail copy goes to
            // RealPath and the full media copy goes to RealAttachLocalPath.
            List<ManifestDataModel> results = this._manifestData.FindAll(m => m.FileDomain == _keyDomain);
            // an attachment without a thumbnail (or without a file) matches no file
            var manifestData = string.IsNullOrEmpty(msgattach.AttachThumbPath) ? null : results.Find(s => s.FilePath.Contains(msgattach.AttachThumbPath));
            if (manifestData != null)
            {
                string srcFilePath = "";
                if (File.Exists(manifestData.FileBackUpPath))
                {
                    string fileName = Path.GetFileName(msgattach.AttachThumbPath);
                    srcFilePath = System.IO.Path.Combine(_whatsAppTempPath, fileName);
                    if (File.Exists(srcFilePath))
                    {
                        // Removes the previous copy because File.Copy throws when the target
                        // already exists. Attachments sharing a file name therefore leave only the
                        // last one copied.
                        File.Delete(srcFilePath);
                    }
                    File.Copy(manifestData.FileBackUpPath, srcFilePath);
                    msgattach.RealPath = srcFilePath;
                }
            }

            // Same substring match, this time for the full media file. Either copy may succeed
            // without the other.
            var manifest = string.IsNullOrEmpty(msgattach.AttachLocalPath) ? null : results.Find(s => s.FilePath.Contains(msgattach.AttachLocalPath));
            if (manifest != null)
            {
                string srcFilePath = "";
                if (File.Exists(manifest.FileBackUpPath))
                {
                    string fileName = Path.GetFileName(msgattach.AttachLocalPath);
                    srcFilePath = Path.Combine(_whatsAppTempPath, fileName);
                    if (File.Exists(srcFilePath))
                    {
                        File.Delete(srcFilePath);
                    }
                    File.Copy(manifest.FileBackUpPath, srcFilePath);
                    msgattach.RealAttachLocalPath = srcFilePath;
                }
            }
        }

        /// <summary>
        /// 获取成员号码
        /// </summary>
        /// <param name="MermberJID"></param>
        /// <returns></returns>
        private string GetMermberJID(string MermberJID)
        {
            if (string.IsNullOrEmpty(MermberJID))
            {
                return "";
            }
            
            if (MermberJID.Contains("@"))
            {
                string[] results = MermberJID.Split('@');
                if (results != null && results.Count() > 0)
                {
                    return "+" + results[0];
                }
            }
            
            return MermberJID;
        }

        /// <summary>
        /// 获取左侧会话最后一条信息
        /// </summary>
        /// <param name="chatSessionItem"></param>
        /// <returns></returns>
        private string GetLastMessage(ChatSessionModel chatSessionItem)
        {
            // Returns "" when the message list is null (message table missing) or empty.
            if (chatSessionItem.MsgModelList == null)
            {
                return "";
            }

            // OrderBy is stable, so among messages with the same MsgDate, the last one read is
            // treated as the latest.
            List<WAMessageModel> messageItems = chatSessionItem.MsgModelList.OrderBy(m => m.MsgDate).ToList();
            if (messageItems != null && messageItems.Count > 0)
            {
                WAMessageModel messageItem = messageItems.Last();

                // Text messages preview their text. Every other type previews the remark (ZTITLE)
                // of its attachment.
                if (messageItem.MessageType == MessageTypeEnum.Text)
                {
                    return messageItem.MsgText;
                }
                else
                {
                    if (messageItem.MsgAttachList != null && messageItem.MsgAttachList.Count > 0)
                    {
                        // Attachments were queried by ZMESSAGE equal to this key, so only rows
                        // whose ZMESSAGE was null (read as 0) fail this match.
                        WAmessageAttachModel attachModel = messageItem.MsgAttachList.Find(a => a.AttachMsgId == messageItem.ZPK);
                        if (attachModel != null)
                        {

                            switch (messageItem.MessageType)
                            {
                                case MessageTypeEnum.Image:
                                case MessageTypeEnum.Video:
                                case MessageTypeEnum.Recording:
                                case MessageTypeEnum.Contact:
                                case MessageTypeEnum.ShareLocation:

                                    break;
                            }
                            return attachModel.AttachRemark;
                        }
                    }
                }
                // Reached when a non-text last message has no matching attachment, so the preview
                // is empty.
                return "";
            }
            else
            {
                return "";
            }
        }

        #endregion

    }
}

/*
 * Reads the chat database of a messaging app out of an iOS backup and turns its sessions, group
 * members, messages and attachments into ChatSessionModel objects. The constructor loads the
 * backup's manifest entries through the shared ManifestManager, and InitScanData decides from
 * their domains which of two storage layouts is present; that choice (_isOrder) then selects the
 * database key, the session-type column and the profile-picture folder. After InitNormalDataBase
 * or InitDFUDataBase sets dbPath, QueryDataBaseData walks the session rows and, per row, pulls
 * members, picture, messages and each message's attachment files, copying the files it finds into
 * a temp folder. QueryDataBaseDelData then passes recovered rows to GetWhatsAppResultJson, which
 * merges them into the loaded sessions or creates new ones, and CreateWhatsAppAllData raises
 * AnalysisProgressEvent once per session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data.SQLite;
using System.Reflection;
using System.Data;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using SqliteDAO.Model.AppDataModel;
using DataRecovery.DataCenter.DataBaseParse;
using ToolsBag.BackupTools;
using ToolsBag.Tool;
using ToolsBag.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// whatsapp下载将数据处理成业务项
    /// </summary>
    public class WhatsAppDataDAL : AbstractData, Interface.IDataBase
    {
        /// <summary>
        /// 待返回数据
        /// </summary>
        public List<ChatSessionModel> WAChatItemList { get; set; }

        /// <summary>
        /// Flat list of every attachment read by GetMessageAttach across all sessions, in read
        /// order; it is created lazily on the first attachment, so it stays null when no attachment
        /// row is found.
        /// </summary>
        public List<WAmessageAttachModel> WhatsAppAttachList { get; set; }

        /// <summary>
        /// manifest数据
        /// </summary>
        private List<ManifestDataModel> _manifestData;
        /// <summary>
        /// Manifest entries under the profile-picture folder of whichever domain InitScanData
        /// chose; MathImageCommon searches only this list, so it must be set before any session is
        /// read.
        /// </summary>
        private List<ManifestDataModel> _headFiles;

        /// <summary>
        /// Signature of the callback raised by CreateWhatsAppAllData, once for each finished
        /// session.
        /// </summary>
        public delegate void AnalysisProgressHanlder(ChatSessionModel contactItem);

        /// <summary>
        /// Guards MatchMessageAttachmentFile so that its two-pass search and file copies into the
        /// shared temp folder do not interleave.
        /// </summary>
        private object loadlock = new object();

        /// <summary>
        /// 声明事件
        /// </summary>
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        /// <summary>
        /// iOS version given to the constructor; it is also passed to ManifestManager before the
        /// manifest is read.
        /// </summary>
        private System.Version _version;

        /// <summary>
        /// Set by InitNormalDataBase to one of two fixed keys, chosen by _isOrder, and passed to
        /// BackupChangeDataBase to locate the database file.
        /// </summary>
        public string dbKeyName;

        /// <summary>
        /// Temp folder returned by GetAttachmentTempFolder; every copied profile picture, thumbnail
        /// and attachment ends up here under its bare file name.
        /// </summary>
        private string _attachmentPath = "";
        /// <summary>
        /// 数据存放路径
        /// </summary>
        public string dbPath = "";
        /// <summary>
        /// 对于ios11的备份，domain有所调整，因此需要更改数据库选择
        /// </summary>
        private string _keyDomain = "AppDomain-net.whatsapp.WhatsApp";

        /// <summary>
        /// Domain substring of the newer layout; InitScanData and MatchMessageAttachmentFile check
        /// it first and fall back to _keyDomain.
        /// </summary>
        private string _keynewDomain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";

        /// <summary>
        /// Z_PK of the session row being read; QueryDataBaseData sets it before MatchChatImage and
        /// GetChatGroupMember, which read it through GetGroupImages and GetGroupMember rather than
        /// taking a parameter.
        /// </summary>
        private int _chatid;

        /// <summary>
        /// 用于处理是否是按照序号存储的文件
        /// </summary>
        private bool _isOrder;//是否按序号顺序存储

        /// <summary>
        /// The starting value for the names of sessions created from recovered messages.
        /// GetWhatsAppResultJson increments it once per row.
        /// </summary>
        private double deleChatTimeSpan = Tools.ConvertCurrentToHightTime();

        /// <summary>
        /// Public instance properties of WAMessageModel, refetched for each recovered column in
        /// GetWhatsAppResultJson.
        /// </summary>
        private PropertyInfo[] properties;

        /// <summary>
        /// Distinct Z_PK values of the sessions read by QueryDataBaseData; GetWhatsAppResultJson
        /// checks recovered rows against it to decide whether they belong to a known session.
        /// </summary>
        private List<int> handleIdList;

        /// <summary>
        /// Counts recovered rows handled by GetWhatsAppResultJson; the shown code only increments
        /// it.
        /// </summary>
        private int index;

        /// <summary>
        /// 是否是icloud9
        /// </summary>
        public bool IsiCloud9Backup = false;

        public bool FromiCloudBackup = false;

        /// <summary>
        /// Order matters: the manifest must be loaded before InitScanData, since the layout choice
        /// and _headFiles both come from _manifestData.
        /// </summary>
        public WhatsAppDataDAL(Version iOSVersion, string backupPath)
        {
            _version = iOSVersion;
            // Creates the temp folder chain up front so later copies can assume it exists.
            _attachmentPath = GetAttachmentTempFolder();

            // ManifestManager is obtained through CreateInstence, so a manifest already loaded by
            // another reader is reused and not read again.
            ManifestManager manManager = ManifestManager.CreateInstence();
            manManager.iosVersion = iOSVersion;
            // The manifest is read only when the shared instance holds no entries yet.
            if (manManager.MbFileModelList == null || manManager.MbFileModelList.Count == 0)
            {
                LogMessager.WriteInfo("read Manifest.db from whatsapp");
                //采用读取Manifest.db文件来替代遍历备份文件
                if (File.Exists(Path.Combine(backupPath, "Manifest.db")))
                {
                    // When Manifest.db is present, its entries are handed over as MbFileList
                    // before ReadManifestDataBase runs; without it ReadManifestDataBase works from
                    // BackUpFolder alone.
                    manManager.MbFileList = ReadManifestDB(backupPath);
                }
                manManager.BackUpFolder = backupPath;
                manManager.ReadManifestDataBase();
            }
            _manifestData = manManager.MbFileModelList;
            InitScanData();
        }

        /// <summary>
        /// Builds three nested folders under the system temp path, creating each only if missing,
        /// and returns the innermost one. Repeated calls reuse the same folders and leave existing
        /// files in place.
        /// </summary>
        private string GetAttachmentTempFolder()
        {
            string tmpFolder = Path.GetTempPath();
            tmpFolder = Path.Combine(tmpFolder, "calriVio");
            if (!Directory.Exists(tmpFolder))
            {
                Directory.CreateDirectory(tmpFolder);
            }
            tmpFolder = Path.Combine(tmpFolder, "PhoneRescue");
            if (!Directory.Exists(tmpFolder))
            {
                Directory.CreateDirectory(tmpFolder);
            }
            tmpFolder = Path.Combine(tmpFolder, "WhatsAppAttach");
            if (!Directory.Exists(tmpFolder))
            {
                Directory.CreateDirectory(tmpFolder);
            }
            return tmpFolder;
        }

        /// <summary>
        /// Chooses the storage layout: any manifest entry whose domain contains _keynewDomain means
        /// the newer layout (_isOrder false, pictures under "Media/Profile"); otherwise the older
        /// app domain is used (_isOrder true, pictures under "/Media/Profile"). With a null
        /// _manifestData nothing is set, so _isOrder stays false and _headFiles stays null.
        /// </summary>
        private void InitScanData()
        {
            //判断是新版数据库路径还是老版数据库路径
            if (_manifestData != null)
            {
                //找出domain包含关键字的文件夹
                List<ManifestDataModel> destData = _manifestData.FindAll(m => m.FileDomain.Contains(_keynewDomain));
                //不需要去判断iOSDB，当数据库中无对应文件时，返回的表为空
                if (destData != null && destData.Count > 0)
                {
                    //查找头像数据
                    _headFiles = destData.FindAll(m => m.FilePath.Contains("Media/Profile"));
                    // False selects the newer database key in InitNormalDataBase and the
                    // ZSESSIONTYPE column in QueryDataBaseData.
                    _isOrder = false;
                }
                else
                {
                    //找出domain包含关键字的文件夹
                    List<ManifestDataModel> datas = _manifestData.FindAll(m => m.FileDomain.Contains(_keyDomain));
                    //查找头像数据
                    _headFiles = datas.FindAll(m => m.FilePath.Contains("/Media/Profile"));

                    // True selects the older database key and reads the session type from ZFLAGS.
                    _isOrder = true;
                }
            }
        }

        #region "初始化数据库"

        /// <summary>
        /// Resolves dbPath from the backup folder with the key matching the layout found by
        /// InitScanData. Returns true only when the resolved path is non-empty and the file exists;
        /// on false, dbPath still holds whatever BackupChangeDataBase returned.
        /// </summary>
        public bool InitNormalDataBase(string backupPath)
        {
            if (!_isOrder)
            {
                dbKeyName = "7c7fba66680ef796b916b067077cc246adacf01d";
            }
            else
            {
                dbKeyName = "1b6b187a1b60b9ae8b720c79e2c67f472bab09c0";
            }
            // BackupChangeDataBase maps the key and backup folder to the database file; the result
            // is stored in dbPath, which every later query opens.
            dbPath = BackupChangeDataBase(Interface.DBTypeEnum.WhatsApp, backupPath, dbKeyName);
            if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
            {
                return true;
            }
            else
            {
                LogMessager.WriteInfo("InitNormalDataBase sqlite db is not exist:" + dbPath);
                return false;
            }
        }

        /// <summary>
        /// Takes dbPath from an already prepared map of database paths instead of the backup
        /// manifest. Returns false for a null map or when the map has no WhatsApp entry, leaving
        /// dbPath unchanged.
        /// </summary>
        public bool InitDFUDataBase(Dictionary<Interface.DBTypeEnum, string> dictPath)
        {
            if (dictPath == null)
                return false;
            if (dictPath.ContainsKey(Interface.DBTypeEnum.WhatsApp))
            {
                if (dictPath.ContainsKey(Interface.DBTypeEnum.WhatsApp))
                {
                    dbPath = dictPath[Interface.DBTypeEnum.WhatsApp];
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Reads every session row, then for each row its picture, group members and messages, and
        /// fills WAChatItemList. The list is created only after the database opens and the table
        /// check passes, so it stays null otherwise. The method returns true on every path, so
        /// callers see a failed read only through the empty or null list.
        /// </summary>
        public bool QueryDataBaseData()
        {
            if (OpenDBCon(dbPath, true))
            {
                if (CheckTableExist("chatsession"))
                {
                    // Reset on each run; GetWhatsAppResultJson later relies on these ids to match
                    // recovered rows to existing sessions.
                    handleIdList = new List<int>();
                    string sql = "";
                    // The two queries differ only in the second column, so ZLASTMESSAGEDATE sits
                    // at index 5 in both, which GetDecimal(5) below relies on.
                    if (!_isOrder)
                    {
                        sql = "SELECT Z_PK,ZSESSIONTYPE, ZUNREADCOUNT, ZLASTMESSAGE, ZGROUPINFO, ZLASTMESSAGEDATE, ZCONTACTJID, ZPARTNERNAME FROM ZWACHATSESSION";
                    }
                    else
                    {
                        sql = "SELECT Z_PK,ZFLAGS, ZUNREADCOUNT, ZLASTMESSAGE, ZGROUPINFO, ZLASTMESSAGEDATE, ZCONTACTJID, ZPARTNERNAME FROM ZWACHATSESSION";
                    }
                    SQLiteCommand command = new SQLiteCommand(sql, dbConnection);
                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        WAChatItemList = new List<ChatSessionModel>();
                        while (dr.Read())
                        {
                            // Checks for a pause or skip request before each row; a skip ends the
                            // loop and keeps the sessions read so far.
                            CheckSuspendThread();
                            if (IsSkip)
                            {
                                break;
                            }
                            ChatSessionModel chatSessionItem = new ChatSessionModel();

                            chatSessionItem.ZPK = dr["Z_PK"] != DBNull.Value ? Convert.ToInt32(dr["Z_PK"]) : 0;
                            if (!handleIdList.Contains(chatSessionItem.ZPK))
                            {
                                handleIdList.Add(chatSessionItem.ZPK);
                            }
                            // Must be set before MatchChatImage and GetChatGroupMember, which read
                            // it to find this session's group picture and members.
                            _chatid = chatSessionItem.ZPK;
                            // A failed conversion of the type column is only logged, so
                            // SessionType stays at its default and the row is still added.
                            try
                            {
                                if (!_isOrder)
                                {
                                    chatSessionItem.SessionType = dr["ZSESSIONTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZSESSIONTYPE"]) : 0;
                                }
                                else
                                {
                                    chatSessionItem.SessionType = dr["ZFLAGS"] != DBNull.Value ? Convert.ToInt32(dr["ZFLAGS"]) : 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("Query ZSESSIONTYPE Failed:" + ex.ToString());
                            }
                            chatSessionItem.UnReadCount = dr["ZUNREADCOUNT"] != DBNull.Value ? Convert.ToInt32(dr["ZUNREADCOUNT"]) : 0;
                            chatSessionItem.GroupInfo = dr["ZGROUPINFO"] != DBNull.Value ? Convert.ToInt32(dr["ZGROUPINFO"]) : 0;
                            chatSessionItem.LastMsgId = dr["ZLASTMESSAGE"] != DBNull.Value ? Convert.ToInt32(dr["ZLASTMESSAGE"]) : 0;
                            //IOS12 & iOS11 改动
                            try
                            {
                                // Read by index as a decimal; a NULL or non-numeric date throws
                                // and falls back to zero, so the session is still kept.
                                chatSessionItem.LastMessageDate = dr.GetDecimal(5);
                            }
                            catch
                            {
                                chatSessionItem.LastMessageDate = decimal.Zero;
                            }
                            string matchText = dr["ZCONTACTJID"] != DBNull.Value ? dr["ZCONTACTJID"].ToString() : "";
                            chatSessionItem.ChatName = dr["ZPARTNERNAME"] != DBNull.Value ? dr["ZPARTNERNAME"].ToString() : "";
                            // The image lookup depends on SessionType: 0 uses the contact id, 1
                            // the group picture, 2 yields "-1", any other value an empty string.
                            chatSessionItem.ChatImage = MatchChatImage(chatSessionItem.SessionType, matchText);
                            if (!string.IsNullOrEmpty(matchText))
                            {
                                string mermberJid = GetMermberJID(matchText);
                                // Produces "name(+number)"; for example ZPARTNERNAME "Team" with
                                // ZCONTACTJID "123@x" gives "Team(+123)". GetChatGroupMember
                                // overwrites this for session types 1 and 2.
                                chatSessionItem.ContactJid = chatSessionItem.ChatName + "(" + mermberJid + ")";
                            }
                            chatSessionItem.ContactNames = chatSessionItem.ChatName;
                            GetChatGroupMember(chatSessionItem, dr);

                            //填数据业务信息
                            chatSessionItem.MsgModelList = GetChatsMessages(chatSessionItem.ZPK);
                            WAChatItemList.Add(chatSessionItem);
                        }
                        dr.Close();
                    }
                    command.Dispose();
                }
                CloseDBCon(true);
            }
            return true;
        }

        /// <summary>
        /// For session types 1 and 2 it replaces ContactJid with a comma-separated member list and,
        /// when the session has no partner name, fills ContactNames with member names. Members with
        /// an empty jid are left out of the jid list but their names are still added to the name
        /// list. Example: an admin "A" with "1@x" and "B" with "2@x" give ContactJid "admin(+1),
        /// B(+2)" and ContactNames "A, B". Other session types are left untouched.
        /// </summary>
        private void GetChatGroupMember(ChatSessionModel chatSessionItem, SQLiteDataReader dr)
        {
            switch (chatSessionItem.SessionType)
            {
                case 1:
                case 2:
                    // Reads members of the session in _chatid, which QueryDataBaseData set to this
                    // row's Z_PK.
                    var memberlist = GetGroupMember(_chatid);
                    StringBuilder toRetusb = new StringBuilder();
                    StringBuilder nameRetusb = new StringBuilder();
                    if (memberlist != null && memberlist.Count > 0)
                    {
                        foreach (var item in memberlist)
                        {
                            string matJid = GetMermberJID(item.MemberJid);
                            if (!string.IsNullOrEmpty(matJid))
                            {
                                if (item.IsAdmin == 1)
                                {
                                    string sitem = "admin";
                                    toRetusb.Append(sitem + "(" + matJid + ")");
                                }
                                else
                                {
                                    toRetusb.Append(item.ContactName + "(" + matJid + ")");
                                }
                                toRetusb.Append(", ");
                            }
                            nameRetusb.Append(item.ContactName);
                            nameRetusb.Append(", ");
                        }
                    }
                    if (string.IsNullOrEmpty(chatSessionItem.ContactNames))
                    {
                        //最后的结果需要去掉最后一个逗号
                        string nameResult = nameRetusb.ToString();
                        if (nameResult.EndsWith(", "))
                        {
                            nameResult = nameResult.Substring(0, nameResult.Length - 2);
                        }
                        chatSessionItem.ContactNames = nameResult;
                    }
                    //最后的结果需要去掉最后一个逗号
                    string result = toRetusb.ToString();
                    if (result.EndsWith(", "))
                    {
                        result = result.Substring(0, result.Length - 2);
                    }
                    // With no members, result is empty, so ContactJid becomes "" and
                    // GroupmemberlList stays null.
                    chatSessionItem.ContactJid = result;
                    chatSessionItem.GroupmemberlList = memberlist;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the ZWAGROUPMEMBER rows whose ZCHATSESSION equals chatid. Returns null, not an
        /// empty list, when the connection fails, the table check fails or no row matches.
        /// </summary>
        private List<GroupMemberModel> GetGroupMember(int chatid)
        {
            List<GroupMemberModel> identityList = null;
            if (OpenDBCon(dbPath, true))
            {
                if (CheckTableExist("groupmember"))
                {
                    string sql1 = "SELECT Z_PK, ZISADMIN, ZCHATSESSION, ZCONTACTNAME, ZMEMBERJID FROM ZWAGROUPMEMBER" + " WHERE ZCHATSESSION =" + chatid.ToString();
                    SQLiteCommand command1 = new SQLiteCommand(sql1, dbConnection);
                    using (SQLiteDataReader dr = command1.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            identityList = new List<GroupMemberModel>();
                            while (dr.Read())
                            {
                                GroupMemberModel model = new GroupMemberModel();
                                model.ZPK = dr["Z_PK"] != DBNull.Value ? Convert.ToInt32(dr["Z_PK"]) : 0;
                                model.IsAdmin = dr["ZISADMIN"] != DBNull.Value ? Convert.ToInt32(dr["ZISADMIN"]) : 0;
                                model.ChatSession = dr["ZCHATSESSION"] != DBNull.Value ? Convert.ToInt32(dr["ZCHATSESSION"]) : 0;
                                model.ContactName = dr["ZCONTACTNAME"] != DBNull.Value ? dr["ZCONTACTNAME"].ToString() : "";
                                model.MemberJid = dr["ZMEMBERJID"] != DBNull.Value ? dr["ZMEMBERJID"].ToString() : "";
                                identityList.Add(model);
                            }
                        }
                        dr.Close();
                    }
                    command1.Dispose();
                }
            }
            return identityList;
        }


        /// <summary>
        /// Returns the messages of one session ordered by ZMESSAGEDATE, each with its attachment
        /// list. It opens no connection and runs on dbConnection as left by the caller, which is
        /// QueryDataBaseData's open session. Returns null when the table check fails, otherwise a
        /// list that may be empty.
        /// </summary>
        private List<WAMessageModel> GetChatsMessages(int chatid)
        {
            List<WAMessageModel> messageList = null;
            if (CheckTableExist("message"))
            {
                string sql = "SELECT Z_PK,ZMESSAGESTATUS,ZMESSAGETYPE,ZCHATSESSION,ZISFROMME,ZMEDIAITEM,ZMESSAGEDATE,ZFROMJID,ZTOJID," +
                                      "ZPUSHNAME,ZSTANZAID,ZTEXT FROM ZWAMESSAGE WHERE ZCHATSESSION =" + chatid.ToString() + " ORDER BY ZMESSAGEDATE";

                SQLiteCommand command = new SQLiteCommand(sql, dbConnection);
                using (SQLiteDataReader dr = command.ExecuteReader())
                {
                    messageList = new List<WAMessageModel>();
                    while (dr.Read())
                    {
                        WAMessageModel mlmodel = new WAMessageModel();
                        mlmodel.ZPK = dr["Z_PK"] != DBNull.Value ? Convert.ToInt32(dr["Z_PK"]) : 0;
                        mlmodel.MsgStatus = dr["ZMESSAGESTATUS"] != DBNull.Value ? Convert.ToInt32(dr["ZMESSAGESTATUS"]) : 0;
                        mlmodel.MsgType = dr["ZMESSAGETYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZMESSAGETYPE"]) : 0;
                        mlmodel.ChatSession = dr["ZCHATSESSION"] != DBNull.Value ? Convert.ToInt32(dr["ZCHATSESSION"]) : 0;
                        mlmodel.IsFromMe = dr["ZISFROMME"] != DBNull.Value ? Convert.ToInt32(dr["ZISFROMME"]) : 0;
                        mlmodel.AttachmentItem = dr["ZMEDIAITEM"] != DBNull.Value ? Convert.ToInt32(dr["ZMEDIAITEM"]) : 0;
                        // A NULL or non-numeric ZMESSAGEDATE falls back to zero and the row is kept.
                        try
                        {
                            // Index 6 is ZMESSAGEDATE in the select list above.
                            mlmodel.MsgDate = dr.GetDecimal(6);
                        }
                        catch
                        {
                            mlmodel.MsgDate = decimal.Zero;
                        }
                        mlmodel.FromJID = dr["ZFROMJID"] != DBNull.Value ? dr["ZFROMJID"].ToString() : "";
                        mlmodel.ToJID = dr["ZTOJID"] != DBNull.Value ? dr["ZTOJID"].ToString() : "";
                        mlmodel.PushName = dr["ZPUSHNAME"] != DBNull.Value ? dr["ZPUSHNAME"].ToString() : "";
                        mlmodel.StanzaID = dr["ZSTANZAID"] != DBNull.Value ? dr["ZSTANZAID"].ToString() : "";
                        mlmodel.MsgText = dr["ZTEXT"] != DBNull.Value ? dr["ZTEXT"].ToString() : "";
                        // Attachments are fetched per message by its Z_PK; the message type is
                        // passed on so the attachment title can be chosen from it.
                        mlmodel.MsgAttachList = GetMessageAttach(mlmodel.ZPK, mlmodel.MsgType);
                        messageList.Add(mlmodel);
                    }
                    dr.Close();
                }
                command.Dispose();
            }

            return messageList;
        }

        /// <summary>
        /// Reads the ZWAMEDIAITEM rows linked to one message, sets each title, copies the matching
        /// backup files into the temp folder, and adds each attachment both to the returned list
        /// and to WhatsAppAttachList. Returns null when the table check fails, otherwise a list
        /// that may be empty.
        /// </summary>
        private List<WAmessageAttachModel> GetMessageAttach(int msgZpk, int attType)
        {
            List<WAmessageAttachModel> wAmessageAttachList = null;
            if (CheckTableExist("ZWAMEDIAITEM"))
            {
                string sql = "SELECT Z_PK, ZFILESIZE, ZMESSAGE, ZMEDIALOCALPATH, ZMEDIAURL, ZTITLE, ZVCARDNAME, ZVCARDSTRING, ZXMPPTHUMBPATH " +
                              "FROM ZWAMEDIAITEM " +
                "WHERE ZMESSAGE =" + msgZpk.ToString();

                SQLiteCommand command = new SQLiteCommand(sql, dbConnection);
                using (SQLiteDataReader dr = command.ExecuteReader())
                {
                    wAmessageAttachList = new List<WAmessageAttachModel>();
                    while (dr.Read())
                    {
                        WAmessageAttachModel attachModel = new WAmessageAttachModel();
                        attachModel.AttachZpk = dr["Z_PK"] != DBNull.Value ? Convert.ToInt32(dr["Z_PK"]) : 0;
                        attachModel.AttachFileSize = dr["ZFILESIZE"] != DBNull.Value ? Convert.ToInt32(dr["ZFILESIZE"]) : 0;
                        attachModel.AttachMsgId = dr["ZMESSAGE"] != DBNull.Value ? Convert.ToInt32(dr["ZMESSAGE"]) : 0;
                        attachModel.AttachLocalPath = dr["ZMEDIALOCALPATH"] != DBNull.Value ? dr["ZMEDIALOCALPATH"].ToString() : "";
                        attachModel.AttachUrl = dr["ZMEDIAURL"] != DBNull.Value ? dr["ZMEDIAURL"].ToString() : "";
                        attachModel.AttachRemark = dr["ZTITLE"] != DBNull.Value ? dr["ZTITLE"].ToString() : "";
                        attachModel.AttachVcardName = dr["ZVCARDNAME"] != DBNull.Value ? dr["ZVCARDNAME"].ToString() : "";
                        attachModel.AttachVcardString = dr["ZVCARDSTRING"] != DBNull.Value ? dr["ZVCARDSTRING"].ToString() : "";
                        attachModel.AttachThumbPath = dr["ZXMPPTHUMBPATH"] != DBNull.Value ? dr["ZXMPPTHUMBPATH"].ToString() : "";
                        // The attachment type is the parent message's ZMESSAGETYPE, not a column
                        // of ZWAMEDIAITEM.
                        attachModel.AttachType = attType;
                        MatchAttTitle(attachModel, attType);
                        // Fills RealPath and RealAttachLocalPath when the manifest holds the
                        // thumbnail or the media file.
                        MatchMessageAttachmentFile(attachModel);
                        wAmessageAttachList.Add(attachModel);

                        if (this.WhatsAppAttachList == null)
                        {
                            WhatsAppAttachList = new List<WAmessageAttachModel>();
                            WhatsAppAttachList.Add(attachModel);
                        }
                        else
                        {
                            WhatsAppAttachList.Add(attachModel);
                        }
                    }
                    dr.Close();
                }
                command.Dispose();
            }
            return wAmessageAttachList;
        }

        /// <summary>
        /// Maps the session type to a picture path: 0 looks up the contact picture, 1 the group
        /// picture through _chatid, 2 returns the marker "-1", and any other type returns an empty
        /// string.
        /// </summary>
        private string MatchChatImage(int chatsType, string matchText)
        {
            string ret = "";
            switch (chatsType)
            {
                case 0:
                    ret = GetChatImages(matchText);
                    break;
                case 1:
                    ret = GetGroupImages();
                    break;
                case 2:
                    ret = "-1";
                    break;
            }
            return ret;
        }

        /// <summary>
        /// 获取头像
        /// </summary>
        /// <param name="contactJid"></param>
        /// <returns></returns>
        private string GetChatImages(string contactJid)
        {
            // Keeps only the part before the first '@', so "123@x" becomes "123", which is then
            // used as a file-name prefix.
            string fileName = "";
            if (contactJid.Contains("@"))
            {
                fileName = contactJid.Split(new char[] { '@' }).First();
            }
            else
            {
                fileName = contactJid;
            }
            return MathImageCommon(fileName);
        }

        /// <summary>
        /// Looks up a profile picture whose manifest file name starts with fileName, preferring a
        /// ".thumb" entry over a ".jpg" one, and copies it into the temp folder. Returns "" for an
        /// empty name, null when no entry matches, "" when the entry's backup file is absent, and
        /// the copied path otherwise.
        /// </summary>
        private string MathImageCommon(string fileName)
        {
            string newPath = "";

            if (string.IsNullOrEmpty(fileName))
            {
                return newPath;
            }

            // StartsWith is a prefix match, so "12" also matches files of "123"; the first match
            // in list order wins.
            var headFileList = _headFiles.FindAll(s => s.FileName.StartsWith(fileName));
            var fileitems = headFileList.Find(f => f.FileName.EndsWith(".thumb"));
            if (fileitems == null)
            {
                fileitems = headFileList.Find(f => f.FileName.EndsWith(".jpg"));
            }

            if (fileitems == null)
            {
                return null;
            }

            if (File.Exists(fileitems.FileBackUpPath))
            {
                newPath = Path.Combine(_attachmentPath, fileitems.FileName);
                // The old copy is removed first because File.Copy without the overwrite flag
                // throws when the target exists; a failed delete is ignored here.
                if (File.Exists(newPath))
                {
                    try
                    {
                        File.Delete(newPath);
                    }
                    catch (Exception)
                    {

                    }
                }
                File.Copy(fileitems.FileBackUpPath, newPath);
            }
            return newPath;
        }

        /// <summary>
        /// Depends on _chatid being the current session. Uses only the file name of ZPICTUREPATH as
        /// the prefix for MathImageCommon, and returns null when no group-info row is found.
        /// </summary>
        private string GetGroupImages()
        {
            var groupInfo = GetGroupInfo(_chatid);
            if (groupInfo != null)
            {
                return MathImageCommon(Path.GetFileName(groupInfo.PicturePath));
            }
            return null;
        }

        /// <summary>
        /// Returns the ZWAGROUPINFO row for chatid, or null if none is found. When several rows
        /// match, each overwrites model, so the last row read is returned.
        /// </summary>
        private GroupInfoModel GetGroupInfo(int chatid)
        {
            GroupInfoModel model = null;
            if (OpenDBCon(dbPath, true))
            {
                if (CheckTableExist("groupinfo"))
                {
                    string sql1 = "SELECT Z_PK, ZCHATSESSION, ZCREATIONDATE, ZCREATORJID, ZPICTUREID, ZPICTUREPATH FROM ZWAGROUPINFO" +
                        " WHERE ZCHATSESSION =" + chatid.ToString();
                    SQLiteCommand command1 = new SQLiteCommand(sql1, dbConnection);
                    using (SQLiteDataReader dr = command1.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                model = new GroupInfoModel();
                                model.ZPK = dr["Z_PK"] != null ? Convert.ToInt32(dr["Z_PK"]) : 0;
                                model.ChatSession = dr["ZCHATSESSION"] != null ? Convert.ToInt32(dr["ZCHATSESSION"]) : 0;
                                try
                                {
                                    // Index 2 is ZCREATIONDATE; a NULL or non-numeric value
                                    // becomes zero.
                                    model.CreateGroupDate = dr.GetDecimal(2);
                                }
                                catch
                                {
                                    model.CreateGroupDate = decimal.Zero;
                                }
                                model.CreateGroupJid = dr["ZCREATORJID"] != DBNull.Value ? dr["ZCREATORJID"].ToString() : "";
                                model.PictureId = dr["ZPICTUREID"] != DBNull.Value ? dr["ZPICTUREID"].ToString() : "";
                                model.PicturePath = dr["ZPICTUREPATH"] != DBNull.Value ? dr["ZPICTUREPATH"].ToString() : "";
                            }
                        }
                        dr.Close();
                    }
                    command1.Dispose();
                }
                // Closes the connection after reading, which happens while QueryDataBaseData is
                // reading the same session row.
                CloseDBCon(true);
            }
            return model;
        }

        /// <summary>
        /// 给标题赋值
        /// </summary>
        /// <param name="msgattach"></param>
        /// <param name="attType"></param>
        private void MatchAttTitle(WAmessageAttachModel msgattach, int attType)
        {
            // Type 4 takes the title from the vCard name; any other type uses the file name of the
            // local media path, so "Media/a/photo.jpg" gives "photo.jpg" and an empty path gives
            // "".
            switch (attType)
            {
                case 4:
                    msgattach.AttachTitle = msgattach.AttachVcardName;
                    break;
                default:
                    msgattach.AttachTitle = Path.GetFileName(msgattach.AttachLocalPath);
                    break;
            }
        }

        /// <summary>
        /// Searches the newer domain first and, only if either RealPath or RealAttachLocalPath is
        /// still empty, repeats the search in the older domain. A second search leaves values from
        /// the first in place unless it finds and copies a file of its own.
        /// </summary>
        private void MatchMessageAttachmentFile(WAmessageAttachModel msgattach)
        {
            lock (loadlock)
            {
                if (_manifestData != null && _manifestData.Count > 0)
                {
                    // The domain filter is rebuilt on every call, so each attachment scans the
                    // whole manifest list once or twice.
                    List<ManifestDataModel> whatsDomain = _manifestData.FindAll(m => m.FileDomain.Contains(_keynewDomain));

                    GetWhatsAppAttach(msgattach, whatsDomain);

                    if (string.IsNullOrEmpty(msgattach.RealPath) || string.IsNullOrEmpty(msgattach.RealAttachLocalPath))
                    {
                        whatsDomain = _manifestData.FindAll(m => m.FileDomain.Contains(_keyDomain));
                        GetWhatsAppAttach(msgattach, whatsDomain);
                    }
                }
            }
        }

        /// <summary>
        /// Finds manifest entries whose FilePath contains the thumbnail path or the local media
        /// path and copies the backup files into the temp folder. A copy is made only if the backup
        /// file exists. Copies are named by bare file name, so two attachments with the same file
        /// name share one temp path and the later copy replaces the earlier one.
        /// </summary>
        private void GetWhatsAppAttach(WAmessageAttachModel msgattach, List<ManifestDataModel> whatsDomain)
        {
            if (whatsDomain == null || whatsDomain.Count()== 0)
            {
                return;
            }
            // An empty thumb path is not looked up, since Contains would match any entry.
            var threiItem = string.IsNullOrEmpty(msgattach.AttachThumbPath) ? null : whatsDomain.Find(s => s.FilePath.Contains(msgattach.AttachThumbPath));
            if (threiItem != null)
            {
                string newPath = "";

                if (File.Exists(threiItem.FileBackUpPath))
                {
                    string fileName = Path.GetFileName(msgattach.AttachThumbPath);
                    newPath = Path.Combine(_attachmentPath, fileName);
                    if (File.Exists(newPath))
                    {
                        // The earlier copy is deleted first because File.Copy here does not
                        // overwrite.
                        File.Delete(newPath);
                    }
                    File.Copy(threiItem.FileBackUpPath, newPath);
                    msgattach.RealPath = newPath;
                }
            }

            // The same empty-string guard as for the thumbnail: Contains("") would match the first
            // entry of the domain.
            var attlocalItem = string.IsNullOrEmpty(msgattach.AttachLocalPath) ? null : whatsDomain.Find(s => s.FilePath.Contains(msgattach.AttachLocalPath));
            if (attlocalItem != null)
            {
                string tmpNewPath = "";

                if (File.Exists(attlocalItem.FileBackUpPath))
                {
                    string fileName = Path.GetFileName(msgattach.AttachLocalPath);
                    tmpNewPath = Path.Combine(_attachmentPath, fileName);
                    if (File.Exists(tmpNewPath))
                    {
                        File.Delete(tmpNewPath);
                    }
                    File.Copy(attlocalItem.FileBackUpPath, tmpNewPath);
                    msgattach.RealAttachLocalPath = tmpNewPath;
                }
                else
                {
                    LogMessager.WriteDebug(
                        "attlocalItem.FileBackUpPath not Exist.Path:" + attlocalItem.FileBackUpPath);
                }
            }
            else
            {
                LogMessager.WriteDebug("msgattach.AttachLocalPath not Found.Path:" + msgattach.AttachLocalPath);
            }
        }

        /// <summary>
        /// Returns the part before the first '@' with a "+" in front, so "123@x" gives "+123". A
        /// value without '@' is returned unchanged, and null or empty gives "".
        /// </summary>
        private string GetMermberJID(string MermberJID)
        {
            if (string.IsNullOrEmpty(MermberJID))
            {
                return "";
            }
            if (MermberJID.Contains("@"))
            {
                var jidInfo = MermberJID.Split(new char[] { '@' });
                if (jidInfo != null && jidInfo.Count() > 0)
                {
                    return "+" + jidInfo[0];
                }
            }
            return MermberJID;
        }


        /// <summary>
        /// Runs the recovery pass over ZWAMESSAGE. QueryCareTableModel must succeed first, since it
        /// sets tableName, careColumnArray, careLen and tableDelModels; QueryDelData then calls
        /// GetWhatsAppResultJson with the recovered rows. It should run after QueryDataBaseData,
        /// because the callback merges into WAChatItemList and checks handleIdList.
        /// </summary>
        public bool QueryDataBaseDelData()
        {
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query whatsapp deleted datas.");
            bool result = false;
            DelDataSingleStand delStand = DelDataSingleStand.CreateInstence();
            //添加委托回调
            if (QueryCareTableModel())
            {
                // GetWhatsAppResultJson is passed as the callback that receives the recovered rows
                // as JSON text.
                result = delStand.QueryDelData(dbPath, tableName, GetWhatsAppResultJson, careColumnArray, careLen);
            }
            return result;
        }

        /// <summary>
        /// Raises AnalysisProgressEvent once per session in WAChatItemList, including sessions
        /// added by the recovery pass; it does nothing when the list is null or empty or no handler
        /// is attached.
        /// </summary>
        public void CreateWhatsAppAllData()
        {
            //零散业务数据添加
            if (WAChatItemList != null && WAChatItemList.Count > 0)
            {
                foreach (var item in WAChatItemList)
                {
                    if (AnalysisProgressEvent != null)
                    {
                        AnalysisProgressEvent(item);
                    }
                }
            }
        }

        /// <summary>
        /// Parses a map from row id to column values and builds one WAMessageModel per row, marked
        /// IsDeleteData. For each column in tableDelModels, the value found by Cid is converted and
        /// written to the first property whose PropertyMappingAttribute.MatchName contains the
        /// column name, case-insensitively. A skip request stops the loop; rows already handled
        /// stay merged.
        /// </summary>
        internal void GetWhatsAppResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }
            DelDataSingleStand delStand = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> dictJson = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            foreach (var tmpRowId in dictJson.Keys)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                List<Column> tmplist = dictJson[tmpRowId];
                WAMessageModel smsDataModel = new WAMessageModel();
                smsDataModel.IsDeleteData = true;
                foreach (var item in tableDelModels)
                {
                    var column = tmplist.Find(t => t.columnIndex == item.Cid);
                    if (column != null)
                    {
                        // The second argument is passed as true to ConvertColumnHexTextToObject,
                        // whose effect is defined there.
                        var objValue = delStand.ConvertColumnHexTextToObject(column, true);

                        properties = smsDataModel.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo pi in properties)
                        {
                            var att = (PropertyMappingAttribute[])pi.GetCustomAttributes(typeof(PropertyMappingAttribute),
                                true);

                            if (att != null && att.Count() > 0)
                            {
                                if (!string.IsNullOrEmpty(att[0].MatchName) && att[0].MatchName.ToLower().Contains(item.Name.ToLower()))
                                {
                                    try
                                    {
                                        // The value is set only when its type fits the property;
                                        // string values are first passed through
                                        // FilterTextContent.
                                        if (delStand.CheckPropertyTypeIsEqual(pi, objValue))
                                        {
                                            if (pi.PropertyType.Name.ToLower() == "string")
                                            {
                                                objValue = CommonTool.FilterTextContent(objValue.ToString());
                                            }

                                            pi.SetValue(smsDataModel, objValue, null);
                                        }
                                        // A break follows the first matching property whether or
                                        // not the value was set or the conversion threw, so a
                                        // column fills at most one property.
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                index++;
                // Incremented before any new session is created, so every row yields a distinct
                // timestamp and recovered sessions get distinct names.
                deleChatTimeSpan++;

                int chatsess = smsDataModel.ChatSession;

                //查找chatSession是否与已有chatSession重合
                if (handleIdList != null && handleIdList.Count > 0)
                {
                    // A row of a known session is added to it without the duplicate check, but
                    // only if it has text; CreateNewDelChatModel handles the other cases.
                    if (handleIdList.Contains(chatsess))
                    {
                        var chatModel = WAChatItemList.Find(w => w.ZPK == chatsess);
                        if (chatModel != null)
                        {
                            chatModel.IsDeleted = true;
                            if (!string.IsNullOrEmpty(smsDataModel.MsgText))
                            {
                                chatModel.MsgModelList.Add(smsDataModel);
                            }
                        }
                        else
                        {
                            CreateNewDelChatModel(smsDataModel, chatsess);
                        }
                    }
                    else
                    {
                        CreateNewDelChatModel(smsDataModel, chatsess);
                    }
                }
                else
                {
                    CreateNewDelChatModel(smsDataModel, chatsess);
                }
            }
        }

        /// <summary>
        /// Used when the session id is not in handleIdList or not in WAChatItemList. If a session
        /// with that id already exists (for example one created by an earlier recovered row), the
        /// message is added unless its text and date equal an existing message. Otherwise a new
        /// session named from deleChatTimeSpan is added. Messages with empty text are dropped in
        /// both branches.
        /// </summary>
        private void CreateNewDelChatModel(WAMessageModel model, int chatsess)
        {
            //没能查询到会话，则创建一个新的可用的会话对象
            ChatSessionModel newCModel = new ChatSessionModel();
            DateTime tmpDate = Tools.ConvertHightToTime(deleChatTimeSpan);
            // The format gives "yyyy-MM-ddHH:mm:ss"; removing '-' and ':' leaves a 14-digit name
            // of the form yyyyMMddHHmmss.
            string tmpContactName = tmpDate.ToString("yyyy-MM-ddHH:mm:ss").Trim().Replace("-", "").Replace(":", "");
            var tmpModel = WAChatItemList.Find(c => c.ZPK == chatsess);
            if (tmpModel != null)
            {
                //被删除的消息不能与原有消息重复
                var existModel = tmpModel.MsgModelList.Find(smsModel => smsModel.MsgText == model.MsgText && smsModel.MsgDate == model.MsgDate);
                if (existModel == null)
                {
                    if (!string.IsNullOrEmpty(model.MsgText))
                    {
                        tmpModel.IsDeleted = true;
                        tmpModel.MsgModelList.Add(model);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(model.MsgText))
                {
                    newCModel.ContactNames = tmpContactName;
                    // The new session keeps the recovered ZCHATSESSION as its ZPK, so later rows
                    // of the same session find it through the Find above.
                    newCModel.ZPK = model.ChatSession;
                    newCModel.MsgModelList.Add(model);
                    newCModel.IsDeleted = true;
                    WAChatItemList.Add(newCModel);
                }
            }
        }

        /// <summary>
        /// Returns the default value of T; this reader builds no simplified comparison data.
        /// </summary>
        public override T QueryCompareSimplifyData<T>()
        {
            return default(T);
        }

        /// <summary>
        /// 添加需要关注的列
        /// </summary>
        /// <returns></returns>
        public override bool QueryCareTableModel()
        {
            // Sets ZWAMESSAGE as the table, ZMESSAGEDATE and ZSTANZAID as the columns QueryDelData
            // uses, and the nine message columns that GetWhatsAppResultJson maps onto
            // WAMessageModel. Returns false when the database does not open or no column index is
            // found for the deleted-data columns.
            LogMessager.WriteInfo("QueryCareTableModel method start.object:whatsapp");
            bool result = true;
            if (OpenDBCon(dbPath, true))
            {
                List<string> careColumnName = new List<string>();

                careColumnName.Add("ZMESSAGEDATE");
                careColumnName.Add("ZSTANZAID");

                tableName = "ZWAMESSAGE";

                if (CreateCareColumn(careColumnName))
                {
                    List<string> delColumnName = new List<string>();
                    delColumnName.Add("ZMESSAGESTATUS");
                    delColumnName.Add("ZMESSAGETYPE");
                    delColumnName.Add("ZCHATSESSION");
                    delColumnName.Add("ZISFROMME");
                    delColumnName.Add("ZFROMJID");
                    delColumnName.Add("ZTOJID");
                    delColumnName.Add("ZPUSHNAME");
                    delColumnName.Add("ZSTANZAID");
                    delColumnName.Add("ZTEXT");
                    // tableDelModels carries each column's name and Cid; GetWhatsAppResultJson
                    // matches recovered values by Cid and properties by name.
                    tableDelModels = QueryTableColumnIndex(delColumnName, tableName);
                    if (tableDelModels == null || tableDelModels.Count == 0)
                    {
                        result = false;
                    }
                }
                CloseDBCon(true);
                return result;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Turns column names into their indices in tableName and stores them in careColumnArray
        /// with careLen as the count. If both ZMESSAGEDATE and ZSTANZAID resolve, careColumnArray
        /// holds two indices in the order QueryTableColumnIndex returns them and careLen is 2.
        /// Returns false, leaving both fields unchanged, for an empty name list or when no index is
        /// found.
        /// </summary>
        private bool CreateCareColumn(List<string> careColumn)
        {
            if (careColumn == null || careColumn.Count == 0)
            {
                return false;
            }
            List<int> temCareColumnlist = new List<int>();
            List<TableModel> tablemodellist = QueryTableColumnIndex(careColumn, tableName);
            if (tablemodellist == null || tablemodellist.Count == 0)
            {
                return false;
            }
            foreach (var item in tablemodellist)
            {
                temCareColumnlist.Add(item.Cid);
            }
            careColumnArray = temCareColumnlist.ToArray();
            careLen = temCareColumnlist.Count;
            return true;
        }
    }
}

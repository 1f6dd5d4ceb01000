/*
 * Reads chat conversations and their messages from an iOS backup's chat database and turns them
 * into LineChatModel and LineMessageModel objects, including messages recovered from deleted
 * database space. The constructor loads the backup manifest and picks the database file key.
 * InitNormalDataBase or InitDFUDataBase then sets dbPath. QueryDataBaseData reads the live chats,
 * and QueryDataBaseDelData optionally merges recovered deleted messages into the same
 * LineChatItemList. CreateLineAllData then sorts each chat's messages and raises
 * AnalysisProgressEvent once per chat. Attachments are resolved by matching message ids against
 * the manifest entries held in _manifestData.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;
using ToolsBag.BackupTools;
using ToolsBag.Plist;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace SqliteDAO.DeviceData
{
    public class LineDataDAL : AbstractData, IDataBase
    {
        #region 事件定义

        /// <summary>
        /// 解析进度代理
        /// </summary>
        /// <param name="contactItem"></param>
        public delegate void AnalysisProgressHanlder(LineChatModel contactItem);

        public event AnalysisProgressHanlder AnalysisProgressEvent;

        #endregion


        #region 属性

        /// <summary>
        /// Manifest entries taken from the ManifestManager singleton in the constructor. They are
        /// searched to pick the database key in InitScanData and to match attachment files in
        /// GetLineMessageAttachment.
        /// </summary>
        private readonly List<ManifestDataModel> _manifestData;
        private readonly Version _version;
        /// <summary>
        /// Innermost folder created by GetAttachmentTempFolder, filled once in the constructor.
        /// </summary>
        private string _attachmentPath = "";

        /// <summary>
        /// Path of the chat database. It is set by InitNormalDataBase or InitDFUDataBase and must
        /// be set before any query method runs, because every query opens this path.
        /// </summary>
        public string dbPath = "";
        /// <summary>
        /// Manifest file key of the chat database chosen by InitScanData, and passed to
        /// BackupChangeDataBase to locate the file in the backup.
        /// </summary>
        public string dbKeyName;
        private string _keyDomain = "AppDomain-jp.naver.line";
        private string _keynewDomain = "AppDomainGroup-group.com.linecorp.line";

        /// <summary>
        /// Set to false when the newer group-container domain database is found, and to true for
        /// the older domain or the fixed fallback key.
        /// </summary>
        private bool _isOrder = false;

        /// <summary>
        /// Reflection cache that GetLineResultJson refills for every matched column before it
        /// searches for a mapped property.
        /// </summary>
        private PropertyInfo[] properties;
        /// <summary>
        /// Z_PK values of group chats (ZTYPE 2) collected by QueryDataBaseData. GetLineResultJson
        /// consults it when placing recovered messages. It is rebuilt on each call and does not
        /// hold ids from the ZTYPE 0 pass.
        /// </summary>
        private List<int> handleIdList;
        /// <summary>
        /// Counter advanced once per matched column of each recovered record in GetLineResultJson.
        /// </summary>
        private int index;
        /// <summary>
        /// Starts at the current time in the Tools high-time format and grows by one per matched
        /// recovered column. CreateNewDelChatModel converts it back to a DateTime to name chats
        /// made for deleted messages, so each new chat gets a later name than the one before. For
        /// example, after 4 matched columns the value is the start plus 4.
        /// </summary>
        private double deleChatTimeSpan = Tools.ConvertCurrentToHightTime();

        public List<LineChatModel> LineChatItemList { get; set; }
        public bool IsiCloud9Backup;
        public bool FromiCloudBackup;

        #endregion
        /// <summary>
        /// The manifest is loaded only when the shared singleton has no entries yet, so later
        /// instances reuse the first load. InitScanData must run last because it depends on
        /// _manifestData.
        /// </summary>
        public LineDataDAL(Version iOSVersion, string backupPath)
        {
            _version = iOSVersion;
            _attachmentPath = this.GetAttachmentTempFolder();
            var manifestMgr = ManifestManager.CreateInstence();
            manifestMgr.iosVersion = iOSVersion;
            // MbFileList is filled from Manifest.db only when that file exists.
            // ReadManifestDataBase runs either way, with BackUpFolder set first so it knows where
            // to read.
            if (manifestMgr.MbFileModelList == null || manifestMgr.MbFileModelList.Count == 0)
            {
                if (File.Exists(Path.Combine(backupPath, "Manifest.db")))
                {
                    manifestMgr.MbFileList = ReadManifestDB(backupPath);
                }
                manifestMgr.BackUpFolder = backupPath;
                manifestMgr.ReadManifestDataBase();
            }
            _manifestData = manifestMgr.MbFileModelList;
            this.InitScanData();
        }

        /// <summary>
        /// Builds a three-level folder under the system temp directory, creating each level only if
        /// it is missing, and returns the deepest level. Existing folders and their contents are
        /// left as they are.
        /// </summary>
        private string GetAttachmentTempFolder()
        {
            var retPath = Path.GetTempPath();
            retPath = Path.Combine(retPath, "calriVio");
            if (!Directory.Exists(retPath))
            {
                Directory.CreateDirectory(retPath);
            }
            retPath = Path.Combine(retPath, "PhoneRescue");
            if (!Directory.Exists(retPath))
            {
                Directory.CreateDirectory(retPath);
            }
            retPath = Path.Combine(retPath, "LineAttach");
            if (!Directory.Exists(retPath))
            {
                Directory.CreateDirectory(retPath);
            }
            return retPath;
        }

        /// <summary>
        /// Chooses the database key in priority order: a manifest entry in the newer
        /// group-container domain ending in /Messages/Line.sqlite, then one in the older app domain
        /// ending in /talk.sqlite, then a fixed key. When _manifestData is null nothing is set, so
        /// dbKeyName stays null and InitNormalDataBase returns false.
        /// </summary>
        private void InitScanData()
        {
            if (_manifestData != null)
            {
                // Both tests are substring and suffix matches, and Find returns the first matching
                // entry only.
                var dbTalks = _manifestData.Find(m => m.FileDomain.Contains(this._keynewDomain) && m.FilePath.EndsWith("/Messages/Line.sqlite"));
                if (dbTalks != null)
                {
                    this.dbKeyName = dbTalks.Filekey;
                    this._isOrder = false;
                }
                else
                {
                    var dbTalkOld = _manifestData.Find(m => m.FileDomain.Contains(this._keyDomain) && m.FilePath.EndsWith("/talk.sqlite"));
                    if (dbTalkOld != null)
                    {
                        this.dbKeyName = dbTalkOld.Filekey;
                        this._isOrder = true;
                    }
                    else
                    {
                        // Fixed key used when neither manifest search matched.
                        this.dbKeyName = "086c0194d4614010aad524962937ba231e7eb8a0";
                        this._isOrder = true;
                    }
                }
            }

        }

        /// <summary>
        /// 初始化已备份的数据库
        /// </summary>
        /// <returns></returns>
        public bool InitNormalDataBase(string backupPath)
        {
            if (_version != null)
            {
                if (_version.Major >= 10)
                {
                    this.isOverTenVersion = true;
                }
                else
                {
                    this.isOverTenVersion = false;
                }
            }
            if (!string.IsNullOrEmpty(this.dbKeyName))
            {
                this.dbPath = this.BackupChangeDataBase(DBTypeEnum.Line, backupPath, this.dbKeyName);
            }
            if (!string.IsNullOrEmpty(this.dbPath) && File.Exists(this.dbPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 初始化DFU数据库
        /// </summary>
        /// <param name="dictPath"></param>
        /// <returns></returns>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            if (dictPath == null)
            {
                return false;
            }
            if (dictPath.ContainsKey(DBTypeEnum.Line))
            {
                if (dictPath.ContainsKey(DBTypeEnum.Line))
                {
                    this.dbPath = dictPath[DBTypeEnum.Line];
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///  查询已备份的数据
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseData()
        {
            string sqlText = "";
            if (OpenDBCon(this.dbPath, true))
            {
                if (this.CheckTableExist("ZCHAT") && this.CheckTableExist("ZGROUP"))
                {
                    // A new list on each call, so the ids only reflect this run's group pass.
                    handleIdList = new List<int>();
                    //群聊
                    sqlText =
                        "select a.Z_PK as A_ZPK,a.ZTYPE,a.ZUNREAD,a.ZLASTUPDATED,a.ZLASTMESSAGE,a.ZMID,b.Z_PK as B_ZPK,b.ZNAME,b.ZPICTURESTATUS from ZCHAT a left join ZGROUP b on a.ZMID = b.ZID where ZTYPE = 2";

                    using (SQLiteCommand cmdGroup = new SQLiteCommand(sqlText, this.dbConnection))
                    {
                        using (SQLiteDataReader dr = cmdGroup.ExecuteReader())
                        {
                            if (LineChatItemList == null)
                            {
                                LineChatItemList = new List<LineChatModel>();
                            }
                            while (dr.Read())
                            {
                                // CheckSuspendThread and IsSkip come from the base class. When
                                // IsSkip is set the loop stops early, but the connection is still
                                // closed at the end.
                                this.CheckSuspendThread();
                                if (IsSkip)
                                {
                                    break;
                                }
                                LineChatModel item = new LineChatModel();
                                item.A_ZPK = dr["A_ZPK"] != DBNull.Value ? Convert.ToInt32(dr["A_ZPK"]) : 0;
                                // The duplicate check keeps each chat id once even when the left
                                // join yields several rows for the same chat.
                                if (!handleIdList.Contains(item.A_ZPK))
                                {
                                    handleIdList.Add(item.A_ZPK);
                                }
                                item.ZTYPE = dr["ZTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZTYPE"]) : 0;
                                item.ZUnRead = dr["ZUNREAD"] != DBNull.Value ? Convert.ToInt32(dr["ZUNREAD"]) : 0;
                                try
                                {
                                    // Ordinal 3 of this select list is a.ZLASTUPDATED. GetDecimal
                                    // throws when the stored value cannot be read as a decimal,
                                    // which is logged and recorded as 0.
                                    item.ZLastUpdated = dr.GetDecimal(3);
                                }
                                catch
                                {
                                    LogMessager.WriteInfo("Query Line Chat ZLastUpdated Failed.");
                                    item.ZLastUpdated = 0;
                                }
                                item.ZLastMessage = dr["ZLASTMESSAGE"] != DBNull.Value ?dr["ZLASTMESSAGE"].ToString() : "";
                                item.ZNAME = dr["ZNAME"] != DBNull.Value ? dr["ZNAME"].ToString() : "";
                                item.MsgModelList = this.GetChatsMessages(item.A_ZPK);
                                this.LineChatItemList.Add(item);
                            }
                        }
                    }
                }

                //群友
                if (CheckTableExist("ZCHAT") && CheckTableExist("Z_1MEMBERS") && CheckTableExist("ZUSER"))
                {
                    // The left joins produce one row per member, so a chat with two member rows
                    // yields two LineChatModel items with the same A_ZPK, each with its own
                    // message query. A chat with no members yields one row whose user columns are
                    // null and fall back to 0 or "".
                    sqlText = "select a.Z_PK as A_ZPK,a.ZTYPE,a.ZUNREAD,a.ZLASTUPDATED,a.ZLASTMESSAGE,a.ZMID,c.ZUSERTYPE,c.ZNAME,c.ZPICTUREURL from ZCHAT a" +
                              " left join Z_1MEMBERS b on a.Z_PK = b.Z_1CHATS" +
                              " left join ZUSER c on b.Z_12MEMBERS = c.Z_PK where a.ZTYPE = 0";
                    using (SQLiteCommand cmdGroup = new SQLiteCommand(sqlText, this.dbConnection))
                    {
                        using (SQLiteDataReader dr = cmdGroup.ExecuteReader())
                        {
                            if (LineChatItemList == null)
                            {
                                LineChatItemList = new List<LineChatModel>();
                            }
                            while (dr.Read())
                            {
                                this.CheckSuspendThread();
                                if (IsSkip)
                                {
                                    break;
                                }
                                LineChatModel item = new LineChatModel();
                                item.A_ZPK = dr["A_ZPK"] != DBNull.Value ? Convert.ToInt32(dr["A_ZPK"]) : 0;
                                item.ZTYPE = dr["ZTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZTYPE"]) : 0;
                                item.ZUnRead = dr["ZUNREAD"] != DBNull.Value ? Convert.ToInt32(dr["ZUNREAD"]) : 0;
                                try
                                {
                                    item.ZLastUpdated = dr.GetDecimal(3);
                                }
                                catch
                                {
                                    LogMessager.WriteInfo("Query Line Chat ZLastUpdated Failed.");
                                    item.ZLastUpdated = 0;
                                }
                                item.ZLastMessage = dr["ZLASTMESSAGE"] != DBNull.Value ? dr["ZLASTMESSAGE"].ToString() : "";
                                item.ZUserType = dr["ZUSERTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZUSERTYPE"]) : 0;
                                item.ZNAME = dr["ZNAME"] != DBNull.Value ? dr["ZNAME"].ToString() : "";
                                item.ZPictureUrl = dr["ZPICTUREURL"] != DBNull.Value ? dr["ZPICTUREURL"].ToString() : "";
                                item.MsgModelList = this.GetChatsMessages(item.A_ZPK);
                                this.LineChatItemList.Add(item);
                            }
                        }
                    }
                }

                // Closed only after both passes, because GetChatsMessages relies on this
                // connection staying open.
                this.CloseDBCon(true);
            }
            return true;
        }


        /// <summary>
        /// 获取群成员
        /// </summary>
        /// <param name="chatid"></param>
        /// <returns></returns>
        private List<GroupModel> GetGroupMember(int chatid)
        {
            List<GroupModel> groupModelList = null;
            string sqlText = "";
            if (OpenDBCon(this.dbPath, true) && CheckTableExist("ZUSER"))
            {
                sqlText = string.Format("select * from ZUSER where Z_PK in (select Z_12MEMBERS1 from Z_4MEMBERS where Z_4GROUPS = {0})", chatid);
                using (SQLiteCommand cmdUser = new SQLiteCommand(sqlText, this.dbConnection))
                {
                    using (SQLiteDataReader dr = cmdUser.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            groupModelList = new List<GroupModel>();
                            while (dr.Read())
                            {
                                GroupModel model = new GroupModel();
                                model.ZID = dr["ZID"] != DBNull.Value ? Convert.ToInt32(dr["ZID"]) : 0;
                                try
                                {
                                    // Ordinal 1 of a select * depends on ZUSER's column order. Any
                                    // read failure is ignored and leaves ZCreatedTime unset.
                                    model.ZCreatedTime = dr.GetDecimal(1);
                                }
                                catch
                                {

                                }
                                model.ContactName = dr["ZNAME"] != DBNull.Value ? dr["ZNAME"].ToString() : "";
                                model.ZPictureStatus = dr["ZPICTURESTATUS"] != DBNull.Value ? dr["ZPICTURESTATUS"].ToString() : "";
                                groupModelList.Add(model);
                            }
                        }

                    }
                }
            }
            return groupModelList;
        }

        /// <summary>
        /// 获取聊天记录
        /// </summary>
        /// <param name="chatid"></param>
        /// <returns></returns>
        private List<LineMessageModel> GetChatsMessages(int chatid)
        {
            List<LineMessageModel> modelList = null;
            if (this.CheckTableExist("ZMESSAGE"))
            {
                string sqlText = "select * from ZMESSAGE where ZCHAT=" + chatid + " ORDER BY ZTIMESTAMP";
                using (SQLiteCommand cmd = new SQLiteCommand(sqlText, this.dbConnection))
                {
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        modelList = new List<LineMessageModel>();
                        while (dr.Read())
                        {
                            LineMessageModel model = new LineMessageModel();
                            model.ZPK = dr["Z_PK"] != DBNull.Value ? Convert.ToInt32(dr["Z_PK"]) : 0;
                            model.ZContentType = dr["ZCONTENTTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZCONTENTTYPE"]) : 0;
                            model.ZReadCount = dr["ZREADCOUNT"] != DBNull.Value ? Convert.ToInt32(dr["ZREADCOUNT"]) : 0;
                            model.ZSendStatus = dr["ZSENDSTATUS"] != DBNull.Value ? Convert.ToInt32(dr["ZSENDSTATUS"]) : 0;
                            try
                            {
                                // Ordinal 6 of select * depends on ZMESSAGE's column order. A
                                // failed read is swallowed and leaves ZTimeStamp unset.
                                model.ZTimeStamp = dr.GetDecimal(6);
                            }
                            catch
                            {

                            }
                            model.ZChat = dr["ZCHAT"] != DBNull.Value ? Convert.ToInt32(dr["ZCHAT"]) : 0;
                            model.ZSender = dr["ZSENDER"] != DBNull.Value ? Convert.ToInt32(dr["ZSENDER"]) : 0;
                            model.ZID = dr["ZID"] != DBNull.Value ?dr["ZID"].ToString() : "";
                            model.ZMessageType = dr["ZMESSAGETYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZMESSAGETYPE"]) : 0;
                            model.MsgText = dr["ZTEXT"] != DBNull.Value ?dr["ZTEXT"].ToString() : "";
                            model.ZContentMetaData = dr["ZCONTENTMETADATA"] != DBNull.Value ?dr["ZCONTENTMETADATA"].ToString() : "";
                            // Content types 1 and 3 are resolved against the manifest files. Type
                            // 13 instead decodes the metadata blob, which may replace MsgText.
                            // Other types keep only the row values.
                            if (model.ZContentType == 1 || model.ZContentType == 3)
                            {
                                model.MsgAttachment = this.GetLineMessageAttachment(model);
                            }
                            else if (model.ZContentType == 13)
                            {
                                this.GetContactAttachMethod(dr, model);
                            }
                            modelList.Add(model);
                        }
                    }
                }
            }
            return modelList;
        }

        /// <summary>
        /// 处理名片信息
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="message"></param>
        private void GetContactAttachMethod(SQLiteDataReader dr, LineMessageModel message)
        {
            var bufferPlist = dr["ZCONTENTMETADATA"] as byte[];
            if (bufferPlist != null)
            {
                byte[] manifestBuffer = this.FormatPlistToXMLData(bufferPlist);
                if (manifestBuffer != null)
                {
                    var obj = manifestBuffer.readPlist();
                    if (obj != null && obj is Dictionary<string, object>)
                    {
                        var obj2 = obj as Dictionary<string, object>;
                        if (obj2 != null && obj2.ContainsKey("$objects"))
                        {
                            var objInfo = obj2["$objects"];
                            if (objInfo != null && objInfo is List<object>)
                            {
                                var listObject = obj2["$objects"] as List<object>;
                                if (listObject != null)
                                {
                                    if (listObject.Count() > 5)
                                    {
                                        var name = "";
                                        //手机号码
                                        if (listObject[5] is string)
                                        {
                                            name = listObject[5].ToString();
                                            message.MsgText = name;
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 将plist数据格式化数据写成xml形式
        /// </summary>
        /// <param name="manifest"></param>
        /// <returns></returns>
        private byte[] WriteBinaryManifestPlist(object manifest)
        {
            byte[] manifestBuffer = null;
            try
            {
                string xmlStr = manifest.writeXml();
                byte[] byteData = Encoding.UTF8.GetBytes(xmlStr);

                if (byteData != null && byteData.Length > 0)
                {
                    manifestBuffer = this.FormatPlistFromXMLData(byteData);
                }
            }
            catch (Exception err)
            {
                LogMessager.Write($"StackTrace:{err.StackTrace}---Message:{err.Message}", LogMessager.LogMessageType.Error);
            }
            return manifestBuffer;
        }


        /// <summary>
        /// 获取附件信息
        /// </summary>
        /// <param name="messageModel"></param>
        private LineAttachModel GetLineMessageAttachment(LineMessageModel messageModel)
        {
            LineAttachModel attachModel = null;
            if (this._manifestData != null && !string.IsNullOrEmpty(messageModel.ZID))
            {
                var databaseModels = _manifestData.FindAll(m => m.FilePath.Contains(messageModel.ZID));
                if (databaseModels != null && databaseModels.Count() > 0)
                {
                    //图片可以有多组数据
                    var databaseModel = databaseModels.First();
                    attachModel = new LineAttachModel();
                    // When there are several files, any path containing "thumb" becomes the
                    // thumbnail and the others become the main file. The last match of each kind
                    // wins.
                    if (databaseModels.Count() > 1)
                    {
                        //处理图片缩略图
                        foreach (var manifestDbModel in databaseModels)
                        {
                            var relativePath = manifestDbModel.FilePath;
                            if (!string.IsNullOrEmpty(relativePath) && relativePath.Contains("thumb"))
                            {
                                attachModel.AttachThumbPath = manifestDbModel.FileBackUpPath;
                                attachModel.AttachTitle = manifestDbModel.FileName;
                            }
                            else
                            {
                                // If every match path contains "thumb", this branch never runs and
                                // AttachPath, AttachLocalPath and AttachFileSize stay unset.
                                attachModel.AttachPath = relativePath;
                                attachModel.AttachFileSize = manifestDbModel.FileSize;
                                attachModel.AttachLocalPath = manifestDbModel.FileBackUpPath;
                                attachModel.AttachTitle = manifestDbModel.FileName;
                            }
                        }
                        attachModel.AttachMsgId = messageModel.ZID;
                    }
                    else
                    {
                        attachModel.AttachMsgId = messageModel.ZID;
                        attachModel.AttachTitle = databaseModel.FileName;
                        attachModel.AttachThumbPath = databaseModel.FileBackUpPath;
                        attachModel.AttachPath = databaseModel.FilePath;
                        attachModel.AttachLocalPath = databaseModel.FileBackUpPath;
                        attachModel.AttachFileSize = databaseModel.FileSize;
                    }
                }
                else if (!string.IsNullOrEmpty(messageModel.MsgText))//备忘录
                {
                    // Only the file name is kept, so any directory part of MsgText has no effect
                    // on the search.
                    var memoAttach = Path.GetFileName(messageModel.MsgText);

                    var memoModels = _manifestData.FindAll(m => m.FilePath.Contains(memoAttach));
                    if (memoModels != null && memoModels.Count() > 0)
                    {
                        attachModel = new LineAttachModel();
                        attachModel.AttachTitle = memoAttach;
                        //备忘录多条数据
                        var databaseModel = memoModels.First();
                        attachModel.AttachMsgId = messageModel.ZID;
                        attachModel.AttachThumbPath = databaseModel.FileBackUpPath;
                        attachModel.AttachPath = databaseModel.FilePath;
                        attachModel.AttachLocalPath = databaseModel.FileBackUpPath;
                        attachModel.AttachFileSize = databaseModel.FileSize;
                    }
                }
            }
            return attachModel;
        }

        /// <summary>
        /// 查询群开始聊记录的时间
        /// </summary>
        /// <returns></returns>
        private bool QueryGroupChatData()
        {
            string sqlText = "";
            if (OpenDBCon(this.dbPath, true))
            {
                if (this.CheckTableExist("ZCHAT") && CheckTableExist("ZGROUP"))
                {
                    //群聊
                    sqlText = "select a.Z_PK as A_ZPK,a.ZTYPE,a.ZUNREAD,a.ZLASTUPDATED," +
                              "a.ZLASTMESSAGE,a.ZMID,b.Z_PK as B_ZPK,b.ZNAME,b.ZPICTURESTATUS from ZCHAT a" +
                              " left join ZGROUP b on a.ZMID = b.ZID where ZTYPE = 2";

                    using (SQLiteCommand cmdGroup = new SQLiteCommand(sqlText, this.dbConnection))
                    {
                        using (SQLiteDataReader dr = cmdGroup.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                this.CheckSuspendThread();
                                if (IsSkip)
                                {
                                    break;
                                }
                                LineChatModel item = new LineChatModel();
                                item.A_ZPK = dr["A_ZPK"] != DBNull.Value ? Convert.ToInt32(dr["A_ZPK"]) : 0;
                                item.B_ZPK = dr["B_ZPK"] != DBNull.Value ? Convert.ToInt32(dr["B_ZPK"]) : 0;
                                item.ZTYPE = dr["ZTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZTYPE"]) : 0;
                                item.ZUnRead = dr["ZUNREAD"] != DBNull.Value ? Convert.ToInt32(dr["ZUNREAD"]) : 0;
                                try
                                {
                                    item.ZLastUpdated = dr.GetDecimal(4);
                                }
                                catch
                                {
                                    LogMessager.WriteInfo("Query Line Chat ZLastUpdated Failed.");
                                    item.ZLastUpdated = 0;
                                }
                                item.ZLastMessage = dr["ZLASTMESSAGE"] != DBNull.Value ? dr["ZLASTMESSAGE"].ToString() : "";
                                item.ZUserType = dr["ZUSERTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZUSERTYPE"]) : 0;
                                item.ZNAME = dr["ZNAME"] != DBNull.Value ? dr["ZNAME"].ToString() : "";
                                item.ZPictureUrl = dr["ZPICTUREURL"] != DBNull.Value ? dr["ZPICTUREURL"].ToString() : "";
                            }
                        }
                    }
                }
                this.CloseDBCon(true);
            }
            return true;
        }
        
        /// <summary>
        /// Call after the live and deleted queries. OrderBy is a stable sort, so recovered messages
        /// appended at the end move to their timestamp position, and equal timestamps keep their
        /// insertion order. Nothing happens when the list is null or empty. Chats are still sorted
        /// when no handler is attached.
        /// </summary>
        public void CreateLineAllData()
        {
            if (LineChatItemList != null && LineChatItemList.Count > 0)
            {
                foreach (var lineItem in LineChatItemList)
                {
                    if (lineItem.MsgModelList != null)
                    {
                        lineItem.MsgModelList = lineItem.MsgModelList.OrderBy(line => line.ZTimeStamp).ToList();
                    }
                    if (AnalysisProgressEvent != null)
                    {
                        AnalysisProgressEvent(lineItem);
                    }
                }
            }
        }

        #region 新 -- 扫描已删数据

        /// <summary>
        /// 查询已删除信息
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseDelData()
        {
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query line deleted datas.");
            bool canAnalysis = false;
            DelDataSingleStand delDataMgr = DelDataSingleStand.CreateInstence();
            if (this.QueryCareTableModel())
            {
                canAnalysis = delDataMgr.QueryDelData(this.dbPath, this.tableName, GetLineResultJson,
                    careColumnArray, careLen, true);
            }
            return canAnalysis;
        }

        /// <summary>
        /// The JSON maps a record key to that record's recovered columns. Each record becomes a
        /// LineMessageModel flagged as deleted. Every column listed in tableDelModels is matched by
        /// Cid and converted from hex text. Its value goes to the first property, in GetProperties
        /// order, whose PropertyMappingAttribute MatchName contains the column name, ignoring case.
        /// Records whose text is blank after trimming are dropped. When IsSkip is set, the
        /// remaining records are abandoned.
        /// </summary>
        internal void GetLineResultJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }
            DelDataSingleStand delDataMgr = DelDataSingleStand.CreateInstence();
            Dictionary<string, List<Column>> resultDics = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            foreach (var key in resultDics.Keys)
            {
                this.CheckSuspendThread();
                if (IsSkip)
                {
                    return;
                }
                var colList = resultDics[key];
                LineMessageModel model = new LineMessageModel();

                model.IsDeleteData = true;
                //判断表中所关心的列是否存在
                foreach (var item in this.tableDelModels)
                {
                    Column findCol = colList.Find(t => t.columnIndex == item.Cid);
                    if (findCol != null)
                    {
                        var propValue = delDataMgr.ConvertColumnHexTextToObject(findCol, true);
                        properties = model.GetType().GetProperties();
                        foreach (var property in properties)
                        {
                            //通过自定义特性获取字段匹配名
                            PropertyMappingAttribute[] attrArr = property.GetCustomAttributes(typeof(PropertyMappingAttribute), true) as PropertyMappingAttribute[];
                            if (attrArr != null && attrArr.Count() != 0)
                            {
                                // This is a substring test. For example, a MatchName containing
                                // "ztext" accepts column ZTEXT, so a MatchName that contains
                                // another column's name as a substring could also match that
                                // column.
                                if (!string.IsNullOrEmpty(attrArr[0].MatchName) && attrArr[0].MatchName.ToLower().Contains(item.Name.ToLower()))
                                {
                                    try
                                    {
                                        //类型相同直接赋值
                                        if (delDataMgr.CheckPropertyTypeIsEqual(property, propValue))
                                        {
                                            // String values pass through
                                            // CommonTool.FilterTextContent before assignment;
                                            // other types are assigned as converted.
                                            if (property.PropertyType.Name.ToLower() == "string")
                                            {
                                                propValue = CommonTool.FilterTextContent(propValue.ToString());
                                            }
                                            property.SetValue(model, propValue, null);
                                        }
                                        // The search stops at the first property whose name
                                        // matches, even when the types differ and nothing is
                                        // assigned. An exception during assignment stops it the
                                        // same way.
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        //自增 index 需要特殊处理
                        this.index++;
                        //时间戳自增
                        deleChatTimeSpan++;
                    }
                }
                var chatsess = model.ZChat;
                if (!string.IsNullOrEmpty(model.MsgText.Trim()))
                {
                    // handleIdList holds only group-chat ids, so recovered messages for other
                    // chats reach CreateNewDelChatModel. That method still joins them to an
                    // existing chat with the same A_ZPK.
                    if (this.handleIdList != null && this.handleIdList.Count > 0)
                    {
                        if (this.handleIdList.Contains(chatsess))
                        {
                            var dbChatModel = LineChatItemList.Find(w => w.A_ZPK == chatsess);
                            if (dbChatModel != null)
                            {
                                //如果存在,则不用处理,只认文件头为删除
                                dbChatModel.IsDeleted = true;
                                dbChatModel.MsgModelList.Add(model);
                            }
                            else
                            {
                                this.CreateNewDelChatModel(model, chatsess);
                            }
                        }
                        else
                        {
                            this.CreateNewDelChatModel(model, chatsess);
                        }
                    }
                    else
                    {
                        this.CreateNewDelChatModel(model, chatsess);
                    }
                }

            }

        }

        /// <summary>
        /// Looks up the chat by A_ZPK once more. If it exists, the message is appended and the chat
        /// is flagged. Otherwise a new deleted chat is added, named from deleChatTimeSpan.
        /// </summary>
        private void CreateNewDelChatModel(LineMessageModel model, int chatsess)
        {
            LineChatModel itemDelChat = new LineChatModel();
            DateTime dt = Tools.ConvertHightToTime(this.deleChatTimeSpan);

            // The format has no separator between date and time, and dashes and colons are then
            // removed, so the name is a 14-digit yyyyMMddHHmmss string.
            string chatDate = dt.ToString("yyyy-MM-ddHH:mm:ss").Trim().Replace("-", "").Replace(":", "");
            var findDelChat = LineChatItemList.Find(c=>c.A_ZPK == chatsess);
            if (findDelChat != null)
            {
                findDelChat.IsDeleted = true;
                findDelChat.MsgModelList.Add(model);
            }
            else
            {
                itemDelChat.ZNAME = chatDate;
                itemDelChat.A_ZPK = model.ZChat;
                itemDelChat.MsgModelList.Add(model);
                itemDelChat.IsDeleted = true;
                LineChatItemList.Add(itemDelChat);
            }
           
        }

        #endregion

        #region 复原相关

        /// <summary>
        /// Always returns the default value of T.
        /// </summary>
        public override T QueryCompareSimplifyData<T>()
        {
            return default(T);
        }

        /// <summary>
        /// 查询开始表对应已删除相关列对应值
        /// </summary>
        /// <returns></returns>
        public override bool QueryCareTableModel()
        {
            LogMessager.WriteInfo("QueryCareTableModel method start.object:line");
            bool canAnalysis = true;
            if (this.OpenDBCon(this.dbPath, true))
            {
                List<string> careTableName = new List<string>();
                // These three names are ZMESSAGE columns; their indexes become careColumnArray for
                // the deleted-data scan.
                careTableName.Add("ZCHAT");
                careTableName.Add("ZTIMESTAMP");
                careTableName.Add("ZTEXT");
                this.tableName = "ZMESSAGE";
                //创建关心字段--->固定
                if (this.CreateCareColumn(careTableName))
                {
                    //开始列在表中对应的索引
                    List<string> careColumns = new List<string>();
                    careColumns.Add("Z_PK");
                    careColumns.Add("ZCHAT");
                    careColumns.Add("ZTIMESTAMP");
                    careColumns.Add("ZCONTENTTYPE");
                    careColumns.Add("ZREADCOUNT");
                    careColumns.Add("ZSENDSTATUS");
                    careColumns.Add("ZSENDER");
                    careColumns.Add("ZID");
                    careColumns.Add("ZMESSAGETYPE");
                    careColumns.Add("ZTEXT");
                    careColumns.Add("ZCONTENTMETADATA");
                    this.tableDelModels = this.QueryTableColumnIndex(careColumns, this.tableName);
                    if (this.tableDelModels == null || this.tableDelModels.Count == 0)
                    {
                        canAnalysis = false;
                    }
                }
                this.CloseDBCon(true);
                return canAnalysis;
            }
            return false;
        }

        /// <summary>
        /// 创建关心表
        /// </summary>
        /// <returns></returns>
        private bool CreateCareColumn(List<string> careColumn)
        {
            if (careColumn == null || careColumn.Count == 0)
            {
                return false;
            }
            List<TableModel> matchTableModel = this.QueryTableColumnIndex(careColumn, this.tableName);
            if (matchTableModel == null || matchTableModel.Count == 0)
            {
                return false;
            }
            List<int> cidIntList = new List<int>();
            foreach (var tbModel in matchTableModel)
            {
                cidIntList.Add(tbModel.Cid);
            }
            careColumnArray = cidIntList.ToArray();
            careLen = cidIntList.Count;
            return true;
        }

        #endregion




    }
}

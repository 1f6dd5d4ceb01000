using System.Collections.Generic;

namespace DataRecovery.DataCenter.DataBaseParse
{
    /// <summary>
    /// 聊天会话
    /// </summary>
    public class ChatSessionModel
    {
        private int _zpk;
        private int _sessionType;
        private int _unReadCount;
        private int _groupInfo;
        private int _lastMsgId;
        /// <summary>
        /// Dates in these models are kept as decimal, exactly as read from the source columns.
        /// </summary>
        private decimal _lastMessageDate;
        private bool _isDeleted;
        private string _contactNames = "";
        private string _contactJid = "";
        private string _chatName = "";
        private string _lastMsgText = "";
        private string _chatImage = "";
        private List<GroupInfoModel> _groupinfolList = new List<GroupInfoModel>();
        private List<GroupMemberModel> _groupmemberlList = new List<GroupMemberModel>();
        private List<WAMessageModel> _msgModelList = new List<WAMessageModel>();
        /// <summary>
        /// pk_id
        /// </summary>
        public int ZPK
        {
            set { _zpk = value; }
            get { return _zpk; }
        }
        /// <summary>
        /// 对话类型
        /// </summary>
        public int SessionType
        {
            set { _sessionType = value; }
            get { return _sessionType; }
        }
        /// <summary>
        /// 未读计数
        /// </summary>
        public int UnReadCount
        {
            set { _unReadCount = value; }
            get { return _unReadCount; }
        }
        /// <summary>
        /// 群组信息
        /// </summary>
        public int GroupInfo
        {
            set { _groupInfo = value; }
            get { return _groupInfo; }
        }
        /// <summary>
        /// 最后一条消息Id
        /// </summary>
        public int LastMsgId
        {
            set { _lastMsgId = value; }
            get { return _lastMsgId; }
        }
        /// <summary>
        /// 最后一条日期
        /// </summary>
        public decimal LastMessageDate
        {
            set { _lastMessageDate = value; }
            get { return _lastMessageDate; }
        }
        /// <summary>
        /// 联系人姓名
        /// </summary>
        public string ContactNames
        {
            set { _contactNames = value; }
            get { return _contactNames; }
        }
        /// <summary>
        /// 联系人JID
        /// </summary>
        public string ContactJid
        {
            set { _contactJid = value; }
            get { return _contactJid; }
        }
        /// <summary>
        /// 聊天名称
        /// </summary>
        public string ChatName
        {
            set { _chatName = value; }
            get { return _chatName; }
        }
        /// <summary>
        /// 最后一条消息内容
        /// </summary>
        public string LastMsgText
        {
            set { _lastMsgText = value; }
            get { return _lastMsgText; }
        }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }

            set
            {
                _isDeleted = value;
            }
        }

        /// <summary>
        /// 图片
        /// </summary>
        public string ChatImage
        {
            get
            {
                return _chatImage;
            }

            set
            {
                _chatImage = value;
            }
        }

        /// <summary>
        /// Settable list properties: assigning replaces the instance shared with any earlier reader
        /// of the list.
        /// </summary>
        public List<GroupInfoModel> GroupinfolList
        {
            get
            {
                return _groupinfolList;
            }

            set
            {
                _groupinfolList = value;
            }
        }

        public List<GroupMemberModel> GroupmemberlList
        {
            get
            {
                return _groupmemberlList;
            }

            set
            {
                _groupmemberlList = value;
            }
        }

        public List<WAMessageModel> MsgModelList
        {
            get
            {
                return _msgModelList;
            }

            set
            {
                _msgModelList = value;
            }
        }
    }

    /// <summary>
    /// A group record. ChatSession links it to a ChatSessionModel by that session's ZPK.
    /// </summary>
    public class GroupInfoModel
    {
        private int _zpk;
        private int _chatSession;
        private decimal _createGroupDate;
        private string _createGroupJid = "";
        private string _pictureId = "";
        private string _picturePath = "";

        public int ZPK { get => _zpk; set => _zpk = value; }
        public int ChatSession { get => _chatSession; set => _chatSession = value; }
        public decimal CreateGroupDate { get => _createGroupDate; set => _createGroupDate = value; }
        public string CreateGroupJid { get => _createGroupJid; set => _createGroupJid = value; }
        public string PictureId { get => _pictureId; set => _pictureId = value; }
        public string PicturePath { get => _picturePath; set => _picturePath = value; }
    }

    /// <summary>
    /// A group member record. IsAdmin is held as the raw int, not as a bool.
    /// </summary>
    public class GroupMemberModel
    {
        private int _zpk;
        private int _isAdmin;
        private int _chatSession;
        private string _contactName = "";
        private string _memberJid = "";

        public int ZPK { get => _zpk; set => _zpk = value; }
        public int IsAdmin { get => _isAdmin; set => _isAdmin = value; }
        public int ChatSession { get => _chatSession; set => _chatSession = value; }
        public string ContactName { get => _contactName; set => _contactName = value; }
        public string MemberJid { get => _memberJid; set => _memberJid = value; }
    }

    /// <summary>
    /// One message row. MsgStatus and MsgType keep raw codes; MessageType maps MsgType onto the
    /// enum.
    /// </summary>
    public class WAMessageModel
    {
        private int _zpk;
        private int _msgStatus;
        private int _msgType;
        private MessageTypeEnum _messageType;
        private int _chatSession;
        private int _isFromMe;
        private int _attachmentItem;
        private decimal _msgDate;
        private string _fromJID = "";
        private string _toJID = "";
        private string _pushName = "";
        private string _stanzaID = "";
        private string _msgText = "";
        private decimal _msgSentDate;
        private long _messageSize;
        private List<WAmessageAttachModel> _msgAttachList = new List<WAmessageAttachModel>();

        /// <summary>
        /// pk_id
        /// </summary>
        public int ZPK
        {
            get
            {
                return _zpk;
            }

            set
            {
                _zpk = value;
            }
        }
        /// <summary>
        /// 消息状态 0：未读 1：接收 2：发送成功 4/5：发送失败
        /// </summary>
        public int MsgStatus
        {
            get
            {
                return _msgStatus;
            }

            set
            {
                _msgStatus = value;
            }
        }
        /// <summary>
        /// 消息类型 0：text  1:图片 2：语音 3：视频 4：名片 5：位置 6：GIF图片
        /// </summary>
        public int MsgType
        {
            get
            {
                return _msgType;
            }

            set
            {
                _msgType = value;
            }
        }

        /// <summary>
        /// 消息类型转换
        /// </summary>
        public MessageTypeEnum MessageType
        {
            get
            {
                // Codes 0 to 6 are cast directly, so the enum's first seven members must keep
                // those values. Any code outside that range, for example 9 or -1, is reported as
                // File.
                if (MsgType > 6 || MsgType < 0)
                {
                    return MessageTypeEnum.File;
                }
                return (MessageTypeEnum)MsgType;
            }
        }
        /// <summary>
        /// 对话框标识
        /// </summary>
        public int ChatSession
        {
            get
            {
                return _chatSession;
            }

            set
            {
                _chatSession = value;
            }
        }
        /// <summary>
        /// 是否发出 1：发出 0：接收
        /// </summary>
        public int IsFromMe
        {
            get
            {
                return _isFromMe;
            }

            set
            {
                _isFromMe = value;
            }
        }
        /// <summary>
        /// 附件id
        /// </summary>
        public int AttachmentItem
        {
            get
            {
                return _attachmentItem;
            }

            set
            {
                _attachmentItem = value;
            }
        }
        /// <summary>
        /// 发送信息的日期
        /// </summary>
        public decimal MsgDate
        {
            get
            {
                return _msgDate;
            }

            set
            {
                _msgDate = value;
            }
        }
        /// <summary>
        /// 发送者JID(不常用)
        /// </summary>
        public string FromJID
        {
            get
            {
                return _fromJID;
            }

            set
            {
                _fromJID = value;
            }
        }
        /// <summary>
        /// 接收者JID(不常用)
        /// </summary>
        public string ToJID
        {
            get
            {
                return _toJID;
            }

            set
            {
                _toJID = value;
            }
        }
        /// <summary>
        /// 发送人昵称(不常用)
        /// </summary>
        public string PushName
        {
            get
            {
                return _pushName;
            }

            set
            {
                _pushName = value;
            }
        }
        /// <summary>
        /// StanzaID
        /// </summary>
        public string StanzaID
        {
            get
            {
                return _stanzaID;
            }

            set
            {
                _stanzaID = value;
            }
        }
        /// <summary>
        /// 消息内容（纯文本）
        /// </summary>
        public string MsgText
        {
            get
            {
                return _msgText;
            }

            set
            {
                _msgText = value;
            }
        }
        /// <summary>
        /// 发送信息的日期
        /// </summary>
        public decimal MsgSentDate
        {
            get
            {
                return _msgSentDate;
            }

            set
            {
                _msgSentDate = value;
            }
        }
        /// <summary>
        /// 消息大小
        /// </summary>
        public long MessageSize
        {
            get
            {
                return _messageSize;
            }

            set
            {
                _messageSize = value;
            }
        }
        /// <summary>
        /// 附件实体
        /// </summary>
        public List<WAmessageAttachModel> MsgAttachList
        {
            get
            {
                return _msgAttachList;
            }
            set
            {
                _msgAttachList = value;
            }
        }

        /// <summary>
        /// 获取本消息的附件
        /// </summary>
        /// <returns></returns>

        public WAmessageAttachModel GetMsgAttachmentItem()
        {
            // Returns the first attachment whose AttachMsgId equals this message's ZPK. It returns
            // null when the list is empty or when no attachment matches, and it throws if the list
            // has been set to null.
            if (MsgAttachList.Count > 0)
            {
                return MsgAttachList.Find(a => a.AttachMsgId == ZPK);
            }
            return null;
        }



    }

    /// <summary>
    /// An attachment row. AttachMsgId is the foreign key matched against WAMessageModel.ZPK.
    /// </summary>
    public class WAmessageAttachModel
    {
        private int _attachZpk;
        private int _attachType;
        private int _attachMsgId;
        private string _attachLocalPath = "";
        private string _attachUrl = "";
        private string _attachTitle = "";
        private string _attachRemark = "";
        private string _attachVcardName = "";
        private string _attachVcardString = "";
        private string _attachThumbPath = "";
        /// <summary>
        /// RealPath and RealAttachLocalPath start empty and are not filled by this class; an empty
        /// value means no local file has been assigned.
        /// </summary>
        private string _realPath = "";
        private string _realAttachLocalPath = "";
        private int _attachFileSize;
        /// <summary>
        /// 主键
        /// </summary>
        public int AttachZpk
        {
            get
            {
                return _attachZpk;
            }

            set
            {
                _attachZpk = value;
            }
        }
        /// <summary>
        /// 文件类型(音频/视频，图片，谷歌位置，名片)
        /// </summary>
        public int AttachType
        {
            get
            {
                return _attachType;
            }

            set
            {
                _attachType = value;
            }
        }
        /// <summary>
        /// 消息Id（外键）
        /// </summary>
        public int AttachMsgId
        {
            get
            {
                return _attachMsgId;
            }

            set
            {
                _attachMsgId = value;
            }
        }
        /// <summary>
        /// 本地资源路径
        /// </summary>
        public string AttachLocalPath
        {
            get
            {
                return _attachLocalPath;
            }

            set
            {
                _attachLocalPath = value;
            }
        }
        public string AttachUrl
        {
            get
            {
                return _attachUrl;
            }

            set
            {
                _attachUrl = value;
            }
        }
        public string AttachTitle
        {
            get
            {
                return _attachTitle;
            }

            set
            {
                _attachTitle = value;
            }
        }
        public string AttachRemark
        {
            get
            {
                return _attachRemark;
            }

            set
            {
                _attachRemark = value;
            }
        }
        public string AttachVcardName
        {
            get
            {
                return _attachVcardName;
            }

            set
            {
                _attachVcardName = value;
            }
        }

        public string AttachVcardString
        {
            get
            {
                return _attachVcardString;
            }

            set
            {
                _attachVcardString = value;
            }
        }

        public string AttachThumbPath
        {
            get
            {
                return _attachThumbPath;
            }

            set
            {
                _attachThumbPath = value;
            }
        }

        public string RealPath
        {
            get
            {
                return _realPath;
            }

            set
            {
                _realPath = value;
            }
        }

        public string RealAttachLocalPath
        {
            get
            {
                return _realAttachLocalPath;
            }

            set
            {
                _realAttachLocalPath = value;
            }
        }

        public int AttachFileSize
        {
            get
            {
                return _attachFileSize;
            }

            set
            {
                _attachFileSize = value;
            }
        }
    }
}

/*
 * Plain data holders for chat records: group members, messages and message attachments. A message
 * points to its session through the integer ChatSession. An attachment points back to its message
 * through AttachMsgId. GetMsgAttachmentItem matches that key against the message's ZPK within the
 * message's own attachment list. Every string field starts as "" and the attachment list starts
 * empty, so a fresh model has no null members.
 */
using System.Collections.Generic;

namespace DataRecovery.DataCenter.DataBaseParse
{
    /// <summary>
    /// One group membership row; ChatSession holds the integer key of the session the member
    /// belongs to.
    /// </summary>
    public class GroupMemberModel
    {
        private int _zpk;
        private int _isAdmin;
        private int _chatSession;
        private string _contactName = "";
        private string _memberJid = "";

        public int ZPK { get => _zpk; set => _zpk = value; }
        /// <summary>
        /// IsAdmin is kept as an int rather than a bool, so callers compare it to numeric codes.
        /// </summary>
        public int IsAdmin { get => _isAdmin; set => _isAdmin = value; }
        public int ChatSession { get => _chatSession; set => _chatSession = value; }
        public string ContactName { get => _contactName; set => _contactName = value; }
        public string MemberJid { get => _memberJid; set => _memberJid = value; }
    }

    /// <summary>
    /// One message row; MsgType holds the raw numeric code and MessageType maps it onto the enum.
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
        /// <summary>
        /// Dates are held as decimal, unconverted, so callers must apply whatever epoch and units
        /// the source uses.
        /// </summary>
        private decimal _msgDate;
        private string _fromJID = "";
        private string _toJID = "";
        private string _pushName = "";
        private string _stanzaID = "";
        private string _msgText = "";
        private decimal _msgSentDate;
        /// <summary>
        /// MessageSize is a long, while the attachment's AttachFileSize is an int.
        /// </summary>
        private long _messageSize;
        /// <summary>
        /// Starts as an empty list, so Count can be read before anything is assigned.
        /// </summary>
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
                // Codes 0 through 6 are cast straight to the enum member with that numeric value,
                // e.g. 2 becomes (MessageTypeEnum)2. Any other code, such as 7 or -1, maps to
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
            // The getter returns the stored list itself, so callers can add attachments to it
            // directly without calling this setter.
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
            // An empty list returns null without searching. Otherwise the first attachment whose
            // AttachMsgId equals this message's ZPK is returned, or null if none matches; later
            // duplicates are ignored.
            if (MsgAttachList.Count > 0)
            {
                return MsgAttachList.Find(a => a.AttachMsgId == ZPK);
            }
            return null;
        }



    }

    /// <summary>
    /// One attachment row; AttachMsgId is the key that GetMsgAttachmentItem compares with a
    /// message's ZPK.
    /// </summary>
    public class WAmessageAttachModel
    {
        private int _attachZpk;
        /// <summary>
        /// Kept as the raw integer code; nothing in this class maps it to a named kind.
        /// </summary>
        private int _attachType;
        private int _attachMsgId;
        private string _attachLocalPath = "";
        private string _attachUrl = "";
        private string _attachTitle = "";
        private string _attachRemark = "";
        private string _attachVcardName = "";
        private string _attachVcardString = "";
        private string _attachThumbPath = "";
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

        /// <summary>
        /// RealPath and RealAttachLocalPath are separate from AttachLocalPath and AttachThumbPath
        /// and are only stored here; nothing in this class fills them.
        /// </summary>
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

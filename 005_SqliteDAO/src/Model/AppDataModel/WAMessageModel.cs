/*
 * Represents one chat message row, tagging most properties with PropertyMapping names that match
 * their columns and carrying attachment rows in MsgAttachList. MessageType turns the raw MsgType
 * integer into the enum, folding values outside 0 to 6 into File. GetMsgAttachmentItem picks the
 * attachment whose message key equals this message's ZPK. The date fields are decimals kept as
 * read; nothing here converts them.
 */
using System.Collections.Generic;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// WhatsAPP message
    /// </summary>
    public class WAMessageModel : DataBaseModel
    {
        /// <summary>
        /// Carries no PropertyMapping attribute; GetMsgAttachmentItem matches attachments against
        /// this value.
        /// </summary>
        private int _zpk;
        /// <summary>
        /// ZPK
        /// </summary>
        public int ZPK
        {
            get { return _zpk; }
            set { _zpk = value; }
        }

        private int _msgStatus;
        /// <summary>
        /// ZMESSAGESTATUS
        /// </summary>
        [PropertyMapping(MatchName = "ZMESSAGESTATUS")]
        public int MsgStatus
        {
            get { return _msgStatus; }
            set { _msgStatus = value; }
        }

        private int _msgType;
        /// <summary>
        /// ZMESSAGETYPE
        /// </summary>
        [PropertyMapping(MatchName = "ZMESSAGETYPE")]
        public int MsgType
        {
            get { return _msgType;}
            set { _msgType = value;}
        }

        private MessageTypeEnum _messageType;
        /// <summary>
        /// MsgType 转换后对应的类型
        /// </summary>
        public MessageTypeEnum MessageType
        {
            // Recomputed from MsgType on each read: values 0 to 6 are cast straight to the enum,
            // so 3 gives (MessageTypeEnum)3, while anything else, such as 9 or -1, gives File.
            get {
                if (MsgType > 6 || MsgType < 0)
                    return MessageTypeEnum.File;
                return (MessageTypeEnum)MsgType; }
        }

        private int _chatSession;
        /// <summary>
        /// ZCHATSESSION
        /// </summary>
        [PropertyMapping(MatchName = "ZCHATSESSION")]
        public int ChatSession
        {
            get { return _chatSession; }
            set { _chatSession = value; }
        }

        /// <summary>
        /// Kept as the raw integer from the mapped column; this class does not treat it as a
        /// boolean.
        /// </summary>
        private int _isFromMe;
        [PropertyMapping(MatchName = "ZISFROMME")]
        public int IsFromMe
        {
            get { return _isFromMe; }
            set { _isFromMe = value; }
        }

        private int _attachmentItem;
        /// <summary>
        /// 外键关联WAMessageAttach的主键
        /// </summary>
        public int AttachmentItem
        {
            get { return _attachmentItem; }
            set { _attachmentItem = value; }
        }

        /// <summary>
        /// Held as a decimal exactly as read; no conversion to a date happens here.
        /// </summary>
        private decimal _msgDate;
        /// <summary>
        /// ZMESSAGEDATE
        /// </summary>
        [PropertyMapping(MatchName="ZMESSAGEDATE")]
        public decimal MsgDate
        {
            get { return _msgDate; }
            set { _msgDate = value; }
        }

        private string _fromJID = "";
        /// <summary>
        /// ZFROMJID
        /// </summary>
        [PropertyMapping(MatchName = "ZFROMJID")]
        public string FromJID
        {
            get { return _fromJID; }
            set { _fromJID = value; }
        }

        private string _toJID = "";
        /// <summary>
        /// ZTOJID
        /// </summary>
        [PropertyMapping(MatchName = "ZTOJID")]
        public string ToJID
        {
            get { return _toJID; }
            set { _toJID = value; }
        }

        private string _pushName = "";
        /// <summary>
        /// ZPUSHNAME
        /// </summary>
        [PropertyMapping(MatchName="ZPUSHNAME")]
        public string PushName
        {
            get { return _pushName; }
            set { _pushName = value; }
        }

        private string _stanzaID = "";
        /// <summary>
        /// ZSTANZAID
        /// </summary>
        [PropertyMapping(MatchName = "ZSTANZAID")]
        public string StanzaID
        {
            get { return _stanzaID; }
            set { _stanzaID = value; }
        }

        private string _msgText = "";
        /// <summary>
        /// ZTEXT
        /// </summary>
        [PropertyMapping(MatchName="ZTEXT")]
        public string MsgText
        {
            get { return _msgText; }
            set { _msgText = value; }
        }

        private decimal _msgSentDate;
        /// <summary>
        /// 消息的发送时间，消息的发送状态为发送(5)的情况下，用这个时间来排序，消息才是正确的发送时间。
        /// 消息的发送状态为接收(7)的情况下，用这个时间来排序，不是消息的发送时间。
        /// v3
        /// </summary>
        public decimal MsgSentDate
        {
            get { return _msgSentDate; }
            set { _msgSentDate = value; }
        }

        private long _messageSize;
        /// <summary>
        /// 附件大小
        /// </summary>
        public long MessageSize
        {
            get { return _messageSize; }
            set { _messageSize = value; }
        }

        /// <summary>
        /// Starts as an empty list; it must stay non-null, because GetMsgAttachmentItem reads Count
        /// without a null check.
        /// </summary>
        private List<WAmessageAttachModel> _msgAttachList = new List<WAmessageAttachModel>();
        /// <summary>
        /// 消息对应的附件集合
        /// </summary>
        public List<WAmessageAttachModel> MsgAttachList
        {
            get { return _msgAttachList; }
            set { _msgAttachList = value; }
        }

        /// <summary>
        /// 获取消息附件信息
        /// </summary>
        /// <returns></returns>
        public WAmessageAttachModel GetMsgAttachmentItem()
        {
            // Returns the first attachment whose AttachMsgId equals this ZPK, or null when the
            // list is empty or nothing matches; with ZPK 42 and attachments for messages 41 and
            // 42, the one for 42 is returned.
            if (MsgAttachList.Count>0)
            {
                WAmessageAttachModel attachModel = MsgAttachList.Find(a => a.AttachMsgId == this.ZPK);
                return attachModel;
            }
            return null;
        }
    }
}

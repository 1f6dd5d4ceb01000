/*
 * Holds one chat session: its scalar fields plus three lists for its group info rows, group
 * members and messages. Each list starts empty and non-null. GroupInfoModel is defined here as
 * well. GroupMemberModel and WAMessageModel come from the same namespace name used by the message
 * models. There is no logic: callers fill the lists and link rows by their integer keys.
 */
using System.Collections.Generic;
using SqliteDAO.Model.AppDataModel;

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
        /// <summary>
        /// GroupInfo is a single integer stored apart from GroupinfolList; nothing here keeps the
        /// two consistent.
        /// </summary>
        private int _groupInfo;
        /// <summary>
        /// LastMsgId, LastMessageDate and LastMsgText are stored values, not derived from
        /// MsgModelList, so they can differ from the list contents.
        /// </summary>
        private int _lastMsgId;
        /// <summary>
        /// Decimal like WAMessageModel.MsgDate, so both dates compare directly without conversion.
        /// </summary>
        private decimal _lastMessageDate;
        /// <summary>
        /// False until set, so a new session counts as not deleted.
        /// </summary>
        private bool _isDeleted;
        private string _contactNames = "";
        private string _contactJid = "";
        private string _chatName = "";
        private string _lastMsgText = "";
        private string _chatImage = "";
        /// <summary>
        /// The three lists start empty so callers can add to them at once; assigning through a
        /// setter replaces the list reference.
        /// </summary>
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
    /// One group info row, linked to its session through the integer ChatSession.
    /// </summary>
    public class GroupInfoModel
    {
        private int _zpk;
        private int _chatSession;
        /// <summary>
        /// The creation date is decimal like the other dates, and it is left unconverted.
        /// </summary>
        private decimal _createGroupDate;
        private string _createGroupJid = "";
        /// <summary>
        /// PictureId and PicturePath are independent strings; nothing here derives one from the
        /// other.
        /// </summary>
        private string _pictureId = "";
        private string _picturePath = "";

        public int ZPK { get => _zpk; set => _zpk = value; }
        public int ChatSession { get => _chatSession; set => _chatSession = value; }
        public decimal CreateGroupDate { get => _createGroupDate; set => _createGroupDate = value; }
        public string CreateGroupJid { get => _createGroupJid; set => _createGroupJid = value; }
        public string PictureId { get => _pictureId; set => _pictureId = value; }
        public string PicturePath { get => _picturePath; set => _picturePath = value; }
    }
}

/*
 * Plain data classes that hold a recovered message thread as a tree. An SMSChatModel carries the
 * contact and chat identity and its messages in MsgModelList. Each MessageModel can carry an
 * AttachmentList of AttachmentModel entries, and each AttachmentModel keeps an AttachDetailList of
 * AttachDetailModel file records. Every member is a field-backed property with no validation or
 * change notification, so the classes only store what callers assign. Most strings start empty,
 * but ChatIdentifier, FileName, UtiName and MimeType start null, as do AttachmentInfoDic and
 * AttachmentList, so readers must check those before use.
 */
using System;
using SqliteDAO.Model;
using System.Collections.Generic;

namespace BackupProject.DataCenter
{
    /// <summary>
    /// Root of one chat: name parts and handle data for the contact, chat identifiers, a
    /// deleted-data flag and the chat's messages.
    /// </summary>
    public class SMSChatModel
    {
        private string _contactName = "";
        public string ContactName
        {
            get { return _contactName; }
            set { _contactName = value; }
        }

        /// <summary>
        /// Defaults to false and is not computed from MsgModelList or any other member.
        /// </summary>
        private bool _isDeleteData;
        public bool IsDeleteData
        {
            get { return _isDeleteData; }
            set { _isDeleteData = value; }
        }

        private string _firstName = "";
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        private string _lastName = "";
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        private string _middName = "";
        public string MiddName
        {
            get { return _middName; }
            set { _middName = value; }
        }

        /// <summary>
        /// Kept as a raw long with no text form beside it, and nothing here keeps it in step with
        /// the MsgDate values in MsgModelList.
        /// </summary>
        private long _lastMsgDate;
        public long LastMsgDate
        {
            get { return _lastMsgDate; }
            set { _lastMsgDate = value; }
        }

        /// <summary>
        /// Starts at -1, whereas MessageModel.RowId and AttachmentModel.RowID start at 0, so a test
        /// for an unassigned chat row must compare against -1.
        /// </summary>
        private int _rowId = -1;
        public int RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }

        private string _chatGuid = "";
        public string ChatGuid
        {
            get { return _chatGuid; }
            set { _chatGuid = value; }
        }

        /// <summary>
        /// A string here, while MessageModel.HandleId is an int, so comparing the two needs a
        /// conversion.
        /// </summary>
        private string _handleId = "";
        public string HandleId
        {
            get { return _handleId; }
            set { _handleId = value; }
        }

        private string _handleService = "";
        public string HandleService
        {
            get { return _handleService; }
            set { _handleService = value; }
        }

        /// <summary>
        /// Unlike the other strings in this class it has no initializer and starts as null.
        /// </summary>
        private string _chatIdentifier;
        public string ChatIdentifier
        {
            get { return _chatIdentifier; }
            set { _chatIdentifier = value; }
        }

        /// <summary>
        /// Created empty so a new chat can take messages at once. The setter replaces the whole
        /// list, and assigning null makes a later foreach over MsgModelList throw.
        /// </summary>
        private List<MessageModel> _msgModelList = new List<MessageModel>();
        public List<MessageModel> MsgModelList
        {
            get { return _msgModelList; }
            set { _msgModelList = value; }
        }

    }

    public class MessageModel
    {
        private int _rowId;
        public int RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }

        private string _msgText = "";
        public string MsgText
        {
            get { return _msgText; }
            set { _msgText = value; }
        }

        private int _handleId;
        public int HandleId
        {
            get { return _handleId; }
            set { _handleId = value; }
        }

        private string _subject = "";
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        /// <summary>
        /// Nullable, unlike the long MsgDate and MsgReadDate, so an unset value reads as null
        /// instead of 0.
        /// </summary>
        private DateTime? _groupMsgDate = null;
        public DateTime? GroupMsgDate
        {
            get { return _groupMsgDate; }
            set { _groupMsgDate = value; }
        }

        /// <summary>
        /// Raw numeric date. MsgDateText is a separate field that is not derived from it, so code
        /// that changes one must update the other itself.
        /// </summary>
        private long _msgDate;
        public long MsgDate
        {
            get { return _msgDate; }
            set { _msgDate = value; }
        }

        private long _msgReadDate;
        public long MsgReadDate
        {
            get { return _msgReadDate; }
            set { _msgReadDate = value; }
        }

        private bool _isTextMedia;
        public bool IsTextMedia
        {
            get { return _isTextMedia; }
            set { _isTextMedia = value; }
        }

        private bool _isDelivered;
        public bool IsDelivered
        {
            get { return _isDelivered; }
            set { _isDelivered = value; }
        }

        private bool _isFinished;
        public bool IsFinished
        {
            get { return _isFinished; }
            set { _isFinished = value; }
        }

        private bool _isAttachments;
        public bool IsAttachments
        {
            get { return _isAttachments; }
            set { _isAttachments = value; }
        }

        private string _msgDateText = "";
        public string MsgDateText
        {
            get { return _msgDateText; }
            set { _msgDateText = value; }
        }

        private string _msgReadDateText = "";
        public string MsgReadDateText
        {
            get { return _msgReadDateText; }
            set { _msgReadDateText = value; }
        }

        private bool _isRead;
        public bool IsRead
        {
            get { return _isRead; }
            set { _isRead = value; }
        }

        private bool _isSent;
        public bool IsSent
        {
            get { return _isSent; }
            set { _isSent = value; }
        }

        /// <summary>
        /// Starts null. Values are stored as object, so each read needs a cast back to the type
        /// that was put in.
        /// </summary>
        private Dictionary<string, object> _attachmentInfoDic;
        public Dictionary<string, object> AttachmentInfoDic
        {
            get { return _attachmentInfoDic; }
            set { _attachmentInfoDic = value; }
        }

        private long _madridDateRead;
        public long MadridDateRead
        {
            get { return _madridDateRead; }
            set { _madridDateRead = value; }
        }

        private long _madridDateDelivered;
        public long MadridDateDelivered
        {
            get { return _madridDateDelivered; }
            set { _madridDateDelivered = value; }
        }

        /// <summary>
        /// Starts null, unlike MsgModelList and AttachDetailList, so a message can have no
        /// attachment list at all rather than an empty one.
        /// </summary>
        private List<AttachmentModel> _attachmentList;
        public List<AttachmentModel> AttachmentList
        {
            get { return _attachmentList; }
            set { _attachmentList = value; }
        }

    }

    /// <summary>
    /// Holds no reference to its MessageModel; MsgID is its only field that points to a message.
    /// </summary>
    public class AttachmentModel
    {
        private int _msgID;
        public int MsgID
        {
            get { return _msgID; }
            set { _msgID = value; }
        }

        private int _rowID;
        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; }
        }

        private string _attGUID = "";
        public string AttGUID
        {
            get { return _attGUID; }
            set { _attGUID = value; }
        }

        private long _createDate;
        public long CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }

        private string _createDateText = ""; 
        public string CreateDateText
        {
            get { return _createDateText; }
            set { _createDateText = value; }
        }

        private long _startDate;
        public long StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        /// <summary>
        /// FileName, UtiName and MimeType have no initializer and start null, unlike AttGUID and
        /// CreateDateText.
        /// </summary>
        private string _fileName;
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        private string _utiName;
        public string UtiName
        {
            get { return _utiName; }
            set { _utiName = value; }
        }

        private string _mimeType;
        public string MimeType
        {
            get { return _mimeType; }
            set { _mimeType = value; }
        }

        /// <summary>
        /// Stored as a bare int; no enum or range check is applied here.
        /// </summary>
        private int _transferState;
        public int TransferState
        {
            get { return _transferState; }
            set { _transferState = value; }
        }

        private bool _isOutgoing;
        public bool IsOutgoing
        {
            get { return _isOutgoing; }
            set { _isOutgoing = value; }
        }

        /// <summary>
        /// Created empty. The setter replaces the whole list rather than merging entries.
        /// </summary>
        private List<AttachDetailModel> _attachDetailList = new List<AttachDetailModel>();
        public List<AttachDetailModel> AttachDetailList
        {
            get { return _attachDetailList; }
            set { _attachDetailList = value; }
        }

    }

    /// <summary>
    /// File-level record for an attachment: name, size, attachment path, cache path, menu type and
    /// a preview-image flag. All of its strings start empty.
    /// </summary>
    public class AttachDetailModel
    {
        private bool _isPerviewImage;
        public bool IsPerviewImage
        {
            get { return _isPerviewImage; }
            set { _isPerviewImage = value; }
        }
        private string _fileName = "";
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        private long _fileSize;
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        private string _attachFilePath = "";
        public string AttachFilePath
        {
            get { return _attachFilePath; }
            set { _attachFilePath = value; }
        }

        private string _attCachePath = "";
        public string AttCachePath
        {
            get { return _attCachePath; }
            set { _attCachePath = value; }
        }

        /// <summary>
        /// Defaults to AttachmentType.File, so a record whose kind is never set reads as a file.
        /// </summary>
        private AttachmentType _attachmentMenu = AttachmentType.File;
        public AttachmentType AttachmentMenu
        {
            get { return _attachmentMenu; }
            set { _attachmentMenu = value; }
        }

        private string _backFileName = "";
        public string BackFileName
        {
            get { return _backFileName; }
            set { _backFileName = value; }
        }

    }

}

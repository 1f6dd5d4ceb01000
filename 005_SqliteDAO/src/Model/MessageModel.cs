/*
 * Data holder for one message: address, text, subject, several timestamps kept both as raw numbers
 * and as display strings, delivery and read flags, and attachment data. It has no logic, and every
 * property reads and writes its own field. Consistency between related values, such as MsgDate and
 * its text forms, therefore depends on the code that fills it. Instances are collected in
 * SMSChatModel.MsgModelList.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model {
    public class MessageModel {

        private string _phoneNumber = "";
        private string _shotDateTime = "";
        private string _sendDateTime = "";
        /// <summary>
        /// Nullable selection flag that starts true; null is a third allowed value.
        /// </summary>
        private bool? _isSelected = true;
        private int _rowId;
        private string _msgText = "";
        private int _handleId;
        private string _subject = "";
        /// <summary>
        /// Null until set. Unlike MsgDate and MsgReadDate, which are raw long values, this holds a
        /// DateTime.
        /// </summary>
        private DateTime? _groupMsgDate;
        /// <summary>
        /// Raw numeric timestamp; MsgDateStr and MsgDateText are separate strings and are not
        /// derived from it here.
        /// </summary>
        private long _msgDate;
        private string _msgDateStr = "";
        private long _msgReadDate;
        private long _textMsgSize;
        private string _msgDateText = "";
        private string _msgReadDateText = "";
        private bool _isTextMedia;
        /// <summary>
        /// Status flags are ints, not bools: IsDelivered, IsFinished and IsRead start at 1, while
        /// IsSent and IsFromMe start at 0 until set.
        /// </summary>
        private int _isDelivered = 1;
        private int _isFinished = 1;
        private bool _isAttachments;
        private int _isRead = 1;
        private int _isSent;
        private string _service = "";
        private int _isFromMe;
        /// <summary>
        /// CacheRoomNames, AttributedBody and AttachmentInfoDic have no initializer and stay null
        /// until assigned, unlike the string fields above that start empty.
        /// </summary>
        private string _cacheRoomNames;
        private byte[] _attributedBody;
        private bool _isDeleteData;
        private Dictionary<string, object> _attachmentInfoDic;
        /// <summary>
        /// A long stored apart from the int IsDelivered flag; nothing here links the two.
        /// </summary>
        private long _madridDateDelivered;
        private string _madridHandle = "";
        private string _address = "";
        /// <summary>
        /// Null until assigned, unlike the lists in SMSChatModel that start empty, so callers must
        /// check for null before iterating.
        /// </summary>
        private List<AttachmentModel> _attachmentList;

        public string PhoneNumber {
            get { return _phoneNumber; }
            set { _phoneNumber = value; }
        }

        public string ShotDateTime {
            get { return _shotDateTime; }
            set { _shotDateTime = value; }
        }

        public string SendDateTime {
            get { return _sendDateTime; }
            set { _sendDateTime = value; }
        }

        public bool? IsSelected {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        public int RowId {
            get { return _rowId; }
            set { _rowId = value; }
        }

        public string MsgText {
            get { return _msgText; }
            set { _msgText = value; }
        }

        public int HandleId {
            get { return _handleId; }
            set { _handleId = value; }
        }

        public string Subject {
            get { return _subject; }
            set { _subject = value; }
        }

        public DateTime? GroupMsgDate {
            get { return _groupMsgDate; }
            set { _groupMsgDate = value; }
        }

        public long MsgDate {
            get { return _msgDate; }
            set { _msgDate = value; }
        }

        public string MsgDateStr {
            get { return _msgDateStr; }
            set { _msgDateStr = value; }
        }

        public long MsgReadDate {
            get { return _msgReadDate; }
            set { _msgReadDate = value; }
        }

        public long TextMsgSize {
            get { return _textMsgSize; }
            set { _textMsgSize = value; }
        }

        public string MsgDateText {
            get { return _msgDateText; }
            set { _msgDateText = value; }
        }

        public string MsgReadDateText {
            get { return _msgReadDateText; }
            set { _msgReadDateText = value; }
        }

        public bool IsTextMedia {
            get { return _isTextMedia; }
            set { _isTextMedia = value; }
        }

        public int IsDelivered {
            get { return _isDelivered; }
            set { _isDelivered = value; }
        }

        public int IsFinished {
            get { return _isFinished; }
            set { _isFinished = value; }
        }

        public bool IsAttachments {
            get { return _isAttachments; }
            set { _isAttachments = value; }
        }

        public int IsRead {
            get { return _isRead; }
            set { _isRead = value; }
        }

        public int IsSent {
            get { return _isSent; }
            set { _isSent = value; }
        }

        public string Service {
            get { return _service; }
            set { _service = value; }
        }

        public int IsFromMe {
            get { return _isFromMe; }
            set { _isFromMe = value; }
        }

        public string CacheRoomNames {
            get { return _cacheRoomNames; }
            set { _cacheRoomNames = value; }
        }

        public byte[] AttributedBody {
            get { return _attributedBody; }
            set { _attributedBody = value; }
        }

        public bool IsDeleteData {
            get { return _isDeleteData; }
            set { _isDeleteData = value; }
        }

        public Dictionary<string, object> AttachmentInfoDic {
            get { return _attachmentInfoDic; }
            set { _attachmentInfoDic = value; }
        }

        public long MadridDateDelivered {
            get { return _madridDateDelivered; }
            set { _madridDateDelivered = value; }
        }

        public string MadridHandle {
            get { return _madridHandle; }
            set { _madridHandle = value; }
        }

        public string Address {
            get { return _address; }
            set { _address = value; }
        }
        /// <summary>
        /// Returns the stored list reference as is; no list is created on read.
        /// </summary>
        public List<AttachmentModel> AttachmentList {
            get {
                return _attachmentList;
            }
            set { _attachmentList = value; }
        }
    }
}

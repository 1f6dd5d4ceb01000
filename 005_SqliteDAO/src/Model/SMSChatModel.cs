/*
 * Data holder for one chat thread built on DataBaseModel: contact names, row ids, chat and handle
 * identifiers, participants and addresses, the thread's messages as MessageModel objects, and
 * selection and type flags. Collections start as empty lists, so they can be appended to without a
 * null check, while byte arrays and a few strings stay null until set. Every property is a plain
 * field-backed accessor with no derived logic.
 */
using System.Collections.Generic;
using ToolsBag;

namespace SqliteDAO.Model {
    public class SMSChatModel : DataBaseModel {

        private string _contactName = "";
        /// <summary>
        /// Nullable bool that starts as false rather than null.
        /// </summary>
        private bool? _isGroupMsg = new bool?(false);
        private string _firstName = "";
        private string _lastName = "";
        private string _middName = "";
        /// <summary>
        /// Starts true, as IsSMS below does.
        /// </summary>
        private bool _isNewDate = true;
        /// <summary>
        /// Long timestamp that reads 0 until set.
        /// </summary>
        private long _lastMsgDate = 0;
        /// <summary>
        /// RowId, iMessageRowRowId and ChatStyle start at -1 instead of 0, while GroupId starts at
        /// 0.
        /// </summary>
        private int _rowId = -1;
        /// <summary>
        /// Backs the property named iMessageRowRowId.
        /// </summary>
        private int _iMessageRowId = -1;
        private int _groupId;
        private string _chatGuid = "";
        private string _handleId = "";
        private string _handleService = "";
        private string _accountLogin = "";
        /// <summary>
        /// CacheRoomNames, ImageBytes, ChatIdentifier and Participants have no initializer and stay
        /// null until assigned; the other strings start empty.
        /// </summary>
        private string _cacheRoomNames;
        private byte[] _imageBytes;
        private string _chatIdentifier;
        private int _chatStyle = -1;
        /// <summary>
        /// AddressList, MsgModelList and ConcateList start as empty lists. Their setters replace
        /// the list object, so a reference taken earlier no longer reflects the model after a set.
        /// </summary>
        private List<string> _addressList = new List<string>();
        /// <summary>
        /// Raw bytes kept apart from AddressList; nothing here derives one from the other.
        /// </summary>
        private byte[] _participants;
        private string _country = "";
        /// <summary>
        /// The message list lives here, while MessageModel holds no reference back to its chat.
        /// </summary>
        private List<MessageModel> _msgModelList = new List<MessageModel>();
        /// <summary>
        /// Nullable selection state that starts true.
        /// </summary>
        private bool? _isSelected = true;
        private bool _isSMS = true;
        private List<string> _concateList = new List<string>();

        public bool? IsGroupMsg {
            get { return _isGroupMsg; }
            set { _isGroupMsg = value; }
        }

        public string ContactName {
            get { return _contactName; }
            set { _contactName = value; }
        }

        public string FirstName {
            get { return _firstName; }
            set { _firstName = value; }
        }

        public string LastName {
            get { return _lastName; }
            set { _lastName = value; }
        }

        public string MiddName {
            get { return _middName; }
            set { _middName = value; }
        }

        public bool IsNewDate {
            get { return _isNewDate; }
            set { _isNewDate = value; }
        }

        public long LastMsgDate {
            get { return _lastMsgDate; }
            set { _lastMsgDate = value; }
        }

        public int RowId {
            get { return _rowId; }
            set { _rowId = value; }
        }

        public int iMessageRowRowId {
            get { return _iMessageRowId; }
            set { _iMessageRowId = value; }
        }

        public int GroupId {
            get { return _groupId; }
            set { _groupId = value; }
        }

        public string ChatGuid {
            get { return _chatGuid; }
            set { _chatGuid = value; }
        }

        public string HandleId {
            get { return _handleId; }
            set { _handleId = value; }
        }

        public string HandleService {
            get { return _handleService; }
            set { _handleService = value; }
        }

        public string AccountLogin {
            get { return _accountLogin; }
            set { _accountLogin = value; }
        }

        public string CacheRoomNames {
            get { return _cacheRoomNames; }
            set { _cacheRoomNames = value; }
        }

        public byte[] ImageBytes {
            get { return _imageBytes; }
            set { _imageBytes = value; }
        }

        public string ChatIdentifier {
            get { return _chatIdentifier; }
            set { _chatIdentifier = value; }
        }

        public int ChatStyle {
            get { return _chatStyle; }
            set { _chatStyle = value; }
        }

        public List<string> AddressList {
            get { return _addressList; }
            set { _addressList = value; }
        }

        public byte[] Participants {
            get { return _participants; }
            set { _participants = value; }
        }

        public string Country {
            get { return _country; }
            set { _country = value; }
        }

        public List<MessageModel> MsgModelList {
            get { return _msgModelList; }
            set { _msgModelList = value; }
        }

        public bool? IsSelected {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        public bool IsSMS {
            get { return _isSMS; }
            set { _isSMS = value; }
        }

        public List<string> ConcateList {
            get { return _concateList; }
            set { _concateList = value; }
        }
    }

}

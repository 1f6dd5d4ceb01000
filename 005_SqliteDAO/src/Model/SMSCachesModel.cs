/*
 * Data holder for one cached message row built on DataBaseModel. Most properties carry a
 * PropertyMapping attribute whose MatchName gives one column name, or two comma-separated names
 * such as "address,id"; IsSelected has no mapping. Several defaults are not zero: HandleId starts
 * at -1, and IsDelivered, IsFromMe and IsSent start at 1.
 */
using ToolsBag;

namespace SqliteDAO.Model {
    public class SMSCachesModel : DataBaseModel {
        private string _smsText = "";
        private string _address = "";
        /// <summary>
        /// Starts at -1 rather than 0.
        /// </summary>
        private int _handleId = -1;
        private int _groupId;
        private string _madridHandle = "";
        private string _service = "";
        private string _account = "";
        private string _country = "";
        private int _flags;
        /// <summary>
        /// AttributedBody and CacheRoomNames have no initializer and stay null until set; the other
        /// strings start empty.
        /// </summary>
        private byte[] _attributedBody;
        private int _isdelivered = 1;
        /// <summary>
        /// Date and DateRead are 32-bit ints here, unlike the long dates in MessageModel.
        /// </summary>
        private int _date;
        private int _dateRead;
        private int _isFromMe = 1;
        private int _isRead;
        private int _isSent = 1;
        private string _cacheRoomNames;
        private bool _isSelected = true;

        [PropertyMapping(MatchName = "text")]
        public string SmsText {
            get { return _smsText; }
            set { _smsText = value; }
        }

        /// <summary>
        /// Two names separated by a comma with no space. The same pattern appears on HandleId,
        /// AttributedBody, Service, Account, DateRead, IsDelivered, IsRead and CacheRoomNames.
        /// </summary>
        [PropertyMapping(MatchName = "address,id")]
        public string Address {
            get { return _address; }
            set { _address = value; }
        }

        [PropertyMapping(MatchName = "handle_id,rowid")]
        public int HandleId {
            get { return _handleId; }
            set { _handleId = value; }
        }

        [PropertyMapping(MatchName = "group_id")]
        public int GroupId {
            get { return _groupId; }
            set { _groupId = value; }
        }

        [PropertyMapping(MatchName = "flags")]
        public int Flags {
            get { return _flags; }
            set { _flags = value; }
        }

        [PropertyMapping(MatchName = "madrid_handle")]
        public string MadridHandle {
            get { return _madridHandle; }
            set { _madridHandle = value; }
        }

        [PropertyMapping(MatchName = "attributedBody,madrid_attributedBody")]
        public byte[] AttributedBody {
            get { return _attributedBody; }
            set { _attributedBody = value; }
        }

        [PropertyMapping(MatchName = "service,madrid_service")]
        public string Service {
            get { return _service; }
            set { _service = value; }
        }

        [PropertyMapping(MatchName = "account,madrid_account")]
        public string Account {
            get { return _account; }
            set { _account = value; }
        }

        [PropertyMapping(MatchName = "country")]
        public string Country {
            get { return _country; }
            set { _country = value; }
        }

        [PropertyMapping(MatchName = "date")]
        public int Date {
            get { return _date; }
            set { _date = value; }
        }

        [PropertyMapping(MatchName = "date_read,madrid_date_read")]
        public int DateRead {
            get { return _dateRead; }
            set { _dateRead = value; }
        }

        /// <summary>
        /// Both listed names map onto this int, which starts at 1; IsRead, by contrast, starts at
        /// 0.
        /// </summary>
        [PropertyMapping(MatchName = "is_delivered,madrid_date_delivered")]
        public int IsDelivered {
            get { return _isdelivered; }
            set { _isdelivered = value; }
        }

        [PropertyMapping(MatchName = "is_from_me")]
        public int IsFromMe {
            get { return _isFromMe; }
            set { _isFromMe = value; }
        }

        [PropertyMapping(MatchName = "is_read,read")]
        public int IsRead {
            get { return _isRead; }
            set { _isRead = value; }
        }

        [PropertyMapping(MatchName = "is_sent")]
        public int IsSent {
            get { return _isSent; }
            set { _isSent = value; }
        }

        [PropertyMapping(MatchName = "cache_roomnames,madrid_roomnames")]
        public string CacheRoomNames {
            get { return _cacheRoomNames; }
            set { _cacheRoomNames = value; }
        }

        /// <summary>
        /// Not mapped to any column; starts true.
        /// </summary>
        public bool IsSelected {
            get { return _isSelected; }
            set { _isSelected = value; }
        }
    }

}

/*
 * Holds one row of the ZMESSAGE table as plain get/set properties over private fields. Each
 * PropertyMapping attribute pairs a property with the column given in MatchName. The attribute's
 * MatchName, not the property name, is what ties a property to a column. MsgAttachment has no
 * attribute, so it is tied to no column and stays null until something assigns it.
 */
namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// Line message (ZMESSAGE)
    /// </summary>
    public class LineMessageModel : DataBaseModel
    {
        /// <summary>
        /// Int fields start at 0. A row that never sets one of these columns therefore reads as 0,
        /// which looks the same as a stored 0.
        /// </summary>
        private int _zpk;
        /// <summary>
        /// Z_PK
        /// </summary>
        [PropertyMapping(MatchName = "Z_PK")]
        public int ZPK
        {
            get { return _zpk; }
            set { _zpk = value; }
        }

        private int _zChat;
        /// <summary>
        /// ZCHAT
        /// </summary>
        [PropertyMapping(MatchName = "ZCHAT")]
        public int ZChat
        {
            get { return _zChat; }
            set { _zChat = value; }
        }

        /// <summary>
        /// The decimal type holds 28 to 29 significant digits. Whole-number timestamps read into it
        /// keep every digit, where a double would start rounding after about 15 digits.
        /// </summary>
        private decimal _zTimeStamp;
        /// <summary>
        /// ZTIMESTAMP
        /// </summary>
        [PropertyMapping(MatchName = "ZTIMESTAMP")]
        public decimal ZTimeStamp
        {
            get { return _zTimeStamp; }
            set { _zTimeStamp = value; }
        }

        private int _zContentType;
        /// <summary>
        /// ZCONTENTTYPE
        /// </summary>
        [PropertyMapping(MatchName = "ZCONTENTTYPE")]
        public int ZContentType
        {
            get { return _zContentType; }
            set { _zContentType = value; }
        }

        private int _zReadCount;
        /// <summary>
        /// ZREADCOUNT
        /// </summary>
        [PropertyMapping(MatchName = "ZREADCOUNT")]
        public int ZReadCount
        {
            get { return _zReadCount; }
            set { _zReadCount = value; }
        }

        private int _zSendStatus;
        /// <summary>
        /// ZSENDSTATUS
        /// </summary>
        [PropertyMapping(MatchName = "ZSENDSTATUS")]
        public int ZSendStatus
        {
            get { return _zSendStatus; }
            set { _zSendStatus = value; }
        }

        private int _zSender;
        /// <summary>
        /// ZSENDER
        /// </summary>
        [PropertyMapping(MatchName = "ZSENDER")]
        public int ZSender
        {
            get { return _zSender; }
            set { _zSender = value; }
        }

        /// <summary>
        /// String fields start as "" rather than null. Readers of an unfilled model get an empty
        /// string and no NullReferenceException.
        /// </summary>
        private string _zid = "";
        /// <summary>
        /// ZID
        /// </summary>
        [PropertyMapping(MatchName = "ZID")]
        public string ZID
        {
            get { return _zid; }
            set { _zid = value; }
        }

        private int _zMessageType;
        /// <summary>
        /// ZMESSAGETYPE
        /// </summary>
        [PropertyMapping(MatchName = "ZMESSAGETYPE")]
        public int ZMessageType
        {
            get { return _zMessageType; }
            set { _zMessageType = value; }
        }

        /// <summary>
        /// The property name breaks the Z-prefix pattern, but the column it matches is still ZTEXT.
        /// </summary>
        private string _msgText = "";
        /// <summary>
        /// ZTEXT
        /// </summary>
        [PropertyMapping(MatchName = "ZTEXT")]
        public string MsgText
        {
            get { return _msgText; }
            set { _msgText = value; }
        }

        private string _zContentMetaData = "";
        /// <summary>
        /// ZCONTENTMETADATA
        /// </summary>
        [PropertyMapping(MatchName = "ZCONTENTMETADATA")]
        public string ZContentMetaData
        {
            get { return _zContentMetaData; }
            set { _zContentMetaData = value; }
        }

        /// <summary>
        /// This is the only property without a PropertyMapping attribute. It carries the attachment
        /// object alongside the row's column values.
        /// </summary>
        private LineAttachModel _msgAttachment;
        /// <summary>
        /// attachment found in the backup
        /// </summary>
        public LineAttachModel MsgAttachment
        {
            get { return _msgAttachment; }
            set { _msgAttachment = value; }
        }
    }
}

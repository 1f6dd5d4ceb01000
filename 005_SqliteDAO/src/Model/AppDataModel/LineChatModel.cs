using System.Collections.Generic;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// Line chat (ZCHAT), with its group (ZGROUP) or member (ZUSER) and its messages
    /// </summary>
    public class LineChatModel
    {
        private int _aZpk;
        /// <summary>
        /// ZCHAT.Z_PK
        /// </summary>
        public int A_ZPK
        {
            get { return _aZpk; }
            set { _aZpk = value; }
        }

        private int _bZpk;
        /// <summary>
        /// ZGROUP.Z_PK
        /// </summary>
        public int B_ZPK
        {
            get { return _bZpk; }
            set { _bZpk = value; }
        }

        private int _zType;
        /// <summary>
        /// ZTYPE: 0 one-to-one, 2 group
        /// </summary>
        public int ZTYPE
        {
            get { return _zType; }
            set { _zType = value; }
        }

        private int _zUnRead;
        /// <summary>
        /// ZUNREAD
        /// </summary>
        public int ZUnRead
        {
            get { return _zUnRead; }
            set { _zUnRead = value; }
        }

        private decimal _zLastUpdated;
        /// <summary>
        /// ZLASTUPDATED
        /// </summary>
        public decimal ZLastUpdated
        {
            get { return _zLastUpdated; }
            set { _zLastUpdated = value; }
        }

        private string _zLastMessage = "";
        /// <summary>
        /// ZLASTMESSAGE
        /// </summary>
        public string ZLastMessage
        {
            get { return _zLastMessage; }
            set { _zLastMessage = value; }
        }

        private string _zName = "";
        /// <summary>
        /// ZNAME
        /// </summary>
        public string ZNAME
        {
            get { return _zName; }
            set { _zName = value; }
        }

        private int _zUserType;
        /// <summary>
        /// ZUSERTYPE
        /// </summary>
        public int ZUserType
        {
            get { return _zUserType; }
            set { _zUserType = value; }
        }

        private string _zPictureUrl = "";
        /// <summary>
        /// ZPICTUREURL
        /// </summary>
        public string ZPictureUrl
        {
            get { return _zPictureUrl; }
            set { _zPictureUrl = value; }
        }

        private bool _isDeleted;
        /// <summary>
        /// holds deleted messages
        /// </summary>
        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        private List<LineMessageModel> _msgModelList = new List<LineMessageModel>();
        /// <summary>
        /// messages of the chat
        /// </summary>
        public List<LineMessageModel> MsgModelList
        {
            get { return _msgModelList; }
            set { _msgModelList = value; }
        }
    }
}

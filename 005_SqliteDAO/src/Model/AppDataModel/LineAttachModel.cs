namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// Line message attachment, found in the backup by the message's ZID
    /// </summary>
    public class LineAttachModel
    {
        private string _attachMsgId = "";
        /// <summary>
        /// ZID of the message
        /// </summary>
        public string AttachMsgId
        {
            get { return _attachMsgId; }
            set { _attachMsgId = value; }
        }

        private string _attachTitle = "";
        /// <summary>
        /// file name
        /// </summary>
        public string AttachTitle
        {
            get { return _attachTitle; }
            set { _attachTitle = value; }
        }

        private string _attachPath = "";
        /// <summary>
        /// path in the backup's domain
        /// </summary>
        public string AttachPath
        {
            get { return _attachPath; }
            set { _attachPath = value; }
        }

        private string _attachLocalPath = "";
        /// <summary>
        /// file in the backup folder
        /// </summary>
        public string AttachLocalPath
        {
            get { return _attachLocalPath; }
            set { _attachLocalPath = value; }
        }

        private string _attachThumbPath = "";
        /// <summary>
        /// thumbnail in the backup folder
        /// </summary>
        public string AttachThumbPath
        {
            get { return _attachThumbPath; }
            set { _attachThumbPath = value; }
        }

        private long _attachFileSize;
        /// <summary>
        /// size in bytes
        /// </summary>
        public long AttachFileSize
        {
            get { return _attachFileSize; }
            set { _attachFileSize = value; }
        }
    }
}

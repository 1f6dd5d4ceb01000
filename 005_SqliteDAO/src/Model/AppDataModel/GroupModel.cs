namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// Line group member (ZUSER)
    /// </summary>
    public class GroupModel
    {
        private int _zid;
        /// <summary>
        /// ZID
        /// </summary>
        public int ZID
        {
            get { return _zid; }
            set { _zid = value; }
        }

        private decimal _zCreatedTime;
        /// <summary>
        /// second column of ZUSER
        /// </summary>
        public decimal ZCreatedTime
        {
            get { return _zCreatedTime; }
            set { _zCreatedTime = value; }
        }

        private string _contactName = "";
        /// <summary>
        /// ZNAME
        /// </summary>
        public string ContactName
        {
            get { return _contactName; }
            set { _contactName = value; }
        }

        private string _zPictureStatus = "";
        /// <summary>
        /// ZPICTURESTATUS
        /// </summary>
        public string ZPictureStatus
        {
            get { return _zPictureStatus; }
            set { _zPictureStatus = value; }
        }
    }
}

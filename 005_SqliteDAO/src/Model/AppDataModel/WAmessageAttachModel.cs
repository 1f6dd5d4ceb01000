/*
 * Plain data holder for one message attachment row: an integer key, a media type and the owning
 * message's key, plus path, URL, title, contact-card and thumbnail strings, two derived paths and
 * a file size. String fields start empty, so unset values read as "" rather than null.
 * WAMessageModel finds its attachment through AttachMsgId.
 */
using System.Linq;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// WhatsApp message attach
    /// </summary>
    public class WAmessageAttachModel
    { 
        private int _attachZpk;
        /// <summary>
        /// ZPK
        /// </summary>
        public int AttachZpk
        {
            get { return _attachZpk; }
            set { _attachZpk = value; }
        }

        /// <summary>
        /// Raw media type number; the summary on RealAttachLocalPath ties the value 5 to location
        /// text.
        /// </summary>
        private int _attachType;
        /// <summary>
        /// ZMEDIAITEMTYPE
        /// </summary>
        public int AttachType
        {
            get { return _attachType; }
            set { _attachType = value; }
        }

        /// <summary>
        /// Must hold the owning message's ZPK, because WAMessageModel.GetMsgAttachmentItem selects
        /// attachments by comparing this value with it.
        /// </summary>
        private int _attachMsgId;
        /// <summary>
        /// ZMESSAGE
        /// </summary>
        public int AttachMsgId
        {
            get { return _attachMsgId; }
            set { _attachMsgId = value; }
        }

        private string _attachLocalPath = "";
        /// <summary>
        /// ZMEDIALOCALPATH
        /// </summary>
        public string AttachLocalPath
        {
            get { return _attachLocalPath; }
            set { _attachLocalPath = value; }
        }

        private string _attachUrl = "";
        /// <summary>
        /// ZMEDIAURL
        /// </summary>
        public string AttachUrl
        {
            get { return _attachUrl; }
            set { _attachUrl = value; }
        }

        private string _attachTitle = "";
        /// <summary>
        /// ZTITLE
        /// </summary>
        public string AttachTitle
        {
            get { return _attachTitle; }
            set { _attachTitle = value; }
        }

        private string _attachRemark = "";
        /// <summary>
        /// ZMEDIAORIGIN
        /// 0:Unknown 1:From other user/Downloaded/Direct URL 2:Not from other user/Granted access to the photo library(WhatsApp doesn't Download it...)
        /// </summary>
        public string AttachRemark
        {
            get { return _attachRemark; }
            set { _attachRemark = value; }
        }

        private string _attachVcardName = "";
        /// <summary>
        /// ZVCARDNAME
        /// </summary>
        public string AttachVcardName
        {
            get { return _attachVcardName; }
            set { _attachVcardName = value; }
        }

        private string _attachVcardString = "";
        /// <summary>
        /// ZVCARDSTRING
        /// </summary>
        public string AttachVcardString
        {
            get { return _attachVcardString; }
            set { _attachVcardString = value; }
        }

        private string _attachThumbPath = "";
        /// <summary>
        /// ZTHUMBNAILLOCALPATH
        /// </summary>
        public string AttachThumbPath
        {
            get { return _attachThumbPath; }
            set { _attachThumbPath = value; }
        }

        /// <summary>
        /// Not tied to a column; it stays empty until code outside this class assigns the
        /// worked-out path.
        /// </summary>
        private string _realPath = "";
        /// <summary>
        /// 计算后拿到的真实图片路径
        /// </summary>
        public string RealPath
        {
            get { return _realPath; }
            set { _realPath = value; }
        }

        /// <summary>
        /// For location attachments this holds geo text rather than a file path, so code reading it
        /// as a path must check AttachType first.
        /// </summary>
        private string _realAttachLocalPath = "";
        /// <summary>
        /// 数据中存储的附件路径，type=5的情况下，位置信息在这个字段中，样式为"geo:0.000000,0.000000;u=30;mt=1"
        /// </summary>
        public string RealAttachLocalPath
        {
            get { return _realAttachLocalPath; }
            set { _realAttachLocalPath = value; }
        }
        /// <summary>
        /// 附件大小
        /// </summary>
        private int _attachFileSize;
        /// <summary>
        /// Stored as an int, so it cannot hold sizes above int.MaxValue (about 2 GB);
        /// WAMessageModel.MessageSize is a long.
        /// </summary>
        public int AttachFileSize
        {
            get { return _attachFileSize; }
            set { _attachFileSize = value; }
        }
    }
}

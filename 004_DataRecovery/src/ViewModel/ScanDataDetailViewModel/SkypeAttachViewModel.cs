/*
 * Holds one Skype attachment's data: file size, message id, local path, title, thumbnail path, raw
 * thumbnail data and the bitmap that is shown. SkypeAttachDetailViewModel fills ThumbnailData and
 * AttachmentThumbnail after the item is loaded. Only those two and AttachThumbPath raise
 * property-change notifications, so a view picks up changes to them but not to the others.
 */
using DataRecovery.DataCenter.DataBaseParse;
using System.Windows.Media.Imaging;
using System.Windows;
namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{   
    /// <summary>
    /// Skype附件
    /// </summary>
    public class SkypeAttachViewModel : DataViewModelBase
    {
        #region 公有属性

        private long _attachFileSize;

        private int _attachMsgId;

        /// <summary>
        /// Defaults to empty. An empty path makes the detail view use its default photo and skip
        /// reading a file.
        /// </summary>
        private string _attachLocalPath = "";

        /// <summary>
        /// Its extension selects how the thumbnail is made, and search matches against it.
        /// </summary>
        private string _attachTitle = "";

        private string _attachThumbPath = "";

        private ThumbnailData _thumbnailData;
        /// <summary>
        /// Set from background threads only through the UI dispatcher, because it holds WPF
        /// bitmaps.
        /// </summary>
        private BitmapSource _attachmentThumbnail = null;
        #endregion

        public SkypeAttachViewModel()
        {
            
        }
        /// <summary>
        /// Added into the detail view's total size.
        /// </summary>
        public long AttachFileSize
        {
            get
            {
                return _attachFileSize;
            }
            set
            {
                _attachFileSize = value;
            }
        }

        public int AttachMsgId
        {
            get
            {
                return _attachMsgId;
            }
            set
            {
                _attachMsgId = value;
            }
        }

        public string AttachLocalPath
        {
            get
            {
                return _attachLocalPath;
            }
            set
            {
                _attachLocalPath = value;
            }
        }

        public string AttachTitle
        {
            get
            {
                return _attachTitle;
            }
            set
            {
                _attachTitle = value;
            }
        }
        public string AttachThumbPath
        {
            get { return _attachThumbPath; }
            set { _attachThumbPath = value; OnPropertyChanged("AttachThumbPath"); }
        }

        public ThumbnailData ThumbnailData
        {
            get
            {
                return _thumbnailData;
            }
            set
            {
                _thumbnailData = value;
                OnPropertyChanged("ThumbnailData");
            }
        }
        public BitmapSource AttachmentThumbnail
        {
            get
            {
                return _attachmentThumbnail;
            }
            set
            {
                _attachmentThumbnail = value;
                OnPropertyChanged("AttachmentThumbnail");
            }
        }
    }
}

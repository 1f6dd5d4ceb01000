/*
 * Represents one photo file of an app in the detail list. At construction it copies its values
 * from an AppFileViewModel. It raises property change notifications so bindings update when the
 * thumbnail, icon or file details change. Thumbnail data is kept here once fetched, so the parent
 * view model fetches it only once per item.
 */
using System.Windows;
using DataRecovery.Utilities;
using System.Windows.Media.Imaging;
using DataRecovery.DataCenter.DataBaseParse;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class AppPhotoViewModel : DataViewModelBase
    {
        #region 附加属性
        private long _appSize;
        private byte[] _imageBytes;
        private BitmapSource _fileIcon;
        private BitmapSource _photoThumbnail;
        private ThumbnailData _appPhotoThumbnailData;
        private string _appkey = "";
        private string _fileName = "";
        private string _fileSize = "";
        private string _filePath = "";
        private AppFileType _fileType = AppFileType.Other;
        private Visibility _deletedPhotoIconVisiable = Visibility.Collapsed;
        #endregion

        /// <summary>
        /// Copies the source's values at the time of the call; later changes to the
        /// AppFileViewModel are not seen here. FileIcon is the same object as the source's, not a
        /// new image.
        /// </summary>
        public AppPhotoViewModel(AppFileViewModel appFileVM)
        {

            this.Appkey = appFileVM.Appkey;
            this.FileName = appFileVM.FileName;
            this.FileSize = appFileVM.FileSize;
            this.FilePath = appFileVM.FilePath;
            this.FileType = appFileVM.FileType;
            this.FileIcon = appFileVM.FileIcon;
            AppSize = appFileVM.AppSize;
        }
        #region 属性


        public string Appkey
        {
            get { return _appkey; }
            set { _appkey = value; OnPropertyChanged("Appkey"); }
        }
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; OnPropertyChanged("FileName"); }
        }

        public string FileSize
        {
            get
            {
                return _fileSize;
            }
            set { _fileSize = value; OnPropertyChanged("FileSize"); }
        }

        public long AppSize
        {
            get
            {
                return _appSize;
            }
            set { _appSize = value; OnPropertyChanged("AppSize"); }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; OnPropertyChanged("FilePath"); }
        }

        /// <summary>
        /// The only property whose setter raises no change notification, so bound views are not
        /// told when it changes.
        /// </summary>
        public byte[] ImageBytes
        {
            get
            {
                return _imageBytes;
            }
            set { _imageBytes = value; }
        }

        public AppFileType FileType
        {
            get
            {
                return _fileType;
            }
            set { _fileType = value; OnPropertyChanged("FileType"); }
        }

        public BitmapSource FileIcon
        {
            get
            {
                return _fileIcon;
            }
            set
            {
                // Skips the notification when the same image reference is assigned again, so
                // rebinding the same icon does not trigger a redraw.
                if (value == _fileIcon) return;
                _fileIcon = value;
                OnPropertyChanged("FileIcon");
            }
        }

        /// <summary>
        /// Holds the shared default image until a generated thumbnail is assigned. Assign it on the
        /// UI thread, as the detail view model does.
        /// </summary>
        public BitmapSource PhotoThumbnail
        {
            get
            {
                return _photoThumbnail;
            }
            set { _photoThumbnail = value; OnPropertyChanged("PhotoThumbnail"); }
        }


        /// <summary>
        /// Starts Collapsed and is not changed by the constructor, so the deleted-photo icon stays
        /// hidden unless code sets this property.
        /// </summary>
        public Visibility DeletedPhotoIconVisiable
        {
            get
            {
                return _deletedPhotoIconVisiable;
            }
            set
            {
                _deletedPhotoIconVisiable = value;
                OnPropertyChanged("DeletedPhotoIconVisiable");
            }
        }


        /// <summary>
        /// Null means the data has not been fetched yet, or the last fetch failed;
        /// GetPhotoThumbnail uses this to decide whether to fetch again.
        /// </summary>
        public ThumbnailData AppPhotoThumbnailData
        {
            get { return _appPhotoThumbnailData; }
            set
            {
                _appPhotoThumbnailData = value; OnPropertyChanged("AppPhotoThumbnailData");
            }
        }
        #endregion
    }
}

/*
 * Holds one photo or video entry's names, paths, times, size, pixel dimensions, thumbnail, source
 * and deleted flag as bindable properties. Some setters raise OnPropertyChanged; the path,
 * ParentID, TimeGroup and ImageBytes setters do not, so a view bound to them won't see later
 * changes. Two setters derive another property: FileSize fills SizeString, and IsDeletedPhoto sets
 * DeletedPhotoIconVisiable.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DataRecovery.DataCenter.DataBaseParse;
using DataRecovery.Utilities;
using BackupProject.DataCenter;
using PhotoType = SqliteDAO.Model.PhotoType;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel {
    public class PhotoViewModel : DataViewModelBase {
        private string _dayText = "";
        private string _name = "";
        private string _localPath = "";
        private string _filePath = "";
        private string _sizeString = "";
        private string _timeGroup = "";
        private int _parentID;
        private ICommand _clickChildCheck;

        /// <summary>
        /// Plain storage with no change notification, so it is read rather than watched by a view.
        /// </summary>
        public int ParentID {
            get { return _parentID; }
            set { _parentID = value; }
        }

        /// <summary>
        /// Raises a change so that a command assigned after binding still reaches the view.
        /// </summary>
        public ICommand ClickChildCheck {
            get { return _clickChildCheck; }
            set { _clickChildCheck = value; OnPropertyChanged("ClickChildCheck"); }
        }

        public string DayText {
            get { return _dayText; }
            set { _dayText = value; OnPropertyChanged("DayText"); }
        }

        public string Name {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }
        private string _backupFilePath;
        public string BackupFilePath {
            get { return _backupFilePath; }
            set { _backupFilePath = value; }
        }

        private string _localThumbnailPath;
        public string LocalThumbnailPath {
            get { return _localThumbnailPath; }
            set { _localThumbnailPath = value; }
        }

        /// <summary>
        /// LocalPath and FilePath keep separate values, and neither setter raises a change.
        /// </summary>
        public string LocalPath {
            get { return _localPath; }
            set { _localPath = value; }
        }

        public string FilePath {
            get { return _filePath; }
            set { _filePath = value; }
        }


        public string SizeString {
            get { return _sizeString; }
            set { _sizeString = value; OnPropertyChanged("SizeString"); }
        }

        public string TimeGroup {
            get { return _timeGroup; }
            set { _timeGroup = value; }
        }

        private DateTime _createTime;
        public DateTime CreateTime {
            get { return _createTime; }
            set { _createTime = value; OnPropertyChanged("CreateTime"); }
        }

        private long _fileSize;
        /// <summary>
        /// The getter returns the raw byte count, and only SizeString raises a change when this is
        /// set.
        /// </summary>
        public long FileSize {
            get { return _fileSize; }
            // Chooses the first unit whose value is strictly above 1, rounded to two decimals:
            // 2,621,440 gives "2.50MB" and 1536 gives "1.50KB". An exact 1024 gives 1.0 as KB,
            // which is not above 1, so it falls through to "1024.00B", and 0 gives "0.00B". The
            // decimal separator follows the current culture.
            set {
                _fileSize = value;
                double sizeG = _fileSize / 1024.0 / 1024.0;
                if (sizeG > 1) {
                    this.SizeString = string.Format("{0:F2}MB", sizeG);
                    return;
                }
                sizeG = _fileSize / 1024.0;
                if (sizeG > 1) {
                    this.SizeString = string.Format("{0:F2}KB", sizeG);
                    return;
                }
                sizeG = _fileSize;
                this.SizeString = string.Format("{0:F2}B", sizeG);
                return;
            }
        }

        private int _height;
        public int Height {
            get { return _height; }
            set { _height = value; OnPropertyChanged("Height"); }
        }

        private int _width;
        public int Width {
            get { return _width; }
            set { _width = value;  OnPropertyChanged("Width"); }
        }

        private bool _isVideo;
        public bool IsVideo {
            get { return _isVideo; }
            set { _isVideo = value; OnPropertyChanged("IsVideo"); }
        }

        private DateTime _modifyTime;
        public DateTime ModifyTime {
            get { return _modifyTime; }
            set { _modifyTime = value; OnPropertyChanged("ModifyTime"); }
        }

        private RecoverType _photoSource; //应用照片来源
        public RecoverType PhotoSource {
            get { return _photoSource; }
            set { _photoSource = value; }
        }


        private BitmapSource _photoThumbnail;
        public BitmapSource PhotoThumbnail {
            get { return _photoThumbnail; }
            set { _photoThumbnail = value; OnPropertyChanged("PhotoThumbnail"); }
        }

        /// <summary>
        /// The setter stores the array reference it is given and raises no change.
        /// </summary>
        private byte[] _imageBytes;
        public byte[] ImageBytes {
            get { return _imageBytes; }
            set { _imageBytes = value; }
        }

        public string PhotoThumbnailDirectory { get; set; }

        public PhotoType PhotoType { get; set; }

        public int Zpk {
            get;
            set;
        }

        private bool _isDeletedPhoto;
        /// <summary>
        /// Setting this only drives the icon visibility: true shows the icon and false collapses
        /// it. No change is raised for the flag itself.
        /// </summary>
        public bool IsDeletedPhoto {
            get { return _isDeletedPhoto; }
            set {
                _isDeletedPhoto = value;
                DeletedPhotoIconVisiable = _isDeletedPhoto ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The default value of Visibility is Visible, so the icon shows until IsDeletedPhoto is
        /// first set to false.
        /// </summary>
        private Visibility _deletedPhotoIconVisiable;
        public Visibility DeletedPhotoIconVisiable {
            get { return _deletedPhotoIconVisiable; }
            set { _deletedPhotoIconVisiable = value; OnPropertyChanged("DeletedPhotoIconVisiable"); }
        }
        

        private ThumbnailData _photoThumbnailData;
        /// <summary>
        /// Raises a change on every assignment, even when the same instance is assigned again.
        /// </summary>
        public ThumbnailData PhotoThumbnailData {
            get { return _photoThumbnailData; }
            set {
                _photoThumbnailData = value;
                OnPropertyChanged("PhotoThumbnailData");
            }
        }
    }
}

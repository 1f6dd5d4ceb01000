/*
 * Holds the bindable state of one iCloud Drive entry, a file or a folder, shown both while
 * browsing and in the download list. Every property is a plain backing field. Its setter stores
 * the value and then raises OnPropertyChanged with the property's name, so a bound view refreshes
 * on each assignment, even when the value has not changed. The class computes nothing itself:
 * sizes, progress, colours, visibilities and commands are all set from outside, and no property
 * updates another one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DataRecovery.ViewModel.ContentViewModel
{
    /// <summary>
    /// iCloud Drive中的一项（文件或文件夹），在浏览列表和下载列表中显示
    /// </summary>
    public class FolderItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Text fields start as empty strings rather than null, so code that reads them before they
        /// are assigned gets "" and can call string methods on them without a null check.
        /// </summary>
        private string _title = "";
        public string Title
        {
            get { return _title; }
            // The name given to OnPropertyChanged is a literal string that must match the
            // property's name exactly, or bindings on this property stop refreshing. Renaming any
            // property in this class means renaming its string as well.
            set { _title = value; OnPropertyChanged("Title"); }
        }

        private string _extension = "";
        public string Extension
        {
            get { return _extension; }
            set { _extension = value; OnPropertyChanged("Extension"); }
        }

        private string _parentPath = "";
        public string ParentPath
        {
            get { return _parentPath; }
            set { _parentPath = value; OnPropertyChanged("ParentPath"); }
        }

        private string _filePath = "";
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; OnPropertyChanged("FilePath"); }
        }

        /// <summary>
        /// ItemSize holds a byte count. ConvertSize is a separate string that nothing here derives
        /// from ItemSize, so assigning one leaves the other unchanged; the caller has to set both
        /// to keep them in step.
        /// </summary>
        private long _itemSize;
        public long ItemSize
        {
            get { return _itemSize; }
            set { _itemSize = value; OnPropertyChanged("ItemSize"); }
        }

        private string _convertSize = "";
        public string ConvertSize
        {
            get { return _convertSize; }
            set { _convertSize = value; OnPropertyChanged("ConvertSize"); }
        }

        /// <summary>
        /// Docwsid, Drivewsid, ChildDrivewsid and Zone are stored as given. The class neither
        /// checks them nor relates them to each other, so whatever looks items up by these ids
        /// depends on the caller filling them consistently.
        /// </summary>
        private string _docwsid = "";
        public string Docwsid
        {
            get { return _docwsid; }
            set { _docwsid = value; OnPropertyChanged("Docwsid"); }
        }

        private string _drivewsid = "";
        public string Drivewsid
        {
            get { return _drivewsid; }
            set { _drivewsid = value; OnPropertyChanged("Drivewsid"); }
        }

        private string _childDrivewsid = "";
        public string ChildDrivewsid
        {
            get { return _childDrivewsid; }
            set { _childDrivewsid = value; OnPropertyChanged("ChildDrivewsid"); }
        }

        private string _zone = "";
        public string Zone
        {
            get { return _zone; }
            set { _zone = value; OnPropertyChanged("Zone"); }
        }

        private string _itemType = "";
        public string ItemType
        {
            get { return _itemType; }
            set { _itemType = value; OnPropertyChanged("ItemType"); }
        }

        private bool _isFolder;
        public bool IsFolder
        {
            get { return _isFolder; }
            set { _isFolder = value; OnPropertyChanged("IsFolder"); }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        /// <summary>
        /// IsPause and IsStop are independent flags. The class does not keep them mutually
        /// exclusive and does not tie them to the button visibilities, so code that changes one
        /// must also set the matching ...Visibility properties itself.
        /// </summary>
        private bool _isPause;
        public bool IsPause
        {
            get { return _isPause; }
            set { _isPause = value; OnPropertyChanged("IsPause"); }
        }

        private bool _isStop;
        public bool IsStop
        {
            get { return _isStop; }
            set { _isStop = value; OnPropertyChanged("IsStop"); }
        }

        private int _downloadId;
        public int DownloadId
        {
            get { return _downloadId; }
            set { _downloadId = value; OnPropertyChanged("DownloadId"); }
        }

        private int _downloadItemId;
        public int DownloadItemId
        {
            get { return _downloadItemId; }
            set { _downloadItemId = value; OnPropertyChanged("DownloadItemId"); }
        }

        /// <summary>
        /// DownloadFileItems starts as null, not as an empty list, so code that iterates it must
        /// check for null or assign a list first. It holds further FolderItemViewModel instances,
        /// which lets one entry carry nested items.
        /// </summary>
        private List<FolderItemViewModel> _downloadFileItems;
        public List<FolderItemViewModel> DownloadFileItems
        {
            get { return _downloadFileItems; }
            set { _downloadFileItems = value; OnPropertyChanged("DownloadFileItems"); }
        }

        private ImageSource _folderItemIcon;
        public ImageSource FolderItemIcon
        {
            get { return _folderItemIcon; }
            set { _folderItemIcon = value; OnPropertyChanged("FolderItemIcon"); }
        }

        /// <summary>
        /// ProgressValue (a double) and DownloadProgressPercent (an int) are separate values.
        /// Setting one does not update the other, so progress reporting has to assign each one that
        /// the view binds.
        /// </summary>
        private double _progressValue;
        public double ProgressValue
        {
            get { return _progressValue; }
            set { _progressValue = value; OnPropertyChanged("ProgressValue"); }
        }

        private int _downloadProgressPercent;
        public int DownloadProgressPercent
        {
            get { return _downloadProgressPercent; }
            set { _downloadProgressPercent = value; OnPropertyChanged("DownloadProgressPercent"); }
        }

        /// <summary>
        /// TransferedByte and RealTransferByte are two byte counters with no relation kept between
        /// them, or between either of them and ItemSize.
        /// </summary>
        private long _transferedByte;
        public long TransferedByte
        {
            get { return _transferedByte; }
            set { _transferedByte = value; OnPropertyChanged("TransferedByte"); }
        }

        private long _realTransferByte;
        public long RealTransferByte
        {
            get { return _realTransferByte; }
            set { _realTransferByte = value; OnPropertyChanged("RealTransferByte"); }
        }

        private string _downloadMessage = "";
        public string DownloadMessage
        {
            get { return _downloadMessage; }
            set { _downloadMessage = value; OnPropertyChanged("DownloadMessage"); }
        }

        /// <summary>
        /// The brush and colour properties hold colour strings in "#RRGGBB" form, not Brush
        /// objects. Each starts with its own default and is replaced whole by its setter.
        /// </summary>
        private string _downLoadMsgBrush = "#000000";
        public string DownLoadMsgBrush
        {
            get { return _downLoadMsgBrush; }
            set { _downLoadMsgBrush = value; OnPropertyChanged("DownLoadMsgBrush"); }
        }

        private string _proBorderBrush = "#c6c6c6";
        public string ProBorderBrush
        {
            get { return _proBorderBrush; }
            set { _proBorderBrush = value; OnPropertyChanged("ProBorderBrush"); }
        }

        private string _proBorderBackground = "#ffffff";
        public string ProBorderBackground
        {
            get { return _proBorderBackground; }
            set { _proBorderBackground = value; OnPropertyChanged("ProBorderBackground"); }
        }

        private string _proPercentBackground = "#12b985";
        public string ProPercentBackground
        {
            get { return _proPercentBackground; }
            set { _proPercentBackground = value; OnPropertyChanged("ProPercentBackground"); }
        }

        private string _proValueColor = "#000000";
        public string ProValueColor
        {
            get { return _proValueColor; }
            set { _proValueColor = value; OnPropertyChanged("ProValueColor"); }
        }

        /// <summary>
        /// Every Visibility starts as Collapsed, so a new item shows no progress, no message and no
        /// action buttons until the download code switches them on.
        /// </summary>
        private Visibility _downLoadingVisibility = Visibility.Collapsed;
        public Visibility DownLoadingVisibility
        {
            get { return _downLoadingVisibility; }
            set { _downLoadingVisibility = value; OnPropertyChanged("DownLoadingVisibility"); }
        }

        private Visibility _cancelBtnVisibility = Visibility.Collapsed;
        public Visibility CancelBtnVisibility
        {
            get { return _cancelBtnVisibility; }
            set { _cancelBtnVisibility = value; OnPropertyChanged("CancelBtnVisibility"); }
        }

        private Visibility _redownloadBtnVisibility = Visibility.Collapsed;
        public Visibility RedownloadBtnVisibility
        {
            get { return _redownloadBtnVisibility; }
            set { _redownloadBtnVisibility = value; OnPropertyChanged("RedownloadBtnVisibility"); }
        }

        private Visibility _lookupBtnVisibility = Visibility.Collapsed;
        public Visibility LookupBtnVisibility
        {
            get { return _lookupBtnVisibility; }
            set { _lookupBtnVisibility = value; OnPropertyChanged("LookupBtnVisibility"); }
        }

        private Visibility _pauseBtnVisibility = Visibility.Collapsed;
        public Visibility PauseBtnVisibility
        {
            get { return _pauseBtnVisibility; }
            set { _pauseBtnVisibility = value; OnPropertyChanged("PauseBtnVisibility"); }
        }

        private Visibility _continueBtnVisibility = Visibility.Collapsed;
        public Visibility ContinueBtnVisibility
        {
            get { return _continueBtnVisibility; }
            set { _continueBtnVisibility = value; OnPropertyChanged("ContinueBtnVisibility"); }
        }

        private Visibility _downLoadMsgVisibility = Visibility.Collapsed;
        public Visibility DownLoadMsgVisibility
        {
            get { return _downLoadMsgVisibility; }
            set { _downLoadMsgVisibility = value; OnPropertyChanged("DownLoadMsgVisibility"); }
        }

        /// <summary>
        /// The commands start as null. A control bound to a command that was never assigned has
        /// nothing to run, so whoever creates the item must set each command its view uses.
        /// </summary>
        private ICommand _enterFolderItemCommand;
        public ICommand EnterFolderItemCommand
        {
            get { return _enterFolderItemCommand; }
            set { _enterFolderItemCommand = value; OnPropertyChanged("EnterFolderItemCommand"); }
        }

        private ICommand _cancelItemCommand;
        public ICommand CancelItemCommand
        {
            get { return _cancelItemCommand; }
            set { _cancelItemCommand = value; OnPropertyChanged("CancelItemCommand"); }
        }

        private ICommand _pauseItemCommand;
        public ICommand PauseItemCommand
        {
            get { return _pauseItemCommand; }
            set { _pauseItemCommand = value; OnPropertyChanged("PauseItemCommand"); }
        }

        private ICommand _continueItemCommand;
        public ICommand ContinueItemCommand
        {
            get { return _continueItemCommand; }
            set { _continueItemCommand = value; OnPropertyChanged("ContinueItemCommand"); }
        }

        private ICommand _lookupItemCommand;
        public ICommand LookupItemCommand
        {
            get { return _lookupItemCommand; }
            set { _lookupItemCommand = value; OnPropertyChanged("LookupItemCommand"); }
        }

        private ICommand _redownloadItemCommand;
        public ICommand RedownloadItemCommand
        {
            get { return _redownloadItemCommand; }
            set { _redownloadItemCommand = value; OnPropertyChanged("RedownloadItemCommand"); }
        }

    }
}

/*
 * Lists device backups for the user to choose and routes the chosen one into a scan.
 * BackUpFolderModel is the bindable row for one backup. It is filled either from an iCloud backup
 * record or, for local folders, by the view model from the dictionary returned by
 * BackupHelper.GetInfoDic. BackupFolderViewModel fills BackupFolderList from the folders
 * BackupHelper finds, or takes a single folder the user browses to, and keeps only backups that
 * pass the iOS major-version check. On scan, an encrypted backup needs an accepted password before
 * a ScanView becomes the main window's content. Folder sizes are computed afterwards on a separate
 * thread and pushed to the rows through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DataRecovery.Utilities;
using System.Windows.Controls;
using System.Threading;
using DataRecovery.View.ContentViews;
using DataRecovery.View.Windows;
using System.IO;
using DataRecovery.DataCenter.Backup;
using DeviceConnector;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using DataRecovery.iCloud;
using BackupProject.Backup.BackupDecription.Decriptions;
using ToolsBag.SysLog;
using ToolsBag.Plist;
using DataRecovery.Ipsw;

namespace DataRecovery.ViewModel.ContentViewModel
{
    /// <summary>
    /// Most setters raise OnPropertyChanged so bound views refresh. Size, SnapshotID, BackupPath
    /// and FilesData are plain storage and raise nothing.
    /// </summary>
    public class BackUpFolderModel : ViewModelBase
    {
        #region MyRegion

        /// <summary>
        /// Every field keeps its initializer: empty strings, the iPhone icon, a hidden lock and no
        /// download icon.
        /// </summary>
        public BackUpFolderModel()
        {
           
        }

        /// <summary>
        /// FolderPath has no setter, so this constructor is the only way a row gets a path; the
        /// view model then fills the other fields through the properties.
        /// </summary>
        public BackUpFolderModel(string path)
        {
            _folderPath = path;
        }

        /// <summary>
        /// Most values go straight into backing fields, so no change notifications fire for them
        /// during construction. Only BackTimeString and IconPath pass through their setters.
        /// </summary>
        public BackUpFolderModel(iCloudBackup icloudBackupItem)
        {
            _deviceName = icloudBackupItem.DeviceName;
            _deviceType = icloudBackupItem.DeviceType;
            _iosVersion = icloudBackupItem.IOSVersion;
            _serialNumber = icloudBackupItem.SerialNumber;
            _uuID = icloudBackupItem.Uuid;
            try
            {
                // LastModified is read as a timestamp counted from 1970. Any conversion failure is
                // caught and logged, which leaves BackTime null and BackTimeString empty.
                _backTime = CommonTool.GetDateTimeFromTimeStamp1970(icloudBackupItem.LastModified);
            }
            catch
            {
                _backTime = null;
                LogMessager.WriteInfo("Convert Time Error. iCloud Backup Time!");
            }

            if (_backTime!=null)
            {
                // iCloud rows show the date alone, while local folder rows use month first with a
                // 24-hour time.
                BackTimeString = _backTime.Value.ToString("yyyy-MM-dd");
            }
            // The icon is picked by a case-insensitive substring match on the device type. A type
            // containing "ipad" gets the iPad image and one containing "ipod" the iPod image.
            // Anything else, an empty type included, gets the iPhone image.
            if (_deviceType.ToLower().Contains("ipad"))
            {
                IconPath = @"/Resources/Images/BackupView/ipad.png";
            }
            else if (_deviceType.ToLower().Contains("ipod"))
            {
                IconPath = @"/Resources/Images/BackupView/ipod.png";
            }
            else
            {
                IconPath = @"/Resources/Images/BackupView/iphone.png";
            }
            _size = icloudBackupItem.BackupSize;
            // SizeString is derived from BackupSize only once, here; later changes to Size do not
            // update it.
            _sizeString = CommonTool.GetFileSizeString(icloudBackupItem.BackupSize);
            _snapshotID = icloudBackupItem.SnapshotID;
        }

        #endregion

        #region  Fields

        private bool _isEncrypted;
        /// <summary>
        /// Set when the backup info contains a BackupKeyBag key. ScanMethod and SelectOtherMethod
        /// use it to choose DecriptionAbove4 rather than DecriptionBelow4.
        /// </summary>
        private bool _isModel4;
        private long _size;
        private bool _isSelected;
        private String _folderPath = "";
        private String _deviceName = "";
        private String _deviceType = "";
        private String _iosVersion = "";
        private String _serialNumber = "";
        private String _uuID = "";
        private DateTime? _backTime = null;
        private String _backTimeString = "";
        /// <summary>
        /// Made Visible only for encrypted backups that passed the version check, which shows a
        /// lock on the row.
        /// </summary>
        private Visibility _lockVisibility = Visibility.Collapsed;
        private String _iconPath = @"/Resources/Images/BackupView/iphone.png";
        private String _sizeString = "";
        private int _snapshotID;
        /// <summary>
        /// In this file only the iCloud constructor assigns SnapshotID; BackupPath and FilesData
        /// are never assigned here.
        /// </summary>
        private int _backupPath;
        private byte[] _filesData;
        #endregion

        #region Define Properties

        public String FolderPath
        {
            get { return _folderPath; }
        }

        public String DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                this.OnPropertyChanged("DeviceName");
            }
        }
        public String DeviceType
        {
            get { return _deviceType; }
            set
            {
                _deviceType = value;
                this.OnPropertyChanged("DeviceType");
            }
        }
        public String IosVersion
        {
            get { return _iosVersion; }
            set
            {
                _iosVersion = value;
                this.OnPropertyChanged("IosVersion");
            }
        }
        public String SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                _serialNumber = value;
                this.OnPropertyChanged("SerialNumber");
            }
        }
        public String UUID
        {
            get { return _uuID; }
            set
            {
                _uuID = value;
                this.OnPropertyChanged("UUID");
            }
        }
        public DateTime? BackTime
        {
            get { return _backTime; }
            set
            {
                _backTime = value;
                this.OnPropertyChanged("BackTime");
            }
        }
        public String BackTimeString
        {
            get { return _backTimeString; }
            set
            {
                _backTimeString = value;
                this.OnPropertyChanged("BackTimeString");
            }
        }
        public bool IsEncrypted
        {
            get { return _isEncrypted; }
            set
            {
                _isEncrypted = value;
                this.OnPropertyChanged("IsEncrypted");
            }
        }
        public bool IsModel4
        {
            get { return _isModel4; }
            set
            {
                _isModel4 = value;
                this.OnPropertyChanged("IsModel4");
            }
        }
        public Visibility LockVisibility
        {
            get { return _lockVisibility; }
            set
            {
                _lockVisibility = value;
                this.OnPropertyChanged("LockVisibility");
            }
        }
        public String IconPath
        {
            get { return _iconPath; }
            set
            {
                _iconPath = value;
                this.OnPropertyChanged("IconPath");
            }
        }
        /// <summary>
        /// GetFolderSize writes this from its background thread. It raises no change notification,
        /// so only SizeString reaches the view.
        /// </summary>
        public long Size
        {
            get { return _size; }
            set
            {
                _size = value;
            }
        }
        public String SizeString
        {
            get { return _sizeString; }
            set
            {
                _sizeString = value;
                this.OnPropertyChanged("SizeString");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        public int SnapshotID
        {
            get { return _snapshotID; }
            set { _snapshotID = value; }
        }

        public int BackupPath
        {
            get { return _backupPath; }
            set { _backupPath = value; }
        }

        public byte[] FilesData
        {
            get { return _filesData; }
            set { _filesData = value; }
        }

        /// <summary>
        /// Download state of an iCloud backup; each assignment through State also recomputes
        /// ICloudDownloadingIconVisibility.
        /// </summary>
        private DownloadState _state = DownloadState.None;

        public DownloadState State
        {
            get { return _state; }
            set
            {
                _state = value;
                // Downloading, Request, Wait, Finish and None show the downloading icon, and any
                // other value hides it. Until State is first assigned, the icon stays Collapsed
                // from its field initializer, even though the default state is None.
                switch (value)
                {
                    case DownloadState.Downloading:
                    case DownloadState.Request:
                    case DownloadState.Wait:
                    case DownloadState.Finish:
                    case DownloadState.None:
                        ICloudDownloadingIconVisibility = Visibility.Visible;
                        break;
                    default:
                        ICloudDownloadingIconVisibility = Visibility.Collapsed;
                        break;
                }
            }
        }

        private Visibility _iCloudDownloadingIconVisibility = Visibility.Collapsed;
        public Visibility ICloudDownloadingIconVisibility
        {
            get { return _iCloudDownloadingIconVisibility; }
            set { _iCloudDownloadingIconVisibility = value; OnPropertyChanged("ICloudDownloadingIconVisibility"); }
        }

        #endregion

    }

    /// <summary>
    /// GetBackupFoldersInfo has to fill BackupFolderList before ScanMethod can find a selected row.
    /// SelectOtherMethod works on one browsed folder and never adds it to the list.
    /// </summary>
    public class BackupFolderViewModel : ViewModelBase
    {
        public BackupFolderViewModel(UserControl control)
            : base()
        {
            this.sourceControl = control;
        }

        #region  Fields

        private UserControl sourceControl;

        private ObservableCollection<BackUpFolderModel> _backupFolderList;

        private ICommand _scanCommand;
        private ICommand _selectOtherCommand;
        /// <summary>
        /// Bound to the next button; GetBackupFoldersInfo sets it to false when BackupHelper finds
        /// no backup folders at all.
        /// </summary>
        private bool _nextButton = true;

        #endregion

        #region Define Properties

        public bool NextButton
        {
            get { return _nextButton; }
            set
            {
                _nextButton = value;
                this.OnPropertyChanged("NextButton");
            }
        }

        public ObservableCollection<BackUpFolderModel> BackupFolderList
        {
            get { return this._backupFolderList; }
            set
            {
                _backupFolderList = value;
                this.OnPropertyChanged("BackupFolderList");
            }
        }

        public ICommand ScanCommand
        {
            get
            {
                // Each read builds a new RelayCommand that calls ScanMethod; SelectOtherCommand
                // follows the same pattern.
                return new RelayCommand((param) =>
                    {
                        ScanMethod();
                    });
            }
            set
            {
                _scanCommand = value;
                this.OnPropertyChanged("ScanCommand");
            }
        }

        public ICommand SelectOtherCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    SelectOtherMethod();
                });
            }
            set
            {
                _selectOtherCommand = value;
                this.OnPropertyChanged("SelectOtherCommand");
            }
        }

        #endregion

        #region Define Methods

        /// <summary>
        /// The first row with IsSelected true is used. A null list, an empty list or no selection
        /// shows a notice and returns. The selected row's FolderPath is what the decryptor and the
        /// scan work on.
        /// </summary>
        public void ScanMethod()
        {
            BackUpFolderModel selected = null;
            if (BackupFolderList != null && BackupFolderList.Count > 0)
            {
                var models = BackupFolderList.Where(b => b.IsSelected == true);
                if (models != null && models.Count() > 0)
                {
                    int size = models.Count();
                    selected = models.First();
                }
            }

            if (selected == null)
            {
                CommonTool.PopNoticeWindow("No item has been selected.");
                return;
            }

            // An encrypted backup needs a password first. A decryptor is built for the folder and
            // PasswordWindow checks the password against it. Only a true Result continues to the
            // scan; otherwise the page stays as it is.
            if (selected.IsEncrypted)//go to next window
            {
                AbstractDecription passwordValidation = null;
                if (selected.IsModel4)
                {
                    passwordValidation = new DecriptionAbove4(selected.FolderPath);
                }
                else
                {
                    passwordValidation = new DecriptionBelow4(selected.FolderPath);
                }
                PasswordWindow pw = new PasswordWindow(passwordValidation);
                pw.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
                pw.ShowDialog();
                if (pw.Result)
                {
                    //go to doscanning window
                    ScanView scanview = new ScanView(RecoverType.Backup, sourceControl);
                    // This overload also receives the decryptor that accepted the password; the
                    // unencrypted branch below uses the overload without one.
                    ScanViewModel svm = new ScanViewModel(scanview.ButtonModelList, RecoverType.Backup, selected, passwordValidation, scanview);
                    scanview.DataContext = svm;
                    MainWindowViewModel mainvm = MainWindowManager.getInstence().MainWindowViewModelObj;
                    mainvm.ContentView = scanview;
                }
            }
            else
            {
                //go to doscanning window
                ScanView scanview = new ScanView(RecoverType.Backup, sourceControl);
                ScanViewModel svm = new ScanViewModel(scanview.ButtonModelList, RecoverType.Backup, selected, scanview);
                scanview.DataContext = svm;
                MainWindowViewModel mainvm = MainWindowManager.getInstence().MainWindowViewModelObj;
                mainvm.ContentView = scanview;
            }
        }

        /// <summary>
        /// Lets the user pick any folder and, if it holds a usable backup, goes straight to a scan
        /// without adding it to BackupFolderList. An empty SelectedPath does nothing. An invalid
        /// folder, an empty info dictionary or a failed version check each show the same notice.
        /// The metadata parsing mirrors GetBackupFoldersInfo, except that the icon and version
        /// check here run even when no Lockdown entry exists.
        /// </summary>
        private void SelectOtherMethod()
        {
            System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();
            fd.ShowDialog();

            // The dialog's result is not read; only a non-empty SelectedPath matters.
            if (!string.IsNullOrEmpty(fd.SelectedPath))
            {
                if (BackupHelper.CheckBackupFileValid(fd.SelectedPath))
                {
                    Dictionary<String, Object> dic = BackupHelper.GetInfoDic(fd.SelectedPath);
                   
                    if (dic != null && dic.Count > 0)
                    {
                        BackUpFolderModel item = new BackUpFolderModel(fd.SelectedPath);
                        bool isVerifyiOS = false;
                        if (dic.ContainsKey("Date") && dic["Date"] != null)
                        {
                            // The Date value is unboxed to DateTime?. A value of any other type
                            // throws InvalidCastException out of this method.
                            var dt = (DateTime?)dic["Date"];
                            if (dt.HasValue)
                            {
                                item.BackTime = dt;
                                // Month comes first and hours use the 24-hour clock, unlike the
                                // date-only form of iCloud rows.
                                item.BackTimeString = dt.Value.ToString("MM-dd-yyyy HH:mm:ss");
                            }
                        }

                        // Only the key's presence is checked; its value is not read.
                        if (dic.ContainsKey("BackupKeyBag"))
                        {
                            item.IsModel4 = true;
                        }

                        if (dic.ContainsKey("IsEncrypted") && dic["IsEncrypted"] != null)
                        {
                            // Convert.ToBoolean accepts a boxed bool or the strings "True" and
                            // "False" in any case. Any other string throws FormatException.
                            item.IsEncrypted = Convert.ToBoolean(dic["IsEncrypted"]);
                        }

                        if (dic.ContainsKey("Lockdown") && dic["Lockdown"] != null)
                        {

                            // Device details come from the nested Lockdown dictionary. If it is
                            // missing or not a Dictionary<String, Object>, IosVersion stays empty
                            // and the version check below rejects the backup.
                            Dictionary<String, Object> Dic = dic["Lockdown"] as Dictionary<String, Object>;
                            if (Dic != null && Dic.Count > 0)
                            {
                                if (Dic.ContainsKey("DeviceName"))
                                {
                                    item.DeviceName = Dic["DeviceName"] != null ? Dic["DeviceName"].ToString() : "";
                                }
                                if (Dic.ContainsKey("ProductType"))
                                {
                                    item.DeviceType = Dic["ProductType"] != null ? Dic["ProductType"].ToString() : "";
                                }
                                if (Dic.ContainsKey("SerialNumber"))
                                {
                                    item.SerialNumber = Dic["SerialNumber"] != null ? Dic["SerialNumber"].ToString() : "";
                                }
                                else
                                {
                                    // When Lockdown has no SerialNumber, the folder's Info.plist
                                    // is tried under the key "Serial Number". A read error or a
                                    // missing key leaves the serial empty.
                                    string plistpath = Path.Combine(item.FolderPath, @"Info.plist");
                                    if (!string.IsNullOrEmpty(plistpath) && File.Exists(plistpath))
                                    {
                                        Dictionary<String, Object> infoDic = null;
                                        try
                                        {
                                            infoDic = PListReadWrite.readPlist(plistpath) as Dictionary<String, Object>;
                                        }
                                        catch
                                        {
                                            infoDic = null;
                                        }

                                        if (infoDic != null
                                            && infoDic.Count > 0
                                            && infoDic.ContainsKey("Serial Number")
                                            && infoDic["Serial Number"] != null)
                                        {
                                            item.SerialNumber = infoDic["Serial Number"].ToString();
                                        }
                                    }
                                }

                                if (Dic.ContainsKey("ProductVersion"))
                                {
                                    item.IosVersion = Dic["ProductVersion"] != null ? Dic["ProductVersion"].ToString() : "";
                                }
                                if (Dic.ContainsKey("UniqueDeviceID"))
                                {
                                    item.UUID = Dic["UniqueDeviceID"] != null ? Dic["UniqueDeviceID"].ToString() : "";
                                }
                            }
                        }
                        // Same icon rule as the iCloud constructor: "ipad", then "ipod", with
                        // iPhone as the fallback.
                        if (item.DeviceType.ToLower().Contains("ipad"))
                        {
                            item.IconPath = @"/Resources/Images/BackupView/ipad.png";
                        }
                        else if (item.DeviceType.ToLower().Contains("ipod"))
                        {
                            item.IconPath = @"/Resources/Images/BackupView/ipod.png";
                        }
                        else
                        {
                            item.IconPath = @"/Resources/Images/BackupView/iphone.png";
                        }

                        // Backups whose major version is 1, 2 or 3, or that have no version,
                        // are rejected. Only the part before the first dot is compared, so a
                        // version such as "10.3" is accepted.
                        if (!string.IsNullOrEmpty(item.IosVersion) && !new[] { "1", "2", "3" }.Contains(item.IosVersion.Split('.')[0]))
                        {
                            isVerifyiOS = true;
                        }

                        // From here the flow matches ScanMethod, applied to this new row instead
                        // of a selected list entry.
                        if (isVerifyiOS)
                        {
                            if (item.IsEncrypted)
                            {
                                item.LockVisibility = Visibility.Visible;
                            }

                            if (item.IsEncrypted)//go to next window
                            {
                                AbstractDecription passwordValidation = null;
                                if (item.IsModel4)
                                {
                                    passwordValidation = new DecriptionAbove4(item.FolderPath);
                                }
                                else
                                {
                                    passwordValidation = new DecriptionBelow4(item.FolderPath);
                                }
                                PasswordWindow pw = new PasswordWindow(passwordValidation);
                                pw.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
                                pw.ShowDialog();
                                if (pw.Result)
                                {
                                    //go to doscanning window
                                    ScanView scanview = new ScanView(RecoverType.Backup, sourceControl);
                                    ScanViewModel svm = new ScanViewModel(scanview.ButtonModelList, RecoverType.Backup, item, passwordValidation, scanview);
                                    scanview.DataContext = svm;
                                    MainWindowViewModel mainvm = MainWindowManager.getInstence().MainWindowViewModelObj;
                                    mainvm.ContentView = scanview;
                                }
                            }
                            else
                            {
                                //go to doscanning window
                                ScanView scanview = new ScanView(RecoverType.Backup, sourceControl);
                                ScanViewModel svm = new ScanViewModel(scanview.ButtonModelList, RecoverType.Backup, item, scanview);
                                scanview.DataContext = svm;
                                MainWindowViewModel mainvm = MainWindowManager.getInstence().MainWindowViewModelObj;
                                mainvm.ContentView = scanview;
                            }
                        }
                        else
                        {
                            // Shown when the version check fails; the same resource key is used
                            // for an empty info dictionary and for an invalid folder below.
                            CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("text_progress_id_8"));
                        }
                    }
                    else
                    {
                        CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("text_progress_id_8"));
                    }
                }
                else
                {
                    CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("text_progress_id_8"));
                }
            }
        }

        /// <summary>
        /// Rebuilds BackupFolderList from BackupHelper.GetiTunesBackupFolders. Clearing and adding
        /// go through Dispatcher.Invoke, so the bound collection changes on the UI thread even when
        /// this method runs on another thread. A backup appears only if its folder passes
        /// CheckBackupFileValid, yields a non-empty info dictionary, has a Lockdown entry and
        /// passes the version check.
        /// </summary>
        public void GetBackupFoldersInfo()
        {
            if (BackupFolderList != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        BackupFolderList.Clear();
                    }));
            }
            else
            {
                BackupFolderList = new ObservableCollection<BackUpFolderModel>();
            }
            // Rejected folders are skipped without a notice, unlike in SelectOtherMethod.
            List<String> allBacks = BackupHelper.GetiTunesBackupFolders();
            if (allBacks != null && allBacks.Count > 0)
            {
                foreach (String backFolder in allBacks)
                {
                    if (BackupHelper.CheckBackupFileValid(backFolder))
                    {
                        Dictionary<String, Object> dic = BackupHelper.GetInfoDic(backFolder);
                        if (dic != null && dic.Count > 0)
                        {
                            BackUpFolderModel item = new BackUpFolderModel(backFolder);
                            bool isVerifyiOS = false;
                            if (dic.ContainsKey("Date") && dic["Date"] != null)
                            {
                                var dt = (DateTime?)dic["Date"];
                                if (dt.HasValue)
                                {
                                    item.BackTime = dt;
                                    item.BackTimeString = dt.Value.ToString("MM-dd-yyyy HH:mm:ss");
                                }
                            }

                            if (dic.ContainsKey("BackupKeyBag"))
                            {
                                item.IsModel4 = true;
                            }

                            if (dic.ContainsKey("IsEncrypted") && dic["IsEncrypted"] != null)
                            {
                                item.IsEncrypted = Convert.ToBoolean(dic["IsEncrypted"]);
                            }

                            // Here the icon choice and version check sit inside the Lockdown
                            // block, so a backup without a Lockdown entry never reaches them and
                            // is not listed.
                            if (dic.ContainsKey("Lockdown") && dic["Lockdown"] != null)
                            {

                                Dictionary<String, Object> Dic = dic["Lockdown"] as Dictionary<String, Object>;
                                if (Dic != null && Dic.Count > 0)
                                {
                                    if (Dic.ContainsKey("DeviceName"))
                                    {
                                        item.DeviceName = Dic["DeviceName"] != null ? Dic["DeviceName"].ToString() : "";
                                    }
                                    if (Dic.ContainsKey("ProductType"))
                                    {
                                        item.DeviceType = Dic["ProductType"] != null ? Dic["ProductType"].ToString() : "";
                                    }
                                    if (Dic.ContainsKey("SerialNumber"))
                                    {
                                        item.SerialNumber = Dic["SerialNumber"] != null ? Dic["SerialNumber"].ToString() : "";
                                    }
                                    else
                                    {
                                        string plistpath = Path.Combine(backFolder, @"Info.plist");
                                        if (!string.IsNullOrEmpty(plistpath) && File.Exists(plistpath))
                                        {
                                            Dictionary<String, Object> infoDic = null;
                                            try
                                            {
                                                infoDic = PListReadWrite.readPlist(plistpath) as Dictionary<String, Object>;
                                            }
                                            catch
                                            {
                                                infoDic = null;
                                            }

                                            if (infoDic != null
                                                && infoDic.Count > 0
                                                && infoDic.ContainsKey("Serial Number")
                                                && infoDic["Serial Number"] != null)
                                            {
                                                item.SerialNumber = infoDic["Serial Number"].ToString();
                                            }
                                        }
                                    }

                                    if (Dic.ContainsKey("ProductVersion"))
                                    {
                                        item.IosVersion = Dic["ProductVersion"] != null ? Dic["ProductVersion"].ToString() : "";
                                    }
                                    if (Dic.ContainsKey("UniqueDeviceID"))
                                    {
                                        item.UUID = Dic["UniqueDeviceID"] != null ? Dic["UniqueDeviceID"].ToString() : "";
                                    }
                                }
                                if (item.DeviceType.ToLower().Contains("ipad"))
                                {
                                    item.IconPath = @"/Resources/Images/BackupView/ipad.png";
                                }
                                else if (item.DeviceType.ToLower().Contains("ipod"))
                                {
                                    item.IconPath = @"/Resources/Images/BackupView/ipod.png";
                                }
                                else
                                {
                                    item.IconPath = @"/Resources/Images/BackupView/iphone.png";
                                }

                                // Same major-version rule as in SelectOtherMethod: "4.3" or "12.1"
                                // passes, while "3.1.3" or an empty version does not.
                                if (!string.IsNullOrEmpty(item.IosVersion) && !new[] { "1", "2", "3" }.Contains(item.IosVersion.Split('.')[0]))
                                {
                                    isVerifyiOS = true;
                                }
                                if (isVerifyiOS)
                                {

                                    if (item.IsEncrypted)
                                    {
                                        item.LockVisibility = Visibility.Visible;
                                    }
                                    Application.Current.Dispatcher.Invoke(
                                        new Action(() =>
                                        {
                                            BackupFolderList.Add(item);
                                        }));
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                // NextButton changes only when no backup folders exist at all; a list whose
                // folders are all rejected leaves it as it was.
                NextButton = false;
            }

            {
                // Sizes are computed on a separate thread after the list is built, so listing does
                // not wait for directory walks. Exceptions are logged with their stack trace and
                // message rather than escaping the thread.
                Thread th = new Thread(() =>
                {
                    try
                    {
                        GetFolderSize();
                    }
                    catch (Exception e)
                    {
                        LogMessager.WriteDebug(string.Format("get backup folder size error!---StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                    }
                });
                th.Start();
            }
        }

        /// <summary>
        /// Walks each row's folder with CommonTool.GetSizeOfDir and stores the total in Size. Only
        /// a positive size updates SizeString, through the dispatcher; a zero result leaves the
        /// string empty.
        /// </summary>
        private void GetFolderSize()
        {
            if (BackupFolderList != null && BackupFolderList.Count > 0)
            {
                foreach (var item in BackupFolderList)
                {
                    item.Size = CommonTool.GetSizeOfDir(item.FolderPath);
                    if (item.Size > 0)
                    {
                        // The text is formatted off the UI thread and captured in a local, so the
                        // dispatched action only assigns it.
                        String sizestring = CommonTool.GetFileSizeString(item.Size);
                        Application.Current.Dispatcher.Invoke(
                            new Action(() =>
                                {
                                    item.SizeString = sizestring;
                                })); 
                    }
                }
            }
        }
        #endregion
    }
}

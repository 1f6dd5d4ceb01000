/*
 * Drives the detail view listing the photo files of one app found in a scan. The constructor
 * starts a background thread that builds one AppPhotoViewModel per file and adds each one to the
 * bound DataList on the UI thread; _sourceData then keeps the full loaded set so a search can
 * filter DataList and later restore it. _loadVersion is bumped by every reload, so adds still
 * queued from an older load drop themselves instead of mixing into the new list. After each change
 * the item count and total size are rebuilt into AppPhotoCount and shown in TitleName. Thumbnails
 * are fetched on demand, and the current selection feeds export.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using System.Windows.Input;
using DeviceConnector;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows;
using DataRecovery.Utilities.Generate;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel.Windows;
using ToolsBag.SysLog;
using System.Windows.Threading;
namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class AppPhotoDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Set on the UI thread by GetData before any item is added, and given to each new item as
        /// a placeholder until GetPhotoThumbnail replaces it.
        /// </summary>
        public BitmapImage DefualtImage;
        /// <summary>
        /// Holds the full result of the last load or recover filter; search reads from it and
        /// ResetContactData copies it back into DataList.
        /// </summary>
        private List<AppPhotoViewModel> _sourceData = new List<AppPhotoViewModel>();
        private string _appPhotoCount = "";
        private ObservableCollection<AppPhotoViewModel> _dataList = new ObservableCollection<AppPhotoViewModel>();
        /// <summary>
        /// Only changed on the UI thread. GetData captures its value and checks it before each add,
        /// so a later GetData or GetRecoverData call makes an earlier load's pending adds return
        /// early.
        /// </summary>
        private int _loadVersion;
        #region Property

        public string AppPhotoCount
        {
            get
            {
                return _appPhotoCount;
            }
            set
            {
                _appPhotoCount = value;
            }
        }

        private long _totalFileSize;
        public long TotalFileSize
        {
            get { return _totalFileSize; }
            set { _totalFileSize = value; }
        }




        public ObservableCollection<AppPhotoViewModel> DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                OnPropertyChanged("DataList");
            }
        }

        private DeviceConnector.iDevice _device;
        public DeviceConnector.iDevice Idevice
        {
            get { return _device; }
            set { _device = value; }
        }

        private ICommand _exportCommand;
        public ICommand ExportCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.Export();
                });
            }
            set { _exportCommand = value; }
        }

        private ICommand _showRecoverDataTypeCommand;

        public ICommand ShowRecoverDataTypeCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.ShowRecoverDataType(param);
                });
            }
            set { _showRecoverDataTypeCommand = value; }
        }
        #endregion

        #region Method
        /// <summary>
        /// Maps the view's parameter to a reload: 0 loads every file, 1 keeps only files not marked
        /// deleted, -1 keeps only deleted ones. Any other value does nothing.
        /// </summary>
        void ShowRecoverDataType(object p)
        {
            int type = Convert.ToInt32(p);
            if (type == 0)
            {
                GetData();
            }
            else if (type == 1)
            {
                GetRecoverData(type);
            }
            else if (type == -1)
            {
                GetRecoverData(type);
            }
        }
        /// <summary>
        /// Unlike GetData, this does the whole clear-and-filter in one dispatcher call, so the list
        /// changes in one step. Raising _loadVersion there stops any background GetData still
        /// adding items. Every kept item starts selected. When FilesList is null or empty, the list
        /// is left as it was and only the title is refreshed.
        /// </summary>
        void GetRecoverData(int dataType)
        {
            if (this.sourceDataModel.FilesList != null && sourceDataModel.FilesList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DataList.Clear();
                    _sourceData.Clear();
                    _loadVersion++;
                    AppPhotoViewModel appPhotoVM = null;
                    foreach (AppFileViewModel appFVM in sourceDataModel.FilesList)
                    {
                        appPhotoVM = new AppPhotoViewModel(appFVM);

                        if (dataType == -1 && appPhotoVM.IsDeleteData)
                        {
                            appPhotoVM.IsSelected = true;
                            DataList.Add(appPhotoVM);
                        }
                        else if (dataType == 1 && (!appPhotoVM.IsDeleteData))
                        {
                            appPhotoVM.IsSelected = true;
                            DataList.Add(appPhotoVM);
                        }
                    }
                });
                // Runs after the dispatcher call has returned, so DataList already holds the
                // filtered items when they are counted and copied into _sourceData.
                ComputeAppPhotoCount();
                _sourceData.AddRange(DataList);
            }
            SetTitleName();
        }
        //导出按钮命令
        private void Export()
        {
            if (!CommonTool.CheckProgramIsRegister())
                return;

            string exportPath = CommonTool.GetExportPath();
            if (string.IsNullOrEmpty(exportPath))
                return;

            ProgressWindow progressWindow = new ProgressWindow();
            progressWindow.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
            progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            FileExpoter fileExpoter = new FileExpoter(_scanDataType, GenerateEnum.Other, this, exportPath, _sftpClient);
            ExportProgressViewModel progressViewModel = new ExportProgressViewModel(fileExpoter, progressWindow);
            progressWindow.DataContext = progressViewModel;
            progressWindow.ShowDialog();
        }
        #endregion


        #region 构造
        private string _recordSearch = "";

        /// <summary>
        /// The constructor returns at once. Loading runs on a new thread, so DataList fills in
        /// after construction, one item per dispatcher call.
        /// </summary>
        public AppPhotoDetailViewModel(SinggleAppViewModel model,
            AppFileManager appFileManager, DeviceConnector.SFTPClient sftpClient,
            DataRecovery.Utilities.ScanDataType appScanType)
        {
            sourceDataModel = model;
            _appFileManager = appFileManager;
            _device = MainWindowManager.getInstence().MainWindowViewModelObj.idevice;
            _sftpClient = sftpClient;
            _scanDataType = appScanType;
            Thread t = new Thread(() =>
            {
                GetData();
            });
            t.Start();
        }

        /// <summary>
        /// Runs on the background thread from the constructor or on the caller's thread from
        /// ShowRecoverDataType. Each AppPhotoViewModel is built off the UI thread, and only the add
        /// is sent to the dispatcher. The version taken in the first invoke is checked before every
        /// add and before the final copy into _sourceData, so a load that has been replaced stops
        /// touching the list.
        /// </summary>
        void GetData()
        {
            if (this.sourceDataModel.FilesList != null && sourceDataModel.FilesList.Count > 0)
            {
                int version = 0;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DefualtImage = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_photo.png", UriKind.Relative));
                    DataList.Clear();
                    _sourceData.Clear();
                    version = ++_loadVersion;
                });

                foreach (AppFileViewModel appFVM in sourceDataModel.FilesList)
                {
                    AppPhotoViewModel appPhotoVM = new AppPhotoViewModel(appFVM);
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (version != _loadVersion)
                            return;
                        appPhotoVM.PhotoThumbnail = DefualtImage;
                        appPhotoVM.IsSelected = true;
                        DataList.Add(appPhotoVM);
                    }));
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (version != _loadVersion)
                        return;
                    _sourceData.AddRange(DataList);
                    ComputeAppPhotoCount();
                });
            }
            SetTitleName();
        }

        #region Compute And Set TitleName
        /// <summary>
        /// Zeroes the total and then sums AppSize over DataList, so the size reflects what is shown
        /// now (for example a search result), not _sourceData.
        /// </summary>
        private void ComputeAppPhotoSize()
        {
            if (this.TotalFileSize != 0)
            {
                this.TotalFileSize = 0;
            }
            foreach (AppPhotoViewModel item in DataList)
            {
                AppPhotoViewModel model = (AppPhotoViewModel)item;
                TotalFileSize += model.AppSize;
            }
        }

        /// <summary>
        /// Builds the summary from scratch each time: count, the localized "item_id" text, and the
        /// total size formatted with GetFileSizeString. For example, 3 visible items give "3
        /// &lt;item text&gt;, &lt;size&gt;". With an empty list the text is replaced with the
        /// literal "0 item".
        /// </summary>
        private void ComputeAppPhotoCount()
        {
            if (AppPhotoCount != "")
            {
                AppPhotoCount = "";
            }
            ComputeAppPhotoSize();
            AppPhotoCount += DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id") + ", " +
                CommonTool.GetFileSizeString(TotalFileSize, 1);
            if (DataList.Count == 0)
            {
                AppPhotoCount = "0 item";
            }
        }

        /// <summary>
        /// Example: app name "Foo" with an empty list gives "Foo (0 item)". It uses AppPhotoCount
        /// as it stands, so it must run after ComputeAppPhotoCount to show current numbers.
        /// </summary>
        private void SetTitleName()
        {
            TitleName = sourceDataModel.AppName + " (" + AppPhotoCount + ")";
        }
        #endregion

        /// <summary>
        /// Thumbnail data is fetched from the app file manager only once, then cached on the item.
        /// If fetching throws, the error is logged and the data stays null, so the next call tries
        /// again. The image itself is generated on the UI thread. A failure there is logged and
        /// leaves the placeholder in place.
        /// </summary>
        public void GetPhotoThumbnail(AppPhotoViewModel appPhotoVM)
        {
            if (appPhotoVM.AppPhotoThumbnailData == null)
            {
                try
                {
                    appPhotoVM.AppPhotoThumbnailData = _appFileManager.GetPhotoThumbnailData(appPhotoVM);
                }
                catch (Exception ex)
                {
                    appPhotoVM.AppPhotoThumbnailData = null;
                    LogMessager.WriteInfo("Get App Photo Ex:" + ex.ToString());
                }
            }
            if (appPhotoVM.AppPhotoThumbnailData != null)
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        appPhotoVM.PhotoThumbnail = appPhotoVM.AppPhotoThumbnailData.GenerateThumbnail();
                    });
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("generate app photo fail" + ex.ToString());
                }
            }
        }
        #endregion

        #region Selected Data
        /// <summary>
        /// Returns only items that are in DataList now, so while a search filter is active,
        /// selected items hidden by it are left out.
        /// </summary>
        public List<AppPhotoViewModel> GetSelectedAppPhotoVMS()
        {
            List<AppPhotoViewModel> appPhotoVMS = new List<AppPhotoViewModel>();
            if (DataList != null && DataList.Count > 0)
            {
                foreach (var o in DataList)
                {
                    if (o.IsSelected == true)
                    {
                        appPhotoVMS.Add(o);
                    }
                }
            }
            return appPhotoVMS;
        }

        /// <summary>
        /// Clears selection on visible items only; items removed from DataList by a search keep
        /// their IsSelected value.
        /// </summary>
        internal void UnSelectAllItems()
        {
            for (int index = 0; index < DataList.Count; index++)
            {
                DataList[index].IsSelected = false;
            }
        }
        #endregion

        #region Search Method
        object searchObject = new object();
        /// <summary>
        /// Does nothing before the first load fills _sourceData. The Monitor lock keeps concurrent
        /// searches from rebuilding DataList at the same time. The match is case-insensitive on the
        /// file name side only: FileName is lowercased and checked for searchText as given. An
        /// empty text restores the full list, but only when DataList is smaller or larger than
        /// _sourceData.
        /// </summary>
        public void SearchContactData(string searchText)
        {
            if (_sourceData == null || _sourceData.Count == 0)
            {
                return;
            }
            bool searchTaken = false;
            try
            {
                Monitor.Enter(searchObject, ref searchTaken);

                _recordSearch = searchText;
                if (string.IsNullOrEmpty(searchText))
                {
                    if (_sourceData.Count != DataList.Count)
                    {
                        ResetContactData();
                    }
                    return;
                }
                List<AppPhotoViewModel> _contacts = _sourceData.ToList();
                List<AppPhotoViewModel> FindContacts = _contacts.FindAll(d => (!string.IsNullOrEmpty(d.FileName) && d.FileName.ToLower().Contains(searchText)));

                Application.Current.Dispatcher.Invoke(() =>
                {
                    DataList.Clear();
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (AppPhotoViewModel appVM in FindContacts)
                        {
                            DataList.Add(appVM);
                        }
                        ComputeAppPhotoCount();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(_recordSearch))
                        {
                            Application.Current.Dispatcher.Invoke(
                                () => { ResetContactData(); });
                        }
                        else
                        {
                            ComputeAppPhotoCount();
                        }

                    }
                });
                SetTitleName();
            }
            finally
            {
                if (searchTaken)
                {
                    Monitor.Exit(searchObject);
                }
            }

        }

        /// <summary>
        /// Clears DataList and then re-adds every item from _sourceData with one dispatcher call
        /// per item, before recounting and resetting the title.
        /// </summary>
        private void ResetContactData()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                DataList.Clear();
            });
            foreach (AppPhotoViewModel appVM in _sourceData)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DataList.Add(appVM);
                });
            }
            ComputeAppPhotoCount();
            SetTitleName();
        }



        #endregion       

        #region Variable Defintion
        DataRecovery.ViewModel.ScanDataDetailViewModel.SinggleAppViewModel sourceDataModel;
        private AppFileManager _appFileManager;

        private DeviceConnector.SFTPClient _sftpClient;
        private DataRecovery.Utilities.ScanDataType _scanDataType;
        private DataRecovery.Utilities.RecoverType _recoverType;

        #endregion


    }
}

/*
 * Loads the photo and video entries of one scanned data type into two views: a flat list of
 * PhotoViewModel items, and a list of ViewDataModel groups keyed by each item's TimeGroup. It
 * keeps a count-and-size summary and a localized title in step with both views. The constructor
 * fills both views on a worker thread, and changes to DataList and PhotoDataList are made on the
 * UI thread through the application dispatcher. _sourceData and _sourcePhotoData keep the loaded
 * flat and grouped results, so the two search methods can filter them and later restore them.
 * Group and item check commands keep group check boxes and item selection in agreement, and Export
 * passes the selected flat items to a file exporter behind a modal progress window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.Utilities;
using BackupProject.DataCenter;
using ToolsBag.SysLog;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel.Windows;
using DataRecovery.Utilities.Generate;
using DeviceConnector;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// Filtering and grouping move the same PhotoViewModel instances from
    /// sourceDataModel.DataDetailList between lists. Selection, ParentID and thumbnails set through
    /// one view therefore show up in the other.
    /// </summary>
    public class PhotoDetailViewModel : ViewModelBase
    {
        #region variable
        /// <summary>
        /// The scanned data type whose DataDetailList is the only input; entries that are not
        /// PhotoViewModel are skipped everywhere it is read.
        /// </summary>
        private DataTypeModel sourceDataModel;

        /// <summary>
        /// 数据库源数据
        /// </summary>
        private List<PhotoViewModel> _sourceData = new List<PhotoViewModel>();


        /// <summary>
        /// Grouped counterpart of _sourceData. It holds the groups built by the last GetPhotoData
        /// or GetRecoverPhotoData call, which SearchContactListData filters and
        /// ResetContactListData puts back.
        /// </summary>
        private List<ViewDataModel> _sourcePhotoData = new List<ViewDataModel>();

        /// <summary>
        /// 数据管理器
        /// </summary>
        private PhotoManager _photoManager;

        /// <summary>
        /// 默认图片
        /// </summary>
        public BitmapImage DefaultImage;

        /// <summary>
        /// 默认视频图片
        /// </summary>
        public BitmapImage DefaultVideo;

        /// <summary>
        /// 扫描数据类型
        /// </summary>
        private ScanDataType _scanDataType;

        /// <summary>
        /// 设备操作客户端
        /// </summary>
        private SFTPClient _sftpClient;

        /// <summary>
        /// 照片个数
        /// </summary>
        private string _photoCount = "";
        /// <summary>
        /// Summary text written by ComputePhotoCount or ComputePhotoListCount, whichever ran last,
        /// and copied into the title by SetTitleName; the setter raises no change notification.
        /// </summary>
        public string PhotoCount
        {
            get { return _photoCount; }
            set { _photoCount = value; }
        }

        /// <summary>
        /// 照片总大小
        /// </summary>
        private long _totalPhotoSize = 0;
        /// <summary>
        /// Sum of FileSize over the items last counted; each size method resets it to zero before
        /// adding.
        /// </summary>
        public long TotalPhotoSize
        {
            get { return _totalPhotoSize; }
            set { _totalPhotoSize = value; }
        }

        /// <summary>
        /// 浏览时间分类的数据
        /// </summary>
        private List<PhotoViewModel> _dataLists = new List<PhotoViewModel>();

       
        /// <summary>
        /// 选中的照片数据
        /// </summary>
        private List<PhotoViewModel> _selectedPhotoViewModelList = new List<PhotoViewModel>();
        public List<PhotoViewModel> SelectedPhotoViewModelList
        {
            get
            {
                return _selectedPhotoViewModelList;
            }
            set
            {
                _selectedPhotoViewModelList = value;
            }
        }

        /// <summary>
        /// 照片显示的数据集合
        /// </summary>
        private ObservableCollection<PhotoViewModel> _dataList = new ObservableCollection<PhotoViewModel>();
        /// <summary>
        /// Flat list shown to the user. CanExecuteExport, GetSelectedPhotoViewModels and
        /// UnSelectAllItems all read it, so a flat search also narrows what can be exported.
        /// </summary>
        public ObservableCollection<PhotoViewModel> DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                OnPropertyChanged("DataList");
            }
        }

        /// <summary>
        /// 按时间分类的图片
        /// </summary>
        private ObservableCollection<ViewDataModel> _photodataList = new ObservableCollection<ViewDataModel>();
        /// <summary>
        /// Groups shown in the time view. ClickChildCheckMethod finds a group here by Id, so Ids
        /// are numbered 0 upward each time the groups are rebuilt.
        /// </summary>
        public ObservableCollection<ViewDataModel> PhotoDataList
        {
            get { return _photodataList;}
            set
            {
                _photodataList = value;
                OnPropertyChanged("PhotoDataList");
            }
        }

        /// <summary>
        /// 查询字段
        /// </summary>
        private string _recordSearch = "";
        /// <summary>
        /// Lock shared by both search methods so two searches never rebuild the lists at once; the
        /// constructor's loading thread does not take it.
        /// </summary>
        private object searchObject = new object();

        private bool _isTimeList = false;
        /// <summary>
        /// 按时间分类
        /// </summary>
        public bool IsTimeList
        {
            get { return _isTimeList; }
            set
            {
                _isTimeList = value;
                OnPropertyChanged("IsTimeList");
            }
        }
        #endregion

        public PhotoDetailViewModel(DataTypeModel model, PhotoManager manager, SFTPClient sftpClient)
        {
            sourceDataModel = model;
            _photoManager = manager;
            _scanDataType = model.DataType;
            _sftpClient = sftpClient;
            // Loading runs on a separate thread, so the constructor returns at once and the lists
            // fill in as the dispatcher calls complete. GetData must run first because it creates
            // DefaultVideo, which GetPhotoThumbnail falls back to. Because GetPhotoData runs last,
            // its group count is the PhotoCount left in the title.
            Thread t = new Thread(new ThreadStart(() =>
                {
                    GetData();
                    GetPhotoData();
                }));
            t.Start();
        }

        #region 导出命令
        /// <summary>
        /// 导出命令
        /// </summary>
        private ICommand _exprortCommand;
        public ICommand ExportCommand
        {
            get
            {
                // A new RelayCommand is built on each read; its can-execute test scans DataList
                // again for a selected item.
                return new RelayCommand(param => this.Export(), pa => CanExecuteExport(pa));
            }
            set
            {
                _exprortCommand = value;
            }
        }

        /// <summary>
        /// 是否可以执行导出命令
        /// </summary>
        /// <param name="pa"></param>
        /// <returns></returns>
        private bool CanExecuteExport(object pa)
        {
            // Export becomes available as soon as one item in DataList is selected; with an empty
            // list it stays unavailable.
            foreach (PhotoViewModel tmp in DataList)
            {
                if (tmp.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 显示删除除照片命令
        /// <summary>
        /// 显示删除除照片命令
        /// </summary>
        private ICommand _showRecoverDataTypeCommand;
        public ICommand ShowRecoverDataTypeCommand
        {
            get
            {
                // The command parameter picks which subset to show; ShowRecoverDataType maps its
                // values.
                return new RelayCommand(param => this.ShowRecoverDataType(param));
            }
            set
            {
                _showRecoverDataTypeCommand = value;
            }
        }

        /// <summary>
        /// 显示数据类型
        /// </summary>
        /// <param name="p"></param>
        private void ShowRecoverDataType(object p)
        {
            // Convert.ToInt32 turns a null parameter into 0, so a missing parameter reloads
            // everything; a non-numeric string throws. 0 reloads all photos, 1 keeps items not
            // marked deleted, -1 keeps only deleted ones, and 2 keeps only paths ending in "mov".
            // Any other number leaves both views unchanged.
            int showDataType = Convert.ToInt32(p);
            if (showDataType == 0)
            {
                GetData();
                GetPhotoData();
            }
            else if (showDataType == 1)
            {
                // Each filter first rebuilds the flat list and then groups that result, so
                // GetRecoverPhotoData must follow GetRecoverData.
                GetRecoverData(showDataType);
                GetRecoverPhotoData(showDataType);
            }
            else if (showDataType == -1)
            {
                GetRecoverData(showDataType);
                GetRecoverPhotoData(showDataType);
            }
            else if (showDataType == 2)
            {
                GetRecoverData(showDataType);
                GetRecoverPhotoData(showDataType);
            }
        }

        /// <summary>
        /// Rebuilds DataList from the full source using the filter chosen by dataType, and replaces
        /// _sourceData with the result so later flat searches work on the filtered set. When the
        /// source list is null or empty nothing is cleared, but the title is still refreshed.
        /// </summary>
        private void GetRecoverData(int dataType)
        {
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                // The whole filter pass runs inside one dispatcher call, which blocks the calling
                // thread until the UI thread has finished it.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    _sourceData.Clear();
                    if (TotalPhotoSize != 0)
                    {
                        TotalPhotoSize = 0;
                    }
                    PhotoCount = "0 item";

                    foreach (DataViewModelBase vm in sourceDataModel.DataDetailList)
                    {
                        if (vm is PhotoViewModel)
                        {
                            PhotoViewModel dvm = vm as PhotoViewModel;
                            // Each kept item is marked selected and gets a default thumbnail. It
                            // gets the video image when FilePath, or else LocalPath, ends in "mov"
                            // in any letter case. Example: FilePath "IMG_1.MOV" lower-cases to
                            // "img_1.mov" and gets DefaultVideo.
                            if (dataType == -1)
                            {
                                if (dvm.IsDeletedPhoto)
                                {
                                    if (dvm.FilePath != null && dvm.FilePath.ToLower().EndsWith("mov"))
                                    {
                                        dvm.PhotoThumbnail = DefaultVideo;
                                    }
                                    else
                                        if (dvm.LocalPath != null && dvm.LocalPath.ToLower().EndsWith("mov"))
                                        {
                                            dvm.PhotoThumbnail = DefaultVideo;
                                        }
                                        else
                                        {
                                            dvm.PhotoThumbnail = DefaultImage;
                                        }
                                    dvm.IsSelected = true;
                                    DataList.Add(dvm);
                                }
                            }
                            else if (dataType == 1)
                            {
                                if (dvm.IsDeletedPhoto == false)
                                {
                                    if (dvm.FilePath != null && dvm.FilePath.ToLower().EndsWith("mov"))
                                    {
                                        dvm.PhotoThumbnail = DefaultVideo;
                                    }
                                    else
                                        if (dvm.LocalPath != null && dvm.LocalPath.ToLower().EndsWith("mov"))
                                        {
                                            dvm.PhotoThumbnail = DefaultVideo;
                                        }
                                        else
                                        {
                                            dvm.PhotoThumbnail = DefaultImage;
                                        }

                                    dvm.IsSelected = true;
                                    DataList.Add(dvm);
                                }
                            }
                            else if (dataType == 2)
                            {
                                // Type 2 ignores the deleted flag and keeps only entries whose
                                // FilePath or LocalPath ends in "mov"; every other entry is
                                // dropped.
                                if (dvm.FilePath != null && dvm.FilePath.ToLower().EndsWith("mov"))
                                {
                                    dvm.PhotoThumbnail = DefaultVideo;
                                    dvm.IsSelected = true;
                                    DataList.Add(dvm);
                                }
                                else if (dvm.LocalPath != null && dvm.LocalPath.ToLower().EndsWith("mov"))
                                {
                                    dvm.PhotoThumbnail = DefaultVideo;
                                    dvm.IsSelected = true;
                                    DataList.Add(dvm);
                                }

                            }
                        }
                    }
                    // Runs after the loop inside the same dispatcher call, so the snapshot holds
                    // exactly the filtered items.
                    _sourceData.AddRange(DataList);
                    ComputePhotoCount();
                }));
            }
            SetTitleName();
        }

        /// <summary>
        /// Groups the current DataList by TimeGroup into PhotoDataList and replaces
        /// _sourcePhotoData with those groups. DataList is read on the calling thread, so this
        /// method relies on GetRecoverData's synchronous dispatcher call having already filled it.
        /// </summary>
        private void GetRecoverPhotoData(int dataType)
        {
            ObservableCollection<PhotoViewModel> dataList = DataList;
            _dataLists.Clear();
            _sourcePhotoData.Clear();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PhotoDataList.Clear();
            }));

            foreach (PhotoViewModel dataItem in dataList)
            {
                _dataLists.Add(dataItem);
            }
            // GroupBy keeps the order in which each TimeGroup key first appears, so group Ids 0,
            // 1, 2 follow that order.
            IEnumerable<IGrouping<string, PhotoViewModel>> g_data =
            _dataLists.GroupBy<PhotoViewModel, string>(m => m.TimeGroup);
            if (g_data != null && g_data.Count() > 0)
            {
                int id = 0;
                foreach (IGrouping<string, PhotoViewModel> item in g_data)
                {
                    string titleGroup = item.Key;
                    ViewDataModel viewDataItem = new ViewDataModel();
                    viewDataItem.Id = id;
                    viewDataItem.IsChecked = true;
                    // For deleted items every group gets the same localized label in place of its
                    // time text, so several groups can show one title while keeping separate Ids.
                    if (dataType == -1)
                    {
                        viewDataItem.TimeText = LanguageResManager.GetResourceValue("Deleted_id");
                    }
                    else
                    {
                        viewDataItem.TimeText = titleGroup;
                    }

                    // viewDataItem and dataModel are declared inside the loops so each command
                    // captures its own group or item. ParentID links an item back to the group Id
                    // that ClickChildCheckMethod looks up.
                    viewDataItem.ClickParentCheck = new RelayCommand(param => this.ClickParentCheckMethod(viewDataItem)); 
                    foreach (PhotoViewModel subItem in item)
                    {
                        PhotoViewModel dataModel = subItem;
                        dataModel.ParentID = viewDataItem.Id;
                        dataModel.ClickChildCheck = new RelayCommand(param => this.ClickChildCheckMethod(dataModel));
                        dataModel.DayText = dataModel.Name;
                        // Can replace the default thumbnail set by GetRecoverData with a generated
                        // one when thumbnail data is available.
                        GetPhotoThumbnail(dataModel);
                        viewDataItem.DayList.Add(dataModel);
                    }
                    // The group is added only after its DayList is complete, because DayList is a
                    // plain List and raises no change events for later additions.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        PhotoDataList.Add(viewDataItem);
                    }));
                    id++;
                }
                // The count written here is the number of groups, not photos, and it overwrites
                // the flat count. When DataList is empty no group is made, and the flat "0 item"
                // text stays.
                _sourcePhotoData.AddRange(PhotoDataList);
                ComputePhotoListCount();
            }
            SetTitleName();
        }
        #endregion

        private void SetTitleName()
        {
            // The title is the localized label for the scan type followed by PhotoCount in
            // parentheses; any type other than CameraRoll or PhotoStream uses the third label.
            // Example: PhotoCount "0 item" makes the title end in " (0 item)".
            if (_scanDataType == ScanDataType.CameraRoll)
            {
                TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_10") + " (" + PhotoCount + ")";
            }
            else if (_scanDataType == ScanDataType.PhotoStream)
            {
                TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_11") + " (" + PhotoCount + ")";
            }
            else
            {
                TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_12") + " (" + PhotoCount + ")";
            }
        }

        #region 计算照片容量/照片数量
        /// <summary>
        /// 计算照片容量
        /// </summary>
        private void ComputePhotoSize()
        {
            // Sums FileSize over the flat list. Example: items of 1000 and 3000 give
            // TotalPhotoSize 4000.
            if (TotalPhotoSize != 0)
            {
                TotalPhotoSize = 0;
            }
            foreach (PhotoViewModel vm in DataList)
            {
                PhotoViewModel dataVm = vm;
                TotalPhotoSize += dataVm.FileSize;
            }
        }
        /// <summary>
        /// 计算照片数量
        /// </summary>
        private void ComputePhotoCount()
        {
            // Builds "N <item text>,<size>" from DataList: N is the item count and the size comes
            // from CommonTool.GetFileSizeString over TotalPhotoSize. An empty list short-circuits
            // to "0 item" and leaves TotalPhotoSize as it was. Example: items of 1000 and 3000
            // give "2 ", the item_id text, a comma and the formatted 4000.
            if (PhotoCount != "")
            {
                PhotoCount = "";
            }
            if (DataList.Count == 0)
            {
                PhotoCount = "0 item";
                return;
            }
            ComputePhotoSize();
            PhotoCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id") + "," +
                    CommonTool.GetFileSizeString(TotalPhotoSize, 1);
        }

        /// <summary>
        /// 计算照片数量
        /// </summary>
        private void ComputePhotoListCount()
        {
            // Same format as ComputePhotoCount, except that N is the number of groups in
            // PhotoDataList while the size covers every photo in every group. Example: 2 groups
            // holding 5 photos give N = 2 with the size of all 5.
            if (!string.IsNullOrEmpty(PhotoCount))
            {
                PhotoCount = "";
            }
            if (PhotoDataList.Count == 0)
            {
                PhotoCount = "0 item";
                return;
            }
            ComputePhotoListSize();
            PhotoCount = PhotoDataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id") + "," +
                    CommonTool.GetFileSizeString(TotalPhotoSize, 1);
        }

        /// <summary>
        /// 计算照片容量
        /// </summary>
        private void ComputePhotoListSize()
        {
            // Walks each group's DayList, so items hidden from DataList by a flat search are still
            // counted here while they remain in a group.
            if (TotalPhotoSize != 0)
            {
                TotalPhotoSize = 0;
            }
            foreach (ViewDataModel viewItem in PhotoDataList)
            {
                ViewDataModel dataVm = viewItem;
                foreach (PhotoViewModel vm in dataVm.DayList)
                {
                    PhotoViewModel viewModel = vm;
                    TotalPhotoSize += viewModel.FileSize;
                }  
            }
        }
        #endregion

        #region 拉取图片数据
        /// <summary>
        /// Fetches thumbnail bytes through PhotoManager only when PhotoThumbnailData is null and
        /// caches them, so rebuilds such as searches reuse the cache. The fetch runs on the calling
        /// thread, which is often the loading thread. The image is built inside a dispatcher call
        /// because WPF image objects belong to the thread that creates them.
        /// </summary>
        public void GetPhotoThumbnail(PhotoViewModel pdVM)
        {
            try
            {
                if (pdVM.PhotoThumbnailData == null)
                {
                    pdVM.PhotoThumbnailData = _photoManager.GetPhotoThumbnailData(pdVM);
                }
                if (pdVM.PhotoThumbnailData != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // A failure here is logged, and the item keeps its earlier
                                // thumbnail.
                                pdVM.PhotoThumbnail = pdVM.PhotoThumbnailData.GenerateThumbnail();
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("create thumbnail photo fail" + ex.ToString());
                            }
                        }));
                }
                else
                {
                    // With no thumbnail data, only a FilePath ending in "mov" switches to
                    // DefaultVideo; LocalPath is not checked, and other items keep whatever
                    // thumbnail they already had.
                    if (pdVM.FilePath != null && pdVM.FilePath.ToLower().EndsWith("mov"))
                    {
                        pdVM.PhotoThumbnail = DefaultVideo;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the fetch are logged and not rethrown, so one failing item does not
                // stop the caller's loop.
                LogMessager.WriteInfo("create thumbnail photo fail" + ex.ToString());
            }
        }
        #endregion

        #region 拉取数据
        /// <summary>
        /// 拉去数据
        /// </summary>
        private void GetData()
        {
            // Loads every PhotoViewModel from the source into DataList with a default thumbnail,
            // selects it, and snapshots the result into _sourceData. The default images are
            // created once, on the UI thread, the first time there is data; if the source is empty
            // they stay null and only the title is refreshed.
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (DefaultImage == null)
                    {
                        DefaultImage = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_photo.png", UriKind.Relative));
                    }
                    if (DefaultVideo == null)
                    {
                        DefaultVideo = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_videos.png", UriKind.Relative));
                    }

                    DataList.Clear();
                    _sourceData.Clear();
                }));
                foreach (DataViewModelBase vm in sourceDataModel.DataDetailList)
                {
                    if (vm is PhotoViewModel)
                    {
                        // One dispatcher call per item keeps each UI-thread step short. Invoke
                        // waits for each call to finish, so DataList is complete before the
                        // snapshot below.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                PhotoViewModel dvm = vm as PhotoViewModel;
                                if (dvm.FilePath != null && dvm.FilePath.ToLower().EndsWith("mov"))
                                {
                                    dvm.PhotoThumbnail = DefaultVideo;
                                }
                                else if (dvm.LocalPath != null && dvm.LocalPath.ToLower().EndsWith("mov"))
                                {
                                    dvm.PhotoThumbnail = DefaultVideo;
                                }
                                else
                                {
                                    dvm.PhotoThumbnail = DefaultImage;
                                }

                                dvm.IsSelected = true;
                                DataList.Add(dvm);
                            }));
                    }
                }
                _sourceData.AddRange(DataList);
                ComputePhotoCount();
            }
            SetTitleName();
        }

        private void GetPhotoData()
        {
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                // Reads the full source rather than DataList, so this grouping always starts from
                // every photo even when the flat list was filtered.
                _dataLists = new List<PhotoViewModel>();
                _sourcePhotoData.Clear();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    PhotoDataList.Clear();
                }));
                foreach (DataViewModelBase vm in sourceDataModel.DataDetailList)
                {
                    if (vm is PhotoViewModel)
                    {
                        PhotoViewModel dvm = vm as PhotoViewModel;
                        _dataLists.Add(dvm);
                    }
                }

                IEnumerable<IGrouping<string, PhotoViewModel>> g_data =
                _dataLists.GroupBy<PhotoViewModel, string>(m => m.TimeGroup);
                if (g_data != null && g_data.Count() > 0)
                {
                    int id = 0;
                    foreach (IGrouping<string, PhotoViewModel> item in g_data)
                    {
                        string titleGroup = item.Key;
                        ViewDataModel viewDataItem = new ViewDataModel();
                        viewDataItem.Id = id;
                        viewDataItem.IsChecked = true;
                        viewDataItem.TimeText = titleGroup;
                        viewDataItem.ClickParentCheck = new RelayCommand(param => this.ClickParentCheckMethod(viewDataItem)); 
                        foreach (PhotoViewModel subItem in item)
                        {
                            PhotoViewModel dataModel = subItem;
                            dataModel.ParentID = viewDataItem.Id;
                            dataModel.ClickChildCheck = new RelayCommand(param => this.ClickChildCheckMethod(dataModel));
                            dataModel.DayText = dataModel.Name;
                            GetPhotoThumbnail(dataModel);
                            viewDataItem.DayList.Add(dataModel);
                        }
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            PhotoDataList.Add(viewDataItem);
                        }));
                        id++;
                    }
                }
                // The full grouping becomes the restore point for SearchContactListData.
                _sourcePhotoData.AddRange(PhotoDataList);
                ComputePhotoListCount();
            }
            SetTitleName();
        }
        #endregion

        #region 隐藏联系人列表数据

        /// <summary>
        /// 控制显示隐藏DayItem的方法
        /// </summary>
        private void ControlShowHidePanel(ViewDataModel dataItem)
        {
            // Toggles a group's item panel and sets the button text to offer the opposite action.
            // A new ViewDataModel starts with PanelVisible at Visibility's default, Visible, which
            // matches its initial "Hide" text.
            if (dataItem.PanelVisible == Visibility.Visible)
            {
                dataItem.BtnText = "Show";
                dataItem.PanelVisible = Visibility.Collapsed;
            }
            else
            {
                dataItem.BtnText = "Hide";
                dataItem.PanelVisible = Visibility.Visible;
            }
        }

        private void ClickParentCheckMethod(ViewDataModel dataItem)
        {
            // Copies the group's IsChecked, as it stands when the command runs, to every item in
            // the group.
            foreach (var item in dataItem.DayList)
            {
                item.IsSelected = dataItem.IsChecked;
            }
        }

        private void ClickChildCheckMethod(PhotoViewModel photoItem)
        {
            // Recomputes the group check from its items: it is checked only when every item in
            // DayList is selected. Example: 3 of 4 selected gives false, 4 of 4 gives true, and 0
            // gives false. An item whose ParentID matches no current group is ignored.
            int parentId = photoItem.ParentID;
            IEnumerable<ViewDataModel> parentItem = PhotoDataList.Where<ViewDataModel>(d => d.Id == parentId);
            if (parentItem != null && parentItem.Count() > 0)
            {
                ViewDataModel firstItem = parentItem.First();
                List<PhotoViewModel> itemChecked = firstItem.DayList.FindAll(d => d.IsSelected == true);
                if (itemChecked != null && itemChecked.Count > 0)
                {
                    if (itemChecked.Count == firstItem.DayList.Count)
                    {
                        firstItem.IsChecked = true;
                    }
                    else
                    {
                        firstItem.IsChecked = false;
                    }
                }
                else
                {
                    firstItem.IsChecked = false;
                }
            }
        }
        #endregion

        #region 取消所有选中状态
        /// <summary>
        /// 取消所有选中状态
        /// </summary>
        public void UnSelectAllItems()
        {
            // Clears selection on the flat list only; group IsChecked values are left as they are.
            for (int i = 0; i < DataList.Count; i++)
            {
                DataList[i].IsSelected = false;
            }
        }
        #endregion

        #region 获取选中的数据项集合
        
        public List<PhotoViewModel> GetSelectedPhotoViewModels()
        {
            // Selection is read from DataList, so items hidden by a flat search are not returned
            // even when selected.
            List<PhotoViewModel> viewModelList = new List<PhotoViewModel>();
            foreach (PhotoViewModel tmp in DataList)
            {
                if (tmp.IsSelected)
                {
                    viewModelList.Add(tmp);
                }
            }
            return viewModelList;
        } 
        #endregion

        #region 导出数据项

        private void Export()
        {
            // Ends without any message when CommonTool reports the program as not registered.
            bool isReg = CommonTool.CheckProgramIsRegister();
            if (isReg == false)
            {
                return;
            }
            List<PhotoViewModel> selectedPhotoViewModels = GetSelectedPhotoViewModels();
            if (selectedPhotoViewModels != null && selectedPhotoViewModels.Count > 0)
            {
                // An empty path from GetExportPath ends the export without a message.
                string saveFolder = CommonTool.GetExportPath();
                if (!string.IsNullOrEmpty(saveFolder))
                {
                    ProgressWindow detailView = new ProgressWindow();
                    detailView.Owner = MainWindowManager.getInstence().MainWindowObject;
                    detailView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // The exporter receives this view model together with the scan type, the
                    // target folder and the SFTP client; ShowDialog blocks until the progress
                    // window closes.
                    FileExpoter fileExportManager = new FileExpoter(_scanDataType, GenerateEnum.Other, this, saveFolder, _sftpClient);
                    ExportProgressViewModel progressViewModel = new ExportProgressViewModel(fileExportManager, detailView);
                    detailView.DataContext = progressViewModel;
                    detailView.ShowDialog();
                }
            }
            else
            {
                // Reached only when nothing in DataList is selected.
                string noticeInfo = LanguageResManager.GetResourceValue("text_Common_id_9");
                CommonTool.PopNoticeWindow(noticeInfo);
            }
        }

        #endregion

        #region 搜索列表数据
        public void SearchContactListData(string searchText)
        {
            // Filters the grouped view by item name and rebuilds PhotoDataList from the matches;
            // it does nothing until a grouping has been loaded.
            if (_sourcePhotoData == null || _sourcePhotoData.Count == 0)
            {
                return;
            }
            lock (searchObject)
            {
                _recordSearch = searchText;
                if (string.IsNullOrEmpty(searchText))
                {
                    // An empty search restores the original groups only when the shown groups
                    // differ from the source.
                    if (!_sourcePhotoData.SequenceEqual(PhotoDataList))
                    {
                        ResetContactListData();
                    }
                    return;
                }

                // Works from the saved source groups rather than PhotoDataList, so each search
                // starts from the full grouping instead of narrowing the last result.
                List<ViewDataModel> viewList = _sourcePhotoData.ToList<ViewDataModel>();

                _dataLists.Clear();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    PhotoDataList.Clear();
                }));

                foreach (var sourceItem in viewList)
                {
                    ViewDataModel tmpItem = sourceItem;
                    List<PhotoViewModel> modelList = tmpItem.DayList;
                    // Names are lower-cased before the Contains test, while searchText is used as
                    // given; items with a null or empty Name never match.
                    List<PhotoViewModel> findContacts = modelList.FindAll(d => !string.IsNullOrEmpty(d.Name) && d.Name.ToLower().Contains(searchText));
                    foreach (PhotoViewModel tmpModel in findContacts)
                    {
                        _dataLists.Add(tmpModel);
                    }
                }


                // Matches are regrouped into new ViewDataModel objects with Ids starting from 0,
                // and every new group starts checked whatever its items' selection. The items are
                // the same instances held by the source groups, so their ParentID and
                // ClickChildCheck now refer to the new groups.
                if (_dataLists != null && _dataLists.Count() > 0)
                {
                    IEnumerable<IGrouping<string, PhotoViewModel>> g_data =
                    _dataLists.GroupBy<PhotoViewModel, string>(m => m.TimeGroup);
                    if (g_data != null && g_data.Count() > 0)
                    {
                        int id = 0;
                        foreach (IGrouping<string, PhotoViewModel> item in g_data)
                        {
                            string titleGroup = item.Key;
                            ViewDataModel viewDataItem = new ViewDataModel();
                            viewDataItem.Id = id;
                            viewDataItem.IsChecked = true;
                            viewDataItem.TimeText = titleGroup;
                            viewDataItem.ClickParentCheck = new RelayCommand(param => this.ClickParentCheckMethod(viewDataItem)); 
                            foreach (PhotoViewModel subItem in item)
                            {
                                PhotoViewModel photoModel = subItem;
                                photoModel.ParentID = viewDataItem.Id;
                                photoModel.ClickChildCheck = new RelayCommand(param => this.ClickChildCheckMethod(photoModel));
                                photoModel.DayText = photoModel.Name;
                                GetPhotoThumbnail(photoModel);
                                viewDataItem.DayList.Add(photoModel);
                            }
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                PhotoDataList.Add(viewDataItem);
                            }));
                            id++;
                        }
                    }
                }
                // With no match PhotoDataList stays empty, and the count becomes "0 item".
                ComputePhotoListCount();
                SetTitleName();
            }
        }

        private void ResetContactListData()
        {
            // Puts the saved source group objects back, one dispatcher call per group, then
            // recounts; these are the same instances that were saved.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PhotoDataList.Clear();
            }));
            foreach (ViewDataModel viewItem in _sourcePhotoData)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ViewDataModel item = viewItem;
                        PhotoDataList.Add(item);
                    }));
            }
            ComputePhotoListCount();
            SetTitleName();
        }
        #endregion

        #region 搜索数据
        /// <summary>
        /// 搜索联系人
        /// </summary>
        /// <param name="searchText"></param>
        public void SearchContactData(string searchText)
        {
            // Flat counterpart of SearchContactListData: it filters _sourceData by name into
            // DataList on the UI thread and recounts. An empty search restores the source only
            // when the two lists differ in length.
            if (_sourceData == null || _sourceData.Count == 0)
            {
                return;
            }
            lock (searchObject)
            {
                _recordSearch = searchText;
                if (string.IsNullOrEmpty(searchText))
                {
                    if (_sourceData.Count != DataList.Count)
                    {
                        ResetContactData();
                    }
                    return;
                }
                List<PhotoViewModel> sourceData = _sourceData.ToList<PhotoViewModel>();
                // Uses the same name rule as the grouped search: the lower-cased Name must contain
                // searchText as given.
                List<PhotoViewModel> FindContacts = sourceData.FindAll(d => !string.IsNullOrEmpty(d.Name) && d.Name.ToLower().Contains(searchText));
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    // With no matches DataList stays empty, and ComputePhotoCount writes "0 item".
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (PhotoViewModel t in FindContacts)
                        {
                            DataList.Add(t);
                        }
                        ComputePhotoCount();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(_recordSearch))
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    ResetContactData();
                                }));
                        }
                        else
                        {
                            ComputePhotoCount();
                        }
                    }
                }));
                SetTitleName();
            }
        }

        private void ResetContactData()
        {
            // Restores every item of _sourceData to DataList. Selection flags are unchanged, since
            // searching never sets IsSelected.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DataList.Clear();
            }));
            foreach (PhotoViewModel tmVM in _sourceData)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DataList.Add(tmVM);
                    }));
            }
            ComputePhotoCount();
            SetTitleName();
        }
        #endregion
    }

    /// <summary>
    /// One time group in the grouped view: a label, an Id that items refer to through ParentID, a
    /// check state for the whole group, and its items in DayList.
    /// </summary>
    public class ViewDataModel : ViewModelBase
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Set by the view model to a command that copies IsChecked down to every item in the
        /// group.
        /// </summary>
        private ICommand _clickParentCheck;

        public ICommand ClickParentCheck
        {
            get { return _clickParentCheck; }
            set
            {
                _clickParentCheck = value;
                OnPropertyChanged("ClickParentCheck");
            }
        }

        /// <summary>
        /// Defaults to Visibility.Visible, which matches the "Hide" caption below.
        /// </summary>
        private Visibility _panelVisible;

        public Visibility PanelVisible
        {
            get { return _panelVisible; }
            set
            {
                _panelVisible = value;
                OnPropertyChanged("PanelVisible");
            }
        }

        private string _btnText = "Hide";
        public string BtnText
        {
            get { return _btnText; }
            set
            {
                _btnText = value;
                OnPropertyChanged("BtnText");
            }
        }

        private ICommand _controlShowHide;

        public ICommand ControlShowHide
        {
            get { return _controlShowHide; }
            set
            {
                _controlShowHide = value;
                OnPropertyChanged("ControlShowHide");
            }
        }

        /// <summary>
        /// Set once when the group is built; the setter raises no change notification.
        /// </summary>
        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _timeText = "";
        public string TimeText
        {
            get { return _timeText; }
            set
            {
                _timeText = value;
                OnPropertyChanged("TimeText");
            }
        }



        /// <summary>
        /// A plain List: items added or removed after the group is shown do not notify the view, so
        /// the builders fill it before adding the group to PhotoDataList.
        /// </summary>
        private List<PhotoViewModel> _dayList = new List<PhotoViewModel>();
        public List<PhotoViewModel> DayList
        {
            get { return _dayList; }
            set
            {
                _dayList = value;
                OnPropertyChanged("DayList");
            }
        }
    }
}

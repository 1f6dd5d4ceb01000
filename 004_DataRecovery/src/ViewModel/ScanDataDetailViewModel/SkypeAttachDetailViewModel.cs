/*
 * Loads Skype attachment items from a data-type model, gives each one a thumbnail, and lets the
 * user search and export them. The constructor starts a background thread that reads the model's
 * detail list, resolves a thumbnail for each attachment, and adds it to DataList through the UI
 * dispatcher. When loading ends, DataList is copied into _sourceData, which every later search
 * filters and which ResetContactData restores from. The count and size summary and TitleName are
 * rebuilt after loading and after each search. Export collects the selected visible items and
 * hands this view model to a file exporter that runs under a modal progress window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataRecovery.Utilities;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Threading;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using DataRecovery.DataCenter.DataBaseParse;
using DataRecovery.ViewModel.ContentViewModel;
using System.Windows.Threading;
namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class SkypeAttachDetailViewModel : DataViewModelBase
    {
        /// <summary>
        /// Unfiltered set of loaded attachments, filled once at the end of loading. A search before
        /// loading has finished finds it empty and does nothing.
        /// </summary>
        private List<SkypeAttachViewModel> _sourceData = new List<SkypeAttachViewModel>();

        #region 公有的属性

        private List<SkypeAttachViewModel> _selectedAttachViewModelList = new List<SkypeAttachViewModel>();
        public List<SkypeAttachViewModel> SelectedAttachViewModelList
        {
            get { return _selectedAttachViewModelList; }
            set { _selectedAttachViewModelList = value; }
        } 
        /// <summary>
        /// Summary text built by ComputeAttCount. Setting it raises no change notification; it
        /// reaches the view through TitleName in SetTitleName.
        /// </summary>
        private string _skypeAttCount = "";
        public string SkypeAttCount
        {
            get { return _skypeAttCount; }
            set { _skypeAttCount = value; }
        }

        /// <summary>
        /// Created on the UI thread by CreateDefaultImage. It is assigned to items that have no
        /// local path.
        /// </summary>
        private BitmapImage _defaultImage = null;

        private BitmapImage _defaultVideo = null;
        private DataTypeModel _dataTypeModel;

        /// <summary>
        /// Sum of AttachFileSize over the items currently in DataList, so after a search it covers
        /// only the matches.
        /// </summary>
        private long _totalskypeAttSize = 0;
        public long TotalskypeAttSize
        {
            get { return _totalskypeAttSize; }
            set { _totalskypeAttSize = value; }
        }

        /// <summary>
        /// Items currently shown. Every change this class makes to it goes through
        /// Application.Current.Dispatcher, because WPF views bind to it.
        /// </summary>
        private ObservableCollection<SkypeAttachViewModel> _dataList = new ObservableCollection<SkypeAttachViewModel>();
        public ObservableCollection<SkypeAttachViewModel> DataList
        {
            set
            {
                _dataList = value;
                OnPropertyChanged("DataList");
            }
            get
            {
                return _dataList;
            }
        }

        private ICommand _exprortCommand;

        public ICommand ExportCommand
        {
            get
            {
                // A new command is built on every read of the getter. Its can-execute check
                // enables it only while at least one item in DataList is selected.
                return new RelayCommand((param) =>
                {
                        Export();
                },
                    (pa) =>
                    {
                        foreach(var item in DataList)
                        {
                            if(item.IsSelected)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                    );
            }
            set
            {
                _exprortCommand = value;
            }
        }
        /// <summary>
        /// Passed to the file exporter in Export to identify the kind of data being exported.
        /// </summary>
        private ScanDataType _viewModelType = ScanDataType.SkypeAttachment;
        public ScanDataType ViewModelType { get { return _viewModelType; } set { _viewModelType = value; } }

        #endregion

        /// <summary>
        /// Returns as soon as the loading thread has started; DataList fills afterwards.
        /// </summary>
        public SkypeAttachDetailViewModel(DataTypeModel model)
        {
            this._dataTypeModel = model;
            CreateSkypeAttachments();
        } 
        public void CreateSkypeAttachments()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                // The default images must exist before ReadSMS_AttFileArtwork runs, because it may
                // assign _defaultImage.
                CreateDefaultImage();
                if (_dataTypeModel.DataDetailList != null)
                {
                    // Clears any earlier total so that a repeated call does not add to an old sum.
                    if (TotalskypeAttSize != 0)
                        TotalskypeAttSize = 0;
                    foreach (var item in _dataTypeModel.DataDetailList)
                    {
                        // Entries of any other type are skipped silently.
                        var attachItem = item as SkypeAttachViewModel;
                        if (attachItem == null)
                        {
                            continue;
                        }
                        // Thumbnail selection and file reading run on this background thread; only
                        // the creation of WPF objects is marshalled to the UI thread.
                        ReadSMS_AttFileArtwork(attachItem);
                        TotalskypeAttSize += attachItem.AttachFileSize;

                        // Invoke blocks until the item has been added, so DataList is complete
                        // when the snapshot below is taken.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            DataList.Add(attachItem);
                        }));
                    }
                    // Snapshot of everything loaded, which searches filter and ResetContactData
                    // restores from.
                    _sourceData.AddRange(DataList.ToList());
                    ComputeAttCount();
                }
                // Also runs when the detail list is null. SkypeAttCount is then still empty, so
                // the title ends in " ()".
                SetTitleName();
            }));
            thread.Start();
        }

        /// <summary>
        /// 计算附件的个数
        /// </summary>
        private void ComputeAttCount()
        {
            // Example: 3 items totalling 2048 bytes produce "3", the item_id resource text, a
            // comma, and CommonTool's size string for 2048.
            if (SkypeAttCount != "")
                SkypeAttCount = "";
            // Recomputes the total from DataList, so the size always matches the items that are
            // listed.
            ComputeAttSizeCount();
            SkypeAttCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id") + ", " + CommonTool.GetFileSizeString(TotalskypeAttSize, 1);
            // An empty list replaces the summary with the literal "0 item" rather than the
            // resource text.
            if (DataList.Count == 0)
                SkypeAttCount = "0 item";
        }
        /// <summary>
        /// 计算附件大小
        /// </summary>
        private void ComputeAttSizeCount()
        {
            if (TotalskypeAttSize != 0)
                TotalskypeAttSize = 0;
            foreach (var tempitem in this.DataList)
            {
                SkypeAttachViewModel item = tempitem;
                TotalskypeAttSize += item.AttachFileSize;
            }
        }

        /// <summary>
        /// 设置TitleName
        /// </summary>
        private void SetTitleName()
        {
            // The title is the category resource followed by the summary in parentheses.
            TitleName = LanguageResManager.GetResourceValue("category_id_App_9") + " (" + SkypeAttCount + ")";
        }

        /// <summary>
        /// 创建附件中两张默认图片
        /// </summary>
        private void CreateDefaultImage()
        {
            // The bitmaps are built on the dispatcher thread so the UI can use them. The null
            // checks make each one load only once.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_defaultVideo == null)
                {
                    _defaultVideo = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_voice.png", UriKind.Relative));
                }
                if (_defaultImage == null)
                {
                    _defaultImage = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_photo.png", UriKind.Relative));
                }
            }));
        }

        /// <summary>
        /// 读取附件图片或其他类型文件图片
        /// </summary>
        /// <param name="attachItem"></param>
        private void ReadSMS_AttFileArtwork(SkypeAttachViewModel attachItem)
        {
            // Order of checks: with no local path the item gets the default photo. An item that
            // already has data or a thumbnail is left unchanged. An image extension decodes the
            // file. Anything else falls back to an extension icon.
            if (string.IsNullOrEmpty(attachItem.AttachLocalPath))
            {
                attachItem.AttachmentThumbnail = _defaultImage;
            }
            else if (attachItem.ThumbnailData == null && attachItem.AttachmentThumbnail == null)
            {
                ThumbnailData thumbanailData = null;
                // The choice is made from the title's extension, not from the local path.
                if (CheckImage(attachItem.AttachTitle))
                    thumbanailData = GetAttachThumbnailData(attachItem);
                if (thumbanailData != null)
                {
                    attachItem.ThumbnailData = thumbanailData;
                }
                else
                {
                    // MatchFileImage sets AttachmentThumbnail directly and leaves ThumbnailData
                    // null, so the bitmap step below is skipped.
                    MatchFileImage(attachItem);
                }
                //创建图片
                if (attachItem.ThumbnailData != null)
                {
                    // GenerateThumbnail runs on the UI thread. On failure the error is logged and
                    // the item keeps no thumbnail.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            attachItem.AttachmentThumbnail = attachItem.ThumbnailData.GenerateThumbnail();
                        }
                        catch (Exception ex)
                        {
                            ToolsBag.SysLog.LogMessager.WriteInfo("create thumbnail photo fail" + ex.ToString());
                        }
                    }));
                }
            }
        }
        /// <summary>
        /// 匹配附件图片
        /// </summary>
        /// <param name="attachItem"></param>
        private void MatchFileImage(SkypeAttachViewModel attachItem)
        {
            // An empty title leaves the item without a thumbnail. A ".mov" title in any letter
            // case gets the video icon; every other title gets the generic file icon.
            string fileName = attachItem.AttachTitle;
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            else if (fileName.ToLower().EndsWith(".mov"))
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    attachItem.AttachmentThumbnail = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_videos.png", UriKind.Relative));
                }));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    attachItem.AttachmentThumbnail = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_file.png", UriKind.Relative));
                }));
            }
        }

        /// <summary>
        /// 获取图片的缩略图数据
        /// </summary>
        /// <param name="attachModel"></param>
        /// <returns></returns>
        public ThumbnailData GetAttachThumbnailData(SkypeAttachViewModel attachModel)
        {
            // Returns null when the path is empty, the file is missing or empty, or any exception
            // is thrown; exceptions are logged.
            ThumbnailData thumbnailData = null;
            if (!string.IsNullOrEmpty(attachModel.AttachLocalPath))
            {
                try
                {
                    if (File.Exists(attachModel.AttachLocalPath))
                    {
                        using (FileStream fs = File.OpenRead(attachModel.AttachLocalPath))
                        {
                            if (fs != null && fs.Length > 0)
                                thumbnailData = GetThumbnailDataFromStream(fs);
                            fs.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("get backup attach thumbnail error" + ex.ToString());
                }
            }
            return thumbnailData;
        }

        private ThumbnailData GetThumbnailDataFromStream(Stream fs)
        {
            // Decodes the stream with DecodePixelWidth 128, which scales the width to 128 pixels
            // and keeps the aspect ratio. IgnoreColorProfile skips embedded colour profiles.
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = fs;
            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            image.DecodePixelWidth = 128;
            image.EndInit();
            // The image is decoded a second time, with no width limit, only when the first decode
            // still reports more than 128 pixels.
            if (image.PixelWidth > 128)
            {
                image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = fs;
                image.EndInit();
            }
            return new ThumbnailData(image);
        }

        /// <summary>
        /// The extension check ignores case: "IMG.JPG" returns true, while "clip.mov" and null
        /// return false. ".thumb" counts as an image.
        /// </summary>
        private bool CheckImage(string filename)
        {
            if (filename != null)
            {
                if ((filename.ToLower().EndsWith(".thumb")) ||
                    (filename.ToLower().EndsWith(".jpg")) ||
                    (filename.ToLower().EndsWith(".jpeg")) ||
                    (filename.ToLower().EndsWith(".png")) ||
                    (filename.ToLower().EndsWith(".gif")) ||
                    (filename.ToLower().EndsWith(".bmp")) ||
                    (filename.ToLower().EndsWith(".tiff")))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads DataList, not _sourceData, so selected items hidden by the current search are not
        /// included.
        /// </summary>
        public List<SkypeAttachViewModel> GetSelectedAttachViewModels()
        {
            List<SkypeAttachViewModel> dressList = new List<SkypeAttachViewModel>();
            foreach (SkypeAttachViewModel aMem in DataList)
            {
                if (aMem.IsSelected)
                {
                    dressList.Add(aMem);
                }
            }
            return dressList;
        }
        /// <summary>
        /// 导出
        /// </summary>
        private void Export()
        {
            // When the program is not registered, nothing happens and no notice is shown.
            bool isRegistered = CommonTool.CheckProgramIsRegister();
            if (isRegistered)
            {
                List<SkypeAttachViewModel> models = GetSelectedAttachViewModels();
                if (models != null && models.Count > 0)
                {
                    // An empty export path ends the export without a message.
                    string exportPath = CommonTool.GetExportPath();
                    if (!string.IsNullOrEmpty(exportPath))
                    {
                        // This view model is passed to the exporter together with the type, the
                        // chosen path and GenerateEnum.Other.
                        var fileExpoter = new Utilities.Generate.FileExpoter(this.ViewModelType, Utilities.GenerateEnum.Other, this, exportPath, null);

                        var progress_view = new View.Windows.ProgressWindow();
                        progress_view.Owner = MainWindowManager.getInstence().MainWindowObject;
                        progress_view.WindowStartupLocation = WindowStartupLocation.CenterOwner; //设置进度窗口在主窗口中间
                        var vm = new ViewModel.Windows.ExportProgressViewModel(fileExpoter, progress_view);
                        progress_view.DataContext = vm;
                        // ShowDialog blocks until the progress window closes.
                        progress_view.ShowDialog();
                    }
                }
                else
                {
                    //提示没有选择要导出的数据
                    string content = LanguageResManager.GetResourceValue("text_Common_id_9");
                    CommonTool.PopNoticeWindow(content);
                }
            }
        }
        /// <summary>
        /// Last search text, stored under the lock.
        /// </summary>
        private string _recordSearch = "";
        /// <summary>
        /// Lock object that makes concurrent calls to SearchContactData run one after another.
        /// </summary>
        private object searchObject = new object();
        /// <summary>
        /// 搜索附件并更改界面显示
        /// </summary>
        /// <param name="searchText"></param>
        public void SearchContactData(string searchText)
        {
            if(_sourceData == null || _sourceData.Count == 0)
            {
                return;
            }
            bool lockTaken = false;
            object _lockObject = null;
            try
            {
                // With lockTaken, Exit in the finally block runs only if Enter actually acquired
                // the lock.
                Monitor.Enter(_lockObject = searchObject, ref lockTaken);
                _recordSearch = searchText;
                // An empty query restores the full list, and only when the visible count differs
                // from the loaded count.
                if (string.IsNullOrEmpty(searchText))
                {
                    if (_sourceData.Count != DataList.Count)
                    {
                        ResetContactData();
                    }
                    return;
                }
                List<SkypeAttachViewModel> copy = _sourceData.ToList();
                // Titles are lowercased before Contains, so matching expects a lowercase query:
                // "img" matches "IMG_01.jpg". Titles that are null or empty never match.
                List<SkypeAttachViewModel> FindContacts = copy.FindAll(s => !string.IsNullOrEmpty(s.AttachTitle) && s.AttachTitle.ToLower().Contains(searchText));
                // Invoke blocks, so DataList and the summary are updated before SetTitleName runs.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (SkypeAttachViewModel item in FindContacts)
                        {
                            DataList.Add(item);
                        }
                        ComputeAttCount();
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(searchText) && !String.IsNullOrEmpty(this._recordSearch))
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ResetContactData();
                            }));
                        }
                        else
                        {
                            // With no matches DataList stays empty, and ComputeAttCount sets the
                            // summary to "0 item".
                            ComputeAttCount();
                        }
                    }
                }));

                SetTitleName();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(_lockObject);
            }
        }
        /// <summary>
        /// 查询为空时重置列表项
        /// </summary>
        private void ResetContactData()
        {
            // Clears DataList, then re-adds each loaded item with its own dispatcher call, and
            // finally rebuilds the summary and title.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DataList.Clear();
            }));
            foreach (SkypeAttachViewModel item in this._sourceData)
            {
                Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                dispatcher.Invoke(new Action(() =>
                {
                    DataList.Add(item);
                }));
            }
            ComputeAttCount();
            SetTitleName();
        }
    }
}

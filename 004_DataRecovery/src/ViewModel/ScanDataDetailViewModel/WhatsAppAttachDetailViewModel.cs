/*
 * Loads WhatsApp attachment items from a data type model on a worker thread and gives each one a
 * thumbnail. The thumbnail is decoded from a local image file, or is a default icon picked by file
 * extension or by media type. The items go into a full source list and into a displayed list that
 * search can filter. After loading, searching or resetting, a count and size summary and the view
 * title are rebuilt from the displayed list. Export gathers the selected displayed items and shows
 * a modal progress window driven by a file exporter. Changes to bound collections and image
 * creation are passed to the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using DataRecovery.DataCenter.DataBaseParse;
using DataRecovery.Utilities;
using DataRecovery.Utilities.Generate;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.ViewModel.Windows;
using ToolsBag.SysLog;
using DeviceConnector;
using System.Threading;
using System.Windows;
using System.Linq;
using System.IO;
using System.Windows.Threading;
using System.Windows.Input;



namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// Scan data result display WhatsApp attachment view model.
    /// </summary>
    public class WhatsAppAttachDetailViewModel : DataViewModelBase
    {
        #region Private Member

        #region
        /// <summary>
        /// Holds every loaded attachment, unfiltered. It is filled once after loading finishes, and
        /// search rebuilds DataList from it.
        /// </summary>
        private List<WAttachViewModel> _sourceData = new List<WAttachViewModel>();

        private List<WAttachViewModel> _selectedAttachViewModelList = new List<WAttachViewModel>();
        public List<WAttachViewModel> SelectedAttachViewModelList
        {
            get { return _selectedAttachViewModelList; }
            set { _selectedAttachViewModelList = value; }
        }
        #endregion

        /// <summary>
        /// Summary text such as the item count plus the total size. The setter does not raise
        /// PropertyChanged, so it is read through SetTitleName rather than bound directly.
        /// </summary>
        private string _whatsAppCount = "";
        public string WhatsAppCount
        {
            get { return _whatsAppCount; }
            set { _whatsAppCount = value; }
        }

        /// <summary>
        /// The list the view shows. It holds either all of _sourceData or the current search
        /// matches.
        /// </summary>
        private ObservableCollection<WAttachViewModel> _dataList
             = new ObservableCollection<WAttachViewModel>();

        /// <summary>
        /// Default icons, created lazily on the UI thread by CreateDefaultImage and picked by
        /// MatchImage.
        /// </summary>
        private BitmapImage _defaultImage;
        private BitmapImage _defaultRecording;
        private BitmapImage _defaultContact;
        private BitmapImage _defaultVideo;
        private BitmapImage _defaultShareLocation;
        private BitmapImage _defaultFile;

        private DataTypeModel _dataTypeModel = null;
      

        private SFTPClient _sftpClient;

        /// <summary>
        /// The total file size.
        /// </summary>
        private Int64 _totalWhatsAppSize = 0;

        /// <summary>
        /// Passed to the FileExpoter when exporting.
        /// </summary>
        private ScanDataType _viewModelType = ScanDataType.WhatsAppAttachment;

        /// <summary>
        /// Last search text, written inside the search lock.
        /// </summary>
        private string _recordSearch = "";
        /// <summary>
        /// Lock object that keeps SearchContactData calls from running at the same time.
        /// </summary>
        private object searchObject = new object();

        #endregion

        #region Public Property

        /// <summary>
        /// Sum of AttachFileSize over the items in DataList. It is held as Int64 so that summing
        /// many int sizes cannot overflow.
        /// </summary>
        public Int64 TotalWhatsAppSize
        {
            get { return _totalWhatsAppSize; }
            set
            {
                _totalWhatsAppSize = value;
            }
        }

        public ObservableCollection<WAttachViewModel> DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                OnPropertyChanged("DataList");
            }
        }

        /// <summary>
        /// Export the selected WhatsApp attachments.
        /// </summary>
        private ICommand _exprortCommand;
        /// <summary>
        /// Each read builds a new RelayCommand, so the stored field is never what is returned.
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                return new RelayCommand((param) => this.Export(), (pa) => CanExecuteExport(pa));
            }
            set { _exprortCommand = value; }
        }

        /// <summary>
        /// Enables export as soon as any displayed item is selected. It scans DataList on each
        /// evaluation and returns false for an empty list.
        /// </summary>
        private bool CanExecuteExport(object pa)
        {
            foreach (WAttachViewModel attModel in this.DataList)
            {
                if (attModel.IsSelected) { return true; }
            }
            return false;
        }

        public ScanDataType ViewModelType
        {
            get
            {
                return _viewModelType;
            }

            set
            {
                _viewModelType = value;
            }
        }
        #endregion

        /// <summary>
        /// Returns before loading completes, because CreateWhatsAppAttachments starts a separate
        /// thread. DataList, the count and the title fill in asynchronously.
        /// </summary>
        public WhatsAppAttachDetailViewModel(DataTypeModel model, SFTPClient sftpClient)
        {
            _dataTypeModel = model;
            _sftpClient = sftpClient;
            this.CreateWhatsAppAttachments();
        }

        /// <summary>
        /// Runs synchronously on the dispatcher so the BitmapImage objects belong to the UI thread.
        /// The null checks mean each icon is built only once per instance.
        /// </summary>
        private void CreateDefaultImage()
        {
            App.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (_defaultRecording == null)
                {
                    _defaultRecording = new BitmapImage(new Uri(@"/Resources/Images/DataDetailView/default_image_voice.png", UriKind.Relative));
                }
                if (_defaultContact == null)
                {
                    _defaultContact = new BitmapImage(new Uri(@"/Resources/Images/DataDetailView/default_image_contact.png", UriKind.Relative));
                }
                if (_defaultShareLocation == null)
                {
                    _defaultShareLocation = new BitmapImage(new Uri(@"/Resources/Images/DataDetailView/default_image_voice.png", UriKind.Relative));
                }
                if (_defaultVideo == null)
                {
                    _defaultVideo = new BitmapImage(new Uri(@"/Resources/Images/DataDetailView/default_image_voice.png", UriKind.Relative));
                }
                if (_defaultImage == null)
                {
                    _defaultImage = new BitmapImage(new Uri(@"/Resources/Images/DataDetailView/default_image_photo.png", UriKind.Relative));
                }
                if (_defaultFile == null)
                {
                    _defaultFile = new BitmapImage(new Uri(@"/Resources/Images/DataDetailView/default_image_file.png", UriKind.Relative));
                }
            }));
        }


        /// <summary>
        /// Runs on a new foreground thread. It walks DataDetailList, skips entries that are not
        /// WAttachViewModel, resolves each thumbnail, adds up sizes and appends each item to
        /// DataList through the dispatcher. It then snapshots the list into _sourceData and builds
        /// the count and title. If DataDetailList is null, only the title is set, and WhatsAppCount
        /// is still empty at that point.
        /// </summary>
        public void CreateWhatsAppAttachments()
        {
            Thread newThread = new Thread(new ThreadStart(() =>
            {
                // The default icons must exist before ReadSMS_AttFileArtwork, because MatchImage
                // assigns them.
                CreateDefaultImage();

                if (_dataTypeModel.DataDetailList != null)
                {
                    if (TotalWhatsAppSize != 0) { TotalWhatsAppSize = 0; }
                    foreach (DataViewModelBase messageDetailItem in _dataTypeModel.DataDetailList)
                    {
                        if (messageDetailItem is WAttachViewModel)
                        {

                            WAttachViewModel attachItem = messageDetailItem as WAttachViewModel;

                            ReadSMS_AttFileArtwork(attachItem);

                            // Running total while loading. ComputeAttCount later recomputes it
                            // from DataList.
                            TotalWhatsAppSize += attachItem.AttachFileSize;



                            // Invoke is synchronous, so items reach DataList one at a time in
                            // source order before the next item is processed.
                            App.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                this.DataList.Add(attachItem);
                            }));
                        }

                    }
                    // Copied only after the loop, so searches started while loading is still
                    // running find _sourceData empty and return without doing anything.
                    this._sourceData.AddRange(this.DataList);
                    ComputeAttCount();
                }

                this.SetTitleName();
            }));
            newThread.Start();
        }

        /// <summary>
        /// Recomputes the total from scratch over the displayed items only. For example, sizes
        /// 1000, 2000 and 500 give 3500.
        /// </summary>
        private void ComputeAttSizeCount()
        {
            if (this.TotalWhatsAppSize != 0) { this.TotalWhatsAppSize = 0; }
            foreach (WAttachViewModel attModel in this.DataList)
            {
                this.TotalWhatsAppSize += attModel.AttachFileSize;
            }
        }
        /// <summary>
        /// Builds WhatsAppCount as the count, the localized item label and the size string, using
        /// one decimal place argument. For example, 3 items with a total of 3500 produce "3 " plus
        /// the label plus ", " plus the formatted 3500. An empty list is overwritten with "0 item".
        /// </summary>
        private void ComputeAttCount()
        {
            if (this.WhatsAppCount != "")
            {
                this.WhatsAppCount = "";
            }
            ComputeAttSizeCount();
            this.WhatsAppCount = this.DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id") + ", " + CommonTool.GetFileSizeString(this.TotalWhatsAppSize,1);
            if (this.DataList.Count == 0)
            {
                this.WhatsAppCount = "0 item";
            }
        }
        /// <summary>
        /// Appends the current WhatsAppCount in parentheses to the localized section name. It must
        /// run after ComputeAttCount to show fresh numbers.
        /// </summary>
        private void SetTitleName()
        {
            this.TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_25") + " (" + WhatsAppCount + ")";
        }

        /// <summary>
        /// Get the thumbnail data according to the attach path.
        /// </summary>
        /// <param name="attachItem"></param>
        private void ReadSMS_AttFileArtwork(WAttachViewModel attachItem)
        {
            // With no thumbnail path, the icon comes only from AttachmentType.
            if (string.IsNullOrEmpty(attachItem.AttachThumbPath))
            {
                MatchImage(attachItem);
                return;
            }
            // The extension checks use the name from AttachThumbPath, but GetAttachThumbnailData
            // reads the file at AttachLocalPath.
            string fileName = Path.GetFileName(attachItem.AttachThumbPath);
            // Items that already have thumbnail data or an image skip decoding and keep what they
            // have.
            if (attachItem.ThumbnailData == null && attachItem.AttachmentThumbnail == null)
            {
                ThumbnailData mThumbnailData = null;
                if (CheckImage(fileName))
                {
                    mThumbnailData = this.GetAttachThumbnailData(attachItem);
                }
                if (mThumbnailData != null)
                {
                    attachItem.ThumbnailData = mThumbnailData;
                }
                else
                {
                    // When the name is not an image type, or the decode gave null, an icon is
                    // chosen from the extension.
                    MatchFileImage(attachItem, fileName);
                }
            }

            // Turns the decoded data into a bitmap on the UI thread. A failure is only logged, and
            // AttachmentThumbnail keeps its earlier value.
            if (attachItem.ThumbnailData != null)
                App.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            attachItem.AttachmentThumbnail = attachItem.ThumbnailData.GenerateThumbnail();
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo("create thumbnail photo fail" + ex.ToString());
                        }
                    }

                ));
        }

        /// <summary>
        /// Maps AttachmentType to a default icon: 1 is image, 2 video, 3 recording, 4 contact and 5
        /// shared location. Any other value, including 0, falls back to the image icon. For
        /// example, type 3 gets _defaultRecording.
        /// </summary>
        private void MatchImage(WAttachViewModel attachItem)
        {
            int mediaType = 0;

            mediaType = attachItem.AttachmentType;

            if (mediaType == 1)
            {
                attachItem.AttachmentThumbnail = _defaultImage;
            }
            else if (mediaType == 2)
            {
                attachItem.AttachmentThumbnail = _defaultVideo;
            }
            else if (mediaType == 3)
            {
                attachItem.AttachmentThumbnail = _defaultRecording;
            }
            else if (mediaType == 4)
            {
                attachItem.AttachmentThumbnail = _defaultContact;
            }
            else if (mediaType == 5)
            {
                attachItem.AttachmentThumbnail = _defaultShareLocation;
            }
            else
            {
                attachItem.AttachmentThumbnail = _defaultImage;
            }
        }

        /// <summary>
        /// Matches the extension without regard to case, so "NOTE.AMR" counts as .amr. Each branch
        /// builds a new BitmapImage on the dispatcher instead of reusing the cached defaults. An
        /// empty name leaves the thumbnail unchanged.
        /// </summary>
        private void MatchFileImage(WAttachViewModel attachItem, string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }
            if (filename.ToLower().EndsWith(".amr"))
            {
                App.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        attachItem.AttachmentThumbnail = new BitmapImage(new Uri(@"/Resources/Images/DataDetailView/default_image_voice.png", UriKind.Relative));
                    }));
            }
            else if (filename.ToLower().EndsWith(".vcf"))
            {
                App.Current.Dispatcher.Invoke((Action)(() =>
                {
                    attachItem.AttachmentThumbnail = new BitmapImage(new Uri(@"/Resources/Images/DataDetailView/default_image_sha_map.png", UriKind.Relative));
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke((Action)(() =>
                {
                    attachItem.AttachmentThumbnail = new BitmapImage(new Uri(@"/Resources/Images/DataDetailView/default_image_file.png", UriKind.Relative));
                }));
            }
        }

        /// <summary>
        /// Case-insensitive suffix test. For example, "IMG_01.JPG" and "a.thumb" return true, while
        /// "a.pdf" and null return false.
        /// </summary>
        private bool CheckImage(string filename)
        {
            if (filename != null)
            {
                if (filename.ToLower().EndsWith(".thumb") || filename.ToLower().EndsWith(".jpg") ||
                    filename.ToLower().EndsWith(".jpeg") || filename.ToLower().EndsWith(".png") ||
                    filename.ToLower().EndsWith(".gif") || filename.ToLower().EndsWith(".bmp") ||
                    filename.ToLower().EndsWith(".tiff"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when the local path is empty, the file is missing or the file is empty.
        /// Any exception from opening or decoding is logged and null is returned.
        /// </summary>
        public ThumbnailData GetAttachThumbnailData(WAttachViewModel attachModel)
        {
            // Stays null unless a non-empty existing file can be opened and decoded.
            ThumbnailData mThumbnailData = null;
            if (!string.IsNullOrEmpty(attachModel.AttachLocalPath))
            {
                try
                {
                    if (File.Exists(attachModel.AttachLocalPath))
                    {
                        using (FileStream fs = File.OpenRead(attachModel.AttachLocalPath))
                        {
                            // A zero-length file is skipped, so empty files fall through to the
                            // extension-based icon.
                            if (fs != null && fs.Length > 0)
                            {
                                mThumbnailData = GetThumbnailDataFromStream(fs);
                            }
                            fs.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("get backup attach thumbnail error" + ex.ToString());
                }
            }
            return mThumbnailData;
        }

        /// <summary>
        /// Decodes the stream with a target width of 128 pixels and without color profile
        /// processing, then wraps the result in ThumbnailData.
        /// </summary>
        private ThumbnailData GetThumbnailDataFromStream(Stream fs)
        {
            BitmapImage _img = new BitmapImage();
            _img.BeginInit();
            _img.StreamSource = fs;
            _img.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            _img.DecodePixelWidth = 128;
            _img.EndInit();
            // If the decoded width still exceeds 128, a second BitmapImage is built from the same
            // stream without the width setting, and that one is returned.
            if (_img.PixelWidth > 128)
            {
                _img = new BitmapImage();
                _img.BeginInit();
                _img.StreamSource = fs;
                _img.EndInit();
            }

            return new ThumbnailData(_img);
        }

        /// <summary>
        /// Used to UnSelect All Items when export is finished.
        /// </summary>
        public void UnSelectAllItems()
        {
            // Clears selection only on the displayed items. Items hidden by an active search keep
            // their IsSelected state.
            for (int i = 0; i < this.DataList.Count; i++)
            {
                this.DataList[i].IsSelected = false;
            }
        }

        /// <summary>
        /// Get the selected attachment view models.
        /// </summary>
        /// <returns></returns>
        public List<WAttachViewModel> GetSelectedAttachViewModels()
        {
            // Collects selected items from DataList, so a search that hides a selected item also
            // drops it from the result.
            List<WAttachViewModel> sFileViewModelList = new List<WAttachViewModel>();
            foreach (WAttachViewModel sFileViewModel in this.DataList)
            {
                if (sFileViewModel.IsSelected)
                {
                    sFileViewModelList.Add(sFileViewModel);
                }
            }

            return sFileViewModelList;
        }

        private void Export()
        {
            // Export does nothing unless the program reports that it is registered.
            Boolean isRegister = CommonTool.CheckProgramIsRegister();
            if (!isRegister)
            {
                return;
            }

            List<WAttachViewModel> removedItemList = GetSelectedAttachViewModels();
            //if no item selected show a notice.
            if (removedItemList == null || removedItemList.Count <= 0)
            {
                string noticeMessage = LanguageResManager.GetResourceValue("text_Common_id_9");
                CommonTool.PopNoticeWindow(noticeMessage);
                return;
            }

            // An empty path stops the export without any notice.
            string ExportPath = CommonTool.GetExportPath();
            if (String.IsNullOrEmpty(ExportPath))
            {
                return;
            }

            FileExpoter expoter = null;

            // Receives this view model together with ViewModelType and the chosen path.
            expoter = new FileExpoter(this.ViewModelType, GenerateEnum.Other, this, ExportPath, null);

            ProgressWindow progress = new ProgressWindow();
            // Owned by the main window and centered on it. ShowDialog blocks here until the
            // progress window closes.
            progress.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
            progress.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;


            ExportProgressViewModel progressModel = new ExportProgressViewModel(expoter, progress);

            progress.DataContext = progressModel;
            progress.ShowDialog();
        }

        /// <summary>
        /// Search the attachments by title.
        /// </summary>
        /// <param name="searchText">the text to search for</param>
        public void SearchContactData(string searchText)
        {
            // Does nothing until loading has filled _sourceData.
            if (this._sourceData == null || this._sourceData.Count == 0) { return; }

            bool isNeedUnLock = false;
            try
            {
                // The lockTaken form of Monitor.Enter lets the finally block release the lock only
                // if it was actually acquired.
                System.Threading.Monitor.Enter(this.searchObject, ref isNeedUnLock);
                _recordSearch = searchText;
                // Empty text restores the full list, but only when the displayed count differs
                // from the source count.
                if (string.IsNullOrEmpty(searchText))
                {
                    if (this._sourceData.Count != this.DataList.Count)
                        ResetContactData();

                    return;
                }

                // Filters a copy of the source list. Matching is a case-insensitive substring test
                // on AttachTitle, so "doc" matches "My Document.pdf", and items with empty titles
                // never match.
                List<WAttachViewModel> sourceDataCopy = this._sourceData.ToList();
                List<WAttachViewModel> FindContacts = sourceDataCopy.FindAll(d => !string.IsNullOrEmpty(d.AttachTitle) && d.AttachTitle.ToLower().Contains(searchText.ToLower()));

                // Replaces DataList on the UI thread, with the matches in source order. When
                // nothing matches, the list is left empty and the count shows "0 item".
                App.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        this.DataList.Clear();
                        if (FindContacts != null && FindContacts.Count > 0)
                        {
                            foreach (WAttachViewModel searchedItem in FindContacts)
                            {
                                this.DataList.Add(searchedItem);
                            }
                            this.ComputeAttCount();
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(_recordSearch))
                            {
                                App.Current.Dispatcher.Invoke((Action)(() => { this.ResetContactData(); }));
                            }
                            else
                            {
                                this.ComputeAttCount();
                            }
                        }
                    }));
                // Dispatcher.Invoke has already completed at this point, so the title reflects the
                // new count.
                this.SetTitleName();
            }
            finally
            {
                if (isNeedUnLock) { System.Threading.Monitor.Exit(this.searchObject); }
            }
        }

        /// <summary>
        /// Reset the attachment list to all source data.
        /// </summary>
        private void ResetContactData()
        {
            // Clears the list, then re-adds the source items with one synchronous dispatcher call
            // each. It recomputes the count and title afterwards. It is called from
            // SearchContactData while the search lock is held.
            App.Current.Dispatcher.Invoke((Action)(() =>
            {
                this.DataList.Clear();
            }));
            foreach (WAttachViewModel item in this._sourceData)
            {
                App.Current.Dispatcher.Invoke((Action)(() => { this.DataList.Add(item); }));
            }
            this.ComputeAttCount();
            this.SetTitleName();
        }
    }

    /// <summary>
    /// WhatsApp attachment view model.
    /// </summary>
    public class WAttachViewModel : DataViewModelBase
    {
        #region Private Member and Public Property
        /// <summary>
        /// Plain data holder for one attachment. Only AttachUrl, AttachVcardName, AttachThumbPath,
        /// ThumbnailData and AttachmentThumbnail raise PropertyChanged, so bindings to the other
        /// properties do not update when they are set.
        /// </summary>
        private int _attachZpk;
        public int AttachZpk
        {
            get { return _attachZpk; }
            set { _attachZpk = value; }
        }
        /// <summary>
        /// Added into TotalWhatsAppSize of the owning list view model.
        /// </summary>
        private int _attachFileSize;
        public int AttachFileSize
        {
            get { return _attachFileSize; }
            set { _attachFileSize = value; }
        }
        private int _attachMsgId;
        public int AttachMsgId
        {
            get { return _attachMsgId; }
            set { _attachMsgId = value; }
        }

        private string _attachLocalPath = "";
        public string AttachLocalPath
        {
            get { return _attachLocalPath; }
            set { _attachLocalPath = value; }
        }
        private string _attachRealPath = "";
        public string AttachRealPath
        {
            get { return _attachRealPath; }
            set { _attachRealPath = value; }
        }
        private string _attachUrl = "";
        public string AttachUrl
        {
            get { return _attachUrl; }
            set
            {
                _attachUrl = value;
                OnPropertyChanged("AttachUrl");
            }
        }
        /// <summary>
        /// The only field that SearchContactData matches against.
        /// </summary>
        private string _attachTitle = "";
        public string AttachTitle
        {
            get { return _attachTitle; }
            set { _attachTitle = value; }
        }
        private string _attachVcardName = "";
        public string AttachVcardName
        {
            get { return _attachVcardName; }
            set { _attachVcardName = value; OnPropertyChanged("AttachVcardName"); }
        }
        private string _attachVcardString = "";
        public string AttachVcardString
        {
            get { return _attachVcardString; }
            set { _attachVcardString = value; }
        }
        /// <summary>
        /// Its file name decides whether decoding is attempted and which fallback icon is used.
        /// </summary>
        private string _attachThumbPath = "";
        public string AttachThumbPath
        {
            get { return _attachThumbPath; }
            set
            {
                _attachThumbPath = value;
                OnPropertyChanged("AttachThumbPath");
            }
        }

        /// <summary>
        /// Decoded image data. Once set, the list view model skips decoding this item and turns the
        /// data into AttachmentThumbnail.
        /// </summary>
        private ThumbnailData _thumbnailData;
        public ThumbnailData ThumbnailData
        {
            get { return _thumbnailData; }
            set
            {
                _thumbnailData = value;
                OnPropertyChanged("ThumbnailData");
            }
        }

        private System.Windows.Media.Imaging.BitmapSource _attachmentThumbnail;
        public System.Windows.Media.Imaging.BitmapSource AttachmentThumbnail
        {
            get { return _attachmentThumbnail; }
            set
            {
                _attachmentThumbnail = value;
                OnPropertyChanged("AttachmentThumbnail");
            }
        }

        /// <summary>
        /// Media type code read by MatchImage. Values 1 to 5 pick specific default icons.
        /// </summary>
        private int _attachmentType;
        public int AttachmentType
        {
            get { return _attachmentType; }
            set { _attachmentType = value; }
        }
        #endregion

        public WAttachViewModel()
        {
        }
    }
}

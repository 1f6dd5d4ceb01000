/*
 * Loads recovered WhatsApp chats from a DataTypeModel into a list that the view shows, and builds
 * the conversation view for one chosen chat. A background thread started by the constructor runs
 * GetData, which fills DataList on the UI thread, keeps a full copy in _sourceData, then builds
 * the count-and-size text and the title. GetContactMessageData turns one chat's messages into
 * WhatsAppMessageViewModel rows holding WPF controls, adding a date header row when a new day
 * begins. SearchContactData narrows DataList from _sourceData and ResetContactData restores it;
 * both recompute the count and the title. RecoverMethod exports the selected chats, and
 * RecoverByKeyboard passes one chat as text lines to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using DataRecovery.Utilities;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DataRecovery.DataCenter;
using System.Windows;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.DataCenter.DataBaseParse;
using DeviceConnector;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using ToolsBag.SysLog;
using SqliteDAO.Model.AppDataModel;
using System.IO;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class WhatsAppDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// The DataTypeModel whose DataDetailList supplies the chats; GetData reads it once.
        /// </summary>
        DataTypeModel sourceDataModel;
        /// <summary>
        /// Copy of every chat loaded by GetData. Searches filter from it and ResetContactData
        /// rebuilds DataList from it, so nothing here removes entries after loading.
        /// </summary>
        List<WhatsAppViewModel> _sourceData = new List<WhatsAppViewModel>();

        private SFTPClient _sftpClient;

        /// <summary>
        /// Placeholder icons, each created on the UI thread the first time a message of that kind
        /// is shown, then reused for later messages and chats.
        /// </summary>
        private BitmapImage _defaultImage;
        private BitmapImage _defaultRecording;
        private BitmapImage _defaultContact;
        private BitmapImage _defaultVideo;
        private BitmapImage _defaultShareLocation;
        private BitmapImage _defaultFile;

        /// <summary>
        /// Summary text that ComputeAttCount builds and SetTitleName places in the title; this
        /// setter and the size setter below raise no change notification.
        /// </summary>
        private string _whatsAppCount = "";
        /// <summary>
        /// Byte total of attachment sizes for the chats currently in DataList; ComputeAttSizeCount
        /// zeroes it before summing.
        /// </summary>
        private long _totalWhatsAppSize = 0;
        #region Properties


        public string WhatsAppCount
        {
            get { return _whatsAppCount; }
            set { _whatsAppCount = value; }
        }

        public long TotalWhatsAppSize
        {
            get { return _totalWhatsAppSize; }
            set { _totalWhatsAppSize = value; }
        }


        /// <summary>
        /// Chats currently listed: all of _sourceData after loading, or only the matches of the
        /// last search.
        /// </summary>
        ObservableCollection<WhatsAppViewModel> _dataList = new ObservableCollection<WhatsAppViewModel>();
        public ObservableCollection<WhatsAppViewModel> DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                base.OnPropertyChanged("DataList");
            }
        }


        /// <summary>
        /// Rows of the chosen chat's conversation, rebuilt by GetContactMessageData: day header
        /// rows and message rows in date order.
        /// </summary>
        ObservableCollection<WhatsAppMessageViewModel> _msgDataList = new ObservableCollection<WhatsAppMessageViewModel>();
        public ObservableCollection<WhatsAppMessageViewModel> MsgDataList
        {
            get { return _msgDataList; }
            set
            {
                _msgDataList = value;
                base.OnPropertyChanged("MsgDataList");
            }
        }

        private ICommand _recoverCommand;
        public ICommand RecoverCommand
        {
            // Each read builds a new RelayCommand that runs RecoverMethod.
            get { return new RelayCommand(param => RecoverMethod()); }
            set
            {
                _recoverCommand = value;
            }
        }

        private ScanDataType _viewModelType = ScanDataType.WhatsApp;
        public ScanDataType ViewModelType
        {
            get { return _viewModelType; }
            set { _viewModelType = value; }
        }

        /// <summary>
        /// Date of the last day header added to MsgDataList; null at the start of each chat, so the
        /// first shown message always gets a header.
        /// </summary>
        DateTime? _cacheTime = null;

        private string _msgTitle = "";
        public string MsgTitle
        {
            get { return _msgTitle; }
            set { _msgTitle = value; base.OnPropertyChanged("MsgTitle"); }
        }

        #endregion

        #region Construct
        /// <summary>
        /// Construct init Parameters is Datamodel
        /// </summary>
        /// <param name="model"></param>
        public WhatsAppDetailViewModel(DataTypeModel model, SFTPClient sftpClient)
        {
            this.sourceDataModel = model;
            this.ViewModelType = model.DataType;
            this._sftpClient = sftpClient;
            // start thread to read data
            Thread thread = new Thread(new ThreadStart(() =>
            {
                GetData();
            }));
            // The constructor returns before loading ends, so DataList, _sourceData and the count
            // text fill in later from this thread, which is a foreground thread by default.
            thread.Start();
        }
        #endregion

        #region method
        private void GetData()
        {
            // With a null or empty detail list nothing is loaded, but SetTitleName still runs,
            // using the empty count text.
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                // The refill runs through a synchronous Invoke, so when ComputeAttCount runs
                // below, DataList is already complete.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    foreach (var item in sourceDataModel.DataDetailList)
                    {
                        // Items of any other type in DataDetailList are skipped.
                        if (item is WhatsAppViewModel)
                        {
                            var whatsAppItem = item as WhatsAppViewModel;
                            //// read data from file
                            whatsAppItem.ChatImage = whatsAppItem.ReadChatImage();
                            DataList.Add(whatsAppItem);
                        }
                    }
                    // The copy is taken after the refill, so it holds exactly the WhatsApp items
                    // that were added.
                    _sourceData.AddRange(DataList);
                }));
                ComputeAttCount();
            }
            SetTitleName();
        }

        /// <summary>
        /// Sums AttachFileSize over every attachment of every message of every chat in DataList, so
        /// after a search the total covers only the matching chats. Null or empty message and
        /// attachment lists add nothing. Example: one chat with attachments of 100 and 250 bytes
        /// and another with one of 50 give 400.
        /// </summary>
        private void ComputeAttSizeCount()
        {
            if (this.TotalWhatsAppSize != 0) { this.TotalWhatsAppSize = 0; }
            foreach (WhatsAppViewModel contactVM in this.DataList)
            {
                ChatSessionModel chatSession = contactVM.GetChatSession();
                var msgModelList = chatSession.MsgModelList;
                if (msgModelList != null && msgModelList.Count>0)
                {
                    foreach (var item in msgModelList)
                    {
                        WAMessageModel waMessageModel = item;
                        var msgAttachList = waMessageModel.MsgAttachList;
                        if (msgAttachList != null && msgAttachList.Count > 0)
                        {
                            foreach (var itemAttach in msgAttachList)
                            {
                               WAmessageAttachModel attachModel = itemAttach;
                               this.TotalWhatsAppSize += attachModel.AttachFileSize;
                            }
                        }
                    }
                }
            }
        }

        private void ComputeAttCount()
        {
            if (this.WhatsAppCount != "")
            {
                this.WhatsAppCount = "";
            }

            ComputeAttSizeCount();
            // Example: 3 chats totalling 2048 bytes give "3", a space, the localized item word, a
            // comma, then CommonTool's one-decimal size text for 2048.
            this.WhatsAppCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id") + ", " + CommonTool.GetFileSizeString(TotalWhatsAppSize, 1);
            // An empty list replaces the localized text with the fixed "0 item".
            if (DataList.Count == 0)
            {
                this.WhatsAppCount = "0 item";
            }
        }

        private void SetTitleName()
        {
            // Combines a localized label with the count text in parentheses, so it must run after
            // ComputeAttCount to show current figures.
            this.TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_24") + " (" + WhatsAppCount + ")";
        }

        /// <summary>
        /// Get the attachment file Size
        /// </summary>
        /// <param name="ContactVM"></param>
        private void GetAttachmentSize(WhatsAppViewModel ContactVM)
        {
            ChatSessionModel chatSession = ContactVM.GetChatSession();
            var msgModelList = chatSession.MsgModelList;
            if (msgModelList != null && msgModelList.Count > 0)
            {
                foreach (var item in msgModelList)
                {
                    WAMessageModel waMessageModel = item;
                    var msgAttachList = waMessageModel.MsgAttachList;
                    if (msgAttachList != null && msgAttachList.Count > 0)
                    {
                        foreach (var itemAttach in msgAttachList)
                        {
                            WAmessageAttachModel attachModel = itemAttach;
                            // Adds to TotalWhatsAppSize without zeroing it first, so each call
                            // adds onto the existing total.
                            this.TotalWhatsAppSize += attachModel.AttachFileSize;
                        }
                    }
                }
            }
        }

        public List<WhatsAppViewModel> GetSelectedItems()
        {
            // Returns null when DataList is null or empty. Otherwise it returns a new list of the
            // items whose IsSelected is true, which may be empty; RecoverMethod treats both cases
            // as nothing selected.
            if (this.DataList != null && DataList.Count>0)
            {
                var q = (from i in DataList where i.IsSelected == true select i).ToList();
                return q;
            }
            return null;
        }

        /// <summary>
        /// Computer tow time sub days
        /// </summary>
        /// <param name="cacheTime"></param>
        /// <param name="currTime"></param>
        /// <returns></returns>
        private int SubDays(DateTime cacheTime, DateTime currTime)
        {
            // Converting a DateTime to DateTime keeps its value. TimeSpan.Days counts whole days
            // and truncates, so 23:00 to 22:00 the next day would give 0; with the midnight dates
            // the caller passes, one day apart gives 1 and an earlier currTime gives a negative
            // number.
            DateTime dt1 = Convert.ToDateTime(cacheTime);
            DateTime dt2 = Convert.ToDateTime(currTime);
            TimeSpan ts = dt2 - dt1;
            return ts.Days;
        }

        /// <summary>
        /// Get ContactMessage item data
        /// </summary>
        /// <param name="WhatsAppItem"></param>
        public void GetContactMessageData(WhatsAppViewModel WhatsAppItem)
        {
            // Reset so the first message of this chat opens with a day header, whatever date the
            // previous chat ended on.
            _cacheTime = null;

            var chatSession = WhatsAppItem.GetChatSession();
            // With no session, MsgTitle and MsgDataList keep the previous chat's content.
            if (chatSession == null)
                return;

            MsgTitle = LanguageResManager.GetResourceValue("text_whatapps_to") + " " + chatSession.ContactJid;
            if (MsgDataList != null && MsgDataList.Count > 0)
            {
                // Clearing here and the Add calls below run on the calling thread; only the
                // building of controls is sent to the dispatcher.
                MsgDataList.Clear();
            }

            var msgModelList = chatSession.MsgModelList;

            // A chat without messages leaves the new title set and the list cleared.
            if (msgModelList == null || msgModelList.Count == 0)
                return;

            // Sorted ascending by raw MsgDate so day headers come out in order and each day gets
            // one header; the stored list keeps its own order.
            List<WAMessageModel> q = msgModelList.OrderBy(m => m.MsgDate).ToList();

            foreach (var item in q)
            {
                // Messages with MsgStatus 0 are skipped before any header check, so they never
                // produce a day header or a row.
                if (item.MsgStatus == 0)
                {
                    continue;
                }

                DateTime makedate = CommonTool.GetDateTimeFromTimeStamp2001((double)item.MsgDate);
                if (_cacheTime == null)
                {
                    CreateDayTimeText(makedate);
                }
                else
                {
                    DateTime cacheDate = _cacheTime.Value;
                    // A header is added only when this message falls on a later calendar day than
                    // the last header's date, as counted by SubDays.
                    int count = SubDays(cacheDate.Date, makedate.Date);
                    if (count > 0)
                    {
                        CreateDayTimeText(makedate);
                    }
                }

                WhatsAppMessageViewModel whatsAppMsg = new WhatsAppMessageViewModel();

                // IsFromMe 1 shows the row in its sent layout and any other value in the received
                // layout; the header part stays hidden on message rows.
                if (item.IsFromMe == 1)
                {
                    whatsAppMsg.SendVisible = Visibility.Visible;
                    whatsAppMsg.ReceiveVisible = Visibility.Collapsed;
                    whatsAppMsg.TimeVisible = Visibility.Collapsed;
                }
                else
                {
                    whatsAppMsg.SendVisible = Visibility.Collapsed;
                    whatsAppMsg.ReceiveVisible = Visibility.Visible;
                    whatsAppMsg.TimeVisible = Visibility.Collapsed;
                }

                var chatdate = CommonTool.GetDateTimeFromTimeStamp2001((double)item.MsgDate);
                // ChatTime holds only the time of day; the date comes from the header rows.
                string dataTime = chatdate.ToString("HH:mm:ss");
                whatsAppMsg.ChatTime = dataTime;

                // For any SessionType other than 0 the sender's PushName is shown with a right
                // margin of 4; for type 0 ChatName stays unset.
                if (chatSession.SessionType != 0)
                {
                    whatsAppMsg.ChatName = item.PushName;
                    whatsAppMsg.ChatNameThickness = new Thickness(0, 0, 4, 0);
                }


                if (item.MessageType == MessageTypeEnum.Text)
                {
                    // WPF elements belong to the thread that creates them, so the TextBlock is
                    // built inside a synchronous UI-thread Invoke; MessageControl is set before
                    // the row is added below. Text is white for IsFromMe 1 and black otherwise.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var txtBlock = new TextBlock();
                        txtBlock.Margin = new Thickness(8);
                        txtBlock.TextWrapping = TextWrapping.Wrap;
                        txtBlock.VerticalAlignment = VerticalAlignment.Center;
                        txtBlock.LineHeight = 20d;
                        txtBlock.Text = item.MsgText;
                        if (item.IsFromMe == 1)
                        {
                            txtBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
                        }
                        else {
                            txtBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                        }
                        System.Windows.Controls.ContentControl content = new System.Windows.Controls.ContentControl();
                        content.Content = txtBlock;
                        whatsAppMsg.MessageControl = content;
                    }));
                }
                else
                { // Attachment Process
                    var attachmentItem = item.GetMsgAttachmentItem();
                    // A non-text message without an attachment item gets no row, though a day
                    // header already added for it stays in the list.
                    if (attachmentItem == null)
                        continue;

                    // Set inside the dispatched lambdas below, either to a cached placeholder or
                    // to a loaded thumbnail.
                    BitmapSource bitmapSource = null;
                    switch (item.MessageType)
                    {
                        case MessageTypeEnum.Recording:
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                if (_defaultRecording == null)
                                {
                                    _defaultRecording = new BitmapImage(new Uri("/Resources/Images/Message/whatsApp_voice.png", UriKind.Relative));
                                }
                                bitmapSource = _defaultRecording;
                                // The recording title is the message's HH:mm:ss time with ".acc"
                                // appended, e.g. "14:05:09.acc".
                                string title = dataTime + ".acc";
                                ContentControl content = CreateWrapPanelControl(title, item.IsFromMe, bitmapSource);
                                whatsAppMsg.MessageControl = content;
                            }));
                            break;
                        case MessageTypeEnum.Contact:
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                if (_defaultContact == null)
                                {
                                    _defaultContact = new BitmapImage(new Uri("/Resources/Images/Message/whatsApp_contact.png", UriKind.Relative));
                                }
                                bitmapSource = _defaultContact;
                                // The contact title is the attachment's vCard name with ".vcf"
                                // appended.
                                string title = attachmentItem.AttachVcardName + ".vcf";
                                ContentControl content = CreateWrapPanelControl(title, item.IsFromMe, bitmapSource);
                                whatsAppMsg.MessageControl = content;
                            }));
                            break;
                        case MessageTypeEnum.Image:
                        case MessageTypeEnum.Video:
                        case MessageTypeEnum.ShareLocation:
                        case MessageTypeEnum.File:
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                // Chooses the placeholder by type: ShareLocation, Image and Video
                                // each have their own, and File gets the file icon.
                                if (item.MessageType == MessageTypeEnum.ShareLocation)
                                {
                                    if (_defaultShareLocation == null)
                                    {
                                        _defaultShareLocation = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_sha_map.png", UriKind.Relative));
                                    }
                                    bitmapSource = _defaultShareLocation;
                                }
                                else if (item.MessageType == MessageTypeEnum.Image)
                                {
                                    if (_defaultImage == null)
                                    {
                                        _defaultImage = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_photo.png", UriKind.Relative));
                                    }
                                    bitmapSource = _defaultImage;
                                }
                                else if (item.MessageType == MessageTypeEnum.Video)
                                {
                                    if (_defaultVideo == null)
                                    {
                                        _defaultVideo = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_voice.png", UriKind.Relative));
                                    }
                                    bitmapSource = _defaultVideo;
                                }
                                else
                                {
                                    if (_defaultFile == null)
                                    {
                                        _defaultFile = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_file.png", UriKind.Relative));
                                    }
                                    bitmapSource = _defaultFile;
                                }

                                bool isDefault = false;
                                // A thumbnail read from the attachment's RealPath replaces the
                                // placeholder. An empty path, a missing file or a read error keeps
                                // the placeholder.
                                BitmapSource thumbnailImage = ReadAttachmentImage(attachmentItem.RealPath);
                                if (thumbnailImage != null)
                                {
                                    // isDefault true here means a thumbnail loaded; CreateMsgImage
                                    // then gives it a fixed 146 by 146 size, while a placeholder
                                    // gets only a maximum width of 186.
                                    isDefault = true;
                                    bitmapSource = thumbnailImage;
                                }
                                else {
                                    isDefault = false;
                                }

                                StackPanel panel = new StackPanel();
                                panel.Margin = new System.Windows.Thickness(8);
                                Image image = CreateMsgImage(bitmapSource, isDefault);
                                panel.Children.Add(image);

                                // A non-empty AttachRemark is shown under the image, white for
                                // IsFromMe 1 and black otherwise.
                                if (!string.IsNullOrEmpty(attachmentItem.AttachRemark))
                                {
                                    TextBlock textBlock = new TextBlock();
                                    textBlock.Text = attachmentItem.AttachRemark;
                                    textBlock.TextWrapping = TextWrapping.Wrap;
                                    textBlock.Margin = new Thickness(4, 4, 0, 0);
                                    if (item.IsFromMe == 1)
                                    {
                                        textBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
                                    }
                                    else
                                    {
                                        textBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                                    }
                                    panel.Children.Add(textBlock);
                                }

                                ContentControl content = new ContentControl();
                                content.Content = panel;
                                whatsAppMsg.MessageControl = content;
                            }));
                            break;
                        // Any other message type still gets a row, but with no MessageControl.
                        default:
                            break;
                    }
                }

                MsgDataList.Add(whatsAppMsg);
            }
        }

        /// <summary>
        /// Builds a row with a 30 by 30 icon, followed by a wrapped title when the title is
        /// non-empty. The title is white for isFromMe 1 and black otherwise. Recordings and
        /// contacts use it.
        /// </summary>
        private ContentControl CreateWrapPanelControl(string title, int isFromMe, BitmapSource bitmapSource)
        {
            WrapPanel panel = new WrapPanel();
            panel.Margin = new Thickness(8);

            Image image = new Image();
            image.Width = 30d;
            image.Height = 30d;
            image.VerticalAlignment = VerticalAlignment.Center;
            image.Source = bitmapSource;
            panel.Children.Add(image);

            if (!string.IsNullOrEmpty(title))
            {
                TextBlock textBlock = new TextBlock();
                textBlock.Text = title;
                textBlock.TextWrapping = TextWrapping.Wrap;
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                textBlock.Margin = new Thickness(4, 4, 0, 0);
                if (isFromMe == 1)
                {
                    textBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
                }
                else
                {
                    textBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                }
                panel.Children.Add(textBlock);
            }

            ContentControl content = new ContentControl();
            content.Content = panel;

            return content;
        }

        /// <summary>
        /// Create Day Time TextBlock
        /// </summary>
        /// <param name="makedate"></param>
        private void CreateDayTimeText(DateTime makedate)
        {
            // The header text is the yyyy-MM-dd date inside angle brackets; only TimeVisible is
            // shown on this row.
            string timeText = "<" + makedate.ToString("yyyy-MM-dd") + ">";
            WhatsAppMessageViewModel chatTimeMsg = new WhatsAppMessageViewModel();
            chatTimeMsg.TimeVisible = Visibility.Visible;
            chatTimeMsg.ReceiveVisible = Visibility.Collapsed;
            chatTimeMsg.SendVisible = Visibility.Collapsed;
            chatTimeMsg.MsgTime = timeText;
            MsgDataList.Add(chatTimeMsg);

            // Storing the full makedate is enough because the caller compares only the .Date
            // parts.
            _cacheTime = makedate;
        }

        private Image CreateMsgImage(BitmapSource imageSource, bool isDefault)
        {
            Image image = new Image();
            // true gives a fixed 146 by 146 image; false only caps the width at 186, so the height
            // follows the image's own proportions.
            if (isDefault)
            {
                image.Width = 146d;
                image.Height = 146d;
            }
            else
            {
                image.MaxWidth = 186d;              
            }
            image.Source = imageSource;

            return image;
        }

        private void RecoverMethod()
        {
            bool isRegister = CommonTool.CheckProgramIsRegister();
            // When CheckProgramIsRegister returns false the method returns without showing
            // anything.
            if (isRegister)
            {
                var selectedlist = GetSelectedItems();
                if (selectedlist != null && selectedlist.Count > 0)
                {
                    // The selection count above serves only as a check; ExportTool receives the
                    // WhatsApp data type and this view model.
                    DataRecovery.Utilities.ExportTool.RescueFileDatas(DataRecovery.Utilities.ScanDataType.WhatsApp, this);

                }
                else
                {
                    // With nothing selected a localized notice window is shown instead.
                    string str = LanguageResManager.GetResourceValue("text_Common_id_9");
                    CommonTool.PopNoticeWindow(str);
                }
            }
        }

        private BitmapSource ReadAttachmentImage(string imagePath)
        {
            BitmapSource bitmapSource = null;
            // An empty path returns null before any file access, and a path that does not exist
            // also returns null.
            if (string.IsNullOrEmpty(imagePath))
            {
                return null;
            }
            if (File.Exists(imagePath))
            {
                try
                {
                    // The file is opened for reading only; a locked or unreadable file throws and
                    // ends up returning null.
                    FileStream stream = new FileStream(imagePath, FileMode.Open, FileAccess.Read);
                    // The whole file is read with one Read call into a buffer the size of the
                    // stream, then ImageHelper decodes the bytes.
                    byte[] imageData = new byte[stream.Length];
                    stream.Read(imageData, 0, imageData.Length);
                    stream.Close();
                    if (imageData != null)
                    {
                        bitmapSource = ImageHelper.ConvertBytesToBitmapSource(imageData);
                    }
                }
                catch (Exception)
                {
                    bitmapSource = null;
                }
            }
            return bitmapSource;
        }
        #endregion

        #region recover by keyboard
        internal void RecoverByKeyboard(WhatsAppViewModel itemVM)
        {
            // The text goes to a fixed file name in the temp folder, so every call reuses the same
            // path.
            string textFilePath = CommonTool.GetTempFolderPath();
            textFilePath += "\\phoneRescue_SMSfile.txt";
            // This is null when the item is null or the chat has no messages, and it is passed on
            // unchanged.
            List<string> data = FormatOuputText(itemVM);
            ExportTool.CopyItemToClipboard(textFilePath, data);
        }

        /// <summary>
        /// Builds the lines ContactJid, a dashed separator, a localized tab-separated header, then
        /// one line per message. Messages keep their stored order and are not filtered by
        /// MsgStatus, unlike GetContactMessageData.
        /// </summary>
        private List<string> FormatOuputText(WhatsAppViewModel whatsAppItem)
        {
            if (whatsAppItem == null) { return null; }

            ChatSessionModel chatSession = whatsAppItem.GetChatSession();
            var msgModelList = chatSession.MsgModelList;
            if (msgModelList == null || msgModelList.Count == 0)
            {
                LogMessager.WriteInfo("whatsApp not found message, chat Name:" + whatsAppItem.ChatName);
                return null;
            }

            List<string> strList = new List<string>();
            strList.Add(whatsAppItem.ContactJid);
            strList.Add("-------------------------------------------------------------------------------------------------------------------");

            string date = LanguageResManager.GetResourceValue("text_ListView_ColumnName_12");
            string type = LanguageResManager.GetResourceValue("text_ListView_ColumnName_6");
            string content = LanguageResManager.GetResourceValue("text_ListView_ColumnName_14");
            string TableTitle = string.Format("{0}\t\t        {1}\t{2}", date, type, content);
            strList.Add(TableTitle);

            foreach (var msg in msgModelList)
            {
               var dt = CommonTool.GetDateTimeFromTimeStamp2001((double)msg.MsgDate);
                string dtStr = dt.ToString("yyyyMMdd HH:mm:ss");
                // The timestamp is formatted as yyyyMMdd HH:mm:ss and then passed through
                // ExportTool.ConvertContent before it goes into the line.
                string dtFormatStr = ExportTool.ConvertContent(dtStr);

                string typeString = "";
                if (msg.IsFromMe == 1)
                {
                    typeString = LanguageResManager.GetResourceValue("text_Common_id_18");
                }
                else
                {
                    typeString = LanguageResManager.GetResourceValue("text_Common_id_19");
                }

                string msgContent = "";
                // A non-text message becomes its type name in brackets plus the attachment title
                // when there is one, e.g. an Image titled "beach" gives "[Image] beach"; one with
                // no attachment item is left out.
                if (msg.MessageType != MessageTypeEnum.Text)
                {
                    var attachModel = msg.GetMsgAttachmentItem();
                    if (attachModel == null)
                        continue;

                    msgContent = msgContent + "[" + msg.MessageType.ToString() + "]";
                    if (!string.IsNullOrEmpty(attachModel.AttachTitle))
                    {
                        msgContent = msgContent + " " + attachModel.AttachTitle;
                    }
                }
                else
                {
                    msgContent = msg.MsgText;
                }

                string pushName = "";
                // The fourth column is filled with the empty pushName.
                strList.Add(string.Format("{0}\t\t{1}\t{2}\t\t\t\t\t\t{3}", dtFormatStr, typeString, msgContent, pushName));
            }

            return strList;
        }
        #endregion

        #region Search contact
        /// <summary>
        /// The most recent search text, written under the lock.
        /// </summary>
        private string _recordSearch = "";
        private object searchObject = new object();
        /// <summary>
        /// Search contact 
        /// </summary>
        /// <param name="searchText"></param>
        public void SearchContactData(string searchText)
        {
            if (_sourceData == null || _sourceData.Count == 0)
                return;

            // The lock serializes searches, so each search finishes filtering and replacing
            // DataList before the next starts.
            lock (searchObject)
            {
                _recordSearch = searchText;
                if (string.IsNullOrEmpty(searchText))
                {
                    // An empty search restores the full list only when DataList holds fewer items
                    // than _sourceData; otherwise it returns without recounting.
                    if (_sourceData.Count != DataList.Count)
                    {
                        ResetContactData();
                    }
                    return;
                }

                string lowerSearchText = searchText.ToLower();
                List<WhatsAppViewModel> items = _sourceData.ToList();
                // Both sides are lowercased, so "ann" matches ChatNames "Anna" and "Joanne"; chats
                // with null or empty ChatNames never match. The filter runs on a copy of
                // _sourceData.
                List<WhatsAppViewModel> FindContacts = items.FindAll(d => (!string.IsNullOrEmpty(d.ChatNames) && d.ChatNames.ToLower().Contains(lowerSearchText)));

                // DataList is replaced and recounted in one synchronous UI-thread call, so
                // SetTitleName below sees the new count text.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (var item in FindContacts)
                        {
                            DataList.Add(item);
                        }
                        ComputeAttCount();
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
                            // No chat matched: DataList stays empty and the count text becomes "0
                            // item", which SetTitleName then shows.
                            ComputeAttCount();
                        }
                    }
                }));
                SetTitleName();
            }
        }

        /// <summary>
        /// Clears DataList, then adds back each _sourceData item with one synchronous UI-thread
        /// call per item. The count and the title are then rebuilt on the calling thread. When
        /// SearchContactData calls it, this runs inside the search lock.
        /// </summary>
        private void ResetContactData()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DataList.Clear();
            }));
            foreach (var item in _sourceData)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Add(item);
                }));
            }
            ComputeAttCount();
            SetTitleName();
        }
        #endregion
    }
}

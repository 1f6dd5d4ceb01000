/*
 * Builds and shows a list of SMS conversation contacts for one scanned data type. It takes the
 * contacts from the model's detail list, turns each contact's timestamp into date text, and keeps
 * an unfiltered copy that search and the deleted/kept filters work from. After every rebuild it
 * writes a summary into the title: the number of items and the total size of their attachments.
 * When a contact is chosen, a worker thread reads that contact's messages and draws chat bubbles,
 * date headers and attachment previews into a StackPanel that the view supplies. Each WPF element
 * is created through Dispatcher.Invoke, and a version counter makes an older load stop once a
 * newer one begins. Two commands handle recovery: one exports the ticked contacts after a
 * registration check, and the other switches between showing all, kept or deleted contacts.
 */
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using BackupProject.DataCenter;
using AttachmentType = SqliteDAO.Model.AttachmentType;
using SysLog = ToolsBag.SysLog;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;
using System;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Threading;
using ToolsBag;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// View model behind the SMS detail screen. The view must assign MsgPanel before messages can
    /// be drawn. dataView is optional and only receives the reset of the selected row.
    /// </summary>
    public class SMSDetailViewModel : ViewModelBase
    {
        #region Properties
        /// <summary>List source data</summary>
        private DataTypeModel _dataTypeModel;
        /// <summary>
        /// List of SMSContactViewModel object
        /// </summary>
        private List<SMSContactViewModel> _sourceData = new List<SMSContactViewModel>();
        /// <summary>
        /// Panel that receives every generated bubble as a child, in display order.
        /// GetContactMessageData does nothing while this is null.
        /// </summary>
        public StackPanel MsgPanel;
        /// <summary>
        /// When set, its SelectedIndex is put back to 0 after each rebuild or search so that the
        /// first row is selected.
        /// </summary>
        public ListView dataView;
        private string _msgTypeText = "";
        private string _messageCount = "";
        /// <summary>
        /// Total file size of the message attachments
        /// </summary>
        private long _totalFileSize = 0;
        public string MsgTypeText
        {
            get { return _msgTypeText; }
            set { _msgTypeText = value; }
        }
        /// <summary>
        /// Filled in by ComputeSMSCount and embedded in the title by SetTitleName. Neither this
        /// setter nor MsgTypeText's raises a property-change notification.
        /// </summary>
        public string MessageCount
        {
            get { return _messageCount; }
            set { _messageCount = value; }
        }

        /// <summary>
        /// Sum of FileSize over every attachment detail of every listed contact. ComputeSMSSize
        /// resets it to zero and then adds everything up again.
        /// </summary>
        public long TotalFileSize
        {
            get { return _totalFileSize; }
            set
            {
                _totalFileSize = value;
            }
        }
        /// <summary>
        /// Code here usually empties and refills this collection in place rather than replacing it,
        /// so each Clear and Add is reported by the ObservableCollection itself.
        /// </summary>
        private ObservableCollection<SMSContactViewModel> _contactList = new ObservableCollection<SMSContactViewModel>();
        public ObservableCollection<SMSContactViewModel> ContactList
        {
            get
            {
                return _contactList;
            }
            set
            {
                _contactList = value;
                OnPropertyChanged("ContactList");
            }
        }

        private ObservableCollection<MessageViewModel> _messagesCollection = new ObservableCollection<MessageViewModel>();

        public ObservableCollection<MessageViewModel> MessagesCollection
        {
            get
            {
                return _messagesCollection;
            }
            set
            {
                _messagesCollection = value;
                OnPropertyChanged("MessagesCollection");
            }
        }
        /// <summary>
        /// Shared bitmaps created once in the constructor and reused by every bubble. There is a
        /// left tail for incoming messages, a blue right tail for iMessage, a green right tail for
        /// SMS, and placeholders for video, voice and file attachments.
        /// </summary>
        private BitmapImage _leftImage;  //对方发送的消息
        private BitmapImage _msgrightImage; //自己发送的短信
        private BitmapImage _imsgrightImage;//自己发送的iMessage信息
        private BitmapImage _videoImage; //视频附件显示
        private BitmapImage _voiceImage; //voice附件显示
        private BitmapImage _fileImage; //file附件显示
        #endregion

        #region Construtor
        /// <summary>
        /// The list is built before the bitmaps are loaded. This order works because building the
        /// list only sets date text and counts; it draws no bubbles.
        /// </summary>
        public SMSDetailViewModel(DataTypeModel dataTypeModel)
        {
            _dataTypeModel = dataTypeModel;
            CreateSMSContactData();
            _leftImage = new BitmapImage(new Uri("/Resources/Images/Message/mu_left.png", UriKind.Relative));
            _imsgrightImage = new BitmapImage(new Uri("/Resources/Images/Message/blue_right.png", UriKind.Relative));
            _msgrightImage = new BitmapImage(new Uri("/Resources/Images/Message/green_right.png", UriKind.Relative));
            _videoImage = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_videos.png", UriKind.Relative));
            _voiceImage = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_voice.png", UriKind.Relative));
            _fileImage = new BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_file.png", UriKind.Relative));

        }
        /// <summary>
        /// Create SMSContactViewModels from SMSContactModels for current ContactList of MessageViewModel.
        /// </summary>
        public void CreateSMSContactData()
        {
            // A null or empty detail list leaves ContactList and _sourceData as they were, and
            // only the title is refreshed.
            if (_dataTypeModel.DataDetailList != null && _dataTypeModel.DataDetailList.Count > 0)
            {
                _sourceData.Clear();
                ContactList.Clear();
                foreach (DataViewModelBase item in _dataTypeModel.DataDetailList)
                {                   
                    if (item is SMSContactViewModel)
                    {
                        SMSContactViewModel model = (SMSContactViewModel)item;
                        DateTime smsTime = DateTime.Now;
                        // IsNewDate picks which converter reads the raw Date: false uses the
                        // 1970-based helper and true uses the 2001-based one. The DateTime.Now
                        // starting value is always overwritten.
                        if (!model.IsNewDate)
                        {
                            smsTime = CommonTool.GetDateTimeFromTimeStamp1970(model.Date);
                        }
                        else
                        {
                            smsTime = CommonTool.GetDateTimeFromTimeStamp2001(model.Date);
                        }
                        model.DateText = CommonTool.ConvertDateTimeToDateText(smsTime);
                        ContactList.Add(model);
                    }
                }
                // The snapshot is taken after the loop, so it holds the same objects in the same
                // order as the visible list.
                _sourceData.AddRange(ContactList);
                // The count must be computed before SetTitleName at the end, because the title
                // embeds MessageCount.
                ComputeSMSCount();
                if (ContactList != null && ContactList.Count() > 0)
                {
                    // The selection change is sent to the UI thread. Dispatcher.Invoke is
                    // synchronous and runs inline when the caller is already on that thread.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (dataView != null)
                            dataView.SelectedIndex = 0;
                    }));
                }
            }

            SetTitleName();
        }

        /// <summary>
        /// searchObject makes searches run one at a time. _loadLock makes message loads run one at
        /// a time. _loadVersion is raised on each load request so an older load can tell it has
        /// been superseded.
        /// </summary>
        private object searchObject = new object();
        private object _loadLock = new object();
        private int _loadVersion = 0;
        
        /// <summary>
        /// According to the search text to find signfinte MessageCategive.
        /// </summary>
        /// <param name="searchText"></param>
        public void SearchContactData(string searchText)
        {
            // Nothing can be searched until a rebuild has filled the snapshot.
            if (_sourceData == null || _sourceData.Count == 0)
                return;

            lock (searchObject)
            {
                // Records the latest search text, whatever the branch taken below.
                _recordSearch = searchText;
                if (string.IsNullOrEmpty(searchText))
                {
                    // An empty search restores the full list only when the visible count differs
                    // from the snapshot. Equal counts are taken to mean the list is already
                    // complete.
                    if (_sourceData.Count != ContactList.Count)
                    {
                        ResetContactData();
                    }
                }
                else
                {
                    // Each name is lowercased and then checked for containing searchText as
                    // passed. Contacts with a null or empty SMSName never match. Example: the name
                    // "Bob Lee" with the text "lee" matches.
                    List<SMSContactViewModel> FindContacts = _sourceData.ToList().FindAll(d =>
                        !string.IsNullOrEmpty(d.SMSName) && d.SMSName.ToLower().Contains(searchText));
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        // Matches replace the visible contents in snapshot order. The objects are
                        // shared, so selection flags travel with them.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ContactList.Clear();
                            foreach (var item in FindContacts)
                            {
                                ContactList.Add(item);
                            }
                        }));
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
                            // No match empties the list, so the count later becomes "0 item".
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ContactList.Clear();
                            }));
                        }
                    }
                }
                // Count and selection are refreshed on the UI thread after the list changes, and
                // the title follows outside the Invoke.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ComputeSMSCount();
                    if (dataView != null)
                        dataView.SelectedIndex = 0;
                }));
                SetTitleName();
            }
        }

        /// <summary>
        /// Reset Contact Data
        /// </summary>
        private void ResetContactData()
        {
            // Clears the list, then adds the snapshot items back one Dispatcher call per item, and
            // finally refreshes count and title. It is reached directly from a search and also
            // from inside a Dispatcher.Invoke, where each nested Invoke runs inline.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ContactList.Clear();
            }));
            foreach (SMSContactViewModel item in _sourceData)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ContactList.Add(item);
                }));
            }
            ComputeSMSCount();
            SetTitleName();
        }

        /// <summary>
        /// Compute the total attachment size of the listed contacts
        /// </summary>
        private void ComputeSMSSize()
        {
            // The total is reset first so that repeated rebuilds do not accumulate. Example: two
            // contacts, each with one message whose attachment details have FileSize 100 and 250,
            // give 700.
            if (TotalFileSize != 0)
            {
                TotalFileSize = 0;
            }
            foreach (SMSContactViewModel contactVM in ContactList)
            {
                // Messages are read with each contact's own IsNewDate flag. A null or empty list
                // at any level of messages, attachments or details adds nothing.
                List<MessageModel> messages = contactVM.GetMessages(contactVM.IsNewDate);
                if (messages != null && messages.Count > 0)
                {
                    foreach (MessageModel msgModel in messages)
                    {
                        List<AttachmentModel> attachments = msgModel.AttachmentList;
                        if (attachments != null && attachments.Count > 0)
                        {
                            foreach (AttachmentModel attachmentModel in attachments)
                            {
                                List<AttachDetailModel> attachDetails = attachmentModel.AttachDetailList;
                                if (attachDetails != null && attachDetails.Count > 0)
                                {
                                    foreach (AttachDetailModel attachDetail in attachDetails)
                                    {
                                        TotalFileSize += attachDetail.FileSize;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compute SMS counts.
        /// </summary>
        private void ComputeSMSCount()
        {
            // Zero contacts give the fixed text "0 item" with no size and no localized word, and
            // the size pass is skipped.
            if(!string.IsNullOrEmpty(MessageCount))
            {
                MessageCount = "";
            }
            if (ContactList.Count == 0)
            {
                MessageCount = "0 item" ;
                return;
            }
            // Builds the count, a space and the localized item word, then ", " and the formatted
            // size only when GetFileSizeString returns non-empty text.
            ComputeSMSSize();
            StringBuilder builder = new StringBuilder();
            builder.Append(ContactList.Count.ToString());
            builder.Append(" ");
            builder.Append(LanguageResManager.GetResourceValue("item_id"));
            string sizestring = CommonTool.GetFileSizeString(TotalFileSize,1,true);
            if (!string.IsNullOrEmpty(sizestring))
            {
                builder.Append(", ");
                builder.Append(sizestring);
            }
            MessageCount = builder.ToString();
        }
        /// <summary>
        /// Sets the name of the title.
        /// </summary>
        private void SetTitleName()
        {
            // The title is the localized label followed by MessageCount in brackets, so it always
            // reflects the last count computed.
            TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_3") + " (" + MessageCount + ")";
        }
        /// <summary>
        /// Add the attachment size of a contact's messages to the total
        /// </summary>
        /// <param name="smsContactVM"></param>
        private void GetAttachmentSize(SMSContactViewModel smsContactVM)
        {
            List<MessageModel> msgs = smsContactVM.GetMessages(smsContactVM.IsNewDate);
            if (msgs != null && msgs.Count > 0)
            {
                foreach (MessageModel msgModel in msgs)
                {
                    List<AttachmentModel> attachments = msgModel.AttachmentList;
                    if (attachments != null && attachments.Count > 0)
                    {
                        foreach (AttachmentModel attachmentModel in attachments)
                        {
                            List<AttachDetailModel> attachDetails = attachmentModel.AttachDetailList;
                            if (attachDetails != null && attachDetails.Count > 0)
                            {
                                foreach (AttachDetailModel attachDetail in attachDetails)
                                {
                                    TotalFileSize += attachDetail.FileSize;
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Get Contact messages
        /// </summary>
        /// <param name="contactItem"></param>
        public void GetContactMessageData(SMSContactViewModel contactItem)
        {
            // Without a panel there is nowhere to draw, so no thread is started.
            if (MsgPanel == null)
                return;
            // Each request raises the version, and the worker keeps its own copy. Example: picking
            // contact A gives version 1 and then B gives version 2. A's thread returns at its next
            // message check, releasing _loadLock. B's thread, which was waiting on the lock, then
            // clears the panel and draws B.
            int loadVersion = Interlocked.Increment(ref _loadVersion);
            Thread thread = new Thread(new ThreadStart(() =>
             {
                 lock (_loadLock)
                 {
                 bool isiMessage = false;
                 // Any service name that starts with "i" after lowercasing counts as iMessage. For
                 // example, "iMessage" gives true and "SMS" gives false, and a null or empty name
                 // gives false.
                 string serviceName = !string.IsNullOrEmpty(contactItem.ServiceName) ? contactItem.ServiceName.ToLower() : "";
                 if (serviceName.StartsWith("i"))
                 {
                     isiMessage = true;
                 }
                 // Messages are read on the worker thread before the panel is touched, so the UI
                 // thread is not blocked while they load.
                 List<MessageModel> messageModels = contactItem.GetMessages(contactItem.IsNewDate);

                 // The panel is cleared on every load, even when the contact has no messages, so
                 // an empty contact leaves the panel empty.
                 Application.Current.Dispatcher.Invoke(new Action(() =>
                     {
                         if (MsgPanel != null && MsgPanel.Children.Count > 0)
                         {
                             MsgPanel.Children.Clear();
                         }
                     }));
                 if (messageModels != null && messageModels.Count > 0)
                 {
                     //Create the Service annotation elements
                     CreateMessageTypeElement(isiMessage);

                     // The version is checked once per message, so a superseded load may finish
                     // drawing the message it is on before stopping.
                     foreach (var item in messageModels)
                     {
                         if (loadVersion != Volatile.Read(ref _loadVersion))
                             return;
                         //get the attachment each message has
                         List<AttachmentViewModel> Attachments = null;
                         // Date headers and attachment view models are built on the UI thread.
                         // Attachments is assigned inside the callback and is readable right after
                         // it because Invoke waits for it.
                         Application.Current.Dispatcher.Invoke(new Action(() =>
                         {
                             //Has the group message and set the group message date display
                             if (item.GroupMsgDate != null)
                             {
                                 DateTime grDate = item.GroupMsgDate.Value;
                                 TextBlock dateShow = new TextBlock();
                                 dateShow.Foreground = new SolidColorBrush(Colors.Black);
                                 dateShow.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                 dateShow.Text = CommonTool.ConvertDateTimeToDateDetailedText(grDate);
                                 dateShow.Margin = new Thickness(0, 5, 0, 5);
                                 MsgPanel.Children.Add(dateShow);
                             }

                             // Attachment previews are built only for messages flagged
                             // IsAttachments; for all others Attachments stays null.
                             if (item.IsAttachments)
                             {
                                 Attachments = GetMessageAttachment(item.AttachmentList, item.IsRead);
                             }
                         }));

                         // Messages without text show their attachments only. Each one goes on the
                         // side recorded in its HorizontalImage.
                         if (!item.IsTextMedia)
                         {
                             #region Only has attachment but not text message
                             if (Attachments != null && Attachments.Count > 0)
                             {
                                 foreach (var attachment in Attachments)
                                 {
                                     // Left alignment means the incoming side. It is passed as the
                                     // isRead argument of CreateAttachemntElement.
                                     bool horizontal = attachment.HorizontalImage == System.Windows.HorizontalAlignment.Left ? true : false;
                                     CreateAttachemntElement(isiMessage, horizontal, attachment);
                                 }
                             }
                             #endregion
                         }
                         else
                         {
                             #region Has text message, possibly with attachments
                             // Incoming side follows IsRead, but IsSent always forces the right
                             // side. Example: IsRead true together with IsSent true is drawn on
                             // the right.
                             bool isOthers = item.IsRead;
                             if (item.IsSent)
                             {
                                 isOthers = false;
                             }
                             // The split mark marks where an attachment sits inside the text. The
                             // comparison with 65532 further down tests the last character for
                             // this same mark.
                             if (item.MsgText.Contains("￼"))
                             {
                                 // Splitting keeps empty pieces, so "a￼b" gives two pieces and a
                                 // trailing "￼" gives a last piece that is an empty string, which
                                 // gets no text bubble of its own.
                                 string[] textAfterSplit = item.MsgText.Split('￼');
                                 if (textAfterSplit != null && textAfterSplit.Count() > 0)
                                 {
                                     // Counts the pieces processed, so piece i is followed by the
                                     // attachment at index i when there is one.
                                     int attachCount = 0;
                                     for (int i = 0; i < textAfterSplit.Length; i++)
                                     {
                                         // Example: "a￼b￼" with two attachments splits into "a",
                                         // "b" and "". This gives "a" then attachment 0, and "b"
                                         // then attachment 1. The empty last piece is skipped, and
                                         // since the count is then 2, which is not below 2,
                                         // nothing more is added.
                                         if (i < textAfterSplit.Length - 1 || textAfterSplit[i].Length > 0)
                                             CreateMsgTextElement(textAfterSplit[i], isiMessage, isOthers);
                                         if (Attachments != null && Attachments.Count > 0)
                                         {
                                             // After the last piece, an attachment is shown only
                                             // if the text ends on a mark. The last attachment in
                                             // the list is used then, unless the running count
                                             // shows it was already shown.
                                             if (i == textAfterSplit.Length - 1)
                                             {
                                                 // On the last piece an attachment is added only when
                                                 // the text ends with the mark. The count check stops
                                                 // it once the pieces have used up the list.
                                                 if (item.MsgText[item.MsgText.Length - 1] == 65532 && attachCount < Attachments.Count)
                                                 {
                                                     AttachmentViewModel last = Attachments.Last();
                                                     bool horizontal = last.HorizontalImage == System.Windows.HorizontalAlignment.Left ? true : false;
                                                     CreateAttachemntElement(isiMessage, horizontal, Attachments.Last());
                                                 }
                                             }
                                             else
                                             {
                                                 if (attachCount < Attachments.Count)
                                                 {
                                                     AttachmentViewModel current = Attachments[attachCount];
                                                     bool horizontal = current.HorizontalImage == System.Windows.HorizontalAlignment.Left ? true : false;
                                                     CreateAttachemntElement(isiMessage, horizontal, Attachments[attachCount]);
                                                 }
                                             }
                                             // Advances once per piece whether or not an
                                             // attachment was drawn, which keeps pieces and
                                             // attachments paired by position.
                                             attachCount++;
                                         }
                                     }
                                 }
                             }
                             else
                             {
                                 // Text without the mark becomes a single bubble, and any
                                 // attachments of such a message are not drawn.
                                 CreateMsgTextElement(item.MsgText, isiMessage, isOthers);
                             }
                             #endregion
                         }
                     }
                 }
                 }
             }));
            // The thread is not marked IsBackground, so it runs as a foreground thread.
            thread.Start();
        }
        /// <summary>
        /// Create MsgTextElement
        /// </summary>
        /// <param name="msgData"></param>
        private void CreateMsgTextElement(string msgData, bool isiMessage, bool isRead)
        {
            // The whole bubble is built and appended in one Invoke. Because the worker waits for
            // each call, bubbles arrive in message order.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //whole message controller
                Border ele_border = new Border();
                //contain the message background,avatar,and margin
                StackPanel ele_stackpanel = new StackPanel();
                //message background border
                Border ele_messageBorder = new Border();
                ele_messageBorder.CornerRadius = new CornerRadius(10);
                ele_messageBorder.MaxWidth = 260;
                //avatar element
                Image ele_image = new Image();
                ele_image.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                ele_image.Width = 20;
                ele_image.Height = 18;
                //message element
                TextBlock ele_textblock = new TextBlock();
                ele_textblock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                ele_textblock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                ele_textblock.Margin = new Thickness(10);
                ele_textblock.TextWrapping = TextWrapping.Wrap;
                ele_textblock.LineHeight = 20;
                ele_textblock.Text = msgData;
                //set the message background and the avatar element ui
                if (isRead)
                {
                    ele_border.HorizontalAlignment = HorizontalAlignment.Left;
                    ele_image.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    ele_image.Source = _leftImage;
                    // The negative top margin lifts the 20 by 18 tail image 16 units so that it
                    // overlaps the bubble's bottom corner.
                    ele_image.Margin = new Thickness(-5, -16, 0, 0);
                    ele_messageBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e2e2e2"));
                    ele_textblock.Foreground = new SolidColorBrush(Colors.Black);
                    ele_border.Margin = new Thickness(30, 10, 0, 10);
                }
                else
                {
                    ele_image.Margin = new Thickness(0, -16, -5, 0);
                    ele_border.HorizontalAlignment = HorizontalAlignment.Right;
                    ele_image.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    if (isiMessage)
                    {
                        ele_image.Source = _imsgrightImage;
                        ele_messageBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#20a8fe"));
                    }
                    else
                    {
                        ele_image.Source = _msgrightImage;
                        ele_messageBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#50c6a2"));
                    }
                    //message background
                    ele_border.Margin = new Thickness(0, 10, 30, 10);
                }
                ele_messageBorder.Child = ele_textblock;
                ele_stackpanel.Children.Add(ele_messageBorder);
                ele_stackpanel.Children.Add(ele_image);
                ele_border.Child = ele_stackpanel;
                MsgPanel.Children.Add(ele_border);
            }));

        }
        /// <summary>
        /// Create MessageType
        /// </summary>
        /// <param name="isiMessage"></param>
        private void CreateMessageTypeElement( bool isiMessage)
        {
            // The service labels are fixed English strings rather than values looked up through
            // LanguageResManager.
            string serviceName = "";
            if (isiMessage)
            {
                serviceName = "< iMessage >";
            }
            else
            {
                serviceName = "< Text Message >";
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TextBlock serviceText = new TextBlock();
                serviceText.Text = serviceName;
                serviceText.Foreground = new SolidColorBrush(Colors.Black);
                serviceText.Margin = new Thickness(0,10,0,10);
                serviceText.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                MsgPanel.Children.Add(serviceText);
            }));

        }

        /// <summary>
        /// Create  attachment style
        /// </summary>
        /// <param name="isiMessage"></param>
        /// <param name="isRead"></param>
        /// <param name="attachItem"></param>
        private void CreateAttachemntElement(bool isiMessage, bool isRead, AttachmentViewModel attachItem)
        {
            // Attachments without a source get no bubble. This includes images whose cache file
            // could not be decoded and types that have no placeholder.
            if (attachItem.AttachmentSource == null)
                return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //whole message controller
                Border ele_border = new Border();
                //contain the message background,avatar,and margin
                StackPanel ele_stackpanel = new StackPanel();
                //message background border
                Border ele_messageBorder = new Border();
                ele_messageBorder.CornerRadius = new CornerRadius(10);
                ele_messageBorder.MaxWidth = 260;
                //Attachemnt border
                Border imageBorder = new Border();
                imageBorder.Margin = new Thickness(10, 12, 10, 12);
                imageBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                imageBorder.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                
                
                //Attachment element
                Image ele_image = new Image();
                
                // The preview is capped at 186 wide, inside a bubble capped at 260, with margins
                // around it.
                ele_image.MaxWidth = 186;
                ele_image.Source = attachItem.AttachmentSource;
                imageBorder.Child = ele_image;
                ele_messageBorder.Child = imageBorder;
                //avatar element
                Image ele_Head = new Image();
                ele_Head.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                ele_Head.Width = 20;
                ele_Head.Height = 18;
                
         
                //set the message background and the avatar element ui
                if (isRead)
                {
                    ele_border.HorizontalAlignment = HorizontalAlignment.Left;
                    ele_Head.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    ele_Head.Source = _leftImage;
                    ele_Head.Margin = new Thickness(-5, -16, 0, 0);
                    ele_messageBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e2e2e2"));
                    ele_border.Margin = new Thickness(30, 10, 0, 10);
                }
                else
                {
                    ele_Head.Margin = new Thickness(0, -16, -5, 0);
                    ele_border.HorizontalAlignment = HorizontalAlignment.Right;
                    ele_Head.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    if (isiMessage)
                    {
                        ele_Head.Source = _imsgrightImage;
                        ele_messageBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#20a8fe"));
                    }
                    else
                    {
                        ele_Head.Source = _msgrightImage;
                        ele_messageBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#50c6a2"));
                    }
                    //message background
                    ele_border.Margin = new Thickness(0, 10, 30, 10);
                }
                
                ele_stackpanel.Children.Add(ele_messageBorder);
                ele_stackpanel.Children.Add(ele_Head);
                ele_border.Child = ele_stackpanel;
                MsgPanel.Children.Add(ele_border);
            }));

        }

        #region get attachment function
        /// <summary>
        /// Gets the message attachment.
        /// </summary>
        /// <param name="attachmentList">The attachments of the message.</param>
        /// <param name="isRead">Whether the message was received.</param>
        /// <returns></returns>
        private List<AttachmentViewModel> GetMessageAttachment(List<AttachmentModel> attachmentList,bool isRead)
        {
            // A null or empty list returns null, and callers then treat the message as having no
            // attachments.
            if (attachmentList == null || attachmentList.Count == 0)
                return null;
            List<AttachmentViewModel> Attachments = new List<AttachmentViewModel>();
            if (attachmentList != null)
            {
                foreach (var attachment in attachmentList)
                {
                    if (attachment.AttachDetailList != null)
                    {
                        // Prefers the detail flagged as preview image and otherwise takes the
                        // first one. An attachment whose detail list is empty makes the method
                        // return null, so none of the message's attachments are shown. A null
                        // detail list only skips that attachment.
                        AttachDetailModel detailModel = attachment.AttachDetailList.Find((a) => a.IsPerviewImage == true);
                        if (detailModel == null && attachment.AttachDetailList.Count > 0)
                            detailModel = attachment.AttachDetailList.First();
                        if (detailModel == null)
                            return null;

                        AttachmentViewModel attachmentVM = new AttachmentViewModel();
                        attachmentVM.FilePath = detailModel.AttCachePath;
                        // Side and margin come from the message direction. The loader reads
                        // HorizontalImage back to choose the bubble side.
                        if (isRead)
                        {
                            attachmentVM.ImageMargin = new Thickness(30, 10, 0, 10);
                            attachmentVM.HorizontalImage = System.Windows.HorizontalAlignment.Left;
                        }
                        else
                        {
                            attachmentVM.ImageMargin = new Thickness(0, 10, 30, 10);
                            attachmentVM.HorizontalImage = System.Windows.HorizontalAlignment.Right;
                        }
                        if (detailModel.AttachmentMenu == AttachmentType.Image)
                        {
                            // Image attachments are decoded from their cache file. When that
                            // fails, AttachmentSource stays unset and the bubble is skipped later.
                            BitmapSource imgSource = ReadAttachmentImage(detailModel.AttCachePath);
                            //已经有缓存文件
                            if (imgSource != null)
                            {
                                attachmentVM.AttachmentSource = imgSource;
                            }
                        }
                        else
                        {
                            // Video, voice and file attachments get the shared placeholders. Any
                            // other type is left without a source.
                            switch (detailModel.AttachmentMenu)
                            {
                                case AttachmentType.Video:
                                    attachmentVM.AttachmentSource = _videoImage;
                                    break;
                                case AttachmentType.Voice:
                                    attachmentVM.AttachmentSource = _voiceImage;
                                    break;
                                case AttachmentType.File:
                                    attachmentVM.AttachmentSource = _fileImage;
                                    break;
                            }

                        }
                        Attachments.Add(attachmentVM);
                    }
                }
            }
            return Attachments;
        }

        /// <summary>
        /// Read  image
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private BitmapSource ReadAttachmentImage(string filePath)
        {
            BitmapSource bitmapSource = null;
            // A missing file gives null. Any exception while reading or decoding is caught and
            // also gives null.
            if (File.Exists(filePath))
            {
                try
                {
                    // Reads the file into a byte array sized to the stream length, closes it, and
                    // then hands the bytes to ImageHelper for decoding.
                    FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    byte[] data = new byte[fs.Length];
                    fs.Read(data, 0, data.Length);
                    fs.Close();
                    if (data != null)
                    {
                        bitmapSource = ImageHelper.ConvertBytesToBitmapSource(data);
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
        private delegate void SetMessageAttachment(AttachmentViewModel attachmentItem);
        private SetMessageAttachment SetAttachment;

        #endregion

        #region Recover Command
        private ICommand _recoverCommand = null;
        /// <summary>
        /// Each read of the getter returns a new RelayCommand bound to RecoverMethod, and the
        /// getter does not return _recoverCommand.
        /// </summary>
        public ICommand RecoverCommand
        {
            get
            {
                return new RelayCommand(param => this.RecoverMethod());
            }
            set
            {
                _recoverCommand = value;
            }
        }

        /// <summary>
        /// Gets the selected contacts.
        /// </summary>
        /// <returns></returns>
        public List<SMSContactViewModel> GetSelectedItems()
        {
            // Returns null when the list is empty. Otherwise it returns the ticked contacts, which
            // may be an empty list.
            if (ContactList != null && ContactList.Count > 0)
            {
                List<SMSContactViewModel> selectedItems = ContactList.Where(i => i.IsSelected).ToList();
                return selectedItems;
            }
            return null;
        }

        /// <summary>
        /// Recover Message
        /// </summary>
        private void RecoverMethod()
        {
            // When the program is not registered, nothing happens and no notice is shown. When it
            // is registered and nothing is ticked, a localized notice pops up.
            bool isRegister = CommonTool.CheckProgramIsRegister();
            if (isRegister)
            {
                List<SMSContactViewModel> saveItems = GetSelectedItems();
                if (saveItems != null && saveItems.Count > 0)
                {
                    // Passes this view model to the export tool, not the selected list built
                    // above.
                    ExportTool.RescueFileDatas(ScanDataType.Message, this);
                    return;
                }
                else
                {
                    string notice = LanguageResManager.GetResourceValue("text_Common_id_9");
                    CommonTool.PopNoticeWindow(notice);
                }
            }
        }

        /// <summary>
        /// Recovers by keyboard.
        /// </summary>
        internal void RecoverByKeyboard(SMSContactViewModel itemVM)
        {
            // Uses a fixed file name in the temp folder. outputData is null when the contact is
            // null or has no message list.
            string tempFolderPath = CommonTool.GetTempFolderPath();
            tempFolderPath += "\\phoneRescue_SMSfile.txt";
            List<string> outputData = FormatOuputText(itemVM);
            ExportTool.CopyItemToClipboard(tempFolderPath, outputData);
        }

        /// <summary>
        /// Formats the ouput text.
        /// </summary>
        /// <param name="contact">The contact.</param>
        /// <returns></returns>
        private List<string> FormatOuputText(SMSContactViewModel contact)
        {
            if (contact == null)
                return null;
            // Lines are: "name:[number]", a rule, the localized column titles, then one
            // tab-separated line per message.
            List<MessageModel> messageModels = contact.GetMessages(contact.IsNewDate);
            if (messageModels == null)
            {
                // A null message list is logged and gives null. An empty list still gives the
                // header lines.
                SysLog.LogMessager.WriteInfo("contact");
                return null;
            }
            List<string> outPutData = new List<string>();
            outPutData.Add(contact.SMSName + ":[" + contact.PhoneNumber + "]");
            outPutData.Add("-------------------------------------------------------------------------------------------------------------------");
            string title_Content = LanguageResManager.GetResourceValue("text_ListView_ColumnName_12");
            string title_Type = LanguageResManager.GetResourceValue("text_ListView_ColumnName_6");
            string title_Content2 = LanguageResManager.GetResourceValue("text_ListView_ColumnName_14");
            string title = string.Format("{0}\t\t        {1}\t{2}", title_Content, title_Type, title_Content2);
            outPutData.Add(title);
            foreach (MessageModel message in messageModels)
            {
                string dateText = ExportTool.ConvertContent(message.MsgDateText);
                string messageType = "";
                // IsSent is checked after IsRead, so a message with both flags is labelled as
                // sent. A message with neither flag gets an empty type.
                if (message.IsRead)
                {
                    messageType = LanguageResManager.GetResourceValue("text_Common_id_19");
                }
                if (message.IsSent)
                {
                    messageType = LanguageResManager.GetResourceValue("text_Common_id_18");
                }
                // The third column holds the message text. The last column is always an empty
                // string.
                string contactPhone = message.MsgText;
                string deleteTag = "";
                outPutData.Add(string.Format("{0}\t\t{1}\t{2}\t\t\t\t\t\t{3}", dateText, messageType, contactPhone, deleteTag));
            }
            return outPutData;
        }
        #region ShowRecoverDataType

        private ICommand _showRecoverDataTypeCommand = null;
        /// <summary>
        /// Same pattern as RecoverCommand: a new RelayCommand on every read, passing the command
        /// parameter through.
        /// </summary>
        public ICommand ShowRecoverDataTypeCommand
        {
            get
            {
                return new RelayCommand(param => this.ShowRecoverDataType(param));
            }
            set
            {
                _showRecoverDataTypeCommand = value;
            }
        }
        /// <summary>
        /// Last text passed to SearchContactData.
        /// </summary>
        private string _recordSearch = "";        
        /// <summary>
        /// Show that data what's type recorver
        /// </summary>
        /// <param name="p"></param>
        private void ShowRecoverDataType(object p)
        {
            // 0 rebuilds the full list, 1 keeps only contacts not flagged deleted, and -1 keeps
            // only deleted ones. Other values change nothing. Convert.ToInt32 turns a null
            // parameter into 0, giving the full list.
            int dataType = Convert.ToInt32(p);
            if (dataType == 0)
            {
                CreateSMSContactData();
            }
            else if (dataType == 1)
            {
                GetRecoverData(dataType);
            }
            else if (dataType == -1)
            {
                GetRecoverData(dataType);
            }
        }
        /// <summary>
        /// GEt recoved dataType 
        /// </summary>
        /// <param name="dataType"></param>
        private void GetRecoverData(int dataType)
        {
            // The whole filter runs in one UI-thread Invoke. A null or empty source list leaves
            // the current list untouched.
            if (_dataTypeModel.DataDetailList != null && _dataTypeModel.DataDetailList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ContactList.Clear();
                        foreach (DataViewModelBase item in _dataTypeModel.DataDetailList)
                        {
                            if (item is SMSContactViewModel)
                            {
                                SMSContactViewModel model = (SMSContactViewModel)item;
                                if (dataType == -1)
                                {
                                    if (model.IsDeleteData)
                                    {
                                        // Filtered views convert dates with the contact's own
                                        // time base, as chosen by its IsNewDate flag.
                                        DateTime smsTime = model.IsNewDate ? CommonTool.GetDateTimeFromTimeStamp2001(model.Date) : CommonTool.GetDateTimeFromTimeStamp1970(model.Date);
                                        model.DateText = CommonTool.ConvertDateTimeToDateText(smsTime);
                                        ContactList.Add(model);
                                    }
                                }
                                else if (dataType == 1)
                                {
                                    if (!model.IsDeleteData)
                                    {
                                        DateTime smsTime = model.IsNewDate ? CommonTool.GetDateTimeFromTimeStamp2001(model.Date) : CommonTool.GetDateTimeFromTimeStamp1970(model.Date);
                                        model.DateText = CommonTool.ConvertDateTimeToDateText(smsTime);
                                        ContactList.Add(model);
                                    }
                                }
                            }
                        }
                        // After counting, the snapshot is replaced by the filtered list, so search
                        // and reset now work within this filter until the next full rebuild.
                        ComputeSMSCount();
                        _sourceData.Clear();
                        _sourceData.AddRange(ContactList);
                        if (ContactList != null && ContactList.Count() > 0)
                        {
                            // This nested Invoke is already on the UI thread and runs inline.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                if (dataView != null)
                                    dataView.SelectedIndex = 0;
                            }));
                        }
                    }));
            }

            // Runs even when no rebuild happened, using the MessageCount that is current.
            SetTitleName();
        }
        #endregion
        #endregion
    }


}

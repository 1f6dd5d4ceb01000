/*
 * Backs a WPF view that lists recovered Skype accounts, their conversations and a chosen
 * conversation's message history, and starts a recovery of the conversations the user has ticked.
 * The constructor loads the account list on a worker thread; each account becomes a
 * SkypeUserViewModel holding SkypeViewModel rows, and their check commands keep account and
 * conversation checkboxes consistent. Changes to UserList go through the application dispatcher,
 * and the full list is kept in _sourceData so searches can filter it and later restore it.
 * Selecting a conversation calls GetContactMessageData, which fills MsgDataList with date
 * separators, text bubbles and attachment images in timestamp order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataRecovery.ViewModel.ContentViewModel;
using System.Collections.ObjectModel;
using DataRecovery.Utilities;
using System.Collections;
using System.Security;
using System.IO;
using System.Security.AccessControl;
using System.Data;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using DataRecovery.DataCenter.DataBaseParse;
using DataRecovery.DataCenter;
using System.Text.RegularExpressions;
using System.Windows.Threading;


namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class SkypeDetailViewModel : ViewModelBase
    {
        #region  变量

        //源数据
        private List<SkypeUserViewModel> _sourceData = new List<SkypeUserViewModel>();
        /// <summary>
        /// Input passed to the constructor; GetData reads its DataDetailList, and only items that
        /// are SkypeUserViewModel instances are used.
        /// </summary>
        private DataTypeModel sourceDataModel;

        /// <summary>
        /// Text such as "3 items" built by ComputeAttCount; it raises no change notification, so
        /// the view sees it only through TitleName after SetTitleName runs.
        /// </summary>
        private string _skypeCount = "";
        public string SkypeCount
        {
            get
            {
                return _skypeCount;
            }
            set
            {
                _skypeCount = value;
            }
        }

        /// <summary>
        /// Placeholder for type 68 attachments, created on first need and then reused for later
        /// messages.
        /// </summary>
        private BitmapImage _defaultImage;

        private long _totalSkypeSize = 0;
        public long TotalSkypeSize
        {
            get
            {
                return _totalSkypeSize;
            }
            set
            {
                _totalSkypeSize = value;
            }
        }

        private ObservableCollection<SkypeViewModel> _dataList = new ObservableCollection<SkypeViewModel>();
        public ObservableCollection<SkypeViewModel> DataList
        {
            get
            {
                return _dataList;
            }
            set
            {
                _dataList = value;
                OnPropertyChanged("DataList");
            }
        }

        /// <summary>
        /// Accounts currently shown, either all of them or a search result; only accounts with at
        /// least one conversation are added, and each is added through the dispatcher.
        /// </summary>
        private ObservableCollection<SkypeUserViewModel> _userList = new ObservableCollection<SkypeUserViewModel>();
        public ObservableCollection<SkypeUserViewModel> UserList
        {
            get
            {
                return _userList;
            }
            set
            {
                _userList = value;
                OnPropertyChanged("UserList");
            }
        }

        /// <summary>
        /// Rows of the open conversation: date separators made by CreateDayTimeText mixed with
        /// message rows in timestamp order.
        /// </summary>
        private ObservableCollection<SkypeMessageViewModel> _msgDataList = new ObservableCollection<SkypeMessageViewModel>();
        public ObservableCollection<SkypeMessageViewModel> MsgDataList
        {
            get
            {
                return _msgDataList;
            }
            set
            {
                _msgDataList = value;
                OnPropertyChanged("MsgDataList");
            }
        }

        private ICommand _recoverCommand;
        public ICommand RecoverCommand
        {
            get
            {
                // A new RelayCommand is returned on each read, and the value stored by the setter
                // is not used by this getter.
                return new RelayCommand(param =>
                {
                    RecoverMethod();

                });
            }
            set
            {
                _recoverCommand = value;
            }
        }

        private ScanDataType _viewModelType = ScanDataType.Skype;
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

        /// <summary>
        /// Time of the last date separator added to MsgDataList; null means the next message starts
        /// a new separator, and GetContactMessageData resets it each time a conversation is opened.
        /// </summary>
        private DateTime? _cacheTime = null;

        private string _msgTitle = "";
        public string MsgTitle
        {
            get
            {
                return _msgTitle;
            }
            set
            {
                _msgTitle = value;
                OnPropertyChanged("MsgTitle");
            }
        }

        private string _recordSearch = "";
        #endregion

        /// <summary>
        /// Lock object that makes SearchContactData calls run one at a time, so two searches cannot
        /// rebuild UserList together.
        /// </summary>
        private object searchObject = new object();

        #region 构造函数
        public SkypeDetailViewModel(DataTypeModel model)
        {
            sourceDataModel = model;
            ViewModelType = model.DataType;
            // GetData runs on its own thread, so the constructor returns before UserList is filled
            // and the view first sees an empty list.
            Thread thread = new Thread(() =>
                {
                    GetData();
                });
            thread.Start();
        }
        #endregion

        #region 显示数据
        private void GetData()
        {
            // Without any source items the lists stay empty and only the title is set, which then
            // uses the empty SkypeCount.
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                UserList.Clear();
                // k counts every item in DataDetailList, including skipped ones, so an account's
                // Id is its position in the source list rather than in UserList;
                // ClickChildCheckMethod finds the parent account by this Id through each row's
                // ParentID.
                int k = 0;
                foreach (var item in sourceDataModel.DataDetailList)
                {
                    if (item is SkypeUserViewModel)
                    {
                        var userItem = item as SkypeUserViewModel;
                        userItem.Id = k;
                        userItem.ClickParentCheck = new RelayCommand(param =>
                        {
                            ClickParentCheckMethod(userItem);
                        });
                        userItem.ControlShowHide = new RelayCommand(param =>
                        {
                            ControlShowHidePanel(userItem);
                        });
                        // An account with no conversations is never added to UserList, so it
                        // cannot be shown, searched or recovered.
                        if (userItem.SConversationModelList != null && userItem.SConversationModelList.Count > 0)
                        {
                            foreach (var chatItem in userItem.SConversationModelList)
                            {
                                // The same mapping from SConversationModel to SkypeViewModel
                                // appears in SearchContactData and ResetContactData; a field added
                                // here must also be added there, or rows will differ after a
                                // search.
                                SkypeViewModel chatModel = new SkypeViewModel(chatItem);
                                chatModel.Sid = chatItem.Sid;
                                chatModel.ParentID = userItem.Id;
                                chatModel.IsSelected = false;
                                chatModel.SkypeName = userItem.UserName;

                                chatModel.Identity = chatItem.Identity;
                                chatModel.Type = chatItem.Type;
                                chatModel.Displayname = chatItem.Displayname;
                                chatModel.Creator = chatItem.Creator;

                                chatModel.ClickChildCheck = new RelayCommand(param =>
                                {
                                    ClickChildCheckMethod(chatModel);
                                });

                                chatModel.MyStatus = chatItem.MyStatus;

                                chatModel.LastMsgText = chatItem.LastMsgText;
                                // ReadSkypeImage uses the stored picture bytes when present,
                                // otherwise a default image picked by conversation type.
                                chatModel.ChatImage = ReadSkypeImage(chatItem.ChatImage, chatItem.Type);

                                // For type 2 conversations the list shows the creator's name
                                // instead of the stored display name.
                                if (chatModel.Type == 2)
                                {
                                    chatModel.Displayname = chatModel.Creator;
                                }

                                userItem.ConList.Add(chatModel);
                            }
                            // ObservableCollection changes must happen on the UI thread that owns
                            // the bound view, so each add is marshalled through the dispatcher
                            // while the rows themselves are built on the worker thread.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    UserList.Add(userItem);
                                }));
                        }
                    }
                    k++;

                }
                if (UserList != null && UserList.Count > 0)
                {
                    // The snapshot holds these same account objects; SearchContactData and
                    // ResetContactData rebuild the view from it, and searching does nothing while
                    // it is empty.
                    _sourceData = UserList.ToList();
                }
                // Selection runs after all accounts are added so the first conversation of the
                // first account is marked, then the count and title are computed from the final
                // list.
                SelectFirstItem();
                ComputeAttCount();
            }
            SetTitleName();
        }

        /// <summary>
        /// Marks the first conversation of the first account as selected; with no accounts it
        /// clears MsgDataList so an old conversation's messages do not stay on screen.
        /// </summary>
        private void SelectFirstItem()
        {
            if (UserList != null && UserList.Count > 0)
            {
                var userItem = UserList.First();
                if (userItem != null)
                {
                    if (userItem.ConList != null && userItem.ConList.Count > 0)
                    {
                        var indexItem = userItem.ConList.First();
                        indexItem.IsSelected = true;
                    }
                }
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MsgDataList.Clear();
                    }));

            }
        }

        private void SetTitleName()
        {
            // The title joins a localized category name with SkypeCount in brackets, so
            // ComputeAttCount must run first for the count to be current; after a search only this
            // runs, so the bracketed count keeps its earlier value.
            TitleName = LanguageResManager.GetResourceValue("category_id_App_8") + " (" + SkypeCount + ")";

        }

        private void ComputeAttCount()
        {
            if (SkypeCount != "")
            {
                SkypeCount = "";
            }
            // For three accounts this gives "3 " followed by the localized item word; an empty
            // list is then replaced with the fixed text "0 item".
            SkypeCount = UserList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id");
            if (UserList.Count == 0)
            {
                SkypeCount = "0 item";
            }
        }

        private void ComputeAttSizeCount()
        {
            if (TotalSkypeSize != 0)
            {
                TotalSkypeSize = 0;
            }
            foreach (var userItem in UserList)
            {
                var contactList = userItem.SConversationModelList;

                foreach (var item in contactList)
                {

                }
            }
        }

        /// <summary>
        /// Returns the conversation picture built from stored bytes, or a default image when there
        /// are none: the group image for type 2 conversations and the contact image for all others.
        /// </summary>
        public BitmapSource ReadSkypeImage(byte[] imageSource,int conType)
        {
            BitmapSource bitImage = null;
            // The bitmap is created inside a dispatcher call, so it belongs to the UI thread even
            // when this method is reached from the loading thread or a search.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (imageSource != null)
                    {
                        bitImage = ImageHelper.ConvertBytesToBitmapSource(imageSource);
                    }
                    else
                    {
                        if (conType == 2)
                        {
                            bitImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Message/skype_con_ gro_default .png"));

                        }
                        else
                        {
                            bitImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Message/skype_contact.png"));
                        }
                    }
                }));
            return bitImage;
        }
        #endregion
        #region 列头点击事件
        /// <summary>
        /// 创建 分类的头部图标选择事件
        /// </summary>
        /// <param name="dataItem"></param>

        private void ControlShowHidePanel(SkypeUserViewModel dataItem)
        {
            // Toggles the account's conversation panel; any state other than Visible, including
            // Hidden, becomes Visible.
            if (dataItem.PanelVisible == System.Windows.Visibility.Visible)
            {
                dataItem.PanelVisible = System.Windows.Visibility.Collapsed;
            }
            else
            {
                dataItem.PanelVisible = System.Windows.Visibility.Visible;
            }

        }

        #endregion

        #region 每一项的选择框的事件和全选的事件
        /// <summary>
        /// 点击headerCheck的时候反映到每一个contact的checkbox
        /// </summary>

        private void ClickParentCheckMethod(SkypeUserViewModel dataItem)
        {
            // Copies the account checkbox onto each of its conversation rows, so ticking an
            // account selects all of its conversations and unticking clears them.
            foreach (var item in dataItem.ConList)
            {
                    item.IsSelected = dataItem.IsChecked;
            }
        }

        /// <summary>
        /// 点击每个文件的checkbox的时候 判断是否需要更改headerCheck
        /// </summary>

        private void ClickChildCheckMethod(SkypeViewModel photoItem)
        {
            // The row's ParentID is matched against account Ids in UserList; since ids are
            // assigned per source position, this relies on Ids being unique within the current
            // list.
            int contactId = photoItem.ParentID;
            var searchResult = UserList.Where(d => d.Id == contactId);
            if (searchResult != null)
            {
                if (searchResult.Count() > 0)
                {
                    var result = searchResult.First();

                    var selectingData = result.ConList.FindAll(d => d.IsSelected == true);

                    if (selectingData != null)
                    {
                        if (selectingData.Count > 0)
                        {
                            // The account box is ticked only when all its conversations are
                            // selected: 3 of 3 ticks it, while 2 of 3 or none clears it.
                            if (selectingData.Count == result.ConList.Count)
                            {
                                result.IsChecked = true;
                            }
                            else
                            {
                                result.IsChecked = false;
                            }
                        }
                        else
                        {

                            result.IsChecked = false;

                        }
                    }

                }
            }

        }

        public void UnSelectAllItems()
        {
            // Clears only the accounts' IsSelected flags; the conversation rows' selections are
            // left as they are.
            for (int i = 0; i < UserList.Count; i++)
            {
                UserList[i].IsSelected = false;
            }
        }
        #endregion

        #region 获取消息内容
        /// <summary>
        /// Turns a message's stored XML body into display text for message types 61 and 64; any
        /// other type returns an empty string. Each extraction step falls back to the raw body when
        /// it fails or gives nothing, so a message never shows up blank because of odd markup.
        /// </summary>
        private string FilterBodyXMLData(string xmlData, int smsType)
        {
            string filterSMSBody = "";

            if (smsType == 61)
            {
                if (xmlData.EndsWith("</quote>"))
                {
                    // For a body ending "<legacyquote>hi</legacyquote></quote>" the text from the
                    // opening legacyquote tag to the end is kept and the three tags are removed,
                    // leaving "hi". If the tag is missing IndexOf returns -1, Substring throws,
                    // and the catch leaves an empty result.
                    int startIndex = xmlData.IndexOf("<legacyquote>");

                    try
                    {
                        string resultStr = xmlData.Substring(startIndex, xmlData.Length - startIndex);

                        filterSMSBody = resultStr.Replace("<legacyquote>", "")
                            .Replace("</legacyquote>", "")
                            .Replace("</quote>", "");
                    }
                    catch
                    {
                        filterSMSBody = "";
                    }
                    // An empty result, from the catch or from a tag with nothing inside, is
                    // replaced by the whole original body.
                    if (string.IsNullOrEmpty(filterSMSBody))
                    {
                        filterSMSBody = xmlData;
                    }

                }
                else if (xmlData.EndsWith("</URIObject>"))
                {
                    int startIndex = xmlData.IndexOf("<Text>");
                    int endIndex = xmlData.IndexOf("</Text>");
                    try
                    {
                        // The substring runs from the start of "<Text>" up to "</Text>", so
                        // "<Text>photo</Text></URIObject>" gives "<Text>photo" and the Replace
                        // calls leave "photo"; a missing tag makes an index negative or out of
                        // order and Substring throws into the catch.
                        string resultStr = xmlData.Substring(startIndex, endIndex - startIndex);

                        filterSMSBody = resultStr.Replace("<Text>", "")
                            .Replace("</Text>", "");
                    }
                    catch
                    {
                        filterSMSBody = "";
                    }
                    if (string.IsNullOrEmpty(filterSMSBody))
                    {
                        filterSMSBody = xmlData;
                    }
                    // Text from a URIObject body can hold anchor tags, so it goes through the link
                    // filter after extraction.
                    filterSMSBody = FilterALableText(filterSMSBody);
                }
                else if (xmlData.Contains("</a>"))
                {
                    // A plain body with anchors has each anchor replaced by its link text; a body
                    // with none is returned unchanged.
                    filterSMSBody = FilterALableText(xmlData);
                }
                else
                {
                    filterSMSBody = xmlData;
                }
            }
            else if (smsType == 64)
            {
                // For type 64 only bodies holding an "</sms>" element are unpacked; the
                // encoded_body content is taken the same way as the Text content above.
                if (xmlData.Contains("</sms>"))
                {
                    int startIndex = xmlData.IndexOf("<encoded_body>");
                    int endIndex = xmlData.IndexOf("</encoded_body>");
                    try
                    {
                        string resultStr = xmlData.Substring(startIndex, endIndex - startIndex);

                        filterSMSBody = resultStr.Replace("<encoded_body>", "")
                            .Replace("</encoded_body>", "");
                    }
                    catch
                    {
                        filterSMSBody = "";
                    }
                    if (string.IsNullOrEmpty(filterSMSBody))
                    {
                        filterSMSBody = xmlData;
                    }
                }
                else
                {
                    filterSMSBody = xmlData;
                }
            }
            // Types other than 61 and 64 reach this return with the empty string set at the start.
            return filterSMSBody;
        }

        private string FilterALableText(string xmlData)
        {
            string filterStr = "";

            // Matches anchors of the exact form <a href="...">text</a>; anchors with other
            // attributes, or with markup inside the text, are not matched and stay as they are.
            MatchCollection matches = Regex.Matches(xmlData, "<a href=\"([^>]+?)\">([^<]+?)</a>", RegexOptions.Multiline);
            Dictionary<string, string> allProtectors = new Dictionary<string, string>();
            try
            {
                foreach (Match match in matches)
                {
                    filterStr = match.Value;
                    // For <a href="u">site</a> the text after the closing quote and bracket is
                    // "site</a>", and removing the end tag and quotes leaves "site".
                    int startIndex = filterStr.IndexOf("\">");
                    if (startIndex > 0)
                    {
                        int endIndex = filterStr.IndexOf("</a>");

                        startIndex += 2;

                        string resultStr = filterStr.Substring(startIndex, filterStr.Length - startIndex);

                        resultStr = resultStr.Replace("</a>", "")
                                   .Replace("\"", "")
                                   .Replace("\">", "");

                        // Maps link text to the full anchor. If two anchors have the same text,
                        // Add throws, the catch clears the map, and the body is returned unchanged
                        // with no anchors replaced.
                        allProtectors.Add(resultStr, filterStr);
                    }

                }
            }
            catch
            {
                allProtectors.Clear();
            }
            


            if (allProtectors.Count > 0)
            {
                string resultNode = xmlData;
                foreach (var item in allProtectors)
                {
                    // Each full anchor is replaced by its text throughout the body, so "see <a
                    // href="u">site</a>" becomes "see site".
                    resultNode = resultNode.Replace(item.Value, item.Key);
                }
                filterStr = resultNode;
            }
            else
            {
                filterStr = xmlData;
            }
            return filterStr;
        }


        /// <summary>
        /// 点击skype列表，获取详细的聊天信息
        /// </summary>
        /// <param name="SkypeItem"></param>
        public void GetContactMessageData(SkypeViewModel SkypeItem)
        {
            // Cleared first so the first message of the newly opened conversation always gets a
            // date separator.
            _cacheTime = null;
            SConversationModel converation = SkypeItem.GetChatSession();
            // Messages whose Author equals this account's SkypeName are shown as sent, and all
            // others as received.
            string identity = SkypeItem.SkypeName;
            // Nothing is cleared when there is no conversation, so the previous messages and title
            // stay on screen.
            if (converation == null)
                return;

            MsgTitle = LanguageResManager.GetResourceValue("text_whatapps_to") + " " + converation.Displayname;

            if (MsgDataList != null && MsgDataList.Count > 0)
            {
                MsgDataList.Clear();
            }

            var currMsgModelList = converation.SmessageModelList;
            if (currMsgModelList == null || currMsgModelList.Count == 0)
            {
                return;
            }
            // Sorted by TimeStamp ascending; the separator logic below depends on this order,
            // since it only checks whether a message is on a later day than the last separator.
            var OrderByMsgList = (from m in currMsgModelList
                                  orderby m.TimeStamp
                                  select m).ToList();
            foreach (var dataItem in OrderByMsgList)
            {
                DateTime receivedDate = CommonTool.GetDateTimeFromTimeStamp1970(dataItem.TimeStamp);

                // A separator is added before the first message, and afterwards whenever a message
                // falls on a later calendar day than the last separator.
                if (_cacheTime == null)
                {
                    CreateDayTimeText(receivedDate);
                }
                else
                {
                    DateTime cacheDate = _cacheTime.Value;
                    // SubDays is given calendar dates, so a new separator is added whenever the
                    // day changes since the last one.
                    int subDays = SubDays(cacheDate.Date, receivedDate.Date);
                    // Both values are passed as dates at midnight, so 23:50 on one day and 00:10
                    // the next give a difference of one day and a new separator, while two
                    // messages on the same day give zero.
                    if (subDays > 0)
                    {
                        CreateDayTimeText(receivedDate);
                    }
                }

                SkypeMessageViewModel item = new SkypeMessageViewModel();
                if (dataItem.Author == identity)
                {
                    item.SendVisible = System.Windows.Visibility.Visible;
                    item.ReceiveVisible = System.Windows.Visibility.Collapsed;
                    item.TimeVisible = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    item.SendVisible = System.Windows.Visibility.Collapsed;
                    item.ReceiveVisible = System.Windows.Visibility.Visible;
                    item.TimeVisible = System.Windows.Visibility.Collapsed;
                }

                // The clock time is shown in 24-hour form, for example "14:05:09".
                DateTime time = CommonTool.GetDateTimeFromTimeStamp1970(dataItem.TimeStamp);
                string timeString = time.ToString("HH:mm:ss");
                item.ChatTime = timeString;

                // A sender name is set for any message whose SendStatus is not 2; messages with
                // status 2 show no name.
                if (dataItem.SendStatus != 2)
                {
                    item.ChatName = dataItem.FromDisplayname;
                    item.ChatNameThickness = new Thickness(0, 0, 4, 0);
                }

                // Types 61 and 64 are shown as wrapped text built from the filtered XML body;
                // every other type is treated as an attachment.
                if (dataItem.Type == 61
                    || dataItem.Type == 64)
                {
                    TextBlock txtBlock = new TextBlock();
                    txtBlock.Margin = new Thickness(8);
                    txtBlock.TextWrapping = TextWrapping.Wrap;
                    txtBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    txtBlock.LineHeight = 20;
                    txtBlock.Text = FilterBodyXMLData(dataItem.Bodyxml, dataItem.Type);
                    if (dataItem.Author == identity)
                    {
                        // Sent messages get white text and received ones black, matching the send
                        // and receive bubble layouts.
                        txtBlock.Foreground = new SolidColorBrush(Colors.White);
                    }
                    else
                        txtBlock.Foreground = new SolidColorBrush(Colors.Black);
                    ContentControl smsContent = new ContentControl();
                    smsContent.Content = txtBlock;
                    item.MessageControl = smsContent;
                }
                else
                {
                    // Messages whose attachment details cannot be read are left out of the list
                    // entirely.
                    var attText = dataItem.GetMsgAttachmentItem();
                    if (attText == null)
                        continue;
                    BitmapSource attachmentImg = null;
                    // Type 68 attachments start with the shared placeholder, but the file read
                    // below replaces it and the message is skipped if that read fails.
                    if (dataItem.Type == 68)
                    {
                        if (_defaultImage == null)
                        {
                            _defaultImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Images/DataDetailView/default_image_photo.png", UriKind.Relative));
                        }
                        attachmentImg = _defaultImage;
                    }

                    //localfilePath ,先判断路径是否存在
                    bool getFileImage = false;
                    string attPath = attText.LocalfilePath;
                    // The attachment must exist on disk and decode as an image; a missing or
                    // unreadable file drops the message from the view.
                    var readimgae = ReadAttachmentImage(attPath);
                    if (readimgae != null)
                    {
                        getFileImage = true;
                        attachmentImg = readimgae;
                    }
                    else
                    {
                        //获取的信息有问题，可能附件不存在
                        continue;
                    }



                    StackPanel attachStack = new StackPanel();
                    attachStack.Margin = new Thickness(8);
                    // getFileImage is true whenever this line is reached, so attachment images are
                    // drawn at a fixed 146 by 146.
                    var imgControl = CreateMsgImage(attachmentImg, getFileImage);
                    attachStack.Children.Add(imgControl);
                    if (!string.IsNullOrEmpty(attText.FileName))
                    {
                        var fileNameText = new TextBlock();
                        fileNameText.Text = attText.FileName;
                        fileNameText.TextWrapping = TextWrapping.Wrap;
                        fileNameText.Margin = new Thickness(4, 4, 0, 0);
                        // The file name caption is white for message type 2 and black for every
                        // other type.
                        if (dataItem.Type == 2)
                        {
                            fileNameText.Foreground = new SolidColorBrush(Colors.White);
                        }
                        else
                        {
                            fileNameText.Foreground = new SolidColorBrush(Colors.Black);
                        }
                        attachStack.Children.Add(fileNameText);
                    }
                    ContentControl attachContent = new ContentControl();
                    attachContent.Content = attachStack;
                    item.MessageControl = attachContent;

                }
                MsgDataList.Add(item);
            }
        }

        /// <summary>
        /// With isDefault true the image is fixed at 146 by 146; otherwise its width is capped at
        /// 186 and the height follows the image.
        /// </summary>
        private Image CreateMsgImage(BitmapSource imageSource, bool isDefault)
        {
            Image image = new Image();
            if (isDefault)
            {
                image.Width = 146;
                image.Height = 146;
            }
            else
            {
                image.MaxWidth = 186;
            }
            image.Source = imageSource;
            return image;
        }

        /// <summary>
        /// Returns null for an empty path, a path that does not exist, or any error while reading
        /// or decoding, so callers can treat null as "no usable image".
        /// </summary>
        private BitmapSource ReadAttachmentImage(string imagePath)
        {
            BitmapSource attachImage = null;
            if (string.IsNullOrEmpty(imagePath))
                return null;
            //取出文件路径
            if (File.Exists(imagePath))
            {

                try
                {
                    //Load the picture from file
                    FileStream fs_photodata = new FileStream(imagePath, FileMode.Open, FileAccess.Read);
                    // The whole file is read into memory and then decoded from bytes by
                    // ImageHelper.
                    Byte[] imageData = new byte[fs_photodata.Length];

                    fs_photodata.Read(imageData, 0, imageData.Length);
                    fs_photodata.Close();
                    if (imageData != null)
                    {
                        attachImage = ImageHelper.ConvertBytesToBitmapSource(imageData);
                    }
                }
                catch (Exception)
                {
                    attachImage = null;
                }

            }
            return attachImage;
        }

        /// <summary>
        /// Returns the whole days in currTime minus cacheTime, truncated toward zero; it is
        /// negative if currTime is earlier.
        /// </summary>
        int SubDays(DateTime cacheTime, DateTime currTime)
        {
            DateTime startTime = Convert.ToDateTime(cacheTime);
            DateTime endTime = Convert.ToDateTime(currTime);
            TimeSpan theDiffT = endTime - startTime;
            return theDiffT.Days;
        }

        private void CreateDayTimeText(DateTime date)
        {
            // Adds a row that shows only the date, in the form "<yyyy-MM-dd>", and records the
            // date so later messages on the same day add no further separator.
            string dateStr = "<" + date.ToString("yyyy-MM-dd") + ">";
            SkypeMessageViewModel item = new SkypeMessageViewModel();
            item.TimeVisible = System.Windows.Visibility.Visible;
            item.ReceiveVisible = System.Windows.Visibility.Collapsed;
            item.SendVisible = System.Windows.Visibility.Collapsed;
            item.MsgTime = dateStr;
            MsgDataList.Add(item);
            _cacheTime = date;
        }

        #endregion


        #region 内存加载获取数据
        /// <summary>
        /// Collects the selected conversations of every account currently in UserList, so after a
        /// search only the accounts in the search result are included.
        /// </summary>
        public List<SkypeViewModel> GetSelectedItems()
        {
            List<SkypeViewModel> skypeList = new List<SkypeViewModel>();
            foreach (var item in UserList)
            {
                var selectedData = item.ConList.Where(p => p.IsSelected == true);
                if (selectedData != null && selectedData.Count() > 0)
                {
                    skypeList.AddRange(selectedData);
                }
            }
            return skypeList;
        }
        #endregion


        #region 功能操作--恢复

        private void RecoverMethod()
        {
            // Recovery runs only when the program reports it is registered; otherwise this command
            // does nothing.
            bool isRegistered = CommonTool.CheckProgramIsRegister();
            if (isRegistered)
            {
                var fileList = GetSelectedItems();
                if (fileList != null && fileList.Count > 0)
                {
                    // With at least one conversation selected, ExportTool is handed this view
                    // model for the Skype data type.
                    ExportTool.RescueFileDatas(ScanDataType.Skype, this);
                }
                else
                {
                    // With nothing selected a localized notice window is shown instead.
                    string resultValue = LanguageResManager.GetResourceValue("text_Common_id_9");
                    CommonTool.PopNoticeWindow(resultValue);
                }
            }
        }


        /// <summary>
        /// Adds up the conversation counts of all accounts, for example accounts with 2 and 3
        /// conversations give 5; accounts with a null or empty list add nothing.
        /// </summary>
        private int ComputerContactCount(IEnumerable<SkypeUserViewModel> userSkypeList)
        {
            int count = 0;
            foreach (var item in userSkypeList)
            {
                if (item.SConversationModelList != null && item.SConversationModelList.Count > 0)
                {
                    count += item.SConversationModelList.Count();
                }
            }
            return count;
        }

        public void SearchContactData(string searchText)
        {
            // Search does nothing until GetData has stored the full account list.
            if (_sourceData == null || _sourceData.Count == 0)
                return;

            //应该使用线程并发锁
            lock (searchObject)
            {
                // Stored on each call, including empty text.
                _recordSearch = searchText;

                // Empty search text restores the full list, but only when the shown list has fewer
                // conversations than the full one, so clearing an unused search does not rebuild
                // the rows.
                if (string.IsNullOrEmpty(searchText))
                {
                    //上次搜索文件不为空，这次输入的为空字符串
                    int preCount = ComputerContactCount(_sourceData);
                    int searchCount = ComputerContactCount(this.UserList);
                    if (preCount != searchCount)
                    {

                        ResetContactData();

                    }
                    return;
                }

                int contactId = 0;

                // The shown list is emptied before the loop; matching accounts are then added one
                // at a time, so the view briefly shows a partial result.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (this.UserList != null)
                        {
                            this.UserList.Clear();
                        }
                    }));

                // contactId goes up for every source account, matched or not, so Ids stay unique
                // and ParentID lookups in ClickChildCheckMethod still work on the filtered list.
                foreach (var item in _sourceData)
                {
                    List<SConversationModel> conversationList = item.SConversationModelList;

                    if (conversationList != null && conversationList.Count > 0)
                    {
                        // A conversation matches when its SearchName, lowered, contains searchText
                        // as given, so the match ignores case only when the search text is already
                        // lowercase.
                        List<SConversationModel> searchResultList =
                             conversationList.FindAll(d => { return (!string.IsNullOrEmpty(d.SearchName)) && d.SearchName.ToLower().Contains(searchText); });

                        if (searchResultList != null && searchResultList.Count > 0)
                        {
                            // A new account object is built holding only the matching
                            // conversations, so check and panel states from the full list are not
                            // carried into the result.
                            SkypeUserViewModel userItem = new SkypeUserViewModel();
                            userItem.Id = contactId;
                            userItem.UserName = item.UserName;
                            userItem.ClickParentCheck = new RelayCommand(param =>
                            {
                                ClickParentCheckMethod(userItem);
                            });
                            userItem.ControlShowHide = new RelayCommand(param =>
                            {
                                ControlShowHidePanel(userItem);
                            });

                            userItem.SConversationModelList = new List<SConversationModel>();
                            userItem.SConversationModelList.AddRange(searchResultList);

                            if (userItem.SConversationModelList != null && userItem.SConversationModelList.Count > 0)
                            {
                                foreach (var chatItem in userItem.SConversationModelList)
                                {
                                    SkypeViewModel chatModel = new SkypeViewModel(chatItem);
                                    chatModel.Sid = chatItem.Sid;
                                    chatModel.ParentID = userItem.Id;
                                    chatModel.IsSelected = false;
                                    chatModel.SkypeName = userItem.UserName;

                                    chatModel.Identity = chatItem.Identity;
                                    chatModel.Type = chatItem.Type;
                                    chatModel.Displayname = chatItem.Displayname;
                                    chatModel.Creator = chatItem.Creator;

                                    chatModel.ClickChildCheck = new RelayCommand(param =>
                                    {
                                        ClickChildCheckMethod(chatModel);
                                    });

                                    chatModel.MyStatus = chatItem.MyStatus;

                                    chatModel.LastMsgText = chatItem.LastMsgText;
                                    chatModel.ChatImage = ReadSkypeImage(chatItem.ChatImage, chatItem.Type);

                                    if (chatModel.Type == 2)
                                    {
                                        chatModel.Displayname = chatModel.Creator;
                                    }
                                    userItem.ConList.Add(chatModel);
                                }
                            }

                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                UserList.Add(userItem);
                            }));
                        }


                    }
                    contactId++;
                }
                // The first matching conversation is selected and the title is refreshed;
                // ComputeAttCount is not called here.
                SelectFirstItem();
                SetTitleName();
            }
        }

        /// <summary>
        /// Rebuilds UserList from the full snapshot with new account and row objects, so every
        /// check and selection is reset, and then recomputes the count and title.
        /// </summary>
        private void ResetContactData()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.UserList != null)
                {
                    this.UserList.Clear();
                }
            }));

            int contactId = 0;
            foreach (var item in _sourceData)
            {
                List<SConversationModel> conversationList = item.SConversationModelList;

                if (conversationList != null && conversationList.Count > 0)
                {
                    SkypeUserViewModel userItem = new SkypeUserViewModel();
                    userItem.Id = contactId;
                    userItem.UserName = item.UserName;
                    userItem.ClickParentCheck = new RelayCommand(param =>
                    {
                        ClickParentCheckMethod(userItem);
                    });
                    userItem.ControlShowHide = new RelayCommand(param =>
                    {
                        ControlShowHidePanel(userItem);
                    });

                    userItem.SConversationModelList = new List<SConversationModel>();
                    userItem.SConversationModelList.AddRange(conversationList);

                    if (userItem.SConversationModelList != null && userItem.SConversationModelList.Count > 0)
                    {
                        foreach (var chatItem in userItem.SConversationModelList)
                        {
                            SkypeViewModel chatModel = new SkypeViewModel(chatItem);
                            chatModel.Sid = chatItem.Sid;
                            chatModel.ParentID = userItem.Id;
                            chatModel.IsSelected = false;
                            chatModel.SkypeName = userItem.UserName;

                            chatModel.Identity = chatItem.Identity;
                            chatModel.Type = chatItem.Type;
                            chatModel.Displayname = chatItem.Displayname;
                            chatModel.Creator = chatItem.Creator;

                            chatModel.ClickChildCheck = new RelayCommand(param =>
                            {
                                ClickChildCheckMethod(chatModel);
                            });

                            chatModel.MyStatus = chatItem.MyStatus;

                            chatModel.LastMsgText = chatItem.LastMsgText;
                            chatModel.ChatImage = ReadSkypeImage(chatItem.ChatImage, chatItem.Type);

                            if (chatModel.Type == 2)
                            {
                                chatModel.Displayname = chatModel.Creator;
                            }
                            userItem.ConList.Add(chatModel);
                        }
                    }


                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                UserList.Add(userItem);
                                            }));

                }
                contactId++;
            }
            SelectFirstItem();
            ComputeAttCount();
            SetTitleName();
        }
        #endregion

    }
}

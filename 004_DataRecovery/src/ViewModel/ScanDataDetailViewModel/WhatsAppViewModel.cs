/*
 * Wraps one ChatSessionModel, given at construction, for display in a list of recovered WhatsApp
 * chats. The summary fields (ids, counts, dates, last message, deleted flag) are plain properties
 * that raise no change notification. Only ChatName, ChatNames and ChatImage raise notifications.
 * ReadChatImage works out the avatar from the session's image path: the default head image when
 * the path is empty, the voice image when it is "-1", decoded file bytes when the file exists, and
 * null otherwise. ReadChatImage does not store its result, so a caller must assign it to ChatImage
 * for bound views to show it. The list getters hand out the session's own collections.
 */
using System;
using SqliteDAO.Model.AppDataModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using DataRecovery.DataCenter.DataBaseParse;
using System.Windows.Controls;
using DataRecovery.Utilities;
using System.IO;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class WhatsAppViewModel : DataViewModelBase
    {
        /// <summary>
        /// Set only in the constructor. ReadChatImage and every getter below dereference it without
        /// a null check, so a null session makes them throw NullReferenceException.
        /// </summary>
        private ChatSessionModel _chatSession;

        private int _zpk = 0;

        private int _sessionType = 0;

        private string _lastMessageDate = "";

        private string _contactJid = "";

        private string _chatNames = "";

        private string _chatName = "";

        private int _unReadCount = 0;

        private int _groupInfo = 0;

        private string _lastMsgText = "";

        private int _lastMsgId = 0;

        private bool _isDeleted = false;

        private BitmapSource _chatImage;

        private int _msgCount = 0;

        public WhatsAppViewModel(ChatSessionModel chatSession)
        {
            this._chatSession = chatSession;
        }

        /// <summary>
        /// This property and the other unnotified ones below suit values set before binding; later
        /// changes to them will not refresh a bound view.
        /// </summary>
        public int ZPK
        {
            get
            {
                return _zpk;
            }
            set
            {
                _zpk = value;
            }
        }

        public int SessionType
        {
            get
            {
                return _sessionType;
            }
            set
            {
                _sessionType = value;
            }
        }

        public int UnReadCount
        {
            get
            {
                return _unReadCount;
            }
            set
            {
                _unReadCount = value;
            }
        }

        public int GroupInfo
        {
            get
            {
                return _groupInfo;
            }
            set
            {
                _groupInfo = value;
            }
        }

        public int LastMsgId
        {
            get
            {
                return _lastMsgId;
            }
            set
            {
                _lastMsgId = value;
            }
        }

        public string LastMessageDate
        {
            get
            {
                return _lastMessageDate;
            }
            set
            {
                _lastMessageDate = value;
            }
        }

        public string ContactJid
        {
            get
            {
                return _contactJid;
            }
            set
            {
                _contactJid = value;
            }
        }

        public string ChatNames
        {
            get
            {
                return _chatNames;
            }
            set
            {
                _chatNames = value;
                OnPropertyChanged("ChatName");
            }
        }

        public string ChatName
        {
            get
            {
                return _chatName;
            }
            set
            {
                _chatName = value;
                OnPropertyChanged("ChatName");
            }
        }

        public string LastMsgText
        {
            get
            {
                return _lastMsgText;
            }
            set
            {
                _lastMsgText = value;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
            set
            {
                _isDeleted = value;
            }
        }

        /// <summary>
        /// One of the few properties that raises a notification, so an avatar assigned after
        /// binding still reaches the view.
        /// </summary>
        public BitmapSource ChatImage
        {
            get
            {
                return _chatImage;
            }
            set
            {
                _chatImage = value;
                OnPropertyChanged("ChatImage");
            }
        }

        public int MsgCount
        {
            get
            {
                return _msgCount;
            }
            set
            {
                _msgCount = value;
            }
        }

        /// <summary>
        /// 读取联系人头像
        /// </summary>
        public BitmapSource ReadChatImage()
        {
            // Stays null when the path names no existing file or when reading or decoding fails.
            BitmapSource source = null;

            // A null or empty path gets the bundled default head image, loaded through a pack URI
            // from the application's resources.
            if (String.IsNullOrEmpty(_chatSession.ChatImage))
            {
                source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Message/def_head.png"));
                return source;
            }
            // This marker is checked before File.Exists, so it is never looked up as a file path.
            if (_chatSession.ChatImage == "-1")
            {
                //语音头像
                return new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Message/voice_image.png"));
            }
            // A path to a file that does not exist falls through and returns null, not the default
            // image.
            if (File.Exists(_chatSession.ChatImage))
            {
                try
                {
                    // The whole file is read into a buffer sized to the stream length with a
                    // single Read call.
                    FileStream fs = new FileStream(_chatSession.ChatImage, FileMode.Open, FileAccess.Read);
                    byte[] bytes = new byte[fs.Length];
                    fs.Read(bytes, 0, bytes.Length);
                    fs.Close();
                    if (bytes != null)
                    {
                        // Turning the bytes into an image is left to
                        // ImageHelper.ConvertBytesToBitmapSource.
                        source = ImageHelper.ConvertBytesToBitmapSource(bytes);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while opening, reading or decoding turns into a null result
                    // instead of reaching the caller.
                    source = null;
                }
            }
            return source;
        }

        /// <summary>
        /// 获得联系人信息
        /// </summary>
        public ChatSessionModel GetChatSession()
        {
            // Returns the same instance this view model wraps, so changes made by the caller show
            // up in ReadChatImage and the list getters.
            return _chatSession;
        }

        public List<WAMessageModel> GetMessageSessionList()
        {
            // Returns the session's own message list, not a copy, so edits by the caller change
            // the session. Returns null when the session has no list.
            if (_chatSession.MsgModelList != null)
            {
                return _chatSession.MsgModelList;
            }
            return null;
        }

        public List<GroupMemberModel> GetSessionMembers()
        {
            // Same pattern for group members: the live list when present, null otherwise.
            if (_chatSession.GroupmemberlList != null)
            {
                return _chatSession.GroupmemberlList;
            }
            return null;
        }

    }
}

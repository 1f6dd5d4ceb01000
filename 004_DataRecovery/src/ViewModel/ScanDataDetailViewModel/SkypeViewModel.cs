/*
 * Wraps one parsed Skype conversation for display as a child row. The SConversationModel given to
 * the constructor is kept, and GetChatSession returns that same reference, while the properties
 * hold the values shown in the row. Sid, ParentID, Type and MyStatus are plain integers that
 * callers set. Displayname, CreationTime, LastMsgText, ChatImage and ClickChildCheck raise
 * OnPropertyChanged when set; the other properties only store the value, so changing them later
 * does not refresh a binding.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DataRecovery.DataCenter.DataBaseParse;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class SkypeViewModel : DataViewModelBase
    {
        /// <summary>
        /// Set only by the constructor and read only by GetChatSession; no property exposes or
        /// changes it.
        /// </summary>
        private SConversationModel _chatSession;

        public SkypeViewModel(SConversationModel chatSession)
        {
            _chatSession = chatSession;
        }
        private int _sid;

        public int Sid
        {
            get { return _sid; }
            set { _sid = value; }
        }

        private int _parentID;

        public int ParentID
        {
            get { return _parentID; }
            set { _parentID = value; }
        }

        /// <summary>
        /// Command for the child row's checkbox, supplied by the caller; this class never assigns
        /// it itself.
        /// </summary>
        private ICommand _clickChildCheck;

        public ICommand ClickChildCheck
        {
            get { return _clickChildCheck; }
            set
            {
                _clickChildCheck = value;
                OnPropertyChanged("ClickChildCheck");
            }
        }


        private string _skypeName = "";

        public string SkypeName
        {
            get { return _skypeName; }
            set { _skypeName = value; }
        }

        private string _identity = "";

        public string Identity
        {
            get { return _identity; }
            set { _identity = value; }
        }

        private int _type;

        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }
        private string _displayname = "";

        public string Displayname
        {
            get { return _displayname; }
            set
            {
                _displayname = value;
                OnPropertyChanged("Displayname");
            }
        }

        private string _creator = "";

        public string Creator
        {
            get { return _creator; }
            set { _creator = value; }
        }

        private string _creationTime = "";

        public string CreationTime
        {
            get { return _creationTime; }
            set
            {
                _creationTime = value;
                OnPropertyChanged("CreationTime");
            }
        }

        private int _myStatus;

        public int MyStatus
        {
            get { return _myStatus; }
            set { _myStatus = value; }
        }

        private string _lastMsgText = "";

        public string LastMsgText
        {
            get { return _lastMsgText; }
            set
            {
                _lastMsgText = value;
                OnPropertyChanged("LastMsgText");
            }
        }

        /// <summary>
        /// The bindable image, with change notification on every set.
        /// </summary>
        private BitmapSource _chatImage;

        public BitmapSource ChatImage
        {
            get { return _chatImage; }
            set
            {
                _chatImage = value;
                OnPropertyChanged("ChatImage");
            }
        }

        /// <summary>
        /// Raw image bytes kept apart from ChatImage. Setting them does not update the bitmap, and
        /// no conversion between the two happens here.
        /// </summary>
        private byte[] _chatImageSource;

        public byte[] ChatImageSource
        {
            get { return _chatImageSource; }
            set { _chatImageSource = value; }
        }

        public SConversationModel GetChatSession()
        {
            return _chatSession;
        }

    }
}

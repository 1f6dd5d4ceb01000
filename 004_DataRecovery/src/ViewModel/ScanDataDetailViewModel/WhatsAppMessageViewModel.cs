/*
 * Holds the display state of one chat message in a recovered WhatsApp conversation: the message
 * time, the chat name and its margin, the chat time, three visibility flags and a hosted WPF
 * control. Every setter stores the value and then raises OnPropertyChanged with the property's own
 * name, so views bound to this object refresh. The setters raise the notification even when the
 * new value equals the old one. There is no logic beyond storing values; callers decide which
 * layout and which texts to show.
 */
using DataRecovery.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class WhatsAppMessageViewModel : DataViewModelBase
    {
        private string _msgTime = "";

        private string _chatName = "";

        /// <summary>
        /// The chat-name margin starts at zero on all four sides until a caller sets another
        /// margin.
        /// </summary>
        private Thickness _chatNameThickness = new System.Windows.Thickness(0, 0, 0, 0);

        private string _chatTime = "";


        /// <summary>
        /// Receive and send visibility both start Collapsed, so a message shows in neither layout
        /// until a caller makes one of them Visible.
        /// </summary>
        private Visibility _receiveVisible = Visibility.Collapsed;
        private Visibility _sendVisible = Visibility.Collapsed;

        /// <summary>
        /// The time row also starts Collapsed, so times appear only when a caller turns them on.
        /// </summary>
        private Visibility _timeVisible = Visibility.Collapsed;

        public WhatsAppMessageViewModel()
        {
        }


        public string MsgTime
        {
            get
            {
                return _msgTime;
            }
            set
            {
                _msgTime = value;
                // The string passed here must match the property name exactly, or bound views will
                // not refresh.
                OnPropertyChanged("MsgTime");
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

        public Thickness ChatNameThickness
        {
            get
            {
                return _chatNameThickness;
            }
            set
            {
                _chatNameThickness = value;
                OnPropertyChanged("ChatNameThickness");
            }
        }

        public string ChatTime
        {
            get
            {
                return _chatTime;
            }
            set
            {
                _chatTime = value;
                OnPropertyChanged("ChatTime");
            }
        }

        public Visibility ReceiveVisible
        {
            get
            {
                return _receiveVisible;
            }
            set
            {
                _receiveVisible = value;
                OnPropertyChanged("ReceiveVisible");
            }
        }

        public Visibility SendVisible
        {
            get
            {
                return _sendVisible;
            }
            set
            {
                _sendVisible = value;
                OnPropertyChanged("SendVisible");
            }
        }

        public Visibility TimeVisible
        {
            get
            {
                return _timeVisible;
            }
            set
            {
                _timeVisible = value;
                OnPropertyChanged("TimeVisible");
            }
        }

        /// <summary>
        /// Holds a WPF element itself rather than plain data, so a view can host it directly; it is
        /// null until assigned.
        /// </summary>
        private ContentControl _messageControl;
        public ContentControl MessageControl
        {
            get
            {
                return _messageControl;
            }
            set
            {
                _messageControl = value;
                OnPropertyChanged("MessageControl");
            }
        }

    }
}

/*
 * Holds the display state for one Skype message row: the message and chat times, sender and chat
 * names, a margin for the chat name, three visibilities and a ContentControl for the message body.
 * Every setter stores the value and raises OnPropertyChanged with the property's own name so
 * bindings refresh. ChatNameThickness starts at zero margin, and the text fields start as empty
 * strings rather than null.
 */
using System.Windows;
using System.Windows.Controls;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class SkypeMessageViewModel:DataViewModelBase
    {
        private string _msgTime = "";
        public string MsgTime
        {
            get { return _msgTime; }
            set
            {
                _msgTime = value;
                OnPropertyChanged("MsgTime");
            }
        }

        private string _skypeName = "";
        public string SkypeName
        {
            get { return _skypeName; }
            set
            {
                _skypeName = value;
                OnPropertyChanged("SkypeName");
            }
        }


        private string _chatName = "";

        public string ChatName
        {
            get { return _chatName; }
            set
            {
                _chatName = value;
                OnPropertyChanged("ChatName");
            }
        }

        private Thickness _chatNameThickness = new Thickness(0);

        public Thickness ChatNameThickness
        {
            get { return _chatNameThickness; }
            set
            {
                _chatNameThickness = value;
                OnPropertyChanged("ChatNameThickness");
            }
        }

        private string _chatTime = "";

        public string ChatTime
        {
            get { return _chatTime; }
            set
            {
                _chatTime = value;
                OnPropertyChanged("ChatTime");
            }
        }

        /// <summary>
        /// Receive, send and time sections start Collapsed rather than Hidden, so an unset section
        /// takes no layout space until a caller makes it visible.
        /// </summary>
        private Visibility _receiveVisible = Visibility.Collapsed;

        public Visibility ReceiveVisible
        {
            get { return _receiveVisible; }
            set
            {
                _receiveVisible = value;
                OnPropertyChanged("ReceiveVisible");
            }
        }

        private Visibility _sendVisible=Visibility.Collapsed;

        public Visibility SendVisible
        {
            get { return _sendVisible; }
            set
            {
                _sendVisible = value;
                OnPropertyChanged("SendVisible");
            }
        }

        private Visibility _timeVisible=Visibility.Collapsed;

        public Visibility TimeVisible
        {
            get { return _timeVisible; }
            set
            {
                _timeVisible = value;
                OnPropertyChanged("TimeVisible");
            }
        }

        /// <summary>
        /// Holds a UI element rather than data, so the message body's control is carried directly
        /// by the view model and shown through binding.
        /// </summary>
        private ContentControl _messageControl;

        public ContentControl MessageControl
        {
            get { return _messageControl; }
            set
            {
                _messageControl = value;
                OnPropertyChanged("MessageControl");
            }
        }
        
    }
}

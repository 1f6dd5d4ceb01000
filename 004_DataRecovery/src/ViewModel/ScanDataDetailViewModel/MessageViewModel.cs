/*
 * Carries the display state of one chat message bubble: its text, service label, date text,
 * alignment, background colour, icon, group-time marker and attachments. Most setters store the
 * value and call the base class's OnPropertyChanged with the property's name, so a bound view
 * refreshes. That name string must match the property exactly, or the binding won't update. The
 * read and sent flags are plain state with no notification.
 */
using System.Collections.Generic;
using BackupProject.DataCenter;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class MessageViewModel : DataViewModelBase
    {
        private string _message="";
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// The service label starts collapsed, so it takes no layout space until a caller sets
        /// ServiceVisible to Visible.
        /// </summary>
        private Visibility _serviceVisible = Visibility.Collapsed;
        public Visibility ServiceVisible
        {
            get { return _serviceVisible; }
            set
            {
                _serviceVisible = value;
                OnPropertyChanged("ServiceVisible");
            }
        }

        private string _serviceName="";
        public string ServiceName
        {
            get { return _serviceName; }
            set
            {
                _serviceName = value;
                OnPropertyChanged("ServiceName");
            }
        }

        private Thickness _serviceThick = new Thickness(0);
        public Thickness ServiceThick
        {
            get { return _serviceThick; }
            set
            {
                _serviceThick = value;
                OnPropertyChanged("ServiceThick");
            }
        }

        private string _msgDateText = "";
        public string MsgDateText
        {
            get { return _msgDateText; }
            set
            {
                _msgDateText = value;
                OnPropertyChanged("MsgDateText");
            }
        }

        private bool _isRead = false;
        /// <summary>
        /// IsRead and IsSend raise no change notification, so values assigned after binding are not
        /// pushed to the view.
        /// </summary>
        public bool IsRead
        {
            get { return _isRead; }
            set
            {
                _isRead = value;
            }
        }

        private bool _isSend = false;
        public bool IsSend
        {
            get { return _isSend; }
            set
            {
                _isSend = value;
            }
        }

        private HorizontalAlignment _horizontalText;
        public HorizontalAlignment HorizontalText
        {
            get { return _horizontalText; }
            set
            {
                _horizontalText = value;
                OnPropertyChanged("HorizontalText");
            }
        }

        /// <summary>
        /// The colour is held as a string in hex notation rather than as a Brush object.
        /// </summary>
        private string _backgroundColor = "#f0f0f0";
        public string BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// PanelVisible and GroupTimeVisible have no initializer, so they start at the enum's
        /// default value, Visibility.Visible.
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

        /// <summary>
        /// WPF Thickness order is left, top, right, bottom. This gives a 30-unit left indent with
        /// 10 above and 10 below.
        /// </summary>
        private Thickness _panelThickness = new Thickness(30, 10, 0, 10);
        public Thickness PanelThickness
        {
            get { return _panelThickness; }
            set
            {
                _panelThickness = value;
                OnPropertyChanged("PanelThickness");
            }
        }

        private ImageSource _imagePath;
        public ImageSource ImagePath
        {
            get { return _imagePath; }
            set
            {
                _imagePath = value;
                OnPropertyChanged("ImagePath");
            }
        }

        private Visibility _groupTimeVisible;
        public Visibility GroupTimeVisible
        {
            get { return _groupTimeVisible; }
            set
            {
                _groupTimeVisible = value;
                OnPropertyChanged("GroupTimeVisible");
            }
        }

        private Thickness _groupTimeMargin = new Thickness(0);
        public Thickness GroupTimeMargin
        {
            get { return _groupTimeMargin; }
            set
            {
                _groupTimeMargin = value;
                OnPropertyChanged("GroupTimeMargin");
            }
        }

        /// <summary>
        /// AttachmentList starts empty, not null. It is a plain List, so adding items raises
        /// nothing; only assigning a new list notifies the view.
        /// </summary>
        private List<AttachmentViewModel> _attachmentList = new List<AttachmentViewModel>();
        public List<AttachmentViewModel> AttachmentList
        {
            get { return _attachmentList; }
            set
            {
                _attachmentList = value;
                OnPropertyChanged("AttachmentList");
            }
        }
    }
}

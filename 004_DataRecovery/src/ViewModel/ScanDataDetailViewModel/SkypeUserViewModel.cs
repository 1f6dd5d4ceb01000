/*
 * Models one Skype user as a parent row that groups conversations. It carries the user's id and
 * name, a check state, a command for the parent checkbox, a show/hide command, and the panel
 * visibility and button text. SConversationModelList keeps the parsed conversations and ConList
 * holds their view models. Most setters raise OnPropertyChanged with the property's name; Id and
 * SConversationModelList only store the value.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DataRecovery.DataCenter.DataBaseParse;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class SkypeUserViewModel : DataViewModelBase
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }


        /// <summary>
        /// user name
        /// </summary>
        private string _userName = "";

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Starts checked, so a new user row is selected by default.
        /// </summary>
        private bool _isChecked = true;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        private ICommand _clickParentCheck;

        public ICommand ClickParentCheck
        {
            get { return _clickParentCheck; }
            set
            {
                _clickParentCheck = value;
                OnPropertyChanged("ClickParentCheck");
            }
        }

        /// <summary>
        /// Left at the enum default, which is Visible, while the button text starts as "Hide".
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
        /// hide or show control message
        /// </summary>
        private string _btnText = "Hide";

        public string BtnText
        {
            get { return _btnText; }
            set
            {
                _btnText = value;
                OnPropertyChanged("BtnText");
            }
        }

        private ICommand _controlShowHide;

        public ICommand ControlShowHide
        {
            get { return _controlShowHide; }
            set
            {
                _controlShowHide = value;
                OnPropertyChanged("ControlShowHide");
            }
        }

        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them without creating
        /// them first.
        /// </summary>
        private List<SConversationModel> _sConversationModelList = new List<SConversationModel>();


        public List<SConversationModel> SConversationModelList
        {
            get { return _sConversationModelList; }
            set { _sConversationModelList = value; }
        }


        private List<SkypeViewModel> _conList = new List<SkypeViewModel>();

        /// <summary>
        /// Raises a change only when the whole list is replaced. Adding to a plain List sends no
        /// notification, unlike an ObservableCollection.
        /// </summary>
        public List<SkypeViewModel> ConList
        {
            get { return _conList; }
            set
            {
                _conList = value;
                OnPropertyChanged("ConList");
            }
        }
    }
}

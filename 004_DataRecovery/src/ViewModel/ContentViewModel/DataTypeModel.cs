/*
 * Holds the state of one scanned data category for the UI: its ScanDataType, fixed at
 * construction, the recovered items in DataDetailList, an app list, a database path and a detail
 * control, plus display values. The visibility, brush, text, enable and selection setters raise a
 * change notification under the property's name. The folder flag, lists, path and control setters
 * raise none.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ScanDataDetailViewModel;

namespace DataRecovery.ViewModel.ContentViewModel
{
    public class DataTypeModel : ViewModelBase
    {
        private ScanDataType _dataType;

        private bool _isFolder = false;

        /// <summary>
        /// The list may mix item types; when GenerateCsvFile is handed this model, it keeps only
        /// the items matching its export type.
        /// </summary>
        private List<DataViewModelBase> _dataDetailList = new List<DataViewModelBase>();
        private List<SinggleAppViewModel> _appList = new List<SinggleAppViewModel>();

        private Visibility _buttonVisibility;
        private Visibility _checkBoxVisibility;
        /// <summary>
        /// The scanning state starts hidden, while the other two visibilities start at Visibility's
        /// default value, Visible.
        /// </summary>
        private Visibility _scanningStateVisibility = Visibility.Hidden;
        /// <summary>
        /// A new brush is created for each instance.
        /// </summary>
        private SolidColorBrush _scanningBackGroud =
            new SolidColorBrush(Color.FromRgb(75, 195, 158));

        /// <summary>
        /// The text is read from the language resources once, when the object is created, not on
        /// each get.
        /// </summary>
        private string _scanningText = LanguageResManager.GetResourceValue("text_ScanView_id_6");

        private UserControl _detailControl;

        private bool _isEnable = true;

        /// <summary>
        /// Each category starts selected and enabled.
        /// </summary>
        private bool _isSelected = true;

        private string _databasePath = "";
        public DataTypeModel(ScanDataType type)
        {
            _dataType = type;
        }

        /// <summary>
        /// Read-only, because the type cannot change after construction.
        /// </summary>
        public ScanDataType DataType
        {
            get { return _dataType; }
        }

        public bool IsFolder
        {
            get { return _isFolder; }
            set { _isFolder = value; }
        }

        public List<DataViewModelBase> DataDetailList
        {
            get { return _dataDetailList; }
            set { _dataDetailList = value; }
        }

        public List<SinggleAppViewModel> AppList
        {
            get { return _appList; }
            set { _appList = value; }
        }

        public Visibility ButtonVisibility
        {
            get { return _buttonVisibility; }
            set
            {
                _buttonVisibility = value;
                // The string passed must match the property name exactly, or listeners see no
                // change for this property.
                OnPropertyChanged("ButtonVisibility");
            }
        }

        public Visibility ScanningStateVisibility
        {
            get { return _scanningStateVisibility; }
            set
            {
                _scanningStateVisibility = value; 
                OnPropertyChanged("ScanningStateVisibility");
            }
        }

        public Visibility CheckBoxVisibility
        {
            get { return _checkBoxVisibility; }
            set
            {
                _checkBoxVisibility = value;
                OnPropertyChanged("CheckBoxVisibility");
            }
        }

        public SolidColorBrush ScanningBackGroud
        {
            get { return _scanningBackGroud; }
            set
            {
                _scanningBackGroud = value;
                OnPropertyChanged("ScanningBackGroud");
            }
        }

        public string ScanningText
        {
            get { return _scanningText; }
            set
            {
                _scanningText = value;
                OnPropertyChanged("ScanningText");
            }
        }

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                OnPropertyChanged("IsEnable");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    

        public string DatabasePath
        {
            get { return _databasePath; }
            set { _databasePath = value; }
        }

        public UserControl DetailControl
        {
            get { return _detailControl; }
            set { _detailControl = value; }
        }
    }
}

/*
 * Holds one recovered app's key, name, icon and files for the app detail list. AppDetailViewModel
 * adds AppFileViewModel entries to FilesList by matching Appkey. It also sets AppIconSource from
 * the AppIcon bytes, or to a packaged image when there are none.
 */
#region using
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DataRecovery.ViewModel.ContentViewModel;
using System.Windows;
using DataRecovery.Utilities;

#endregion

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// The ViewModel of a single app.
    /// </summary>
    public class SinggleAppViewModel : DataViewModelBase
    {
        private string _appkey = "";
        private string _appName = "";
        private byte[] _appIcon;
        /// <summary>
        /// Starts as the placeholder image, so the app shows an icon before its own icon is loaded.
        /// </summary>
        private BitmapSource _appIconSource = new BitmapImage(new System.Uri("/Resources/Images/DataDetailView/app.png", System.UriKind.Relative));
        private List<AppFileViewModel> _filesList = new List<AppFileViewModel>();
        private UserControl _detailControl;

        /// <summary>
        /// AppFileViewModel entries are matched against this key to decide which files belong to
        /// this app.
        /// </summary>
        public string Appkey
        {
            get { return _appkey; }
            set
            {
                _appkey = value;
                OnPropertyChanged("Appkey");
            }
        }
        public string AppName
        {
            get { return _appName; }
            set
            {
                _appName = value;
                OnPropertyChanged("AppName");
            }
        }

        public byte[] AppIcon
        {
            get { return _appIcon; }
            set
            {
                _appIcon = value;
                OnPropertyChanged("AppIcon");
            }
        }

        public BitmapSource AppIconSource
        {
            get { return _appIconSource; }
            set
            {
                // Assigning null falls back to the placeholder, so bindings never receive a null
                // image.
                if (value != null)
                {
                    _appIconSource = value;
                }
                else
                {
                    _appIconSource = new BitmapImage(new System.Uri("/Resources/Images/DataDetailView/app.png", System.UriKind.Relative));
                }

                OnPropertyChanged("AppIconSource");
            }
        }

        /// <summary>
        /// List of FileViewModel.
        /// </summary>
        public List<AppFileViewModel> FilesList
        {
            // Filled by AppDetailViewModel.GetData, which appends the matching files without
            // clearing the list first.
            get { return _filesList; }
            set
            {
                _filesList = value;
                OnPropertyChanged("FilesList");
            }
        }

        public UserControl DetailControl
        {
            get { return _detailControl; }
            set
            {
                // Unlike the other setters in this class, this one raises no change notification.
                _detailControl = value;
            }
        }
    }
}

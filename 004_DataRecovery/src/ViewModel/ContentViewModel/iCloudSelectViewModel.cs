/*
 * Provides two commands that switch the main window to the iCloud login view. Both first set the
 * recover type to iCloud. One builds the view and its view model with true, the other with false.
 */
using System.Windows.Input;
using DataRecovery.View.ContentViews;
using DataRecovery.Utilities;

namespace DataRecovery.ViewModel.ContentViewModel
{
    public class iCloudSelectViewModel : ViewModelBase
    {
        #region private params

        private ICommand _showiCloudLoginCommand;
        private ICommand _showiCloudDriveCommand;

        #endregion private params
        #region public params

        public ICommand ShowICloudLoginCommand
        {
            get
            {
                // Every read of this property returns a new command object; the command parameter
                // is ignored.
                return new RelayCommand((param) =>
                {
                    ShowICloudLogin();
                });
            }
            set
            {
                _showiCloudLoginCommand = value;
            }
        }
        public ICommand ShowICloudDriveCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    ShowICloudDriveLogin();
                });
            }
            set
            {
                _showiCloudDriveCommand = value;
            }
        }

        #endregion public params

        #region private method
        /// <summary>
        /// Does nothing when the main window view model is null. Otherwise true goes to both the
        /// view and its view model, so they are built as a matching pair.
        /// </summary>
        private void ShowICloudLogin()
        {
            MainWindowViewModel tmpMainWindowModel = MainWindowManager.getInstence().MainWindowViewModelObj;
            if (tmpMainWindowModel != null)
            {
                tmpMainWindowModel.recoverType = RecoverType.iCloud;
                iCloudLoginView iCloudLogin = new iCloudLoginView(true);
                DataRecovery.ViewModel.ContentViewModel.iCloudLoginViewModel model = new iCloudLoginViewModel(true);
                iCloudLogin.DataContext = model;
                tmpMainWindowModel.ContentView = iCloudLogin;
            }
        }

        /// <summary>
        /// 加载iCloudDrive登录页面
        /// </summary>
        private void ShowICloudDriveLogin()
        {
            // Same as ShowICloudLogin except both get false, the same mode the drive detail view's
            // Back returns to.
            MainWindowViewModel tmpMainWindowModel = MainWindowManager.getInstence().MainWindowViewModelObj;
            if (tmpMainWindowModel != null)
            {
                tmpMainWindowModel.recoverType = RecoverType.iCloud;
                iCloudLoginView iCloudLogin = new iCloudLoginView(false);
                DataRecovery.ViewModel.ContentViewModel.iCloudLoginViewModel model = new iCloudLoginViewModel(false);
                iCloudLogin.DataContext = model;
                tmpMainWindowModel.ContentView = iCloudLogin;
            }
        }

        #endregion private method
    }
}

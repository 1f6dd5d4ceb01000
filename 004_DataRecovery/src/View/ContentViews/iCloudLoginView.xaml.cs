/*
 * Code-behind for the iCloud sign-in page. The login button hands the password to the
 * iCloudLoginViewModel in DataContext. List selection is copied onto each backup item's IsSelected
 * flag. Back replaces the main content with a fresh iCloud selection page.
 */
using System.Windows;
using System.Windows.Controls;
using DataRecovery.Utilities;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ContentViewModel;

namespace DataRecovery.View.ContentViews
{
    /// <summary>
    /// iCloud登录页；isBackup为true时登录后列出备份，为false时进入iCloud Drive
    /// </summary>
    public partial class iCloudLoginView : UserControl
    {
        private bool _isBackup;

        public iCloudLoginView(bool isBackup)
        {
            InitializeComponent();
            _isBackup = isBackup;
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property, so the view passes it over
            // directly. Nothing happens when DataContext is another type.
            iCloudLoginViewModel model = this.DataContext as iCloudLoginViewModel;
            if (model != null)
            {
                model.Login(passwordBox.Password);
            }
        }

        /// <summary>
        /// 选中的行标记为IsSelected，扫描按钮取它
        /// </summary>
        private void BackupListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Removals are applied before additions, so an item in both lists ends up selected.
            // Every item is cast to BackUpFolderModel.
            foreach (BackUpFolderModel item in e.RemovedItems)
            {
                item.IsSelected = false;
            }
            foreach (BackUpFolderModel item in e.AddedItems)
            {
                item.IsSelected = true;
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing if the main view model has not been recorded yet.
            MainWindowViewModel tmpViewModel = MainWindowManager.getInstence().MainWindowViewModelObj;
            if (tmpViewModel != null)
            {
                iCloudSelectView selectView = new iCloudSelectView();
                selectView.DataContext = new iCloudSelectViewModel();
                tmpViewModel.ContentView = selectView;
            }
        }
    }
}

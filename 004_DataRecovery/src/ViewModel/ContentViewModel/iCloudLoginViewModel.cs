/*
 * Drives the iCloud sign-in page. Login builds a new iCloudClient and keeps it only when sign-in
 * succeeds. In backup mode it then fills _backups and BackupList from the same server list and
 * swaps the visible panel; otherwise it replaces the main window's content with the iCloud Drive
 * view. ScanCommand later calls ScanBackup, which reads the kept client and the backup at the
 * selected row, so a successful Login in backup mode has to come first.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DataRecovery.iCloud;
using DataRecovery.Utilities;
using DataRecovery.View.ContentViews;

namespace DataRecovery.ViewModel.ContentViewModel
{
    /// <summary>
    /// iCloud登录。isBackup为true时登录后列出账户的备份，选中一个后进入扫描；为false时进入iCloud Drive
    /// </summary>
    public class iCloudLoginViewModel : ViewModelBase
    {
        /// <summary>
        /// Fixed by the constructor: true leads Login to the backup list, false to iCloud Drive.
        /// </summary>
        private bool _isBackup;

        /// <summary>
        /// Set only after a successful Login; ScanBackup hands it to the scan.
        /// </summary>
        private iCloudClient _client;

        /// <summary>
        /// Parallel to BackupList by index: row i of BackupList wraps _backups[i], and ScanBackup
        /// relies on that match.
        /// </summary>
        private List<iCloudBackup> _backups = new List<iCloudBackup>();

        public iCloudLoginViewModel(bool isBackup)
        {
            _isBackup = isBackup;
        }

        private string _appleID = "";
        public string AppleID
        {
            get { return _appleID; }
            set { _appleID = value; OnPropertyChanged("AppleID"); }
        }

        private ObservableCollection<BackUpFolderModel> _backupList = new ObservableCollection<BackUpFolderModel>();
        public ObservableCollection<BackUpFolderModel> BackupList
        {
            get { return _backupList; }
            set { _backupList = value; OnPropertyChanged("BackupList"); }
        }

        private Visibility _loginVisibility = Visibility.Visible;
        public Visibility LoginVisibility
        {
            get { return _loginVisibility; }
            set { _loginVisibility = value; OnPropertyChanged("LoginVisibility"); }
        }

        private Visibility _backupVisibility = Visibility.Collapsed;
        public Visibility BackupVisibility
        {
            get { return _backupVisibility; }
            set { _backupVisibility = value; OnPropertyChanged("BackupVisibility"); }
        }

        public ICommand ScanCommand
        {
            get
            {
                // A new command on each get, with no CanExecute test, so the selection check lives
                // in ScanBackup.
                return new RelayCommand((param) =>
                {
                    ScanBackup();
                });
            }
        }

        /// <summary>
        /// 登录；失败时提示，不离开本页
        /// </summary>
        public bool Login(string password)
        {
            iCloudClient client = new iCloudClient();
            // On failure the earlier client, list and panels stay as they were, so the user can
            // try again.
            if (!client.Login(AppleID, password))
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("text_iCloudLogin_failed"));
                return false;
            }
            _client = client;
            MainWindowViewModel mainvm = MainWindowManager.getInstence().MainWindowViewModelObj;
            if (_isBackup)
            {
                _backups = client.GetBackupList();
                // Built from _backups in the same order, which keeps the index match.
                BackupList = new ObservableCollection<BackUpFolderModel>(_backups.Select(b => new BackUpFolderModel(b)));
                LoginVisibility = Visibility.Collapsed;
                BackupVisibility = Visibility.Visible;
            }
            else if (mainvm != null)
            {
                iCloudDriveDetailView driveView = new iCloudDriveDetailView(client);
                driveView.DataContext = new iCloudDriveDetailViewModel(client);
                mainvm.ContentView = driveView;
            }
            return true;
        }

        /// <summary>
        /// 扫描选中的备份：在扫描页选择类型后下载并扫描
        /// </summary>
        private void ScanBackup()
        {
            // Only the first selected row counts. With none selected, FirstOrDefault gives null
            // and IndexOf(null) gives -1.
            int index = BackupList.IndexOf(BackupList.FirstOrDefault(b => b.IsSelected));
            if (index < 0)
            {
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
                return;
            }
            MainWindowViewModel mainvm = MainWindowManager.getInstence().MainWindowViewModelObj;
            // The current content view is passed in before it is replaced three lines below.
            ScanView scanview = new ScanView(RecoverType.iCloud, mainvm.ContentView);
            ScanViewModel svm = new ScanViewModel(scanview.ButtonModelList, RecoverType.iCloud, _backups[index], _client, scanview);
            scanview.DataContext = svm;
            mainvm.ContentView = scanview;
            mainvm.recoverType = RecoverType.iCloud;
        }
    }
}

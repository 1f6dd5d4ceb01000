/*
 * Code-behind for a view that shows iCloud Drive items from an iCloudDriveDetailViewModel held in
 * its DataContext. Double-clicking a folder asks the view model to load that folder's children,
 * and clicking empty space clears every item's selection. Back may offer a confirmation that
 * returns to the iCloud Drive login view. Download gathers the selected items, checks for an
 * internet connection and then opens a modal iCloudDriveDownloadView with the iCloud client given
 * to the constructor.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using System.Runtime.InteropServices;
using DataRecovery.ViewModel;
using DataRecovery.View.Windows;

namespace DataRecovery.View.ContentViews
{
    /// <summary>
    /// iCloudDriveDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudDriveDetailView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Win32 wininet call used before downloading; it reports whether the given URL can be
        /// reached.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);

        /// <summary>
        /// The constructor does not set DataContext. Each handler casts it to
        /// iCloudDriveDetailViewModel and does nothing when the cast fails. The client is kept only
        /// to pass to the download window.
        /// </summary>
        public iCloudDriveDetailView(DataRecovery.iCloud.iCloudClient icloudClient)
        {
            InitializeComponent();
            _icloudClientItem = icloudClient;
        }

        private void StackPanel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private DataRecovery.iCloud.iCloudClient _icloudClientItem;

        private void Back_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var model = this.DataContext as iCloudDriveDetailViewModel;
            // The confirmation appears only when GetParent returns true. Otherwise nothing else
            // happens here.
            if (model != null && model.GetParent()) //返回 加载target==0的drivewsid
            {
                NoticeWindow window = new NoticeWindow(NoticeWindowType.OkCancel, LanguageResManager.GetResourceValue("iCloudDrive_Back_Window_title"));
                window.Owner = MainWindowManager.getInstence().MainWindowObject as Window;
                window.ShowDialog();
                bool? result = window.Result;
                // Only an explicit true result leaves this view. The login view and its model are
                // both built with false, and the swap is skipped if the main window view model is
                // null.
                if (result == true && result.HasValue)
                {
                    // 返回到登录图框
                    iCloudLoginView iCloudLogin = new iCloudLoginView(false);
                    DataRecovery.ViewModel.ContentViewModel.iCloudLoginViewModel loginModel = new ViewModel.ContentViewModel.iCloudLoginViewModel(false);
                    iCloudLogin.DataContext = loginModel;

                    MainWindowViewModel tmpViewModel = MainWindowManager.getInstence().MainWindowViewModelObj;
                    if (tmpViewModel != null)
                    {
                        tmpViewModel.ContentView = iCloudLogin;
                    }
                }
            }
        }

        private void Grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a click whose original source is a ScrollViewer, rather than an element inside
            // an item, clears IsSelected on every item.
            if (e.OriginalSource != null && e.OriginalSource is ScrollViewer)
            {
                var rootModel = this.DataContext as iCloudDriveDetailViewModel;
                if (rootModel != null && rootModel.DataItems != null && rootModel.DataItems.Count > 0)
                {
                    foreach (var item in rootModel.DataItems)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        private void Folder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var rootModel = this.DataContext as iCloudDriveDetailViewModel;
            // Only a double click (ClickCount 2) on an item whose IsFolder is true asks the view
            // model to load that folder's children by its Drivewsid.
            if (rootModel != null && e.ClickCount == 2)
            {
                Grid grid = sender as Grid;
                ViewModel.ContentViewModel.FolderItemViewModel item = grid.DataContext as ViewModel.ContentViewModel.FolderItemViewModel;
                if (item != null && item.IsFolder)
                {
                    rootModel.GetChildren(item.Drivewsid);
                }
            }
        }

        /// <summary>
        /// 注册检查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iCloudDriveDownload_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when CheckDriveProgramIsRegister returns false, when the list is
            // empty or null, or when DataContext is not the expected view model.
            if (CommonTool.CheckDriveProgramIsRegister())
            {
                var model = this.DataContext as iCloudDriveDetailViewModel;
                if (model != null && model.DataItems != null && model.DataItems.Count > 0)
                {
                    // Collects the items marked IsSelected in list order. For example, with three
                    // items where the first and third are selected, two items go to the download
                    // window.
                    List<FolderItemViewModel> down_loadItems = new List<FolderItemViewModel>();
                    foreach (var item in model.DataItems)
                    {
                        if (item.IsSelected)
                        {
                            down_loadItems.Add(item);
                        }
                    }

                    //弹出下载列表 开始下载
                    if (down_loadItems != null && down_loadItems.Count > 0)
                    {
                        bool InternetValid = false;
                        // The check runs on a separate thread while this thread sleeps one second
                        // and then reads the flag. If the check has not finished by then, the flag
                        // is still false and the offline message is shown.
                        Thread thread = new Thread(() => InternetValid = InternetCheckConnection("http://www.apple.com", 1, 0));
                        thread.Start();
                        System.Threading.Thread.Sleep(1000);
                        if (!InternetValid)
                        {
                            ToolsBag.SysLog.LogMessager.WriteInfo(@"--------------------Internet disconnection---------------------");
                            CommonTool.PopConfirmWindow(LanguageResManager.GetResourceValue("text_iCloudView_id_30"));
                            return;
                        }
                        // Opens modally, owned by the main window, so this handler blocks until
                        // the download window closes.
                        iCloudDriveDownloadView download = new iCloudDriveDownloadView(_icloudClientItem, down_loadItems);
                        download.Owner = MainWindowManager.getInstence().MainWindowObject as Window;
                        download.ShowDialog();
                    }
                    else
                    {
                        // With nothing selected, a tip dialog is shown instead of the download
                        // window.
                        NoticeWindow window = new NoticeWindow(NoticeWindowType.Tips, LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
                        window.Owner = MainWindowManager.getInstence().MainWindowObject as Window;
                        window.ShowDialog();
                    }
                }
            }
        }

    }
}

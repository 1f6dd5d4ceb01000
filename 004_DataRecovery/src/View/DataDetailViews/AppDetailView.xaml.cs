/*
 * Code-behind for a control that lists scanned apps and lets the user open one app's files, go
 * back, open settings and search. Clicking an app row builds a detail view once, stores it on the
 * app's view model as DetailControl, and shows it in the main window's content area; later clicks
 * reuse that stored view. For app-photo scans of a connected device, the app's connection is
 * opened before the view is shown. The search box holds placeholder text marked by its Tag being
 * "search". Real typing starts a one-second DispatcherTimer, whose tick sends the current,
 * normalised text to the view model's search on a worker thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using DataRecovery.Utilities;
using DataRecovery.ViewModel.Windows;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.View.Windows;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// AppDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class AppDetailView : UserControl
    {
        /// <summary>
        /// View shown again by Back_Click; when null, Back falls back to the main view model's
        /// connectView.
        /// </summary>
        public UserControl BackControl = null;
        /// <summary>
        /// Latest text from the search box, written on the UI thread by TextChanged and normalised
        /// later on the worker thread.
        /// </summary>
        private string _searchText = "";
        /// <summary>
        /// True while a worker-thread search is running; both the timer tick and the worker check
        /// it before starting another.
        /// </summary>
        private bool _search = false;
        /// <summary>
        /// Null when no search is pending, so only one timer exists at a time. The search runs one
        /// second after the first change, with whatever text is current then: typing "a" and then
        /// "ab" half a second later searches "ab" once.
        /// </summary>
        private DispatcherTimer _timer = null;

        public AppDetailView(UserControl control)
        {
            InitializeComponent();
            // The control passed in becomes the back target, so Back returns to whoever opened
            // this view.
            this.BackControl = control;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            
            if (BackControl != null)
            {
                // Going back swaps the main window's content view; this control is not disposed
                // and can be shown again.
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = BackControl;
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }

        #region 双击查看App详细信息
        /// <summary>
        /// 双击查看App详细信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens unless the DataContext is an AppDetailViewModel.
            AppDetailViewModel appDetailVM = this.DataContext as AppDetailViewModel;
            if (appDetailVM != null)
            {
                // The clicked element is read as a Grid whose DataContext is the row's
                // SinggleAppViewModel.
                Grid grid = sender as Grid;
                SinggleAppViewModel appModel = grid.DataContext as SinggleAppViewModel;
                OpenAppFileView(appModel, appDetailVM.AppFileManager);
            }
        }

        /// <summary>
        /// 打开App详细界面
        /// </summary>
        /// <param name="appModel"></param>
        private void OpenAppFileView(SinggleAppViewModel appModel, AppFileManager appFileManager)
        {
            AppDetailViewModel appDetailVM = this.DataContext as AppDetailViewModel;
            // Recover type and device come from the shared main view model, so they reflect the
            // current connection.
            RecoverType recoverType = MainWindowManager.getInstence().MainWindowViewModelObj.recoverType;
            DeviceConnector.iDevice iDevice = MainWindowManager.getInstence().MainWindowViewModelObj.idevice;
            if (appDetailVM != null && appModel != null )
            {
                // Apps with no files in FilesList open nothing.
                if (appModel.FilesList != null && appModel.FilesList.Count > 0)
                {
                    // A view built on an earlier click is reused, so its state survives; only the
                    // app connection is reopened.
                    if (appModel.DetailControl != null)
                    {
                        if (appDetailVM.AppScanType == ScanDataType.AppPhoto)    //如果是App图片那么打开App的连接
                        {
                            if (recoverType == RecoverType.Device)
                            {
                                if(iDevice != null)
                                { 
                                    // For photo scans from a live device, the app's container is
                                    // connected by Appkey before its view is shown; other recover
                                    // types skip this.
                                    iDevice.AppConnection(appModel.Appkey); 
                                }
                            }
                        }
                        MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = appModel.DetailControl;
                    }
                    else
                    {
                        if (appDetailVM.AppScanType == ScanDataType.AppPhoto)    //如果是App图片那么打开App的连接,
                        {
                            if (recoverType == RecoverType.Device)
                            {
                                if (iDevice != null)
                                { iDevice.AppConnection(appModel.Appkey); }
                            }
                            // Passing this control makes the new view's Back return to the app
                            // list.
                            AppPhotoDetailView detailView = new AppPhotoDetailView(this);
                            // Only the photo view model gets the AppFileManager; the file view
                            // model below gets the SFTP client and scan type only.
                            AppPhotoDetailViewModel appDetailViewModel = new AppPhotoDetailViewModel(appModel, appFileManager, appDetailVM.SftpClient, appDetailVM.AppScanType);
                            detailView.DataContext = appDetailViewModel;
                            // Caching the view on the app model is what lets later clicks take the
                            // reuse branch above.
                            appModel.DetailControl = detailView;
                            MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = detailView;
                        }
                        else
                        {
                            AppFileDetailView detailView = new AppFileDetailView(this);
                            AppFileDetailViewModel appDetailViewModel = new AppFileDetailViewModel(appModel, appDetailVM.SftpClient, appDetailVM.AppScanType);
                            detailView.DataContext = appDetailViewModel;
                            appModel.DetailControl = detailView;
                            MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = detailView;
                        }
                    }
                }
            
            }
        }
        #endregion

        #region 设置窗体
        /// <summary>
        /// 设置窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            SettingViewModel settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();
            MainWindowManager mainManager = MainWindowManager.getInstence();
            // Dispatcher.Invoke runs the dialog on the UI thread; ShowDialog blocks until the
            // settings window closes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                settingWin.DataContext = settingVM;
                // Owner plus CenterOwner centres the dialog over the main window and keeps it
                // above that window.
                settingWin.Owner = mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }));
        }
        #endregion

        #region 搜索框输入

        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // Stopping the timer and setting it to null lets the next text change start a fresh
            // one-second wait.
            _timer.Stop();
            _timer = null;
            // The DataContext is read on the UI thread here because dependency properties cannot
            // be read from the worker thread.
            AppDetailViewModel contactVM = this.DataContext as AppDetailViewModel;
            // Search runs on a worker thread to keep typing responsive; while one search is still
            // running, the timer keeps ticking and this one waits.
            Thread t = new Thread(new ThreadStart(() =>
            {
                if (_search)
                {
                    return;
                }
                _search = true;
                if (!string.IsNullOrEmpty(_searchText))
                {
                    // Example: "  Foo^ " becomes "foo^" here and then "foo" after the caret is
                    // removed below.
                    _searchText = _searchText.ToLower().Trim();
                }
                _searchText = _searchText.Replace("^", "").Trim();
                if (contactVM != null)
                {
                    // Empty text is passed on as well, so clearing the box also reaches the view
                    // model's search.
                    contactVM.SearchContactData(_searchText);
                }
                _search = false;
            }));
            t.Start();
        }

        #endregion

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // The Tag marks placeholder text, so setting the placeholder does not start a search.
            if (textBox.Tag.ToString() != "search")
            {
                _searchText = textBox.Text;
                // Later keystrokes only update _searchText; the running timer picks up the newest
                // value.
                if (_timer == null)
                {
                    _timer = new DispatcherTimer();
                    _timer.Tick += TickEventMethod;
                    _timer.Interval = TimeSpan.FromSeconds(1);
                    _timer.Start();
                }
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox.Tag.ToString() == "search")
            {
                // The Tag is cleared before the Text, so the resulting TextChanged counts as input
                // and schedules a search with empty text.
                textBox.Tag = "";
                textBox.Text = "";
            }
        }


        /// <summary>
        /// An empty tag means the box was cleared for input, so the placeholder only comes back when
        /// it is still empty.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (string.IsNullOrEmpty(textBox.Tag.ToString()) && string.IsNullOrEmpty(textBox.Text))
            {
                // The Tag is set before the Text, so the placeholder text is ignored by
                // TextChanged.
                textBox.Tag = "search";
                textBox.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
    }
}

/*
 * Code-behind for the main window. The constructor builds the MainWindowViewModel, records the
 * window, view model and handle in MainWindowManager, and starts device monitoring. Window_Loaded
 * then marks the view model loaded and calls OpenErrorMessage. The mode buttons set the recovery
 * type and swap ContentView to the connect view, a backup list filled on a background thread, or
 * the iCloud choice page. RegisterHook listens for WM_COPYDATA from the driver installer and
 * restarts monitoring on success.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using DataRecovery.Utilities;
using DataRecovery.Utilities.keyManagement;
using DataRecovery.View.ContentViews;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ContentViewModel;
using ToolsBag.SysLog;

namespace DataRecovery.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑：创建主ViewModel，显示它的ContentView，开始监听设备
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Matches the Win32 COPYDATASTRUCT field order, so PtrToStructure can read the lParam of a
        /// WM_COPYDATA message. cbData is the byte count of lpData.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        private MainWindowViewModel _viewModel;

        /// <summary>
        /// Stops RegisterHook from adding WndProc more than once.
        /// </summary>
        private bool _isHooked;

        public MainWindow()
        {
            InitializeComponent();
            _viewModel = new MainWindowViewModel();
            // Decided once at startup: the register entry shows only while the program is
            // unregistered.
            _viewModel.RegisterVisiable = ProgramRegister.CreateInstence().IsRegister ? Visibility.Collapsed : Visibility.Visible;
            this.DataContext = _viewModel;
            MainWindowManager manager = MainWindowManager.getInstence();
            manager.MainWindowObject = this;
            manager.MainWindowViewModelObj = _viewModel;
            // EnsureHandle creates the native window before Show, so the handle is available from
            // construction onward.
            manager.WindowIntPtr = new WindowInteropHelper(this).EnsureHandle();
            SetWindowTitle();
            // Monitoring starts here, before the window's Loaded event.
            _viewModel.MonitorMethod();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.isLoaded = true;
            _viewModel.OpenErrorMessage();
        }

        public void SetWindowTitle()
        {
            this.Title = CommonTool.GetWindowsTitle();
        }

        /// <summary>
        /// 接收驱动安装程序（DriverInstall）用WM_COPYDATA发回的install_success或install_failed
        /// </summary>
        public void RegisterHook()
        {
            if (_isHooked)
            {
                return;
            }
            // When no HwndSource exists for the handle, nothing is hooked and _isHooked stays
            // false, so a later call can try again.
            HwndSource source = HwndSource.FromHwnd(MainWindowManager.getInstence().WindowIntPtr);
            if (source != null)
            {
                source.AddHook(WndProc);
                _isHooked = true;
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                // lParam points to the sender's COPYDATASTRUCT. The text is read as UTF-16 up to
                // its first null character.
                COPYDATASTRUCT data = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
                string message = Marshal.PtrToStringUni(data.lpData);
                LogMessager.WriteInfo("DriverInstall message:" + message);
                // Any other text, install_failed included, is only logged.
                if (message == "install_success")
                {
                    // 驱动装好后重新检查并开始监听，连接界面随之显示扫描
                    _viewModel.MonitorMethod();
                    // Clearing ContentView first makes setting it back a real change, even when
                    // the connect view was already showing.
                    _viewModel.ContentView = null;
                    _viewModel.ContentView = _viewModel.connectView;
                }
                // Every WM_COPYDATA is marked handled whatever its text. Other messages pass
                // through untouched.
                handled = true;
            }
            return IntPtr.Zero;
        }

        private void DeviceModeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Device mode has no page of its own and shows the connect view.
            _viewModel.recoverType = RecoverType.Device;
            _viewModel.ContentView = _viewModel.connectView;
        }

        /// <summary>
        /// iTunes备份恢复：列出iTunes备份目录里的备份
        /// </summary>
        private void BackupModeBtn_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.recoverType = RecoverType.Backup;
            BackupFolderView view = new BackupFolderView(_viewModel.connectView);
            BackupFolderViewModel model = new BackupFolderViewModel(_viewModel.connectView);
            view.DataContext = model;
            _viewModel.ContentView = view;
            // Backup folders are read off the UI thread. IsBackground lets the process exit
            // without waiting for the read to finish.
            System.Threading.Thread thread = new System.Threading.Thread(model.GetBackupFoldersInfo);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// iCloud恢复：选择iCloud备份或iCloud云盘
        /// </summary>
        private void ICloudModeBtn_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.recoverType = RecoverType.iCloud;
            iCloudSelectView view = new iCloudSelectView();
            view.DataContext = new iCloudSelectViewModel();
            _viewModel.ContentView = view;
        }

        private void LanguageBtn_Click(object sender, RoutedEventArgs e)
        {
            // Modal, owned by the main window.
            LanguageSetWindow window = new LanguageSetWindow();
            window.Owner = this;
            window.ShowDialog();
        }
    }
}

/*
 * Keeps one shared set of main-window state: the window, its view model and its native handle,
 * which MainWindow's constructor fills in, plus status flags that other code sets and reads.
 * getInstence creates the single instance on its first call and returns that same object
 * afterwards, so every caller sees the same values.
 */
using System;
using DataRecovery.ViewModel;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// 主窗口管理：主窗口、其ViewModel、窗口句柄，以及启动检查和连接中暂存、由OpenErrorMessage提示的错误标志
    /// </summary>
    public class MainWindowManager
    {
        private static MainWindowManager _instence;

        public static MainWindowManager getInstence()
        {
            if (_instence == null)
            {
                _instence = new MainWindowManager();
            }
            return _instence;
        }

        public DataRecovery.View.MainWindow MainWindowObject { get; set; }

        public MainWindowViewModel MainWindowViewModelObj { get; set; }

        /// <summary>
        /// Filled by MainWindow from EnsureHandle, so it is set before the window is first shown.
        /// RegisterHook finds the window's HwndSource through this handle.
        /// </summary>
        public IntPtr WindowIntPtr { get; set; }

        /// <summary>
        /// 缺少iTunesMobileDevice.dll，需要重新安装本程序
        /// </summary>
        public bool ReInstal { get; set; }

        /// <summary>
        /// 驱动检查通过为true，没有苹果驱动为false
        /// </summary>
        public bool HasDrivers { get; set; }

        public bool ReInstaliTunes { get; set; }

        public bool IsDownFull { get; set; }

        public bool IsUnkownError { get; set; }

        public bool IsInputPassWord { get; set; }

        public bool IsConnectFailed { get; set; }

        public bool IsSupportDevice { get; set; }
    }
}

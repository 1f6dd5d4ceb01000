/*
 * Once the main window loads, the view model calls its VerifyiTunesMobileDeviceService; AdClick
 * opens the localized ad link.
 */
using DriverInstall.Utilities;
using System.Diagnostics;

namespace DriverInstall.ViewModel
{
    /// <summary>
    /// 主窗口的ViewModel：窗口加载后启动苹果移动设备服务，点击广告打开广告链接
    /// </summary>
    public class MainWindowViewModel
    {
        private MainWindow _window;

        public MainWindowViewModel(MainWindow window)
        {
            _window = window;
            _window.Loaded += (sender, e) => _window.VerifyiTunesMobileDeviceService();
        }

        public void AdClick()
        {
            string url = LanguageResManager.GetResourceValue("Ad_Url");
            // A missing Ad_Url resource yields "", so nothing opens.
            if (!string.IsNullOrEmpty(url))
            {
                // UseShellExecute lets the shell open the URL in its default handler.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
        }
    }
}

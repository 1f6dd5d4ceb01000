/*
 * Drives an installer window's closing and follow-up steps: it reads launch arguments, plays
 * looping sweep animations over two progress bars, and tries to get a named Windows service
 * running. VerifyiTunesMobileDeviceService starts the service, or launches its executable found
 * through a registry value, then polls once per second until it runs. When polling succeeds, or
 * gives up and shows a message, the window is closed. Window_Closing then clears cache folders and
 * reports "install_success" or "install_failed" through ContactWithSender, using the value from
 * the first argument. On success it ends running copies of the product, starts it from the startup
 * folder, and then kills its own process.
 */
using DriverInstall.Controls;
using DriverInstall.Utilities;
using DriverInstall.ViewModel;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DriverInstall
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Parsed from the first launch argument and passed to ContactWithSender.SendMessage when
        /// the window closes; it stays 0 when no arguments are given.
        /// </summary>
        private long SenderWindowIntper = 0;
        private string _productName = "";
        /// <summary>
        /// Set only by the service poll once the service reports Running; Window_Closing turns it
        /// into the success or failure message.
        /// </summary>
        public bool InstallOk = false;
        //安装成功后启动软件的路径
        private string _startAppPath = "";
        #region 启动服务

        /// <summary>
        /// Counts poll ticks; the timer gives up when it reaches 10.
        /// </summary>
        private int _timerNumber = 0;
        private bool _isStartService = false;
        private string _serviceName = "Apple Mobile Device";

        #endregion

        public MainWindow(string[] args)
        {
            InitializeComponent();

            // The first argument must parse as a long or the constructor throws. With a single
            // argument, First and Last are the same string. Example: ["12345", "App.exe"] gives
            // 12345 and the path "<startup folder>\App.exe".
            if (args != null && args.Count() > 0)
            {
                this.SenderWindowIntper = long.Parse(args.First());
                _productName = args.Last();
                string temPath = GetStartupPath();
                if (!string.IsNullOrEmpty(temPath) && !string.IsNullOrEmpty(_productName))
                {
                    this._startAppPath = System.IO.Path.Combine(temPath, _productName);
                }
            }
        }

        /// <summary>
        /// Tries the Windows Forms startup path first and falls back to the AppDomain base
        /// directory. It returns "" if both are empty or throw, and the constructor then leaves
        /// _startAppPath empty.
        /// </summary>
        private string GetStartupPath()
        {
            string startUpPath = "";
            try
            {
                startUpPath = System.Windows.Forms.Application.StartupPath;
            }
            catch (Exception ex)
            { }
            if (string.IsNullOrEmpty(startUpPath))
            {
                try
                {
                    startUpPath = System.AppDomain.CurrentDomain.BaseDirectory;
                }
                catch (Exception ex)
                { }
            }
            return startUpPath;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindowViewModel model = this.DataContext as MainWindowViewModel;

            if (model != null)
            {
                model.AdClick();
            }
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            // Slides the image from a left margin of -155 to the progress bar's current width
            // every 4 seconds, looping forever. The end point is read once at load, so a later
            // resize of the bar does not change it.
            ThicknessAnimation ani = new ThicknessAnimation();
            ani.From = new Thickness(-155, 0, 0, 0);
            ani.To = new Thickness(this.progressBar.ActualWidth, 0, 0, 0);
            ani.Duration = TimeSpan.FromSeconds(4);
            ani.RepeatBehavior = RepeatBehavior.Forever;
            gifimage.BeginAnimation(Image.MarginProperty, ani);

        }     

        private void Image_Loaded2(object sender, RoutedEventArgs e) 
        {
            // Same sweep as Image_Loaded, measured against the download progress bar.
            ThicknessAnimation ani = new ThicknessAnimation();
            ani.From = new Thickness(-155, 0, 0, 0);
            ani.To = new Thickness(this.ProgressDownload.ActualWidth, 0, 0, 0);
            ani.Duration = TimeSpan.FromSeconds(4);
            ani.RepeatBehavior = RepeatBehavior.Forever;
            gifimage2.BeginAnimation(Image.MarginProperty, ani);
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Cache cleanup is best effort; any exception is swallowed so the result message
                // below is still sent.
                CommonTools.ClearDirectoryContent(CommonTools.GetAdPictrueCachePath(), true);
                CommonTools.ClearDirectoryContent(CommonTools.GetDecompressCachePath(), true);
                CommonTools.ClearDirectoryContent(CommonTools.GetiMobieXMLCachePath(), true);
                CommonTools.ClearDirectoryContent(CommonTools.GetLibResourceCachePath(), true);
                CommonTools.ClearDirectoryContent(CommonTools.GetDownloadFileCachePath(), true);
            }
            catch
            {
            }

            string message = "install_failed";
            if (this.InstallOk == true)
            {
                message = "install_success";
            }
            try
            {
                // The message is sent even when SenderWindowIntper is 0 because no arguments were
                // given; failures are ignored.
                ContactWithSender.SendMessage("", this.SenderWindowIntper, message);
            }
            catch
            {
            }
            Process current = Process.GetCurrentProcess();
            if (current != null)
            {
                if (!string.IsNullOrEmpty(_productName))
                {
                    if (message == "install_success")
                    {
                        if (!string.IsNullOrEmpty(_startAppPath))
                        {
                            // Running copies of the product are ended before the new copy is
                            // started from the startup folder.
                            CleanParentRestartAppProcess();
                            if (!string.IsNullOrEmpty(_startAppPath))
                            {
                                Process.Start(_startAppPath);
                            }
                        }                      
                    }
                }
                // Ends this process outright, whatever the outcome, so nothing after Close runs.
                current.Kill();
            }
        }
        /// <summary>
        /// Asks WMI whether any process has exactly _productName as its image name (for example
        /// "App.exe"), and only then calls KillParentProcess.
        /// </summary>
        private void CleanParentRestartAppProcess()
        {
            bool flag = false;
            StringBuilder builder = new StringBuilder();
            builder.Append("Select * From Win32_Process Where Name=");
            // Escapes backslashes and quotes for the WQL string literal, so a"b becomes a\"b. A
            // null name becomes "".
            string safeName = (_productName ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
            builder.Append(string.Format("\"{0}\"", safeName));
            string queryString = builder.ToString();
            using (ManagementObjectSearcher search = new ManagementObjectSearcher(queryString))
            {
                using (ManagementObjectCollection searchs = search.Get())
                {
                    if ((searchs == null) || (searchs.Count == 0))
                    {
                        flag = false;
                    }
                    else
                    {
                        flag = true;
                    }
                }
            }
            if (flag)
            {
                KillParentProcess();
            }
        }
        /// <summary>
        /// GetProcessesByName wants the name without its extension, so "App.exe" is looked up as
        /// "App". Every match is killed, and a failure on any one of them stops the loop silently.
        /// </summary>
        private void KillParentProcess()
        {
            try
            {
                Process[] ps = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(_productName));
                if (ps != null && ps.Length > 0)
                {
                    foreach (Process p in ps)
                    {
                        p.Kill();
                    }
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Tries the service first and falls back to launching its executable. Only when one of
        /// these reports success does the one-second poll start; otherwise the restart message is
        /// shown at once.
        /// </summary>
        public void VerifyiTunesMobileDeviceService()
        {            
            bool startServiceOk = false;
            if (IsServiceIsExisted(_serviceName))
            {
                startServiceOk = StartService(_serviceName);
                if (!startServiceOk)
                {
                    startServiceOk = this.StartDeviceMobilServicePath();
                }
            }
            else
            {
                startServiceOk = this.StartDeviceMobilServicePath();
            }
            if (startServiceOk)
            {
                _timerNumber = 0;
                // The timer is held only by the Tick handler's sender, which is how the handler
                // stops it.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Tick += ServiceTimerOnTick;
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Start();
            }
            else
            {
                OpenMessageWindow();
            }
        }

        private void OpenMessageWindow()
        {
            // Marshals to the UI thread, because this can be reached from code that is not on the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MessageWindow messageWindow = new MessageWindow();
                    string text = LanguageResManager.GetResourceValue("Msg_Restore_PC");
                    messageWindow.WindowText.Text = text;
                    messageWindow.ShowDialog();
                }));
        }
        /// <summary>
        /// 开机启动服务的时候需要等待的时间
        /// </summary>
        private void ServiceTimerOnTick(object sender, EventArgs e)
        {
            // The counter goes up once per tick, so the status is checked on ticks with counts 0
            // to 9. On the eleventh tick, about 10 seconds in, polling stops and the restart
            // message is shown. The window stays open in that case.
            if (_timerNumber == 10)
            {
                _isStartService = false;
                DispatcherTimer timer = sender as DispatcherTimer;
                timer.Stop();
                OpenMessageWindow();
            }
            else
            {
                ServiceController serviceController = new ServiceController(this._serviceName);
                if (serviceController != null)
                {
                    try
                    {
                        // Refresh is needed because ServiceController caches Status from its first
                        // read.
                        serviceController.Refresh();
                        if (serviceController.Status == ServiceControllerStatus.Running)
                        {
                            _isStartService = true;
                            InstallOk = true;
                            DispatcherTimer timer = sender as DispatcherTimer;
                            timer.Stop();
                            // Closing triggers Window_Closing, which reports success because
                            // InstallOk was just set.
                            Close();
                        }
                    }
                    catch (Exception)
                    { }
                }
                _timerNumber++;
            }
        }

        #region 启动服务部分

        /// <summary>
        /// 判断服务是否已经注册到系统里面
        /// </summary>
        /// <param name="NameService"></param>
        /// <returns></returns>
        private bool IsServiceIsExisted(string NameService)
        {
            bool isExisted = false;
            ServiceController[] services = ServiceController.GetServices();
            if (services != null && services.Count() > 0)
            {
                foreach (var serviceController in services)
                {
                    if (!string.IsNullOrEmpty(serviceController.ServiceName))
                    {
                        // The match ignores case by lowering both sides, and compares against
                        // ServiceName, not the display name.
                        if (serviceController.ServiceName.ToLower() == NameService.ToLower())
                        {
                            isExisted = true;
                            break;
                        }
                    }
                }
            }
            return isExisted;
        }

        /// <summary>
        /// 判断服务是否启动
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        private bool IsServiceStart(string serviceName)
        {
            ServiceController service = new ServiceController(serviceName);
            bool isStart = false;
            try
            {
                if (!service.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    isStart = true;
                }
            }
            catch (Exception)
            {
                isStart = false;
            }
            return isStart;
        }

        /// <summary>
        /// 开启服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        private bool StartService(string serviceName)
        {
            bool startOk = false;
            try
            {
                ServiceController serviceController = new ServiceController(serviceName);
                if (serviceController != null)
                {
                    // Returns true only when a Start call was actually issued. If the service is
                    // already Running or StartPending, it returns false, and the caller then falls
                    // back to launching the executable.
                    if (serviceController.Status != ServiceControllerStatus.Running && serviceController.Status != ServiceControllerStatus.StartPending)
                    {
                        serviceController.Start();
                        startOk = true;
                    }
                }
            }
            catch (Exception)
            {
                startOk = false;
            }
            return startOk;
        }

        private bool StartDeviceMobilServicePath()
        {
            bool startPathOk = false;
            try
            {
                // Reads a library path from HKLM. The executable is expected in the same folder,
                // so only that library file name is swapped for the service executable name.
                string deviceMobilSrvDllPath = ReadRegisterLocalMachineValue(@"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", "AirTrafficHostDLL");
                if (!string.IsNullOrEmpty(deviceMobilSrvDllPath) &&
                    System.IO.File.Exists(deviceMobilSrvDllPath))
                {
                    string deviceMobilSrvPath = deviceMobilSrvDllPath.Replace("AirTrafficHost.dll", "AppleMobileDeviceService.exe");
                    if (System.IO.File.Exists(deviceMobilSrvPath))
                    {
                        // Counts as success as soon as the process is launched; whether the
                        // service comes up is left to the timer poll.
                        Process.Start(deviceMobilSrvPath);
                        startPathOk = true;
                    }
                }
            }
            catch (Exception)
            {
                startPathOk = false;
            }
            return startPathOk;
        }

        /// <summary>
        /// Returns "" when the subkey or value is missing or the value is null, which
        /// StartDeviceMobilServicePath treats as "not found".
        /// </summary>
        private string ReadRegisterLocalMachineValue(string RegisterPath, string KeyName)
        {
            string ret = "";
            Register regApp = new Register(RegisterPath, RegDomain.LocalMachine);
            if (regApp.IsSubKeyExist())
            {
                if (regApp.IsRegeditKeyExist(KeyName))
                {
                    object value = regApp.ReadRegeditKey(KeyName);
                    ret = (value != null ? value.ToString() : "");
                }
            }
            return ret;
        }
        #endregion
    }
}

/*
 * Start screen that shows either the scan controls or a driver download button, depending on
 * whether the main window manager reports drivers as present. The download button launches
 * DriverInstall.exe from the startup folder after ending any running copies. It passes the main
 * window handle so the installer can refer back to it, then registers a hook on the main window.
 * Launch failures are logged rather than shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using DataRecovery.Utilities;
using System.Diagnostics;

namespace DataRecovery.View.ContentViews
{
    using System.Windows.Controls;
    using System.IO;
    using System.Windows;
    using ToolsBag.SysLog;

    /// <summary>
    /// ConnectView.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectView : UserControl
    {

        public ConnectView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindowManager windowMamager = MainWindowManager.getInstence();
            // With drivers, the scan controls stay and the download button is hidden; without them
            // only the download button is shown.
            if (windowMamager.HasDrivers)
            {
                this.downLoadBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.downLoadBtn.Visibility = Visibility.Visible;
                this.scanBtn.Visibility = Visibility.Collapsed;
                this.connectBorder.Visibility = Visibility.Collapsed;
            }
            
        }

        private void downLoadBtn_Click(object sender, RoutedEventArgs e)
        {
            InstalliTunesDriversProgram();
        }

        private void InstalliTunesDriversProgram() 
        {
            string runPath = CommonTool.GetStartupPath();
            
            // An empty startup path ends the install attempt with no notice shown.
            if (!string.IsNullOrEmpty(runPath))
            {
                String realFileName = Path.Combine(runPath, "DriverInstall.exe");
                if (File.Exists(realFileName))
                {
                    // Running copies are ended twice before a new one starts: first by executable
                    // name through CommonTool, then by process name in the kill method below.
                    CommonTool.KillExeProgress("DriverInstall.exe");
                    MainWindowManager mainManager = MainWindowManager.getInstence();
                    MainWindow mainWindow = mainManager.MainWindowObject;
                    // Without a main window object nothing is launched and no notice appears.
                    if (mainWindow != null)
                    {
                        try 
                        {
                            KilliTunesDriverInstall();
                            long hwd = mainManager.WindowIntPtr.ToInt64();
                            // The argument is the handle as a decimal number, a space, then a
                            // fixed executable name; handle 132456 gives "132456 " followed by
                            // that name.
                            String processSave = hwd.ToString() + " PhoneRescue.exe";
                            CommonTool.Open_DriverInstall(mainManager.WindowIntPtr, realFileName, processSave);
                            // Runs only if launching did not throw; an exception skips the hook
                            // and is logged.
                            mainWindow.RegisterHook();
                        }
                        catch (Exception ex)
                        {
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        }
                    }

                }
                else 
                {
                 // Shown when the installer file is missing from the startup folder.
                 string tips = LanguageResManager.GetResourceValue("text_NoticeWindow_id_6");
                 CommonTool.PopNoticeWindow(tips); 
                }
            }
        }

        /// <summary>
        /// 杀死DriverInstall的进程
        /// </summary>
        private void KilliTunesDriverInstall()
        {
            try
            {
                // GetProcessesByName takes the name without ".exe". An exception from any Kill
                // stops the loop, leaving later processes running, and is only logged.
                Process[] processes = System.Diagnostics.Process.GetProcessesByName("DriverInstall");
                if (processes != null && processes.Length > 0)
                {
                    foreach (Process process in processes)
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception ex) 
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

    }
}

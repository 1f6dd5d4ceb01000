/*
 * General program helpers: the startup folder, the localized window title, ending processes,
 * starting programs and web pages, and a network check. It also shows modal notice and confirm
 * windows, owned by the main window when that is loaded. CheckProgramIsRegister gates a feature on
 * registration, opening the register window when needed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using DataRecovery.Utilities.keyManagement;
using DataRecovery.View.Windows;
using ToolsBag.SysLog;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// 公共方法：程序路径、进程、提示窗口、网页、注册检查
    /// </summary>
    public partial class CommonTool
    {
        public static string GetStartupPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// 窗口标题
        /// </summary>
        public static string GetWindowsTitle()
        {
            // Comes from the language resources, so it is "" when the key is missing in both the
            // current language and English.
            return LanguageResManager.GetResourceValue("WindowTitle_pro");
        }

        /// <summary>
        /// 结束名为exeName（可带.exe）的所有进程
        /// </summary>
        public static void KillExeProgress(string exeName)
        {
            try
            {
                // GetProcessesByName takes the name without extension, so "x.exe" and "x" match
                // the same processes. The try wraps the whole loop, so one exception is logged and
                // the remaining processes are not visited.
                foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)))
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Kill process exception:" + exeName + " " + ex.Message);
            }
        }

        /// <summary>
        /// 启动驱动安装程序，参数是"主窗口句柄 产品程序名"，它安装完成后把结果发回主窗口
        /// </summary>
        public static void Open_DriverInstall(IntPtr windowIntPtr, string exePath, string arguments)
        {
            // With UseShellExecute false, exePath must be an executable file, and arguments go to
            // it as given.
            Process.Start(new ProcessStartInfo(exePath, arguments) { UseShellExecute = false });
        }

        public static void OpenWebPage(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                // UseShellExecute true lets the shell open the URL with the default browser.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Open web page exception:" + ex.Message);
            }
        }

        public static bool IsConnectedToInternet()
        {
            // True when any network interface other than loopback or tunnel is up; this does not
            // prove the internet is reachable.
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public static void PopNoticeWindow(string message)
        {
            ShowNoticeWindow(NoticeWindowType.Tips, message);
        }

        /// <summary>
        /// 确认窗口，点确定返回true
        /// </summary>
        public static bool PopConfirmWindow(string message)
        {
            return ShowNoticeWindow(NoticeWindowType.OkCancel, message);
        }

        private static bool ShowNoticeWindow(NoticeWindowType type, string message)
        {
            NoticeWindow window = new NoticeWindow(type, message);
            // Owner is set only for a loaded main window, because assigning a window that has not
            // been shown as owner throws.
            Window owner = MainWindowManager.getInstence().MainWindowObject;
            if (owner != null && owner.IsLoaded)
            {
                window.Owner = owner;
            }
            window.ShowDialog();
            // Only a Result of true counts as confirmation.
            return window.Result == true;
        }

        /// <summary>
        /// 已注册返回true；未注册时打开注册窗口，注册成功后返回true
        /// </summary>
        public static bool CheckProgramIsRegister()
        {
            ProgramRegister register = ProgramRegister.CreateInstence();
            if (!register.IsRegister)
            {
                RegisterWindow window = new RegisterWindow();
                Window owner = MainWindowManager.getInstence().MainWindowObject;
                if (owner != null && owner.IsLoaded)
                {
                    window.Owner = owner;
                }
                window.ShowDialog();
            }
            // IsRegister is read again after the dialog closes, instead of reusing the value
            // checked above.
            return register.IsRegister;
        }

        /// <summary>
        /// iCloud云盘下载前的注册检查
        /// </summary>
        public static bool CheckDriveProgramIsRegister()
        {
            // Uses the same registration check as every other feature.
            return CheckProgramIsRegister();
        }
    }
}

/*
 * Boots a device in DFU mode into a ramdisk and waits for it. The constructor stores its inputs,
 * then starts BootRamdisk on a new thread. That thread restores the device from the firmware
 * folder, polls for an SFTP connection once a second for up to WaitSeconds tries, and moves
 * ProgressValue from 10% up to 98%. CloseCommand only sets _isStop, which the polling loop reads.
 * Last, on the UI thread, the progress window is closed and the guide view either gets the SFTP
 * client for the scan or is told that entering failed.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using DataRecovery.Utilities;
using DataRecovery.View.ContentViews;
using DataRecovery.View.Windows;
using DeviceConnector;
using DeviceConnector.RestoreIPSW;
using ToolsBag.SysLog;

namespace DataRecovery.ViewModel.Windows
{
    /// <summary>
    /// 设备进入DFU后，用下载好的固件启动ramdisk，在ProgressWindow中显示进度；ramdisk连上后打开高级模式的扫描
    /// </summary>
    public class RomdiskProgressViewModel : ViewModelBase
    {
        private string _ipswPath;

        private AdvanceGuideView _guideView;

        private ProgressWindow _window;

        /// <summary>
        /// Set from the UI by CloseCommand and read by the worker loop; it also suppresses the
        /// failure notice.
        /// </summary>
        private bool _isStop = false;

        /// <summary>
        /// 等待ramdisk连上的最长秒数
        /// </summary>
        private const int WaitSeconds = 120;

        public RomdiskProgressViewModel(string ipswPath, AdvanceGuideView guideView, ProgressWindow window)
        {
            _ipswPath = ipswPath;
            _guideView = guideView;
            _window = window;
            // Started last, after the fields it reads are set.
            new Thread(BootRamdisk).Start();
        }

        private string _progressValue = "0%";
        public string ProgressValue
        {
            get { return _progressValue; }
            set { _progressValue = value; OnPropertyChanged("ProgressValue"); }
        }

        private string _tips = LanguageResManager.GetResourceValue("text_Romdisk_id_1");
        public string Tips
        {
            get { return _tips; }
            set { _tips = value; OnPropertyChanged("Tips"); }
        }

        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    _isStop = true;
                });
            }
        }

        /// <summary>
        /// DFU中的设备由固件恢复进入ramdisk，然后等待ramdisk的连接
        /// </summary>
        private unsafe void BootRamdisk()
        {
            SFTPClient sftp = null;
            try
            {
                // Without the firmware folder nothing is tried, and the end reports failure.
                if (Directory.Exists(_ipswPath))
                {
                    MainWindowViewModel mainvm = MainWindowManager.getInstence().MainWindowViewModelObj;
                    // Zero when there is no main view model or connection, which leaves restored
                    // at -1.
                    IntPtr device = mainvm != null && mainvm.connectViewModel != null ? mainvm.connectViewModel.DeviceIntPrt : IntPtr.Zero;
                    long restored = -1;
                    if (device != IntPtr.Zero)
                    {
                        // the boot options: the firmware folder
                        fixed (char* bundle = _ipswPath)
                        {
                            // The fixed block pins the path string and passes a pointer to its
                            // characters.
                            restored = RestoreIPSWBase.AMRestorePerformRecoveryModeRestore(device, bundle);
                        }
                    }
                    ProgressValue = "10%";
                    // a failed restore, or no phone in DFU mode, boots no ramdisk to wait for
                    for (int second = 0; restored == 0 && second < WaitSeconds && !_isStop && sftp == null; second++)
                    {
                        try
                        {
                            // A constructor that throws IOException means the ramdisk hasn't
                            // connected yet. Any other exception leaves the loop through the outer
                            // catch.
                            sftp = new SFTPClient();
                        }
                        catch (IOException)
                        {
                            Thread.Sleep(1000);
                            // Integer math, multiplied before divided: second 0 gives 10%, 60
                            // gives 54%, 119 gives 98%.
                            ProgressValue = (10 + second * 89 / WaitSeconds) + "%";
                        }
                    }
                    if (sftp != null)
                    {
                        ProgressValue = "100%";
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Boot ramdisk failed: " + ex.Message);
            }
            // Runs on every path, including after an exception, and goes to the UI thread because
            // it touches windows.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _window.Close();
                if (sftp != null)
                {
                    _guideView.GoToScanView(sftp);
                }
                else
                {
                    // A user stop skips the notice, but EnterDfuFailed is still called.
                    if (!_isStop)
                    {
                        CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("text_Romdisk_id_2"));
                    }
                    _guideView.EnterDfuFailed();
                }
            }));
        }
    }
}

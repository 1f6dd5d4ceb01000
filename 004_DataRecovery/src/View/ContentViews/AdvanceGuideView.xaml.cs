/*
 * Guides the user through a timed, two-stage button sequence meant to put a connected device into
 * DFU mode, then branches on whether a DFU connection was reported. A System.Timers.Timer fires
 * once a second on a thread-pool thread, so every UI change goes through
 * Application.Current.Dispatcher.Invoke. Both stages share the single timer field and the
 * timeCounts counter, and each stage replaces the timer. Flags are set from outside through
 * OnDfuConnect and OnDeviceDisconnected and are read when the second countdown ends. Success opens
 * a modal ProgressWindow, while failure resets the flags and returns to the connect view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Threading;
using DataRecovery.Utilities;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.ViewModel.Windows;
using DataRecovery.View.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using DeviceConnector;

namespace DataRecovery.View.ContentViews
{
    /// <summary>
    /// AdvanceGuideView.xaml 的交互逻辑
    /// </summary>
    public partial class AdvanceGuideView : UserControl
    {

        /// <summary>
        /// Shared by both countdown stages; a stage disposes and nulls it before the next stage
        /// assigns a new instance.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();

        public UserControl BackControl = null;

        //手动操作升级为高级模式专用：
        public bool isOpenRamdiskState = false;//是否成功进入ramdisk判断标志
        public bool isDfuComming = false;//判断dfu是否连接上了
        public bool isOperationAdvance = false;//判断当前是否处于升级过程中
        public bool isBreak = false;//判断在此过程中是否有设备断开连接

        public string ipswpath = "";
        /// <summary>
        /// Seconds left in the current stage, counted down by the Elapsed handlers: 10 in the first
        /// stage, 15 in the second.
        /// </summary>
        private int timeCounts = 10;
        public AdvanceGuideView(UserControl backControl)
        {
            InitializeComponent();
            BackControl = backControl;
        }

        /// <summary>
        /// 返回事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (BackControl != null)
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = BackControl;
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }

        #region 手动操作方式1

        /// <summary>
        /// 开始按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            CommonTool.KillExeProgress("iTunes");
            // Nothing in this class enables these two buttons again.
            startBt.IsEnabled = false;
            returnButton.IsEnabled = false;
            isOperationAdvance = true;


            FirstStep();
        }

        /// <summary>
        /// Stops any running countdown and clears the DFU and ramdisk flags; isOperationAdvance and
        /// isBreak are left as they are.
        /// </summary>
        public void StopEnterAdvance()
        {
            if (timer != null)
            {
                timer.Close();
                timer.Dispose();
                timer = null;
            }
            isOpenRamdiskState = false;
            isDfuComming = false;
        }

        #region 第一步：长按Home键十秒，然后短按Home键。

        private void FirstStep()
        {
            timeCounts = 10;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                timeText1.Visibility = Visibility.Visible;
                timeText1.Text = timeCounts.ToString();
                greenBack1.Visibility = Visibility.Visible;
            }));

            CommonTool.KillExeProgress("iTunes.exe");

            timer = new System.Timers.Timer();
            timer.Interval = 1000;

            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed1);
            timer.Start();
        }

        private void timer_Elapsed1(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The display starts at 10 and each tick shows 9 down to 1. The tenth tick, about ten
            // seconds in, hides the counter and moves on.
            timeCounts--;
            if (timeCounts <= 0)
            {
                // The timer is torn down before SecondStep assigns a new timer to the same field.
                timer.Close();
                timer.Dispose();
                timer = null;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    timeText1.Visibility = Visibility.Hidden;
                    okImage1.Visibility = Visibility.Visible;
                }));
                SecondStep();
                CommonTool.KillExeProgress("iTunes.exe");

                return;
            }
            CommonTool.KillExeProgress("iTunes.exe");

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                timeText1.Text = timeCounts.ToString();
            }));

        }

        #endregion

        #region 第二步：继续长按Home键和关机键10秒，然后只松开电源键但不松开Home键继续按15秒。

        private void SecondStep()
        {
            timeCounts = 15;
            Application.Current.Dispatcher.Invoke(new Action(() =>
             {
                 timeText2.Visibility = Visibility.Visible;
                 timeText2.Text = timeCounts.ToString();
                 greenBack2.Visibility = Visibility.Visible;
             }));

            timer = new System.Timers.Timer();
            timer.Interval = 1000;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed2);
            timer.Start();

        }

        private void timer_Elapsed2(object sender, System.Timers.ElapsedEventArgs e)
        {
            timeCounts--;
            if (timeCounts <= 0)
            {
                // isDfuComming must have been set by OnDfuConnect during the countdown, or the
                // attempt counts as failed. This handler does not stop the timer itself;
                // EnterDfuSuccess and EnterDfuFailed both dispose it.
                if (isDfuComming)
                {

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        timeText2.Visibility = Visibility.Hidden;
                        okImage2.Visibility = Visibility.Visible;
                    }));

                    // EnterDfuSuccess blocks this timer thread inside Dispatcher.Invoke until the
                    // modal window closes, so the iTunes kill below runs only afterwards.
                    EnterDfuSuccess();

                }
                else
                {
                    EnterDfuFailed();
                }
                CommonTool.KillExeProgress("iTunes.exe");
                return;
            }
            CommonTool.KillExeProgress("iTunes.exe");
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                timeText2.Text = timeCounts.ToString();
            }));

        }


        #endregion

        #region 一部青派设备进入Dfu一样可以进行高级恢复

        private void EnterDfuSuccess()
        {
            if (timer != null)
            {
                timer.Close();
                timer.Dispose();
                timer = null;
            }
            // Set before the isBreak check, so from here on OnDfuConnect no longer changes
            // isDfuComming, even after a disconnect.
            isOpenRamdiskState = true;
            if (isBreak)    //如果在操作过程中有设备断开
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressWindow romdiskWin = new ProgressWindow();
                // The view model receives this view and ipswpath, which stays empty unless set
                // from outside.
                RomdiskProgressViewModel vmobj = new RomdiskProgressViewModel(this.ipswpath, this, romdiskWin);
                romdiskWin.DataContext = vmobj;
                romdiskWin.Owner = MainWindowManager.getInstence().MainWindowObject;
                romdiskWin.ShowDialog();
            }));
        }

        /// <summary>
        /// Clears all progress flags and, when no disconnect was reported, returns the main window
        /// to the connect view.
        /// </summary>
        public void EnterDfuFailed()
        {
            if (timer != null)
            {
                timer.Close();
                timer.Dispose();
                timer = null;
            }
            isOpenRamdiskState = false;
            #region 手动操作问题修改
            isDfuComming = false;
            isOperationAdvance = false;
            #endregion
            if (isBreak)    //如果在操作过程中有设备断开
            {
                return;
            }

            MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            GC.Collect();

        }
        /// <summary>
        /// Does nothing when sftp is null. Otherwise it builds an Advance-mode ScanView whose back
        /// target is the connect view, binds it to a ScanViewModel that gets the SFTP client, and
        /// shows it; Dispatcher.Invoke lets this be called from a non-UI thread.
        /// </summary>
        public void GoToScanView(SFTPClient sftp)
        {
            if (sftp != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ScanView scanView = new ScanView(RecoverType.Advance, MainWindowManager.getInstence().MainWindowViewModelObj.connectView);
                    ScanViewModel detailvm = new ScanViewModel(scanView.ButtonModelList, RecoverType.Advance, sftp, scanView);
                    scanView.DataContext = detailvm;
                    MainWindowViewModel mwvm = MainWindowManager.getInstence().MainWindowViewModelObj;
                    mwvm.ContentView = scanView;
                }));
            }

        }
        /// <summary>
        /// Ignored once EnterDfuSuccess has set isOpenRamdiskState, so only a DFU connection seen
        /// before the second countdown ends counts.
        /// </summary>
        public void OnDfuConnect()
        {
            if (!isOpenRamdiskState)
            {
                isDfuComming = true;
            }
        }
        /// <summary>
        /// Nothing in this class sets isBreak back to false, so after one disconnect both outcomes
        /// of the countdown return early.
        /// </summary>
        public void OnDeviceDisconnected()
        {
            isBreak = true;
        }
        #endregion

        #endregion
    }
}

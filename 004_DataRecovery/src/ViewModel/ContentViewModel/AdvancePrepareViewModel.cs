/*
 * Handles the three choices on the preparation screen for recovering from a connected device:
 * scanning the device directly, entering advanced mode, or restarting the device. The scan and
 * advanced paths both replace the main window's content view through the MainWindowManager
 * singleton and record the recovery type there. The restart path is modal. A confirmation dialog
 * comes first, then a loading dialog whose LoadingEvent issues the restart. That dialog closes
 * only when DeviceListener reports a device reconnecting with the serial number captured just
 * before the restart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DeviceConnector;
using DataRecovery.Ipsw;
using DataRecovery.Utilities;
using DataRecovery.View.ContentViews;
using DataRecovery.View.Windows;
using System.IO;
namespace DataRecovery.ViewModel.ContentViewModel
{
    public class AdvancePrepareViewModel : ViewModelBase
    {
        public AdvancePrepareViewModel(UserControl control, IpswInfo ipswInfo, iDevice idevice)
            : base()
        {
            this.ipswInfo = ipswInfo;
            this.sourceControl = control;
            this.idevice = idevice;
        }

        #region  Fields

        /// <summary>
        /// Passed on to AdvanceGuideView and ScanView as their source control when this model
        /// navigates away.
        /// </summary>
        private UserControl sourceControl;
        private IpswInfo ipswInfo;
        /// <summary>
        /// RestartDevice and its handlers use this device from the constructor, whereas
        /// EnterAdvance and StartScan read the current device from the main window model.
        /// </summary>
        private iDevice idevice;
        /// <summary>
        /// Serial number taken just before the restart; CloseLoadingWindow matches reconnecting
        /// devices against it.
        /// </summary>
        private String _deviceSN = "";
        private LoadingWindow _loadingWindow;
        private string _recoverDeviceTitle;
        private ICommand _startScanCommand;
        private ICommand _enterAdvanceCommand;
        private ICommand _restartCommand;
        #endregion

        #region Define Properties

        public string RecoverDeviceTitle
        {
            get { return _recoverDeviceTitle; }
            set { _recoverDeviceTitle = value; OnPropertyChanged("RecoverDeviceTitle"); }
        }

        public ICommand StartScanCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand that calls StartScan; the
                // other two commands follow the same pattern.
                return new RelayCommand((param) =>
                {
                    StartScan();
                });
            }
            set
            {
                _startScanCommand = value;
                this.OnPropertyChanged("StartScanCommand");
            }
        }

        public ICommand EnterAdvanceCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    EnterAdvance();
                });
            }
            set
            {
                _enterAdvanceCommand = value;
                this.OnPropertyChanged("EnterAdvanceCommand");
            }
        }

        public ICommand RestartCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    RestartDevice();
                });
            }
            set
            {
                _restartCommand = value;
                this.OnPropertyChanged("RestartCommand");
            }
        }
        #endregion

        #region Define Methods

        /// <summary>
        /// Nothing happens unless both the main window model and its current device exist. The
        /// advanced guide opens only when ipswInfo.FileDirectory names an existing directory.
        /// Otherwise the firmware download dialog is offered if the internet is reachable, and a
        /// notice is shown if it is not.
        /// </summary>
        private void EnterAdvance()
        {
            MainWindowViewModel mainvm = MainWindowManager.getInstence().MainWindowViewModelObj;
            if (mainvm != null)
            {
                var currentDevice = mainvm.idevice;
                if (currentDevice != null)
                {
                    // The title is set before any branch, so it changes even when no navigation
                    // follows.
                    RecoverDeviceTitle = String.Format(LanguageResManager.GetResourceValue("text_Advance_id_8"), currentDevice.DeviceInfo.DeviceName);
                    if (!string.IsNullOrEmpty(ipswInfo.FileDirectory) && Directory.Exists(ipswInfo.FileDirectory))
                    {
                        AdvanceGuideView agview = new AdvanceGuideView(sourceControl);
                        agview.ipswpath = ipswInfo.FileDirectory;
                        MainWindowViewModel mainvm1 = MainWindowManager.getInstence().MainWindowViewModelObj;
                        // Assigning ContentView swaps the page shown in the main window, and
                        // recoverType is set to Advance along with it.
                        mainvm1.ContentView = agview;
                        mainvm1.recoverType = RecoverType.Advance;
                    }
                    else if (CommonTool.IsConnectedToInternet())
                    {
                        DownLoadIpswWindow window = new DownLoadIpswWindow(ipswInfo);
                        window.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
                        // ShowDialog blocks until the download window closes, and the directory is
                        // not checked again afterwards, so reaching the guide takes another run of
                        // the command.
                        window.ShowDialog();
                    }
                    else
                    {
                        CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("button_DownloadIpswWindow_id_3"));
                    }
                }
            }
        }

        /// <summary>
        /// If BackupHelper reports that the device's backups are encrypted, a notice is shown and
        /// nothing else happens. Otherwise a Device-mode ScanView becomes the main content. Its
        /// ScanViewModel is built from the view's own button list and set as DataContext before the
        /// swap.
        /// </summary>
        private void StartScan()
        {
            iDevice currentDevice = MainWindowManager.getInstence().MainWindowViewModelObj.idevice;
            if (DataCenter.Backup.BackupHelper.CheckDeviceBackUpEncryption(currentDevice))
            {
                //show encrypt tip window
                CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("text_BackupFolder_id_7"));
            }
            else
            {
                //go to doscanning window
                ScanView scanview = new ScanView(RecoverType.Device, sourceControl);
                ScanViewModel svm = new ScanViewModel(scanview.ButtonModelList, RecoverType.Device, scanview);
                scanview.DataContext = svm;
                MainWindowViewModel mainvm = MainWindowManager.getInstence().MainWindowViewModelObj;
                mainvm.ContentView = scanview;
                mainvm.recoverType = RecoverType.Device;
            }
        }

        /// <summary>
        /// Only an OK result on the OkCancel notice naming the device opens the loading window.
        /// Both dialogs are modal and owned by the main window, so this call returns only after the
        /// loading window has closed.
        /// </summary>
        private void RestartDevice()
        {
            MainWindowManager mainmanager = MainWindowManager.getInstence();
            String devicename = idevice.DeviceInfo.DeviceName;
            String msg1 = string.Format(LanguageResManager.GetResourceValue("text_Common_id_17"), devicename);
            NoticeWindow noticeWindow = new NoticeWindow(NoticeWindowType.OkCancel, msg1);
            noticeWindow.Owner = (Window)mainmanager.MainWindowObject;
            noticeWindow.ShowDialog();
            if (noticeWindow.Result.Value)
            {
                msg1 = LanguageResManager.GetResourceValue("text_Common_id_16");
                _loadingWindow = new LoadingWindow(msg1);
                _loadingWindow.Owner = (Window)mainmanager.MainWindowObject;
                // The handler must be attached before ShowDialog, because ShowDialog does not
                // return until the window is closed.
                _loadingWindow.LoadingEvent += new LoadingWindow.LoadingEventHandler(loadingWindow_LoadingEvent);
                _loadingWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Subscribing to DeviceListener.Connected before the restart is sent ensures a quick
        /// reconnection is not missed. The restart and closing that connection run only when
        /// InitRestartDeviceSpringBoard returns true.
        /// </summary>
        void loadingWindow_LoadingEvent()
        {
            this._deviceSN = idevice.DeviceInfo.SerialNumber;
            // the phone's reconnection after the restart closes the window
            DeviceListener.Connected += OnRestartedDeviceConnected;
            if (idevice.InitRestartDeviceSpringBoard())
            {
                idevice.RestartUserDevice();
                idevice.CloseRestartDeviceconnect();
            }
        }

        void OnRestartedDeviceConnected(object sender, EventArgs e)
        {
            CloseLoadingWindow(((iDevice)sender).SerialNumber);
        }

        /// <summary>
        /// Dispatcher.Invoke runs the check on the UI thread, whichever thread raised the
        /// connection event. A device with a different serial number is ignored, which leaves the
        /// loading window open and the subscription in place.
        /// </summary>
        public void CloseLoadingWindow(string deviceSN)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (deviceSN == this._deviceSN)
                    {
                        DeviceListener.Connected -= OnRestartedDeviceConnected;
                        // Removing the handler with a new delegate instance works because
                        // delegates compare equal when they refer to the same method on the same
                        // target.
                        _loadingWindow.LoadingEvent -= new LoadingWindow.LoadingEventHandler(loadingWindow_LoadingEvent);
                        _loadingWindow.Close();
                    }
                })); 
        }
        #endregion
    }
}

/*
 * Acts as the main window's view model: it owns the connect view and its view model, decides which
 * UserControl fills the content area, and turns device listener callbacks into state changes,
 * public events and notice dialogs. MonitorMethod must run first. It checks the mobile device DLL
 * next to the executable, fills the shared Configure singleton, and verifies the driver components
 * through registry paths and file signatures. Only then does it subscribe the handlers and start
 * listening. Failures are recorded as flags on the MainWindowManager singleton, and
 * OpenErrorMessage later shows one notice for each set flag and clears it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DataRecovery.Utilities;
using DataRecovery.View.ContentViews;
using DataRecovery.ViewModel.ContentViewModel;
using DeviceConnector;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace DataRecovery.ViewModel
{
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the last normal-mode device reported as connected. OnDeviceConnected stores it
        /// before the version check, so a rejected device is stored too. OnDeviceDisconnected
        /// clears it only when the serial numbers match.
        /// </summary>
        public iDevice idevice;

        public bool isConnection;

        /// <summary>
        /// Read by the failure handlers: when true, they show notices at once through
        /// OpenErrorMessage. When false, OnDeviceConnected's unsupported-version path raises
        /// DeviceConnectionErrorEvent instead. The two listener failure handlers raise that event
        /// in either case.
        /// </summary>
        public bool isLoaded;

        /// <summary>
        /// Read by OnDeviceDisconnected: only Device and Advance make it switch the content back to
        /// the connect view.
        /// </summary>
        public RecoverType recoverType = RecoverType.Device;

        public delegate void DeviceConnectionHandler();

        public delegate void DeviceConnectionSuccessHandler();

        public delegate void DeviceConnectionErrorHandler();

        /// <summary>
        /// Raised when the listener reports a connection attempt in progress, just before the
        /// connect view model shows its connecting message.
        /// </summary>
        public event DeviceConnectionHandler DeviceConnectionEvent;

        /// <summary>
        /// Raised for a supported normal-mode connection, a ramdisk connection, a DFU connection
        /// and recovery-mode entry.
        /// </summary>
        public event DeviceConnectionSuccessHandler DeviceConnectionSuccessEvent;

        /// <summary>
        /// Raised when OnDeviceConnected gets a null sender, a sender that is not an iDevice, or a
        /// device not in normal mode. Also raised for an unsupported version while isLoaded is
        /// false, and from both listener failure handlers.
        /// </summary>
        public event DeviceConnectionErrorHandler DeviceConnectionErrorEvent;

        #region propertys

        private UserControl _contentView;

        /// <summary>
        /// The setter raises PropertyChanged so the bound content area swaps to the new
        /// UserControl. Several handlers set it back to connectView after a disconnect.
        /// </summary>
        public UserControl ContentView
        {
            get { return _contentView; }
            set
            {
                _contentView = value;
                this.OnPropertyChanged("ContentView");
            }
        }

        /// <summary>
        /// Created once in the constructor and reused as the connect screen, so every switch back
        /// shows the same instance with the same view model.
        /// </summary>
        public ConnectView connectView;
        public ConnectViewModel connectViewModel;

        #endregion

        #region Register

        private Visibility _registerVisiable;

        public Visibility RegisterVisiable
        {
            get { return _registerVisiable; }
            set
            {
                _registerVisiable = value;
                this.OnPropertyChanged("RegisterVisiable");
            }
        }

        private ICommand _registerCommand;

        /// <summary>
        /// Each read builds a new RelayCommand that runs RegisterMethod.
        /// </summary>
        public ICommand RegisterCommand
        {
            get
            {
                return new RelayCommand(
                    param => RegisterMethod());
            }
            set
            {
                this._registerCommand = value;
            }
        }

        /// <summary>
        /// Builds and shows the register window inside Dispatcher.Invoke, so the window is created
        /// on the UI thread. ShowDialog blocks until the window closes, and Invoke waits for that
        /// as well.
        /// </summary>
        private void RegisterMethod()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var registerVM = new ViewModel.Windows.RegisterViewModel();
                var registerView = new View.Windows.RegisterWindow();
                registerView.DataContext = registerVM;
                DataRecovery.View.MainWindow mainWin = MainWindowManager.getInstence().MainWindowObject;
                // Owner is set only when the manager holds a main window, which CenterOwner then
                // uses to position the dialog.
                if (mainWin != null)
                {
                    registerView.Owner = mainWin;
                }

                registerView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                registerView.ShowDialog();
            }));
        }
        #endregion


        /// <summary>
        /// Pairs connectView with connectViewModel as its DataContext and shows it first.
        /// OnDeviceDisconnected later reads the view model back through this same DataContext.
        /// </summary>
        public MainWindowViewModel()
        {
            this.connectView = new ConnectView();
            this.connectViewModel = new ConnectViewModel();
            this.connectView.DataContext = this.connectViewModel;
            this.ContentView = this.connectView;
        }

        /// <summary>
        /// Returns false only when the DLL is missing next to the executable. When the DLL is
        /// present, it returns true and only records in Configure.IsFullDll whether GetNameOfSigner
        /// matched the signer name, so a signer mismatch does not fail this check.
        /// </summary>
        private bool CheckMobileDll()
        {
            LogMessager.WriteInfo("Start Check Mobile Dll.");
            bool result = true;
            string strRootPath = CommonTool.GetStartupPath();
            string iTunesMobileDevicedll = Path.Combine(strRootPath, "iTunesMobileDevice.dll");
            Configure configure = DeviceConnector.Configure.getInstence();
            if (!string.IsNullOrEmpty(iTunesMobileDevicedll) && File.Exists(iTunesMobileDevicedll))
            {
                bool isApleInc = Tools.GetNameOfSigner(iTunesMobileDevicedll, "Apple Inc");
                if (isApleInc)
                {
                    configure.IsFullDll = true;
                }
                else
                {
                    configure.IsFullDll = false;
                }
            }
            else
            {
                result = false;
                LogMessager.WriteInfo("important Component is missing.");
            }

            // When the file is missing, IsFullDll is not assigned here, so this logs whatever
            // value Configure already held.
            LogMessager.WriteInfo("Full Dll:" + configure.IsFullDll);
            return result;
        }

        /// <summary>
        /// Runs the setup steps in a fixed order and stops at the first failure, leaving a flag on
        /// MainWindowManager. A missing DLL sets ReInstal and skips configuration. A failed driver
        /// check sets HasDrivers to false. In both cases no listener handlers are attached and
        /// listening never starts.
        /// </summary>
        public void MonitorMethod()
        {
            MainWindowManager mgr = MainWindowManager.getInstence();
            if (!this.CheckMobileDll())
            {
                mgr.ReInstal = true;
                return;
            }
            // Configure has to be filled before ListenForEvents receives it below, including the
            // ErrorLogPath chosen here.
            this.InitConfigure();

            // HasDrivers records the driver check result: false when verification fails, true
            // when it passes.
            if (!this.VerifyIsiTunesDriverInstall())
            {
                mgr.HasDrivers = false;
                return;
            }
            else
            {
                // The named process is ended only when the driver check passed, before any handler
                // is attached.
                CommonTool.KillExeProgress("iTunes");
                mgr.HasDrivers = true;
            }

            // Handlers are added with +=. Calling MonitorMethod a second time would attach each
            // one again, and every listener event would then run its handler twice.
            DeviceListener.ConnectingEvent += this.OnConnectingEvent;
            DeviceListener.Connected += this.OnDeviceConnected;
            DeviceListener.Disconnected += this.OnDeviceDisconnected;
            DeviceListener.RamdiskConnect += this.OnRamdiskConnect;
            DeviceListener.RamdiskDisconnect += this.OnRamdiskDisconnect;
            DeviceListener.DfuConnect += this.OnDfuConnect;
            DeviceListener.DfuDisconnect += this.OnDfuDisconnect;
            DeviceListener.RecoveryModeEnter += this.OnRecoveryModeEnter;
            DeviceListener.RecoveryModeLeave += this.OnRecoveryModeLeave;
            DeviceListener.ConnectFailedEvent += this.OnConnectFailed;
            DeviceListener.StartListenFailedEvent += (this.OnStartListenFailed);
            LogMessager.WriteInfo("Start Device Listener.");
            // Starts listening with the same Configure singleton that CheckMobileDll and
            // InitConfigure filled.
            DeviceListener.ListenForEvents(DeviceConnector.Configure.getInstence());

        }

        /// <summary>
        /// Writes fixed support limits into the shared Configure and turns off jailbreak and wifi
        /// support. It then picks the log file path under the application data folder and stores it
        /// as ErrorLogPath.
        /// </summary>
        void InitConfigure()
        {
            DeviceConnector.Configure config = DeviceConnector.Configure.getInstence();
            config.iTunesSupportMaxVersion = "11.2.9.0";
            config.iOSSupportMaxVersion = "7.2.9";
            config.IsSupportJailbreak = false;
            config.IsSupportWifi = false;
            string path = ToolsBag.Tool.Tools.GetAPPDATAPath();
            string path2 = System.IO.Path.Combine(path, "ErrorLog");
            // Creates the ErrorLog folder on first use so the log file can be placed in it.
            if (!System.IO.Directory.Exists(path2))
            {
                System.IO.Directory.CreateDirectory(path2);
            }
            path2 = System.IO.Path.Combine(path2, "imobiledevice.log");
            // Deletes the previous log so each run starts with a new file. If the delete throws,
            // for example because the file is held open, the catch switches to a new name instead:
            // imobiledevice_ followed by the 14-digit local time down to the second.
            if (System.IO.File.Exists(path2))
            {
                try
                {
                    System.IO.File.Delete(path2);
                }
                catch
                {
                    path2 = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path2), string.Format("imobiledevice_{0}.log", System.DateTime.Now.ToString("yyyyMMddHHmmss")));
                }
            }
            LogMessager.WriteInfo("ErrorLog Path:" + path2);
            config.ErrorLogPath = path2;
        }

        // DeviceListener.ConnectingEvent
        private void OnConnectingEvent(object sender, EventArgs e)
        {
            // Raises the public event first, then shows the connecting message. Neither step is
            // marshalled onto the dispatcher here.
            if (this.DeviceConnectionEvent != null)
            {
                this.DeviceConnectionEvent();
            }
            if (this.connectViewModel != null)
            {
                this.connectViewModel.ConnectingMsg();
            }
        }

        // DeviceListener.Connected
        private void OnDeviceConnected(object sender, EventArgs e)
        {
            // Only a non-null iDevice in normal mode goes on. Every other sender raises
            // DeviceConnectionErrorEvent and leaves idevice unchanged.
            if (sender != null)
            {
                iDevice dev = sender as iDevice;
                if (dev != null && dev.ConnectType == ConnetTypeEnum.Normal)
                {
                    this.idevice = dev;
                    string strVersion = idevice.DeviceInfo.Version;
                    // An old major version sets IsSupportDevice, which OpenErrorMessage turns into
                    // the unsupported-device notice. The connection is then closed, and the method
                    // returns before the success event or any connect-screen update.
                    if (this.CheckDeviceNewIos(strVersion))
                    {
                        MainWindowManager mgr = MainWindowManager.getInstence();
                        string strProductVersion = LanguageResManager.GetResourceValue("Product_Version");
                        LogMessager.WriteInfo("Product Version:" + strProductVersion);
                        mgr.IsSupportDevice = true;
                        // With isLoaded true the notice shows now. Otherwise only the error event
                        // is raised, and the IsSupportDevice flag stays set until some later
                        // OpenErrorMessage call clears it.
                        if (this.isLoaded)
                        {
                            this.OpenErrorMessage();
                        }
                        else if (this.DeviceConnectionErrorEvent != null)
                        {
                            this.DeviceConnectionErrorEvent();
                        }
                        DeviceListener.CloseConnection(dev);
                        return;
                    }

                    if (this.DeviceConnectionSuccessEvent != null)
                    {
                        this.DeviceConnectionSuccessEvent();
                    }
                    if (this.connectViewModel != null)
                    {
                        // ConnectComplete gets the device and the Normal state, and the state is
                        // then set again through SetConnectDeviceState. The prefs manager step
                        // runs only when connectViewModel exists.
                        this.connectViewModel.ConnectComplete(this.idevice,
                                             DeviceState.Normal);
                        this.connectViewModel.SetConnectDeviceState(DeviceState.Normal);
                        DataRecovery.Utilities.iTunesPrefsManage mgr = DataRecovery.Utilities.iTunesPrefsManage.CreateInstence();
                        mgr.iTunesNoResponseConnection(idevice);
                    }
                }
                else
                {
                    if (this.DeviceConnectionErrorEvent != null)
                    {
                        this.DeviceConnectionErrorEvent();
                    }
                }
            }
            else
            {
                if (this.DeviceConnectionErrorEvent != null)
                {
                    this.DeviceConnectionErrorEvent();
                }
            }
        }

        private bool CheckDeviceNewIos(string version)
        {
            // A null or empty version counts as no match, so the device is accepted as supported.
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }
            // A major version of 1, 2 or 3 counts as a match: "3.1" returns true, "10.3.1" and
            // "7.1.2" return false. A match rejects the device as unsupported.
            string major = version.Split('.')[0];
            if (major == "1" || major == "2" || major == "3")
            {
                return true;
            }
            return false;
        }

        // DeviceListener.Disconnected
        private void OnDeviceDisconnected(object sender, EventArgs e)
        {
            // Nothing happens until a normal device has been stored. Only a sender whose serial
            // number equals the stored one is handled, so disconnects of other devices leave all
            // state alone.
            if (this.idevice != null && sender != null)
            {
                iDevice dev = sender as iDevice;
                if (dev.SerialNumber == this.idevice.SerialNumber)
                {
                    // The stored device is cleared before the dispatcher work, so callbacks
                    // arriving later find no device.
                    this.idevice = null;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (this.connectView != null)
                                    {
                                        ConnectViewModel model
                                            = this.connectView.DataContext as ConnectViewModel;
                                        if (model != null)
                                        {
                                            model.DisConnect();
                                        }
                                        // The screen stays as it is only while an advance
                                        // operation is running with neither ramdisk nor DFU
                                        // pending. In every other case the advance guide is told
                                        // about the disconnect, and the content may switch back.
                                        bool isViewChange = true;
                                        if (this.ContentView is AdvanceGuideView)
                                        {
                                            var adv = this.ContentView as AdvanceGuideView;
                                            if (adv.isOperationAdvance && !adv.isOpenRamdiskState && !adv.isDfuComming)
                                            {
                                                isViewChange = false;
                                            }
                                            else
                                            {
                                                adv.OnDeviceDisconnected();
                                            }
                                        }
                                        if (isViewChange)
                                        {
                                            // Only the Device and Advance recovery types return to
                                            // the connect view; for other types the current screen
                                            // remains.
                                            if (this.recoverType == RecoverType.Device
                                                || this.recoverType == RecoverType.Advance)
                                            {
                                                if (this.ContentView is ScanView)
                                                {
                                                    var scan = this.ContentView as ScanView;
                                                    var vm = scan.DataContext as ScanViewModel;
                                                    // A scan that is still analysing is flagged with
                                                    // Isbreak before its view is replaced by the connect
                                                    // view.
                                                    if (vm != null && vm.IsAnalysising)
                                                    {
                                                        vm.Isbreak = true;
                                                    }
                                                }
                                                this.ContentView = this.connectView;
                                            }
                                        }
                                    }
                                }));
                    // Invoke is synchronous, so this full garbage collection runs after the
                    // dispatcher work has finished.
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Maps the listener's message ID to one manager flag: error_001 sets ReInstaliTunes,
        /// error_002 sets IsDownFull, and any other ID, null included, sets IsUnkownError.
        /// </summary>
        private void OnStartListenFailed(string msgID)
        {
            MainWindowManager mgr = MainWindowManager.getInstence();
            if (msgID == "error_001")
            {
                mgr.ReInstaliTunes = true;
            }
            else if (msgID == "error_002")
            {
                mgr.IsDownFull = true;
            }
            else
            {
                mgr.IsUnkownError = true;
            }

            // The error event below is raised even when the notice was already shown, so
            // subscribers hear about every listener failure.
            if (this.isLoaded)
            {
                this.OpenErrorMessage();
            }
            if (this.DeviceConnectionErrorEvent != null)
            {
                this.DeviceConnectionErrorEvent();
            }
        }

        /// <summary>
        /// Only the exact ID Message_Ex_NeedInputPasscode sets IsInputPassWord. Any other ID sets
        /// IsConnectFailed, and each flag later selects its own notice text in OpenErrorMessage.
        /// </summary>
        private void OnConnectFailed(string msgID)
        {
            MainWindowManager mgr = MainWindowManager.getInstence();
            if (msgID == "Message_Ex_NeedInputPasscode")
            {
                mgr.IsInputPassWord = true;
            }
            else
            {
                mgr.IsConnectFailed = true;
            }
            if (this.isLoaded)
            {
                this.OpenErrorMessage();
            }
            if (this.DeviceConnectionErrorEvent != null)
            {
                this.DeviceConnectionErrorEvent();
            }
        }

        // DeviceListener.RamdiskConnect
        private void OnRamdiskConnect(object sender, EventArgs e)
        {
            // Moves the connect screen to the Advance state before raising the success event.
            if (this.connectViewModel != null)
            {
                this.connectViewModel.SetConnectDeviceState(DeviceState.Advance);
            }
            if (this.DeviceConnectionSuccessEvent != null)
            {
                this.DeviceConnectionSuccessEvent();
            }
        }


        // DeviceListener.RamdiskDisconnect
        private void OnRamdiskDisconnect(object sender, EventArgs e)
        {
            // The connect view model is reset in every case. The content switch and the notice
            // happen only when neither the advance guide nor the connect view is showing.
            if (connectViewModel != null)
            {
                connectViewModel.DisConnect();
            }
            if (this.ContentView is AdvanceGuideView)
            {
                return;
            }
            if (this.ContentView is ConnectView)
            {
                return;
            }

            // The inner Invoke is made from the UI thread. Dispatcher.Invoke on the owning thread
            // runs the action at once, so the notice appears right after the content switch.
            Dispatcher dis = System.Windows.Application.Current.Dispatcher;
            dis.Invoke((System.Action)(() =>
            {
                this.ContentView = this.connectView;
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CommonTool.PopNoticeWindow(LanguageResManager.GetResourceValue("text_ConnectView_id_12"));
                }));
            }));
        }

        // DeviceListener.DfuConnect
        private void OnDfuConnect(object sender, EventArgs e)
        {
            if (this.connectViewModel != null)
            {
                this.connectViewModel.SetConnectDeviceState(DeviceState.DFU);
            }
            if (this.DeviceConnectionSuccessEvent != null)
            {
                this.DeviceConnectionSuccessEvent();
            }
            // DFU arrival is forwarded to the advance guide only when it is the current content.
            // Other screens get only the state change and the success event.
            if (this.ContentView is AdvanceGuideView)
            {
                AdvanceGuideView agv = this.ContentView as AdvanceGuideView;
                if (agv != null)
                {
                    agv.OnDfuConnect();
                }
            }
        }

        // DeviceListener.DfuDisconnect
        private void OnDfuDisconnect(object sender, EventArgs e)
        {
            if (this.connectViewModel != null)
            {
                this.connectViewModel.DisConnect();
            }
        }

        // DeviceListener.RecoveryModeEnter
        private void OnRecoveryModeEnter(object sender, EventArgs e)
        {
            // Recovery mode reports a raw IntPtr as sender rather than an iDevice. The pointer is
            // stored on the connect view model before the state changes. A sender that is not an
            // IntPtr skips both steps, yet the success event is still raised.
            if (this.connectViewModel != null && sender != null && sender is IntPtr)
            {
                IntPtr ptr = (IntPtr)sender;
                this.connectViewModel.DeviceIntPrt = ptr;
                this.connectViewModel.SetConnectDeviceState(DeviceState.Recovery);
            }
            if (this.DeviceConnectionSuccessEvent != null)
            {
                this.DeviceConnectionSuccessEvent();
            }
        }

        // DeviceListener.RecoveryModeLeave
        private void OnRecoveryModeLeave(object sender, EventArgs e)
        {
            // Leaving recovery mode only resets the connect view model. ContentView and the stored
            // pointer are not touched here.
            if (this.connectViewModel != null)
            {
                this.connectViewModel.DisConnect();
            }
        }

        public void OpenErrorMessage()
        {
            // With no WPF application the method returns without clearing anything, so all flags
            // stay set.
            if (Application.Current == null)
            {
                return;
            }
            // Checks each manager flag in a fixed order. Every set flag puts the connect screen
            // into its error state, is cleared before its dialog opens, and shows its own notice.
            // Several flags set together therefore give several dialogs in a row.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MainWindowManager mgr = MainWindowManager.getInstence();
                if (mgr.ReInstal)
                {
                    this.connectViewModel.ConnectionError();
                    mgr.ReInstal = false;
                    string message = LanguageResManager.GetResourceValue("text_NoticeWindow_id_6");
                    CommonTool.PopNoticeWindow(message);
                }
                if (mgr.ReInstaliTunes)
                {
                    this.connectViewModel.ConnectionError();
                    mgr.ReInstaliTunes = false;
                    string message = LanguageResManager.GetResourceValue("text_NoticeWindow_id_7");
                    CommonTool.PopNoticeWindow(message);
                }
                if (mgr.IsDownFull)
                {
                    this.connectViewModel.ConnectionError();
                    mgr.IsDownFull = false;
                    string title = LanguageResManager.GetResourceValue("WindowTitle_pro");
                    string message = string.Format(LanguageResManager.GetResourceValue("text_NoticeWindow_id_9"), title);

                    // The title resource fills the message's format placeholder, and the download
                    // page opens only when the user confirms.
                    if (CommonTool.PopConfirmWindow(message))
                    {
                        string strUrl = LanguageResManager.GetResourceValue("Full_Url");
                        CommonTool.OpenWebPage(strUrl);
                    }
                }
                if (mgr.IsUnkownError)
                {
                    this.connectViewModel.ConnectionError();
                    mgr.IsUnkownError = false;
                    string message = LanguageResManager.GetResourceValue("text_NoticeWindow_id_8");
                    CommonTool.PopNoticeWindow(message);
                }
                if (mgr.IsInputPassWord)
                {
                    this.connectViewModel.ConnectionError();
                    mgr.IsInputPassWord = false;
                    string message = LanguageResManager.GetResourceValue("text_ConnectView_id_10");
                    CommonTool.PopNoticeWindow(message);
                }
                if (mgr.IsConnectFailed)
                {
                    this.connectViewModel.ConnectionError();
                    mgr.IsConnectFailed = false;
                    string message = LanguageResManager.GetResourceValue("text_NoticeWindow_id_4");
                    CommonTool.PopNoticeWindow(message);
                }
                if (mgr.IsSupportDevice)
                {
                    this.connectViewModel.ConnectionError();
                    mgr.IsSupportDevice = false;
                    string message = LanguageResManager.GetResourceValue("text_ConnectView_id_11");
                    CommonTool.PopNoticeWindow(message);
                }
            }));
        }

        /// <summary>
        /// Passes only when all of these hold: CoreFoundation.dll exists in the registered support
        /// folder, both shared registry DLL values are non-empty, the AirTrafficHost file exists,
        /// and all three files pass GetNameOfSigner with the same company name. Each stage runs
        /// only while result is still true.
        /// </summary>
        private bool VerifyIsiTunesDriverInstall()
        {
            ToolsBag.SysLog.LogMessager.WriteInfo("-------Verify Is iTunes Driver Install--------");
            bool result = false;
            string coreFoundationDll = "";
            string airTrafficHostDLL = "";
            string iTunesMobileDeviceDLL = "";
            string installPath1 = ReadRegisterLocalMachineValue(@"SOFTWARE\Apple Inc.\Apple Application Support", "InstallDir");
            if (!string.IsNullOrEmpty(installPath1))
            {
                coreFoundationDll = System.IO.Path.Combine(installPath1, "CoreFoundation.dll");
                if (System.IO.File.Exists(coreFoundationDll))
                {
                    result = true;
                }
            }
            if (result)
            {
                iTunesMobileDeviceDLL = ReadRegisterLocalMachineValue(@"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", "iTunesMobileDeviceDLL");
                if (!string.IsNullOrEmpty(iTunesMobileDeviceDLL))
                {
                    if (System.IO.File.Exists(iTunesMobileDeviceDLL))
                    {
                        result = true;
                    }
                    if (result)
                    {
                        airTrafficHostDLL = ReadRegisterLocalMachineValue(@"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", "AirTrafficHostDLL");
                        if (!string.IsNullOrEmpty(airTrafficHostDLL))
                        {
                            if (System.IO.File.Exists(airTrafficHostDLL))
                            {
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
            // Signatures are checked in the order CoreFoundation, AirTrafficHost, then the mobile
            // device DLL. Each check is guarded by result, so checking stops at the first
            // mismatch.
            if (result)
            {
                string companyName = "Apple Inc.";
                if (ToolsBag.Tool.Tools.GetNameOfSigner(coreFoundationDll, companyName))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
                if (result)
                {
                    if (ToolsBag.Tool.Tools.GetNameOfSigner(airTrafficHostDLL, companyName))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                if (result)
                {
                    if (ToolsBag.Tool.Tools.GetNameOfSigner(iTunesMobileDeviceDLL, companyName))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            ToolsBag.SysLog.LogMessager.WriteInfo("Verify iTunes Driver Result:" + result);
            return result;
        }

        /// <summary>
        /// Reads a value under the local machine registry hive through Register. A missing subkey,
        /// a missing value or a null value all return an empty string, and the callers treat that
        /// as not installed. Any other value is returned through ToString.
        /// </summary>
        private string ReadRegisterLocalMachineValue(string RegisterPath, string KeyName)
        {
            string KeyValue = "";
            Register reg = new Register(RegisterPath, RegDomain.LocalMachine);
            if (reg.IsSubKeyExist() && reg.IsRegeditKeyExist(KeyName))
            {
                object oValue = reg.ReadRegeditKey(KeyName);
                KeyValue = (oValue != null) ? oValue.ToString() : "";
            }
            return KeyValue;
        }
    }
}

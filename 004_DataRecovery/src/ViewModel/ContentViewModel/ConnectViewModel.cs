/*
 * Tracks the device connection state for the connect page and turns it into the localized tip text
 * the view binds to. Every state change goes through SetConnectDeviceState, which stores the state
 * and refreshes DeviceTip. DisConnect also clears the name and handle. ConnectComplete records the
 * device and looks up firmware info for its model. Then, on the UI thread, it swaps the main
 * content to the advanced prepare view, but only while the connect view is still showing.
 */
using System;
using System.Windows;
using DataRecovery.Ipsw;
using DataRecovery.Utilities;
using DataRecovery.View.ContentViews;
using DeviceConnector;

namespace DataRecovery.ViewModel.ContentViewModel
{
    /// <summary>
    /// 设备的连接状态
    /// </summary>
    public enum DeviceState
    {
        None,
        Connecting,
        Normal,
        Advance,
        DFU,
        Recovery,
        Error
    }

    /// <summary>
    /// 连接界面的ViewModel：按连接状态显示提示；正常连接后打开恢复准备界面
    /// </summary>
    public class ConnectViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts at None, so a new view model shows the not-connected tip.
        /// </summary>
        private DeviceState _deviceState = DeviceState.None;

        /// <summary>
        /// Read only by the Normal tip. Empty until ConnectComplete runs and again after
        /// DisConnect.
        /// </summary>
        private string _deviceName = "";

        private string _deviceTip = "";

        /// <summary>
        /// 恢复模式下设备的句柄
        /// </summary>
        public IntPtr DeviceIntPrt { get; set; }

        public DeviceState State
        {
            get { return _deviceState; }
        }

        public string DeviceTip
        {
            get { return _deviceTip; }
            // Raises the change notification on every set, so the bound text refreshes even when
            // the same text is assigned again.
            set
            {
                _deviceTip = value;
                this.OnPropertyChanged("DeviceTip");
            }
        }

        public ConnectViewModel()
        {
            // Fills DeviceTip straight away so the page never starts blank.
            SetDeviceTipMessage();
        }

        public void ConnectingMsg()
        {
            SetConnectDeviceState(DeviceState.Connecting);
        }

        public void SetConnectDeviceState(DeviceState state)
        {
            _deviceState = state;
            SetDeviceTipMessage();
        }

        public void ConnectionError()
        {
            SetConnectDeviceState(DeviceState.Error);
        }

        public void DisConnect()
        {
            _deviceName = "";
            DeviceIntPrt = IntPtr.Zero;
            SetConnectDeviceState(DeviceState.None);
        }

        /// <summary>
        /// 按当前状态和语言设置提示文字
        /// </summary>
        public void SetDeviceTipMessage()
        {
            // Each state maps to one resource string. None and any unlisted value fall to the
            // default tip.
            switch (_deviceState)
            {
                case DeviceState.Connecting:
                    DeviceTip = LanguageResManager.GetResourceValue("text_ConnectView_id_2");
                    break;
                case DeviceState.Normal:
                    // The device name fills the resource's {0} placeholder.
                    DeviceTip = string.Format(LanguageResManager.GetResourceValue("text_ConnectView_id_3"), _deviceName);
                    break;
                case DeviceState.Advance:
                    DeviceTip = LanguageResManager.GetResourceValue("text_ConnectView_id_4");
                    break;
                case DeviceState.DFU:
                    DeviceTip = LanguageResManager.GetResourceValue("text_ConnectView_id_5");
                    break;
                case DeviceState.Recovery:
                    DeviceTip = LanguageResManager.GetResourceValue("text_ConnectView_id_6");
                    break;
                case DeviceState.Error:
                    DeviceTip = LanguageResManager.GetResourceValue("text_ConnectView_id_7");
                    break;
                default:
                    DeviceTip = LanguageResManager.GetResourceValue("text_ConnectView_id_1");
                    break;
            }
        }

        /// <summary>
        /// 设备正常连接：记下设备名；主窗口正显示连接界面时换成恢复准备界面
        /// </summary>
        public void ConnectComplete(iDevice device, DeviceState state)
        {
            _deviceName = device.DeviceInfo.DeviceName;
            // The given state drives the tip. The name appears in it only for Normal.
            SetConnectDeviceState(state);
            // the firmware for the phone's model, asked of the firmware server before the view opens
            IpswInfo ipswInfo = IpswInfoHelper.GetIpswInfo(device.DeviceInfo.ProductType);
            // The firmware lookup has already run on the calling thread. Invoke then runs the page
            // switch on the UI thread and blocks the caller until it finishes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MainWindowViewModel mainViewModel = MainWindowManager.getInstence().MainWindowViewModelObj;
                // When the user has moved to another page, or no main view model is recorded, the
                // connection stays recorded but the page is not switched.
                if (mainViewModel == null || mainViewModel.ContentView != mainViewModel.connectView)
                {
                    return;
                }
                // The connect view is passed in as the page to go back to.
                AdvancedPrepareView prepareView = new AdvancedPrepareView(mainViewModel.connectView);
                prepareView.DataContext = new AdvancePrepareViewModel(mainViewModel.connectView, ipswInfo, device);
                mainViewModel.ContentView = prepareView;
                // Marks the mode as Device, since this page is reached from a connected device.
                mainViewModel.recoverType = RecoverType.Device;
            }));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LibSSH2.Sftp;
using ToolsBag.SysLog;

namespace DeviceConnector
{
    /// <summary>
    /// Watches for devices and tells of their coming and going. Connected and Disconnected send
    /// the iDevice, RecoveryModeEnter the handle of the phone in DFU mode that the restore takes;
    /// the other events send no sender. The events are raised on the listener's own thread.
    /// </summary>
    public static class DeviceListener
    {
        /// <summary>
        /// msgID is a resource key of the message to show
        /// </summary>
        public delegate void FailedEventHandler(string msgID);

        public static event EventHandler ConnectingEvent;
        public static event EventHandler Connected;
        public static event EventHandler Disconnected;
        public static event EventHandler RamdiskConnect;
        public static event EventHandler RamdiskDisconnect;
        public static event EventHandler DfuConnect;
        public static event EventHandler DfuDisconnect;
        public static event EventHandler RecoveryModeEnter;
        public static event EventHandler RecoveryModeLeave;
        public static event FailedEventHandler ConnectFailedEvent;
        public static event FailedEventHandler StartListenFailedEvent;

        private static readonly object _lock = new object();
        private static Configure _config;
        private static Thread _thread;

        /// <summary>
        /// The device that is plugged in, by its folder; its connection may be closed.
        /// </summary>
        private static readonly Dictionary<string, iDevice> _devices = new Dictionary<string, iDevice>();

        /// <summary>
        /// The folder of a plugged-in device that could not be connected, so it is tried once.
        /// </summary>
        private static string _failed;

        private static bool _ramdisk;

        /// <summary>
        /// The folder of the phone in DFU mode, or null.
        /// </summary>
        private static string _dfu;

        /// <summary>
        /// Starts listening, once; StartListenFailedEvent sends "error_001" when no driver is
        /// installed.
        /// </summary>
        public static void ListenForEvents(Configure config)
        {
            lock (_lock)
            {
                _config = config;
                if (_thread != null)
                {
                    return;
                }
                if (!StandInPhone.DriverPresent)
                {
                    LogMessager.WriteError("The device driver is not installed.");
                    if (StartListenFailedEvent != null)
                    {
                        StartListenFailedEvent("error_001");
                    }
                    return;
                }
                _thread = new Thread(Listen);
                _thread.IsBackground = true;
                _thread.Start();
            }
        }

        /// <summary>
        /// Ends the program's use of the device. It is not announced again until it has been
        /// unplugged.
        /// </summary>
        public static void CloseConnection(iDevice device)
        {
            device.Close();
        }

        private static void Listen()
        {
            while (true)
            {
                try
                {
                    CheckDevice();
                    CheckDfu();
                    CheckRamdisk();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteError("Device listener: " + ex.ToString());
                }
                Thread.Sleep(500);
            }
        }

        private static void CheckDevice()
        {
            StandInPhone phone = StandInPhone.Attached();
            foreach (iDevice gone in new List<iDevice>(_devices.Values))
            {
                if (phone == null || phone.Folder != gone.Folder)
                {
                    _devices.Remove(gone.Folder);
                    gone.Close();
                    LogMessager.WriteInfo("Device disconnected: " + gone.SerialNumber);
                    Raise(Disconnected, gone);
                }
            }
            if (phone == null)
            {
                _failed = null;
                return;
            }
            if (_devices.ContainsKey(phone.Folder) || phone.Folder == _failed)
            {
                return;
            }

            Raise(ConnectingEvent, null);
            iDevice device;
            try
            {
                device = new iDevice(phone, ConnetTypeEnum.Normal);
            }
            catch (Exception ex)
            {
                _failed = phone.Folder;
                WriteErrorLog("Device connection failed: " + ex.Message);
                if (ConnectFailedEvent != null)
                {
                    ConnectFailedEvent(ex.Message);
                }
                return;
            }
            _devices[phone.Folder] = device;
            LogMessager.WriteInfo("Device connected: " + device.SerialNumber);
            Raise(Connected, device);
        }

        /// <summary>
        /// The phone in DFU mode: RecoveryModeEnter hands on its handle, which the restore takes, and
        /// DfuConnect follows; RecoveryModeLeave and DfuDisconnect when it leaves DFU mode.
        /// </summary>
        private static void CheckDfu()
        {
            StandInPhone phone = StandInPhone.InDfu();
            string folder = phone != null ? phone.Folder : null;
            if (folder == _dfu)
            {
                return;
            }
            if (_dfu != null)
            {
                Raise(RecoveryModeLeave, null);
                Raise(DfuDisconnect, null);
            }
            _dfu = folder;
            if (phone != null)
            {
                Raise(RecoveryModeEnter, phone.DfuHandle());
                Raise(DfuConnect, null);
            }
        }

        private static void CheckRamdisk()
        {
            bool ramdisk = SftpSession.Reachable;
            if (ramdisk != _ramdisk)
            {
                _ramdisk = ramdisk;
                Raise(ramdisk ? RamdiskConnect : RamdiskDisconnect, null);
            }
        }

        private static void Raise(EventHandler handler, object sender)
        {
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        private static void WriteErrorLog(string message)
        {
            LogMessager.WriteError(message);
            string path = _config != null ? _config.ErrorLogPath : null;
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ToolsBag.Tool;

namespace DeviceConnector
{
    /// <summary>
    /// A connected device: its lockdown values and its files. Paths are the device's, from the
    /// root of the media partition, or of the app's container while AppConnection holds one open;
    /// "\" is taken for "/".
    /// </summary>
    public class iDevice : IDevice
    {
        private readonly StandInPhone _phone;
        private readonly PhoneFileService _media;
        private PhoneFileService _app;
        private bool _diagnostics;

        internal iDevice(StandInPhone phone, ConnetTypeEnum connectType)
        {
            _phone = phone;
            this.ConnectType = connectType;
            Dictionary<string, object> values = phone.CopyValues();
            if (values == null)
            {
                throw new IOException("The device's lockdown values can't be read.");
            }

            // Numbers and text as they read, true and false as "1" and "0"
            this.iDeviceProperty = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> value in values)
            {
                if (value.Value is bool)
                {
                    this.iDeviceProperty[value.Key] = (bool)value.Value ? "1" : "0";
                }
                else if (value.Value is string || value.Value is long || value.Value is double)
                {
                    this.iDeviceProperty[value.Key] = Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                }
            }
            this.SerialNumber = Value("SerialNumber");
            this.DeviceId = Value("UniqueDeviceID");
            this.ProductVersion = Value("ProductVersion");
            this.AirSync = Value("EnableWifiConnections") == "1";
            _media = phone.StartMediaService();
            this.DeviceInfo = new iDeviceInfo(this);
        }

        private string Value(string key)
        {
            string value;
            return this.iDeviceProperty.TryGetValue(key, out value) ? value : "";
        }

        internal string Folder
        {
            get { return _phone.Folder; }
        }

        public ConnetTypeEnum ConnectType { get; private set; }

        public string SerialNumber { get; private set; }

        /// <summary>
        /// The device's UDID
        /// </summary>
        public string DeviceId { get; private set; }

        public string ProductVersion { get; private set; }

        /// <summary>
        /// The device syncs over Wi-Fi
        /// </summary>
        public bool AirSync { get; private set; }

        /// <summary>
        /// The lockdown values as text
        /// </summary>
        public Dictionary<string, string> iDeviceProperty { get; private set; }

        public iDeviceInfo DeviceInfo { get; private set; }

        private PhoneFileService Files
        {
            get { return _app ?? _media; }
        }

        private static string DevicePath(string path)
        {
            return path.Replace('\\', '/');
        }

        public bool ItemExists(string path)
        {
            return this.Files.GetFileInfo(DevicePath(path)) != null;
        }

        /// <summary>
        /// The entries of a folder; an empty list when the path is no folder.
        /// </summary>
        public List<iDeviceFileInfo> GetItemsInDirectory(string path, DirectoryItems items)
        {
            List<iDeviceFileInfo> list = new List<iDeviceFileInfo>();
            string folder = DevicePath(path).TrimEnd('/');
            string[] names = this.Files.ReadDirectory(folder.Length == 0 ? "/" : folder);
            if (names == null)
            {
                return list;
            }
            foreach (string name in names)
            {
                if (name == "." || name == "..")
                {
                    continue;
                }
                iDeviceFileInfo info = GetFileInfo(folder + "/" + name);
                if (info != null && (items != DirectoryItems.RegularFiles || info.Type == FileType.File))
                {
                    list.Add(info);
                }
            }
            return list;
        }

        private iDeviceFileInfo GetFileInfo(string path)
        {
            Dictionary<string, string> info = this.Files.GetFileInfo(path);
            if (info == null)
            {
                return null;
            }
            iDeviceFileInfo file = new iDeviceFileInfo();
            file.Path = path;
            file.Name = path.Substring(path.LastIndexOf('/') + 1);
            file.Type = info["st_ifmt"] == "S_IFDIR" ? FileType.Directory : FileType.File;
            file.FileSize = info["st_size"];
            file.Size = long.Parse(file.FileSize);
            // st_mtime counts nanoseconds since 1970
            file.LastEdited = (long)Tools.ConvertLowToHightTime(long.Parse(info["st_mtime"]) / 1000000000);
            return file;
        }

        internal Stream OpenFile(string path)
        {
            return this.Files.OpenFile(DevicePath(path));
        }

        /// <summary>
        /// Copies a file of the device to the computer, over any file at localPath.
        /// </summary>
        public void CopyFileFromDevice(string devicePath, string localPath)
        {
            using (Stream from = new iDeviceFile(this, devicePath, OpenMode.READ))
            using (FileStream to = File.Create(localPath))
            {
                from.CopyTo(to);
            }
        }

        /// <summary>
        /// Adds the size of every file under the folder to length.
        /// </summary>
        public void GetFolderSize(string path, ref long length)
        {
            foreach (iDeviceFileInfo item in GetItemsInDirectory(path, DirectoryItems.All))
            {
                if (item.Type == FileType.Directory)
                {
                    GetFolderSize(item.Path, ref length);
                }
                else
                {
                    length += item.Size;
                }
            }
        }

        /// <summary>
        /// The first 32 bytes of the file as upper-case hex with no separators; empty for a
        /// shorter file.
        /// </summary>
        public string GetFileHeaderHex(string path)
        {
            using (Stream stream = new iDeviceFile(this, path, OpenMode.READ))
            {
                if (stream.Length < 32)
                {
                    return "";
                }
                byte[] bytes = new byte[32];
                stream.ReadExactly(bytes, 0, bytes.Length);
                return Convert.ToHexString(bytes);
            }
        }

        /// <summary>
        /// Opens the container of the app with this bundle id: paths then start at its root, until
        /// CloseAppConnection. False when no such app is installed.
        /// </summary>
        public bool AppConnection(string appKey)
        {
            _app = _phone.StartAppService(appKey);
            return _app != null;
        }

        public void CloseAppConnection()
        {
            _app = null;
        }

        internal List<Dictionary<string, object>> BrowseApplications()
        {
            return _phone.BrowseApplications();
        }

        /// <summary>
        /// The device encrypts its backups
        /// </summary>
        public bool GetDeviceBackUpEncryption()
        {
            Dictionary<string, object> values = _phone.CopyValues();
            object value;
            return values != null && values.TryGetValue("WillEncrypt", out value) && value is bool && (bool)value;
        }

        /// <summary>
        /// Opens the connection that restarts the device; false when the device is gone.
        /// </summary>
        public bool InitRestartDeviceSpringBoard()
        {
            _diagnostics = _phone.StartDiagnostics();
            return _diagnostics;
        }

        public void RestartUserDevice()
        {
            if (_diagnostics)
            {
                _phone.Restart();
            }
        }

        public void CloseRestartDeviceconnect()
        {
            _diagnostics = false;
        }

        internal void Close()
        {
            CloseAppConnection();
            CloseRestartDeviceconnect();
        }
    }
}

// Stand-in for the phone behind Apple's driver. The folder that DATARECOVERY_DEVICE_FOLDER names
// is the phone: Lockdown.plist holds its lockdown values (UniqueDeviceID, SerialNumber, DeviceName,
// DeviceClass, ProductType, ProductVersion, the capacity values, WillEncrypt, ...), Media/ is the
// media partition its file service shows, and Applications/<bundle id>/ is each app's container,
// holding its <Name>.app/Info.plist. The phone is plugged in while the folder holds Lockdown.plist;
// with the variable unset no driver is installed. While the folder holds the file DFU the phone is
// in DFU mode (and answers no lockdown) until the restore boots its ramdisk, which deletes the file.
using System;
using System.Collections.Generic;
using System.IO;
using ToolsBag.Plist;

namespace DeviceConnector
{
    internal class StandInPhone
    {
        private const string Setting = "DATARECOVERY_DEVICE_FOLDER";

        private const string DfuMarker = "DFU";

        /// <summary>
        /// The folders of the phones handed out in DFU mode: a phone's handle is its place here plus
        /// one.
        /// </summary>
        private static readonly List<string> dfuHandles = new List<string>();

        /// <summary>
        /// Phones that are restarting, by folder, with the time they are back.
        /// </summary>
        private static readonly Dictionary<string, DateTime> restarting = new Dictionary<string, DateTime>();

        private StandInPhone(string folder)
        {
            Folder = folder;
        }

        public static bool DriverPresent
        {
            get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(Setting)); }
        }

        /// <summary>
        /// The phone plugged in now, or null.
        /// </summary>
        public static StandInPhone Attached()
        {
            string folder = Environment.GetEnvironmentVariable(Setting);
            if (string.IsNullOrEmpty(folder) || !File.Exists(Path.Combine(folder, "Lockdown.plist")) || InDfu(folder) != null)
            {
                return null;
            }
            lock (restarting)
            {
                DateTime back;
                if (restarting.TryGetValue(folder, out back) && DateTime.UtcNow < back)
                {
                    return null;
                }
            }
            return new StandInPhone(folder);
        }

        /// <summary>
        /// The phone in DFU mode now, or null.
        /// </summary>
        public static StandInPhone InDfu()
        {
            return InDfu(Environment.GetEnvironmentVariable(Setting));
        }

        /// <summary>
        /// The phone with this handle while it is in DFU mode, or null.
        /// </summary>
        public static StandInPhone InDfu(IntPtr handle)
        {
            lock (dfuHandles)
            {
                return handle > 0 && handle <= dfuHandles.Count ? InDfu(dfuHandles[(int)handle - 1]) : null;
            }
        }

        private static StandInPhone InDfu(string folder)
        {
            return string.IsNullOrEmpty(folder) || !File.Exists(Path.Combine(folder, DfuMarker)) ? null : new StandInPhone(folder);
        }

        /// <summary>
        /// The handle the driver hands out for this phone in DFU mode.
        /// </summary>
        public IntPtr DfuHandle()
        {
            lock (dfuHandles)
            {
                dfuHandles.Add(Folder);
                return dfuHandles.Count;
            }
        }

        /// <summary>
        /// The ramdisk is booted: the phone leaves DFU mode.
        /// </summary>
        public void LeaveDfu()
        {
            File.Delete(Path.Combine(Folder, DfuMarker));
        }

        public string Folder { get; private set; }

        public Dictionary<string, object> CopyValues()
        {
            return PListReadWrite.readPlist(Path.Combine(Folder, "Lockdown.plist")) as Dictionary<string, object>;
        }

        public PhoneFileService StartMediaService()
        {
            return new PhoneFileService(Path.Combine(Folder, "Media"));
        }

        /// <summary>
        /// The app's container, or null when no such app is installed.
        /// </summary>
        public PhoneFileService StartAppService(string bundleId)
        {
            string container = Path.Combine(Folder, "Applications", bundleId);
            return Directory.Exists(container) ? new PhoneFileService(container) : null;
        }

        /// <summary>
        /// The installed apps: each one's CFBundleIdentifier, Path (its bundle's path in its
        /// container) and the values of its bundle's Info.plist.
        /// </summary>
        public List<Dictionary<string, object>> BrowseApplications()
        {
            List<Dictionary<string, object>> apps = new List<Dictionary<string, object>>();
            string folder = Path.Combine(Folder, "Applications");
            if (!Directory.Exists(folder))
            {
                return apps;
            }
            foreach (string container in Directory.GetDirectories(folder))
            {
                Dictionary<string, object> app = new Dictionary<string, object>();
                string[] bundles = Directory.GetDirectories(container, "*.app");
                if (bundles.Length == 0)
                {
                    // an app group's shared container is no app
                    continue;
                }
                foreach (string bundle in bundles)
                {
                    Dictionary<string, object> info = PListReadWrite.readPlist(Path.Combine(bundle, "Info.plist")) as Dictionary<string, object>;
                    if (info != null)
                    {
                        app = info;
                        app["Path"] = "/" + Path.GetFileName(bundle);
                    }
                }
                app["CFBundleIdentifier"] = Path.GetFileName(container);
                apps.Add(app);
            }
            return apps;
        }

        public bool StartDiagnostics()
        {
            StandInPhone now = Attached();
            return now != null && now.Folder == Folder;
        }

        /// <summary>
        /// The phone restarts: it is unplugged for two seconds, then back.
        /// </summary>
        public void Restart()
        {
            lock (restarting)
            {
                restarting[Folder] = DateTime.UtcNow.AddSeconds(2);
            }
        }
    }

    /// <summary>
    /// The phone's file service over one folder: the media partition or an app's container.
    /// </summary>
    internal class PhoneFileService
    {
        private readonly string _root;

        public PhoneFileService(string root)
        {
            _root = root;
        }

        private string Local(string path)
        {
            return Path.Combine(_root, path.TrimStart('/'));
        }

        /// <summary>
        /// The names in a folder, "." and ".." first; null when the path is no folder.
        /// </summary>
        public string[] ReadDirectory(string path)
        {
            string local = Local(path);
            if (!Directory.Exists(local))
            {
                return null;
            }
            List<string> names = new List<string> { ".", ".." };
            foreach (string entry in Directory.GetFileSystemEntries(local))
            {
                names.Add(Path.GetFileName(entry));
            }
            names.Sort(2, names.Count - 2, StringComparer.Ordinal);
            return names.ToArray();
        }

        /// <summary>
        /// st_ifmt (S_IFREG or S_IFDIR), st_size and st_mtime (nanoseconds since 1970); null when
        /// nothing is at the path.
        /// </summary>
        public Dictionary<string, string> GetFileInfo(string path)
        {
            string local = Local(path);
            FileSystemInfo entry;
            if (File.Exists(local))
            {
                entry = new FileInfo(local);
            }
            else if (Directory.Exists(local))
            {
                entry = new DirectoryInfo(local);
            }
            else
            {
                return null;
            }
            Dictionary<string, string> info = new Dictionary<string, string>();
            info["st_ifmt"] = entry is FileInfo ? "S_IFREG" : "S_IFDIR";
            info["st_size"] = (entry is FileInfo ? ((FileInfo)entry).Length : 0).ToString();
            info["st_mtime"] = ((entry.LastWriteTimeUtc - DateTime.UnixEpoch).Ticks * 100).ToString();
            return info;
        }

        public Stream OpenFile(string path)
        {
            return File.OpenRead(Local(path));
        }
    }
}

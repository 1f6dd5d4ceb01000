using System.Collections.Generic;
using System.IO;

namespace DeviceConnector.Applications
{
    /// <summary>
    /// The apps installed on a device
    /// </summary>
    public class ApplicationManager
    {
        private readonly iDevice _device;

        public ApplicationManager(iDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// One entry an app, named by its display name, else its bundle name, else its bundle id,
        /// with the icon of its bundle.
        /// </summary>
        public List<ApplicationEntry> ParseAppList()
        {
            List<ApplicationEntry> list = new List<ApplicationEntry>();
            foreach (Dictionary<string, object> app in _device.BrowseApplications())
            {
                ApplicationEntry entry = new ApplicationEntry();
                entry.AppKey = Text(app, "CFBundleIdentifier");
                entry.AppName = Text(app, "CFBundleDisplayName") ?? Text(app, "CFBundleName") ?? entry.AppKey;
                entry.AppIcon = Icon(app, entry.AppKey);
                list.Add(entry);
            }
            return list;
        }

        /// <summary>
        /// The last icon file the bundle names (under CFBundleIcons' primary icon, else under
        /// CFBundleIconFiles; ".png" added when missing), read through the app's container; null
        /// when there is none.
        /// </summary>
        private byte[] Icon(Dictionary<string, object> app, string appKey)
        {
            List<object> icons = Value(Value(Value(app, "CFBundleIcons"), "CFBundlePrimaryIcon"), "CFBundleIconFiles") as List<object>;
            if (icons == null || icons.Count < 1)
            {
                icons = Value(app, "CFBundleIconFiles") as List<object>;
            }
            string name = icons != null && icons.Count > 0 ? icons[icons.Count - 1].ToString() : "";
            string path = Text(app, "Path") + "/" + (name.EndsWith(".png") ? name : name + ".png");
            if (name.Length == 0 || !_device.AppConnection(appKey))
            {
                return null;
            }
            try
            {
                if (!_device.ItemExists(path))
                {
                    return null;
                }
                using (Stream stream = _device.OpenFile(path))
                using (MemoryStream icon = new MemoryStream())
                {
                    stream.CopyTo(icon);
                    return icon.ToArray();
                }
            }
            finally
            {
                _device.CloseAppConnection();
            }
        }

        private static object Value(object dictionary, string key)
        {
            Dictionary<string, object> values = dictionary as Dictionary<string, object>;
            return values != null ? values.GetValueOrDefault(key) : null;
        }

        private static string Text(Dictionary<string, object> app, string key)
        {
            object value;
            return app.TryGetValue(key, out value) && value != null && value.ToString().Length > 0 ? value.ToString() : null;
        }
    }
}

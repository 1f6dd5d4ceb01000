using System.Collections.Generic;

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
        /// One entry an app, named by its display name, else its bundle name, else its bundle id.
        /// </summary>
        public List<ApplicationEntry> ParseAppList()
        {
            List<ApplicationEntry> list = new List<ApplicationEntry>();
            foreach (Dictionary<string, object> app in _device.BrowseApplications())
            {
                ApplicationEntry entry = new ApplicationEntry();
                entry.AppKey = Text(app, "CFBundleIdentifier");
                entry.AppName = Text(app, "CFBundleDisplayName") ?? Text(app, "CFBundleName") ?? entry.AppKey;
                list.Add(entry);
            }
            return list;
        }

        private static string Text(Dictionary<string, object> app, string key)
        {
            object value;
            return app.TryGetValue(key, out value) && value != null && value.ToString().Length > 0 ? value.ToString() : null;
        }
    }
}

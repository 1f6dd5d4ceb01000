using System.Collections.Generic;

namespace DeviceConnector.Applications
{
    /// <summary>
    /// Sorts out the apps whose files the device lets the computer reach
    /// </summary>
    public class VerifyAppInfo
    {
        private readonly iDevice _device;

        public VerifyAppInfo(iDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// The apps whose container AppConnection opens, in the order given; each is closed again.
        /// </summary>
        public List<ApplicationEntry> StartVerifyApp(List<ApplicationEntry> apps)
        {
            List<ApplicationEntry> verified = new List<ApplicationEntry>();
            foreach (ApplicationEntry app in apps)
            {
                if (_device.AppConnection(app.AppKey))
                {
                    verified.Add(app);
                    _device.CloseAppConnection();
                }
            }
            return verified;
        }
    }
}

namespace DeviceConnector
{
    /// <summary>
    /// The connector's settings, set by the program before DeviceListener.ListenForEvents
    /// </summary>
    public class Configure
    {
        private static Configure _instence;
        private static readonly object _lock = new object();

        private Configure()
        {
        }

        public static Configure getInstence()
        {
            lock (_lock)
            {
                if (_instence == null)
                {
                    _instence = new Configure();
                }
                return _instence;
            }
        }

        /// <summary>
        /// The iTunesMobileDevice.dll beside the program is Apple's own
        /// </summary>
        public bool IsFullDll { get; set; }

        public string iTunesSupportMaxVersion { get; set; }

        public string iOSSupportMaxVersion { get; set; }

        public bool IsSupportJailbreak { get; set; }

        public bool IsSupportWifi { get; set; }

        /// <summary>
        /// The file the connector writes its errors to
        /// </summary>
        public string ErrorLogPath { get; set; }
    }
}

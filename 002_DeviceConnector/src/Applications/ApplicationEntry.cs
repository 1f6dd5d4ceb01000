namespace DeviceConnector.Applications
{
    /// <summary>
    /// An app installed on the device
    /// </summary>
    public class ApplicationEntry
    {
        /// <summary>
        /// The bundle id, e.g. "com.x.y"
        /// </summary>
        public string AppKey { get; set; }

        public string AppName { get; set; }

        /// <summary>
        /// The icon's image bytes, or null
        /// </summary>
        public byte[] AppIcon { get; set; }
    }
}

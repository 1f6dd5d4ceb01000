namespace DeviceConnector
{
    /// <summary>
    /// An entry of a folder on the device
    /// </summary>
    public class iDeviceFileInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// The entry's path on the device
        /// </summary>
        public string Path { get; set; }

        public FileType Type { get; set; }

        /// <summary>
        /// Size in bytes; 0 for a folder
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// The size as the device gives it, in text
        /// </summary>
        public string FileSize { get; set; }

        /// <summary>
        /// Last change, in seconds since 2001-01-01 UTC
        /// </summary>
        public long LastEdited { get; set; }
    }
}

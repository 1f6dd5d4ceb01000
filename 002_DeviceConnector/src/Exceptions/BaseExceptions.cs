/*
 * Declares two parameterless exceptions on BaseIDeviceConnectorException, each passing its own
 * fixed message key to the base constructor: one for needing a newer iTunes, one for a driver
 * version that is too low.
 */
namespace DeviceConnector.Exceptions
{
    /// <summary>
    /// 需要更新iTunes至最新版本
    /// </summary>
    public class DownloadNewtestiTunesException : Exceptions.BaseIDeviceConnectorException
    {
        public DownloadNewtestiTunesException()
            : base("NewtestiPhone_MaxTips")
        {

        }
    }

    public class MobileDriverVersionTooLowException : Exceptions.BaseIDeviceConnectorException
    {
        public MobileDriverVersionTooLowException()
            : base("Message_Ex_DriverVersionTooLow")
        {

        }
    }
}

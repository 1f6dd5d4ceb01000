/*
 * Status codes numbered 0 to 5, where 0 is Available.
 */
namespace DeviceConnector
{
    public enum AppleStatusEnum
    {
        Available = 0,
        calriVioDllLose = 1,
        InstalliTunes = 2,
        iTunesVersionTooLow = 3,
        Install32Driver = 4,
        WindowStoreiTunes = 5
    }
}

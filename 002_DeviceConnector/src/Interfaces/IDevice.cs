namespace DeviceConnector
{
    /// <summary>
    /// A connected device, as the callers hold it without its members
    /// </summary>
    public interface IDevice
    {
    }
}

using System;

namespace DeviceConnector.Exceptions
{
    /// <summary>
    /// Base of the connector's exceptions; the message is a resource key for the display text.
    /// </summary>
    public class BaseIDeviceConnectorException : Exception
    {
        public BaseIDeviceConnectorException(string messageKey)
            : base(messageKey)
        {
        }
    }
}

using System.Drawing.Imaging;

namespace DeviceConnector
{
    /// <summary>
    /// An artwork or photo format the device takes: its format id, pixel format and image size
    /// in bytes (0 when not given).
    /// </summary>
    public class SupportedArtworkFormat
    {
        private int _formatId;
        private PixelFormat _pixelFormat;
        private int _imageSize;

        public SupportedArtworkFormat(int formatId, PixelFormat pixelFormat)
            : this(formatId, pixelFormat, 0)
        {
        }

        public SupportedArtworkFormat(int formatId, PixelFormat pixelFormat, int imageSize)
        {
            _formatId = formatId;
            _pixelFormat = pixelFormat;
            _imageSize = imageSize;
        }

        /// <summary>
        /// The format serves video artwork only
        /// </summary>
        public bool VideoOnly { get; set; }
    }
}

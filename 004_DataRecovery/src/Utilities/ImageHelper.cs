/*
 * Decodes image bytes into a frozen bitmap, giving null for empty or undecodable bytes and logging
 * why decoding failed; GetBitMapSource returns the same result.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// Turns image bytes (photos, avatars, icons) into bitmaps the views show.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Null when the bytes are empty or no image.
        /// </summary>
        public static BitmapSource ConvertBytesToBitmapSource(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            try
            {
                BitmapImage image = new BitmapImage();
                using (MemoryStream stream = new MemoryStream(data))
                {
                    image.BeginInit();
                    // OnLoad makes EndInit read the whole stream, so the bitmap stays usable after
                    // the using block disposes the stream.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }
                // A frozen bitmap can be used from threads other than the one that decoded it.
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Convert image error:" + ex.Message);
                return null;
            }
        }

        public static BitmapSource GetBitMapSource(byte[] data)
        {
            return ConvertBytesToBitmapSource(data);
        }
    }
}

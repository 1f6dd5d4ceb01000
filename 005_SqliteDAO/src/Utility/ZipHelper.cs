/*
 * Gzip-compresses and decompresses whole byte arrays in memory. Each call uses its own streams, so
 * no state is shared between calls.
 */
using System.IO;
using System.IO.Compression;

namespace SqliteDAO.Utility
{
    /// <summary>
    /// gzip压缩和解压（备忘录ZICNOTEDATA.ZDATA的存储格式）
    /// </summary>
    public static class ZipHelper
    {
        public static byte[] Compress(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                // leaveOpen is true, so disposing the GZipStream writes the gzip trailer and still
                // leaves output readable for ToArray.
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress, true))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// 数据不是gzip格式时抛出异常
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                // Copies until the end of the decompressed data; corrupt or non-gzip input throws
                // here.
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}

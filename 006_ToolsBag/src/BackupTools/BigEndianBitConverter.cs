/*
 * Reads 16-, 32- and 64-bit integers that are stored most significant byte first, whatever the
 * byte order of the machine running the code. On little-endian hosts each method passes the needed
 * bytes through ReverseBytes into a new array and converts from index 0. On big-endian hosts
 * BitConverter reads the array in place.
 */
namespace ToolsBag.BackupTools
{
    using System;
    class BigEndianBitConverter
    {
        public static short ToInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToInt16(ReverseBytes(value, startIndex, 2), 0);
            return BitConverter.ToInt16(value, startIndex);
        }

        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToUInt16(ReverseBytes(value, startIndex, 2), 0);
            return BitConverter.ToUInt16(value, startIndex);
        }

        public static int ToInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToInt32(ReverseBytes(value, startIndex, 4), 0);
            return BitConverter.ToInt32(value, startIndex);
        }

        public static uint ToUInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToUInt32(ReverseBytes(value, startIndex, 4), 0);
            return BitConverter.ToUInt32(value, startIndex);
        }

        public static long ToInt64(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToInt64(ReverseBytes(value, startIndex, 8), 0);
            return BitConverter.ToInt64(value, startIndex);
        }

        /// <summary>
        /// Copies count bytes starting at offset into a new array, last byte first. For example 00
        /// 00 01 02 becomes 02 01 00 00, which a little-endian ToInt32 reads as 258, the big-endian
        /// value. Reading past the end of inArray throws.
        /// </summary>
        public static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            int highCount = count;
            byte[] result = new byte[count];
            for (int i = offset; i < offset + count; i++)
            {
                result[--highCount] = inArray[i];
            }
            return result;
        }
    }
}

/*
 * Decodes integers stored most-significant byte first, whatever the host byte order. On a
 * little-endian host each reader copies the needed bytes, reversed, into a new array and decodes
 * it from index 0. On a big-endian host it decodes the caller's array in place.
 */
using System;

namespace DataRecovery.iCloud.Tools
{
    class BigEndianBitConverter
    {
         /// <summary>
         /// Example: bytes {0x01, 0x02} at startIndex give 0x0102 = 258 on either host order.
         /// </summary>
         public static Int16 ToInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt16(ReverseBytes(value, startIndex, 2), 0);
            }
            else
            {
                return BitConverter.ToInt16(value, startIndex);
            }
        }

        public static UInt16 ToUInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt16(ReverseBytes(value, startIndex, 2), 0);
            }
            else
            {
                return BitConverter.ToUInt16(value, startIndex);
            }
        }

        public static Int32 ToInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt32(ReverseBytes(value, startIndex, 4), 0);
            }
            else
            {
                return BitConverter.ToInt32(value, startIndex);
            }
        }

        public static UInt32 ToUInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt32(ReverseBytes(value, startIndex, 4), 0);
            }
            else
            {
                return BitConverter.ToUInt32(value, startIndex);
            }
        }

        public static Int64 ToInt64(byte[] value, int startIndex)
        {
            if(BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt64(ReverseBytes(value, startIndex, 8), 0);
            }
            else
            {
                return BitConverter.ToInt64(value, startIndex);
            }
        }

        /// <summary>
        /// On a big-endian host this returns the caller's own array instance, not a copy; on a
        /// little-endian host it returns a new reversed array.
        /// </summary>
        public static byte[] ToBigEndianBytes(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return ReverseBytes(value, startIndex, value.Length);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Copies count bytes starting at offset into a new array of length count, back to front.
        /// Example: offset 2, count 2 over {9,9,0x01,0x02} yields {0x02,0x01}. Reading past the
        /// input end throws IndexOutOfRangeException.
        /// </summary>
        private static byte[] ReverseBytes(byte[] inArray, int offset, int count)
         {
            int y = count;
            byte[] outArray = new byte[count];
            for (int x = offset; x < offset + count; ++x)
            {
                outArray[--y] = inArray[x];
            }
            return outArray;
        }
    }
}

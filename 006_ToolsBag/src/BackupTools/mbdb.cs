/*
 * Parses a Manifest.mbdb file held fully in memory. ReadMBDB walks it record by record, and
 * ReadString and ReadBytes advance one shared offset passed by ref, so fields must be read in file
 * order. Each record also keeps its raw bytes, a spaced hex summary of its fixed-size fields, and
 * a SHA-1 key of its domain and path. A missing file or wrong magic gives an empty list, while
 * truncated data throws.
 */
namespace ToolsBag.BackupTools
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Manifest.mbdb（iOS 10以前的备份索引）解析：文件头"mbdb\x05\x00"之后逐条是
    /// 域、路径、链接、数据哈希、加密键五个字符串（2字节大端长度，0xFFFF为空），
    /// 30字节的模式/inode/用户/组/三个时间，8字节文件长度，保护级别，属性个数和属性
    /// </summary>
    public class mbdb
    {
        /// <summary>
        /// Records come back in file order. A missing file, a file shorter than 6 bytes, or one not
        /// starting with ASCII "mbdb" yields an empty list, not an exception.
        /// </summary>
        public static List<MBFileRecord> ReadMBDB(string backupFolder)
        {
            List<MBFileRecord> records = new List<MBFileRecord>();
            string path = Path.Combine(backupFolder, "Manifest.mbdb");
            if (!File.Exists(path))
            {
                return records;
            }
            byte[] buffer = File.ReadAllBytes(path);
            if (buffer.Length < 6 || Encoding.ASCII.GetString(buffer, 0, 4) != "mbdb")
            {
                return records;
            }
            // Skips the 4 magic bytes and the 2 bytes after them, which are not checked.
            int offset = 6;
            // Each pass consumes exactly one record. A record cut short by the end of the buffer
            // makes ReadBytes or ReadString throw, and nothing here catches it.
            while (offset < buffer.Length)
            {
                // The start offset is remembered so the record's raw bytes can be copied out once
                // all of its fields are read.
                int start = offset;
                MBFileRecord record = new MBFileRecord();
                bool isAscii;
                // Domain, path and link are read as names, so they are always decoded as UTF-8
                // text.
                record.Domain = ReadString(buffer, ref offset, out record.DomainByte0, out record.DomainByte1, out record.DomainBytes, out isAscii, true);
                record.Path = ReadString(buffer, ref offset, out record.PathByte0, out record.PathByte1, out record.PathBytes, out isAscii, true);
                record.LinkTarget = ReadString(buffer, ref offset, out record.LinkByte0, out record.LinkByte1, out record.LinkBytes, out isAscii, true);
                byte hash0, hash1;
                byte[] hashBytes;
                // The hash and the fifth string are read as values. If any byte falls outside
                // printable ASCII they become lowercase hex, so bytes 0x01 0xAB give "01ab".
                record.DataHash = ReadString(buffer, ref offset, out hash0, out hash1, out hashBytes, out record.IsHashASCII, false);
                record.alwaysNull = ReadString(buffer, ref offset, out record.AlwaysByte0, out record.AlwaysByte1, out record.AlwaysBytes, out record.IsAlwaysASCII, false);

                // Layout of these 30 big-endian bytes: offset 0 holds the 2-byte mode. Offsets 2,
                // 6, 10 and 14 hold four-byte fields. Offsets 18, 22 and 26 hold the three times.
                record.dbyte = ReadBytes(buffer, ref offset, 30);
                record.Mode = BigEndianBitConverter.ToUInt16(record.dbyte, 0);
                record.alwaysZero = BigEndianBitConverter.ToInt32(record.dbyte, 2);
                record.inode = BigEndianBitConverter.ToUInt32(record.dbyte, 6);
                record.UserId = BigEndianBitConverter.ToUInt32(record.dbyte, 10);
                record.GroupId = BigEndianBitConverter.ToUInt32(record.dbyte, 14);
                record.aTimeSpan = BigEndianBitConverter.ToInt32(record.dbyte, 18);
                record.bTimeSpan = BigEndianBitConverter.ToInt32(record.dbyte, 22);
                record.cTimeSpan = BigEndianBitConverter.ToInt32(record.dbyte, 26);
                // The times are seconds since 1970, shown in local time; 86400 gives 1970-01-02
                // 00:00 UTC.
                record.aTime = ToolsBag.Tool.Tools.ConvertLowToTime(record.aTimeSpan);
                record.bTime = ToolsBag.Tool.Tools.ConvertLowToTime(record.bTimeSpan);
                record.cTime = ToolsBag.Tool.Tools.ConvertLowToTime(record.cTimeSpan);
                record.lengbyte = ReadBytes(buffer, ref offset, 8);
                record.FileLength = BigEndianBitConverter.ToInt64(record.lengbyte, 0);
                record.flagbyte = ReadBytes(buffer, ref offset, 1);
                record.flag = record.flagbyte[0];
                record.propertybyte = ReadBytes(buffer, ref offset, 1);
                record.PropertyCount = record.propertybyte[0];
                // The count is a single byte, so a record has at most 255 properties.
                record.Properties = new MBFileRecord.Property[record.PropertyCount];
                for (int i = 0; i < record.PropertyCount; i++)
                {
                    MBFileRecord.Property property = new MBFileRecord.Property();
                    property.Name = ReadString(buffer, ref offset, out property.NameByte0, out property.NameByte1, out property.NameBytes, out isAscii, true);
                    property.Value = ReadString(buffer, ref offset, out property.ValueByte0, out property.ValueByte1, out property.ValueBytes, out property.IsPropertyASCII, false);
                    record.Properties[i] = property;
                }
                // fileByte keeps the record exactly as stored, from its first length prefix to the
                // end of its last property.
                record.fileByte = new byte[offset - start];
                Array.Copy(buffer, start, record.fileByte, 0, record.fileByte.Length);

                // The 40 fixed bytes (30 + 8 + 1 + 1) are joined in stream order for the hex
                // summary.
                List<byte> fixedBytes = new List<byte>(record.dbyte);
                fixedBytes.AddRange(record.lengbyte);
                fixedBytes.AddRange(record.flagbyte);
                fixedBytes.AddRange(record.propertybyte);
                // The group sizes match the fields, so the uppercase hex has one space between
                // fields. The groups are the 2-byte mode, seven 4-byte fields, the 8-byte length,
                // then the flag and the property count.
                record.data = ToHex(fixedBytes.ToArray(), 2, 4, 4, 4, 4, 4, 4, 4, 8, 1, 1);
                // The key is the lowercase 40-character SHA-1 hex of UTF-8 "Domain-Path", with no
                // spaces because ToHex gets no group sizes.
                record.key = ToHex(SHA1.HashData(Encoding.UTF8.GetBytes(record.Domain + "-" + record.Path))).ToLower();
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// Copies count bytes and advances the shared offset. Array.Copy throws when fewer than
        /// count bytes remain.
        /// </summary>
        private static byte[] ReadBytes(byte[] buffer, ref int offset, int count)
        {
            byte[] result = new byte[count];
            Array.Copy(buffer, offset, result, 0, count);
            offset += count;
            return result;
        }

        /// <summary>
        /// 读一个字符串：名称按UTF-8文本；其他值（如哈希）不是可打印ASCII时按十六进制
        /// </summary>
        private static string ReadString(byte[] buffer, ref int offset, out byte byte0, out byte byte1, out byte[] bytes, out bool isAscii, bool isName)
        {
            byte0 = buffer[offset];
            byte1 = buffer[offset + 1];
            offset += 2;
            isAscii = true;
            // Both an absent string (prefix FF FF) and a zero-length one (prefix 00 00) return "".
            // byte0 and byte1 still report the raw prefix, so callers can tell the two apart.
            if (byte0 == 0xFF && byte1 == 0xFF)
            {
                bytes = new byte[0];
                return "";
            }
            // The length is big-endian, so the prefix 0x01 0x02 reads 258 bytes.
            bytes = ReadBytes(buffer, ref offset, (byte0 << 8) | byte1);
            foreach (byte b in bytes)
            {
                if (b < 32 || b > 126)
                {
                    isAscii = false;
                    break;
                }
            }
            // An empty value keeps isAscii true and decodes to "".
            return isAscii || isName ? Encoding.UTF8.GetString(bytes) : ToHex(bytes).ToLower();
        }

        /// <summary>
        /// spaces lists group sizes in bytes. A space goes before the byte where the running total
        /// ends, and group ends at or past the data add nothing. For example, ToHex({1,2,3}, 2)
        /// gives "0102 03".
        /// </summary>
        private static string ToHex(byte[] data, params int[] spaces)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            int spacesIndex = 0;
            int nextSpace = 0;
            for (int i = 0; i < data.Length; ++i)
            {
                if (spacesIndex < spaces.Length && i == nextSpace + spaces[spacesIndex])
                {
                    sb.Append(' ');
                    nextSpace += spaces[spacesIndex];
                    spacesIndex++;
                }
                sb.Append(data[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

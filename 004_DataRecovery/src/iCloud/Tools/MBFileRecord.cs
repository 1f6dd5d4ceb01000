/*
 * Record of one file entry: its domain, path, hashes, key, ownership, timestamps, length and
 * name/value properties. Mode carries the file type in its top four bits, which the helper methods
 * test.
 */
using System;
using System.IO;

namespace DataRecovery.iCloud.Tools
{
    public struct MBFileRecord
    {
        public string key;
        public string Domain;
        public string Path;
        public string LinkTarget;
        public string DataHash;
        public byte[] Encryption_Key;
        public string data;
        public ushort Mode;
        public int alwaysZero;
        public UInt32 inode;
        public UInt32 UserId;
        public UInt32 GroupId;
        public DateTime aTime;
        public DateTime bTime;
        public DateTime cTime;
        public long FileLength;
        public byte ProtectionClass;
        public byte PropertyCount;
        public Property[] Properties;

        /// <summary>
        /// Masks off the permission bits, leaving the POSIX st_mode file-type nibble. Example: Mode
        /// 0x81A4 gives 0x8000, so is_regular_file is true and the other two checks are false.
        /// </summary>
        public int type()
        {
            return Mode & 0xF000;
        }

        public bool is_symbolic_link()
        {
            return type() == 0xA000;
        }

        public bool is_regular_file()
        {
            return type() == 0x8000;
        }

        public bool is_directory()
        {
            return type() == 0x4000;
        }

        /// <summary>
        /// One named string property attached to the record.
        /// </summary>
        public struct Property
        {
            public string Name;
            public string Value;
        }
    }
}

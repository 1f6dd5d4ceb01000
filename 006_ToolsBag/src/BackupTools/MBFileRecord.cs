/*
 * Holds one file entry from the list that mbdb.ReadMBDB returns. Raw byte arrays sit beside the
 * strings decoded from them for domain, path, link target, hash and key, together with mode, owner
 * ids, three timestamps, length, protection flag and name/value properties. ManifestManager wraps
 * each record in a ManifestDataModel and copies key, Path, Domain and data from it. The helper
 * methods classify the entry from Mode alone.
 */
namespace ToolsBag.BackupTools
{
    using System;
    public class MBFileRecord
    {
        /// <summary>
        /// ManifestManager uses this as the backed-up file's name on disk, and its first two
        /// characters as the subfolder name in the sharded layout.
        /// </summary>
        public string key;
        public byte DomainByte0;
        public byte DomainByte1;
        public byte[] DomainBytes;
        public string Domain;
        public byte PathByte0;
        public byte PathByte1;
        public byte[] PathBytes;
        public string Path;
        public byte LinkByte0;
        public byte LinkByte1;
        public byte[] LinkBytes;
        public string LinkTarget;
        public string DataHash;
        public bool IsHashASCII;
        public byte AlwaysByte0;
        public byte AlwaysByte1;
        public byte[] AlwaysBytes;
        public string alwaysNull;
        public bool IsAlwaysASCII;
        public byte[] dbyte;
        public string data;
        public ushort Mode;
        public int alwaysZero;
        public ulong inode;
        public uint UserId;
        public uint GroupId;
        public int aTimeSpan;
        public int bTimeSpan;
        public int cTimeSpan;
        public DateTime aTime;
        public DateTime bTime;
        public DateTime cTime;
        public byte[] lengbyte;
        public long FileLength;
        public byte[] flagbyte;
        public byte flag;
        public byte[] propertybyte;
        public byte PropertyCount;
        public Property[] Properties;
        public byte[] fileByte;

        /// <summary>
        /// The record's wrapped file key (the fifth string, read as alwaysNull); null when it has none.
        /// </summary>
        public byte[] Encryption_Key
        {
            // An empty array is reported as null too, so callers need to test only one case.
            get { return AlwaysBytes != null && AlwaysBytes.Length > 0 ? AlwaysBytes : null; }
        }

        /// <summary>
        /// The file's data protection class (the byte read as flag).
        /// </summary>
        public byte ProtectionClass
        {
            get { return flag; }
        }

        /// <summary>
        /// Mode keeps the file type in its top four bits.
        /// </summary>
        public int type()
        {
            return Mode & 0xF000;
        }

        public bool is_symbolic_link()
        {
            // For example Mode 0xA1ED masks to 0xA000, a symbolic link. The permission bits in the
            // low twelve bits never affect these tests.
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
        /// One name/value pair attached to a record, kept both as raw bytes and as strings.
        /// </summary>
        public struct Property
        {
            public byte NameByte0;
            public byte NameByte1;
            public byte[] NameBytes;
            public string Name;
            public byte ValueByte0;
            public byte ValueByte1;
            public byte[] ValueBytes;
            public string Value;
            public bool IsPropertyASCII;
        }
    }
}

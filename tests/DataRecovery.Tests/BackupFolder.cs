/*
 * Builds a test backup folder on disk. The constructor writes the opening bytes of an in-memory
 * Manifest.mbdb and, when given a password, writes Manifest.plist with a keybag. Each AddFile
 * either appends one record to that buffer and rewrites Manifest.mbdb in full, or, when manifestDb
 * was chosen at construction, stores the file under a two-letter subfolder and adds a row to
 * Manifest.db. AddDatabase builds a SQLite file elsewhere and then goes through AddFile, so it
 * follows the same choice. Key supplies the hashed name that both layouts use.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using ToolsBag.Plist;

namespace DataRecovery.Tests
{
    /// <summary>
    /// Makes an iTunes backup folder: each file under its hashed name, indexed by Manifest.mbdb; or,
    /// as from iOS 10, under a folder named after the hash's first two letters, indexed by Manifest.db.
    /// With a password, the backup is encrypted: its keybag (in Manifest.plist) holds a class key
    /// wrapped by the password's key, and each file is encrypted with a key of its own, wrapped by
    /// the class key.
    /// </summary>
    class BackupFolder
    {
        /// <summary>
        /// Each instance gets a fresh folder, so separate backups in one test never share files.
        /// </summary>
        public readonly string Path = TestEnvironment.NewFolder();
        /// <summary>
        /// This buffer keeps every record added so far. Manifest.mbdb is rebuilt from it after each
        /// AddFile, so the file on disk always indexes all files added up to that point.
        /// </summary>
        private readonly MemoryStream mbdb = new MemoryStream();
        private readonly bool manifestDb;
        /// <summary>
        /// This stays null when there is no password. AddFile encrypts only when it is set.
        /// </summary>
        private readonly byte[] classKey;

        public BackupFolder(bool manifestDb = false, string password = null)
        {
            this.manifestDb = manifestDb;
            // The six ASCII bytes "mbdb", 5, 0 come before every record. They are written even if
            // no file is ever added.
            mbdb.Write(Encoding.ASCII.GetBytes("mbdb\x05\x00"));
            if (password == null)
            {
                // With no password there is no Manifest.plist and no class key, so every file is
                // stored as given.
                return;
            }
            // The salt and class key are random for each folder, so two encrypted folders with the
            // same password still differ.
            byte[] salt = RandomNumberGenerator.GetBytes(20);
            classKey = RandomNumberGenerator.GetBytes(32);
            var keybag = new MemoryStream();
            // Each entry is four ASCII letters, then a 4-byte length reversed from BitConverter's
            // order (big-endian on a little-endian machine), then the value. For example,
            // Tag("ITER", Int(10)) writes ITER, 00 00 00 04, 00 00 00 0A.
            void Tag(string tag, byte[] value)
            {
                keybag.Write(Encoding.ASCII.GetBytes(tag));
                keybag.Write(BitConverter.GetBytes(value.Length).Reverse().ToArray());
                keybag.Write(value);
            }
            byte[] Int(int value) => BitConverter.GetBytes(value).Reverse().ToArray();
            // Tags are written in a fixed order. Everything after the second UUID describes the
            // single class key, ending with its wrapped form in WPKY.
            Tag("VERS", Int(3));
            Tag("TYPE", Int(1));
            Tag("UUID", new byte[16]);
            Tag("WRAP", Int(0));
            Tag("SALT", salt);
            // The iteration count stored here must stay equal to the 10 used for the derivation in
            // WPKY below. Otherwise the stored count and the real one disagree.
            Tag("ITER", Int(10));
            Tag("UUID", new byte[16]);
            Tag("CLAS", Int(3));
            Tag("WRAP", Int(2));
            Tag("KTYP", Int(0));
            // PBKDF2-SHA1 over the password and salt, with 10 iterations, gives a 32-byte key.
            // That key wraps the 32-byte class key into 40 bytes.
            Tag("WPKY", Wrap(Rfc2898DeriveBytes.Pbkdf2(password, salt, 10, HashAlgorithmName.SHA1, 32), classKey));
            PListReadWrite.writeBinary(new Dictionary<string, object> { { "BackupKeyBag", keybag.ToArray() }, { "IsEncrypted", true } },
                System.IO.Path.Combine(Path, "Manifest.plist"));
        }

        /// <summary>
        /// This is AES key wrap, where the output is 8 bytes longer than the input. A 32-byte key
        /// becomes 40 bytes.
        /// </summary>
        private static byte[] Wrap(byte[] kek, byte[] key)
        {
            var engine = new AesWrapEngine();
            engine.Init(true, new KeyParameter(kek));
            return engine.Wrap(key, 0, key.Length);
        }

        /// <summary>
        /// The name is the lower-case hex SHA-1 of the UTF-8 text domain + "-" + path, always 40
        /// characters. It serves as the file name in both layouts and as fileID in Manifest.db.
        /// </summary>
        public static string Key(string domain, string path)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(domain + "-" + path))).ToLower();
        }

        /// <summary>Adds a regular file (mode 0100644), encrypted with its wrapped key in an encrypted backup; returns its path in the folder.</summary>
        public string AddFile(string domain, string relativePath, byte[] content)
        {
            // This branch is tested first, so in the Manifest.db layout the content is written as
            // given and no file key is made.
            if (manifestDb)
            {
                return AddManifestDbFile(domain, relativePath, content);
            }
            byte[] encryptionKey = null;
            if (classKey != null)
            {
                // Each file gets its own 32-byte key. The stored key field is the bytes 3,0,0,0
                // (the same 3 as CLAS in the keybag) followed by the 40-byte wrapped key, 44 bytes
                // in all.
                byte[] fileKey = RandomNumberGenerator.GetBytes(32);
                encryptionKey = new byte[] { 3, 0, 0, 0 }.Concat(Wrap(classKey, fileKey)).ToArray();
                using (Aes aes = Aes.Create())
                {
                    aes.Key = fileKey;
                    // AES-CBC uses a zero IV and EncryptCbc's default PKCS7 padding, so the length
                    // rises to the next multiple of 16. For example, 7 bytes become 16 and 4000
                    // become 4016. The content is replaced, so the size field below records the
                    // encrypted length.
                    content = aes.EncryptCbc(content, new byte[16]);
                }
            }
            // In this layout every file sits directly in the folder under its hash.
            string file = System.IO.Path.Combine(Path, Key(domain, relativePath));
            File.WriteAllBytes(file, content);
            WriteString(domain);
            WriteString(relativePath);
            WriteString(null);
            WriteString(null);
            if (encryptionKey == null)
            {
                // Without encryption, the key field is written like a null string, as 0xFFFF with
                // no bytes.
                WriteString(null);
            }
            else
            {
                // With encryption, the key is written in the same form as a string: a 2-byte
                // length of 44, then the bytes.
                WriteNumber(encryptionKey.Length, 2);
                mbdb.Write(encryptionKey);
            }
            // 0x81A4 is octal 0100644. It is followed by fixed-width big-endian fields of 8, 4, 4,
            // 4, 4, 4, 8, 1 and 1 bytes.
            WriteNumber(0x81A4, 2);
            WriteNumber(7, 8);
            WriteNumber(501, 4);
            WriteNumber(501, 4);
            WriteNumber(1400000000, 4);
            WriteNumber(1400000000, 4);
            WriteNumber(1400000000, 4);
            // This is the size of the bytes actually stored, after any encryption.
            WriteNumber(content.Length, 8);
            WriteNumber(3, 1);
            WriteNumber(0, 1);
            // The whole index is rewritten on each call, not appended.
            File.WriteAllBytes(System.IO.Path.Combine(Path, "Manifest.mbdb"), mbdb.ToArray());
            return file;
        }

        /// <summary>Adds a SQLite database made by the given statements; returns its path in the folder.</summary>
        public string AddDatabase(string domain, string relativePath, string sql)
        {
            // The database is first made in a scratch folder, then its bytes go through AddFile,
            // so they are encrypted or placed in the Manifest.db layout as that folder requires.
            string file = TestEnvironment.AddDatabase(TestEnvironment.NewFolder(), "db.sqlite", sql);
            return AddFile(domain, relativePath, File.ReadAllBytes(file));
        }

        private string AddManifestDbFile(string domain, string relativePath, byte[] content)
        {
            string key = Key(domain, relativePath);
            // A key beginning "ab" is stored at <Path>/ab/<key>.
            string file = System.IO.Path.Combine(Path, key.Substring(0, 2), key);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
            // the file's properties, as the keyed archive of an MBFile
            string properties = System.IO.Path.Combine(TestEnvironment.NewFolder(), "file.plist");
            // The archive holds "$null" at index 0, then one dictionary with Size and Mode as long
            // values.
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { "$archiver", "NSKeyedArchiver" },
                { "$objects", new List<object> { "$null", new Dictionary<string, object> { { "Size", (long)content.Length }, { "Mode", 0x81A4L } } } }
            }, properties);
            // Pooling=False lets the database file be released when the connection is disposed,
            // rather than held by a pool.
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + System.IO.Path.Combine(Path, "Manifest.db") + ";Pooling=False"))
            {
                connection.Open();
                // Because of "if not exists", the first call creates the table and later calls
                // reuse it. Each call inserts one row with flags 1 and the plist bytes as its
                // blob.
                SQLiteCommand command = new SQLiteCommand("create table if not exists Files(fileID text, domain text, relativePath text, flags integer, file blob);"
                    + "insert into Files values(@key, @domain, @path, 1, @file)", connection);
                command.Parameters.AddWithValue("@key", key);
                command.Parameters.AddWithValue("@domain", domain);
                command.Parameters.AddWithValue("@path", relativePath);
                command.Parameters.AddWithValue("@file", File.ReadAllBytes(properties));
                command.ExecuteNonQuery();
            }
            return file;
        }

        private void WriteString(string value)
        {
            if (value == null)
            {
                // Null is 0xFFFF with no bytes, which keeps it distinct from "", written as
                // 0x0000.
                WriteNumber(0xFFFF, 2);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            // The length counts UTF-8 bytes, not characters. WriteNumber keeps only its low two
            // bytes.
            WriteNumber(bytes.Length, 2);
            mbdb.Write(bytes);
        }

        /// <summary>
        /// Writes the low `size` bytes of the value, most significant first. For example,
        /// WriteNumber(0x81A4, 2) writes 0x81 then 0xA4.
        /// </summary>
        private void WriteNumber(long value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                mbdb.WriteByte((byte)(value >> (8 * i)));
            }
        }
    }
}

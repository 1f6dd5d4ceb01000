using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DataRecovery.Tests
{
    /// <summary>
    /// Makes an iTunes backup folder: each file under its hashed name, indexed by Manifest.mbdb.
    /// </summary>
    class BackupFolder
    {
        public readonly string Path = TestEnvironment.NewFolder();
        private readonly MemoryStream mbdb = new MemoryStream();

        public BackupFolder()
        {
            mbdb.Write(Encoding.ASCII.GetBytes("mbdb\x05\x00"));
        }

        public static string Key(string domain, string path)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(domain + "-" + path))).ToLower();
        }

        /// <summary>Adds a regular file (mode 0100644); returns its path in the folder.</summary>
        public string AddFile(string domain, string relativePath, byte[] content)
        {
            string file = System.IO.Path.Combine(Path, Key(domain, relativePath));
            File.WriteAllBytes(file, content);
            WriteString(domain);
            WriteString(relativePath);
            WriteString(null);
            WriteString(null);
            WriteString(null);
            WriteNumber(0x81A4, 2);
            WriteNumber(7, 8);
            WriteNumber(501, 4);
            WriteNumber(501, 4);
            WriteNumber(1400000000, 4);
            WriteNumber(1400000000, 4);
            WriteNumber(1400000000, 4);
            WriteNumber(content.Length, 8);
            WriteNumber(3, 1);
            WriteNumber(0, 1);
            File.WriteAllBytes(System.IO.Path.Combine(Path, "Manifest.mbdb"), mbdb.ToArray());
            return file;
        }

        /// <summary>Adds a SQLite database made by the given statements; returns its path in the folder.</summary>
        public string AddDatabase(string domain, string relativePath, string sql)
        {
            string file = System.IO.Path.Combine(TestEnvironment.NewFolder(), "db.sqlite");
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file + ";Pooling=False"))
            {
                connection.Open();
                new SQLiteCommand(sql, connection).ExecuteNonQuery();
            }
            return AddFile(domain, relativePath, File.ReadAllBytes(file));
        }

        private void WriteString(string value)
        {
            if (value == null)
            {
                WriteNumber(0xFFFF, 2);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteNumber(bytes.Length, 2);
            mbdb.Write(bytes);
        }

        private void WriteNumber(long value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                mbdb.WriteByte((byte)(value >> (8 * i)));
            }
        }
    }
}

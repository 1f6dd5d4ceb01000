using System;
using System.IO;
using System.Data.SQLite;
using System.Runtime.CompilerServices;

namespace DataRecovery.Tests
{
    /// <summary>
    /// Points the program's data folders (APPDATA, temp) at a fresh folder, and the usage tracker at
    /// this machine, before any test runs.
    /// </summary>
    static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "DataRecovery.Tests." + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Path.Combine(Root, "config"));
            Directory.CreateDirectory(Path.Combine(Root, "tmp"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Root, "tmp"));
            // usage events never leave this machine; the tracing test points this at its own listener
            Environment.SetEnvironmentVariable("DATARECOVERY_TRACKER_URL", "http://127.0.0.1:9/collect?");
        }

        /// <summary>A new empty folder under the test root.</summary>
        public static string NewFolder()
        {
            string path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Writes a file at folder/path, making its folders; returns its full path.</summary>
        public static string AddFile(string folder, string path, byte[] content)
        {
            string file = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
            return file;
        }

        /// <summary>Makes a SQLite database at folder/path from the SQL given; returns its full path.</summary>
        public static string AddDatabase(string folder, string path, string sql)
        {
            string file = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file + ";Pooling=False"))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            return file;
        }
    }
}

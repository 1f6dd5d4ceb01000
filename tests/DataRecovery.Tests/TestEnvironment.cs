using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace DataRecovery.Tests
{
    /// <summary>
    /// Points the program's data folders (APPDATA, temp) at a fresh folder before any test runs.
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
        }

        /// <summary>A new empty folder under the test root.</summary>
        public static string NewFolder()
        {
            string path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}

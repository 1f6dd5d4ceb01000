using System;
using System.IO;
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
    }
}

using System.IO;
using DriverInstall.Utilities;
using Xunit;

namespace DataRecovery.Tests.DriverInstall
{
    public class ClosingTests
    {
        [Fact]
        public void ClosingEmptiesEachInstallCacheAndKeepsTheFolder()
        {
            string[] caches =
            {
                CommonTools.GetAdPictrueCachePath(), CommonTools.GetDecompressCachePath(), CommonTools.GetiMobieXMLCachePath(),
                CommonTools.GetLibResourceCachePath(), CommonTools.GetDownloadFileCachePath()
            };
            foreach (string cache in caches)
            {
                Assert.StartsWith(TestEnvironment.Root, cache);
                Directory.CreateDirectory(Path.Combine(cache, "sub", "deeper"));
                File.WriteAllText(Path.Combine(cache, "file.bin"), "x");
                File.WriteAllText(Path.Combine(cache, "sub", "deeper", "file.bin"), "x");
            }

            // as Window_Closing clears them
            foreach (string cache in caches)
            {
                CommonTools.ClearDirectoryContent(cache, true);
            }

            foreach (string cache in caches)
            {
                Assert.True(Directory.Exists(cache));
                Assert.Empty(Directory.GetFileSystemEntries(cache));
            }
            CommonTools.ClearDirectoryContent(Path.Combine(TestEnvironment.Root, "never-made"), true);
        }
    }
}

/*
 * Points DATARECOVERY_RAMDISK_FOLDER at a new folder holding a small book tree and drives
 * SFTPClient over it. It covers listing, existence checks, whole-file and folder downloads, stream
 * reads and folder size. It shares the phone collection because the DFU test sets the same
 * variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceConnector;
using LibSSH2.Sftp;
using Xunit;

namespace DataRecovery.Tests.DeviceConnector
{
    [Collection("Phone stand-in")]
    public class RamdiskTests
    {
        [Fact]
        public void SftpClientListsAndDownloadsTheRamdisksFilesAndFolders()
        {
            string ramdisk = TestEnvironment.NewFolder();
            TestEnvironment.AddFile(ramdisk, "mnt2/mobile/Media/Books/Purchases/Purchases.plist", new byte[] { 1, 2, 3 });
            TestEnvironment.AddFile(ramdisk, "mnt2/mobile/Media/Books/Story.epub/mimetype", new byte[10]);
            TestEnvironment.AddFile(ramdisk, "mnt2/mobile/Media/Books/Story.epub/OPS/chapter1.xhtml", new byte[20]);
            Environment.SetEnvironmentVariable("DATARECOVERY_RAMDISK_FOLDER", ramdisk);
            SFTPClient sftp = new SFTPClient();

            List<SftpFile> books = sftp.ls("/mnt2/mobile/Media/Books");
            // Listings begin with "." and "..", followed by the entries in name order. FullName
            // joins the listed path and the entry name.
            Assert.Equal(new[] { ".", "..", "Purchases", "Story.epub" }, books.Select(f => f.Name));
            Assert.Equal("/mnt2/mobile/Media/Books/Story.epub", books[3].FullName);
            Assert.True(books[3].IsDirectory);
            // A trailing slash is accepted. Exsit also takes backslash paths, and a missing folder
            // lists as empty.
            SftpFile purchases = Assert.Single(sftp.ls("/mnt2/mobile/Media/Books/Purchases/"), f => f.IsRegularFile);
            Assert.Equal(3, purchases.Length);
            Assert.Empty(sftp.ls("/mnt2/mobile/Media/Missing"));
            Assert.True(sftp.Exsit("\\mnt2\\mobile\\Media\\Books\\Purchases\\Purchases.plist"));
            Assert.False(sftp.Exsit("/mnt2/mobile/Media/Books/Books.plist"));

            string local = Path.Combine(TestEnvironment.NewFolder(), "Purchases.plist");
            sftp.DownloadFile(purchases.FullName, local);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(local));
            using (SftpFileStream stream = sftp.Open(purchases.FullName, FileMode.Open, FileAccess.Read))
            {
                byte[] buffer = new byte[5];
                // Read writes from buffer offset 1, asking for up to 4 bytes, and returns 3
                // because that is the whole file. The last buffer byte stays zero.
                Assert.Equal(3, sftp.Read(stream, buffer, 1, 4));
                Assert.Equal(new byte[] { 0, 1, 2, 3, 0 }, buffer);
            }

            string folder = Path.Combine(TestEnvironment.NewFolder(), "Story.epub-1");
            // DownloadFolder recreates the subfolder layout under the target folder.
            sftp.DownloadFolder("/mnt2/mobile/Media/Books/Story.epub", folder);
            Assert.Equal(20, new FileInfo(Path.Combine(folder, "OPS", "chapter1.xhtml")).Length);
            Assert.Equal(10, new FileInfo(Path.Combine(folder, "mimetype")).Length);
            long length = 0;
            // The size totals every regular file below, starting from 0: 3 + 10 + 20 = 33.
            sftp.GetFolderSize("/mnt2/mobile/Media/Books", ref length);
            Assert.Equal(33, length);
        }
    }
}

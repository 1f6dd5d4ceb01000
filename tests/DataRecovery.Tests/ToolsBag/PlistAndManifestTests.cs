/*
 * Round-trips dictionaries through PListReadWrite in binary and XML form, and reads an mbdb backup
 * with ManifestManager. The plist tests pin down which .NET types come back, since readers cast
 * the values. The manifest test checks the fields one entry carries and how a file missing from
 * the backup folder is reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ToolsBag.BackupTools;
using ToolsBag.Plist;
using Xunit;

namespace DataRecovery.Tests.ToolsBag
{
    public class PlistAndManifestTests
    {
        [Fact]
        public void BinaryPlistKeepsTheTypesTheReadersCast()
        {
            string path = Path.Combine(TestEnvironment.NewFolder(), "ConfigReg.plist");
            DateTime created = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Local);
            var config = new Dictionary<string, object>
            {
                { "ProductName", "Name" }, { "CreateTime", created }, { "TransTab", 20 },
                { "List", new List<object> { "a", 2L } }, { "Blob", new byte[] { 1, 2, 3 } }
            };
            PListReadWrite.writeBinary(config, path);

            var read = (Dictionary<string, object>)PListReadWrite.readPlist(path);
            Assert.Equal("Name", read["ProductName"]);
            Assert.Equal(created, (DateTime)read["CreateTime"]);
            // An int written as 20 reads back as a long, so readers must cast plist integers to
            // long.
            Assert.Equal(20L, read["TransTab"]);
            Assert.Equal(new List<object> { "a", 2L }, (List<object>)read["List"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])read["Blob"]);
            // Reading a file that is not there yields null rather than throwing.
            Assert.Null(PListReadWrite.readPlist(Path.Combine(TestEnvironment.NewFolder(), "missing.plist")));
        }

        [Fact]
        public void XmlPlistRoundTripsAKeyedArchive()
        {
            // the backup code reads an archive, changes $objects and writes it back as XML
            var archive = new Dictionary<string, object>
            {
                { "$archiver", "NSKeyedArchiver" },
                { "$top", new Dictionary<string, object> { { "root", new Dictionary<string, object> { { "CF$UID", 1L } } } } },
                { "$objects", new List<object> { "$null", new Dictionary<string, object> { { "Size", 12L } } } }
            };
            string xml = archive.writeXml();
            Assert.Contains("<key>CF$UID</key>", xml);

            var read = (Dictionary<string, object>)Encoding.UTF8.GetBytes(xml).readPlist();
            var top = (Dictionary<string, object>)read["$top"];
            Assert.Equal(1L, ((Dictionary<string, object>)top["root"])["CF$UID"]);
            var objects = (List<object>)read["$objects"];
            Assert.Equal(12L, ((Dictionary<string, object>)objects[1])["Size"]);
            // Writing the read dictionary again gives exactly the same XML, so key order and
            // formatting survive the round trip.
            Assert.Equal(xml, read.writeXml());

            // in binary form the CF$UID entry is a UID again, and reads back the same
            string binary = Path.Combine(TestEnvironment.NewFolder(), "archive.plist");
            PListReadWrite.writeBinary(read, binary);
            // The text CF$UID is absent from the binary file, so the entry is stored as a UID.
            // Reading it back rebuilds the CF$UID dictionary and yields the same XML.
            Assert.DoesNotContain("CF$UID", Encoding.ASCII.GetString(File.ReadAllBytes(binary)));
            Assert.Equal(xml, PListReadWrite.readPlist(binary).writeXml());
        }

        [Fact]
        public void ManifestManagerFindsAFileOfAnMbdbBackup()
        {
            // The default BackupFolder writes an mbdb manifest, the form this reader is tested on.
            var backup = new BackupFolder();
            backup.AddFile("HomeDomain", "Library/SMS/sms.db", new byte[] { 1, 2, 3, 4, 5 });
            backup.AddFile("MediaDomain", "Library/SMS/Attachments/ab/IMG_0001.JPG", new byte[10]);
            // The attachment's copy is deleted by its key, the file name BackupFolder.Key gives
            // for domain and path, while the manifest still lists it.
            File.Delete(Path.Combine(backup.Path, BackupFolder.Key("MediaDomain", "Library/SMS/Attachments/ab/IMG_0001.JPG")));

            var manager = new ManifestManager(backup.Path);
            Dictionary<string, List<ManifestDataModel>> byDomain = manager.ReadManifestDataBase();

            Assert.Equal(new[] { "HomeDomain", "MediaDomain" }, byDomain.Keys.OrderBy(k => k));
            ManifestDataModel sms = byDomain["HomeDomain"].Single(m => m.FilePath == "Library/SMS/sms.db");
            Assert.Equal(BackupFolder.Key("HomeDomain", "Library/SMS/sms.db"), sms.Filekey);
            Assert.True(sms.IsFileExist);
            Assert.Equal("sms.db", sms.FileName);
            // Size 5 is the five bytes written for sms.db, seen both as FileSize and as the
            // record's FileLength.
            Assert.Equal(5, sms.FileSize);
            Assert.Equal(Path.Combine(backup.Path, sms.Filekey), sms.FileBackUpPath);
            Assert.Equal(5, sms.MbFileRecord.FileLength);
            Assert.Equal(0x81A4, sms.MbFileRecord.Mode);
            // Data is a text dump of the record that starts with the Mode in hex, 81A4.
            Assert.StartsWith("81A4 00000000 00000007 000001F5", sms.Data);

            ManifestDataModel photo = byDomain["MediaDomain"].Single();
            Assert.False(photo.IsFileExist);
            // A missing file gives IsFileExist false and an empty FileBackUpPath rather than a
            // path to nothing.
            Assert.Equal("", photo.FileBackUpPath);
        }
    }
}

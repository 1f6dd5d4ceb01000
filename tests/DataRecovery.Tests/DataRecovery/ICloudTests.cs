using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataRecovery.DataCenter;
using DataRecovery.iCloud;
using ToolsBag.Plist;
using Xunit;

namespace DataRecovery.Tests.DataRecovery
{
    /// <summary>
    /// iCloudClient over the iCloud stand-in (DATARECOVERY_ICLOUD_FOLDER), one account made per test.
    /// </summary>
    public class ICloudTests
    {
        private static string MakeAccount(string appleId, string password)
        {
            string root = TestEnvironment.NewFolder();
            string account = Directory.CreateDirectory(Path.Combine(root, appleId)).FullName;
            PListReadWrite.writeBinary(new Dictionary<string, object> { { "Password", password } }, Path.Combine(account, "Account.plist"));
            string backup = Directory.CreateDirectory(Path.Combine(account, "Backups", "f00d")).FullName;
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { "DeviceName", "Anna's iPhone" }, { "ProductType", "iPhone6,1" }, { "ProductVersion", "8.1" },
                { "SerialNumber", "F2LN1" }, { "LastModified", new DateTime(2015, 3, 1, 0, 0, 0, DateTimeKind.Utc) }, { "SnapshotID", 3L }
            }, Path.Combine(backup, "Info.plist"));
            AddFile(backup, "Files/HomeDomain/Library/AddressBook/AddressBook.sqlitedb", 10);
            AddFile(backup, "Files/HomeDomain/Library/SMS/sms.db", 20);
            AddFile(backup, "Files/MediaDomain/Library/SMS/Attachments/ab/IMG_1.jpg", 30);
            AddFile(backup, "Files/HomeDomain/Library/Notes/notes.sqlite", 40);
            AddFile(account, "Drive/Report.txt", 50);
            AddFile(account, "Drive/Trip/Plan.pages", 60);
            Environment.SetEnvironmentVariable("DATARECOVERY_ICLOUD_FOLDER", root);
            return account;
        }

        private static void AddFile(string folder, string path, int length)
        {
            string file = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, Enumerable.Range(0, length).Select(i => (byte)i).ToArray());
        }

        [Fact]
        public void SigningInListsTheAccountsBackupsAndAWrongPasswordIsRefused()
        {
            MakeAccount("anna@example.com", "secret");

            iCloudClient refused = new iCloudClient();
            Assert.False(refused.Login("anna@example.com", "wrong"));
            Assert.Null(refused.LoginInfo);
            Assert.False(new iCloudClient().Login("bob@example.com", "secret"));

            iCloudClient client = new iCloudClient();
            Assert.True(client.Login("anna@example.com", "secret"));
            Assert.Equal("anna@example.com", client.LoginInfo.AppleID);
            iCloudBackup backup = Assert.Single(client.GetBackupList());
            Assert.Equal("f00d", backup.Uuid);
            Assert.Equal("Anna's iPhone", backup.DeviceName);
            Assert.Equal("iPhone6,1", backup.DeviceType);
            Assert.Equal("8.1", backup.IOSVersion);
            Assert.Equal(3, backup.SnapshotID);
            Assert.Equal(new DateTimeOffset(2015, 3, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds(), backup.LastModified);
            Assert.Equal(100, backup.BackupSize);
        }

        [Fact]
        public void TheChosenCategoriesOfABackupAreDownloadedAndFoundByTheirManifest()
        {
            MakeAccount("carl@example.com", "pw");
            iCloudClient client = new iCloudClient();
            Assert.True(client.Login("carl@example.com", "pw"));
            iCloudBackup backup = client.GetBackupList().Single();
            // the filter CreateDownloadFilter makes for contacts and messages
            Dictionary<string, object> filter = new Dictionary<string, object>
            {
                { "HomeDomain", new List<string> { "Library/AddressBook/AddressBook.sqlitedb", "Library/AddressBook/AddressBookImages.sqlitedb", "Library/SMS/sms.db" } },
                { "MediaDomain", new List<string> { "Library/SMS/Attachments" } }
            };
            string folder = TestEnvironment.NewFolder();
            List<long> progress = new List<long>();
            client.DownloadProgressEvent += (complete, total) => progress.Add(complete * 100 / total);

            client.DownloadBackup(backup, filter, folder);

            Assert.Equal(100, progress.Last());
            Assert.Equal(3, Directory.GetFiles(folder).Length);
            ManifestManager manifest = new ManifestManager(folder);
            Dictionary<string, List<ManifestDataModel>> domains = manifest.ReadICloudManifestDataBase(backup, client);
            ManifestDataModel sms = domains["HomeDomain"].Single(m => m.FilePath == "Library/SMS/sms.db");
            Assert.True(sms.IsFileExist);
            Assert.Equal(20, new FileInfo(Path.Combine(folder, sms.Filekey)).Length);
            Assert.True(domains["MediaDomain"].Single(m => m.FilePath.EndsWith("IMG_1.jpg")).IsFileExist);
            Assert.False(domains["HomeDomain"].Single(m => m.FilePath == "Library/Notes/notes.sqlite").IsFileExist);
        }

        [Fact]
        public void DriveFoldersAreBrowsedDownToTheirFilesAndUpToTheRoot()
        {
            string account = MakeAccount("dora@example.com", "pw");
            iCloudClient client = new iCloudClient();
            Assert.True(client.Login("dora@example.com", "pw"));

            IMBiCloudDriveFolderEntity root = client.GetDriveChild("FOLDER::/");
            Assert.Equal("", root.ParentId);
            Assert.Equal(new[] { "FILE", "FOLDER" }, root.FileItemsList.Select(i => i.Type));
            IMBiCloudDriveFileEntity report = root.FileItemsList[0];
            Assert.Equal("Report", report.Name);
            Assert.Equal("txt", report.Extension);
            Assert.Equal(50, report.Size);
            IMBiCloudDriveFolderEntity trip = client.GetDriveChild(root.FileItemsList[1].Drivewsid);
            Assert.Equal("Trip", trip.Name);
            Assert.Equal("FOLDER::/", trip.ParentId);
            IMBiCloudDriveFileEntity plan = Assert.Single(trip.FileItemsList);
            Assert.Equal("com.apple.pages", plan.Zone);
            string url = client.DownloadiCloudDrive(plan.Docwsid, plan.Zone, "");
            Assert.Equal(Path.Combine(account, "Drive", "Trip", "Plan.pages"), new Uri(url).LocalPath);
            Assert.Null(client.GetDriveChild("FOLDER::/../../"));
            Assert.Equal("", client.DownloadiCloudDrive("FILE::/missing.txt", "", ""));
        }
    }
}

/*
 * Builds a separate account folder for each test under a new root and points
 * DATARECOVERY_ICLOUD_FOLDER at that root, then drives iCloudClient against it. The tests cover
 * signing in and listing backups, downloading chosen categories of a backup and reading them back
 * through the manifest, and browsing drive folders. The contact, message and call readers consume
 * the downloaded files. Each account holds Account.plist with its password, one backup "f00d" with
 * Info.plist plus small databases and files, and a Drive tree. Every test calls MakeAccount first,
 * because that is also where the environment variable gets set.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using BackupProject.DataCenter;
using DataRecovery.DataCenter;
using DataRecovery.iCloud;
using ToolsBag.Plist;
using Xunit;
using ManifestDataModel = ToolsBag.BackupTools.ManifestDataModel;

namespace DataRecovery.Tests.DataRecovery
{
    /// <summary>
    /// iCloudClient over the iCloud stand-in (DATARECOVERY_ICLOUD_FOLDER), one account made per test.
    /// </summary>
    public class ICloudTests
    {
        /// <summary>
        /// Returns the account folder, while the variable names the root one level above it. The
        /// backup holds an address book with one person whose full-text row carries a phone number,
        /// and a message database with one chat, message and JPEG attachment. It also has the call
        /// database at the path an iOS 8 backup uses, and a notes file that the second test's
        /// filter leaves out.
        /// </summary>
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
            TestEnvironment.AddDatabase(backup, "Files/HomeDomain/Library/AddressBook/AddressBook.sqlitedb", @"
create table ABPerson(ROWID integer primary key, First text, Middle text, Last text, DisplayName text, Nickname text, Organization text,
  Department text, JobTitle text, Note text, Birthday text);
create table ABMultiValue(UID integer primary key, record_id integer, property integer, identifier integer, label integer, value text);
create table ABMultiValueLabel(value text);
create table ABMultiValueEntry(parent_id integer, key integer, value text);
insert into ABPerson values(1, 'Ann', null, 'Lee', null, null, null, null, null, null, null);
create table ABPersonFullTextSearch_content(docid integer, c0First text, c1Last text, c2Middle text, c15Phone text);
insert into ABPersonFullTextSearch_content values(1, 'Ann', 'Lee', null, '+15550001 15550001');");
            // Reuses the SMS table layout from BackupScanTests. The attachment's path under
            // ~/Library/SMS/Attachments matches the 30-byte file added next under MediaDomain, and
            // the second test identifies that file by its length.
            TestEnvironment.AddDatabase(backup, "Files/HomeDomain/Library/SMS/sms.db", Backup.BackupScanTests.SmsTables + @"
insert into chat values(1, 'SMS;-;+15550001', '+15550001', 'SMS');
insert into handle values(1, '+15550001');
insert into message values(1, 'Hello', 1, null, 400000000, 0, 1, 1, 1, 1, 0);
insert into chat_message_join values(1, 1);
insert into attachment values(5, 'AT-1', 400000000, 400000000, '~/Library/SMS/Attachments/ab/AT-1/IMG_3.jpg', 'public.jpeg', 'image/jpeg', 5, 0);
insert into message_attachment_join values(1, 5);");
            AddFile(backup, "Files/MediaDomain/Library/SMS/Attachments/ab/AT-1/IMG_3.jpg", 30);
            // an iOS 8 backup keeps its calls here only
            TestEnvironment.AddDatabase(backup, "Files/HomeDomain/Library/CallHistoryDB/CallHistory.storedata", @"
create table ZCALLRECORD(Z_PK integer primary key, ZADDRESS text, ZDATE real, ZDURATION real, ZANSWERED integer, ZORIGINATED integer, ZCALLTYPE integer);
insert into ZCALLRECORD values(1, '+15550001', 400000000, 65, 1, 1, 1);");
            AddFile(backup, "Files/HomeDomain/Library/Notes/notes.sqlite", 40);
            AddFile(account, "Drive/Report.txt", 50);
            AddFile(account, "Drive/Trip/Plan.pages", 60);
            AddFile(account, "Drive/Trip/Days/Day1.txt", 70);
            Environment.SetEnvironmentVariable("DATARECOVERY_ICLOUD_FOLDER", root);
            return account;
        }

        /// <summary>
        /// Fills the file with bytes 0, 1, 2 and so on, so only its length matters. The byte cast
        /// keeps the low eight bits, so lengths above 256 simply wrap.
        /// </summary>
        private static void AddFile(string folder, string path, int length)
        {
            TestEnvironment.AddFile(folder, path, Enumerable.Range(0, length).Select(i => (byte)i).ToArray());
        }

        [Fact]
        public void SigningInListsTheAccountsBackupsAndAWrongPasswordIsRefused()
        {
            string account = MakeAccount("anna@example.com", "secret");

            // A wrong password and an unknown account are both refused, and a refused sign-in
            // leaves LoginInfo null.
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
            // LastModified is expected as Unix seconds of the UTC time stored in Info.plist.
            Assert.Equal(new DateTimeOffset(2015, 3, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds(), backup.LastModified);
            // BackupSize must equal the summed length of every file under the backup's Files
            // folder: the 30- and 40-byte files plus the three database files.
            Assert.Equal(Directory.GetFiles(Path.Combine(account, "Backups", "f00d", "Files"), "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length), backup.BackupSize);
        }

        [Fact]
        public void TheChosenCategoriesOfABackupAreDownloadedAndFoundByTheirManifest()
        {
            MakeAccount("carl@example.com", "pw");
            iCloudClient client = new iCloudClient();
            Assert.True(client.Login("carl@example.com", "pw"));
            iCloudBackup backup = client.GetBackupList().Single();
            // the filter CreateDownloadFilter makes for contacts, call history and messages
            Dictionary<string, object> filter = new Dictionary<string, object>
            {
                { "HomeDomain", new List<string> { "Library/AddressBook/AddressBook.sqlitedb", "Library/AddressBook/AddressBookImages.sqlitedb",
                    "Library/CallHistoryDB/CallHistory.storedata", "Library/SMS/sms.db" } },
                { "WirelessDomain", new List<string> { "Library/CallHistory/call_history.db" } },
                { "MediaDomain", new List<string> { "Library/SMS/Attachments" } }
            };
            string folder = TestEnvironment.NewFolder();
            List<long> progress = new List<long>();
            // Each event is recorded as an integer percentage, complete * 100 / total, so the
            // final event must report exactly 100.
            client.DownloadProgressEvent += (complete, total) => progress.Add(complete * 100 / total);

            client.DownloadBackup(backup, filter, folder);

            Assert.Equal(100, progress.Last());
            // The four files that exist and match the filter land flat in the target folder: the
            // address book, the iOS 8 call database, the message database and the one attachment.
            // Filter entries with no matching file add nothing, and the notes file is not in the
            // filter.
            Assert.Equal(4, Directory.GetFiles(folder).Length);
            ManifestManager manifest = new ManifestManager(folder);
            // The manifest still lists files that were not downloaded, marking them with
            // IsFileExist false, as the notes file shows.
            Dictionary<string, List<ManifestDataModel>> domains = manifest.ReadICloudManifestDataBase(backup, client);
            Assert.False(domains["HomeDomain"].Single(m => m.FilePath == "Library/Notes/notes.sqlite").IsFileExist);
            // read from the downloaded files, as the iCloud scan's GetBackupFile hands them on
            string addressBook = domains["HomeDomain"].Single(m => m.FilePath == "Library/AddressBook/AddressBook.sqlitedb").FileBackUpPath;
            // FileBackUpPath is the local path of the downloaded copy, and the readers open it
            // directly.
            global::SqliteDAO.Model.ContactModel ann = Assert.Single(new ContactManager(addressBook, null).QueryData());
            Assert.Equal(("Ann", "Lee"), (ann.FirstName, ann.LastName));
            // The chat's contact name is expected to resolve to the person's first and last name
            // through the address book. The MediaDomain entries are passed in so that the
            // attachment's AttCachePath points at the 30-byte file.
            SMSChatModel chat = Assert.Single(new SmsManager(domains["HomeDomain"].Single(m => m.FilePath == "Library/SMS/sms.db").FileBackUpPath,
                false, addressBook, domains["MediaDomain"], null).QueryData());
            Assert.Equal(("Ann Lee", "Hello"), (chat.ContactName, chat.MsgModelList.Single().MsgText));
            Assert.Equal(30, File.ReadAllBytes(chat.MsgModelList.Single().AttachmentList.Single().AttachDetailList.Single().AttCachePath).Length);
            // Address and duration must come back exactly as stored in the single ZCALLRECORD row.
            var call = Assert.Single(new CallHistoryManager(domains["HomeDomain"].Single(m => m.FilePath == "Library/CallHistoryDB/CallHistory.storedata").FileBackUpPath,
                addressBook, true).QueryData());
            Assert.Equal(("+15550001", 65), (call.Address, call.Duration));
        }

        [Fact]
        public void DriveFoldersAreBrowsedDownToTheirFilesAndUpToTheRoot()
        {
            string account = MakeAccount("dora@example.com", "pw");
            iCloudClient client = new iCloudClient();
            Assert.True(client.Login("dora@example.com", "pw"));

            // Drive ids are strings such as "FOLDER::/". The root has an empty ParentId, and its
            // items are expected with the file listed before the folder.
            IMBiCloudDriveFolderEntity root = client.GetDriveChild("FOLDER::/");
            Assert.Equal("", root.ParentId);
            Assert.Equal(new[] { "FILE", "FOLDER" }, root.FileItemsList.Select(i => i.Type));
            // The file name is split at the extension, so "Report.txt" gives Name "Report" and
            // Extension "txt", and Size is the 50-byte length.
            IMBiCloudDriveFileEntity report = root.FileItemsList[0];
            Assert.Equal("Report", report.Name);
            Assert.Equal("txt", report.Extension);
            Assert.Equal(50, report.Size);
            // A child folder is opened by passing an item's Drivewsid to GetDriveChild, and its
            // ParentId is then the root's id.
            IMBiCloudDriveFolderEntity trip = client.GetDriveChild(root.FileItemsList[1].Drivewsid);
            Assert.Equal("Trip", trip.Name);
            Assert.Equal("FOLDER::/", trip.ParentId);
            IMBiCloudDriveFileEntity plan = trip.FileItemsList.Single(i => i.Type == "FILE");
            // going back up from a nested folder: the parent keeps its name
            IMBiCloudDriveFolderEntity days = client.GetDriveChild(trip.FileItemsList.Single(i => i.Type == "FOLDER").Drivewsid);
            Assert.Equal("Trip", client.GetDriveChild(days.ParentId).Name);
            Assert.Equal("com.apple.pages", plan.Zone);
            // Downloading returns a file URI whose local path is the file inside the account's
            // Drive folder. An unknown id returns an empty string instead.
            string url = client.DownloadiCloudDrive(plan.Docwsid, plan.Zone, "");
            Assert.Equal(Path.Combine(account, "Drive", "Trip", "Plan.pages"), new Uri(url).LocalPath);
            Assert.Equal("", client.DownloadiCloudDrive("FILE::/missing.txt", "", ""));
        }
    }
}

/*
 * Both scan modes are exercised against folders laid out like a phone's file system. Normal mode
 * sets DATARECOVERY_DEVICE_FOLDER, waits for DeviceListener to report the device, and copies
 * databases off it with CopyFileFromDevice before each reader runs. Advanced mode sets
 * DATARECOVERY_RAMDISK_FOLDER and reads the same kind of layout through SFTPClient's DownloadFile.
 * Each reader gets a local copy of its database plus the device or client, so it can check or
 * fetch the files the rows point to. The assertions show which rows survive that check and what
 * each reader builds from them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BackupProject.DataCenter;
using DataRecovery.DataCenter;
using DataRecovery.DataCenter.Backup;
using DataRecovery.DataCenter.DataBaseParse;
using DataRecovery.DataCenter.Books;
using DataRecovery.DataCenter.MediaSqliteParses;
using DataRecovery.DataCenter.Ringtone;
using DeviceConnector;
using ToolsBag.Plist;
using Xunit;
using ManifestDataModel = ToolsBag.BackupTools.ManifestDataModel;

namespace DataRecovery.Tests.DataRecovery
{
    /// <summary>
    /// The readers ScanViewModel joins for the phone in normal mode (the phone stand-in,
    /// DATARECOVERY_DEVICE_FOLDER) and for the ramdisk in advanced mode (SFTPClient over
    /// DATARECOVERY_RAMDISK_FOLDER), each file copied off the phone as ScanViewModel copies it.
    /// ScanViewModel itself holds DataTypeModels (WPF values), so the tests call the readers.
    /// VoiceMemosManager and AppFileManager don't load here: the first reads MainWindowViewModel
    /// (a WPF UserControl field) in its constructor, the second fills DataTypeModels.
    /// </summary>
    [Collection("Phone stand-in")]
    public class PhoneScanTests
    {
        /// <summary>
        /// The class shares this queue, and devices are never removed from it. Each test therefore
        /// plugs in a phone with its own serial so PlugIn cannot match a device left by another
        /// test. A concurrent queue lets the Connected handler enqueue while PlugIn enumerates it.
        /// </summary>
        private static readonly ConcurrentQueue<iDevice> connected = new ConcurrentQueue<iDevice>();

        /// <summary>
        /// A static constructor runs once per type, so the handler is subscribed once. xUnit
        /// creates a new instance of the class for every test, and an instance constructor would
        /// stack duplicate handlers.
        /// </summary>
        static PhoneScanTests()
        {
            DeviceListener.Connected += (sender, e) => connected.Enqueue((iDevice)sender);
        }

        /// <summary>
        /// WillEncrypt is the value CheckDeviceBackUpEncryption reports, as the two tests'
        /// assertions show. The empty Media folder exists even when a test adds nothing beneath it.
        /// </summary>
        private static string NewPhone(string serial, bool willEncrypt)
        {
            string folder = TestEnvironment.NewFolder();
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { "SerialNumber", serial }, { "UniqueDeviceID", "00008030" + serial }, { "ProductVersion", "8.1" }, { "WillEncrypt", willEncrypt }
            }, Path.Combine(folder, "Lockdown.plist"));
            Directory.CreateDirectory(Path.Combine(folder, "Media"));
            return folder;
        }

        /// <summary>
        /// The folder variable is set before ListenForEvents so the listener picks up this phone's
        /// folder. The loop polls every 50 ms and gives up after 20 s. If the serial never arrives,
        /// Last throws InvalidOperationException, so the test fails here rather than in a reader.
        /// </summary>
        private static iDevice PlugIn(string folder, string serial)
        {
            Environment.SetEnvironmentVariable("DATARECOVERY_DEVICE_FOLDER", folder);
            DeviceListener.ListenForEvents(Configure.getInstence());
            Stopwatch watch = Stopwatch.StartNew();
            while (!connected.Any(d => d.SerialNumber == serial) && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
            }
            return connected.Last(d => d.SerialNumber == serial);
        }

        /// <summary>
        /// Both assets are camera-roll rows in the same directory with a recorded size of 4. Both
        /// the phone test and the ramdisk test use this schema, and each supplies the file for only
        /// one asset (IMG_0001 on the phone, IMG_0002 on the ramdisk). The single photo each reader
        /// returns shows that the file check decides which rows are kept.
        /// </summary>
        private const string Photos = @"
create table ZGENERICASSET(Z_PK integer primary key, ZHEIGHT integer, ZWIDTH integer, ZKIND integer, ZSAVEDASSETTYPE integer,
  ZDATECREATED real, ZMODIFICATIONDATE real, ZDIRECTORY text, ZFILENAME text);
create table ZADDITIONALASSETATTRIBUTES(ZASSET integer, ZORIGINALFILESIZE integer);
insert into ZGENERICASSET values(1, 480, 640, 0, 3, 400000000, 400000000, 'DCIM/100APPLE', 'IMG_0001.JPG'),
  (2, 480, 640, 0, 3, 400000000, 400000000, 'DCIM/100APPLE', 'IMG_0002.JPG');
insert into ZADDITIONALASSETATTRIBUTES values(1, 4), (2, 4);";

        [Fact]
        public void ThePhonesPhotosSongsRingtonesBooksAndWhatsAppChatsAreFound()
        {
            string phone = NewPhone("F3PH1", false);
            string media = Path.Combine(phone, "Media");
            TestEnvironment.AddDatabase(media, "PhotoData/Photos.sqlite", Photos);
            TestEnvironment.AddFile(media, "DCIM/100APPLE/IMG_0001.JPG", new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 });
            // The ringtone plist keys each entry by file name and gives only the display name and
            // duration. The expected size of 300 comes from the file written under Ringtones
            // below, not from the plist.
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { "Ringtones", new Dictionary<string, object> { { "RING.m4r", new Dictionary<string, object> { { "Name", "Bell" }, { "Total Time", 3000L } } } } }
            }, Path.Combine(Directory.CreateDirectory(Path.Combine(media, "iTunes_Control/iTunes")).FullName, "Ringtones.plist"));
            TestEnvironment.AddFile(media, "iTunes_Control/Ringtones/RING.m4r", new byte[300]);
            // The epub is a folder holding a mimetype file. Books.plist stores its path relative
            // to the Books folder, and BooksManager reports it as /Books/Story.epub.
            TestEnvironment.AddFile(media, "Books/Story.epub/mimetype", new byte[20]);
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { "Books", new List<object> { new Dictionary<string, object> { { "Artist", "Ann" }, { "Name", "Story" }, { "Path", "Story.epub" } } } }
            }, Path.Combine(media, "Books/Books.plist"));
            // Item 11's file is found by joining base location 3's path with its location, giving
            // /iTunes_Control/Music/F00/AAAA.mp3. Item 12 has an empty location and size 0, and it
            // is still listed, with an empty path.
            TestEnvironment.AddDatabase(media, "iTunes_Control/iTunes/MediaLibrary.sqlitedb", @"
create table item(item_pid integer primary key, media_type integer, base_location_id integer);
create table item_extra(item_pid integer primary key, title text, location text, file_size integer, total_time_ms real, year integer);
create table base_location(base_location_id integer primary key, path text);
create table container(container_pid integer primary key, name text, distinguished_kind integer);
create table container_items(container_pid integer, item_pid integer, position integer);
insert into base_location values(3, 'iTunes_Control/Music/F00');
insert into item values(11, 8, 3), (12, 1, 3);
insert into item_extra values(11, 'Song', 'AAAA.mp3', 40, 180000, 2014), (12, 'Online', '', 0, 200000, 2015);");
            TestEnvironment.AddFile(media, "iTunes_Control/Music/F00/AAAA.mp3", new byte[40]);
            // These two files sit in the Music folder, but no library row names them.
            // QueryDeleteTracks reports them as deleted tracks titled by their file names.
            TestEnvironment.AddFile(media, "iTunes_Control/Music/F01/CCCC.mp3", new byte[60]);
            TestEnvironment.AddFile(media, "iTunes_Control/Music/F01/DDDD.mp3", new byte[70]);
            // two WhatsApp chats with a picture each: the chats in the app group's container, the pictures in the app's
            TestEnvironment.AddDatabase(phone, "Applications/group.net.whatsapp.WhatsApp.shared/ChatStorage.sqlite", Backup.BackupScanTests.WhatsAppTables + @"
insert into ZWACHATSESSION values(2, 0, 0, 2, null, 400000100, '15550002@s.whatsapp.net', 'Bob');
create table ZWAMEDIAITEM(Z_PK integer primary key, ZFILESIZE integer, ZMESSAGE integer, ZMEDIALOCALPATH text, ZMEDIAURL text, ZTITLE text,
  ZVCARDNAME text, ZVCARDSTRING text, ZXMPPTHUMBPATH text);
insert into ZWAMESSAGE values(1, 8, 1, 1, 0, 1, 400000000, '15550001@s.whatsapp.net', null, 'Ann', 'S1', null),
  (2, 8, 1, 2, 0, 2, 400000100, '15550002@s.whatsapp.net', null, 'Bob', 'S2', null);
insert into ZWAMEDIAITEM values(1, 2, 1, 'Media/15550001@s.whatsapp.net/a/beach.jpg', null, null, null, null, null),
  (2, 2, 2, 'Media/15550002@s.whatsapp.net/b/cake.jpg', null, null, null, null, null);");
            // The chat database lives in the app group's container, while the media paths in
            // ZWAMEDIAITEM resolve under the app's own Library folder. Giving the two pictures
            // different bytes lets the final assertion tell which file each chat received.
            TestEnvironment.AddFile(phone, "Applications/net.whatsapp.WhatsApp/Library/Media/15550001@s.whatsapp.net/a/beach.jpg", new byte[] { 0xFF, 0xD1 });
            TestEnvironment.AddFile(phone, "Applications/net.whatsapp.WhatsApp/Library/Media/15550002@s.whatsapp.net/b/cake.jpg", new byte[] { 0xFF, 0xD2 });
            iDevice device = PlugIn(phone, "F3PH1");
            Assert.False(BackupHelper.CheckDeviceBackUpEncryption(device));
            string local = TestEnvironment.NewFolder();

            string photoDb = Path.Combine(local, "Photos.sqlite");
            // Each reader opens a local copy of its database but keeps the device, so it can check
            // on the phone whether each referenced file still exists.
            device.CopyFileFromDevice("/PhotoData/Photos.sqlite", photoDb);
            // the photo whose file is gone from the phone is left out
            var photo = Assert.Single(new PhotoManager(photoDb, device).QueryData());
            Assert.Equal("DCIM\\100APPLE\\IMG_0001.JPG", photo.Path);
            Assert.Equal(global::SqliteDAO.Model.PhotoType.CameroRoll, photo.Type);

            RingtoneModel ringtone = Assert.Single(new ParseRingtone(device, false, Path.Combine(local, "Ringtone")).Parse());
            Assert.Equal(("Bell", "/iTunes_Control/Ringtones/RING.m4r", 300.0), (ringtone.FileName, ringtone.FilePath, ringtone.FileSize));

            // the songs the library no longer lists are found in the Music folder as deleted, beside a song with no file
            MediaLibrarySqliteParse library = new MediaLibrarySqliteParse(device, false, Path.Combine(local, "Media"));
            // The library is read and closed before QueryDeleteTracks scans the Music folder. The
            // resulting list holds library tracks first, then the deleted ones, in the order
            // asserted below.
            library.OpenDB();
            library.QueryMediaLibrary();
            library.CloseDB();
            library.QueryDeleteTracks();
            Assert.Equal(new[] { ("Song", "/iTunes_Control/Music/F00/AAAA.mp3", false), ("Online", "", false), ("CCCC.mp3", "/iTunes_Control/Music/F01/CCCC.mp3", true),
                ("DDDD.mp3", "/iTunes_Control/Music/F01/DDDD.mp3", true) },
                library.TrackList.Select(t => (t.Title, t.Path, t.IsDeleteData)));

            BooksManager books = new BooksManager(device, false, Directory.CreateDirectory(Path.Combine(local, "Books")).FullName);
            books.ReadPlistData();
            BookDataModal book = Assert.Single(books.BooksDataList);
            Assert.Equal(("Story", "/Books/Story.epub"), (book.BooksName, book.BooksPath));

            // the chats and their pictures, as the scan reads them off the phone
            var source = new ScanSource(null, null, TestEnvironment.NewFolder(), null, device);
            var chats = new WhatsAppManager(source.GetBackupFile("AppDomainGroup-group.net.whatsapp.WhatsApp.shared", "ChatStorage.sqlite"),
                source.GetFiles("AppDomain-net.whatsapp.WhatsApp", ""), null).GetChatSession();
            Assert.Equal(new[] { ("Ann", new byte[] { 0xFF, 0xD1 }), ("Bob", new byte[] { 0xFF, 0xD2 }) },
                chats.Select(c => (c.ChatName, File.ReadAllBytes(c.MsgModelList.Single().MsgAttachList.Single().RealAttachLocalPath))));
        }

        [Fact]
        public void APhoneWhoseBackupsAreEncryptedIsRefused()
        {
            // Here WillEncrypt is true, and a null device reads as not encrypted.
            iDevice device = PlugIn(NewPhone("F3PH2", true), "F3PH2");

            Assert.True(BackupHelper.CheckDeviceBackUpEncryption(device));
            Assert.False(BackupHelper.CheckDeviceBackUpEncryption(null));
        }

        [Fact]
        public void MessagesWithTheirAttachmentsWhatsAppAndPhotosAreFoundOnTheRamdisk()
        {
            string ramdisk = TestEnvironment.NewFolder();
            string mobile = Path.Combine(ramdisk, "mnt2/mobile");
            // Message 2 is later than message 1 and carries attachment 5, and its text is U+FFFC,
            // the object replacement character. The attachment path starts with ~, and it resolves
            // under mnt2/mobile, where the file is written next.
            TestEnvironment.AddDatabase(mobile, "Library/SMS/sms.db", Backup.BackupScanTests.SmsTables + @"
insert into chat values(1, 'SMS;-;+15550001', '+15550001', 'SMS');
insert into handle values(1, '+15550001');
insert into message values(1, 'Hello', 1, null, 400000000, 0, 1, 1, 0, 1, 0), (2, '￼', 1, null, 400000100, 0, 1, 1, 1, 0, 1);
insert into chat_message_join values(1, 1), (1, 2);
insert into attachment values(5, 'AT-1', 400000100, 400000100, '~/Library/SMS/Attachments/ab/12/AT-1/IMG_9.jpg', 'public.jpeg', 'image/jpeg', 5, 1);
insert into message_attachment_join values(2, 5);");
            TestEnvironment.AddFile(mobile, "Library/SMS/Attachments/ab/12/AT-1/IMG_9.jpg", new byte[] { 0xFF, 0xD8, 0xFF, 0xE1 });
            TestEnvironment.AddDatabase(mobile, "Media/PhotoData/Photos.sqlite", Photos);
            TestEnvironment.AddFile(mobile, "Media/DCIM/100APPLE/IMG_0002.JPG", new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 });
            // The WhatsApp database is a local file here, as if already copied off the device.
            // Only the partner's picture is fetched over SFTP.
            string whatsApp = Path.Combine(TestEnvironment.NewFolder(), "ChatStorage.sqlite");
            TestEnvironment.AddDatabase(Path.GetDirectoryName(whatsApp), "ChatStorage.sqlite", @"
create table ZWACHATSESSION(Z_PK integer primary key, ZSESSIONTYPE integer, ZUNREADCOUNT integer, ZLASTMESSAGE integer, ZGROUPINFO integer,
  ZLASTMESSAGEDATE real, ZCONTACTJID text, ZPARTNERNAME text);
create table ZWAMESSAGE(Z_PK integer primary key, ZMESSAGESTATUS integer, ZMESSAGETYPE integer, ZCHATSESSION integer, ZISFROMME integer,
  ZMEDIAITEM integer, ZMESSAGEDATE real, ZFROMJID text, ZTOJID text, ZPUSHNAME text, ZSTANZAID text, ZTEXT text);
insert into ZWACHATSESSION values(1, 0, 0, 1, null, 400000000, '15550001@s.whatsapp.net', 'Ann');
insert into ZWAMESSAGE values(1, 8, 0, 1, 0, null, 400000000, '15550001@s.whatsapp.net', null, 'Ann', 'S1', 'Hi there');");
            // Two app containers are laid out, and only one holds WhatsApp.app. The profile
            // picture, named after the partner's number, is in that container, so finding it shows
            // the manager picks the container by the app bundle.
            TestEnvironment.AddFile(mobile, "Applications/0B1E2D3C-4A5B-6C7D-8E9F-A0B1C2D3E4F5/Notes.app/Info.plist", new byte[] { 1 });
            TestEnvironment.AddFile(mobile, "Applications/9F3C1A2B-7D4E-4F60-8A1B-2C3D4E5F6A7B/WhatsApp.app/Info.plist", new byte[] { 1 });
            TestEnvironment.AddFile(mobile, "Applications/9F3C1A2B-7D4E-4F60-8A1B-2C3D4E5F6A7B/Library/Media/Profile/15550001-1400000000.jpg", new byte[] { 0xFF, 0xD8, 0xFF, 0xE2 });
            Environment.SetEnvironmentVariable("DATARECOVERY_RAMDISK_FOLDER", ramdisk);
            // SFTPClient reads the ramdisk folder variable set just above, so every /mnt2 path
            // maps into that folder.
            SFTPClient sftp = new SFTPClient();
            string local = TestEnvironment.NewFolder();

            string smsDb = Path.Combine(local, "sms.db");
            sftp.DownloadFile("/mnt2/mobile/Library/SMS/sms.db", smsDb);
            var chat = Assert.Single(new SmsManager(smsDb, false, null, null, sftp).QueryData());
            // Messages come newest first, so the attachment message precedes Hello, and the
            // attachment copied into AttCachePath has the ramdisk file's bytes.
            Assert.Equal(new[] { "￼", "Hello" }, chat.MsgModelList.Select(m => m.MsgText));
            var attachment = chat.MsgModelList[0].AttachmentList.Single().AttachDetailList.Single();
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE1 }, File.ReadAllBytes(attachment.AttCachePath));

            // the chat partner's picture comes off the ramdisk, from the container that holds WhatsApp.app
            var whatsAppChat = Assert.Single(new WhatsAppManager(whatsApp, new List<ManifestDataModel>(), sftp).GetChatSession());
            Assert.Equal("Hi there", whatsAppChat.MsgModelList.Single().MsgText);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE2 }, File.ReadAllBytes(whatsAppChat.ChatImage));

            string photoDb = Path.Combine(local, "Photos.sqlite");
            sftp.DownloadFile("/mnt2/mobile/Media/PhotoData/Photos.sqlite", photoDb);
            var photo = Assert.Single(new PhotoManager(photoDb, sftp).QueryData());
            // In advanced mode the photo path keeps the full ramdisk path with backslashes, while
            // in phone mode it is relative to Media.
            Assert.Equal("\\mnt2\\mobile\\Media\\DCIM\\100APPLE\\IMG_0002.JPG", photo.Path);
        }
    }
}

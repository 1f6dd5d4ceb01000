/*
 * Tests that build small iTunes-style backups with BackupFolder and read them back the way the
 * scan does. ManifestManager turns a backup folder into a map from domain to file records, each
 * naming its device path and the local file holding it. Those local paths go straight to the
 * category managers and DALs, or through ScanSource, which also lists folders. For an encrypted
 * backup, ScanSource first gets a DecriptionAbove4 whose password has already passed
 * VerifyPassword. The SQL constants are shared schemas, and each test inserts only the rows its
 * assertions need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BackupProject.Backup.BackupDecription.Decriptions;
using BackupProject.DataCenter;
using DataRecovery.DataCenter;
using DataRecovery.DataCenter.Backup;
using DataRecovery.DataCenter.DataBaseParse;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using SqliteDAO.DeviceData;
using SqliteDAO.Interface;
using ToolsBag.Plist;
using Xunit;
using ManifestDataModel = ToolsBag.BackupTools.ManifestDataModel;
using MBFileRecord = ToolsBag.BackupTools.MBFileRecord;

namespace DataRecovery.Tests.Backup
{
    /// <summary>
    /// Recovering from an iTunes backup: the backup's index is read by ManifestManager and
    /// each category by its manager, the way ScanViewModel joins them (its DataTypeModels hold WPF
    /// values, so the tests call the managers themselves); the list of backups by BackupHelper, as
    /// GetBackupFoldersInfo reads it (its BackUpFolderModel holds a Visibility). WhatsAppManager
    /// clears its temp folder when it starts, so these run apart from the ramdisk scan's
    /// (PhoneScanTests).
    /// </summary>
    [Collection("Phone stand-in")]
    public class BackupScanTests
    {
        /// <summary>The tables of sms.db that the messages reader queries.</summary>
        internal const string SmsTables = @"
create table chat(ROWID integer primary key, guid text, chat_identifier text, service_name text);
create table handle(ROWID integer primary key, id text);
create table message(ROWID integer primary key, text text, handle_id integer, subject text, date integer, date_read integer,
  is_delivered integer, is_finished integer, cache_has_attachments integer, is_read integer, is_sent integer);
create table chat_message_join(chat_id integer, message_id integer);
create table attachment(ROWID integer primary key, guid text, created_date integer, start_date integer, filename text, uti text,
  mime_type text, transfer_state integer, is_outgoing integer);
create table message_attachment_join(message_id integer, attachment_id integer);
";

        /// <summary>The tables of ChatStorage.sqlite that the WhatsApp reader queries, with one chat.</summary>
        internal const string WhatsAppTables = @"
create table ZWACHATSESSION(Z_PK integer primary key, ZSESSIONTYPE integer, ZUNREADCOUNT integer, ZLASTMESSAGE integer, ZGROUPINFO integer,
  ZLASTMESSAGEDATE real, ZCONTACTJID text, ZPARTNERNAME text);
create table ZWAMESSAGE(Z_PK integer primary key, ZMESSAGESTATUS integer, ZMESSAGETYPE integer, ZCHATSESSION integer, ZISFROMME integer,
  ZMEDIAITEM integer, ZMESSAGEDATE real, ZFROMJID text, ZTOJID text, ZPUSHNAME text, ZSTANZAID text, ZTEXT text);
insert into ZWACHATSESSION values(1, 0, 0, 1, null, 400000000, '15550001@s.whatsapp.net', 'Ann');";

        /// <summary>
        /// Relative path of the contacts database in HomeDomain. It is read for contacts, and
        /// messages and calls also get it for resolving names.
        /// </summary>
        private const string AddressBook = "Library/AddressBook/AddressBook.sqlitedb";

        /// <summary>
        /// Resolves a device path to the local file behind it. It looks up the domain and takes the
        /// one record whose FilePath matches exactly. A missing domain throws KeyNotFoundException,
        /// and zero or several matches make Single throw, so a badly built backup fails the test
        /// here rather than in a reader.
        /// </summary>
        private static string FileOf(Dictionary<string, List<ManifestDataModel>> manifest, string domain, string path)
        {
            return manifest[domain].Single(m => m.FilePath == path).FileBackUpPath;
        }

        /// <summary>
        /// Builds backups in the real per-user MobileSync folder and checks both the listing and
        /// the details BackupHelper reads from each Manifest.plist.
        /// </summary>
        [Fact]
        public void BackupsAreListedWithTheirDeviceTimeSerialAndLock()
        {
            // where iTunes keeps the backups, under the application-data folder
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer\\MobileSync\\Backup");
            // Three folders: a well-formed backup, one whose Manifest.plist is not a plist, and
            // one with no Manifest.plist at all.
            string backup = Path.Combine(root, "0123abcd"), damaged = Path.Combine(root, "damaged");
            Directory.CreateDirectory(backup);
            Directory.CreateDirectory(damaged);
            Directory.CreateDirectory(Path.Combine(root, "no-manifest"));
            // The date is built in UTC and compared after ToUniversalTime, so the assertion holds
            // in any machine time zone.
            DateTime date = new DateTime(2015, 3, 1, 8, 30, 0, DateTimeKind.Utc);
            // A binary plist holding the keys checked below, with the device details nested under
            // Lockdown as a dictionary of their own.
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { "Date", date }, { "IsEncrypted", true }, { "BackupKeyBag", new byte[4] },
                { "Lockdown", new Dictionary<string, object> { { "DeviceName", "Ann's iPhone" }, { "ProductVersion", "9.3" }, { "SerialNumber", "F2LN1" } } }
            }, Path.Combine(backup, "Manifest.plist"));
            File.WriteAllText(Path.Combine(damaged, "Manifest.plist"), "not a plist");

            // Only folders that hold a Manifest.plist are listed, whether or not it parses, so the
            // folder without one is missing. Sorting ordinally makes the comparison independent of
            // the order the folders are enumerated in.
            Assert.Equal(new[] { backup, damaged }, BackupHelper.GetiTunesBackupFolders().OrderBy(f => f, StringComparer.Ordinal));
            Dictionary<string, object> info = BackupHelper.GetInfoDic(backup);
            // Values come back typed as object, so the nested Lockdown dictionary needs a cast
            // before its keys can be read.
            var lockdown = (Dictionary<string, object>)info["Lockdown"];
            Assert.Equal(("Ann's iPhone", "F2LN1", "9.3"), (lockdown["DeviceName"], lockdown["SerialNumber"], lockdown["ProductVersion"]));
            Assert.Equal(date, ((DateTime?)info["Date"]).Value.ToUniversalTime());
            var helper = new BackupHelper(backup);
            // All three checks run on the well-formed manifest, which has IsEncrypted true and a
            // BackupKeyBag entry.
            Assert.True(helper.IsEncrypted() && helper.BlockAbove4() && !helper.BackupFileDamaged());
            // a manifest that doesn't parse leaves the backup out of the list
            Assert.Null(BackupHelper.GetInfoDic(damaged));
            // The unparsable manifest is the case BackupFileDamaged reports.
            Assert.True(new BackupHelper(damaged).BackupFileDamaged());
        }

        /// <summary>
        /// One unencrypted backup carries five HomeDomain databases and one MediaDomain file, and
        /// each category's manager reads its own database from it.
        /// </summary>
        [Fact]
        public void ContactsMessagesCallsCalendarAndBookmarksAreReadFromABackup()
        {
            var backup = new BackupFolder();
            // The two multi-value rows both belong to person 1, with property 3 and property 4.
            // The assertions below read them back as the phone and the email.
            backup.AddDatabase("HomeDomain", AddressBook, @"
create table ABPerson(ROWID integer primary key, First text, Middle text, Last text, DisplayName text, Nickname text, Organization text,
  Department text, JobTitle text, Note text, Birthday text);
create table ABMultiValue(UID integer primary key, record_id integer, property integer, identifier integer, label integer, value text);
create table ABMultiValueLabel(value text);
create table ABMultiValueEntry(parent_id integer, key integer, value text);
insert into ABPerson values(1, 'Ann', null, 'Lee', null, null, 'Acme', null, null, null, null);
insert into ABMultiValue values(10, 1, 3, 0, 1, '+15550001'), (11, 1, 4, 0, 1, 'ann@example.org');
insert into ABMultiValueLabel values('_$!<Mobile>!$_');
create table ABPersonFullTextSearch_content(docid integer, c0First text, c1Last text, c2Middle text, c15Phone text);
insert into ABPersonFullTextSearch_content values(1, 'Ann', 'Lee', null, '+15550001 15550001');");
            // A three-byte blob for record 1; it comes back unchanged as the contact's Image.
            backup.AddDatabase("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb", @"
create table ABFullSizeImage(record_id integer, data blob);
insert into ABFullSizeImage values(1, x'FFD8FF');");
            // Two messages in one chat. Message 2's text is the object replacement character, its
            // cache_has_attachments is 1 and it is joined to attachment 5. That attachment row has
            // a null start_date and a filename starting with "~/".
            backup.AddDatabase("HomeDomain", "Library/SMS/sms.db", SmsTables + @"
insert into chat values(1, 'SMS;-;+15550001', '+15550001', 'SMS');
insert into handle values(1, '+15550001');
insert into message values(1, 'Hello', 1, null, 400000000, 0, 1, 1, 0, 1, 0), (2, '￼', 1, null, 400000100, 0, 1, 1, 1, 0, 1);
insert into chat_message_join values(1, 1), (1, 2);
insert into attachment values(5, 'AT-1', 400000100, null, '~/Library/SMS/Attachments/ab/12/AT-1/IMG_1.jpg', 'public.jpeg', 'image/jpeg', 5, 1);
insert into message_attachment_join values(2, 5);");
            // The attachment's bytes sit in MediaDomain at the attachment row's filename without
            // its "~/" prefix. That is where the reader has to find them through the attachment
            // file list.
            backup.AddFile("MediaDomain", "Library/SMS/Attachments/ab/12/AT-1/IMG_1.jpg", new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 });
            // One call lasting 65 seconds, with ZORIGINATED 1 and a fractional ZDATE, so both the
            // formatted duration and the exact timestamp can be checked.
            backup.AddDatabase("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata", @"
create table ZCALLRECORD(Z_PK integer primary key, ZADDRESS text, ZDATE real, ZDURATION real, ZANSWERED integer, ZORIGINATED integer, ZCALLTYPE integer);
insert into ZCALLRECORD values(1, '+15550001', 400000000.5, 65, 1, 1, 1);");
            // One item with entity_type 2 whose location_id points at the Location row, so its
            // location comes back as that row's title.
            backup.AddDatabase("HomeDomain", "Library/Calendar/Calendar.sqlitedb", @"
create table CalendarItem(ROWID integer primary key, summary text, description text, start_date real, end_date real, completion_date real,
  all_day integer, url text, entity_type integer, location_id integer);
create table Location(ROWID integer primary key, title text);
insert into Location values(1, 'Office');
insert into CalendarItem values(1, 'Review', 'Quarterly', 400000000, 400003600, null, 0, null, 2, 1);");
            // Row 0 is the root folder, row 1 a bookmark under it, and row 2 a folder under it
            // with a null order_index.
            backup.AddDatabase("HomeDomain", "Library/Safari/Bookmarks.db", @"
create table bookmarks(id integer primary key, parent integer, type integer, title text, url text, order_index integer);
insert into bookmarks values(0, null, 1, '', null, 0), (1, 0, 0, 'Example', 'http://example.org/', 0), (2, 0, 1, 'Favourites', null, null);");

            var manifest = new ManifestManager(backup.Path).ReadManifestDataBase();
            // No decryptor is given because this backup is not encrypted; the output folder is
            // fresh for this test.
            var source = new ScanSource(manifest, null, TestEnvironment.NewFolder(), null, null);

            var contacts = new ContactManager(FileOf(manifest, "HomeDomain", AddressBook),
                FileOf(manifest, "HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb"));
            // the deleted-record reader (the SQLiteLibrary stand-in) finds none
            var contactList = contacts.QueryData();
            // Single also proves the manager returns the one person only once, with no duplicate
            // from the image or full-text tables.
            var ann = contactList.Single();
            Assert.Equal(("Ann", "Lee", "Acme"), (ann.FirstName, ann.LastName, ann.Company));
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, ann.Image);
            Assert.Equal("+15550001", ann.ContactDetailList.Single(v => v.ContentType == global::SqliteDAO.Model.ContactContentType.Phone).Value);
            Assert.Equal("ann@example.org", ann.ContactDetailList.Single(v => v.ContentType == global::SqliteDAO.Model.ContactContentType.Email).Value);

            // the attachment has no start date
            var chats = new SmsManager(FileOf(manifest, "HomeDomain", "Library/SMS/sms.db"), false, FileOf(manifest, "HomeDomain", AddressBook),
                source.GetFiles("MediaDomain", "Library/SMS/Attachments/"), null).QueryData();
            // Both messages sit in chat 1, so they come back as a single chat.
            var chat = chats.Single();
            Assert.Equal("+15550001", chat.ChatIdentifier);
            // QueryData returns newest first: the attachment message at 400000100 comes before the
            // text at 400000000.
            Assert.Equal(new[] { "￼", "Hello" }, chat.MsgModelList.Select(m => m.MsgText));
            // Index 0 is the attachment message in this newest-first order.
            var attachment = chat.MsgModelList[0].AttachmentList.Single().AttachDetailList.Single();
            Assert.Equal("IMG_1.jpg", attachment.FileName);
            // Even without a start date the attachment is copied to its cache path with all four
            // bytes.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }, File.ReadAllBytes(attachment.AttCachePath));
            // the chat as ScanViewModel hands it to the messages detail view, and as the text and HTML
            // exports take its messages: oldest first, the attachment copied from its file in the backup
            var chatView = new SMSContactViewModel(chat);
            Assert.Equal("+15550001", chatView.PhoneNumber);
            // GetMessages(true) reverses that order to oldest first, so the attachment message
            // moves to index 1.
            var messages = chatView.GetMessages(true);
            Assert.Equal(new[] { "Hello", "￼" }, messages.Select(m => m.MsgText));
            // Export reads AttachFilePath and not AttCachePath, so both are checked to hold the
            // backup file's bytes.
            var exported = messages[1].AttachmentList.Single().AttachDetailList.Single();
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }, File.ReadAllBytes(exported.AttachFilePath));

            var call = new CallHistoryManager(FileOf(manifest, "HomeDomain", "Library/CallHistoryDB/CallHistory.storedata"),
                FileOf(manifest, "HomeDomain", AddressBook), true).QueryData().Single();
            // Duration 65 and Originated 1 come straight from ZDURATION and ZORIGINATED.
            Assert.Equal(("+15550001", 65, 1), (call.Address, call.Duration, call.Originated));
            Assert.Equal(400000000.5, call.Date);
            var callView = new CallHistoryViewModel(call, true);
            // 65 seconds is one minute and five seconds, giving "00:01:05". CallTime must equal
            // the 2001-based conversion of the same 400000000.5 timestamp.
            Assert.Equal(("+15550001", "00:01:05", CommonTool.GetDateTimeFromTimeStamp2001(400000000.5)), (callView.Number, callView.Duration, callView.CallTime));

            var calendar = new CalendarManager(FileOf(manifest, "HomeDomain", "Library/Calendar/Calendar.sqlitedb"), true).QueryData().Single();
            // AllDay is false because all_day is 0. The location is "Office" through location_id
            // 1.
            Assert.Equal(("Review", "Quarterly", "Office", 400000000.0, false), (calendar.Summary, calendar.Description, calendar.Location, calendar.StartTime, calendar.AllDay));

            // a folder without an order index doesn't end the read
            var bookmark = new BookmarkManager(FileOf(manifest, "HomeDomain", "Library/Safari/Bookmarks.db")).QueryData().Single(b => !b.IsFolder);
            // The filter drops the root and the null-order folder, leaving the single bookmark
            // row.
            Assert.Equal(("Example", "http://example.org/"), (bookmark.Title, bookmark.Url));
        }

        /// <summary>
        /// Builds a password-protected backup and checks that only the right password unlocks a
        /// file's content.
        /// </summary>
        [Fact]
        public void AnEncryptedBackupOpensWithItsPasswordOnly()
        {
            // its last byte looks like padding and stays
            byte[] content = Encoding.UTF8.GetBytes("the address book\u0001");
            // The password given here is the one VerifyPassword must accept.
            var backup = new BackupFolder(password: "secret");
            backup.AddFile("HomeDomain", AddressBook, content);

            // A fresh instance rejects the wrong password. A second instance is then used, so the
            // accepted state belongs to the one that decrypts.
            Assert.False(new DecriptionAbove4(backup.Path).VerifyPassword("wrong"));
            var decription = new DecriptionAbove4(backup.Path);
            Assert.True(decription.VerifyPassword("secret"));
            // The only HomeDomain record; its MbFileRecord is what DecryptSingleFile takes.
            var record = new ManifestManager(backup.Path).ReadManifestDataBase()["HomeDomain"].Single().MbFileRecord;
            string target = Path.Combine(TestEnvironment.NewFolder(), "AddressBook.sqlitedb");
            decription.DecryptSingleFile(record, target);
            // All 17 bytes come back, the trailing 0x01 included.
            Assert.Equal(content, File.ReadAllBytes(target));
        }

        /// <summary>
        /// Photos and WhatsApp chats come from two domains of one unencrypted backup.
        /// </summary>
        [Fact]
        public void PhotosAndWhatsAppChatsAreReadFromABackup()
        {
            var backup = new BackupFolder();
            // Asset 1 has kind 0 and saved type 3 in DCIM/100APPLE. Asset 2 has kind 1 and saved
            // type 2 in DCIM/100Cloud, with a null ZMODIFICATIONDATE.
            backup.AddDatabase("CameraRollDomain", "Media/PhotoData/Photos.sqlite", @"
create table ZGENERICASSET(Z_PK integer primary key, ZHEIGHT integer, ZWIDTH integer, ZKIND integer, ZSAVEDASSETTYPE integer,
  ZDATECREATED real, ZMODIFICATIONDATE real, ZDIRECTORY text, ZFILENAME text);
create table ZADDITIONALASSETATTRIBUTES(ZASSET integer, ZORIGINALFILESIZE integer);
insert into ZGENERICASSET values(1, 480, 640, 0, 3, 400000000, 400000000, 'DCIM/100APPLE', 'IMG_0001.JPG'),
  (2, 480, 640, 1, 2, 400000000, null, 'DCIM/100Cloud', 'IMG_0002.MOV');
insert into ZADDITIONALASSETATTRIBUTES values(1, 4), (2, 8);");
            // Only asset 1 has a file in the backup, stored under "Media/" plus its directory and
            // file name.
            backup.AddFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0001.JPG", new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 });
            // a message without a status, and a group whose information has neither a date nor a picture
            backup.AddDatabase("AppDomainGroup-group.net.whatsapp.WhatsApp.shared", "ChatStorage.sqlite", WhatsAppTables + @"
create table ZWAGROUPINFO(Z_PK integer primary key, ZCHATSESSION integer, ZCREATIONDATE real, ZCREATORJID text, ZPICTUREID text, ZPICTUREPATH text);
insert into ZWACHATSESSION values(2, 1, 0, 2, 1, 400000100, '15550009-1400000000@g.us', 'Team');
insert into ZWAGROUPINFO values(1, 2, null, null, null, null);
insert into ZWAMESSAGE values(1, null, 0, 1, 0, null, 400000000, '15550001@s.whatsapp.net', null, 'Ann', 'S1', 'Hi there');");
            // A profile thumbnail in the app's own domain. The assertion below expects it as the
            // first chat's image.
            backup.AddFile("AppDomain-net.whatsapp.WhatsApp", "Library/Media/Profile/15550001-1450000000.thumb", new byte[] { 4 });

            var domains = new ManifestManager(backup.Path).ReadManifestDataBase();
            var source = new ScanSource(domains, null, TestEnvironment.NewFolder(), null, null);

            // the second asset has no modification date
            var photos = new PhotoManager(FileOf(domains, "CameraRollDomain", "Media/PhotoData/Photos.sqlite")).QueryData();
            // Each path is ZDIRECTORY, a slash and ZFILENAME. Saved type 3 maps to CameroRoll and
            // saved type 2 to PhotoStream. Kind 1 marks the video.
            Assert.Equal(new[] { "DCIM/100APPLE/IMG_0001.JPG", "DCIM/100Cloud/IMG_0002.MOV" }, photos.Select(p => p.Path));
            Assert.Equal(new[] { global::SqliteDAO.Model.PhotoType.CameroRoll, global::SqliteDAO.Model.PhotoType.PhotoStream }, photos.Select(p => p.Type));
            Assert.Equal(new[] { false, true }, photos.Select(p => p.IsVideo));
            // the camera roll photo's file in the backup, as the scan finds it
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }, File.ReadAllBytes(FileOf(domains, "CameraRollDomain", "Media/" + photos[0].Path)));

            // The empty path prefix hands WhatsAppManager every file of the app domain, profile
            // pictures included.
            var chats = new WhatsAppManager(FileOf(domains, "AppDomainGroup-group.net.whatsapp.WhatsApp.shared", "ChatStorage.sqlite"),
                source.GetFiles("AppDomain-net.whatsapp.WhatsApp", ""), null).GetChatSession();
            // Chats come back in session order: the one-to-one chat first, then the group.
            Assert.Equal(new[] { "Ann", "Team" }, chats.Select(c => c.ChatName));
            Assert.Equal("Hi there", chats[0].MsgModelList.Single().MsgText);
            // ChatImage names a local copy holding the thumbnail's single byte.
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(chats[0].ChatImage));
            // A group whose information has no picture ends up with no image at all, rather than
            // failing the read.
            Assert.True(string.IsNullOrEmpty(chats[1].ChatImage));
        }

        /// <summary>
        /// Schemas shared with the DAL tests feed four more readers. ScanSource.GetBackupFile hands
        /// each reader its database's local path.
        /// </summary>
        [Fact]
        public void NotesRemindersVoicemailAndSafariHistoryAreReadFromABackup()
        {
            var backup = new BackupFolder();
            backup.AddDatabase("HomeDomain", "Library/Notes/notes.sqlite", global::DataRecovery.Tests.SqliteDAO.NotesTests.NotesSqlite);
            backup.AddDatabase("HomeDomain", "Library/Calendar/Calendar.sqlitedb", @"
create table CalendarItem(ROWID integer primary key, summary text, description text, start_date real, end_date real, completion_date real,
  all_day integer, url text, entity_type integer, location_id integer);
create table Location(ROWID integer primary key, title text);
insert into CalendarItem values(1, 'Review', null, 400000000, 400003600, null, 0, null, 2, null), (2, 'Call the bank', null, 400000000, 400000000, 400100000, 0, null, 3, null);");
            backup.AddDatabase("HomeDomain", "Library/Voicemail/voicemail.db", global::DataRecovery.Tests.SqliteDAO.VoiceTests.VoicemailDb);
            // AddFile returns the local file it stored; the voicemail assertion later expects
            // exactly this path as the recording's FilePath.
            string audio = backup.AddFile("HomeDomain", "Library/Voicemail/100.amr", new byte[] { 1, 2 });
            backup.AddDatabase("AppDomain-com.apple.mobilesafari", "Library/Safari/History.db", global::DataRecovery.Tests.SqliteDAO.SafariTests.HistoryDb);
            var source = new ScanSource(new ManifestManager(backup.Path).ReadManifestDataBase(), null, TestEnvironment.NewFolder(), null, null);

            // a backup with notes.sqlite only
            var notes = new NoteDataDAL(new Version(8, 4));
            // The DAL is opened from a dictionary keyed by DBTypeEnum. NotesLow names the
            // notes.sqlite kind, and the open must succeed.
            Assert.True(notes.InitDFUDataBase(new Dictionary<DBTypeEnum, string> { { DBTypeEnum.NotesLow, source.GetBackupFile("HomeDomain", "Library/Notes/notes.sqlite") } }));
            notes.QueryDataBaseData();
            Assert.Equal(new[] { ("Old list", "Old list<div>bread</div>", 400000100d), ("Gone", "Gone", 400000300d) }, notes.NoteItemList.Select(n => (n.Title, n.Content, n.ModifyDate)));

            // IsReminder picks the entity_type 3 row out of the two calendar items.
            var reminder = new CalendarManager(source.GetBackupFile("HomeDomain", "Library/Calendar/Calendar.sqlitedb"), true).QueryData().Single(c => c.IsReminder);
            Assert.Equal(("Call the bank", 400100000d), (reminder.Summary, reminder.CompletionTime));

            // the recordings as the scan hands them to the reader: each one's key is its local file
            var voicemail = new VoiceMailDataDAL(new Version(8, 4));
            voicemail.InitDFUDataBase(new Dictionary<DBTypeEnum, string> { { DBTypeEnum.VoiceMail, source.GetBackupFile("HomeDomain", "Library/Voicemail/voicemail.db") } });
            // The voicemail reader gets the recordings as MBFileRecords: Path is the
            // device-relative path and key is the local backup file.
            voicemail.mbFileRecords = source.GetFiles("HomeDomain", "Library/Voicemail/").Select(f => new MBFileRecord { Domain = "HomeDomain", Path = f.FilePath, key = f.FileBackUpPath }).ToList();
            // The DAL is pointed at the test root folder through currentPath.
            voicemail.currentPath = TestEnvironment.Root;
            voicemail.QueryDataBaseData();
            // Sender, date and duration come from the shared voicemail schema. FilePath is the
            // very file AddFile stored.
            Assert.Equal(("+15550001", audio, 1400000000d, 12d), voicemail.VoiceMailList.Select(v => (v.Sender, v.FilePath, v.Date, v.Duration)).Single());

            var history = new SafariHistoryDataDAL(new Version(8, 4));
            history.InitDFUDataBase(new Dictionary<DBTypeEnum, string> { { DBTypeEnum.SafariHistory, source.GetBackupFile("AppDomain-com.apple.mobilesafari", "Library/Safari/History.db") } });
            Assert.True(history.QueryDataBaseData());
            // Last picks the final entry of the history list, the one whose title and redirect
            // address are asserted.
            Assert.Equal(("Shop", "https://shop.example/", 600100000d), history.SafariHistoryList.Select(h => (h.Title, h.RedirectDistinationUrl, h.LastVisitDate)).Last());
        }

        /// <summary>
        /// The same readers over an encrypted backup: attachments and recordings must come out as
        /// plaintext copies.
        /// </summary>
        [Fact]
        public void MessageAndWhatsAppAttachmentsAndVoicemailComeOutOfAnEncryptedBackupDecrypted()
        {
            // The photo and voice bytes are kept so each extracted file can be compared with the
            // original content.
            byte[] photo = { 0xFF, 0xD8, 0xFF, 0xE0 }, voice = { 0x23, 0x21, 0x41, 0x4D, 0x52 };
            var backup = new BackupFolder(password: "secret");
            backup.AddDatabase("HomeDomain", "Library/SMS/sms.db", SmsTables + @"
insert into chat values(1, 'SMS;-;+15550001', '+15550001', 'SMS');
insert into handle values(1, '+15550001');
insert into message values(1, '￼', 1, null, 400000100, 0, 1, 1, 1, 0, 1);
insert into chat_message_join values(1, 1);
insert into attachment values(5, 'AT-1', 400000100, 400000100, '~/Library/SMS/Attachments/ab/12/AT-1/IMG_1.jpg', 'public.jpeg', 'image/jpeg', 5, 1);
insert into message_attachment_join values(1, 5);");
            // The message attachment stored under MediaDomain, encrypted like every other file of
            // this backup.
            backup.AddFile("MediaDomain", "Library/SMS/Attachments/ab/12/AT-1/IMG_1.jpg", photo);
            // Message 1 has media item 1. That item's ZMEDIALOCALPATH is relative to the app
            // domain's Library folder, where the opus file is added.
            backup.AddDatabase("AppDomainGroup-group.net.whatsapp.WhatsApp.shared", "ChatStorage.sqlite", WhatsAppTables + @"
create table ZWAMEDIAITEM(Z_PK integer primary key, ZFILESIZE integer, ZMESSAGE integer, ZMEDIALOCALPATH text, ZMEDIAURL text, ZTITLE text,
  ZVCARDNAME text, ZVCARDSTRING text, ZXMPPTHUMBPATH text);
insert into ZWAMESSAGE values(1, 8, 3, 1, 0, 1, 400000000, '15550001@s.whatsapp.net', null, 'Ann', 'S1', null);
insert into ZWAMEDIAITEM values(1, 5, 1, 'Media/15550001@s.whatsapp.net/a/note.opus', null, null, null, null, null);");
            backup.AddFile("AppDomain-net.whatsapp.WhatsApp", "Library/Media/15550001@s.whatsapp.net/a/note.opus", voice);
            backup.AddDatabase("HomeDomain", "Library/Voicemail/voicemail.db", global::DataRecovery.Tests.SqliteDAO.VoiceTests.VoicemailDb);
            backup.AddFile("HomeDomain", "Library/Voicemail/100.amr", voice);
            // a recording the backup lists but doesn't hold
            File.Delete(backup.AddFile("HomeDomain", "Library/Voicemail/101.amr", photo));
            var decription = new DecriptionAbove4(backup.Path);
            Assert.True(decription.VerifyPassword("secret"));
            // Passing the verified decription makes ScanSource hand out decrypted copies in place
            // of the raw backup files.
            var source = new ScanSource(new ManifestManager(backup.Path).ReadManifestDataBase(), decription, TestEnvironment.NewFolder(), null, null);

            var chat = new SmsManager(source.GetBackupFile("HomeDomain", "Library/SMS/sms.db"), false, null,
                source.GetFiles("MediaDomain", "Library/SMS/Attachments/"), null).QueryData().Single();
            var attachment = chat.MsgModelList.Single().AttachmentList.Single().AttachDetailList.Single();
            Assert.Equal("IMG_1.jpg", attachment.FileName);
            Assert.Equal(photo, File.ReadAllBytes(attachment.AttCachePath));

            var whatsApp = new WhatsAppManager(source.GetBackupFile("AppDomainGroup-group.net.whatsapp.WhatsApp.shared", "ChatStorage.sqlite"),
                source.GetFiles("AppDomain-net.whatsapp.WhatsApp", ""), null).GetChatSession().Single();
            var media = whatsApp.MsgModelList.Single().MsgAttachList.Single();
            // The title is the file name taken from the media path. The size comes from ZFILESIZE,
            // 5, which matches the five voice bytes.
            Assert.Equal(("note.opus", 5), (media.AttachTitle, media.AttachFileSize));
            // RealAttachLocalPath holds the decrypted opus bytes.
            Assert.Equal(voice, File.ReadAllBytes(media.RealAttachLocalPath));

            // the voicemail whose recording is missing is left out, the others still listed
            var voicemail = new VoiceMailDataDAL(new Version(8, 4));
            voicemail.InitDFUDataBase(new Dictionary<DBTypeEnum, string> { { DBTypeEnum.VoiceMail, source.GetBackupFile("HomeDomain", "Library/Voicemail/voicemail.db") } });
            voicemail.mbFileRecords = source.GetFiles("HomeDomain", "Library/Voicemail/").Select(f => new MBFileRecord { Domain = "HomeDomain", Path = f.FilePath, key = f.FileBackUpPath }).ToList();
            voicemail.currentPath = TestEnvironment.Root;
            voicemail.QueryDataBaseData();
            // Only the recording whose file survived is listed, and its FilePath reads back as the
            // decrypted voice bytes.
            Assert.Equal(voice, File.ReadAllBytes(voicemail.VoiceMailList.Single().FilePath));
        }

        /// <summary>
        /// Skype keeps one main.db per account folder. Its transfer rows name full device paths
        /// that must be mapped back to files in the app domain.
        /// </summary>
        [Fact]
        public void SkypeConversationsAreReadWithTheirMessagesAndTransferredFiles()
        {
            // The Skype app domain and the folder that holds the account folders.
            const string skype = "AppDomain-com.skype.skype", folder = "Library/Application Support/Skype/";
            var backup = new BackupFolder();
            // Message 2 carries a files element in body_xml and guid 02. The Transfers row with
            // the same guid links it to the transferred file.
            backup.AddDatabase(skype, folder + "ann.lee/main.db", @"
create table Accounts(id integer primary key, skypename text);
create table Conversations(id integer primary key, identity text, type integer, displayname text, creator text, my_status integer, meta_picture blob);
create table Messages(id integer primary key, convo_id integer, author text, from_dispname text, timestamp integer, type integer,
  sending_status integer, body_xml text, guid blob);
create table Transfers(id integer primary key, filepath text, filename text, chatmsg_guid blob);
insert into Accounts values(1, 'ann.lee');
insert into Conversations values(7, 'bob', 1, 'Bob', 'ann.lee', 1, null);
insert into Messages values(1, 7, 'bob', 'Bob', 1400000000, 61, 2, 'Hi Ann', x'01'), (2, 7, 'ann.lee', 'Ann', 1400000060, 68, 2,
  '<files><file>trip.jpg</file></files>', x'02'), (3, 7, 'ann.lee', 'Ann', 1400000120, 61, 2, 'See you', x'03');
insert into Transfers values(1, '/var/mobile/Containers/Data/Application/0A1B/Library/Caches/Transfers/trip.jpg', 'trip.jpg', x'02');");
            // The transferred file sits in the app domain at the tail of the Transfers row's full
            // device path.
            backup.AddFile(skype, "Library/Caches/Transfers/trip.jpg", new byte[] { 0xFF, 0xD8 });
            // A plain file next to the account folder, so GetNames also yields a name that has no
            // main.db.
            backup.AddFile(skype, folder + "shared.xml", new byte[] { 0x3C });
            var source = new ScanSource(new ManifestManager(backup.Path).ReadManifestDataBase(), null, TestEnvironment.NewFolder(), null, null);

            // the scan reads the main.db of each account folder
            string db = Assert.Single(source.GetNames(skype, folder).Select(account => source.GetBackupFile(skype, folder + account + "/main.db")), f => f != null);
            // The path callback lets the manager open other files of the domain, such as the
            // transfer, by their relative path.
            var manager = new SkypeManager(db, path => source.GetBackupFile(skype, path));
            var conversation = manager.GetConversations().Single();
            // SkypeName comes from the Accounts row.
            Assert.Equal("ann.lee", manager.SkypeName);
            Assert.Equal(("bob", "Bob", "See you"), (conversation.Identity, conversation.Displayname, conversation.LastMsgText));
            // Messages stay in timestamp order. The transfer message has an Attachment, so the
            // projection shows null for its body in place of its XML.
            Assert.Equal(new[] { ("bob", "Hi Ann"), ("ann.lee", null), ("ann.lee", "See you") },
                conversation.SmessageModelList.Select(m => (m.Author, m.Attachment == null ? m.Bodyxml : null)));
            var file = conversation.SmessageModelList[1].Attachment;
            // the file as exported, under its own name
            Assert.Equal(("trip.jpg", "trip.jpg"), (file.FileName, Path.GetFileName(file.LocalfilePath)));
            // The exported copy holds the two bytes stored in the backup.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(file.LocalfilePath));
        }
    }
}

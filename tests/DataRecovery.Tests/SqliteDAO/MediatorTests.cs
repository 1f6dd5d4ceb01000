/*
 * Checks the mediators that compare a backup with the device's data, each side being a reader over
 * its own temporary backup folder. A mediator is run in two ways. AnalysisRepeatData raises
 * CompareProgressEvent for each backup item the device lacks. BackupAnalysisCompareRepeatData sets
 * CompareDataCount, after which the device reader's RepeatCount holds the matches. SMS gets its
 * own test, and the other mediators go through Compare, which returns the reported items, that
 * count and the repeat count as one tuple.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.Interface;
using SqliteDAO.MediatorPattern;
using SqliteDAO.Model;
using ToolsBag.BackupTools;
using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    [Collection(BackupReaders.Name)]
    public class MediatorTests
    {
        private static readonly Version Ios9 = new Version(9, 0);

        /// <summary>A backup holding one database: the backup compared, or the device's data.</summary>
        private static string Backup(string domain, string path, string sql)
        {
            var backup = new BackupFolder();
            backup.AddDatabase(domain, path, sql);
            return backup.Path;
        }

        /// <summary>
        /// The result of InitNormalDataBase is ignored; returning the reader lets the call sit
        /// inside a factory lambda.
        /// </summary>
        private static T Init<T>(T reader, string backup) where T : IDataBase
        {
            reader.InitNormalDataBase(backup);
            return reader;
        }

        /// <summary>
        /// Runs a mediator both ways: while the backup is read (what CompareProgressEvent reports), then
        /// on the backup read, against a fresh reader of the device (CompareDataCount and RepeatCount).
        /// </summary>
        private static (string Reported, int Added, int Repeated) Compare<T>(string backup, string device, Func<string, T> reader,
            Func<T, T, AbstractMediator> mediatorOf, Action<AbstractMediator, List<string>> subscribe) where T : AbstractData
        {
            // The factory runs three times, once for the backup and twice for the device, so the
            // second pass counts repeats on a device reader the first pass never touched.
            T read = reader(backup);
            var reported = new List<string>();
            AbstractMediator mediator = mediatorOf(read, reader(device));
            subscribe(mediator, reported);
            Assert.True(mediator.AnalysisRepeatData());
            T onDevice = reader(device);
            // The backup reader from the first pass is reused, and only the device side is new.
            mediator = mediatorOf(read, onDevice);
            Assert.True(mediator.BackupAnalysisCompareRepeatData());
            // Reported items are joined with commas so that a test compares one string.
            return (string.Join(",", reported), mediator.CompareDataCount, onDevice.RepeatCount);
        }

        [Fact]
        public void SmsMediatorReportsTheBackupMessagesTheDeviceLacks()
        {
            string backup = Backup("HomeDomain", "Library/SMS/sms.db", MessagesTests.SmsDb);
            // The device copy lacks message 2, the attachment-only message of chat 1, and message
            // 3, the only message of chat9.
            string device = Backup("HomeDomain", "Library/SMS/sms.db", MessagesTests.SmsDb + "delete from message where ROWID in (2, 3);");
            ManifestManager.CreateInstence().CleanData();
            // The SMS reader takes the backup path twice: in the constructor and in
            // InitNormalDataBase.
            Func<string, SMSDataDAL> sms = path => { var dal = new SMSDataDAL(Ios9, path); dal.InitNormalDataBase(path); return dal; };

            // while the backup is read: the chat the device lacks whole, and of the other the message it lacks
            var mediator = new SMSMediator(sms(backup), sms(device));
            var reported = new List<SMSChatModel>();
            mediator.CompareProgressEvent += reported.Add;
            Assert.True(mediator.AnalysisRepeatData());
            Assert.Equal(new[] { "+15550001:\uFFFC", "chat9:Hi all" }, reported.Select(c => c.ChatIdentifier + ":" + string.Join("|", c.MsgModelList.Select(m => m.MsgText))));

            // a backup read before: the chats to add, and the chosen messages the device already holds
            SMSDataDAL read = sms(backup), onDevice = sms(device);
            // Unlike the first pass, the backup reader's data is queried before
            // BackupAnalysisCompareRepeatData runs.
            Assert.True(read.QueryDataBaseData());
            mediator = new SMSMediator(read, onDevice);
            Assert.True(mediator.BackupAnalysisCompareRepeatData());
            // Both chats are counted for adding, and message 1 of chat 1, which is already on the
            // device, is the one repeat.
            Assert.Equal((2, 1), (mediator.CompareDataCount, onDevice.RepeatCount));
        }

        [Fact]
        public void TheOtherMediatorsQueueTheBackupItemsTheDeviceLacks()
        {
            const string calendar = "Library/Calendar/Calendar.sqlitedb";
            string calendarDevice = Backup("HomeDomain", calendar, CalendarTests.CalendarDb);
            // The backup gets one more event (entity_type 2) and one more reminder (entity_type
            // 3), each with times 1 and 2.
            string calendarBackup = Backup("HomeDomain", calendar, CalendarTests.CalendarDb
                + "insert into CalendarItem(ROWID, summary, start_date, end_date, entity_type) values(5, 'Gym', 1, 2, 2), (6, 'Pay rent', 1, 2, 3);");
            // Against the device only Gym is new, and the Dentist event is the one repeat; the
            // event with an empty summary counts for neither.
            Assert.Equal(("Gym", 1, 1), Compare(calendarBackup, calendarDevice, p => Init(new CalendarDataDAL(Ios9), p),
                (b, d) => new CalendarMediator(b, d), (m, r) => ((CalendarMediator)m).CompareProgressEvent += c => r.Add(c.Summary)));
            // Both reminders of the shared script are repeats.
            Assert.Equal(("Pay rent", 1, 2), Compare(calendarBackup, calendarDevice, p => Init(new ReminderDataDAL(Ios9), p),
                (b, d) => new ReminderMediator(b, d), (m, r) => ((ReminderMediator)m).CompareProgressEvent += c => r.Add(c.Summary)));

            const string bookmarks = "Library/Safari/Bookmarks.db", history = "Library/Safari/History.db", safari = "AppDomain-com.apple.mobilesafari";
            // Each tuple holds the reported items, CompareDataCount and RepeatCount; the added
            // bookmark row 6 is the only one reported.
            Assert.Equal(("Weather", 1, 2), Compare(
                Backup("HomeDomain", bookmarks, SafariTests.BookmarksDb + "insert into bookmarks values(6, 2, 0, 'Weather', 'https://weather.example/', 2);"),
                Backup("HomeDomain", bookmarks, SafariTests.BookmarksDb), p => Init(new BookmarkDataDAL(Ios9), p),
                (b, d) => new BookmarkMediator(b, d), (m, r) => ((BookmarkMediator)m).CompareProgressEvent += c => r.Add(c.Title)));
            Assert.Equal(("https://maps.example/", 1, 2), Compare(
                Backup(safari, history, SafariTests.HistoryDb + "insert into history_items values(3, 'https://maps.example/', 'maps', 1, null); insert into history_visits values(4, 3, 600200000, 'Maps', null, null);"),
                Backup(safari, history, SafariTests.HistoryDb), p => Init(new SafariHistoryDataDAL(Ios9), p),
                (b, d) => new SafariHistoryMediator(b, d), (m, r) => ((SafariHistoryMediator)m).CompareProgressEvent += c => r.Add(c.RedirectDistinationUrl)));

            // notes are matched by content; against the device's data read before, one deleted there is queued too
            const string notes = "Library/Notes/notes.sqlite", plainNotes = NotesTests.NotesSqlite;
            // The backup's new note 3 has ZDELETEDFLAG 0 and its own body row. It is the only one
            // reported, while CompareDataCount counts 2.
            Assert.Equal(("Recipe", 2, 1), Compare(
                Backup("HomeDomain", notes, plainNotes + "insert into ZNOTE values(3, 0, 'Recipe', 400000400, 400000500, 3); insert into ZNOTEBODY values(3, 'Recipe');"),
                Backup("HomeDomain", notes, plainNotes), p => Init(new NoteDataDAL(new Version(8, 4)), p),
                (b, d) => new NoteMediator(b, d), (m, r) => ((NoteMediator)m).CompareProgressEvent += c => r.Add(c.Title)));

            // a contact on the device is queued with only the values the device lacks
            const string addressBook = "Library/AddressBook/AddressBook.sqlitedb";
            // Bob is new with one phone. Ann is matched on the device, so she is reported with
            // only the work email added as row 14, and nothing counts as a repeat.
            Assert.Equal(("Ann:ann@work.example,Bob:+15550002", 2, 0), Compare(
                Backup("HomeDomain", addressBook, ContactsTests.AddressBookDb
                    + "insert into ABPerson(ROWID, First) values(3, 'Bob'); insert into ABMultiValue values(13, 3, 3, 0, 1, '+15550002'), (14, 1, 4, 0, 1, 'ann@work.example');"),
                Backup("HomeDomain", addressBook, ContactsTests.AddressBookDb), p => Init(new ContactDataDAL(Ios9), p),
                (b, d) => new ContactMediator(b, d), (m, r) => ((ContactMediator)m).CompareProgressEvent += c => r.Add(c.FirstName + ":" + string.Join("|", c.ContactDetailList.Select(d => d.Value)))));

            // calls and voicemail are not compared: each of the backup's is queued
            const string calls = "Library/CallHistoryDB/CallHistory.storedata";
            // Backup and device use the same script, yet both addressed calls are reported and
            // counted, and the row with no address is not.
            Assert.Equal(("+15550001,ann@example.org", 2, 0), Compare(
                Backup("HomeDomain", calls, CallHistoryTests.CallHistoryStoredata), Backup("HomeDomain", calls, CallHistoryTests.CallHistoryStoredata),
                p => Init(new CallHistoryDataDAL(Ios9), p),
                (b, d) => new CallHistoryMediator(b, d), (m, r) => ((CallHistoryMediator)m).CompareProgressEvent += c => r.Add(c.Address)));
            var voicemail = new BackupFolder();
            voicemail.AddDatabase("HomeDomain", "Library/Voicemail/voicemail.db", VoiceTests.VoicemailDb);
            voicemail.AddFile("HomeDomain", "Library/Voicemail/100.amr", new byte[] { 1 });
            // One folder serves as both sides, holding the voicemail database and a one-byte audio
            // file; its one message is queued with no repeat.
            Assert.Equal(("+15550001", 1, 0), Compare(voicemail.Path, voicemail.Path, p => Init(new VoiceMailDataDAL(Ios9), p),
                (b, d) => new VoiceMailMediator(b, d), (m, r) => ((VoiceMailMediator)m).CompareProgressEvent += c => r.Add(c.Sender)));
        }
    }
}

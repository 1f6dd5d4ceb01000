/*
 * Checks the voicemail and voice memo readers against backups built on disk. Each test writes a
 * database and some audio files, runs InitNormalDataBase then QueryDataBaseData, and compares the
 * resulting list. The memo test runs twice, once per device version, because the version picks
 * both the database file and the table the reader uses.
 */
using System;
using System.Linq;
using SqliteDAO.DeviceData;
using ToolsBag.BackupTools;
using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    [Collection(BackupReaders.Name)]
    public class VoiceTests
    {
        /// <summary>
        /// Row 1's file is named by remote_uid 100, row 2's only by ROWID 2, and row 3 gets no file
        /// at all.
        /// </summary>
        internal const string VoicemailDb = @"
create table voicemail(ROWID integer primary key, remote_uid integer, date integer, token text, sender text, callback_num text,
  duration integer, expiration integer, trashed_date integer, flags integer);
insert into voicemail values(1, 100, 1400000000, 'Complete', '+15550001', null, 12, 1402592000, 0, 11),
  (2, 101, 1400000100, 'Complete', '+15550002', '+15550009', 30, 1402592100, 0, 11), (3, 102, 1400000200, 'Complete', '+15550003', null, 5, 0, 0, 11);";

        [Fact]
        public void VoicemailIsReadWithTheAudioFileItsManifestNames()
        {
            // The manifestDb flag makes the backup carry a manifest database, which is where the
            // .amr file names are found.
            var backup = new BackupFolder(manifestDb: true);
            backup.AddDatabase("HomeDomain", "Library/Voicemail/voicemail.db", VoicemailDb);
            string byUid = backup.AddFile("HomeDomain", "Library/Voicemail/100.amr", new byte[] { 1, 2 });
            string byRow = backup.AddFile("HomeDomain", "Library/Voicemail/2.amr", new byte[] { 3 });

            var voicemail = new VoiceMailDataDAL(new Version(10, 3));
            Assert.True(voicemail.InitNormalDataBase(backup.Path));
            Assert.True(voicemail.QueryDataBaseData());

            // the file is named after the message's remote uid, or else its row; a message without a file is left out
            Assert.Equal(new[] { ("+15550001", byUid, 2L), ("+15550002", byRow, 1L) }, voicemail.VoiceMailList.Select(v => (v.Sender, v.FilePath, v.FileSize)));
            // FileName is the domain-relative path, and Duration and Date are the raw duration and
            // date columns as doubles.
            Assert.Equal(("Library/Voicemail/2.amr", "+15550009", 30d, 1400000100d),
                (voicemail.VoiceMailList[1].FileName, voicemail.VoiceMailList[1].CallbackNum, voicemail.VoiceMailList[1].Duration, voicemail.VoiceMailList[1].Date));
        }

        /// <summary>
        /// string.Format fills {0} with the table name. Row 3's file is never added, so it is the
        /// memo that is left out.
        /// </summary>
        private const string Recordings = @"
create table {0}(Z_PK integer primary key, ZDATE timestamp, ZDURATION float, ZCUSTOMLABEL varchar, ZPATH varchar);
insert into {0} values(1, 500000000, 4.5, 'Lecture', '/var/mobile/Media/Recordings/20161001 101010.m4a'),
  (2, 500000100, 2.0, null, '/var/mobile/Media/Recordings/20161001 111111.m4a'), (3, 500000200, 1.0, 'Lost', '/var/mobile/Media/Recordings/gone.m4a');";

        [Fact]
        public void VoiceMemosAreReadFromRecordingsDbAndFromCloudRecordingsDb()
        {
            foreach (var (version, table, database) in new[] { (new Version(9, 0), "ZRECORDING", "Recordings.db"), (new Version(12, 1), "ZCLOUDRECORDING", "CloudRecordings.db") })
            {
                // Version 9.0 gets a backup without a manifest database, and 12.1 gets one with
                // it.
                var backup = new BackupFolder(manifestDb: version.Major >= 10);
                backup.AddDatabase("MediaDomain", "Media/Recordings/" + database, string.Format(Recordings, table));
                // The files sit under MediaDomain at Media/Recordings with the same names as the
                // ZPATH values, which start with /var/mobile/.
                string lecture = backup.AddFile("MediaDomain", "Media/Recordings/20161001 101010.m4a", new byte[] { 1 });
                string untitled = backup.AddFile("MediaDomain", "Media/Recordings/20161001 111111.m4a", new byte[] { 2 });
                ManifestManager.CreateInstence().CleanData();

                var memos = new VoiceMemoDataDAL(backup.Path, version);
                Assert.True(memos.InitNormalDataBase(backup.Path));
                Assert.True(memos.QueryDataBaseData());

                // a memo without a label is named after its file; one whose file is missing is left out
                Assert.Equal(new[] { ("Lecture", lecture), ("20161001 111111.m4a", untitled) }, memos.VoiceMemoItemList.Select(m => (m.Name, m.RealPath)));
                Assert.Equal((500000000d, 4.5), (memos.VoiceMemoItemList[0].Date, memos.VoiceMemoItemList[0].Duration));
            }
        }
    }
}

/*
 * Runs a reader's deleted-row query after its live-row query on the same backup and checks that no
 * live row shows up again as deleted. It does this for notes.sqlite and for a Line store found
 * through Manifest.db.
 */
using System;
using System.Linq;
using SqliteDAO.DeviceData;
using ToolsBag.BackupTools;
using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    [Collection(BackupReaders.Name)]
    public class DeletedRowsTests
    {
        [Fact]
        public void DeletedRowsAreWhatTheNativeReaderFinds()
        {
            var backup = new BackupFolder();
            backup.AddDatabase("HomeDomain", "Library/Notes/notes.sqlite", NotesTests.NotesSqlite);

            // asked for the live rows of notes.sqlite too, it lists no live note again as deleted
            var notes = new NoteDataDAL(new Version(8, 4));
            Assert.True(notes.InitNormalDataBase(backup.Path));
            Assert.True(notes.QueryDataBaseData());
            Assert.True(notes.QueryDataBaseDelData());
            Assert.Empty(notes.NoteDelItemList);

            // nor a live Line message
            var lineBackup = new BackupFolder(manifestDb: true);
            lineBackup.AddDatabase(ChatAppsTests.Line, ChatAppsTests.LineStore + "Messages/Line.sqlite", ChatAppsTests.LineDb);
            // The manifest is shared by all readers in the collection, so it is cleared before
            // building a reader that takes the backup path.
            ManifestManager.CreateInstence().CleanData();
            var line = new LineDataDAL(new Version(12, 0), lineBackup.Path);
            Assert.True(line.InitNormalDataBase(lineBackup.Path));
            Assert.True(line.QueryDataBaseData());
            Assert.True(line.QueryDataBaseDelData());
            // Each chat becomes its name and its messages joined by "|", with "*" after any
            // message marked deleted; none is expected to carry one.
            Assert.Equal(new[] { "Family:Hi all", "Ann:Look|" },
                line.LineChatItemList.Select(c => c.ZNAME + ":" + string.Join("|", c.MsgModelList.Select(m => m.MsgText + (m.IsDeleteData ? "*" : "")))));
        }
    }
}

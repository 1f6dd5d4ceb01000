/*
 * Checks NoteDataDAL over the two notes stores. An 8.4 reader reads only notes.sqlite. A 9.3
 * reader reads the gzipped note data of NoteStore.sqlite first, then the notes.sqlite rows, all
 * marked deleted. The NoteStore blob is made with NoteDataManager.WirteNoteDateToContent and Gzip,
 * and the last loop checks that AnalysisNoteData turns that encoding back into the same text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.Utility;
using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    [Collection(BackupReaders.Name)]
    public class NotesTests
    {
        /// <summary>
        /// Note 1 is live and note 2 has ZDELETEDFLAG 1; each ZBODY names its ZNOTEBODY row.
        /// DeletedRowsTests and MediatorTests reuse this script.
        /// </summary>
        internal const string NotesSqlite = @"
create table ZNOTE(Z_PK integer primary key, ZDELETEDFLAG integer, ZTITLE text, ZCREATIONDATE real, ZMODIFICATIONDATE real, ZBODY integer);
create table ZNOTEBODY(Z_PK integer primary key, ZCONTENT text);
insert into ZNOTE values(1, 0, 'Old list', 400000000, 400000100, 1), (2, 1, 'Gone', 400000200, 400000300, 2);
insert into ZNOTEBODY values(1, 'Old list<div>bread</div>'), (2, 'Gone');";

        /// <summary>
        /// The hex string goes into an x'...' blob literal. The GZipStream must be disposed before
        /// ToArray, or the compressed tail is not yet in the MemoryStream.
        /// </summary>
        private static string Gzip(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
            {
                gzip.Write(data, 0, data.Length);
            }
            return Convert.ToHexString(output.ToArray());
        }

        [Fact]
        public void NotesAreReadFromNotesSqliteAndFromNoteStoreSqlite()
        {
            var oldBackup = new BackupFolder();
            oldBackup.AddDatabase("HomeDomain", "Library/Notes/notes.sqlite", NotesSqlite);
            var oldNotes = new NoteDataDAL(new Version(8, 4));
            Assert.True(oldNotes.InitNormalDataBase(oldBackup.Path));
            Assert.True(oldNotes.QueryDataBaseData());

            Assert.Equal(new[] { "Old list", "Gone" }, oldNotes.NoteItemList.Select(n => n.Title));
            Assert.Equal("Old list<div>bread</div>", oldNotes.NoteItemList[0].Content);
            // When notes.sqlite is read alone, the deleted flag decides IsDeleteData.
            Assert.Equal(new[] { false, true }, oldNotes.NoteItemList.Select(n => n.IsDeleteData));

            // after the upgrade to NoteStore.sqlite the notes left in notes.sqlite count as deleted
            var backup = new BackupFolder();
            backup.AddFile("AppDomainGroup-group.com.apple.notes", "Library/Preferences/group.com.apple.notes.plist", new byte[] { 0 });
            backup.AddDatabase("HomeDomain", "Library/Notes/notes.sqlite", NotesSqlite);
            // Z_PRIMARYKEY maps entity 9 to ICNote and 14 to ICAccount. Object 1 is the local
            // account, and object 2 is a note whose ZNOTEDATA 1 holds the gzipped encoded text.
            backup.AddDatabase("AppDomainGroup-group.com.apple.notes", "NoteStore.sqlite", @"
create table Z_PRIMARYKEY(Z_ENT integer, Z_NAME text);
create table ZICNOTEDATA(Z_PK integer primary key, ZDATA blob, ZNOTE integer);
create table ZICCLOUDSYNCINGOBJECT(Z_PK integer primary key, Z_ENT integer, ZIDENTIFIER text, ZSNIPPET text, ZTITLE1 text, ZCREATIONDATE1 real,
  ZMODIFICATIONDATE1 real, ZNEEDSINITIALFETCHFROMCLOUD integer, ZMARKEDFORDELETION integer, ZNOTEDATA integer, ZFILESIZE integer,
  ZNOTE integer, ZMEDIA integer, ZMODIFICATIONDATE real, ZFILENAME text, ZCREATIONDATE real, ZATTACHMENT integer);
insert into Z_PRIMARYKEY values(9, 'ICNote'), (14, 'ICAccount');
insert into ZICNOTEDATA values(1, x'" + Gzip(NoteDataManager.WirteNoteDateToContent("Shopping\nmilk")) + @"', 2);
insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, ZIDENTIFIER) values(1, 14, 'LocalAccount');
insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, ZIDENTIFIER, ZSNIPPET, ZTITLE1, ZCREATIONDATE1, ZMODIFICATIONDATE1, ZMARKEDFORDELETION, ZNOTEDATA)
  values(2, 9, 'N-1', 'milk', 'Shopping', 500000000, 500000100, 0, 1);");
            var notes = new NoteDataDAL(new Version(9, 3));
            Assert.True(notes.InitNormalDataBase(backup.Path));
            Assert.True(notes.QueryDataBaseData());

            // NoteStore's note comes first, followed by both notes.sqlite rows.
            Assert.Equal(new[] { "Shopping", "Old list", "Gone" }, notes.NoteItemList.Select(n => n.Title));
            Assert.Equal("Shopping\nmilk", notes.NoteItemList[0].Content);
            Assert.Equal("milk", notes.NoteItemList[0].NoteSnippet);
            Assert.Equal(new[] { false, true, true }, notes.NoteItemList.Select(n => n.IsDeleteData));

            // a note's text of 26 characters (a length byte of 0x1A) and of 28 (an inner length of 128)
            foreach (string text in new[] { "Buy milk, eggs and butter!", "Pick up the kids at 5 today." })
            {
                // The second argument is false here, and the text must come back unchanged for
                // both lengths.
                Assert.Equal(text, NoteDataManager.AnalysisNoteData(NoteDataManager.WirteNoteDateToContent(text), false));
            }
        }
    }
}

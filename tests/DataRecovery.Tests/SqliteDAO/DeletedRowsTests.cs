using System;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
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
            backup.AddDatabase("HomeDomain", "Library/Safari/Bookmarks.db", SafariTests.BookmarksDb);
            backup.AddDatabase("HomeDomain", "Library/Notes/notes.sqlite", NotesTests.NotesSqlite
                + "update ZNOTEBODY set ZCONTENT = 'Old list' where Z_PK = 1; insert into ZNOTEBODY values(3, 'Draft<div>plan</div>');");

            // no deleted bookmark is found
            var bookmarks = new BookmarkDataDAL(new Version(9, 0));
            Assert.True(bookmarks.InitNormalDataBase(backup.Path));
            Assert.True(bookmarks.QueryDataBaseData());
            Assert.True(bookmarks.QueryDataBaseDelData());
            Assert.Empty(bookmarks.BookmarkDelItemList);

            // asked for the live rows of notes.sqlite too, it hands back the body whose note is gone; the others are listed already
            var notes = new NoteDataDAL(new Version(8, 4));
            Assert.True(notes.InitNormalDataBase(backup.Path));
            Assert.True(notes.QueryDataBaseData());
            Assert.True(notes.QueryDataBaseDelData());
            NoteModel draft = Assert.Single(notes.NoteDelItemList);
            Assert.Equal(("Draftplan", true), (draft.Title, draft.IsDeleteData));
        }
    }
}

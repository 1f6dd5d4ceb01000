using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DataRecovery.DataCenter.Books;
using DataRecovery.DataCenter.MediaSqliteParses;
using DataRecovery.DataCenter.Ringtone;
using DeviceConnector;
using ToolsBag.Plist;
using Xunit;

namespace DataRecovery.Tests.DataRecovery
{
    /// <summary>
    /// The phone's readers over the ramdisk stand-in (DATARECOVERY_RAMDISK_FOLDER) in advanced mode.
    /// </summary>
    [Collection("Phone stand-in")]
    public class DeviceScanTests
    {
        /// <summary>
        /// Only the columns the readers query are created. Item 11 links through base_location 3
        /// and 'AAAA.mp3' to iTunes_Control/Music/F00/AAAA.mp3, the path checked below.
        /// </summary>
        private static void MakeMediaLibrary(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(
                    "CREATE TABLE item (item_pid INTEGER PRIMARY KEY, media_type INTEGER, base_location_id INTEGER);" +
                    "CREATE TABLE item_extra (item_pid INTEGER PRIMARY KEY, title TEXT, location TEXT, file_size INTEGER, total_time_ms REAL, year INTEGER);" +
                    "CREATE TABLE base_location (base_location_id INTEGER PRIMARY KEY, path TEXT);" +
                    "CREATE TABLE container (container_pid INTEGER PRIMARY KEY, name TEXT, distinguished_kind INTEGER);" +
                    "CREATE TABLE container_items (container_pid INTEGER, item_pid INTEGER, position INTEGER);" +
                    "INSERT INTO base_location VALUES (3, 'iTunes_Control/Music/F00');" +
                    "INSERT INTO item VALUES (11, 8, 3), (12, 1024, 3);" +
                    "INSERT INTO item_extra VALUES (11, 'Song', 'AAAA.mp3', 4000, 180000, 2014), (12, 'Clip', 'BBBB.m4v', 9000, 60000, 2013);" +
                    "INSERT INTO container VALUES (2, 'Road trip', 0), (3, 'Podcasts', 1);" +
                    "INSERT INTO container_items VALUES (2, 12, 1), (2, 11, 0), (3, 11, 0);", connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void MusicVideosPlaylistsRingtonesAndBooksAreFoundOnTheRamdisk()
        {
            string ramdisk = TestEnvironment.NewFolder();
            string media = Path.Combine(ramdisk, "mnt2/mobile/Media");
            MakeMediaLibrary(Path.Combine(media, "iTunes_Control/iTunes/MediaLibrary.sqlitedb"));
            // Only the song has a file on the ramdisk. The clip exists only in the database, yet
            // it is still listed.
            TestEnvironment.AddFile(media, "iTunes_Control/Music/F00/AAAA.mp3", new byte[4000]);
            // The plist keys the ringtone by its file name. The expected FileName is its Name
            // "Bell", while FileSize 300 comes from the file written below.
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { "Ringtones", new Dictionary<string, object> { { "RING.m4r", new Dictionary<string, object> { { "Name", "Bell" }, { "Total Time", 3000L } } } } }
            }, Path.Combine(media, "iTunes_Control/iTunes/Ringtones.plist"));
            TestEnvironment.AddFile(media, "iTunes_Control/Ringtones/RING.m4r", new byte[300]);
            // The book is a folder holding one 20-byte file, and 20 is the size expected for the
            // book.
            TestEnvironment.AddFile(media, "Books/Story.epub/mimetype", new byte[20]);
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { "Books", new List<object> { new Dictionary<string, object> { { "Artist", "Ann" }, { "Name", "Story" }, { "Path", "Story.epub" } } } }
            }, Path.Combine(media, "Books/Books.plist"));
            // This must be set before the client and readers reach the ramdisk. The session reads
            // the folder from this variable.
            Environment.SetEnvironmentVariable("DATARECOVERY_RAMDISK_FOLDER", ramdisk);
            SFTPClient sftp = new SFTPClient();

            MediaLibrarySqliteParse library = new MediaLibrarySqliteParse(sftp, true, TestEnvironment.NewFolder());
            // The database is opened, queried and closed before TrackList and PlaylistList are
            // read.
            library.OpenDB();
            library.QueryMediaLibrary();
            library.CloseDB();
            TrackFromSqlite song = library.TrackList.Single(t => t.Title == "Song");
            Assert.Equal("/mnt2/mobile/Media/iTunes_Control/Music/F00/AAAA.mp3", song.Path);
            // This is item_extra.file_size for item 11.
            Assert.Equal(4000u, song.FileSize.ByteCount);
            Assert.False(song.IsVideo);
            Assert.True(library.TrackList.Single(t => t.Title == "Clip").IsVideo);
            var playlist = Assert.Single(library.PlaylistList);
            Assert.Equal("Road trip", playlist.Name);
            Assert.Equal(new[] { "Song", "Clip" }, playlist.TrackList.Select(t => t.Title));

            RingtoneModel ringtone = Assert.Single(new ParseRingtone(sftp, true, TestEnvironment.NewFolder()).Parse());
            Assert.Equal("Bell", ringtone.FileName);
            Assert.Equal(300, ringtone.FileSize);

            BooksManager books = new BooksManager(sftp, true, TestEnvironment.NewFolder());
            books.ReadPlistData();
            BookDataModal book = Assert.Single(books.BooksDataList);
            Assert.Equal("Story", book.BooksName);
            // The book's path is its location on the ramdisk, not in the scratch folder.
            Assert.Equal("/mnt2/mobile/Media/Books/Story.epub", book.BooksPath);
            Assert.Equal(20, book.BooksSize);
        }
    }
}

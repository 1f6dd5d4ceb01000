/*
 * Builds a small iOS backup in memory-made bytes and checks two things about it. First, the backup
 * check sends queued usage events to the tracker only once a damaged backup adds an eleventh
 * event. Second, with a damaged manifest, the header scan and the photo and memo readers still
 * find camera photos and voice memos and take their sizes, title and length from the files' own
 * bytes. MediaBackup builds JPEGs and MPEG-4 boxes byte by byte, adds them with BackupFolder, and
 * Damage then breaks one manifest record. A local TCP listener stands in for the tracker and
 * records each request line.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsBag.BackupTools;
using ToolsBag.GoogleTracing;
using Xunit;
using static DataRecovery.Tests.ToolsBag.LicenceAndTracingTests;

namespace DataRecovery.Tests.SqliteDAO
{
    /// <summary>
    /// An iOS 10 backup with two camera photos (JPEG with an Exif header), a plain JPEG, a voice memo
    /// (MPEG-4 audio) and a few other files, enough to spread them over more than ten folders.
    /// </summary>
    static class MediaBackup
    {
        /// <summary>
        /// Writes height before width, so Jpeg(Exif, 40, 30) gives the 40×30 photo that the photo
        /// reader later reports as (40, 30).
        /// </summary>
        private static byte[] Jpeg(byte[] app, byte width, byte height)
        {
            return new byte[] { 0xFF, 0xD8 }.Concat(app)
                .Concat(new byte[] { 0xFF, 0xC0, 0, 11, 8, 0, height, 0, width, 1, 1, 0x11, 0, 0xFF, 0xD9 }).ToArray();
        }

        /// <summary>
        /// The size field counts its own 4 bytes, the 4-byte type and the body. For example,
        /// Box("mdat") with no content gives size 8 and no body.
        /// </summary>
        private static byte[] Box(string type, params byte[][] content)
        {
            byte[] body = content.SelectMany(b => b).ToArray();
            return Int(8 + body.Length).Concat(Encoding.Latin1.GetBytes(type)).Concat(body).ToArray();
        }

        /// <summary>
        /// Reversing BitConverter's bytes gives each int big-endian on a little-endian machine, the
        /// order the box sizes and fields need.
        /// </summary>
        private static byte[] Int(params int[] values)
        {
            return values.SelectMany(v => BitConverter.GetBytes(v).Reverse()).ToArray();
        }

        /// <summary>
        /// This is the segment that marks the two camera photos; IMG_0002 carries a JFIF segment
        /// instead and is expected not to count as a camera photo.
        /// </summary>
        private static readonly byte[] Exif = new byte[] { 0xFF, 0xE1, 0, 16 }.Concat(Encoding.ASCII.GetBytes("Exif\0\0MM\0*")).Concat(new byte[] { 0, 0, 0, 8 }).ToArray();

        public static BackupFolder Make(out string[] photos, out string memo)
        {
            var backup = new BackupFolder(manifestDb: true);
            // Only the two Exif photos are returned, because the scan and the photo reader are
            // expected to report exactly these two paths.
            photos = new[] { backup.AddFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0001.JPG", Jpeg(Exif, 40, 30)),
                backup.AddFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0003.JPG", Jpeg(Exif, 20, 10)) };
            backup.AddFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0002.JPG",
                Jpeg(new byte[] { 0xFF, 0xE0, 0, 16 }.Concat(Encoding.ASCII.GetBytes("JFIF\0")).Concat(new byte[] { 1, 1, 0, 0, 1, 0, 1, 0, 0 }).ToArray(), 20, 10));
            // 5 s long, titled "Lecture"
            memo = backup.AddFile("MediaDomain", "Media/Recordings/memo.m4a", Box("ftyp", Encoding.ASCII.GetBytes("M4A \0\0\0\0M4A mp42isom\0\0\0\0")).Concat(Box("moov",
                Box("mvhd", Int(0, 0, 0, 1000, 5000)),
                Box("trak", Box("tkhd", Int(7, 0, 0, 1, 0, 5000), new byte[60]), Box("mdia", Box("hdlr", Int(0, 0), Encoding.ASCII.GetBytes("soun"), new byte[13]))),
                Box("udta", Box("meta", Int(0), Box("hdlr", Int(0, 0), Encoding.ASCII.GetBytes("mdirappl"), new byte[9]),
                    Box("ilst", Box("\u00A9nam", Box("data", Int(1, 0), Encoding.ASCII.GetBytes("Lecture")))))))).Concat(Box("mdat")).ToArray());
            // Nine small files bring the backup to thirteen files in all.
            for (int i = 0; i < 9; i++)
            {
                backup.AddFile("HomeDomain", "Library/f" + i, new byte[] { (byte)i });
            }
            return backup;
        }

        /// <summary>The file ID of one record no longer matches its domain and path.</summary>
        public static void Damage(BackupFolder backup)
        {
            // Pooling=False lets the database file be released when the connection is disposed, so
            // later readers and file deletion are not blocked.
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(backup.Path, "Manifest.db") + ";Pooling=False"))
            {
                connection.Open();
                // The query matches on relativePath alone; this is unique here because only the
                // loop's Library/f0 has that path.
                SQLiteCommand command = new SQLiteCommand("update Files set fileID = @fileID where relativePath = 'Library/f0'", connection);
                command.Parameters.AddWithValue("@fileID", new string('0', 40));
                command.ExecuteNonQuery();
            }
        }
    }

    public class BackupCheckTests
    {
        [Fact]
        public void ADamagedBackupIsReportedToTheTrackerOnceMoreThanTenEventsAreQueued()
        {
            // Port 0 lets the system pick a free port, which is then read back and put into the
            // tracker URL the program reads.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Environment.SetEnvironmentVariable("DATARECOVERY_TRACKER_URL", "http://127.0.0.1:" + port + "/collect?");
            ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
            // Records only the request line of each HTTP request, drains the headers up to the
            // blank line, and answers 200 with Connection: close so each event uses its own
            // connection.
            Thread server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                            requests.Enqueue(reader.ReadLine());
                            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                            byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            server.Start();
            BackupFolder sound = MediaBackup.Make(out _, out _), damaged = MediaBackup.Make(out _, out _);
            MediaBackup.Damage(damaged);

            TracingUserAction tracing = TracingUserAction.getInstence();
            // Ten queued events are not enough to send. The empty queue after the sound backup's
            // check shows that a sound check adds no event.
            for (int i = 0; i < 10; i++)
            {
                tracing.CreateActionToAnayticsLibrary(CategoryEnum.UserAction, EventAction.Click, "Scan" + i);
            }
            // a sound backup is reported nowhere
            new BackupCheckTool().CheckBackup(sound.Path);
            Thread.Sleep(500);
            Assert.Empty(requests);

            new BackupCheckTool().CheckBackup(damaged.Path);
            // The eleventh event, from the damaged backup, causes all eleven to be sent in the
            // order they were queued.
            WaitFor(() => requests.Count == 11);
            listener.Stop();

            string[] sent = requests.ToArray();
            Assert.Equal(11, sent.Length);
            Assert.StartsWith("GET /collect?v=1&t=event&cid=", sent[0]);
            Assert.Contains("&ec=UserAction&ea=Click&el=Scan0", sent[0]);
            Assert.Contains("&ec=BackupFailure&ea=Backup%20Verification&el=Has%20Wrong%20Record", sent[10]);
        }
    }

    /// <summary>
    /// Runs one at a time with the other reader tests, since DamageBackupManager and
    /// ManifestManager keep shared state.
    /// </summary>
    [Collection(BackupReaders.Name)]
    public class DamagedBackupTests
    {
        [Fact]
        public void CameraPhotosAndVoiceMemosAreFoundByTheirHeadersWhereNoManifestIsRead()
        {
            BackupFolder backup = MediaBackup.Make(out string[] photos, out string memo);
            MediaBackup.Damage(backup);
            DamageBackupManager scan = DamageBackupManager.getInstance();
            // Clears whatever an earlier test left in the shared scanner before this backup is
            // scanned.
            scan.DisposeData();
            scan.GetBackupData(backup.Path);
            Assert.Equal(photos.OrderBy(p => p), scan.PhotoFiles.OrderBy(p => p));
            Assert.Equal(new[] { memo }, scan.VoiceMemoFiles);
            // The backup has no video, so nothing should land among the photo-video files.
            Assert.Empty(scan.PhotoVideoFiles);

            // the photo reader falls back on the scan and takes each file's own properties
            File.Delete(Path.Combine(backup.Path, "Manifest.db"));
            // Clears the cached manifest so the reader cannot use stale records and must fall back
            // on the scan.
            ManifestManager.CreateInstence().CleanData();
            var reader = new PhotoDataDAL(new Version(10, 3), backup.Path, false);
            Assert.True(reader.QueryDataBaseData());
            Assert.Equal(new[] { (photos[0], 40, 30), (photos[1], 20, 10) }.OrderBy(p => p.Item1), reader.PhotoItemList.Select(p => (p.BackupPath, p.Width, p.Height)).OrderBy(p => p.BackupPath));
            // and the memo reader each memo's own title and length
            var memos = new VoiceMemoDataDAL(backup.Path, new Version(10, 3));
            Assert.True(memos.QueryDataBaseData());
            // The name comes from the memo's stored title plus its extension. The length is the
            // movie header's 5000 units at 1000 per second, which is 5.0.
            Assert.Equal(("Lecture.m4a", 5.0), memos.VoiceMemoItemList.Select(m => (m.Name, m.Duration)).Single());
            // Leaves the shared scanner empty for the next test in the collection.
            scan.DisposeData();
        }
    }
}

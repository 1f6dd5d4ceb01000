using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DataRecovery.DataCenter.MediaSqliteParses.DataTypes;
using DeviceConnector;
using SqliteDAO.Model.MediaModel;
using ToolsBag.SysLog;

namespace DataRecovery.DataCenter.MediaSqliteParses
{
    /// <summary>
    /// 读取设备（或ramdisk）上的媒体库iTunes_Control/iTunes/MediaLibrary.sqlitedb：
    /// item、item_extra、base_location 得到曲目，container、container_items 得到播放列表
    /// </summary>
    public class MediaLibrarySqliteParse : MediaSqliteParseAbstract
    {
        private const string MediaLibraryPath = "iTunes_Control/iTunes/MediaLibrary.sqlitedb";

        private SQLiteConnection _connection;

        /// <param name="handle">iDevice，或isSftp时的SFTPClient</param>
        /// <param name="tmpFolder">数据库复制到的本地文件夹</param>
        public MediaLibrarySqliteParse(object handle, bool isSftp, string tmpFolder)
        {
            _handle = handle;
            _IsSftp = isSftp;
            _deviceFolder = isSftp ? "/mnt2/mobile/Media/" : "/";
            _tmpFolder = tmpFolder;
        }

        /// <summary>
        /// 把数据库（和它的-wal、-shm）复制到本地后打开；设备上没有时不打开
        /// </summary>
        public override void OpenDB()
        {
            Directory.CreateDirectory(_tmpFolder);
            string localPath = Path.Combine(_tmpFolder, "MediaLibrary.sqlitedb");
            foreach (string suffix in new string[] { "", "-wal", "-shm" })
            {
                string devicePath = _deviceFolder + MediaLibraryPath + suffix;
                string local = localPath + suffix;
                if (File.Exists(local))
                {
                    File.Delete(local);
                }
                try
                {
                    if (_IsSftp && ((SFTPClient)_handle).Exsit(devicePath))
                    {
                        ((SFTPClient)_handle).DownloadFile(devicePath, local);
                    }
                    else if (!_IsSftp && ((iDevice)_handle).ItemExists(devicePath))
                    {
                        ((iDevice)_handle).CopyFileFromDevice(devicePath, local);
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Copy media library error:" + ex.Message);
                }
            }
            if (File.Exists(localPath))
            {
                _connection = new SQLiteConnection("Data Source=" + localPath);
                _connection.Open();
            }
        }

        public override void CloseDB()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        /// <summary>
        /// 读出所有曲目和播放列表（播放列表的曲目按position排序）
        /// </summary>
        public override void QueryMediaLibrary()
        {
            if (_connection == null)
            {
                return;
            }
            try
            {
                Dictionary<long, TrackFromSqlite> tracks = new Dictionary<long, TrackFromSqlite>();
                using (SQLiteCommand command = new SQLiteCommand(
                    "SELECT i.item_pid, i.media_type, i.base_location_id, e.title, e.location, e.file_size, e.total_time_ms, e.year, b.path " +
                    "FROM item i JOIN item_extra e ON e.item_pid = i.item_pid LEFT JOIN base_location b ON b.base_location_id = i.base_location_id", _connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        TrackFromSqlite track = new TrackFromSqlite();
                        track.DBID = reader.GetInt64(0);
                        track.Media_Type = reader.IsDBNull(1) ? 0 : Convert.ToInt32(reader.GetValue(1));
                        track.BaseLocationID = reader.IsDBNull(2) ? 0 : Convert.ToInt64(reader.GetValue(2));
                        track.Title = reader.IsDBNull(3) ? "" : reader.GetString(3);
                        track.Location = reader.IsDBNull(4) ? "" : reader.GetString(4);
                        track.FileSize = new IPodTrackSize(reader.IsDBNull(5) ? 0 : Convert.ToUInt32(reader.GetValue(5)));
                        track.TrackLength = new IPodTrackLength(reader.IsDBNull(6) ? 0 : Convert.ToUInt32(Convert.ToDouble(reader.GetValue(6))));
                        track.Year = reader.IsDBNull(7) ? 0 : Convert.ToUInt32(reader.GetValue(7));
                        string folder = reader.IsDBNull(8) ? "" : reader.GetString(8);
                        if (!string.IsNullOrEmpty(track.Location))
                        {
                            track.FilePath = string.IsNullOrEmpty(folder) ? track.Location : folder.TrimEnd('/') + "/" + track.Location;
                            track.Path = _deviceFolder + track.FilePath;
                        }
                        track.IsVideo = CheckTrackIsVideo(track.Location);
                        tracks[track.DBID] = track;
                    }
                }
                _trackList.AddRange(tracks.Values);

                Dictionary<long, PlaylistFromSqlite> playlists = new Dictionary<long, PlaylistFromSqlite>();
                using (SQLiteCommand command = new SQLiteCommand("SELECT container_pid, name, distinguished_kind FROM container", _connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PlaylistFromSqlite playlist = new PlaylistFromSqlite();
                        playlist.DBID = reader.GetInt64(0);
                        playlist.Name = reader.IsDBNull(1) ? "" : reader.GetString(1);
                        playlist.DistinguishedKind = reader.IsDBNull(2) ? 0 : Convert.ToInt32(reader.GetValue(2));
                        playlists[playlist.DBID] = playlist;
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand("SELECT container_pid, item_pid FROM container_items ORDER BY container_pid, position", _connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PlaylistFromSqlite playlist;
                        TrackFromSqlite track;
                        if (playlists.TryGetValue(reader.GetInt64(0), out playlist) && tracks.TryGetValue(reader.GetInt64(1), out track))
                        {
                            playlist.TrackItems.Add(track.DBID);
                            playlist.TrackList.Add(track);
                        }
                    }
                }
                _playlistList.AddRange(playlists.Values.Where(p => p.IsUserDefinedPlaylist));
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query media library error:" + ex.Message);
            }
        }
    }
}

/*
 * Builds a track list from a media library and then adds files on the device that the library no
 * longer lists. Subclasses open the database, fill TrackList and PlaylistList in
 * QueryMediaLibrary, and close it. QueryDeleteTracks should run after QueryMediaLibrary, because
 * it walks the device music folder and checks each file against _trackList. Any file that no track
 * matches is appended as a track flagged as deleted. If the list is empty, every file found
 * becomes a deleted entry.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using DataRecovery.DataCenter.MediaSqliteParses.DataTypes;
using ToolsBag.SysLog;
using System.IO;
using DeviceConnector;
using SqliteDAO.Model.MediaModel;

namespace DataRecovery.DataCenter.MediaSqliteParses
{
    /// <summary>
    /// Shared base for parsers. Its fields hold the connection, the mode flag and the result lists
    /// that the subclasses and the deleted-file scan both use.
    /// </summary>
    public abstract class MediaSqliteParseAbstract
    {
        /// <summary>
        /// The device connection. The deleted-track scan only runs when this is an iDevice; any
        /// other object makes QueryDeleteTracks do nothing.
        /// </summary>
        protected object _handle;
        /// <summary>
        /// Selects which music root path QueryDeleteTracks scans.
        /// </summary>
        protected bool _IsSftp;
        protected string _deviceFolder;
        protected string _tmpFolder;

        /// <summary>
        /// The playlist list is filled by subclasses. The public setter can replace or null it.
        /// </summary>
        protected List<PlaylistFromSqlite> _playlistList = new List<PlaylistFromSqlite>();
        public List<PlaylistFromSqlite> PlaylistList
        {
            get { return _playlistList; }
            set { _playlistList = value; }
        }

        /// <summary>
        /// Holds the library tracks plus any deleted entries appended later. If the setter leaves
        /// it null, CreateDeleteTrackItem recreates it before adding.
        /// </summary>
        protected List<TrackFromSqlite> _trackList = new List<TrackFromSqlite>();
        public List<TrackFromSqlite> TrackList
        {
            get { return _trackList; }
            set { _trackList = value; }
        }

        /// <summary>
        /// 扎到所有被删除的Track
        /// </summary>
        public void QueryDeleteTracks()
        {
            string iPhoneMusicRootDirectory = "";
            if (_IsSftp)
            {
                iPhoneMusicRootDirectory = @"/mnt2/mobile/Media/iTunes_Control/Music/";
            }
            else
            {
                iPhoneMusicRootDirectory = @"/iTunes_Control/Music/";
            }

            // The path choice above does not depend on the handle type. Only the handle type
            // decides whether a scan happens.
            if (this._handle is iDevice)
            {
                var iDeviceHandle = this._handle as iDevice;
                QueryMusicFolderContent(iDeviceHandle, iPhoneMusicRootDirectory);
            }
        }

        /// <summary>
        /// 对iPhone的Music文件夹进行搜索
        /// </summary>
        private void QueryMusicFolderContent(iDevice idevice, string seachFolder)
        {
            // Depth-first walk. Files become candidates, and directories are scanned recursively
            // with the same device.
            var fileList = idevice.GetItemsInDirectory(seachFolder, DirectoryItems.All);
            if (fileList != null && fileList.Count > 0)
            {
                foreach (var file in fileList)
                {
                    if (file.Type == FileType.File)
                    {
                        this.CreateDeleteTrackItem(file);
                    }
                    else if (file.Type == FileType.Directory)
                    {
                        this.QueryMusicFolderContent(idevice, file.Path);
                    }
                }
            }
        }

        private void CreateDeleteTrackItem(iDeviceFileInfo trackfile)
        {
            // Deleted entries are appended to the same list they are matched against, so later
            // files in the walk are also compared with entries added earlier.
            bool isExist = MatchTrackIsExist(trackfile.Path);
            if (isExist)
            {//数据存在不需要进行操作
                return;
            }

            TrackFromSqlite track = new TrackFromSqlite();
            track.Title = trackfile.Name;
            track.Location = trackfile.Path;
            track.FilePath = trackfile.Path;

            IPodTrackSize ipodTrackSize = null;
            try
            {
                // If building the size object throws, the size falls back to 0 and the error is
                // logged, so one bad file does not stop the scan.
                ipodTrackSize = new IPodTrackSize((uint)trackfile.Size);
            }
            catch (Exception ex)
            {
                ipodTrackSize = new IPodTrackSize(0);
                LogMessager.WriteInfo("Convert FILESIZE Error:" + ex.Message);
            }
            track.FileSize = ipodTrackSize;

            track.IsVideo = false;
            track.IsPurchased = false;
            IPodDateTime ipodDT = null;
            try
            {
                // LastEdited goes through Helpers.GetDateTimeFromTimeStamp2001. On any exception
                // the current time is used instead.
                ipodDT = new IPodDateTime(Helpers.GetDateTimeFromTimeStamp2001((uint)trackfile.LastEdited));
            }
            catch (Exception ex)
            {
                ipodDT = new IPodDateTime(DateTime.Now);
                LogMessager.WriteInfo("Convert DATEMODIFIED Error:" + ex.Message);
            }
            track.DateModified = ipodDT;

            track.Path = trackfile.Path;
            // A directory listing gives no duration, so the length is set to 0.
            track.TrackLength = new IPodTrackLength(0);

            track.IsDeleteData = true;

            if (this._trackList == null)
            {
                this._trackList = new List<TrackFromSqlite>();
            }
            this._trackList.Add(track);
        }

        protected bool CheckTrackIsVideo(string filePath)
        {
            // Checks by extension only. For example, ".MP4" lowercases to ".mp4" and returns true,
            // while ".m4a" returns false. Because Contains is used, any extension that contains
            // "mp4" or "m4v" also counts. A path with no extension returns false.
            string extension = System.IO.Path.GetExtension(filePath);
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }
            extension = extension.ToLower();
            if (extension.Contains("mp4"))
            {
                return true;
            }

            if (extension.Contains("m4v"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 如果已存在相同路径的音乐,不需要进行重建数据库，因为是原数据库中被删除的数据
        /// </summary>
        private bool MatchTrackIsExist(string filePath)
        {
            bool result = false;
            // With no tracks there is nothing to match, so every scanned file is treated as
            // deleted.
            if (this._trackList == null || this._trackList.Count == 0)
            {
                return result;
            }

            // Removes slashes and lowers case before a substring test against each track's
            // ComparePath, so any track whose ComparePath appears inside this path counts as a
            // match; a track with no file (an empty ComparePath) matches nothing.
            string checkPath = filePath.Replace("/", "").Replace("\\", "").ToLower();
            // The whole list is scanned, but only whether any match exists affects the result.
            List<TrackFromSqlite> tracklist = _trackList.FindAll(delegate(TrackFromSqlite t)
            {
                return t.ComparePath.Length > 0 && checkPath.Contains(t.ComparePath);
            });

            if (tracklist != null && tracklist.Count > 0)
            {
                result = true;
            }

            return result;
        }

        public abstract void OpenDB();
        public abstract void CloseDB();
        public abstract void QueryMediaLibrary();
    }

}

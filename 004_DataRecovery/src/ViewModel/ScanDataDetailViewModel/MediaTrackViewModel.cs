/*
 * Copies one media record's title, path, size and deleted flag into bindable properties, and
 * formats its length and size for display.
 */
using DataRecovery.DataCenter.MediaSqliteParses;
using DataRecovery.DataCenter.MediaSqliteParses.DataTypes;
using DataRecovery.Utilities;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// 一首音乐或一段视频（媒体库的一条记录）
    /// </summary>
    public class MediaTrackViewModel : DataViewModelBase
    {
        public MediaTrackViewModel(TrackFromSqlite track)
        {
            Track = track;
            Title = track.Title;
            Path = track.Path;
            // A record with no size counts as zero bytes, so Size never meets null.
            MediaSize = track.FileSize ?? new IPodTrackSize(0);
            IsDeleteData = track.IsDeleteData;
        }

        /// <summary>
        /// Kept so that Time can read the length, which isn't copied out.
        /// </summary>
        public TrackFromSqlite Track { get; private set; }

        public string Title { get; set; }

        /// <summary>
        /// 文件在设备（或ramdisk）上的路径
        /// </summary>
        public string Path { get; set; }

        public IPodTrackSize MediaSize { get; set; }

        public string Name
        {
            get { return Title; }
        }

        public string Time
        {
            // Empty text when the record has no length.
            get { return Track.TrackLength != null ? Track.TrackLength.ToString() : ""; }
        }

        public string Size
        {
            // Two decimal places, through CommonTool's size formatting.
            get { return CommonTool.GetFileSizeString(MediaSize.ByteCount, 2); }
        }
    }
}

/*
 * Wraps one playlist read from the media database for display: its name and, when it has tracks,
 * one MediaTrackViewModel per track.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DataRecovery.DataCenter.MediaSqliteParses;
using SqliteDAO.Model.MediaModel;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// 一个播放列表和它的曲目
    /// </summary>
    public class MediaPlaylistViewModel : DataViewModelBase
    {
        public MediaPlaylistViewModel(PlaylistFromSqlite playlist)
        {
            Title = playlist.Name;
            // A null track list leaves the empty collection from the field, so bindings never get
            // null.
            if (playlist.TrackList != null)
            {
                TrackList = new ObservableCollection<MediaTrackViewModel>(playlist.TrackList.Select(t => new MediaTrackViewModel(t)));
            }
        }

        public string Title { get; set; }

        private ObservableCollection<MediaTrackViewModel> _trackList = new ObservableCollection<MediaTrackViewModel>();
        public ObservableCollection<MediaTrackViewModel> TrackList
        {
            get { return _trackList; }
            // Replacing the list raises TrackList so a bound view rebinds.
            set { _trackList = value; OnPropertyChanged("TrackList"); }
        }
    }
}

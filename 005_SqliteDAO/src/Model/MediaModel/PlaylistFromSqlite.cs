/*
 * Holds one playlist row: id, name, timestamps, a few stored flags and two track collections. The
 * playlist kind is not stored as its own flags. IsPodcastPlaylist, IsVoiceMemoPlaylist,
 * IsAudiobookPlaylist and IsiTunesUPlaylist are each derived on read from DistinguishedKind, and
 * IsUserDefinedPlaylist is derived from those four plus IsMaster and IsSmartPlaylist. Changing
 * DistinguishedKind, IsMaster or IsSmartPlaylist is therefore the only way to change what the
 * derived flags report.
 */
using System;
using System.Collections.Generic;
using DataRecovery.DataCenter.MediaSqliteParses;

namespace SqliteDAO.Model.MediaModel {
    public class PlaylistFromSqlite {

        /// <summary>
        /// The nullable type allows null besides true and false; a new playlist starts selected.
        /// </summary>
        private bool? _isSelected = true;
        private long _dbid;
        private string _name = "";
        private DateTime _dateCreated;
        private DateTime _dateModified;
        private bool _isMaster = false;
        private bool _isSmartPlaylist = false;
        private bool _isUserDefinedPlaylist = false;
        private int _distinguishedKind;
        private bool _isPodcastPlaylist;
        private bool _isVoiceMemoPlaylist;
        private bool _isAudiobookPlaylist;
        private bool _isiTunesUPlaylist;
        /// <summary>
        /// Track ids held as long values, separate from TrackList; nothing in this class keeps the
        /// two collections in step.
        /// </summary>
        private List<long> _trackItems = new List<long>();
        private bool _isDirty;

        public bool? IsSelected {
            get { return _isSelected; }
            set { _isSelected = value; }
        }


        public List<TrackFromSqlite> TrackList {
            get { return _trackList; }
            set { _trackList = value; }
        }
        private List<TrackFromSqlite> _trackList = new List<TrackFromSqlite>();
        public long DBID {
            get { return _dbid; }
            set { _dbid = value; }
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public DateTime DateCreated {
            get { return _dateCreated; }
            set { _dateCreated = value; }
        }

        public DateTime DateModified {
            get { return _dateModified; }
            set { _dateModified = value; }
        }

        public bool IsMaster {
            get { return _isMaster; }
            set { _isMaster = value; }
        }

        public bool IsSmartPlaylist {
            get { return _isSmartPlaylist; }
            set { _isSmartPlaylist = value; }
        }

        public bool IsUserDefinedPlaylist {
            get {
                // True only when none of the six kind flags is set. Example: DistinguishedKind 0
                // with IsMaster and IsSmartPlaylist false yields true, while DistinguishedKind 17
                // makes IsVoiceMemoPlaylist true and so yields false. The result is recomputed and
                // written into the backing field on every read, and there is no setter.
                if (!IsMaster && !IsSmartPlaylist && !IsPodcastPlaylist
                    && !IsAudiobookPlaylist && !IsiTunesUPlaylist && !IsVoiceMemoPlaylist) {

                    _isUserDefinedPlaylist = true;
                } else {
                    _isUserDefinedPlaylist = false;
                }
                return _isUserDefinedPlaylist;
            }
        }

        /// <summary>
        /// Because 1, 17, 30 and 34 are distinct, at most one of the four kind properties below is
        /// true for a given value; the default 0 makes all four false.
        /// </summary>
        public int DistinguishedKind {
            get { return _distinguishedKind; }
            set { _distinguishedKind = value; }
        }

        public bool IsPodcastPlaylist {
            get {
                _isPodcastPlaylist = (DistinguishedKind == 1);
                return _isPodcastPlaylist;
            }
        }

        public bool IsVoiceMemoPlaylist {
            get {
                _isVoiceMemoPlaylist = (DistinguishedKind == 17);
                return _isVoiceMemoPlaylist;
            }
        }


        public bool IsAudiobookPlaylist {
            get {
                _isAudiobookPlaylist = (DistinguishedKind == 30);
                return _isAudiobookPlaylist;
            }
        }

        public bool IsiTunesUPlaylist {
            get {
                _isiTunesUPlaylist = (DistinguishedKind == 34);
                return _isiTunesUPlaylist;
            }
        }

        public List<long> TrackItems {
            get { return _trackItems; }
            set { _trackItems = value; }
        }

        public bool IsDirty {
            get { return _isDirty; }
            set { _isDirty = value; }
        }
    }
}

/*
 * Holds one playlist row read from a media SQLite database, with its ID, name, dates and list of
 * track IDs. Most properties are plain stored values. The playlist kind is derived on read: four
 * flags compare DistinguishedKind against fixed codes, and IsUserDefinedPlaylist combines those
 * flags with IsMaster and IsSmartPlaylist. IsDirty is only stored and read here.
 */
using System;
using System.Collections.Generic;

namespace DataRecovery.DataCenter.MediaSqliteParses
{
    public class PlaylistFromSqlite
    {
        public long DBID
        {
            get { return _dbid; }
            set { _dbid = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public DateTime DateCreated
        {
            get { return _dateCreated; }
            set { _dateCreated = value; }
        }

        public DateTime DateModified
        {
            get { return _dateModified; }
            set { _dateModified = value; }
        }

        public bool IsMaster
        {
            get { return _isMaster; }
            set { _isMaster = value; }
        }

        public bool IsSmartPlaylist
        {
            get { return _isSmartPlaylist; }
            set { _isSmartPlaylist = value; }
        }

        /// <summary>
        /// True only when the playlist is not master, not smart, and none of the four kind flags
        /// matches. Example: DistinguishedKind 17 makes IsVoiceMemoPlaylist true, so this returns
        /// false. Kind 0 with both stored flags false returns true. The result is recomputed on
        /// every read and written to its backing field, so that field never holds a value of its
        /// own.
        /// </summary>
        public bool IsUserDefinedPlaylist
        {
            get
            {
                if (!this.IsMaster && !this.IsSmartPlaylist &&
                    !this.IsPodcastPlaylist && !this.IsAudiobookPlaylist && !this.IsiTunesUPlaylist&&!IsVoiceMemoPlaylist)
                {
                    _isUserDefinedPlaylist = true;
                }
                else
                {
                    _isUserDefinedPlaylist = false;
                }

                return _isUserDefinedPlaylist;
            }
        }

        public int DistinguishedKind
        {
            get { return _distinguishedKind; }
            set { _distinguishedKind = value; }
        }

        /// <summary>
        /// Like the three kind flags below, this has no setter and is recomputed from
        /// DistinguishedKind on each read, so changing DistinguishedKind changes it at once.
        /// </summary>
        public bool IsPodcastPlaylist
        {
            get
            {
                _isPodcastPlaylist = (this.DistinguishedKind == 1);
                return _isPodcastPlaylist;
            }
        }
        public bool IsVoiceMemoPlaylist
        {
           get
            {
                _isVoiceMemoPlaylist = (this.DistinguishedKind == 17);
                return _isVoiceMemoPlaylist;
            }
        }

        public bool IsAudiobookPlaylist
        {
           get
            {
                _isAudiobookPlaylist = (this.DistinguishedKind == 30);
                return _isAudiobookPlaylist;
            }
        }

        public bool IsiTunesUPlaylist
        {
            get
            {
                _isiTunesUPlaylist = (this.DistinguishedKind == 34);
                return _isiTunesUPlaylist;
            }
        }

        /// <summary>
        /// Starts as an empty list, so callers can add track IDs without a null check unless the
        /// setter has been given null.
        /// </summary>
        public List<long> TrackItems
        {
            get { return _trackItems; }
            set { _trackItems = value; }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        long _dbid;
        /// <summary>
        /// Starts empty rather than null, so a playlist whose name is never set still reads as "".
        /// </summary>
        string _name = "";
        DateTime _dateCreated;
        DateTime _dateModified;
        bool _isMaster;
        bool _isSmartPlaylist;
        bool _isUserDefinedPlaylist;
        int _distinguishedKind;
        bool _isPodcastPlaylist;
        bool _isVoiceMemoPlaylist;
        bool _isAudiobookPlaylist;
        bool _isiTunesUPlaylist;
        List<long> _trackItems = new List<long>();
        bool _isDirty;
    }
}

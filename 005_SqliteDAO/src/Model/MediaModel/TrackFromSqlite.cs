/*
 * Holds one track's values as a plain mutable object: most private fields are exposed by a
 * property whose getter returns the field and whose setter stores the given value unchanged, with
 * no range checks, events or updates to other fields. Numeric, flag and custom-typed fields start
 * at their type's default, and every string field starts as an empty string. The only computed
 * member is ComparePath, which rebuilds a normalized key from FilePath on each read, so it follows
 * later FilePath changes with no required call order. The class has no static state, so instances
 * share nothing.
 */
using System;
using DataRecovery.DataCenter.MediaSqliteParses.DataTypes;
using SqliteDAO.Utility;

namespace DataRecovery.DataCenter.MediaSqliteParses
{
    /// <summary>
    /// Track details read from the music database. String fields start as "" rather than null, so
    /// the getters return "" until they are assigned.
    /// </summary>
    public class TrackFromSqlite
    {
        /// <summary>
        /// Starts at 0 until DBID is assigned, and any long is accepted, including negatives.
        /// </summary>
        private long _dbid;
        /// <summary>
        /// Defaults to false; nothing in this class sets it, so only callers mark a record this
        /// way.
        /// </summary>
        private bool _isDeleteData;
        /// <summary>
        /// Kept apart from _dbid; neither value is derived from or checked against the other.
        /// </summary>
        private long _syncdbid;
        private int _media_Type;
        /// <summary>
        /// These numeric values are stored separately from the Artist, Album, AlbumArtist and
        /// Composer strings, so setting one never changes the matching text.
        /// </summary>
        private long _itemArtistPid;
        private long _albumPid;
        private long _albumArtistPid;
        private long _composerPid;
        /// <summary>
        /// Held separately from the Genre string, with no consistency kept between the two.
        /// </summary>
        private long _genreID;
        /// <summary>
        /// Unsigned, so these counts and numbers cannot be negative; the class does not check that
        /// DiscNumber is at most DiscCount or that TrackNumber is at most TrackCount.
        /// </summary>
        private uint _discNumber;
        private uint _trackNumber;
        private long _locationKindID;
        private long _baseLocationID;
        private bool _excludeFromShuffle;
        private uint _discCount;
        private uint _trackCount;
        /// <summary>
        /// Declared Int16 here and short for _bpm; both are the same System.Int16 type, so the
        /// properties pass the values through with no conversion.
        /// </summary>
        private Int16 _artworkStatus;
        private long _artworkCacheID;
        /// <summary>
        /// No initializer, so until assigned this field holds the default value of IPodDateTime, as
        /// do the other IPodDateTime, IPodTrackSize and IPodTrackLength fields.
        /// </summary>
        private IPodDateTime _dateCreated;
        private IPodTrackSize _fileSize;
        /// <summary>
        /// Stored independently of the _isVideo, _isAudiobook, _isPodcast and _isiTunesU flags; the
        /// class does not keep the kind and the flags in agreement.
        /// </summary>
        private MediaType _mediakind;
        private bool _isPurchased;
        private bool _isVideo;
        private IPodDateTime _dateModified;
        private uint _year;
        private uint _bookmarkTime;
        private IPodTrackLength _trackLength;
        private short _bpm;
        private bool _isiTunesU;
        private bool _isAudiobook;
        private bool _isPodcast;
        private int _userId;
        private uint _audioFormat;
        private uint _sampleRate;
        /// <summary>
        /// A plain long kept apart from _trackLength; neither is computed from the other.
        /// </summary>
        private long _duration;
        private uint _bitrate;
        /// <summary>
        /// Not tied to the play counts, so it can be false while _playCountUser is above zero.
        /// </summary>
        private bool _hasBeenPlayed;
        /// <summary>
        /// This field is named without the leading underscore used by the others; DatePlayed reads
        /// and writes it.
        /// </summary>
        private IPodDateTime datePlayed;
        private int _playCountUser;
        private int _playCountRecent;

        private IPodDateTime _dateSkipped;
        private int _skipCountUser;

        /// <summary>
        /// Typed IPodDateTime, whereas _bookmarkTime is a uint; the two are stored separately.
        /// </summary>
        private IPodDateTime _bookmarkTimeMS;
        /// <summary>
        /// Any int is accepted, since the setter applies no range.
        /// </summary>
        private int _userRating;
        /// <summary>
        /// Strings start as "", but the setters do not guard against null, so assigning null makes
        /// the getter return null.
        /// </summary>
        private string _kind = "";
        private string _title = "";
        private string _location = "";
        private string _filePath = "";
        private string _comment = "";
        private string _album = "";
        private string _albumArtist = "";
        private string _artist = "";
        private string _path = "";
        private string _composer = "";
        private string _genre = "";
        private bool _fileExsit;
        /// <summary>
        /// No setter in this class raises this flag when another property changes, so it only
        /// reflects what callers assign.
        /// </summary>
        private bool _isDirty;
        private string _comparePath = "";

        public long DBID
        {
            get { return _dbid; }
            set { _dbid = value; }
        }

        public bool IsDeleteData
        {
            get { return _isDeleteData; }
            set { _isDeleteData = value; }
        }


        public long Syncdbid
        {
            get { return _syncdbid; }
            set { _syncdbid = value; }
        }

        /// <summary>
        /// Stored as a raw int, unlike Mediakind, which uses the MediaType type.
        /// </summary>
        public int Media_Type
        {
            get { return _media_Type; }
            set { _media_Type = value; }
        }

        public long ItemArtistPid
        {
            get { return _itemArtistPid; }
            set { _itemArtistPid = value; }
        }

        public long AlbumPid
        {
            get { return _albumPid; }
            set { _albumPid = value; }
        }

        public long AlbumArtistPid
        {
            get { return _albumArtistPid; }
            set { _albumArtistPid = value; }
        }

        public long ComposerPid
        {
            get { return _composerPid; }
            set { _composerPid = value; }
        }

        public long GenreID
        {
            get { return _genreID; }
            set { _genreID = value; }
        }

        public uint DiscNumber
        {
            get { return _discNumber; }
            set { _discNumber = value; }
        }

        public uint TrackNumber
        {
            get { return _trackNumber; }
            set { _trackNumber = value; }
        }

        public long LocationKindID
        {
            get { return _locationKindID; }
            set { _locationKindID = value; }
        }

        public string Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }

        public long BaseLocationID
        {
            get { return _baseLocationID; }
            set { _baseLocationID = value; }
        }

        public bool ExcludeFromShuffle
        {
            get { return _excludeFromShuffle; }
            set { _excludeFromShuffle = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public uint DiscCount
        {
            get { return _discCount; }
            set { _discCount = value; }
        }

        public uint TrackCount
        {
            get { return _trackCount; }
            set { _trackCount = value; }
        }

        public Int16 ArtworkStatus
        {
            get { return _artworkStatus; }
            set { _artworkStatus = value; }
        }

        public long ArtworkCacheID
        {
            get { return _artworkCacheID; }
            set { _artworkCacheID = value; }
        }

        /// <summary>
        /// Location and Path are separate strings; ComparePath reads only FilePath, so changing
        /// either of these leaves it unchanged.
        /// </summary>
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>
        /// Each read of ComparePath is computed from this value, so an assignment here shows up in
        /// the next ComparePath read.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public IPodDateTime DateCreated
        {
            get { return _dateCreated; }
            set { _dateCreated = value; }
        }

        public IPodTrackSize FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public MediaType Mediakind
        {
            get { return _mediakind; }
            set { _mediakind = value; }
        }

        public bool IsPurchased
        {
            get { return _isPurchased; }
            set { _isPurchased = value; }
        }

        public bool IsVideo
        {
            get { return _isVideo; }
            set { _isVideo = value; }
        }

        public IPodDateTime DateModified
        {
            get { return _dateModified; }
            set { _dateModified = value; }
        }

        public uint Year
        {
            get { return _year; }
            set { _year = value; }
        }

        public uint BookmarkTime
        {
            get { return _bookmarkTime; }
            set { _bookmarkTime = value; }
        }

        public IPodTrackLength TrackLength
        {
            get { return _trackLength; }
            set { _trackLength = value; }
        }

        public Int16 Bpm
        {
            get { return _bpm; }
            set { _bpm = value; }
        }

        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public bool IsiTunesU
        {
            get { return _isiTunesU; }
            set { _isiTunesU = value; }
        }

        public bool IsAudiobook
        {
            get { return _isAudiobook; }
            set { _isAudiobook = value; }
        }

        public bool IsPodcast
        {
            get { return _isPodcast; }
            set { _isPodcast = value; }
        }

        /// <summary>
        /// A plain int with no validation.
        /// </summary>
        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public uint AudioFormat
        {
            get { return _audioFormat; }
            set { _audioFormat = value; }
        }

        public uint SampleRate
        {
            get { return _sampleRate; }
            set { _sampleRate = value; }
        }

        public long Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public uint Bitrate
        {
            get { return _bitrate; }
            set { _bitrate = value; }
        }

        public bool HasBeenPlayed
        {
            get { return _hasBeenPlayed; }
            set { _hasBeenPlayed = value; }
        }

        public IPodDateTime DatePlayed
        {
            get { return datePlayed; }
            set { datePlayed = value; }
        }

        /// <summary>
        /// Both counts are signed ints and the setters accept negative values.
        /// </summary>
        public int PlayCountUser
        {
            get { return _playCountUser; }
            set { _playCountUser = value; }
        }

        public int PlayCountRecent
        {
            get { return _playCountRecent; }
            set { _playCountRecent = value; }
        }

        public IPodDateTime DateSkipped
        {
            get { return _dateSkipped; }
            set { _dateSkipped = value; }
        }

        /// <summary>
        /// Kept independently of DateSkipped; setting one does not update the other.
        /// </summary>
        public int SkipCountUser
        {
            get { return _skipCountUser; }
            set { _skipCountUser = value; }
        }

        public IPodDateTime BookmarkTimeMS
        {
            get { return _bookmarkTimeMS; }
            set { _bookmarkTimeMS = value; }
        }

        public int UserRating
        {
            get { return _userRating; }
            set { _userRating = value; }
        }

        public string Album
        {
            get { return _album; }
            set { _album = value; }
        }

        public string AlbumArtist
        {
            get { return _albumArtist; }
            set { _albumArtist = value; }
        }

        public string Artist
        {
            get { return _artist; }
            set { _artist = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string Composer
        {
            get { return _composer; }
            set { _composer = value; }
        }

        public string Genre
        {
            get { return _genre; }
            set { _genre = value; }
        }

        /// <summary>
        /// Defaults to false and is set only from outside this class; no file check happens here.
        /// </summary>
        public bool FileExsit
        {
            get { return _fileExsit; }
            set { _fileExsit = value; }
        }
        
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Derived from FilePath; there is no setter, and the _comparePath field is not read here.
        /// Example: "/Music/A\\B.mp3" gives "musicab.mp3". A null or empty FilePath gives "".
        /// </summary>
        public string ComparePath
        {
            // Nothing is cached, so every read does a fresh string build; the ToLower call without
            // arguments uses the current culture's casing rules.
            get
            {
                // Without this guard, a null FilePath would throw a NullReferenceException on
                // Replace. Because separators are removed and not replaced, distinct paths can
                // collide, for example "a/bc" and "ab/c" both give "abc".
                if (string.IsNullOrEmpty(FilePath))
                {
                    return "";
                }
                // Removing the separators and lowercasing makes paths compare equal whatever slash
                // style or letter case they use.
                return FilePath.Replace("/", "").Replace("\\", "").ToLower();
            }
        }
    }
}

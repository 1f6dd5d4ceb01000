/*
 * Plain holder classes for rows read from a media library's SQLite data. Each class keeps an
 * ItemPid, the value that links a media item across them. ContainerItem pairs it with a container
 * id, LocationsItem with its storage path, kind and size, and DynamicItem with play, skip,
 * bookmark and rating data. None of the classes holds logic beyond field access.
 */
using System;
using DataRecovery.DataCenter.MediaSqliteParses.DataTypes;

namespace DataRecovery.DataCenter.MediaSqliteParses
{
    /// <summary>
    /// Links one media item to one container, so an item in several containers needs several
    /// instances.
    /// </summary>
    class ContainerItem
    {
        private Int64 _itemPid;
        private Int64 _containerPid;

        /// <summary>
        /// 媒体文件索引
        /// </summary>
        public Int64 ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }
        /// <summary>
        /// 设备同步文件索引
        /// </summary>
        public Int64 ContainerPid
        {
            get { return _containerPid; }
            set { _containerPid = value; }
        }
    }

    /// <summary>
    /// Describes where a media item's file lives and how big it is. KindID and BaseLocationID are
    /// stored as given, with no checking.
    /// </summary>
    class LocationsItem
    {
        private Int64 _itemPid;

        private Int64 _baseLocationID;

        private Int64 _kindID;
        /// <summary>
        /// Path and Location start as empty strings, so reading them before assignment gives ""
        /// rather than null.
        /// </summary>
        private String _path = "";
        private Boolean isPurchased;
        private String _location = "";
        private IPodTrackSize _fileSize;

        /// <summary>
        /// 媒体文件索引
        /// </summary>
        public Int64 ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }

        public Int64 BaseLocationID
        {
            get { return _baseLocationID; }
            set { _baseLocationID = value; }
        }

        public Int64 KindID
        {
            get { return this._kindID; }
            set { _kindID = value; }
        }
        /// <summary>
        /// 文件去全路径
        /// </summary>
        public String Path
        {
            get { return this._path; }
            set { this._path = value; }
        }

        public Boolean IsPurchased
        {
            get { return this.isPurchased; }
            set { this.isPurchased = value; }
        }

        /// <summary>
        /// 媒体文件的SQLite数据库存储的路劲
        /// </summary>
        public String Location
        {
            get{ return this._location; }
            set { this._location = value; }
        }

        /// <summary>
        /// 媒体文件大小
        /// </summary>
        public IPodTrackSize FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }
    }

    /// <summary>
    /// Holds usage data for one item. The counters, the rating and HasBeenPlayed keep their type
    /// defaults (zero and false) until set.
    /// </summary>
    class DynamicItem
    {
        private Int64 _itemPid;
        private Boolean _hasBeenPlayed ;
        private IPodDateTime datePlayed ;
        private Int32 _playCountUser ;
        private Int32 _playCountRecent;
        private IPodDateTime _dateSkipped;
        private Int32 _skipCountUser;
        private IPodDateTime _bookmarkTimeMS;
        private Int32 _userRating;

        /// <summary>
        /// 媒体文件索引
        /// </summary>
        public Int64 ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }

        public Boolean HasBeenPlayed
        {
            get { return _hasBeenPlayed; }
            set { _hasBeenPlayed = value; }
        }

        public IPodDateTime DatePlayed
        {
            get { return datePlayed; }
            set { datePlayed = value; }
        }

        public Int32 PlayCountUser
        {
            get { return _playCountUser; }
            set { _playCountUser = value; }
        }

        public Int32 PlayCountRecent
        {
            get { return _playCountRecent; }
            set { _playCountRecent = value; }
        }

        public IPodDateTime DateSkipped
        {
            get { return _dateSkipped; }
            set { _dateSkipped = value; }
        }

        public Int32 SkipCountUser
        {
            get { return this._skipCountUser; }
            set { this._skipCountUser = value; }
        }

        public IPodDateTime BookmarkTimeMS
        {
            get { return _bookmarkTimeMS; }
            set { _bookmarkTimeMS = value; }
        }

        public Int32 UserRating
        {
            get { return _userRating; }
            set { _userRating = value; }
        }
    }
}

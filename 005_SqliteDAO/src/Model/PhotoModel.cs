/*
 * Data holder for one photo or video entry built on DataBaseModel: record key, original and backup
 * paths, size, dimensions, times, media type and thumbnail locations. The only logic is in Name,
 * which appends a default extension chosen by IsVideo when the stored name has none.
 */
using System;

namespace SqliteDAO.Model {
    public class PhotoModel : DataBaseModel {
        /// <summary>
        /// Starts at -1, not 0, until a record key is assigned.
        /// </summary>
        private int _zpk = -1;
        private string _path = "";
        private string _backupPath = "";
        private string _name = "";
        private int _width = 0;
        private int _height = 0;
        private long _fileSize = 0;
        private double _creatTime = 0;
        /// <summary>
        /// Taken from the local clock when the object is built, so an unset CreateDateTime reads as
        /// the construction time rather than default(DateTime). CreatTime is a separate double and
        /// is not converted into it.
        /// </summary>
        private DateTime _createDateTime = DateTime.Now;
        private double _modifyTime = 0;
        private double _duration = 0;
        private bool _isVideo = false;
        private PhotoType _type = PhotoType.Other;
        private string _thumbnailImageDirectory = "";
        private string _backupThumbnailPath = "";
        private bool _isDeletedPhoto = false;
        private string _photoUUID = "";

        public int Zpk {
            get { return _zpk; }
            set { _zpk = value; }
        }


        public string Path {
            get { return _path; }
            set { _path = value; }
        }


        public string BackupPath {
            get { return _backupPath; }
            set { _backupPath = value; }
        }


        public string Name {
            get {

                string retName = _name;
                // IndexOf <= 0 covers both no dot (-1) and a dot only at the start (0). Examples:
                // "IMG_1" with IsVideo false reads as "IMG_1.jpg", "clip" with IsVideo true reads
                // as "clip.mov", ".x" becomes ".x.jpg", an empty name becomes ".jpg", and "a.png"
                // stays unchanged. The suffix is added on each read and never stored, and the
                // stored name must not be null.
                if (retName.IndexOf(".") <= 0) {
                    retName += _isVideo ? ".mov" : ".jpg";
                }
                return retName;
            }
            set { _name = value; }
        }


        public int Width {
            get { return _width; }
            set { _width = value; }
        }


        public int Height {
            get { return _height; }
            set { _height = value; }
        }


        public long FileSize {
            get { return _fileSize; }
            set { _fileSize = value; }
        }


        public double CreatTime {
            get { return _creatTime; }
            set { _creatTime = value; }
        }

        public DateTime CreateDateTime {
            get { return _createDateTime; }
            set { _createDateTime = value; }
        }


        public double ModifyTime {
            get { return _modifyTime; }
            set { _modifyTime = value; }
        }


        public double Duration {
            get { return _duration; }
            set { _duration = value; }
        }


        public bool IsVideo {
            get { return _isVideo; }
            set { _isVideo = value; }
        }

        public PhotoType Type {
            get { return _type; }
            set { _type = value; }
        }

        public string ThumbnailImageDirectory {
            get { return _thumbnailImageDirectory; }
            set { _thumbnailImageDirectory = value; }
        }

        public string BackupThumbnailPath {
            get { return _backupThumbnailPath; }
            set { _backupThumbnailPath = value; }
        }

        public bool IsDeletedPhoto {
            get { return _isDeletedPhoto; }
            set { _isDeletedPhoto = value; }
        }

        public string PhotoUUID {
            get { return _photoUUID; }
            set { _photoUUID = value; }
        }
    }
}

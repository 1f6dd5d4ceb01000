/*
 * Data holder for one ringtone file: selection and delete flags, path, name, size and duration,
 * plus a derived key for comparing paths.
 */
namespace SqliteDAO.Model.MediaModel {

    public class RingtoneModel {
        private bool _isSelected = true;
        /// <summary>
        /// Starts false, while IsSelected starts true.
        /// </summary>
        private bool _isDeleteData = false;
        private string _filePath = "";
        private double _fileSize = 0;
        private string _fileName = "";
        private string _name = "";
        private int _duration = 0;

        public bool IsSelected {
            get { return _isSelected; }
            set { _isSelected = value; }
        }


        public bool IsDeleteData {
            get { return _isDeleteData; }
            set { _isDeleteData = value; }
        }


        public string FilePath {
            get { return _filePath; }
            set { _filePath = value; }
        }


        public double FileSize {
            get { return _fileSize; }
            set { _fileSize = value; }
        }


        public string FileName {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }


        public int Duration {
            get { return _duration; }
            set { _duration = value; }
        }


        /// <summary>
        /// Normalized path key: both slash kinds are removed and the text is lowercased, so
        /// "Tones\Ring.m4r" and "tones/ring.m4r" both become "tonesring.m4r". A null or empty
        /// FilePath yields an empty string instead of throwing.
        /// </summary>
        public string ComparePath {
            get {
                if (string.IsNullOrEmpty(FilePath)) {
                    return "";
                }
                return FilePath.Replace("\\", "").Replace("/", "").ToLower();
            }
        }
    }
}

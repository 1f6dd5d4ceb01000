/*
 * Plain data holder for one book entry, built on DataBaseModel, with artist, name, path and size
 * kept as independent fields.
 */
namespace SqliteDAO.Model.MediaModel {
    public class BookDataModal : DataBaseModel {
        private string _booksArtist;
        private string _booksName;
        private string _booksPath;
        private string _booksSizeString;
        /// <summary>
        /// Size is stored twice, as a number here and as text in _booksSizeString; setting one
        /// never updates the other, so whoever fills the object must set both.
        /// </summary>
        private long _booksSize;

        public string BooksArtist {
            get { return _booksArtist; }
            set { _booksArtist = value; }
        }

        public string BooksName {
            get { return _booksName; }
            set { _booksName = value; }
        }

        public string BooksPath {
            get { return _booksPath; }
            set { _booksPath = value; }
        }

        public string BooksSizeString {
            get { return _booksSizeString; }
            set { _booksSizeString = value; }
        }

        public long BooksSize {
            get { return _booksSize; }
            set { _booksSize = value; }
        }
    }

}

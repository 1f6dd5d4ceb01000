/*
 * Describes one recovered iBook entry for display and export: name, author, format, a size text, a
 * byte count, a thumbnail and a path. BookName, Author, Format, Size and PhotoThumbnail raise
 * change notification through OnPropertyChanged. IBooksize and Path do not, so changing either
 * later does not by itself update a bound view.
 */
#region using

using DataRecovery.Utilities;
using DataRecovery.View;
using DataRecovery.ViewModel.ContentViewModel;
using System.IO;

#endregion

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class iBookViewModel : DataViewModelBase
    {
        #region 字段
        private string _bookName;
        private string _author;
        private string _format;
        private string _size;
        /// <summary>
        /// Byte count that the detail view model sums into its total size; Size holds a separate
        /// text, and this class does not keep the two in step.
        /// </summary>
        private long _iBooksize;
        private byte[] _photoThumbnail;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _path = "";

        #endregion

        #region 属性
        public string BookName
        {
            get { return _bookName; }
            set
            {
                _bookName = value;
                OnPropertyChanged("BookName");
            }
        }

        public string Author
        {
            get { return _author; }
            set
            {
                _author = value;
                OnPropertyChanged("Author");
            }
        }

        public string Format
        {
            get { return _format; }
            set
            {
                _format = value;
                OnPropertyChanged("Format");
            }
        }
        
        public string Size
        {
            get { return _size; }
            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        public long IBooksize
        {
            get { return _iBooksize; }
            set
            {
                _iBooksize = value;
            }
        }
        
        public byte[] PhotoThumbnail
        {
            get { return _photoThumbnail; }
            set
            {
                _photoThumbnail = value;
				OnPropertyChanged("PhotoThumbnail");
			}
        }

        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
            }
        }

        #endregion

        public iBookViewModel()
        {

        }
    } 
}

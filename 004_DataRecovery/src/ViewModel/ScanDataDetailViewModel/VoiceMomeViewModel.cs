/*
 * Holds one voice memo's display values and file locations for the detail list. Name, Date,
 * Duration and FileSize raise change notifications through the base class's OnPropertyChanged,
 * while FilePath and RealPath are stored silently. The detail view model sums FileSize and matches
 * search text against Name.
 */
using System;


namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class VoiceMomeViewModel : DataViewModelBase
    {
        #region Private variable

        private string _name;
        private string _date;
        private string _duration;
        private string _filePath;
        private string _realPath;
        private long _fileSize;
        #endregion

        #region Properteis

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                base.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Source of the Date text; setting it raises no notification.
        /// </summary>
        public DateTime CallDate { get; set; }

        public string Date
        {
            get
            {
                // The date text is always built from CallDate in 24-hour form, so a time of
                // 2:05:09 PM shows as 14:05:09.
                return CallDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                _date = value;
                base.OnPropertyChanged("Date");
            }
        }

        public string Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                base.OnPropertyChanged("Duration");
            }
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                // Stored without raising a change notification, as is RealPath.
                _filePath = value;
            }
        }

        public string RealPath
        {
            get
            {
                return _realPath;
            }
            set
            {
                _realPath = value;
            }
        }

        public long FileSize
        {
            get
            {
                return _fileSize;
            }
            set
            {
                _fileSize = value;
                base.OnPropertyChanged("FileSize");
            }
        }

        #endregion
    }
}

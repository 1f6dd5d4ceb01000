/*
 * One voice mail entry shown in the detail list and used for export. Name, Duration and State
 * raise change notifications for bound views. Date is built from CallDate in the current culture's
 * long date and long time formats. FilePath and FileName are stored without notification, and the
 * inherited flags decide whether the entry is selected or deleted.
 */
using DataRecovery.Utilities;
using System;
using System.Windows.Controls;
using System.Windows;
using DataRecovery.Utilities.Generate;
using DataRecovery.ViewModel.Windows;
using DataRecovery.View.Windows;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class VoiceMailViewModel : DataViewModelBase
    {
        private string _name;

        private string _date;

        private string _duration;

        private string _state;

        private string _filePath;

        /// <summary>
        /// The field VoiceMailDetailViewModel searches, lowercased, when filtering.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public DateTime CallDate { get; set; }

        public string Date
        {
            get
            {
                if (CallDate != null)
                {
                    // Long date and long time joined by a space, each following the current
                    // culture's patterns.
                    return CallDate.ToLongDateString() + " " + CallDate.ToLongTimeString();
                }
                return string.Empty;
            }
            set
            {
                _date = value;
                OnPropertyChanged("Date");
            }
        }

        public string Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }

        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// Changing it raises no notification, so bound views do not refresh.
        /// </summary>
        public string FilePath
        {
            get
            {
                return _filePath;
            }

            set
            {
                this._filePath = value;
            }
        }

        public string FileName { get; set; }
    }
}

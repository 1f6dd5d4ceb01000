/*
 * One Safari bookmark or history row. It holds its parent folder id, title, URL and last visit
 * date, and its setters raise change notifications for binding, except LastVisitDate. GroupData
 * derives a day key from the visit date.
 */
using System;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.Utilities;
using ToolsBag.SysLog;
using ToolsBag;
using System.Windows;
using System.Windows.Threading;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// 单个Safari书签视图模型
    /// </summary>
    public class SafariBookmarkViewModel : DataViewModelBase
    {
        /// <summary>
        /// Matched against other rows' Key by the detail view model to walk up to ancestor folders.
        /// </summary>
        private int _parentId;
        public int ParentId
        {
            get { return _parentId; }
            set
            {
                _parentId = value;
                OnPropertyChanged("ParentId");
            }
        }

        private System.Windows.Visibility _visibleToUI;
        public System.Windows.Visibility VisibleToUI
        {
            get { return _visibleToUI; }
            set
            {
                _visibleToUI = value;
                OnPropertyChanged("VisibleToUI");
            }
        }

        private string _title = "";
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        private string _url = "";
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                OnPropertyChanged("Url");
            }
        }

        private DateTime? _lastVisitDate = null;

        public DateTime? LastVisitDate
        {
            get { return _lastVisitDate; }
            // Unlike the other setters, this one raises no change notification.
            set { _lastVisitDate = value; }
        }

        private string _groupData = "";
        public string GroupData
        {
            get 
            {
                // Only the date part is used, so visits on the same day share one key; a null date
                // gives an empty string.
                if (LastVisitDate != null)
                {
                    return LastVisitDate.Value.ToString("yyyy-MM-dd");
                }
                return "";
            }
        }


    }
}

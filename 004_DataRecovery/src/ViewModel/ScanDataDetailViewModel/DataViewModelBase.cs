/*
 * Base for scanned item view models, holding the per-item flags that detail lists, filters and
 * exports read. Only IsSelected raises a change notification, so bound checkboxes follow it; the
 * other flags are plain stored values.
 */
namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public abstract class DataViewModelBase:ViewModelBase
    {
        private bool _hasLoadPhoto = false;
        /// <summary>
        /// 代表是否已经加载过图片信息，例如SMS短信是否已经加载过头像，如果已经加载过则不要重复加载，影响性能
        /// </summary>
        public bool HasLoadPhoto
        {
            get { return _hasLoadPhoto; }
            set { _hasLoadPhoto = value; }
        }

        private int _key = 0;
        /// <summary>
        /// 代表存储在字典中的key
        /// </summary>
        public int Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// Items start selected, so an export includes everything unless the user clears items.
        /// </summary>
        private bool _isSelected = true;
        /// <summary>
        /// 记录该数据是否被选中
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            { 
                _isSelected = value;
                OnPropertyChanged("IsSelected");

            }
        }

        /// <summary>
        /// Read by filters and by row styling when it loads; setting it raises no notification.
        /// </summary>
        private bool _isDeleteData = false;
        /// <summary>
        /// 记录该数据是否被删除
        /// </summary>
        public bool IsDeleteData
        {
            get { return _isDeleteData; }
            set { _isDeleteData = value; }
        }

        /// <summary>
        /// 记录该数据是否为文件夹
        /// </summary>
        private bool _isFolder = false;
        public bool IsFolder
        {
            get { return _isFolder; }
            set { _isFolder = value; }
        }
    }
}

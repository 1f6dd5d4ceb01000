/*
 * Presents one iCloud Drive folder at a time as a list of view items, starting with the root when
 * constructed. GetChildren asks the client for a folder, keeps it as the current folder, and swaps
 * in a freshly built DataItems collection. GetParent moves up using the current folder's ParentId.
 */
using System.Collections.ObjectModel;
using DataRecovery.iCloud;
using DataRecovery.Utilities;

namespace DataRecovery.ViewModel.ContentViewModel
{
    /// <summary>
    /// iCloud Drive的浏览：当前文件夹的内容，进入子文件夹，返回上级
    /// </summary>
    public class iCloudDriveDetailViewModel : ViewModelBase
    {
        private iCloudClient _client;

        private IMBiCloudDriveFolderEntity _currentFolder;

        public iCloudDriveDetailViewModel(iCloudClient client)
        {
            _client = client;
            GetChildren("FOLDER::/");
        }

        private ObservableCollection<FolderItemViewModel> _dataItems = new ObservableCollection<FolderItemViewModel>();
        public ObservableCollection<FolderItemViewModel> DataItems
        {
            get { return _dataItems; }
            set { _dataItems = value; OnPropertyChanged("DataItems"); }
        }

        private string _folderTitle = "";
        public string FolderTitle
        {
            get { return _folderTitle; }
            set { _folderTitle = value; OnPropertyChanged("FolderTitle"); }
        }

        /// <summary>
        /// 打开drivewsid的文件夹，列出其内容
        /// </summary>
        public void GetChildren(string drivewsid)
        {
            IMBiCloudDriveFolderEntity folder = _client.GetDriveChild(drivewsid);
            // When the client returns no folder, the current folder, title and items stay as they
            // were, so the previous listing remains shown.
            if (folder == null)
            {
                return;
            }
            _currentFolder = folder;
            FolderTitle = folder.Name;
            ObservableCollection<FolderItemViewModel> items = new ObservableCollection<FolderItemViewModel>();
            foreach (IMBiCloudDriveFileEntity entity in folder.FileItemsList)
            {
                FolderItemViewModel item = new FolderItemViewModel();
                // Any type other than "file", compared without case, counts as a folder.
                item.IsFolder = !entity.Type.ToLower().Equals("file");
                // For example, Name "report" with Extension "pdf" gives "report.pdf"; an empty
                // extension gives just "report".
                item.Title = string.IsNullOrEmpty(entity.Extension) ? entity.Name : entity.Name + "." + entity.Extension;
                item.Extension = entity.Extension;
                item.ItemSize = entity.Size;
                // Folders show "--" instead of a size.
                item.ConvertSize = item.IsFolder ? "--" : CommonTool.GetFileSizeString(entity.Size, 2);
                item.Docwsid = entity.Docwsid;
                item.Drivewsid = entity.Drivewsid;
                item.Zone = entity.Zone;
                item.ItemType = entity.Type;
                item.FolderItemIcon = DataRecovery.Converts.IconConvert.IconExtractor.GetIcon(item.Title, false, item.IsFolder);
                items.Add(item);
            }
            // The whole collection is replaced, raising one change notification instead of one per
            // added item.
            DataItems = items;
        }

        /// <summary>
        /// 返回上级文件夹；已在根文件夹时返回true，不再返回
        /// </summary>
        public bool GetParent()
        {
            // This also returns true when no folder has been loaded yet.
            if (_currentFolder == null || string.IsNullOrEmpty(_currentFolder.ParentId))
            {
                return true;
            }
            GetChildren(_currentFolder.ParentId);
            return false;
        }
    }
}

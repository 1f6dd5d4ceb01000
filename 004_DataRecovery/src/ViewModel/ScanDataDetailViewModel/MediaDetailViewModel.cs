using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataRecovery.ViewModel.ContentViewModel;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// The music or videos a scan found (the MediaTrackViewModel items of its DataTypeModel);
    /// FileExpoter copies out the chosen ones.
    /// </summary>
    public class MediaDetailViewModel : ViewModelBase
    {
        private ObservableCollection<MediaTrackViewModel> _dataList = new ObservableCollection<MediaTrackViewModel>();

        public MediaDetailViewModel(DataTypeModel model)
        {
            foreach (MediaTrackViewModel item in model.DataDetailList.OfType<MediaTrackViewModel>())
            {
                _dataList.Add(item);
            }
        }

        public ObservableCollection<MediaTrackViewModel> DataList
        {
            get { return _dataList; }
        }

        public List<MediaTrackViewModel> GetSelectedItems()
        {
            return _dataList.Where(m => m.IsSelected).ToList();
        }
    }
}

/*
 * Drives a filter selector that switches between all, deleted and existing scan data. The
 * constructor fills OperateDataList with three OperateViewModel entries, each carrying a localized
 * label, a tag and a FilteredTypeEnum value. SetScanDataCountInfo later reads the detail view
 * model of the child item currently selected in the shared analysis view model. It copies that
 * item's filter into the selector text and writes per-category counts and enabled states onto the
 * entries. Both the entry list and SetSelOperateType map the resource keys the same way, so the
 * labels stay consistent.
 */
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using System.Collections.ObjectModel;

namespace DataRecovery.ViewModel.CustomControlViewModel
{
    public class ShowDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing list for the selector entries, created empty at field initialization so
        /// CreateOperateDataList can add to it directly; replacing it through the setter raises a
        /// change notification for bindings.
        /// </summary>
        private ObservableCollection<OperateViewModel> _operateDataList
            = new ObservableCollection<OperateViewModel>();

        public ObservableCollection<OperateViewModel> OperateDataList
        {
            get { return _operateDataList; }
            set
            {
                _operateDataList = value;
                OnPropertyChanged("OperateDataList");
            }
        }

        /// <summary>
        /// Holds the localized display text of the current filter, not the enum value;
        /// SetSelOperateType keeps it in step with the detail view model's FilteredDataType.
        /// </summary>
        private string _selOperateType = "";
        public string SelOperateType
        {
            get { return _selOperateType; }
            set
            {
                _selOperateType = value;
                OnPropertyChanged("SelOperateType");
            }
        }

        public ShowDataViewModel()
        {
            CreateOperateDataList();
        }

        /// <summary>
        /// 创建过滤操作列表信息
        /// </summary>
        private void CreateOperateDataList()
        {
            // Starts the selector text on the "all" label so it matches the first entry, which is
            // the one marked selected.
            SelOperateType = LanguageResManager.GetResourceValue("showMenu_id_1");

            // Entries are added in the order all, deleted, existing; key showMenu_id_2 is deleted
            // and showMenu_id_3 is existing, the same mapping SetSelOperateType uses, so a key
            // change must be made in both places.
            OperateViewModel tempOperateModel = new OperateViewModel();
            tempOperateModel.OperateName = LanguageResManager.GetResourceValue("showMenu_id_1");
            tempOperateModel.IsSelected = true;
            tempOperateModel.TagName = "all";
            tempOperateModel.FilteredType = FilteredTypeEnum.AllData;
            OperateDataList.Add(tempOperateModel);

            tempOperateModel = new OperateViewModel();
            tempOperateModel.OperateName = LanguageResManager.GetResourceValue("showMenu_id_2");
            tempOperateModel.TagName = "deleted";
            tempOperateModel.FilteredType = FilteredTypeEnum.DeleteData;
            OperateDataList.Add(tempOperateModel);

            tempOperateModel = new OperateViewModel();
            tempOperateModel.OperateName = LanguageResManager.GetResourceValue("showMenu_id_3");
            tempOperateModel.TagName = "existed";
            tempOperateModel.FilteredType = FilteredTypeEnum.ExistData;
            OperateDataList.Add(tempOperateModel);

        } 

        /// <summary>
        /// 设置数据统计量
        /// </summary>
        public void SetScanDataCountInfo()
        {
            // Does nothing when there is no analysis view model or no selected child item, leaving
            // the entries' previous counts and enabled states in place.
            AnalysisViewModel analysisVM = MainWindowManager.getInstence().AnalysisiVM;

            if (analysisVM != null)
            {
                AnalysisChildItemModel childModel = analysisVM.GetCurrSelectChildItem();

                if (childModel != null)
                {
                    DetailBaseViewModel detailViewModel = childModel.AnalysisViewModel;

                    //设置筛选器框上的文本
                    SetSelOperateType(detailViewModel.FilteredDataType);


                    // Each entry gets its count wrapped in parentheses and is disabled when that
                    // count is zero, e.g. DelDataCount 0 gives "(0)" and a disabled deleted entry,
                    // while 12 gives "(12)" and an enabled one; an entry with any other filter
                    // type is left untouched.
                    foreach (OperateViewModel operateModel in OperateDataList)
                    {
                        switch (operateModel.FilteredType)
                        {
                            case FilteredTypeEnum.AllData:

                                if(detailViewModel.AllDataCount == 0)
                                {
                                    operateModel.IsEnableItem = false;
                                }
                                else
                                {
                                    operateModel.IsEnableItem = true;
                                }

                                operateModel.DataCount = string.Format("({0})", detailViewModel.AllDataCount);
                                break;

                            case FilteredTypeEnum.ExistData:
                                operateModel.DataCount = string.Format("({0})", detailViewModel.ExistDataCount);

                                if (detailViewModel.ExistDataCount == 0)
                                {
                                    operateModel.IsEnableItem = false;
                                }
                                else
                                {
                                    operateModel.IsEnableItem = true;
                                }

                                break;

                            case FilteredTypeEnum.DeleteData:
                                operateModel.DataCount = string.Format("({0})", detailViewModel.DelDataCount);

                                if (detailViewModel.DelDataCount == 0)
                                {
                                    operateModel.IsEnableItem = false;
                                }
                                else
                                {
                                    operateModel.IsEnableItem = true;
                                }
                                break;

                            default:
                                break;
                        }
                    }

                }

            }
        }


        /// <summary>
        /// 设置筛选器上的文本
        /// </summary>
        private void SetSelOperateType(FilteredTypeEnum FilteredDataType)
        {
            // A filter value outside the three handled cases leaves SelOperateType unchanged, so
            // the selector keeps showing its previous text.
            switch (FilteredDataType)
            {
                case FilteredTypeEnum.AllData:
                    SelOperateType = LanguageResManager.GetResourceValue("showMenu_id_1");
                    break;

                case FilteredTypeEnum.ExistData:
                    SelOperateType = LanguageResManager.GetResourceValue("showMenu_id_3");
                    break;

                case FilteredTypeEnum.DeleteData:
                    SelOperateType = LanguageResManager.GetResourceValue("showMenu_id_2");
                    break;

                default:
                    break;
            }
        }
    }
}

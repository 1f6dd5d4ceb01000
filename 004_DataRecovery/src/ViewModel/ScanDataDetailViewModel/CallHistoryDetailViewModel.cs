/*
 * Presents the call-history records of one scanned category as a bindable list. The list can be
 * filtered by deleted state or searched by name, and the user can start recovery or copy one item
 * to the clipboard. The constructor starts a worker thread that runs ShowRecoverDataType and
 * GetData, which push each collection change onto the WPF dispatcher and then snapshot the shown
 * items into _sourceData. Searching filters that snapshot back into DataList, and ResetContactData
 * restores it in full. After each refill the count text is rebuilt before TitleName, because the
 * title embeds the count.
 */
#region using

using DataRecovery.Utilities;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel.ContentViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

#endregion

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// Keeps two lists of the same item objects: DataList is what the view shows, and _sourceData
    /// is the set from the last load that searches run against.
    /// </summary>
    public class CallHistoryDetailViewModel : ViewModelBase
    {
        #region 字段

        /// <summary>
        /// Category whose DataDetailList supplies the items; it may also hold other view-model
        /// kinds, which GetData skips.
        /// </summary>
        DataTypeModel sourceDataModel;

        /// <summary>
        /// Snapshot of the items shown right after the last load; searching never changes it, so
        /// clearing a search can restore from it.
        /// </summary>
        List<CallHistoryViewModel> _sourceData = new List<CallHistoryViewModel>();
        /// <summary>
        /// Count text embedded in the title; empty until ComputeCallHistoryCount first runs.
        /// </summary>
        private string _callHistoryCount = "";
        private ObservableCollection<CallHistoryViewModel> _dataList = new ObservableCollection<CallHistoryViewModel>();
        /// <summary>
        /// Last text passed to SearchContactData, including empty text.
        /// </summary>
        private string _recordSearch = "";
        /// <summary>
        /// Lock object that makes concurrent SearchContactData calls run one after another.
        /// </summary>
        private object searchObject = new object();
        private ICommand _recoverCommand;

        #endregion

        #region 属性

        /// <summary>
        /// The setter raises no change notification; the value reaches the view only through
        /// TitleName, which SetTitleName rebuilds from it.
        /// </summary>
        public string CallHistoryCount
        {
            get { return _callHistoryCount; }
            set
            {
                _callHistoryCount = value;
            }
        }

        /// <summary>
        /// The methods here only clear and add to the existing collection, which reports those
        /// changes itself; the setter's notification matters only when the whole collection is
        /// replaced.
        /// </summary>
        public ObservableCollection<CallHistoryViewModel> DataList
        {
            get
            {
                return _dataList;
            }
            set
            {
                _dataList = value;
                OnPropertyChanged("DataList");
            }
        }

        /// <summary>
        /// Each read returns a new RelayCommand that ignores its parameter and runs RecoverMethod.
        /// </summary>
        public ICommand RecoverCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    RecoverMethod();
                });
            }
            set
            {
                _recoverCommand = value;
                OnPropertyChanged("RecoverCommand");
            }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数1
        /// </summary>
        public CallHistoryDetailViewModel(DataTypeModel model)
        {
            sourceDataModel = model;

            // Loading runs on a worker thread so the constructor returns at once; filter 0 shows
            // every call-history item.
            Thread thread = new Thread(() => 
            {
                ShowRecoverDataType(0);
            });
            thread.Start();
        }

        #endregion

        #region 公共方法
        /// <summary>
        /// 筛选数据  0代表显示所有  1代表显示可还原的 -1代表显示已删除数据的
        /// </summary>
        /// <status>completed</status>
        public void ShowRecoverDataType(int dataType)
        {
            List<DataViewModelBase> CallDatas = sourceDataModel.DataDetailList;
            if (dataType == 0)
            {
                GetData(CallDatas);
            }
            else if (dataType == 1)
            {
                // Keeps items whose IsDeleteData is false; a null source list yields null, which
                // GetData treats as empty.
                List<DataViewModelBase> collection = CallDatas?.FindAll((d) =>
                {
                    return d.IsDeleteData == false;
                });
                GetData(collection);
            }
            else if (dataType == -1)
            {
                List<DataViewModelBase> collection = CallDatas?.FindAll((d) =>
                {
                    return d.IsDeleteData == true;
                });
                GetData(collection);
            }
        }

        #endregion
           
        #region 私有方法

        /// <summary>
        /// Rebuilds DataList from the given items, keeping only CallHistoryViewModel instances,
        /// then refreshes the snapshot, count and title. It runs off the UI thread, so each change
        /// goes through Dispatcher.Invoke, which waits until the UI thread has applied it.
        /// </summary>
        private void GetData(List<DataViewModelBase> CallDatas)
        {
            // Both lists are cleared even for null or empty input, so a filter with no matches
            // shows an empty list and a zero count.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DataList.Clear();
                _sourceData.Clear();
            }));
            if (CallDatas != null && CallDatas.Count > 0)
            {
                foreach (var ds in CallDatas)
                {
                    if (ds is CallHistoryViewModel)
                    {
                        // One synchronous dispatch per item keeps the order of the source list.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            DataList.Add((CallHistoryViewModel)ds);
                        }));
                    }
                }
                // The snapshot is taken after all items are added, so a later search sees exactly
                // what this load showed.
                _sourceData.AddRange(DataList);
            }
            ComputeCallHistoryCount();
            SetTitleName();
        }

        /// <summary>
        /// Builds the text as the number of shown items, a space and a localized resource string.
        /// With no items it is the fixed text "0 item" instead; for example, 5 items give "5 "
        /// followed by the resource text.
        /// </summary>
        private void ComputeCallHistoryCount()
        {
            if (CallHistoryCount != "")
            {
                CallHistoryCount = "";
            }
            CallHistoryCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id");
            if (DataList.Count == 0)
            {
                CallHistoryCount = "0 item";
            }
        }
      
        /// <summary>
        /// The title is a localized category name followed by the count in parentheses, so the
        /// count must be computed first.
        /// </summary>
        private void SetTitleName()
        {
            TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_2") + " (" + CallHistoryCount + ")";
        }

        /// <summary>
        /// Uses the shown items, so a search narrows the selection. Returns null when nothing is
        /// shown, and an empty list when items are shown but none is selected.
        /// </summary>
        public List<CallHistoryViewModel> GetSelectedItems()
        {
            if (DataList != null && DataList.Count > 0)
            {
                List<CallHistoryViewModel> selectedItems = DataList.Where(i => i.IsSelected == true).ToList();
                return selectedItems;
            }
            return null;
        }

        /// <summary>
        /// 恢复监控
        /// </summary>
        private void RecoverMethod ()
        {
            //是否注册
            bool isRegister = CommonTool.CheckProgramIsRegister();
            // Recovery requires a registered program; otherwise the method stops here without a
            // message.
            if (!isRegister)
            {
                return;
            }
            // ExportTool receives this view model, not the selected list; this check only decides
            // between exporting and showing a localized notice.
            List<CallHistoryViewModel> callHistorys = GetSelectedItems();
            if (callHistorys != null && callHistorys.Count > 0)
            {
                ExportTool.RescueFileDatas(ScanDataType.CallHistory, this);
            }
            else
            {
                string popContent = LanguageResManager.GetResourceValue("text_Common_id_9");
                CommonTool.PopNoticeWindow(popContent);
            }
          
        }

        #endregion

        #region 快捷键操作

        /// <summary>
        /// 快捷键恢复单个窗口
        /// </summary>
        internal void RecoverByKeyboard(CallHistoryViewModel itemVM)
        {
            // Formats one item into text lines and hands them, with a fixed file name in the temp
            // folder, to ExportTool.CopyItemToClipboard.
            string TxTfilePath = CommonTool.GetTempFolderPath();
            TxTfilePath += @"\phoneRescue_CallHistory.txt";

            List<string> contentList = FormatOutputText(itemVM);
            ExportTool.CopyItemToClipboard(TxTfilePath, contentList);
        }
       
        /// <summary>
        /// 格式化字符串
        /// </summary>
        /// <status>completed</status>
        private List<string> FormatOutputText(CallHistoryViewModel callhistory)
        {
            // Produces two entries: number, state, call time and duration, each passed through
            // ExportTool.ConvertContent and joined by tabs, then a lone carriage return. Null
            // input gives null.
            if (callhistory != null)
            {
                return new List<string>()
                {
                    ExportTool.ConvertContent(callhistory.Number) +     "\t"    +
                    ExportTool.ConvertContent(callhistory.State)   +    "\t"    +
                    ExportTool.ConvertContent(callhistory.CallTimeString) +      "\t" +
                    ExportTool.ConvertContent(callhistory.Duration)  ,
                    "\r"
                };
            }
            return null;
        }

        #endregion

        #region search
        /// <summary>
        /// 通过搜索文本检索联系人
        /// </summary>
        /// <param name="searchText">检索的联系人名</param>
        public void SearchContactData(string searchText)
        {
            // Nothing has been loaded yet, so there is nothing to search or restore.
            if (_sourceData == null || _sourceData.Count == 0)
            {
                return;
            }
            try
            {
                Monitor.Enter(searchObject);
                _recordSearch = searchText;
                // Empty text ends the search, and the full snapshot is put back only when the
                // shown list differs in size from it.
                if (string.IsNullOrEmpty(searchText))
                {
                    if (_sourceData.Count != DataList.Count)
                    {
                        ResetContactData();
                    }
                    return;
                }
                // Matches are found on a copy of the snapshot by case-insensitive substring on
                // Name only, and items without a name never match; for example, "ann" matches
                // "Joanna".
                List<CallHistoryViewModel> sourceDatas = _sourceData.ToList();
                List<CallHistoryViewModel> FindContacts = sourceDatas.FindAll((d) =>
                {
                    return !string.IsNullOrEmpty(d.Name) &&d.Name.ToLower().Contains(searchText.ToLower());
                });

                // All list changes happen in one dispatch, so the view never sees a half-filled
                // list; no match leaves the list empty with the count "0 item".
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (CallHistoryViewModel item in FindContacts)
                        {
                            DataList.Add(item);
                        }
                        ComputeCallHistoryCount();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(searchText) && !String.IsNullOrEmpty(_recordSearch))
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ResetContactData();
                            }));
                            return;
                        }
                        ComputeCallHistoryCount();
                    }
                }));
                // The title is refreshed after the dispatch returns, once the count reflects the
                // results.
                SetTitleName();
            }
            finally
            {
                Monitor.Exit(searchObject);
            }

        }
      
        /// <summary>
        /// Puts the whole snapshot back into DataList in its stored order, then refreshes the count
        /// and title; it is called from the worker thread or from within SearchContactData.
        /// </summary>
        private void ResetContactData()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DataList.Clear();
            }));
            foreach (var item in _sourceData)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Add(item);
                }));
            }
            ComputeCallHistoryCount();
            SetTitleName();
        }

        #endregion
    }
}

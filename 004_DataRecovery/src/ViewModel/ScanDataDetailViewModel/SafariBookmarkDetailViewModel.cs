/*
 * Holds the rows of one scanned Safari bookmark or history list and supports filtering, searching,
 * counting and recovering them. The constructor starts a worker thread that runs ControlDataView.
 * That method picks all, deleted or kept rows from the source DataTypeModel, skips folders, and
 * adds the rest to the bound DataList through the application dispatcher. It then copies them into
 * _sourceData, the base for title searches. SearchContactData narrows DataList under a lock and
 * restores it when the text is empty. Recovery exports the selected rows, and GetSelectedItems
 * collects each selected row with its ancestor folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.Utilities;
using ToolsBag.SysLog;
using System.Windows.Input;
using ToolsBag;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using System.Data;
using DataRecovery.View.DataDetailViews;
using System.Text;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// 视图模型：用于Safari书签视图显示与处理
    /// </summary>
    public class SafariBookmarkDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Scan result that holds every row, folders included; it is the source for loading and for
        /// looking up parent folders.
        /// </summary>
        private DataTypeModel sourceDataModel = null;
        /// <summary>
        /// Rows from the last load; searches filter this list, so narrowing DataList never loses
        /// rows.
        /// </summary>
        private List<SafariBookmarkViewModel> _sourceData = new List<SafariBookmarkViewModel>();
        /// <summary>
        /// Count text shown in the title, such as the number, a space and the localised item word;
        /// it is empty until the first count.
        /// </summary>
        private string _safariBookmarkCount = "";
        public string SafariBookmarkCount
        {
            get { return _safariBookmarkCount; }
            set { _safariBookmarkCount = value; }
        }

        #region 恢复命令 为RelayCommand
        private ICommand _recoverCommand;

        /// <summary>
        /// 保存搜索字符
        /// </summary>
        private string _recordSearch = "";

        /// <summary>
        /// 恢复命令
        /// </summary>
        public ICommand RecoverCommand
        {
            get
            {
                // Each read builds a new RelayCommand bound to RecoverMethod.
                return new RelayCommand(param => this.RecoverMethod());
            }
            set
            {
                _recoverCommand = value;
            }
        }
        #endregion

        #region 窗体类型 ScanDataType
        /// <summary>
        /// Decides which title resource SetTitleName uses; the constructor overwrites it with
        /// model.DataType.
        /// </summary>
        private ScanDataType _viewModelType = ScanDataType.SafariBookmark;

        /// <summary>
        /// 窗体类型
        /// </summary>
        public ScanDataType ViewModelType
        {
            get
            {
                return this._viewModelType;
            }
            set
            {
                this._viewModelType = value;
            }
        }
        #endregion

        #region 列表类型数据 _dataList
        /// <summary>
        /// Bound to the UI, so Clear and Add are always sent through the application dispatcher
        /// from the worker threads.
        /// </summary>
        private ObservableCollection<SafariBookmarkViewModel> _dataList = new ObservableCollection<SafariBookmarkViewModel>();
        /// <summary>
        /// 列表类型数据
        /// </summary>
        public ObservableCollection<SafariBookmarkViewModel> DataList
        {
            get { return this._dataList; }
            set
            {
                _dataList = value;
                OnPropertyChanged("DataList");
            }
        }
        #endregion

        /// <summary>
        /// Lock that keeps two SearchContactData calls from changing DataList at the same time.
        /// </summary>
        private object searchObject = new object();
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="model"></param>
        public SafariBookmarkDetailViewModel(DataTypeModel model)
        {
            LogMessager.WriteInfo("---------------------Start SafariBookmark---------------------");
            this.ViewModelType = model.DataType;
            sourceDataModel = model;
            // Rows load off the UI thread; ControlDataView sends each collection change back to
            // the dispatcher.
            Thread thread = new Thread(new ThreadStart(() =>
            {
                ControlDataView(0);
            }));
            thread.Start();
        }

        private void ComputeBookmarkCount()
        {
            if (this.SafariBookmarkCount != "")
            {
                this.SafariBookmarkCount = "";
            }
            // Example: three shown rows give "3 " plus the localised item word.
            this.SafariBookmarkCount = this.DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id");
            if (this.DataList.Count == 0)
            {
                // With no rows, the text is the literal "0 item" in every language.
                this.SafariBookmarkCount = "0 item";
            }
        }

        private void SetTitleName()
        {
            // The title is the resource text followed by the count in brackets; other scan types
            // leave TitleName unchanged.
            if (ViewModelType == ScanDataType.SafariBookmark)
            {
                this.TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_8") + " (" + this.SafariBookmarkCount + ")";
            }
            else if (ViewModelType == ScanDataType.SafariHistory)
            {
                this.TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_9") + " (" + this.SafariBookmarkCount + ")"; ;
            }
        }

        #region 渲染数据表格为各列的值

        /// <summary>
        /// 渲染数据表格为各列的值
        /// </summary>
        public void ControlDataView(int type)
        {
            // With no source data the method returns early and DataList keeps its current rows.
            if (this.sourceDataModel == null)
            {
                LogMessager.WriteInfo("Source Data Model Is Null.");
                return;
            }
            if (this.sourceDataModel.DataDetailList == null)
            {
                LogMessager.WriteInfo("Source Data Is Null.");
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (this.DataList.Count > 0)
                    {
                        this.DataList.Clear();
                    }
                }));
            List<DataViewModelBase> list = null;
            list = this.sourceDataModel.DataDetailList;
            // Type 0 shows all rows, -1 shows only deleted rows, and any other value, for example
            // 1, shows only rows not deleted.
            if (type == 0)  //默认重新渲染所有数据
            {
                this.GetBookmarkData(list);
            }
            else if (type == -1)    //只显示删除的
            {
                List<DataViewModelBase> deleteData = list.FindAll(d => d.IsDeleteData);
                this.GetBookmarkData(deleteData);
            }
            else
            {
                List<DataViewModelBase> notDeleteData = list.FindAll(d => !d.IsDeleteData);
                this.GetBookmarkData(notDeleteData);
            }
        }

        private void GetBookmarkData(List<DataViewModelBase> dataList)
        {
            if (this.SafariBookmarkCount != "")
            {
                this.SafariBookmarkCount = "0" + LanguageResManager.GetResourceValue("item_id");
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.DataList.Clear();
            }));
            SafariBookmarkViewModel safariBookmarkVM = null;
            foreach (DataViewModelBase item in dataList)
            {

                // Only SafariBookmarkViewModel items that are not folders are shown; folders stay
                // in the source list for parent lookup.
                if (item is SafariBookmarkViewModel)
                {
                    safariBookmarkVM = item as SafariBookmarkViewModel;
                    if (safariBookmarkVM != null)
                    {
                        if (!safariBookmarkVM.IsFolder)
                        {
                            // Invoke is synchronous, so each row is added before the loop variable
                            // changes, and the order is kept.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                this.DataList.Add(safariBookmarkVM);
                            }));
                        }
                    }
                }
            }
            // The count is computed after the loop so it matches the finished list.
            ComputeBookmarkCount();
            // The search source is replaced with the rows just loaded.
            _sourceData.Clear();
            _sourceData.AddRange(this.DataList);
            SetTitleName();
        }

        /// <summary>
        /// 获取选择的显示项
        /// 获取选择项所属的父级层
        /// </summary>
        /// <returns></returns>
        public List<SafariBookmarkViewModel> GetSelectedItems()
        {
            // Returns null with no source data or no shown rows, and an empty list when rows are
            // shown but none are selected.
            if (this.sourceDataModel.DataDetailList == null)
            {
                return null;
            }
            List<SafariBookmarkViewModel> returnList = null;
            if (DataList != null && DataList.Count > 0)
            {
                returnList = new List<SafariBookmarkViewModel>();
                // Selection is read from the visible DataList only, so selected rows hidden by a
                // search are left out.
                List<SafariBookmarkViewModel> sbList = this.DataList.Where(i => i.IsSelected).ToList();
                if (sbList != null && sbList.Count > 0)
                {
                    // Ancestors are added before the selected rows. Example: a row whose parent is
                    // folder 7, which sits in folder 2, gives [7, 2, row].
                    foreach (SafariBookmarkViewModel item in sbList)
                    {
                        //查询父节点的关系
                        QueryParentNode(returnList, item.ParentId);
                    }
                    returnList.AddRange(sbList);
                }
            }
            return returnList;
        }

        private void QueryParentNode(List<SafariBookmarkViewModel> safariBookmarkVMs, int parentId)
        {
            // The walk stops when the parent is already collected or has no row with that Key, so
            // a shared folder is added once.
            SafariBookmarkViewModel childVM = safariBookmarkVMs.Find(s => s.Key == parentId);
            if (childVM == null)
            {
                DataViewModelBase model = this.sourceDataModel.DataDetailList.Find(b => b.Key == parentId);
                if (model != null)
                {
                    SafariBookmarkViewModel collectionVM = (SafariBookmarkViewModel)model;
                    safariBookmarkVMs.Add(collectionVM);
                    QueryParentNode(safariBookmarkVMs, collectionVM.ParentId);
                }
            }
        }
        #endregion

        #region 恢复方法
        /// <summary>
        /// 恢复方法
        /// </summary>
        private void RecoverMethod()
        {
            // When the program is not registered, recovery does nothing here.
            bool isRegister = CommonTool.CheckProgramIsRegister();
            if (isRegister)     //如果已经注册
            {
                IEnumerable<SafariBookmarkViewModel> enums = from d in DataList where d.IsSelected == true select d;
                // With no selected rows, a notice window is shown instead of exporting.
                if (enums != null && enums.Count() > 0)
                {
                    ExportTool.RescueFileDatas(this.ViewModelType, this);
                }
                else
                {
                    string title = LanguageResManager.GetResourceValue("text_Common_id_9");
                    CommonTool.PopNoticeWindow(title);
                }
            }
        }
        #endregion

        #region 键盘快捷键恢复

        internal void RecoverByKeyboard(SafariBookmarkViewModel itemVM)
        {
            // A single row is copied as one CSV line, with a file in the temp folder as the
            // clipboard source.
            string sourcepath = CommonTool.GetTempFolderPath();
            sourcepath += @"\PhoneRescue_SafariBookmark.csv";
            string content = FormatOutputCSV(itemVM);
            ExportTool.CopyItemToClipboard(sourcepath, content);
        }

        private string FormatOutputCSV(SafariBookmarkViewModel info)
        {
            // Output is "Title,Url" with each part passed through CovertSpecialChar. The comma is
            // always present, and a null row gives "".
            StringBuilder sb = new StringBuilder();
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.Title))
                {
                    sb.Append(ExportTool.CovertSpecialChar(info.Title));
                }
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.Url))
                {
                    sb.Append(ExportTool.CovertSpecialChar(info.Url));
                }
            }
            return sb.ToString();
        }
        #endregion

        #region 搜索
        /// <summary>
        /// 查找筛选相关数据
        /// </summary>
        /// <param name="searchText"></param>
        public void SearchContactData(string searchText)
        {
            // Nothing happens until rows have been loaded, even when text is given.
            if (this._sourceData == null || this._sourceData.Count == 0)
            {
                return;
            }
            bool isLocked = false;
            try
            {
                // The ref flag makes the finally block release the lock only if it was taken.
                System.Threading.Monitor.Enter(searchObject, ref isLocked);
                _recordSearch = searchText;
                if (string.IsNullOrEmpty(searchText))
                {
                    // Empty text restores the full list only when the counts differ, that is, when
                    // a filter is active.
                    if (this._sourceData.Count != this.DataList.Count)
                    {
                        ResetContactData();
                    }
                    return;
                }
                List<SafariBookmarkViewModel> safariBookmark = _sourceData.ToList();
                // Only the Title is searched, and it is lowercased but searchText is not, so
                // callers pass lowercase text. Example: "app" matches "Apple", and rows with an
                // empty Title never match.
                var FindContacts = safariBookmark.FindAll((d) =>
                {
                    if (!string.IsNullOrEmpty(d.Title))
                    {
                        return d.Title.ToLower().Contains(searchText);
                    }

                    return false;
                });
                // Clearing and refilling happen in one dispatcher call, so the UI never shows a
                // half-filled list.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.DataList.Clear();
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (SafariBookmarkViewModel item in FindContacts)
                        {
                            this.DataList.Add(item);
                        }
                        ComputeBookmarkCount();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(_recordSearch))
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ResetContactData();
                            }));
                        }
                        else
                        {
                            // When nothing matches, DataList stays empty and the count shows "0
                            // item".
                            ComputeBookmarkCount();
                        }
                    }
                }));
                // The title is updated after the dispatcher call returns, so it uses the new
                // count.
                SetTitleName();
            }
            finally
            {
                if (isLocked)
                {
                    System.Threading.Monitor.Exit(searchObject);
                }
            }
        }

        private void ResetContactData()
        {
            // Rebuilds DataList from the loaded rows, one dispatcher call per row; it runs on the
            // caller's thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.DataList.Clear();
            }));
            foreach (SafariBookmarkViewModel item in this._sourceData)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.DataList.Add(item);
                }));
            }
            ComputeBookmarkCount();
            SetTitleName();
        }
        #endregion
    }
}

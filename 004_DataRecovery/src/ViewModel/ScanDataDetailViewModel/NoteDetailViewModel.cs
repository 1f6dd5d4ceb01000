/*
 * Loads recovered notes for a detail view, filters them by title search, and exports selected
 * notes or copies a single note to the clipboard. The constructor starts a background thread that
 * picks items from the model's DataDetailList, keeps only NoteViewModel entries, and adds them to
 * the bound DataList through the UI dispatcher. It then copies DataList into _sourceData, which
 * serves as the unfiltered snapshot. Search narrows DataList from that snapshot under a lock, and
 * an empty search restores it. Each change ends by rebuilding the count text and TitleName.
 */
namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    using DataRecovery.Properties;
    using DataRecovery.Utilities;
    using DataRecovery.ViewModel.ContentViewModel;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    public class NoteDetailViewModel : ViewModelBase
    {

        #region private fundamental variable
        /// <summary>
        /// Set once by the constructor; its DataDetailList feeds loading and its DataType is passed
        /// on at export.
        /// </summary>
        private DataTypeModel sourceDataModel;

        /// <summary>
        /// Full list of notes from the last load; search filters this list and ResetContactData
        /// restores from it.
        /// </summary>
        List<NoteViewModel> _sourceData = new List<NoteViewModel>();
        ObservableCollection<NoteViewModel> _dataList = new ObservableCollection<NoteViewModel>();
        string _noteCount = "";
        /// <summary>
        /// Last search text, written only while searchObject is held.
        /// </summary>
        private string _recordSearch = "";
        /// <summary>
        /// Lock that serializes concurrent SearchContactData calls.
        /// </summary>
        private object searchObject = new object();
        #endregion

        #region 绑定属性
        /// <summary>
        /// 公开接口
        /// </summary>
        public ObservableCollection<NoteViewModel> DataList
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
        /// Note数量
        /// </summary>
        public string NoteCount
        {
            get { return _noteCount; }
            // Raises no change notification; the count reaches the UI through TitleName, which
            // SetTitleName rebuilds.
            set { _noteCount = value; }
        }
        #endregion

        #region 构造函数
        public NoteDetailViewModel(DataTypeModel model)
        {
            sourceDataModel = model;
            // Loading runs off the UI thread so the constructor returns at once; DataList may
            // still be empty when it does.
            Thread thread = new Thread(() => ShowRecoverDataType(0));
            thread.Start();
        }
        #endregion

        #region  显示条件
        /// <summary>
        /// 设置显示条件  -1,0,1 代表不同的显示情况
        /// </summary>
        public void ShowRecoverDataType(int type)
        {
            // Codes: 0 is all, 1 is not deleted, -1 is deleted; any other value does nothing. A
            // null list passes through `?.` as null, so GetData only clears the lists and sets the
            // title.
            List<DataViewModelBase> CacheDatas = sourceDataModel.DataDetailList;
            if (type == 0)//all
            {
                GetData(CacheDatas);
            }
            else if (type == 1)//Exisits
            {
                List<DataViewModelBase> ExistStatusList = CacheDatas?.FindAll(s => s.IsDeleteData == false);
                GetData(ExistStatusList);
            }
            else if (type == -1)//Deleted
            {
                List<DataViewModelBase> DeletedStatusList = CacheDatas?.FindAll(s => s.IsDeleteData == true);
                GetData(DeletedStatusList);
            }
        }



        /// <summary>
        /// 获取数据
        /// </summary>
        private void GetData(List<DataViewModelBase> DataVmList)
        {
            // Both lists are cleared first so that a reload replaces the old notes instead of
            // appending to them.
            Application.Current.Dispatcher.Invoke(new Action(() => { DataList.Clear(); this._sourceData.Clear(); }));
            if (DataVmList != null && DataVmList.Count > 0)
            {
                foreach (var item in DataVmList)
                {
                    // Items of other types in the list are skipped.
                    if (item is NoteViewModel)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => DataList.Add(item as NoteViewModel)));
                    }
                }
                // Dispatcher.Invoke is synchronous, so by this point DataList already holds every
                // note and can be copied as the snapshot.
                _sourceData.AddRange(this.DataList);
                ComputeNoteCount();
            }
            SetTitleName();

        }
        /// <summary>
        /// 计算Note数量
        /// </summary>
        private void ComputeNoteCount()
        {
            if (this.NoteCount != "")
                this.NoteCount = "";
            // Example: 3 notes gives "3 " plus the "item_id" resource text; 0 notes is overwritten
            // with the literal "0 item".
            NoteCount = this.DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id");
            if (this.DataList.Count == 0)
                NoteCount = "0 item";
        }
        private void SetTitleName()
        {
            // Example: the label resource followed by " (3 …)", built from whatever NoteCount
            // currently holds.
            TitleName = $"{LanguageResManager.GetResourceValue("text_ScanTypeButton_id_7")} ({NoteCount})";
        }
        #endregion

        #region 恢复
        public ICommand RecoverCommand
        {
            get
            {
                // Each read builds a new command that calls RecoverMethod.
                return new RelayCommand(param => this.RecoverMethod());
            }
            set
            {
                _recoverCommand = value;
                OnPropertyChanged("RecoverCommand");
            }
        }

        ICommand _recoverCommand;


        /// <summary>
        /// 获取已选择的备忘录
        /// </summary>
        public List<NoteViewModel> GetSelectedItems()
        {
            // Returns null rather than an empty list when there are no notes, so callers test for
            // null as well as count.
            if (DataList != null && DataList.Count > 0)
            {
                List<NoteViewModel> selectedList = DataList.Where(i => i.IsSelected == true).ToList();
                return selectedList;
            }
            return null;
        }
        void RecoverMethod()
        {
            // If the registration check fails, nothing happens at all.
            var isLegal = CommonTool.CheckProgramIsRegister();
            if (isLegal)
            {
                List<NoteViewModel> ExportList = GetSelectedItems();
                if (ExportList != null && ExportList.Count > 0)
                {
                    // The whole view model is handed over; the export side works from this and the
                    // model's DataType.
                    ExportTool.RescueFileDatas(this.sourceDataModel.DataType, this);
                }
                else
                {
                    string strRecoverColleted = LanguageResManager.GetResourceValue("text_Common_id_9");
                    CommonTool.PopNoticeWindow(strRecoverColleted);
                }
            }

        }
        #endregion

        #region 某项复制到剪切板
        /// <summary>
        /// 某一条记录复制到剪切板
        /// </summary>
        internal void RecoverByKeyboard(NoteViewModel itemVM)
        {
            string folderPath = CommonTool.GetTempFolderPath();
            string empytStr = "";
            // GetExportSetting requires the string by ref; only the Txt and Csv formats copy
            // anything.
            GenerateEnum gen = CommonTool.GetExportSetting(ScanDataType.Note, ref empytStr);
            if (gen == GenerateEnum.Txt)
            {

                // The fixed file name is placed under the temp folder path, and the formatted text
                // goes with it to CopyItemToClipboard.
                folderPath += "\\phoneRescue_ContactItem.txt";
                List<string> cupContent = FormatOutputText(itemVM);
                ExportTool.CopyItemToClipboard(folderPath, cupContent);
            }
            else if (gen == GenerateEnum.Csv)
            {
                folderPath += "\\phoneRescue_ContactItem.csv";
                string cupContent = FormatOutputCSV(itemVM);
                ExportTool.CopyItemToClipboard(folderPath, cupContent);
            }
        }

        /// <summary>
        /// 格式化输出txt
        /// </summary>
        private List<string> FormatOutputText(NoteViewModel info)
        {
            if (info != null)
            {
                // Layout: a title line, a separator line, a tab-separated header, one
                // tab-separated row of converted title, modify date and converted content, and a
                // closing "\r".
                List<string> strContents = new List<string>() { info.Title, "-------------------------------------------------------------------------------------------------------------------", "Title\tDate\tContent",
                                                                            $"{ ExportTool.ConvertContent(info.Title)}\t{ info.ModifyDateString}\t{ExportTool.ConvertContent(ExportTool.CovertNoteContent(info.Content))}", "\r"};
                return strContents;
            }
            return null;
        }
        /// <summary>
        /// csv文件输出格式
        /// </summary>
        private string FormatOutputCSV(NoteViewModel info)
        {
            // Builds one CSV row of title, modified date and content, each passed through
            // CovertSpecialChar. Commas are always written, so an empty field keeps the later
            // fields in place: a note with only a date gives ",date,". A null note yields "".
            StringBuilder sBuilder = new StringBuilder();
            if (info != null)
            {
                if (!String.IsNullOrEmpty(info.Title))
                {
                    sBuilder.Append(ExportTool.CovertSpecialChar(info.Title));
                }
                sBuilder.Append(",");

                if (!String.IsNullOrEmpty(info.ModifyDateString))
                {
                    sBuilder.Append(ExportTool.CovertSpecialChar(info.ModifyDateString));
                }
                sBuilder.Append(",");

                string tmpContent = ExportTool.CovertNoteContent(info.Content);
                if (!String.IsNullOrEmpty(tmpContent))
                {
                    sBuilder.Append(ExportTool.CovertSpecialChar(tmpContent));
                }
            }
            return sBuilder.ToString();
        }


        #endregion

        #region 文本搜索
        public void SearchContactData(string searchText)
        {
            // Nothing happens until a load has filled the snapshot.
            if (_sourceData == null || _sourceData.Count == 0)
            {
                return;
            }
            bool lockTaken = false;
            try
            {
                // lockTaken lets the finally block release the lock only if it was actually
                // acquired.
                Monitor.Enter(searchObject, ref lockTaken);
                _recordSearch = searchText;
                if (string.IsNullOrEmpty(searchText))
                {
                    // A count mismatch means a filter is active, so only then is the full list
                    // restored.
                    if (this._sourceData.Count != DataList.Count)
                    {
                        ResetContactData();
                    }
                    return;
                }
                // Filtering a copy keeps the snapshot unchanged.
                var tmpDatas = _sourceData.ToList(); //create a new collection to filter object
                if (tmpDatas == null || tmpDatas.Count < 1)
                {
                    return;
                }
                var FindContacts = tmpDatas.FindAll((d) =>
                {
                    // Matching is case-insensitive because both sides are lowercased; notes with
                    // an empty title never match.
                    return (!String.IsNullOrEmpty(d.Title) && d.Title.ToLower().Contains(searchText.ToLower()));
                });
                // DataList is rebuilt on the UI thread, and the count is recomputed there before
                // SetTitleName runs.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (var item in FindContacts)
                        {
                            DataList.Add(item);
                        }
                        ComputeNoteCount();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(_recordSearch))
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => ResetContactData()));
                        }
                        else
                            ComputeNoteCount();
                    }
                }));
                // Runs after the synchronous dispatcher call, so the title reflects the new count.
                SetTitleName();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(searchObject);
            }
        }

        /// <summary>
        /// Refills DataList from the snapshot with one dispatcher call per note, then refreshes the
        /// count and the title.
        /// </summary>
        private void ResetContactData()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => DataList.Clear()));
            foreach (var item in _sourceData)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => DataList.Add(item)));
            }
            ComputeNoteCount();
            SetTitleName();

        }
        #endregion

    }
}

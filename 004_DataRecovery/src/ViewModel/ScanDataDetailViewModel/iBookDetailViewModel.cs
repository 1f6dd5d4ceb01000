/*
 * Presents the iBook items of one scanned category as a list of preselected book entries with
 * their total size. The list can be filtered by deleted state or searched by book name, and its
 * items can be exported in a modal progress window. The constructor starts a worker thread that
 * runs GetData, which fills DataList on the UI thread and copies it into _sourceData.
 * GetRecoverData does the same but keeps only recoverable or only deleted items. ComputeiBookCount
 * totals the sizes of the shown items before building the count text that SetTitleName uses.
 * Export picks its source by the main window's recover type and passes the SFTP client only for
 * Advance.
 */
#region using

using DataRecovery.Utilities;
using DataRecovery.Utilities.Generate;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.ViewModel.Windows;
using DeviceConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

#endregion

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// Unlike the call-history list, every loaded item is marked selected, and the count text
    /// includes the summed byte size.
    /// </summary>
    class iBookDetailViewModel : ViewModelBase
    {
        #region 字段

        /// <summary>
        /// Category whose DataDetailList supplies the items; other view-model kinds in it are
        /// skipped.
        /// </summary>
        private DataTypeModel sourceDataModel;

        /// <summary>
        /// Items from the last load or filter; searches run against this list and never change it.
        /// </summary>
        private List<iBookViewModel> _sourceData = new List<iBookViewModel>();
        /// <summary>
        /// Client given by the constructor; Export passes it on only for the Advance recover type.
        /// </summary>
        private SFTPClient _sftpClient;
        private ObservableCollection<iBookViewModel> _dataList = new ObservableCollection<iBookViewModel>();
        private string _ibookCount = "";
        private string _recordSearch = "";
        /// <summary>
        /// Sum of IBooksize over the shown items, recomputed by ComputeiBookSize.
        /// </summary>
        private long _totalIbookSize;
        /// <summary>
        /// Lock object that makes concurrent SearchContactData calls run one after another.
        /// </summary>
        private object searchObject = new object();
        private ICommand _recoverCommand;

        private ICommand _showRecoverDataTypeCommand;

        #endregion

        #region property

        public ObservableCollection<iBookViewModel> DataList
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
        /// Count and size text without change notification; it reaches the view only through
        /// TitleName.
        /// </summary>
        public string IbookCount
        {
            get { return _ibookCount; }
            set
            {
                _ibookCount = value;
            }
        }

        public long TotalIbookSize
        {
            get
            {
                return _totalIbookSize;
            }
            set
            {
                _totalIbookSize = value;
            }
        }

        /// <summary>
        /// Each read returns a new command that ignores its parameter and runs Export.
        /// </summary>
        public ICommand RecoverCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    Export();
                });
            }
            set
            {
                _recoverCommand = value;
            }
        }

        /// <summary>
        /// Each read returns a new command whose parameter becomes the filter: 0 for all, 1 for
        /// recoverable, -1 for deleted.
        /// </summary>
        public ICommand ShowRecoverDataTypeCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    ShowRecoverDataType(param);
                });
            }
            set
            {
                _showRecoverDataTypeCommand = value;
            }
        }

        private void ShowRecoverDataType (object p)
        {
            // Convert.ToInt32 accepts a boxed int or a numeric string such as "-1". A null
            // parameter converts to 0 and shows all items, and any number other than 0, 1 or -1
            // does nothing.
            int dataType = Convert.ToInt32(p);
            if (dataType == 0)
            {
                GetData();
            }
            else if (dataType == 1)
            {
                GetRecoverData(dataType);
            }
            else if (dataType == -1)
            {
                GetRecoverData(dataType);
            }
        }

        /// <summary>
        /// Rebuilds DataList with only non-deleted items (1) or only deleted items (-1) and marks
        /// each one selected. When the category list is null or empty, only the title is rebuilt.
        /// </summary>
        private void GetRecoverData(int dataType)
        {
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    foreach (DataViewModelBase data in sourceDataModel.DataDetailList)
                    {
                        if (data is iBookViewModel)
                        {
                            iBookViewModel itemVM = data as iBookViewModel;
                            if (dataType == -1 && itemVM.IsDeleteData)
                            {
                                itemVM.IsSelected = true;
                                DataList.Add(itemVM);
                            }
                            else if (dataType == 1 && !itemVM.IsDeleteData)
                            {
                                itemVM.IsSelected = true;
                                DataList.Add(itemVM);
                            }
                        }
                    }
                }));
                ComputeiBookCount();
                // The snapshot is taken from the filtered list, so a later search stays within
                // this filter.
                _sourceData.Clear();
                _sourceData.AddRange(DataList);
            }
            SetTitleName();
        }

        private void Export ()
        {
            //是否注册
            bool isRegister = CommonTool.CheckProgramIsRegister();
            // Export stops without a message when the program is not registered, when no export
            // folder is chosen, or when the recover type is neither Advance nor Device.
            if (!isRegister)
            {
                return;
            }
           
            string foldPath = CommonTool.GetExportPath();
            if (string.IsNullOrEmpty(foldPath))
            {
                return;
            }

            // The source depends on the main window's state: Advance exports through the SFTP
            // client, and Device passes null in its place.
            RecoverType type = MainWindowManager.getInstence().MainWindowViewModelObj.recoverType;
            IDevice device = MainWindowManager.getInstence().MainWindowViewModelObj.idevice;
            FileExpoter baseGenerate = null;
            if (type == RecoverType.Advance)
            {
                baseGenerate = new FileExpoter(sourceDataModel.DataType, GenerateEnum.Other, this, foldPath, _sftpClient);
            }
            else if (type == RecoverType.Device)
            {
                baseGenerate = new FileExpoter(sourceDataModel.DataType, GenerateEnum.Other, this, foldPath, null);
            }
            else
            {
                return;
            }

            //弹progress的窗口
            DataRecovery.View.Windows.ProgressWindow prog = new DataRecovery.View.Windows.ProgressWindow();
            // The progress window is modal and centered on the main window.
            // ExportProgressViewModel receives both the exporter and the window, and ShowDialog
            // blocks until the window closes.
            prog.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
            prog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ExportProgressViewModel progVM = new ExportProgressViewModel(baseGenerate, prog);
            prog.DataContext = progVM;
            prog.ShowDialog();
        }

        #endregion

        #region constructor

        public iBookDetailViewModel(DataTypeModel model, SFTPClient sftpClient)
        {
            sourceDataModel = model;
            _sftpClient = sftpClient;

            // Loading runs on a worker thread, and GetData does its list work inside a single UI
            // dispatch.
            Thread thread = new Thread(() => 
            {
                GetData();
            });
            thread.Start();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shows every iBook item in the category, marks each one selected, then copies the result
        /// into the snapshot and computes the count, all in one dispatch. The title is rebuilt
        /// afterwards, and it is also rebuilt when the category has no items.
        /// </summary>
        private void GetData()
        {
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    foreach (DataViewModelBase data in sourceDataModel.DataDetailList)
                    {
                        if (data is iBookViewModel)
                        {
                            iBookViewModel itemVM = data as iBookViewModel;
                            itemVM.IsSelected = true;
                            DataList.Add(itemVM);
                        }
                    }
                    _sourceData.Clear();
                    _sourceData.AddRange(DataList);
                    ComputeiBookCount();
                }));
            }
            SetTitleName();
        }

        /// <summary>
        /// 计算iBook的大小
        /// </summary>
        private void ComputeiBookSize()
        {
            // Resets the total and adds the size of each shown item; for example, sizes 1000 and
            // 2500 give 3500.
            if (TotalIbookSize != 0)
            {
                TotalIbookSize = 0;
            }

            foreach (iBookViewModel ibook in DataList)
            {
                iBookViewModel ibookVM = ibook;
                TotalIbookSize += ibookVM.IBooksize;
            }
        }

        /// <summary>
        /// 计算iBook数量
        /// </summary>
        private void ComputeiBookCount()
        {
            // The size is totalled first because the text embeds it: count, a space, a localized
            // resource string, a comma and the size formatted by CommonTool.GetFileSizeString with
            // argument 1. Zero items replace all of this with "0 item".
            if (IbookCount != "")
            {
                IbookCount = "";
            }
            ComputeiBookSize();
            IbookCount = DataList.Count.ToString() + " " +
                       LanguageResManager.GetResourceValue("item_id")  + ", " + CommonTool.GetFileSizeString(TotalIbookSize, 1);

            if (DataList.Count == 0)
            {
                IbookCount = "0 item";
            }

        }

        private void SetTitleName()
        {
            // The title is a localized category name followed by the count text in parentheses, so
            // ComputeiBookCount must run first.
            TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_17") + " (" + IbookCount + ")";
        }

        internal List<iBookViewModel> GetSelectedItems()
        {
            // Returns the selected items among those shown, possibly an empty list but never null;
            // a search therefore narrows what is exported.
            List<iBookViewModel> restuls = new List<iBookViewModel>();

            foreach (var item in DataList)
            {
                if (item.IsSelected)
                {
                    restuls.Add(item);
                }
            }
            return restuls;
        }

        #endregion

        #region search

        /// <summary>
        /// 通过搜索文本检索书籍
        /// </summary>
        /// <param name="searchText">检索的书名</param>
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
                // Empty text ends the search, and the snapshot is restored only when the shown
                // list differs in size from it.
                if (string.IsNullOrEmpty(searchText))
                {
                    if (_sourceData.Count != DataList.Count)
                    {
                        ResetContactData();
                    }
                    return;
                }
                // Matching is a case-insensitive substring test on BookName over a copy of the
                // snapshot, and books without a name never match.
                List<iBookViewModel> sourceDatas = _sourceData.ToList();
                List<iBookViewModel> FindContacts = sourceDatas.FindAll((d) =>
                {
                    return !string.IsNullOrEmpty(d.BookName) &&
                        d.BookName.ToLower().Contains(searchText.ToLower());
                });

                // Clearing, refilling and recounting happen in one dispatch; no match leaves an
                // empty list with the count "0 item".
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (iBookViewModel item in FindContacts)
                        {
                            DataList.Add(item);
                        }
                        ComputeiBookCount();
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
                        ComputeiBookCount();
                    }
                }));
                // The title is rebuilt after the dispatch returns, so it shows the new count and
                // size.
                SetTitleName();
            }
            finally
            {
                Monitor.Exit(searchObject);
            }
        }

        private void ResetContactData()
        {
            // Puts every snapshot item back into DataList in stored order, one dispatch per item,
            // then recomputes the count, size and title.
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
            ComputeiBookCount();
            SetTitleName();
        }

        #endregion
    } 
}

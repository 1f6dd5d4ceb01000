/*
 * Shows the voice mail items from a scan result and exports the selected ones. The constructor
 * starts a thread that copies the VoiceMailViewModel entries into DataList on the UI dispatcher
 * and keeps a full snapshot in `_sourceData`. Searching filters that snapshot by name, and
 * ShowRecoverDataTypeCommand filters the scan result by its deleted flag. Each change refreshes
 * the count text and TitleName. RecoverCommand exports selected items through FileExpoter and a
 * modal progress window, but only when registered and an export folder is set.
 */
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.ViewModel.Windows;
using DeviceConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    class VoiceMailDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Scan result whose DataDetailList may hold several item types; only VoiceMailViewModel
        /// entries are used.
        /// </summary>
        private DataTypeModel sourceDataModel;
        /// <summary>
        /// Snapshot of the full list taken by GetData; searches filter it and ResetContactData
        /// restores from it.
        /// </summary>
        private List<VoiceMailViewModel> _sourceData = new List<VoiceMailViewModel>();
        /// <summary>
        /// Count text such as "5 " plus the localized item word, shown to the user through
        /// TitleName.
        /// </summary>
        private string _voiceMailCount = "";


        public string VoiceMailCount
        {
            get { return _voiceMailCount; }
            set
            {
                _voiceMailCount = value;
            }
        }
        private ObservableCollection<VoiceMailViewModel> _dataList = new ObservableCollection<VoiceMailViewModel>();
        public ObservableCollection<VoiceMailViewModel> DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                OnPropertyChanged("DataList");
            }
        }



        /// <summary>
        /// Handed to FileExpoter when exporting.
        /// </summary>
        private SFTPClient _sftpClient;

        public VoiceMailDetailViewModel(DataTypeModel model, SFTPClient sftpClient) {
            sourceDataModel = model;
            _sftpClient = sftpClient;
            // Loads on a separate thread; GetData marshals list changes with Dispatcher.Invoke,
            // which blocks until the UI thread has run them.
            Thread t = new Thread(new ThreadStart(() =>
            {
                GetData();
            }));
            t.Start();

        }




        /// <summary>
        /// Rebuilds DataList from the scan result; if DataDetailList is null or empty, DataList is
        /// left as is, though the snapshot is still refreshed from it.
        /// </summary>
        private void GetData()
        {
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    foreach (DataViewModelBase model in sourceDataModel.DataDetailList)
                    {
                        if (model is VoiceMailViewModel)
                        {
                            DataList.Add((VoiceMailViewModel)model);
                        }
                    }
                }));
            }

            // Runs after Invoke has returned, so DataList is complete when copied into the
            // snapshot.
            _sourceData.Clear();
            _sourceData.AddRange(DataList);

            ComputeVoiceMailCount();

            SetTitleName();
        }


        private void ComputeVoiceMailCount()
        {
            // E.g. 5 items gives "5 " plus the "item_id" resource, while zero items gives the
            // fixed text "0 item".
            if (VoiceMailCount != "")
            {
                VoiceMailCount = "";
            }
            VoiceMailCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id");
            if (DataList.Count == 0)
            {
                VoiceMailCount = "0 item";
            }
        }




        private void SetTitleName()
        {
            // Title is the localized type name followed by the count in parentheses, e.g. name + "
            // (5 …)".
            TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_4") + " (" + VoiceMailCount + ")";
        }

        #region 搜索文本框
        private string _recordSearch = "";
        private object searchObject = new object();
        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="searchText"></param>
        public void SearchContactData(string searchText)
        {
            // Nothing can be searched before the data has loaded.
            if (_sourceData == null || _sourceData.Count == 0)
            {
                return;
            }

            // Serializes searches from separate threads so that `_recordSearch` and the DataList
            // rebuilds do not interleave.
            lock (searchObject)
            {
                _recordSearch = searchText;
                if (String.IsNullOrEmpty(searchText))
                {
                    // Empty text restores the full list only when it is currently filtered, i.e.
                    // the counts differ.
                    if (_sourceData.Count != DataList.Count)
                    {
                        ResetContactData();
                    }
                    return;
                }

                var sourceData = _sourceData.ToList();
                // Names are lowercased but searchText is not, so matching ignores case only when
                // the caller passes lowercase text; e.g. "ann" matches "Joanne", while empty names
                // never match.
                List<VoiceMailViewModel> FindContacts = sourceData.FindAll(d => (!String.IsNullOrEmpty(d.Name)) &&
                     (d.Name.ToLower().Contains(searchText)));

                // Rebuilds on the UI thread; no match leaves DataList empty and the count reads "0
                // item".
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    DataList.Clear();
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (var item in FindContacts)
                        {
                            DataList.Add(item);
                        }
                        ComputeVoiceMailCount();
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(searchText) && !String.IsNullOrEmpty(_recordSearch))
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ResetContactData();
                            }));

                        }
                        else
                        {
                            ComputeVoiceMailCount();
                        }
                    }

                }));

                SetTitleName();
            }
        }

        /// <summary>
        /// Clears, then re-adds every snapshot item with one dispatcher call each.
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

            ComputeVoiceMailCount();

            SetTitleName();
        }
        #endregion



        #region 从命令调用的方法
        private ICommand _recoverCommand;
        public ICommand RecoverCommand
        {
            get
            {
                return new RelayCommand(param => RecoverMethod());
            }
            set { _recoverCommand = value; }
        }
        /// <summary>
        /// Does nothing when the program is unregistered, nothing is selected, or no export folder
        /// is chosen.
        /// </summary>
        private void RecoverMethod()
        {
            bool _isRegister = CommonTool.CheckProgramIsRegister();

            if (_isRegister)
            {
                List<VoiceMailViewModel> selectItems = GetSelectedItems();
                if (selectItems != null && selectItems.Count > 0)
                {
                    string exportFolderPath = "";
                    // Fills the export folder through the ref argument; an empty result cancels
                    // the export.
                    CommonTool.GetExportSetting(ScanDataType.VoiceMail, ref exportFolderPath);

                    if (!String.IsNullOrEmpty(exportFolderPath))
                    {
                        View.Windows.ProgressWindow watingwin = new View.Windows.ProgressWindow();
                        watingwin.Owner = MainWindowManager.getInstence().MainWindowObject as Window;
                        watingwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // The exporter gets this view model, the target folder and the SFTP
                        // client; the progress window then stays modal until it closes.
                        Utilities.Generate.FileExpoter soucreExporter = new Utilities.Generate.FileExpoter(ScanDataType.VoiceMail, Utilities.GenerateEnum.Other, this, exportFolderPath, _sftpClient);
                        ExportProgressViewModel exportVM = new ExportProgressViewModel(soucreExporter, watingwin);
                        watingwin.DataContext = exportVM;
                        watingwin.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// //添加选择导出的方法
        /// </summary>
        public List<VoiceMailViewModel> GetSelectedItems()
        {
            // Only items currently in DataList count, so items hidden by a search or filter are
            // skipped even if checked.
            List<VoiceMailViewModel> temp = new List<VoiceMailViewModel>();
            foreach (VoiceMailViewModel item in DataList)
            {
                if (item.IsSelected)
                {
                    temp.Add(item);
                }
            }
            return temp;
        }

        #endregion








        #region 方法
        /// <summary>
        /// Parameter 0 shows all items, 1 only items not marked deleted, and -1 only deleted ones;
        /// any other value changes nothing.
        /// </summary>
        private void ShowRecoverDataType(object p)
        {
            int recoveryDataType = Convert.ToInt32(p);
            if (recoveryDataType == 0)
            {
                // GetData also refreshes `_sourceData`, so later searches cover every item again.
                GetData();
            }
            else if (recoveryDataType == 1)
            {
                GetRecoverData(recoveryDataType);
            }
            else if (recoveryDataType == -1)
            {
                GetRecoverData(recoveryDataType);
            }
        }

        /// <summary>
        /// E.g. dataType -1 with 2 deleted items out of 5 leaves 2 in DataList; `_sourceData` is
        /// untouched, so a search still runs over all 5.
        /// </summary>
        private void GetRecoverData(int dataType)
        {
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    foreach (DataViewModelBase model in sourceDataModel.DataDetailList)
                    {
                        if (model is VoiceMailViewModel)
                        {
                            var voiceMailModel = model as VoiceMailViewModel;
                            if (dataType == -1 && voiceMailModel.IsDeleteData)
                            {
                                DataList.Add(voiceMailModel);
                                VoiceMailCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id");
                            }
                            else if (dataType == 1 && !voiceMailModel.IsDeleteData)
                            {
                                DataList.Add(voiceMailModel);
                                VoiceMailCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id");
                            }
                        }
                    }
                }));
            }

            // Recomputed after filtering, replacing the values set inside the loop.
            ComputeVoiceMailCount();
            TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_4") + " (" + VoiceMailCount + ")";
        }
        #endregion


        #region 命令
        private ICommand _showRecoverDataTypeCommand;
        public ICommand ShowRecoverDataTypeCommand
        {
            get
            {
                // The view's command parameter is passed through and converted with
                // Convert.ToInt32 in ShowRecoverDataType.
                return new RelayCommand(param => ShowRecoverDataType(param));
            }
            set { _showRecoverDataTypeCommand = value; }
        }
        #endregion
    }
}

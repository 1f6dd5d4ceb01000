/*
 * Shows the voice memos from one scanned data-type model as a list, keeps a count-and-size summary
 * and a title in step with it, filters it by name, and exports the selected entries. The
 * constructor starts a worker thread that runs GetData. GetData rebuilds DataList on the
 * application dispatcher and copies it into _sourceData, then refreshes the summary and title.
 * Searches filter _sourceData back into DataList, so that copy must be filled before searching
 * does anything. RecoverMethod passes this view model and the SFTP client to a FileExpoter, whose
 * progress is shown in a modal window.
 */
namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    using global::DataRecovery.Utilities;
    using global::DataRecovery.View.Windows;
    using global::DataRecovery.Utilities.Generate;
    using global::DataRecovery.ViewModel.Windows;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using System.Windows.Input;
    using DeviceConnector;

    public class VoiceMomeDetailViewModel : ViewModelBase
    {
        private ContentViewModel.DataTypeModel sourceDataModel;
        private SFTPClient _sftpClient;
        /// <summary>
        /// Unfiltered copy of every voice memo from the last GetData run; searches filter from it
        /// and ResetContactData restores from it.
        /// </summary>
        private List<VoiceMomeViewModel> _sourceData = new List<VoiceMomeViewModel>();
        private string _voiceMemosCount = "";
        /// <summary>
        /// The list on display: GetData and the search methods clear and refill it, always inside
        /// Application.Current.Dispatcher.Invoke.
        /// </summary>
        private ObservableCollection<VoiceMomeViewModel> _dataList = new ObservableCollection<VoiceMomeViewModel>();
        private long _totalVoiceMemosSize;
        private ICommand _recoverCommand;
        private ICommand _showRecoverDataTypeCommand;
        /// <summary>
        /// Last search text, written while searchObject is held.
        /// </summary>
        private string _recordSearch = "";
        /// <summary>
        /// Lock that makes concurrent SearchContactData calls run one after another.
        /// </summary>
        private object searchObject = new object();

        public VoiceMomeDetailViewModel(ContentViewModel.DataTypeModel model, SFTPClient sftpClient)
        {
            this.sourceDataModel = model;
            _sftpClient = sftpClient;
            // Loading runs off the calling thread, so the constructor returns before DataList is
            // filled; GetData marshals its collection changes back through the dispatcher.
            Thread t = new Thread(delegate ()
            {
                GetData();
            });
            t.Start();
        }

        #region Properties

        /// <summary>
        /// Raises no change notification; SetTitleName reads it to build the title.
        /// </summary>
        public string VoiceMemosCount
        {
            get { return _voiceMemosCount; }
            set { _voiceMemosCount = value; }
        }

        public long TotalVoiceMemosSize
        {
            get { return _totalVoiceMemosSize; }
            set { _totalVoiceMemosSize = value; }
        }

        public ObservableCollection<VoiceMomeViewModel> DataList
        {
            get { return _dataList; }

            set
            {
                _dataList = value;
                base.OnPropertyChanged("DataList");
            }
        }

        public ICommand RecoverCommand
        {
            get
            {
                // Each read builds a new RelayCommand that ignores its parameter and runs
                // RecoverMethod.
                return new RelayCommand(new Action<object>(delegate (object param)
                {
                    RecoverMethod();
                }));
            }

            set
            {
                _recoverCommand = value;
            }
        }

        public ICommand ShowRecoverDataTypeCommand
        {
            get
            {
                // Each read builds a new RelayCommand that forwards the command parameter to
                // ShowRecoverDataType.
                return new RelayCommand(new Action<object>(delegate (object param)
                {
                    ShowRecoverDataType(param);
                }));
            }

            set
            {
                _showRecoverDataTypeCommand = value;
            }
        }

        #endregion

        #region GetData

        private void ShowRecoverDataType(object p)
        {
            // Convert.ToInt32 returns 0 for a null parameter, so null also reloads the list
            // through GetData.
            int type = Convert.ToInt32(p);
            if (type == 0)
            {
                GetData();
            }
            else if (type == 1)
            {

            }
        }

        private void GetData()
        {
            // With a null or empty DataDetailList, the list, the copy and the count text keep
            // their old values, but the title is still rebuilt; on first load its count part is
            // empty.
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                // Invoke blocks this thread until the UI thread finishes, so ComputeVoiceMemoCount
                // below sees the refilled list.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                   
                    if (TotalVoiceMemosSize != 0)
                    {
                        TotalVoiceMemosSize = 0;
                    }
                    foreach (var item in sourceDataModel.DataDetailList)
                    {
                        // Entries of other types are skipped: three entries, two of them voice
                        // memos of sizes 1000 and 2500, give two rows and a total of 3500.
                        if (item is VoiceMomeViewModel)
                        {
                            VoiceMomeViewModel model = item as VoiceMomeViewModel;
                            TotalVoiceMemosSize += model.FileSize;
                            DataList.Add(model);
                        }
                    }
                    // The copy is taken from the freshly rebuilt list, so later searches work over
                    // all voice memos and not over an earlier filter result.
                    _sourceData.Clear();
                    _sourceData.AddRange(DataList);
                }));
                ComputeVoiceMemoCount();
            }
            SetTitleName();
        }

        /// <summary>
        /// Sums only the rows shown now, so after a search the total covers just the matches.
        /// </summary>
        private void ComputeVoiceMemoSizeCount()
        {
            if (TotalVoiceMemosSize != 0)
            {
                TotalVoiceMemosSize = 0;
            }
            foreach (var item in DataList)
            {
                VoiceMomeViewModel data = item as VoiceMomeViewModel;
                TotalVoiceMemosSize += data.FileSize;
            }
        }

        private void ComputeVoiceMemoCount()
        {
            if (VoiceMemosCount != "")
            {
                VoiceMemosCount = "";
            }
            ComputeVoiceMemoSizeCount();
            // Example: two rows totalling 3500 give "2", the "item_id" resource text, ", ", then
            // the text GetFileSizeString returns for 3500.
            VoiceMemosCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id") + ", " + CommonTool.GetFileSizeString(TotalVoiceMemosSize, 1);
            // An empty list replaces the whole text with the fixed "0 item", dropping the size
            // part.
            if (DataList.Count == 0)
            {
                VoiceMemosCount = "0 item";
            }
        }

        private void SetTitleName()
        {
            // Called after each rebuild and search so the title carries the current count text.
            TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_4_1") + " (" + VoiceMemosCount + ")";
        }
        #endregion

        #region Recover Methods

        private void RecoverMethod()
        {
            // The export goes ahead only if the program is registered, at least one row is
            // selected and an export folder comes back; otherwise this method returns without a
            // message.
            bool isRegister = CommonTool.CheckProgramIsRegister();
            if (isRegister)
            {
                List<VoiceMomeViewModel> selectItemList = GetSelectedVoiceMomeItems();
                if (selectItemList != null && selectItemList.Count > 0)
                {
                    string exportFolder = "";
                    // GetExportSetting fills exportFolder by reference; if it stays empty, no
                    // window opens.
                    CommonTool.GetExportSetting(ScanDataType.VoiceMome, ref exportFolder);
                    if (!string.IsNullOrEmpty(exportFolder))
                    {
                        ProgressWindow porgressWindow = new ProgressWindow();
                        porgressWindow.Owner = MainWindowManager.getInstence().MainWindowObject;
                        porgressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // ShowDialog blocks until the progress window closes.
                        FileExpoter generateBo = new FileExpoter(ScanDataType.VoiceMome, GenerateEnum.Other, this, exportFolder, _sftpClient);
                        ExportProgressViewModel winDataContext = new ExportProgressViewModel(generateBo, porgressWindow);
                        porgressWindow.DataContext = winDataContext;
                        porgressWindow.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the rows shown now, so selected memos hidden by a search are not exported.
        /// </summary>
        public List<VoiceMomeViewModel> GetSelectedVoiceMomeItems()
        {
            List<VoiceMomeViewModel> selectItems = new List<VoiceMomeViewModel>();
            foreach (var item in DataList)
            {
                if (item.IsSelected == true)
                {
                    selectItems.Add(item);
                }
            }
            return selectItems;
        }
        #endregion

        #region Search 
        public void SearchContactData(string searchText)
        {
            // Until GetData has filled the copy, searches return without touching the list or
            // recording the text.
            if (_sourceData == null || _sourceData.Count == 0)
            {
                return;
            }
            lock (searchObject)
            {
                _recordSearch = searchText;
                // An empty search restores the full list only when the shown count differs from
                // the copy's count.
                if (string.IsNullOrEmpty(searchText))
                {
                    if (_sourceData.Count != DataList.Count)
                    {
                        ResetContactData();
                    }
                    return;
                }
                string lowerSearchText = searchText.ToLower();
                List<VoiceMomeViewModel> data = _sourceData.ToList();
                // The match is a case-insensitive substring test: "memo" matches "New Memo 3", and
                // entries with a null or empty Name never match.
                List<VoiceMomeViewModel> FindContacts = data.FindAll(delegate (VoiceMomeViewModel searchContent)
                {
                    return !string.IsNullOrEmpty(searchContent.Name) && ((string)searchContent.Name).ToLower().Contains(lowerSearchText);
                });
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Clear();
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (var item in FindContacts)
                        {
                            DataList.Add(item);
                        }
                        ComputeVoiceMemoCount();
                    }
                    else if (string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(_recordSearch))
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ResetContactData();
                        }));
                    }
                    else
                    {
                        // No matches leaves DataList empty, so the count text becomes "0 item".
                        ComputeVoiceMemoCount();
                    }
                }));
                // The title is updated after the dispatcher work finishes, while the lock is still
                // held.
                SetTitleName();
            }
        }

        private void ResetContactData()
        {
            // Clears on the UI thread, then adds each entry from the copy with its own Invoke
            // call, before rebuilding the count text and the title.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DataList.Clear();
            }));
            foreach (VoiceMomeViewModel item in _sourceData)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataList.Add(item);
                }));
            }
            ComputeVoiceMemoCount();
            SetTitleName();
        }
        #endregion
    }
}

/*
 * Builds the list of apps for one scanned app category, and lets the user filter it and recover
 * it. The constructor starts a background thread that runs GetData. GetData groups the model's
 * AppFileViewModel entries under each app by Appkey, fills DataList through the UI dispatcher and
 * copies it into _sourceData. It then builds the count and size label and the title, and starts a
 * second thread that loads the icons. SearchContactData and ResetContactData rebuild DataList from
 * that copy, so they only take effect once GetData has filled it. RecoverMethod passes the whole
 * category model to a GenerateMultiple exporter inside a modal progress window.
 */
#region using

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DataRecovery.ViewModel;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using System.Linq;
using System.Windows.Threading;
using DeviceConnector;
using DataRecovery.Utilities.Generate;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel.Windows;

#endregion

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// The ViewModel of AppDetailView.
    /// </summary>
    public class AppDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Full, unfiltered list of the apps that have at least one file. GetData fills it once,
        /// and searches and resets rebuild from it, while DataList holds only what is shown.
        /// </summary>
        private List<SinggleAppViewModel> _sourceData = new List<SinggleAppViewModel>();
        private string _appCount = "";
        /// <summary>
        /// The scanned category shown here. Its AppList and DataDetailList feed GetData, and it is
        /// the single item passed to the exporter on recovery.
        /// </summary>
        private DataRecovery.ViewModel.ContentViewModel.DataTypeModel sourceDataModel;
        private SFTPClient _sftpClient;
        private ObservableCollection<SinggleAppViewModel> _dataList = new ObservableCollection<SinggleAppViewModel>();

        private long _totalAppSize;
        private AppFileManager _appFileManager;
        private ScanDataType _appScanType;

        private RecoverType _recoverType;

        private ICommand _recoverCommand;

        /// <summary>
        /// Last text passed to SearchContactData, written under the searchObject lock.
        /// </summary>
        private string _recordSearch = "";
        /// <summary>
        /// Lock that stops concurrent SearchContactData calls from interleaving their rebuilds of
        /// DataList.
        /// </summary>
        private object searchObject = new object();


        public AppDetailViewModel(DataTypeModel model, AppFileManager appFileManager, SFTPClient sftpClient)
        {
            sourceDataModel = model;

            _appScanType = model.DataType;

            _appFileManager = appFileManager;

            _sftpClient = sftpClient;

            // GetData runs off the calling thread, so DataList may still be empty right after
            // construction.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                GetData();
            });
            thread.Start();
        }


        public SFTPClient SftpClient
        {
            get { return _sftpClient; }
            set
            {
                _sftpClient = value;
            }
        }

        public string AppCount
        {
            get { return _appCount; }
            set
            {
                _appCount = value;
            }
        }

        public long TotalAppSize
        {
            get { return _totalAppSize; }
            set
            {
                _totalAppSize = value;
            }
        }

        public AppFileManager AppFileManager
        {
            get { return _appFileManager; }
            set
            {
                _appFileManager = value;
            }
        }

        public ScanDataType AppScanType
        {
            get { return _appScanType; }
            set
            {
                _appScanType = value;
            }
        }

        /// <summary>
        /// List of application information.
        /// </summary>
        public ObservableCollection<SinggleAppViewModel> DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                // Only this setter raises change notification, so replacing the collection
                // refreshes its bindings.
                OnPropertyChanged("DataList");
            }
        }

        public RecoverType RecoverSource
        {
            get { return _recoverType; }
            set
            {
                _recoverType = value;
            }
        }

        /// <summary>
        /// Command for recover files.
        /// </summary>
        public ICommand RecoverCommand
        {
            // Each read creates a new RelayCommand that calls RecoverMethod.
            get
            {
                return new RelayCommand(param =>
                {
                    RecoverMethod();

                });
            }
            set
            {
                _recoverCommand = value;
            }
        }

        /// <summary>
        /// Recover singgle category application data.
        /// </summary>
        private void RecoverMethod()
        {
            // Nothing happens unless the program is registered, and this method shows no message
            // in that case.
            bool registered = CommonTool.CheckProgramIsRegister();

            if (registered)
            {
                List<DataRecovery.ViewModel.ContentViewModel.DataTypeModel> selectedModelList = new List<ContentViewModel.DataTypeModel>();

                // Recovery always covers the whole category model, not a filtered or selected part
                // of DataList.
                selectedModelList.Add(sourceDataModel);

                if (selectedModelList != null && selectedModelList.Count() > 0)
                {
                    MainWindowManager mainWindowManager = MainWindowManager.getInstence();

                    ProgressWindow extractProgress = new ProgressWindow();
                    // The progress window gets the main window as owner only when one exists, and
                    // it still opens without an owner.
                    if (mainWindowManager.MainWindowObject != null)
                    {
                        extractProgress.Owner = (Window)mainWindowManager.MainWindowObject;
                    }

                    // Generate multiple category data.
                    BaseGenerate generateObject = new GenerateMultiple(selectedModelList, _sftpClient);

                    ExportProgressViewModel egpm = new ExportProgressViewModel(generateObject, extractProgress);
                    extractProgress.DataContext = egpm;

                    // ShowDialog blocks until the progress window closes, so RecoverMethod returns
                    // only after the export dialog is dismissed.
                    extractProgress.ShowDialog();

                }
                else
                {
                    string message = LanguageResManager.GetResourceValue("text_Common_id_20");

                    CommonTool.PopNoticeWindow(message);
                }
            }

        }

        /// <summary>
        /// Init title name, which contains category name and count of apps.
        /// </summary>
        private void SetTitleName()
        {
            // Each supported app category produces "<localized category name> (<AppCount>)". Any
            // other scan type leaves TitleName unchanged.
            if (_appScanType == ScanDataType.AppDocument)
            {
                TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_19") + " (" + AppCount + ")";
            }
            else if (_appScanType == ScanDataType.AppAudio)
            {
                TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_21") + " (" + AppCount + ")";
            }
            else if (_appScanType == ScanDataType.AppClone)
            {
                TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_23") + " (" + AppCount + ")";
            }
            else if (_appScanType == ScanDataType.AppVideo)
            {
                TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_22") + " (" + AppCount + ")";
            }
            else if (_appScanType == ScanDataType.AppPhoto)
            {
                TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_20") + " (" + AppCount + ")";
            }

        }

        /// <summary>
        /// Compute total size of app files.
        /// </summary>
        private void ComputeAppSizeCount()
        {
            // Reset before summing, so repeated calls, such as one after each search, do not add
            // up.
            if (TotalAppSize != 0)
            {
                TotalAppSize = 0;
            }

            foreach (SinggleAppViewModel items in this.DataList)
            {
                if (items != null)
                {
                    // The cast assumes every DataDetailList entry is an AppFileViewModel; any
                    // other type throws InvalidCastException here. Only apps currently in DataList
                    // are counted, so the total follows the search filter. Example: app A with
                    // files of 100 and 50 and app B with 25 give 175, and with only A shown the
                    // total is 150.
                    IEnumerable<DataViewModelBase> ms = sourceDataModel.DataDetailList.Where(f => ((AppFileViewModel)f).Appkey == items.Appkey);

                    if (ms != null && ms.Count() > 0)
                    {
                        foreach (AppFileViewModel ms1 in ms)
                        {
                            TotalAppSize += ms1.AppSize;
                        }
                    }
                }


            }
        }

        /// <summary>
        /// Get count of app information.
        /// </summary>
        private void ComputeAppCount()
        {
            if (AppCount != "")
            {
                AppCount = "";
            }

            // The size has to be computed first because the label below includes TotalAppSize.
            ComputeAppSizeCount();

            // Example: 3 shown apps give "3", the localized item word, a comma and the formatted
            // size. With no apps the label is replaced by the fixed text "0 item", without a size.
            AppCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id") + ", " + CommonTool.GetFileSizeString(TotalAppSize, 1);
            if (DataList.Count == 0)
            {
                AppCount = "0" + " " + "item";
            }


        }

        /// <summary>
        /// Get datas.
        /// </summary>
        private void GetData()
        {
            // Loading is skipped when either list is null or empty, which leaves DataList empty;
            // SetTitleName still runs at the end.
            if (sourceDataModel.AppList != null && sourceDataModel.AppList.Count > 0 && sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                // DataList is bound to the UI, so every change to it goes through the dispatcher.
                // Invoke waits for the UI thread, which keeps this thread's steps in order.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    DataList.Clear();
                    _sourceData.Clear();
                }));

                for (int i = 0; i < sourceDataModel.AppList.Count; i++)
                {
                    if (sourceDataModel.AppList[i] != null)
                    {
                        // Files are matched to each app by Appkey. An app with no matching file is
                        // left out of DataList and out of the count.
                        IEnumerable<DataViewModelBase> msList = sourceDataModel.DataDetailList.Where(f => ((AppFileViewModel)f).Appkey == sourceDataModel.AppList[i].Appkey);

                        if (msList != null && msList.Count() > 0)
                        {
                            foreach (AppFileViewModel ms in msList)
                            {
                                // Matching files are appended to the app's existing FilesList, so
                                // any entries already in it are kept.
                                sourceDataModel.AppList[i].FilesList.Add(ms);
                            }

                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                DataList.Add(sourceDataModel.AppList[i]);
                            }));
                        }
                    }

                }

                // The copy is complete because each dispatcher Invoke above finished before the
                // loop moved on.
                _sourceData.AddRange(DataList);

                ComputeAppCount();
            }

            if (DataList != null && DataList.Count > 0)
            {
                // The icon thread gets its own copy to iterate, independent of later changes to
                // _sourceData.
                List<SinggleAppViewModel> iconList = _sourceData.ToList();
                System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                    for (int i = 0; i < iconList.Count; i++)
                    {
                        // Apps with icon bytes get a bitmap built from those bytes, and the others
                        // get the packaged app.png. Invoke is synchronous, so i still holds this
                        // iteration's index inside the lambda, and each image is created on the UI
                        // thread.
                        if (iconList[i].AppIcon != null && iconList[i].AppIcon.Count() > 0)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                iconList[i].AppIconSource = ImageHelper.ConvertBytesToBitmapSource(iconList[i].AppIcon);
                            }));
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                iconList[i].AppIconSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/DataDetailView/app.png"));
                            }));
                        }
                    }


                });
                thread.Start();
            }

            SetTitleName();


        }

        /// <summary>
        /// Search app data with keyword.
        /// </summary>
        /// <param name="searchText">The text will used to search in Application.</param>
        public void SearchContactData(string searchText)
        {
            // Returns without changes until GetData has filled _sourceData.
            if (_sourceData == null || _sourceData.Count == 0)
            {
                return;
            }

            lock (searchObject)
            {
                _recordSearch = searchText;

                // An empty search restores the full list, but only when the shown list's size
                // differs from the copy's.
                if (string.IsNullOrEmpty(searchText))
                {
                    if (_sourceData.Count != DataList.Count)
                    {
                        ResetContactData();
                    }

                    return;
                }

                List<SinggleAppViewModel> sourceList1 = _sourceData.ToList();
                // The lowercased AppName is checked for containing searchText exactly as passed
                // in. Apps with an empty name never match.
                List<SinggleAppViewModel> FindContacts = sourceList1.FindAll(d =>
                {
                    return (!string.IsNullOrEmpty(d.AppName)) && (d.AppName.ToLower().Contains(searchText));
                });

                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    // Clearing DataList, refilling it and recounting all happen in one dispatcher
                    // call.
                    DataList.Clear(); if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (SinggleAppViewModel items in FindContacts)
                        {
                            DataList.Add(items);
                        }
                        ComputeAppCount();
                    }
                    else
                    {

                        if (string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(_recordSearch))
                        {
                            Application.Current.Dispatcher.Invoke((System.Action)(() =>
                            {
                                ResetContactData();
                            }));

                        }
                        else
                        {
                            // With no matches, ComputeAppCount sees an empty DataList and sets the
                            // label to "0 item".
                            ComputeAppCount();
                        }
                    }

                }));

                // The title is rebuilt after the dispatcher call returns, so it includes the new
                // count.
                SetTitleName();
            }


        }

        /// <summary>
        /// Reset app file list.
        /// </summary>
        private void ResetContactData()
        {
            Application.Current.Dispatcher.Invoke((System.Action)(() =>
            {
                DataList.Clear();
            }));
            // Each app is added back in its own dispatcher call, in the copy's order. The count
            // and title are then recomputed for the full list.
            foreach (SinggleAppViewModel item in _sourceData)
            {
                Application.Current.Dispatcher.Invoke((System.Action)(() =>
                {
                    DataList.Add(item);
                }));

            }

            ComputeAppCount();

            SetTitleName();
        }
    }
}

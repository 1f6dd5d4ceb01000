/*
 * Loads calendar or reminder items from a DataTypeModel into the bound DataList, then keeps a
 * count string and a window title in step with what is shown. The constructor fills the list on a
 * background thread, so every change to DataList, and to dataView's selection, goes through
 * Application.Current.Dispatcher.Invoke, which blocks until the UI thread has applied it.
 * _sourceData holds the rows that text search filters; a full load or a deleted/not-deleted filter
 * replaces it. Recovery exports the checked rows through ExportTool, and a single row can be
 * formatted as text or CSV and copied to the clipboard. CalendarViewModel is the row type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataRecovery.Utilities;
using DataRecovery.View;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;
using System.Data;
using System.Collections.ObjectModel;
using System.Threading;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class CalendarDetailViewModel : ViewModelBase
    {
        #region private member

        /// <summary>
        /// Snapshot that SearchContactData filters and ResetContactData restores. GetData fills it
        /// with every calendar item; GetRecoverData replaces it with the filtered rows, so later
        /// searches only see that subset.
        /// </summary>
        private List<CalendarViewModel> _sourceData = new List<CalendarViewModel>();

        private string _calendarCount = "";
        private ObservableCollection<CalendarViewModel> _dataList = new ObservableCollection<CalendarViewModel>();

        private ScanDataType _viewModelType = ScanDataType.Calendar;

        /// <summary>
        /// Set from outside this class and may be null, so each use checks it before moving the
        /// selection to the first row.
        /// </summary>
        public System.Windows.Controls.ListView dataView;

        private ContentViewModel.DataTypeModel sourceDataModel;

        private ICommand _recoverCommand;
        private ICommand _showRecoverDataTypeCommand;

        //search text------
        private string _recordSearch = "";
        /// <summary>
        /// Lock object that makes concurrent SearchContactData calls run one after another.
        /// </summary>
        private object searchObject = new object();
        #endregion

        #region public member

        public ICommand RecoverCommand
        {
            get
            {
                // Builds a new RelayCommand on every read; the command takes no parameter and
                // always runs RecoverMethod.
                return new RelayCommand(param => RecoverMethod());
            }

            set
            {
                _recoverCommand = value;
            }
        }

        public string CalendarCount
        {
            get { return _calendarCount; }
            set { _calendarCount = value; }
        }

        public ObservableCollection<CalendarViewModel> DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                OnPropertyChanged("DataList");
            }
        }

        public ScanDataType ViewModelType
        {
            get
            {
                return _viewModelType;
            }

            set
            {
                _viewModelType = value;
            }
        }

        public ICommand ShowRecoverDataTypeCommand
        {
            get
            {
                // Passes the command parameter straight to ShowRecoverDataType, which reads it as
                // a filter code.
                return new RelayCommand(param => ShowRecoverDataType(param));
            }

            set
            {
                _showRecoverDataTypeCommand = value;
            }
        }

        private void ShowRecoverDataType(object p)
        {
            // Convert.ToInt32 turns a null parameter into 0, which means a full reload; a
            // non-numeric string throws. Codes other than -1, 0 and 1 do nothing.
            int dataType = Convert.ToInt32(p);//-1：所有删除的数据 0：所有数据 1：所有未删除数据
            if (dataType == 0)
            {
                this.GetData();
            }
            else if (dataType == 1)
            {
                this.GetRecoverData(dataType);
            }
            else if (dataType == -1)
            {
                this.GetRecoverData(dataType);
            }
        }
        #endregion
        #region Constructor

        /// <summary>
        /// ViewModelType comes from the model and later decides which title resource SetTitleName
        /// uses.
        /// </summary>
        public CalendarDetailViewModel(ContentViewModel.DataTypeModel model)
        {
            sourceDataModel = model;
            this.ViewModelType = model.DataType;
            // Loading runs off the UI thread so the constructor returns at once; GetData marshals
            // its collection changes back to the dispatcher.
            Thread dataThread = new Thread(() =>
            {
                GetData();
            });
            dataThread.Start();
        }

        #endregion
        #region method
        private void GetData()
        {
            // With a null or empty detail list, DataList and _sourceData keep their old contents
            // and only the title is refreshed.
            if (null != sourceDataModel.DataDetailList && sourceDataModel.DataDetailList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        DataList.Clear();
                        _sourceData.Clear();
                        foreach (var item in sourceDataModel.DataDetailList)
                        {
                            // Items of any other type in the shared detail list are skipped.
                            if (item is CalendarViewModel)
                            {
                                DataList.Add((CalendarViewModel)item);
                            }
                        }

                        if (DataList.Count > 0)
                        {
                            if (null != dataView)
                            {
                                dataView.SelectedIndex = 0;
                            }
                        }
                        // Copied after the fill so the search snapshot matches the full list
                        // exactly.
                        _sourceData.AddRange(DataList);
                        ComputeCalendarCount();
                    }));
            }
            // Runs on the calling thread, which is the background thread when called from the
            // constructor.
            SetTitleName();
        }

        //filter recovered data or not
        private void GetRecoverData(int dataType)
        {
            if (sourceDataModel.DataDetailList != null && sourceDataModel.DataDetailList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    this.DataList.Clear();

                    foreach (var model in this.sourceDataModel.DataDetailList)
                    {
                        if (model is CalendarViewModel)
                        {
                            var vm = model as CalendarViewModel;

                            // Code -1 keeps only rows marked deleted and code 1 only rows not
                            // marked deleted. Any other code reaching here would clear the list
                            // and add nothing.
                            if (dataType == -1 && vm.IsDeleteData)
                            {
                                this.DataList.Add(vm);
                            }
                            else if (dataType == 1 && !vm.IsDeleteData)
                            {
                                this.DataList.Add(vm);
                            }
                        }
                    }

                    if (this.DataList.Count > 0)
                    {
                        if (null != dataView)
                        {
                            dataView.SelectedIndex = 0;
                        }
                    }
                }));

                // Runs after Invoke returns, so DataList is already filtered and the snapshot
                // becomes that filtered set.
                _sourceData.Clear();
                _sourceData.AddRange(this.DataList);
                this.ComputeCalendarCount();
            }
            this.SetTitleName();
        }

        private void ComputeCalendarCount()
        {
            // The count reads "N " followed by the localized word for items; for example, 3 rows
            // give "3 " plus that resource text. An empty list gets the literal "0 item" instead.
            if (CalendarCount != "")
            {
                CalendarCount = "";
            }
            CalendarCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id");
            if (DataList.Count == 0)
            {
                CalendarCount = "0 item";
            }
        }

        private void SetTitleName()
        {
            // Only Calendar and Reminder types get a title, built as the localized type name
            // followed by the count in parentheses. Any other type leaves TitleName unchanged.
            if (this.ViewModelType == ScanDataType.Calendar)
            {
                TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_5") + " (" + CalendarCount + ")";
            }
            else if (this.ViewModelType == ScanDataType.Reminder)
            {
                TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_6") + " (" + CalendarCount + ")";
            }
        }

        public List<CalendarViewModel> GetSelectedItems()
        {
            // Returns null when DataList is null or empty, but an empty list when rows exist and
            // none is checked; callers must handle both.
            if (DataList != null && DataList.Count > 0)
            {
                List<CalendarViewModel> selectDataSource = this.DataList.Where(i => i.IsSelected == true).ToList();
                return selectDataSource;
            }
            else
            {
                return null;
            }
        }

        private void RecoverMethod()
        {
            // When the program is not registered, the command does nothing.
            bool bRegistered = CommonTool.CheckProgramIsRegister();
            if (bRegistered)
            {
                var selectDataSource = GetSelectedItems();

                if (selectDataSource != null && selectDataSource.Count > 0)
                {
                    // Hands over the data type and this whole view model rather than the selection
                    // list itself.
                    ExportTool.RescueFileDatas(this.sourceDataModel.DataType, this);
                }
                else
                {
                    string NoticeString = LanguageResManager.GetResourceValue("text_Common_id_9");
                    // Shown when there is nothing to recover, whether DataList is empty or no row
                    // is checked.
                    CommonTool.PopNoticeWindow(NoticeString);
                }
            }
        }

        #endregion
        #region Search Data By Text

        public void SearchContactData(string searchText)
        {
            // This check runs before the lock is taken, so a search before any data has loaded
            // returns at once.
            if (this._sourceData == null || this._sourceData.Count == 0)
            {
                return;
            }

            bool lockTaken = false;

            try
            {
                // Passing lockTaken by ref lets the finally block release the lock only if it was
                // really acquired, even when Enter is interrupted.
                Monitor.Enter(this.searchObject, ref lockTaken);
                this._recordSearch = searchText;

                if (string.IsNullOrEmpty(searchText))
                {
                    // An empty search restores the snapshot only when the list is currently
                    // filtered, which avoids needlessly rebuilding an unfiltered list.
                    if (this._sourceData.Count != this.DataList.Count)
                    {
                        this.ResetContactData();
                    }

                    return;
                }

                // Copies the snapshot so the filter does not enumerate _sourceData while another
                // thread replaces it.
                var dataList = this._sourceData.ToList();
                // Summary is lowercased but searchText is not. For example, "meet" matches "Team
                // Meeting", but "Meet" matches nothing.
                List<CalendarViewModel> FindContacts = dataList.FindAll(d => !string.IsNullOrEmpty(d.Summary) && d.Summary.ToLower().Contains(searchText));

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.DataList.Clear();
                    if (FindContacts != null && FindContacts.Count > 0)
                    {

                        foreach (var cm in FindContacts)
                        {
                            this.DataList.Add(cm);
                        }

                        // When nothing matches, the list stays empty and the count is recomputed,
                        // so it shows "0 item".
                        this.ComputeCalendarCount();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(this._recordSearch))
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                this.ResetContactData();
                            }));
                        }
                        else
                        {
                            this.ComputeCalendarCount();
                        }
                    }
                }));

                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (null != this.dataView)
                    {
                        // Setting the index on an empty list leaves nothing selected.
                        this.dataView.SelectedIndex = 0;
                    }
                }));
                // SetTitleName runs outside the dispatcher, after the list and count have been
                // updated.
                this.SetTitleName();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.searchObject);
                }
            }
        }

        private void ResetContactData()
        {
            // Each dispatcher call blocks, so the clear completes before any row is re-added.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.DataList.Clear();
            }));

            // Each row is added in its own Invoke call, and the rows keep the snapshot's order.
            foreach (var AccountModel in this._sourceData)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    this.DataList.Add(AccountModel);
                }));
            }

            // Runs on the calling thread and reads DataList.Count after all the adds have
            // completed.
            this.ComputeCalendarCount();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (null != this.dataView)
                {
                    this.dataView.SelectedIndex = 0;
                }
            }));
            this.SetTitleName();
        }
        #endregion

        #region keyboard telegram

        /// <summary>
        /// Copies one row to the clipboard through a file in the temp folder. The export setting is
        /// always read for the Calendar type, even when this view shows reminders.
        /// </summary>
        public void RecoverByKeyboard(CalendarViewModel calendarVM)
        {
            var recoverPath = CommonTool.GetTempFolderPath();
            var message = "";
            GenerateEnum genEnum = CommonTool.GetExportSetting(ScanDataType.Calendar, ref message);
            // Only the Txt and Csv settings are handled; any other setting copies nothing.
            if (genEnum == GenerateEnum.Txt)
            {
                recoverPath += "\\phoneRescue_ContactItem.txt";
                List<string> outputText = this.FormatOutputText(calendarVM);
                ExportTool.CopyItemToClipboard(recoverPath, outputText);
            }
            else if (genEnum == GenerateEnum.Csv)
            {
                recoverPath += "\\phoneRescue_ContactItem.csv";
                var outputCSV = this.FormatOutputCSV(calendarVM);
                ExportTool.CopyItemToClipboard(recoverPath, outputCSV);
            }
        }

        /// <summary>
        /// Produces five lines: the summary as a heading, a dashed rule, a tab-separated header
        /// row, the matching tab-separated value row, and a final "\r". Returns null for a null
        /// row.
        /// </summary>
        private List<string> FormatOutputText(CalendarViewModel info)
        {
            List<string> redataList = new List<string>();


            if (info != null)
            {
                redataList.Add(info.Summary);
                redataList.Add("-------------------------------------------------------------------------------------------------------------------");
                redataList.Add("Summary" + "\t" + "Description" + "\t" +
                    "Location" + "\t" + "Url" + "\t" +
                    "IsAllday" + "\t" + "Start Time" + "\t" + "End Time"
                    );
                // Every field except IsAllDay goes through ExportTool.ConvertContent. IsAllDay is
                // written as the plain bool text, "True" or "False".
                redataList.Add(ExportTool.ConvertContent(info.Summary) + "\t" +
                    ExportTool.ConvertContent(info.Description) + "\t" + ExportTool.ConvertContent(info.Location) + "\t" +
                    ExportTool.ConvertContent(info.Url) + "\t" + info.IsAllDay.ToString() + "\t" +
                    ExportTool.ConvertContent(info.StartTimeString) + "\t" + ExportTool.ConvertContent(info.EndTimeString));
                redataList.Add("\r");
            }
            else
            {
                return null;
            }

            return redataList;
        }


        /// <summary>
        /// Produces one CSV row with seven fields, in the same order as the text header and with no
        /// header line. A null row gives an empty string.
        /// </summary>
        private string FormatOutputCSV(CalendarViewModel info)
        {
            System.Text.StringBuilder StrBld = new StringBuilder();

            if (info != null)
            {
                // A null or empty field still gets its separating comma, so the columns stay
                // aligned. For example, a row with only Summary "A" and IsAllDay false gives
                // "A,,,,False,,".
                if (!string.IsNullOrEmpty(info.Summary))
                {
                    StrBld.Append(ExportTool.CovertSpecialChar(info.Summary));
                }

                StrBld.Append(",");

                if (!string.IsNullOrEmpty(info.Description))
                {
                    StrBld.Append(ExportTool.CovertSpecialChar(info.Description));
                }

                StrBld.Append(",");

                if (!string.IsNullOrEmpty(info.Location))
                {
                    StrBld.Append(ExportTool.CovertSpecialChar(info.Location));
                }

                StrBld.Append(",");

                if (!string.IsNullOrEmpty(info.Url))
                {
                    StrBld.Append(ExportTool.CovertSpecialChar(info.Url));
                }

                StrBld.Append(",");

                // IsAllDay is always written and is not escaped.
                StrBld.Append(info.IsAllDay.ToString());

                StrBld.Append(",");

                if (!string.IsNullOrEmpty(info.StartTimeString))
                {
                    StrBld.Append(ExportTool.CovertSpecialChar(info.StartTimeString));
                }

                StrBld.Append(",");

                if (!string.IsNullOrEmpty(info.EndTimeString))
                {
                    StrBld.Append(ExportTool.CovertSpecialChar(info.EndTimeString));
                }
            }

            return StrBld.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Calendar ViewModel
    /// </summary>
    public class CalendarViewModel : DataViewModelBase
    {
        #region Private Member


        /// <summary>
        /// Each property below stores its field and raises OnPropertyChanged with its own name, so
        /// bound views refresh whenever the value is set.
        /// </summary>
        private bool _isAllDay;
        private DateTime? _completionTime;

        private string _completTimeString = "";
        private string _description;
        private DateTime? _endTime;
        private string _endTimeString = "";
        private bool _isReminder;
        private string _location;
        private int _rowID;
        /// <summary>
        /// The nullable time values and their string forms are set independently, and no setter
        /// derives one from the other. The text and CSV exports above read only the string forms.
        /// </summary>
        private DateTime? _startTime;
        private string _startTimeString = "";
        private string _summary;

        private string _url;

        #endregion

        #region Public Member

        public bool IsAllDay
        {
            get
            {
                return _isAllDay;
            }
            set
            {
                _isAllDay = value;
                OnPropertyChanged("IsAllDay");
            }
        }

        public DateTime? CompletionTime
        {
            get
            {
                return _completionTime;
            }
            set
            {
                _completionTime = value;
                OnPropertyChanged("CompletionTime");
            }
        }

        /// <summary>
        /// Display text for CompletionTime, which none of the exports above include.
        /// </summary>
        public string CompletTimeString
        {
            get
            {
                return _completTimeString;
            }
            set
            {
                _completTimeString = value;
                OnPropertyChanged("CompletTimeString");
            }
        }


        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public DateTime? EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
                OnPropertyChanged("EndTime");
            }
        }

        public string EndTimeString
        {
            get
            {
                return _endTimeString;
            }
            set
            {
                _endTimeString = value;
                OnPropertyChanged("EndTimeString");
            }
        }

        /// <summary>
        /// Kept on the row alongside the other fields; the view model above chooses its title from
        /// ViewModelType, not from this flag.
        /// </summary>
        public bool IsReminder
        {
            get
            {
                return _isReminder;
            }
            set
            {
                _isReminder = value;
                OnPropertyChanged("IsReminder");
            }
        }


        public string Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                OnPropertyChanged("Location");
            }
        }

        /// <summary>
        /// Stored and notified like the other fields; nothing in the view model above reads it.
        /// </summary>
        public int RowID
        {
            get
            {
                return _rowID;
            }
            set
            {
                _rowID = value;
                OnPropertyChanged("RowID");
            }
        }
        public DateTime? StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
                OnPropertyChanged("StartTime");
            }
        }

        public string StartTimeString
        {
            get
            {
                return _startTimeString;
            }
            set
            {
                _startTimeString = value;
                OnPropertyChanged("StartTimeString");
            }
        }

        public string Summary
        {
            get
            {
                return _summary;
            }
            set
            {
                _summary = value;
                OnPropertyChanged("Summary");
            }
        }

        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
                OnPropertyChanged("Url");
            }
        }

        #endregion
    }
}

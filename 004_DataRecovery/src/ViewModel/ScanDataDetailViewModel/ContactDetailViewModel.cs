/*
 * Holds the contact list shown in a scan-result detail view and turns contacts into export text.
 * ShowRecoverDataType filters the shared DataTypeModel's entries. CreateContactData then copies
 * the contacts into DataList on the UI thread and keeps an unfiltered copy in _sourceData, and
 * ComputeContactCount and SetTitleName refresh the count text and the title. SearchContactData
 * narrows DataList by full name and ResetContactData restores it from _sourceData, so a list must
 * be loaded before search has any effect. RecoverMethod hands the whole view model to ExportTool
 * once contacts are selected, while RecoverByKeyboard formats one contact as vCard or CSV text
 * through FormatOutputVCF or FormatOutputCSV and GetContactValueStr.
 */
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using System.Text;
using System.Windows;
using DataRecovery.ViewModel.ScanDataDetailViewModel;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// View model for one contact detail page, built around the single DataTypeModel passed to the
    /// constructor.
    /// </summary>
    public class ContactDetailViewModel:ViewModelBase
    {
        /// <summary>
        /// Full contact list from the last load; search filters from it, and ResetContactData
        /// copies it back into DataList.
        /// </summary>
        List<ContactViewModel> _sourceData = new List<ContactViewModel>();
        /// <summary>
        /// Each read returns a new RelayCommand that runs RecoverMethod.
        /// </summary>
        public ICommand RecoverCommand
        {
            get
            {
                return new RelayCommand(param => this.RecoverMethod());
            }
            set
            {
                _recoverCommand = value;
                this.OnPropertyChanged("RecoverCommand");
            }
        }

        /// <summary>
        /// Scan result whose DataDetailList feeds ShowRecoverDataType; it is set once, by the
        /// constructor.
        /// </summary>
        DataTypeModel sourceDataModel;

        /// <summary>
        /// Count text used in the title, e.g. "3 " followed by the localized word; the setter
        /// raises no change notification.
        /// </summary>
        string _contactCount = "";
        public string ContactCount
        {
            get{ return _contactCount;}
            set{_contactCount = value;}
        }
        /// <summary>
        /// Contacts currently displayed; their contents are changed only inside Dispatcher.Invoke
        /// calls, because an ObservableCollection bound to WPF controls must be edited on its
        /// dispatcher thread.
        /// </summary>
        private ObservableCollection<ContactViewModel> _dataList = new ObservableCollection<ContactViewModel>();
        public ObservableCollection<ContactViewModel> DataList
        {
            get { return _dataList; }
            set {
                _dataList = value;
                this.OnPropertyChanged("DataList");
            }
        }

        /// <summary>
        /// Chooses which entries to show: 0 takes all, 1 keeps entries not marked deleted, and -1
        /// keeps only deleted ones. Any other value leaves dataVMs null, so CreateContactData keeps
        /// the current list and only refreshes the title.
        /// </summary>
        public void ShowRecoverDataType(int dataType)
        {
            List<DataViewModelBase> dataVMs = null;
            if (dataType == 0)
            {
                dataVMs = sourceDataModel.DataDetailList;
            }
            else if (dataType == 1)
            {
                dataVMs = sourceDataModel.DataDetailList.FindAll(d => !d.IsDeleteData);
            }
            else if (dataType == -1)
            {
                dataVMs = sourceDataModel.DataDetailList.FindAll(d => d.IsDeleteData);
            }
            CreateContactData(dataVMs);
        }

        /// <summary>
        /// The model must be non-null before ShowRecoverDataType is called, since that method reads
        /// its DataDetailList directly.
        /// </summary>
        public ContactDetailViewModel(DataTypeModel model)
        {
            this.sourceDataModel = model;
        }

        /// <summary>
        /// Rebuilds DataList and _sourceData from the given entries, keeping only ContactViewModel
        /// items. Null or empty input leaves both lists as they were, and the title is refreshed in
        /// either case.
        /// </summary>
        void CreateContactData(List<DataViewModelBase> DataVMs)
        {
            if (DataVMs != null && DataVMs.Count() > 0)
            {
                // Invoke runs the rebuild synchronously on the UI thread, so the lists and
                // ContactCount are updated before SetTitleName reads them below.
                Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        DataList.Clear();
                        // _sourceData is cleared together with DataList so it keeps no contacts
                        // from an earlier load.
                        _sourceData.Clear();
                        foreach (DataViewModelBase item in DataVMs)
                        {
                            // Entries of other view model types are skipped.
                            if (item is ContactViewModel)
                            {
                                ContactViewModel item_tmp = item as ContactViewModel;
                                // Sets each contact's group label and sort key before the contact
                                // appears in the list.
                                item_tmp.CreateSortCategory();
                                DataList.Add(item_tmp);
                            }
                        }
                        // Copies the loaded contacts so that search can filter DataList and later
                        // restore it from this list.
                        _sourceData.AddRange(DataList);
                        ComputeContactCount();
                    }));
            }
            SetTitleName();
        }

        /// <summary>
        /// Writes the count text from DataList's current size; e.g. 12 contacts give "12 " plus the
        /// localized word.
        /// </summary>
        void ComputeContactCount()
        {
            if (ContactCount != "")
            {
                ContactCount = "";
            }
            ContactCount = DataList.Count.ToString() + " " + LanguageResManager.GetResourceValue("item_id"); //"items"
            // An empty list replaces the localized text with the fixed text "0 item".
            if (DataList.Count == 0)
            {
                ContactCount = "0 item";
            }
        }

        /// <summary>
        /// The title is the localized heading followed by the count in brackets. It reads
        /// ContactCount, so ComputeContactCount must run first for the title to match the list.
        /// </summary>
        void SetTitleName()
        {
            //"Contacts"
            TitleName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_1") + " (" + ContactCount + ")";
        }

        /// <summary>
        /// if user select some items to recover
        /// </summary>
        public List<ContactViewModel> GetSelectedItems()
        {
            // Returns null when nothing is displayed, and otherwise a possibly empty list of
            // displayed contacts whose IsSelected is true. Only the filtered DataList is checked,
            // not _sourceData.
            if (DataList != null && DataList.Count > 0)
            {
                List<ContactViewModel> items = DataList.Where(i => i.IsSelected).ToList();
                return items;
            }
            else
            { return null; }
        }

        #region Recover Data

        private ICommand _recoverCommand;
        /// <summary>
        /// if user select some items to recover
        /// </summary>
        void RecoverMethod()
        {
            // Nothing happens unless the registration check passes.
            bool register = CommonTool.CheckProgramIsRegister();
            if (register)
            {
                List<ContactViewModel> items = GetSelectedItems();
                if (items != null && items.Count > 0)
                {
                    // The view model itself is passed, not the selected list, so the export works
                    // from this object's state.
                    ExportTool.RescueFileDatas(ScanDataType.Contact, this); 
                }
                else
                {
                    // With no selection, a localized notice is shown instead of exporting.
                    string text = LanguageResManager.GetResourceValue("text_Common_id_9");
                    CommonTool.PopNoticeWindow(text);
                }
            }
        }

        /// <summary>
        /// This method recover item info with keyboard
        /// </summary>
        /// <param name="itemVM"></param>
        internal void RecoverByKeyboard(ContactViewModel itemVM)
        {
            // Builds a temp file path from the export setting and the formatted text of one
            // contact, then passes both to ExportTool.CopyItemToClipboard. Settings other than Vcf
            // and Csv do nothing.
            string tempFilesPath = CommonTool.GetTempFolderPath();
            string exportPath = "";
            // GetExportSetting can also fill exportPath through ref; only the returned format is
            // used here.
            GenerateEnum setting = CommonTool.GetExportSetting(ScanDataType.Contact, ref exportPath);
            if (setting == GenerateEnum.Vcf)
            {
                tempFilesPath = tempFilesPath + @"\phoneRescue_ContactItem.vcf";
                string vcfDetail = FormatOutputVCF(itemVM);
                ExportTool.CopyItemToClipboard(tempFilesPath, vcfDetail);
            }
            else if (setting == GenerateEnum.Csv)
            {
                tempFilesPath = tempFilesPath + @"\phoneRescue_ContactItem.csv";
                string csvDetail = FormatOutputCSV(itemVM);
                ExportTool.CopyItemToClipboard(tempFilesPath, csvDetail);
            }
        }

        /// <summary>
        /// Builds one CSV row with no line break. Columns run in a fixed order: first, last and
        /// middle name, an always empty column, company, department, job title, notes, and
        /// birthdate as MM-dd-yyyy. Then come phone, URL, email, IM, anniversary, relation and
        /// address. Empty or null fields still keep their comma, so a non-null contact always gives
        /// 16 columns; a null contact gives an empty string.
        /// </summary>
        string FormatOutputCSV(ContactViewModel info)
        {
            StringBuilder strBd = new StringBuilder();
            if (info != null)
            {
                // Each non-empty value goes through ExportTool.CovertSpecialChar before it is
                // appended.
                if (!string.IsNullOrEmpty(info.FirstName)) { strBd.Append(ExportTool.CovertSpecialChar(info.FirstName)); }
                strBd.Append(",");
                if (!string.IsNullOrEmpty(info.LastName)) { strBd.Append(ExportTool.CovertSpecialChar(info.LastName)); }
                strBd.Append(",");
                if (!string.IsNullOrEmpty(info.MiddleName)) { strBd.Append(ExportTool.CovertSpecialChar(info.MiddleName)); }
                strBd.Append(",");
                // This second comma leaves one column empty between middle name and company.
                strBd.Append(",");
                if (!string.IsNullOrEmpty(info.Company)) { strBd.Append(ExportTool.CovertSpecialChar(info.Company)); }
                strBd.Append(",");
                if (!string.IsNullOrEmpty(info.Department)) { strBd.Append(ExportTool.CovertSpecialChar(info.Department)); }
                strBd.Append(",");
                if (!string.IsNullOrEmpty(info.JobTitle)) { strBd.Append(ExportTool.CovertSpecialChar(info.JobTitle)); }
                strBd.Append(",");
                if (!string.IsNullOrEmpty(info.Notes)) { strBd.Append(ExportTool.CovertSpecialChar(info.Notes)); }
                strBd.Append(",");
                if (info.Birthdate != null) { strBd.Append(ExportTool.CovertSpecialChar(info.Birthdate.Value.ToString("MM-dd-yyyy"))); }
                strBd.Append(",");
                //get phone/url/email/IM/Anniversary/Relation/Address 
                string valueStr = GetContactValueStr(info.ValueList, SqliteDAO.Model.ContactContentType.Phone);
                if (!string.IsNullOrEmpty(valueStr)) { strBd.Append(ExportTool.CovertSpecialChar(valueStr)); }
                strBd.Append(",");
                valueStr = GetContactValueStr(info.ValueList, SqliteDAO.Model.ContactContentType.Url);
                if (!string.IsNullOrEmpty(valueStr)) { strBd.Append(ExportTool.CovertSpecialChar(valueStr)); }
                strBd.Append(",");
                valueStr = GetContactValueStr(info.ValueList, SqliteDAO.Model.ContactContentType.Email);
                if (!string.IsNullOrEmpty(valueStr)) { strBd.Append(ExportTool.CovertSpecialChar(valueStr)); }
                strBd.Append(",");
                valueStr = GetContactValueStr(info.ValueList, SqliteDAO.Model.ContactContentType.IM);
                if (!string.IsNullOrEmpty(valueStr)) { strBd.Append(ExportTool.CovertSpecialChar(valueStr)); }
                strBd.Append(",");
                valueStr = GetContactValueStr(info.ValueList, SqliteDAO.Model.ContactContentType.Anniversary);
                if (!string.IsNullOrEmpty(valueStr)) { strBd.Append(ExportTool.CovertSpecialChar(valueStr)); }
                strBd.Append(",");
                valueStr = GetContactValueStr(info.ValueList, SqliteDAO.Model.ContactContentType.Relation);
                if (!string.IsNullOrEmpty(valueStr)) { strBd.Append(ExportTool.CovertSpecialChar(valueStr)); }
                strBd.Append(",");
                valueStr = GetContactValueStr(info.ValueList, SqliteDAO.Model.ContactContentType.Address);
                if (!string.IsNullOrEmpty(valueStr)) { strBd.Append(ExportTool.CovertSpecialChar(valueStr)); }
            }
            return strBd.ToString();
        }
        /// <summary>
        /// Joins all entries of one content type into one string: entries are separated by
        /// "&amp;iad;" and the parts of an entry by "&amp;iap;". A null or empty ValueList, no
        /// matching entries, or a type not handled by the switch all return an empty string.
        /// </summary>
        string GetContactValueStr(List<ContactValueViewModel> ValueList, SqliteDAO.Model.ContactContentType type)
        {
            string retVal = "";
            if (ValueList != null && ValueList.Count > 0)
            {
                IEnumerable<ContactValueViewModel> items;
                switch (type)
                {
                    case SqliteDAO.Model.ContactContentType.Phone:
                    case SqliteDAO.Model.ContactContentType.Url:
                    case SqliteDAO.Model.ContactContentType.Email:
                    case SqliteDAO.Model.ContactContentType.Relation:
                        items = ValueList.Where(a => a.ContentType == type);
                        if (items != null && items.Count() > 0)
                        {
                            // Example: phones labeled home 111 and work 222 build
                            // "&iad;home&iap;111&iad;work&iap;222", and removing the leading
                            // marker leaves "home&iap;111&iad;work&iap;222".
                            foreach (ContactValueViewModel info in items)
                            {
                                retVal += "&iad;";
                                retVal += info.Label;
                                retVal += "&iap;";
                                retVal += info.Value;
                            }
                            // Removes only the first 5-character "&iad;", so the separator stands
                            // between entries and not before the first.
                            if (retVal.StartsWith("&iad;"))
                            {
                                retVal = retVal.Remove(0, 5);
                            }
                        }
                        break;
                    case SqliteDAO.Model.ContactContentType.Address:
                        //get address
                        items = ValueList.Where(a => a.ContentType == type);
                        if (items != null && items.Count() > 0)
                        {
                            // Address parts go in the order street, city, postal code, state,
                            // country, country code, which differs from the vCard ADR order used
                            // below.
                            foreach (ContactValueViewModel info in items)
                            {
                                retVal += "&iad;";
                                retVal += info.Street;
                                retVal += "&iap;";
                                retVal += info.City;
                                retVal += "&iap;";
                                retVal += info.PostalCode;
                                retVal += "&iap;";
                                retVal += info.State;
                                retVal += "&iap;";
                                retVal += info.Country;
                                retVal += "&iap;";
                                retVal += info.CountryCode;
                            }
                            if (retVal.StartsWith("&iad;"))
                            {
                                retVal = retVal.Remove(0, 5);
                            }
                        }
                        break;
                    case SqliteDAO.Model.ContactContentType.IM:
                        //get IM
                        items = ValueList.Where(a => a.ContentType == type);
                        if (items != null && items.Count() > 0)
                        {
                            // IM parts are the service, the label and the value.
                            foreach (ContactValueViewModel info in items)
                            {
                                retVal += "&iad;";
                                retVal += info.Service;
                                retVal += "&iap;";
                                retVal += info.Label;
                                retVal += "&iap;";
                                retVal += info.Value;
                            }
                            if (retVal.StartsWith("&iad;"))
                            {
                                retVal = retVal.Remove(0, 5);
                            }
                        }
                        break;
                    case SqliteDAO.Model.ContactContentType.Anniversary:
                        items = ValueList.Where(a => a.ContentType == type);
                        if (items != null && items.Count() > 0)
                        {
                            foreach (ContactValueViewModel info in items)
                            {
                                // Anniversary parts are the label and the date as MM-dd-yyyy.
                                retVal += "&iad;";
                                retVal += info.Label;
                                retVal += "&iap;";
                                // An anniversary without a date leaves the date part empty.
                                if (info.Date != null)
                                    retVal += info.Date.Value.ToString("MM-dd-yyyy");
                            }
                            if (retVal.StartsWith("&iad;"))
                            {
                                retVal = retVal.Remove(0, 5);
                            }
                        }
                        break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Builds vCard 3.0 text for one contact with AppendLine, so each property ends with
        /// Environment.NewLine; a null contact gives an empty string.
        /// </summary>
        string FormatOutputVCF(ContactViewModel item)
        {
            StringBuilder strBd = new StringBuilder();
            if (item != null)
            {
                strBd.AppendLine("BEGIN:VCARD");
                strBd.AppendLine("VERSION:3.0");
                // FN uses FullName, which is the first and last name joined by a space, e.g. "Ann
                // Lee".
                strBd.AppendLine("FN;CHARSET=utf-8:" + item.FullName);
                // N lists last, first and middle name in that order, each possibly empty.
                strBd.AppendLine("N;CHARSET=utf-8:" +
                                                    item.LastName + ";" + item.FirstName + ";" + item.MiddleName);
                // BDAY uses yyyy-MM-dd, unlike the MM-dd-yyyy used in the CSV row.
                if (item.Birthdate != null) {strBd.AppendLine("BDAY:" +  item.Birthdate.Value.ToString("yyyy-MM-dd"));}
                if (!string.IsNullOrEmpty(item.Notes)) { strBd.AppendLine("NOTE;CHARSET=utf-8:" + item.Notes); }
                // ORG is written only when Company is non-empty; Department follows as the second
                // component and may be empty.
                if (!string.IsNullOrEmpty(item.Company)) { strBd.AppendLine("ORG;CHARSET=utf-8:" +
                                                        item.Company + ";" + item.Department); }
                if (!string.IsNullOrEmpty(item.JobTitle)) { strBd.AppendLine("TITLE;CHARSET=utf-8:" +
                                                        item.JobTitle); }
                //putput phone
                IEnumerable<ContactValueViewModel> items = item.ValueList.Where(a => a.ContentType
                                                            == SqliteDAO.Model.ContactContentType.Phone);
                if (items != null && items.Count() > 0)
                {
                    foreach (ContactValueViewModel info in items)
                    {
                        // Maps known phone labels, compared in lower case, to TEL types: e.g.
                        // "Mobile" becomes cell and "Work Fax" becomes "work;fax". Any other label
                        // is written lower-cased as it is.
                        string tel = info.Label;
                        if (info.Label.ToLower() == "mobile")
                        {
                            tel = "cell";
                        }
                        else if (info.Label.ToLower() == "home fax")
                        {
                            tel = "home;fax";
                        }
                        else if (info.Label.ToLower() == "work fax")
                        {
                            tel = "work;fax";
                        }
                        else if (info.Label.ToLower() == "main")
                        {
                            tel = "pref";
                        }
                        else if (info.Label.ToLower() == "iPhone")
                        {
                            tel = "iphone";
                        }
                        else
                        {
                            tel = info.Label.ToLower();
                        }
                        // Example: label "Home" with value 555 gives "TEL;TYPE=home:555".
                        strBd.AppendLine("TEL;TYPE=" + tel + ":" + info.Value);
                    }
                }
                //output email
                items = item.ValueList.Where(a => a.ContentType
                                                            == SqliteDAO.Model.ContactContentType.Email);
                if (items != null && items.Count() > 0)
                {
                    foreach (ContactValueViewModel info in items)
                    {
                        // Email and URL labels are written unchanged, not lower-cased.
                        strBd.AppendLine("EMAIL;TYPE=" + info.Label + ":" + info.Value);
                    }
                }
                //output url
                items = item.ValueList.Where(a => a.ContentType
                                                            == SqliteDAO.Model.ContactContentType.Url);
                if (items != null && items.Count() > 0)
                {
                    foreach (ContactValueViewModel info in items)
                    {
                        strBd.AppendLine("URL;TYPE=" + info.Label + ":" + info.Value);
                    }
                }
                //output address
                items = item.ValueList.Where(a => a.ContentType
                                                            == SqliteDAO.Model.ContactContentType.Address);
                if (items != null && items.Count() > 0)
                {
                    foreach (ContactValueViewModel info in items)
                    {
                        // ADR keeps the vCard component order: two empty leading components, then
                        // street, city, state, postal code and country. CountryCode is not
                        // written.
                        strBd.AppendLine("ADR;TYPE=" + info.Label + ":;;" + info.Street + ";" +
                                           info.City + ";" + info.State + ";" + info.PostalCode + ";" + info.Country);
                    }
                }
                //output IM
                items = item.ValueList.Where(a => a.ContentType
                                                            == SqliteDAO.Model.ContactContentType.IM);
                if (items != null && items.Count() > 0)
                {
                    foreach (ContactValueViewModel info in items)
                    {
                        // IM lines put the label and the service as two TYPE parameters, e.g.
                        // "X-IM;TYPE=work;Chat:id".
                        strBd.AppendLine("X-IM;TYPE=" + info.Label + ";" + info.Service + ":" + info.Value);
                    }
                }
                //output relation
                items = item.ValueList.Where(a => a.ContentType
                                                            == SqliteDAO.Model.ContactContentType.Relation);
                if (items != null && items.Count() > 0)
                {
                    foreach (ContactValueViewModel info in items)
                    {
                        strBd.AppendLine("X-RELATION;TYPE=" + info.Label + ":" + info.Value);
                    }
                }
                //output anniversary
                items = item.ValueList.Where(a => a.ContentType
                                                            == SqliteDAO.Model.ContactContentType.Anniversary);
                if (items != null && items.Count() > 0)
                {
                    foreach (ContactValueViewModel info in items)
                    {
                        // An anniversary's Date is written as yyyy-MM-dd; one without a date is
                        // left out.
                        if (info.Date != null)
                            strBd.AppendLine("X-DATE;TYPE=" + info.Label + ":" +
                                                                    info.Date.Value.ToString("yyyy-MM-dd"));
                    }
                }
                // Each non-null contact produces exactly one BEGIN/END pair.
                strBd.AppendLine("END:VCARD");
            }
            return strBd.ToString();
        }
        #endregion

        #region Search Data

        /// <summary>
        /// </summary>
        /// <param name="searchText"></param>
        public void SearchContactData(string searchText)
        {
            // Returns at once when no list has been loaded, so a search before CreateContactData
            // changes nothing.
            if (_sourceData == null || _sourceData.Count == 0)
            {
                return;
            }
            // The lock serializes searches, so one filter pass and its list rebuild finish before
            // the next one starts.
            lock (searchObject)
            {
                // Records the latest search text.
                this._recordSearch = searchText;
                // Empty text restores the full list, but only when DataList and _sourceData differ
                // in size.
                if (string.IsNullOrEmpty(searchText))
                {
                    if (_sourceData.Count != DataList.Count)
                    {
                        ResetContactData();
                    }
                    return;
                }

                // Filtering runs on a copy of _sourceData outside the dispatcher; only the
                // DataList update below runs on the UI thread.
                var contacts = _sourceData.ToList();
                // Case-insensitive substring match on FullName, e.g. "lee" matches "Ann Lee".
                List<ContactViewModel> FindContacts = contacts.
                            FindAll(d => (!string.IsNullOrEmpty(d.FullName) && d.FullName.ToLower().Contains(searchText.ToLower())));

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // DataList is cleared first, so no match leaves it empty.
                    DataList.Clear();
                    if (FindContacts != null && FindContacts.Count > 0)
                    {
                        foreach (ContactViewModel info in FindContacts)
                        {
                            this.DataList.Add(info);
                        }
                        ComputeContactCount();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(_recordSearch))
                        {
                            Application.Current.Dispatcher.Invoke(
                                new Action(() =>
                                {
                                    ResetContactData();
                                }));
                        }
                        else
                        {
                            // With no match, the count text becomes "0 item".
                            ComputeContactCount();
                        }
                    }
                }));
                // The title is refreshed after the synchronous Invoke, so it shows the filtered
                // count.
                SetTitleName();
            }
        }

        /// <summary>
        /// Last text passed to SearchContactData, written under searchObject.
        /// </summary>
        string _recordSearch = "";
        /// <summary>
        /// Lock object shared by all SearchContactData calls on this instance.
        /// </summary>
        object searchObject = new object();
        /// <summary>
        /// Refills DataList from _sourceData: it clears the list and adds each contact in its own
        /// Dispatcher.Invoke call, then recomputes the count and title. The search calls it while
        /// holding searchObject.
        /// </summary>
        private void ResetContactData()
        {
            Application.Current.Dispatcher.Invoke(
                                new Action(() =>
                                {
                                    this.DataList.Clear();
                                }));
            foreach (ContactViewModel item in _sourceData)
            {
                Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        this.DataList.Add(item);
                    }));
            }
            ComputeContactCount();
            SetTitleName();
        }
        #endregion

    }
}

/*
 * Exports recovered notes, calendar or reminder events, Safari bookmarks or history, and contacts
 * to one CSV file. PrepareData checks the view model, the export type and the save path.
 * StartGenerateFiles then picks a builder by GenerateSource. Each builder takes items from a
 * detail view model's selection or from the matching entries of a DataTypeModel, sets header, and
 * turns each item into one comma-separated row in contentList. SaveGenerateFile writes header and
 * rows to SavePath, so it must run after a builder, and threadBreak can stop every loop early.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackupProject.DataCenter;
using ContactContentType = SqliteDAO.Model.ContactContentType;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using ToolsBag.SysLog;

namespace DataRecovery.Utilities.Generate
{
    public class GenerateCsvFile : BaseGenerate
    {
        /// <summary>
        /// Holds one row per exported item, in item order; the builders append to it and
        /// SaveGenerateFile writes it after the header.
        /// </summary>
        private List<string> contentList = new List<string>();
        /// <summary>
        /// Holds the column line set by CreateHeadLine; it stays empty until a builder sets it, and
        /// an empty header is written as a blank first line.
        /// </summary>
        private string header = "";

        public GenerateCsvFile(ScanDataType generate, GenerateEnum generateType, ViewModelBase vmBase, string path)
            : base(generate, generateType, vmBase, path)
        {
        }

        /// <summary>
        /// Guard run before generation that logs a reason and returns false at the first failing
        /// check: no view model, a requested format other than Csv, or GetSaveFilePath reporting
        /// failure.
        /// </summary>
        protected override bool PrepareData()
        {
            if (ViewModelObject == null)
            {
                LogMessager.WriteInfo("view model object is null.");
                return false;
            }
            if (GenerateType != GenerateEnum.Csv)
            {
                LogMessager.WriteInfo("generate type not csv.");
                return false;
            }

            // Reached only after the first two checks pass, so no save path is sought for a
            // request that cannot be exported.
            if (!GetSaveFilePath())
            {
                LogMessager.WriteInfo("creat save path failed.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calendar and Reminder share one builder, as do both Safari types; any other type returns
        /// false without setting header or contentList.
        /// </summary>
        protected override bool StartGenerateFiles()
        {
            bool result;
            switch (GenerateSource)
            {
                case ScanDataType.Note:
                    result = CreatNoteInfo();
                    break;
                case ScanDataType.Calendar:
                case ScanDataType.Reminder:
                    result = CreatCalendarInfo();
                    break;
                case ScanDataType.SafariBookmark:
                case ScanDataType.SafariHistory:
                    result = CreatSafariInfo();
                    break;
                case ScanDataType.Contact:
                    result = CreatContactInfo();
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Replaces any existing file at SavePath, because append is false; with Encoding.UTF8 the
        /// StreamWriter writes a byte order mark before the text.
        /// </summary>
        protected override void SaveGenerateFile()
        {
            // With no path nothing can be written, so every item in totalItem is reported as
            // failed, replacing whatever failedItem held before.
            if (string.IsNullOrEmpty(SavePath))
            {
                failedItem = totalItem;
                LogMessager.WriteInfo("Save File Path Is Null. Generate Csv Error.");
                return;
            }
            using (StreamWriter sw = new StreamWriter(SavePath, false, System.Text.Encoding.UTF8))
            {
                // The header is written even if the loop below stops at once, so a cancelled
                // export still leaves the column line.
                sw.WriteLine(header);
                foreach (string s in contentList)
                {
                    // A break set during writing leaves a file with only the rows written so far;
                    // the counters are not changed here.
                    if (threadBreak)
                        break;
                    sw.WriteLine(s);
                }
                sw.Close();
                sw.Dispose();
            }
        }

        /// <summary>
        /// Builds one row per note and returns true whenever at least one note was found, even if
        /// some rows failed or the run was cancelled.
        /// </summary>
        private bool CreatNoteInfo()
        {
            List<NoteViewModel> itemList = null;
            // Any other view model type leaves itemList null, which falls through to the logged
            // false return at the end.
            if (ViewModelObject is NoteDetailViewModel)
            {
                NoteDetailViewModel model = ViewModelObject as NoteDetailViewModel;
                itemList = model.GetSelectedItems();
            }
            else if (ViewModelObject is DataTypeModel)
            {
                itemList = new List<NoteViewModel>();
                DataTypeModel vmodel = ViewModelObject as DataTypeModel;
                // DataDetailList may hold several item types, so only NoteViewModel entries are
                // kept.
                foreach (DataViewModelBase item in vmodel.DataDetailList)
                {
                    if (item is NoteViewModel)
                    {
                        NoteViewModel t = item as NoteViewModel;
                        if (t != null) itemList.Add(t);
                    }

                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not NoteDetailViewModel");
            }

            if (itemList != null && itemList.Count > 0)
            {
                bool exportAnyFile = false;
                // Only currentItem and totalItem are reset here; successitem and failedItem are
                // only incremented by this loop.
                currentItem = 0;
                totalItem = itemList.Count;
                // header must be set before SaveGenerateFile runs, and each builder sets the
                // header for its own type.
                CreateHeadLine(ScanDataType.Note);
                CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_7");
                foreach (NoteViewModel info in itemList)
                {
                    if (threadBreak)
                        break;
                    // A non-null note always yields at least its two commas, so an empty string
                    // here means the list entry itself was null.
                    string content = GetSingelNoteInfo(info);
                    currentItem++;
                    if (!string.IsNullOrEmpty(content))
                    {
                        contentList.Add(content);
                        successitem++;
                        exportAnyFile = true;
                    }
                    else
                    {
                        failedItem++;
                        exportAnyFile = false;
                        LogMessager.WriteInfo("write vcf note fail note is null:" + content);
                    }

                    // Gives an integer percentage of items processed: 1 of 3 gives 33 and 3 of 3
                    // gives 100. totalItem is at least 1 inside this branch.
                    if (totalItem != 0) OnProgressValue(currentItem * 100 / totalItem);
                    OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem});
                    // Reports whether this one item produced a row.
                    OnProgressSingleEvent(exportAnyFile);
                }

                // Items never reached because of the break are counted as skipped: 10 items with 4
                // successes and 1 failure before the break give 5 skipped.
                if (threadBreak)
                {
                    skipedItem = totalItem - successitem - failedItem;
                }

                return true;
            }

            LogMessager.WriteInfo("select item of NoteDetailViewModel is null.");
            return false;
        }

        /// <summary>
        /// Builds three columns in header order: title, date and content. Each present field is
        /// escaped, and missing fields stay empty so the column count stays fixed. A null note
        /// returns "".
        /// </summary>
        private string GetSingelNoteInfo(NoteViewModel info)
        {
            System.Text.StringBuilder content = new System.Text.StringBuilder();
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.Title))
                    content.Append(CovertSpecialChar(info.Title));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.ModifyDateString))
                    content.Append(CovertSpecialChar(info.ModifyDateString));
                content.Append(",");
                // The body is turned into markup first and escaped afterwards, so the escaping
                // also covers the inserted tags and entities.
                string noteTxt = CovertNoteContent(info.Content);
                if (!string.IsNullOrEmpty(noteTxt))
                    content.Append(CovertSpecialChar(noteTxt));
            }
            return content.ToString();
        }

        /// <summary>
        /// Rewrites plain text as markup. Each CRLF becomes a div boundary, the first line stays
        /// bare, later lines are wrapped in div, empty lines get a br, and every space becomes
        /// &amp;nbsp;. A lone "\n" or "\r" is left as it is, and null or empty input gives "".
        /// </summary>
        private string CovertNoteContent(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("\r\n", "</div><div>");
                if (str.Contains("</div><div>"))
                {
                    // str.Count() counts characters, so the insert appends "</div>" at the end.
                    // Removing the first "</div>" (6 characters) then drops the tag left after the
                    // first line. Example "a\r\n\r\nb": the replace gives
                    // "a</div><div></div><div>b", which becomes "a<div></div><div>b</div>" and
                    // then "a<div><br></div><div>b</div>".
                    str = str.Insert(str.Count(), "</div>");
                    str = str.Remove(str.IndexOf("</div>"), 6);
                    str = str.Replace("<div></div>", "<div><br></div>");
                }
                // Runs whether or not a line break was found, so a single-line note also gets
                // &nbsp; for each space.
                str = str.Replace(" ", "&nbsp;");
                return str;
            }
            return "";
        }

        /// <summary>
        /// Follows the same flow as CreatNoteInfo for calendar and reminder entries, except that a
        /// cancelled run returns false instead of true.
        /// </summary>
        private bool CreatCalendarInfo()
        {
            List<CalendarViewModel> itemList = null;
            if (ViewModelObject is CalendarDetailViewModel)
            {
                CalendarDetailViewModel model = ViewModelObject as CalendarDetailViewModel;
                itemList = model.GetSelectedItems();
            }
            else if (ViewModelObject is DataTypeModel)
            {
                itemList = new List<CalendarViewModel>();
                DataTypeModel vmodel = ViewModelObject as DataTypeModel;
                foreach (DataViewModelBase item in vmodel.DataDetailList)
                {
                    if (item is CalendarViewModel)
                    {
                        CalendarViewModel t = item as CalendarViewModel;
                        if (t != null) itemList.Add(t);
                    }

                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not CalendarDetailViewModel");
            }

            if (itemList != null && itemList.Count > 0)
            {

                currentItem = 0;
                totalItem = itemList.Count;
                // Each item overwrites this flag before it is reported, so the starting value is
                // never reported.
                bool exportAnyFile = true;
                CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_5");
                // Reminder exports also pass Calendar, and CreateHeadLine gives both types the
                // same columns.
                CreateHeadLine(ScanDataType.Calendar);
                foreach (CalendarViewModel info in itemList)
                {
                    if (threadBreak)
                        break;
                    string content = GetSingelCalendarInfo(info);
                    currentItem++;
                    if (!string.IsNullOrEmpty(content))
                    {
                        contentList.Add(content);
                        successitem++;
                        exportAnyFile = true;
                    }
                    else
                    {
                        failedItem++;
                        exportAnyFile = false;
                        LogMessager.WriteInfo("write vcf calendar is null:" + content);
                    }

                    if (totalItem != 0) OnProgressValue(currentItem * 100 / totalItem);
                    OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                    OnProgressSingleEvent(exportAnyFile);
                }
                if (threadBreak)
                {
                    skipedItem = totalItem - successitem - failedItem;
                    return false;
                }
                return true;
            }

            LogMessager.WriteInfo("select item of CalendarDetailViewModel is null.");
            return false;
        }

        /// <summary>
        /// Builds seven columns in header order: summary, description, location, URL, all-day flag,
        /// start time and end time. IsAllDay is written as True or False through bool.ToString and
        /// is not escaped.
        /// </summary>
        private string GetSingelCalendarInfo(CalendarViewModel info)
        {
            System.Text.StringBuilder content = new System.Text.StringBuilder();
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.Summary))
                    content.Append(CovertSpecialChar(info.Summary));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.Description))
                    content.Append(CovertSpecialChar(info.Description));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.Location))
                    content.Append(CovertSpecialChar(info.Location));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.Url))
                    content.Append(CovertSpecialChar(info.Url));
                content.Append(",");
                content.Append(info.IsAllDay.ToString());
                content.Append(",");
                if (!string.IsNullOrEmpty(info.StartTimeString))
                    content.Append(CovertSpecialChar(info.StartTimeString));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.EndTimeString))
                    content.Append(CovertSpecialChar(info.EndTimeString));
            }
            return content.ToString();
        }

        /// <summary>
        /// Follows the same flow as CreatNoteInfo; bookmark and history exports use the same row
        /// builder and header.
        /// </summary>
        private bool CreatSafariInfo()
        {
            List<SafariBookmarkViewModel> itemList = null;
            if (ViewModelObject is SafariBookmarkDetailViewModel)
            {
                SafariBookmarkDetailViewModel model = ViewModelObject as SafariBookmarkDetailViewModel;
                itemList = model.GetSelectedItems();
            }
            else if (ViewModelObject is DataTypeModel)
            {
                itemList = new List<SafariBookmarkViewModel>();
                DataTypeModel vmodel = ViewModelObject as DataTypeModel;
                foreach (DataViewModelBase item in vmodel.DataDetailList)
                {
                    if (item is SafariBookmarkViewModel)
                    {
                        SafariBookmarkViewModel t = item as SafariBookmarkViewModel;
                        if (t != null) itemList.Add(t);
                    }

                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not NoteDetailViewModel");
            }

            if (itemList != null && itemList.Count > 0)
            {
                bool exportAnyFile = false;
                currentItem = 0;
                totalItem = itemList.Count;
                CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_9");
                // Passing SafariHistory also covers bookmark exports, since CreateHeadLine gives
                // both types the "Title,Url" header.
                CreateHeadLine(ScanDataType.SafariHistory);
                foreach (SafariBookmarkViewModel info in itemList)
                {
                    if (threadBreak)
                        break;
                    string safariStr = GetSingelSafariInfo(info);
                    currentItem++;
                    if (!string.IsNullOrEmpty(safariStr))
                    {
                        contentList.Add(safariStr);
                        exportAnyFile = true;
                        successitem++;
                    }
                    else
                    {
                        exportAnyFile = false;
                        failedItem++;
                        LogMessager.WriteInfo("write vcf safari history safaristr is null:" + safariStr);
                    }

                    if (totalItem != 0) OnProgressValue(currentItem * 100 / totalItem);
                    OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                    OnProgressSingleEvent(exportAnyFile);
                }
                if (threadBreak)
                {
                    skipedItem = totalItem - successitem - failedItem;
                }
                return true;
            }

            LogMessager.WriteInfo("select item of NoteDetailViewModel is null.");
            return false;
        }

        /// <summary>
        /// Builds two columns, title then URL. Commas in either value are replaced by
        /// CovertSpecialChar, so the row keeps exactly two columns.
        /// </summary>
        private string GetSingelSafariInfo(SafariBookmarkViewModel info)
        {
            System.Text.StringBuilder content = new System.Text.StringBuilder();
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.Title))
                    content.Append(CovertSpecialChar(info.Title));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.Url))
                    content.Append(CovertSpecialChar(info.Url));
            }
            return content.ToString();
        }

        /// <summary>
        /// Follows the same flow as CreatNoteInfo, applied to contacts.
        /// </summary>
        private bool CreatContactInfo()
        {

            List<ContactViewModel> itemList = null;
            if (ViewModelObject is ContactDetailViewModel)
            {
                ContactDetailViewModel model = ViewModelObject as ContactDetailViewModel;
                itemList = model.GetSelectedItems();
            }
            else if (ViewModelObject is DataTypeModel)
            {
                itemList = new List<ContactViewModel>();
                DataTypeModel vmodel = ViewModelObject as DataTypeModel;
                foreach (DataViewModelBase item in vmodel.DataDetailList)
                {
                    if (item is ContactViewModel)
                    {
                        ContactViewModel t = item as ContactViewModel;
                        if (t != null) itemList.Add(t);
                    }

                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not NoteDetailViewModel");
            }

            if (itemList != null && itemList.Count > 0)
            {

                currentItem = 0;
                totalItem = itemList.Count;
                bool exportAnyFile = false;
                CreateHeadLine(ScanDataType.Contact);
                CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_1");
                foreach (ContactViewModel info in itemList)
                {
                    if (threadBreak)
                        break;
                    string str = GetSingelContactInfo(info);
                    currentItem++;
                    if (!string.IsNullOrEmpty(str))
                    {
                        contentList.Add(str);
                        exportAnyFile = true;
                        successitem++;
                    }
                    else
                    {
                        exportAnyFile = false;
                        failedItem++;
                        LogMessager.WriteInfo("write contact vcf: contact is null");
                    }

                    if (totalItem != 0) OnProgressValue(currentItem * 100 / totalItem);
                    // Unlike the other builders, this progress call passes the enum name of
                    // Contact rather than CurrName.
                    OnCopyFileProgressValue(0, new object[] { ScanDataType.Contact.ToString(), currentItem, totalItem });
                    OnProgressSingleEvent(exportAnyFile);
                }
                if (threadBreak)
                {
                    skipedItem = totalItem - successitem - failedItem;
                }
                return true;
            }

            LogMessager.WriteInfo("select item of NoteDetailViewModel is null.");
            return false;
        }

        /// <summary>
        /// Builds fifteen columns that match the Contact header by position. They are seven text
        /// fields, the birthday as MM-dd-yyyy, and then phone, URL, email, IM, anniversary, related
        /// name and address values from ValueList. Missing values leave empty columns, so later
        /// columns keep their positions.
        /// </summary>
        private string GetSingelContactInfo(ContactViewModel info)
        {
            System.Text.StringBuilder content = new System.Text.StringBuilder();
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.FirstName))
                    content.Append(CovertSpecialChar(info.FirstName));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.LastName))
                    content.Append(CovertSpecialChar(info.LastName));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.MiddleName))
                    content.Append(CovertSpecialChar(info.MiddleName));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.Company))
                    content.Append(CovertSpecialChar(info.Company));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.Department))
                    content.Append(CovertSpecialChar(info.Department));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.JobTitle))
                    content.Append(CovertSpecialChar(info.JobTitle));
                content.Append(",");
                if (!string.IsNullOrEmpty(info.Notes))
                    content.Append(CovertSpecialChar(info.Notes));
                content.Append(",");
                // Birthdate is nullable; without a value the column is left empty.
                if (info.Birthdate != null)
                    content.Append(CovertSpecialChar(info.Birthdate.Value.ToString("MM-dd-yyyy")));
                content.Append(",");
                // Each multi-valued field is flattened into one column. The joining tokens contain
                // no commas, and commas inside the values are replaced by CovertSpecialChar.
                string tempstr = GetContactValueStr(info.ValueList, ContactContentType.Phone);
                if (!string.IsNullOrEmpty(tempstr))
                    content.Append(CovertSpecialChar(tempstr));
                content.Append(",");

                tempstr = GetContactValueStr(info.ValueList, ContactContentType.Url);
                if (!string.IsNullOrEmpty(tempstr))
                    content.Append(CovertSpecialChar(tempstr));
                content.Append(",");
                tempstr = GetContactValueStr(info.ValueList, ContactContentType.Email);
                if (!string.IsNullOrEmpty(tempstr))
                    content.Append(CovertSpecialChar(tempstr));
                content.Append(",");
                tempstr = GetContactValueStr(info.ValueList, ContactContentType.IM);
                if (!string.IsNullOrEmpty(tempstr))
                    content.Append(CovertSpecialChar(tempstr));
                content.Append(",");
                tempstr = GetContactValueStr(info.ValueList, ContactContentType.Anniversary);
                if (!string.IsNullOrEmpty(tempstr))
                    content.Append(CovertSpecialChar(tempstr));
                content.Append(",");
                tempstr = GetContactValueStr(info.ValueList, ContactContentType.Relation);
                if (!string.IsNullOrEmpty(tempstr))
                    content.Append(CovertSpecialChar(tempstr));
                content.Append(",");
                tempstr = GetContactValueStr(info.ValueList, ContactContentType.Address);
                if (!string.IsNullOrEmpty(tempstr))
                    content.Append(CovertSpecialChar(tempstr));
            }
            return content.ToString();
        }

        /// <summary>
        /// Joins every ValueList entry whose ContentType equals type. Entries are separated by
        /// "&amp;iad;" and the parts of one entry by "&amp;iap;", and the leading "&amp;iad;" added
        /// before the first entry is cut off. A null or empty list, no matching entry, or a type
        /// not handled below gives "".
        /// </summary>
        private string GetContactValueStr(List<ContactValueViewModel> ValueList, ContactContentType type)
        {
            string result = "";
            if (ValueList == null || ValueList.Count <= 0)
                return "";
            IEnumerable<ContactValueViewModel> items;
            switch (type)
            {
                case ContactContentType.Phone:
                case ContactContentType.Url:
                case ContactContentType.Email:
                case ContactContentType.Relation:
                    // Example with two entries labelled "home" and "work" whose values are "1" and
                    // "2": the loop builds "&iad;home&iap;1&iad;work&iap;2", and removing the
                    // first 5 characters gives "home&iap;1&iad;work&iap;2".
                    items = from a in ValueList
                            where a.ContentType == type
                            select a;
                    if (items != null && items.Count() > 0)
                    {
                        foreach (var item in items)
                        {
                            result += "&iad;";
                            result += item.Label;
                            result += "&iap;";
                            result += item.Value;
                        }
                        if (result.StartsWith("&iad;"))
                        {
                            result = result.Remove(0, 5);
                        }
                    }
                    break;
                case ContactContentType.Address:
                    // Each address adds six parts in this order: street, city, postal code, state,
                    // country, country code. Empty parts still keep their "&iap;" separators, so
                    // positions stay fixed.
                    items = from a in ValueList
                            where a.ContentType == type
                            select a;
                    if (items != null && items.Count() > 0)
                    {
                        foreach (var item in items)
                        {
                            result += "&iad;";
                            result += item.Street;
                            result += "&iap;";
                            result += item.City;
                            result += "&iap;";
                            result += item.PostalCode;
                            result += "&iap;";
                            result += item.State;
                            result += "&iap;";
                            result += item.Country;
                            result += "&iap;";
                            result += item.CountryCode;
                        }
                        if (result.StartsWith("&iad;"))
                        {
                            result = result.Remove(0, 5);
                        }
                    }
                    break;
                case ContactContentType.IM:
                    // IM entries put the service name before the label and value.
                    items = from a in ValueList
                            where a.ContentType == type
                            select a;
                    if (items != null && items.Count() > 0)
                    {
                        foreach (var item in items)
                        {
                            result += "&iad;";
                            result += item.Service;
                            result += "&iap;";
                            result += item.Label;
                            result += "&iap;";
                            result += item.Value;
                        }
                        if (result.StartsWith("&iad;"))
                        {
                            result = result.Remove(0, 5);
                        }
                    }
                    break;
                case ContactContentType.Anniversary:
                    // Each anniversary adds its label, then its date as MM-dd-yyyy.
                    items = from a in ValueList
                            where a.ContentType == type
                            select a;
                    if (items != null && items.Count() > 0)
                    {
                        foreach (var item in items)
                        {
                            result += "&iad;";
                            result += item.Label;
                            result += "&iap;";
                            // An anniversary without a date leaves the date part empty.
                            if (item.Date != null)
                                result += item.Date.Value.ToString("MM-dd-yyyy");
                        }
                        if (result.StartsWith("&iad;"))
                        {
                            result = result.Remove(0, 5);
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// The column names and their order must match the row builders above, because rows are
        /// matched to columns by position. A type not listed leaves header unchanged.
        /// </summary>
        private void CreateHeadLine(ScanDataType generate)
        {
            switch (generate)
            {
                case ScanDataType.Note:
                    header = "Title,Date,Content";
                    break;
                case ScanDataType.Calendar:
                case ScanDataType.Reminder:
                    header = "Summary,Description,Location,Url,IsAllday,Start Time,End Time";
                    break;
                case ScanDataType.SafariBookmark:
                case ScanDataType.SafariHistory:
                    header = "Title,Url";
                    break;
                case ScanDataType.Contact:
                    header = "First Name,Last Name,Middle Name,Company,Department,JobTitle,Note,Birthday,Phone,Url,Email,Instant Message,Date,Related Name,Address";
                    break;
            }
        }

        /// <summary>
        /// Commas inside a value become "&amp;iac;" so they do not split the CSV column; a value
        /// with a line break is quoted, its quotes doubled, so the record stays one CSV row; null
        /// or empty values become "".
        /// </summary>
        private string CovertSpecialChar(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                // Commas are replaced before any quoting, so even quoted values contain no literal
                // comma.
                string result = str.Replace(",", "&iac;");
                // Only values with a CR or LF are quoted. A value with quotes but no line break is
                // returned unquoted; "a\"b\nc" becomes "\"a\"\"b\nc\"".
                if (result.Contains("\n") || result.Contains("\r"))
                {
                    result = "\"" + result.Replace("\"", "\"\"") + "\"";
                }
                return result;
            }
            return "";
        }

        /// <summary>
        /// Sets the flag that every item loop and the write loop check before each item. Rows and
        /// counts already produced stay in contentList and the counters.
        /// </summary>
        public override void SetThreadBreak()
        {
            threadBreak = true;
        }
    }
}

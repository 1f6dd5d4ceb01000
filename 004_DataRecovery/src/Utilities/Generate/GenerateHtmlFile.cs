/*
 * Turns recovered phone data that the user has selected into standalone HTML pages, with styling
 * inline, plus copied images and attachments. PrepareData picks the selected items out of the view
 * model and builds the shared head and closing markup once. StartGenerateFiles then fills bodyList
 * and builderList for each page, and SaveGenerateFile writes what has been built. Bookmarks and
 * history become one page that SaveGenerateFile writes at the end. Call history, messages and
 * chats get one file per contact or conversation, written inside the loop, with bodyList and
 * builderList cleared between files. Each page on disk is headList, bodyList, builderList and
 * endList in that order, so the head and end built in PrepareData are reused unchanged by every
 * file of the run.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using DataRecovery.Utilities;
using DataRecovery.DataCenter.DataBaseParse;
using ToolsBag.SysLog;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ContentViewModel;
using BackupProject.DataCenter;
using SqliteDAO.Model.AppDataModel;

#endregion

namespace DataRecovery.Utilities.Generate
{
    /// <summary>
    /// 生成Html文件
    /// </summary>
    public class GenerateHtmlFile : BaseGenerate
    {
        #region Private Field

        /// <summary>
        /// Localized title chosen in PrepareData from the scan type; it appears in the title
        /// element of some heads and in the top banner of every body.
        /// </summary>
        private string _pageTitle = "";

        /// <summary>
        /// Opening markup and inline CSS, built once by the head generator that PrepareData picks;
        /// CommonSaveFileHandler writes it first for every file, so it must not be cleared between
        /// per-contact files.
        /// </summary>
        private List<string> headList = new List<string>();
        /// <summary>
        /// Per-file opening of the body with the banner and, for per-contact pages, the contact or
        /// note heading; the generating loops clear it after each file so the next file starts
        /// fresh.
        /// </summary>
        private List<string> bodyList = new List<string>();
        /// <summary>
        /// Content rows for the page; per-contact loops clear it after each file, while bookmarks
        /// and history build the whole page into it before SaveGenerateFile writes it.
        /// </summary>
        private List<string> builderList = new List<string>();
        /// <summary>
        /// Closing tags and, in bookmark folder mode, the toggle script; built once in PrepareData
        /// together with headList and written last by CommonSaveFileHandler.
        /// </summary>
        private List<string> endList = new List<string>();

        /// <summary>
        /// Items for both the SafariBookmark and SafariHistory sources, filled in PrepareData and
        /// read by the bookmark and history builders.
        /// </summary>
        private List<SafariBookmarkViewModel> selectDatas;
        /// <summary>
        /// Each of these selection lists is filled only by its own branch of PrepareData and stays
        /// null for other sources, so StartGenerateFiles reads only the list for the current
        /// GenerateSource.
        /// </summary>
        private List<SMSContactViewModel> selectSMSDatas;
        private List<SkypeViewModel> selectSkypeDatas;
        private List<WhatsAppViewModel> selectWhatsAppDatas;
        private List<CallHistoryViewModel> selectsCallDatas;
        private List<NoteViewModel> selectNoteDatas;

        /// <summary>
        /// True when the bookmark selection holds at least one folder with a nonzero Key; it
        /// switches both the CSS and the builder between the folder tree layout and the flat list
        /// layout.
        /// </summary>
        private bool _generateParent = false;
        /// <summary>
        /// False for bookmarks, history and notes, true for call history, messages and chats;
        /// SaveGenerateFile writes the single accumulated page and copies template images only
        /// while it is false.
        /// </summary>
        private bool _savefiles = false;

        /// <summary>
        /// Date of the last day header written into the current chat file; null means no header
        /// yet, so the next message starts one. It is reset to null before each chat file.
        /// </summary>
        private DateTime? _cacheTime = null;


        #endregion

        #region Constructor and Init Method

        /// <summary>
        /// All state is passed to the base class; the lists here stay empty until PrepareData runs.
        /// </summary>
        public GenerateHtmlFile(ScanDataType generate, GenerateEnum generateType, ViewModelBase vmBase, string dir)
            : base(generate, generateType, vmBase, dir) { }
        #endregion

        #region Prepare Data Handler
        /// <summary>
        /// 获取准备工作
        /// </summary>
        protected override Boolean PrepareData()
        {
            // Returns false, with a log line, when there is no view model, when the output type is
            // not Html, or when the selection for the source is empty. Otherwise it stores the
            // selection, sets CurrName and the page title, and builds the head and end lists for
            // later use.
            LogMessager.WriteInfo("Generate Html File PrepareData");
            // The later is-checks cannot match a null object, so this is the only guard needed
            // before the type dispatch.
            if (ViewModelObject == null)
            {
                LogMessager.WriteInfo("view model object is null.");
                return false;
            }
            // The same base class serves other output formats, so an instance created for another
            // type declines here before doing any work.
            if (GenerateType != GenerateEnum.Html)
            {
                LogMessager.WriteInfo("generate type not html.");
                return false;
            }

            // Holds the localized title; each branch appends exactly one resource value and then
            // copies it into _pageTitle.
            var sbTitle = new StringBuilder();
            switch (this.GenerateSource)
            {
                // Bookmarks and history share the same item type and collection code, and differ
                // only in title resource and later builder.
                case ScanDataType.SafariBookmark:
                case ScanDataType.SafariHistory:
                    #region Safari Bookmark and Safari History
                    if (ViewModelObject != null)
                    {
                        // A detail view supplies only the items the user ticked, while a
                        // DataTypeModel supplies its whole DataDetailList, filtered here to
                        // bookmark items so that other element types are ignored.
                        if (ViewModelObject is SafariBookmarkDetailViewModel)
                        {
                            var dataVM = ViewModelObject as SafariBookmarkDetailViewModel;
                            this.selectDatas = dataVM.GetSelectedItems();
                        }
                        else if (ViewModelObject is DataTypeModel)
                        {
                            this.selectDatas = new List<SafariBookmarkViewModel>();
                            var dataTypeVM = ViewModelObject as DataTypeModel;
                            // Children of any other type are skipped, so a list holding only
                            // foreign types ends with an empty selection and the check below
                            // returns false.
                            foreach (var child in dataTypeVM.DataDetailList)
                            {
                                if (child is SafariBookmarkViewModel)
                                {
                                    var msg = child as SafariBookmarkViewModel;
                                    if (msg != null)
                                    {
                                        this.selectDatas.Add(msg);
                                    }
                                }
                            }
                        }
                    }
                    // selectDatas stays null when ViewModelObject is neither of the two expected
                    // shapes, so null and empty both end preparation here.
                    if (selectDatas == null || selectDatas.Count == 0)
                    {
                        LogMessager.WriteInfo("Bookmark or History data is null");
                        return false;
                    }
                    // Folders with Key 0 are not counted. For example, a selection of one folder
                    // with Key 0 and three plain links gives a count of 0, so the flat list layout
                    // is used.
                    int count = selectDatas.Count(s => s.IsFolder == true && s.Key != 0);
                    if (count > 0)
                    {
                        this._generateParent = true;
                    }
                    else
                    {
                        this._generateParent = false;
                    }
                    // History and bookmarks differ only in which resource key supplies CurrName
                    // and the title.
                    if (this.GenerateSource == ScanDataType.SafariHistory)
                    {
                        this.CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_9");
                        sbTitle.Append(LanguageResManager.GetResourceValue("text_ScanTypeButton_id_9"));
                    }
                    else
                    {
                        this.CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_8");
                        sbTitle.Append(LanguageResManager.GetResourceValue("text_ScanTypeButton_id_8"));
                    }
                    _pageTitle = sbTitle.ToString();
                    // Bookmarks and history are written as a single page by SaveGenerateFile, not
                    // one file per item.
                    this._savefiles = false;
                    // The head and end depend on _generateParent, so that flag has to be set
                    // before these calls. The body opener is built here once because this source
                    // produces just one page.
                    GenerateBookmarkOrHistoryHeadHtml(_pageTitle);
                    GenerateBookmarkOrHistoryBodyHtml(_pageTitle);
                    GenerateBookmarkOrHistoryEndHtml();
                    #endregion
                    break;
                case ScanDataType.CallHistory:
                    #region Call history
                    // Same two view model shapes as for bookmarks; detail views give the ticked
                    // rows, DataTypeModel gives every call record in its list.
                    if (ViewModelObject != null)
                    {
                        if (ViewModelObject is CallHistoryDetailViewModel)
                        {
                            var dataVM = ViewModelObject as CallHistoryDetailViewModel;
                            this.selectsCallDatas = dataVM.GetSelectedItems();
                        }
                        else if (ViewModelObject is DataTypeModel)
                        {
                            this.selectsCallDatas = new List<CallHistoryViewModel>();
                            var dataTypeVM = ViewModelObject as DataTypeModel;
                            foreach (var child in dataTypeVM.DataDetailList)
                            {
                                if (child is CallHistoryViewModel)
                                {
                                    var msg = child as CallHistoryViewModel;
                                    if (msg != null)
                                    {
                                        this.selectsCallDatas.Add(msg);
                                    }
                                }
                            }
                        }
                    }
                    // An empty selection stops generation before any file path is requested.
                    if (selectsCallDatas == null || selectsCallDatas.Count == 0)
                    {
                        LogMessager.WriteInfo("call history source data is null.");
                        return false;
                    }
                    this.CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_2");
                    sbTitle.Append(LanguageResManager.GetResourceValue("text_ScanTypeButton_id_2"));
                    _pageTitle = sbTitle.ToString();
                    // Call history writes one file per contact inside StartGenerateFiles, so
                    // SaveGenerateFile must skip its single-page write.
                    this._savefiles = true;
                    // The body is left out here because each contact's body carries its own name
                    // and is built per group in StartGenerateFiles.
                    GenerateCallHistoryHeadHtml(_pageTitle);
                    GenerateCallHistoryEndHtml();
                    #endregion
                    break;
                case ScanDataType.Message:
                    #region Message
                    if (ViewModelObject != null)
                    {
                        // Selection is by conversation (SMSContactViewModel); the messages of each
                        // conversation are fetched later through GetMessages.
                        if (ViewModelObject is SMSDetailViewModel)
                        {
                            var dataVM = ViewModelObject as SMSDetailViewModel;
                            this.selectSMSDatas = dataVM.GetSelectedItems();
                        }
                        else if (ViewModelObject is DataTypeModel)
                        {
                            this.selectSMSDatas = new List<SMSContactViewModel>();
                            var dataTypeVM = ViewModelObject as DataTypeModel;
                            foreach (var child in dataTypeVM.DataDetailList)
                            {
                                if (child is SMSContactViewModel)
                                {
                                    var msg = child as SMSContactViewModel;
                                    if (msg != null)
                                    {
                                        this.selectSMSDatas.Add(msg);
                                    }
                                }
                            }
                        }
                    }
                    if (selectSMSDatas == null || selectSMSDatas.Count == 0)
                    {
                        LogMessager.WriteInfo("message source data is null.");
                        return false;
                    }

                    this.CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_3");
                    sbTitle.Append(LanguageResManager.GetResourceValue("text_ScanTypeButton_id_3"));
                    _pageTitle = sbTitle.ToString();
                    // One file per conversation, so the single-page save in SaveGenerateFile is
                    // switched off.
                    this._savefiles = true;
                    // Only head and end are built now; the body with the contact heading is added
                    // per conversation during generation.
                    GenerateMessageHeadHtml(_pageTitle);
                    GenerateMessageEndHtml();
                    #endregion
                    break;
                case ScanDataType.Note:
                    #region Note
                    if (ViewModelObject != null)
                    {
                        // Note selection follows the same two-shape pattern, giving one
                        // NoteViewModel per note.
                        if (ViewModelObject is NoteDetailViewModel)
                        {
                            var dataVM = ViewModelObject as NoteDetailViewModel;
                            this.selectNoteDatas = dataVM.GetSelectedItems();
                        }
                        else if (ViewModelObject is DataTypeModel)
                        {
                            this.selectNoteDatas = new List<NoteViewModel>();
                            var dataTypeVM = ViewModelObject as DataTypeModel;
                            foreach (var child in dataTypeVM.DataDetailList)
                            {
                                if (child is NoteViewModel)
                                {
                                    var msg = child as NoteViewModel;
                                    if (msg != null)
                                    {
                                        this.selectNoteDatas.Add(msg);
                                    }
                                }
                            }
                        }
                    }
                    if (selectNoteDatas == null || selectNoteDatas.Count == 0)
                    {
                        LogMessager.WriteInfo("note source data is null.");
                        return false;
                    }
                    // Notes keep _savefiles false even though StartGenerateFiles also writes one
                    // file per note.
                    this._savefiles = false;
                    this.CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_7");
                    sbTitle.Append(LanguageResManager.GetResourceValue("text_ScanTypeButton_id_7"));
                    _pageTitle = sbTitle.ToString();
                    GenerateNoteHeadHtml(_pageTitle);//只有Note
                    // Notes reuse the call-history closing markup, which closes the cont and wrap
                    // divs and then the body and html tags in one string.
                    GenerateCallHistoryEndHtml();
                    #endregion
                    break;
                case ScanDataType.WhatsApp:
                    #region WhatsApp
                    if (ViewModelObject != null)
                    {
                        // Chat selection yields one WhatsAppViewModel per conversation; its
                        // messages are loaded later through GetChatSession.
                        if (ViewModelObject is WhatsAppDetailViewModel)
                        {
                            var dataVM = ViewModelObject as WhatsAppDetailViewModel;
                            this.selectWhatsAppDatas = dataVM.GetSelectedItems();
                        }
                        else if (ViewModelObject is DataTypeModel)
                        {
                            this.selectWhatsAppDatas = new List<WhatsAppViewModel>();
                            var dataTypeVM = ViewModelObject as DataTypeModel;
                            foreach (var child in dataTypeVM.DataDetailList)
                            {
                                if (child is WhatsAppViewModel)
                                {
                                    var msg = child as WhatsAppViewModel;
                                    if (msg != null)
                                    {
                                        this.selectWhatsAppDatas.Add(msg);
                                    }
                                }
                            }
                        }
                    }
                    if (selectWhatsAppDatas == null || selectWhatsAppDatas.Count == 0)
                    {
                        LogMessager.WriteInfo("whatsApp message source data is null.");
                        return false;
                    }
                    this.CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_24");
                    sbTitle.Append(LanguageResManager.GetResourceValue("text_ScanTypeButton_id_24"));
                    _pageTitle = sbTitle.ToString();
                    // One file per chat, written inside StartGenerateFiles.
                    this._savefiles = true;
                    // The chat end closes three divs and then body and html, so each chat page
                    // depends on this exact nesting of the body and content rows.
                    GenerateWhatAppsHeadHtml(_pageTitle);
                    GenerateWhatAppsEndHtml();
                    #endregion
                    break;
                case ScanDataType.Skype:
                   #region Skype
                    if (ViewModelObject != null)
                    {
                        // For Skype the two shapes differ in level: a detail view returns
                        // conversations directly, while a DataTypeModel holds users whose ConList
                        // conversations are flattened into a single list here.
                        if (ViewModelObject is SkypeDetailViewModel)
                        {
                            var dataVM = ViewModelObject as SkypeDetailViewModel;
                            this.selectSkypeDatas = dataVM.GetSelectedItems();
                        }
                        else if (ViewModelObject is DataTypeModel)
                        {
                            this.selectSkypeDatas = new List<SkypeViewModel>();
                            var dataTypeVM = ViewModelObject as DataTypeModel;
                            foreach (var child in dataTypeVM.DataDetailList)
                            {
                                if (child is SkypeUserViewModel)
                                {
                                    var userVM = child as SkypeUserViewModel;
                                    // Users without conversations add nothing, so a list made up
                                    // only of such users leaves the selection empty and
                                    // preparation fails below.
                                    if (userVM.ConList != null && userVM.ConList.Count > 0)
                                    {
                                        this.selectSkypeDatas.AddRange(userVM.ConList);
                                    }
                                }
                            }
                        }
                    }
                    if (selectSkypeDatas == null || selectSkypeDatas.Count == 0)
                    {
                        LogMessager.WriteInfo("skype source data is null.");
                        return false;
                    }
                    this.CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_26");
                    sbTitle.Append(LanguageResManager.GetResourceValue("text_ScanTypeButton_id_26"));
                    _pageTitle = sbTitle.ToString();
                    this._savefiles = true;
                    // Skype pages use their own head, whose image URLs point one folder up, but
                    // share the chat closing markup.
                    GenerateSkypeHeadHtml(_pageTitle);
                    GenerateWhatAppsEndHtml();
                    #endregion
                    break;
                // These sources and any value not listed fall through without building anything
                // and still return true.
                case ScanDataType.VoiceMail:
                    break;
                case ScanDataType.Calendar:
                    break;
                case ScanDataType.Reminder:
                    break;
                case ScanDataType.WhatsAppAttachment:
                    break;
            }
            // Reached only after a branch finished or for a source with no branch; every failing
            // check above has already returned false.
            return true;
        }

        #endregion

        #region Generate Html Files


        /// <summary>
        /// Produces the content for each selected item and, for per-contact sources, writes each
        /// file as it goes. It reads the selection lists without null checks, so PrepareData must
        /// have succeeded first. It returns false when a save path cannot be obtained for bookmarks
        /// or history, or when a break was requested.
        /// </summary>
        protected override Boolean StartGenerateFiles()
        {
            // Passed to GetSaveFilePath as true until the first file of the run is set up; the
            // per-contact branches also use it to copy the shared template images only once.
            bool isClear = true;
            // Overall result; it turns false only on a bookmark or history path failure or a
            // thread break, because single-item failures are counted in failedItem instead.
            bool isRes = true;
            // Result of the current item, reported through OnProgressSingleEvent after each
            // iteration.
            bool isAdd = false;
            switch (this.GenerateSource)
            {
                case ScanDataType.SafariBookmark:
                case ScanDataType.SafariHistory:
                    // Bookmarks and history need one path for the whole page; the content is only
                    // built into builderList here and is written later by SaveGenerateFile.
                    if (!GetSaveFilePath())
                    {
                        LogMessager.WriteInfo("Get Generate Save File Path Is Error.");
                        isRes = false;
                    }
                    else
                    {
                        //Get String Data
                        if (GenerateSource == ScanDataType.SafariBookmark)
                        {
                            CreateBookmarkBuilderList();
                        }
                        else
                        {
                            CreateSafariHistoryBuilderList();
                        }
                        // The builders stop early on a break and set skipedItem themselves, so
                        // only the result flag is set here.
                        if (threadBreak)
                            isRes = false;
                    }
                    break;
                case ScanDataType.CallHistory:
                    // Groups call records by contact Name, so each distinct name becomes one file.
                    // For example, five calls spread over two names give totalItem 2 and two
                    // files.
                    var group = from s in selectsCallDatas group s by s.Name;
                    totalItem = group.Count();
                    currentItem = 0;
                    foreach (var group1 in group)
                    {
                        // A break stops before the next group starts, so the group already written
                        // stays on disk.
                        if (threadBreak)
                            break;
                        currentItem++;
                        string filName = "";
                        filName = CommonTool.CorrectFileName(group1.Key);
                        // An empty or null key gives the file name Unkown; otherwise the raw key
                        // is used as the name passed to GetSaveFilePath.
                        if (string.IsNullOrEmpty(group1.Key))
                        {
                            filName = "Unkown";
                        }
                        else
                        {
                            filName = group1.Key;
                        }
                        // isClear becomes false only once a path has been obtained, so if the
                        // first group fails, the next group still asks with true.
                        if (GetSaveFilePath(filName, isClear))
                        {
                            isClear = false;
                            // Body, then rows, then save: CommonSaveFileHandler writes whatever is
                            // in the lists at that moment, so both must be filled before it runs.
                            GenerateCallHistoryBodyHtml(group1.Key);
                            GenerateCallHistoryBuilderList(group1);
                            // successitem is raised per call record inside
                            // GenerateCallHistoryBuilderList, not per file.
                            CommonSaveFileHandler();
                            //Clear List Data
                            bodyList.Clear();
                            // Head and end stay in place because every contact file reuses them.
                            builderList.Clear();
                            isAdd = true;
                        }
                        else
                        {
                            isAdd = false;
                            // A failed path counts every call of that contact as failed, matching
                            // the per-record success count.
                            failedItem += group1.Count();
                            LogMessager.WriteInfo("Get Save File Path Is Failed - Call Histroy.");
                        }
                        if (totalItem != 0)
                        {
                            // Integer percentage: with 3 groups the values after each one are 33,
                            // 66 and 100. The guard above avoids a division by zero.
                            OnProgressValue(currentItem * 100 / totalItem);
                        }
                        // Reports the source name and how many items out of the total are done,
                        // after every item whether it succeeded or not.
                        OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                        OnProgressSingleEvent(isAdd);
                    }
                    if (threadBreak)
                    {
                        // Items never reached are counted as skipped: for example 10 groups, 4
                        // succeeded and 1 failed give 5 skipped.
                        this.skipedItem = totalItem - this.successitem - this.failedItem;
                        isRes = false;
                    }
                    break;
                case ScanDataType.Message:
                    currentItem = 0;
                    // One file per conversation; totalItem counts conversations, not messages.
                    totalItem = selectSMSDatas.Count();
                    LogMessager.WriteInfo("Start Generate Message Html Files");
                    foreach (SMSContactViewModel smsItemVM in this.selectSMSDatas)
                    {
                        if (threadBreak)
                            break;
                        // Conversations with no SMSName use the PhoneNumber as their file name and
                        // heading.
                        string sfileName = string.IsNullOrEmpty(smsItemVM.SMSName) ? smsItemVM.PhoneNumber : smsItemVM.SMSName;
                        currentItem += 1;
                        if (GetSaveFilePath(sfileName, isClear))
                        {
                            try
                            {
                                GenerateMessageBodyHtml(_pageTitle, sfileName);
                                // GenerateMessageContentHtml returns false when the conversation
                                // has no message list; then nothing is written, yet the item is
                                // still counted as a success below.
                                if (GenerateMessageContentHtml(smsItemVM))
                                {
                                    CommonSaveFileHandler();
                                }
                                // The shared bubble images are copied next to the first file only;
                                // later files in the same folder reuse them.
                                if (isClear)
                                {
                                    CopyHtmlTempleteImage();
                                }
                                //Clear List Data
                                bodyList.Clear();
                                builderList.Clear();
                                this.successitem += 1;
                                isAdd = true;
                                // isClear turns false only after a fully successful item, so an
                                // exception on the first item leaves it true for the next.
                                isClear = false;
                            }
                            catch (Exception ex)
                            {
                                // Any exception, including one from an attachment or image copy,
                                // marks just this conversation as failed and lets the loop go on.
                                LogMessager.WriteInfo("generate html file failed. IOException" + ex.ToString());
                                isAdd = false;
                                failedItem += 1;
                            }
                        }
                        else
                        {
                            isAdd = false;
                            failedItem += 1;
                            LogMessager.WriteInfo("Get Save File Path Is Failed - Message.");
                        }

                        if (totalItem != 0)
                        {
                            OnProgressValue(currentItem * 100 / totalItem);
                        }
                        OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                        this.OnProgressSingleEvent(isAdd);
                    }
                    if (threadBreak)
                    {
                        this.skipedItem = totalItem - this.successitem - this.failedItem;
                        isRes = false;
                    }
                    LogMessager.WriteInfo("End Generate Message Html Files");
                    break;
                case ScanDataType.WhatsApp:
                    currentItem = 0;
                    // One file per chat conversation, named after ChatNames.
                    totalItem = selectWhatsAppDatas.Count();
                    LogMessager.WriteInfo("Start Generate WhatsApp Html Files");
                    foreach (WhatsAppViewModel whatsAppItemVM in this.selectWhatsAppDatas)
                    {
                        if (threadBreak)
                            break;
                        string sfileName = whatsAppItemVM.ChatNames;
                        currentItem += 1;
                        if (GetSaveFilePath(sfileName, isClear))
                        {
                            try
                            {
                                // Reset so that every chat file starts with its own day header
                                // instead of continuing from the previous chat's date.
                                this._cacheTime = null;
                                // Chats reuse the message body opener: banner plus a heading with
                                // the chat name.
                                GenerateWhatAppsBodyHtml(_pageTitle, sfileName);
                                // When the chat has no messages, nothing is saved but the item
                                // still counts as a success.
                                if (GenerateWhatAppsContentHtml(whatsAppItemVM)) CommonSaveFileHandler();
                                if (isClear)
                                {
                                    CopyHtmlTempleteImage();
                                }
                                //Clear List Data
                                bodyList.Clear();
                                builderList.Clear();
                                this.successitem += 1;
                                isAdd = true;
                                isClear = false; //第一次创建文件后将isclear值设置为false
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("generate html file failed. IOException" + ex.ToString());
                                isAdd = false;
                                failedItem += 1;
                            }
                        }
                        else
                        {
                            isAdd = false;
                            failedItem += 1;
                            LogMessager.WriteInfo("Get Save File Path Is Failed - Message.");
                        }

                        if (totalItem != 0)
                        {
                            OnProgressValue(currentItem * 100 / totalItem);
                        }
                        OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                        this.OnProgressSingleEvent(isAdd);
                    }
                    if (threadBreak)
                    {
                        this.skipedItem = totalItem - this.successitem - this.failedItem;
                        isRes = false;
                    }
                    break;
                case ScanDataType.Skype:
                    currentItem = 0;
                    totalItem = selectSkypeDatas.Count();
                    LogMessager.WriteInfo("Start Generate SkypeApp Html Files");
                    // Flag kept on the base class for the Skype run; its effect is not visible in
                    // this class.
                    this.IsGenerateSkype = true;//如果是SKype则，设置是Skype
                    foreach (SkypeViewModel skypeAppItemVM in this.selectSkypeDatas)
                    {
                        if (threadBreak)
                            break;
                        currentItem += 1;
                        // AccountName is set per conversation before the path is requested, so
                        // GetSaveFilePath sees the account of the current item.
                        AccountName = skypeAppItemVM.SkypeName;
                        // A true result with an empty SavePath is treated as a failure, so
                        // CommonSaveFileHandler is never called with an empty path here.
                        if (GetSaveFilePath(skypeAppItemVM.Displayname, isClear) && (!string.IsNullOrEmpty(this.SavePath)))
                        {
                            try
                            {
                                // Each conversation file starts with a fresh day header, the same
                                // way as for chats.
                                this._cacheTime = null;
                                // Skype pages reuse the chat body opener, with Displayname as the
                                // heading.
                                GenerateWhatAppsBodyHtml(_pageTitle, skypeAppItemVM.Displayname);
                                if (GenerateSkypeAppsContentHtml(skypeAppItemVM)) CommonSaveFileHandler();
                                if (isClear)
                                {
                                    CopyHtmlTempleteImage();
                                }
                                //Clear List Data
                                bodyList.Clear();
                                builderList.Clear();
                                this.successitem += 1;
                                isAdd = true;
                                isClear = false;
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("generate html file failed. IOException" + ex.ToString());
                                isAdd = false;
                                failedItem += 1;
                            }
                        }
                        else
                        {
                            isAdd = false;
                            failedItem += 1;
                            LogMessager.WriteInfo("Get Save File Path Is Failed - Message.");
                        }

                        if (totalItem != 0)
                        {
                            OnProgressValue(currentItem * 100 / totalItem);
                        }
                        OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                        this.OnProgressSingleEvent(isAdd);
                    }
                    if (threadBreak)
                    {
                        this.skipedItem = totalItem - this.successitem - this.failedItem;
                        isRes = false;
                    }
                    break;
                case ScanDataType.Note:
                    // Notes produce one file per note.
                    totalItem = selectNoteDatas.Count();
                    currentItem = 0;
                    foreach (NoteViewModel noteItemVM in this.selectNoteDatas)
                    {
                        if (threadBreak)
                            break;
                        string filName = "";
                        string time = "";
                        // File name rule: the title if present, otherwise the first 20 characters
                        // of the content. For example, a 30-character untitled note yields its
                        // first 20 characters.
                        if (string.IsNullOrEmpty(noteItemVM.Title))
                        {
                            if (!string.IsNullOrEmpty(noteItemVM.Content) && noteItemVM.Content.Length > 20)
                            {
                                filName = noteItemVM.Content.Substring(0, 20);
                            }
                            else
                            {
                                filName = noteItemVM.Content;
                            }
                        }
                        else
                        {
                            filName = noteItemVM.Title;
                        }
                        // Removes path-illegal and control characters; a name made only of such
                        // characters ends up empty.
                        filName = CorrectFileName(filName);

                        //判断是否为空
                        if (string.IsNullOrEmpty(filName))
                        {
                            // An empty name falls back to the current local time, such as a
                            // 14-digit yyyyMMddHHmmss string.
                            DateTime currTime = DateTime.Now;
                            filName = currTime.ToString("yyyyMMddHHmmss");
                        }
                        //判断是否还过长，同时做限制
                        if (filName.Length > 26)
                        {
                            // Names are capped at 26 characters; a 40-character title keeps only
                            // its first 26.
                            filName = filName.Substring(0, 26);
                        }
                        currentItem += 1;
                        if (GetSaveFilePath(filName, isClear))
                        {
                            try
                            {
                                // A note without ModifyDate shows an empty time in the header; the
                                // catch also turns a formatting failure into an empty string.
                                time = noteItemVM.ModifyDate.HasValue ? noteItemVM.ModifyDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : "";
                            }
                            catch
                            {
                                time = "";
                            }
                            try
                            {
                                // The body carries the note name and modify time, then the content
                                // is added and the file written.
                                GenerateNoteBodyHtml(_pageTitle, filName, time);
                                if (GenerateNoteContentHtml(noteItemVM))
                                {
                                    CommonSaveFileHandler();
                                }
                                // Counted as a success even when nothing was written, because
                                // GenerateNoteContentHtml returns true regardless.
                                this.successitem += 1;
                                isAdd = true;
                            }
                            catch (Exception ex)
                            {
                                isAdd = false;
                                failedItem += 1;
                                LogMessager.WriteInfo("generate html file fail" + ex.ToString());
                            }
                        }
                        else
                        {
                            isAdd = false;
                            failedItem += 1;
                            LogMessager.WriteInfo("Get Save File Path Is Failed - Note.");
                        }
                        //Clear List Data
                        bodyList.Clear();
                        builderList.Clear();
                        // Unlike the chat branches, notes clear the lists and isClear after every
                        // iteration, failed or not, and never copy template images in the loop.
                        isClear = false;
                        if (totalItem != 0)
                        {
                            OnProgressValue(currentItem * 100 / totalItem);
                        }
                        OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                        OnProgressSingleEvent(isAdd);
                    }
                    if (threadBreak)
                    {
                        this.skipedItem = totalItem - this.successitem - this.failedItem;
                        isRes = false;
                    }
                    break;
                case ScanDataType.VoiceMail:
                    break;
                case ScanDataType.Calendar:
                    break;
                case ScanDataType.Reminder:
                    break;
                case ScanDataType.WhatsAppAttachment:
                    break;
            }

            // False only for a bookmark or history path failure or a requested break; per-item
            // failures in the other branches still return true.
            return isRes;
        }

        /// <summary>
        /// Writes the single accumulated page for sources whose _savefiles is false, copies the
        /// template images beside it and then releases the lists. Per-contact sources have already
        /// written their files, so nothing happens for them.
        /// </summary>
        protected override void SaveGenerateFile()
        {
            if (!this._savefiles)
            {
                CommonSaveFileHandler();
                CopyHtmlTempleteImage();//copy share Images
                CleanGenerateData();
            }
        }

        #endregion


        #region Private Method

        /// <summary>
        /// 公共的保存方法
        /// </summary>
        private void CommonSaveFileHandler()
        {
            // Writes the four lists to SavePath in head, body, builder, end order, each entry as
            // its own line. If the file cannot be created, for any reason, it returns without
            // writing and without reporting.
            FileStream fs = null;
            try
            {
                // CreateNew fails when the file already exists, so an existing file is never
                // overwritten; that failure ends up in the silent return below.
                fs = new FileStream(this.SavePath, FileMode.CreateNew, FileAccess.ReadWrite);
            }
            catch
            {
                fs = null;
            }
            if (fs == null)
            {
                return;
            }
            // A StreamWriter built on a stream without an encoding writes UTF-8 without a byte
            // order mark, which matches the utf-8 meta tag in every head.
            StreamWriter sw = new StreamWriter(fs);
            // Order matters: head and end are shared for the whole run while body and builder hold
            // the current page, and together they form one complete document.
            foreach (string headStr in this.headList)
            {
                sw.WriteLine(headStr);
            }
            foreach (string bodyStr in this.bodyList)
            {
                sw.WriteLine(bodyStr);
            }
            foreach (string builderStr in this.builderList)
            {
                sw.WriteLine(builderStr);
            }
            foreach (string endStr in this.endList)
            {
                sw.WriteLine(endStr);
            }
            //End Whites
            sw.Close();
            //resovle unable to access file error
            fs.Close();
        }
        /// <summary>
        /// 公共拷贝关联的图片
        /// </summary>
        private void CopyHtmlTempleteImage()
        {
            // Copies the template images for the current source from the htmltemp folder next to
            // the executable into an img folder beside the output. Sources without a mapping copy
            // nothing.
            string rootDir = CommonTool.GetStartupPath();
            string imgDir = Path.Combine(rootDir, "htmltemp");
            // If htmltemp is missing, imgDir keeps the htmltemp path and the existence check below
            // fails because no per-source subfolder was appended.
            if (Directory.Exists(imgDir))
            {
                // Message, WhatsApp and Skype share the message bubble images; SafariBookmark has
                // its own folder icons. SafariHistory, CallHistory and Note fall to the default
                // and copy nothing.
                switch (this.GenerateSource)
                {
                    case ScanDataType.SafariBookmark:
                        imgDir = Path.Combine(imgDir, "bookmark");
                        break;
                    case ScanDataType.Message:
                        imgDir = Path.Combine(imgDir, "message");
                        break;
                    case ScanDataType.WhatsApp:
                        imgDir = Path.Combine(imgDir, "message");
                        break;
                    case ScanDataType.Skype:
                        imgDir = Path.Combine(imgDir, "message"); 
                        break;
                    default:
                        imgDir = "";
                        break;
                }
            }
            // The source folder needs an img subfolder; Directory.GetFiles throws if that
            // subfolder is missing.
            if (!string.IsNullOrEmpty(imgDir) && Directory.Exists(imgDir))
            {
                imgDir = Path.Combine(imgDir, "img");
                // Target is img under folderPath, the same folder the relative url(img/...)
                // references in the CSS resolve against.
                string targetImgDir = Path.Combine(folderPath, "img");
                if (!Directory.Exists(targetImgDir))
                {
                    Directory.CreateDirectory(targetImgDir);
                }
                string[] imgfiles = System.IO.Directory.GetFiles(imgDir);
                string savefileName = "";
                string fileName = "";
                foreach (string imgFile in imgfiles)
                {
                    fileName = System.IO.Path.GetFileName(imgFile);
                    savefileName = System.IO.Path.Combine(targetImgDir, fileName);
                    if (System.IO.File.Exists(imgFile))
                    {
                        FileInfo file = new FileInfo(imgFile);
                        // CopyTo without the overwrite flag throws when the image is already
                        // there, so this must run once per output folder; callers use isClear to
                        // arrange that.
                        file.CopyTo(savefileName);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the page lists after the single-page write so the large strings can be released,
        /// then asks the garbage collector to run.
        /// </summary>
        private void CleanGenerateData()
        {
            headList.Clear();
            builderList.Clear();
            endList.Clear();
            headList.Clear();
            GC.Collect();
        }
        #endregion

        #region Generate Bookmark Or History Html

        /// <summary>
        /// 创建书签Bookmark和History的Head html
        /// </summary>
        /// <param name="pagetitle"></param>
        private void GenerateBookmarkOrHistoryHeadHtml(string pagetitle)
        {
            //head
            headList.Add("<!DOCTYPE html><html>");
            // The page title is inserted into the title element without HTML encoding.
            headList.Add(string.Format("<head><meta charset=\"utf-8\" /><title>{0}</title>", pagetitle));
            headList.Add("<style type=\"text/css\">");
            headList.Add(
                "*{margin: 0;padding: 0; font:normal 12px \"Lucida Sans Unicode\", \"Lucida Grande\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add(".wrap{ width: 700px; margin: 0 auto;}");
            headList.Add(
                ".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            // Folder mode adds tree styles with folder and file icons from img; the flat mode
            // styles a dated list of links.
            if (this._generateParent)
            {
                //Bookmark
                headList.Add(".cont{ background: #fff;padding: 10px 18px 0 18px;}");
                headList.Add(".cont p a{ text-decoration:none;}");
                headList.Add(".cont p a:hover{ text-decoration: underline; color: #3DC79C;}");
                //文件夹子subsidiary
                headList.Add(".cont_block{padding: 5px 0 0 0; cursor:pointer;}");
                // folder2.png is the closed-folder icon; the script at the end switches to
                // folder.png when a folder opens.
                headList.Add(".fileder{ background: url(img/folder2.png) 0 5px no-repeat; line-height: 24px; padding: 0 0 0 48px;}");
                headList.Add(".li_p{background: url(img/folder2.png) 0 5px no-repeat; line-height: 24px; padding: 0 0 0 48px; margin: -15px 0 0 -46px;}");
                // Folder contents start hidden and the script shows them on click, so without the
                // script every folder would stay collapsed.
                headList.Add(".cont_block_ul{ margin: 0 0 0 54px; display: none;}");
                headList.Add(".cont_block_ul_block{margin: 0 0 0 5px; display: none;}");
                headList.Add("#show{ display: block;}");
                //文件 List
                headList.Add(".cont_block ul li { list-style:none; background: url(img/file.png) 0 3px no-repeat; padding: 0 0 0 25px; margin: 6px 0 8px 0;}");
                headList.Add(".cont_block ul li a{ text-decoration: none;}");
                headList.Add(".cont_block ul li a:hover{ text-decoration: underline; color: #3DC79C;}");
                headList.Add(".file{ background: url(img/file.png) 20px 5px no-repeat; line-height: 24px; padding: 0 0 0 48px;}");
                 headList.Add(".list_fileder{background-image: url() !important;}");
            }
            else
            {
                //History
                headList.Add(".cont{ background: #fff;}");
                // Flat and history layout: each group is a cont_block with a date bar and a plain
                // list of title and link pairs.
                headList.Add(".cont_block{padding:10px  0;}");
                headList.Add(
                    ".date{width: 640px; height: 32px; color: #3dc79c; font-size: 12px; font-weight: 12px; line-height: 32px; background: #f6f6f6; padding: 0 18px;}");
                headList.Add(".cont_block ul{ padding:  0 18px; list-style: none;}");
                headList.Add(".cont_block  li{ border-bottom: 1px solid #f4f4f4; padding: 10px 0;}");
                headList.Add(".cont_block  li span{ display: block;   color: #000;}");
                headList.Add(".cont_block  li a{color: #a3a3a3; text-decoration: none;}");
                headList.Add(".cont_block  li a:hover{ color: #3dc79c;}");
            }
            headList.Add("</style></head>");
        }
        /// <summary>
        /// 创建书签Bookmark和History的Body html
        /// </summary>
        /// <param name="pagetitle"></param>
        private void GenerateBookmarkOrHistoryBodyHtml(string pagetitle)
        {
            // Opens body, wrap and cont; the builder rows go inside cont.
            bodyList.Add("<body>");
            bodyList.Add("<div class=\"wrap\">");
            bodyList.Add(string.Format("<div class=\"top\">{0}</div>", pagetitle));
            bodyList.Add("<div class=\"cont\">");

        }
        /// <summary>
        /// 创建书签Bookmark和History的End html
        /// </summary>
        private void GenerateBookmarkOrHistoryEndHtml()
        {
            // Closes the containers opened by the body and the builder output.
            endList.Add("</div>");
            endList.Add("</div>");
            endList.Add("</div>");
            // The toggle script and the closing body and html tags are added only in folder mode.
            if (this._generateParent)
            {
                endList.Add("<script type=\"text/javascript\">");
                // getClass falls back to scanning all elements with the tag name and checking
                // their class list when getElementsByClassName is not available.
                endList.Add("function getClass(tagName, classStr)");
                endList.Add("{ ");
                endList.Add("if (document.getElementsByClassName) ");
                endList.Add("{");
                endList.Add("return document.getElementsByClassName(classStr)");
                endList.Add("}else{");
                endList.Add("var nodes = document.getElementsByTagName(tagName),");
                endList.Add("ret = []");
                endList.Add(" for (var i = 0; i < nodes.length; i++)");
                endList.Add(" {");
                endList.Add(" if (hasClass(nodes[i], classStr))");
                endList.Add(" {");
                endList.Add("     \tret.push(nodes[i]);");
                endList.Add("  }");
                endList.Add(" }");
                endList.Add(" return ret;");
                endList.Add(" }");
                endList.Add("}");
                endList.Add("function hasClass(tagStr, classStr) {");
                // Splits className on whitespace so that an element with class "fileder tree"
                // matches a search for tree.
                endList.Add("var arr = tagStr.className.split(/\\s+/);");
                endList.Add("for (var i = 0; i < arr.length; i++) {");
                endList.Add("  if (arr[i] == classStr) {");
                endList.Add("  return true;");
                endList.Add("  }");
                endList.Add("}");
                endList.Add(" return false;");
                endList.Add(" }");
                // On load, the first element with id show is opened: its icon switches to the open
                // folder and its sibling list, children[1] of the parent, is displayed.
                endList.Add("window.onload = function() {");
                endList.Add("var show = document.getElementById(\"show\");");
                endList.Add("show.style.background = \"url(img/folder.png) 0 5px no-repeat\";");
                endList.Add("show.parentNode.children[1].style.display = \"block\"");
                endList.Add("}");
                // Every p with class tree gets a click handler. The handler relies on the
                // paragraph's parent having the list as its second child, which is the p-then-ul
                // order the builder writes.
                endList.Add("var o = getClass(\"p\",\"tree\");");
                endList.Add("var len = o.length;");
                endList.Add("for (var i = 0; i < len; i++) {");
                endList.Add("\to[i].onclick = function() {");
                // An empty inline display counts as closed because the hidden state comes from the
                // stylesheet, not from the element's own style.
                endList.Add(
                    "if (this.parentNode.children[1].style.display == \"none\" || this.parentNode.children[1].style.display == \"\") {");
                endList.Add("\tthis.parentNode.children[1].style.display = \"block\";");
                endList.Add("\tthis.style.background = \"url(img/folder.png) 0 5px no-repeat\";");
                endList.Add("} else {");
                endList.Add("\tthis.parentNode.children[1].style.display = \"none\";");
                endList.Add("this.style.background = \"url(img/folder2.png) 0 5px no-repeat\";");
                endList.Add("}");
                endList.Add("}");
                endList.Add("}");
                endList.Add("</script>");
                endList.Add("</body></html>");
            }

        }

        /// <summary>
        /// 生成bookmarks
        /// </summary>
        private void CreateBookmarkBuilderList()
        {
            // Builds bookmark markup into builderList and reports progress per link. Folder mode
            // nests links under their folders; flat mode lists every non-folder item in selection
            // order.
            currentItem = 0;
            if (_generateParent)
            {
                // Only links count toward progress in folder mode, so folders do not inflate the
                // percentage.
                totalItem = selectDatas != null ? selectDatas.Count(s => !s.IsFolder) : 0;
                // Top-level links are those with ParentId 0; they are listed after all folder
                // blocks.
                List<SafariBookmarkViewModel> childBookmarks = selectDatas.FindAll(s => (s.IsFolder == false && s.ParentId == 0));
                // Every folder in the selection, at any depth, is visited as a candidate for a
                // top-level block.
                List<SafariBookmarkViewModel> parentBookmarks = selectDatas.FindAll(s => s.IsFolder == true);
                if (parentBookmarks != null && parentBookmarks.Count > 0)
                {
                    int index = 0;
                    foreach (var item in parentBookmarks)
                    {
                        if (threadBreak)
                            break;
                        // The folder with Key 0 is skipped; ParentId 0 means top level, so links
                        // under that key already appear among childBookmarks.
                        if (item.Key == 0 && item.IsFolder)//Favorites Bookmark
                        {
                            index++;
                            continue;
                        }
                        // Looks up direct children by ParentId; a folder without direct children
                        // produces no block at all.
                        List<SafariBookmarkViewModel> folderbookmarks = selectDatas.FindAll(s => s.ParentId == item.Key);
                        if (folderbookmarks == null || folderbookmarks.Count == 0)
                        {
                            index++;
                            continue;
                        }
                        builderList.Add("<div class=\"cont_block\">");
                        // Each block's paragraph gets id show; getElementById returns only the
                        // first, so the script opens the first block on load.
                        builderList.Add(string.Format("<p class=\"fileder tree\" id=\"show\">{0}</p>", WebUtility.HtmlEncode(item.Title)));
                        builderList.Add("<ul class=\"cont_block_ul\">");
                        try
                        {
                            // An exception while nesting is swallowed so the closing ul and div
                            // below are still written and the page stays well formed.
                            CreateBookmarkFolderBuilderList(item, folderbookmarks);
                        }
                        catch (Exception)
                        {

                        }
                        builderList.Add("</ul>");
                        builderList.Add("</div>");
                        index++;
                    }
                }
                // Top-level links are written as plain file rows with no toggle, after the folder
                // blocks.
                if (childBookmarks != null && childBookmarks.Count > 0)
                {
                    foreach (SafariBookmarkViewModel item in childBookmarks)
                    {
                        builderList.Add(string.Format("<p class=\"file\"><a href=\"{0}\" target=\"_blank\">{1}</a></p>", WebUtility.HtmlEncode(item.Url), WebUtility.HtmlEncode(item.Title)));
                        currentItem++;
                        if (totalItem != 0)
                        {
                            OnProgressValue(currentItem * 100 / totalItem);
                        }
                        OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                        OnProgressSingleEvent(true);
                    }
                }
                // In folder mode success is set to the whole selection size, folders included,
                // rather than counted per link.
                successitem = selectDatas.Count;
            }
            else
            {
                // Flat mode: total is the selection size, including folders, though only
                // non-folder items advance currentItem.
                totalItem = selectDatas.Count;
                builderList.Add("<div class=\"cont_block\">");
                // The header shows the generation time and the selection count, both taken at the
                // moment of export.
                builderList.Add(string.Format("<p class=\"date\">Create Time:{0}&nbsp;&nbsp;&nbsp;Total Count:{1}</p>", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), this.selectDatas.Count));
                builderList.Add("<ul>");
                foreach (SafariBookmarkViewModel item in this.selectDatas)
                {
                    if (threadBreak)
                        break;
                    // Folders are skipped in flat mode, so they appear only in the total count of
                    // the header.
                    if (!item.IsFolder)
                    {
                        builderList.Add("<li>");
                        builderList.Add(string.Format("<span title=\"{0}\" >{1}</span>", WebUtility.HtmlEncode(item.Title), WebUtility.HtmlEncode(CharacterEllipsisText(item.Title, 90))));
                        // A missing URL becomes # so the anchor stays clickable without leaving
                        // the page; the title attribute still shows the original value.
                        string weblink = string.IsNullOrEmpty(item.Url) ? "#" : item.Url;
                        builderList.Add(string.Format("<a href=\"{0}\" target=\"_blank\" title=\"{1}\" >{2}</a>", WebUtility.HtmlEncode(weblink), WebUtility.HtmlEncode(item.Url), WebUtility.HtmlEncode(CharacterEllipsisText(item.Url, 85))));
                        builderList.Add("</li>");
                        currentItem++;
                        successitem++;
                        if (totalItem != 0)
                        {
                            OnProgressValue(currentItem * 100 / totalItem);
                        }
                        OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                        OnProgressSingleEvent(true);
                    }
                }
                builderList.Add("</ul>");
                builderList.Add("</div>");
            }
            // On a break, items never reached are counted as skipped, as total minus success minus
            // failed.
            if (this.threadBreak)
            {
                this.skipedItem = totalItem - this.successitem - this.failedItem;
            }

        }
        /// <summary>
        /// bookmark 多级文件夹遍历转换
        /// </summary>
        /// <param name="parentItem"></param>
        /// <param name="childBookmarks"></param>
        private void CreateBookmarkFolderBuilderList(SafariBookmarkViewModel parentItem, List<SafariBookmarkViewModel> childBookmarks)
        {
            // Writes a folder's children into the current open list, recursing into subfolders by
            // ParentId. Recursion ends because each level looks up children of a different key,
            // which holds while the ParentId links form no cycle.
            if (childBookmarks == null || childBookmarks.Count == 0)
                return;
            foreach (var child in childBookmarks)
            {
                // A subfolder becomes a list item holding its own tree paragraph and hidden list,
                // so the page script can toggle it like a top-level folder.
                if (child.IsFolder)
                {
                    builderList.Add("<li class=\"list_fileder\">");
                    builderList.Add("<div class=\"cont_block\">");
                    builderList.Add(string.Format("<p class=\"li_p tree\">{0}</p>", WebUtility.HtmlEncode(child.Title)));
                    builderList.Add("<ul class=\"cont_block_ul_block\">");
                    // A subfolder with Key 0 is written as an empty folder, because looking up
                    // ParentId 0 would pull in the top-level links.
                    if (child.Key != 0)
                    {
                        var childItems = selectDatas.FindAll(s => s.ParentId == child.Key);
                        CreateBookmarkFolderBuilderList(child, childItems);
                    }

                    builderList.Add("</ul></div></li>");
                }
                else
                {
                    // Only links advance progress, matching totalItem, which counts non-folder
                    // items.
                    currentItem++;
                    builderList.Add(string.Format("<li><a href=\"{0}\" target=\"_blank\">{1}</a></li>", WebUtility.HtmlEncode(child.Url), WebUtility.HtmlEncode(child.Title)));
                    if (totalItem != 0)
                    {
                        OnProgressValue(currentItem * 100 / totalItem);
                    }
                    OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                    OnProgressSingleEvent(true);
                }
            }
        }

        private void CreateSafariHistoryBuilderList()
        {
            // Builds history entries grouped by GroupData, one dated block per group, in the order
            // groups first appear in the selection.
            currentItem = 0;
            totalItem = selectDatas.Count;
            // Groups by the raw GroupData value; entries whose keys convert to the same day but
            // differ as values still form separate blocks.
            var group = from h in this.selectDatas group h by h.GroupData;
            foreach (var g in group)
            {
                if (threadBreak)
                    break;
                var exportTime = g.Key;
                // Convert.ToDateTime throws on a key it cannot parse, and that exception is not
                // caught in this method.
                var exportTimeStr = Convert.ToDateTime(exportTime);
                builderList.Add("<div class=\"cont_block\">");
                // Header shows weekday, short month name, day and year, separated by commas and a
                // space.
                builderList.Add(string.Format("<p class=\"date\">{0},{1} {2},{3}</p>", exportTimeStr.DayOfWeek, exportTimeStr.ToString("MMM"), exportTimeStr.Day, exportTimeStr.Year));
                builderList.Add("<ul>");
                foreach (SafariBookmarkViewModel item in g)
                {
                    // Every history entry counts, with no folder filter, so currentItem reaches
                    // totalItem when the loop completes.
                    currentItem++;
                    builderList.Add("<li>");
                    builderList.Add(string.Format("<span title=\"{0}\" >{1}</span>", WebUtility.HtmlEncode(item.Title), WebUtility.HtmlEncode(CharacterEllipsisText(item.Title, 90))));
                    string weblink = string.IsNullOrEmpty(item.Url) ? "#" : item.Url;
                    builderList.Add(string.Format("<a href=\"{0}\" target=\"_blank\" title=\"{1}\" >{2}</a>", WebUtility.HtmlEncode(weblink), WebUtility.HtmlEncode(item.Url), WebUtility.HtmlEncode(CharacterEllipsisText(item.Url, 85))));
                    builderList.Add("</li>");
                    successitem++;
                    if (totalItem != 0)
                    {
                        OnProgressValue(currentItem * 100 / totalItem);
                    }
                    OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                    OnProgressSingleEvent(true);
                }
                builderList.Add("</ul>");
                builderList.Add("</div>");
            }
            if (this.threadBreak)
            {
                this.skipedItem = totalItem - this.successitem - this.failedItem;
            }
        }
        #endregion

        #region Generate Message Html

        private void GenerateMessageHeadHtml(string pagetitle)
        {
            // Message and chat pages draw speech bubbles as three-by-three tables whose corner and
            // edge cells use background images from img.
            headList.Add("<!DOCTYPE html><html>");
            headList.Add("<head><meta charset=\"utf-8\" />");
            // The format string has no placeholder, so the title element stays empty for message
            // pages.
            headList.Add(string.Format("<title></title>", pagetitle));
            headList.Add("<style type=\"text/css\">");
            headList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add("img{border: none;}");
            headList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            headList.Add(
                ".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            headList.Add(
                ".cont{ background: #fff; padding: 18px; min-height: 300px; float: left;}");
            headList.Add(
                ".cont h1{ width: 600px; height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            headList.Add(
                ".date{ font-size: 14px; color: #919191; margin: 20px 0 0 250px;}");
            headList.Add(".imessage{font-size: 14px;color: #919191;text-align: center;margin: 20px 0 -10px 0;}");
            headList.Add(".right{ float: right;}");
            headList.Add(".left{ float: left;}");
            // Suffixes select the bubble style: none for the blue sent-iMessage bubble, 2 for the
            // grey left-hand bubble, and 3 for the green sent text bubble.
            headList.Add(
                ".left_top{ width:14px;background:url(img/left_top.png) no-repeat;}");
            headList.Add(
                ".right_top{ width: 14px;background:url(img/right_top.png) no-repeat;}");
            headList.Add(
                ".right_mid{ background:url(img/right_mid.png) repeat-y;}");
            headList.Add(
                ".left_bottom{background:url(img/left_bottom.png) no-repeat;}");
            headList.Add(
                ".right_bottom{ width: 20px; height: 14px; background:url(img/right_bottom.png) no-repeat;}");
            headList.Add(
                ".block_table{ width: 604px;  float: left; margin: 12px 0 0 0;}");
            headList.Add(".block_table tr td{ max-width: 302px;}");
            headList.Add(
                ".left_top2{ width:22px;background:url(img/left_top2.png) no-repeat right;}");
            headList.Add(
                ".right_top2{ width:14px; height:14px; background:url(img/right_top2.png) no-repeat;}");
            headList.Add(
                ".right_mid2{ background:url(img/right_mid2.png) repeat-y right;}");
            headList.Add(
                ".left_bottom2{background:url(img/left_bottom2.png) no-repeat left;  width: 22px; height: 14px; }");
            headList.Add(
                ".right_bottom2{background:url(img/right_bottom2.png) no-repeat; }");
            headList.Add(
                ".left_top3{ width:14px;background:url(img/left_top3.png) no-repeat;}");
            headList.Add(
                ".right_top3{ width: 14px;background:url(img/right_top3.png) no-repeat;}");
            headList.Add(
                ".right_mid3{ background:url(img/right_mid3.png) repeat-y;}");
            headList.Add(
                ".left_bottom3{background:url(img/left_bottom3.png) no-repeat;}");
            headList.Add(
                ".right_bottom3{ width: 20px; height: 14px; background:url(img/right_bottom3.png) no-repeat;}");
            // bg_color, bg_color2 and bg_color3 fill the middle cells of the matching bubble
            // styles.
            headList.Add(".bg_color{ background: #20a8fe; color: #fff;}");
            headList.Add(".bg_color2{ background: #e9e9ed;}");
            headList.Add(".bg_color3{ background: #79eb60; color: #fff;}");
            headList.Add("</style></head>");
        }

        /// <summary>
        /// Opens the containers and adds the conversation name as an encoded heading; it runs once
        /// per file, after the previous file's body was cleared.
        /// </summary>
        private void GenerateMessageBodyHtml(string pagetitle, string contactName)
        {
            bodyList.Add("<body>");
            bodyList.Add("<div class=\"wrap\">");
            bodyList.Add(string.Format("<div class=\"top\">{0}</div>", pagetitle));
            bodyList.Add("<div class=\"cont\">");
            bodyList.Add(string.Format("<h1>{0}</h1>", WebUtility.HtmlEncode(contactName)));
        }

        /// <summary>
        /// Closes cont and wrap and then the document; built once in PrepareData.
        /// </summary>
        private void GenerateMessageEndHtml()
        {
            endList.Add("</div>");
            endList.Add("</div>");
            endList.Add("</body></html>");
        }

        private bool GenerateMessageContentHtml(SMSContactViewModel contactVM)
        {
            // Writes one conversation into builderList: a service label, then, for each message,
            // an optional date line and text or attachment bubbles. It returns false only when the
            // conversation yields no message list.
            string titleVal = "";
            bool isimessage = false;
            // A service name starting with i, in any case, is treated as iMessage; an empty or
            // missing service name becomes a text message.
            string serviceKey = string.IsNullOrEmpty(contactVM.ServiceName) ? "" : contactVM.ServiceName.ToLower();
            if (serviceKey.StartsWith("i"))
            {
                isimessage = true;
                titleVal = "iMessage";

            }
            else
            {
                isimessage = false;
                titleVal = "Text Message";
            }
            // The message list is requested with the conversation's IsNewDate flag and may be
            // null, which stops the page before any content is added.
            List<MessageModel> msgList = contactVM.GetMessages(contactVM.IsNewDate);
            if (msgList == null)
            {
                return false;
            }
            builderList.Add(string.Format("<p class=\"imessage\">{0}</p>", titleVal));
            foreach (MessageModel msgItemvm in msgList)
            {
                // The date line is printed only when the message carries GroupMsgDate.
                if (msgItemvm.GroupMsgDate != null)
                {
                    DateTime msgdate = ((DateTime)msgItemvm.GroupMsgDate);
                    string msgdateString = CommonTool.ConvertDateTimeToDateDetailedText(msgdate);
                    builderList.Add(string.Format("<p class=\"date\">{0}</p>", msgdateString));
                }
                // Sent messages are forced to the not-read style, so they are drawn on the right;
                // received messages use their IsRead flag to choose the side.
                bool isread = msgItemvm.IsRead;
                if (msgItemvm.IsSent)
                {
                    isread = false;
                }
                // Attachments are collected and copied before the message kind is checked, so
                // their files are copied into img even for text-only messages.
                List<MessageAtts> attlist = GetMessageAttachemnts(msgItemvm.AttachmentList);
                // Media messages show only their attachment bubbles and no text.
                if (!msgItemvm.IsTextMedia)
                {
                    //Attachment
                    if (attlist != null && attlist.Count > 0)
                    {
                        foreach (MessageAtts attItem in attlist)
                        {
                            CreateAttachemntHtml(attItem, isread);
                        }
                    }
                }
                else
                {
                    //Text
                    if (msgItemvm.MsgText.Contains("￼"))
                    {
                        // The object replacement character marks where an inline attachment sits
                        // in the text; splitting on it interleaves text pieces with attachments by
                        // position.
                        string[] msgtexts = msgItemvm.MsgText.Split('￼');
                        if (msgtexts != null && msgtexts.Count() > 0)
                        {
                            int emoIndex = 0;  // 这里解析外层遍历，为了整体数据显示的正确性
                            try
                            {
                                for (int titem = 0; titem < msgtexts.Length; titem++)
                                {
                                    // Every piece is written except a trailing empty one. For
                                    // example, "Hi￼there￼" splits into "Hi", "there" and "", so
                                    // only two text bubbles are drawn.
                                    if (titem < msgtexts.Length - 1 || msgtexts[titem].Length > 0)
                                        CreateMsgTextHtml(WebUtility.HtmlEncode(msgtexts[titem]), isimessage, isread);
                                    // emoIndex advances once per piece only when the message has
                                    // attachments; it pairs the piece just written with the
                                    // attachment that followed it.
                                    if (msgItemvm.AttachmentList != null && msgItemvm.AttachmentList.Count > 0)
                                    {
                                        // 如果已经到最后一个图片了，但是内容还是没完，那则补上
                                        if (titem == msgtexts.Length - 1)
                                        {
                                            // On the last piece, a text ending with the marker
                                            // gets the final attachment only while attachments
                                            // remain. In "Hi￼there￼" with two attachments, both
                                            // are already used, so nothing more is added.
                                            if (msgItemvm.MsgText[msgItemvm.MsgText.Length - 1] == 65532 && attlist.Count > emoIndex)
                                            {
                                                CreateAttachemntHtml(attlist[attlist.Count - 1], isread);
                                            }
                                        }
                                        else if (attlist.Count > emoIndex)
                                        {
                                            // For "Hi￼there" with one attachment the output order
                                            // is "Hi", attachment 0, then "there".
                                            CreateAttachemntHtml(attlist[emoIndex], isread);
                                        }
                                        emoIndex++;
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("Generate message attachement html error.Exception:" + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // Plain text is encoded before it goes into the bubble cell.
                        CreateMsgTextHtml(WebUtility.HtmlEncode(msgItemvm.MsgText), isimessage, isread);
                    }
                }
            }
            return true;
        }

        private void CreateMsgTextHtml(string msgText, bool isimessage, bool isread)
        {
            // Writes one text bubble. msgText is inserted as given, so callers encode it first
            // where needed.
            string titleVal = "";
            string blockVal = "block_table";
            string typeValue = "";
            // Read messages take the left grey style 2. Otherwise an iMessage takes the right blue
            // style with no suffix, and any other text takes the right green style 3 with the
            // cont_block wrapper.
            if (isread)
            {
                titleVal = "left";
                typeValue = "2";
            }
            else
            {
                if (isimessage)
                {
                    typeValue = "";
                }
                else
                {
                    typeValue = "3";
                    blockVal = "cont_block";
                }
                titleVal = "right";
            }
            // Opens three divs, all closed together by the final line, so the bubble stays a
            // self-contained fragment.
            builderList.Add(string.Format("<div class=\"{0}\">", blockVal));
            builderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            builderList.Add(string.Format(
                "<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", titleVal));
            builderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", typeValue));
            builderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", typeValue));
            // The side decides where the tail edge image sits: right_mid on the left for received
            // bubbles, and on the right for the others.
            if (isread)
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", typeValue));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", typeValue, msgText));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", typeValue));
            }
            else
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", typeValue));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", typeValue, msgText));
                builderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", typeValue));
            }
            builderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", typeValue));
            builderList.Add("</div></div></div>");
        }

        private void CreateAttachemntHtml(MessageAtts attItem, bool isread)
        {
            // Draws an attachment only if its preview was copied and still exists on disk, and
            // only if both relative paths are set; otherwise nothing is written.
            if (string.IsNullOrEmpty(attItem.PerviewlocalPath))
                return;
            if (!File.Exists(attItem.PerviewlocalPath))
                return;
            string titleVal = "";
            if (isread)
            {
                titleVal = "left";
            }
            else
            {
                titleVal = "right";
            }
            // Both relative paths are empty when the copy failed, which hides the attachment.
            if (string.IsNullOrEmpty(attItem.SourceRelativePath) || string.IsNullOrEmpty(attItem.PerviewRelativePath))
                return;
            builderList.Add("<div class=\"block_table\">");
            builderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            builderList.Add(string.Format(
                "<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">",
                titleVal));
            // The preview image links to the copied source file; both paths are relative to the
            // page, under img.
            builderList.Add(string.Format("<tr><td><a href=\"{0}\" target=\"_blank\"><img src=\"{1}\" /></a></td></tr></table>", WebUtility.HtmlEncode(attItem.SourceRelativePath), WebUtility.HtmlEncode(attItem.PerviewRelativePath)));
            builderList.Add("</div></div></div>");
        }

        private List<MessageAtts> GetMessageAttachemnts(List<AttachmentModel> attachmentList)
        {
            // Turns each attachment into one MessageAtts holding a preview and a source file,
            // copying the files on the way. It returns null for a null list and an empty list when
            // no attachment has details.
            var attsList = new List<MessageAtts>();
            if (attachmentList == null)
                return null;
            foreach (AttachmentModel attitem in attachmentList)
            {
                if (attitem.AttachDetailList != null)
                {
                    // All detail records of one attachment fill the same model; a later detail of
                    // the same kind overwrites the paths from an earlier one.
                    MessageAtts attModel = new MessageAtts();
                    foreach (AttachDetailModel attchment in attitem.AttachDetailList)
                    {
                        this.CopyAttachemnt(attchment, attModel);
                    }
                    attsList.Add(attModel);
                }
            }
            return attsList;
        }

        private void CopyAttachemnt(AttachDetailModel attachItem, MessageAtts msgAttach)
        {
            string sourcePath, savefilepath;
            // Copies one attachment file into img under folderPath and stores the original, local
            // and page-relative paths on the preview or source side of the model.
            sourcePath = attachItem.AttachFilePath;
            string filename = "";
            string targetRelativePath = "";
            // A detail without a source path leaves the model untouched, so that side's paths stay
            // unset.
            if (string.IsNullOrEmpty(sourcePath))
            {
                return;
            }
            filename = attachItem.FileName;
            string savedir = Path.Combine(this.folderPath, "img");
            if (!Directory.Exists(savedir))
            {
                Directory.CreateDirectory(savedir);
            }
            try
            {
                // Without a stored FileName, the name is taken from the source path.
                if (string.IsNullOrEmpty(filename))
                {
                    filename = Path.GetFileName(sourcePath);
                }
                // CreatFilePath chooses the target name in the img folder from the base name and
                // the extension.
                savefilepath = CommonTool.CreatFilePath(savedir, Path.GetFileNameWithoutExtension(filename), Path.GetExtension(filename));
                File.Copy(sourcePath, savefilepath);
                // Relative path such as img/photo.jpg, matching where the page expects its images.
                targetRelativePath = string.Format("img/{0}", Path.GetFileName(savefilepath));
            }
            catch
            {
                // On any failure the paths become empty, which later hides the attachment in
                // CreateAttachemntHtml.
                LogMessager.WriteInfo("Copy Attachment is error.");
                targetRelativePath = "";
                savefilepath = "";
            }
            // IsPerviewImage decides whether this detail fills the thumbnail side or the linked
            // source side.
            if (attachItem.IsPerviewImage)
            {
                msgAttach.PerviewImgPath = sourcePath;
                msgAttach.PerviewlocalPath = savefilepath;
                msgAttach.PerviewRelativePath = targetRelativePath;
            }
            else
            {
                msgAttach.SourceImgPath = sourcePath;
                msgAttach.SourcelocalPath = savefilepath;
                msgAttach.SourceRelativePath = targetRelativePath;
            }
        }

        #endregion

        #region Generate Call History Html

        private void GenerateCallHistoryHeadHtml(string pagetitle)
        {
            // Call history pages use a plain table layout with no images, so no template images
            // are needed.
            headList.Add("<!DOCTYPE html><html><head>");
            headList.Add("<meta charset=\"utf-8\" />");
            headList.Add(string.Format("<title>{0}</title>", pagetitle));
            headList.Add("<style type=\"text/css\">");
            headList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            headList.Add(
                ".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            headList.Add(
                ".cont{ background: #fff; padding: 18px;}");
            headList.Add(
                ".cont h1{ height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            headList.Add(
                ".cont p{ font-size: 14px;  line-height:24px; color: #000; margin: 14px 0 0 0;}");
            headList.Add(
                ".cont table td{ font-size: 14px; text-align: left; line-height: 18px; padding: 30px 0 0 0;}");
            headList.Add("</style></head>");
        }

        private void GenerateCallHistoryBodyHtml(string contactName)
        {
            // The banner shows the contact name instead of the page title, encoded because it
            // comes from the data.
            bodyList.Add("<body><div class=\"wrap\">");
            bodyList.Add(string.Format("<div class=\"top\">{0}</div>", WebUtility.HtmlEncode(contactName)));
            bodyList.Add("<div class=\"cont\">");
        }

        private void GenerateCallHistoryEndHtml()
        {
            // One string closes cont, wrap, body and html; it is also used as the note ending.
            endList.Add("</div></div></body></html>");
        }

        private void GenerateCallHistoryBuilderList(IEnumerable<CallHistoryViewModel> callHistorys)
        {
            // One row per call with number, time text, state and duration; these values are
            // inserted without encoding.
            builderList.Add("<table cellpadding=\"0\" cellspacing=\"0\" width=\"604\" >");
            foreach (CallHistoryViewModel hisItemVM in callHistorys)
            {
                builderList.Add(string.Format("<tr><td width=\"175\">{0}</td>", hisItemVM.Number));
                builderList.Add(string.Format("<td width=\"225\">{0}</td>", hisItemVM.CallTimeString));
                builderList.Add(string.Format("<td width=\"100\">{0}</td>", hisItemVM.State));
                builderList.Add(string.Format("<td width=\"104\">{0}</td></tr>", hisItemVM.Duration));
                // Success is counted per call record, so a contact with three calls adds three.
                this.successitem++;
            }
            builderList.Add("</table>");
        }
        #endregion

        #region Generate Note Html

        private void GenerateNoteHeadHtml(string pagetitle)
        {
            // Note pages reuse the plain layout with a minimum content height and no images.
            headList.Add("<!DOCTYPE html><html><head>");
            headList.Add("<meta charset=\"utf-8\" />");
            headList.Add(string.Format("<title>{0}</title>", pagetitle));
            headList.Add("<style type=\"text/css\">");
            headList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            headList.Add(
                ".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            headList.Add(
                ".cont{ background: #fff; padding: 18px;min-height:500px;}");
            headList.Add(
                ".cont h1{ height: 32px; font-size:20px; color: #000;}");
            headList.Add(
                ".cont p{ font-size: 14px;  line-height:24px; color: #000; margin: 14px 0 0 0;}");
            headList.Add(
                ".cont table td{ font-size: 14px; text-align: left; line-height: 18px; padding: 30px 0 0 0;}");
            headList.Add("</style></head>");
        }

        private void GenerateNoteBodyHtml(string pagetitle, string noteName, string time)
        {
            // Builds the note header with the name on the left and the modify time on the right
            // above a divider.
            bodyList.Add("<body>");
            bodyList.Add("<div class=\"wrap\">");
            bodyList.Add(string.Format("<div class=\"top\">{0}</div>", pagetitle));
            bodyList.Add("<div class=\"cont\">");
            string titlevalue = "";
            // Names longer than 26 characters are cut with an ellipsis; an empty name shows the
            // fixed text Note Title.
            if (!string.IsNullOrEmpty(noteName))
            {
                if (noteName.Length > 26)
                {
                    titlevalue = noteName.Substring(0, 26) + "...";
                }
                else
                {
                    titlevalue = noteName;
                }
            }
            else
            {
                titlevalue = "Note Title";
            }
            bodyList.Add("<div style=\"height: 32px; border-bottom: 1px solid #e5e5e5;\">");
            bodyList.Add(string.Format("<h1 style=\"float: left;\">{0}</h1>", WebUtility.HtmlEncode(titlevalue)));
            // The time string is inserted unencoded and may be empty when the note has no modify
            // date.
            bodyList.Add(string.Format("<span style=\"float: right; margin: 10px 0 0 0;\">{0}</span></div>", time));
        }

        /// <summary>
        /// Generate note html file
        /// </summary>
        /// <param name="noteItemVM"></param>
        /// <returns></returns>
        private bool GenerateNoteContentHtml(NoteViewModel noteItemVM)
        {
            // The whole note content goes into a single encoded div, so line breaks in the content
            // are not turned into br tags.
            builderList.Add("<br/>");
            builderList.Add(string.Format("<div>{0}</div>", WebUtility.HtmlEncode(noteItemVM.Content)));
            return true;
        }

        #endregion

        #region Generte WhatsApp Html

        private void GenerateWhatAppsHeadHtml(string pagetitle)
        {
            headList.Add("<!DOCTYPE html><html>");
            headList.Add("<head><meta charset=\"utf-8\" />");
            // As with messages, the format string has no placeholder, so chat titles stay empty.
            headList.Add(string.Format("<title></title>", pagetitle));
            headList.Add("<style type=\"text/css\">");
            headList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add("img{border: none;}");
            headList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            headList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            headList.Add(".cont{ background: #fff; padding: 18px; min-height: 300px; float: left;}");
            headList.Add(".cont h1{ width: 600px; height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            headList.Add(".date{ font-size: 14px; color: #919191; margin: 20px 0 0 250px;}");
            headList.Add(".imessage{font-size: 14px;color: #919191;text-align: center;margin: 20px 0 -10px 0;}");
            headList.Add(".right{ float: right;}");
            headList.Add(".left{ float: left;}");
            // Same bubble images as messages, with url(img/...) relative to the page folder.
            headList.Add(".left_top{ width:14px;background:url(img/left_top.png) no-repeat;}");
            headList.Add(".right_top{ width: 14px;background:url(img/right_top.png) no-repeat;}");
            headList.Add(".right_mid{ background:url(img/right_mid.png) repeat-y;}");
            headList.Add(".left_bottom{background:url(img/left_bottom.png) no-repeat;}");
            headList.Add(".right_bottom{ width: 20px; height: 14px; background:url(img/right_bottom.png) no-repeat;}");
            headList.Add(".block_table{ width: 604px;  float: left; margin: 12px 0 0 0;}");
            headList.Add(".block_table tr td{ max-width: 302px;}");
            headList.Add(".left_top2{ width:22px;background:url(img/left_top2.png) no-repeat right;}");
            headList.Add(".right_top2{ width:14px; height:14px; background:url(img/right_top2.png) no-repeat;}");
            headList.Add(".right_mid2{ background:url(img/right_mid2.png) repeat-y right;}");
            headList.Add(".left_bottom2{background:url(img/left_bottom2.png) no-repeat left;  width: 22px; height: 14px; }");
            headList.Add(".right_bottom2{background:url(img/right_bottom2.png) no-repeat; }");
            headList.Add(".left_top3{ width:14px;background:url(img/left_top3.png) no-repeat;}");
            headList.Add(".right_top3{ width: 14px;background:url(img/right_top3.png) no-repeat;}");
            headList.Add(".right_mid3{ background:url(img/right_mid3.png) repeat-y;}");
            headList.Add(".left_bottom3{background:url(img/left_bottom3.png) no-repeat;}");
            headList.Add(".right_bottom3{ width: 20px; height: 14px; background:url(img/right_bottom3.png) no-repeat;}");
            headList.Add(".bg_color{ background: #20a8fe; color: #fff;}");
            headList.Add(".bg_color2{ background: #e9e9ed;}");
            headList.Add(".bg_color3{ background: #79eb60; color: #fff;}");
            // info is the line above an attachment bubble that shows the time and, in groups, the
            // sender.
            headList.Add(".info{width: 604px; height: 20px; float: right;}");
            headList.Add(".info span{ margin:0 15px;}");
            headList.Add("</style></head>");
        }

        private void GenerateWhatAppsBodyHtml(string pagetitle, string contactName)
        {
            // Same structure as the message body; Skype pages use it too.
            bodyList.Add("<body>");
            bodyList.Add("<div class=\"wrap\">");
            bodyList.Add(string.Format("<div class=\"top\">{0}</div>", pagetitle));
            bodyList.Add("<div class=\"cont\">");
            bodyList.Add(string.Format("<h1>{0}</h1>", WebUtility.HtmlEncode(contactName)));
        }

        private void GenerateWhatAppsEndHtml()
        {
            // Closes three divs and then the document, after the last content row.
            endList.Add("</div>");
            endList.Add("</div>");
            endList.Add("</div>");
            endList.Add("</body></html>");
        }

        private void CreateDayTimeText(DateTime date)
        {
            // Starts a day section with the date in angle brackets, e.g. <yyyy-MM-dd>; the
            // brackets are passed in raw, so the browser parses them as a tag, not text.
            string timestring = "<" + date.ToString("yyyy-MM-dd") + ">";
            builderList.Add(string.Format("<div class=\"cont_block\">"));
            builderList.Add("<p class=\"date\">");
            builderList.Add(timestring);
            builderList.Add("</p>");
            // Records the day just printed so that following messages from the same day add no
            // header.
            _cacheTime = date;
        }

        private int SubDays(DateTime cacheTime, DateTime currTime)
        {
            // Compares calendar dates only: a header date of 23:50 and a message at 00:10 the next
            // day give 1, so a new header is written. With ascending order the result is zero or
            // more.
            DateTime chacheT = Convert.ToDateTime(cacheTime);
            DateTime currT = Convert.ToDateTime(currTime);
            return (currT.Date - chacheT.Date).Days;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="filePath">repare favilePath</param>
        /// <param name="realPath">orign fileName must exists</param>
        /// <param name="isread"></param>
        /// <param name="titleVal"></param>
        private void CreateWhatAppsAttHtml(string filePath, string realPath, bool isread, string titleVal)
        {
            // Writes an attachment bubble: the image shown is filePath, and the link points to the
            // copy of realPath placed under Attachment. An empty filePath writes nothing.
            if (string.IsNullOrEmpty(filePath))
                return;
            string typevalue = "";
            if (isread)
            {
                typevalue = "left";
            }
            else
            {
                typevalue = "right";
            }
            // An empty return, when the source is missing or the copy fails, leaves the link empty
            // while the image still shows.
            string savefilePath = CopyAttachmentToExportFolder(realPath);

            // The side and style follow the same mapping as text bubbles, except that sent
            // attachments use the green style 3.
            string blockVal = "block_table";
            string typeValue = "";
            if (isread)
            {
                typevalue = "left";
                typeValue = "2";
            }
            else
            {
                typeValue = "3";
                blockVal = "cont_block";
                typevalue = "right";
            }
            builderList.Add(string.Format("<div class=\"{0}\">", blockVal));
            builderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            builderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", typevalue, WebUtility.HtmlEncode(titleVal)));
            builderList.Add(string.Format(
                "<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", typevalue));
            builderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", typeValue));
            builderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", typeValue));
            if (isread)
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", typeValue));
                // Both paths are encoded for the attribute context; they may be absolute local
                // paths instead of page-relative ones.
                builderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", typeValue, WebUtility.HtmlEncode(savefilePath), WebUtility.HtmlEncode(filePath)));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", typeValue));
            }
            else
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", typeValue));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", typeValue, WebUtility.HtmlEncode(savefilePath), WebUtility.HtmlEncode(filePath)));
                builderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", typeValue));
            }
            builderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", typeValue));
            builderList.Add("</div></div></div>");
        }

        private void CreateWhatAppsContactHtml(bool isread, WAmessageAttachModel attachmentItem, string titleVal)
        {
            // Writes a contact card bubble and saves the card as a .vcf file under Attachment; the
            // bubble shows a contact icon and the file name but no link.
            string savepath = "";
            string blockVal = "block_table";
            string typeValue = "";
            if (isread)
            {
                savepath = "left";
                typeValue = "2";
            }
            else
            {
                typeValue = "3";
                blockVal = "cont_block";
                savepath = "right";
            }
            string fileName = attachmentItem.AttachVcardName + ".vcf";
            // Writes the card file before the markup; a failed write only leaves the file missing,
            // and the bubble is still drawn.
            CreateContactVcf(attachmentItem.AttachVcardName, attachmentItem.AttachVcardString);
            string saveFilePath = attachmentItem.RealAttachLocalPath;
            builderList.Add(string.Format("<div class=\"{0}\">", blockVal));
            builderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            builderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", savepath, WebUtility.HtmlEncode(titleVal)));
            builderList.Add(string.Format(
                "<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", savepath));
            builderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", typeValue));
            builderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", typeValue));
            if (isread)
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", typeValue));
                // contact.png must be among the template images in the shared message folder for
                // the icon to show.
                builderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/contact.png\" /><span>{1}</span></td>", typeValue, WebUtility.HtmlEncode(fileName)));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", typeValue));
            }
            else
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", typeValue));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/contact.png\" /><span>{1}</span></td>", typeValue, WebUtility.HtmlEncode(fileName)));
                builderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", typeValue));
            }
            builderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", typeValue));
            builderList.Add("</div></div></div>");
        }

        private void CreateWhatAppsRecordingHtml(bool isread, string fileName, WAmessageAttachModel attachmentItem, string titleVal)
        {
            // Draws a voice bubble with a fixed icon and the given name; the recording itself is
            // copied under Attachment but is not linked from the page.
            string savepath = "";
            string ReadFilePath = attachmentItem.RealAttachLocalPath;
            // The copy runs before the markup, so even a missing recording still gets a bubble.
            string saveFilePath = CopyAttachmentToExportFolder(ReadFilePath);
            string blockVal = "block_table";
            string typeValue = "";
            if (isread)
            {
                savepath = "left";
                typeValue = "2";
            }
            else
            {
                typeValue = "3";
                blockVal = "cont_block";
                savepath = "right";
            }
            builderList.Add(string.Format("<div class=\"{0}\">", blockVal));
            builderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            builderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", savepath, WebUtility.HtmlEncode(titleVal)));
            builderList.Add(string.Format(
                "<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", savepath));
            builderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", typeValue));
            builderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", typeValue));
            if (isread)
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", typeValue));
                // fileName is built from the time by the caller and inserted without encoding.
                builderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/voice.png\" /><span>{1}</span></td>", typeValue, fileName));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", typeValue));
            }
            else
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", typeValue));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/voice.png\" /><span>{1}</span></td>", typeValue, fileName));
                builderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", typeValue));
            }
            builderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", typeValue));
            builderList.Add("</div></div></div>");
        }

        private bool GenerateWhatAppsContentHtml(WhatsAppViewModel whatsAppItem)
        {
            //message table list
            ChatSessionModel chatModel = whatsAppItem.GetChatSession();
            // Builds one chat into builderList in time order, with day headers and one bubble per
            // message. It returns false when the session has no messages, so the caller writes no
            // file.
            List<WAMessageModel> msglist = chatModel.MsgModelList;
            if (msglist == null || msglist.Count == 0)
            {
                return false;
            }
            // Messages are sorted by MsgDate ascending, which the day-header logic relies on to
            // see only forward date changes.
            List<WAMessageModel> orderMsgList = msglist.OrderBy(m => m.MsgDate).ToList();
            foreach (WAMessageModel msgitem in orderMsgList)
            {
                // Messages with MsgStatus 0 are left out of the page.
                if (msgitem.MsgStatus == 0)
                {
                    continue;
                }
                // MsgDate is converted with GetDateTimeFromTimeStamp2001 before any date
                // comparison.
                DateTime currMsg = CommonTool.GetDateTimeFromTimeStamp2001((double)(msgitem.MsgDate));
                // The first message of the file always gets a header, because _cacheTime was reset
                // before this chat.
                if (this._cacheTime == null)
                {
                    CreateDayTimeText(currMsg);  //not previous items
                }
                else
                {
                    DateTime minusDate = ((DateTime)this._cacheTime);
                    if (SubDays(minusDate, currMsg) > 0)
                    {
                        CreateDayTimeText(currMsg);
                    }
                }

                bool isRead = false;
                // IsFromMe equal to 1 marks a sent message drawn on the right; any other value is
                // drawn on the left as received.
                if (msgitem.IsFromMe == 1)
                {
                    isRead = false;   // is from me means sent messages
                }
                else
                {
                    isRead = true;
                }
                DateTime currTime = CommonTool.GetDateTimeFromTimeStamp2001((double)(msgitem.MsgDate));
                string timevalue = "";
                string str1 = currTime.ToString("HH:mm:ss");
                // In non-individual sessions the sender's PushName is placed before the time, so
                // group bubbles show who wrote them.
                if (chatModel.SessionType != SessionTypeEnum.IndividualSession)
                {
                    string nickname = msgitem.PushName;
                    timevalue = nickname + " " + str1;
                }
                else
                {
                    timevalue = str1;
                }
                // Text goes through the shared text bubble with isimessage false, so sent chat
                // text uses the green style 3.
                if (msgitem.MessageType == SqliteDAO.Model.AppDataModel.MessageTypeEnum.Text)
                {
                    string msgText = WebUtility.HtmlEncode(msgitem.MsgText);
                    CreateMsgTextHtml(msgText, false, isRead);
                }
                else
                {
                    // Non-text messages without an attachment model produce no bubble.
                    WAmessageAttachModel attaModel = msgitem.GetMsgAttachmentItem();
                    if (attaModel != null)
                    {
                        switch (msgitem.MessageType)
                        {
                            case SqliteDAO.Model.AppDataModel.MessageTypeEnum.Image:
                                CreateWhatAppsAttHtml(attaModel.RealPath, attaModel.RealAttachLocalPath, isRead, timevalue);
                                break;
                            case SqliteDAO.Model.AppDataModel.MessageTypeEnum.Video:
                                CreateWhatAppsAttHtml(attaModel.RealPath, attaModel.RealAttachLocalPath, isRead, timevalue);
                                break;
                            case SqliteDAO.Model.AppDataModel.MessageTypeEnum.Contact:
                                CreateWhatAppsContactHtml(isRead, attaModel, timevalue);
                                break;
                            case SqliteDAO.Model.AppDataModel.MessageTypeEnum.Recording:
                                // A recording is labelled by its time with an .acc extension, e.g.
                                // 14:05:09.acc; message types not listed here produce nothing.
                                string fileName = currTime.ToString("HH:mm:ss")+".acc";
                                CreateWhatAppsRecordingHtml(isRead, fileName, attaModel, timevalue);
                                break;
                            case SqliteDAO.Model.AppDataModel.MessageTypeEnum.ShareLocation:
                                CreateWhatAppsAttHtml(attaModel.RealPath, attaModel.RealAttachLocalPath, isRead, timevalue);
                                break;
                            case SqliteDAO.Model.AppDataModel.MessageTypeEnum.File:
                                CreateWhatAppsAttHtml(attaModel.RealPath, attaModel.RealAttachLocalPath, isRead, timevalue);
                                break;
                        }
                    }
                }
            }
            return true;
        }

        private string CopyAttachmentToExportFolder(string sourcePath)
        {
            // Copies a source file into Attachment under folderPath and returns the new path, or
            // an empty string when the source is missing or the copy fails.
            string savePath = "";
            string dir = Path.Combine(folderPath, "Attachment");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            try
            {
                // The check sits inside the try so a bad path also ends in the empty return
                // instead of an exception.
                if (!File.Exists(sourcePath))
                {
                    return "";
                }
                string fileName = Path.GetFileName(sourcePath);
                // CreatFilePath picks the target name in the Attachment folder, and File.Copy then
                // creates it.
                savePath = CommonTool.CreatFilePath(dir, Path.GetFileNameWithoutExtension(fileName), Path.GetExtension(fileName));
                File.Copy(sourcePath, savePath);
            }
            catch
            {
                savePath = "";
                LogMessager.WriteInfo("Copy WhatsApp or Skype Attachment is error.");
            }
            return savePath;
        }


        private string CreateContactVcf(string fileName, string ContactData)
        {
            // Writes the card text into Attachment/<name>.vcf, replacing an existing file of that
            // name, and returns the path or an empty string on failure.
            string savePath = "";
            string dir = Path.Combine(folderPath, "Attachment");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            try
            {
                // The name is used as given, so a card name holding path characters can make the
                // combine or create fail, which leads to the empty return.
                savePath = Path.Combine(dir, fileName + ".vcf");
                if (System.IO.File.Exists(savePath))
                {
                    System.IO.File.Delete(savePath);
                }
                // The writer uses the default UTF-8 encoding for the card text.
                System.IO.FileStream fs = new System.IO.FileStream(savePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
                sw.Write(ContactData);
                //End Whites
                sw.Close();
                fs.Close();
            }
            catch (Exception)
            {
                savePath = "";
            }
            return savePath;
        }

        #endregion

        #region Generte Skype Html

        private void GenerateSkypeHeadHtml(string pagetitle)
        {
            // Identical to the chat head except that every image URL is ../img/..., so Skype pages
            // expect the template images one folder above the page.
            headList.Add("<!DOCTYPE html><html>");
            headList.Add("<head><meta charset=\"utf-8\" />");
            headList.Add(string.Format("<title></title>", pagetitle));
            headList.Add("<style type=\"text/css\">");
            headList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add("img{border: none;}");
            headList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            headList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            headList.Add(".cont{ background: #fff; padding: 18px; min-height: 300px; float: left;}");
            headList.Add(".cont h1{ width: 600px; height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            headList.Add(".date{ font-size: 14px; color: #919191; margin: 20px 0 0 250px;}");
            headList.Add(".imessage{font-size: 14px;color: #919191;text-align: center;margin: 20px 0 -10px 0;}");
            headList.Add(".right{ float: right;}");
            headList.Add(".left{ float: left;}");
            headList.Add(".left_top{ width:14px;background:url(../img/left_top.png) no-repeat;}");
            headList.Add(".right_top{ width: 14px;background:url(../img/right_top.png) no-repeat;}");
            headList.Add(".right_mid{ background:url(../img/right_mid.png) repeat-y;}");
            headList.Add(".left_bottom{background:url(../img/left_bottom.png) no-repeat;}");
            headList.Add(".right_bottom{ width: 20px; height: 14px; background:url(../img/right_bottom.png) no-repeat;}");
            headList.Add(".block_table{ width: 604px;  float: left; margin: 12px 0 0 0;}");
            headList.Add(".block_table tr td{ max-width: 302px;}");
            headList.Add(".left_top2{ width:22px;background:url(../img/left_top2.png) no-repeat right;}");
            headList.Add(".right_top2{ width:14px; height:14px; background:url(../img/right_top2.png) no-repeat;}");
            headList.Add(".right_mid2{ background:url(../img/right_mid2.png) repeat-y right;}");
            headList.Add(".left_bottom2{background:url(../img/left_bottom2.png) no-repeat left;  width: 22px; height: 14px; }");
            headList.Add(".right_bottom2{background:url(../img/right_bottom2.png) no-repeat; }");
            headList.Add(".left_top3{ width:14px;background:url(../img/left_top3.png) no-repeat;}");
            headList.Add(".right_top3{ width: 14px;background:url(../img/right_top3.png) no-repeat;}");
            headList.Add(".right_mid3{ background:url(../img/right_mid3.png) repeat-y;}");
            headList.Add(".left_bottom3{background:url(../img/left_bottom3.png) no-repeat;}");
            headList.Add(".right_bottom3{ width: 20px; height: 14px; background:url(../img/right_bottom3.png) no-repeat;}");
            headList.Add(".bg_color{ background: #20a8fe; color: #fff;}");
            headList.Add(".bg_color2{ background: #e9e9ed;}");
            headList.Add(".bg_color3{ background: #79eb60; color: #fff;}");
            headList.Add(".info{width: 604px; height: 20px; float: right;}");
            headList.Add(".info span{ margin:0 15px;}");
            headList.Add("</style></head>");
        }

        private bool GenerateSkypeAppsContentHtml(SkypeViewModel skypeAppItem)
        {
            //message table list
            SConversationModel chatModel = skypeAppItem.GetChatSession();
            // Builds one Skype conversation in timestamp order, with day headers like chats. It
            // returns false when there are no messages.
            List<SMessageModel> msglist = chatModel.SmessageModelList;
            if (msglist == null || msglist.Count == 0)
            {
                return false;
            }
            // Sorted by TimeStamp ascending, so SubDays never goes negative.
            List<SMessageModel> orderMsgList = msglist.OrderBy(m => m.TimeStamp).ToList();
            foreach (SMessageModel msgitem in orderMsgList)
            {
                // Skype timestamps are converted with GetDateTimeFromTimeStamp1970, unlike chats.
                DateTime currMsg = CommonTool.GetDateTimeFromTimeStamp1970(msgitem.TimeStamp);
                if (this._cacheTime == null)
                {
                    CreateDayTimeText(currMsg);  //not previous items
                }
                else
                {
                    DateTime minusDate = ((DateTime)this._cacheTime);
                    if (SubDays(minusDate, currMsg) > 0)
                    {
                        CreateDayTimeText(currMsg);
                    }
                }
                // Side comes from CheckIsRead with the conversation's SkypeName, not from a stored
                // read flag.
                bool isRead = msgitem.CheckIsRead(skypeAppItem.SkypeName);
                DateTime currTime = CommonTool.GetDateTimeFromTimeStamp1970(msgitem.TimeStamp);
                string timevalue = "";
                string str1 = currTime.ToString("HH:mm:ss");

                timevalue = str1;
                // Messages whose Type is 61 are drawn as text bubbles with Bodyxml as the body;
                // all others go through the attachment path.
                if (msgitem.Type == 61)
                {
                    // text
                    CreateMsgTextHtml(msgitem.Bodyxml, false, isRead);
                }
                else
                {
                    var attaModel = msgitem.GetMsgAttachmentItem();
                    if (attaModel != null)
                    {
                        // The same local path serves as both the shown image and the copy source.
                        CreateSkypeAppsAttHtml(attaModel.LocalfilePath, attaModel.LocalfilePath, isRead, timevalue);
                    }
                }
            }
            return true;
        }

        private void CreateSkypeAppsAttHtml(string filePath, string realPath, bool isread, string titleVal)
        {
            // Same bubble as the chat attachment, but the copy goes under skypeFolder and the
            // image is shown at a fixed 146 by 146 size.
            if (string.IsNullOrEmpty(filePath))
                return;
            string titleTypeValue = "";
            if (isread)
            {
                titleTypeValue = "left";
            }
            else
            {
                titleTypeValue = "right";
            }
            // The copy goes under skypeFolder's Attachment folder, so Skype files stay apart from
            // chat attachments.
            string savefilePath = CopySkypeAttachmentToExportFolder(realPath);

            string blockVal = "block_table";
            string typeValue = "";
            if (isread)
            {
                titleTypeValue = "left";
                typeValue = "2";
            }
            else
            {
                typeValue = "3";
                blockVal = "cont_block";
                titleTypeValue = "right";
            }
            builderList.Add(string.Format("<div class=\"{0}\">", blockVal));
            builderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            builderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", titleTypeValue, WebUtility.HtmlEncode(titleVal)));
            builderList.Add(string.Format(
                "<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", titleTypeValue));
            builderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", typeValue));
            builderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", typeValue));
            if (isread)
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", typeValue));
                // Width and height attributes fix the thumbnail size, whatever the size of the
                // source image.
                builderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" Width =\"146\"  Height = \"146\" /></a></td>", typeValue, WebUtility.HtmlEncode(savefilePath), WebUtility.HtmlEncode(filePath)));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", typeValue));
            }
            else
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", typeValue));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" Width =\"146\"  Height = \"146\" /></a></td>", typeValue, WebUtility.HtmlEncode(savefilePath), WebUtility.HtmlEncode(filePath)));
                builderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", typeValue));
            }
            builderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", typeValue));
            builderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", typeValue));
            builderList.Add("</div></div></div>");
        }


        private string CopySkypeAttachmentToExportFolder(string sourcePath)
        {
            // Same copy rules as CopyAttachmentToExportFolder, but with skypeFolder as the base
            // folder.
            string savePath = "";
            string dir = Path.Combine(skypeFolder, "Attachment");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            try
            {
                if (!File.Exists(sourcePath))
                {
                    return "";
                }
                string fileName = Path.GetFileName(sourcePath);
                savePath = CommonTool.CreatFilePath(dir, Path.GetFileNameWithoutExtension(fileName), Path.GetExtension(fileName));
                File.Copy(sourcePath, savePath);
            }
            catch
            {
                savePath = "";
                LogMessager.WriteInfo("Copy WhatsApp or Skype Attachment is error.");
            }
            return savePath;
        }
        #endregion

        #region Utility

        /// <summary>
        /// 获取合法的文件名
        /// </summary>
        private string CorrectFileName(string fileName)
        {
            // Makes a string usable as a file name: null or empty gives an empty string, which the
            // note branch then replaces with a timestamp.
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            // Removes backslash, ?, /, *, |, <, >, :, the double quote and common control escapes.
            // For example, "Trip: Paris/Rome" becomes "Trip ParisRome".
            string relativefileName = Regex.Replace(fileName, @"[\\\\\\?\\/\*\|<>:\""\a\b\f\n\r\t\v\0]", "");
            var stringBuilder = new StringBuilder();
            for (var i = 0; i < relativefileName.Length; i++)
            {
                var chr = (int)relativefileName[i];
                // Keeps only characters at or above 0x20, so any remaining control characters such
                // as 0x01 are dropped.
                if (chr > 0x1f || chr == 9)
                {
                    stringBuilder.Append(relativefileName[i]);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Sets the flag that every generation loop checks before its next item; work already
        /// written stays on disk, and the loops turn the items left over into skipedItem.
        /// </summary>
        public override void SetThreadBreak()
        {
            threadBreak = true;
        }

        #endregion
    }
}

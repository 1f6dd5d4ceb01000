/*
 * Turns recovered notes, calendar events, reminders, call history, SMS, WhatsApp and Skype items
 * chosen in a view model into tab-separated plain-text files. PrepareData checks the view model
 * and output type and, for every source other than SMS, WhatsApp, Skype and call history, resolves
 * one save path up front. StartGenerateFiles then runs a builder picked by GenerateSource. The
 * note and calendar builders gather all items in the shared contentList for SaveGenerateFile to
 * write as one file, while the other builders resolve a path per contact, session or caller and
 * flush contentList to it after each one through WriterDataTOTextFile. Every builder updates the
 * base class counters and progress events, and each loop polls threadBreak so SetThreadBreak can
 * stop the run between items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DataRecovery.DataCenter.DataBaseParse;
using DataRecovery.ViewModel;
using ContentViewModel = DataRecovery.ViewModel.ContentViewModel;
using SqliteDAO.Model.AppDataModel;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using ToolsBag.SysLog;

namespace DataRecovery.Utilities.Generate
{
    /// <summary>
    /// Text-output generator built on BaseGenerate; it overrides the prepare, generate, save and
    /// cancel steps and keeps only the buffered lines and the attachment folder as its own state.
    /// </summary>
    public class GenerateTextFile : BaseGenerate
    {
        /// <summary>
        /// Guard checked first in SaveGenerateFile; while it is false, that method goes on to write
        /// whatever contentList holds.
        /// </summary>
        private Boolean isSaveFiles = false;
        /// <summary>
        /// Folder for copied SMS attachments. It stays empty until GetSingelMessageInfo first runs,
        /// then holds folderPath combined with the localized attachment column name for every later
        /// contact. CopyAttachments returns an empty string while it is empty.
        /// </summary>
        private string attachmentPath = String.Empty;
        /// <summary>
        /// Lines waiting to be written. The note and calendar builders keep adding to it across all
        /// items, while the per-session builders fill it for one item and WriterDataTOTextFile
        /// empties it straight after writing, so each item starts from an empty list.
        /// </summary>
        private List<string> contentList = new List<string>();
        /// <summary>
        /// Keeps no state of its own; the source type, output type, view model and path all go to
        /// the base constructor.
        /// </summary>
        public GenerateTextFile(ScanDataType generate, GenerateEnum generateType, ViewModelBase vmBase, string path)
            : base(generate, generateType, vmBase, path)
        {
        }
        /// <summary>
        /// Returns false and logs when there is no view model or the output type is not Txt, so no
        /// text generation starts for other formats.
        /// </summary>
        protected override bool PrepareData()
        {
            if (ViewModelObject == null)
            {
                LogMessager.WriteInfo("view model object is null.");
                return false;
            }
            if (GenerateType != GenerateEnum.Txt)
            {
                LogMessager.WriteInfo("generate type is not txt.");
                return false;
            }
            // Only sources outside these four get a single save path here. SMS, WhatsApp, Skype
            // and call history instead call GetSaveFilePath(name, isCreat) once per item inside
            // their builders.
            if (GenerateSource != ScanDataType.Message && GenerateSource != ScanDataType.WhatsApp && GenerateSource != ScanDataType.Skype && GenerateSource != ScanDataType.CallHistory)
            {
                if (!GetSaveFilePath())
                {
                    LogMessager.WriteInfo("creat save path failed.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets CurrName to the localized label for the source before running its builder, since
        /// the builders pass CurrName with every progress report. The builder's return value
        /// becomes the result.
        /// </summary>
        protected override bool StartGenerateFiles()
        {
            Boolean result = false;
            switch (GenerateSource)
            {
                case ScanDataType.Note:
                    CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_7");
                    result = CreatNoteInfo();
                    break;
                case ScanDataType.Calendar:
                // Calendar and Reminder share one builder; only the label shown in progress
                // differs.
                case ScanDataType.Reminder:
                    if (GenerateSource == ScanDataType.Calendar)
                    {
                        CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_5");
                    }
                    else
                    {
                        CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_6");
                    }
                    result = CreatCalendarInfo();
                    break;
                case ScanDataType.CallHistory:
                    CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_2");
                    result = CreatCallHistoryInfo();
                    break;
                case ScanDataType.Message:
                    CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_3");
                    result = CreatMessageInfo();
                    break;
                case ScanDataType.WhatsApp:
                    CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_24");
                    result = CreatWhatsAppMessageInfo();
                    break;
                case ScanDataType.Skype:
                    CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_26");
                    result = CreateSkypeMessageInfo();
                    break;
                // VoiceMail, WhatsAppAttachment and any source without a case leave result false.
                case ScanDataType.VoiceMail:
                    break;
                case ScanDataType.WhatsAppAttachment:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Writes one text file per selected WhatsApp chat session. It returns false only when the
        /// view model is of neither accepted type; an empty selection is logged and still returns
        /// true. A failing item adds to failedItem and the loop moves on, whereas an exception ends
        /// the loop early.
        /// </summary>
        private Boolean CreatWhatsAppMessageInfo()
        {
            List<WhatsAppViewModel> selectMessageSessions = null;
            // Selection comes either from the items the user marked in the detail view or, from
            // the content view, from every WhatsAppViewModel in the data type's detail list.
            if (ViewModelObject is WhatsAppDetailViewModel)
            {
                WhatsAppDetailViewModel messageSessionDetailViewModel = ViewModelObject as WhatsAppDetailViewModel;
                selectMessageSessions = messageSessionDetailViewModel.GetSelectedItems();
            }
            else if (ViewModelObject is ContentViewModel.DataTypeModel)
            {
                selectMessageSessions = new List<WhatsAppViewModel>();
                ContentViewModel.DataTypeModel curDataType = ViewModelObject as ContentViewModel.DataTypeModel;
                foreach (DataViewModelBase itemModel in curDataType.DataDetailList)
                {
                    if (itemModel is WhatsAppViewModel)
                    {
                        var itemInfo = itemModel as WhatsAppViewModel;
                        if (itemInfo != null)
                        {
                            selectMessageSessions.Add(itemInfo);
                        }
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not WhatsAppDetailViewModel");
                return false;
            }

            LogMessager.WriteInfo("Generate message text files");
            if (selectMessageSessions != null && selectMessageSessions.Count > 0)
            {
                // Counters are reset here, so totalItem is the number of sessions and currentItem
                // runs from 1 to that count.
                currentItem = 0;
                totalItem = selectMessageSessions.Count;
                // True only until the first save path is obtained; after that every later
                // GetSaveFilePath call gets false.
                Boolean isCreat = true;
                Boolean isSuccess = false;
                try
                {
                    foreach (WhatsAppViewModel curMessageItem in selectMessageSessions)
                    {
                        // A cancel request is seen only between sessions, so a session already
                        // being written is always finished.
                        if (threadBreak)
                        {
                            break;
                        }
                        // ChatNames is the name handed to GetSaveFilePath for this session's file.
                        string fileName = curMessageItem.ChatNames;
                        currentItem++;
                        if (GetSaveFilePath(fileName, isCreat))
                        {
                            isCreat = false;
                            List<string> curMessages = GetWhatsAppMessageSessionItem(curMessageItem);
                            if (curMessages != null)
                            {
                                contentList.AddRange(curMessages);
                                // Writes this session's lines at once and empties contentList, so
                                // the next session's lines go to its own path.
                                WriterDataTOTextFile();
                                successitem++;
                                isSuccess = true;
                            }
                            else
                            {
                                LogMessager.WriteInfo(" WhatsApp Messages Is Null.");
                                failedItem++;
                                isSuccess = false;
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("WhatsApp view model object is not WhatsAppDetailViewModel");
                            failedItem++;
                            isSuccess = false;
                        }
                        // Integer percentage: with 3 sessions, after the first one 1 * 100 / 3
                        // gives 33, and after the third it gives 100.
                        if (totalItem != 0)
                        {
                            OnProgressValue(currentItem * 100 / totalItem);
                        }
                        OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                        OnProgressSingleEvent(isSuccess);
                    }
                    // Anything neither written nor failed counts as skipped: 10 sessions with 3
                    // written and 1 failed before the cancel gives 6 skipped.
                    if (threadBreak)
                    {
                        skipedItem = totalItem - successitem - failedItem;
                    }
                }
                catch (Exception ex)
                {
                    // An exception also ends the loop, so the same subtraction counts the session
                    // that threw and all later ones as skipped.
                    skipedItem = totalItem - successitem - failedItem;
                    LogMessager.WriteInfo("Generate message is error. Exception:" + ex.Message);
                }
            }
            else
            {
                LogMessager.WriteInfo("select item of SMSDetailViewModel is null.");
            }
            return true;
        }

        /// <summary>
        /// Builds one chat's lines: a header with chat name and member ids, a dashed rule, a column
        /// header and then one row per message. Returns null only for a null session.
        /// </summary>
        private List<string> GetWhatsAppMessageSessionItem(WhatsAppViewModel messageSessionItem)
        {
            if (messageSessionItem == null)
            {
                return null;
            }
            List<string> resultValues = new List<string>();
            StringBuilder allMemberStr = new StringBuilder();
            // Header has the form ChatName:[jid1<TAB>jid2<TAB>], with a tab after every member id;
            // with no members it reads ChatName:[].
            allMemberStr.Append(messageSessionItem.ChatName + ":[");
            List<GroupMemberModel> groupMembers = messageSessionItem.GetSessionMembers();
            if (groupMembers != null)
            {
                foreach (GroupMemberModel item in groupMembers)
                {
                    allMemberStr.Append(item.MemberJid + "\t");
                }
            }
            allMemberStr.Append("]");
            resultValues.Add(allMemberStr.ToString());
            resultValues.Add("-------------------------------------------------------------------------------------");
            String timeColumnName = LanguageResManager.GetResourceValue("text_ListView_ColumnName_12");
            String senderColumnName = LanguageResManager.GetResourceValue("text_ListView_ColumnName_6");
            String sendTextColumnName = LanguageResManager.GetResourceValue("text_ListView_ColumnName_14");
            // Localized column header; the eight spaces before the sender column are there to line
            // it up with the data rows below.
            String curLineConstantStr = String.Format("{0}\t\t        {1}\t{2}\t\t\t\t\t\t", timeColumnName, senderColumnName, sendTextColumnName);
            resultValues.Add(curLineConstantStr);

            List<WAMessageModel> messageList = messageSessionItem.GetMessageSessionList();
            if (messageList != null)
            {
                foreach (WAMessageModel messageItem in messageList)
                {
                    String curLineStr = String.Empty;
                    string messageTimeStr = "";
                    String curSessionName = "";
                    String curText = "";
                    // A MsgDate of 0 or less leaves the time cell empty; otherwise it goes through
                    // CommonTool.GetDateTimeFromTimeStamp2001 and is formatted as yyyy-MM-dd
                    // HH:mm.
                    if (messageItem.MsgDate > 0)
                    {
                        messageTimeStr = CommonTool.GetDateTimeFromTimeStamp2001((double)messageItem.MsgDate).ToString("yyyy-MM-dd HH:mm");
                    }
                    // Any IsFromMe above zero picks resource text_Common_id_18; zero or less picks
                    // text_Common_id_19.
                    if (messageItem.IsFromMe > 0)
                    {
                        curSessionName = LanguageResManager.GetResourceValue("text_Common_id_18");
                    }
                    else
                    {
                        curSessionName = LanguageResManager.GetResourceValue("text_Common_id_19");
                    }
                    if (!String.IsNullOrEmpty(messageItem.MsgText))
                    {
                        curText = messageItem.MsgText;
                    }
                    // Each row is time, sender label and text split by tabs, with six trailing
                    // tabs; a message with no text still gets a row with an empty text cell.
                    curLineStr = string.Format("{0}\t\t{1}\t{2}\t\t\t\t\t\t", messageTimeStr, curSessionName, curText);
                    resultValues.Add(curLineStr);
                }
            }
            return resultValues;
        }

        /// <summary>
        /// Skype counterpart of the WhatsApp builder, writing one file per conversation named by
        /// its Displayname. Counting, cancel, exception and return-value handling follow the same
        /// pattern.
        /// </summary>
        private Boolean CreateSkypeMessageInfo()
        {
            List<SkypeViewModel> selectMessageSessions = null;
            if (ViewModelObject is SkypeDetailViewModel)
            {
                SkypeDetailViewModel messageSessionDetailViewModel = ViewModelObject as SkypeDetailViewModel;
                selectMessageSessions = messageSessionDetailViewModel.GetSelectedItems();
            }
            else if (ViewModelObject is ContentViewModel.DataTypeModel)
            {
                selectMessageSessions = new List<SkypeViewModel>();
                ContentViewModel.DataTypeModel curDataType = ViewModelObject as ContentViewModel.DataTypeModel;
                foreach (DataViewModelBase itemModel in curDataType.DataDetailList)
                {
                    // From the content view, the conversations of every SkypeUserViewModel with a
                    // non-empty ConList are flattened into one list, so totalItem counts
                    // conversations rather than accounts.
                    if (itemModel is SkypeUserViewModel)
                    {
                        var itemInfo = itemModel as SkypeUserViewModel;
                        if (itemInfo.ConList!=null&&itemInfo.ConList.Count>0)
                        {
                            selectMessageSessions.AddRange(itemInfo.ConList);
                        }
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not WhatsAppDetailViewModel");
                return false;
            }

            LogMessager.WriteInfo("Generate message text files");
            if (selectMessageSessions != null && selectMessageSessions.Count > 0)
            {
                currentItem = 0;
                totalItem = selectMessageSessions.Count;
                Boolean isCreat = true;
                Boolean isSuccess = false;
                try
                {
                    // Set before the loop starts and left set for the rest of the run.
                    IsGenerateSkype = true;
                    foreach (SkypeViewModel curMessageItem in selectMessageSessions)
                    {
                        if (threadBreak)
                        {
                            break;
                        }
                        string fileName = curMessageItem.Displayname;
                        currentItem++;
                        // AccountName is set from the conversation's SkypeName before
                        // GetSaveFilePath is called for it.
                        AccountName = curMessageItem.SkypeName;
                        if (GetSaveFilePath(fileName, isCreat))
                        {
                            isCreat = false;
                            List<string> curMessages = GetSkypeMessageSessionItem(curMessageItem);
                            if (curMessages != null)
                            {
                                contentList.AddRange(curMessages);
                                WriterDataTOTextFile();
                                successitem++;
                                isSuccess = true;
                            }
                            else
                            {
                                LogMessager.WriteInfo("Skype Messages Is Null.");
                                failedItem++;
                                isSuccess = false;
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("Skype view model object is not SkypeViewModel");
                            failedItem++;
                            isSuccess = false;
                        }
                        if (totalItem != 0)
                        {
                            OnProgressValue(currentItem * 100 / totalItem);
                        }
                        OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                        OnProgressSingleEvent(isSuccess);
                    }
                    if (threadBreak)
                    {
                        skipedItem = totalItem - successitem - failedItem;
                    }
                }
                catch (Exception ex)
                {
                    skipedItem = totalItem - successitem - failedItem;
                    LogMessager.WriteInfo("Generate message is error. Exception:" + ex.Message);
                }
            }
            else
            {
                LogMessager.WriteInfo("select item of SMSDetailViewModel is null.");
            }
            return true;
        }

        /// <summary>
        /// Builds one conversation's lines: the SkypeName as header, a dashed rule, the localized
        /// column header and one row per message.
        /// </summary>
        private List<string> GetSkypeMessageSessionItem(SkypeViewModel messageSessionItem)
        {
            if (messageSessionItem == null)
            {
                return null;
            }
            List<string> resultValues = new List<string>();
            StringBuilder allMemberStr = new StringBuilder();
            allMemberStr.Append(messageSessionItem.SkypeName);
            resultValues.Add(allMemberStr.ToString());
            resultValues.Add("-------------------------------------------------------------------------------------");
            String timeColumnName = LanguageResManager.GetResourceValue("text_ListView_ColumnName_12");
            String senderColumnName = LanguageResManager.GetResourceValue("text_ListView_ColumnName_6");
            String sendTextColumnName = LanguageResManager.GetResourceValue("text_ListView_ColumnName_14");
            String curLineConstantStr = String.Format("{0}\t\t        {1}\t{2}\t\t\t\t\t\t", timeColumnName, senderColumnName, sendTextColumnName);
            resultValues.Add(curLineConstantStr);
            SConversationModel chatSession = messageSessionItem.GetChatSession();
            // When the conversation holds no message list, only the three header lines are
            // returned, which still counts as a success in the caller.
            var messageList = chatSession.SmessageModelList;
            if (messageList != null)
            {
                foreach (SMessageModel messageItem in messageList)
                {
                    String curLineStr = String.Empty;
                    string messageTimeStr = "";
                    String curSessionName = "";
                    String curText = "";
                    // Skype timestamps go through GetDateTimeFromTimeStamp1970; zero or less
                    // leaves the time cell empty.
                    if (messageItem.TimeStamp > 0)
                    {
                        messageTimeStr = CommonTool.GetDateTimeFromTimeStamp1970(messageItem.TimeStamp).ToString("yyyy-MM-dd HH:mm");
                    }
                    // The label mapping is the reverse of the WhatsApp code: CheckIsRead true for
                    // this account gives text_Common_id_19, false gives text_Common_id_18.
                    var isRead = messageItem.CheckIsRead(messageSessionItem.SkypeName);
                    if (isRead)
                    {
                        curSessionName = LanguageResManager.GetResourceValue("text_Common_id_19");
                    }
                    else
                    {
                        curSessionName = LanguageResManager.GetResourceValue("text_Common_id_18");
                    }
                    if (!String.IsNullOrEmpty(messageItem.Bodyxml))
                    {
                        // Bodyxml is written as it is, with no markup removed.
                        curText = messageItem.Bodyxml;
                    }
                    curLineStr = string.Format("{0}\t\t{1}\t{2}\t\t\t\t\t\t", messageTimeStr, curSessionName, curText);
                    resultValues.Add(curLineStr);
                }
            }
            return resultValues;
        }

        /// <summary>
        /// Writes the contents of contentList to SavePath in UTF-8 in one pass; this is how the
        /// note, calendar and reminder output gets to disk. An empty list only logs, so nothing is
        /// written.
        /// </summary>
        protected override void SaveGenerateFile()
        {
            if (isSaveFiles)
            {
                return;
            }
            if (contentList.Count == 0)
            {
                LogMessager.WriteInfo("Write Content Is Null.");
                return;
            }
            // The false argument overwrites any existing file at SavePath instead of appending.
            using (StreamWriter recordWriter = new StreamWriter(SavePath, false, Encoding.UTF8))
            {
                foreach (string curString in contentList)
                {
                    // A cancel during the write stops it partway, leaving a file with only the
                    // lines written so far.
                    if (threadBreak)
                    {
                        break;
                    }
                    recordWriter.WriteLine(curString);
                }
                recordWriter.Close();
                recordWriter.Dispose();
            }
            // The buffer is cleared even after a partial write, so a repeated call writes nothing.
            contentList.Clear();
            GC.Collect();
        }
        /// <summary>
        /// Flushes the current item's lines to SavePath, overwriting that file, and clears
        /// contentList. Callers must obtain the item's path through GetSaveFilePath first; without
        /// the clear, the next item's file would also contain this item's lines.
        /// </summary>
        private void WriterDataTOTextFile()
        {
            if (contentList.Count == 0)
            {
                LogMessager.WriteInfo("Write Content Is Null.");
                return;
            }
            using (StreamWriter recordWriter = new StreamWriter(SavePath, false, Encoding.UTF8))
            {
                foreach (string curString in contentList)
                {
                    recordWriter.WriteLine(curString);
                }
                recordWriter.Close();
                recordWriter.Dispose();
            }
            contentList.Clear();
        }
        /// <summary>
        /// Collects each selected note as a block of lines in contentList without writing anything;
        /// the single file comes later from SaveGenerateFile. Unlike the message builders it
        /// returns false when there is nothing to export.
        /// </summary>
        private Boolean CreatNoteInfo()
        {
            List<NoteViewModel> selectnotes = null;
            if (ViewModelObject is NoteDetailViewModel)
            {
                NoteDetailViewModel noteDetailViewModel = ViewModelObject as NoteDetailViewModel;
                selectnotes = noteDetailViewModel.GetSelectedItems();
            }
            else if (ViewModelObject is ContentViewModel.DataTypeModel)
            {
                selectnotes = new List<NoteViewModel>();
                ContentViewModel.DataTypeModel curDataType = ViewModelObject as ContentViewModel.DataTypeModel;
                foreach (DataViewModelBase itemModel in curDataType.DataDetailList)
                {
                    if (itemModel is NoteViewModel)
                    {
                        var itemInfo = itemModel as NoteViewModel;
                        if (itemInfo != null)
                        {
                            selectnotes.Add(itemInfo);
                        }
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not NoteDetailViewModel");
            }

            if (selectnotes != null && selectnotes.Count > 0)
            {
                totalItem = selectnotes.Count;
                // Reset for every note inside the loop, so its starting value only matters when
                // there are no notes.
                Boolean isSuccess = true;
                foreach (NoteViewModel info in selectnotes)
                {
                    if (threadBreak)
                    {
                        break;
                    }
                    List<string> curText = GetSingelNoteInfo(info);
                    currentItem++;
                    if (curText == null)
                    {
                        LogMessager.WriteInfo("Create Note Text Failed. SingelNotes Is Null, current item:" + currentItem);
                        failedItem++;
                        isSuccess = false;
                    }
                    else
                    {
                        // Appending without a write lets all notes end up one after another in the
                        // same file.
                        contentList.AddRange(curText);
                        successitem++;
                        isSuccess = true;
                    }
                    if (totalItem != 0)
                    {
                        OnProgressValue((currentItem * 100) / totalItem);
                    }
                    OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                    OnProgressSingleEvent(isSuccess);
                }
                if (threadBreak)
                {
                    skipedItem = totalItem - successitem - failedItem;
                }
            }
            else
            {
                LogMessager.WriteInfo("select item of NoteDetailViewModel is null.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each note block is its title, a dashed rule, a fixed Title/Date/Content header, one
        /// tab-separated data row and a carriage return line that leaves a gap before the next
        /// block. A null note returns null and is counted as failed.
        /// </summary>
        private List<string> GetSingelNoteInfo(NoteViewModel info)
        {
            if (info != null)
            {
                return new List<string>
                           {
                               info.Title,
                               "-------------------------------------------------------------------------------------------------------------------",
                               "Title\tDate\tContent",
                               ConvertContent(info.Title)+"\t"+ info.ModifyDateString + "\t" + ConvertContent(CovertNoteContent(info.Content)),
                               "\r"
                           };
            }
            return null;
        }

        /// <summary>
        /// Turns null into an empty string; since its result then passes through ConvertContent, an
        /// empty note body still prints as Null.
        /// </summary>
        private String CovertNoteContent(String str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                return str;
            }
            return "";
        }

        /// <summary>
        /// Same accumulate-then-save pattern as CreatNoteInfo, used for both calendar events and
        /// reminders; returns false on an empty selection.
        /// </summary>
        private Boolean CreatCalendarInfo()
        {
            List<CalendarViewModel> selectEvents = null;
            if (ViewModelObject is CalendarDetailViewModel)
            {
                CalendarDetailViewModel calendarDetailViewModel = ViewModelObject as CalendarDetailViewModel;
                selectEvents = calendarDetailViewModel.GetSelectedItems();
            }
            else if (ViewModelObject is ContentViewModel.DataTypeModel)
            {
                selectEvents = new List<CalendarViewModel>();
                ContentViewModel.DataTypeModel curDataType = ViewModelObject as ContentViewModel.DataTypeModel;
                foreach (DataViewModelBase itemModel in curDataType.DataDetailList)
                {
                    if (itemModel is CalendarViewModel)
                    {
                        var itemInfo = itemModel as CalendarViewModel;
                        if (itemInfo != null)
                        {
                            selectEvents.Add(itemInfo);
                        }
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not NoteDetailViewModel");
            }

            if (selectEvents != null && selectEvents.Count > 0)
            {
                totalItem = selectEvents.Count;
                Boolean isSuccess = false;
                foreach (CalendarViewModel info in selectEvents)
                {
                    if (threadBreak)
                    {
                        break;
                    }
                    List<string> curText = GetSingelCalendarInfo(info);
                    currentItem++;
                    if (curText == null)
                    {
                        failedItem++;
                        isSuccess = false;
                        LogMessager.WriteInfo("write text calendar fail note is nul:" + curText.ToString());
                    }
                    else
                    {
                        successitem++;
                        isSuccess = true;
                        contentList.AddRange(curText);
                    }
                    if (totalItem != 0)
                    {
                        OnProgressValue((currentItem * 100) / totalItem);
                    }
                    OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                    OnProgressSingleEvent(isSuccess);
                }
                if (threadBreak)
                {
                    skipedItem = totalItem - successitem - failedItem;
                }
            }
            else
            {
                LogMessager.WriteInfo("select item of NoteDetailViewModel is null.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each event block is its summary, a dashed rule, a seven-column header and one data row.
        /// IsAllDay is printed with bool.ToString, so it reads True or False; empty text fields
        /// print as Null.
        /// </summary>
        private List<string> GetSingelCalendarInfo(CalendarViewModel info)
        {
            if (info != null)
            {
                return new List<string>
                           {
                               info.Summary,
                               "-------------------------------------------------------------------------------------------------------------------",
                               "Summary\tDescription\tLocation\tUrl\tIsAllday\tStart Time\tEnd Time",
                               ConvertContent(info.Summary) + "\t" + ConvertContent(info.Description) + "\t" + 
                               ConvertContent(info.Location) + "\t" + ConvertContent(info.Url) + "\t" +
                               info.IsAllDay.ToString() + "\t" + ConvertContent(info.StartTimeString) + "\t"+
                               ConvertContent(info.EndTimeString),
                               "\r"
                           };
            }
            return null;
        }

        /// <summary>
        /// Writes one file per caller name, holding all of that caller's selected calls. An empty
        /// or missing selection is logged and still returns true.
        /// </summary>
        private Boolean CreatCallHistoryInfo()
        {
            List<CallHistoryViewModel> selectCalls = new List<CallHistoryViewModel>();

            if (ViewModelObject is CallHistoryDetailViewModel)
            {
                CallHistoryDetailViewModel callHistoryDetailViewModel = ViewModelObject as CallHistoryDetailViewModel;
                selectCalls = callHistoryDetailViewModel.GetSelectedItems();
            }
            else if (ViewModelObject is ContentViewModel.DataTypeModel)
            {
                selectCalls = new List<CallHistoryViewModel>();
                ContentViewModel.DataTypeModel curDataType = ViewModelObject as ContentViewModel.DataTypeModel;
                foreach (DataViewModelBase itemModel in curDataType.DataDetailList)
                {
                    if (itemModel is CallHistoryViewModel)
                    {
                        var itemInfo = itemModel as CallHistoryViewModel;
                        if (itemInfo != null)
                        {
                            selectCalls.Add(itemInfo);
                        }
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not NoteDetailViewModel");
            }

            if (selectCalls != null && selectCalls.Count > 0)
            {
                // Grouping by Name gives one file per distinct name: 5 selected calls from two
                // names produce 2 groups, so totalItem is 2 and progress moves by 50 per file.
                var callHistoryGroup = from call in selectCalls
                                       group call by call.Name;
                currentItem = 0;
                totalItem = callHistoryGroup.Count();
                Boolean isCreat=true;
                Boolean isSuccess = false;
                foreach (var callHistoryItem in callHistoryGroup)
                {
                    if (threadBreak)
                    {
                        break;
                    }
                    string fileNameKey = callHistoryItem.Key;
                    currentItem++;
                    if (GetSaveFilePath(fileNameKey, isCreat))
                    {
                        isCreat = false;
                        // The group key, a rule and the column header go in first, so every file
                        // opens with the caller's name.
                        contentList.Add(fileNameKey);
                        contentList.Add("-------------------------------------------------------------------------------------------------------------------");
                        contentList.Add("Number\t        Type\t        Call Time\t        Duration");
                        List<string> callString = GetSingelCallHistoryInfo(callHistoryItem);
                        if (callString != null && callString.Count > 0)
                        {
                            contentList.AddRange(callString);
                            WriterDataTOTextFile();
                            successitem++;
                            isSuccess = true;
                        }
                        else
                        {
                            failedItem++;
                            isSuccess = false;
                            LogMessager.WriteInfo("write text error callList is null");
                        }
                    }
                    else
                    {
                        failedItem++;
                        isSuccess = false;
                        LogMessager.WriteInfo("get save path fail");
                    }
                    if (totalItem != 0)
                    {
                        OnProgressValue((currentItem * 100) / totalItem);
                    }
                    OnCopyFileProgressValue(0, new object[] { CurrName , currentItem, totalItem });
                    OnProgressSingleEvent(isSuccess);
                }
                if (threadBreak)
                {
                    skipedItem = totalItem - successitem - failedItem;
                }
            }
            else
            {
                LogMessager.WriteInfo("select item of NoteDetailViewModel is null.");
            }
            return true;
        }

        /// <summary>
        /// Returns one tab-separated row per call, with Number, State, CallTimeString and Duration,
        /// empty values printed as Null, followed by a carriage return line. Returns null for a
        /// null or empty group.
        /// </summary>
        private List<string> GetSingelCallHistoryInfo(IEnumerable<CallHistoryViewModel> callhistorys)
        {
            if (callhistorys != null && callhistorys.Count() > 0)
            {
                List<string> returnvalue = new List<string>();
                foreach (CallHistoryViewModel info in callhistorys)
                {
                    returnvalue.Add(ConvertContent(info.Number) + "\t" +
                        ConvertContent(info.State) + "\t" +
                        ConvertContent(info.CallTimeString) + "\t" +
                        ConvertContent(info.Duration));
                }
                returnvalue.Add("\r");
                return returnvalue;
            }
            return null;
        }

        /// <summary>
        /// Writes one file per SMS contact, copying message attachments along the way. An unknown
        /// view model type only logs, and the method then returns true like it does for an empty
        /// selection.
        /// </summary>
        private Boolean CreatMessageInfo()
        {
            List<SMSContactViewModel> selectContacts = null;
            if (ViewModelObject is SMSDetailViewModel)
            {
                SMSDetailViewModel messageDetailViewModel = ViewModelObject as SMSDetailViewModel;
                selectContacts = messageDetailViewModel.GetSelectedItems();
            }
            else if (ViewModelObject is ContentViewModel.DataTypeModel)
            {
                selectContacts = new List<SMSContactViewModel>();
                ContentViewModel.DataTypeModel curDataType = ViewModelObject as ContentViewModel.DataTypeModel;
                foreach (DataViewModelBase itemModel in curDataType.DataDetailList)
                {
                    if (itemModel is SMSContactViewModel)
                    {
                        var itemInfo = itemModel as SMSContactViewModel;
                        if (itemInfo != null)
                        {
                            selectContacts.Add(itemInfo);
                        }
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not SMSDetailViewModel");
            }

            LogMessager.WriteInfo("Generate message text files");
            if (selectContacts != null && selectContacts.Count > 0)
            {
                currentItem = 0;
                totalItem = selectContacts.Count;
                Boolean isCreat = true;
                Boolean isSuccess = false;
                try
                {
                    foreach (SMSContactViewModel smsContact in selectContacts)
                    {
                        if (threadBreak)
                        {
                            break;
                        }
                        // Contacts with no stored name are named by their phone number.
                        string fileName = String.IsNullOrEmpty(smsContact.SMSName) ? smsContact.PhoneNumber : smsContact.SMSName;
                        currentItem++;
                        if (GetSaveFilePath(fileName, isCreat))
                        {
                            isCreat = false;
                            List<string> curMessages = GetSingelMessageInfo(smsContact);
                            if (curMessages != null)
                            {
                                contentList.AddRange(curMessages);
                                WriterDataTOTextFile();
                                successitem++;
                                isSuccess = true;
                            }
                            else
                            {
                                LogMessager.WriteInfo("Messages Is Null.");
                                failedItem++;
                                isSuccess = false;
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("view model object is not NoteDetailViewModel");
                            failedItem++;
                            isSuccess = false;
                        }
                        if (totalItem != 0)
                        {
                            OnProgressValue(currentItem * 100 / totalItem);
                        }
                        OnCopyFileProgressValue(0, new object[] { CurrName, currentItem, totalItem });
                        OnProgressSingleEvent(isSuccess);
                    }
                    if (threadBreak)
                    {
                        skipedItem = totalItem - successitem - failedItem;
                    }
                }
                catch (Exception ex)
                {
                    skipedItem = totalItem - successitem - failedItem;
                    LogMessager.WriteInfo("Generate message is error. Exception:" + ex.Message);
                }
            }
            else
            {
                LogMessager.WriteInfo("select item of SMSDetailViewModel is null.");
            }
            return true;
        }

        /// <summary>
        /// Builds one contact's lines, a header of SMSName:[PhoneNumber], a rule, a four-column
        /// header with attachments last and one row per message, copying attachments as a side
        /// effect. Returns null for a null contact or when GetMessages returns null.
        /// </summary>
        private List<string> GetSingelMessageInfo(SMSContactViewModel contact)
        {
            if (contact == null)
            {
                return null;
            }
            String attachColumnName = LanguageResManager.GetResourceValue("text_ListView_ColumnName_15");

            // The attachment folder is derived once and then reused for all contacts; it is
            // created if missing before any copy is tried.
            attachmentPath = String.IsNullOrEmpty(attachmentPath) ? Path.Combine(folderPath, attachColumnName) : attachmentPath;
            if (!Directory.Exists(attachmentPath))
            {
                Directory.CreateDirectory(attachmentPath);
            }

            // The contact's own IsNewDate flag is passed to GetMessages.
            List<BackupProject.DataCenter.MessageModel> messages = contact.GetMessages(contact.IsNewDate);
            if (messages == null)
            {
                LogMessager.WriteInfo("contact");
                return null;
            }
            List<string> resultValues = new List<string>();
            resultValues.Add(contact.SMSName + ":[" + contact.PhoneNumber + "]");
            resultValues.Add("-------------------------------------------------------------------------------------------------------------------");

            String timeColumnName = LanguageResManager.GetResourceValue("text_ListView_ColumnName_12");
            String senderColumnName = LanguageResManager.GetResourceValue("text_ListView_ColumnName_6");
            String sendTextColumnName = LanguageResManager.GetResourceValue("text_ListView_ColumnName_14");
            String curLineConstantStr = String.Format("{0}\t\t        {1}\t{2}\t\t\t\t\t\t{3}", timeColumnName, senderColumnName, sendTextColumnName, attachColumnName);
            resultValues.Add(curLineConstantStr);
            foreach (BackupProject.DataCenter.MessageModel messageItem in messages)
            {
                string messageTimeStr = ConvertContent(messageItem.MsgDateText);
                string messageSender = "";
                // Sent is checked after read, so a message that is both gets the text_Common_id_18
                // label; one that is neither gets an empty sender cell.
                if (messageItem.IsRead)
                {
                    messageSender = LanguageResManager.GetResourceValue("text_Common_id_19");
                }
                if (messageItem.IsSent)
                {
                    messageSender = LanguageResManager.GetResourceValue("text_Common_id_18");
                }
                string messageText = messageItem.MsgText;
                string attachmentStr = "";
                // Each copied attachment is wrapped in brackets and joined, giving [a][b];
                // attachments that came back as empty strings are left out of the cell.
                List<string> attachments = GetMessageAttachments(messageItem.AttachmentList);
                if (attachments != null && attachments.Count > 0)
                {
                    foreach (string attachItem in attachments)
                    {
                        if (!string.IsNullOrEmpty(attachItem))
                        {
                            attachmentStr = attachmentStr + "[" + attachItem + "]";
                        }
                    }
                }
                string curLine = string.Format("{0}\t\t{1}\t{2}\t\t\t\t\t\t{3}", messageTimeStr, messageSender, messageText, attachmentStr);
                resultValues.Add(curLine);
            }
            return resultValues;
        }

        /// <summary>
        /// Flattens every detail file of every attachment into one list of copy results, skipping
        /// attachments with no details. Returns null for a null or empty input, which the caller
        /// treats as no attachments.
        /// </summary>
        private List<string> GetMessageAttachments(List<BackupProject.DataCenter.AttachmentModel> attachments)
        {
            List<string> attachPath = null;
            if (attachments == null || attachments.Count == 0)
            {
                return null;
            }
            attachPath = new List<string>();
            foreach (BackupProject.DataCenter.AttachmentModel attachItem in attachments)
            {
                if (attachItem.AttachDetailList == null || attachItem.AttachDetailList.Count == 0)
                {
                    continue;
                }
                foreach (BackupProject.DataCenter.AttachDetailModel attachFileItem in attachItem.AttachDetailList)
                {
                    String targetAttachFile = CopyAttachments(attachFileItem.AttachFilePath, attachFileItem.FileName);
                    attachPath.Add(targetAttachFile);
                }
            }
            return attachPath;
        }

        /// <summary>
        /// Copies one attachment into the attachment folder and returns the target path, or an
        /// empty string when there is no source path, no folder, no source file or no usable name.
        /// </summary>
        private string CopyAttachments(string filePath, string fileName)
        {
            if (String.IsNullOrEmpty(filePath) || String.IsNullOrEmpty(attachmentPath))
            {
                return "";
            }
            if (!File.Exists(filePath))
            {
                return "";
            }
            // Path.GetFileName strips any folders from the given name, so "a/b/pic.jpg" becomes
            // "pic.jpg"; with no name, the source file's own name is used.
            if (String.IsNullOrEmpty(fileName))
            {
                fileName = Path.GetFileName(filePath);
            }
            else
            {
                fileName = Path.GetFileName(fileName);
            }
            // An empty name or one that is just . or .. would point at a folder rather than a
            // file, so no copy is made.
            if (String.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
            {
                return "";
            }
            String targetFilePath = Path.Combine(attachmentPath, fileName);
            try
            {
                // When the target already exists, the name gets a prefix of the current time as
                // yyyyMMddHHmmss and an underscore.
                if (File.Exists(CheckFileExtension(targetFilePath)))
                {
                    targetFilePath = Path.Combine(folderPath, DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + fileName);
                }
                targetFilePath = CheckFileExtension(targetFilePath);
                if (File.Exists(filePath))
                {
                    File.Copy(filePath, targetFilePath);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Copy attachment exception:" + ex.Message);
            }
            return targetFilePath;
        }

        /// <summary>
        /// Adds .txt unless the path already ends with it, so "notes" becomes "notes.txt" and
        /// "notes.txt" stays as it is. The check is case-sensitive, so "A.TXT" becomes "A.TXT.txt";
        /// null or empty comes back unchanged.
        /// </summary>
        private string CheckFileExtension(string targetPath)
        {
            String result = targetPath;
            if (!String.IsNullOrEmpty(result))
            {
                if (!result.EndsWith(".txt"))
                {
                    result = result + ".txt";
                }
            }
            return result;
        }

        /// <summary>
        /// Null or empty values are written as the literal word Null, so a missing field still
        /// fills its tab-separated cell.
        /// </summary>
        private String ConvertContent(String content)
        {
            if (String.IsNullOrEmpty(content))
            {
                return "Null";
            }
            return content;
        }
        /// <summary>
        /// Only raises the flag; the builder loops check it before each item and SaveGenerateFile
        /// checks it before each line, so stopping waits for the current step to end.
        /// </summary>
        public override void SetThreadBreak()
        {
            threadBreak = true;
        }
    }
}

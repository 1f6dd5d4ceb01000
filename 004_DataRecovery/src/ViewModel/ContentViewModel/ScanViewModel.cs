/*
 * Scans one chosen source for data categories and loads the results into each DataTypeModel; the
 * source is an unencrypted or encrypted backup folder, an iCloud backup, the connected phone, or
 * the ramdisk reached through an SFTP client. ScanCommand starts Scan on a background thread. Scan
 * first works out where files come from (a manifest for backups, none for a live device), wraps
 * that in a ScanSource, and then calls ScanCategory for each selected model in list order.
 * Categories that share one database or one file pass keep the parsed result in cache fields,
 * which Scan resets at the start of every run. OpenDetailView and DeleteDeviceBackup use the
 * managers and the temp folder that a finished scan leaves behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BackupProject.Backup.BackupDecription.Decriptions;
using BackupProject.DataCenter;
using DataRecovery.DataCenter;
using DataRecovery.DataCenter.Books;
using DataRecovery.DataCenter.DataBaseParse;
using DataRecovery.DataCenter.MediaSqliteParses;
using DataRecovery.DataCenter.MediaSqliteParses.DataTypes;
using DataRecovery.DataCenter.Ringtone;
using DataRecovery.Utilities;
using DataRecovery.Utilities.Generate;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel.Windows;
using DataRecovery.View.ContentViews;
using DataRecovery.View.DataDetailViews;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DataRecovery.iCloud;
using DeviceConnector;
using SqliteDAO.DeviceData;
using SqliteDAO.Model.AppDataModel;
using ToolsBag.SysLog;
using ManifestDataModel = ToolsBag.BackupTools.ManifestDataModel;
using MBFileRecord = ToolsBag.BackupTools.MBFileRecord;
using DBTypeEnum = SqliteDAO.Interface.DBTypeEnum;
using NoteModel = SqliteDAO.Model.NoteModel;
using VoiceMailModel = SqliteDAO.Model.VoiceMailModel;
using SafariHistoryModel = SqliteDAO.Model.SafariHistoryModel;
using MediaType = SqliteDAO.Utility.MediaType;

namespace DataRecovery.ViewModel.ContentViewModel
{
    /// <summary>
    /// The scan of one source (an iTunes or iCloud backup folder, the phone, or the ramdisk in
    /// advanced mode): ScanCommand runs, for each chosen DataTypeModel, the manager that reads its
    /// database or files and fills the model's DataDetailList; OpenDetailView opens the
    /// category's detail view on it.
    /// </summary>
    public class ScanViewModel : ViewModelBase
    {
        /// <summary>
        /// recoverType names the temp folder used by a phone or ramdisk scan, and it is copied into
        /// each PhotoViewModel as its PhotoSource.
        /// </summary>
        public RecoverType recoverType;

        private List<DataTypeModel> _buttonModelList;
        private BackUpFolderModel _backupModel;
        private AbstractDecription _decription;
        private SFTPClient _sftpClient;
        private ScanView _scanView;
        /// <summary>
        /// _manifestManager is set only for backup and iCloud sources; the backup branch of the app
        /// categories reads its file-record lists.
        /// </summary>
        private ManifestManager _manifestManager;
        /// <summary>
        /// _manifestData is non-null only for backup and iCloud sources. ScanCategory tests it
        /// against null to tell a backup from a live device: it refuses the books, media and
        /// ringtone categories for backups, chooses the photo manager, and decides whether the SMS
        /// attachment list is built.
        /// </summary>
        private Dictionary<string, List<ManifestDataModel>> _manifestData;
        /// <summary>
        /// _decryptFolder is the per-scan temp folder. It is set for backup folders and for phone
        /// or ramdisk scans, and the iCloud branch leaves it as it is. ScanCategory puts downloaded
        /// books, media and ringtones under it, and DeleteDeviceBackup removes it.
        /// </summary>
        private string _decryptFolder;
        private bool _isAnalysising = false;
        /// <summary>
        /// _photoManager is kept after the scan because OpenDetailView passes it to
        /// PhotoDetailViewModel.
        /// </summary>
        private PhotoManager _photoManager;
        /// <summary>
        /// The cache fields are null until the first category that needs them reads them. A second
        /// category served by the same data, for example Reminder after Calendar, reuses the cache
        /// instead of reading again. Scan sets them back to null so that a rescan reads the source
        /// afresh.
        /// </summary>
        private List<SqliteDAO.Model.PhotoModel> _photos;
        private AppFileManager _appFileManager;
        private iCloudBackup _icloudBackup;
        private iCloudClient _icloudClient;
        private MediaLibrarySqliteParse _mediaLibrary;
        /// <summary>
        /// _source is created inside Scan. GetBackupFile, and through it almost every category,
        /// depends on it, so none of them works before Scan has run.
        /// </summary>
        private ScanSource _source;
        private List<SMSChatModel> _smsChats;
        private List<CalendarModel> _calendars;
        private List<ChatSessionModel> _whatsAppChats;
        private List<SkypeUserViewModel> _skypeUsers;

        /// <summary>
        /// Set to stop a running scan; each category checks it before it starts.
        /// </summary>
        public bool Isbreak = false;

        /// <summary>
        /// An unencrypted backup folder (iTunes, or an iCloud backup once downloaded).
        /// </summary>
        public ScanViewModel(List<DataTypeModel> buttonModelList, RecoverType type, BackUpFolderModel backupModel, ScanView scanView)
            : this(buttonModelList, type, scanView)
        {
            // This constructor runs the phone constructor first, so the list default and _scanView
            // are in place before _backupModel is set. A non-null _backupModel is what sends Scan
            // down its backup branch.
            _backupModel = backupModel;
        }

        /// <summary>
        /// An encrypted backup folder, with the decryption whose password was accepted.
        /// </summary>
        public ScanViewModel(List<DataTypeModel> buttonModelList, RecoverType type, BackUpFolderModel backupModel, AbstractDecription decription, ScanView scanView)
            : this(buttonModelList, type, backupModel, scanView)
        {
            // The encrypted constructor chains through the unencrypted one, so _backupModel is set
            // as well and Scan takes the backup branch. _decription then goes into the ScanSource
            // and into the backup AppFileManager.
            _decription = decription;
        }

        /// <summary>
        /// The ramdisk in advanced mode.
        /// </summary>
        public ScanViewModel(List<DataTypeModel> buttonModelList, RecoverType type, SFTPClient sftpClient, ScanView scanView)
            : this(buttonModelList, type, scanView)
        {
            // With _sftpClient set, ScanSource is given no phone, and the live-only categories
            // read from the ramdisk.
            _sftpClient = sftpClient;
        }

        /// <summary>
        /// An iCloud backup: the chosen categories are downloaded when the scan starts.
        /// </summary>
        public ScanViewModel(List<DataTypeModel> buttonModelList, RecoverType type, iCloudBackup icloudBackup, iCloudClient client, ScanView scanView)
            : this(buttonModelList, type, scanView)
        {
            // Neither _backupModel nor _decryptFolder is set here, so Scan takes its iCloud
            // branch.
            _icloudBackup = icloudBackup;
            _icloudClient = client;
        }

        /// <summary>
        /// The connected phone (MainWindowViewModel's idevice).
        /// </summary>
        public ScanViewModel(List<DataTypeModel> buttonModelList, RecoverType type, ScanView scanView)
        {
            // A null category list becomes an empty one, so Scan and ScanCategory can enumerate it
            // without checks. Every other constructor runs this one first.
            _buttonModelList = buttonModelList ?? new List<DataTypeModel>();
            recoverType = type;
            _scanView = scanView;
        }

        public bool IsAnalysising
        {
            get { return _isAnalysising; }
            set
            {
                // Scan sets this to true when it starts and back to false in its finally block;
                // ScanCommand reads it to refuse a second start.
                _isAnalysising = value;
                OnPropertyChanged("IsAnalysising");
            }
        }

        public List<DataTypeModel> ButtonModelList
        {
            get { return _buttonModelList; }
        }

        public ICommand ScanCommand
        {
            get
            {
                // Each read of ScanCommand builds a new RelayCommand. All of them share the same
                // guard through IsAnalysising.
                return new RelayCommand(o =>
                {
                    // A click while IsAnalysising is true does nothing. Otherwise Scan runs on a
                    // background thread, which leaves the UI thread free, and as a background
                    // thread it does not keep the process alive on exit.
                    if (!IsAnalysising)
                    {
                        Thread thread = new Thread(Scan);
                        thread.IsBackground = true;
                        thread.Start();
                    }
                });
            }
        }

        /// <summary>
        /// Scans every selected category in turn, marking each model scanned (or failed) as it
        /// ends.
        /// </summary>
        public void Scan()
        {
            // Isbreak is cleared here, so a stop requested before the scan started does not carry
            // over into this run.
            IsAnalysising = true;
            Isbreak = false;
            // Resetting the caches makes a rescan parse the source again instead of reusing the
            // previous run's data.
            _photos = null;
            _appFileManager = null;
            _mediaLibrary = null;
            _smsChats = null;
            _calendars = null;
            _whatsAppChats = null;
            _skypeUsers = null;
            // Every model is cleared, selected or not. The app categories can fill models that are
            // not selected, and results from an earlier run must not be appended to.
            foreach (DataTypeModel model in _buttonModelList)
            {
                model.DataDetailList.Clear();
                model.AppList.Clear();
            }
            // The try/finally returns IsAnalysising to false even when reading the manifest or
            // downloading from iCloud throws.
            try
            {
                if (_backupModel != null)
                {
                    _manifestManager = new ManifestManager(_backupModel.FolderPath);
                    _manifestData = _manifestManager.ReadManifestDataBase();
                    // TrimEnd removes a trailing separator so that GetFileName returns the last
                    // folder name. For example, "D:\Backups\abc\" gives "abc" and the temp folder
                    // <temp>\Backup\abc; without the trim GetFileName would return "".
                    _decryptFolder = Path.Combine(CommonTool.GetTempFolderPath(), "Backup", Path.GetFileName(_backupModel.FolderPath.TrimEnd('\\', '/')));
                }
                else if (_icloudBackup != null)
                {
                    // DownloadICloudFiles returns only after its modal progress window closes. The
                    // manifest below is therefore read from files already downloaded into the temp
                    // folder for the Apple ID.
                    DownloadICloudFiles();
                    _manifestManager = new ManifestManager(CommonTool.GetIcloudTempPath(_icloudClient.LoginInfo.AppleID));
                    _manifestData = _manifestManager.ReadICloudManifestDataBase(_icloudBackup, _icloudClient);
                }
                else
                {
                    // A phone or ramdisk has no manifest. Its temp folder is named after
                    // recoverType, giving <temp>\<name of the recover type>.
                    _decryptFolder = Path.Combine(CommonTool.GetTempFolderPath(), recoverType.ToString());
                }
                // ScanSource receives whichever of the manifest, decryption, temp folder and SFTP
                // client apply to this source. The phone is passed only when no SFTP client is
                // set, so a ramdisk takes precedence over a connected phone.
                _source = new ScanSource(_manifestData, _decription, _decryptFolder, _sftpClient, _sftpClient == null ? Device : null);
                // Only selected models are scanned, in their list order. The order matters for the
                // shared caches, because the first category of a group does the read.
                foreach (DataTypeModel model in _buttonModelList.Where(m => m.IsSelected).ToList())
                {
                    // Isbreak is checked only between categories, so a stop takes effect once the
                    // category in progress has finished.
                    if (Isbreak)
                    {
                        break;
                    }
                    bool success = false;
                    try
                    {
                        success = ScanCategory(model);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(string.Format("Scan {0} error:{1}", model.DataType, ex.Message));
                    }
                    // The count covers both lists because the app categories put apps into
                    // AppList. For example, 12 details and 3 apps give "15 " followed by the
                    // "item_id" resource text.
                    model.ScanningText = (model.DataDetailList.Count + model.AppList.Count) + " " + LanguageResManager.GetResourceValue("item_id");
                    // On success the state marker is shown. On failure it is Hidden, which unlike
                    // Collapsed keeps its layout space.
                    model.ScanningStateVisibility = success ? Visibility.Visible : Visibility.Hidden;
                }
            }
            finally
            {
                IsAnalysising = false;
            }
        }

        /// <summary>
        /// Reads one category of the source into the model. False when the source has nothing for
        /// it or the category isn't read from this source.
        /// </summary>
        public bool ScanCategory(DataTypeModel model)
        {
            // Each case finds the source's local copy of its database through GetBackupFile and
            // returns false when it is missing; otherwise it adds one view model per record to
            // model.DataDetailList. A case that does read its data returns true even when it found
            // nothing, so Scan shows 0 items as a success.
            switch (model.DataType)
            {
                case ScanDataType.Contact:
                    {
                        string db = GetBackupFile("HomeDomain", DataTypeHelper.GetDataBasePath(DataType.Contact));
                        if (db == null)
                        {
                            return false;
                        }
                        // The images database is optional: GetBackupFile may return null here, and
                        // the manager receives that null as it is.
                        ContactManager manager = new ContactManager(db, GetBackupFile("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb"));
                        List<SqliteDAO.Model.ContactModel> contacts = manager.QueryData() ?? new List<SqliteDAO.Model.ContactModel>();
                        foreach (SqliteDAO.Model.ContactModel contact in contacts)
                        {
                            model.DataDetailList.Add(ToContactViewModel(contact));
                        }
                        return true;
                    }
                case ScanDataType.CallHistory:
                    {
                        // The newer call-history store in HomeDomain is tried first, and isHigh
                        // records whether it was found. That flag tells the manager and each
                        // CallHistoryViewModel which format they are reading. The WirelessDomain
                        // database is used only when the newer store is missing, and then isHigh
                        // is false.
                        string db = GetBackupFile("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata");
                        bool isHigh = db != null;
                        if (db == null)
                        {
                            db = GetBackupFile("WirelessDomain", DataTypeHelper.GetDataBasePath(DataType.CallHistory));
                        }
                        if (db == null)
                        {
                            return false;
                        }
                        // The contacts database is passed as well, and it may be null.
                        CallHistoryManager manager = new CallHistoryManager(db, GetBackupFile("HomeDomain", DataTypeHelper.GetDataBasePath(DataType.Contact)), isHigh);
                        foreach (CallHistoryModel call in manager.QueryData() ?? new List<CallHistoryModel>())
                        {
                            model.DataDetailList.Add(new CallHistoryViewModel(call, isHigh));
                        }
                        return true;
                    }
                case ScanDataType.Message:
                case ScanDataType.MessageAttachment:
                    {
                        // one read of the messages serves both categories
                        if (_smsChats == null)
                        {
                            // If the SMS database is missing, _smsChats stays null, so the other
                            // category of the pair tries again and also returns false.
                            string db = GetBackupFile("HomeDomain", DataTypeHelper.GetDataBasePath(DataType.SMS));
                            if (db == null)
                            {
                                return false;
                            }
                            // IosMajorVersion <= 5 selects the old-format reading; it is false for
                            // a phone or ramdisk, whose version counts as int.MaxValue. The
                            // attachment file list is built only when there is a manifest. A live
                            // source passes null for it and relies on the SFTP client instead.
                            SmsManager manager = new SmsManager(db, IosMajorVersion <= 5, GetBackupFile("HomeDomain", DataTypeHelper.GetDataBasePath(DataType.Contact)), _manifestData != null ? _source.GetFiles("MediaDomain", "Library/SMS/Attachments/") : null, _sftpClient);
                            _smsChats = manager.QueryData() ?? new List<SMSChatModel>();
                        }
                        foreach (SMSChatModel chat in _smsChats)
                        {
                            // The Message category takes whole chats. MessageAttachment instead
                            // flattens each chat's messages into one item per attachment file.
                            if (model.DataType == ScanDataType.Message)
                            {
                                model.DataDetailList.Add(new SMSContactViewModel(chat));
                                continue;
                            }
                            foreach (MessageModel message in chat.MsgModelList)
                            {
                                foreach (AttachmentModel attachment in message.AttachmentList ?? new List<AttachmentModel>())
                                {
                                    // Preview images are skipped, so each attachment is listed
                                    // once, by its own file. Each item takes IsDeleteData from its
                                    // chat, not from the message.
                                    foreach (AttachDetailModel file in attachment.AttachDetailList.Where(f => !f.IsPerviewImage))
                                    {
                                        AttachViewModel vm = new AttachViewModel();
                                        vm.AttachName = file.FileName;
                                        vm.AttachFilePath = file.AttCachePath;
                                        vm.FileSize = file.FileSize;
                                        vm.IsDeleteData = chat.IsDeleteData;
                                        model.DataDetailList.Add(vm);
                                    }
                                }
                            }
                        }
                        return true;
                    }
                case ScanDataType.Calendar:
                case ScanDataType.Reminder:
                    {
                        // one read of the calendar database serves both categories
                        if (_calendars == null)
                        {
                            string db = GetBackupFile("HomeDomain", DataTypeHelper.GetDataBasePath(DataType.Calendar));
                            if (db == null)
                            {
                                return false;
                            }
                            // IosMajorVersion > 4 is passed to the calendar reader; a phone or
                            // ramdisk gives true.
                            _calendars = new CalendarManager(db, IosMajorVersion > 4).QueryData() ?? new List<CalendarModel>();
                        }
                        // One list feeds both categories: Calendar takes the entries whose
                        // IsReminder is false, and Reminder takes those whose IsReminder is true.
                        foreach (CalendarModel calendar in _calendars.Where(c => c.IsReminder == (model.DataType == ScanDataType.Reminder)))
                        {
                            CalendarViewModel vm = new CalendarViewModel();
                            vm.RowID = calendar.RowID;
                            vm.Summary = calendar.Summary;
                            vm.Description = calendar.Description;
                            vm.Location = calendar.Location;
                            vm.Url = calendar.Url;
                            vm.IsAllDay = calendar.AllDay;
                            // a reminder may have no start or end date
                            if (calendar.StartTime != 0)
                            {
                                // Times stored in the database are converted with the 2001-based
                                // timestamp helper. A zero start or end leaves both the DateTime
                                // and its string unset instead of converting 0.
                                vm.StartTime = CommonTool.GetDateTimeFromTimeStamp2001(calendar.StartTime);
                                vm.StartTimeString = vm.StartTime.Value.ToString("yyyy-MM-dd HH:mm");
                            }
                            if (calendar.EndTime != 0)
                            {
                                vm.EndTime = CommonTool.GetDateTimeFromTimeStamp2001(calendar.EndTime);
                                vm.EndTimeString = vm.EndTime.Value.ToString("yyyy-MM-dd HH:mm");
                            }
                            vm.IsReminder = calendar.IsReminder;
                            // Only a positive completion time is converted. Otherwise
                            // CompletionTime and CompletTimeString stay unset.
                            if (calendar.CompletionTime > 0)
                            {
                                vm.CompletionTime = CommonTool.GetDateTimeFromTimeStamp2001(calendar.CompletionTime);
                                vm.CompletTimeString = vm.CompletionTime.Value.ToString("yyyy-MM-dd HH:mm");
                            }
                            vm.IsDeleteData = calendar.IsDeleteData;
                            model.DataDetailList.Add(vm);
                        }
                        return true;
                    }
                case ScanDataType.SafariBookmark:
                    {
                        string db = GetBackupFile("HomeDomain", DataTypeHelper.GetDataBasePath(DataType.Bookmark));
                        if (db == null)
                        {
                            return false;
                        }
                        BookmarkManager manager = new BookmarkManager(db);
                        List<BookmarkModel> bookmarks = manager.QueryData() ?? new List<BookmarkModel>();
                        foreach (BookmarkModel bookmark in bookmarks)
                        {
                            SafariBookmarkViewModel vm = new SafariBookmarkViewModel();
                            // Key and ParentId carry the bookmark's own id and its parent's id. In
                            // this flat list they are the only link between an entry and its
                            // folder.
                            vm.Key = bookmark.Id;
                            vm.ParentId = bookmark.Parent;
                            vm.Title = bookmark.Title;
                            vm.Url = bookmark.Url;
                            vm.IsFolder = bookmark.IsFolder;
                            vm.IsDeleteData = bookmark.IsDeleteData;
                            model.DataDetailList.Add(vm);
                        }
                        return true;
                    }
                case ScanDataType.VoiceMome:
                    {
                        string db = GetBackupFile("MediaDomain", DataTypeHelper.GetDataBasePath(DataType.VoiceMemos));
                        if (db == null)
                        {
                            return false;
                        }
                        // the ramdisk's recordings are downloaded by the manager itself
                        List<ManifestDataModel> files = _sftpClient == null ? _source.GetFiles("MediaDomain", "Media/Recordings/") : new List<ManifestDataModel>();
                        VoiceMemosManager manager = new VoiceMemosManager(db, files, _sftpClient);
                        foreach (VoiceMemosModel memo in manager.QueryData() ?? new List<VoiceMemosModel>())
                        {
                            VoiceMomeViewModel vm = new VoiceMomeViewModel();
                            vm.Name = memo.Name;
                            // Dates use the 2001-based helper. The duration is formatted with hh,
                            // which is only the hours component: 3725 seconds gives "01:02:05",
                            // and any whole days are dropped.
                            vm.Date = CommonTool.GetDateTimeFromTimeStamp2001(memo.Date).ToString("yyyy-MM-dd HH:mm:ss");
                            vm.Duration = TimeSpan.FromSeconds(memo.Duration).ToString(@"hh\:mm\:ss");
                            vm.FilePath = memo.Path;
                            vm.RealPath = memo.RealPath;
                            // A recording with no file at RealPath is listed with size 0 instead
                            // of failing.
                            vm.FileSize = File.Exists(memo.RealPath) ? new FileInfo(memo.RealPath).Length : 0;
                            model.DataDetailList.Add(vm);
                        }
                        return true;
                    }
                case ScanDataType.WhatsApp:
                case ScanDataType.WhatsAppAttachment:
                    {
                        // one read of the chats serves both categories
                        if (_whatsAppChats == null)
                        {
                            // The chat database sits in the app group's container, while the
                            // attachment files are taken from the app's own domain with an empty
                            // path prefix.
                            string db = GetBackupFile("AppDomainGroup-group.net.whatsapp.WhatsApp.shared", "ChatStorage.sqlite");
                            if (db == null)
                            {
                                return false;
                            }
                            WhatsAppManager manager = new WhatsAppManager(db, _source.GetFiles("AppDomain-net.whatsapp.WhatsApp", ""), _sftpClient);
                            // A missing database leaves _whatsAppChats null, so the other category
                            // of the pair looks for it again.
                            _whatsAppChats = manager.GetChatSession() ?? new List<ChatSessionModel>();
                        }
                        foreach (ChatSessionModel chat in _whatsAppChats)
                        {
                            if (model.DataType == ScanDataType.WhatsApp)
                            {
                                model.DataDetailList.Add(new WhatsAppViewModel(chat));
                                continue;
                            }
                            foreach (WAMessageModel message in chat.MsgModelList)
                            {
                                foreach (WAmessageAttachModel attachment in message.MsgAttachList ?? new List<WAmessageAttachModel>())
                                {
                                    WAttachViewModel vm = new WAttachViewModel();
                                    vm.AttachZpk = attachment.AttachZpk;
                                    vm.AttachMsgId = attachment.AttachMsgId;
                                    vm.AttachFileSize = attachment.AttachFileSize;
                                    // Both the local path and the real path get
                                    // RealAttachLocalPath. Deletion state comes from the chat's
                                    // IsDeleted.
                                    vm.AttachLocalPath = attachment.RealAttachLocalPath;
                                    vm.AttachRealPath = attachment.RealAttachLocalPath;
                                    vm.AttachThumbPath = attachment.AttachThumbPath;
                                    vm.AttachUrl = attachment.AttachUrl;
                                    vm.AttachTitle = attachment.AttachTitle;
                                    vm.AttachVcardName = attachment.AttachVcardName;
                                    vm.AttachVcardString = attachment.AttachVcardString;
                                    vm.AttachmentType = attachment.AttachType;
                                    vm.IsDeleteData = chat.IsDeleted;
                                    model.DataDetailList.Add(vm);
                                }
                            }
                        }
                        return true;
                    }
                case ScanDataType.Skype:
                case ScanDataType.SkypeAttachment:
                    {
                        // each account's main.db, in its folder of the app's container; one read serves both categories
                        const string skype = "AppDomain-com.skype.skype", folder = "Library/Application Support/Skype/";
                        if (_skypeUsers == null)
                        {
                            _skypeUsers = new List<SkypeUserViewModel>();
                            // GetNames yields the account folder names under that folder, and each
                            // one that has a main.db becomes one SkypeUserViewModel. GetBackupFile
                            // is handed to the manager as a lambda, so the manager can resolve
                            // further files in the same domain.
                            foreach (string account in _source.GetNames(skype, folder))
                            {
                                string db = GetBackupFile(skype, folder + account + "/main.db");
                                if (db != null)
                                {
                                    SkypeManager manager = new SkypeManager(db, path => GetBackupFile(skype, path));
                                    SkypeUserViewModel user = new SkypeUserViewModel();
                                    user.SConversationModelList = manager.GetConversations();
                                    user.UserName = manager.SkypeName;
                                    _skypeUsers.Add(user);
                                }
                            }
                        }
                        // When no account has a database, _skypeUsers stays an empty list rather
                        // than null, so both categories return false without searching again.
                        if (_skypeUsers.Count == 0)
                        {
                            return false;
                        }
                        foreach (SkypeUserViewModel user in _skypeUsers)
                        {
                            if (model.DataType == ScanDataType.Skype)
                            {
                                model.DataDetailList.Add(user);
                                continue;
                            }
                            // Only messages whose attachment has a local file path are listed, and
                            // each size is read from that local file.
                            foreach (SMessageModel message in user.SConversationModelList.SelectMany(c => c.SmessageModelList).Where(m => m.Attachment != null && m.Attachment.LocalfilePath != null))
                            {
                                SkypeAttachViewModel vm = new SkypeAttachViewModel();
                                vm.AttachMsgId = message.Id;
                                vm.AttachTitle = message.Attachment.FileName;
                                vm.AttachLocalPath = message.Attachment.LocalfilePath;
                                vm.AttachFileSize = new FileInfo(message.Attachment.LocalfilePath).Length;
                                model.DataDetailList.Add(vm);
                            }
                        }
                        return true;
                    }
                case ScanDataType.Note:
                    {
                        // notes.sqlite, and from iOS 9 NoteStore.sqlite beside it
                        Dictionary<DBTypeEnum, string> databases = new Dictionary<DBTypeEnum, string>();
                        string store = GetBackupFile("AppDomainGroup-group.com.apple.notes", "NoteStore.sqlite");
                        string notes = GetBackupFile("HomeDomain", DataTypeHelper.GetDataBasePath(DataType.Notes));
                        if (store != null)
                        {
                            databases[DBTypeEnum.Notes] = store;
                        }
                        if (notes != null)
                        {
                            databases[DBTypeEnum.NotesLow] = notes;
                        }
                        NoteDataDAL reader = new NoteDataDAL(IosVersion);
                        // Either database may be missing, and the dictionary can even be empty.
                        // The result of InitDFUDataBase alone decides whether the category counts
                        // as found.
                        if (!reader.InitDFUDataBase(databases))
                        {
                            return false;
                        }
                        reader.QueryDataBaseData();
                        reader.QueryDataBaseDelData();
                        // Live notes and deleted notes are listed together, each carrying its
                        // IsDeleteData.
                        foreach (NoteModel note in reader.NoteItemList.Concat(reader.NoteDelItemList))
                        {
                            NoteViewModel vm = new NoteViewModel();
                            vm.RowId = note.RowId;
                            vm.Author = note.Author;
                            vm.Title = note.Title;
                            vm.Content = note.Content;
                            // Both dates are always assigned, so the .Value calls on the next
                            // lines always have a value.
                            vm.CreatDate = CommonTool.GetDateTimeFromTimeStamp2001(note.CreatDate);
                            vm.CreatDateString = vm.CreatDate.Value.ToString("yyyy-MM-dd HH:mm");
                            vm.ModifyDate = CommonTool.GetDateTimeFromTimeStamp2001(note.ModifyDate);
                            vm.ModifyDateString = vm.ModifyDate.Value.ToString("yyyy-MM-dd HH:mm");
                            vm.IsDeleteData = note.IsDeleteData;
                            model.DataDetailList.Add(vm);
                        }
                        return true;
                    }
                case ScanDataType.VoiceMail:
                    {
                        string db = GetBackupFile("HomeDomain", DataTypeHelper.GetDataBasePath(DataType.VoiceMail));
                        // The reader is built before the database check. Because of the ||,
                        // InitDFUDataBase runs only when the database was found.
                        VoiceMailDataDAL reader = new VoiceMailDataDAL(IosVersion);
                        if (db == null || !reader.InitDFUDataBase(new Dictionary<DBTypeEnum, string> { { DBTypeEnum.VoiceMail, db } }))
                        {
                            return false;
                        }
                        // the recordings, as the reader looks them up: each record's key is the plain local
                        // file, a full path, which the reader's Path.Combine with its folder keeps as it is
                        reader.mbFileRecords = _source.GetFiles("HomeDomain", "Library/Voicemail/")
                            .Select(f => new MBFileRecord { Domain = "HomeDomain", Path = f.FilePath, key = f.FileBackUpPath }).ToList();
                        // currentPath is set before QueryDataBaseData, so the reader already has
                        // both its file records and this folder when it queries.
                        reader.currentPath = CommonTool.GetTempFolderPath();
                        reader.QueryDataBaseData();
                        foreach (VoiceMailModel voicemail in reader.VoiceMailList ?? new List<VoiceMailModel>())
                        {
                            VoiceMailViewModel vm = new VoiceMailViewModel();
                            vm.Name = voicemail.Sender;
                            // Voicemail dates are converted from 1970-based timestamps, unlike the
                            // 2001-based ones used elsewhere in this method.
                            vm.CallDate = CommonTool.GetDateTimeFromTimeStamp1970(voicemail.Date);
                            vm.Duration = TimeSpan.FromSeconds(voicemail.Duration).ToString(@"hh\:mm\:ss");
                            vm.FilePath = voicemail.FilePath;
                            vm.FileName = voicemail.FileName;
                            model.DataDetailList.Add(vm);
                        }
                        return true;
                    }
                case ScanDataType.SafariHistory:
                    {
                        string db = GetBackupFile("AppDomain-com.apple.mobilesafari", "Library/Safari/History.db");
                        SafariHistoryDataDAL reader = new SafariHistoryDataDAL(IosVersion);
                        // The category fails if the database is missing, cannot be initialised, or
                        // its live rows cannot be read. Deleted rows are queried only after all
                        // three have succeeded.
                        if (db == null || !reader.InitDFUDataBase(new Dictionary<DBTypeEnum, string> { { DBTypeEnum.SafariHistory, db } }) || !reader.QueryDataBaseData())
                        {
                            return false;
                        }
                        reader.QueryDataBaseDelData();
                        foreach (SafariHistoryModel history in reader.SafariHistoryList.Concat(reader.SafariHistoryDelItemList))
                        {
                            // History entries reuse SafariBookmarkViewModel with Url taken from
                            // the redirect destination, so OpenDetailView shows them in the
                            // bookmark detail view.
                            SafariBookmarkViewModel vm = new SafariBookmarkViewModel();
                            vm.Key = history.RowId;
                            vm.Title = history.Title;
                            vm.Url = history.RedirectDistinationUrl;
                            vm.LastVisitDate = CommonTool.GetDateTimeFromTimeStamp2001(history.LastVisitDate);
                            vm.IsDeleteData = history.IsDeleteData;
                            model.DataDetailList.Add(vm);
                        }
                        return true;
                    }
                case ScanDataType.iBook:
                    {
                        // the books are read off the phone or the ramdisk; a backup holds none
                        if (_manifestData != null || (_sftpClient == null && Device == null))
                        {
                            return false;
                        }
                        // For a live source _decryptFolder is <temp>\<recover type>, so books go
                        // into its Books subfolder, which BuildDir creates first.
                        string folder = Path.Combine(_decryptFolder, "Books");
                        CommonTool.BuildDir(folder);
                        // The flag is true together with the SFTP client and false together with
                        // the phone, matching the source that is passed.
                        BooksManager manager = _sftpClient != null ? new BooksManager(_sftpClient, true, folder) : new BooksManager(Device, false, folder);
                        manager.ReadPlistData();
                        foreach (BookDataModal book in manager.BooksDataList)
                        {
                            iBookViewModel vm = new iBookViewModel();
                            vm.BookName = book.BooksName;
                            vm.Author = book.BooksArtist;
                            vm.Path = book.BooksPath;
                            vm.IBooksize = book.BooksSize;
                            vm.Size = book.BooksSizeString;
                            // Format is the extension without its dot, so "Book.epub" gives
                            // "epub"; a null path gives "".
                            vm.Format = Path.GetExtension(book.BooksPath ?? "").TrimStart('.');
                            model.DataDetailList.Add(vm);
                        }
                        return true;
                    }
                case ScanDataType.Music:
                case ScanDataType.Video:
                case ScanDataType.Playlist:
                case ScanDataType.AudioBook:
                    {
                        // the media library is read off the phone or the ramdisk; a backup holds none
                        if (_manifestData != null || (_sftpClient == null && Device == null))
                        {
                            return false;
                        }
                        // One read of the media library serves Music, Video, Playlist and
                        // AudioBook. It runs in this order: open, query the library, close, and
                        // then query the deleted tracks.
                        if (_mediaLibrary == null)
                        {
                            string folder = Path.Combine(_decryptFolder, "Media");
                            _mediaLibrary = _sftpClient != null ? new MediaLibrarySqliteParse(_sftpClient, true, folder) : new MediaLibrarySqliteParse(Device, false, folder);
                            _mediaLibrary.OpenDB();
                            _mediaLibrary.QueryMediaLibrary();
                            _mediaLibrary.CloseDB();
                            _mediaLibrary.QueryDeleteTracks();
                        }
                        if (model.DataType == ScanDataType.Playlist)
                        {
                            foreach (SqliteDAO.Model.MediaModel.PlaylistFromSqlite playlist in _mediaLibrary.PlaylistList)
                            {
                                model.DataDetailList.Add(new MediaPlaylistViewModel(playlist));
                            }
                        }
                        else if (model.DataType == ScanDataType.AudioBook)
                        {
                            // Audiobooks are picked by media type and shown as iBookViewModel
                            // items. A null FileSize gives a size of 0, and the format comes from
                            // the extension of the track's Location.
                            foreach (TrackFromSqlite track in _mediaLibrary.TrackList.Where(t => t.Media_Type == (int)MediaType.Audiobook))
                            {
                                iBookViewModel vm = new iBookViewModel();
                                vm.BookName = track.Title;
                                vm.Path = track.Path;
                                vm.IBooksize = track.FileSize != null ? track.FileSize.ByteCount : 0;
                                vm.Size = CommonTool.GetFileSizeString(vm.IBooksize, 1);
                                vm.Format = Path.GetExtension(track.Location ?? "").TrimStart('.');
                                vm.IsDeleteData = track.IsDeleteData;
                                model.DataDetailList.Add(vm);
                            }
                        }
                        else
                        {
                            // Music and Video are split on IsVideo, and both leave out audiobooks,
                            // so each track lands in at most one of the three track categories.
                            foreach (TrackFromSqlite track in _mediaLibrary.TrackList.Where(t => t.IsVideo == (model.DataType == ScanDataType.Video) && t.Media_Type != (int)MediaType.Audiobook))
                            {
                                model.DataDetailList.Add(new MediaTrackViewModel(track));
                            }
                        }
                        return true;
                    }
                case ScanDataType.Ringtone:
                    {
                        if (_manifestData != null || (_sftpClient == null && Device == null))
                        {
                            return false;
                        }
                        string folder = Path.Combine(_decryptFolder, "Ringtone");
                        // A ringtone parser follows the same source choice as books and media: the
                        // SFTP client with true, or the phone with false.
                        ParseRingtone parser = _sftpClient != null ? new ParseRingtone(_sftpClient, true, folder) : new ParseRingtone(Device, false, folder);
                        foreach (RingtoneModel ringtone in parser.Parse())
                        {
                            TrackFromSqlite track = new TrackFromSqlite();
                            // a ringtone the phone no longer lists is titled by its file's name
                            track.Title = string.IsNullOrEmpty(ringtone.FileName) ? ringtone.Name : ringtone.FileName;
                            track.Path = ringtone.FilePath;
                            // Size and duration are cast to uint for the track wrappers. Each
                            // ringtone becomes a TrackFromSqlite, so it is shown through
                            // MediaTrackViewModel like music.
                            track.FileSize = new IPodTrackSize((uint)ringtone.FileSize);
                            track.TrackLength = new IPodTrackLength((uint)ringtone.Duration);
                            track.IsDeleteData = ringtone.IsDeleteData;
                            model.DataDetailList.Add(new MediaTrackViewModel(track));
                        }
                        return true;
                    }
                case ScanDataType.CameraRoll:
                case ScanDataType.PhotoStream:
                case ScanDataType.PhotoLibrary:
                    {
                        if (_photos == null)
                        {
                            string db = GetBackupFile("CameraRollDomain", DataTypeHelper.GetDataBasePath(DataType.Photo));
                            if (db == null)
                            {
                                return false;
                            }
                            // The manager follows the source: the SFTP client for the ramdisk, the
                            // phone when there is no manifest, and the backup otherwise. A missing
                            // database leaves _photos null, so the other photo categories look for
                            // it again.
                            _photoManager = _sftpClient != null ? new PhotoManager(db, _sftpClient) : _manifestData == null ? new PhotoManager(db, Device) : new PhotoManager(db);
                            _photos = _photoManager.QueryData() ?? new List<SqliteDAO.Model.PhotoModel>();
                        }
                        // CameraRoll and PhotoStream map to their own photo types; any other
                        // category that reaches this line means PhotoLibrary.
                        SqliteDAO.Model.PhotoType type = model.DataType == ScanDataType.CameraRoll ? SqliteDAO.Model.PhotoType.CameroRoll
                            : model.DataType == ScanDataType.PhotoStream ? SqliteDAO.Model.PhotoType.PhotoStream : SqliteDAO.Model.PhotoType.PhotoLibrary;
                        foreach (SqliteDAO.Model.PhotoModel photo in _photos.Where(p => p.Type == type))
                        {
                            string local = null;
                            if (_manifestData != null)
                            {
                                // a photo stream photo is kept in MediaDomain
                                string relative = "Media/" + photo.Path.Replace('\\', '/').TrimStart('/');
                                local = GetBackupFile("CameraRollDomain", relative) ?? GetBackupFile("MediaDomain", relative);
                                // A backup photo whose file cannot be found is left out of the
                                // list. From a live source every record is listed, with LocalPath
                                // null.
                                if (local == null)
                                {
                                    continue;
                                }
                            }
                            PhotoViewModel vm = new PhotoViewModel();
                            vm.Zpk = photo.Zpk;
                            vm.Name = photo.Name;
                            vm.FilePath = photo.Path;
                            vm.LocalPath = local;
                            vm.BackupFilePath = local;
                            // The size from the database is kept when it is positive, and also for
                            // live sources. Only a backup photo with a size of 0 or less takes the
                            // length of its local file.
                            vm.FileSize = photo.FileSize > 0 || local == null ? photo.FileSize : new FileInfo(local).Length;
                            vm.Width = photo.Width;
                            vm.Height = photo.Height;
                            vm.IsVideo = photo.IsVideo;
                            vm.CreateTime = CommonTool.GetDateTimeFromTimeStamp2001(photo.CreatTime);
                            vm.ModifyTime = CommonTool.GetDateTimeFromTimeStamp2001(photo.ModifyTime);
                            vm.PhotoType = photo.Type;
                            vm.PhotoThumbnailDirectory = photo.ThumbnailImageDirectory;
                            vm.PhotoSource = recoverType;
                            model.DataDetailList.Add(vm);
                        }
                        return true;
                    }
                case ScanDataType.AppDocument:
                case ScanDataType.AppPhoto:
                case ScanDataType.AppAudio:
                case ScanDataType.AppVideo:
                    {
                        // one pass over the apps' files fills the four app categories
                        if (_appFileManager == null)
                        {
                            // find returns the list's model for a category, or a new DataTypeModel
                            // outside the list. The manager therefore always gets four targets,
                            // even when some app categories are not in the list.
                            Func<ScanDataType, DataTypeModel> find = t => _buttonModelList.FirstOrDefault(m => m.DataType == t) ?? new DataTypeModel(t);
                            if (_sftpClient != null)
                            {
                                _appFileManager = new AppFileManager(_sftpClient, find(ScanDataType.AppDocument), find(ScanDataType.AppPhoto), find(ScanDataType.AppAudio), find(ScanDataType.AppVideo), this);
                                _appFileManager.GetDataBySftp();
                            }
                            else if (_manifestData == null)
                            {
                                _appFileManager = new AppFileManager(Device, find(ScanDataType.AppDocument), find(ScanDataType.AppPhoto), find(ScanDataType.AppAudio), find(ScanDataType.AppVideo), this);
                                _appFileManager.GetData();
                            }
                            else
                            {
                                // From a backup the manager works on the manifest's file records,
                                // using the iCloud list for an iCloud backup, and it is told
                                // whether the backup is encrypted.
                                _appFileManager = new AppFileManager(_decription, _icloudBackup != null ? _manifestManager.IcloudMbFileModleList : _manifestManager.MbFileModelList, _decription != null,
                                    find(ScanDataType.AppDocument), find(ScanDataType.AppPhoto), find(ScanDataType.AppAudio), find(ScanDataType.AppVideo), this);
                                _appFileManager.GetDataByBackup();
                            }
                        }
                        // The manager fills the four models directly. The first app category runs
                        // the pass, and later ones only check their own model, which succeeds when
                        // it received details or apps.
                        return model.DataDetailList.Count > 0 || model.AppList.Count > 0;
                    }
            }
            // A category with no case above returns false, so Scan hides its marker.
            return false;
        }

        /// <summary>
        /// Downloads the chosen categories of the iCloud backup, with the progress window, before
        /// they are read.
        /// </summary>
        private void DownloadICloudFiles()
        {
            // The selection is taken on the scan thread before Invoke, so the download covers the
            // same categories the scan then reads.
            List<DataTypeModel> selected = _buttonModelList.Where(m => m.IsSelected).ToList();
            // Dispatcher.Invoke runs the window on the UI thread and blocks the calling thread
            // until the delegate returns. ShowDialog returns only when the window closes, so Scan
            // waits until the download ends.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressWindow progress = new ProgressWindow();
                progress.Owner = MainWindowManager.getInstence().MainWindowObject;
                ExportProgressViewModel download = new ExportProgressViewModel(_icloudBackup, _icloudClient, progress, selected);
                progress.DataContext = download;
                // The download is started before ShowDialog, because ShowDialog does not return
                // until the window is closed.
                download.StartDownloadICloudFiles();
                progress.ShowDialog();
            }));
        }

        /// <summary>
        /// The local path of the source's file (ScanSource.GetBackupFile); null when the source
        /// doesn't hold it.
        /// </summary>
        public string GetBackupFile(string domain, string relativePath)
        {
            // _source is null until Scan creates it, so this works only during or after a scan.
            // The Skype case also hands it to SkypeManager to resolve further paths.
            return _source.GetBackupFile(domain, relativePath);
        }

        /// <summary>
        /// The backup's iOS major version (the readers of iOS 4 and 5 databases are chosen by it);
        /// a phone or the ramdisk counts as a recent one.
        /// </summary>
        private int IosMajorVersion
        {
            get
            {
                int major;
                string version = _backupModel != null ? _backupModel.IosVersion : null;
                // For example, "10.3.1" gives 10. A null, empty or non-numeric first part gives
                // int.MaxValue, which makes a phone or ramdisk count as the newest version in the
                // version checks.
                return !string.IsNullOrEmpty(version) && int.TryParse(version.Split('.')[0], out major) ? major : int.MaxValue;
            }
        }

        /// <summary>
        /// The backup's iOS version, as 005's readers take it; a phone or the ramdisk counts as a
        /// recent one.
        /// </summary>
        private Version IosVersion
        {
            get
            {
                Version version;
                // "10.3.1" parses whole. "10" fails Version.TryParse, which needs at least a major
                // and a minor part, and becomes 10.0 through IosMajorVersion. Without a backup the
                // result is int.MaxValue.0.
                return _backupModel != null && Version.TryParse(_backupModel.IosVersion, out version) ? version : new Version(IosMajorVersion, 0);
            }
        }

        /// <summary>
        /// The connected phone; null when there's none.
        /// </summary>
        private iDevice Device
        {
            get
            {
                // This is read on every access, so it gives whichever phone the main window holds
                // at that moment.
                MainWindowViewModel main = MainWindowManager.getInstence().MainWindowViewModelObj;
                return main != null ? main.idevice : null;
            }
        }

        /// <summary>
        /// Copies one contact record field by field into a ContactViewModel, converting its
        /// 2001-based dates to DateTime.
        /// </summary>
        private static ContactViewModel ToContactViewModel(SqliteDAO.Model.ContactModel contact)
        {
            ContactViewModel vm = new ContactViewModel();
            vm.FirstName = contact.FirstName;
            vm.LastName = contact.LastName;
            vm.MiddleName = contact.MiddleName;
            vm.NickName = contact.NickName;
            vm.Notes = contact.Note;
            vm.Company = contact.Company;
            vm.Department = contact.Department;
            vm.JobTitle = contact.JobTitle;
            // A birthday of 0 is one the contact doesn't have.
            vm.Birthdate = contact.BirthDay != 0 ? CommonTool.GetDateTimeFromTimeStamp2001(contact.BirthDay) : (DateTime?)null;
            vm.Image = contact.Image;
            vm.IsDeleteData = contact.IsDeleteData;
            vm.ValueList = new List<ContactValueViewModel>();
            // A null detail list gives an empty ValueList instead of a null one.
            foreach (SqliteDAO.Model.ContactDetailModel value in contact.ContactDetailList ?? new List<SqliteDAO.Model.ContactDetailModel>())
            {
                ContactValueViewModel valueVM = new ContactValueViewModel();
                valueVM.ContentType = value.ContentType;
                valueVM.Label = value.Label;
                valueVM.Value = value.Value;
                // Only anniversary values get their date converted; other kinds leave Date unset.
                if (value.ContentType == SqliteDAO.Model.ContactContentType.Anniversary)
                {
                    valueVM.Date = CommonTool.GetDateTimeFromTimeStamp2001(value.Date);
                }
                valueVM.Service = value.Service;
                valueVM.City = value.City;
                valueVM.Street = value.Street;
                valueVM.State = value.State;
                valueVM.Country = value.Country;
                valueVM.PostalCode = value.PotalCode;
                valueVM.CountryCode = value.CountryCode;
                vm.ValueList.Add(valueVM);
            }
            return vm;
        }

        /// <summary>
        /// Opens the category's detail view on its scanned model, coming back to this scan view.
        /// </summary>
        public void OpenDetailView(DataTypeModel model)
        {
            // A category with no case here leaves view null, so the content view is not replaced.
            UserControl view = null;
            object viewModel = null;
            switch (model.DataType)
            {
                case ScanDataType.Contact:
                    // Each view receives _scanView, the view it goes back to.
                    view = new ContactDetailView(_scanView);
                    viewModel = new ContactDetailViewModel(model);
                    break;
                case ScanDataType.CallHistory:
                    view = new CallDetailView(_scanView);
                    viewModel = new CallHistoryDetailViewModel(model);
                    break;
                case ScanDataType.Message:
                    view = new SMSDetailView(_scanView);
                    viewModel = new SMSDetailViewModel(model);
                    break;
                case ScanDataType.Calendar:
                case ScanDataType.Reminder:
                    view = new CalendarDetailView(_scanView);
                    viewModel = new CalendarDetailViewModel(model);
                    break;
                case ScanDataType.Note:
                    view = new NoteDetailView(_scanView);
                    viewModel = new NoteDetailViewModel(model);
                    break;
                case ScanDataType.SafariBookmark:
                case ScanDataType.SafariHistory:
                    view = new SafariBookmarkDetailView(_scanView);
                    viewModel = new SafariBookmarkDetailViewModel(model);
                    break;
                case ScanDataType.VoiceMome:
                    view = new VoiceMomeDetailView(_scanView);
                    // The SFTP client goes to the view models whose files may still be on the
                    // ramdisk; for other sources it is null.
                    viewModel = new VoiceMomeDetailViewModel(model, _sftpClient);
                    break;
                case ScanDataType.VoiceMail:
                    view = new VoiceMailDetailView(_scanView);
                    viewModel = new VoiceMailDetailViewModel(model, _sftpClient);
                    break;
                case ScanDataType.WhatsApp:
                    view = new WhatsAppDetailView(_scanView);
                    viewModel = new WhatsAppDetailViewModel(model, _sftpClient);
                    break;
                case ScanDataType.WhatsAppAttachment:
                    view = new WhatsAppAttachDetailView(_scanView);
                    viewModel = new WhatsAppAttachDetailViewModel(model, _sftpClient);
                    break;
                case ScanDataType.CameraRoll:
                case ScanDataType.PhotoStream:
                case ScanDataType.PhotoLibrary:
                    view = new PhotoDetaiView(_scanView);
                    // The photo and app view models reuse the managers the scan created, so this
                    // has to follow a scan that read those categories.
                    viewModel = new PhotoDetailViewModel(model, _photoManager, _sftpClient);
                    break;
                case ScanDataType.AppDocument:
                case ScanDataType.AppAudio:
                case ScanDataType.AppVideo:
                case ScanDataType.AppPhoto:
                    view = new AppDetailView(_scanView);
                    viewModel = new AppDetailViewModel(model, _appFileManager, _sftpClient);
                    break;
                case ScanDataType.MessageAttachment:
                    view = new MessageAttachDetailView(_scanView);
                    viewModel = new MessageAttachDetailViewModel(model);
                    break;
                case ScanDataType.Skype:
                    view = new SkypeDetailView(_scanView);
                    viewModel = new SkypeDetailViewModel(model);
                    break;
                case ScanDataType.SkypeAttachment:
                    view = new SkypeAttachDetailView(_scanView);
                    viewModel = new SkypeAttachDetailViewModel(model);
                    break;
                case ScanDataType.Playlist:
                    view = new PlaylistDetailView(_scanView);
                    viewModel = new PlaylistDetailViewModel(model, _sftpClient);
                    break;
                case ScanDataType.iBook:
                case ScanDataType.AudioBook:
                    view = new iBookDetailView(_scanView);
                    viewModel = new iBookDetailViewModel(model, _sftpClient);
                    break;
            }
            if (view != null)
            {
                view.DataContext = viewModel;
                // Assigning ContentView swaps the main window's content from the scan view to the
                // detail view.
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = view;
            }
        }

        /// <summary>
        /// Removes the files this scan decrypted or copied into the temp folder.
        /// </summary>
        public void DeleteDeviceBackup()
        {
            try
            {
                // A null or empty folder means there is nothing to delete. The recursive delete
                // also removes the Books, Media and Ringtone subfolders created during the scan.
                if (!string.IsNullOrEmpty(_decryptFolder) && Directory.Exists(_decryptFolder))
                {
                    Directory.Delete(_decryptFolder, true);
                }
            }
            catch (Exception ex)
            {
                // A failed delete is only logged, so the caller goes on as if the folder were
                // gone.
                LogMessager.WriteInfo("Delete scan temp folder error:" + ex.Message);
            }
        }
    }
}

/*
 * Abstract base for exporters that write recovered data of one ScanDataType as HTML, CSV, TXT or
 * VCF files. GenerateFiles runs a fixed sequence: PrepareData, then StartGenerateFiles, then
 * SaveGenerateFile only if both return true, and OnProgressComplete in every case. Subclasses get
 * their output location through GetSaveFilePath, which builds a dated export folder under the
 * constructor's directory, then a subfolder per data type, then a file path that does not collide
 * with an existing file, and stores it in SavePath. The item counters are protected state that
 * subclasses update and OnProgressComplete totals. Progress is reported to the UI only through the
 * events, each raised by a null-checked On... method.
 */
using System;
using System.Windows;
using System.IO;
using DataRecovery.ViewModel;
using ToolsBag.SysLog;

namespace DataRecovery.Utilities.Generate
{
    /// <summary>
    /// provider the common method
    /// </summary>
    public abstract class BaseGenerate
    {
        public delegate void ProgressValueHandler(int provalue);
        public delegate void ProgressCompleteHandler();
        /// <summary>
        /// Unlike the other handlers this one returns a string, but OnprogressMessageEvnet discards
        /// the returned value.
        /// </summary>
        public delegate string progressMessageHandler(string message);
        public delegate void ProgressSingleHandler(bool isSuccess);
        /// <summary>
        /// The params array lets a subscriber receive extra context along with the copy progress
        /// value.
        /// </summary>
        public delegate void CopyFileProgressHandler(double value, params object[] parms);

        #region Properties and Members

        /// <summary>
        /// Default values that both parameterized constructors overwrite; only the parameterless
        /// constructor keeps SafariBookmark and Html, and it leaves folderPath null.
        /// </summary>
        protected ScanDataType GenerateSource = ScanDataType.SafariBookmark;
        protected GenerateEnum GenerateType = GenerateEnum.Html;

        /// <summary>
        /// When true, CreatFolder adds a numeric suffix instead of reusing an existing folder, and
        /// GetFolderPath builds a fresh dated root; when false, GetFolderPath reuses CreatePath.
        /// </summary>
        public bool IsNewPath = true;
        /// <summary>
        /// Root export folder from the last GetFolderPath call with IsNewPath set; it is the only
        /// source of the base path when IsNewPath is false, and OnProgressComplete logs it.
        /// </summary>
        public string CreatePath = "";
        public string OutputPath = "";
        /// <summary>
        /// Starts as the directory given to the constructor; GetSaveFolderPath replaces it with the
        /// per-type subfolder, so later calls build from that subfolder.
        /// </summary>
        protected string folderPath
        { get; set; }

        /// <summary>
        /// Set by CreatFilePath to the account subfolder whenever a Skype export has an
        /// AccountName.
        /// </summary>
        protected string skypeFolder { get; set; }
        
        /// <summary>
        /// Used only when IsGenerateSkype is true and the name is not empty; CreatFilePath
        /// sanitizes it in place and puts files in a subfolder with that name.
        /// </summary>
        internal string AccountName = "";
        
        /// <summary>
        /// Full path of the output file, set only when CommonSaveFilePath succeeds.
        /// </summary>
        protected string SavePath
        { get; set; }

        public event ProgressValueHandler ProgressValueEvent;
        public event CopyFileProgressHandler CopyFileProgressEvent;
        public event progressMessageHandler progressMessageEvnet;
        public event ProgressCompleteHandler ProgressCompleteEvent;
        public event ProgressSingleHandler ProgressSingleEvent;

        /// <summary>
        /// Stays null when the three-argument constructor is used.
        /// </summary>
        protected DataRecovery.ViewModel.ViewModelBase ViewModelObject;
        internal bool IsGenerateSkype = false; 
        /// <summary>
        /// Progress counters that subclasses update during a run; CleanComputeNumber resets them
        /// all to zero.
        /// </summary>
        protected int totalItem = 0;
        protected int currentItem = 0;
        protected int successitem = 0;
        protected int failedItem = 0;
        /// <summary>
        /// Filled in by OnProgressComplete as whatever is left of totalItem after successes and
        /// failures.
        /// </summary>
        protected int skipedItem = 0;

        /// <summary>
        /// Set to true by Cacelled.
        /// </summary>
        protected bool threadBreak = false;
        public int SuccessItems { get { return successitem; } }
        public int FailedItems { get { return failedItem; } }
        public int SkipedItems { get { return skipedItem; } }

        private string currName = "";
        protected string CurrName { get { return currName; } set { currName = value; } }
        
        #endregion

        #region Function
        /// <summary>
        /// Leaves GenerateSource, GenerateType and the other fields at their initial values and
        /// writes no log header.
        /// </summary>
        public BaseGenerate()
        {

        }


        public BaseGenerate(ScanDataType generate, GenerateEnum generateType, string dir)
        {
            this.ViewModelObject = null;
            this.GenerateSource = generate;
            this.GenerateType = generateType;
            this.folderPath = dir;
            // Opens a log section that OnProgressComplete closes with a matching "End" line.
            LogMessager.WriteInfo(string.Format("----------------- Recovery {0} Data -----------------", generate.ToString()));
            LogMessager.WriteInfo(string.Format("Recovery Generate {0}", generateType.ToString()));
        }

        public BaseGenerate(ScanDataType generate, GenerateEnum generateType, ViewModelBase viewmodel, string dir)
        {
            // Same as the three-argument constructor, but also keeps the view model for
            // subclasses.
            this.ViewModelObject = viewmodel;
            this.GenerateSource = generate;
            this.GenerateType = generateType;
            this.folderPath = dir;
            LogMessager.WriteInfo(string.Format("----------------- Recovery {0} Data -----------------", generate.ToString()));
            LogMessager.WriteInfo(string.Format("Recovery Generate {0}", generateType.ToString()));
        }

        /// <summary>
        /// Call between runs on the same instance, because OnProgressComplete derives skipedItem
        /// from these counts and stale values would carry over.
        /// </summary>
        public void CleanComputeNumber()
        {
            currentItem = 0;
            totalItem = 0;
            successitem = 0;
            failedItem = 0;
            skipedItem = 0;

            this.currName = "";
        }

        public void OnCopyFileProgressValue(double value, params object[] parms)
        {
            // Raising an event that has no subscribers is a no-op; the same check is repeated in
            // each raiser below.
            if (CopyFileProgressEvent != null)
            {
                this.CopyFileProgressEvent(value, parms);
            }
        }
        public void OnprogressMessageEvnet(string message)
        {
            if (this.progressMessageEvnet != null)
            {
                this.progressMessageEvnet(message);
            }
        }

        public void OnProgressValue(int value)
        {
            if (this.ProgressValueEvent != null)
            {
                this.ProgressValueEvent(value);
            }
        }

        public void OnProgressSingleEvent(bool isSuccess)
        {
            if (this.ProgressSingleEvent != null)
            {
                this.ProgressSingleEvent(isSuccess);
            }
        }

        public void OnProgressComplete()
        {
            // Pushes the progress value to 100 before the complete event, so subscribers see a
            // full bar whether the run succeeded or not.
            this.OnProgressValue(100);
            // Example: totalItem 10, successitem 6, failedItem 3 gives skipedItem 1. It is
            // computed before ProgressCompleteEvent so handlers read the final SkipedItems.
            skipedItem = totalItem - successitem - failedItem;
            if (this.ProgressCompleteEvent != null)
            {
                this.ProgressCompleteEvent();
            }
            LogMessager.WriteInfo("Folder Path:" + CreatePath);
            LogMessager.WriteInfo(string.Format("----------------- Recovery {0} Data End-----------------", GenerateSource.ToString()));
        }




        /// <summary>
        /// Only logs and raises the threadBreak flag; it does not stop any work by itself.
        /// </summary>
        public void Cacelled()
        {
            LogMessager.WriteInfo("Cancel Recovery");
            this.threadBreak = true;
        }

        /// <summary>
        /// generate files, then create a file path to save devicefile
        /// </summary>
        public void GenerateFiles()
        {
            //success or failed got the result..to write in the save file
            if (PrepareData())
            {
                // SaveGenerateFile runs only when both earlier steps returned true; on failure the
                // log records which step failed.
                if (StartGenerateFiles())
                {
                    SaveGenerateFile();
                }
                else
                {
                    LogMessager.WriteInfo("Generate file is failed.");
                }
            }
            else
            {
                LogMessager.WriteInfo("Prepare data is failed.");
            }
            // Runs after every path, including failures, so listeners always get the completion
            // event and the closing log line.
            OnProgressComplete();
        }

        /// <summary>
        /// get datr
        /// </summary>
        /// <returns></returns>
        protected abstract bool PrepareData();

        /// <summary>
        /// generate file,some item pull data success, some item pull data is failed...start to generate is a success or success,return the result
        /// </summary>
        protected abstract bool StartGenerateFiles();

        /// <summary>
        ///  final,save a file. maybe the pull result to write a table by HTML or the pull result to write the content by txt
        /// </summary>
        protected abstract void SaveGenerateFile();

        /// <summary>
        /// scan thread break set this is true
        /// </summary>
        public abstract void SetThreadBreak();

  
        #endregion

        #region set save files path methods

        /// <summary>
        /// create the folder
        /// </summary>
        /// <returns></returns>
        protected string CreatFolder(string fatherFolderPath, string folderName)
        {
            // Keeps the requested name apart so that each numbered retry is built from the base
            // name and not from the previous attempt.
            string _folderName = folderName;
            string _path = Path.Combine(fatherFolderPath, _folderName);

            //if the folder exist, get a another name to set it is a new file, not replace the old file
            int i = 1;
            // With IsNewPath, names are tried as "Music", "Music-1", "Music-2" and so on until one
            // does not exist; with IsNewPath false an existing folder is reused as it is.
            while (Directory.Exists(_path)&&IsNewPath)
            {
                _folderName = folderName + "-" + i;
                _path = Path.Combine(fatherFolderPath, _folderName);
                i++;
            }
            // The folder is created only when it is missing, so a reused folder keeps its
            // contents.
            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }
            return _path;
        }

        protected string CreatFilePath(string fatherFolderPath, string fileName, string suffix)
        {
            string _fileName = "";
            string _filePath = "";
            // A missing parent folder returns an empty path, which CommonSaveFilePath treats as
            // failure.
            if (string.IsNullOrEmpty(fatherFolderPath))
            {
                LogMessager.WriteInfo("Father Folder Path is Null.");
                return "";
            }
            try
            {
                // If sanitizing leaves nothing, the localized default name from resource
                // text_Common_id_12 is used and is also assigned to fileName, the base for
                // numbered retries.
                _fileName = CommonTool.CorrectFileName(fileName);
                if (string.IsNullOrEmpty(_fileName))
                {
                    fileName = LanguageResManager.GetResourceValue("text_Common_id_12");
                    _fileName = fileName;
                }
                // Skype exports go into a subfolder named after the sanitized account, which is
                // created if needed and remembered in skypeFolder.
                if (IsGenerateSkype && !string.IsNullOrEmpty(AccountName))
                {
                    AccountName = CommonTool.CorrectFileName(AccountName);
                    fatherFolderPath = Path.Combine(fatherFolderPath, AccountName);
                    if (!Directory.Exists(fatherFolderPath))
                    {
                        Directory.CreateDirectory(fatherFolderPath);
                    }
                    skypeFolder = fatherFolderPath;
                }
                _filePath = Path.Combine(fatherFolderPath, _fileName + suffix);

            }
            catch (Exception ex)
            {
                // Any exception while building the name falls back to the localized default name
                // in the original parent folder, without the Skype account subfolder.
                fileName = LanguageResManager.GetResourceValue("text_Common_id_12");
                _fileName = fileName;
                _filePath = Path.Combine(fatherFolderPath, _fileName + suffix);
                LogMessager.WriteInfo("Create File Path is Error. Exception:" + ex.Message);
            }

            //if file name is same ,change a new name and save file
            int i = 1;
            // Avoids overwriting an existing file: if "Report.html" exists, "Report-1.html" is
            // tried, then "Report-2.html", keeping the same folder and suffix.
            while (File.Exists(_filePath))
            {
                _fileName = fileName + "-" + i;
                _filePath = Path.Combine(fatherFolderPath, _fileName + suffix);
                i++;
            }

            return _filePath;
        }

        /// <summary>
        /// get the path for save file.
        /// </summary>
        /// <returns></returns>
        protected string GetFolderPath()
        {
            string filepath = "";
            // A new export root is named from the localized product name, "-Export-" and today's
            // date in yyyy-MM-dd form, and is created under folderPath with a numeric suffix if
            // needed.
            if (IsNewPath)
            {
                string root = LanguageResManager.GetResourceValue("Product_Name") + "-Export-" + DateTime.Now.ToString("yyyy-MM-dd");
                filepath = CreatFolder(folderPath, root);
                CreatePath = filepath;
                OutputPath = filepath;
            }
            else
            {
                // Without IsNewPath the root from an earlier call is reused; if CreatePath is
                // still empty, the type folders below are created relative to that empty base.
                filepath = CreatePath;
            }

            // Each supported data type gets a fixed English subfolder under the root.
            switch (this.GenerateSource)
            {
                case ScanDataType.SafariBookmark:
                    filepath = CreatFolder(filepath, "Safari Bookmark");
                    break;
                case ScanDataType.CallHistory:
                    filepath = CreatFolder(filepath, "Call History");
                    break;
                case ScanDataType.Message:
                    filepath = CreatFolder(filepath, "Message");
                    break;
                case ScanDataType.WhatsApp:
                    filepath = CreatFolder(filepath, "WhatsApp");
                    break;
                case ScanDataType.WhatsAppAttachment:
                    filepath = CreatFolder(filepath, "WhatsApp Attachment");
                    break;
                case ScanDataType.Skype:
                    filepath = CreatFolder(filepath, "Skype");
                    break;
                case ScanDataType.SkypeAttachment:
                    filepath = CreatFolder(filepath, "Skype Attachment");
                    break;
                case ScanDataType.MessageAttachment:
                    filepath = CreatFolder(filepath, "Message Attachment");
                    break;
                case ScanDataType.SafariHistory:
                    filepath = CreatFolder(filepath, "Safari History");
                    break;
                case ScanDataType.Note:
                    filepath = CreatFolder(filepath, "Note");
                    break;
                case ScanDataType.Calendar:
                    filepath = CreatFolder(filepath, "Calendar");
                    break;
                case ScanDataType.Reminder:
                    filepath = CreatFolder(filepath, "Reminder");
                    break;
                case ScanDataType.Contact:
                    filepath = CreatFolder(filepath, "Contact");
                    break;
                case ScanDataType.VoiceMail:
                    filepath = CreatFolder(filepath, "Voice Mail");
                    break;
                case ScanDataType.VoiceMome:
                    filepath = CreatFolder(filepath, "Voice Mome");
                    break;
                case ScanDataType.CameraRoll:
                    filepath = CreatFolder(filepath, "Camera Roll");
                    break;
                case ScanDataType.PhotoStream:
                    filepath = CreatFolder(filepath, "Photo Stream");
                    break;
                case ScanDataType.PhotoLibrary:
                    filepath = CreatFolder(filepath, "Photo Library");
                    break;
                case ScanDataType.Music:
                    filepath = CreatFolder(filepath, "Music");
                    break;
                case ScanDataType.Video:
                    filepath = CreatFolder(filepath, "Video");
                    break;
                case ScanDataType.AudioBook:
                    filepath = CreatFolder(filepath, "Audio Book");
                    break;
                case ScanDataType.Ringtone:
                    filepath = CreatFolder(filepath, "Ringtone");
                    break;
                case ScanDataType.Playlist:
                    filepath = CreatFolder(filepath, "Playlist");
                    break;


                case ScanDataType.AppPhoto:
                    filepath = CreatFolder(filepath, "App Photo");
                    break;
                case ScanDataType.AppAudio:
                    filepath = CreatFolder(filepath, "App Audio");
                    break;
                case ScanDataType.AppVideo:
                    filepath = CreatFolder(filepath, "App Video");
                    break;
                case ScanDataType.AppDocument:
                    filepath = CreatFolder(filepath, "App Document");
                    break;

                case ScanDataType.iBook:
                    filepath = CreatFolder(filepath, "iBook");
                    break;
                default:
                    // A data type with no case here yields an empty path, which makes
                    // GetSaveFolderPath return false and the save fail.
                    filepath = "";
                    break;
            }
            return filepath;
        }

        /// <summary>
        /// generate the different string name, avoid the same file name, the program can not save
        /// </summary>
        /// <returns></returns>
        protected string GetFileName(string filename)
        {
            string _filename = "";
            // The date is formatted as yyyy-MM-dd, so exports of the same type on the same day get
            // the same base name and are told apart later by CreatFilePath's numeric suffix.
            string timestr = DateTime.Now.ToString("yyyy-MM-dd");
            switch (this.GenerateSource)
            {
                case ScanDataType.SafariBookmark:
                    _filename = "SafariBookmark-" + timestr;
                    break;
                case ScanDataType.CallHistory:
                // Call history and message exports take the caller's name; CommonSaveFilePath
                // passes an empty name here, so in that path these two types always get the
                // localized default name.
                case ScanDataType.Message:
                    if (string.IsNullOrEmpty(filename))
                    {
                        _filename = LanguageResManager.GetResourceValue("text_Common_id_12");
                    }
                    else
                    {
                        _filename = filename;
                    }
                    break;
                case ScanDataType.SafariHistory:
                    _filename = "SafariHistory-" + timestr;
                    break;
                case ScanDataType.Note:
                    _filename = "Note-" + timestr;
                    break;
                case ScanDataType.Calendar:
                    _filename = "Calendar-" + timestr;
                    break;
                case ScanDataType.Reminder:
                    _filename = "Reminder-" + timestr;
                    break;
                case ScanDataType.Contact:
                    _filename = "Contact-" + timestr;
                    break;
                case ScanDataType.VoiceMail:
                    _filename = "VoiceMail-" + timestr;
                    break;
                // Any other data type gets an empty name, which CommonSaveFilePath logs and
                // rejects.
                default:
                    break;
            }
            return _filename;
        }

        /// <summary>
        /// get the file extensions 
        /// </summary>
        /// <returns></returns>
        protected string GetFileSuffix()
        {
            string _fileSuffix = "";
            switch (GenerateType)
            {
                case GenerateEnum.Csv:
                    _fileSuffix = ".csv";
                    break;
                case GenerateEnum.Html:
                    _fileSuffix = ".html";
                    break;
                case GenerateEnum.Txt:
                    _fileSuffix = ".txt";
                    break;
                case GenerateEnum.Vcf:
                    _fileSuffix = ".vcf";
                    break;
                default:
                    // An unlisted GenerateType falls back to plain text.
                    _fileSuffix = ".txt";
                    break;
            }
            return _fileSuffix;
        }

        protected bool GetSaveFilePath()
        {
            bool ret = false;
            try
            {
                // Uses the per-type default file name and always creates the folder structure
                // first; any exception is logged and reported as false.
                ret = CommonSaveFilePath(null, true);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("GetSaveFilePath Exception:" + ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Lets the caller give the file name and choose whether the folder structure is built
        /// first.
        /// </summary>
        protected bool GetSaveFilePath(string filename, bool isCreate)
        {
            bool ret = false;
            try
            {
                ret = CommonSaveFilePath(filename, isCreate);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("GetSaveFilePath Exception:" + ex.Message);
                ret = false;
            }
            return ret;
        }

        private bool CommonSaveFilePath(string filename, bool isCreate)
        {
            // With isCreate false the folder step is skipped and the file is placed directly in
            // the current folderPath, which may still be the constructor's directory or a
            // subfolder from an earlier call.
            if (isCreate && !GetSaveFolderPath())
            {
                return false;
            }

            string _fileSuffix = GetFileSuffix();
            string _fileName = "";
            if (string.IsNullOrEmpty(filename))
            {
                // An empty or null name falls back to the per-type default from GetFileName.
                _fileName = GetFileName(filename);
            }
            else
            {
                _fileName = filename;
            }

            if (string.IsNullOrEmpty(_fileName))
            {
                LogMessager.WriteInfo("CommonSaveFilePath File Name is Null. source Name:" + filename);
                return false;
            }

            // folderPath here is the per-type subfolder when GetSaveFolderPath has just run.
            string _filePath = CreatFilePath(folderPath, _fileName, _fileSuffix);
            if (string.IsNullOrEmpty(_filePath))
            {
                return false;
            }
            // SavePath is changed only on success, so a failed call leaves the previous value in
            // place.
            SavePath = _filePath;
            return true;
        }

        protected bool GetSaveFolderPath()
        {
            // Builds the root and per-type folders; note that this replaces folderPath, so the
            // next call nests its new export root inside this subfolder.
            string _folderPath = GetFolderPath();
            if (string.IsNullOrEmpty(_folderPath))
            {
                LogMessager.WriteInfo("BaseCenerate GetSaveFolderPath Error, Folder Path Is Null Or Empty.");
                return false;
            }
            folderPath = _folderPath;

            // GetFolderPath normally creates the folder already; this second check covers a reused
            // CreatePath whose folder has since been removed.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return true;
        }

        /// <summary>
        /// character ellipsis
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        protected string CharacterEllipsisText(string text, int length)
        {
            // Example: "Bookmarks" with length 4 gives "Book...", so the result can be up to three
            // characters longer than length. text must not be null, and a negative length makes
            // Substring throw.
            if (text.Length>length)
            {
                return text.Substring(0, length) + "...";
            }
            else
            {
                return text;
            }
        }
        #endregion
    }
}

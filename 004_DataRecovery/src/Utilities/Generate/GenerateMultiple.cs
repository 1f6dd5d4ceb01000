/*
 * Exports a list of selected scan data types one after another into a shared output folder.
 * PrepareData must run first: it loads the per-type format settings from an export config plist,
 * or writes a default one, and then resolves the export folder. StartGenerateFiles counts the
 * items across non-folder entries. For each entry it then builds a per-type exporter: a text, CSV,
 * HTML or vCard writer chosen from the config for information types, or a file exporter for media
 * types. It wires that exporter's events to this class and runs it. The completion handler adds
 * the exporter's counts to running totals and passes its output folder on to the next exporter.
 * SetThreadBreak stops the loop and the active exporter.
 */
using DataRecovery.Utilities;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ContentViewModel;
using DeviceConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using ToolsBag;
using ToolsBag.SysLog;

namespace DataRecovery.Utilities.Generate
{
    public class GenerateMultiple : BaseGenerate
    {
        /// <summary>
        /// Read once from the main window view model in the constructor. InitMediaExportClass
        /// builds an exporter only for the recover types it lists.
        /// </summary>
        private RecoverType _recoverType = RecoverType.Other;
        /// <summary>
        /// Per-type formats keyed by ScanDataType name, plus the "Export Location" key. Loaded in
        /// PrepareData and then required by ReadExportPath and MatchExportConfigOption.
        /// </summary>
        private Dictionary<string, object> _exportDict = null;
        private string _exportPath = "";
        private GenerateEnum _generateEnum = GenerateEnum.None;
        /// <summary>
        /// The exporter for the type now being exported. The Init methods set it and the completion
        /// handler clears it.
        /// </summary>
        private BaseGenerate _baseGenarate;
        /// <summary>
        /// True until the first exporter completes. It is false after that, so later exporters
        /// reuse _generatePath instead of creating a new folder.
        /// </summary>
        private bool isAtNewPath = true;
        /// <summary>
        /// Output folder taken from the last completed exporter and handed to the next one.
        /// </summary>
        private string _generatePath="";
        private List<DataTypeModel> _selectDatas;

        private SFTPClient _sftpClient;
        /// <summary>
        /// Running totals, summed from each exporter's counts when it completes.
        /// </summary>
        private int _successNumber;
        private int _failedNumber;
        private int _skipNumber;
        public GenerateMultiple(List<DataTypeModel> selectDatas, SFTPClient sftpClient)
        {
            this._sftpClient = sftpClient;
            this._selectDatas = selectDatas;
            MainWindowManager mainWindowManager = MainWindowManager.getInstence();
            if (mainWindowManager.MainWindowViewModelObj != null)
            {
                _recoverType = mainWindowManager.MainWindowViewModelObj.recoverType;
            }
        }

        /// <summary>
        /// Fails only when nothing is selected. A missing or unreadable config is replaced by
        /// defaults rather than causing failure.
        /// </summary>
        protected override bool PrepareData()
        {
            if (_selectDatas==null||_selectDatas.Count==0)
            {
                LogMessager.WriteInfo("SelectDatas Is Null. GenerateMultiple PrepareData!");
                return false;
            }
            else
            {
                if (!ReadExportConfigData())
                {
                    LogMessager.WriteInfo("Get Generate Save File Path Is Error. Create Recover Default Config!");
                    //Create Default Config
                    GetExportDefaultConfig();
                }
                ReadExportPath();
            }
            return true;
        }
        protected override bool StartGenerateFiles()
        {
            currentItem = 0;
            // Folder entries are left out of the total, but the loop below still walks every
            // selected entry.
            var scanData = _selectDatas != null?_selectDatas.FindAll(s => !s.IsFolder):null ;
            // Example: a Contact entry with 3 details and a CallHistory entry with 5 give
            // totalItem 8.
            totalItem = scanData.Sum(f => f.DataDetailList.Count);
            if (totalItem == 0)
            {
                return false;
            }
                for (int i = 0; i < _selectDatas.Count; ++i)
                {
                    // Checked before each entry, so a cancel takes effect between types.
                    if (threadBreak)
                    {
                        break;
                    }
                    switch (_selectDatas[i].DataType)
                    {
                        #region Infomation

                        case ScanDataType.Contact:
                        case ScanDataType.CallHistory:
                        case ScanDataType.Message:
                        case ScanDataType.Calendar:
                        case ScanDataType.Reminder:
                        case ScanDataType.Note:
                        case ScanDataType.SafariBookmark:
                        case ScanDataType.SafariHistory:
                        case ScanDataType.WhatsApp:
                        case ScanDataType.Skype:
                            InitInfomationExportClass(_selectDatas[i].DataType, _selectDatas[i]);
                            // Both continue here and break below move on to the next entry,
                            // because the switch is the last statement in the loop body.
                            continue;

                        #endregion
                        #region Media
                        case ScanDataType.VoiceMail:
                        case ScanDataType.CameraRoll:
                        case ScanDataType.PhotoStream:
                        case ScanDataType.PhotoLibrary:
                        case ScanDataType.Music:
                        case ScanDataType.Video:
                        case ScanDataType.Ringtone:
                        case ScanDataType.Playlist:
                        case ScanDataType.iBook:
                        case ScanDataType.AudioBook:
                        case ScanDataType.AppDocument:
                        case ScanDataType.AppPhoto:
                        case ScanDataType.AppAudio:
                        case ScanDataType.AppVideo:
                        case ScanDataType.MessageAttachment:
                        case ScanDataType.VoiceMome:
                        case ScanDataType.WhatsAppAttachment:
                        case ScanDataType.SkypeAttachment:
                            InitMediaExportClass(_selectDatas[i].DataType, _selectDatas[i]);
                            break;
                        #endregion
                        // Types not listed above are passed over.
                        default:
                        continue;
                    }

                }

                // The summed totals from the completion handler replace the base counters that
                // genaratge_ProgressSingleEvent incremented during the run.
                successitem = this._successNumber;
                failedItem = this._failedNumber;
                skipedItem = this._skipNumber;

                if (threadBreak)
                {
                    // Example: a cancel with total 10, success 4 and failed 1 gives skipped 5.
                    this.skipedItem = totalItem - this.successitem - this.failedItem;
                    return false;
                }
            return true;
        }

        /// <summary>
        /// Builds the exporter for an information type in the format chosen by
        /// MatchExportConfigOption, wires its events and runs it. An exception is logged and the
        /// loop goes on to the next entry.
        /// </summary>
        private void InitInfomationExportClass(ScanDataType scanData, ViewModelBase viewModel)
        {
            var generate = MatchExportConfigOption(scanData); 
            switch (generate)
            {
                case GenerateEnum.Csv:
                    _baseGenarate = new GenerateCsvFile(scanData,generate, viewModel, _exportPath);
                    break;
                case GenerateEnum.Html:
                    _baseGenarate = new GenerateHtmlFile(scanData, generate, viewModel, _exportPath);
                    break;
                case GenerateEnum.Txt:
                    _baseGenarate = new GenerateTextFile(scanData, generate, viewModel, _exportPath);
                    break;
                case GenerateEnum.Vcf:
                    _baseGenarate = new GenerateVcfFile(scanData, generate, viewModel, _exportPath);
                    break;
                // Formats other than Csv, Html, Txt and Vcf leave _baseGenarate as it was.
                default:
                    break;
            }
            
            if (_baseGenarate!=null)
            {
                try
	            {
                    // These shared path settings make each exporter after the first write into the
                    // folder the first one created.
                    _baseGenarate.IsNewPath = this.isAtNewPath;
                    _baseGenarate.CreatePath = this._generatePath;
                    // Handlers are attached before GenerateFiles so that the completion handler
                    // can collect this exporter's counts and path.
                    _baseGenarate.ProgressCompleteEvent += new ProgressCompleteHandler(genaratge_ProgressCompleteEvent);
                    _baseGenarate.CopyFileProgressEvent += new CopyFileProgressHandler(genaratge_CopyFileProgressEvent);
                    _baseGenarate.ProgressSingleEvent += new ProgressSingleHandler(genaratge_ProgressSingleEvent);
                    _baseGenarate.GenerateFiles();
	            }
	            catch (System.Exception ex)
	            {
                    LogMessager.WriteInfo(string.Format("Genarate Item: {0}, Genarate Type:{1}  Exception:{2}",scanData.ToString(), generate.ToString(), ex.Message));
	            }
            }

        }

        private void InitMediaExportClass(ScanDataType scanData, ViewModelBase viewModel)
        {
            // Both branches build the same FileExpoter; any other recover type leaves
            // _baseGenarate as it was.
            if (_recoverType == RecoverType.Advance)
            {
                _baseGenarate = new FileExpoter(scanData,GenerateEnum.Other,viewModel, _exportPath, _sftpClient);
            }
            else if (_recoverType == RecoverType.Device || _recoverType == RecoverType.Normal || _recoverType == RecoverType.Backup || _recoverType == RecoverType.iCloud)
            {
                _baseGenarate = new FileExpoter(scanData, GenerateEnum.Other,viewModel, _exportPath, _sftpClient);
            }

            if (_baseGenarate!=null)
            {
                try
	            {
                    _baseGenarate.IsNewPath = this.isAtNewPath;
                    _baseGenarate.CreatePath = this._generatePath;
                    _baseGenarate.ProgressCompleteEvent += new ProgressCompleteHandler(genaratge_ProgressCompleteEvent);
                    _baseGenarate.ProgressSingleEvent += new ProgressSingleHandler(genaratge_ProgressSingleEvent);
                    _baseGenarate.CopyFileProgressEvent += new CopyFileProgressHandler(genaratge_CopyFileProgressEvent);
                    _baseGenarate.GenerateFiles();
	            }
	            catch (Exception ex)
	            {
                    LogMessager.WriteInfo(string.Format("Genarate Item: {0}, Exception:{1}", scanData.ToString(), ex.Message));
	            }
            }
        }

        protected override void SaveGenerateFile()
        {
            
        }
            
        #region Generate Notification

        /// <summary>
        /// Runs when an exporter finishes. It adds that exporter's success, skip and failure counts
        /// to the totals and keeps its output folder for the next exporter and for OutputPath. It
        /// then detaches from the exporter and clears the field.
        /// </summary>
        void genaratge_ProgressCompleteEvent()
        {
            this._successNumber += this._baseGenarate.SuccessItems;
            this._skipNumber += _baseGenarate.SkipedItems;
            this._failedNumber += this._baseGenarate.FailedItems;
            this._generatePath = this._baseGenarate.CreatePath;
            // Only the single and complete handlers are detached; the copy-progress handler stays
            // attached to this exporter.
            _baseGenarate.ProgressSingleEvent -= new ProgressSingleHandler(genaratge_ProgressSingleEvent);
            _baseGenarate.ProgressCompleteEvent -= new ProgressCompleteHandler(genaratge_ProgressCompleteEvent);
            // Resets the exporter's own counts once they have been added to the totals.
            _baseGenarate.CleanComputeNumber();
            this.OutputPath = _baseGenarate.CreatePath;
            LogMessager.WriteInfo("---------------------");
            LogMessager.WriteInfo("Total Count:" + this.totalItem);
            LogMessager.WriteInfo("Success Count:" + _successNumber);
            LogMessager.WriteInfo("Skip Count:" + _skipNumber);
            LogMessager.WriteInfo("Failed Count:" + _failedNumber);
            LogMessager.WriteInfo("---------------------");
            _baseGenarate = null;
            GC.Collect();
            // From now on, exporters reuse the folder stored in _generatePath.
            this.isAtNewPath = false;
        }
        private void genaratge_CopyFileProgressEvent(double value, params object[] parms)
        {
            string s = "";
            // The first extra argument, if any, becomes the progress text; otherwise the text is
            // empty.
            if (parms != null && parms.Count() > 0)
            {
                s = parms[0].ToString();
            }
            OnCopyFileProgressValue(value, s, currentItem, totalItem);
        }

        void genaratge_ProgressSingleEvent(bool isSuccess)
        {
            if (totalItem != 0)
            {
                this.currentItem++;
                // Integer percent across all types. Example: item 3 of 8 gives 300 / 8 = 37.
                this.OnProgressValue(this.currentItem * 100 / this.totalItem);
            }
            // These base counters are overwritten with the summed totals at the end of
            // StartGenerateFiles.
            if (isSuccess)
            {
                this.successitem++;
            }
            else
            {
                this.failedItem++;
            }
        }

        #endregion

        /// <summary>
        /// Returns false only when the config reader returns null; GetExportDefaultConfig then
        /// builds the defaults.
        /// </summary>
        private bool ReadExportConfigData()
        {
            bool success = true;

            string path = CommonTool.GetExportSettingConfig();
            LogMessager.WriteInfo("Setting Path:" + path);
            _exportDict = CommonTool.ReadExportSettingConfig(path);
            if (_exportDict==null)
            {
                success = false;
            }
            return success;
        }
        private void ReadExportPath()
        {
            if (_exportDict.ContainsKey("Export Location"))
            {
                _exportPath = _exportDict["Export Location"] != null ? _exportDict["Export Location"].ToString() : "";
            }
            // An empty or missing location falls back to the user's Personal (Documents) folder.
            if (string.IsNullOrEmpty(_exportPath))
            {
                _exportPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        private GenerateEnum MatchExportConfigOption(ScanDataType scanDataType)
        {
            GenerateEnum result = GenerateEnum.None;
            string restoreType = "";
            string scanDataTypeName = scanDataType.ToString();
            // The config value for a type is looked up by the enum's name, for example
            // "CallHistory".
            if (_exportDict.ContainsKey(scanDataTypeName))
            {
                restoreType = _exportDict[scanDataTypeName] != null ? _exportDict[scanDataTypeName].ToString() : "";
            }
            // Types without a configured format get .csv for Contact and the Safari types, and
            // ".text" for all others.
            if (string.IsNullOrEmpty(restoreType))
            {
                switch (scanDataType)
                {
                    case ScanDataType.Contact:
                    case ScanDataType.SafariBookmark:
                    case ScanDataType.SafariHistory:
                        restoreType = ".csv";
                        break;
                    default:
                        restoreType = ".text";
                        break;
                }
            }

            // Values are compared in lower case, so ".HTML" maps to Html. A value that does not
            // match exactly, such as ".txt", maps to Other, and no exporter is built for it.
            restoreType = restoreType.ToLower();
            switch (restoreType)
            {
                case ".text":
                    result = GenerateEnum.Txt;
                    break;
                case ".csv":
                    result = GenerateEnum.Csv;
                    break;
                case ".html":
                    result = GenerateEnum.Html;
                    break;
                case ".vcf":
                    result = GenerateEnum.Vcf;
                    break;
                default:
                    result = GenerateEnum.Other;
                    break;
            }
            return result;
        }

        private void GetExportDefaultConfig()
        {
            // Defaults cover eight information types. Types left out of this table get their
            // format from the fallback in MatchExportConfigOption.
            _exportDict = new Dictionary<string, object>();
            _exportDict.Add(ScanDataType.CallHistory.ToString(), ".html");
            _exportDict.Add(ScanDataType.Contact.ToString(), ".csv");
            _exportDict.Add(ScanDataType.Message.ToString(), ".html");
            _exportDict.Add(ScanDataType.Calendar.ToString(), ".csv");
            _exportDict.Add(ScanDataType.Reminder.ToString(), ".csv");
            _exportDict.Add(ScanDataType.Note.ToString(), ".csv");
            _exportDict.Add(ScanDataType.SafariBookmark.ToString(), ".html");
            _exportDict.Add(ScanDataType.SafariHistory.ToString(), ".html");
            
            try
            {
                _exportPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            catch
            {
                _exportPath = "";
            }
            // An empty location stored here is replaced with the Personal folder again in
            // ReadExportPath.
            _exportDict.Add("Export Location", _exportPath);
            // The defaults are saved as a binary plist at the config path. A write failure is only
            // logged, and the in-memory defaults are still used.
            try
            {
                string itunesSetPath = CommonTool.GetExportSettingConfig();
                ToolsBag.Plist.PListReadWrite.writeBinary(_exportDict, itunesSetPath);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("WriteBinary setting plist is exception:" + ex.Message);
            }
        }

        public override void SetThreadBreak()
        {
            // The loop in StartGenerateFiles reads this flag before each entry. The active
            // exporter is also told to stop so that it can end mid-type.
            this.threadBreak = true;
            if (_baseGenarate != null)
                _baseGenarate.SetThreadBreak();
            LogMessager.WriteInfo("Cancel Recover Thread.");
        }
    }
}

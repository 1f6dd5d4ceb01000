/*
 * Shows progress for two kinds of long-running work: exporting files through a BaseGenerate
 * object, and downloading an iCloud backup through an iCloudClient. For exports, the constructors
 * subscribe to the generator's events and then run GenerateFiles on a new thread, and progress and
 * copy messages flow back into the bound ProgressValue and Tips properties. When the generator
 * reports completion, the handlers are detached, a two-second timer closes the progress window and
 * opens a result dialog, and a separate thread may open Explorer on the output folder. For iCloud,
 * the caller constructs with a backup and client and then calls StartDownloadICloudFiles, which
 * downloads on a worker thread, writes a binary plist describing the download, and closes the
 * window.
 */
using DataRecovery.iCloud;
using DataRecovery.Utilities;
using DataRecovery.Utilities.Generate;
using DataRecovery.View.Windows;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DataRecovery.DataCenter;
using System.Threading;
using DataRecovery.ViewModel.ContentViewModel;
using ToolsBag.Plist;

namespace DataRecovery.ViewModel.Windows
{
    public class ExportProgressViewModel : ViewModelBase
    {
        /// <summary>
        /// Fires once after completion to close the progress window and show results two seconds
        /// later; its Tick runs on the dispatcher of the thread that constructed this view model.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        private string _progressValue = "0%";

        /// <summary>
        /// Set inside a dispatcher call by OnValue, but set directly on the download callback
        /// thread by _client_DownloadProgressEvent.
        /// </summary>
        public string ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }
        private string _tips = "";
        public string Tips
        {
            get { return _tips; }
            set
            {
                _tips = value;
                OnPropertyChanged("Tips");
            }
        }

        /// <summary>
        /// Null when built by the iCloud constructor; CloseWindow uses that to choose between
        /// calling SetThreadBreak and closing the window itself.
        /// </summary>
        private BaseGenerate _genarate;
        private ProgressWindow window;
        /// <summary>
        /// Selects which localized format string OnCopyFileProgressEvent uses, and whether the item
        /// name is included.
        /// </summary>
        private bool isExportMultiple;
        private ICommand _closeCommand;

        /// <summary>
        /// Each read returns a new RelayCommand that calls CloseWindow, so closing always passes
        /// through the confirmation prompt.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(delegate(object param)
                {
                    this.CloseWindow();
                });
            }
            set
            {
                _closeCommand = value;
                OnPropertyChanged("CloseCommand");
            }
        }
        /// <summary>
        /// RegisterEvent and the isExportMultiple assignment come before Start, so handlers and the
        /// flag are in place before GenerateFiles can raise its first event on the worker thread.
        /// </summary>
        public ExportProgressViewModel(BaseGenerate genarate, ProgressWindow window, bool ExportMultiple)
        {
            Tips = LanguageResManager.GetResourceValue("text_progress_id_6"); 
            this._genarate = genarate;
            this.window = window;
            RegisterEvent();
            this.isExportMultiple = ExportMultiple;
            Start();
        }

        public ExportProgressViewModel(BaseGenerate genarate, ProgressWindow window)
        {
            Tips = LanguageResManager.GetResourceValue("text_progress_id_6");
            this._genarate = genarate;
            this.window = window;
            RegisterEvent();
            this.isExportMultiple = false;
            Start();
        }

        #region iCloud Download

        private iCloudBackup _icloudBackup;

        private iCloudClient _client;
        private int triggerCount = 0;

        private List<DataTypeModel> _selectedICloudTypes;

        /// <summary>
        /// Created in StartDownloadICloudFiles, updated with byte counts by the progress callback,
        /// and written to disk once DownloadBackup returns.
        /// </summary>
        private DownloadConfigModel downloadCfgModel;

        /// <summary>
        /// Only stores its arguments: nothing starts until the caller calls
        /// StartDownloadICloudFiles, and _genarate stays null.
        /// </summary>
        public ExportProgressViewModel(iCloudBackup icloudBackup, iCloudClient client, ProgressWindow progressWin, List<DataTypeModel> selectedDownloadTypes)
        {
            this.window = progressWin;
            this._icloudBackup = icloudBackup;
            this._client = client;
            this._selectedICloudTypes = selectedDownloadTypes;
        }

        public void StartDownloadICloudFiles()
        {
            ManifestManager icloudManifestManager = new ManifestManager();
            downloadCfgModel = new DownloadConfigModel();
            // The stored state begins as Downloading with IsFullDown false.
            downloadCfgModel.DownloadState = DownloadState.Downloading.ToString();
            downloadCfgModel.IsFullDown = false;
            downloadCfgModel.AppleID = _client.LoginInfo.AppleID;
            System.Threading.Thread newThread = new System.Threading.Thread(() =>
            {
                Dictionary<string, object> filter = icloudManifestManager.CreateDownloadFilter(_icloudBackup, _selectedICloudTypes);
                // Handlers are attached before DownloadBackup and removed after the window closes,
                // so a reused client does not call them twice on a later download.
                this._client.DownloadStartEvent += _client_DownloadStartEvent;
                this._client.DownloadMessageEvent += _client_DownloadMessageEvent;
                this._client.DownloadProgressEvent += _client_DownloadProgressEvent;
                this._client.DownloadErrorEvent += _client_DownloadErrorEvent;
                // Blocks this worker thread until the download returns; the state is then recorded
                // as NoIntact whether or not the error event fired.
                this._client.DownloadBackup(_icloudBackup, filter, CommonTool.GetIcloudTempPath(_client.LoginInfo.AppleID));
                downloadCfgModel.DownloadState = DownloadState.NoIntact.ToString();
                downloadCfgModel.DownloadTime = DateTime.Now;
                WriteDownLoadConfig(_icloudBackup, downloadCfgModel, _client.LoginInfo.AppleID);
                // The WPF window belongs to the UI thread, so closing it from this worker thread
                // goes through the dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (this.window != null)
                    {
                        this.window.Close();
                    }
                }));
                this._client.DownloadStartEvent -= _client_DownloadStartEvent;
                this._client.DownloadMessageEvent -= _client_DownloadMessageEvent;
                this._client.DownloadProgressEvent -= _client_DownloadProgressEvent;
                this._client.DownloadErrorEvent -= _client_DownloadErrorEvent;
            });
            newThread.Start();
        }

        /// <summary>
        /// Builds a plist with LastModified, AppleID and IsFullDown at the top level, plus one
        /// entry keyed by upper-cased UUID and snapshot ID (uuid "ab12" with snapshot 3 gives
        /// "AB12_3") holding the state and both sizes. An existing file is deleted and replaced; a
        /// missing path or any write exception is logged, not thrown.
        /// </summary>
        private void WriteDownLoadConfig(iCloudBackup iCloudItem, DownloadConfigModel configModel, string appleID)
        {
            string filePath = CommonTool.GetDownLoadFilePath(appleID, iCloudItem.Uuid, iCloudItem.SnapshotID.ToString());
            if (string.IsNullOrEmpty(filePath))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Get Download Config File Path Failed, Path is Null.");
                return;
            }
            string snapShotid = iCloudItem.Uuid.ToUpper() + "_" + iCloudItem.SnapshotID.ToString();
            Dictionary<string, object> configDic = new Dictionary<string, object>();
            Dictionary<string, object> sizeDic = new Dictionary<string, object>();

            sizeDic.Add("DownLoadState", configModel.DownloadState);
            sizeDic.Add("TotalSize", configModel.TotalSize);
            sizeDic.Add("DownLoadSize", configModel.DownloadSize);

            configDic.Add("LastModified", configModel.DownloadTime);
            configDic.Add("AppleID", configModel.AppleID);
            configDic.Add("IsFullDown", configModel.IsFullDown);
            configDic.Add(snapShotid, sizeDic);
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                ToolsBag.Plist.PListReadWrite.writeBinary(configDic, filePath);
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Save Download Config File Failed. Exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Shows the error and closes the window on the UI thread; the worker thread still writes
        /// the config and runs its own close afterwards.
        /// </summary>
        private void _client_DownloadErrorEvent(string message)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CommonTool.PopConfirmWindow(message);
                this.window.Close();
            }));
        }

        /// <summary>
        /// Ratio rounded to two decimals and capped at 1; for example 1234 of 5000 bytes gives
        /// 0.2468, rounded to 0.25, shown as "25%". The raw sizes are kept for the config file.
        /// </summary>
        private void _client_DownloadProgressEvent(long completeSize, long totalSize)
        {
            double val = System.Math.Round((double)completeSize / (double)totalSize, 2);
            if (val > 1)
            {
                val = 1;
            }
            if (val > 0 && val < 0.01)
            {
                val = 0.01;
            }
            ProgressValue = (val * 100) + "%";

            downloadCfgModel.DownloadSize = completeSize;
            downloadCfgModel.TotalSize = totalSize;
        }

        private void _client_DownloadMessageEvent(string message)
        {
            Tips = message;
        }

        /// <summary>
        /// Subscribed with the other handlers but does nothing with the total size.
        /// </summary>
        private void _client_DownloadStartEvent(long totalSize)
        {

        }
        #endregion

        /// <summary>
        /// Runs the generator with no window and no event handlers, so no progress, completion or
        /// result dialog is handled by this instance.
        /// </summary>
        public ExportProgressViewModel(BaseGenerate genarate)
        {
            isExportMultiple = false;
            this._genarate = genarate;
            Start();
        }

        /// <summary>
        /// Asks for confirmation first. With a generator, it calls SetThreadBreak and does not
        /// close the window here; without one, as in the iCloud path, it closes the window
        /// directly.
        /// </summary>
        private void CloseWindow()
        {
            if (CommonTool.PopConfirmWindow(LanguageResManager.GetResourceValue("text_progress_id_14")))
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_genarate != null)
                    {
                        _genarate.SetThreadBreak();
                    }
                    else
                    {
                        this.window.Close();
                    }
                }));
            }
        }

        /// <summary>
        /// GenerateFiles runs on its own thread, so it must not touch UI objects; its events reach
        /// the handlers below on that thread.
        /// </summary>
        public void Start()
        {
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    _genarate.GenerateFiles();
                }));
            thread.Start();
        }

        private void RegisterEvent()
        {
            _genarate.CopyFileProgressEvent += new BaseGenerate.CopyFileProgressHandler(OnCopyFileProgressEvent);
            _genarate.ProgressValueEvent += new BaseGenerate.ProgressValueHandler(OnValue);
            _genarate.ProgressCompleteEvent += new BaseGenerate.ProgressCompleteHandler(Complete);
        }

        /// <summary>
        /// Removing a newly built delegate works because delegates compare equal by target and
        /// method; the copy-progress handler stays attached.
        /// </summary>
        private void CancelRegisterEvent()
        {
            _genarate.ProgressValueEvent -= new BaseGenerate.ProgressValueHandler(OnValue);
            _genarate.ProgressCompleteEvent -= new BaseGenerate.ProgressCompleteHandler(Complete);
        }

        /// <summary>
        /// Acts only when parms has exactly three entries: index 0 is the item name, indexes 1 and
        /// 2 fill the format string. Any other count leaves Tips unchanged, and value is not used.
        /// </summary>
        public void OnCopyFileProgressEvent(double value, params object[] parms)
        {
            if (isExportMultiple)
            {
                if (parms != null && parms.Count() == 3)
                {
                    var name = parms[0] != null ? parms[0].ToString() : "";
                    if (!string.IsNullOrEmpty(name) && name.Length > 16)
                    {
                        // Names longer than 16 characters keep only their first 16, so a
                        // 20-character name loses its last 4.
                        name = name.Substring(0, 16);
                    }
                    Tips = string.Format(LanguageResManager.GetResourceValue("text_progress_id_13"), name, parms[1], parms[2]);
                }
            }
            else
            {
                if (parms != null && parms.Count() == 3)
                {
                    Tips = string.Format(LanguageResManager.GetResourceValue("text_progress_id_12"), parms[1], parms[2]);
                }
            }
        }

        /// <summary>
        /// Invoke blocks the generator thread until the UI applies the value; values above 100 show
        /// as "100%", so 130 becomes "100%".
        /// </summary>
        private void OnValue(int value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (value > 100)
                {
                    value = 100;
                }
                ProgressValue = value + "%";
            }));
        }

        /// <summary>
        /// Runs on whatever thread raised the completion event; the window is closed by the timer
        /// rather than here.
        /// </summary>
        private void Complete()
        {
            CancelRegisterEvent();
            // The handler is added on each call; OnTick stops the timer on its first tick so it
            // fires once per start.
            timer.Tick += OnTick;
            timer.Interval = TimeSpan.FromMilliseconds(2000);
            timer.Start();

            GC.Collect();

            #region 判断是否自动打开导出目录

            // Reads the export settings off the calling thread. Explorer is started only when
            // "isOpenExportFolder" is present and true and OutputPath is an existing directory;
            // "/select," opens the parent folder with that item highlighted.
            Thread t = new Thread(() =>
            {
                string frontPath = CommonTool.GetExportSettingConfig();
                if (!string.IsNullOrEmpty(frontPath))
                {
                    Dictionary<String, Object> propertyValue = CommonTool.ReadExportSettingConfig(frontPath);
                    if (propertyValue != null && propertyValue.ContainsKey("isOpenExportFolder"))
                    {
                        // A null setting counts as false; any other value is cast to bool.
                        bool isChecked = propertyValue["isOpenExportFolder"] == null ? false : (bool)propertyValue["isOpenExportFolder"];
                        if (isChecked)
                        {
                            string exportPath = this._genarate == null ? "" : this._genarate.OutputPath;
                            if (!string.IsNullOrEmpty(exportPath) && Directory.Exists(exportPath))
                            {
                                Process.Start("Explorer", string.Format("/select,{0}", exportPath));
                            }
                        }
                    }
                }
            });
            t.Start();
            #endregion
        }

        /// <summary>
        /// Stopping first makes this a one-shot callback. Exceptions from closing the window are
        /// swallowed so the result dialog still opens; ShowDialog keeps the Invoke call blocked
        /// until the user closes it.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            timer.Stop();
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.window != null)
                {
                    try
                    {
                        this.window.Close();
                    }
                    catch
                    {
                        
                    }
                }

                var resultWindow = new View.Windows.ResultWindow(_genarate.SuccessItems, _genarate.FailedItems, _genarate.SkipedItems);
                // Owned by the main window so the modal dialog stays in front of it.
                resultWindow.Owner = MainWindowManager.getInstence().MainWindowObject as Window;
                resultWindow.ShowDialog();
            }));
        }
    }
}

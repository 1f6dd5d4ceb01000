/*
 * Runs a WPF download window that fetches chosen iCloud Drive files and folders, shows progress
 * for each row, and copies finished results into the export folder. The constructor numbers each
 * row, binds its row commands and starts up to four worker threads; each worker downloads its row
 * through StartDownloadDriveItems and then claims the next unstarted row by taking the highest
 * DownloadId in cacheDownload plus one. A folder is first expanded by CountFolderInfo into a flat
 * list of folder and file entries under a temporary iCloudDrive folder, then downloaded one file
 * at a time. Files whose zone name contains pages, numbers or key go through the iCloud client,
 * and all others go through their own iCloudDownloadFile. Progress and completion handlers find
 * the row by DownloadId (retries by title or id in the shared errorItems list) and update it on
 * the UI thread, while failures are kept in errorFiles by row id and in errorFolders by folder
 * title for the retry view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DataRecovery.Utilities;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Diagnostics;
using DataRecovery.View;
using DataRecovery.ViewModel;
using ToolsBag.SysLog;
using System.Collections.ObjectModel;
using System.IO;
using DataRecovery.View.Windows;
using System.Threading;
using System.Runtime.InteropServices;
using DataRecovery.iCloud;
using DataRecovery.iCloud.Tools;

namespace DataRecovery.ViewModel.ContentViewModel
{
   /// <summary>
   /// Work runs on background threads, and most changes to a row's bound properties go through
   /// Application.Current.Dispatcher.Invoke, which blocks the worker until the UI thread has
   /// applied them. Stopping is signalled through _isStop, which worker threads read when they
   /// start and before each row they claim, and through the IsPause flags set on rows and on their
   /// file entries.
   /// </summary>
   public class iCloudDriveDownloadViewModel : ViewModelBase
    {
        #region 变量

       #region 判断网络连接变量
       /// <summary>
       /// Windows connectivity check from wininet.dll. ReDownloadItem and ReDownloadFolderItem call
       /// it on a helper thread before any retry and treat a false result as a lost connection.
       /// </summary>
       [DllImport("wininet.dll")]
       private extern static bool InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);

       #endregion

       //下载是否停止
     private bool _isStop = false;
     
      //下载信息
        private List<FolderItemViewModel> _downloadInfo;

        //创建ICloud客户端
        private iCloudClient _icloudClientItem = null;

        //当前下载
        private List<FolderItemViewModel> cacheDownload = new List<FolderItemViewModel>();

        //所有下载出错文件夹
        Dictionary<string, List<FolderItemViewModel>> errorFolders = new Dictionary<string, List<FolderItemViewModel>>();
        //所有下载出错的文件
        Dictionary<string, FolderItemViewModel> errorFiles = new Dictionary<string, FolderItemViewModel>();

        /// <summary>
        /// Failure list of one folder, shared by the retry view and the retry event handlers.
        /// EnterFolderItem, CloseFolderWindow and ReDownloadFolderItem point it at an entry of
        /// errorFolders, so handlers that look items up by title or id only find items of the
        /// folder last opened or retried. It is the same List object stored in errorFolders, so
        /// removals made through it also change that folder's recorded failures.
        /// </summary>
        private List<FolderItemViewModel> errorItems = null;

        
        //所有的文件图片缓存
        Dictionary<string, System.Windows.Media.ImageSource> allFileIcons = new Dictionary<string, System.Windows.Media.ImageSource>();
        //页面关闭
        private Action _closeAction;

        //当前下载的文件夹名称
        private string _errorFolderName = "";

        //多线程数
        private int threadNum = 4;

        //下载临时文件夹
        private string _filePath = "";
        #endregion

        #region 构造函数

        /// <summary>
        /// All three arguments are stored and the downloads start before the constructor returns:
        /// InitFolderItem fills DataItems and FindDownloadElement starts the worker threads. With a
        /// null item list nothing is stored, DataItems stays empty and no worker starts.
        /// </summary>
        public iCloudDriveDownloadViewModel(Action closeAction, iCloudClient icloudClient, List<FolderItemViewModel> downloadItems)
        {
            if (null != downloadItems)
            {
                this._closeAction = closeAction;
                this._downloadInfo = downloadItems;
                this._icloudClientItem = icloudClient;

                // Must come after the three assignments above, because the row commands, the
                // worker threads and the download calls read these fields.
                InitFolderItem();
            }

        }

        #endregion

        #region 

        /// <summary>
        /// Guards folderItemEventUsers and fileItemEventUsers.
        /// </summary>
        private object dlObject = new object();

        // Number of downloads using the folder item event. The handler is subscribed once while
        // this is above zero.
        private int folderItemEventUsers = 0;

        // Number of downloads using the file item and message events, counted the same way.
        private int fileItemEventUsers = 0;
        #endregion


        #region 成员属性
        /// <summary>
        /// 窗体关闭命令绑定
        /// </summary>
        private ICommand _closeCommand;
        /// <summary>
        /// Each read returns a new RelayCommand that runs CloseWindow; the getter does not consult
        /// the value kept in _closeCommand.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(param => this.CloseWindow());
            }
            set
            {
                _closeCommand = value;
                base.OnPropertyChanged("CloseCommand");
            }
        }

        private ICommand _closeFolderCommand;
        /// <summary>
        /// The lambda reads _errorFolderName when the command runs, not when it is built, so it
        /// acts on the folder most recently opened through EnterFolderItem. An empty name only
        /// switches back to the main list.
        /// </summary>
        public ICommand CloseFolderCommand
        {
            get
            {
                return new RelayCommand(param => this.CloseFolderWindow(_errorFolderName));
            }
            set
            {
                _closeFolderCommand = value;
                base.OnPropertyChanged("CloseFolderCommand");
            }
        }

        private Visibility _downloadoneVisibility = Visibility.Visible;
        /// <summary>
        /// Visibility of the main list of all download rows. The shown code always sets it and
        /// DownloadtwoVisibility to opposite values: EnterFolderItem swaps them when a folder with
        /// failed files is opened, and CloseFolderWindow swaps them back.
        /// </summary>
        public Visibility DownloadoneVisibility
        {
            get
            {
                return _downloadoneVisibility;
            }
            set
            {
                _downloadoneVisibility = value;
                base.OnPropertyChanged("DownloadoneVisibility"); 
            }
        }

        private Visibility _downloadtwoVisibility = Visibility.Collapsed;
        /// <summary>
        /// Visibility of the folder detail view, which lists the failed files of one folder from
        /// DataFolderItems; it starts collapsed.
        /// </summary>
        public Visibility DownloadtwoVisibility
        {
            get
            {
                return _downloadtwoVisibility;
            }
            set
            {
                _downloadtwoVisibility = value;
                base.OnPropertyChanged("DownloadtwoVisibility");
            }
        }

        private ImageSource _folderItemIcon;
        /// <summary>
        /// Icon in the folder detail header. EnterFolderItem takes it from the cached "folder"
        /// icon, or sets null when no folder icon has been cached yet.
        /// </summary>
        public ImageSource FolderItemIcon
        {
            get
            {
                return _folderItemIcon;
            }
            set
            {
                _folderItemIcon = value;
                base.OnPropertyChanged("FolderItemIcon");
            }
        }

        private string _folderTitle = "";
        /// <summary>
        /// Title in the folder detail header, set by EnterFolderItem to the opened folder's title.
        /// </summary>
        public string FolderTitle
        {
            get
            {
                return _folderTitle;
            }
            set
            {
                _folderTitle = value;
                base.OnPropertyChanged("FolderTitle");
            }
        }


        private ObservableCollection<FolderItemViewModel> _dataItems = new ObservableCollection<FolderItemViewModel>();
        /// <summary>
        /// Top-level download rows. InitFolderItem adds them in _downloadInfo order with DownloadId
        /// equal to their index, and LockFindNextItem relies on that by indexing DataItems with the
        /// next DownloadId. The collection also serves as the lock object for row state changes.
        /// </summary>
        public ObservableCollection<FolderItemViewModel> DataItems
        {
            get
            {
                return _dataItems;
            }
            set
            {
                _dataItems = value;
                base.OnPropertyChanged("DataItems");
            }
        }

        private ObservableCollection<FolderItemViewModel> _dataFolderItems = new ObservableCollection<FolderItemViewModel>();
        /// <summary>
        /// Failed entries of the folder open in the detail view; EnterFolderItem clears it and
        /// refills it from errorFolders.
        /// </summary>
        public ObservableCollection<FolderItemViewModel> DataFolderItems
        {
            get
            {
                return _dataFolderItems;
            }
            set
            {
                _dataFolderItems = value;
                base.OnPropertyChanged("DataFolderItems");
            }
        }

        #endregion

        #region 通用方法
        /// <summary>
        /// Prepares the temporary folder, then fills DataItems on the UI thread and starts the
        /// workers. Each row is reset to a not-started state with zero progress and gets commands
        /// bound to its own Drivewsid (and, for folders, its title). Invoke blocks until the UI
        /// thread has added every row, so FindDownloadElement sees the full count.
        /// </summary>
        private void InitFolderItem()
        {
            LogMessager.WriteInfo("Loading Drive Download View.");
            CreateDownloadTempPath();
            if (_downloadInfo != null && _downloadInfo.Count > 0)
            {
                Dispatcher DownloadDispatcher = System.Windows.Application.Current.Dispatcher;
                DownloadDispatcher.Invoke(new Action(() =>
                {
                    // Sequential ids from 0 make DownloadId equal to the row's index in DataItems,
                    // which starts empty. The event handlers find rows by this id and
                    // LockFindNextItem indexes DataItems with it. Example: three items get ids 0,
                    // 1 and 2 at indexes 0, 1 and 2.
                    int dlId = 0;
                    foreach (FolderItemViewModel item in _downloadInfo)
                    {
                        item.DownloadId = dlId;

                        item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                        item.CancelBtnVisibility = System.Windows.Visibility.Visible;
                        item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                        item.ProValueColor = "#000000";
                        item.DownloadMessage = LanguageResManager.GetResourceValue("iCloud_down_text_title_1");
                        item.ProgressValue = 0;
                        item.DownloadProgressPercent = 0;
                        item.IsPause = false;
                        // The values are captured at this point, so a later change to the item's
                        // Title or Drivewsid does not change what its commands look up.
                        string folderTitle = item.Title;
                        if (item.IsFolder)
                        {
                            // A folder's size is unknown until StartDownloadDriveItems counts its
                            // contents, so "--" is shown until then. Only folders get
                            // EnterFolderItemCommand, which opens the detail view.
                            item.ConvertSize = "--";
                            item.EnterFolderItemCommand = new RelayCommand(param => this.EnterFolderItem(folderTitle));
                        }
                        else
                        {
                            item.ConvertSize = CommonTool.GetFileSizeString(item.ItemSize, 2);
                        }
                        string drivewsid = item.Drivewsid;
                        item.CancelItemCommand = new RelayCommand(param => this.CancelDownloadItem(drivewsid));
                        item.PauseItemCommand = new RelayCommand(param => this.PauseDownloadItem(drivewsid));
                        item.ContinueItemCommand = new RelayCommand(param => this.ContinueDownloadItem(drivewsid));
                        item.LookupItemCommand = new RelayCommand(param => this.LookupDownloadItem(drivewsid));
                        item.RedownloadItemCommand = new RelayCommand(param => this.ReDownloadItem(drivewsid));
                        DataItems.Add(item);
                        dlId++;
                    }

                }));

                // Runs on the constructor's thread after the dispatcher call has returned, so
                // every row is already in DataItems.
                FindDownloadElement();

            }
        }


        /// <summary>
        /// 创建下载临时文件夹
        /// </summary>
        private void CreateDownloadTempPath()
        {
            // The temporary download root is <temp folder>/iCloudDrive, and paths built later are
            // kept inside it by CombineInBase. An existing folder is emptied rather than
            // recreated: DeleteDir removes its contents but leaves the folder itself, so the path
            // exists either way before downloads begin.
            string folderPath = CommonTool.GetTempFolderPath();
            _filePath = Path.Combine(folderPath, "iCloudDrive");
            if (!Directory.Exists(_filePath))
            {
                Directory.CreateDirectory(_filePath);
            }
            else
            {
                //下载之前如果存在临时文件夹则先删除
                DeleteDir(_filePath);
            }
        }

        /// <summary>
        /// 当前文件或文件夹暂停下载
        /// </summary>
        /// <param name="drivewsid"></param>
        private void PauseDownloadItem(string drivewsid)
        {
            // Pausing only sets display state and IsPause flags, on the row and on each entry of
            // its DownloadFileItems. That list is the flat list built by CountFolderInfo, so
            // nested files are covered too. Nothing here stops a thread, and the DataItems lock is
            // held while the UI thread applies the change.
            lock (DataItems)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(delegate
                {
                    // Rows are matched by Drivewsid, and only the first match is changed.
                    IEnumerable<FolderItemViewModel> items = DataItems.Where(d => d.Drivewsid == drivewsid);
                    if (items != null && items.Count() > 0)
                    {
                        FolderItemViewModel item = items.First();
                        item.DownLoadingVisibility = System.Windows.Visibility.Visible;
                        item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.ContinueBtnVisibility = System.Windows.Visibility.Visible;
                        item.DownLoadMsgVisibility = System.Windows.Visibility.Collapsed;
                        if (item.DownloadFileItems != null && item.DownloadFileItems.Count > 0)
                        {
                            List<FolderItemViewModel> fileItems = item.DownloadFileItems;
                            foreach (FolderItemViewModel item2 in fileItems)
                            {
                                item2.IsPause = true;
                            }
                        }
                        item.IsPause = true;
                    }
                }));
            }
        }

        /// <summary>
        /// 当前文件或文件夹继续下载
        /// </summary>
        /// <param name="drivewsid"></param>
        private void ContinueDownloadItem(string drivewsid)
        {
            // Set inside the dispatcher call and read by the new thread. Invoke is synchronous, so
            // the value is assigned before that thread is created.
            FolderItemViewModel continueItem = null;
            lock (DataItems)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(delegate
                {
                    IEnumerable<FolderItemViewModel> items = DataItems.Where(d => d.Drivewsid == drivewsid);
                    if (items != null && items.Count() > 0)
                    {
                        continueItem = items.First();
                        continueItem.DownLoadingVisibility = System.Windows.Visibility.Visible;
                        continueItem.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                        continueItem.PauseBtnVisibility = System.Windows.Visibility.Visible;
                        continueItem.ContinueBtnVisibility = System.Windows.Visibility.Collapsed;
                        continueItem.DownLoadMsgVisibility = System.Windows.Visibility.Collapsed;
                        if (continueItem.DownloadFileItems != null && continueItem.DownloadFileItems.Count > 0)
                        {
                            List<FolderItemViewModel> fileItems = continueItem.DownloadFileItems;
                            foreach (FolderItemViewModel item in fileItems)
                            {
                                item.IsPause = false;
                            }
                        }
                        continueItem.IsPause = false;
                    }
                }));
            }

            // Resuming starts a new thread that runs StartDownloadDriveItems for the whole row
            // again; for a folder this recounts its contents and rebuilds DownloadFileItems.
            // Adding the row to cacheDownload does not move the next-row counter when its
            // DownloadId is already at or below the highest id there.
            Thread continueItemThread = new Thread(new ThreadStart(() =>
            {
                // After the window has closed, _isStop is true and a resume started then does
                // nothing.
                if (_isStop)
                {
                    return;
                }
                //加入缓存队列
                lock (cacheDownload)
                {
                    cacheDownload.Add(continueItem);
                }
                //执行
                StartDownloadDriveItems(continueItem);

            }));
            continueItemThread.Start();
        }

        /// <summary>
        /// 当前文件或文件夹取消下载
        /// </summary>
        /// <param name="drivewsid"></param>
        private void CancelDownloadItem(string drivewsid)
        {
            // Changes only the row's display: it hides progress and buttons and shows a localized
            // message in the brush value used for failure messages. StartDownloadDriveItems and
            // StartDownloadErrorDriveItems also call this for rows or files that have no bytes to
            // download.
            lock (DataItems)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(delegate
                {
                    IEnumerable<FolderItemViewModel> items = DataItems.Where(d => d.Drivewsid == drivewsid);
                    if (items != null && items.Count() > 0)
                    {
                        FolderItemViewModel item = items.First();
                        item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                        item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                        item.DownloadMessage = LanguageResManager.GetResourceValue("text_iCloudView_id_17");
                        item.DownLoadMsgBrush = "#f4a823";
                        // "--" replaces the size, as for a folder that has not been counted yet.
                        item.ConvertSize = "--";
                        item.LookupBtnVisibility = System.Windows.Visibility.Collapsed;
                    }
                }));
            }
        }

        /// <summary>
        /// 当前文件或文件夹打开文件
        /// </summary>
        /// <param name="drivewsid"></param>
        private void LookupDownloadItem(string drivewsid)
        {
            // Opens Explorer with the row's FilePath selected. If CopyToTargetDirectory succeeded
            // after completion, that path is the export copy; otherwise it is the path used during
            // the download.
            lock (DataItems)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(delegate
                {
                    IEnumerable<FolderItemViewModel> items = DataItems.Where(d => d.Drivewsid == drivewsid);
                    if (items != null && items.Count() > 0)
                    {
                        FolderItemViewModel item = items.First();
                        OpenFolder(item.FilePath);
                    }
                }));
            }
        }

        /// <summary>
        /// 当前下载文件出错重新下载
        /// </summary>
        /// <param name="drivewsid"></param>
        private void ReDownloadItem(string drivewsid)
        {
            //检测网络是否断开
            bool InternetValid = false;
            // The check runs on a helper thread while this thread sleeps one second and then reads
            // the flag. If the check has not returned by then, the flag is still false and the
            // retry is refused with a localized notice. A command from the UI therefore blocks the
            // UI thread for that second.
            Thread judgeThread = new Thread(new ThreadStart(() =>
            {
                InternetValid = InternetCheckConnection("http://www.apple.com", 1, 0);
            }));
            judgeThread.Start();
            Thread.Sleep(1000);
            if (!InternetValid)
            {
                LogMessager.WriteInfo("--------------------Internet disconnection---------------------");
                //窗体提示
                CommonTool.PopConfirmWindow(LanguageResManager.GetResourceValue("text_iCloudView_id_30"));
                return;
            }
            // errorFiles is keyed by the row's Drivewsid, the same value the row's command
            // captured. Clearing _isStop and the item's stop and pause flags lets the retry thread
            // pass its start check and lets the download run.
            if (null != errorFiles && errorFiles.Count > 0)
            {
                FolderItemViewModel errItem = errorFiles[drivewsid];
                errItem.IsStop = false;
                errItem.IsPause = false;
                _isStop = false;

                Thread redownloadItemThread = new Thread(new ThreadStart(() =>
                {
                    if (_isStop)
                    {
                        return;
                    }
                    StartDownloadDriveItems(errItem);

                }));
                redownloadItemThread.Start();
            }
        }



        /// <summary>
        /// 查找需要下载的节点
        /// </summary>
        private void FindDownloadElement()
        {
            // Starts the first batch of workers after clearing errorFolders, so folder failures
            // from an earlier run are not shown. threadNum is capped at the row count and stays
            // capped because it is a field. Example: with 2 rows, threadNum becomes 2 and
            // downloadThread_0 and downloadThread_1 start. With 10 rows, four threads take rows 0
            // to 3 and later rows are claimed through LockFindNextItem.
            if (null != errorFolders && errorFolders.Count > 0)
            {
                errorFolders.Clear();
            }
            if (DataItems.Count < threadNum)
            {
                threadNum = DataItems.Count;
            }
            for (int i = 0; i < threadNum; i++)
            {
                if (i > DataItems.Count)
                {
                    return;
                }
                Thread downloadThread = new Thread(new ThreadStart(() =>
                {
                    if (_isStop)
                    {
                        return;
                    }
                    // Each thread recovers its starting index from its own name, which is set just
                    // before Start. A C# for-loop variable is shared across iterations, so reading
                    // i inside the lambda could see a later value.
                    string tName = System.Threading.Thread.CurrentThread.Name.Replace("downloadThread_", "");
                    downLoadItems(Convert.ToInt32(tName));
                }));
                downloadThread.Name = "downloadThread_" + i;
                downloadThread.Start();
            }
        }


        /// <summary>
        /// Worker body for one row. It takes DataItems[num], returns without recording the row if
        /// _isStop is set, records the row in cacheDownload as started, downloads it synchronously,
        /// and then claims the next row. Because LockFindNextItem calls back into this method, one
        /// worker handles rows one after another by recursion, adding a stack level per row, and
        /// stops at its next row once CloseWindow has set _isStop.
        /// </summary>
        private void downLoadItems(int num)
        {
            int nextId = 0;
            FolderItemViewModel item = null;
            lock (DataItems)
            {
                if (num < DataItems.Count)
                {
                    item = DataItems[num];
                }
            }
            //关闭下载则跳出
            if (_isStop)
            {
                return;
            }
            //加入缓存队列
            lock (cacheDownload)
            {
                cacheDownload.Add(item);
            }
            //执行
            StartDownloadDriveItems(item);
            //查找下一个下载ID
            LockFindNextItem(ref nextId);
        }

        //查找下一个元素
        private void LockFindNextItem(ref int nextId)
        {
            // The max is read and the next row is reserved under the same cacheDownload lock, so
            // two workers that finish together take different rows.
            lock (cacheDownload)
            {
                // The next row is the highest DownloadId already recorded plus one, so rows are
                // taken in index order whichever worker finishes first. Example: with 6 rows,
                // workers start rows 0 to 3; the first to finish sees max 3 and takes row 4, the
                // next sees 4 and takes row 5, and the rest get 6, which is not below the count,
                // and end. The row is added here and again by downLoadItems, and Max is unaffected
                // by the repeat.
                nextId = cacheDownload.Max(c => c.DownloadId) + 1;
                if (nextId < DataItems.Count)
                {
                    cacheDownload.Add(DataItems[nextId]);
                }
            }
            // Called outside the lock, so the download itself does not hold cacheDownload.
            if (nextId < DataItems.Count)
            {
                downLoadItems(nextId);
            }
        }

        /// <summary>
        /// 窗体关闭
        /// </summary>
        private void CloseWindow()
        {
            // While any file is still downloading (not paused), the user must confirm. On OK, or
            // when nothing is active, every row is paused, _isStop is set so workers claim no more
            // rows, the window's close action runs on the UI thread, and the temporary folder's
            // contents are deleted. Cancelling the dialog leaves everything running.
            try
            {
                if (SelectAllDownloadItem())
                {
                    NoticeWindow dialog = new NoticeWindow(NoticeWindowType.OkCancel, LanguageResManager.GetResourceValue("iCloudDrive_Back_Window_title"));
                    dialog.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
                    dialog.ShowDialog();
                    if (dialog.Result == true)
                    {
                        // Rows are marked paused before _isStop is set and before their temporary
                        // files are removed.
                        CloseAllDownloadItem();

                        _isStop = true;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            _closeAction();
                        }));

                        DeleteDir(_filePath);
                    }
                }
                else
                {
                    CloseAllDownloadItem();

                    _isStop = true;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _closeAction();
                    }));

                    DeleteDir(_filePath);
                }
            }
            catch (Exception ex)
            {
                // Whatever failed above, the temporary folder's contents are still removed.
                DeleteDir(_filePath);
                
            }
        }

        /// <summary>
        /// Returns true as soon as it finds a file that is not paused, either a top-level file row
        /// or a file entry of a folder found through SelectFolderItem. Otherwise it returns false,
        /// including for an empty list. The result is set inside Invoke and read after it, which
        /// works because Invoke waits for the UI thread.
        /// </summary>
        private bool SelectAllDownloadItem()
        {
            lock (DataItems)
            {
                bool result = false;
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    List<FolderItemViewModel> allItems = DataItems.ToList();
                    if (allItems != null && allItems.Count > 0)
                    {
                        foreach (FolderItemViewModel item in allItems)
                        {
                            if (item.IsFolder)
                            {
                                // A folder with an unpaused file ends the loop, like an unpaused
                                // top-level file.
                                if (SelectFolderItem(item))
                                {
                                    result = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (!item.IsPause)
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                    }

                }));
                return result;
            }
        }

        /// <summary>
        /// Sets IsPause on every top-level file row and, through CloseFolderItem, on the entries
        /// under each folder row. This runs on the UI thread under the DataItems lock; a folder
        /// row's own IsPause is not changed here.
        /// </summary>
        private void CloseAllDownloadItem()
        {
            lock (DataItems)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    List<FolderItemViewModel> allItems = DataItems.ToList();
                    if (allItems != null && allItems.Count > 0)
                    {
                        foreach (FolderItemViewModel item in allItems)
                        {
                            if (item.IsFolder)
                            {
                                CloseFolderItem(item);
                            }
                            else
                            {
                                item.IsPause = true;
                            }
                        }
                    }
                }));
            }
        }

        #endregion

        #region iUTMClient事件处理

        /// <summary>
        /// 拼接路径，结果保持在基础文件夹之内
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string CombineInBase(string basePath, string name)
        {
            // Joins a name onto a base folder but keeps the result inside it. The joined path's
            // full form must start with the base's full path plus one separator; the added
            // separator stops a sibling such as C:\T\iCloudDrive2 from matching C:\T\iCloudDrive.
            // The comparison ignores case, as Windows paths do.
            string combined = Path.Combine(basePath, name);
            string fullBase = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (Path.GetFullPath(combined).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                return combined;
            }
            // Otherwise only the last segment of the name is kept. Example: base C:\T\iCloudDrive
            // with name ..\x resolves to C:\T\x, fails the check, and yields C:\T\iCloudDrive\x. A
            // name of .. gives an empty leaf and so the base folder itself. A rooted name such as
            // D:\y, which Path.Combine returns unchanged, yields C:\T\iCloudDrive\y.
            string leaf = Path.GetFileName(name.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            if (leaf == "." || leaf == "..")
            {
                leaf = "";
            }
            return Path.Combine(basePath, leaf);
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="dirFolder"></param>
        private void DeleteDir(string dirFolder)
        {
            // Deletes the contents of dirFolder recursively but leaves dirFolder itself. Read-only
            // files are first reset to Normal attributes so File.Delete can remove them, and a
            // file or subfolder that still cannot be deleted is skipped while the rest continue. A
            // subfolder is emptied by the recursive call first, because Directory.Delete without
            // the recursive flag only removes empty folders.
            foreach (string item in Directory.GetFileSystemEntries(dirFolder))
            {
                if (File.Exists(item))
                {
                    FileInfo fileInfo = new FileInfo(item);
                    if (fileInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        fileInfo.Attributes = FileAttributes.Normal;
                    try
                    {
                        File.Delete(item);
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }
                }
                else
                {
                    try
                    {
                        DeleteDir(item);
                        Directory.Delete(item);
                    }
                    catch (Exception ex)
                    {

                    }
                }

            }
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="fileName"></param>
        public void OpenFolder(string fileName)
        {
            // Explorer's /Select switch opens the containing folder with the given item
            // highlighted. The path is quoted so that spaces in it stay one argument.
            string arg = string.Format("/Select, \"{0}\"", fileName);
            ProcessStartInfo info = new ProcessStartInfo("Explorer.exe", arg);
            Process.Start(info);
        }

        /// <summary>
        /// 关闭文件夹下载窗口
        /// </summary>
        /// <param name="_errorFolderName"></param>
        private void CloseFolderWindow(string _errorFolderName)
        {
            // Leaves the folder detail view and refreshes that folder's row in the main list from
            // errorFolders. If failures remain, the row shows their count; if the list is now
            // empty because every retried file succeeded, the row shows the completed message.
            // Either way the view switches back to the main list, and with no folder name it only
            // switches views.
            if (string.IsNullOrEmpty(_errorFolderName))
            {
                DownloadoneVisibility = Visibility.Visible;
                DownloadtwoVisibility = Visibility.Collapsed;
                return;
            }

            Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                if (null != errorFolders && errorFolders.Count > 0)
                {
                    if (errorFolders.ContainsKey(_errorFolderName))
                    {
                        // This sets the shared errorItems field, so the retry handlers keep
                        // looking items up in this folder's list. When the key is missing,
                        // errorItems keeps whatever list it last held.
                        errorItems = errorFolders[_errorFolderName];
                    }
                    if (null != errorItems && errorItems.Count > 0)
                    {
                        // Example: a folder that failed on 3 files, with 1 of them retried
                        // successfully, shows a failed count of 2 here, because
                        // StartDownloadErrorDriveItems removes each successful retry from this
                        // same list.
                        int errorNum = errorItems.Count;
                        IEnumerable<FolderItemViewModel> items = DataItems.Where(m => m.Title == _errorFolderName);
                        if (items != null && items.Count() > 0)
                        {
                            FolderItemViewModel item = items.First();
                            item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                            item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                            item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                            item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                            item.DownloadMessage = string.Format(LanguageResManager.GetResourceValue("iCloud_drive_Downloadfailed_count"), errorNum);
                            item.DownLoadMsgBrush = "#f4a823";
                            item.LookupBtnVisibility = System.Windows.Visibility.Visible;
                            item.RedownloadBtnVisibility = System.Windows.Visibility.Collapsed;
                            if (!errorFolders.ContainsKey(item.Title))
                            {
                                errorFolders.Add(item.Title, errorItems);
                            }
                        }
                    }
                    else
                    {
                        IEnumerable<FolderItemViewModel> items = DataItems.Where(m => m.Title == _errorFolderName);
                        if (items != null && items.Count() > 0)
                        {
                            FolderItemViewModel item = items.First();
                            item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                            item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                            item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                            item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                            item.DownloadMessage = LanguageResManager.GetResourceValue("iCloud_down_text_title_3");
                            item.DownLoadMsgBrush = "#12b985";
                            item.LookupBtnVisibility = System.Windows.Visibility.Visible;
                            item.RedownloadBtnVisibility = System.Windows.Visibility.Collapsed;
                            if (!errorFolders.ContainsKey(item.Title))
                            {
                                errorFolders.Add(item.Title, errorItems);
                            }
                        }

                    }
                }
                DownloadoneVisibility = Visibility.Visible;
                DownloadtwoVisibility = Visibility.Collapsed;
            }));

        }

        /// <summary>
        /// 选中下载项
        /// </summary>
        /// <param name="folderItem"></param>
        /// <returns></returns>
        private bool SelectFolderItem(FolderItemViewModel folderItem)
        {
            // Walks the folder's DownloadFileItems and returns true when it reaches a file entry
            // whose IsPause is false; entries marked as folders are walked by the same method. A
            // folder that was never counted has no list and gives false.
            bool result = false;
            if (folderItem.DownloadFileItems != null && folderItem.DownloadFileItems.Count > 0)
            {
                List<FolderItemViewModel> fileItems = folderItem.DownloadFileItems;
                foreach (FolderItemViewModel item in fileItems)
                {
                    if (item.IsFolder)
                    {
                        result = SelectFolderItem(item);
                    }
                    else
                    {
                        if (!item.IsPause)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="folderItem"></param>
        private void CloseFolderItem(FolderItemViewModel folderItem)
        {
            // Sets IsPause on every entry of the folder's DownloadFileItems and recurses into
            // entries marked as folders. The folder object passed in is left unchanged.
            if (folderItem.DownloadFileItems != null && folderItem.DownloadFileItems.Count > 0)
            {
                List<FolderItemViewModel> fileItems = folderItem.DownloadFileItems;
                foreach (FolderItemViewModel item in fileItems)
                {
                    item.IsPause = true;
                    if (item.IsFolder)
                    {
                        CloseFolderItem(item);
                    }
                }
            }
        }
        

        /// <summary>
        /// 根据当前选择的下载文件信息，开始下载文件
        /// </summary>
        private void StartDownloadDriveItems(FolderItemViewModel item)
        {
            // Downloads one top-level row on the calling worker thread. The UI-thread part resets
            // a folder's counting state, calls CountFolderInfo to fill downloadFolderInfo and sum
            // the folder's size into ItemSize, then switches the row to its in-progress display.
            // After that, a counted folder is downloaded entry by entry through DownloadFolder. A
            // file is fetched either through the iCloud client or through its own
            // iCloudDownloadFile, depending on its zone.
            List<FolderItemViewModel> downloadFolderInfo = null;
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (item.IsFolder)
                {
                    downloadFolderInfo = new List<FolderItemViewModel>();
                    // These must be cleared before counting. CountFolderInfo treats an empty
                    // ParentPath as the top level, starts its listing from Drivewsid when
                    // ChildDrivewsid is empty, and adds sizes onto ItemSize, so without the reset
                    // a resumed row would start from a subfolder and double its size.
                    item.ParentPath = "";
                    item.ChildDrivewsid = "";
                    item.ItemSize = 0;
                    CountFolderInfo(item, downloadFolderInfo, 0);
                    // An empty folder, or one whose listing failed, counts 0 bytes and is shown as
                    // cancelled. The return leaves only the lambda; after Invoke, the zero size
                    // sends the row to the final else, which calls CancelDownloadItem again.
                    if (item.ItemSize <= 0)
                    {
                        CancelDownloadItem(item.Drivewsid);
                        return;
                    }
                    else
                    {
                        item.ConvertSize = CommonTool.GetFileSizeString(item.ItemSize, 2);
                    }
                }
                item.DownLoadingVisibility = System.Windows.Visibility.Visible;
                item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                item.RedownloadBtnVisibility = System.Windows.Visibility.Collapsed;
                item.LookupBtnVisibility = System.Windows.Visibility.Collapsed;
                item.PauseBtnVisibility = System.Windows.Visibility.Visible;
                item.DownLoadMsgVisibility = System.Windows.Visibility.Collapsed;
            }));


            if (item.IsFolder && item.ItemSize > 0)
            {
                if (null != downloadFolderInfo && downloadFolderInfo.Count > 0)
                {
                    // Stored on the row so that pause, continue and close can set IsPause on each
                    // entry.
                    item.DownloadFileItems = downloadFolderInfo;
                    DownloadFolder(downloadFolderInfo, item.DownloadId);
                }
            }
            else
            {
                if (item.ItemSize > 0)
                {
                    // A file row whose path is not yet under the temporary folder is given
                    // <temp>/iCloudDrive/<title>. A path already there is kept, so a resumed file
                    // writes to the same place.
                    if (!item.FilePath.Contains(_filePath))
                    {
                        item.FilePath = CombineInBase(_filePath, item.Title);
                    }
                    string url = "";
                    try
                    {
                        // Asks the client for a download URL from the item's document id, zone and
                        // target path. An exception is treated the same as an empty URL.
                        url = _icloudClientItem.DownloadiCloudDrive(item.Docwsid, item.Zone, item.FilePath);
                    }
                    catch (Exception ex)
                    {
                        url = "";
                    }
                    if (!string.IsNullOrEmpty(url))
                    {
                        ///pages、numbers 、key文件需要通过原有流程下载
                        if (item.Zone.ToLower().Contains("pages") || item.Zone.ToLower().Contains("numbers") || item.Zone.ToLower().Contains("key"))
                        {
                            // The handlers are added once while any such download runs and removed
                            // after the last one, so each event reaches them once.
                            lock (dlObject)
                            {
                                // Example: threads A and B both download such files. A moves the
                                // count from 0 to 1 and subscribes, and B moves it to 2. A's
                                // finish drops it to 1, and B's finish drops it to 0 and
                                // unsubscribes, so both handlers stay attached for the whole
                                // overlap.
                                if (fileItemEventUsers++ == 0)
                                {
                                    _icloudClientItem.DownloadDriveItemEvent += new iCloudClient.DownloadDriveItemHandler(_icloudClientItem_DownloadDriveItemEvent);
                                    _icloudClientItem.DownloadDriveMessageEvent += new iCloudClient.DownloadDriveMessageHandler(_icloudClientItem_DownloadMessageEvent);
                                }
                            }
                            bool flag = true;
                            // A false result sets IsStop, which downloadIcloudFile_ProgressEvent
                            // reads to choose the failure display. It also records the row in
                            // errorFiles through DownloadIcloudFileEorror.
                            flag = _icloudClientItem.downloadiCloudDriveFile(item, url);
                            if (!flag)
                            {
                                item.IsStop = true;
                                DownloadIcloudFileEorror(item, LanguageResManager.GetResourceValue("text_iCloudView_id_17"), item.DownloadId);
                            }
                            lock (dlObject)
                            {
                                if (--fileItemEventUsers == 0)
                                {
                                    // Removing with a new delegate instance still detaches the
                                    // handler added earlier, because delegates with the same
                                    // target and method compare equal.
                                    _icloudClientItem.DownloadDriveMessageEvent -= new iCloudClient.DownloadDriveMessageHandler(_icloudClientItem_DownloadMessageEvent);
                                    _icloudClientItem.DownloadDriveItemEvent -= new iCloudClient.DownloadDriveItemHandler(_icloudClientItem_DownloadDriveItemEvent);
                                }
                            }
                        }
                        else
                        {
                            // Other zones use a new iCloudDownloadFile for each file, so its
                            // handlers belong to this download alone and are detached once it
                            // returns.
                            iCloudDownloadFile downloadIcloudFile = new iCloudDownloadFile();
                            downloadIcloudFile.ProgressTransferEvent += new iCloudDownloadFile.ProgressTransferHadle(downloadIcloudFile_ProgressTransferEvent);
                            downloadIcloudFile.ProgressEvent += new iCloudDownloadFile.ProgressHadle(downloadIcloudFile_ProgressEvent);
                            bool flag = true;
                            flag = downloadIcloudFile.DownloadToPC(item, url);
                            if (!flag)
                            {
                                item.IsStop = true;
                                DownloadIcloudFileEorror(item, LanguageResManager.GetResourceValue("text_iCloudView_id_17"), item.DownloadId);
                            }
                            downloadIcloudFile.ProgressTransferEvent -= new iCloudDownloadFile.ProgressTransferHadle(downloadIcloudFile_ProgressTransferEvent);
                            downloadIcloudFile.ProgressEvent -= new iCloudDownloadFile.ProgressHadle(downloadIcloudFile_ProgressEvent);
                        }
                    }
                    else
                    {
                        // With no URL the row is only recorded in errorFiles under its Drivewsid,
                        // where ReDownloadItem looks it up.
                        if (!errorFiles.ContainsKey(item.Drivewsid))
                        {
                            errorFiles.Add(item.Drivewsid, item);
                        }
                    }
                }
                else
                {
                    // A file with no bytes is shown as cancelled instead of being downloaded.
                    CancelDownloadItem(item.Drivewsid);
                }
            }
        }

        /// <summary>
        /// 点击进入文件展示页面
        /// </summary>
        /// <param name="folderTitle"></param>
        private void EnterFolderItem(string folderTitle)
        {
            // Remembered so that CloseFolderCommand knows which row to refresh when the detail
            // view closes.
            _errorFolderName = folderTitle;
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (null != DataFolderItems && DataFolderItems.Count > 0)
                {
                    DataFolderItems.Clear();
                }

                // Only a folder with recorded failures opens the detail view. For any other folder
                // the detail list is only cleared and the main view stays.
                if (null != errorFolders && errorFolders.Count > 0)
                {
                    if (errorFolders.ContainsKey(folderTitle))
                    {
                        errorItems = errorFolders[folderTitle];
                    }
                    else
                    {
                        errorItems = null;
                    }
                    if (null != errorItems && errorItems.Count > 0)
                    {
                        DownloadoneVisibility = Visibility.Collapsed;
                        DownloadtwoVisibility = Visibility.Visible;
                        try
                        {
                            // The "folder" icon is cached only after CountFolderInfo has met a
                            // non-file entry. The exception from a missing key leaves the header
                            // without an icon.
                            FolderItemIcon = allFileIcons["folder"];
                        }
                        catch (Exception ex)
                        {
                            FolderItemIcon = null;
                        }

                        FolderTitle = folderTitle;
                        foreach (FolderItemViewModel item in errorItems)
                        {
                            item.RedownloadBtnVisibility = System.Windows.Visibility.Visible;
                            item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                            item.DownloadMessage = LanguageResManager.GetResourceValue("text_iCloudView_id_17");
                            item.ConvertSize = LanguageResManager.GetResourceValue("iCloud_drive_errorreason_text");
                            item.DownLoadMsgBrush = "#f4a823";
                            // Each failed entry is relabelled with the failure message, and its
                            // commands are rebound to the retry variants, which find the entry by
                            // folder title and its own title. These replace any commands the entry
                            // had before.
                            string title = item.Title;
                            item.RedownloadItemCommand = new RelayCommand(param => this.ReDownloadFolderItem(folderTitle, title));
                            item.PauseItemCommand = new RelayCommand(param => this.PauseReDownloadItem(folderTitle, title));
                            item.ContinueItemCommand = new RelayCommand(param => this.ContinueReDownloadItem(folderTitle, title));
                            item.LookupItemCommand = new RelayCommand(param => this.LookupDownloadErrorItem(folderTitle, title));
                            DataFolderItems.Add(item);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// 重新下载暂停
        /// </summary>
        /// <param name="folderTitle"></param>
        /// <param name="title"></param>
        private void PauseReDownloadItem(string folderTitle, string title)
        {
            // Works like PauseDownloadItem, but for a failed entry in the detail view, found by
            // folder title in errorFolders and then by its title. Only the first entry with that
            // title is changed, and no lock is taken.
            Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                if (null != errorFolders && errorFolders.Count > 0)
                {
                    List<FolderItemViewModel> errorItems = errorFolders[folderTitle];
                    if (null != errorItems && errorItems.Count > 0)
                    {
                        FolderItemViewModel pauseItem = errorItems.Find(m => m.Title == title);
                        if (null != pauseItem)
                        {
                            pauseItem.DownLoadingVisibility = System.Windows.Visibility.Visible;
                            pauseItem.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                            pauseItem.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                            pauseItem.ContinueBtnVisibility = System.Windows.Visibility.Visible;
                            pauseItem.DownLoadMsgVisibility = System.Windows.Visibility.Collapsed;
                            if (pauseItem.DownloadFileItems != null && pauseItem.DownloadFileItems.Count > 0)
                            {
                                List<FolderItemViewModel> fileItems = pauseItem.DownloadFileItems;
                                foreach (FolderItemViewModel item in fileItems)
                                {
                                    item.IsPause = true;
                                }
                            }
                            pauseItem.IsPause = true;

                        }
                    }
                }
            }));
        }


        /// <summary>
        /// 重新下载继续
        /// </summary>
        /// <param name="folderTitle"></param>
        /// <param name="title"></param>
        private void ContinueReDownloadItem(string folderTitle, string title)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                if (null != errorFolders && errorFolders.Count > 0)
                {
                    // This local list hides the errorItems field. The retry thread later removes
                    // the entry from this list when the download succeeds.
                    List<FolderItemViewModel> errorItems = errorFolders[folderTitle];
                    if (null != errorItems && errorItems.Count > 0)
                    {
                        FolderItemViewModel continueItem = errorItems.Find(m => m.Title == title);
                        if (null != continueItem)
                        {
                            continueItem.DownLoadingVisibility = System.Windows.Visibility.Visible;
                            continueItem.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                            continueItem.PauseBtnVisibility = System.Windows.Visibility.Visible;
                            continueItem.ContinueBtnVisibility = System.Windows.Visibility.Collapsed;
                            continueItem.DownLoadMsgVisibility = System.Windows.Visibility.Collapsed;
                            if (continueItem.DownloadFileItems != null && continueItem.DownloadFileItems.Count > 0)
                            {
                                List<FolderItemViewModel> fileItems = continueItem.DownloadFileItems;
                                foreach (FolderItemViewModel item in fileItems)
                                {
                                    item.IsPause = false;
                                }
                            }
                            continueItem.IsPause = false;

                            // A resumed retry item is queued and downloaded again into the export
                            // folder, as a retry is.
                            Thread continueItemThread = new Thread(new ThreadStart(() =>
                            {
                                if (_isStop)
                                {
                                    return;
                                }
                                //加入缓存队列
                                lock (cacheDownload)
                                {
                                    cacheDownload.Add(continueItem);
                                }
                                //执行
                                StartDownloadErrorDriveItems(folderTitle, errorItems, continueItem);

                            }));
                            continueItemThread.Start();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// 重新下载打开
        /// </summary>
        /// <param name="folderTitle"></param>
        /// <param name="title"></param>
        private void LookupDownloadErrorItem(string folderTitle, string title)
        {
            // Opens Explorer on the entry's FilePath. After a retry this is the export path set by
            // StartDownloadErrorDriveItems; before one, it is the temporary path from
            // CountFolderInfo. It runs directly on the caller's thread without the dispatcher.
            if (null != errorFolders && errorFolders.Count > 0)
            {
                List<FolderItemViewModel> errorItems = errorFolders[folderTitle];
                if (null != errorItems && errorItems.Count > 0)
                {
                    FolderItemViewModel item = errorItems.Find(m => m.Title == title);
                    if (null != item)
                    {
                        OpenFolder(item.FilePath);
                    }
                }
            }
        }


        /// <summary>
        /// Retries one failed file of a folder from the detail view. It performs the same
        /// one-second connectivity check as ReDownloadItem, points the shared errorItems field at
        /// the folder's failure list, and clears the entry's stop and pause flags and _isStop. It
        /// then starts a thread that runs StartDownloadErrorDriveItems for that entry.
        /// </summary>
        private void ReDownloadFolderItem(string folderTitle, string title)
        {
            //检测网络是否断开
            bool InternetValid = false;
            Thread judgeThread = new Thread(new ThreadStart(() =>
            {
                InternetValid = InternetCheckConnection("http://www.apple.com", 1, 0);
            }));
            judgeThread.Start();
            Thread.Sleep(1000);
            if (!InternetValid)
            {
                LogMessager.WriteInfo("--------------------Internet disconnection---------------------");
                //窗体提示
                CommonTool.PopConfirmWindow(LanguageResManager.GetResourceValue("text_iCloudView_id_30"));
                return;
            }
            if (null != errorFolders && errorFolders.Count > 0)
            {
                if (errorFolders.ContainsKey(folderTitle))
                {
                    errorItems = errorFolders[folderTitle];
                }
                if (null != errorItems && errorItems.Count > 0)
                {
                    ThreadStart downLoadFolderItemStart = null;
                    FolderItemViewModel errorItem = errorItems.Find(m => m.Title == title);
                    if (null != errorItem)
                    {
                        errorItem.IsStop = false;
                        _isStop = false;
                        errorItem.IsPause = false;
                        if (null == downLoadFolderItemStart)
                        {
                            downLoadFolderItemStart = new ThreadStart(() =>
                            {
                                if (_isStop)
                                {
                                    return;
                                }
                                // The lambda reads the errorItems field when the thread runs, so
                                // it uses whatever list the field holds at that moment.
                                StartDownloadErrorDriveItems(folderTitle, errorItems, errorItem);
                            });

                        }
                        Thread downLoadFolderItemThread = new Thread(downLoadFolderItemStart);
                        downLoadFolderItemThread.Start();
                    }
                }
            }
        }

        /// <summary>
        /// 根据文件或文件夹路径信息开始下载
        /// </summary>
        /// <param name="downloadFolderInfo"></param>
        /// <param name="downloadId"></param>
        private void DownloadFolder(List<FolderItemViewModel> downloadFolderInfo, int downloadId)
        {
            //如果该 iCloud 是一个文件夹则下载里面的文件
            if (null != downloadFolderInfo && downloadFolderInfo.Count > 0)
            {
                // Failures of this one folder are collected in a new list. If the list is not
                // empty, it becomes the folder's entry in errorFolders.
                List<FolderItemViewModel> errorItems = new List<FolderItemViewModel>();
                foreach (FolderItemViewModel item in downloadFolderInfo)
                {
                    // Folder entries only create directories. CountFolderInfo adds each folder
                    // before the entries inside it, so a directory exists before its files are
                    // written, and the files are fetched one after another on this worker thread.
                    if (item.IsFolder)
                    {
                        if (!Directory.Exists(item.FilePath))
                        {
                            Directory.CreateDirectory(item.FilePath);
                        }
                    }
                    else
                    {
                        StartDownloadFolderItems(item, errorItems, downloadId);
                    }
                }
                // The completed display is set by the folder progress handlers when the byte count
                // reaches the folder's size. This step reports only failures, with their count.
                if (null != errorItems && errorItems.Count > 0)
                {
                    LogMessager.WriteInfo("------Network Interruption File download is not complete------");
                    DownloadIcloudFolderEorror(errorItems, LanguageResManager.GetResourceValue("iCloud_down_text_title_5"), downloadId, errorItems.Count);
                }
            }
        }


        /// <summary>
        /// 统计当前下载文件夹信息/更新或新建所有相关联的文件夹
        /// </summary>
        /// <param name="folderItem">目标文件夹信息</param>
        /// <param name="downloadFolderInfo">需要下载的文件集合</param>
        /// <param name="downloadItemId">当前计算任务ID</param>
        private void CountFolderInfo(FolderItemViewModel folderItem, List<FolderItemViewModel> downloadFolderInfo, int downloadItemId)
        {
            // Lists one folder through the client and appends a flat description of it to
            // downloadFolderInfo: first an entry for the folder itself, then its files, with each
            // subfolder expanded in place by a recursive call. The listing uses the row's
            // Drivewsid at the top and ChildDrivewsid inside recursion, which the loop sets to the
            // subfolder's id before recursing. A failed or empty listing adds nothing and ends
            // that branch.
            string docwsid = "";
            if (string.IsNullOrEmpty(folderItem.ChildDrivewsid))
            {
                docwsid = folderItem.Drivewsid;
            }
            else
            {
                docwsid = folderItem.ChildDrivewsid;
            }
            IMBiCloudDriveFolderEntity folderFromSDK = null;
            try
            {
                folderFromSDK = _icloudClientItem.GetDriveChild(docwsid);
            }
            catch (Exception ex)
            {
                folderFromSDK = null;
            }
            if (null == folderFromSDK)
            {
                return;
            }

            string childFolderPath = "";
            // At the top level ParentPath is empty, so the folder goes directly under the
            // temporary root by its listed name and ParentPath becomes "/". Deeper calls use the
            // FilePath the loop set to the subfolder's path.
            if (!string.IsNullOrEmpty(folderItem.ParentPath))
            {
                childFolderPath = folderItem.FilePath;
            }
            else
            {
                folderItem.ParentPath = "/";
                childFolderPath = CombineInBase(_filePath, folderFromSDK.Name);
            }

            #region 当前文件夹信息
            FolderItemViewModel fileItem = new FolderItemViewModel();
            fileItem.FilePath = childFolderPath;
            fileItem.DownloadItemId = downloadItemId;
            fileItem.IsFolder = true;
            downloadFolderInfo.Add(fileItem);

            #endregion
            if (null != folderFromSDK.FileItemsList && folderFromSDK.FileItemsList.Count > 0)
            {
                List<IMBiCloudDriveFileEntity> fileItems = folderFromSDK.FileItemsList;
                foreach (IMBiCloudDriveFileEntity itemfile in fileItems)
                {
                    FolderItemViewModel childFolder = new FolderItemViewModel();
                    // Every listed entry's Size is added to the top-level row, which is the same
                    // object throughout the recursion. The row's ItemSize therefore ends as the
                    // total for the tree and is the denominator for folder progress. Example: if
                    // the listings give files of 300 and 700 bytes and, one level down, 1000, with
                    // folder entries sized 0, ItemSize ends at 2000.
                    folderItem.ItemSize += itemfile.Size;
                    childFolder.ItemSize += itemfile.Size;
                    childFolder.Title = itemfile.Name;
                    childFolder.Extension = itemfile.Extension;
                    childFolder.ParentPath = childFolderPath;
                    if (!string.IsNullOrEmpty(childFolder.Extension))
                    {
                        // The extension is appended to form the name used both for display and for
                        // the local path.
                        childFolder.Title = childFolder.Title + "." + childFolder.Extension;
                    }
                    childFolder.FilePath = CombineInBase(childFolderPath, childFolder.Title);
                    if (!itemfile.Type.ToLower().Equals("file"))
                    {
                        // Icons are cached by extension, with the key "folder" for entries that
                        // are not files, so each kind is extracted once. The path of the first
                        // entry met of each kind is the one used for extraction.
                        if (!allFileIcons.ContainsKey("folder"))
                        {
                            ImageSource itemIcon1 = DataRecovery.Converts.IconConvert.IconExtractor.GetIcon(childFolder.FilePath, false, true);
                            allFileIcons.Add("folder", itemIcon1);
                        }
                        childFolder.FolderItemIcon = allFileIcons["folder"];

                    }
                    else
                    {
                        string lowerExtension = childFolder.Extension;
                        if (!string.IsNullOrEmpty(lowerExtension))
                        {
                            // Get thumbnail for this file  
                            if (!allFileIcons.ContainsKey(lowerExtension))
                            {
                                ImageSource itemIcon = DataRecovery.Converts.IconConvert.IconExtractor.GetIcon(childFolder.FilePath, false, false);
                                allFileIcons.Add(lowerExtension, itemIcon);
                            }
                            childFolder.FolderItemIcon = allFileIcons[lowerExtension];
                        }
                        else
                        {
                            childFolder.FolderItemIcon = null;
                        }
                    }

                    childFolder.Docwsid = itemfile.Docwsid;
                    childFolder.Drivewsid = itemfile.Drivewsid;
                    childFolder.Zone = itemfile.Zone;
                    childFolder.ItemType = itemfile.Type;
                    // Ids count up per entry within one call and are passed by value into the
                    // recursion. Example: starting at 0 with children a (file), S (folder) and b
                    // (file), a gets 1, S's contents continue from 2, and b gets 3, so ids can
                    // repeat across levels.
                    downloadItemId++;
                    if (itemfile.Type.ToLower().Equals("file"))
                    {
                        childFolder.IsFolder = false;
                        childFolder.DownloadItemId = downloadItemId;
                        downloadFolderInfo.Add(childFolder);
                    }
                    else
                    {
                        // For a subfolder the top-level row is repointed: ChildDrivewsid selects
                        // the listing to fetch next, and FilePath becomes the subfolder's path,
                        // which the recursive call uses as its own folder path. When counting
                        // ends, these values are left at the last subfolder visited.
                        folderItem.ChildDrivewsid = itemfile.Drivewsid;
                        folderItem.IsFolder = true;
                        folderItem.DownloadItemId = downloadItemId;
                        folderItem.FilePath = childFolder.FilePath;
                        CountFolderInfo(folderItem, downloadFolderInfo, downloadItemId);
                    }
                }
            }
        }
        

        /// <summary>
        /// 根据文件或文件夹路径信息开始下载
        /// </summary>
        /// <param name="item"></param>
        /// <param name="errorItems"></param>
        /// <param name="downloadId"></param>
        private void StartDownloadFolderItems(FolderItemViewModel item, List<FolderItemViewModel> errorItems, int downloadId)
        {
            // Downloads one file entry of a folder. Entries with no bytes are skipped without
            // counting as failures. A missing URL marks the entry stopped and adds it to
            // errorItems, and so does a false result from either download route. Progress is
            // reported against downloadId, the DownloadId of the top-level folder row.
            if (item.ItemSize > 0)
            {
                string url = "";
                try
                {
                    url = _icloudClientItem.DownloadiCloudDrive(item.Docwsid, item.Zone, item.FilePath);
                }
                catch (Exception ex)
                {
                    url = "";
                }
                if (!string.IsNullOrEmpty(url))
                {
                    ///pages、numbers 、key文件需要通过原有流程下载
                    if (item.Zone.ToLower().Contains("pages") || item.Zone.ToLower().Contains("numbers") || item.Zone.ToLower().Contains("key"))
                    {
                        lock (dlObject)
                        {
                            // Uses the same counting as for single files, but with
                            // folderItemEventUsers and the folder progress event, so overlapping
                            // folder downloads share one subscription.
                            if (folderItemEventUsers++ == 0)
                            {
                                _icloudClientItem.DownloadDriveFolderItemEvent += new iCloudClient.DownloadDriveFolderItemHandler(_icloudClientItem_DownloadDriveFolderItemEvent);
                            }
                        }
                        bool flag = true;
                        flag = _icloudClientItem.downloadiCloudDriveFolder(item, url, downloadId);
                        if (!flag)
                        {
                            errorItems.Add(item);
                        }
                        lock (dlObject)
                        {
                            if (--folderItemEventUsers == 0)
                            {
                                _icloudClientItem.DownloadDriveFolderItemEvent -= new iCloudClient.DownloadDriveFolderItemHandler(_icloudClientItem_DownloadDriveFolderItemEvent);
                            }
                        }
                    }
                    else
                    {
                        iCloudDownloadFile downloadIcloudFile = new iCloudDownloadFile();
                        // Each entry gets its own iCloudDownloadFile and handler, which are
                        // removed when the entry finishes.
                        downloadIcloudFile.ProgressFloderTransferEvent += new iCloudDownloadFile.ProgressFloderTransferHadle(downloadIcloudFile_ProgressFloderTransferEvent);
                        bool flag = true;
                        flag = downloadIcloudFile.DownloadFolderToPC(item, url, downloadId);
                        if (!flag)
                        {
                            errorItems.Add(item);
                        }
                        downloadIcloudFile.ProgressFloderTransferEvent -= new iCloudDownloadFile.ProgressFloderTransferHadle(downloadIcloudFile_ProgressFloderTransferEvent);
                    }
                }
                else
                {
                    item.IsStop = true;
                    errorItems.Add(item);
                }
            }
        }


        /// <summary>
        /// 文件夹文件处理中
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="transferedByte"></param>
        /// <param name="downloadId"></param>
        void _icloudClientItem_DownloadDriveFolderItemEvent(bool flag, long transferedByte, int downloadId)
        {
            // Adds each reported chunk to the folder row's running byte count and turns the total
            // into progress. When flag is true, the total is also stored in RealTransferByte, and
            // reaching the folder size triggers the completed display. When flag is false, only
            // TransferedByte grows and no completion is raised. The row lookup runs on the calling
            // thread, and only the display update goes through the dispatcher.
            long folderSize = 0;
            if (flag)
            {
                IEnumerable<FolderItemViewModel> items = DataItems.Where(d => d.DownloadId == downloadId);
                if (null != items)
                {
                    FolderItemViewModel folderItem = items.First();

                    if (null != folderItem)
                    {
                        folderSize = folderItem.ItemSize;
                        double percent = 0;
                        long _realTransferByte = folderItem.RealTransferByte;
                        if (_realTransferByte != 0)
                        {
                            _realTransferByte += transferedByte;
                            folderItem.RealTransferByte = _realTransferByte;
                            folderItem.TransferedByte = _realTransferByte;
                        }
                        else
                        {
                            _realTransferByte = transferedByte;
                            folderItem.RealTransferByte = _realTransferByte;
                            folderItem.TransferedByte = _realTransferByte;
                        }
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            // Example: ItemSize 2000 with 500 bytes so far gives ProgressValue 25.
                            // The value is capped at 100 in case the sum goes past the counted
                            // size.
                            double path = Math.Round((Convert.ToDouble(_realTransferByte * 100)) / Convert.ToDouble(folderSize));
                            if (path > 100)
                            {
                                folderItem.ProgressValue = 100;
                            }
                            else
                            {
                                folderItem.ProgressValue = path;
                            }
                            // The bar fraction is capped at 1, raised to at least 0.01 once any
                            // bytes have arrived, then scaled to 0..120. Example: 10 of 2000 bytes
                            // is 0.005, raised to 0.01, giving 1; 500 of 2000 gives 0.25 and 30.
                            percent = Convert.ToDouble(_realTransferByte) / Convert.ToDouble(folderSize);
                            //1不需要限制，最大值限制1不会触发ProbarHolder宽度满值
                            if (percent > 1)
                            {
                                percent = 1;
                            }
                            if (percent > 0 && percent < 0.01)
                            {
                                percent = 0.01;
                            }
                            int lPercent = (int)(120 * percent);
                            if (lPercent > 0)
                            {
                                folderItem.DownloadProgressPercent = lPercent;
                            }
                        }));
                        // percent was set inside the synchronous Invoke, so it is current here.
                        // The cap turns any total at or past the size into exactly 1, and only
                        // that value shows completion.
                        if (percent == 1)
                        {
                            //折掉进度动画
                            downloadIcloudFile_ProgressEvent(LanguageResManager.GetResourceValue("iCloud_down_text_title_3"), downloadId);
                        }
                    }
                }
            }
            else
            {
                IEnumerable<FolderItemViewModel> items = DataItems.Where(d => d.DownloadId == downloadId);
                if (null != items)
                {
                    FolderItemViewModel folderItem = items.First();
                    if (null != folderItem)
                    {
                        folderSize = folderItem.ItemSize;
                        double percent = 0;
                        long _transferedByte = folderItem.TransferedByte;
                        if (_transferedByte != 0)
                        {
                            _transferedByte += transferedByte;
                            folderItem.TransferedByte = _transferedByte;
                        }
                        else
                        {
                            _transferedByte = transferedByte;
                            folderItem.TransferedByte = _transferedByte;
                        }
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            double path = Math.Round((Convert.ToDouble(_transferedByte * 100)) / Convert.ToDouble(folderSize));
                            if (path > 100)
                            {
                                folderItem.ProgressValue = 100;
                            }
                            else
                            {
                                folderItem.ProgressValue = path;
                            }
                            percent = Convert.ToDouble(_transferedByte) / Convert.ToDouble(folderSize);
                            //1不需要限制，最大值限制1不会触发ProbarHolder宽度满值
                            if (percent > 1)
                            {
                                percent = 1;
                            }
                            if (percent > 0 && percent < 0.01)
                            {
                                percent = 0.01;
                            }
                            int lPercent = (int)(120 * percent);
                            if (lPercent > 0)
                            {
                                folderItem.DownloadProgressPercent = lPercent;
                            }
                        }));
                    }
                }
            }
        }



        /// <summary>
        /// 下载文件进行中
        /// </summary>
        /// <param name="transferedByte"></param>
        /// <param name="downloadId"></param>
        private void downloadIcloudFile_ProgressFloderTransferEvent(long transferedByte, int downloadId)
        {
            // Runs entirely on the UI thread. Like the folder item handler, it adds each chunk to
            // the row's TransferedByte and derives ProgressValue and the 0..120 bar value from the
            // folder's ItemSize, but ProgressValue is not capped at 100 here.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                IEnumerable<FolderItemViewModel> items = DataItems.Where(d => d.DownloadId == downloadId);
                if (null != items && items.Count() > 0)
                {
                    FolderItemViewModel item = items.First();
                    long folderSize = item.ItemSize;
                    long _transferedByte = item.TransferedByte;
                    if (_transferedByte != 0)
                    {
                        _transferedByte += transferedByte;
                        item.TransferedByte = _transferedByte;
                    }
                    else
                    {
                        _transferedByte = transferedByte;
                        item.TransferedByte = _transferedByte;
                    }

                    double percent = 0;
                    item.ProgressValue = Math.Round((Convert.ToDouble(_transferedByte * 100)) / Convert.ToDouble(folderSize));
                    percent = Convert.ToDouble(_transferedByte) / Convert.ToDouble(folderSize);
                    //1不需要限制，最大值限制1不会触发ProbarHolder宽度满值
                    if (percent > 1)
                    {
                        percent = 1;
                    }
                    if (percent > 0 && percent < 0.01)
                    {
                        percent = 0.01;
                    }
                    int lPercent = (int)(120 * percent);
                    if (lPercent > 0)
                    {
                        item.DownloadProgressPercent = lPercent;
                    }
                    // Called from inside this UI-thread action. The nested Dispatcher.Invoke in
                    // downloadIcloudFile_ProgressEvent runs immediately because it is already on
                    // the dispatcher's thread.
                    if (percent == 1)
                    {
                        //折掉进度动画
                        downloadIcloudFile_ProgressEvent(LanguageResManager.GetResourceValue("iCloud_down_text_title_3"), item.DownloadId);
                    }

                }

            }));
        }

        /// <summary>
        /// 重新开始下载
        /// </summary>
        /// <param name="FolderTitle"></param>
        /// <param name="errorItems"></param>
        /// <param name="item"></param>
        private void StartDownloadErrorDriveItems(string FolderTitle, List<FolderItemViewModel> errorItems, FolderItemViewModel item)
        {
            // Retries one failed folder entry and writes it straight into <export
            // folder>/iCloudDrive/<folder title>/<title> rather than the temporary folder, so no
            // copy step follows. On success, unless the entry was paused in the meantime, it is
            // removed from the folder's failure list; on failure the entry shows the retry button
            // again. A missing URL adds the entry to errorFiles under its Drivewsid.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                item.DownLoadingVisibility = System.Windows.Visibility.Visible;
                item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                item.RedownloadBtnVisibility = System.Windows.Visibility.Collapsed;
                item.LookupBtnVisibility = System.Windows.Visibility.Collapsed;
                item.PauseBtnVisibility = System.Windows.Visibility.Visible;
                item.DownLoadMsgVisibility = System.Windows.Visibility.Collapsed;
            }));
            if (item.ItemSize > 0)
            {
                string exportPath = "";
                // GetExportSetting fills exportPath by reference. Both directory levels below it
                // are created when missing.
                CommonTool.GetExportSetting(ScanDataType.iCloudDrive, ref exportPath);
                exportPath = Path.Combine(exportPath, "iCloudDrive");
                if (!Directory.Exists(exportPath))
                {
                    Directory.CreateDirectory(exportPath);
                }
                exportPath = CombineInBase(exportPath, FolderTitle);
                if (!Directory.Exists(exportPath))
                {
                    Directory.CreateDirectory(exportPath);
                }
                item.FilePath = CombineInBase(exportPath, item.Title);
                string url = "";
                try
                {
                    url = _icloudClientItem.DownloadiCloudDrive(item.Docwsid, item.Zone, item.FilePath);
                }
                catch (Exception ex)
                {
                    url = "";
                }
                if (!string.IsNullOrEmpty(url))
                {
                    ///pages、numbers 、key文件需要通过原有流程下载
                    if (item.Zone.ToLower().Contains("pages") || item.Zone.ToLower().Contains("numbers") || item.Zone.ToLower().Contains("key"))
                    {
                        // These handlers are attached only for this one call, without the shared
                        // counter used for first downloads. They find the entry in the errorItems
                        // field by its Drivewsid.
                        _icloudClientItem.DownloadErrorDriveItemEvent += new iCloudClient.DownloadErrorDriveItemHandler(_icloudClientItem_DownloadErrorDriveItemEvent);
                        _icloudClientItem.DownloadErrorDriveMessageEvent += new iCloudClient.DownloadErrorDriveMessageHandler(_icloudClientItem_DownloadErrorMessageEvent);
                        bool flag = true;
                        flag = _icloudClientItem.downloadiCloudDriveFile(item, url);
                        if (!flag)
                        {
                            item.IsStop = true;
                            ShowReDownloadItemFailed(item);
                        }
                        else
                        {
                            // A paused entry stays in the list even when the call returned true,
                            // so it can be continued later.
                            if (!item.IsPause && errorItems.Contains(item))
                            {
                                errorItems.Remove(item);
                            }
                        }
                        _icloudClientItem.DownloadErrorDriveMessageEvent -= new iCloudClient.DownloadErrorDriveMessageHandler(_icloudClientItem_DownloadErrorMessageEvent);
                        _icloudClientItem.DownloadErrorDriveItemEvent -= new iCloudClient.DownloadErrorDriveItemHandler(_icloudClientItem_DownloadErrorDriveItemEvent);
                    }
                    else
                    {
                        iCloudDownloadFile downloadIcloudFile = new iCloudDownloadFile();
                        downloadIcloudFile.ProgressErrorTransferEvent += new iCloudDownloadFile.ProgressErrorTransferHadle(downloadIcloudFile_ProgressErrorTransferEvent);
                        downloadIcloudFile.ProgressErrorEvent += new iCloudDownloadFile.ProgressErrorHadle(downloadIcloudFile_ProgressErrorEvent);
                        bool flag = true;
                        flag = downloadIcloudFile.DownloadToPC(item, url);
                        if (!flag)
                        {
                            item.IsStop = true;
                            ShowReDownloadItemFailed(item);
                        }
                        else
                        {
                            if (!item.IsPause && errorItems.Contains(item))
                            {
                                errorItems.Remove(item);
                            }
                        }
                        downloadIcloudFile.ProgressErrorTransferEvent -= new iCloudDownloadFile.ProgressErrorTransferHadle(downloadIcloudFile_ProgressErrorTransferEvent);
                        downloadIcloudFile.ProgressErrorEvent -= new iCloudDownloadFile.ProgressErrorHadle(downloadIcloudFile_ProgressErrorEvent);
                    }
                }
                else
                {
                    if (!errorFiles.ContainsKey(item.Drivewsid))
                    {
                        errorFiles.Add(item.Drivewsid, item);
                    }
                }
            }
            else
            {
                CancelDownloadItem(item.Drivewsid);
            }
        }

        /// <summary>
        /// 重新下载失败显示
        /// </summary>
        /// <param name="item"></param>
        private void ShowReDownloadItemFailed(FolderItemViewModel item)
        {
            // Puts a failed retry back into its failed state with the retry button visible. The
            // entry stays in the folder's failure list.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                item.DownloadMessage = LanguageResManager.GetResourceValue("text_iCloudView_id_17");
                item.DownLoadMsgBrush = "#f4a823";
                item.LookupBtnVisibility = System.Windows.Visibility.Collapsed;
                item.RedownloadBtnVisibility = System.Windows.Visibility.Visible;
            }));
        }

        /// <summary>
        /// 复制到目标路径
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="exportPath"></param>
        private void CopyFolderToTargetDirectory(string sourcePath, string exportPath)
        {
            // Copies the tree under sourcePath into exportPath and creates subfolders as needed.
            // Files already present at the target are left untouched rather than overwritten, and
            // a file or subtree whose copy throws is skipped, so a partial copy gets as far as it
            // can. A missing source does nothing.
            if (Directory.Exists(sourcePath))
            {
                foreach (string fileName in Directory.GetFileSystemEntries(sourcePath))
                {
                    string path = "";
                    path = Path.Combine(exportPath, Path.GetFileName(fileName));
                    if (File.Exists(fileName))
                    {
                        //判断是否存在，存在则不操作
                        if (!File.Exists(path))
                        {
                            try
                            {
                                File.Copy(fileName, path);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    else
                    {
                        //判断是否存在，存在则不操作
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        try
                        {
                            CopyFolderToTargetDirectory(fileName, path);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 复制文件到目标路径
        /// </summary>
        /// <param name="item"></param>
        private void CopyToTargetDirectory(FolderItemViewModel item)
        {
            // Copies a finished row's result into <export folder>/iCloudDrive and points FilePath
            // at the copy, so Lookup opens the export copy. A folder is copied from
            // <temp>/iCloudDrive/<title> and keeps any existing files; a single file replaces any
            // file of the same name. Errors propagate to the callers, which ignore them.
            if (item.IsFolder)
            {
                string exportPath = "";
                CommonTool.GetExportSetting(ScanDataType.iCloudDrive, ref exportPath);
                exportPath = Path.Combine(exportPath, "iCloudDrive");
                if (!Directory.Exists(exportPath))
                {
                    Directory.CreateDirectory(exportPath);
                }
                exportPath = CombineInBase(exportPath, item.Title);
                if (!Directory.Exists(exportPath))
                {
                    Directory.CreateDirectory(exportPath);
                }
                string tempExportPath = CommonTool.GetTempFolderPath();
                tempExportPath = Path.Combine(tempExportPath, "iCloudDrive");
                // The source path is rebuilt from the row title, while CountFolderInfo named the
                // temporary folder after the listed folder name; the two must match for anything
                // to be copied.
                string strReadFilePath = CombineInBase(tempExportPath, item.Title);
                CopyFolderToTargetDirectory(strReadFilePath, exportPath);
                item.FilePath = exportPath;
            }
            else
            {
                string exportPath = "";
                CommonTool.GetExportSetting(ScanDataType.iCloudDrive, ref exportPath);
                exportPath = Path.Combine(exportPath, "iCloudDrive");
                if (!Directory.Exists(exportPath))
                {
                    Directory.CreateDirectory(exportPath);
                }
                exportPath = CombineInBase(exportPath, item.Title);

                // The existing file is deleted first because File.Copy without the overwrite flag
                // throws when the target exists.
                if (File.Exists(exportPath))
                {
                    File.Delete(exportPath);
                    File.Copy(item.FilePath, exportPath);
                }
                else
                {
                    File.Copy(item.FilePath, exportPath);
                }
                item.FilePath = exportPath;
            }
        }
        /// <summary>
        /// 重新复制到目标路径
        /// </summary>
        /// <param name="item"></param>
        private void ReCopyToTargetDirectory(FolderItemViewModel item)
        {
            // Moves a file entry into its ParentPath folder by copying and then deleting, creating
            // the folder if needed. When a file already sits at the target, the source is kept and
            // only FilePath is switched to the target. Folders and entries without a ParentPath
            // are left alone.
            if (!item.IsFolder)
            {
                string path = "";
                path = item.ParentPath;
                if (!string.IsNullOrEmpty(path))
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    string strDirName = Path.GetFileName(path);
                    path = CombineInBase(path, item.Title);

                    if (!File.Exists(path))
                    {
                        File.Copy(item.FilePath, path);
                        File.Delete(item.FilePath);
                    }
                    item.FilePath = path;
                }
            }
        }




        /// <summary>
        /// 下载文件信息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="downloadId"></param>
        private void _icloudClientItem_DownloadMessageEvent(string message, int downloadId)
        {
            // Completion message from the client for a single-file row found by DownloadId. The
            // row shows the message with the Lookup button, and its file is copied to the export
            // folder.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                IEnumerable<FolderItemViewModel> items = DataItems.Where(m => m.DownloadId == downloadId);
                if (null != items && items.Count() > 0)
                {
                    FolderItemViewModel item = items.First();
                    item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                    item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                    item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                    item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                    item.DownloadMessage = message;
                    item.DownLoadMsgBrush = "#12b985";
                    item.LookupBtnVisibility = System.Windows.Visibility.Visible;
                    try
                    {
                        CopyToTargetDirectory(item);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }));
        }

        private void _icloudClientItem_DownloadErrorMessageEvent(string message, string docId)
        {
            // Completion message for a retried entry. docId is compared with Drivewsid in the
            // errorItems field, so an entry outside the folder last opened or retried is not found
            // and the message is dropped.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                FolderItemViewModel item = null;
                if (null != errorItems && errorItems.Count > 0)
                {
                    item = errorItems.Find(m => m.Drivewsid == docId);
                }
                if (null != item)
                {
                    item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                    item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                    item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                    item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                    item.DownloadMessage = message;
                    item.DownLoadMsgBrush = "#12b985";
                    item.LookupBtnVisibility = System.Windows.Visibility.Collapsed;
                }
            }));
        }

        /// <summary>
        /// 文件Count显示
        /// </summary>
        void _icloudClientItem_DownloadDriveItemEvent(long count, int downloadId)
        {
            // count is used as the total bytes received so far for the row, not as an increment.
            // ProgressValue is count*100/ItemSize rounded, and the bar uses the same fraction,
            // clamped to 0.01..1 and scaled to 120. Example: 3000 of 12000 bytes gives 25 and a
            // bar value of 30.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                FolderItemViewModel folderItem = null;
                IEnumerable<FolderItemViewModel> items = DataItems.Where(m => m.DownloadId == downloadId);
                if (null != items && items.Count() > 0)
                {
                    folderItem = items.First();
                    folderItem.ProgressValue = Math.Round((Convert.ToDouble(count * 100)) / Convert.ToDouble(folderItem.ItemSize));
                    double percent = Convert.ToDouble(count) / Convert.ToDouble(folderItem.ItemSize);
                    //1不需要限制，最大值限制1不会触发ProbarHolder宽度满值
                    if (percent > 1)
                    {
                        percent = 1;
                    }
                    if (percent > 0 && percent < 0.01)
                    {
                        percent = 0.01;
                    }
                    int lPercent = (int)(120 * percent);
                    if (lPercent > 0)
                    {
                        folderItem.DownloadProgressPercent = lPercent;
                    }
                }

            }));
        }


        /// <summary>
        /// The same computation for a retried entry, which is found in the errorItems field by
        /// Drivewsid.
        /// </summary>
        void _icloudClientItem_DownloadErrorDriveItemEvent(long count, string docId)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                FolderItemViewModel item = null;
                if (null != errorItems && errorItems.Count > 0)
                {
                    item = errorItems.Find(m => m.Drivewsid == docId);
                    item.ProgressValue = Math.Round((Convert.ToDouble(count * 100)) / Convert.ToDouble(item.ItemSize));
                    double percent = Convert.ToDouble(count) / Convert.ToDouble(item.ItemSize);
                    //1不需要限制，最大值限制1不会触发ProbarHolder宽度满值
                    if (percent > 1)
                    {
                        percent = 1;
                    }
                    if (percent > 0 && percent < 0.01)
                    {
                        percent = 0.01;
                    }
                    int lPercent = (int)(120 * percent);
                    if (lPercent > 0)
                    {
                        item.DownloadProgressPercent = lPercent;
                    }
                }
            }));
        }

        /// <summary>
        ///下载文件进度
        /// </summary>
        /// <param name="totalSize"></param>
        /// <param name="completeSize"></param>
        /// <param name="downloadId"></param>
        private void _icloudClientItem_DownloadProgressEvent(long totalSize, long completeSize, int downloadId)
        {
            // ProgressValue is measured against the row's ItemSize, while the bar fraction uses
            // the reported totalSize, so the two agree only when those sizes match.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                FolderItemViewModel item = null;
                IEnumerable<FolderItemViewModel> items = DataItems.Where(m => m.DownloadId == downloadId);
                if (null != items && items.Count() > 0)
                {
                    item = items.First();
                    item.ProgressValue = Math.Round((Convert.ToDouble(completeSize * 100)) / Convert.ToDouble(item.ItemSize));
                    double percent = Convert.ToDouble(completeSize) / Convert.ToDouble(totalSize);
                    //1不需要限制，最大值限制1不会触发ProbarHolder宽度满值
                    if (percent > 1)
                    {
                        percent = 1;
                    }
                    if (percent > 0 && percent < 0.01)
                    {
                        percent = 0.01;
                    }
                    int lPercent = (int)(120 * percent);
                    if (lPercent > 0)
                    {
                        item.DownloadProgressPercent = lPercent;
                    }
                }

            }));
        }


        /// <summary>
        /// 下载文件完成或异常
        /// </summary>
        /// <param name="str"></param>
        /// <param name="downloadId"></param>
        private void downloadIcloudFile_ProgressEvent(string str, int downloadId)
        {
            // Final display for a row, chosen by IsStop. When IsStop is false, the row shows the
            // message with Lookup and its result is copied to the export folder. When true, as the
            // download paths in this class set after a failure, it shows the message with the
            // retry button and nothing is copied. The folder progress handlers also call this when
            // the byte count reaches the folder size.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                IEnumerable<FolderItemViewModel> items = DataItems.Where(m => m.DownloadId == downloadId);
                if (null != items && items.Count() > 0)
                {
                    FolderItemViewModel item = items.First();
                    if (!item.IsStop)
                    {
                        item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                        item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                        item.DownloadMessage = str;
                        item.DownLoadMsgBrush = "#12b985";
                        item.ProBorderBrush = "#12b985";
                        item.ProBorderBackground = "#dff8f0";
                        item.ProPercentBackground = "#12b985";
                        item.ProValueColor = "#000000";
                        item.LookupBtnVisibility = System.Windows.Visibility.Visible;
                        item.RedownloadBtnVisibility = System.Windows.Visibility.Collapsed;
                        try
                        {
                            CopyToTargetDirectory(item);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    else
                    {
                        item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                        item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                        item.LookupBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.DownloadMessage = str;
                        item.DownLoadMsgBrush = "#12b985";
                        item.RedownloadBtnVisibility = System.Windows.Visibility.Visible;
                    }
                }
            }));
        }

        /// <summary>
        /// 下载文件完成或异常
        /// </summary>
        /// <param name="str"></param>
        /// <param name="title"></param>
        private void downloadIcloudFile_ProgressErrorEvent(string str, string title)
        {
            // Final display for a retried entry, found by title in the errorItems field. Neither
            // Lookup nor retry is shown afterwards.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                FolderItemViewModel item = null;
                if (null != errorItems && errorItems.Count > 0)
                {
                    item = errorItems.Find(m => m.Title == title);
                }
                if (null != item)
                {
                    item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                    item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                    item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                    item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                    item.DownloadMessage = str;
                    item.DownLoadMsgBrush = "#12b985";
                    item.LookupBtnVisibility = System.Windows.Visibility.Collapsed;
                    item.RedownloadBtnVisibility = System.Windows.Visibility.Collapsed;
                }
            }));
        }

        /// <summary>
        /// 重新进行的文件下载
        /// </summary>
        private void downloadFileResponse()
        {
            // When any file failure is recorded, every row in the main list, including rows that
            // succeeded, is switched to a failed display with the literal text Fail and the retry
            // button.
            if (null != errorFiles && errorFiles.Count > 0)
            {
                Dispatcher DownloadDispatcher = System.Windows.Application.Current.Dispatcher;
                DownloadDispatcher.Invoke(new Action(() =>
                {
                    List<FolderItemViewModel> dlItems = DataItems.ToList();
                    foreach (FolderItemViewModel item in dlItems)
                    {
                        item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                        item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                        item.DownloadMessage = "Fail";
                        item.DownLoadMsgBrush = "#f4a823";
                        item.LookupBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.RedownloadBtnVisibility = System.Windows.Visibility.Visible;
                    }
                }));
            }

        }

        /// <summary>
        /// 下载文件夹完成或异常
        /// </summary>
        /// <param name="errorItems"></param>
        /// <param name="str"></param>
        /// <param name="downloadId"></param>
        /// <param name="skipNum"></param>
        private void DownloadIcloudFolderEorror(List<FolderItemViewModel> errorItems, string str, int downloadId, int skipNum)
        {
            // Marks a folder row as finished with failures. It shows the count from skipNum
            // through a localized format and makes Lookup available. The files that did arrive are
            // copied to the export folder, and the failure list is stored under the row's title,
            // where EnterFolderItem reads it; an existing entry for that title is kept as it is.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                IEnumerable<FolderItemViewModel> items = DataItems.Where(m => m.DownloadId == downloadId);
                if (null != items && items.Count() > 0)
                {
                    FolderItemViewModel item = items.First();
                    item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                    item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                    item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                    item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                    item.DownloadMessage = string.Format(LanguageResManager.GetResourceValue("iCloud_drive_Downloadfailed_count"), skipNum);
                    item.DownLoadMsgBrush = "#f4a823";
                    item.LookupBtnVisibility = System.Windows.Visibility.Visible;
                    item.RedownloadBtnVisibility = System.Windows.Visibility.Collapsed;
                    // As in the other handlers, a copy failure is ignored, so the failed list is
                    // still stored.
                    try
                    {
                        CopyToTargetDirectory(item);
                    }
                    catch (Exception ex)
                    {
                    }
                    if (!errorFolders.ContainsKey(item.Title))
                    {
                        errorFolders.Add(item.Title, errorItems);
                    }
                }

            }));
        }

        /// <summary>
        /// 下载文件完成或异常
        /// </summary>
        /// <param name="errorItems"></param>
        /// <param name="str"></param>
        /// <param name="downloadId"></param>
        private void DownloadIcloudFileEorror(FolderItemViewModel errorItems, string str, int downloadId)
        {
            // Marks a single-file row as failed with the retry button. It records errorItems,
            // which the callers here pass as the row itself, in errorFiles under the row's
            // Drivewsid for ReDownloadItem. The lock on errorFiles is held across the dispatcher
            // call, so concurrent calls to this method run one at a time.
            lock (errorFiles)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(delegate
                {
                    IEnumerable<FolderItemViewModel> items = DataItems.Where(m => m.DownloadId == downloadId);
                    if (null != items && items.Count() > 0)
                    {
                        FolderItemViewModel item = items.First();
                        item.DownLoadingVisibility = System.Windows.Visibility.Collapsed;
                        item.CancelBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.PauseBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.DownLoadMsgVisibility = System.Windows.Visibility.Visible;
                        item.DownloadMessage = str;
                        item.DownLoadMsgBrush = "#f4a823";
                        item.LookupBtnVisibility = System.Windows.Visibility.Collapsed;
                        item.RedownloadBtnVisibility = System.Windows.Visibility.Visible;
                        if (!errorFiles.ContainsKey(item.Drivewsid))
                        {
                            errorFiles.Add(item.Drivewsid, errorItems);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 下载文件进行中
        /// </summary>
        /// <param name="totalSize"></param>
        /// <param name="tranferSize"></param>
        /// <param name="downloadId"></param>
        private void downloadIcloudFile_ProgressTransferEvent(long totalSize, long tranferSize, int downloadId)
        {
            // Per-file progress from iCloudDownloadFile, where tranferSize is used as the total
            // received so far out of totalSize. Example: 250 of 1000 gives ProgressValue 25 and a
            // bar value of 30.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                FolderItemViewModel item = null;
                IEnumerable<FolderItemViewModel> items = DataItems.Where(m => m.DownloadId == downloadId);
                if (null != items && items.Count() > 0)
                {
                    item = items.First();
                    item.ProgressValue = Math.Round((Convert.ToDouble(tranferSize * 100)) / Convert.ToDouble(totalSize));
                    double percent = Convert.ToDouble(tranferSize) / Convert.ToDouble(totalSize);
                    //1不需要限制，最大值限制1不会触发ProbarHolder宽度满值
                    if (percent > 1)
                    {
                        percent = 1;
                    }
                    if (percent > 0 && percent < 0.01)
                    {
                        percent = 0.01;
                    }
                    int lPercent = (int)(120 * percent);
                    if (lPercent > 0)
                    {
                        item.DownloadProgressPercent = lPercent;
                    }
                }

            }));
        }

        /// <summary>
        /// 下载文件进行中
        /// </summary>
        /// <param name="totalSize"></param>
        /// <param name="tranferSize"></param>
        /// <param name="title"></param>
        private void downloadIcloudFile_ProgressErrorTransferEvent(long totalSize, long tranferSize, string title)
        {
            // The same progress computation for a retried entry, which is found by title in the
            // errorItems field.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate
            {
                FolderItemViewModel item = null;
                if (null != errorItems && errorItems.Count > 0)
                {
                    item = errorItems.Find(m => m.Title == title);
                    item.ProgressValue = Math.Round((Convert.ToDouble(tranferSize * 100)) / Convert.ToDouble(totalSize));
                    double percent = Convert.ToDouble(tranferSize) / Convert.ToDouble(totalSize);
                    //1不需要限制，最大值限制1不会触发ProbarHolder宽度满值
                    if (percent > 1)
                    {
                        percent = 1;
                    }
                    if (percent > 0 && percent < 0.01)
                    {
                        percent = 0.01;
                    }
                    int lPercent = (int)(120 * percent);
                    if (lPercent > 0)
                    {
                        item.DownloadProgressPercent = lPercent;
                    }
                }

            }));
        }







        #endregion
    }
}

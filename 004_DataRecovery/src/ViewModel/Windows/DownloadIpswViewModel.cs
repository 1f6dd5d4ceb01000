/*
 * Downloads an IPSW package through a separate helper executable and shows progress in a progress
 * window. The constructor makes sure an "IPSW" folder exists under the app data path and starts
 * DoDownload on a background thread. DoDownload deletes any earlier file, kills running helpers,
 * starts a hidden helper, waits for it to appear, sends a "ready" handshake over the named pipe
 * "DownLoadFile", then sends the target path and URL and polls progress every 500 ms. Failures and
 * the helper's "Completed:" reply go to Competed, which stops polling, sends "quit", checks the
 * MD5, extracts the package, and either opens the advanced guide or shows an error. CloseWindow
 * lets the user cancel.
 */
using System;
using System.Linq;
using System.Windows.Input;
using DataRecovery.Utilities;
using DataRecovery.View.Windows;
using ToolsBag;
using System.IO;
using ToolsBag.SysLog;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Diagnostics;
using DataRecovery.View.ContentViews;
using System.Windows.Threading;
using System.Timers;
using System.Management;
namespace DataRecovery.ViewModel.Windows
{
    public class DownloadIpswViewModel : ViewModelBase
    {
        // 定义一个命名管道的客户端连接
        IInterProcessConnection clientConnection;
        /// <summary>
        /// Created only after the helper reports that the download has started. Its Elapsed handler
        /// runs on thread-pool threads, not the UI thread.
        /// </summary>
        System.Timers.Timer timer;
        // 当前进度值
        private double currentValue = 0;

        // 文件下载到本地后的完整路径
        private string localPath;

        // 进度窗口
        private ProgressWindow progressWindow;

        #region 公有属性
        /// <summary>
        /// Text such as "42%" shown in the progress window.
        /// </summary>
        private string _progressValue = "0%";

        private string _tips = LanguageResManager.GetResourceValue("text_progress_id_1");

        /// <summary>
        /// Expected hash supplied by the caller, compared with the downloaded file's hash without
        /// regard to case.
        /// </summary>
        private string md5 = "";
        public string ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }
        public string Tips
        {
            get
            {
                return _tips;
            }
            set
            {
                _tips = value;
                OnPropertyChanged("Tips");
            }
        }
        #endregion
        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                // A new command is built on every read; it always routes to CloseWindow.
                return new RelayCommand((param) =>
                {
                    CloseWindow();
                });
            }
            set
            {
                _closeCommand = value;
                OnPropertyChanged("CloseCommand");
            }
        }

        // 升级包下载地址
        private string url = "";

        // 升级包名称
        private string foldername = "";

        // IPSW文件保存的文件夹
        string folder;

        public DownloadIpswViewModel(string localPath, string url,string foldername, ProgressWindow progressWindow,string md5)
        {
            this.localPath = localPath;
            this.url = url;
            this.progressWindow = progressWindow;
            this.md5 = md5;
            this.foldername = foldername;
            // Extracted packages go to an "IPSW" folder under the app data path. The folder is
            // created here if it is missing.
            this.folder = System.IO.Path.Combine(ToolsBag.Tool.Tools.GetAPPDATAPath(), "IPSW");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // 开启下载线程
            new Thread(() =>
            {
                try
                {
                    DoDownload();
                }
                catch(Exception ex)
                {
                    LogMessager.WriteDebug(string.Format("download ipsw error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    // The message ends in "other", so Competed shows the generic
                    // text_progress_id_3 error and deletes any partial file.
                    Competed("Completed:other");
                }
            }).Start();
        }

        // 关闭界面
        private void CloseWindow()
        {
            // Nothing is torn down unless the user confirms; GC.Collect below still runs either
            // way.
            if (CommonTool.PopConfirmWindow(LanguageResManager.GetResourceValue("text_progress_id_10")))
            {
                Dispatcher dis = System.Windows.Application.Current.Dispatcher;
                dis.Invoke(new Action(() =>
                {
                    if (this.progressWindow != null)
                    {
                        // 先关闭定时器
                        if (this.timer != null)
                        {
                            // The handler is detached before the timer is closed so that no
                            // further progress poll hits the pipe.
                            timer.Elapsed -= Timer_Elapsed;
                            timer.Close();
                        }
                        // 关闭名称管道的链接
                        if (this.clientConnection != null)
                        {
                            // A fresh connection carries "quit" so the helper can stop before its
                            // process is killed.
                            this.clientConnection.Connect();
                            this.clientConnection.Write("quit");
                            this.clientConnection.Close();
                        }
                        // 关闭下载进程
                        Process[] processExists = Process.GetProcessesByName("LoadIpsw");
                        // Kills every process with the helper's name, not only the one this view
                        // model started.
                        foreach (Process p in processExists)
                        {
                            p.Kill();
                        }
                        this.progressWindow.Close();
                    }
                }));
            }
            GC.Collect();
        }

        // 执行下载
        private void DoDownload()
        {
            // An empty local path, or an existing file that cannot be deleted, ends the download
            // as "other".
            bool startSuccess = true;
            if (string.IsNullOrEmpty(localPath))
            {
                startSuccess = false;
            }

            if (File.Exists(localPath))
            {
                try
                {
                    File.Delete(localPath);
                }
                catch
                {
                    startSuccess = false;
                }
            }
            if (startSuccess)
            {
                // The helper must sit in the application's base directory; otherwise the result is
                // "noexe".
                string downloadPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LoadIpsw.exe");
                if (File.Exists(downloadPath))
                {
                    LogMessager.WriteInfo("download.exe exist");
                    // 先把之前的下载进程全部关闭
                    Process[] downloadpro = Process.GetProcessesByName("LoadIpsw");
                    // Old helpers are killed so that only the new one answers on the pipe.
                    foreach(Process p in downloadpro)
                    {
                        p.Kill();
                    }
                    // 启动执行文件
                    ProcessStartInfo startInfo = new ProcessStartInfo(downloadPath);
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.Arguments = "calriVioDownload";
                    Process p_download = Process.Start(startInfo);
                    // 启动之后，用名称管道进行连接通信
                    string writeString = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<plist>" +
                    @"<FilePath>" + localPath + "</FilePath>" +
                    @"<URI>" + url + "</URI>" +
                "</plist>";
                    int count = 0;
                    bool startSuccessed = false;
                    bool isExistDownload = false;
                    // Polls WMI for the helper process once a second. count reaches 10 on the
                    // tenth pass and breaks, so there are at most 9 checks, about 9 seconds in
                    // all, and the loop ends as soon as the process is seen.
                    while (true)
                    {
                        count++;
                        if (count >= 10)
                        {
                            break;
                        }
                        //检查exe是否启动成功
                        using (var searcher = new ManagementObjectSearcher(
                                        "Select * From Win32_Process Where Name=\"LoadIpsw.exe\""))
                        {
                            using (ManagementObjectCollection retObjectCollection = searcher.Get())
                            {

                                if (retObjectCollection.Count > 0)
                                {
                                    isExistDownload = true;
                                    break;
                                }
                            }
                        }
                        if (isExistDownload)
                        {
                            Thread.Sleep(1000);
                            break;    
                        }
                        Thread.Sleep(1000);
                    }
                    if (isExistDownload)
                    {
                        try
                        {
                            // Pipe client for "DownLoadFile" on the local machine (".").
                            this.clientConnection = new ClientPipeConnection("DownLoadFile", ".");
                            string comunicationValue = "";
                            int innerCount = 0;
                            // Handshake: innerCount runs from 1 to 5 before reaching 6 stops it,
                            // so there are at most 5 attempts 500 ms apart. Each attempt connects,
                            // writes "ready", reads and closes, and succeeds only if the helper
                            // answers "ready". Exceptions only lead to another attempt.
                            while (comunicationValue != "ready")
                            {
                                innerCount++;
                                //最多尝试5次
                                if (innerCount >= 6)
                                {
                                    break;
                                }
                                try
                                {
                                    //1连接进程(只会连接一次) 2通讯等待并返回ready
                                    this.clientConnection.Connect();
                                    this.clientConnection.Write("ready");
                                    comunicationValue = this.clientConnection.Read();
                                    this.clientConnection.Close();
                                    if (comunicationValue == "ready")
                                    {
                                        startSuccessed = true;
                                        break;
                                    }
                                }
                                catch
                                {
                                    comunicationValue = "";
                                }
                                Thread.Sleep(500);
                            }
                            
                            if (startSuccessed)
                            {
                                LogMessager.WriteInfo("download.exe ready");
                                // 3通讯传输下载文件参数
                                this.clientConnection.Connect();
                                this.clientConnection.Write(writeString);
                                // 读取返回值
                                string resultString = this.clientConnection.Read();
                                // Any other reply ends the download through Competed, which
                                // tells the helper to quit and shows the error.
                                if (resultString.Contains("Downloding"))
                                {
                                    // 开启定时器
                                    LogMessager.WriteInfo("download.exe download begain");
                                    // Progress is polled every 500 ms until the helper answers
                                    // with "Completed:".
                                    this.timer = new System.Timers.Timer();
                                    this.timer.Interval = 500;
                                    this.timer.Elapsed += Timer_Elapsed;
                                    this.timer.Start();
                                }
                                else
                                {
                                    Competed(resultString);
                                }
                                // 之后执行进度条轮询
                            }
                            else
                            {
                                // The connection is set to null before Competed runs, so Competed
                                // sends no "quit" to a helper that never answered.
                                this.clientConnection.Dispose();
                                this.clientConnection = null;
                                if (!p_download.HasExited)
                                {
                                    p_download.Kill();
                                }
                                Competed("other");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Same cleanup as a failed handshake. The "connectpipefailed" message
                            // matches no known suffix, so the generic error is shown.
                            this.clientConnection.Dispose();
                            this.clientConnection = null;
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                            p_download.Kill();
                            Competed("connectpipefailed");
                        }
                    }
                    else
                    {
                        p_download.Kill();
                        // The helper process was never seen. "cannotconnectpipe" matches no known
                        // suffix and falls through to the generic error.
                        Competed("cannotconnectpipe");
                    }
                }
                else
                {
                    Competed("noexe");
                }
            }
            else
            {
                Competed("other");
            }
        }

        // 进度条轮询
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick opens the pipe, writes "progress", reads one reply and closes the pipe.
            double progressValue = 0;
            string responseString = "";
            // 执行管道通信
            this.clientConnection.Connect();
            this.clientConnection.Write("progress");
            responseString = this.clientConnection.Read();
            
            this.clientConnection.Close();
            // Replies look like "Completed:<result>", for example "Completed:success", which is
            // passed to Competed unchanged.
            if (responseString.StartsWith("Completed:"))
            {
                LogMessager.WriteInfo(string.Format("download completed:{0}", responseString));
                Competed(responseString);
            }
            else if (responseString.StartsWith("Progress:"))
            {
                try
                {
                    // 取出最后一个冒号，后面的数字做进度条值
                    progressValue = double.Parse(responseString.Substring(responseString.LastIndexOf(":")+1)); 
                }
                catch
                {
                    progressValue = 0;
                }
                // A value below the current one, such as a parse failure that gives 0, leaves the
                // display unchanged.
                if (progressValue >= currentValue)
                {
                    currentValue = progressValue;
                    ProgressValue = currentValue + "%";
                }
            }
        }

        /// <summary>
        /// 执行完成，开始判断如何操作
        /// </summary>
        /// <param name="message"></param>
        private void Competed(string message)
        {
            // 关闭相关进程
            if (this.timer != null)
            {
                // Polling is stopped first so that no further tick calls Competed again.
                timer.Elapsed -= Timer_Elapsed;
                timer.Close();
            }
            if (this.clientConnection != null)
            {
                // Any open connection is told to "quit" before the result is evaluated.
                this.clientConnection.Connect();
                this.clientConnection.Write("quit");
                this.clientConnection.Close();
            }
            // Stays false unless the MD5 check, the extraction and the check for the target folder
            // all succeed. False leads to file deletion and an error notice below.
            bool isContinue = false; //判断是否进行解压操作，如果成功下载，且md5相同，则进行解压操作
            string errorMessage = "";
            // The result is chosen by suffix, so both "success" and "Completed:success" count as
            // success.
            if (message.EndsWith("success"))
            {
                ProgressValue = "100%";
                if (File.Exists(localPath))
                {
                    // A missing file or a hash that does not match gives the text_progress_id_3
                    // error.
                    string md5 = CommonTool.GetMd5(localPath);
                    if (!string.IsNullOrEmpty(md5) && md5.ToLower() == this.md5.ToLower())
                    {
                        // md5相同继续解压
                        if (this.Decompress(localPath, this.foldername, this.folder))
                        {
                            // Extraction counts as successful only if folder\foldername exists
                            // afterwards.
                            string successpath = System.IO.Path.Combine(this.folder, this.foldername);
                            if (Directory.Exists(successpath))
                            {
                                isContinue = true;  // 到了这一步才可以真的说下载成功了
                                Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                                // Competed may run on a timer or worker thread, so the window and
                                // main-view changes are marshalled to the UI thread.
                                dispatcher.Invoke(new Action(() =>
                                {
                                    if (this.progressWindow != null)
                                    {
                                        this.progressWindow.Close();
                                    }
                                    UserControl preView = MainWindowManager.getInstence().MainWindowViewModelObj.ContentView;
                                    // The previous content view is handed to the advanced guide
                                    // together with the extracted package path, and the recovery
                                    // type switches to Advance.
                                    AdvanceGuideView advancedView = new AdvanceGuideView(preView);
                                    advancedView.ipswpath = successpath;
                                    MainWindowViewModel vm = DataRecovery.Utilities.MainWindowManager.getInstence().MainWindowViewModelObj;
                                    vm.ContentView = advancedView;
                                    vm.recoverType = RecoverType.Advance;
                                }));


                            }
                            else
                            {
                                LogMessager.WriteInfo("failed to decompress 1");
                                errorMessage = LanguageResManager.GetResourceValue("text_progress_id_2");
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("failed to decompress 2");
                            errorMessage = LanguageResManager.GetResourceValue("text_progress_id_2");
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("md5 failed");
                        errorMessage = LanguageResManager.GetResourceValue("text_progress_id_3");
                    }
                }
                else
                {
                    errorMessage = LanguageResManager.GetResourceValue("text_progress_id_3");
                }
            }
            else if (message.EndsWith("NetworkError"))
            {
                // NetworkError and BadRequest share the text_progress_id_4 message. LackSpace has
                // its own message, and every other suffix uses text_progress_id_3.
                errorMessage = LanguageResManager.GetResourceValue("text_progress_id_4");
            }
            else if (message.EndsWith("LackSpace"))
            {
                errorMessage = LanguageResManager.GetResourceValue("text_progress_id_5");
            }
            else if (message.EndsWith("Failed"))
            {
                errorMessage = LanguageResManager.GetResourceValue("text_progress_id_3");
            }
            else if (message.EndsWith("BadRequest"))
            {
                errorMessage = LanguageResManager.GetResourceValue("text_progress_id_4");
            }
            else
            {
                errorMessage = LanguageResManager.GetResourceValue("text_progress_id_3");
            }
            if (!isContinue)
            {
                // On any failure the downloaded file is removed; a failed delete is ignored.
                if (File.Exists(localPath))
                {
                    try
                    {
                        File.Delete(localPath);
                    }
                    catch
                    {
                    }
                }
                Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                dispatcher.Invoke(new Action(() =>
                {
                    if (this.progressWindow != null)
                    {
                        this.progressWindow.Close();
                    }
                    // The progress window is closed before the error notice appears.
                    CommonTool.PopNoticeWindow(errorMessage);
                }));
            }
        }

        /// <summary>
        /// 进行解压
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="folderName"></param>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        private bool Decompress(string filepath,string folderName, string folderPath)
        {
            // Returns false when any argument is empty or the file is missing. Otherwise it
            // creates the target folder if needed and returns CommonTool.UnMakeZipFolder's result
            // for this file, folder name and folder path.
            if (string.IsNullOrEmpty(filepath))
            {
                return false;
            }
            if (string.IsNullOrEmpty(folderName))
            {
                return false;
            }
            if (string.IsNullOrEmpty(folderPath))
            {
                return false;
            }
            if (!File.Exists(filepath))
            {
                return false;
            }
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            if (!Directory.Exists(folderPath))
            {
                return false;
            }
            return CommonTool.UnMakeZipFolder(filepath, folderName, folderPath, null);
            

        }
    }
}

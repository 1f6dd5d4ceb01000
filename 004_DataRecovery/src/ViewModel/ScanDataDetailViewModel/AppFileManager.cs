/*
 * Collects the files stored inside apps from one of three sources: a connected device, an SFTP
 * session, or the file list from a backup manifest. It sorts each file into document, photo, audio
 * or video, and adds a view model for it to the matching DataTypeModel on the UI thread. Each
 * constructor fills only the fields for its source, and the caller then runs the scan method that
 * matches that source: GetData, GetDataBySftp or GetDataByBackup. While an app's files are being
 * added, its key is held in the shared currentAppkey field. The scan polls scanmodel.Isbreak so it
 * can stop part way. GetPhotoThumbnailData later reads a single photo back to build a thumbnail.
 */
#region Using Derictives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using BackupProject.Backup.BackupDecription.Decriptions;
using DataRecovery.DataCenter;
using DataRecovery.DataCenter.DataBaseParse;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using DeviceConnector;
using DeviceConnector.Applications;
using LibSSH2.Sftp;
using ToolsBag;
using ToolsBag.SysLog;
using ToolsBag.Plist;
using ToolsBag.Tool;
using ToolsBag.BackupTools;

#endregion

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// One instance serves one source. Fields the chosen constructor leaves null make the other
    /// scans do nothing: GetData returns when device is null, GetDataBySftp skips everything when
    /// sftpClient is null, and GetDataByBackup builds an empty grouping when MbFileList is null.
    /// </summary>
    public class AppFileManager
    {
        #region Init

        /// <summary>
        /// Device source, used by GetData and by the device branch of GetPhotoThumbnailData. Any of
        /// the four DataTypeModel targets may be null. Files of that category are then dropped by
        /// AddContent, and CreatAppList adds no app entry to that list.
        /// </summary>
        public AppFileManager(iDevice device, DataTypeModel appdocument, DataTypeModel appphoto, DataTypeModel appaudio, DataTypeModel appvideo,ScanViewModel scanmodel)
        {
            this.device = device;
            this.appdocument = appdocument;
            this.appphoto = appphoto;
            this.appaudio = appaudio;
            this.appvideo = appvideo;
            this.recoverSource = RecoverType.Device;
            this.scanmodel = scanmodel;
        }

        /// <summary>
        /// SFTP source, used by GetDataBySftp, GetFileHeaderHex and the SFTP thumbnail branch.
        /// Those methods use sftpClient directly, so they need an instance built with this
        /// constructor.
        /// </summary>
        public AppFileManager(SFTPClient sftpClient, DataTypeModel appdocument, DataTypeModel appphoto, DataTypeModel appaudio, DataTypeModel appvideo, ScanViewModel scanmodel)
        {
            this.sftpClient = sftpClient;
            this.appdocument = appdocument;
            this.appphoto = appphoto;
            this.appaudio = appaudio;
            this.appvideo = appvideo;
            this.recoverSource = RecoverType.Advance;
            this.scanmodel = scanmodel;
        }
        /// <summary>
        /// Backup source. Only MbFileList entries in an app domain are scanned. isEncript and
        /// decription together decide two things: whether each file is decrypted into a temporary
        /// folder or read in place, and whether unknown extensions get a header check.
        /// </summary>
        public AppFileManager(AbstractDecription decription, List<ManifestDataModel> MbFileList,bool isEncript, DataTypeModel appdocument, DataTypeModel appphoto, DataTypeModel appaudio, DataTypeModel appvideo,ScanViewModel scanmodel)
        {
            this.decription = decription;
            this.MbFileList = MbFileList;
            this.isEncript = isEncript;
            this.appdocument = appdocument;
            this.appphoto = appphoto;
            this.appaudio = appaudio;
            this.appvideo = appvideo;
            this.recoverSource = RecoverType.Backup;
            this.scanmodel = scanmodel;
        }
        #endregion

        #region public function

        /// <summary>
        /// Runs in three passes. It groups the manifest entries by app domain, then for each app
        /// produces a local file, classifies it and adds it. Only after all apps have been
        /// processed are the app entries registered through CreatAppList. Backup entries carry no
        /// icon.
        /// </summary>
        public void GetDataByBackup()
        {
            if (scanmodel != null && scanmodel.Isbreak)
            {
                return;
            }
            // The key is the full FileDomain, so a domain "AppDomain-x.y.Name" groups every file
            // of that app under one list. Later it becomes Appkey "x.y.Name" and AppName "Name".
            Dictionary<string, List<ManifestDataModel>> AppList = new Dictionary<string, List<ManifestDataModel>>();
            if (MbFileList != null && MbFileList.Count > 0)
            {
                // Only manifest entries whose domain starts with "AppDomain" and whose IsFileExist
                // flag is set are considered. The query is deferred, so Count() and the foreach
                // below each enumerate it.
                var DoAppFileList = MbFileList.Where(c => c.FileDomain.StartsWith("AppDomain") && c.IsFileExist);
                if (DoAppFileList != null && DoAppFileList.Count() > 0)
                {
                    foreach (ManifestDataModel model in DoAppFileList)
                    {
                        if (scanmodel != null && scanmodel.Isbreak)
                        {
                            break;
                        }
                        // The first file of a domain creates its list and later files append to
                        // it. Each file therefore lands in exactly one group, whatever order the
                        // manifest lists them in.
                        if (!AppList.ContainsKey(model.FileDomain))
                        {
                            List<ManifestDataModel> moduleList = new List<ManifestDataModel>();
                            moduleList.Add(model);
                            AppList.Add(model.FileDomain, moduleList);
                        }
                        else
                        {
                            List<ManifestDataModel> moduleList = AppList[model.FileDomain];
                            moduleList.Add(model);
                        }
                    }
                }
            }
        
            if (AppList != null && AppList.Count > 0)
            {
                //获取目标临时路径
                string toPath = Path.Combine(Tools.GetAPPDATAPath(), "Files\\App");
                // Decrypted copies go under the application data path in Files\App, with one
                // subfolder per app key built below.
                CommonTool.BuildDir(toPath);
                var EntryList = new List<ApplicationEntry>();
                foreach (var item in AppList)
                {
                    if (scanmodel != null && scanmodel.Isbreak)
                    {
                        break;
                    }
                    // Replace strips the prefix wherever it occurs. A domain that is exactly
                    // "AppDomain-" gives an empty key and is skipped entirely, with no files and
                    // no app entry.
                    string Appkey = item.Key.Replace("AppDomain-", "");
                    if (!string.IsNullOrEmpty(Appkey))
                    {
                        // Every view model created for this app's files takes this value, so it
                        // has to be set before the inner file loop starts.
                        currentAppkey = Appkey;
                        var modelList = item.Value;
                        if (modelList != null && modelList.Count > 0)
                        {
                            string frompathFile = Path.Combine(toPath, Appkey);
                            CommonTool.BuildDir(frompathFile);
                            foreach (var model in modelList)
                            {
                                if (scanmodel != null && scanmodel.Isbreak)
                                {
                                    break;
                                }
                                // The manifest name is corrected and split into base name and
                                // extension. CreatFilePath then builds the target path inside this
                                // app's folder from those parts.
                                string modelname = CommonTool.CorrectFileName(model.FileName);
                                string filename = Path.GetFileNameWithoutExtension(modelname);
                                string suffix = Path.GetExtension(modelname);
                                // The category is chosen from the extension before anything is
                                // copied. For an encrypted backup, a file typed Other is never
                                // decrypted, and it gets no header check afterwards either.
                                AppFileType type =  GetFileTypeBySuffix(modelname);                                
                                string filepath = CommonTool.CreatFilePath(frompathFile, filename, suffix);
                                try
                                {
                                    // In the encrypted case the file is decrypted into filepath.
                                    // Otherwise, which includes isEncript being true with no
                                    // decription object, filepath is pointed at the existing
                                    // backup file and nothing is copied.
                                    if (decription != null&&isEncript)
                                    {
                                        if (type != AppFileType.Other)
                                        {
                                            // The two decryptor kinds take different inputs:
                                            // DecriptionAbove4 reads the manifest record, and
                                            // DecriptionBelow4 reads the backup file path. Any
                                            // other AbstractDecription subclass writes nothing.
                                            if (decription != null && decription is DecriptionAbove4)
                                            {
                                                var newdecription = decription as DecriptionAbove4;
                                                try
                                                {
                                                    // A failed decryption is logged and swallowed. The
                                                    // file is then dropped by the existence check below,
                                                    // unless a file already sits at filepath.
                                                    newdecription.DecryptSingleFile(model.MbFileRecord, filepath);
                                                }
                                                catch (Exception e)
                                                {
                                                    LogMessager.WriteDebug(string.Format("decrypt and copy file from backupfiles error!---StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                                                }
                                            }
                                            else if (decription != null && decription is DecriptionBelow4)
                                            {
                                                var newdecription = decription as DecriptionBelow4;
                                                try
                                                {
                                                    newdecription.DecryptSingleFile(model.FileBackUpPath, filepath);
                                                }
                                                catch (Exception e)
                                                {
                                                    LogMessager.WriteDebug(string.Format("decrypt and copy file from backupfiles error!---StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                                                }
                                            }
                                        }                                      
                                    }
                                    else
                                    {
                                        filepath = model.FileBackUpPath;
                                    }
                                }
                                catch
                                {
                                    // Any exception not caught by the inner handlers skips only
                                    // this file, and the loop moves on to the next one.
                                    continue;
                                }
                                // A file is added only if it exists and is not empty. This gate
                                // covers decryptions that failed or produced nothing.
                                if (File.Exists(filepath))
                                {
                                    FileInfo doFile = new FileInfo(filepath);
                                    if (doFile != null && doFile.Length > 0)
                                    {
                                        // The header check runs only for unencrypted backups with
                                        // an unknown extension. It reads the first 32 bytes of the
                                        // backup file in place.
                                        if (!isEncript&&type==AppFileType.Other)
                                        {
                                            string Header = GetLocalFileHeader(filepath);
                                                    type = GetFileTypeByHeader(Header);
                                        }
                                        AppFileViewModel fileViewModel = new AppFileViewModel();
                                        fileViewModel.FileName = model.FileName;
                                        fileViewModel.FilePath =filepath;
                                        fileViewModel.Appkey = currentAppkey;
                                        // FileSize is left empty here, and the size shown comes
                                        // from the manifest through AppSize.
                                        fileViewModel.FileSize = "";
                                        fileViewModel.AppSize = model.FileSize;
                                        AddContent(type,fileViewModel);
                                    }
                                }
                            }
                        }
                        // An entry is created for every non-empty key, even when none of its files
                        // passed the checks. AppName is the text after the last dot, so "a.b.Game"
                        // gives "Game". A key with no dot makes LastIndexOf return -1, and the
                        // whole key is used.
                        ApplicationEntry applicationEntry = new ApplicationEntry();
                        applicationEntry.AppKey = Appkey;
                        applicationEntry.AppName = Appkey.Substring(Appkey.LastIndexOf(".") + 1);
                        EntryList.Add(applicationEntry);
                    }
                }

                // Registration happens after all files are processed. If the scan is stopped, only
                // the entries built so far are registered, and the check here can cut that list
                // short too.
                if (EntryList != null&&EntryList.Count>0)
                {
                    foreach (var item in EntryList)
                    {
                        if (scanmodel != null && scanmodel.Isbreak)
                        {
                            break;
                        }
                        CreatAppList(item);
                    }
                    
                }
            }
        }
        /// <summary>
        /// Returns the first 32 bytes as uppercase hex with no separators, 64 characters in all.
        /// For example, the bytes 0x01 and 0xAB give "01-AB" from BitConverter and then "01AB". A
        /// missing path, or a file shorter than 32 bytes, gives "", which every header check treats
        /// as no match.
        /// </summary>
        public string GetLocalFileHeader(string filepath)
        {
            string Header = "";
            if (!string.IsNullOrEmpty(filepath)&&File.Exists(filepath))
            {
                using (FileStream fs = File.OpenRead(filepath))
                {
                    if (fs.Length>=32)
                    {
                        using (BinaryReader reader = new BinaryReader(fs))
                        {
                            byte[] bytes = reader.ReadBytes(32);
                            if (bytes != null)
                            {
                                Header = BitConverter.ToString(bytes);
                                Header = Header.Replace("-", "");
                            }

                        }
                    }
                }
            }
            return Header;
        }

        /// <summary>
        /// Parses the installed apps and keeps only the list StartVerifyApp returns. Then, for each
        /// app, it opens an app connection, registers the app, walks its container from the root
        /// and closes the connection. Unlike the backup and SFTP scans, each app is registered
        /// before its files.
        /// </summary>
        public void GetData()
        {
            if (scanmodel != null && scanmodel.Isbreak)
            {
                return;
            }
            if (device == null)
            {
                return;
            }
            ApplicationManager AppManager = new ApplicationManager(device);
            List<ApplicationEntry> Applist = null;
            List<ApplicationEntry> doList = null;
            if (device != null)
            {
                doList = AppManager.ParseAppList();
            }
            if (doList != null)
            {
                var VeriryInfo = new VerifyAppInfo(device);
                // Only the returned list is scanned. The parsed list is cleared once it has been
                // passed on.
                Applist = VeriryInfo.StartVerifyApp(doList);
                doList.Clear();
            }
            //开始调用设备
            if (Applist != null && Applist.Count > 0)
            {
                foreach (ApplicationEntry item in Applist)
                {
                    if (scanmodel != null && scanmodel.Isbreak)
                    {
                        break;
                    }
                    currentAppkey = item.AppKey;
                    // A connection that cannot be opened returns from GetData, so apps later in
                    // the list are not visited.
                    if (!device.AppConnection(item.AppKey))
                    {
                        return;
                    }
                    // The file walk reads through the open app connection, so it must finish
                    // before CloseAppConnection runs. The next app's connection is opened only
                    // after that close.
                    CreatAppList(item);
                    GetAppFile("/");
                    device.CloseAppConnection();
                }

            }


        }
        #endregion

        #region private function
        /// <summary>
        /// Depth-first walk of an app container. Files are added as they are met, and
        /// subdirectories are descended, except those whose path ends in ".app" in any case.
        /// Recursion goes as deep as the directory tree, and a stop request ends only the current
        /// level's loop, with outer levels checking again on return.
        /// </summary>
        private void GetAppFile(string path)
        {
            var list = GetAppItems(path);
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    if (scanmodel != null && scanmodel.Isbreak)
                    {
                        break;
                    }
                    if (item.Type == FileType.File)
                    {
                        AddFile(item);
                    }
                    else if (item.Type == FileType.Directory && !item.Path.ToLower().EndsWith(".app"))
                    {
                        GetAppFile(item.Path);
                    }
                }
            }

        }

        /// <summary>
        /// Returns null when the path does not exist, and the caller treats that the same as an
        /// empty directory.
        /// </summary>
        private List<iDeviceFileInfo> GetAppItems(string AppPath)
        {
            List<iDeviceFileInfo> list = null;
            if (device.ItemExists(AppPath))
            {
                list = device.GetItemsInDirectory(AppPath, DirectoryItems.FilesOnly);
            }
            return list;
        }
        /// <summary>
        /// Files that are null or have a size of zero or less are ignored. The device is asked for
        /// a header only when the extension gives no category, so files with known extensions cost
        /// no extra read.
        /// </summary>
        private void AddFile(iDeviceFileInfo info)
        {
            if (scanmodel != null && scanmodel.Isbreak)
            {
                return;
            }
            if (info == null)
            {
                return;
            }
            if (info.Size <= 0)
            {
                return;
            }
            AppFileType type = GetFileTypeBySuffix(info.Path);

            if (type==AppFileType.Other)
            {
                // The returned string goes through the same prefix checks as the local and SFTP
                // headers. If none match, the file is typed Other and AddContent drops it.
                string Header = device.GetFileHeaderHex(info.Path);
                type = GetFileTypeByHeader(Header);
            }

            AppFileViewModel fileViewModel = new AppFileViewModel();
            fileViewModel.FileName = info.Name;
            fileViewModel.FilePath = info.Path;
            fileViewModel.Appkey = currentAppkey;
            fileViewModel.FileSize =info.FileSize;
            fileViewModel.AppSize = info.Size;
            AddContent(type,fileViewModel);
           
        }

        /// <summary>
        /// Runs synchronously on the application's dispatcher thread, so the scanning thread waits
        /// for each add. Document, Photo, Audio and Vedio go to their own model, and Other, or a
        /// null model, drops the file. ScanningText is set to the running count, so after a third
        /// photo is added appphoto shows "3".
        /// </summary>
        private void AddContent(AppFileType type,AppFileViewModel model)
        {
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                 switch (type)
                                {
                                    case AppFileType.Document:
                                        if (appdocument != null)
                                        {
                                            appdocument.DataDetailList.Add(model);
                                            appdocument.ScanningText = appdocument.DataDetailList.Count.ToString();
                                        }
                                        break;
                                    case AppFileType.Photo:
                                        if (appphoto != null)
                                        {
                                            appphoto.DataDetailList.Add(model);
                                            appphoto.ScanningText = appphoto.DataDetailList.Count.ToString();
                                        }
                                        break;
                                    case AppFileType.Audio:
                                        if (appaudio != null)
                                        {
                                            appaudio.DataDetailList.Add(model);
                                            appaudio.ScanningText = appaudio.DataDetailList.Count.ToString();
                                        }
                                        break;
                                    case AppFileType.Vedio:
                                        if (appvideo != null)
                                        {
                                            appvideo.DataDetailList.Add(model);
                                            appvideo.ScanningText = appvideo.DataDetailList.Count.ToString();
                                        }
                                        break;
                                    default:
                                        break;
                                }
            });
        }
        /// <summary>
        /// SFTP counterpart of the device AddFile. A header read that throws is turned into "",
        /// which classifies the file as Other and drops it. FileSize is left empty and AppSize is
        /// not set.
        /// </summary>
        private void AddFile(SftpFile info)
        {
            if (info == null)
            {
                return;
            }
            if (scanmodel != null && scanmodel.Isbreak)
            {
                return;
            }

            if (info.Length <= 0)
            {
                return;
            }

            AppFileType type = GetFileTypeBySuffix(info.FullName);

            if (type == AppFileType.Other)
            {
                string Header = "";
                try
                {
                    Header = GetFileHeaderHex(info.FullName);
                }
                catch 
                {
                    Header = "";   
                }
                type = GetFileTypeByHeader(Header);
            }

            AppFileViewModel fileViewModel = new AppFileViewModel();
            fileViewModel.FileName = info.Name;
            fileViewModel.FilePath = info.FullName;
            fileViewModel.Appkey = currentAppkey;
            fileViewModel.FileSize = "";
            AddContent(type, fileViewModel);
        }
        /// <summary>
        /// Sftp
        /// Sftp解析
        /// </summary>
        public void GetDataBySftp() {
            // Lists the fixed directory /mnt2/mobile/Applications and treats each child directory
            // as one app container. Inside a container, the first entry ending ".app" is taken as
            // the bundle that names the app. Containers without such an entry are skipped
            // completely, and all app entries are registered only after every container has been
            // scanned.
            if (scanmodel != null && scanmodel.Isbreak)
            {
                return;
            }
            if (sftpClient != null)
            {
                var sftpList = sftpClient.ls("/mnt2/mobile/Applications");
                if (sftpList != null&&sftpList.Count>0)
                {
                    var doEntryList = new List<ApplicationEntry>();
                    foreach (var file in sftpList)
                    {
                        if (scanmodel != null && scanmodel.Isbreak)
                        {
                            break;
                        }
                        // Skips the "." and ".." entries that the listing returns alongside real
                        // directories.
                        if (!file.FullName.EndsWith(".")&&file.IsDirectory)
                        {
                            var doList = sftpClient.ls(file.FullName);
                            // Deferred query: Count() and First() each enumerate the container
                            // listing again.
                            var Appfiles = doList.Where(f => f.FullName.EndsWith(".app"));
                            if (Appfiles != null && Appfiles.Count() > 0)
                            {
                                var doEnity = GetEntryInfo(Appfiles.First());
                                // The bundle's identifier, or its fallback name, must be current
                                // before the files below are added so that each one is tagged with
                                // it.
                                currentAppkey = doEnity.AppKey;
                                foreach (var childfile in doList)
                                {
                                    if (childfile.IsRegularFile)
                                    {
                                        AddFile(childfile);
                                    }
                                    else if (childfile.IsDirectory && !childfile.FullName.EndsWith(".app") && !childfile.FullName.EndsWith("."))
                                    {
                                        GetSftpAppFile(childfile.FullName);
                                    }
                                }
                                doEntryList.Add(doEnity);
                            }
                        }
                    }

                    if (doEntryList!=null&&doEntryList.Count>0)
                    {
                        foreach (var item in doEntryList)
                        {
                            if (scanmodel != null && scanmodel.Isbreak)
                            {
                                break;
                            }
                            CreatAppList(item);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Recursive SFTP walk below a container. Regular files are added and every subdirectory is
        /// descended. Only paths ending in "." are refused, which stops the walk from climbing back
        /// through "." or "..". The stop request is checked once on entry, not per file.
        /// </summary>
        private void GetSftpAppFile(string path)
        {
            if (scanmodel != null && scanmodel.Isbreak)
            {
                return;
            }
            if (string.IsNullOrEmpty(path))
            {
                return; 
            }
            if (path.EndsWith("."))
            {
                return; 
            }
            var list = sftpClient.ls(path);
            if (list != null&&list.Count>0)
            {
                foreach (var file in list)
                {
                    if (file.IsRegularFile)
                    {
                        AddFile(file);
                    }
                    else if(file.IsDirectory)
                    {
                        GetSftpAppFile(file.FullName);
                    }
                }
            }
        }
        /// <summary>
        /// SFTP version of GetLocalFileHeader with the same output: 64 uppercase hex characters, or
        /// "" when the path is empty, missing or shorter than 32 bytes. It uses sftpClient without
        /// a null check.
        /// </summary>
        public string GetFileHeaderHex(string path)
        {
            string data = "";
            if (!string.IsNullOrEmpty(path))
            {
                if (sftpClient.Exsit(path))
                {
                    using (SftpFileStream fs = sftpClient.Open(path, FileMode.Open, FileAccess.Read))
                    {

                        if (fs.Length >= 32)
                        {
                            using (BinaryReader reader = new BinaryReader(fs))
                            {
                                byte[] bytes = reader.ReadBytes(32);
                                if (bytes != null)
                                {
                                    data = BitConverter.ToString(bytes);
                                    data = data.Replace("-", "");
                                }

                            }
                        }
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// 从流中获取照片类数据
        /// </summary>
        /// <param name="fs">流</param>
        /// <returns>本地库类型</returns>
        private ThumbnailData GetThumbnailDataFromStream(Stream fs)
        {
            // First decodes with DecodePixelWidth set to 128, so a 1024-pixel-wide photo comes out
            // 128 wide. If the resulting PixelWidth is still over 128, it decodes again from the
            // same stream with no size limit, and that second image is what is wrapped.
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = fs;
            image.DecodePixelWidth = 128;
            image.EndInit();
            if (image.PixelWidth > 128)
            {
                image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = fs;
                image.EndInit();
            }
            return new ThumbnailData(image);
        }

        /// <summary>
        /// The branch is chosen from the main window's recover type, not from this instance's
        /// recoverSource. Advance reads over SFTP, Backup and iCloud read a local file, and Device
        /// reads through the device. It returns null when the file is missing or empty, or when an
        /// IOException is caught; other exception types reach the caller.
        /// </summary>
        public ThumbnailData GetPhotoThumbnailData(AppPhotoViewModel appPhotoVM)
        {
            ThumbnailData photographData = null;
            var recoverTPSingle = MainWindowManager.getInstence().MainWindowViewModelObj.recoverType;
            if (recoverTPSingle == RecoverType.Advance)
            {
               
                if (sftpClient != null)
                {
                    string allPath = appPhotoVM.FilePath;
                   
                    // Collapses doubled slashes in one pass, so "/a//b.jpg" becomes "/a/b.jpg". A
                    // run of three becomes "//" rather than "/".
                    allPath = allPath.Replace("//", "/");
                  
                    if (sftpClient.Exsit(allPath))
                    {
                        try
                        {
                            using (SftpFileStream sftpFileStream= sftpClient.Open(allPath, FileMode.Open, FileAccess.Read))
                            
                            {
                                if (sftpFileStream != null && sftpFileStream.Length > 0)
                                { 
                                    // The whole remote file is read into memory and decoded from a
                                    // MemoryStream. Decoding therefore works on a local copy, not
                                    // on the SFTP stream that is disposed right after.
                                    byte[] buffer = new byte[sftpFileStream.Length];
                                    sftpFileStream.ReadExactly(buffer, 0, buffer.Length);
                                    using (MemoryStream mStream = new MemoryStream(buffer))
                                    {
                                        photographData = GetThumbnailDataFromStream(mStream);
                                    }
                                }
                                else
                                {
                                    LogMessager.WriteInfo(string.Format("sftp app photo sftpFileStream is empty"));
                                }
                            }
                        }
                        catch (IOException ex)
                        {
                            LogMessager.WriteInfo("sftp get photo file fail!" + ex.ToString());
                        }
                    }
                }
            }
            else if (recoverTPSingle == RecoverType.Backup || recoverTPSingle == RecoverType.iCloud)
            {
                //备份路径
                try
                {
                    // The backup file is decoded straight from the local file stream, with no copy
                    // into memory. It returns inside this branch as soon as the file exists.
                    if (File.Exists(appPhotoVM.FilePath))
                    {

                        using (var fs = File.OpenRead(appPhotoVM.FilePath))
                        {
                            if (fs != null && fs.Length > 0)
                            {
                                photographData = GetThumbnailDataFromStream(fs);
                            }
                            fs.Close();
                        }
                        return photographData;
                    }
                }
                catch (IOException ex)
                {
                    photographData = null;
                    LogMessager.WriteInfo("get app photo backup fail:" + ex.ToString());
                }
            }
            else if (recoverTPSingle == RecoverType.Device)
            {
                if (device != null)
                {
                    if (device.ItemExists(appPhotoVM.FilePath))
                    {
                        try
                        {
                            // As in the SFTP branch, the device file is read fully into a buffer
                            // before decoding, so the decode does not run against the device
                            // stream.
                            using (var fs = new iDeviceFile(device, appPhotoVM.FilePath,OpenMode.READ))
                            {

                                if (fs != null && fs.Length > 0)
                                {
                                    byte[] buffer = new byte[fs.Length];
                                    fs.ReadExactly(buffer, 0, buffer.Length);
                                    using (MemoryStream mStream = new MemoryStream(buffer))
                                    {
                                        photographData = GetThumbnailDataFromStream(mStream);
                                    }
                                }
                            }
                        }
                        catch (IOException ex)
                        {
                            photographData = null;
                            LogMessager.WriteInfo("get device app photo fail:" + ex.ToString());
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("device picture not exist" + appPhotoVM.FilePath);
                    }
                }
            }
            return photographData;
        }

        /// <summary>
        /// 获取entry基本信息
        /// </summary>
        /// <param name="doAppFile"></param>
        /// <returns></returns>
        private ApplicationEntry GetEntryInfo(SftpFile doAppFile)
        {
            // Builds an app entry from the bundle's Info.plist. The display name comes from
            // CFBundleDisplayName and the key from CFBundleIdentifier. Icon names come from
            // CFBundleIcons, then CFBundlePrimaryIcon, then CFBundleIconFiles, falling back to the
            // top-level CFBundleIconFiles. With no plist, a bundle "Notes.app" gives AppName
            // "Notes" and AppKey "Notes".
            var entry = new ApplicationEntry();
            string DisplayName = "";
            byte[] icon = null;
            string infopath = doAppFile.FullName + "/Info.plist";
            if (sftpClient.Exsit(infopath))
            {
                object o = null;
                using (Stream fs = sftpClient.Open(infopath, FileMode.Open, FileAccess.Read))
                {
                    // plistType.Auto lets the reader pick the plist format. A root that is not a
                    // dictionary leaves the name, key and icon to the fallbacks at the end.
                    o = PListReadWrite.readPlist(fs, plistType.Auto);
                }
                if (o != null)
                {
                    Dictionary<string, object> dic = o as Dictionary<string, object>;
                    if (dic != null)
                    {
                        if (dic.ContainsKey("CFBundleDisplayName"))
                        {
                            DisplayName = dic["CFBundleDisplayName"].ToString();
                        }
                        if (dic.ContainsKey("CFBundleIdentifier"))
                        {
                            entry.AppKey = dic["CFBundleIdentifier"].ToString();
                        }
                        List<object> icons = null;
                        if (dic.ContainsKey("CFBundleIcons") && dic["CFBundleIcons"] != null)
                        {
                            Dictionary<string, object> iconsdic = dic["CFBundleIcons"] as Dictionary<string, object>;
                            if (iconsdic != null)
                            {
                                if (iconsdic.ContainsKey("CFBundlePrimaryIcon") && iconsdic["CFBundlePrimaryIcon"] != null)
                                {
                                    Dictionary<string, object> icondic = iconsdic["CFBundlePrimaryIcon"] as Dictionary<string, object>;
                                    if (icondic != null)
                                    {
                                        if (icondic.ContainsKey("CFBundleIconFiles") && icondic["CFBundleIconFiles"] != null)
                                        {
                                            icons = icondic["CFBundleIconFiles"] as List<object>;
                                        }
                                    }
                                }
                            }
                        }
                        // The top-level icon list is consulted only when the nested one is missing
                        // or empty.
                        if (icons == null || icons.Count < 1)
                        {
                            if (dic.ContainsKey("CFBundleIconFiles") && dic["CFBundleIconFiles"] != null)
                            {
                                icons = dic["CFBundleIconFiles"] as List<object>;
                            }
                        }
                        if (icons != null && icons.Count > 0)
                        {
                            string filename = icons.Last().ToString();
                            if (!string.IsNullOrEmpty(filename))
                            {
                                if (!filename.EndsWith(".png"))
                                {
                                    filename += ".png";
                                }
                                string filepath = doAppFile.FullName + "/" + filename;
                                if (sftpClient.Exsit(filepath))
                                {
                                    using (var fs = sftpClient.Open(filepath, FileMode.Open, FileAccess.Read))
                                    {
                                        icon = new byte[fs.Length];
                                        // The buffer is sized to the remote file length and filled
                                        // through the client's Read call on the open stream.
                                        sftpClient.Read(fs, icon, 0, icon.Length);
                                    }

                                }
                            }
                        }
                    }
                }
            }
            // Replace removes ".app" wherever it occurs in the bundle name, not only at the end.
            if (string.IsNullOrEmpty(DisplayName))
            {
                DisplayName = doAppFile.Name.Replace(".app", "");
            }
            if (string.IsNullOrEmpty(entry.AppKey))
            {
                entry.AppKey = DisplayName;
            }
            entry.AppName = DisplayName;
            entry.AppIcon = icon;
            return entry;
        }

        /// <summary>
        /// Checks run in a fixed order, photo then audio then video, and the first match wins. An
        /// empty header matches none and gives Other. Headers never yield Document, so a document
        /// is recognised only by its extension.
        /// </summary>
        private AppFileType GetFileTypeByHeader(string header)
        {
            if (IsAppPhotoFile(header))
            {
                return AppFileType.Photo;
            }
            else if (IsAppAudioFile(header))
            {
                return AppFileType.Audio;
            }
            else if (IsAppVideoFile(header))
            {
                return AppFileType.Vedio;
            }
            else
            {
                return AppFileType.Other;
            }
        }
        /// <summary>
        /// Extensions are compared case-sensitively, so ".JPG" falls through to Other here. The
        /// header check that callers run for Other can still classify such a file. Only ".txt" maps
        /// to Document.
        /// </summary>
        private AppFileType GetFileTypeBySuffix(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return AppFileType.Other;
            }
            string suffix = Path.GetExtension(path);
            if (string.IsNullOrEmpty(path))
            {
                return AppFileType.Other;
            }
            // Trim removes whitespace around the extension before it is compared with the fixed
            // lists.
            suffix = suffix.Trim();
            //文档类型
            switch (suffix)
            {
                case ".txt":
                    return AppFileType.Document;
                default:
                    break;
            }
            //photo type
            if (suffix == ".bmp" || suffix == ".jpg" || suffix == ".jpeg" || suffix == ".png" || suffix == ".tiff" || suffix == ".gif"
                  || suffix == ".pcx" || suffix == ".tga" || suffix == ".exif" || suffix == ".fpx" || suffix == ".svg" || suffix == ".psd"
                  || suffix == ".cdr" || suffix == ".pcd" || suffix == ".eps" || suffix == ".dxf" || suffix == ".ufo" || suffix == ".ai" || suffix == ".raw")
            {
                return AppFileType.Photo;
            }
             //Vedio type
            else if (suffix == ".rm" || suffix == ".mp4" || suffix == ".m4v" || suffix == ".wmv"
                  || suffix == ".rmvb" || suffix == ".mkv" || suffix == ".avi" || suffix == ".flv")
            {
                return AppFileType.Vedio;
            }//Audio type 
            else if (suffix == ".mp3" || suffix == ".m4a" || suffix == ".wma" || suffix == ".wav"
                  || suffix == ".m4r" || suffix == ".amr" || suffix == ".m4b")
            {
                return AppFileType.Audio;
            }
            return AppFileType.Other;

        }

        /// <summary>
        /// 是否图片文件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool IsAppPhotoFile(string data)
        {
            // Compares the start of the hex header with five fixed prefixes. The prefixes are
            // uppercase and StartsWith is case-sensitive, so this relies on the uppercase hex that
            // the header readers produce.
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }
            if (data.StartsWith("FFD8FF"))
            {
                return true;
            }
            else if (data.StartsWith("89504E47"))
            {
                return true;
            }
            else if (data.StartsWith("47494638"))
            {
                return true;
            }
            else if (data.StartsWith("49492A00"))
            {
                return true;
            }
            else if (data.StartsWith("424D"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 是否文档类型
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private bool IsAppDucumentFile(string filename)
        {
            // Case-sensitive test on the name itself, not on header bytes. A null or empty name is
            // false.
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }
            if (filename.EndsWith(".txt"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private bool IsAppAudioFile(string data)
        {
            // Four fixed uppercase prefixes are checked in order. The first match returns true,
            // and an empty header returns false.
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }
            if (data.StartsWith("2E7261FD"))
            {
                return true;
            }
            else if (data.StartsWith("2E524D46"))
            {
                return true;
            }
            else if (data.StartsWith("4D546864"))
            {
                return true;
            }
            else if (data.StartsWith("49443303"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private bool IsAppVideoFile(string data)
        {
            // Six fixed prefixes are checked. The longest is 16 hex characters, that is 8 bytes,
            // which is well within the 64-character header the readers return.
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }
            if (data.StartsWith("57415645"))
            {
                return true;
            }
            else if (data.StartsWith("41564920"))
            {
                return true;
            }
            else if (data.StartsWith("000001BA"))
            {
                return true;
            }
            else if (data.StartsWith("000001B3"))
            {
                return true;
            }
            else if (data.StartsWith("6D6F6F76"))
            {
                return true;
            }
            else if (data.StartsWith("3026B2758E66CF11"))
            {
                return true;
            }
            return false;
        }




        /// <summary>
        /// Each non-null category model receives its own SinggleAppViewModel, so the app appears in
        /// every category's list. The four objects share the same icon byte array. Like AddContent,
        /// it runs synchronously on the dispatcher thread, and a null entry is ignored.
        /// </summary>
        private void CreatAppList(ApplicationEntry entry)
        {
            if (entry == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                if (appdocument != null)
                {
                    SinggleAppViewModel vModel = new SinggleAppViewModel();
                    vModel.AppIcon = entry.AppIcon;
                    vModel.Appkey = entry.AppKey;
                    vModel.AppName = entry.AppName;
                    appdocument.AppList.Add(vModel);
                }
                if (appphoto != null)
                {
                    SinggleAppViewModel vModel = new SinggleAppViewModel();
               
                    vModel.AppIcon = entry.AppIcon;
                    vModel.Appkey = entry.AppKey;
                    vModel.AppName = entry.AppName;
                    appphoto.AppList.Add(vModel);
                }
                if (appaudio != null)
                {
                    SinggleAppViewModel vModel = new SinggleAppViewModel();
                    vModel.AppIcon = entry.AppIcon;
                    vModel.Appkey = entry.AppKey;
                    vModel.AppName = entry.AppName;
                    appaudio.AppList.Add(vModel);
                }
                if (appvideo != null)
                {
                    SinggleAppViewModel vModel = new SinggleAppViewModel();
                    vModel.AppIcon = entry.AppIcon;
                    vModel.Appkey = entry.AppKey;
                    vModel.AppName = entry.AppName;
                    appvideo.AppList.Add(vModel);
                }
            });
        }

        #endregion

        /// <summary>
        /// Set only by the device constructor. It is used by GetData, the device file walk and the
        /// device thumbnail branch.
        /// </summary>
        iDevice device;
        SFTPClient sftpClient;
        /// <summary>
        /// Records which constructor built this instance. GetPhotoThumbnailData consults the main
        /// window's recover type instead.
        /// </summary>
        RecoverType recoverSource;
        AbstractDecription decription;
        /// <summary>
        /// Manifest entries for the backup scan. Only entries with an app domain and the
        /// IsFileExist flag are used.
        /// </summary>
        List<ManifestDataModel> MbFileList;
        bool isEncript;
        /// <summary>
        /// Shared scan state: each file view model copies this value when it is created. The scan
        /// methods set it per app before that app's files are added.
        /// </summary>
        string currentAppkey = "";
        DataTypeModel appdocument;
        DataTypeModel appphoto;
        DataTypeModel appaudio;
        DataTypeModel appvideo;
        /// <summary>
        /// Polled throughout the scans through Isbreak to stop early. When it is null, no scan can
        /// be interrupted.
        /// </summary>
        private ScanViewModel scanmodel;
    }
}

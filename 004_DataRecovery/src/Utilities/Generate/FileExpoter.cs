/*
 * Copies the items a user selected from a scan result into a PC folder. Each item is read from one
 * of three places, depending on the recovery mode taken from the main window: a local extracted
 * copy for Backup or iCloud, the connected phone for Device, or an SFTP server for Advance.
 * PrepareData resolves SavePath and turns each selected view model into an ExportInfo with source,
 * name, extension and target, then appends it to ExportInfoList. SaveGenerateFile hands that list
 * to CommonExportFileMethod, which copies each entry and counts it a success only if the target
 * exists afterwards. Voice memos and message, WhatsApp and Skype attachments are copied inside
 * PrepareData itself.
 */
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DeviceConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ToolsBag;
using ToolsBag.SysLog;
using SysLog = ToolsBag.SysLog;
namespace DataRecovery.Utilities.Generate
{
    /// <summary>
    /// this class is used for preview type and export file to target path.
    /// </summary>
    public class FileExpoter:BaseGenerate
    {
        /// <summary>
        /// Work list shared between PrepareData, which appends one entry per exportable item, and
        /// SaveGenerateFile, which copies them. PrepareData does not clear it when it starts. The
        /// only Clear calls are in the media, playlist and book branches, and only when the mode is
        /// neither Advance nor Device.
        /// </summary>
        private List<ExportInfo> _exportInfoList = new List<ExportInfo>();
        /// <summary>
        /// Recovery mode copied from the main window view model in the constructor. It decides
        /// every source-path choice and every transport below. It stays Other when that view model
        /// is missing, and PrepareData then returns false without building anything.
        /// </summary>
        private RecoverType recoverType = RecoverType.Other;

        /// <summary>
        /// Overload with no SFTP client. It serves every mode except Advance, where
        /// SaveGenerateFile logs and returns when the client is null.
        /// </summary>
        public FileExpoter(ScanDataType generate, GenerateEnum generateType, ViewModelBase viewmodel, string dir)
            : this(generate, generateType, viewmodel, dir, null)
        {
        }

        /// <summary>
        /// Takes the SFTP client used for Advance mode, then reads the connected device and the
        /// recovery mode from the main window singleton.
        /// </summary>
        public FileExpoter(ScanDataType generate, GenerateEnum generateType, ViewModelBase viewmodel, string dir,SFTPClient sftpClient)
            : base(generate, generateType, viewmodel, dir)
        {
            // Device and mode are read once, here. A later change in the main window is not seen
            // by an exporter that already exists.
            MainWindowManager mainManager = MainWindowManager.getInstence();
            _sftpClient = sftpClient;
            // Without the main window view model the constructor returns early. That leaves
            // _device null and recoverType at Other, so PrepareData refuses to run.
            if (mainManager.MainWindowViewModelObj == null)
            {
                LogMessager.WriteInfo("Main Window View Model Is Null.");
                return;
            }
            // _device is only used by the Device branches, and SaveGenerateFile checks it for null
            // before any device copy.
            _device = MainWindowManager.getInstence().MainWindowViewModelObj.idevice;       
            recoverType = mainManager.MainWindowViewModelObj.recoverType;
        }
        /// <summary>
        /// The setter replaces the list wholesale. Entries a caller assigns before PrepareData are
        /// kept, and new entries are appended after them.
        /// </summary>
        public List<ExportInfo> ExportInfoList
        {
            get
            {
                return _exportInfoList;
            }
            set
            {
                _exportInfoList = value;
            }
        } 

        /// <summary>
        /// control prepare export data source.
        /// </summary>
        /// <returns></returns>
        protected override bool PrepareData()
        {
            // Other means the constructor could not read a mode, so no source can be chosen.
            // Nothing is collected and the export is reported as not prepared.
            if (recoverType == RecoverType.Other)
            {
                return false;
            }
            // Each case sets result to true once it finds a non-empty list of selected items, even
            // if every single item is skipped later.
            bool result = false;
            // SavePath is set here and is the base folder for every target path built below and in
            // GenerateFileName, so PrepareData has to run before anything that uses it.
            SavePath = GetFolderPath();

            // The banner line marks in the log where the export of one data type begins.
            LogMessager.WriteInfo(String.Format("-----------------------File Exporter {0}-----------------------------", GenerateSource.ToString()));
           
            // Each case follows the same steps. It sets CurrName, the label passed with progress
            // events. It gathers items either from the type's detail view model or by filtering
            // DataTypeModel.DataDetailList by type. Then it builds ExportInfo entries, and for
            // some types copies them at once.
            switch (GenerateSource)
            {
                case ScanDataType.CameraRoll:
                case ScanDataType.PhotoStream:
                case ScanDataType.PhotoLibrary:
                    {
                        // The three photo sources share one export path; only the label shown in
                        // progress differs.
                        if (GenerateSource == ScanDataType.CameraRoll)
                        {
                            CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_10");
                        }
                        else if (GenerateSource == ScanDataType.PhotoStream)
                        {
                            CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_11");
                        }
                        else if (GenerateSource == ScanDataType.PhotoLibrary)
                        {
                            CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_12");
                        }
                        //current view model is photo view model.
                        List<DataRecovery.ViewModel.ScanDataDetailViewModel.PhotoViewModel> photoList = null;
                        // The detail view model route exports only the photos the user selected.
                        // The DataTypeModel route below exports every photo in the category.
                        if (ViewModelObject is DataRecovery.ViewModel.ScanDataDetailViewModel.PhotoDetailViewModel)
                        {
                            DataRecovery.ViewModel.ScanDataDetailViewModel.PhotoDetailViewModel
                                tempPhotoView = ViewModelObject as DataRecovery.ViewModel.ScanDataDetailViewModel.PhotoDetailViewModel;
                            photoList = tempPhotoView.GetSelectedPhotoViewModels();
                        }
                        else if (ViewModelObject is DataRecovery.ViewModel.ContentViewModel.DataTypeModel)
                        {
                            photoList = new List<DataRecovery.ViewModel.ScanDataDetailViewModel.PhotoViewModel>();
                            DataRecovery.ViewModel.ContentViewModel.DataTypeModel dataTypeModel = ViewModelObject as DataRecovery.ViewModel.ContentViewModel.DataTypeModel;
                            // DataDetailList can mix item types, so only PhotoViewModel entries
                            // are taken. The is test already excludes null, so the inner null
                            // check always passes.
                            foreach (var item in dataTypeModel.DataDetailList)
                            {
                                if (item is DataRecovery.ViewModel.ScanDataDetailViewModel.PhotoViewModel)
                                {
                                    DataRecovery.ViewModel.ScanDataDetailViewModel.PhotoViewModel tempphotoView = item as DataRecovery.ViewModel.ScanDataDetailViewModel.PhotoViewModel;
                                    if (tempphotoView != null)
                                    {
                                        photoList.Add(tempphotoView);
                                    }
                                }
                            }
                        }
                        //if current photoview is not null
                        if (photoList != null && photoList.Count > 0)
                        {
                            // Photos are only described here. The copying happens later, in
                            // CommonExportFileMethod.
                            foreach (var item in photoList)
                            {
                                ExportInfo photoExportInfo = new ExportInfo();
                                // Backup and iCloud photos are read from a local extracted copy
                                // (LocalPath), while FilePath keeps the name. Device and Advance
                                // photos are read directly from FilePath on the phone or server.
                                if (recoverType == RecoverType.Backup || recoverType == RecoverType.iCloud)
                                {
                                    photoExportInfo.SourcePath = item.LocalPath;
                                }
                                else if (recoverType == RecoverType.Device)
                                {
                                    photoExportInfo.SourcePath = item.FilePath;
                                }
                                else if (recoverType == RecoverType.Advance)
                                {
                                    photoExportInfo.SourcePath = item.FilePath;
                                }
                              
                                photoExportInfo.FileSize = item.FileSize;
                               

                                //photo file name
                                string fileExtension = "";
                                // For Backup and iCloud, name and extension both come from
                                // FilePath, because LocalPath is only the extracted copy. For
                                // example, Path.GetExtension of "DCIM/100APPLE/IMG_0001.JPG" is
                                // ".JPG".
                                if (recoverType == RecoverType.Backup || recoverType == RecoverType.iCloud)
                                {
                                    photoExportInfo.FileName = !String.IsNullOrEmpty(item.FilePath) ? Path.GetFileNameWithoutExtension(CommonTool.CorrectFilePath(item.FilePath)) : "";
                                    fileExtension = !String.IsNullOrEmpty(item.FilePath) ? Path.GetExtension(item.FilePath) : "";
                                    photoExportInfo.FileExtension = fileExtension;
                                }
                                else
                                {
                                    // Other modes take the extension from SourcePath. For Device
                                    // and Advance that is the same FilePath, so name and extension
                                    // share one source.
                                    photoExportInfo.FileName = !String.IsNullOrEmpty(item.FilePath) ? Path.GetFileNameWithoutExtension(CommonTool.CorrectFilePath(item.FilePath)) : "";
                                    fileExtension = !String.IsNullOrEmpty(photoExportInfo.SourcePath) ? Path.GetExtension(photoExportInfo.SourcePath) : "";
                                    photoExportInfo.FileExtension = fileExtension;
                                }

                                // A photo with an empty FilePath gets no name and is dropped. It
                                // is neither added to the list nor counted as failed.
                                if (String.IsNullOrEmpty(photoExportInfo.FileName))
                                {
                                    photoExportInfo = null;
                                }
                                else
                                {
                                    //photo target path.
                                    photoExportInfo.TargetPath = CreatFilePath(SavePath, photoExportInfo.FileName, fileExtension);
                                    // The target sits directly under SavePath and is built from
                                    // the name and extension just computed.
                                    ExportInfoList.Add(photoExportInfo);
                                }
                            }
                            // True even when every photo was dropped for lacking a name.
                            // SaveGenerateFile then logs and returns if the list is still empty.
                            result = true;
                        }
                        else
                        {
                            LogMessager.WriteInfo("Photo Datas Is Null");
                            result = false;
                        }
                    } break;
                // Music, video and ringtones share one path. The name comes from the track title,
                // while the source and extension come from the track's Path.
                case ScanDataType.Music:
                case ScanDataType.Video:
                case ScanDataType.Ringtone:
                    {
                        if (GenerateSource == ScanDataType.Music)
                        {
                            CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_13");
                        }
                        else if (GenerateSource == ScanDataType.Video)
                        {
                            CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_14");
                        }
                        else if (GenerateSource == ScanDataType.Ringtone)
                        {
                            CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_15");
                        }
                        //music viewmodel
                        List<DataRecovery.ViewModel.ScanDataDetailViewModel.MediaTrackViewModel> mediaList = null;
                        // The detail view model gives the selected tracks. Otherwise every
                        // MediaTrackViewModel in DataDetailList is taken.
                        if (ViewModelObject is DataRecovery.ViewModel.ScanDataDetailViewModel.MediaDetailViewModel)
                        {
                            DataRecovery.ViewModel.ScanDataDetailViewModel.MediaDetailViewModel
                                tempMediaView = ViewModelObject as DataRecovery.ViewModel.ScanDataDetailViewModel.MediaDetailViewModel;
                            mediaList = tempMediaView.GetSelectedItems();
                        }
                        else if (ViewModelObject is DataRecovery.ViewModel.ContentViewModel.DataTypeModel)
                        {
                            mediaList = new List<DataRecovery.ViewModel.ScanDataDetailViewModel.MediaTrackViewModel>();
                            DataRecovery.ViewModel.ContentViewModel.DataTypeModel dataTypeModel = ViewModelObject as DataRecovery.ViewModel.ContentViewModel.DataTypeModel;
                            foreach (var item in dataTypeModel.DataDetailList)
                            {
                                if (item is DataRecovery.ViewModel.ScanDataDetailViewModel.MediaTrackViewModel)
                                {
                                    DataRecovery.ViewModel.ScanDataDetailViewModel.MediaTrackViewModel tempmediaView = item as DataRecovery.ViewModel.ScanDataDetailViewModel.MediaTrackViewModel;
                                    if (tempmediaView != null)
                                    {
                                        mediaList.Add(tempmediaView);
                                    }
                                }
                            }
                        }
                        // Tracks are only described here and are copied later by
                        // CommonExportFileMethod.
                        if (mediaList != null && mediaList.Count > 0)
                        {
                            foreach (var item in mediaList)
                            {
                                ExportInfo musicExportInfo = new ExportInfo();
                                // Only Advance and Device give a track a source. Any other mode,
                                // such as Backup or iCloud, goes to the else branch. That clears
                                // the whole ExportInfoList and leaves SourcePath unset, so the
                                // check below logs and skips every track.
                                if (recoverType == RecoverType.Advance)
                                {
                                    musicExportInfo.SourcePath = item.Path;
                                }
                                else if (recoverType == RecoverType.Device)
                                {
                                    musicExportInfo.SourcePath = item.Path;
                                }
                                else
                                {
                                    ExportInfoList.Clear();
                                }
                                // Skipped tracks are only logged. failedItem is not changed, so
                                // they do not appear in the export counts.
                                if (String.IsNullOrEmpty(musicExportInfo.SourcePath))
                                {
                                    LogMessager.WriteInfo("Export Media Failed. Source Path Is Null. ScanDataType:"
                                        + GenerateSource.ToString());
                                    continue;
                                }
                                // The Path methods can throw on characters that are not allowed in
                                // a path. A title containing them is logged and the track skipped,
                                // instead of the whole preparation ending.
                                try
                                {
                                    // The name comes from the title, not the device path, and any
                                    // extension-like suffix is removed: the title "Song.Live"
                                    // becomes "Song". An empty title becomes "Unkown".
                                    musicExportInfo.FileName = !String.IsNullOrEmpty(item.Title) ? Path.GetFileNameWithoutExtension(item.Title) : "Unkown";
                                    // The extension comes from the device or server path, for
                                    // example ".m4a" from ".../ABCD.m4a".
                                    var fileExtension = Path.GetExtension(musicExportInfo.SourcePath);
                                    musicExportInfo.FileExtension = fileExtension;
                                    //music target path
                                    musicExportInfo.TargetPath = CreatFilePath(SavePath, musicExportInfo.FileName, fileExtension);
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo("Create target path exception:"+ex.Message);
                                    continue;
                                }
                                
                                ExportInfoList.Add(musicExportInfo);
                            }
                            // True once a track list was found, even if every track was skipped.
                            result = true;
                        }
                        else
                        {
                            LogMessager.WriteInfo("Media Datas Is Null");
                            result = false;
                        }
                    } LogMessager.WriteInfo("Prepare Data Complete. DataType:"
                                        + GenerateSource.ToString()); break;
                // Each playlist becomes its own subfolder under SavePath, named from its title
                // through CombineSubFolder, and its tracks are written there. A track that is in
                // two playlists is therefore queued twice, once per folder.
                case ScanDataType.Playlist:
                    {
                        CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_16");
                        //music viewmodel
                        List<DataRecovery.ViewModel.ScanDataDetailViewModel.MediaPlaylistViewModel> playlists = null;
                        // The selected playlists come from the detail view model, or every
                        // MediaPlaylistViewModel in DataDetailList is taken.
                        if (ViewModelObject is DataRecovery.ViewModel.ScanDataDetailViewModel.PlaylistDetailViewModel)
                        {
                            DataRecovery.ViewModel.ScanDataDetailViewModel.PlaylistDetailViewModel
                                tempMediaView = ViewModelObject as DataRecovery.ViewModel.ScanDataDetailViewModel.PlaylistDetailViewModel;
                            playlists = tempMediaView.GetSelectedItems();
                        }
                        else if (ViewModelObject is DataRecovery.ViewModel.ContentViewModel.DataTypeModel)
                        {
                            playlists = new List<DataRecovery.ViewModel.ScanDataDetailViewModel.MediaPlaylistViewModel>();
                            DataRecovery.ViewModel.ContentViewModel.DataTypeModel dataTypeModel = ViewModelObject as DataRecovery.ViewModel.ContentViewModel.DataTypeModel;
                            foreach (var item in dataTypeModel.DataDetailList)
                            {
                                if (item is DataRecovery.ViewModel.ScanDataDetailViewModel.MediaPlaylistViewModel)
                                {
                                    DataRecovery.ViewModel.ScanDataDetailViewModel.MediaPlaylistViewModel tempmediaView = item as DataRecovery.ViewModel.ScanDataDetailViewModel.MediaPlaylistViewModel;
                                    if (tempmediaView != null)
                                    {
                                        playlists.Add(tempmediaView);
                                    }
                                }
                            }
                        }
                        // Playlists with a null or empty TrackList are passed over silently, yet
                        // still leave result true.
                        if (playlists != null && playlists.Count > 0)
                        {
                            foreach (var playlist in playlists)
                            {
                                //export playlist name;
                                if (playlist.TrackList != null && playlist.TrackList.Count > 0)
                                {
                                    // The folder is made only for playlists that have tracks. Its
                                    // name is sanitized and kept inside SavePath.
                                    string playlistpath = CombineSubFolder(SavePath, playlist.Title);
                                    // CreateDirectory also succeeds when the folder already
                                    // exists, so the Exists test only saves a call.
                                    if (!Directory.Exists(playlistpath))
                                    {
                                        Directory.CreateDirectory(playlistpath);
                                    }

                                    foreach (var item in playlist.TrackList)
                                    {
                                        ExportInfo musicExportInfo = new ExportInfo();
                                        // Same mode rule as for single tracks: outside Advance and
                                        // Device the shared list is cleared and the track is
                                        // skipped.
                                        if (recoverType == RecoverType.Advance)
                                        {
                                            musicExportInfo.SourcePath = item.Path;
                                        }
                                        else if (recoverType == RecoverType.Device)
                                        {
                                            musicExportInfo.SourcePath = item.Path;
                                        }
                                        else
                                        {
                                            ExportInfoList.Clear();
                                        }

                                        if (String.IsNullOrEmpty(musicExportInfo.SourcePath))
                                        {
                                            LogMessager.WriteInfo("Playlist SourcePath Is Null.");
                                            continue;
                                        }
                                        // Here FileName is the raw title with the source extension
                                        // appended, and there is no fallback for a missing title.
                                        // The title "Intro" with the source ".../X.mp3" gives
                                        // "Intro.mp3", and a null title gives ".mp3".
                                        musicExportInfo.FileName = item.Title + Path.GetExtension(musicExportInfo.SourcePath);

                                        var fileExtension = Path.GetExtension(musicExportInfo.SourcePath);
                                        musicExportInfo.FileExtension = fileExtension;
                                        //music target path
                                        musicExportInfo.TargetPath = CreatFilePath(playlistpath, musicExportInfo.FileName, fileExtension);
                                        // The entry's target lies in the playlist folder, not
                                        // directly under SavePath.
                                        ExportInfoList.Add(musicExportInfo);
                                    }
                                }
                            }
                            result = true;
                        }
                        else
                        {
                            LogMessager.WriteInfo("Media Playlist Data Is Null.");
                            result = false;
                        }
                    } break;
                // Books and audiobooks share one path, and only the progress label differs, chosen
                // from GenerateSource.
                case ScanDataType.iBook:
                case ScanDataType.AudioBook:
                    {
                        // audiobooks are listed as books (iBookViewModel), in iBookDetailView
                        CurrName = LanguageResManager.GetResourceValue(GenerateSource == ScanDataType.AudioBook ? "text_ScanTypeButton_id_18" : "text_ScanTypeButton_id_17");
                        //ibook viewmodel
                        List<DataRecovery.ViewModel.ScanDataDetailViewModel.iBookViewModel> iinbookList = null;
                        // The selected books come from the detail view model, or every
                        // iBookViewModel in DataDetailList is taken.
                        if (ViewModelObject is DataRecovery.ViewModel.ScanDataDetailViewModel.iBookDetailViewModel)
                        {
                            DataRecovery.ViewModel.ScanDataDetailViewModel.iBookDetailViewModel
                                tempMediaView = ViewModelObject as DataRecovery.ViewModel.ScanDataDetailViewModel.iBookDetailViewModel;
                            iinbookList = tempMediaView.GetSelectedItems();
                        }
                        else if (ViewModelObject is DataRecovery.ViewModel.ContentViewModel.DataTypeModel)
                        {
                            iinbookList = new List<DataRecovery.ViewModel.ScanDataDetailViewModel.iBookViewModel>();
                            DataRecovery.ViewModel.ContentViewModel.DataTypeModel dataTypeModel = ViewModelObject as DataRecovery.ViewModel.ContentViewModel.DataTypeModel;
                            foreach (var item in dataTypeModel.DataDetailList)
                            {
                                if (item is DataRecovery.ViewModel.ScanDataDetailViewModel.iBookViewModel)
                                {
                                    DataRecovery.ViewModel.ScanDataDetailViewModel.iBookViewModel tempBookView = item as DataRecovery.ViewModel.ScanDataDetailViewModel.iBookViewModel;
                                    if (tempBookView != null)
                                    {
                                        iinbookList.Add(tempBookView);
                                    }
                                }
                            }
                        }
                        if (iinbookList != null && iinbookList.Count > 0)
                        {
                            foreach (var ibook in iinbookList)
                            {
                                ExportInfo ibookExportInfo = new ExportInfo();
                                // Same mode rule as for media: only Advance and Device set a
                                // source, and any other mode clears the list and skips the book.
                                if (recoverType == RecoverType.Advance)
                                {
                                    ibookExportInfo.SourcePath = ibook.Path;
                                }
                                else if (recoverType == RecoverType.Device)
                                {
                                    ibookExportInfo.SourcePath = ibook.Path;
                                }
                                else
                                {
                                    ExportInfoList.Clear();
                                }

                                if (String.IsNullOrEmpty(ibookExportInfo.SourcePath))
                                {
                                    LogMessager.WriteInfo("Export iBook Failed. Source Path Is Null.");
                                    continue;
                                }

                                // The extension comes from the device or server path, such as
                                // ".epub" or ".pdf". An .epub source is later treated by
                                // CommonExportFileMethod as a folder to compress, not as a single
                                // file.
                                var fileExtension = Path.GetExtension(ibookExportInfo.SourcePath);
                                ibookExportInfo.FileExtension = fileExtension;
                                // BookName is used as it is, with no extension stripped. An empty
                                // name becomes "Unkonw".
                                ibookExportInfo.FileName = !String.IsNullOrEmpty(ibook.BookName) ? ibook.BookName : "Unkonw";
                                ibookExportInfo.TargetPath = CreatFilePath(SavePath, ibookExportInfo.FileName, fileExtension);
                                ExportInfoList.Add(ibookExportInfo);
                            }
                            // True whenever books were found, even if each one was skipped for
                            // lacking a source.
                            result = true;
                        }
                        else
                        {
                            result = false;
                            LogMessager.WriteInfo("Book Datas Is Null.");
                        }

                    } break;
                // Photos from app containers. Each one goes into a subfolder named after its app
                // key, so the Device export can open each app once.
                case ScanDataType.AppPhoto:
                    {
                        CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_20");
                        List<AppPhotoViewModel> appphotoviewmodels = null;
                        // The detail view model supplies selected AppPhotoViewModels directly. The
                        // DataTypeModel route builds them from app file models.
                        if (ViewModelObject is AppPhotoDetailViewModel)
                        {
                            AppPhotoDetailViewModel tempphotoview = ViewModelObject as AppPhotoDetailViewModel;
                            appphotoviewmodels = tempphotoview.GetSelectedAppPhotoVMS();
                        }
                        else if (ViewModelObject is DataRecovery.ViewModel.ContentViewModel.DataTypeModel)
                        {
                            appphotoviewmodels = new List<AppPhotoViewModel>();
                            DataRecovery.ViewModel.ContentViewModel.DataTypeModel dataTypeModel = ViewModelObject as DataRecovery.ViewModel.ContentViewModel.DataTypeModel;
                            // Rebuilds the per-app grouping. For each app in AppList it takes the
                            // DataDetailList entries whose Appkey matches and wraps each in a new
                            // AppPhotoViewModel. The cast inside the filter has no type test, so
                            // every DataDetailList entry must be an AppFileViewModel.
                            foreach (var item in dataTypeModel.AppList)
                            {
                                var tempAppFileList = dataTypeModel.DataDetailList.Where(f => ((AppFileViewModel)f).Appkey == item.Appkey);
                                // The query is lazy. Count() runs the filter over DataDetailList
                                // once, and the foreach below runs it again.
                                if (tempAppFileList != null && tempAppFileList.Count() > 0)
                                {
                                    foreach (AppFileViewModel tempfileview in tempAppFileList)
                                    {
                                        var appphoto = new AppPhotoViewModel(tempfileview);
                                        // Side effect: the matched file is also recorded in the
                                        // FilesList of that app on the model.
                                        item.FilesList.Add(tempfileview);
                                        appphotoviewmodels.Add(appphoto);
                                    }
                                }
                            }
                        }

                        // Each app photo is described here and copied later, grouped by AppKey in
                        // Device mode.
                        if (appphotoviewmodels != null && appphotoviewmodels.Count > 0)
                        {
                            foreach (var appphoto in appphotoviewmodels)
                            {
                                ExportInfo exportInfo = new ExportInfo();
                                // IsApp and AppKey let SaveGenerateFile group entries by app, so
                                // in Device mode each app's container is opened once.
                                exportInfo.IsApp = true;
                                exportInfo.AppKey = appphoto.Appkey;
                                string appkey = appphoto.Appkey;
                                // The fallback key only names the subfolder. AppKey on the entry
                                // keeps the original value, and that value is what the Device
                                // grouping uses.
                                if (String.IsNullOrEmpty(appkey))
                                {
                                    appkey = "Unkonw";
                                }
                                // All three modes read FilePath. Only Other, which is already
                                // excluded above, would leave SourcePath null.
                                if (recoverType == RecoverType.Advance)
                                {
                                    exportInfo.SourcePath = appphoto.FilePath;
                                }
                                else if (recoverType == RecoverType.Backup || recoverType == RecoverType.iCloud)
                                {
                                    exportInfo.SourcePath = appphoto.FilePath;
                                }
                                else if (recoverType == RecoverType.Device)
                                {
                                    exportInfo.SourcePath = appphoto.FilePath;
                                }
                                if (String.IsNullOrEmpty(exportInfo.SourcePath))
                                {
                                    LogMessager.WriteInfo(String.Format("{0} Source Path Is Null. FileExport.", appphoto.Appkey));
                                    // An app photo without a source is logged and skipped, and is
                                    // not counted as failed.
                                    exportInfo = null;
                                    continue;
                                }
                                //photo file name
                                string fileExtension = "";
                                // Backup and iCloud name the file from the model's FileName, and
                                // other modes from the corrected source path. For example, a
                                // FileName of "Documents/pic.png" gives the name "pic" and the
                                // extension ".png".
                                if (recoverType == RecoverType.Backup || recoverType == RecoverType.iCloud)
                                {
                                    exportInfo.FileName = Path.GetFileNameWithoutExtension(appphoto.FileName);
                                    fileExtension = Path.GetExtension(appphoto.FileName);
                                    exportInfo.FileExtension = fileExtension;
                                }
                                else
                                {
                                    string tempappfile1 = CommonTool.CorrectFilePath(exportInfo.SourcePath);
                                    exportInfo.FileName = Path.GetFileNameWithoutExtension(tempappfile1);
                                    fileExtension = Path.GetExtension(exportInfo.SourcePath);
                                    exportInfo.FileExtension = fileExtension;
                                }
                                // A name that comes out empty becomes "Unkonw", so the entry is
                                // kept rather than dropped as photos are.
                                if (String.IsNullOrEmpty(exportInfo.FileName))
                                {
                                    exportInfo.FileName = "Unkonw";
                                }
                                //photo target path.
                                string targetpath1 = "";
                                // Each app gets its own subfolder under SavePath, so files with
                                // the same name from two apps do not land in one folder.
                                // CombineSubFolder keeps a key such as ".." inside SavePath.
                                targetpath1 = CombineSubFolder(SavePath, appkey);
                                if (!System.IO.Directory.Exists(targetpath1))
                                {
                                    System.IO.Directory.CreateDirectory(targetpath1);
                                }
                                
                                // The target is built inside the app's subfolder from the name and
                                // extension chosen above.
                                exportInfo.TargetPath = CreatFilePath(targetpath1, exportInfo.FileName, fileExtension);
                                ExportInfoList.Add(exportInfo);
                            }
                            result = true;
                        }
                        else
                        {
                            result = false;
                            LogMessager.WriteInfo("App Photo Datas Is Null.");
                        }
                    } break;
                // App documents, audio and video follow the app photo pattern. The difference is
                // that the AppFileViewModel entries are used directly instead of being wrapped.
                case ScanDataType.AppDocument:
                case ScanDataType.AppAudio:
                case ScanDataType.AppVideo:
                    {
                        if (GenerateSource == ScanDataType.AppDocument)
                        {
                            CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_19");
                        }
                        else if (GenerateSource == ScanDataType.AppAudio)
                        {
                            CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_21");
                        }
                        else if (GenerateSource == ScanDataType.AppVideo)
                        {
                            CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_22");
                        }
                        //app file view model list
                        List<AppFileViewModel> appfileveiwmodels = null;
                        // The detail view model gives the selected app files. Otherwise the app
                        // list is walked, as for app photos.
                        if (ViewModelObject is AppFileDetailViewModel)
                        {
                            AppFileDetailViewModel tempappfileview = ViewModelObject as AppFileDetailViewModel;
                            appfileveiwmodels = tempappfileview.GetSelectedAppFileVMs();
                        }
                        else if (ViewModelObject is DataRecovery.ViewModel.ContentViewModel.DataTypeModel)
                        {
                            appfileveiwmodels = new List<AppFileViewModel>();
                            DataRecovery.ViewModel.ContentViewModel.DataTypeModel dataTypeModel = ViewModelObject as DataRecovery.ViewModel.ContentViewModel.DataTypeModel;
                            foreach (var item in dataTypeModel.AppList)
                            {
                                // The same unchecked cast as for app photos: every DataDetailList
                                // entry must be an AppFileViewModel, or the filter throws.
                                var tempAppFileList =  dataTypeModel.DataDetailList.Where(f=>((AppFileViewModel)f).Appkey==item.Appkey);
                                if (tempAppFileList != null && tempAppFileList.Count() > 0)
                                {
                                    foreach (AppFileViewModel tempfileview in tempAppFileList)
                                    {
                                        // The matched file is also added to the app's FilesList,
                                        // which changes the shared model.
                                        item.FilesList.Add(tempfileview);
                                        appfileveiwmodels.Add(tempfileview);
                                    }
                                }
                            }
                        }
                        if (appfileveiwmodels != null && appfileveiwmodels.Count > 0)
                        {

                            foreach (var appfileveiwmodel in appfileveiwmodels)
                            {
                                ExportInfo exportInfo = new ExportInfo();
                                // Unlike app photos, appkey has no fallback here. A null or empty
                                // key is passed as it is to CombineSubFolder.
                                string appkey = appfileveiwmodel.Appkey;
                                exportInfo.IsApp = true;
                                exportInfo.AppKey = appfileveiwmodel.Appkey;
                                // All three modes read FilePath, as for app photos.
                                if (recoverType == RecoverType.Advance)
                                {
                                    exportInfo.SourcePath = appfileveiwmodel.FilePath;
                                }
                                else if (recoverType == RecoverType.Backup || recoverType == RecoverType.iCloud)
                                {
                                    exportInfo.SourcePath = appfileveiwmodel.FilePath;
                                }
                                else if (recoverType == RecoverType.Device)
                                {
                                    exportInfo.SourcePath = appfileveiwmodel.FilePath;
                                }

                                // A file without a source is logged with its app key and skipped,
                                // without a failure count.
                                if (String.IsNullOrEmpty(exportInfo.SourcePath))
                                {
                                    LogMessager.WriteInfo(String.Format("{0} Source Path Is Null. FileExport.", appfileveiwmodel.Appkey));
                                    exportInfo = null;
                                    continue;
                                }
                                string fileExtension = "";

                                // Backup and iCloud derive the name from the model's FileName
                                // after CorrectFilePath, and the extension from the raw FileName.
                                // Other modes use the source path for both.
                                if (recoverType == RecoverType.Backup || recoverType == RecoverType.iCloud)
                                {
                                    exportInfo.FileName = Path.GetFileNameWithoutExtension(CommonTool.CorrectFilePath(appfileveiwmodel.FileName));
                                    fileExtension = Path.GetExtension(appfileveiwmodel.FileName);
                                    exportInfo.FileExtension = fileExtension;
                                }
                                else
                                {
                                    exportInfo.FileName = Path.GetFileNameWithoutExtension(CommonTool.CorrectFilePath(exportInfo.SourcePath));
                                    fileExtension = Path.GetExtension(exportInfo.SourcePath);
                                    exportInfo.FileExtension = fileExtension;
                                }
                                // An empty derived name becomes "Unkonw" rather than dropping the
                                // file.
                                if (String.IsNullOrEmpty(exportInfo.FileName))
                                {
                                    exportInfo.FileName = "Unkonw";
                                }

                                string targetpath1 = "";
                                // One subfolder per app key under SavePath, created before the
                                // target path is built.
                                targetpath1 = CombineSubFolder(SavePath, appkey);
                                if (!System.IO.Directory.Exists(targetpath1))
                                {
                                    System.IO.Directory.CreateDirectory(targetpath1);
                                }
                                
                                exportInfo.TargetPath = CreatFilePath(targetpath1, exportInfo.FileName, fileExtension);
                                ExportInfoList.Add(exportInfo);
                            }
                            result = true;
                        }
                        else
                        {
                            result = false;
                            LogMessager.WriteInfo("App Photo Datas Is Null.");
                        }
                    } break;
                // Voicemails are queued for CommonExportFileMethod. Unlike most cases there is no
                // else branch, so nothing is logged when nothing is selected, and result just
                // stays false.
                case ScanDataType.VoiceMail:
                    {
                        CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_4");
                        List<VoiceMailViewModel> voicemails = null;
                        if (ViewModelObject is VoiceMailDetailViewModel)
                        {
                            VoiceMailDetailViewModel tempvoiceview = ViewModelObject as VoiceMailDetailViewModel;
                            voicemails = tempvoiceview.GetSelectedItems();
                        }
                        else if (ViewModelObject is DataRecovery.ViewModel.ContentViewModel.DataTypeModel)
                        {
                            voicemails = new List<VoiceMailViewModel>();
                            DataRecovery.ViewModel.ContentViewModel.DataTypeModel dataTypeModel = ViewModelObject as DataRecovery.ViewModel.ContentViewModel.DataTypeModel;
                            foreach (var item in dataTypeModel.DataDetailList)
                            {
                                // The is test excludes null, so the list never receives a null
                                // entry.
                                if (item is VoiceMailViewModel)
                                {
                                    VoiceMailViewModel tempvoiceview = item as VoiceMailViewModel;
                                    voicemails.Add(tempvoiceview);
                                }
                            }
                        }

                        if (voicemails != null && voicemails.Count > 0)
                        {
                            foreach (var voice in voicemails)
                            {
                                ExportInfo voiceExportInfo = new ExportInfo();
                                voiceExportInfo.SourcePath = voice.FilePath;
                                voiceExportInfo.FileName = voice.FileName;
                                // Voicemails with no source path are skipped, without a log entry
                                // or a count.
                                if (String.IsNullOrEmpty(voiceExportInfo.SourcePath))
                                {
                                    continue;
                                }
                                // The target name is voice.FileName without its extension. The
                                // "Unkonw" fallback below only sets the entry's FileName field,
                                // which the target path does not use.
                                string fileName = Path.GetFileNameWithoutExtension(voice.FileName);
                                if (String.IsNullOrEmpty(voiceExportInfo.FileName))
                                {
                                    voiceExportInfo.FileName = "Unkonw";
                                }
                                // The extension also comes from voice.FileName, not from the
                                // source path.
                                string fileExtension = Path.GetExtension(voice.FileName);
                                voiceExportInfo.FileExtension = fileExtension;
                                voiceExportInfo.TargetPath = CreatFilePath(SavePath, fileName, fileExtension);
                                ExportInfoList.Add(voiceExportInfo);
                            }
                            result = true;
                        }
                    } break;
                // Voice memos are copied right here, with one File.Copy per item, instead of being
                // queued. Nothing is added to ExportInfoList, so success and failure counts and
                // the progress events are raised from PrepareData.
                case ScanDataType.VoiceMome:
                    {
                        CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_4_1");
                        List<VoiceMomeViewModel> voicemails = null;
                        // The selected memos come from the detail view model, or every
                        // VoiceMomeViewModel in DataDetailList is taken.
                        if (ViewModelObject is VoiceMomeDetailViewModel)
                        {
                            VoiceMomeDetailViewModel tempvoiceview = ViewModelObject as VoiceMomeDetailViewModel;
                            voicemails = tempvoiceview.GetSelectedVoiceMomeItems();
                        }
                        else if (ViewModelObject is DataRecovery.ViewModel.ContentViewModel.DataTypeModel)
                        {
                            voicemails = new List<VoiceMomeViewModel>();
                            DataRecovery.ViewModel.ContentViewModel.DataTypeModel dataTypeModel = ViewModelObject as DataRecovery.ViewModel.ContentViewModel.DataTypeModel;
                            foreach (var item in dataTypeModel.DataDetailList)
                            {
                                if (item is VoiceMomeViewModel)
                                {
                                    VoiceMomeViewModel tempvoiceview = item as VoiceMomeViewModel;
                                    voicemails.Add(tempvoiceview);
                                }
                            }
                        }

                        if (voicemails != null && voicemails.Count > 0)
                        {
                            foreach (var voice in voicemails)
                            {
                                ExportInfo voiceExportInfo = new ExportInfo();
                                // RealPath is the file that gets read, the name comes from the
                                // memo's Name, and the extension from FilePath. For example, Name
                                // "Meeting" with FilePath "Recordings/2.m4a" gives the name
                                // "Meeting" with ".m4a".
                                voiceExportInfo.SourcePath = voice.RealPath;
                                voiceExportInfo.FileName = voice.Name;
                                if (String.IsNullOrEmpty(voiceExportInfo.SourcePath))
                                {
                                    continue;
                                }

                                // fileName keeps the value from before the fallback, so an empty
                                // Name reaches CreatFilePath as empty.
                                string fileName = voiceExportInfo.FileName;
                                if (String.IsNullOrEmpty(voiceExportInfo.FileName))
                                {
                                    voiceExportInfo.FileName = "Unkonw";
                                }
                                string fileExtension = Path.GetExtension(voice.FilePath);
                                voiceExportInfo.FileExtension = fileExtension;
                                string exisfile = CreatFilePath(SavePath, fileName, fileExtension);
                                voiceExportInfo.TargetPath = exisfile;
                                // File.Copy throws if the source is missing or the target already
                                // exists. The exception is logged, and the File.Exists test below
                                // then counts the item.
                                try
                                {
                                    File.Copy(voiceExportInfo.SourcePath, voiceExportInfo.TargetPath);
                                }
                                catch (Exception ex)
                                {
                                    SysLog.LogMessager.WriteInfo("export file copy exception:" + ex.Message);
                                }
                                // File.Exists, not the copy call, decides the item's outcome, so a
                                // file already at the target counts as a success even when the
                                // copy threw.
                                bool tempexpbool = false;
                                if (File.Exists(voiceExportInfo.TargetPath))
                                {
                                    successitem++;
                                    tempexpbool = true;
                                }
                                else
                                {
                                    failedItem++;
                                    tempexpbool = false;
                                    SysLog.LogMessager.WriteInfo("export file error targetpath is null:" + voiceExportInfo.TargetPath);
                                }
                                // The guard avoids dividing by zero. In this class totalItem and
                                // currentItem are only changed in SaveGenerateFile and
                                // CommonExportFileMethod, so here they keep whatever value they
                                // last had.
                                if (totalItem != 0)
                                {
                                    this.OnProgressValue((currentItem * 100) / totalItem);
                                }
                                // File.Copy reports no progress part way through, so the per-file
                                // value sent here is always 0.
                                double procentage = 0;
                                this.OnCopyFileProgressValue(procentage,CurrName,currentItem,totalItem);
                                // OnProgressSingleEvent carries the result of each item: true when
                                // the target exists.
                                OnProgressSingleEvent(tempexpbool);
                            }
                            // True whenever memos were found, whatever the copy outcomes.
                            result = true;
                        }
                    } break;
                // Message attachments are copied immediately, like voice memos. Source, name and
                // extension all come from AttachFilePath. The Backup/iCloud branch and the other
                // branch read the same path, so they give the same result.
                case ScanDataType.MessageAttachment:
                    {
                        CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_3_1");
                        List<AttachViewModel> attachViewModels = null;
                        // The selected attachments come from the detail view model, or every
                        // AttachViewModel in DataDetailList is taken.
                        if (ViewModelObject is MessageAttachDetailViewModel)
                        {
                            MessageAttachDetailViewModel messageAttatchDetailVM = ViewModelObject as MessageAttachDetailViewModel;
                            attachViewModels = messageAttatchDetailVM.GetSelectedAttachViewModels();
                        }
                        else if (ViewModelObject is DataRecovery.ViewModel.ContentViewModel.DataTypeModel)
                        {
                            attachViewModels = new List<AttachViewModel>();
                            DataRecovery.ViewModel.ContentViewModel.DataTypeModel dataTypeModel = ViewModelObject as DataRecovery.ViewModel.ContentViewModel.DataTypeModel;
                            foreach (var item in dataTypeModel.DataDetailList)
                            {
                                if (item is AttachViewModel)
                                {
                                    AttachViewModel attach = item as AttachViewModel;
                                    attachViewModels.Add(attach);
                                }
                            }
                        }

                        if (attachViewModels != null && attachViewModels.Count > 0)
                        {
                            foreach (var item in attachViewModels)
                            {
                                ExportInfo attachExportInfo = new ExportInfo();
                                attachExportInfo.SourcePath = item.AttachFilePath;
                                string fileExtension = "";
                                if (recoverType == RecoverType.Backup || recoverType == RecoverType.iCloud)
                                {
                                    attachExportInfo.FileName = !String.IsNullOrEmpty(item.AttachFilePath) ? Path.GetFileNameWithoutExtension(CommonTool.CorrectFilePath(item.AttachFilePath)) : "";
                                    fileExtension = !String.IsNullOrEmpty(item.AttachFilePath) ? Path.GetExtension(item.AttachFilePath) : "";
                                    attachExportInfo.FileExtension = fileExtension;
                                }
                                else
                                {
                                    attachExportInfo.FileName = !String.IsNullOrEmpty(item.AttachFilePath) ? Path.GetFileNameWithoutExtension(CommonTool.CorrectFilePath(item.AttachFilePath)) : "";
                                    fileExtension = !String.IsNullOrEmpty(attachExportInfo.SourcePath) ? Path.GetExtension(attachExportInfo.SourcePath) : "";
                                    attachExportInfo.FileExtension = fileExtension;
                                }
                                // An attachment with an empty path has no name and is dropped
                                // without being copied or counted.
                                if (String.IsNullOrEmpty(attachExportInfo.FileName))
                                {
                                    attachExportInfo = null;
                                }
                                else
                                {
                                    // The target goes directly under SavePath.
                                    attachExportInfo.TargetPath = CreatFilePath(SavePath, attachExportInfo.FileName, fileExtension);
                                    // An exception from File.Copy is logged, and the File.Exists
                                    // test below then counts the item.
                                    try
                                    {
                                        File.Copy(attachExportInfo.SourcePath, attachExportInfo.TargetPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        SysLog.LogMessager.WriteInfo("export file copy exception:" + ex.Message);
                                    }
                                    bool tempexpbool = false;
                                    if (File.Exists(attachExportInfo.TargetPath))
                                    {
                                        successitem++;
                                        tempexpbool = true;
                                    }
                                    else
                                    {
                                        failedItem++;
                                        tempexpbool = false;
                                        SysLog.LogMessager.WriteInfo("export file error targetpath is null:" + attachExportInfo.TargetPath);
                                    }
                                    // Same progress reporting as for voice memos: overall progress
                                    // only when totalItem is non-zero, a per-file value of 0, then
                                    // the item's outcome.
                                    if (totalItem != 0)
                                    {
                                        this.OnProgressValue((currentItem * 100) / totalItem);
                                    }
                                    double procentage = 0;
                                    this.OnCopyFileProgressValue(procentage,CurrName,currentItem,totalItem);
                                    OnProgressSingleEvent(tempexpbool);
                                }
                            }
                            result = true;
                        }
                        else
                        {
                            LogMessager.WriteInfo("Attachment  Datas Is Null");
                            result = false;
                        }
                    } break;
                // WhatsApp attachments are copied immediately. AttachRealPath is both the source
                // and the source of the name. When it gives no name, the attachment is written out
                // as a .vcf contact card first.
                case ScanDataType.WhatsAppAttachment:
                    {
                        CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_25");
                        List<WAttachViewModel> attachViewModels = null;
                        // The selected attachments come from the detail view model, or every
                        // WAttachViewModel in DataDetailList is taken.
                        if (ViewModelObject is WhatsAppAttachDetailViewModel)
                        {
                            WhatsAppAttachDetailViewModel messageAttatchDetailVM = ViewModelObject as WhatsAppAttachDetailViewModel;
                            attachViewModels = messageAttatchDetailVM.GetSelectedAttachViewModels();
                        }
                        else if (ViewModelObject is DataRecovery.ViewModel.ContentViewModel.DataTypeModel)
                        {
                            attachViewModels = new List<WAttachViewModel>();
                            DataRecovery.ViewModel.ContentViewModel.DataTypeModel dataTypeModel = ViewModelObject as DataRecovery.ViewModel.ContentViewModel.DataTypeModel;
                            foreach (var item in dataTypeModel.DataDetailList)
                            {
                                if (item is WAttachViewModel)
                                {
                                    WAttachViewModel attach = item as WAttachViewModel;
                                    attachViewModels.Add(attach);
                                }
                            }
                        }

                        if (attachViewModels != null && attachViewModels.Count > 0)
                        {
                            foreach (var item in attachViewModels)
                            {
                                ExportInfo whatsappAttachExportInfo = new ExportInfo();
                                // WhatsApp attachments only use the backup-side naming for a backup.
                                // iCloud falls to the else branch, which produces the same name
                                // from the same path.
                                whatsappAttachExportInfo.SourcePath = item.AttachRealPath;
                                string fileExtension = "";
                                if (recoverType == RecoverType.Backup)
                                {
                                    whatsappAttachExportInfo.FileName = !String.IsNullOrEmpty(item.AttachRealPath) ? Path.GetFileNameWithoutExtension(CommonTool.CorrectFilePath(item.AttachRealPath)) : "";
                                    fileExtension = !String.IsNullOrEmpty(item.AttachRealPath) ? Path.GetExtension(item.AttachRealPath) : "";
                                    whatsappAttachExportInfo.FileExtension = fileExtension;
                                }
                                else
                                {
                                    whatsappAttachExportInfo.FileName = !String.IsNullOrEmpty(item.AttachRealPath) ? Path.GetFileNameWithoutExtension(CommonTool.CorrectFilePath(item.AttachRealPath)) : "";
                                    fileExtension = !String.IsNullOrEmpty(whatsappAttachExportInfo.SourcePath) ? Path.GetExtension(whatsappAttachExportInfo.SourcePath) : "";
                                    whatsappAttachExportInfo.FileExtension = fileExtension;
                                }
                                // Fallback for entries with no file path. The vCard text is
                                // written to a temp file named from AttachVcardName, and that file
                                // becomes the copy source. A name such as "Contact1", if
                                // CorrectFileName leaves it as it is, gives a temp "Contact1.vcf"
                                // that is exported as Contact1.vcf.
                                if (String.IsNullOrEmpty(whatsappAttachExportInfo.FileName))
                                {
                                    // Path.GetTempPath already ends with a separator, so the added
                                    // "/" makes a doubled separator, which Windows file APIs
                                    // accept.
                                    var tempvcfpath = Path.GetTempPath() + "/" + CommonTool.CorrectFileName(item.AttachVcardName.ToString()) + ".vcf";
                                    // A temp file left from an earlier export is deleted first.
                                    // Otherwise the append-mode StreamWriter would add the card
                                    // after the old content.
                                    if (File.Exists(tempvcfpath))
                                    {
                                        File.Delete(tempvcfpath);
                                    }
                                    string vcard = item.AttachVcardString.ToString();
                                    // The writer uses the system default encoding and is closed
                                    // before the copy, so the whole card is on disk when File.Copy
                                    // reads it.
                                    StreamWriter sw = new StreamWriter(tempvcfpath,true,Encoding.Default); 
                                    sw.WriteLine(vcard);   
                                    sw.Close();
                                    whatsappAttachExportInfo.SourcePath = tempvcfpath;
                                    // The name becomes the temp file's base name, and the
                                    // extension is forced to .vcf whatever the name looks like.
                                    whatsappAttachExportInfo.FileName = !String.IsNullOrEmpty(tempvcfpath) ? Path.GetFileNameWithoutExtension(CommonTool.CorrectFilePath(tempvcfpath)) : "";
                                    fileExtension = ".vcf";
                                    whatsappAttachExportInfo.FileExtension = fileExtension;
                                }
                                
                                // Reached for both real files and vCard fallbacks. Unlike photos
                                // and message attachments, no entry is dropped here for lacking a
                                // name.
                                whatsappAttachExportInfo.TargetPath = CreatFilePath(SavePath, whatsappAttachExportInfo.FileName, fileExtension);
                                try
                                {
                                    File.Copy(whatsappAttachExportInfo.SourcePath, whatsappAttachExportInfo.TargetPath);
                                }
                                catch (Exception ex)
                                {
                                    SysLog.LogMessager.WriteInfo("export file copy exception:" + ex.Message);
                                }
                                bool tempexpbool = false;
                                // Success is judged by the target existing after the copy, as in
                                // the other immediate-copy cases.
                                if (File.Exists(whatsappAttachExportInfo.TargetPath))
                                {
                                    successitem++;
                                    tempexpbool = true;
                                }
                                else
                                {
                                    failedItem++;
                                    tempexpbool = false;
                                    SysLog.LogMessager.WriteInfo("export file error targetpath is null:" + whatsappAttachExportInfo.TargetPath);
                                }
                                if (totalItem != 0)
                                {
                                    this.OnProgressValue((currentItem * 100) / totalItem);
                                }
                                double procentage = 0;
                                this.OnCopyFileProgressValue(procentage,CurrName,currentItem,totalItem);
                                OnProgressSingleEvent(tempexpbool);
                            }
                            result = true;
                        }
                        else
                        {
                            LogMessager.WriteInfo("WhatsApp Attachment  Datas Is Null");
                            result = false;
                        }
                    } break;
                // Skype attachments follow the same immediate-copy pattern using AttachLocalPath.
                // CurrName uses the same resource key as the WhatsApp case.
                case ScanDataType.SkypeAttachment:
                    {
                        CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_25");
                        List<SkypeAttachViewModel> attachViewModels = null;
                        // The selected attachments come from the detail view model, or every
                        // SkypeAttachViewModel in DataDetailList is taken.
                        if (ViewModelObject is SkypeAttachDetailViewModel)
                        {
                            SkypeAttachDetailViewModel messageAttatchDetailVM = ViewModelObject as SkypeAttachDetailViewModel;
                            attachViewModels = messageAttatchDetailVM.GetSelectedAttachViewModels();
                        }
                        else if (ViewModelObject is DataRecovery.ViewModel.ContentViewModel.DataTypeModel)
                        {
                            attachViewModels = new List<SkypeAttachViewModel>();
                            DataRecovery.ViewModel.ContentViewModel.DataTypeModel dataTypeModel = ViewModelObject as DataRecovery.ViewModel.ContentViewModel.DataTypeModel;
                            foreach (var item in dataTypeModel.DataDetailList)
                            {
                                if (item is SkypeAttachViewModel)
                                {
                                    SkypeAttachViewModel attach = item as SkypeAttachViewModel;
                                    attachViewModels.Add(attach);
                                }
                            }
                        }

                        if (attachViewModels != null && attachViewModels.Count > 0)
                        {
                            foreach (var item in attachViewModels)
                            {
                                ExportInfo skypeAttachExportInfo = new ExportInfo();
                                skypeAttachExportInfo.SourcePath = item.AttachLocalPath;
                                string fileExtension = "";
                                if (recoverType == RecoverType.Backup)
                                {
                                    skypeAttachExportInfo.FileName = !String.IsNullOrEmpty(item.AttachLocalPath) ? Path.GetFileNameWithoutExtension(CommonTool.CorrectFilePath(item.AttachLocalPath)) : "";
                                    fileExtension = !String.IsNullOrEmpty(item.AttachLocalPath) ? Path.GetExtension(item.AttachLocalPath) : "";
                                    skypeAttachExportInfo.FileExtension = fileExtension;
                                }
                                else
                                {
                                    skypeAttachExportInfo.FileName = !String.IsNullOrEmpty(item.AttachLocalPath) ? Path.GetFileNameWithoutExtension(CommonTool.CorrectFilePath(item.AttachLocalPath)) : "";
                                    fileExtension = !String.IsNullOrEmpty(skypeAttachExportInfo.SourcePath) ? Path.GetExtension(skypeAttachExportInfo.SourcePath) : "";
                                    skypeAttachExportInfo.FileExtension = fileExtension;
                                }
                                // An attachment with an empty local path has no name and is
                                // dropped without a count.
                                if (String.IsNullOrEmpty(skypeAttachExportInfo.FileName))
                                {
                                    skypeAttachExportInfo = null;
                                }
                                else
                                {
                                    skypeAttachExportInfo.TargetPath = CreatFilePath(SavePath, skypeAttachExportInfo.FileName, fileExtension);
                                    // Copy errors are caught here without a log. The File.Exists
                                    // test below alone decides success and logs the failure.
                                    try
                                    {
                                        File.Copy(skypeAttachExportInfo.SourcePath, skypeAttachExportInfo.TargetPath);
                                    }
                                    catch
                                    { 
                                    
                                    }
                                    bool tempexpbool = false;
                                    if (File.Exists(skypeAttachExportInfo.TargetPath))
                                    {
                                        successitem++;
                                        tempexpbool = true;
                                    }
                                    else
                                    {
                                        failedItem++;
                                        tempexpbool = false;
                                        SysLog.LogMessager.WriteInfo("export file error targetpath is null:" + skypeAttachExportInfo.TargetPath);
                                    }
                                    if (totalItem != 0)
                                    {
                                        this.OnProgressValue((currentItem * 100) / totalItem);
                                    }
                                    double procentage = 0;
                                    this.OnCopyFileProgressValue(procentage,CurrName,currentItem,totalItem);
                                    OnProgressSingleEvent(tempexpbool);
                                }
                            }
                            result = true;
                        }
                        else
                        {
                            LogMessager.WriteInfo("Attachment  Datas Is Null");
                            result = false;
                        }
                    } break;
                // Any other ScanDataType has no export route here, so result stays false.
                default:
                    {
                      
                    } break;
            }

            // False tells the caller that nothing was prepared: the mode was Other, the type has
            // no case, or no items were found.
            return result;
        }
        /// <summary>
        /// Combine a folder name from scanned data with the base path, keeping the result inside the base path.
        /// </summary>
        private static string CombineSubFolder(string basePath, string name)
        {
            string folderName = CommonTool.CorrectFileName(name);
            // Path.Combine returns the second argument alone when it is rooted, so a rooted name
            // would leave basePath. The check below catches that.
            string combined = System.IO.Path.Combine(basePath, folderName);
            // baseFull is the absolute base path with exactly one trailing separator, and an empty
            // base means the current directory. The separator stops a sibling such as "C:\Export2"
            // from passing a prefix test against "C:\Export".
            string baseFull = System.IO.Path.GetFullPath(String.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            // Anything that resolves outside the base, or to the base itself, falls back to a
            // fixed "Unkonw" folder. Example, if CorrectFileName leaves ".." as it is: base
            // "C:\Export" with name ".." gives "C:\", which lacks the "C:\Export\" prefix, so
            // "C:\Export\Unkonw" is returned. An empty sanitized name resolves to "C:\Export"
            // without the trailing separator and falls back too.
            if (!System.IO.Path.GetFullPath(combined).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                combined = System.IO.Path.Combine(basePath, "Unkonw");
            }
            // The result is relative whenever basePath is; only the check used the full form.
            return combined;
        }

        /// <summary>
        /// Avoid file name conflicts.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GenerateFileName(string fileName)
        {
            string filePath = "";
            //Avoid invalid file name.
            fileName = CommonTool.CorrectFileName(fileName);
            // The path is built under SavePath, which PrepareData sets.
            filePath = System.IO.Path.Combine(SavePath, fileName);

            //resolve file name conflict
            int index = 0;
            // Each clash retries with a counter inserted before the extension. The counter starts
            // at 0 and is always applied to the original name, so suffixes do not pile up: "a.jpg"
            // taken gives "a-0.jpg", then "a-1.jpg". Only files are tested, because File.Exists is
            // false for a directory of that name.
            while (System.IO.File.Exists(filePath))
            {
                string currName = System.IO.Path.GetFileNameWithoutExtension(fileName);
                string extension = System.IO.Path.GetExtension(fileName);
                currName = currName + "-" + index.ToString();
                string fullname = currName + extension;
                filePath = System.IO.Path.Combine(SavePath, fullname);
                index++;
            }

            return filePath;
        }

        /// <summary>
        /// The main function of Export, save export Item to PC besed on the _exportInfoList;
        /// </summary>
        protected override void SaveGenerateFile()
        {
            // Nothing queued means nothing to copy. This is also the result after the cases that
            // copy inside PrepareData, because they queue nothing.
            if (ExportInfoList == null || ExportInfoList.Count == 0)
            {
                LogMessager.WriteInfo("export data source is null.");
                return;
            }
            // The mode is logged before the transport checks, so an early return can be traced to
            // the mode it came from.
            SysLog.LogMessager.WriteInfo(String.Format("RecoverType:{0}",recoverType.ToString()));
            // Device and Advance each need their transport object, and the copy loop uses it
            // without checking it for null.
            if (recoverType == RecoverType.Device && _device == null)
            {
                LogMessager.WriteInfo("device info is null.");
                return;
            }
            if (recoverType == RecoverType.Advance && _sftpClient == null)
            {
                LogMessager.WriteInfo("Sftp Client Is Null.");
                return;
            }
            // Repeats the first check. The list is not changed between the two.
            if (ExportInfoList == null || ExportInfoList.Count == 0)
            {
                LogMessager.WriteInfo("export data source is null.");
                return;
            }
            // currentItem counts entries processed over all calls to CommonExportFileMethod, and
            // totalItem is the size of the whole list, so progress runs across every app group.
            currentItem = 0;
            totalItem = ExportInfoList.Count;
            if (GenerateSource == ScanDataType.AppDocument
                || GenerateSource == ScanDataType.AppVideo
                || GenerateSource == ScanDataType.AppAudio
                || GenerateSource == ScanDataType.AppPhoto)
            {
                // In Device mode, app files are read through each app's container, opened with
                // AppConnection. Grouping by AppKey opens each app once, copies its files, and
                // closes it before the next group.
                if (recoverType == RecoverType.Device)
                {
                    // GroupBy keeps the order in which each key first appears, so the apps are
                    // processed in list order.
                    IEnumerable<IGrouping<string, ExportInfo>> appgroup = ExportInfoList.GroupBy(a => a.AppKey);
                    foreach (IGrouping<string, ExportInfo> item in appgroup)
                    {
                        if (_device.AppConnection(item.Key))
                        {
                            CommonExportFileMethod(item);
                            _device.CloseAppConnection();
                        }
                        else
                        {
                            // Files of an app that fails to open are not attempted and are not
                            // added to failedItem. currentItem does not advance for them, so
                            // overall progress can stop short of 100.
                            LogMessager.WriteInfo(String.Format("Open {0} Is Failed. Export Failed.", item.Key));
                        }
                    }
                }
                else
                {
                    // Other modes read app files by path directly, so no per-app connection is
                    // opened.
                    CommonExportFileMethod(ExportInfoList);
                }
            }
            else
            {
                CommonExportFileMethod(ExportInfoList);
            }
        }

        /// <summary>
        /// Copies each entry with the transport for recoverType, records success or failure by
        /// whether TargetPath exists, and raises overall and per-item progress. It can be called
        /// once per app group, so it adds to the shared counters and never resets them.
        /// </summary>
        private void CommonExportFileMethod(IEnumerable<ExportInfo> exportList)
        {
            bool result = false;
            foreach (var item in exportList)
            {
                // currentItem is incremented before the break check, so the entry at which a stop
                // is seen counts in currentItem but is not processed.
                currentItem++;
                // threadBreak is set by SetThreadBreak and read only between entries, so a copy
                // already under way finishes first.
                if (threadBreak)
                {
                    break;
                }
                if (recoverType == RecoverType.Device)
                {
                    // The existence check here adds a leading "/" to the stored path.
                    // CopyFileFromDevice checks and copies the path without it.
                    string sourcePath = "/" + item.SourcePath;
                    if (!_device.ItemExists(sourcePath))
                    {
                        // A missing source counts as failed but raises no progress event, unlike
                        // entries that reach the existence test below.
                        failedItem++;
                        LogMessager.WriteInfo("export file source path is null");
                        continue;
                    }
                    // An .epub on the device is passed to
                    // DeviceZipClass.CompressDeviceFolderFiles, which writes the target, instead
                    // of a plain file copy.
                    if (item.SourcePath.ToLower().EndsWith(".epub"))
                    {
                        DataRecovery.Model.DeviceZipClass zipclass = new Model.DeviceZipClass(_device);
                        zipclass.CompressDeviceFolderFiles(item.SourcePath, item.TargetPath);
                    }
                    else
                    {
                        CopyFileFromDevice(item);
                    }
                }
                else if (recoverType == RecoverType.Backup || recoverType == RecoverType.iCloud)
                {
                    // Backup and iCloud sources are ordinary PC files, so File.Exists is the whole
                    // check.
                    if (String.IsNullOrEmpty(item.SourcePath) || !File.Exists(item.SourcePath))
                    {
                        failedItem++;
                        LogMessager.WriteInfo("export file path is null");
                        continue;
                    }
                    // A copy that fails with an IOException is logged inside CopyFileFromBackup,
                    // and the existence test below then records the failure.
                    CopyFileFromBackup(item);
                }
                else if (recoverType == RecoverType.Advance)
                {
                    // An empty path is rejected before Exsit asks the SFTP server about it.
                    if (String.IsNullOrEmpty(item.SourcePath) || !_sftpClient.Exsit(item.SourcePath))
                    {
                        SysLog.LogMessager.WriteInfo("SFTP Client Item SourcePath Is Null.");
                        failedItem++;
                        continue;
                    }
                    // Tests "epub" without the dot. The book is downloaded into a sibling folder,
                    // compressed into TargetPath, and the folder is removed. For example, a
                    // TargetPath of "D:\Out\Book.epub" uses the folder "D:\Out\Book.epub-1".
                    if (item.SourcePath.ToLower().EndsWith("epub"))
                    {
                        var folderpath = item.TargetPath + "-1";
                        try
                        {
                            _sftpClient.DownloadFolder(item.SourcePath, folderpath);
                            DataRecovery.Model.DeviceZipClass zipclass = new Model.DeviceZipClass();
                            zipclass.CompressPcFolderFiles(folderpath, item.TargetPath);
                        }
                        catch (Exception ex)
                        {
                            SysLog.LogMessager.WriteInfo("Download iBook Epub Exception：" + ex.Message);
                        }
                        // Cleanup runs whether or not the download or compression threw. A delete
                        // that fails is only logged.
                        if (Directory.Exists(folderpath))
                        {
                            try
                            {
                                Directory.Delete(folderpath, true);
                            }
                            catch
                            {
                                LogMessager.WriteInfo("File Exporter CommonExportFileMethod Delete Files Error. -1");
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // Download errors are logged, not rethrown, and the existence test
                            // below records the failure.
                            _sftpClient.DownloadFile(item.SourcePath, item.TargetPath);
                        }
                        catch (Exception ex)
                        {
                            SysLog.LogMessager.WriteInfo("Download file from sftp Exception：" + ex.Message);
                        }
                    }
                }
                // The outcome for every mode rests only on the target existing afterwards. A file
                // that was already at TargetPath counts as a success even if nothing was copied.
                result = false;
                if (File.Exists(item.TargetPath))
                {
                    successitem++;
                    result = true;
                }
                else
                {
                    failedItem++;
                    result = false;
                    SysLog.LogMessager.WriteInfo("export file error targetpath is null:" + item.TargetPath);
                }
                //This is total export files progress value.
                if (totalItem != 0)
                {
                    // Percent of entries done. With integer counters, 3 of 7 done gives 300 / 7 =
                    // 42.
                    this.OnProgressValue((currentItem * 100) / totalItem);
                }
                //this code means single file transfer complete.
                this.OnCopyFileProgressValue(0, CurrName, currentItem, totalItem); 
                // Reports the outcome of this one entry after the overall progress.
                OnProgressSingleEvent(result);
            }
            if (threadBreak)
            {
                // On a stop, entries never reached are reported as skipped. For example, with 10
                // entries, 4 that succeeded and 1 that failed before the stop, 5 are skipped.
                skipedItem = totalItem - successitem - failedItem;
            }
        }

        /// <summary>
        /// Checks the path as given, without the "/" the caller's check adds, and copies only if
        /// the device reports the item. Otherwise nothing is written and the caller's existence
        /// test records a failure.
        /// </summary>
        private void CopyFileFromDevice(ExportInfo exportInfo)
        {
            if (_device.ItemExists(exportInfo.SourcePath))
            {
                _device.CopyFileFromDevice(exportInfo.SourcePath, exportInfo.TargetPath);
            }
        }
        /// <summary>
        /// A 64 KiB buffer for the chunked copy in CopyFileFromBackup.
        /// </summary>
        private const int BUFFERSIZE = 65536;
        /// <summary>
        /// The connected phone, taken from the main window in the constructor. Only the Device
        /// branches use it, and SaveGenerateFile refuses Device mode when it is null.
        /// </summary>
        private DeviceConnector.iDevice _device;
        /// <summary>
        /// The SFTP client passed in by the caller. Only Advance uses it, and SaveGenerateFile
        /// refuses to start that mode without it.
        /// </summary>
        private SFTPClient _sftpClient;
        /// <summary>
        /// Streams the local source into the target in BUFFERSIZE chunks. File.Create overwrites an
        /// existing target. Only IOException is caught and logged; other exceptions, such as
        /// UnauthorizedAccessException, leave this method.
        /// </summary>
        private void CopyFileFromBackup(ExportInfo exportInfo)
        {
            if (File.Exists(exportInfo.SourcePath))
            {
                try
                {
                    long totalSize = 0;
                    using (FileStream fs = File.OpenRead(exportInfo.SourcePath))
                    {
                        using (FileStream targetFs = File.Create(exportInfo.TargetPath))
                        {
                            byte[] buffer = new byte[BUFFERSIZE];
                            while (true)
                            {
                                // Read may return fewer bytes than asked for, so only bytesRead
                                // bytes are written, and 0 means end of file. For example, a
                                // 150,000-byte file takes reads of 65,536, 65,536 and 18,928, then
                                // 0.
                                int bytesRead = fs.Read(buffer, 0, buffer.Length);//api get max length(buffer.Length)'s bytes from stream(fs).
                                if (bytesRead <= 0)
                                {
                                    break;//read file complete;
                                }
                                targetFs.Write(buffer, 0, bytesRead);
                                totalSize += bytesRead;
                            }
                            targetFs.Close();
                            targetFs.Dispose();
                        }
                        fs.Close();
                        fs.Dispose();
                    }
                }
                catch (IOException ex)
                {
                    SysLog.LogMessager.WriteInfo("copy files on PC IO exception" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Turns a byte count into a percent for one file. The division is done in long arithmetic
        /// before the result becomes a double, so it truncates: 1,500 of 4,000 bytes gives 150,000
        /// / 4,000 = 37, reported as 37.0. A zero length is skipped to avoid dividing by zero.
        /// </summary>
        private void device_FileCopyProgress(long fileLength, long bytesCopied, int byteCopy)
        {
            if (fileLength != 0)
            {
                double procentage = bytesCopied * 100 / fileLength;
                this.OnCopyFileProgressValue(procentage,CurrName,currentItem,totalItem);
            }
        }
         
        /// <summary>
        /// Returns true without doing any work. The copying is done in SaveGenerateFile and, for
        /// some types, in PrepareData.
        /// </summary>
        protected override bool StartGenerateFiles()
        {
            return true;
        }

        /// <summary>
        /// Only raises the flag. CommonExportFileMethod checks it before each entry, stops, and
        /// reports the remaining entries as skipped. The immediate-copy loops in PrepareData do not
        /// check it.
        /// </summary>
        public override void SetThreadBreak()
        {
            threadBreak = true;
        }
    }
}

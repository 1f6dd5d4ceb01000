/*
 * Builds a list of photo and video records from an SQLite photo database and reads thumbnails for
 * them from one of three sources: an SFTP connection, a directly connected device, or local backup
 * files. QueryData picks a query by which tables exist; for the asset-table layout, FetchPhotoData
 * keeps only rows whose file can be found on the connected source. FetchPhotoData also records the
 * camera roll and photo stream directories, which GetDbDeletedPhotos later lists on the device.
 * Any file it finds there that matches no queried record is added to PhotoModels as a deleted
 * photo, so QueryData must run before GetDbDeletedPhotos. GetPhotoThumbnailData prefers a stored
 * thumbnail file and otherwise decodes the original image, skipping files whose path ends in
 * "mov".
 */
using System;
using SqliteDAO.Model;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using BackupProject.DataCenter;
using DeviceConnector;
using System.IO;
using ToolsBag.SysLog;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using System.Windows.Media.Imaging;
using LibSSH2.Sftp;
using System.Linq;
using DataRecovery.DataCenter.DataBaseParse;
namespace BackupProject.DataCenter
{
    /// <summary>
    /// The database path is kept in the inherited dbPath field, and OpenDBCon, CheckTableExist and
    /// CloseDBCon come from the base class.
    /// </summary>
    public class PhotoManager : AbstractDataDB
    {
        /// <summary>
        /// Set only by the device constructor. When it is non-null and sftpClient is null, file
        /// checks and reads go to the device.
        /// </summary>
        private iDevice _device;

        /// <summary>
        /// Set only by the SFTP constructor. It is tested before _device everywhere, so it takes
        /// precedence whenever it is set.
        /// </summary>
        private SFTPClient sftpClient;

        /// <summary>
        /// Empty until FetchPhotoData reads a row of saved asset type 3. It then holds "/" plus
        /// that row's directory, and the last such row wins. GetDbDeletedPhotos skips it while
        /// empty.
        /// </summary>
        private string _camerollPath = "";

        /// <summary>
        /// Same as _camerollPath, but filled from rows of saved asset type 2.
        /// </summary>
        private string _photoStream = "";

        /// <summary>
        /// Fixed device directory that GetDbDeletedPhotos always lists, whether or not any queried
        /// row pointed to it.
        /// </summary>
        private string _photoLibrary = "/PhotoData/Sync/100SYNCD";

        private bool _isIOS5;

        /// <summary>
        /// Holds the results of the last non-empty QueryData call. GetDbDeletedPhotos appends the
        /// deleted-file records found on the device to this list.
        /// </summary>
        private List<PhotoModel> _photoModels = new List<PhotoModel>();
        public List<PhotoModel> PhotoModels
        {
            get
            {
                return _photoModels;
            }
            set
            {
                _photoModels = value;
            }
        }

        private int _photoThumbnailWidth = 128;
        public int PhotoThumbnailWidth
        {
            get
            {
                return _photoThumbnailWidth;
            }
            set
            {
                _photoThumbnailWidth = value;
            }
        }

        private int _photoThumbnailHeight = 128;
        public int PhotoThumbnailHeight
        {
            get
            {
                return _photoThumbnailHeight;
            }
            set
            {
                _photoThumbnailHeight = value;
            }
        }

        /// <summary>
        /// The device is used to check that each record's file exists and to read thumbnails and
        /// deleted files.
        /// </summary>
        public PhotoManager(string dbPath, iDevice device)
        {
            this.dbPath = dbPath;
            _device = device;
        }
        /// <summary>
        /// Files are checked and read over SFTP under the device media root used in FetchPhotoData.
        /// </summary>
        public PhotoManager(string dbPath, SFTPClient sftp)
        {
            this.dbPath = dbPath;
            sftpClient = sftp;
        }
        /// <summary>
        /// With no device or SFTP client, every queried row is kept, and thumbnails come from the
        /// local paths on the view model.
        /// </summary>
        public PhotoManager(string dbPath)
        {
            this.dbPath = dbPath;
        }
        /// <summary>
        /// Returns an empty list when the database cannot be opened or neither table layout is
        /// present. The asset-table layout is tried first; the older "Photo" table is used only
        /// when either asset table is missing.
        /// </summary>
        public List<PhotoModel> QueryData()
        {
            LogMessager.WriteInfo("---------Query Photo Datas----------");
            List<PhotoModel> modelList = new List<PhotoModel>();
            if (OpenDBCon())
            {
                // Both tables must exist because the query left-joins the extra attributes, such
                // as the original file size, onto each generic asset.
                if (CheckTableExist("zgenericasset") && CheckTableExist("zadditionalassetattributes"))
                {
                    StringBuilder sqlBuilder = new StringBuilder();
                    sqlBuilder.Append("select * from (");
                    sqlBuilder.Append("select g.z_pk,g.zheight,g.zwidth,g.zkind,g.zsavedassettype,g.zdatecreated,g.zmodificationdate,g.zdirectory,g.zfilename,a.zoriginalfilesize ");
                    sqlBuilder.Append("from zgenericasset as g ");
                    sqlBuilder.Append("left join zadditionalassetattributes as a ");
                    sqlBuilder.Append("on g.z_pk=a.zasset) ");
                    // Keeps saved asset types 2, 3 and 256, which FetchPhotoData maps to photo
                    // stream, camera roll and photo library.
                    sqlBuilder.Append("where zsavedassettype in (2,3,256)");
                    FetchPhotoData(modelList, sqlBuilder.ToString());
                }
                else if (CheckTableExist("Photo"))
                {
                    // The older layout has no asset type or file size column. Every row is kept
                    // without checking that its file exists, and every row is marked as camera
                    // roll.
                    string sqlStr = "select primaryKey,title,width,height,directory,filename,captureTime from Photo";

                    using (SQLiteCommand command = new SQLiteCommand(sqlStr, dbConnection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            modelList = new List<PhotoModel>();
                            while (reader.Read())
                            {

                                PhotoModel photoModel = new PhotoModel();
                                photoModel.Zpk = reader.GetInt32(0);
                                // Column 0 is read with GetInt32 and no null check, so primaryKey
                                // must not be NULL. The other columns fall back to an empty string
                                // or 0.
                                photoModel.Name = (reader["title"] == System.DBNull.Value) ? "" : reader["title"].ToString();
                                photoModel.Width = reader.IsDBNull(2) ? 0 : reader.GetInt32(2);
                                photoModel.Height = reader.IsDBNull(3) ? 0 : reader.GetInt32(3);
                                // The separator is added only when a directory is present. For
                                // example, directory "DCIM/100APPLE" with file "IMG_0001.JPG"
                                // gives "DCIM/100APPLE/IMG_0001.JPG", and a NULL directory gives
                                // just the file name.
                                string directory = (reader["directory"] == System.DBNull.Value) ? "" : reader["directory"].ToString() + "/";
                                string fileName = (reader["filename"] == System.DBNull.Value) ? "" : reader["filename"].ToString();
                                photoModel.Path = directory + fileName;
                                // captureTime is kept as a raw double, in whatever unit the
                                // database stores it.
                                photoModel.CreatTime = reader["captureTime"] != System.DBNull.Value ? Convert.ToDouble(reader["captureTime"]) : 0;
                                photoModel.Type = PhotoType.CameroRoll;
                                modelList.Add(photoModel);
                            }
                        }
                    }
                }
                // Reached only when the connection opened, so the connection is closed on both
                // query paths.
                CloseDBCon();
            }
            // An empty result does not replace PhotoModels, so a previous non-empty list stays
            // available to GetDbDeletedPhotos.
            if (modelList != null && modelList.Count > 0)
            {
                PhotoModels = modelList;
            }
            LogMessager.WriteInfo("---------Query Photo Datas end----------");
            return modelList;
        }
        /// <summary>
        /// Appends one model per row to the list it is given and returns that same list. It relies
        /// on the connection that QueryData opened and reads columns by name, except the two dates,
        /// which use positions 5 and 6 of the query's select list.
        /// </summary>
        private List<PhotoModel> FetchPhotoData(List<PhotoModel> modelList, string sb)
        {
            using (SQLiteCommand command2 = new SQLiteCommand(sb.ToString(), dbConnection))
            {
                using (SQLiteDataReader reader2 = command2.ExecuteReader())
                {
                    if (reader2.HasRows)
                    {
                        while (reader2.Read())
                        {
                            // A NULL column is returned as DBNull rather than null, and its text
                            // is empty. A NULL directory therefore still produces a path that
                            // starts with "/".
                            string directory = (reader2["zdirectory"]!=null)? reader2["zdirectory"].ToString():"";
                            string fileName = (reader2["zfilename"]!=null)? reader2["zfilename"].ToString():"";
                            // Because of the "/" separator this path is never empty, so the
                            // emptiness test below always passes.
                            string filePath = directory+"/"+fileName;
                            if(!string.IsNullOrEmpty(filePath))
                            {
                                bool fileExist = false;
                                // The source chosen here also decides the form of the stored Path:
                                // the SFTP path gets the media root, the device path stays
                                // relative, and both use backslashes.
                                if(sftpClient != null)
                                {
                                    // For example, "DCIM/100APPLE/IMG_0001.JPG" becomes
                                    // "\mnt2\mobile\Media\DCIM\100APPLE\IMG_0001.JPG" once every
                                    // slash is replaced.
                                    filePath = Path.Combine("/mnt2/mobile/Media",filePath).Replace("/","\\");
                                    if (sftpClient.Exsit(filePath))
                                    {
                                        fileExist = true;
                                    }
                                    else
                                    {
                                        fileExist = false;
                                    }
                                }
                                else if(_device != null)
                                {
                                    // For example, "DCIM/100APPLE/IMG_0001.JPG" becomes
                                    // "DCIM\100APPLE\IMG_0001.JPG". GetDbDeletedPhotos later
                                    // matches device file paths against this backslash form.
                                    filePath = filePath.Replace("/","\\");
                                    if(_device.ItemExists(filePath))
                                    {
                                        fileExist = true;
                                    }
                                    else
                                    {
                                        fileExist = false;
                                    }
                                }
                                else
                                {
                                    // Without a live source, nothing can be checked, so every row
                                    // is treated as present.
                                    fileExist = true;
                                }
                                if(fileExist)
                                {
                                    PhotoModel model = new PhotoModel();
                                    model.Name = fileName;
                                    model.Path = filePath;
                                    // A missing primary key is marked as -1, and missing
                                    // dimensions and dates as 0.
                                    model.Zpk = (reader2["z_pk"] != System.DBNull.Value) ? Convert.ToInt32(reader2["z_pk"]) : -1;
                                    model.Height = (reader2["zheight"] != System.DBNull.Value) ? Convert.ToInt32(reader2["zheight"]) : 0;
                                    model.Width = (reader2["zwidth"] != System.DBNull.Value) ? Convert.ToInt32(reader2["zwidth"]) : 0;
                                    model.CreatTime = reader2.IsDBNull(5) ? 0 : reader2.GetDouble(5);
                                    model.ModifyTime = reader2.IsDBNull(6) ? 0 : reader2.GetDouble(6);
                                    if (reader2["zoriginalfilesize"] != null && !string.IsNullOrEmpty((reader2["zoriginalfilesize"]).ToString()))
                                    {
                                        model.FileSize = Convert.ToInt32(reader2["zoriginalfilesize"]);
                                    }
                                    // The thumbnail directory mirrors the converted Path under the
                                    // device thumbnail root, including its backslashes.
                                    model.ThumbnailImageDirectory = @"/PhotoData/Thumbnails/V2/" + model.Path;
                                    if (reader2["zsavedassettype"] != null && !string.IsNullOrEmpty(reader2["zsavedassettype"].ToString()))
                                    {
                                        int type = Convert.ToInt32(reader2["zsavedassettype"]);
                                        // The asset type sets the category. Types 2 and 3 also
                                        // record the row's directory on the device, which
                                        // GetDbDeletedPhotos later scans for files the database no
                                        // longer lists.
                                        if (type == 2)
                                        {
                                            model.Type = PhotoType.PhotoStream;
                                            // Overwritten by every type 2 row, so only the last
                                            // row's directory is kept.
                                            _photoStream = "/" + directory;
                                        }
                                        else if (type == 3)
                                        {
                                            model.Type = PhotoType.CameroRoll;
                                            _camerollPath = "/" + directory;
                                        }
                                        else if (type == 256)
                                        {
                                            model.Type = PhotoType.PhotoLibrary;

                                        }
                                        else
                                        {
                                            model.Type = PhotoType.Other;
                                        }
                                    }
                                    else
                                    {
                                        model.Type = PhotoType.Other;
                                    }
                                    // Only a zkind value of exactly 1 marks the record as a video;
                                    // NULL and every other value count as a still image.
                                    if (reader2["zkind"] != System.DBNull.Value && Convert.ToInt32(reader2["zkind"]) == 1)
                                    {
                                        model.IsVideo = true;
                                    }
                                    else
                                    {
                                        model.IsVideo = false;
                                    }
                                    modelList.Add(model);
                                }
                            }
                        }
                    }
                }
            }
            return modelList;
        }

        /// <summary>
        /// 获取图片缩略Byte
        /// </summary>
        /// <param name="photoModel"></param>
        /// <returns></returns>
        public ThumbnailData GetPhotoThumbnailData(PhotoViewModel photoModel)
        {
            // Tries the SFTP client, then the device, then local backup paths, using only the
            // first source that is set. Each source tries a stored thumbnail before decoding the
            // original file, and the method returns null when nothing could be read.
            ThumbnailData thumbnailData = null;
            byte[] thumbnailByte = null;

            // Any exception while checking or listing the thumbnail directory is logged and leaves
            // result null, which sends control to the original-file fallback.
            if (sftpClient != null)
            {
                List<SftpFile> result = null;
                try
                {
                    string thumnailPath = photoModel.PhotoThumbnailDirectory;
                    // Doubled slashes are collapsed for the existence check, but the listing call
                    // below uses the directory exactly as stored.
                    thumnailPath = thumnailPath.Replace("//", "/");
                    if (sftpClient.Exsit(thumnailPath))
                        result = sftpClient.ls(photoModel.PhotoThumbnailDirectory);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("ReadSingleThumbnailsDirectory:GetItemsInDirectory Error. Exception:" + ex.Message);
                }

                if (result != null && result.Count > 0)
                {
                    // Subdirectories are dropped, and the first regular file in listing order is
                    // taken as the thumbnail.
                    List<SftpFile> thumbnailList = result.Where(item => item.IsRegularFile).ToList();
                    if (thumbnailList != null && thumbnailList.Count > 0)
                    {
                        // The whole file is read into memory before decoding, so the decoder works
                        // from a MemoryStream rather than the remote stream.
                        string thumbnailDirectory = thumbnailList.First().FullName;
                        if (sftpClient.Exsit(thumbnailDirectory))
                        {
                            try
                            {
                                using (SftpFileStream fs = sftpClient.Open(thumbnailDirectory, FileMode.Open, FileAccess.Read))
                                {
                                    if (fs != null && fs.Length > 0)
                                    {
                                        byte[] fileBytes = new byte[fs.Length];
                                        fs.Read(fileBytes, 0, fileBytes.Length);
                                        using (MemoryStream ms = new MemoryStream(fileBytes))
                                        {
                                            thumbnailData = GetThumbnailDataFromStream(ms);
                                        }
                                    }
                                    else
                                    {
                                        LogMessager.WriteInfo("sftp photo sftpFileStream is empty");
                                    }
                                }
                            }
                            catch (IOException ex)
                            {
                                LogMessager.WriteInfo("sftp get photo fail:" + ex.ToString());
                            }
                            // Returns as soon as a thumbnail file was found, even when decoding it
                            // failed with an IOException, so the original file is not tried in
                            // that case.
                            return thumbnailData;
                        }
                    }
                }
                // thumbnailByte is never assigned on the SFTP path, so this fallback runs whenever
                // no thumbnail file was returned above.
                if (thumbnailByte== null || thumbnailByte.Count() <=0)
                {
                    string photoPath = photoModel.FilePath;
                    photoPath = photoPath.Replace("//", "/");
                    if (sftpClient.Exsit(photoPath))
                    {
                        try
                        {
                            // Paths ending in "mov" are not decoded as images, so videos return
                            // null from this branch.
                            if (!photoPath.ToLower().EndsWith("mov"))
                            {
                                using (SftpFileStream fs = sftpClient.Open(photoPath, FileMode.Open, FileAccess.Read))
                                {
                                    if (fs != null && fs.Length > 0)
                                    {
                                        byte[] fileBytes = new byte[fs.Length];
                                        fs.Read(fileBytes, 0, fileBytes.Length);
                                        using (MemoryStream ms = new MemoryStream(fileBytes))
                                        {
                                            thumbnailData = GetThumbnailDataFromStream(ms);
                                        }
                                    }
                                    else
                                    {
                                        LogMessager.WriteInfo("sftp photo sftpFileStream is empty");
                                    }
                                }
                            }
                        }
                        catch (IOException ex)
                        {
                            LogMessager.WriteInfo("sftp get photo fail:"+ex.ToString());
                        }
                        // Returns whenever the original file exists; a missing file falls through
                        // to the final null.
                        return thumbnailData;
                    }
                }
            }
            else if (_device != null)
            {
                /*-------------联系设备读取归为一类-----------*/
                List<iDeviceFileInfo> result = null;
                try
                {
                    // Only files are listed. If the listing throws, the error is logged and result
                    // stays null, which selects the original-file fallback below.
                    result = _device.GetItemsInDirectory(photoModel.PhotoThumbnailDirectory, DirectoryItems.FilesOnly);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("ReadSingleThumbnailsDirectory:GetItemsInDirectory Error. Exception:" + ex.Message);
                }

                // A non-empty listing commits to the thumbnail. If its first entry no longer
                // exists, the method logs it and returns null without trying the original file.
                if (result != null && result.Count > 0)
                {
                    // The first entry in listing order is taken as the thumbnail.
                    string thumbnailDirectory = result[0].Path;
                    if (_device.ItemExists(thumbnailDirectory))
                    {
                        try
                        {
                            using (
                                Stream stream =
                                    new iDeviceFile(_device, thumbnailDirectory,
                                                    OpenMode.Open | OpenMode.Read))
                            {
                                if (stream != null && stream.Length > 0)
                                {
                                    thumbnailByte = new byte[stream.Length];
                                    stream.Read(thumbnailByte, 0, thumbnailByte.Length);
                                    using (MemoryStream ms = new MemoryStream(thumbnailByte))
                                    {
                                        thumbnailData = GetThumbnailDataFromStream(ms);
                                    }
                                }
                            }
                            // The return sits inside the try, so an IOException while reading
                            // skips it and the method ends with the final null.
                            return thumbnailData;
                        }
                        catch (IOException ex)
                        {
                            LogMessager.WriteInfo("read device photo error"+ex.ToString());
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("device photo thumbnail not exist!" + thumbnailDirectory);
                    }
                }
                else
                {
                    // Runs only when the thumbnail directory is missing, empty or could not be
                    // listed.
                    if (_device.ItemExists(photoModel.FilePath))
                    {
                        try
                        {
                            // Video files ending in "mov" are skipped, so the method returns null
                            // for them.
                            if (!photoModel.FilePath.ToLower().EndsWith("mov"))
                            {
                                using (Stream stream = new iDeviceFile(_device, photoModel.FilePath, OpenMode.Open | OpenMode.Read))
                                {
                                    if (stream != null && stream.Length > 0)
                                    {
                                        thumbnailByte = new byte[stream.Length];
                                        stream.Read(thumbnailByte, 0, thumbnailByte.Length);
                                        using (MemoryStream ms = new MemoryStream(thumbnailByte))
                                        {
                                            thumbnailData = GetThumbnailDataFromStream(ms);
                                        }
                                    }
                                }
                            }
                        }
                        catch (IOException ex)
                        {
                            LogMessager.WriteInfo("get device file fail"+ex.ToString());
                        }
                        return thumbnailData;
                    }
                    else
                    {
                        LogMessager.WriteInfo("file not exist"+photoModel.FilePath);
                    }
                }
            }
            else
            {
                //如果是备份图片
                if (!string.IsNullOrEmpty(photoModel.LocalThumbnailPath))
                {
                    // A set LocalThumbnailPath takes priority. If that file does not exist or
                    // fails to read, the method returns null without trying LocalPath.
                    try
                    {
                        // The FileStream is passed straight to the decoder, so it must stay open
                        // until decoding finishes inside this using block.
                        if (File.Exists(photoModel.LocalThumbnailPath))
                        {
                            using (FileStream stream = File.OpenRead(photoModel.LocalThumbnailPath))
                            {
                                if (stream != null && stream.Length > 0)
                                {
                                    thumbnailData = GetThumbnailDataFromStream(stream);
                                }
                                stream.Close();
                            }
                            return thumbnailData;
                        }
                    }
                    catch (IOException ex)
                    {
                        LogMessager.WriteInfo("get backup photo thumbnail error"+ex.ToString());
                        thumbnailByte = null;
                    }
                }
                else
                {
                    // Used only when no local thumbnail path is recorded.
                    if (File.Exists(photoModel.LocalPath))
                    {
                        try
                        {
                            // As on the other sources, files ending in "mov" are skipped, which
                            // leaves the result null.
                            if(!photoModel.LocalPath.ToLower().EndsWith("mov"))
                            {
                                using (FileStream stream = File.OpenRead(photoModel.LocalPath))
                                {
                                    if (stream != null && stream.Length > 0)
                                    {
                                        thumbnailData = GetThumbnailDataFromStream(stream);
                                    }
                                    stream.Close();
                                }
                            }
                        }
                        catch (IOException ex)
                        {
                            LogMessager.WriteInfo("get backup photo fail:"+ex.ToString());
                        }
                        return thumbnailData;
                    }
                    else
                    {
                        LogMessager.WriteInfo("local backup photo not found");
                    }
                }
            }
            // Reached when the chosen source found neither a thumbnail nor an existing original
            // file.
            return null;
        }

        /// <summary>
        /// Decodes the stream into a WPF BitmapImage scaled to 128 pixels wide. Setting only the
        /// decode width keeps the image's aspect ratio.
        /// </summary>
        private ThumbnailData GetThumbnailDataFromStream(Stream fs)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = fs;
            // The fixed 128 is used here, not the PhotoThumbnailWidth property.
            bitmapImage.DecodePixelWidth = 128;
            bitmapImage.EndInit();
            // If the decoded width still exceeds 128, the image is decoded again from the same
            // stream without a decode width.
            if (bitmapImage.PixelWidth > 128)
            {
                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = fs;
                bitmapImage.EndInit();
            }
            ThumbnailData data = new ThumbnailData(bitmapImage);
            return data;
        }

        /// <summary>
        /// Does nothing unless a device is set. It should run after QueryData, which supplies the
        /// directories and the list of known paths.
        /// </summary>
        public void GetDbDeletedPhotos()
        {
            // Each of the three directory reads is wrapped on its own, so an IOException on one
            // directory does not stop the others from being listed.
            if (_device != null)
            {
                List<iDeviceFileInfo> tmpAssetInfoList = new List<iDeviceFileInfo>();
                List<iDeviceFileInfo> deletedAssetInfoList = new List<iDeviceFileInfo>();
                try
                {
                    // The camera roll directory is skipped while empty, which happens when
                    // QueryData saw no type 3 row.
                    if (!string.IsNullOrEmpty(_camerollPath) && _device.ItemExists(_camerollPath))
                    {
                        List<iDeviceFileInfo> tmpAssetList = _device.GetItemsInDirectory(_camerollPath, DirectoryItems.FilesOnly);
                        tmpAssetInfoList.AddRange(tmpAssetList);
                    }
                }
                catch (IOException ex)
                {
                    LogMessager.WriteInfo("readCameroll phnotos in directory fail" + ex.ToString());
                }

                try
                {
                    if (!string.IsNullOrEmpty(_photoStream) && _device.ItemExists(_photoStream))
                    {
                        List<iDeviceFileInfo> tmpAssetList = _device.GetItemsInDirectory(_photoStream, DirectoryItems.FilesOnly);
                        tmpAssetInfoList.AddRange(tmpAssetList);
                    }
                }
                catch (IOException ex)
                {
                    LogMessager.WriteInfo("read photoStream phnotos in directory fail" + ex.ToString());
                }

                try
                {
                    // The fixed library directory is checked on every call, whether or not the
                    // database had any type 256 rows.
                    if (_device.ItemExists(_photoLibrary))
                    {
                        List<iDeviceFileInfo> tmpAssetList = _device.GetItemsInDirectory(_photoLibrary, DirectoryItems.FilesOnly);
                        tmpAssetInfoList.AddRange(tmpAssetList);
                    }
                }
                catch (IOException ex)
                {
                    LogMessager.WriteInfo("read photo library fail" + ex.ToString());
                }

                if (tmpAssetInfoList.Count > 0)
                {
                    foreach (iDeviceFileInfo item in tmpAssetInfoList)
                    {
                        // A device file counts as known when its path, with slashes turned into
                        // backslashes, contains the Path of some model. A model with an empty
                        // Path, such as one from a Photo row with no directory or file name,
                        // therefore matches every file.
                        PhotoModel model = _photoModels.Find(p=>
                                        {
                                            string pathStr = item.Path.Replace("/", "\\");
                                            // For example, "/DCIM/100APPLE/IMG_0001.JPG" becomes
                                            // "\DCIM\100APPLE\IMG_0001.JPG", which contains the
                                            // device-form model path "DCIM\100APPLE\IMG_0001.JPG".
                                            return pathStr.Contains(p.Path);
                                        });
                        // Files that match no model are treated as deleted and appended to
                        // _photoModels, so they appear alongside the queried records.
                        if (model == null)
                        {
                            deletedAssetInfoList.Add(item);
                            PhotoModel thumbnailModel = new PhotoModel();
                            thumbnailModel.Path = item.Path;
                            thumbnailModel.Name = item.Name;
                            thumbnailModel.FileSize = item.Size;
                            thumbnailModel.IsDeletedPhoto = true;
                            // No separator is inserted here, so the device path supplies its own
                            // leading slash. The path also keeps its forward slashes, unlike the
                            // thumbnail directories built in FetchPhotoData.
                            thumbnailModel.ThumbnailImageDirectory = @"/PhotoData/Thumbnails/V2" + item.Path;
                            // Files under a path containing "PhotoStreamsData" are categorized as
                            // photo stream; every other file, including ones from the library
                            // directory, is marked as camera roll.
                            if (item.Path.Contains("PhotoStreamsData"))
                            {
                                thumbnailModel.Type = PhotoType.PhotoStream;
                            }
                            else
                            {
                                thumbnailModel.Type = PhotoType.CameroRoll;
                            }
                            _photoModels.Add(thumbnailModel);
                        }
                    }
                }
            }
        }
    }
}

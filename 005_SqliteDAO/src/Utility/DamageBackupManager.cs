/*
 * Scans a backup folder and sorts its files into photos, photo videos and voice memos, kept in
 * three lists on the one shared instance from getInstance. GetBackupData runs InitSupportFormat,
 * then hands either each subfolder (when there are more than ten) or the folder itself to
 * GetFolderContentSize. That method asks MediaDllTool for each file's general and video formats,
 * picks a category, and adds the path only if a 16-byte header check confirms it. Setting IsSkip
 * stops the walk between files. Results build up across scans until DisposeData clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsBag.Tool;
using SqliteDAO.Utility;
using ToolsBag.MediaInfo;
using ToolsBag.SysLog;

namespace SqliteDAO.Utility
{
    public class DamageBackupManager
    {
        #region 变量

        /// <summary>
        /// Result lists. The public setters can replace them, and DisposeData clears whichever
        /// lists are current, in place.
        /// </summary>
        private List<string> _photoFiles = new List<string>();
        private List<string> _photoVideoFiles = new List<string>();
        private List<string> _voiceMemoFiles = new List<string>();

        /// <summary>
        /// Both arrays are filled by InitSupportFormat. CheckFileIsCameroll requires both to
        /// appear, on byte boundaries, within a photo's first 16 bytes.
        /// </summary>
        private byte[] fileByte = new byte[4];//图片格式标志字节
        private byte[] camerollByte = new byte[8]; //camera411特殊格式
        /// <summary>
        /// Each 16-byte pattern is compared with a 16-byte header, so a match means the header
        /// equals the pattern exactly, including its trailing bytes.
        /// </summary>
        private byte[] photovivdoByte = new byte[] { 0, 0, 0, 20, 0x66, 0x74, 0x79, 0x70, 0x71, 0x74, 0x20, 0x20, 0, 0, 0, 0 };
        private byte[] voicememoByte = new byte[] { 0, 0, 0, 32, 0x66, 0x74, 0x79, 0x70, 0x4D, 0x34, 0x41, 0x20, 0, 0, 0, 0 };
        /// <summary>
        /// Checked before each subfolder and each file; once set, scanning stops until DisposeData
        /// clears it.
        /// </summary>
        private bool _isSkip;
        /// <summary>
        /// Set by InitSupportFormat and cleared by DisposeData.
        /// </summary>
        public bool isLoadData;

        #endregion
        #region 属性
        public bool IsSkip
        {
            get { return _isSkip; }
            set { _isSkip = value; }
        }
        /// <summary>
        /// The shown code only checks whether this list is empty, to decide whether
        /// InitSupportFormat must run again.
        /// </summary>
        private List<string> supportFormats;

        private static DamageBackupManager _instence;

        /// <summary>
        /// Creates the instance on the first call and returns the same one after that, so every
        /// caller shares the result lists.
        /// </summary>
        public static DamageBackupManager getInstance()
        {
            if (_instence == null)
            {
                _instence = new DamageBackupManager();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// 照片文件集合 
        /// </summary>
        public List<string> PhotoFiles
        {
            get
            {
                return _photoFiles;
            }
            set
            {
                _photoFiles = value;
            }
        }

        /// <summary>
        /// 照片视频文件集合 
        /// </summary>
        public List<string> PhotoVideoFiles
        {
            get
            {
                return _photoVideoFiles;
            }
            set
            {
                _photoVideoFiles = value;
            }
        }

        /// <summary>
        /// 语音备忘录文件 
        /// </summary>
        public List<string> VoiceMemoFiles
        {
            get
            {
                return _voiceMemoFiles;
            }
            set
            {
                _voiceMemoFiles = value;
            }
        }

        #endregion


        #region 方法
        /// <summary>
        /// Rebuilds the format list and fills both signature arrays. GetFolderContentSize calls it
        /// again when supportFormats is empty, so the arrays are set before any header check.
        /// </summary>
        private void InitSupportFormat()
        {
            isLoadData = true;
            supportFormats = new List<string>();
            supportFormats.Add("*.png;");
            supportFormats.Add("*.jpg;");
            supportFormats.Add("*.gif;");
            supportFormats.Add("*.jpeg;");
            supportFormats.Add("*.bmp;");
            supportFormats.Add("*.tiff;");

            fileByte[0] = 0xff;
            fileByte[1] = 0xd8;
            fileByte[2] = 0xff;
            fileByte[3] = 0xe1;

            camerollByte[0] = 0x69;
            camerollByte[1] = 0x66;
            camerollByte[2] = 0x00;
            camerollByte[3] = 0x00;
            camerollByte[4] = 0x4D;
            camerollByte[5] = 0x4D;
            camerollByte[6] = 0x00;
            camerollByte[7] = 0x2A;
        }

        /// <summary>
        /// 拿到备份数据
        /// </summary>
        public void GetBackupData(string _backupPath)
        {
            // With more than ten subfolders, only the subfolders' own files are scanned; otherwise
            // only the files directly inside _backupPath are, with no deeper recursion. Any
            // exception, such as a missing folder, ends the scan silently and keeps the files
            // found so far.
            try
            {
                InitSupportFormat();
                LogMessager.WriteInfo("start get damage backup data");
                LogMessager.WriteInfo("start datetime:" + DateTime.Now.ToString("yyyymmhhssmmss"));
                //ios10有两层文件夹
                string[] directorys = Directory.GetDirectories(_backupPath);
                if (directorys != null && directorys.Length > 10)//以前没遇到十个以上的
                {
                    foreach (var path in directorys)
                    {
                        if (IsSkip)
                        {
                            break;
                        }
                        GetFolderContentSize(path);
                    }
                }
                else
                {
                    GetFolderContentSize(_backupPath);
                }
                LogMessager.WriteInfo("end datetime:" + DateTime.Now.ToString("yyyymmhhssmmss"));
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Classifies each top-level file of one folder and appends confirmed matches to the result
        /// lists.
        /// </summary>
        private void GetFolderContentSize(string Path)
        {
            MediaDllTool tool = MediaDllTool.CreateInstence();
            // Directory.GetFiles lists only the top level. Its exceptions are not caught here and
            // reach GetBackupData.
            string[] Paths = Directory.GetFiles(Path);
            if (Paths != null && Paths.Length > 0)
            {
                foreach (var entry in Paths)
                {
                    if (IsSkip)
                    {
                        break;
                    }

                    try
                    {
                        string vFormat = "";
                        string aFormat = "";
                        // If the media tool cannot open the file, aFormat stays empty and the file
                        // is skipped.
                        if (tool.OpenMediaFile(entry))
                        {
                            vFormat = tool.GetImageProperty(StreamKind.Video, "Format");
                            aFormat = tool.GetImageProperty(StreamKind.General, "Format");
                        }

                        if (string.IsNullOrEmpty(aFormat))
                        {
                            continue;
                        }


                        if (supportFormats == null || supportFormats.Count == 0)
                        {
                            InitSupportFormat();
                        }
                        string extension = aFormat.ToLower().Trim();


                        if (string.IsNullOrEmpty(extension))
                        {
                            continue;
                        }

                        FileType fileType = FileType.unknown;

                        // A video stream of any format puts the file in PhotoVideo whatever its
                        // general format is; otherwise the general format name decides.
                        if (!string.IsNullOrEmpty(vFormat) && !string.IsNullOrEmpty(extension))
                        {
                            fileType = FileType.PhotoVideo;
                        }
                        else
                        {
                            fileType = CheckFileType(extension);
                        }

                        // The category alone is not enough: each branch reads the file header and
                        // adds the path only on a match, so a file lands in at most one list.
                        if (fileType == FileType.Photo)
                        {
                            if (CheckFileIsCameroll(entry))
                            {
                                PhotoFiles.Add(entry);

                            }
                        }
                        else if (fileType == FileType.VoiceMemos)
                        {
                            if (CheckFileIsVoicememos(entry))
                            {
                                VoiceMemoFiles.Add(entry);
                            }
                        }
                        else if (fileType == FileType.PhotoVideo)
                        {
                            if (CheckFileIsPhotoVideo(entry))
                            {
                                PhotoVideoFiles.Add(entry);
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // Errors are logged per file and the loop goes on with the next entry.
                        LogMessager.WriteInfo(" backup GetFolderContentSize method error.Message:" + exp.ToString());
                    }
                }
            }

        }

        /// <summary>
        /// ios10的需要在加一层 判断
        /// </summary>
        /// <param name="Path"></param>
        private void GetIOS10FolderContentSize(string Path)
        {
            // Applies the same more-than-ten-subfolders rule as GetBackupData to a given folder,
            // one level down.
            string[] directorys = Directory.GetDirectories(Path);
            if (directorys != null && directorys.Length > 10)
            {
                foreach (var _path in directorys)
                {
                    if (IsSkip)
                    {
                        break;
                    }
                    GetFolderContentSize(_path);
                }
            }
            else
            {
                GetFolderContentSize(Path);
            }
        }

        /// <summary>
        /// check file is photo which has 16 bytes head
        /// </summary>
        private bool CheckFileIsCameroll(string path)
        {
            // Reads the first 16 bytes and renders them and both signature arrays as dashed hex
            // text. Returns true only when both signatures occur in the header; read errors are
            // logged and give false.
            bool isPhoto = false;
            try
            {
                bool isRead = true;
                byte[] result = null;
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // Files of 16 bytes or fewer never match. The stream is opened for Read,
                    // so a file that cannot be opened for reading throws, gets logged, and returns
                    // false.
                    if (stream.Length > 16)
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            result = reader.ReadBytes(16);
                        }
                    }
                    else
                    {
                        isRead = false;
                    }
                }

                if (isRead)
                {
                    string content = BitConverter.ToString(result);
                    string checkStr = BitConverter.ToString(fileByte);
                    string camerollStr = BitConverter.ToString(camerollByte);
                    int resIndex = content.IndexOf(checkStr);
                    int camerollIndex = content.IndexOf(camerollStr);
                    if (resIndex >= 0 && camerollIndex >= 0)
                    {
                        isPhoto = true;
                    }
                }
            }
            catch (Exception exc)
            {
                LogMessager.WriteInfo(string.Format("Message:{0},stack:{1}", exc.Message, exc.StackTrace));
            }

            return isPhoto;
        }

        /// <summary>
        /// check file is voice memo which has 16 bytes head
        /// </summary>
        private bool CheckFileIsVoicememos(string path)
        {
            // Uses the same 16-byte read as CheckFileIsCameroll and is true only when the header
            // equals voicememoByte; errors are logged and give false.
            bool isVoicememo = false;
            try
            {
                bool isRead = true;
                byte[] result = null;
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    if (stream.Length > 16)
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            result = reader.ReadBytes(16);
                        }
                    }
                    else
                    {
                        isRead = false;
                    }
                }

                if (isRead)
                {
                    string content = BitConverter.ToString(result);
                    string checkStr = BitConverter.ToString(voicememoByte);
                    int resIndex = content.IndexOf(checkStr);
                    if (resIndex >= 0)
                    {
                        isVoicememo = true;
                    }
                }
            }
            catch (Exception exc)
            {
                LogMessager.WriteInfo(string.Format("Message:{0},stack:{1}", exc.Message, exc.StackTrace));
            }
            return isVoicememo;
        }

        /// <summary>
        /// check file is photo video which has 16 bytes head
        /// </summary>
        private bool CheckFileIsPhotoVideo(string path)
        {
            // Same as CheckFileIsVoicememos, but the header is compared with photovivdoByte.
            bool isPhotovideo = false;
            try
            {
                bool isRead = true;
                byte[] result = null;
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    if (stream.Length > 16)
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            result = reader.ReadBytes(16);
                        }
                    }
                    else
                    {
                        isRead = false;
                    }
                }

                if (isRead)
                {
                    string content = BitConverter.ToString(result);
                    string checkStr = BitConverter.ToString(photovivdoByte);
                    int resIndex = content.IndexOf(checkStr);
                    if (resIndex >= 0)
                    {
                        isPhotovideo = true;
                    }
                }
            }
            catch (Exception exc)
            {
                LogMessager.WriteInfo(string.Format("Message:{0},stack:{1}", exc.Message, exc.StackTrace));
            }
            return isPhotovideo;
        }

        /// <summary>
        /// Maps a lowercased format name with its dots removed. Image names give Photo, "mpeg-4"
        /// gives VoiceMemos, and "avc", "m4v" or "mov" give PhotoVideo. Anything else stays
        /// unknown, and GetFolderContentSize then adds the file to no list. For example, "JPEG"
        /// becomes "jpeg" and maps to Photo.
        /// </summary>
        private FileType CheckFileType(string extension)
        {
            FileType fileType = FileType.unknown;

            string format = "";

            if (!string.IsNullOrEmpty(extension))
            {
                format = extension.ToLower();
                format = format.Replace(".", "");//去掉扩展名里的点
                switch (format)
                {
                    case "png":
                    case "jpg":
                    case "gif":
                    case "jpeg":
                    case "bmp":
                    case "tiff":
                        fileType = FileType.Photo;
                        break;
                    case "mpeg-4":
                        fileType = FileType.VoiceMemos;
                        break;
                    case "avc"://codec
                    case "m4v":
                    case "mov":
                        fileType = FileType.PhotoVideo;
                        break;
                }
            }

            return fileType;
        }

        /// <summary>
        /// 清理内存
        /// </summary>
        public void DisposeData()
        {
            // Resets IsSkip so the next scan is not stopped at once. The lists are emptied in
            // place, so callers holding them see them cleared.
            isLoadData = false;
            IsSkip = false;
            if (VoiceMemoFiles.Count > 0)
                VoiceMemoFiles.Clear();
            if (PhotoVideoFiles.Count > 0)
                PhotoVideoFiles.Clear();
            if (PhotoFiles.Count > 0)
                PhotoFiles.Clear();
        }
        #endregion

    }
}

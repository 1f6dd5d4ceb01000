/*
 * Flattens one manifest record into the values that a file list displays.
 * ManifestManager.ReadManifestDataBase copies Filekey, FilePath, FileDomain, Data and the record
 * itself from each MBFileRecord. GetBackUpFileInfo then fills FileBackUpPath, FileName, FileSize,
 * EditTime and IsFileExist from the backup folder on disk. Every string starts as an empty string
 * rather than null, so an entry whose file was never found still shows empty strings.
 */
namespace ToolsBag.BackupTools
{
    /// <summary>
    /// Manifest文件解析实体类
    /// </summary>
    public class ManifestDataModel
    {
        private string _filekey = "";
        /// <summary>
        /// 文件唯一编号
        /// </summary>
        public string Filekey { get { return _filekey; } set { _filekey = value; } }
        private string _fileName = "";
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get { return _fileName; } set { _fileName = value; } }
        private string _filePath = "";
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get { return _filePath; } set { _filePath = value; } }
        private string _fileBackUpPath = "";
        /// <summary>
        /// 文件备份路径
        /// </summary>
        public string FileBackUpPath { get { return _fileBackUpPath; } set { _fileBackUpPath = value; } }
        /// <summary>
        /// Set by GetBackUpFileInfo, and true only when the computed backup path exists.
        /// </summary>
        private bool _isFileExist = false;
        /// <summary>
        /// 文件是否存在于备份路径
        /// </summary>
        public bool IsFileExist { get { return _isFileExist; } set { _isFileExist = value; } }
        /// <summary>
        /// Stays 0 when the backed-up file is missing or its size could not be read.
        /// </summary>
        private long _fileSize = 0;
        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize { get { return _fileSize;} set { _fileSize = value;}}
        /// <summary>
        /// Copied unchanged from MBFileRecord.data.
        /// </summary>
        private string _data = "";
        /// <summary>
        /// 备份中文件解析得到的data属性
        /// </summary>
        public string Data { get { return _data; } set { _data = value; } }
        private string _fileDomain = "";
        /// <summary>
        /// 文件域
        /// </summary>
        public string FileDomain { get { return _fileDomain; } set { _fileDomain = value; } }
        /// <summary>
        /// Filled as "yyyy-MM-dd HH:mm:ss" from the backed-up file's creation time, or from the
        /// backup folder's creation time when the file is missing.
        /// </summary>
        private string _editTime = "";
        /// <summary>
        /// 文件最后编辑时间
        /// </summary>
        public string EditTime { get { return _editTime; } set {_editTime = value; } }
        private string _decryptionPath = "";
        /// <summary>
        /// 解密文件数据存储路径
        /// </summary>
        public string DecryptionPath { get { return _decryptionPath; } set { _decryptionPath = value; } }
        private MBFileRecord _mbFileRecord;
        /// <summary>
        /// MBFileRecord结构体数据
        /// </summary>
        public MBFileRecord MbFileRecord { get { return _mbFileRecord; } set { _mbFileRecord = value; } }

        private bool _isFile = false;

        /// <summary>
        /// 是否是文件类型
        /// </summary>
         public bool IsFile { get { return _isFile; } set { _isFile = value; } }

         private string _displayFilePath = "";
         /// <summary>
         /// 文件筛选显示文件路径
         /// </summary>
         public string DisplayFilePath { get { return _displayFilePath; } set { _displayFilePath = value; } }

         private string _displayFileName = "";
         /// <summary>
         /// 文件筛选显示文件名
         /// </summary>
         public string DisplayFileName { get { return _displayFileName; } set { _displayFileName = value; } }

        public ManifestDataModel()
        {
            
        }

        /// <summary>
        /// Stores only the record; the caller copies the fields it needs.
        /// </summary>
        public ManifestDataModel(MBFileRecord record)
        {
            this.MbFileRecord = record;
        }
    }
}

/*
 * Holds one entry's values as plain get/set properties over private fields, with no validation,
 * derivation or change notification. Callers fill in each value themselves. Nothing keeps related
 * values consistent with each other, such as FilePath with DisplayFilePath, or IsFile with
 * IsFileExist.
 */
using BackupProject.Backup.BackupDecription;
using ToolsBag.BackupTools;

namespace DataRecovery.DataCenter
{
    public class ManifestDataModel
    {
        private string _filekey = "";
        private string _fileName = "";
        private string _filePath = "";
        private string _fileBackUpPath = "";
        private bool _isFileExist;
        private long _fileSize;
        private string _data = "";
        /// <summary>
        /// Unlike the other string fields, this one starts as null rather than an empty string, so
        /// readers of FileDomain must handle null on a model where it was never set.
        /// </summary>
        private string _fileDomain;
        private string _editTime = "";
        private string _decryptionPath = "";
        /// <summary>
        /// Stays null unless it is passed to the record constructor or set through MbFileRecord.
        /// </summary>
        private MBFileRecord _mbFileRecord;
        private bool _isFile;
        private string _displayFilePath = "";
        private string _displayFileName = "";

        public ManifestDataModel()
        {
        }

        /// <summary>
        /// Only stores the record. Every other property keeps its default (empty strings, false,
        /// zero, null FileDomain) instead of being read from the record, so callers must still set
        /// them.
        /// </summary>
        public ManifestDataModel(MBFileRecord record)
        {
            MbFileRecord = record;
        }

        public string Filekey
        {
            get { return _filekey; }
            set { _filekey = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public string FileBackUpPath
        {
            get { return _fileBackUpPath; }
            set { _fileBackUpPath = value; }
        }

        public bool IsFileExist
        {
            get { return _isFileExist; }
            set { _isFileExist = value; }
        }

        /// <summary>
        /// Defaults to zero and accepts any long, including negative values, since the setter does
        /// no range check.
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public string FileDomain
        {
            get { return _fileDomain; }
            set { _fileDomain = value; }
        }

        public string EditTime
        {
            get { return _editTime; }
            set { _editTime = value; }
        }

        public string DecryptionPath
        {
            get { return _decryptionPath; }
            set { _decryptionPath = value; }
        }

        /// <summary>
        /// Assigning a new record here does not refresh any other property, so values taken from an
        /// earlier record stay as they were.
        /// </summary>
        public MBFileRecord MbFileRecord
        {
            get { return _mbFileRecord; }
            set { _mbFileRecord = value; }
        }

        public bool IsFile
        {
            get { return _isFile; }
            set { _isFile = value; }
        }

        public string DisplayFilePath
        {
            get { return _displayFilePath; }
            set { _displayFilePath = value; }
        }

        public string DisplayFileName
        {
            get { return _displayFileName; }
            set { _displayFileName = value; }
        }
    }
}

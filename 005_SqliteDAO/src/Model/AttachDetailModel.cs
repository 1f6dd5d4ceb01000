/*
 * Holds one attachment entry's selection flag, name, size, preview flag, type value and several
 * file paths. Each property reads and writes its backing field with no checks, so the object only
 * carries data between the code that fills it and the code that reads it. Every string field
 * starts as "", so a new instance returns "" rather than null from each string property until a
 * caller assigns null.
 */
namespace SqliteDAO.Model
{
    public class AttachDetailModel
    {
        #region private Field
        /// <summary>
        /// Starts true, so a new entry counts as selected until a caller clears it.
        /// </summary>
        private bool _isSelected = true;


        private string _fileName = "";

    
        private bool _isPerviewImage;
        /// <summary>
        /// Zero until set; the setter accepts any long, negative values included, without checking.
        /// </summary>
        private long _fileSize;

        /// <summary>
        /// Like the other path fields it starts empty and is stored exactly as given, with no
        /// normalisation or existence check.
        /// </summary>
        private string _attachFilePath = "";
        private string _attCachePath = "";
        /// <summary>
        /// Defaults to AttachmentType.File, so an entry whose type is never assigned still reports
        /// that value through AttachmentMenu.
        /// </summary>
        private AttachmentType _attachmentMenu = AttachmentType.File;
        private string _backFileName = "";
        private string _backUpFilePath = "";
        private string _attachExportFilePath="";
        #endregion
        

        #region Public property
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }

            set
            {
                this._isSelected = value;
            }
        }

        public bool IsPerviewImage
        {
            get
            {
                return this._isPerviewImage;
            }
            set
            {
                this._isPerviewImage = value;
            }
        }
        public string FileName
        {
            get
            {
                return this._fileName;
            }
            set
            {
                this._fileName = value;
            }
        }

        public long FileSize
        {
            get
            {
                return this._fileSize;
            }
            set
            {
                this._fileSize = value;
            }
        }

        public string AttachFilePath
        {
            get
            {
                return this._attachFilePath;
            }
            set
            {
                this._attachFilePath = value;
            }
        }
        public string AttCachePath
        {
            get
            {
                return this._attCachePath;
            }
            set
            {
                this._attCachePath = value;
            }
        }

        public AttachmentType AttachmentMenu
        {
            get
            {
                return this._attachmentMenu;
            }
            set
            {
                this._attachmentMenu = value;
            }
        }


        public string BackFileName
        {
            get
            {
                return this._backFileName;
            }
            set
            {
                this._backFileName = value;
            }
        }

        public string BackUpFilePath
        {
            get
            {
                return this._backUpFilePath;
            }
            set
            {
                this._backUpFilePath = value;
            }
        }

        public string AttachExportFilePath
        {
            get
            {
                return this._attachExportFilePath;
            }
            set
            {
                this._attachExportFilePath = value;
            }
        }
        #endregion
    }
}

/*
 * Data holder for one note attachment: row and media ids, the owning note id, file name and size,
 * the attachment type, backup and export paths, and parallel lists describing preview images. All
 * members are plain field-backed properties.
 */
using System.Collections.Generic;


namespace SqliteDAO.Model {
    public class NoteAttachment {
        private bool _isSelected = true;
        private int _rowID;
        private int _mediaId;
        private int _noteID;
        private int _previewId;
        private double _modifyDate;
        /// <summary>
        /// FileName and the identifier stay null until set, while the path strings start empty.
        /// </summary>
        private string _fileName;
        private string _identiferName;
        /// <summary>
        /// Backs the AttachmentType property despite its field name.
        /// </summary>
        private NoteAttachmentType _attachmentMenu;
        private long _fileSize;
        private string _backUpFilePath = "";
        /// <summary>
        /// Both preview lists start empty. The setters replace the list object, and nothing in this
        /// class keeps PreviewRowList and PreviewBackupPathList the same length.
        /// </summary>
        private List<int> previewRowList = new List<int>();
        private List<string> previewBackupPathList = new List<string>();
        private string _attachExportFilePath = "";

        public bool IsSelected {
            get { return _isSelected; }
            set { _isSelected = value; }
        }


        public int RowID {
            get { return _rowID; }
            set { _rowID = value; }
        }


        public int MediaId {
            get { return _mediaId; }
            set { _mediaId = value; }
        }


        public int NoteID {
            get { return _noteID; }
            set { _noteID = value; }
        }


        /// <summary>
        /// A single int kept apart from PreviewRowList; the class does not tie them together.
        /// </summary>
        public int PreviewId {
            get { return _previewId; }
            set { _previewId = value; }
        }


        /// <summary>
        /// A double that reads 0 until set.
        /// </summary>
        public double ModifyDate {
            get { return _modifyDate; }
            set { _modifyDate = value; }
        }

        public string FileName {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string Identifer {
            get { return _identiferName; }
            set { _identiferName = value; }
        }

        public NoteAttachmentType AttachmentType {
            get { return _attachmentMenu; }
            set { _attachmentMenu = value; }
        }

        public long FileSize {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public string BackUpFilePath {
            get { return _backUpFilePath; }
            set { _backUpFilePath = value; }
        }

        public List<int> PreviewRowList {
            get { return previewRowList; }
            set { previewRowList = value; }
        }

        public List<string> PreviewBackupPathList {
            get { return previewBackupPathList; }
            set { previewBackupPathList = value; }
        }

        public string AttachExportFilePath {
            get { return _attachExportFilePath; }
            set { _attachExportFilePath = value; }
        }
    }
}

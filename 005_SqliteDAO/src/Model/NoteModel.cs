/*
 * Holds one note with an id, text fields, raw note bytes, two double dates with text forms and a
 * list of NoteAttachment entries, on top of DataBaseModel's flags. Only Content and NoteData carry
 * PropertyMapping attributes. Every accessor just stores or returns its field, so Content is never
 * produced from NoteData here; NoteDataManager offers conversions between text and byte arrays,
 * but nothing in this class calls it.
 */
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    public class NoteModel : DataBaseModel
    {
        #region Private Field
        private int _rowId;
        private string _author = "";
    
        /// <summary>
        /// _title, _noteSnippet and _content start empty and are independent; setting Content does
        /// not refresh Title or NoteSnippet.
        /// </summary>
        private string _title="";
        private string _noteSnippet="";
        private string _content = "";
        /// <summary>
        /// The one field declared here that starts true; IsReadContent just returns it and no other
        /// member here checks it.
        /// </summary>
        private bool _isReadContent = true;

        /// <summary>
        /// No initializer, so NoteData is null until set; the setter keeps the caller's array
        /// reference.
        /// </summary>
        private byte[] _noteData;
        /// <summary>
        /// Backs Zowner, which has no mapping attribute and starts empty.
        /// </summary>
        private string _zowner = "";

        /// <summary>
        /// Double dates with no unit fixed here; ModifyDateText and NoteCreateTime start empty and
        /// are never computed from them.
        /// </summary>
        private double _creatDate;
        private double _modifyDate;
        private string _modifyDateText = "";
        private string _noteCreateTime = "";

        /// <summary>
        /// Created per instance, so AttachmentList is non-null unless a caller assigns null through
        /// the setter.
        /// </summary>
        private List<NoteAttachment> _attachmentList = new List<NoteAttachment>();
        #endregion


        #region Property
        public int RowId
        {
            get
            {
                return this._rowId;
            }
            set
            {
                this._rowId = value;

            }
        }
        public string Author
        {
            get
            {
                return this._author;
            }
            set
            {
                this._author = value;

            }
        }

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;

            }
        }
        public string NoteSnippet
        {
            get
            {
                return this._noteSnippet;
            }
            set
            {
                this._noteSnippet = value;

            }
        }

        [PropertyMapping(MatchName = "zcontent")]
        public string Content
        {
            get
            {
                return this._content;
            }
            set
            {
                this._content = value;

            }
        }
       

        public bool IsReadContent
        {
            get
            {
                return this._isReadContent;
            }
            set
            {
                this._isReadContent = value;
            }
        }

        [PropertyMapping(MatchName = "zdata")]
        public byte[] NoteData
        {
            get
            {
                return this._noteData;
            }
            set
            {
                this._noteData = value;

            }
        }

        public string Zowner
        {
            get
            {
                return this._zowner;
            }
            set
            {
                this._zowner = value;

            }
        }

        public double CreatDate
        {
            get
            {
                return this._creatDate;
            }
            set
            {
                this._creatDate = value;

            }
        }

        public double ModifyDate
        {
            get
            {
                return this._modifyDate;
            }
            set
            {
                this._modifyDate = value;

            }
        }

        public string ModifyDateText
        {
            get
            {
                return this._modifyDateText;
            }
            set
            {
                this._modifyDateText = value;

            }
        }

        public string NoteCreateTime
        {
            get
            {
                return this._noteCreateTime;
            }
            set
            {
                this._noteCreateTime = value;

            }
        }


        public List<NoteAttachment> AttachmentList
        {
            get
            {
                return this._attachmentList;
            }
            set
            {
                this._attachmentList = value;

            }
        }
        #endregion
    }
}

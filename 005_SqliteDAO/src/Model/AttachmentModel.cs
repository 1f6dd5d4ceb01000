/*
 * Describes one attachment record: numeric ids, two long date values and a date text, file and
 * type names, a transfer state, a direction flag, a selection flag and a list of AttachDetailModel
 * entries. Properties are plain field accessors, so nothing here is derived or validated; for
 * example CreateDateText is never computed from CreateDate and must be set by whoever fills the
 * object. The detail list starts as an empty List<AttachDetailModel>, so callers can add to it
 * without a null check.
 */
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    public class AttachmentModel
    {
        #region private Field
        private int _msgID;
        private int _rowID;
        private string _attGUID = "";
        private long _createDate;
        /// <summary>
        /// Stored apart from _createDate; the two can disagree if only one of them is updated.
        /// </summary>
        private string _createDateText = "";
        private long _startDate;
        /// <summary>
        /// Unlike _attGUID and _createDateText, this field and _utiName and _mimeType have no
        /// initializer, so their properties return null until set.
        /// </summary>
        private string _fileName;
        private string _utiName;
        private string _mimeType;
        private int _transferState;
        private bool _isOutgoing;

        /// <summary>
        /// Created once per instance; the setter replaces the whole list, and assigning null makes
        /// AttachDetailList return null afterwards, so code that adds to it cannot assume a
        /// non-null list after a set.
        /// </summary>
        private List<AttachDetailModel> _attachDetailList = new List<AttachDetailModel>();
        /// <summary>
        /// Starts true, as in AttachDetailModel, so a new record is selected until cleared.
        /// </summary>
        private bool _isSelected = true;


        #endregion
        
        #region Public Method
        public int MsgID
        {
            get
            {
                return this._msgID;
            }
            set
            {
                this._msgID = value;

            }
        }

        public int RowID
        {
            get
            {
                return this._rowID;
            }
            set
            {
                this._rowID = value;

            }
        }

        public string AttGUID
        {
            get
            {
                return this._attGUID;
            }
            set
            {
                this._attGUID = value;

            }
        }

        public long CreateDate
        {
            get
            {
                return this._createDate;
            }
            set
            {
                this._createDate = value;

            }
        }


        public string CreateDateText
        {
            get
            {
                return this._createDateText;
            }
            set
            {
                this._createDateText = value;

            }
        }

        public long StartDate
        {
            get
            {
                return this._startDate;
            }
            set
            {
                this._startDate = value;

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
        public string UtiName
        {
            get
            {
                return this._utiName;
            }
            set
            {
                this._utiName = value;

            }
        }

        public string MimeType
        {
            get
            {
                return this._mimeType;
            }
            set
            {
                this._mimeType = value;

            }
        }


        public int TransferState
        {
            get
            {
                return this._transferState;
            }
            set
            {
                this._transferState = value;

            }
        }

        public bool IsOutgoing
        {
            get
            {
                return this._isOutgoing;
            }
            set
            {
                this._isOutgoing = value;

            }
        }


        public List<AttachDetailModel> AttachDetailList
        {
            get
            {
                return this._attachDetailList;
            }
            set
            {
                this._attachDetailList = value;

            }
        }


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
        #endregion
    }
}

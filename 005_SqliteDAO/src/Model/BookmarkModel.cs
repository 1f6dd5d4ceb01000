/*
 * Holds one bookmark row on top of the selection and delete flags inherited from DataBaseModel.
 * Five properties carry a PropertyMapping attribute with a single name each, while IsFolder and
 * Parent carry none; every accessor just stores and returns its field.
 */
using System;

namespace SqliteDAO.Model
{
    public class BookmarkModel : DataBaseModel
    {
        #region private property
        private int _rowId;
        private int _type;
        private bool _isFolder;
        /// <summary>
        /// _title and _url start empty, so Title and Url return "" rather than null on a new
        /// instance; the int fields start at zero.
        /// </summary>
        private string _title = "";
        private string _url = "";
        private int _position;

        private int _parent;
        #endregion

        #region Public property
       /// <summary>
       /// The MatchName "Id" differs from the property name RowId, whereas Type, Title, Url and
       /// Position each use their own property name.
       /// </summary>
       [PropertyMapping(MatchName = "Id")]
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
        [PropertyMapping(MatchName = "Type")]
        public int Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        /// <summary>
        /// Carries no attribute, and nothing in this class derives IsFolder from Type; the two are
        /// set separately.
        /// </summary>
        public bool IsFolder
        {
            get
            {
                return this._isFolder;
            }
            set
            {
                this._isFolder = value;
            }
        }
         [PropertyMapping(MatchName = "Title")]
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
         [PropertyMapping(MatchName = "Url")]
        public string Url
        {
            get
            {
                return this._url;
            }
            set
            {
                this._url = value;
            }
        }

        [PropertyMapping(MatchName = "Position")]
        public int Position
        {
            get
            {
                return this._position;
            }
            set
            {
                this._position = value;
            }
        }
       
        public int Parent
        {
            get
            {
                return this._parent;
            }
            set
            {
                this._parent = value;
            }
        }
        #endregion
    }
}

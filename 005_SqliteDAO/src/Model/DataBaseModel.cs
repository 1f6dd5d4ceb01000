/*
 * Base class giving BookmarkModel, CalendarModel, CallHistoryModel, ContactModel and NoteModel a
 * shared selection flag, true by default, and a delete flag, false by default; both are plain
 * field accessors.
 */
namespace SqliteDAO.Model
{
    public class DataBaseModel
    {
        #region Private property
        private bool _isSelected = true;
        private bool _isDeleteData;

        #endregion
        #region Public Method
        public bool IsDeleteData
        {
            get
            {
                return this._isDeleteData;
            }
            set
            {
                this._isDeleteData = value;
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

/*
 * Holds one calendar entry: text fields, several double time stamps and their text forms, flags
 * and ids, plus the selection and delete flags inherited from DataBaseModel. Most time, text and
 * id properties carry a PropertyMapping attribute with a lower-case name such as "start_date",
 * while RowID, the three *Text properties, Location, IsReminder and BirthdayId carry none. No
 * property converts between a double time stamp and its text form, so StartTimeText, EndTimeText
 * and CreationDateText stay empty until a caller sets them.
 */
namespace SqliteDAO.Model
{
    public class CalendarModel : DataBaseModel
    {
        #region Private Field
        private int _rowID;
        private string _summary = "";
        private string _description = "";
        /// <summary>
        /// Time values are plain doubles with no unit or epoch fixed in this class; each reads 0
        /// until set.
        /// </summary>
        private double _startTime;
        private string _startTimeText = "";

        private double _endTime;
        private string _endTimeText = "";

        /// <summary>
        /// Backs LastModifyed, whose attribute name is "last_modified"; the property's spelling has
        /// no bearing on the name in the attribute.
        /// </summary>
        private double _lastModifyed;
        private string _creationDateText = "";
        private double _creationDate;

        /// <summary>
        /// Location is a string with no mapping attribute, while LocationId is mapped to
        /// "location_id"; nothing here keeps the two in step.
        /// </summary>
        private string _location = "";
        /// <summary>
        /// The explicit 0 equals the default for a double, so CompletionTime reads 0 unless
        /// assigned.
        /// </summary>
        private double _completionTime = 0;
        private string _url = "";
        /// <summary>
        /// Kept as an int rather than a bool, so any integer assigned is stored and returned
        /// unchanged.
        /// </summary>
        private int _allDay;
        /// <summary>
        /// Defaults to false, and IsReminder has no mapping attribute.
        /// </summary>
        private bool _isReminder;
        /// <summary>
        /// The only field here defaulting to -1, so a new entry's BirthdayId reads -1 rather than 0
        /// until a caller assigns one.
        /// </summary>
        private int _birthdayId = -1;
        private int _locationId;
        private int _calendarId;
        private int _entityType;

        #endregion
        #region Property
        /// <summary>
        /// RowID has no mapping attribute, so it is tied to none of the names listed in this class.
        /// </summary>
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
        /// <summary>
        /// Each mapped string property here starts as "" through its field, so it returns "" rather
        /// than null when never assigned.
        /// </summary>
        [PropertyMapping(MatchName = "summary")]
        public string Summary
        {
            get
            {
                return this._summary;
            }
            set
            {
                this._summary = value;
            }
        }
        [PropertyMapping(MatchName = "description")]
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }
        [PropertyMapping(MatchName = "start_date")]
        public double StartTime
        {
            get
            {
                return this._startTime;
            }
            set
            {
                this._startTime = value;
            }
        }
        public string StartTimeText
        {
            get
            {
                return this._startTimeText;
            }
            set
            {
                this._startTimeText = value;
            }
        }
        [PropertyMapping(MatchName = "end_date")]
        public double EndTime
        {
            get
            {
                return this._endTime;
            }
            set
            {
                this._endTime = value;
            }
        }

        public string EndTimeText
        {
            get
            {
                return this._endTimeText;
            }
            set
            {
                this._endTimeText = value;
            }
        }
        [PropertyMapping(MatchName = "last_modified")]
        public double LastModifyed
        {
            get
            {
                return this._lastModifyed;
            }
            set
            {
                this._lastModifyed = value;
            }
        }

        public string CreationDateText
        {
            get
            {
                return this._creationDateText;
            }
            set
            {
                this._creationDateText = value;
            }
        }
        [PropertyMapping(MatchName = "creation_date")]
        public double CreationDate
        {
            get
            {
                return this._creationDate;
            }
            set
            {
                this._creationDate = value;
            }
        }

        public string Location
        {
            get
            {
                return this._location;
            }
            set
            {
                this._location = value;
            }
        }

        [PropertyMapping(MatchName = "completion_date")]
        public double CompletionTime
        {
            get
            {
                return this._completionTime;
            }
            set
            {
                this._completionTime = value;
            }
        }
        [PropertyMapping(MatchName = "url")]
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
        [PropertyMapping(MatchName = "all_day")]
        public int AllDay
        {
            get
            {
                return this._allDay;
            }
            set
            {
                this._allDay = value;
            }
        }
        public bool IsReminder
        {
            get
            {
                return this._isReminder;
            }
            set
            {
                this._isReminder = value;
            }
        }

        public int BirthdayId
        {
            get
            {
                return this._birthdayId;
            }
            set
            {
                this._birthdayId = value;
            }
        }

        [PropertyMapping(MatchName = "location_id")]
        public int LocationId
        {
            get
            {
                return this._locationId;
            }
            set
            {
                this._locationId = value;
            }
        }

        [PropertyMapping(MatchName = "calendar_id")]
        public int CalendarId
        {
            get
            {
                return this._calendarId;
            }
            set
            {
                this._calendarId = value;
            }
        }

        /// <summary>
        /// EntityType, CalendarId and LocationId default to 0; no code here checks them against any
        /// range.
        /// </summary>
        [PropertyMapping(MatchName = "entity_type")]
        public int EntityType
        {
            get
            {
                return this._entityType;
            }
            set
            {
                this._entityType = value;
            }
        }
        #endregion
    }
}

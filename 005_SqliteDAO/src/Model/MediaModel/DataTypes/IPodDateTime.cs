namespace DataRecovery.DataCenter.MediaSqliteParses.DataTypes
{
    #region Using Directives

    using System;
    using SqliteDAO.Utility;

    #endregion

    /// <summary>
    /// Custom Date/Time class that is a wrapper for DateTime and ensures that all date/time conversions
    /// are in the correct format for iPod databases
    /// </summary>
    public class IPodDateTime : IComparable
    {
        #region Fields (2)

        /// <summary>
        /// Both constructors keep this in step with _dateTime. Ordering and ToString use this
        /// value, not the DateTime.
        /// </summary>
        private uint _timeStamp;

        private DateTime _dateTime;

        #endregion Fields

        #region Constructors (2)

        /// <summary>
        /// Initializes a new instance of the IPodDateTime class.
        /// </summary>
        public IPodDateTime(uint timestamp)
        {
            // Only the constructors assign the fields, so an instance never changes after it is
            // built.
            this._dateTime = CommonTool.GetDateTimeFromTimeStamp(timestamp);
            this._timeStamp = timestamp;
        }

        /// <summary>
        /// Initializes a new instance of the IPodDateTime class.
        /// </summary>
        public IPodDateTime(DateTime date)
        {
            this._dateTime = date;
            // The date is stored first because the timestamp is computed from it.
            this._timeStamp = CommonTool.GetTimeStampFromDate(this._dateTime);
        }

        #endregion Constructors

        #region Properties (2)

        /// <summary>
        /// The corrected date/time for the iPod
        /// </summary>
        public DateTime DateTime
        {
            get { return this._dateTime; }
        }

        /// <summary>
        /// The timestamp for the DateTime in iPod format
        /// </summary>
        public uint TimeStamp
        {
            get { return this._timeStamp; }
        }

        #endregion Properties

        #region Methods (2)

        // Public Methods (2) 

        /// <summary>
        /// Produces a human readable string representation of date/time
        /// </summary>
        public override string ToString()
        {
            // A zero timestamp counts as no date and shows as an empty string.
            if (this._timeStamp == 0) return string.Empty;

            return this._dateTime.ToString();
        }

        /// <summary>
        /// Compares the two IPodDateTime objects' timestamps to see which is newer
        /// </summary>
        /// <param name="obj">IPodDateTime to compare this one to</param>
        /// <returns>IComparable interface implementation</returns>
        public int CompareTo(object obj)
        {
            // obj must be an IPodDateTime. Any other type throws InvalidCastException, and null
            // throws NullReferenceException.
            return this._timeStamp.CompareTo(((IPodDateTime)obj).TimeStamp);
        }

        #endregion Methods
    }
}

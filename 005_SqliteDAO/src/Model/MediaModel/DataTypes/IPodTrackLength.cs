using System;
using SqliteDAO.Utility;

namespace DataRecovery.DataCenter.MediaSqliteParses.DataTypes
{
    /// <summary>
    /// Represents an iPod track's length
    /// </summary>
    public class IPodTrackLength : IComparable
    {
        /// <summary>
        /// The milliseconds are the source for comparison and for both properties.
        /// </summary>
        private uint _trackLengthMSecs;
        /// <summary>
        /// Computed once at construction, so it reflects whole seconds only.
        /// </summary>
        private string _trackLengthMinsSecs;

        /// <summary>
        /// Initializes a new instance of the IPodTrackLength class
        /// </summary>
        public IPodTrackLength(uint trackLengthInMSecs)
        {
            _trackLengthMSecs = trackLengthInMSecs;
            _trackLengthMinsSecs = CommonTool.GetTimeString((long)Seconds); 
        }

        /// <summary>
        /// Initializes a new instance of the IPodTrackLength class
        /// </summary>
        public IPodTrackLength(int trackLengthInMSecs) 
            : this((uint)trackLengthInMSecs)
        {
        }

        #region properties

        /// <summary>
        /// Gets the track length in seconds
        /// </summary>
        public uint Seconds
        {
            // Integer division truncates, e.g. 61999 ms gives 61.
            get { return _trackLengthMSecs / 1000; }
        }

        /// <summary>
        /// Gets the track length in milliseconds
        /// </summary>
        public uint MilliSeconds
        {
            get { return _trackLengthMSecs; }
        }

        #endregion

        #region overrides
        public override string ToString()
        {
            return _trackLengthMinsSecs;
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Compares the passed in IPodTrackLength's milliseconds with this IPodTrackLength's milliseconds
        /// </summary>
        public int CompareTo(object obj)
        {
            // obj must be a non-null IPodTrackLength, or the cast or member access throws.
            return _trackLengthMSecs.CompareTo(((IPodTrackLength)obj).MilliSeconds);
        }
        #endregion
    }
}

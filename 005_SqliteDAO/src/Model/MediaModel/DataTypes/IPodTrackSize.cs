using System;

namespace DataRecovery.DataCenter.MediaSqliteParses.DataTypes
{
    /// <summary>
    /// Represents an iPod track's file size in bytes
    /// </summary>
    public class IPodTrackSize
    {
        private uint _byteCount;

        /// <summary>
        /// Initializes a new instance of the IPodTrackSize class
        /// </summary>
        public IPodTrackSize(uint byteCount)
        {
            _byteCount = byteCount;
        }

        /// <summary>
        /// Gets the track's size in bytes
        /// </summary>
        public uint ByteCount
        {
            get { return _byteCount; }
        }
    }
}

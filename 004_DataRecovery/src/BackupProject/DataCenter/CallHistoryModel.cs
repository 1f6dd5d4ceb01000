/*
 * Holds one call record as filled by CallHistoryManager, whether it came from either database
 * schema or from the deleted-row scan. It is a plain set of get/set properties with no logic.
 */
using System;

namespace BackupProject.DataCenter
{
    public class CallHistoryModel
    {
        private int _rowID;
        private string _address = "";
        /// <summary>
        /// A double; the deleted-row scan stores an integer value here.
        /// </summary>
        private double _date;
        private int _duration;
        private int _flags;

        private int _answered;
        private int _originated;

        /// <summary>
        /// Stays -1 until set. Only the pre-iOS 8 path assigns it, from the row id or the id
        /// column.
        /// </summary>
        private int _contactID = -1;
        /// <summary>
        /// Empty until QueryName fills it; the number is used when no contact name is found.
        /// </summary>
        private string _name = "";
        private bool _isDeletedData = false;

        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; }
        }
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }
        public double Date
        {
            get { return _date; }
            set { _date = value; }
        }
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        public int Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }
        public int Answered
        {
            get { return _answered; }
            set { _answered = value; }
        }
        public int Originated
        {
            get { return _originated; }
            set { _originated = value; }
        }
        public int ContactID
        {
            get { return _contactID; }
            set { _contactID = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public bool IsDeletedData
        {
            get { return _isDeletedData; }
            set { _isDeletedData = value; }
        }
    }
}

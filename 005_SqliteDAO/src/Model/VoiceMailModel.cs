/*
 * Data holder for one voicemail entry built on DataBaseModel: row id, sender and callback number,
 * several times stored as doubles, identifiers and flags stored as strings, and the path, name and
 * size of its file. Every property is a plain field-backed accessor.
 */
using System;

namespace SqliteDAO.Model {
    public class VoiceMailModel : DataBaseModel {
        private string _sender = "";
        private int _rowId;
        /// <summary>
        /// Date, Duration, Expiration and TrashedDate are doubles that read 0 until set; no
        /// conversion to DateTime happens here.
        /// </summary>
        private double _date;
        private double _duration;
        private double _expiration;
        private double _trashedDate;
        /// <summary>
        /// The only string field without an initializer, so it stays null until set, while the
        /// other strings start empty.
        /// </summary>
        private string _callbackNum;
        private string _token = "";
        /// <summary>
        /// Held as a string, not as an int as in SMSCachesModel.
        /// </summary>
        private string _flags = "";
        private string _remoteUid = "";
        /// <summary>
        /// A second, separate remote id value; the two are not compared or merged here.
        /// </summary>
        private string _remoteUid1 = "";
        private string _filePath = "";
        private string _fileName = "";
        private long _fileSize;
        public int RowId {
            get { return _rowId; }
            set { _rowId = value; }
        }

        public string Sender {
            get { return _sender; }
            set { _sender = value; }
        }

        public double Date {
            get { return _date; }
            set { _date = value; }
        }

        public double Duration {
            get { return _duration; }
            set { _duration = value; }
        }

        public double Expiration {
            get { return _expiration; }
            set { _expiration = value; }
        }

        public double TrashedDate {
            get { return _trashedDate; }
            set { _trashedDate = value; }
        }

        public string CallbackNum {
            get { return _callbackNum; }
            set { _callbackNum = value; }
        }

        public string Token {
            get { return _token; }
            set { _token = value; }
        }

        public string Flags {
            get { return _flags; }
            set { _flags = value; }
        }

        public string RemoteUid {
            get { return _remoteUid; }
            set { _remoteUid = value; }
        }

        public string RemoteUid1 {
            get { return _remoteUid1; }
            set { _remoteUid1 = value; }
        }

        public string FilePath {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public string FileName {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public long FileSize {
            get { return _fileSize; }
            set { _fileSize = value; }
        }
    }
}

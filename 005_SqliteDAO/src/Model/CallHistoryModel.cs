/*
 * Holds one call-log row with its raw numbers and text fields, plus display text and a
 * CallingFlags value, on top of DataBaseModel's flags. Six PropertyMapping attributes list two
 * comma-separated names, a z-prefixed one then a plain one as in "zdate,date", and seven list a
 * single name. Every accessor just stores or returns its field, so DateText and DurationText are
 * never derived from Date and Duration here.
 */
using System;

namespace SqliteDAO.Model
{
    public class CallHistoryModel : DataBaseModel
    {
        private int _rowId;
        private int _answered;
        private int _zCalltype;
        /// <summary>
        /// _zlocation starts empty while address starts as "--", so ZLocation and Address return
        /// different defaults for an unfilled row.
        /// </summary>
        private string _zlocation = "";
        private int _faceTimeData;
        /// <summary>
        /// No initializer, so FaceTimeByte returns null unless an array is assigned; the setter
        /// keeps the caller's array reference, so later changes to that array show through the
        /// property.
        /// </summary>
        private byte[] _faceTimeByte;
        /// <summary>
        /// dateText, durationText and address start as "--" rather than empty, so an unfilled row
        /// returns that text for date, duration and address.
        /// </summary>
        private string dateText = "--";
        private string durationText = "--";
        /// <summary>
        /// name, countryCode and uniqueId start empty, so these properties return "" rather than
        /// null until set.
        /// </summary>
        private string name = "";
        private string address = "--";
        private string countryCode = "";
        private int _zNumberAvailability;
        private string uniqueId = "";
        private int _zOriginated;
        /// <summary>
        /// Read and Answered are ints, not bools, so any integer assigned is kept as is.
        /// </summary>
        private int _read;
        /// <summary>
        /// A double with no unit fixed in this class, while Duration is an int.
        /// </summary>
        private double _date;
        private int _duration;
        private int _flags;
        private int _id;

        /// <summary>
        /// No initializer, so CallingType holds the default value of CallingFlags until set;
        /// nothing here derives it from ZCalltype or Flags.
        /// </summary>
        private CallingFlags _callingType;

        /// <summary>
        /// RowId has no mapping attribute, unlike Id, which is mapped to "id"; the two are separate
        /// fields and can differ.
        /// </summary>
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
        /// <summary>
        /// 接收电话，1,接受，0，未接受
        /// </summary>
        [PropertyMapping(MatchName = "zanswered,answered")]
        public int Answered
        {
            get
            {
                return this._answered;
            }
            set
            {
                this._answered = value;
            }
        }

        /// <summary>
        ///来电，去电，视屏通话，接收，2，1，8，16
        /// </summary>
        [PropertyMapping(MatchName = "zcalltype")]
        public int ZCalltype
        {
            get
            {
                return this._zCalltype;
            }
            set
            {
                this._zCalltype = value;
            }
        }

        [PropertyMapping(MatchName = "zlocation")]
        public string ZLocation
        {
            get
            {
                return this._zlocation;
            }
            set
            {
                this._zlocation = value;
            }
        }
        //用于判断是否是facetime的字段
        [PropertyMapping(MatchName = "zface_time_data")]
        public int FaceTimeData
        {
            get
            {
                return this._faceTimeData;
            }
            set
            {
                this._faceTimeData = value;
            }
        }
        /// <summary>
        ///facetime特有的字段
        /// </summary>
        [PropertyMapping(MatchName = "face_time_data")]
        public byte[] FaceTimeByte
        {
            get
            {
                return this._faceTimeByte;
            }
            set
            {
                this._faceTimeByte = value;
            }
        }

        /// <summary>
        /// 是否可以通过：1，可以：0，不可以
        /// </summary>
        public int ZNumberAvailability
        {
            // Unlike the other int flags here, ZNumberAvailability has no mapping attribute, so it
            // holds 0 until a caller sets it.
            get
            {
                return this._zNumberAvailability;
            }
            set
            {
                this._zNumberAvailability = value;
            }
        }

        /// <summary>
        /// 是否已经主动发起拨打
        /// </summary>
        [PropertyMapping(MatchName = "zoriginated")]
        public int ZOriginated
        {
            get
            {
                return this._zOriginated;
            }
            set
            {
                this._zOriginated = value;
            }
        }

        /// <summary>
        /// 是否已阅读
        /// </summary>
        [PropertyMapping(MatchName = "zread,read")]
        public int Read
        {
            get
            {
                return this._read;
            }
            set
            {
                this._read = value;
            }
        }

        /// <summary>
        /// 呼叫时间
        /// </summary>
        [PropertyMapping(MatchName = "zdate,date")]
        public double Date
        {
            get
            {
                return this._date;
            }
            set
            {
                this._date = value;
            }
        }

        /// <summary>
        /// 呼叫时间
        /// </summary>
        public string DateText
        {
            get
            {
                return this.dateText;
            }
            set
            {
                this.dateText = value;
            }
        }



        /// <summary>
        /// 持续时间
        /// </summary>
        [PropertyMapping(MatchName = "zduration,duration")]
        public int Duration
        {
            get
            {
                return this._duration;
            }
            set
            {
                this._duration = value;
            }
        }

       /// <summary>
        /// 持续时间
        /// </summary>
        public string DurationText
        {
            get
            {
                return this.durationText;
            }
            set
            {
                this.durationText = value;
            }
        }



        /// <summary>
        /// 姓名
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// 地址
        /// </summary>
        [PropertyMapping(MatchName = "zaddress,address")]
        public string Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
            }
        }

        /// <summary>
        /// 国家代码
        /// </summary>
        [PropertyMapping(MatchName = "ziso_country_code,country_code")]
        public string CountryCode
        {
            get
            {
                return this.countryCode;
            }
            set
            {
                this.countryCode = value;
            }
        }

        public string UniqueId
        {
            get
            {
                return this.uniqueId;
            }
            set
            {
                this.uniqueId = value;
            }
        }

        /// <summary>
        /// Mapped only to "flags", with no z-prefixed alternative, unlike Read, Date and Duration.
        /// </summary>
        [PropertyMapping(MatchName = "flags")]
        public int Flags
        {
            get
            {
                return this._flags;
            }
            set
            {
                this._flags = value;
            }
        }

        [PropertyMapping(MatchName = "id")]
        public int Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }

        /// <summary>
        /// Kept beside the raw ints; assigning it changes neither ZCalltype nor Flags nor any other
        /// field.
        /// </summary>
        public CallingFlags CallingType
        {
            get
            {
                return this._callingType;
            }
            set
            {
                this._callingType = value;

            }
        }

    }
}

/*
 * Builds a snapshot of one connected device from an iDevice object. The constructor copies the
 * serial and device id and reads a string-keyed property dictionary. From it, it derives the
 * device type and family, parses the numeric storage, battery and chip fields with fallback
 * values, fills fixed artwork and photo format lists, and decides the AirSync flag. The read-only
 * capability properties then answer from Family, Version and IsIosDevice, so they depend on the
 * constructor having set those first. Only IsWifiConnection reads the stored device again after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace DeviceConnector
{
    /// <summary>
    /// Holds information about a iPod/iDevice including the serial number and firewire id.
    /// Also holds what types of functionalities it supports, like what kind of videos/artwork
    /// </summary>
    public class iDeviceInfo
    {
        #region Constructor
        /// <summary>
		/// The constructor accepts an iDevice object and uses that device's information
		/// to fill in the properties of this object.
        /// </summary>
		/// <param name="dev">iDevice object that holds potential device</param>
		public iDeviceInfo(iDevice dev)
		{
            //Store the device
            _device = dev;

            //Initialize device attirbutes
            _serial = _device.SerialNumber;
            // The device id is kept unchanged; FirewireId later takes its first 16 characters, and
            // SerialNumberForHashing returns it whole.
            _deviceId = _device.DeviceId;

            Dictionary<string, string> ideviceproperty = new Dictionary<string, string>();
            // Every later lookup reads the device's own dictionary. A missing key falls back to an
            // empty string or a number, so the constructor never needs a key to be present.
            ideviceproperty = _device.iDeviceProperty;

            //Device name 
            if (ideviceproperty.ContainsKey("DeviceName"))
                this.DeviceName = ideviceproperty["DeviceName"].ToString().Trim();
            else
                this.DeviceName = "";

            // Handled like DeviceName: the value is trimmed, and a missing key gives an empty
            // string rather than null.
            if (ideviceproperty.ContainsKey("DeviceColor"))
                this.DeviceColor = ideviceproperty["DeviceColor"].ToString().Trim();
            else
                this.DeviceColor = "";

            //Device class
            if (ideviceproperty.ContainsKey("DeviceClass"))
            {
                // The test is reversed: it asks whether the lowercase enum name contains the
                // trimmed lowercase class value. "iPhone" gives "iphone" and matches; "iPad" fails
                // "iphone" and matches "ipad"; anything else, such as "iPod", becomes iPodTouch. A
                // null value becomes an empty string, which every string contains, so it maps to
                // iPhone, and so would a partial value such as "phone".
                if (DeviceTypeEnum.iPhone.ToString().ToLower().Contains(ideviceproperty["DeviceClass"] != null ? ideviceproperty["DeviceClass"].ToLower().Trim() : string.Empty))
                    this.DeviceType = DeviceTypeEnum.iPhone;
                else if (DeviceTypeEnum.iPad.ToString().ToLower().Contains(ideviceproperty["DeviceClass"] != null ? ideviceproperty["DeviceClass"].ToLower().Trim() : string.Empty))
                    this.DeviceType = DeviceTypeEnum.iPad;
                else
                    this.DeviceType = DeviceTypeEnum.iPodTouch;
            }
            else
            {
                // A missing DeviceClass key gives unknown, while a present but unrecognised value
                // gives iPodTouch, so the two cases stay distinct.
                this.DeviceType = DeviceTypeEnum.unknown;
            }
            //Product type
            if (ideviceproperty.ContainsKey("ProductType"))
                this.ProductType = ideviceproperty["ProductType"].ToString().Trim();
            else
                this.ProductType = "";

            //Device Family
            switch (this.ProductType)
            {
                // Cases match the whole trimmed ProductType exactly and by case. Several
                // identifiers can share one family, and anything unlisted, including an empty
                // string, falls to Unknown.
                case "iPod1,1":
                    this.Family = DeviceFamily.iPod_Touch_1;
                    break;
                case "iPod2,1":
                    this.Family = DeviceFamily.iPod_Touch_2;
                    break;
                case "iPod3,1":
                    this.Family = DeviceFamily.iPod_Touch_3;
                    break;
                case "iPod4,1":
                    this.Family = DeviceFamily.iPod_Touch_4;
                    break;
                case "iPod5,1":
                    this.Family = DeviceFamily.iPod_Touch_5;
                    break;
                case "iPhone1,1":
                    this.Family = DeviceFamily.iPhone;
                    break;
                case "iPhone1,2":
                    this.Family = DeviceFamily.iPhone_3G;
                    break;
                case "iPhone2,1":
                    this.Family = DeviceFamily.iPhone_3GS;
                    break;
                case "iPhone3,1":
                case "iPhone3,2":
                case "iPhone3,3":
                    this.Family = DeviceFamily.iPhone_4;
                    break;
                case "iPhone4,1":
                    this.Family = DeviceFamily.iPhone_4S;
                    break;
                case "iPhone5,1":
                case "iPhone5,2":
                    this.Family = DeviceFamily.iPhone_5;
                    break;
                case "iPhone5,3":
                case "iPhone5,4":
                    this.Family = DeviceFamily.iPhone_5C;
                    break;
                case "iPhone6,1":
                case "iPhone6,2":
                    this.Family = DeviceFamily.iPhone_5S;
                    break;
                case "iPad1,1":
                    this.Family = DeviceFamily.iPad_1;
                    break;
                case "iPad2,1":
                case "iPad2,2":
                case "iPad2,3":
                case "iPad2,4":
                    this.Family = DeviceFamily.iPad_2;
                    break;
                case "iPad3,1":
                case "iPad3,2":
                case "iPad3,3":
                    // iPad3,1 to iPad3,3 map here, while iPad3,4 maps to iPad_4 below, so the
                    // comma suffix matters as well as the prefix.
                    this.Family = DeviceFamily.The_New_iPad;
                    break;
                case "iPad3,4":
                    this.Family = DeviceFamily.iPad_4;
                    break;
                case "iPad4,1":
                case "iPad4,2":
                    this.Family = DeviceFamily.iPad_Air;
                    break;
                // These share the iPad2 prefix but map to iPad_mini, not iPad_2, because matching
                // uses the full string; case order inside the switch has no effect.
                case "iPad2,5":
                case "iPad2,6":
                case "iPad2,7":
                    this.Family = DeviceFamily.iPad_mini;
                    break;
                case "iPad4,4":
                case "iPad4,5":
                    this.Family = DeviceFamily.iPad_mini_2;
                    break;
                default:
                    this.Family = DeviceFamily.Unknown;
                    break;
            }

            //Product Version.
            this.Version = _device.ProductVersion;

            // The artwork list gets the same three formats for every device, whatever its Family,
            // all with 16-bit RGB555 pixels.
            _artworkFormats.Add(new SupportedArtworkFormat(3005, PixelFormat.Format16bppRgb555));
            _artworkFormats.Add(new SupportedArtworkFormat(3006, PixelFormat.Format16bppRgb555, 8192));
            // The third format takes an extra constructor argument like the second, and it is
            // flagged VideoOnly before it is added.
            SupportedArtworkFormat s = new SupportedArtworkFormat(3007, PixelFormat.Format16bppRgb555, 16384);
            s.VideoOnly = true;
            _artworkFormats.Add(s);

            // Create all the known 'Photo' supported formats
            _photoFormats.Add(new SupportedArtworkFormat(3004, PixelFormat.Format16bppRgb555));
            // Four photo formats are added for every device, all with the same pixel format; the
            // list is not filtered by family.
            _photoFormats.Add(new SupportedArtworkFormat(3011, PixelFormat.Format16bppRgb555));
            _photoFormats.Add(new SupportedArtworkFormat(3008, PixelFormat.Format16bppRgb555));
            _photoFormats.Add(new SupportedArtworkFormat(3009, PixelFormat.Format16bppRgb555));

            //If phonenumber parameter exists
            if (ideviceproperty.ContainsKey("PhoneNumber"))
                this.PhoneNumber = ideviceproperty["PhoneNumber"] != null ? ideviceproperty["PhoneNumber"] : string.Empty;
            else
                this.PhoneNumber = "";

            //If BarreyCharging parameter exsits
            if (ideviceproperty.ContainsKey("BarreyCharging"))
                this.BarreyCharging = ideviceproperty["BarreyCharging"] == "0" ? false : true;
            else
                this.BarreyCharging = false;

            //If CurrentCapacity parmeter
            if (ideviceproperty.ContainsKey("CurrentCapacity"))
            {
                // long.Parse throws on a null, empty, non-numeric or out-of-range value, and the
                // catch turns that into 0. A missing key gives 100 instead, so "85" gives 85,
                // "85%" gives 0, and no key gives 100.
                try
                {
                    this.CurrentCapacity = long.Parse(ideviceproperty["CurrentCapacity"]);
                }
                catch
                {
                    this.CurrentCapacity = 0;
                }
            }
            else
                this.CurrentCapacity = 100;

            //If TotalDataAvailable parameter exsit
            if (ideviceproperty.ContainsKey("TotalDataAvailable"))
            {
                // Unlike CurrentCapacity, both a missing key and an unparsable value give 0 here,
                // so 0 cannot tell absence from a real zero.
                try
                {
                    this.TotalDataAvailable = long.Parse(ideviceproperty["TotalDataAvailable"]);
                }
                catch
                {
                    this.TotalDataAvailable = 0;
                }
            }
            else
                this.TotalDataAvailable = 0;

            //If TotalDataCapacity parameter exist
            if (ideviceproperty.ContainsKey("TotalDataCapacity"))
            {
                // Same parse-or-zero rule as TotalDataAvailable; the value is stored as reported,
                // without any unit conversion.
                try
                {
                    this.TotalDataCapacity = long.Parse(ideviceproperty["TotalDataCapacity"]);
                }
                catch
                {
                    this.TotalDataCapacity = 0;
                }
            }
            else
                this.TotalDataCapacity = 0;

            //If TotalDiskCapacity parameter exist
            if (ideviceproperty.ContainsKey("TotalDiskCapacity"))
            {
                // Same parse-or-zero rule; a value with separators or a unit suffix fails
                // long.Parse and becomes 0.
                try
                {
                    this.TotalDiskCapacity = long.Parse(ideviceproperty["TotalDiskCapacity"]);
                }
                catch
                {
                    this.TotalDiskCapacity = 0;
                }
            }
            else
                this.TotalDiskCapacity = 0;

            //if TotalSystemAvailable parameter exist
            if (ideviceproperty.ContainsKey("TotalSystemAvailable"))
            {
                // Same parse-or-zero rule as the other storage fields.
                try
                {
                    this.TotalSystemAvailable = long.Parse(ideviceproperty["TotalSystemAvailable"]);
                }
                catch
                {
                    this.TotalSystemAvailable = 0;
                }
            }
            else
                this.TotalSystemAvailable = 0;

            //if TotalSystemCapacity parameter exist
            if (ideviceproperty.ContainsKey("TotalSystemCapacity"))
            {
                // Same parse-or-zero rule as the other storage fields.
                try
                {
                    this.TotalSystemCapacity = long.Parse(ideviceproperty["TotalSystemCapacity"]);
                }
                catch
                {
                    this.TotalSystemCapacity = 0;
                }
            }
            else
                this.TotalSystemCapacity = 0;

            //If MobileApplicationUsage parameter exist
            if (ideviceproperty.ContainsKey("MobileApplicationUsage"))
            {
                // Same parse-or-zero rule as the other numeric fields.
                try
                {
                    this.MobileApplicationUsage = long.Parse(ideviceproperty["MobileApplicationUsage"]);
                }
                catch
                {
                    this.MobileApplicationUsage = 0;
                }
            }
            else
                this.MobileApplicationUsage = 0;

            //If UniqueChipID parameter exist
            if (ideviceproperty.ContainsKey("UniqueChipID"))
            {
                // The chip id is parsed as a signed decimal long. A hex string, or a decimal above
                // 9223372036854775807, throws and is stored as 0.
                try
                {
                    this.UniqueChipID = long.Parse(ideviceproperty["UniqueChipID"]);
                }
                catch
                {
                    this.UniqueChipID = 0;
                }
            }
            else
                this.UniqueChipID = 0;

            //TimeZoneOffsetFromUTC
            if (ideviceproperty.ContainsKey("TimeZoneOffsetFromUTC"))
            {
                try
                {
                    // Convert.ToInt64 returns 0 for a null string, where long.Parse would throw. A
                    // non-numeric value still throws FormatException and falls back to 0, the same
                    // as a missing key.
                    _timeZoneOffsetFromUTC = Convert.ToInt64(ideviceproperty["TimeZoneOffsetFromUTC"]);
                }
                catch
                {
                    _timeZoneOffsetFromUTC = 0;
                }
            }
            else
                _timeZoneOffsetFromUTC = 0;

            
            //If the device support AirSync
            _isairsync = _device.AirSync;

            // AirSync starts from the device's own flag, and the version check below can only turn
            // it on or, on a parse failure, off. With a null or empty Version the block is skipped
            // and the device flag stands.
            if (!string.IsNullOrEmpty(this.Version))
            {
                try
                {
                    // System.Version needs at least major.minor. "6.1.3" is at least 5.0 and
                    // forces true, and "4.3" keeps the device flag. "7" alone throws, so the catch
                    // sets false even when the device reported AirSync.
                    if (new Version(this.Version) >= new Version("5.0") && !_isairsync)
                    {
                        _isairsync = true;
                    }
                }
                catch
                {
                    _isairsync = false;
                }
            }

        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this device need to get Hash AB ChkSum
        /// </summary>
        public bool NeedHashABChkSum
        {
            get
            {
                // Defaults to false, so a family that neither branch covers, or a version at or
                // below 4.0, needs no hash.
                bool _bneedhash = false;

                // The Nano families are never produced by the constructor's switch, so this branch
                // is reached only after the public Family setter assigns one.
                if (this.Family == DeviceFamily.iPod_Nano_Gen6 || this.Family == DeviceFamily.iPod_Nano_Gen7)
                {
                    _bneedhash = true;
                }
                else if (this.IsIosDevice
                    && this.Version != null
                    && new Version(this.Version) > new Version("4.0"))
                {
                    // Reached only when Version is non-null and strictly above 4.0. "4.0" itself
                    // fails, while "4.0.1" passes, because a missing build number compares lower.
                    // A Version that does not parse throws from this getter, since nothing here
                    // catches it.
                    switch (this.Family)
                    {
                        //Ios Device
                        case DeviceFamily.Unknown:
                        // Unknown is listed, so an unrecognised ProductType on a version above 4.0
                        // still needs the hash. iPod_Touch 1 to 3, iPhone, iPhone_3G and
                        // iPhone_3GS are left out and fall to default.
                        case DeviceFamily.iPod_Touch_4:
                        case DeviceFamily.iPod_Touch_5:
                        case DeviceFamily.iPhone_4:
                        case DeviceFamily.iPhone_4S:
                        case DeviceFamily.iPhone_5:
                        case DeviceFamily.iPhone_5C:
                        case DeviceFamily.iPhone_5S:
                        case DeviceFamily.iPad_1:
                        case DeviceFamily.iPad_2:
                        case DeviceFamily.The_New_iPad:
                        case DeviceFamily.iPad_4:
                        case DeviceFamily.iPad_Air:
                        case DeviceFamily.iPad_mini:
                        case DeviceFamily.iPad_mini_2:
                            _bneedhash = true;
                            break;
                        default:
                            break;
                    }
                }

                return _bneedhash;
            }
        }

        /// <summary>
        /// Get weather this is an iDevice or not.
        /// </summary>
        public bool IsIosDevice
        {
            get
            {
                // Returns a constant true, so every getter that combines it with OR returns true,
                // and every AND with it reduces to its other test.
                return true;
            }
        }

        /// <summary>
        /// Get the firewire id of this current ipod (the first 16 hex digits of the device id)
        /// </summary>
        public string FirewireId 
        {
            get
            {
                // Takes the first 16 characters of the device id and uppercases them, so
                // "00a1b2c3d4e5f607..." gives "00A1B2C3D4E5F607". A device id shorter than 16
                // characters makes Substring throw ArgumentOutOfRangeException.
                return this._deviceId.Substring(0, 16).ToUpper();
            }
        }

		/// <summary>
		/// Gets the Serial Number of this device (Is already represented as a string)
		/// </summary>
        public string SerialNumber
        {
			get 
			{ 
                return this._serial; 
			}
		}

		/// <summary>
		/// Gets the Serial Number in its formated form which is what should be used when 
		/// doing the hashing.
		/// </summary>
		public string SerialNumberForHashing
		{
			get
			{
                // Returns the raw device id rather than _serial, and unlike FirewireId it is
                // neither cut nor uppercased.
                return this._deviceId;
			}
		}

        /// <summary>
        /// Gets a value indicating whether this iPod is a shuffle
        /// </summary>
        public bool IsShuffle
        {
            get
            {
                // The shuffle families never come out of the constructor's switch, so this is true
                // only after an outside assignment through the Family setter.
                if (this.Family == DeviceFamily.iPod_Shuffle_Gen1 ||
                    this.Family == DeviceFamily.iPod_Shuffle_Gen2 ||
                    this.Family == DeviceFamily.iPod_Shuffle_Gen3 ||
                    this.Family == DeviceFamily.iPod_Shuffle_Gen4)
                    return true;

                return false;
            }
        }

		/// <summary>
		/// Gets a value that indicates whether this iPod supports video playback or not.
		/// </summary>
		public bool IsSupportVideo
		{
			// The last condition, IsIosDevice, is constant true, so this getter returns true for
			// every Family and the family checks before it never decide the result.
			get
			{
				// Shuffles don't support video
                if (this.Family == DeviceFamily.iPod_Nano_Gen3
                    || this.Family == DeviceFamily.iPod_Nano_Gen4
                    || this.Family == DeviceFamily.iPod_Nano_Gen5
                    || this.Family == DeviceFamily.iPod_Nano_Gen7
                    || this.Family == DeviceFamily.iPod_Gen5
                    || this.Family == DeviceFamily.iPod_Classic
                    || this.IsIosDevice)
					return true;

				return false;
			}
		}

        /// <summary>
        /// IsSupportMovie, IsSupportTVShow and IsSupportMV all return IsSupportVideo, so changing
        /// that one getter changes all three.
        /// </summary>
        public bool IsSupportMovie
        {
            get
            {
                return this.IsSupportVideo;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether this ipod support TV Show
        /// </summary>
        public bool IsSupportTVShow
        {
            get
            {
                return this.IsSupportVideo;
            }
        }

        /// <summary>
        /// Gets a valud that indicates whether this ipod supports audio book.
        /// </summary>
        public bool IsSupportAudioBook
        {
            get
            {
                return true;
            }
        }
        public bool IsSupportMV
        {
            get
            {
                return this.IsSupportVideo;
            }
        }

        public bool IsSupportMusic
        {
            get
            {
                return true;
            }
        }

        public bool IsSupportIBook
        {
            get
            {
                // Follows IsIosDevice directly, so it is true for every instance.
                return this.IsIosDevice;
            }
        }

        public bool IsSupportiTunesU
        {
            get
            {
                // Because IsIosDevice is true, the Nano checks never change the result here.
                if (this.IsIosDevice
                    || this.Family == DeviceFamily.iPod_Nano_Gen6
                    || this.Family == DeviceFamily.iPod_Nano_Gen7
                    )
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        ///  Gets a value that indicates whether this device support ringtone or not.
        /// </summary>
        public bool IsSupportRingtone
        {
            get
            {
                if (this.IsIosDevice)
                {
                    // Needs both a listed family and a version above 4.0, for example iPhone_4
                    // with "4.1" is true and with "4.0" is false. Unknown, iPhone, iPhone_3G and
                    // iPod_Touch 1 to 3 are excluded, unlike in NeedHashABChkSum, where Unknown
                    // counts. The version is parsed only after a family matches, because &&
                    // short-circuits.
                    if ((this.Family == DeviceFamily.iPad_1
                        || this.Family == DeviceFamily.iPad_2
                        || this.Family == DeviceFamily.The_New_iPad
                        || this.Family == DeviceFamily.iPad_4
                        || this.Family == DeviceFamily.iPad_Air
                        || this.Family == DeviceFamily.iPad_mini
                        || this.Family == DeviceFamily.iPad_mini_2
                        || this.Family == DeviceFamily.iPhone_3GS
                        || this.Family == DeviceFamily.iPhone_4
                        || this.Family == DeviceFamily.iPhone_4S
                        || this.Family == DeviceFamily.iPhone_5
                        || this.Family == DeviceFamily.iPhone_5C
                        || this.Family == DeviceFamily.iPhone_5S
                        || this.Family == DeviceFamily.iPod_Touch_4
                        || this.Family == DeviceFamily.iPod_Touch_5
                        )
                        &&
                        (new Version(this.Version) > new Version("4.0"))
                    )
                        return true;
                }

                return false;
            }
        }

        public List<SupportedArtworkFormat> SupportedArtworkFormats
		{
            // Returns the list object itself, not a copy, so a caller who adds or removes entries
            // changes what this instance reports afterwards.
            get { return _artworkFormats; }
		}

        public string RawDeviceDescriptor
        {
            get
            {
                // Returns null for every device; no descriptor is built from the property
                // dictionary.
                return null;
            }
        }

        public List<SupportedArtworkFormat> SupportedPhotoFormats
        {
            // Like SupportedArtworkFormats, this exposes the live list that the constructor
            // filled.
            get { return _photoFormats; }
        }

        public bool IsSupportiPodcast
        {
            get
            {
                return true;
            }
        }

        public bool IsAirSync
        {
            get
            {
                // Reports the constructor's combined decision from the device flag and the version
                // check; it is not recomputed later.
                return this._isairsync;
            }
        }

        public bool IsSupportPlaylist
        {
            get
            {
                return true;
            }
        }

        public long TimeZoneOffsetFromUTC
        {
            // Holds the device's reported offset as parsed, with no conversion to hours or
            // minutes, and 0 when it was missing or unparsable.
            get { return _timeZoneOffsetFromUTC; }
        }

        //If the device is connect to the computer by wifi
        public bool IsWifiConnection
        {
            get
            {
                // Reads ConnectType from the stored device on each call rather than caching it, so
                // it reflects whatever the device reports at call time.
                if (this._device.ConnectType == ConnetTypeEnum.WifiConnect)
                    return true;

                return false;
            }
        }


        #endregion Properties

        #region Private

        /// <summary>
        /// The only field kept for use after construction, by IsWifiConnection; the others are
        /// copied out once.
        /// </summary>
        private iDevice _device;
        private string _serial;
        /// <summary>
        /// The source for both FirewireId and SerialNumberForHashing; it must be at least 16
        /// characters for FirewireId to work.
        /// </summary>
        private string _deviceId;

        private string _deviceName;
        private string _deviceColor;
        private DeviceTypeEnum _deviceType;
        private string _productType;
        private DeviceFamily _family;
        private string _version;

        /// <summary>
        /// Set only in the constructor: first from the device, then possibly overridden by the
        /// version check.
        /// </summary>
        private bool _isairsync;

        private long _timeZoneOffsetFromUTC;

        /// <summary>
        /// Device name as set by the user
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

        /// <summary>
        /// Device Color
        /// </summary>
        public string DeviceColor
        {
            get { return _deviceColor; }
            set { _deviceColor = value; }
        }

        /// <summary>
        /// Device type like iPhone,iPod,iPad
        /// </summary>
        public DeviceTypeEnum DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        /// <summary>
        /// The type of the device in a slightly more detail
        /// </summary>
        public string ProductType
        {
            get { return _productType; }
            set { _productType = value; }
        }

        /// <summary>
        /// The family that the device belongs to
        /// </summary>
        public DeviceFamily Family
        {
            get { return _family; }
            set { _family = value; }
        }

        /// <summary>
        /// The firmware version that the device is using
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
                
        /// <summary>
        /// Device PhoneNumber
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Device TotalVolume
        /// </summary>
        public string TotalVolume { get; set; }

        /// <summary>
        /// Device BarreyChanging
        /// </summary>
        public bool BarreyCharging { get; set; }

        /// <summary>
        /// Device CurrentCapacity
        /// </summary>
        public long CurrentCapacity { get; set; }

        /// <summary>
        /// TotalDataAvailable
        /// </summary>
        public long TotalDataAvailable { get; set; }

        /// <summary>
        /// TotalDataCapacity
        /// </summary>
        public long TotalDataCapacity { get; set; }

        /// <summary>
        /// TotalDiskCapacity
        /// </summary>
        public long TotalDiskCapacity { get; set; }

        /// <summary>
        /// TotalSystemAvailable
        /// </summary>
        public long TotalSystemAvailable { get; set; }

        /// <summary>
        /// TotalSystemCapacity
        /// </summary>
        public long TotalSystemCapacity { get; set; }

        /// <summary>
        /// MobileApplicationUsage
        /// </summary>
        public long MobileApplicationUsage { get; set; }

        /// <summary>
        /// UniqueChipID;
        /// </summary>
        public long UniqueChipID { get; set; }

        #endregion Private

        #region SupportedFormats

        /// <summary>
        /// Field initializers run before the constructor body, so both lists already exist when the
        /// constructor adds its formats.
        /// </summary>
        List<SupportedArtworkFormat> _artworkFormats = new List<SupportedArtworkFormat>();
        List<SupportedArtworkFormat> _photoFormats = new List<SupportedArtworkFormat>();


        #endregion SupportedFormats
    }
}

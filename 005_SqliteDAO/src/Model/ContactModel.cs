/*
 * Holds one contact with name parts, work fields, a note, a birthday value, an image, search
 * strings, per-kind text fields and a list of ContactDetailModel entries, on top of
 * DataBaseModel's flags. Nine mapped properties list two comma-separated names whose numeric
 * prefixes differ by one, such as "c6Organization,c7Organization", and six list a single name.
 * ContactName is the only setter with logic, trimming non-empty input. Nothing here builds
 * DisplayName or ContactName from the name parts, so both stay as a caller sets them.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    public class ContactModel : DataBaseModel
    {
        #region Private Field
        private int _rowID;
        private string _displayName = "";
        private string _contactName = "";
        private string _firstName = "";
        private string _middleName = "";
        private string _lastName = "";
        private string _nickName = "";
        /// <summary>
        /// _company has no mapping attribute while _organization has one, and nothing here copies
        /// either into the other.
        /// </summary>
        private string _company = "";
        private string _organization = "";
        private string _department = "";
        private string _jobTitle = "";
        private string _note = "";
        /// <summary>
        /// A plain double with no date conversion in this class; BirthDay reads 0 until set.
        /// </summary>
        private double _birthDay;
        /// <summary>
        /// No initializer, so Image is null until set; the setter keeps the caller's array
        /// reference, so later writes to that array show through the property.
        /// </summary>
        private byte[] _image;
        /// <summary>
        /// The three search strings start empty and carry no mapping attribute, so they hold only
        /// what a caller assigns.
        /// </summary>
        private string _searchPhone = "";
        private string _searchEmail = "";
        private string _searchURL = "";
        /// <summary>
        /// Starts empty and is not filled from Image by anything in this class.
        /// </summary>
        private string _cachesAddress="";

        /// <summary>
        /// Unlike most fields this list has no initializer, so ContactDetailList is null on a new
        /// contact; code that adds details must create or assign the list first.
        /// </summary>
        private List<ContactDetailModel> _contactDetailList;

        /// <summary>
        /// These four text fields start empty; nothing here keeps them in step with
        /// ContactDetailList or the search strings.
        /// </summary>
        private string _c15PhoneText = "";
        private string _c16EmailText = "";
        private string _c17AddressText = "";
        private string _c19URLText = "";
        /// <summary>
        /// _property and _value are mapped to "property" and "value"; ContactDetailModel has
        /// members with the same names, but these fields are separate from any entry in the list.
        /// </summary>
        private int _property;
        private string _value = "";
        #endregion
        #region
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

        public string DisplayName
        {
            get
            {
                return this._displayName;
            }
            set
            {
                this._displayName = value;
            }
        }

        /// <summary>
        /// ContactName differs from DisplayName only in that its setter trims; both start empty and
        /// neither is mapped.
        /// </summary>
        public string ContactName
        {
            get
            {
                return this._contactName;
            }
            set
            {
                // Trims only non-empty input: "  abc " is stored as "abc", while null and "" are
                // stored as given, so null is kept rather than turned into "". An all-space value
                // such as "   " is non-empty and becomes "" after trimming.
                if (!string.IsNullOrEmpty(value))
                {
                    this._contactName = value.Trim();
                }
                else
                {
                    this._contactName = value;
                }
            }
        }

        [PropertyMapping(MatchName = "c0First")]
        public string FirstName
        {
            get
            {
                return this._firstName;
            }
            set
            {
                this._firstName = value;
            }
        }

        [PropertyMapping(MatchName = "c2Middle")]
        public string MiddleName
        {
            get
            {
                return this._middleName;
            }
            set
            {
                this._middleName = value;
            }
        }

        [PropertyMapping(MatchName = "c1Last")]
        public string LastName
        {
            get
            {
                return this._lastName;
            }
            set
            {
                this._lastName = value;
            }
        }

        /// <summary>
        /// "c11Nickname" shares its number with "c11JobTitle" on JobTitle, but the full names
        /// differ, so the two attributes never list the same name.
        /// </summary>
        [PropertyMapping(MatchName = "c11Nickname")]
        public string NickName
        {
            get
            {
                return this._nickName;
            }
            set
            {
                this._nickName = value;
            }
        }

        public string Company
        {
            get
            {
                return this._company;
            }
            set
            {
                this._company = value;
            }
        }
        [PropertyMapping(MatchName = "c6Organization,c7Organization")]
        public string Organization
        {
            get
            {
                return this._organization;
            }
            set
            {
                this._organization = value;
            }
        }
        [PropertyMapping(MatchName = "c7Department,c8Department")]
        public string Department
        {
            get
            {
                return this._department;
            }
            set
            {
                this._department = value;
            }
        }
        [PropertyMapping(MatchName = "c10JobTitle,c11JobTitle")]
        public string JobTitle
        {
            get
            {
                return this._jobTitle;
            }
            set
            {
                this._jobTitle = value;
            }
        }
        [PropertyMapping(MatchName = "c9Birthday,c10Birthday")]
        public double BirthDay
        {
            get
            {
                return this._birthDay;
            }
            set
            {
                this._birthDay = value;
            }
        }
        [PropertyMapping(MatchName = "c8Note,c9Note")]
        public string Note
        {
            get
            {
                return this._note;
            }
            set
            {
                this._note = value;
            }
        }

        public string SearchPhone
        {
            get
            {
                return this._searchPhone;
            }
            set
            {
                this._searchPhone = value;
            }
        }

        public string SearchEmail
        {
            get
            {
                return this._searchEmail;
            }
            set
            {
                this._searchEmail = value;
            }
        }
        public string SearchURL
        {
            get
            {
                return this._searchURL;
            }
            set
            {
                this._searchURL = value;
            }
        }

        public byte[] Image
        {
            get
            {
                return this._image;
            }
            set
            {
                this._image = value;
            }
        }

        /// <summary>
        /// 保存该联系人头像的缓存路径
        /// </summary>
        public string CachesAddress
        {
            get
            {
                return this._cachesAddress;
            }
            set
            {
                this._cachesAddress = value;
            }
        }

        public List<ContactDetailModel> ContactDetailList
        {
            get
            {
                return this._contactDetailList;
            }
            set
            {
                this._contactDetailList = value;
            }
        }
        [PropertyMapping(MatchName = "c15Phone,c16Phone")]
        public string C15PhoneText
        {
            get
            {
                return this._c15PhoneText;
            }
            set
            {
                this._c15PhoneText = value;
            }
        }
        [PropertyMapping(MatchName = "c16Email,c17Email")]
        public string C16EmailText
        {
            get
            {
                return this._c16EmailText;
            }
            set
            {
                this._c16EmailText = value;
            }
        }
        [PropertyMapping(MatchName = "c17Address,c18Address")]
        public string C17AddressText
        {
            get
            {
                return this._c17AddressText;
            }
            set
            {
                this._c17AddressText = value;
            }
        }

        [PropertyMapping(MatchName = "c19URL,c20URL")]
        public string C19URLText
        {
            get
            {
                return this._c19URLText;
            }
            set
            {
                this._c19URLText = value;
            }
        }

        [PropertyMapping(MatchName = "property")]
        public int Property
        {
            get
            {
                return this._property;
            }
            set
            {
                this._property = value;
            }
        }

        [PropertyMapping(MatchName = "value")]
        public string Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }
        #endregion

    }
}

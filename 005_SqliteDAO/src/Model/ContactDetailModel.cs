/*
 * Holds one detail line of a contact: a label and value with a ContactContentType, address parts,
 * a service name, a date and numeric ids. It does not derive from DataBaseModel and carries no
 * PropertyMapping attributes, so it has no selection or delete flag of its own. Each property
 * stores and returns its field without checks or conversion; setting Street, for example, does not
 * change Value, and the address parts are never joined here.
 */
namespace SqliteDAO.Model
{
    public class ContactDetailModel
    {

        #region Private Field
        /// <summary>
        /// Every string field starts as "", so a new detail returns "" rather than null from each
        /// string property; the numeric fields start at 0.
        /// </summary>
        private string _uID = "";
        private int _identifier;
        private string _label = "";
        private string _value = "";
        /// <summary>
        /// No initializer, so ContentType holds the default value of ContactContentType until a
        /// caller sets it.
        /// </summary>
        private ContactContentType _contentType;
        /// <summary>
        /// Backs PotalCode, spelled as it stands; it is stored apart from the other address parts
        /// and from Value.
        /// </summary>
        private string _potalCode = "";
        private string _countryCode = "";
        private string _country = "";
        private string _state = "";
        private string _street = "";
        private string _city = "";
        private string _service = "";
        /// <summary>
        /// A plain double with no unit fixed here and no text form in this class.
        /// </summary>
        private double _date;
        private int _property;
        /// <summary>
        /// _recordId, _identifier and _property are independent ints; nothing here ties RecordId to
        /// a ContactModel's RowID.
        /// </summary>
        private int _recordId;
        #endregion

        public string UID
        {
            get
            {
                return this._uID;
            }
            set
            {
                this._uID = value;
            }
        }
        public int Identifier
        {
            get
            {
                return this._identifier;
            }
            set
            {
                this._identifier = value;
            }
        }
        public string Label
        {
            get
            {
                return this._label;
            }
            set
            {
                this._label = value;
            }
        }


        /// <summary>
        /// Setting Value leaves Label, Service and the address parts untouched, and setting them
        /// leaves Value untouched.
        /// </summary>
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

        public ContactContentType ContentType
        {
            get
            {
                return this._contentType;
            }
            set
            {
                this._contentType = value;
            }
        }


        public string PotalCode
        {
            get
            {
                return this._potalCode;
            }
            set
            {
                this._potalCode = value;
            }
        }


        public string CountryCode
        {
            get
            {
                return this._countryCode;
            }
            set
            {
                this._countryCode = value;
            }
        }

        public string Country
        {
            get
            {
                return this._country;
            }
            set
            {
                this._country = value;
            }
        }

        public string State
        {
            get
            {
                return this._state;
            }
            set
            {
                this._state = value;
            }
        }

        public string Street
        {
            get
            {
                return this._street;
            }
            set
            {
                this._street = value;
            }
        }

        public string City
        {
            get
            {
                return this._city;
            }
            set
            {
                this._city = value;
            }
        }

        public string Service
        {
            get
            {
                return this._service;
            }
            set
            {
                this._service = value;
            }
        }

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


        public int RecordId
        {
            get
            {
                return this._recordId;
            }
            set
            {
                this._recordId = value;
            }
        }

    }
}

/*
 * Holds one contact's data for binding: names, company fields, notes, birthdate, photo bytes, and
 * a ValueList of ContactValueViewModel entries, each tagged with a ContactContentType. Most
 * setters raise OnPropertyChanged so that bound views update. CreateSortCategory derives the group
 * label SortCategory and the numeric key CategoryVal from the current names, so it must run after
 * they are set. ContactValueViewModel is one phone, email, URL, IM, relation, anniversary or
 * address entry, and which of its fields carry data depends on ContentType, as the export code in
 * ContactDetailViewModel reads them.
 */
using BackupProject.DataCenter;
using ContactContentType = SqliteDAO.Model.ContactContentType;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class ContactViewModel : DataViewModelBase
    {
        #region field

        /// <summary>
        /// Name fields start as empty strings rather than null.
        /// </summary>
        private string _firstName = "";

        public string FirstName
        {
            get { return _firstName; }
            set {
                _firstName = value;
                this.OnPropertyChanged("FirstName");
            }
        }

        private string _lastName = "";
        public string LastName
        {
            get { return _lastName; }
            set {
                _lastName = value;
                this.OnPropertyChanged("LastName");
            }
        }

        private string _middleName = "";
        public string MiddleName
        {
            get { return _middleName; }
            set {
                _middleName = value;
                this.OnPropertyChanged("MiddleName");
            }
        }

        private string _prefix = "";
        public string Prefix
        {
            get { return _prefix; }
            set {
                _prefix = value;
                this.OnPropertyChanged("Prefix");
            }
        }

        private string _suffix = "";
        public string Suffix
        {
            get { return _suffix; }
            set {
                _suffix = value;
                this.OnPropertyChanged("Suffix");
            }
        }

        private string _firstNameYomi = "";
        public string FirstNameYomi
        {
            get { return _firstNameYomi; }
            set {
                _firstNameYomi = value;
                this.OnPropertyChanged("FirstNameYomi");
            }
        }

        private string _lastNameYomi = "";
        public string LastNameYomi
        {
            get { return _lastNameYomi; }
            set { 
                _lastNameYomi = value;
                this.OnPropertyChanged("LastNameYomi");
            }
        }

        private string _nickName = "";
        public string NickName
        {
            get { return _nickName; }
            set {
                _nickName = value;
                this.OnPropertyChanged("NickName");
            }

        }

        private string _notes = "";
        public string Notes
        {
            get { return _notes; }
            set { 
                _notes = value;
                this.OnPropertyChanged("Notes");
            }
        }

        private string _company = "";
        public string Company
        {
            get { return _company; }
            set {
                _company = value;
                this.OnPropertyChanged("Company");
            }
        }

        private string _department = "";
        public string Department
        {
            get { return _department; }
            set {
                _department = value;
                this.OnPropertyChanged("Department");
            }
        }

        private string _jobTitle = "";
        public string JobTitle
        {
            get { return _jobTitle; }
            set {
                _jobTitle = value;
                this.OnPropertyChanged("JobTitle");
            }
        }

        /// <summary>
        /// Null means no birthdate, and both export formats then leave it out.
        /// </summary>
        private DateTime? _birthdate = null;
        public DateTime? Birthdate
        {
            get { return _birthdate; }
            set { 
                _birthdate = value;
                this.OnPropertyChanged("Birthdate");
            }
        }

        /// <summary>
        /// Raw photo bytes; nothing in this class converts them for display.
        /// </summary>
        private byte[] _image;
        public byte[] Image
        {
            get { return _image; }
            set {
                _image = value;
                this.OnPropertyChanged("Image");
            }
        }

        private BitmapSource _imageIconSource = null;
        public BitmapSource ImageIconSource
        {
            // While the backing field is null, each read loads the bundled contact.png from a pack
            // URI and returns a new BitmapImage without storing it; if loading throws, it returns
            // null. A value assigned through the setter is returned as is.
            get 
            {
                if (_imageIconSource == null)
                {
                    try
                    {
                        Uri styleUri = new Uri("pack://application:,,,../../Resources/Images/DataDetailView/contact.png");
                        return new BitmapImage(styleUri);
                    }
                    catch
                    {
                        _imageIconSource = null;
                    }
                }
                return _imageIconSource;
            }
            set
            {
                _imageIconSource = value;
                this.OnPropertyChanged("ImageIconSource");
            }
        }

        /// <summary>
        /// 界面多处需要全名，但没有这个属性
        /// 但在创建vcf文件和csv文件时需要全名
        /// </summary>
        public string FullName
        {
            get
            {
                // Always the first name, a space, then the last name, so "Ann" with an empty last
                // name gives "Ann ". The setter does not store its value and only raises change
                // notification.
                string fullName = FirstName + " " + LastName;
                return fullName;
            }
            set
            {
                this.OnPropertyChanged("FullName");
            }
        }

        /// <summary>
        /// Holds all multi-valued entries; replacing the list raises no change notification.
        /// </summary>
        private List<ContactValueViewModel> _valueList = new List<ContactValueViewModel>();
        public List<ContactValueViewModel> ValueList
        {
            get { return _valueList; }
            set
            {
                _valueList = value;
            }
        }

        /// <summary>
        /// 联系人的类型id，不显示在界面上，只是为了排序使用
        /// </summary>
        private int _categoryVal = 0;
        public int CategoryVal
        {
            get { return _categoryVal; }
            set
            {
                _categoryVal = value;
                this.OnPropertyChanged("CategoryVal");
            }
        }

        /// <summary>
        /// 界面显示的分类，是一个字符串转成的大写
        /// </summary>
        private string _sortCategory = "";
        public string SortCategory
        {
            get { return _sortCategory; }
            set 
            {
                _sortCategory = value;
                this.OnPropertyChanged("SortCategory");
            }
        }
        /// <summary>
        /// Takes the first character of LastName, else FirstName, else MiddleName, else '#'. An
        /// ASCII letter becomes its upper-case form with its character code as CategoryVal, e.g.
        /// "lee" gives "L" and 76. A numeric character gives "*" and 123, and anything else,
        /// including non-ASCII letters, gives "#" and 124. Both 123 and 124 are above every
        /// upper-case letter code, 65 to 90.
        /// </summary>
        public void CreateSortCategory()
        {
            char circleChar;
            if (!string.IsNullOrEmpty(LastName))
            {
                circleChar = LastName[0];
            }
            else if (!string.IsNullOrEmpty(FirstName))
            {
                circleChar = FirstName[0];
            }
                //当上述两个都为空时，用中间名来判断
            else if (!string.IsNullOrEmpty(MiddleName))
            {
                circleChar = MiddleName[0];
            }
            else
            {
                circleChar = '#';
            }
            if (IsCharLetter(circleChar))
            {
                SortCategory = circleChar.ToString().ToUpper();
                // CategoryVal is taken from the upper-cased letter, so "a" and "A" share the key
                // 65.
                CategoryVal = SortCategory[0];
            }
            else if (char.IsNumber(circleChar))
            {
                SortCategory = "*";
                CategoryVal = 123;
            }
            else
            {
                SortCategory = "#";
                CategoryVal = 124; 
            }
        }
        /// <summary>
        ///  //A-Z       65-90             //a-z       97-122
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private bool IsSpecialChar(char c)
        {
            // True for codes below 64, from 91 to 95, and from 123 to 126; e.g. '@' (64) and '`'
            // (96) fall in none of these ranges.
            int valInt = (int)c;
            if (valInt < 64 || (valInt >= 91 && valInt < 96) || (valInt >= 123 && valInt < 127))
            {
                return true;
            }
            return false;
        }
        private bool IsCharLetter(char c)
        {
            int valInt = (int)c;
            // Accepts only ASCII A to Z and a to z; letters with accents or from other scripts
            // return false.
            if ((valInt > 64 && valInt < 91) || (valInt > 96 && valInt < 123))
            {
                return true;
            }
            return false;
        }

        #endregion
        public ContactViewModel()
        {

        }
    }

    public class ContactValueViewModel:ViewModelBase
    {
        /// <summary>
        /// ContentType decides which other fields hold the entry's data; its setter raises no
        /// change notification.
        /// </summary>
        private ContactContentType _contentType;
        public ContactContentType ContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }
        /// <summary>
        /// Label becomes the TYPE parameter in most vCard lines, and phone labels are mapped or
        /// lower-cased first.
        /// </summary>
        private string _label = "";
        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                this.OnPropertyChanged("Label");
            }
        }
        private string _value = "";
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                this.OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// The export code reads Service only for IM entries.
        /// </summary>
        private string _service = "";
        public string Service
        {
            get { return _service; }
            set 
            {
                _service = value;
                this.OnPropertyChanged("Service");
            }
        }

        /// <summary>
        /// Read for anniversary entries; null leaves the date out of both export formats.
        /// </summary>
        private DateTime? _date = null;
        public DateTime? Date
        {
            get { return _date; }
            set 
            {
                _date = value;
                this.OnPropertyChanged("Date");
            }
        }

        /// <summary>
        /// City, Street, State, Country, PostalCode and CountryCode are read for address entries;
        /// CountryCode appears only in the CSV output.
        /// </summary>
        private string _city = "";
        public string City
        {
            get { return _city; }
            set 
            {
                _city = value;
                this.OnPropertyChanged("City");
            }
        }

        private string _street = "";
        public string Street
        {
            get { return _street; }
            set
            {
                _street = value;
                this.OnPropertyChanged("Street");
            }
        }

        private string _state = "";
        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                this.OnPropertyChanged("State");
            }
        }

        private string _country = "";
        public string Country
        {
            get { return _country; }
            set
            {
                _country = value;
                this.OnPropertyChanged("Country");
            }
        }

        private string _postalCode = "";
        public string PostalCode
        {
            get { return _postalCode; }
            set
            {
                _postalCode = value;
                this.OnPropertyChanged("PostalCode");
            }
        }

        private string _countryCode = "";
        public string CountryCode
        {
            get { return _countryCode; }
            set 
            {
                _countryCode = value;
                this.OnPropertyChanged("CountryCode");
            }
        }
        public ContactValueViewModel()
        { }
    }
}

/*
 * Holds the data of one recovered note for binding: row id, author, title, content, and creation
 * and modification dates, each both as a nullable DateTime and as a display string, plus a text
 * decoration. Every setter except RowId's raises OnPropertyChanged, so bound views update on
 * change. The detail view model reads Title, Content and ModifyDateString for search and export.
 */
using System;
using System.Windows;
using System.Windows.Documents;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class NoteViewModel : DataViewModelBase
    {
        /// <summary>
        /// Stays -1 until set; its setter raises no change notification.
        /// </summary>
        int _rowId = -1;
        string _author = "";
        string _title = "";
        /// <summary>
        /// Starts as the shared Underline decoration collection.
        /// </summary>
        TextDecorationCollection _decortion = TextDecorations.Underline;
        string _content = "";

        DateTime? _creatDate = null;
        /// <summary>
        /// Starts null, unlike the other strings, which start as "".
        /// </summary>
        string _creatDateString;
        DateTime? _modifyDate = null;
        string _modifyDateString = "";
        public int RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }
        public string Author
        {
            get { return _author; }
            set { _author = value; OnPropertyChanged("Author"); }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        public TextDecorationCollection Decortion
        {
            get { return _decortion; }
            set { _decortion = value; OnPropertyChanged("Decortion"); }
        }
        public string Content
        {
            get { return _content; }
            set { _content = value; OnPropertyChanged("Content"); }
        }
        public DateTime? CreatDate
        {
            get { return _creatDate; }
            set { _creatDate = value; OnPropertyChanged("CreatDate"); }
        }
        public string CreatDateString
        {
            get { return _creatDateString; }
            set { _creatDateString = value; OnPropertyChanged("CreatDateString"); }
        }
        public DateTime? ModifyDate
        {
            get { return _modifyDate; }
            set { _modifyDate = value; OnPropertyChanged("ModifyDate"); }
        }
        public string ModifyDateString
        {
            get { return _modifyDateString; }
            set { _modifyDateString = value; OnPropertyChanged("ModifyDateString"); }
        }
        public NoteViewModel() { }
    }
}

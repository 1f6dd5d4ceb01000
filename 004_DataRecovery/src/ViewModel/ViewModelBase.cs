/*
 * Gives each view model change notification through OnPropertyChanged, and a TitleName property
 * that uses it.
 */
using System.ComponentModel;

namespace DataRecovery.ViewModel
{
    /// <summary>
    /// ViewModel基类：属性变更通知和标题
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _titleName = "";

        public string TitleName
        {
            get { return _titleName; }
            set
            {
                _titleName = value;
                this.OnPropertyChanged("TitleName");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local first, so a handler removed between the null test and the call
            // can't lead to calling null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

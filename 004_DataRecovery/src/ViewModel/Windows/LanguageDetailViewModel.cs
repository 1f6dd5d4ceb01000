/*
 * Holds one interface language offered in a list: its name, flag image, resource file and whether
 * it is selected.
 */
namespace DataRecovery.ViewModel.Windows
{
    /// <summary>
    /// 一种界面语言：语言名（如"fr-FR"）、国旗图片、资源文件，是否选中
    /// </summary>
    public class LanguageDetailViewModel : ViewModelBase
    {
        private bool _isSelected;

        /// <summary>
        /// CountryName isn't set here and stays null until it is assigned.
        /// </summary>
        public LanguageDetailViewModel(string languageName, string imagePath, string resourcePath)
        {
            this.LanguageName = languageName;
            this.ImagePath = imagePath;
            this.ResourcePath = resourcePath;
        }

        public string LanguageName { get; set; }

        public string ImagePath { get; set; }

        public string ResourcePath { get; set; }

        /// <summary>
        /// 语言所在的文件夹名
        /// </summary>
        public string CountryName { get; set; }

        /// <summary>
        /// Raises IsSelected on every set, even an unchanged one, so a bound list redraws the mark.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }
    }
}

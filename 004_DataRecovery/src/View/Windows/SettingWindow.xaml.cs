using System.Windows;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.Windows;

namespace DataRecovery.View.Windows
{
    /// <summary>
    /// The export setting: each category's format, the export folder, and whether the folder opens
    /// after an export. OK stores them through the SettingViewModel its opener sets as DataContext.
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
            this.Title = CommonTool.GetWindowsTitle();
            okButton.Content = LanguageResManager.GetResourceValue("button_Common_OK");
            cancelButton.Content = LanguageResManager.GetResourceValue("button_Common_Cancel");
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            SettingViewModel model = this.DataContext as SettingViewModel;
            if (model != null)
            {
                model.Save();
            }
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

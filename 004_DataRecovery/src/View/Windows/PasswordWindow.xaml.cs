/*
 * Password prompt for an encrypted backup. OK checks the typed password through the
 * AbstractDecription passed in and closes only when it verifies. Otherwise the dialog shows its
 * error text and stays open for another try. Cancel closes with Result left false.
 */
using System.Windows;
using BackupProject.Backup.BackupDecription.Decriptions;
using DataRecovery.Utilities;

namespace DataRecovery.View.Windows
{
    /// <summary>
    /// Asks for an encrypted backup's password and checks it with the backup's decryption; Result
    /// is true once a password opens the backup.
    /// </summary>
    public partial class PasswordWindow : Window
    {
        private AbstractDecription _decription;

        public bool Result { get; private set; }

        public PasswordWindow(AbstractDecription decription)
        {
            InitializeComponent();
            _decription = decription;
            this.Title = CommonTool.GetWindowsTitle();
            messageText.Text = LanguageResManager.GetResourceValue("text_PasswordWindow_id_1");
            errorText.Text = LanguageResManager.GetResourceValue("text_PasswordWindow_id_2");
            okButton.Content = LanguageResManager.GetResourceValue("button_Common_OK");
            cancelButton.Content = LanguageResManager.GetResourceValue("button_Common_Cancel");
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // A null decription counts as a wrong password every time.
            if (_decription != null && _decription.VerifyPassword(passwordBox.Password))
            {
                Result = true;
                Close();
            }
            else
            {
                // Once shown, the error text stays visible. A later correct password still closes
                // the window.
                errorText.Visibility = Visibility.Visible;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

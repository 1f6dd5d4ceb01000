/*
 * A simple message dialog. The constructor fills the text and button captions from language
 * resources and hides Cancel for Tips. Each button sets Result before closing.
 */
using System.Windows;
using DataRecovery.Utilities;

namespace DataRecovery.View.Windows
{
    /// <summary>
    /// 提示窗口的类型：只有确定的提示，或确定/取消的确认
    /// </summary>
    public enum NoticeWindowType
    {
        Tips,
        OkCancel
    }

    /// <summary>
    /// NoticeWindow.xaml 的交互逻辑：关闭后Result为true（确定）或false（取消、关闭）
    /// </summary>
    public partial class NoticeWindow : Window
    {
        public bool? Result { get; private set; }

        public NoticeWindow(NoticeWindowType type, string message)
        {
            InitializeComponent();
            // Starts false, so closing from the title bar reads as cancel. Only true or false is
            // ever assigned, so it is never null.
            this.Result = false;
            this.Title = CommonTool.GetWindowsTitle();
            this.messageText.Text = message;
            this.okButton.Content = LanguageResManager.GetResourceValue("button_Common_OK");
            this.cancelButton.Content = LanguageResManager.GetResourceValue("button_Common_Cancel");
            if (type == NoticeWindowType.Tips)
            {
                // With only OK showing, Result is true exactly when OK is pressed.
                this.cancelButton.Visibility = Visibility.Collapsed;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = false;
            Close();
        }
    }
}

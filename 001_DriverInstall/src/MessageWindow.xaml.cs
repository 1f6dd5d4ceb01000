/*
 * A prompt window that closes when its OK button is clicked.
 */
using System.Windows;

namespace DriverInstall
{
    /// <summary>
    /// 提示窗口
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

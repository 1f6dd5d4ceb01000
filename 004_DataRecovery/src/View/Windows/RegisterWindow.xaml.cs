/*
 * Licence entry dialog with its own RegisterViewModel. Activate closes it only when ActiveProduct
 * reports success and otherwise leaves it open.
 */
using System.Windows;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.Windows;

namespace DataRecovery.View.Windows
{
    /// <summary>
    /// RegisterWindow.xaml 的交互逻辑：输入注册码激活，或去购买
    /// </summary>
    public partial class RegisterWindow : Window
    {
        public RegisterWindow()
        {
            InitializeComponent();
            this.Title = CommonTool.GetWindowsTitle();
            this.DataContext = new RegisterViewModel();
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            RegisterViewModel model = this.DataContext as RegisterViewModel;
            if (model != null && model.ActiveProduct())
            {
                Close();
            }
        }
    }
}

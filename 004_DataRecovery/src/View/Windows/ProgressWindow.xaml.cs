/*
 * Only loads the window's XAML; what the window shows comes from the DataContext that the caller
 * assigns before showing it.
 */
using System.Windows;
using System.Windows.Controls;
using DataRecovery.ViewModel.Windows;
using DataRecovery.Utilities;
using DataRecovery.Controls;

namespace DataRecovery.View.Windows
{
    /// <summary>
    /// ProgressWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            this.InitializeComponent();
        }
    }
}

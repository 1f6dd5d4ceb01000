/*
 * Code-behind for the iCloud selection screen. Its Loaded handler is empty. Back builds a fresh
 * ConnectView with a new ConnectViewModel and places it as the main window's content.
 */
using System.Windows;
using System.Windows.Controls;
using DataRecovery.Utilities;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ContentViewModel;

namespace DataRecovery.View.ContentViews
{
    /// <summary>
    /// iCloudSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudSelectView : System.Windows.Controls.UserControl
    {
        public iCloudSelectView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            ConnectView connectView = new ConnectView();
            ConnectViewModel connectModel = new ConnectViewModel();
            connectView.DataContext = connectModel;

            // If the main window view model is unavailable, the new view is built but never shown.
            MainWindowViewModel tmpViewModel = MainWindowManager.getInstence().MainWindowViewModelObj;
            if (tmpViewModel != null)
            {
                tmpViewModel.ContentView = connectView;
            }
        }
    }
}

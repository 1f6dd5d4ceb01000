/*
 * Code-behind for the message results page. Once loaded, it hands its conversation list and
 * message panel to the SMSDetailViewModel in DataContext. It then forwards selection changes and
 * search text to that view model and guards a keyboard recover command. Every handler that uses
 * the view model does nothing when DataContext is another type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataRecovery.Utilities;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DataRecovery.ViewModel.Windows;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// The messages found: the conversations on the left, the chosen one's messages on the right
    /// (drawn into msgPanel by SMSDetailViewModel).
    /// </summary>
    public partial class SMSDetailView : UserControl
    {
        /// <summary>
        /// The page Back returns to. It may be null, in which case Back uses the connect view.
        /// </summary>
        public UserControl BackControl;

        public SMSDetailView(UserControl control)
        {
            InitializeComponent();
            this.BackControl = control;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SMSDetailViewModel vm = this.DataContext as SMSDetailViewModel;
            if (vm != null)
            {
                // The controls are handed over on Loaded, after the XAML tree exists, so the view
                // model can draw into them.
                vm.MsgPanel = msgPanel;
                vm.dataView = dataView;
                // Picks the first conversation only when nothing is chosen yet. Setting
                // SelectedIndex raises SelectionChanged, which loads that conversation's messages.
                if (dataView.Items.Count > 0 && dataView.SelectedIndex < 0)
                {
                    dataView.SelectedIndex = 0;
                }
            }
        }

        private void dataView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SMSDetailViewModel vm = this.DataContext as SMSDetailViewModel;
            // SelectedItem is null when nothing is selected, and then no messages are loaded.
            SMSContactViewModel contact = dataView.SelectedItem as SMSContactViewModel;
            if (vm != null && contact != null)
            {
                vm.GetContactMessageData(contact);
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SMSDetailViewModel vm = this.DataContext as SMSDetailViewModel;
            if (vm != null)
            {
                // Each text change reruns the search with the box's full current text.
                vm.SearchContactData(((TextBox)sender).Text);
            }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Keeps the command disabled while no conversation is selected.
            e.CanExecute = dataView.SelectedItem != null;
        }

        /// <summary>
        /// Ctrl+C recovers the chosen conversation, behind the licence check.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SMSDetailViewModel vm = this.DataContext as SMSDetailViewModel;
            SMSContactViewModel contact = dataView.SelectedItem as SMSContactViewModel;
            // The licence check is reached only when a view model and a selected conversation are
            // both present.
            if (vm != null && contact != null && CommonTool.CheckProgramIsRegister())
            {
                vm.RecoverByKeyboard(contact);
            }
        }

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            // Modal over the main window with a fresh SettingViewModel, so this handler waits
            // until the dialog closes.
            SettingWindow settingWin = new SettingWindow();
            settingWin.DataContext = new SettingViewModel();
            settingWin.Owner = MainWindowManager.getInstence().MainWindowObject;
            settingWin.ShowDialog();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel mainvm = MainWindowManager.getInstence().MainWindowViewModelObj;
            // Returns to the page given at construction, or to the connect view when none was
            // given.
            mainvm.ContentView = BackControl != null ? BackControl : mainvm.connectView;
        }
    }
}

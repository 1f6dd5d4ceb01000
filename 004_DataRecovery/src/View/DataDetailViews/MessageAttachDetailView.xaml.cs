/*
 * Code-behind for a detail view with a back action, a settings dialog and a delayed search box.
 * The search box uses its Tag as a hint flag: while Tag is "search" it shows localized hint text
 * and edits are ignored. A real edit stores the text and starts a one-second DispatcherTimer if
 * none exists. The tick drops the timer and passes the normalized text to the view model's
 * SearchContactData on a new thread, with _search shared by both to mark a running search.
 */
namespace DataRecovery.View.DataDetailViews
{
    #region Using Directives

    using System;

    using System.Threading;

    using System.Windows;
    using System.Windows.Controls;
    using DataRecovery.ViewModel.ScanDataDetailViewModel;
    using DataRecovery.Utilities;
    using System.Windows.Threading;
    using DataRecovery.ViewModel.Windows;
    using DataRecovery.View.Windows;

    #endregion

    /// <summary>
    /// MessageAttachDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class MessageAttachDetailView : UserControl
    {
        /// <summary>
        /// The view that Back_Click shows again; when null, the main window's connect view is shown
        /// instead.
        /// </summary>
        public UserControl BackControl;

        public MessageAttachDetailView(UserControl control)
        {
            this.InitializeComponent();
            this.BackControl = control;
        }

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            SettingViewModel vm = new SettingViewModel();
            SettingWindow win = new SettingWindow();
            var manager = MainWindowManager.getInstence();
            // Invoke called from the UI thread runs the delegate at once, so ShowDialog blocks
            // this handler until the settings window closes; CenterOwner centers it over the main
            // window set as Owner.
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                win.DataContext = vm;
                win.Owner = manager.MainWindowObject;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowDialog();
            }));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MessageAttachDetailViewModel vm = this.DataContext as MessageAttachDetailViewModel;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (this.BackControl != null)
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = BackControl;
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }

        private bool _search = false;

        /// <summary>
        /// Null when no search is pending; TextBox_TextChanged creates it and TickEventMethod
        /// clears it, so only one timer exists at a time.
        /// </summary>
        private DispatcherTimer _timer;
        private string _searchText = "";

        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // Clearing the timer lets the next edit start a fresh one-second wait.
            _timer.Stop();
            _timer = null;
            // Read here on the UI thread, because DataContext is a dependency property and reading
            // it from the worker thread would throw.
            MessageAttachDetailViewModel attVM = this.DataContext as MessageAttachDetailViewModel;
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    // A tick that arrives while an earlier search is still running waits for it, so
                    // this check rarely fires.
                    if (_search)
                    {
                        return;
                    }
                    _search = true;
                    if (!string.IsNullOrEmpty(_searchText))
                    {
                        // Example: "  Foo^ " becomes "foo^" here and "foo" once the caret is
                        // removed below.
                        _searchText = _searchText.ToLower().Trim();
                    }

                    _searchText = _searchText.Replace(@"^", "").Trim();

                    if (attVM != null)
                    {
                        attVM.SearchContactData(_searchText);
                    }
                    _search = false;
                }));
            thread.Start();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox st = sender as TextBox;
            if (st.Tag.ToString() != "search")
            {
                // Later edits only overwrite the text, so the search fires one second after the
                // first edit, using whatever the box holds at that moment.
                _searchText = st.Text;
                if (_timer == null)
                {
                    _timer = new System.Windows.Threading.DispatcherTimer();
                    _timer.Tick += new EventHandler(TickEventMethod);
                    _timer.Interval = TimeSpan.FromSeconds(1);
                    _timer.Start();
                }
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox st = sender as TextBox;
            if (st.Tag.ToString() == "search")
            {
                // Tag is cleared before Text, so the TextChanged raised by clearing counts as a
                // user edit and schedules a search for the empty string.
                st.Tag = "";
                st.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox st = sender as TextBox;
            if (string.IsNullOrEmpty(st.Text))
            {
                // Tag is set before the hint text, so TextChanged sees "search" and the hint is
                // never searched.
                st.Tag = "search";
                st.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
    }
}

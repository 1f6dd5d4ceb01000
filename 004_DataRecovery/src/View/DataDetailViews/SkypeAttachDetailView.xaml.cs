/*
 * Code-behind for a detail view with a search box, a back button and a settings button. Typing
 * starts a one-second DispatcherTimer, and when it fires the latest text is normalised and passed
 * to the view model's SearchContactData on a background thread. The search box uses its Tag to
 * mark placeholder text: "search" means the placeholder is showing and edits are ignored. The
 * focus handlers swap the placeholder in and out. Back_Click restores the control passed to the
 * constructor, or the main window's connect view when none was given.
 */
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// Description for SkypeAttachDetailView.
    /// </summary>
    public partial class SkypeAttachDetailView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Latest text typed in the search box, written by TextBox_TextChanged and normalised by
        /// the worker thread.
        /// </summary>
        string _searchText = "";
        /// <summary>
        /// True while a worker thread is searching; a tick that finds it set leaves the timer
        /// running to retry.
        /// </summary>
        bool _search = false;
        /// <summary>
        /// Debounce timer; null whenever no search is pending, which is how TextBox_TextChanged
        /// knows to create a new one.
        /// </summary>
        System.Windows.Threading.DispatcherTimer _timer;
        /// <summary>
        /// View to return to on Back; may be null.
        /// </summary>
        public UserControl BackControl;
        public SkypeAttachDetailView(UserControl control)
        {
            InitializeComponent();
            this.BackControl = control;
        }

        /// <summary>
        /// Opens the settings window modally, centred over the main window and owned by it.
        /// </summary>
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            DataRecovery.ViewModel.Windows.SettingViewModel settingVM = new DataRecovery.ViewModel.Windows.SettingViewModel();
            DataRecovery.View.Windows.SettingWindow settingWin = new DataRecovery.View.Windows.SettingWindow();
            Utilities.MainWindowManager mainManager = Utilities.MainWindowManager.getInstence();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SkypeAttachDetailViewModel vm = this.DataContext as SkypeAttachDetailViewModel;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (this.BackControl != null)
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = this.BackControl;
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }

        /// <summary>
        /// Because the timer is not restarted on later keystrokes, it fires one second after the
        /// first change. For example, typing "Ab" quickly yields one tick that searches "ab".
        /// </summary>
        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // Stopping and clearing the timer lets the next text change start a fresh one.
            _timer.Stop();
            _timer = null;

            SkypeAttachDetailViewModel contactVM = this.DataContext as SkypeAttachDetailViewModel;
            Thread t = new Thread(delegate()
            {
                if (_search)
                {
                    return;
                }
                _search = true;

                if (!String.IsNullOrEmpty(_searchText))
                {
                    _searchText = _searchText.ToLower().Trim();
                }

                // After lowercasing and trimming, every "^" is stripped, so "  ^Bob " becomes
                // "bob".
                _searchText = _searchText.Replace("^", "").Trim();
                if (contactVM != null)
                {
                    contactVM.SearchContactData(_searchText);
                }

                _search = false;
            });
            t.Start();
        }

        /// <summary>
        /// Ignores changes while Tag is "search", so placeholder text never starts a search; the
        /// Tag must be non-null because it is read with ToString.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = (sender) as TextBox;
            if (txt.Tag.ToString() != "search" )
            {
                _searchText = txt.Text;

                if (_timer == null)
                {
                    _timer = new System.Windows.Threading.DispatcherTimer();
                    _timer.Tick += new EventHandler(TickEventMethod);
                    _timer.Interval = TimeSpan.FromSeconds(1);
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Tag is cleared before Text, so the emptied box does raise a search for the empty string
        /// after the timer delay.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = (sender) as TextBox;
            if (txt.Tag.ToString() == "search")
            {
                txt.Tag = "";
                txt.Text = "";
            }
        }

        /// <summary>
        /// Tag is set to "search" before Text, so TextBox_TextChanged ignores the placeholder text
        /// being written back.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = (sender) as TextBox;
            if (string.IsNullOrEmpty(txt.Tag.ToString()) && string.IsNullOrEmpty(txt.Text))
            {
                txt.Tag = "search";
                txt.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
    }
}

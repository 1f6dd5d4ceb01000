/*
 * Code-behind for a voice-mail detail view. It provides back navigation to a given control or the
 * connect view, a modal settings dialog, and a search box with placeholder handling. The search is
 * delayed by a one-second DispatcherTimer and then run on a worker thread, with _searchText,
 * _search and _timer as the state shared between the text box handlers, the timer tick and that
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using System.Threading;
using DataRecovery.ViewModel.Windows;
using DataRecovery.View.Windows;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// VoiceMailDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class VoiceMailDetailView : UserControl
    {
        /// <summary>
        /// View restored by Back_Click. When it is null, the main window's connect view is shown
        /// instead.
        /// </summary>
        public UserControl BackControl;
        public VoiceMailDetailView(UserControl control)
        {
            InitializeComponent();
            this.BackControl = control;
        }
        /// <summary>
        /// Latest typed search text. The worker thread lowercases, trims and strips '^' from it in
        /// place.
        /// </summary>
        String _searchText = String.Empty;
        /// <summary>
        /// Set while a search thread runs. It makes the timer tick wait and retry.
        /// </summary>
        bool _search = false;
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (BackControl != null)
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = BackControl;
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            SettingViewModel settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();
            MainWindowManager mainManager = MainWindowManager.getInstence();

            // The dialog is shown modally on the dispatcher, owned by and centred on the main
            // window. Invoke returns only after it closes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }), null);
        }
        /// <summary>
        /// Non-null only while a search is scheduled. It is created by TextBox_TextChanged and
        /// cleared by the tick.
        /// </summary>
        private DispatcherTimer _timer = null;
        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // Stopping and clearing the timer makes the next keystroke schedule a new one-second
            // delay.
            _timer.Stop();
            _timer = null;
            VoiceMailDetailViewModel contactVM = this.DataContext as VoiceMailDetailViewModel;
            // SearchContactData is called on this new thread, not on the UI thread. For example, "
            // Mail^Box " is searched as "mailbox".
            Thread thread = new Thread(new ThreadStart(() =>
            {
                if (_search == true)
                {
                    return;
                }
                _search = true;
                if (!String.IsNullOrEmpty(_searchText))
                {
                    _searchText = _searchText.ToLower().Trim();
                }
                _searchText = _searchText.Replace("^", "").Trim();
                if (contactVM != null)
                {
                    contactVM.SearchContactData(_searchText);
                }
                _search = false;
            }));
            thread.Start();
        }

        /// <summary>
        /// While the Tag is "search", the text is the placeholder and is ignored. Otherwise only
        /// the first keystroke starts the timer, and later keystrokes within the second just update
        /// _searchText.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox.Tag.ToString() != "search")
            {
                _searchText = textBox.Text;
                if (_timer == null)
                {
                    _timer = new DispatcherTimer();
                    _timer.Tick += new EventHandler(TickEventMethod);
                    _timer.Interval = TimeSpan.FromSeconds(1);
                    _timer.Start();
                }

            }
        }

        /// <summary>
        /// Focusing the box clears the placeholder and empties the Tag, so typing is treated as a
        /// search.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox.Tag.ToString() == "search")
            {
                textBox.Tag = "";
                textBox.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // An empty Tag means the user was typing; leaving the box empty restores the
            // placeholder and its "search" marker.
            if (String.IsNullOrEmpty(textBox.Tag.ToString()) && String.IsNullOrEmpty(textBox.Text))
            {
                textBox.Tag = "search";
                textBox.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
    }
}

/*
 * Code-behind for a detail view with a search box, a back button and a settings button. Typing
 * stores the text and starts a one-second DispatcherTimer if none is pending. On the tick, the
 * view model's SearchContactData runs on a new thread with the latest text. The _search flag,
 * shared by the timer and that thread, stops a second search from starting while one runs. A Tag
 * of "search" marks the box as showing placeholder text, and edits made in that state are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataRecovery.Utilities;
using System.Windows.Threading;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using System.Threading;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// WhatsAppAttachDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class WhatsAppAttachDetailView : UserControl
    {
        /// <summary>
        /// The view Back_Click returns to. When it is null, the main view model's connectView is
        /// used instead.
        /// </summary>
        public UserControl BackControl;
        private bool _search = false;
        private string _searchText = "";
        /// <summary>
        /// Null when no search is pending. A new timer is created only from this state.
        /// </summary>
        private DispatcherTimer _timer = null;

        public WhatsAppAttachDetailView(UserControl control)
        {
            InitializeComponent();
            this.BackControl = control;
        }

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Windows.SettingViewModel settingVM = new ViewModel.Windows.SettingViewModel();
            View.Windows.SettingWindow settingWin = new View.Windows.SettingWindow();

            MainWindowManager mainManager = MainWindowManager.getInstence();

            // The settings window opens modally, owned by and centered on the main window.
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
            WhatsAppAttachDetailViewModel srcContactDetailVM = this.DataContext as WhatsAppAttachDetailViewModel;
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
        /// The timer is stopped and cleared before the thread starts, so the next keystroke can arm
        /// a new timer.
        /// </summary>
        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (this._search)
            {
                return;
            }
            _timer.Stop();
            _timer = null;

            WhatsAppAttachDetailViewModel contactVM = this.DataContext as WhatsAppAttachDetailViewModel;

            Thread thread = new Thread(() =>
            {
                // A tick waits while a search is still running, so this check rarely fires.
                if (_search == true)
                    return;

                _search = true;
                if (string.IsNullOrEmpty(_searchText) == false)
                {
                    // Normalizes the shared field itself, so " Photo^ " becomes "photo^" here and
                    // then "photo".
                    _searchText = _searchText.ToLower().Trim();
                }

                _searchText = _searchText.Replace("^", "").Trim();

                if (contactVM != null)
                {
                    contactVM.SearchContactData(this._searchText);
                }
                _search = false;
            });
            thread.Start();
        }

        /// <summary>
        /// The timer is not restarted on later keystrokes, so the search fires one second after the
        /// first keystroke of a burst, using whatever text is current when the thread reads it.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox.Tag.ToString() != "search")
            {
                this._searchText = textBox.Text;

                if (_timer == null)
                {
                    _timer = new DispatcherTimer();
                    _timer.Tick += new EventHandler(TickEventMethod);
                    _timer.Interval = TimeSpan.FromSeconds(1);
                    _timer.Start();
                }
            }
        }



        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb.Tag.ToString() == "search")
            {
                // Tag is cleared before Text, so clearing the placeholder counts as user input and
                // queues a search for the empty string.
                tb.Tag = "";
                tb.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (string.IsNullOrEmpty(tb.Tag.ToString()) && string.IsNullOrEmpty(tb.Text))
            {
                // Tag is set before Text, so the TextChanged handler sees "search" and skips the
                // placeholder text.
                tb.Tag = "search";
                tb.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
    }
}

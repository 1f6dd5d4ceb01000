/*
 * Detail view for voice memo data with a search box that filters through the view model. Typing
 * starts a one-second DispatcherTimer. When it fires and no search is running, the timer is
 * dropped and the latest text is normalised and passed to SearchContactData on a new thread. The
 * box uses its Tag as a placeholder flag: "search" means the localized hint is showing and changes
 * are ignored, while an empty Tag means real input. Back returns to the previous control and the
 * settings button opens a dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using System.Windows.Threading;
using System.Threading;
using ToolsBag.SysLog;
using DataRecovery.ViewModel.Windows;
using DataRecovery.Utilities;
using DataRecovery.View.Windows;

namespace DataRecovery.View.DataDetailViews
{
    using System.Windows.Controls;

    /// <summary>
    /// VoiceMomeDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class VoiceMomeDetailView : UserControl
    {
        public UserControl BackControl;
        /// <summary>
        /// Non-null only between the first keystroke and the tick that starts a search.
        /// </summary>
        private DispatcherTimer _timer;
        private bool _search = false;
        /// <summary>
        /// Written on the UI thread by TextChanged and rewritten in normalised form by the worker
        /// thread.
        /// </summary>
        private string _searchText = "";  

        public VoiceMomeDetailView(UserControl control)
        {
            InitializeComponent();
            this.BackControl = control;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (this.BackControl != null)
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = this.BackControl;
            }
            else 
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = 
                               MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            SettingViewModel settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();
            MainWindowManager mainManager = MainWindowManager.getInstence();
            // Called from a click handler on the UI thread, so the invoke runs at once and
            // ShowDialog blocks until the settings window closes.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                settingWin.DataContext = settingVM;
                // Owning the dialog by the main window keeps it in front and lets CenterOwner
                // place it over that window.
                settingWin.Owner = mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }
            ), null);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            VoiceMomeDetailViewModel contactVM = this.DataContext as VoiceMomeDetailViewModel;

        }


        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // Stopping and nulling the timer here lets the next keystroke start a fresh one-second
            // wait.
            _timer.Stop();
            _timer = null;
            // The view model is read on the UI thread before the worker starts, since DataContext
            // belongs to the UI element.
            VoiceMomeDetailViewModel contactVM = this.DataContext as VoiceMomeDetailViewModel;

            // The search runs off the UI thread; while one is running the timer keeps ticking, and
            // _search is set without a lock.
            Thread workThead = new Thread(new ThreadStart(delegate()
            {
                if (_search)
                {
                    return;
                }

                _search = true;

                if (!string.IsNullOrEmpty(_searchText))
                {
                    // Example: "  Memo^1 " becomes "memo1" after lowercasing, trimming and
                    // removing carets.
                    _searchText = _searchText.ToLower().Trim();
                }
                _searchText = _searchText.Replace("^", "").Trim();
                if (contactVM != null)
                {
                    contactVM.SearchContactData(_searchText);
                }

                _search = false;
            }));
            workThead.Start();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb.Tag.ToString() != "search")
            {
                _searchText = tb.Text;

                // Later keystrokes during the wait only update _searchText, so the search uses the
                // text present when the timer fires.
                if (_timer == null)
                {
                    _timer = new DispatcherTimer();
                    _timer.Tick += new EventHandler(TickEventMethod);
                    _timer.Interval = new TimeSpan(0, 0, 1);
                    _timer.Start();
                }

            }
        }
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb.Tag.ToString() == "search")
            {
                // Tag is cleared before Text, so the resulting TextChanged counts as input:
                // _searchText becomes empty and a search with empty text is scheduled.
                tb.Tag = "";
                tb.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            // An empty Tag means the user had focused the box, so the placeholder is restored on
            // leaving it empty.
            if (string.IsNullOrEmpty(tb.Tag.ToString()) && string.IsNullOrEmpty(tb.Text))
            {
                // Tag is set before Text so that TextChanged ignores the placeholder text instead
                // of searching for it.
                tb.Tag = "search";
                tb.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
    }
}

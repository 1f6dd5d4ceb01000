/*
 * Code-behind for a bookmark detail view. It handles the Back and Settings buttons, a select-all
 * checkbox kept in step with per-row checkboxes, view switching, a keyboard recover command that
 * depends on registration, clickable link text, red struck-through rows for deleted entries, and a
 * delayed search box. The select-all checkbox is captured when it loads so that the per-row
 * handler can update it later. The search box, a one-second DispatcherTimer and a worker thread
 * share _searchText, _search and _timer, so the search runs about a second after typing starts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DataRecovery.ViewModel.Windows;
using DataRecovery.View.Windows;
using DataRecovery.Utilities.keyManagement;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Threading;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// SafariBookmarkDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class SafariBookmarkDetailView : UserControl
    {
        /// <summary>
        /// Header select-all checkbox, captured in CheckBox_Loaded. It stays null until that
        /// checkbox has loaded, and CheckBox_Click_1 writes its IsChecked.
        /// </summary>
        private CheckBox _checkBox = null;
        /// <summary>
        /// View restored by Back_Click. When it is null, the main window's connect view is shown
        /// instead.
        /// </summary>
        public UserControl BackControl;
        public SafariBookmarkDetailView(UserControl control)
        {
            InitializeComponent();

            this.BackControl = control;
        }
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            // The window and its view model are built on the calling thread, then shown modally
            // through the dispatcher. Invoke blocks until the dialog closes.
            SettingViewModel settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();
            MainWindowManager mainManager = MainWindowManager.getInstence();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }), null);
        }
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
        /// <summary>
        /// Header checkbox handler: sets IsSelected on every row to match the header. A null
        /// IsChecked counts as unchecked, so every row is cleared. It does nothing when the
        /// DataContext is not this view model or the list is null or empty.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            SafariBookmarkDetailViewModel voiceMailModel = this.DataContext as SafariBookmarkDetailViewModel;
            if (voiceMailModel != null && voiceMailModel.DataList != null && voiceMailModel.DataList.Count > 0)
            {
                var cBox = sender as CheckBox;
                if (cBox.IsChecked.HasValue && cBox.IsChecked.Value)
                {
                    foreach (var contact in voiceMailModel.DataList)
                    {
                        contact.IsSelected = true;
                    }
                }
                else
                {
                    foreach (var contact in voiceMailModel.DataList)
                    {
                        contact.IsSelected = false;
                    }
                }
            }

        }
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            // A missing Tag selects view 0; otherwise the Tag goes through Convert.ToInt32, so a
            // Tag of "2" calls ControlDataView(2).
            int viewFlag = radioButton.Tag == null ? 0 : Convert.ToInt32(radioButton.Tag);
            var contactModel = this.DataContext as SafariBookmarkDetailViewModel;
            if (contactModel != null)
            {
                contactModel.ControlDataView(viewFlag);
            }
        }

        /// <summary>
        /// Per-row checkbox handler: recomputes the header state. The header is checked only when
        /// every row is selected, so 4 of 4 checks it and 3 of 4 clears it.
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            SafariBookmarkDetailViewModel contactModel = this.DataContext as SafariBookmarkDetailViewModel;
            if (contactModel != null && contactModel.DataList != null && contactModel.DataList.Count > 0)
            {
                int totalCount = contactModel.DataList.Count();
                var selectedData = contactModel.DataList.Where(c => c.IsSelected == true);

                if (selectedData.Count() == totalCount)
                {
                    _checkBox.IsChecked = true;
                }
                else
                {
                    _checkBox.IsChecked = false;
                }
            }
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _checkBox = sender as CheckBox;
        }

        /// <summary>
        /// Enables the command only while a row is selected. Otherwise CanExecute keeps its default
        /// of false.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if(listview.SelectedItem!=null)
            {
                e.CanExecute = true;
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ProgramRegister register = ProgramRegister.CreateInstence();
            // Registered copies recover the selected row through the view model. Unregistered
            // copies get a modal register window, centred on the main window, instead.
            if (register.IsRegister)
            {
                if (listview.SelectedItem != null)
                {
                    SafariBookmarkDetailViewModel checkModel = this.DataContext as SafariBookmarkDetailViewModel;
                    SafariBookmarkViewModel messsageModel = listview.SelectedItem as SafariBookmarkViewModel;
                    checkModel.RecoverByKeyboard(messsageModel);
                }
            }
            else
            {
                RegisterViewModel registVM = new RegisterViewModel();
                RegisterWindow registWin = new RegisterWindow();
                registWin.DataContext = registVM;
                registWin.Owner = MainWindowManager.getInstence().MainWindowObject;
                registWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                registWin.ShowDialog();
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock != null && !String.IsNullOrEmpty(textBlock.Text))
            {
                // The clicked text itself is passed as the page address, and empty text is
                // ignored.
                CommonTool.OpenWebPage(textBlock.Text);
            }
        }

        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            SafariBookmarkViewModel softProfileData = tb.DataContext as SafariBookmarkViewModel;
            // The colour and strike-through are applied once, when the TextBlock loads, based on
            // IsDeleteData at that moment.
            if (softProfileData != null && softProfileData.IsDeleteData)
            {
                tb.Foreground = new SolidColorBrush(Colors.Red);
                tb.TextDecorations = TextDecorations.Strikethrough;
            }
        }
        /// <summary>
        /// Latest search text. It is written by TextBox_TextChanged and normalised in place by the
        /// search thread.
        /// </summary>
        String _searchText = String.Empty;
        /// <summary>
        /// True while a search thread is running. Both the timer tick and the thread check it.
        /// </summary>
        bool _search = false;
        /// <summary>
        /// Pending search timer. Null means no search is scheduled.
        /// </summary>
        private DispatcherTimer _timer = null;
        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // Dropping the timer lets the next keystroke schedule a fresh search.
            _timer.Stop();
            _timer = null;
            SafariBookmarkDetailViewModel contactVM = this.DataContext as SafariBookmarkDetailViewModel;
            // The search runs on a new thread, so SearchContactData is called off the UI thread.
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
                // Normalisation lowercases, trims and strips every '^'. For example, " Ab^c "
                // becomes "abc".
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
        /// Typing while the Tag is "search" (the placeholder state) is ignored. Otherwise the text
        /// is recorded and a timer is started only if none is pending, so it is not restarted per
        /// keystroke. A search therefore runs one second after the first keystroke, using whatever
        /// text is current at the tick.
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
        /// On focus, the placeholder text is cleared and the Tag is emptied, which enables
        /// searching in TextBox_TextChanged.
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

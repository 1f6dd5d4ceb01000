/*
 * Displays call history entries from the CallHistoryDetailViewModel in DataContext and forwards
 * user actions to it. A header checkbox selects or clears every row, and each row checkbox
 * recomputes the header state through the `_checkBox` reference captured when the header loads.
 * Typing in the search box stores the text and starts a one-second DispatcherTimer. On the tick,
 * the timer is dropped and a background thread normalizes the text and calls SearchContactData,
 * with `_search` blocking a second concurrent search. The box's Tag value "search" marks that it
 * is showing the localized placeholder rather than user input.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DataRecovery.Utilities.keyManagement;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel.Windows;
using DataRecovery.Utilities;
using System.Threading;
using System.Windows.Threading;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// CallDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class CallDetailView : UserControl
    {
        /// <summary>
        /// Header checkbox, captured in CheckBox_Loaded; CheckBox_Click_1 writes IsChecked on it,
        /// so the header must have loaded before any row checkbox is clicked.
        /// </summary>
        private CheckBox _checkBox;

        /// <summary>
        /// View that Back_Click restores; when it is null, Back_Click falls back to the main view
        /// model's connectView.
        /// </summary>
        public UserControl BackControl;

        /// <summary>
        /// Latest search box text, written on the UI thread by TextBox_TextChanged and normalized
        /// in place by the search thread.
        /// </summary>
        private string _searchText = "";
        /// <summary>
        /// True while a search thread runs; both the timer tick and the thread check it so only one
        /// search starts at a time.
        /// </summary>
        private bool _search = false;
        /// <summary>
        /// Non-null only while a search is pending; since TextChanged creates it only when null,
        /// extra keystrokes do not restart it, so it fires one second after the first keystroke of
        /// a burst.
        /// </summary>
        private DispatcherTimer _timer;
        public CallDetailView(UserControl control)
        {
            InitializeComponent();

            this.BackControl = control;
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
        /// Header "select all" handler: copies the header state to IsSelected on every row, whose
        /// change notification updates the row checkboxes; a null or empty list is left alone.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CallHistoryDetailViewModel callDetailVM = this.DataContext as CallHistoryDetailViewModel;
            if (callDetailVM != null && (callDetailVM.DataList != null && callDetailVM.DataList.Count > 0))
            {
                CheckBox checkbox = sender as CheckBox;
                if (checkbox.IsChecked == true)
                {
                    for (int i = 0; i < callDetailVM.DataList.Count; i++)
                    {
                        callDetailVM.DataList[i].IsSelected = true;
                    }
                }
                else
                {
                    for (int i = 0; i < callDetailVM.DataList.Count; i++)
                    {
                        callDetailVM.DataList[i].IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the settings dialog modally, centered on the main window; ShowDialog blocks until
        /// it closes.
        /// </summary>
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            SettingViewModel settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();
            var mainManager = MainWindowManager.getInstence();
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = mainManager.MainWindowObject as Window;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }));
        }

        /// <summary>
        /// Row checkbox handler: the header becomes checked only when every row is selected, e.g. 3
        /// of 4 selected leaves it unchecked.
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            CallHistoryDetailViewModel callDetailVM = this.DataContext as CallHistoryDetailViewModel;
            if (callDetailVM != null && (callDetailVM.DataList != null && callDetailVM.DataList.Count > 0))
            {
                int totalCount = callDetailVM.DataList.Count();

                var temp = from x in callDetailVM.DataList
                           where x.IsSelected == true
                           select x;
                if (temp.Count() == totalCount)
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
        /// CanExecute keeps its default of false while no row is selected, so the keyboard recover
        /// command stays disabled.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (listview.SelectedItem != null)
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Keyboard recover command: when registered, the selected row is passed to
        /// RecoverByKeyboard; otherwise the register dialog opens modally and nothing is recovered.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ProgramRegister _programRegister = ProgramRegister.CreateInstence();
            if (_programRegister.IsRegister)
            {
                if (listview.SelectedItem != null)
                {
                    CallHistoryDetailViewModel callDetailVM = this.DataContext as CallHistoryDetailViewModel;
                    // The selected row, cast to CallHistoryViewModel.
                    CallHistoryViewModel SmsVM = listview.SelectedItem as CallHistoryViewModel;
                    callDetailVM.RecoverByKeyboard(SmsVM);
                } 
            }
            else
            {
                RegisterViewModel registerVM = new RegisterViewModel();
                RegisterWindow registerWin = new RegisterWindow();
                registerWin.DataContext = registerVM;
                registerWin.Owner = MainWindowManager.getInstence().MainWindowObject as Window;
                registerWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                registerWin.ShowDialog();
            }
        }

        /// <summary>
        /// Deleted entries are drawn red with a strikethrough; this runs once when the row's text
        /// loads, so later changes to IsDeleteData are not reflected.
        /// </summary>
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock txtBlock = sender as TextBlock;
            var dataVM = txtBlock.DataContext as CallHistoryViewModel;
            if (dataVM != null && dataVM.IsDeleteData)
            {
                txtBlock.Foreground = new SolidColorBrush(Colors.Red);
                txtBlock.TextDecorations = TextDecorations.Strikethrough;
            }
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            CallHistoryDetailViewModel callDetailVM = this.DataContext as CallHistoryDetailViewModel;
            if (callDetailVM != null)
            {
                var radio = sender as RadioButton;
                // The radio button's Tag holds the filter code; Convert.ToInt32 throws
                // FormatException if the tag is not numeric.
                var dataType = Convert.ToInt32(radio.Tag);
                callDetailVM.ShowRecoverDataType(dataType);
            }
        }


        /// <summary>
        /// 搜索产生的问题：在输入完过不短一会才能显示搜索结果；
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // Stopping and nulling the timer lets the next keystroke create a fresh one.
            _timer.Stop();
            _timer = null;



            // DataContext is read here on the UI thread because WPF dependency properties cannot
            // be read from the search thread.
            CallHistoryDetailViewModel contactVM = this.DataContext as CallHistoryDetailViewModel;



            // The search runs off the UI thread so typing stays responsive.
            Thread searchThread = new Thread(new ThreadStart(() =>
            {
                //判断是否执行了搜索
                if (_search)
                {
                    return;
                }
                _search = true;
                if (!String.IsNullOrEmpty(_searchText))
                {
                    // Normalizes input, e.g. "  Bob " becomes "bob".
                    _searchText = _searchText.ToLower().Trim();
                }
                //搜索符“^”已经在转接的过程中造成了报错，所以剔除；
                _searchText = _searchText.Replace("^", "").Trim();
                if (contactVM != null)
                {
                    contactVM.SearchContactData(_searchText);
                }
                // Cleared so the next timer tick can start another search.
                _search = false;
            }));
            searchThread.Start();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            // While Tag is "search", text changes come from the placeholder and are ignored.
            if (txtBox.Tag.ToString() != "search")
            {
                _searchText = txtBox.Text;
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
            TextBox txtBox = sender as TextBox;
            if (txtBox.Tag.ToString() == "search")
            {
                // An empty Tag marks the box as holding real input from now on.
                txtBox.Tag = "";
                txtBox.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            if (String.IsNullOrEmpty(txtBox.Tag.ToString()) && String.IsNullOrEmpty(txtBox.Text))
            {
                // Tag is set before Text so that the TextChanged raised by the placeholder
                // assignment sees "search" and does not start a search.
                txtBox.Tag = "search";
                txtBox.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
    }
}

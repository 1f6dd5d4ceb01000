/*
 * Code-behind for a WPF list-and-detail view whose DataContext is a WhatsAppDetailViewModel. On
 * Loaded it picks the list styling from the item count and selects the first row, which raises
 * SelectionChanged and makes the view model load that contact's messages. One checkbox handler
 * selects or clears every row, and another writes the all-selected state back into the CheckBox
 * captured at Loaded. Typing in the search box arms a one-second DispatcherTimer whose tick runs
 * the view model's search on a worker thread, and the _search flag keeps those runs from
 * overlapping.
 */
using System;
using System.Linq;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using System.Windows.Controls;
using DataRecovery.ViewModel.Windows;
using DataRecovery.View.Windows;
using DataRecovery.Utilities;
using System.Windows;
using DataRecovery.Utilities.keyManagement;
using DeviceConnector;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// WhatsAppDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class WhatsAppDetailView : UserControl
    {
        /// <summary>
        /// Set by CheckBox_Loaded to the last CheckBox that raised that event. CheckBox_Click_1
        /// writes into it, so that box must load before the handler fires.
        /// </summary>
        CheckBox _checkbox;

        /// <summary>
        /// Screen that Back_Click returns to. When it is null, Back_Click falls back to the main
        /// view model's connectView.
        /// </summary>
        public UserControl BackControl = null;

        private bool isLoaded = false;

        /// <summary>
        /// Re-entry guard: if loading messages changes the selection again, the nested
        /// SelectionChanged returns at once.
        /// </summary>
        private bool isExecution = false;

        #region  搜索
        /// <summary>
        /// 搜索控制
        /// </summary>
        private bool _search = false;
        /// <summary>
        /// Non-null only while a search is pending. TextBox_TextChanged creates it only when it is
        /// null, and TickEventMethod stops and clears it, so at most one timer exists.
        /// </summary>
        private DispatcherTimer _timer;
        private string _searchText = "";
        #endregion
        public WhatsAppDetailView(UserControl control)
        {
            InitializeComponent();
            this.BackControl = control;
        }

        #region Setting

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            var settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();

            var mainManager = MainWindowManager.getInstence();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }));
        }

        #endregion

        #region Listview

        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isExecution)
            {
                return;
            }
            isExecution = true;
            if (listview.SelectedItem != null)
            {
                detailPanel.Visibility = Visibility.Visible;
                var dataVM = this.DataContext as WhatsAppDetailViewModel;
                var contactVM = listview.SelectedItem as WhatsAppViewModel;

                if (dataVM != null && contactVM != null)
                {
                    dataVM.GetContactMessageData(contactVM);
                }
            }
            isExecution = false;
        }

        #endregion

        #region Page

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var contorlHeight = e.NewSize.Height;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var dataVM = this.DataContext as WhatsAppDetailViewModel;
            this.isLoaded = true;
            // The threshold is applied to DataList.Count. For example, 16 items leave backImg
            // Visible with no row alternation, while 17 hide it and alternate rows in two styles.
            if (dataVM.DataList.Count < 17)
            {
                backImg.Visibility = Visibility.Visible;
                listview.AlternationCount = 0;
            }
            else
            {
                backImg.Visibility = Visibility.Hidden;
                listview.AlternationCount = 2;
            }

            // Selecting the first row raises listview_SelectionChanged, which shows detailPanel
            // and loads that contact's messages.
            listview.SelectedIndex = 0;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var contactVM = this.DataContext as WhatsAppDetailViewModel;
            if (contactVM != null && contactVM.DataList != null && contactVM.DataList.Count > 0)
            {
                CheckBox chk = sender as CheckBox;
                // IsChecked is a bool?, so an indeterminate null falls into the else branch and
                // clears every item's selection.
                if (chk.IsChecked == true)
                {
                    //选中全部
                    foreach (var model in contactVM.DataList)
                    {
                        model.IsSelected = true;
                    }
                }
                else
                {
                    //取消全部选中
                    foreach (var model in contactVM.DataList)
                    {
                        model.IsSelected = false;
                    }
                }
            }
        }

        #endregion

        #region Scan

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




        #endregion

        #region Restore

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            var contactVM = this.DataContext as WhatsAppDetailViewModel;
            if (contactVM != null && contactVM.DataList != null && contactVM.DataList.Count > 0)
            {
                var dataCount = contactVM.DataList.Count;

                // The header box is checked only when every item is selected. For example, 5 items
                // with 4 selected give 4 != 5, so it is unchecked.
                var list = contactVM.DataList.Where(p => p.IsSelected);
                if (list.Count() == dataCount)
                {
                    this._checkbox.IsChecked = true;
                }
                else
                {
                    this._checkbox.IsChecked = false;
                }
            }
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _checkbox = sender as CheckBox;
        }




        #endregion


        #region 快捷键

        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (listview.SelectedItem != null)
            {
                // CanExecute starts false in the event args, so the command stays disabled while
                // nothing is selected.
                e.CanExecute = true;
            }
        }

        private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {

            var programRegister = ProgramRegister.CreateInstence();
            // An unregistered user gets the modal RegisterWindow instead of recovery, and a
            // registered user with no selection gets nothing.
            if (programRegister.IsRegister)
            {
                if (listview.SelectedItem != null)
                {
                    var deatilVM = this.DataContext as WhatsAppDetailViewModel;
                    var contactVM = listview.SelectedItem as WhatsAppViewModel;
                    deatilVM.RecoverByKeyboard(contactVM);
                }
            }
            else
            {
                var registViewModel = new RegisterViewModel();

                new RegisterWindow
                {
                    DataContext = registViewModel,
                    Owner = MainWindowManager.getInstence().MainWindowObject,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();
            }
        }
        #endregion


        #region 设定因删除被标记的颜色

        /// <summary>
        /// Runs only on Loaded, so a later change to IsDeleteData is not shown. Items that are not
        /// an SMSContactViewModel keep their default look.
        /// </summary>
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            var textBlock = sender as TextBlock;
            var model = textBlock.DataContext as SMSContactViewModel;
            if (model != null && model.IsDeleteData)
            {
                textBlock.Foreground = new SolidColorBrush(Colors.Red);
                textBlock.TextDecorations = TextDecorations.Strikethrough;
            }
        }

        #endregion

        #region 搜索

        /// <summary>
        /// Clearing the timer lets the next keystroke start a new one. A tick that arrives while an
        /// earlier search is still running leaves the timer ticking until it ends.
        /// </summary>
        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            _timer.Stop();
            _timer = null;
            WhatsAppDetailViewModel contactVM = this.DataContext as WhatsAppDetailViewModel;

            Thread loadthread = new Thread(() =>
            {
                if (_search)
                {
                    return;
                }
                _search = true;

                // Normalizes the query: it is lower-cased and trimmed, then '^' is removed and it
                // is trimmed again. For example, '  Ann^ ' becomes 'ann^' and then 'ann'.
                if (!string.IsNullOrEmpty(_searchText))
                {
                    _searchText = _searchText.ToLower().Trim();
                }
                _searchText = _searchText.Replace("^", "").Trim();
                if (contactVM != null)
                {
                    // SearchContactData runs on this worker thread, not on the dispatcher thread.
                    contactVM.SearchContactData(_searchText);
                }
                _search = false;
            });
            loadthread.Start();
        }


        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var sendbox = sender as TextBox;
            // Tag "search" marks placeholder text, so text changes made while it shows are
            // ignored. Tag must be non-null because ToString is called on it.
            if (sendbox.Tag.ToString() == "search")
            {
                return;
            }
            _searchText = sendbox.Text;
            // Later keystrokes only update _searchText and don't restart the interval. The search
            // fires about a second after the first keystroke of a burst, using the text current at
            // the tick: typing 'a' at 0 s and 'b' at 0.8 s searches 'ab' at about 1 s.
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += new EventHandler(TickEventMethod);
                _timer.Interval = TimeSpan.FromSeconds(1);
                _timer.Start();
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var sendbox = sender as TextBox;
            if (sendbox.Tag.ToString() == "search")
            {
                // Tag is cleared before Text, so the TextChanged raised by emptying the box is no
                // longer skipped. It stores an empty query and arms the timer, so focusing the box
                // runs a search for ''.
                sendbox.Tag = "";
                sendbox.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var sendbox = sender as TextBox;
            if (string.IsNullOrEmpty(sendbox.Tag.ToString()) && string.IsNullOrEmpty(sendbox.Text))
            {
                // Tag is set before Text, so the TextChanged raised by writing the placeholder
                // returns early instead of searching for the placeholder text.
                sendbox.Tag = "search";
                var searchText = LanguageResManager.GetResourceValue("MainView_id_1");
                sendbox.Text = searchText;
            }
        }

        #endregion
    }
}

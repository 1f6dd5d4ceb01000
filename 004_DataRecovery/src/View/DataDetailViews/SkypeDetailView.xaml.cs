/*
 * Code-behind for a user control that shows recovered Skype data: users with their contact lists,
 * and the messages of a selected contact, all taken from a SkypeDetailViewModel in DataContext.
 * Picking a contact in the child list asks the view model to load that contact's messages. A
 * header check box pushes its state to every user and contact, and the per-user check boxes feed
 * back into it. Typing in the search box is delayed by a one-second DispatcherTimer, after which
 * the view model's search runs on a worker thread; when empty, the box shows a localized
 * placeholder marked by the Tag "search".
 */
using DataRecovery.Utilities;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DataRecovery.ViewModel.Windows;
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Threading;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// SkypeDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class SkypeDetailView : UserControl
    {
        /// <summary>
        /// Header check box captured in CheckBox_Loaded; CheckBox_Click_1 writes to it, so that
        /// check box must have loaded first.
        /// </summary>
        CheckBox _checkbox = null;
        /// <summary>
        /// View that Back_Click returns to; when null, Back_Click shows the main window's connect
        /// view instead.
        /// </summary>
        public UserControl BackControl = null;
        public SkypeDetailView(UserControl control)
        {
            this.InitializeComponent();

            BackControl = control;

        }

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {

            SettingViewModel settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();
            MainWindowManager mainManager = MainWindowManager.getInstence();

            // Dispatcher.Invoke runs the dialog setup on the UI thread, and ShowDialog blocks
            // until the settings window closes.
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    settingWin.DataContext = settingVM;
                    settingWin.Owner = mainManager.MainWindowObject;
                    settingWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                    settingWin.ShowDialog();

                })
                );
        }

        /// <summary>
        /// Re-entry guard shared by both selection handlers, so a selection change raised while one
        /// is running returns at once.
        /// </summary>
        bool isExecution = false;
        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isExecution)
                return;
            isExecution = true;
            isExecution = false;
        }

        private void childlistView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isExecution)
                return;
            // Set before the view model call so that a selection change raised while the messages
            // load is ignored instead of loading again.
            isExecution = true;
            ListView childlist = sender as ListView;
            SkypeDetailViewModel mainVM = this.DataContext as SkypeDetailViewModel;
            SkypeViewModel skypeVM = childlist.SelectedItem as SkypeViewModel;
            if (mainVM != null && skypeVM != null)
            {
                mainVM.GetContactMessageData(skypeVM);
            }
            isExecution = false;
        }


        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
        bool isLoaded = false;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var obj = this.DataContext;
            isLoaded = true;

        }


        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            SkypeDetailViewModel mainVM = this.DataContext as SkypeDetailViewModel;
            if (mainVM != null)
            {
                // With no users there is nothing to update, and the check box keeps the state the
                // click gave it.
                if (mainVM.UserList == null || mainVM.UserList.Count <= 0)
                {
                    return;
                }
                CheckBox checkbox = sender as CheckBox;
                // IsChecked is a bool?, so an indeterminate (null) state takes the else branch and
                // clears every selection.
                if (checkbox.IsChecked == true)
                {
                    // Selection goes down two levels: with 2 users holding 3 contacts each, 8
                    // IsSelected flags are set.
                    foreach (SkypeUserViewModel user in mainVM.UserList)
                    {
                        user.IsSelected = true;
                        foreach (SkypeViewModel item in user.ConList)
                        {
                            item.IsSelected = true;
                        }
                    }

                }
                else
                {
                    foreach (SkypeUserViewModel user in mainVM.UserList)
                    {
                        user.IsSelected = false;
                        foreach (SkypeViewModel item in user.ConList)
                        {
                            item.IsSelected = false;
                        }
                    }
                }

            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Either branch swaps the main window's content, and this control is no longer shown.
            if (BackControl != null)
            {
                MainWindowManager manager = MainWindowManager.getInstence();
                manager.MainWindowViewModelObj.ContentView = BackControl;

            }
            else
            {
                MainWindowManager manager = MainWindowManager.getInstence();
                manager.MainWindowViewModelObj.ContentView = manager.MainWindowViewModelObj.connectView;
            }
        }

        /// <summary>
        /// Per-user check box handler that recomputes the header box. It is checked only when every
        /// user is selected, so 3 users with 2 selected gives 2 != 3 and unchecks it. Contact flags
        /// are not counted.
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            SkypeDetailViewModel mainVM = this.DataContext as SkypeDetailViewModel;
            if (mainVM != null)
            {
                if (mainVM.UserList == null || mainVM.UserList.Count <= 0)
                {
                    return;
                }
                int lenght = mainVM.UserList.Count;
                // The query is deferred and is enumerated only when Count() is called below.
                var checkedlist = from item in mainVM.UserList
                                  where item.IsSelected == true
                                  select item;
                if (checkedlist.Count() == lenght)
                {
                    _checkbox.IsChecked = true;
                }
                else
                {
                    _checkbox.IsChecked = false;
                }
            }
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _checkbox = sender as CheckBox;
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {

        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A registered program skips the registration dialog entirely.
            Utilities.keyManagement.ProgramRegister reg = Utilities.keyManagement.ProgramRegister.CreateInstence();
            if (reg.IsRegister)
                return;
            RegisterViewModel registerVM = new RegisterViewModel();
            RegisterWindow window = new RegisterWindow();
            window.DataContext = registerVM;

            MainWindowManager main = MainWindowManager.getInstence();
            window.Owner = main.MainWindowObject;
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            window.ShowDialog();
        }

        /// <summary>
        /// Message rows whose DataContext is an SMSContactViewModel flagged IsDeleteData are drawn
        /// red and struck through; any other row keeps its default look.
        /// </summary>
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock textblock = sender as TextBlock;
            SMSContactViewModel messageVM = textblock.DataContext as SMSContactViewModel;
            if (messageVM != null)
            {
                if (messageVM.IsDeleteData)
                {
                    textblock.Foreground = new SolidColorBrush(Colors.Red);
                    textblock.TextDecorations = TextDecorations.Strikethrough;
                }

            }
        }


        /// <summary>
        /// True while the worker thread runs a search; it is read by the timer on the UI thread and
        /// by the worker.
        /// </summary>
        bool _search = false;
        #region 搜索
        /// <summary>
        /// Latest text from the search box, written in TextChanged and normalized in place by the
        /// worker.
        /// </summary>
        private string _searchText = "";
        DispatcherTimer _timer = null;

        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // 关闭计时器
            _timer.Stop();
            // Clearing the field lets the next TextChanged create a fresh timer for the next
            // search.
            _timer = null;
            // DataContext is read here on the UI thread, because a WPF dependency property cannot
            // be read from the worker thread.
            SkypeDetailViewModel contactVM = this.DataContext as SkypeDetailViewModel;

            Thread th = new Thread(() =>
            {
                if (_search)
                    return;
                _search = true;
                // Normalization example: "  Bob^ " becomes "bob^" and then "bob".
                if (!String.IsNullOrEmpty(_searchText))
                    _searchText = _searchText.ToLower().Trim();
                _searchText = _searchText.Replace("^", "").Trim();
                if (contactVM != null)
                    contactVM.SearchContactData(_searchText);
                _search = false;
            });
            th.Start();
        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // The Tag "search" marks placeholder text, so changes made while it is shown do not
            // start a search.
            if (textbox.Tag.ToString() == "search")
            {
                return;
            }

            _searchText = textbox.Text;

            // The timer starts only on the first keystroke of a burst. Later keystrokes only
            // update _searchText, so the search runs once, a second after that first keystroke,
            // with whatever text is current at the tick.
            if (_timer == null)//保证计时器只初始化一次
            {
                _timer = new System.Windows.Threading.DispatcherTimer();
                _timer.Tick += new EventHandler(TickEventMethod);
                _timer.Interval = new TimeSpan(0, 0, 0, 1, 0);//任务时间间隔
                _timer.Start();
            }
        }


        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // Tag is cleared before Text, so emptying the placeholder raises a TextChanged that is
            // not skipped and starts a search with empty text.
            if (textbox.Tag.ToString() == "search")
            {
                textbox.Tag = "";
                textbox.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // The placeholder comes back only when the box is empty and not already showing it.
            // Tag is set before Text so the resulting TextChanged is ignored.
            if (String.IsNullOrEmpty(textbox.Tag.ToString()) && String.IsNullOrEmpty(textbox.Text))
            {
                textbox.Tag = "search";
                textbox.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
        #endregion
    }
}

/*
 * Code-behind for a detail view with a back button, a settings dialog and a search box whose input
 * is debounced before AppFileDetailViewModel.SearchContactData is called. The box's Tag string
 * acts as the mode switch: "search" means the placeholder is showing and typing is ignored, while
 * an empty Tag means the text is the user's. TextChanged only records the text and starts a
 * one-second DispatcherTimer if none exists. The tick runs the search on a new thread, with
 * _search marking a search in progress.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DataRecovery.ViewModel.Windows;
using DataRecovery.Utilities;
using System.Threading;
using DataRecovery.View.Windows;
using System.Windows.Threading;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// AppFileDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class AppFileDetailView : UserControl
    {
        /// <summary>
        /// Target of the back button; when null, Back goes to the main window's connect view.
        /// </summary>
        public UserControl BackControl = null;
 
        /// <summary>
        /// 表示是否正在搜索
        /// </summary>
        private Boolean _search = false;
        /// <summary>
        /// 记录输入的文字
        /// </summary>
        private String _searchText = "";
        /// <summary>
        /// 搜索的定时器
        /// </summary>
        private DispatcherTimer _timer;

        public AppFileDetailView(UserControl control)
        {
            InitializeComponent();
            BackControl = control;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if(BackControl != null)
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = BackControl;
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;          
            }         
        }
        //文件夹配置
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the settings dialog modally, centred on the main window.
            SettingViewModel settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();
            MainWindowManager mainManager = MainWindowManager.getInstence();
            Application.Current.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        settingWin.DataContext = settingVM;
                        settingWin.Owner = mainManager.MainWindowObject;
                        settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        settingWin.ShowDialog();
                    }
            ));
        }

        /// <summary>
        /// 搜索框中的文字改变处理事件
        /// 通过评定时器timer,防止一直输入，一直搜索，导致CPU飙高。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            //判断搜索框是否还保持着提示信息，如果是就啥都不干
            if (textBox.Tag.ToString() != "search")
            {
                // The timer is not restarted on later keystrokes, so a search runs about one
                // second after the first keystroke of a burst, using whatever text has been typed
                // by then. For example, typing "abc" within half a second gives one search for
                // "abc".
                _searchText = textBox.Text;

                //如果没有timer则创建一个timer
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
            TextBox textBox = (TextBox)sender;
            if (textBox.Tag.ToString() == "search")
            {
                // Tag is cleared before Text so that the TextChanged raised by emptying the box
                // passes the placeholder check; this schedules a search for an empty string.
                textBox.Tag = "";
                textBox.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // The placeholder is restored only when Tag is empty. This happens on focus loss
            // when the box holds no typed text.
            if (String.IsNullOrEmpty(textBox.Tag.ToString()) && String.IsNullOrEmpty(textBox.Text))
            {
                // Tag is set before the placeholder text so that the resulting TextChanged is
                // ignored.
                textBox.Tag = "search";
                textBox.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }

        /// <summary>
        /// 定时器事件处理方法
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
            _timer.Stop();
            _timer = null;//触发过后将定时器置为null

            // DataContext is read here on the UI thread, because WPF dependency properties cannot
            // be read from the worker thread.
            AppFileDetailViewModel contactVM = this.DataContext as AppFileDetailViewModel;

            Thread t = new Thread(() =>
            {
                // A tick waits while another search is running, so this check rarely fires. The
                // flag is not synchronized between threads.
                if (_search)
                {
                    return;
                }
                _search = true;//标记开始搜索了

                //替换掉"^",解决searchText 含有"^"而崩溃的问题。
                if (!String.IsNullOrEmpty(_searchText))
                {
                    _searchText = _searchText.ToLower().Trim();
                }

                // For example, "  Foo^Bar " is lower-cased and trimmed to "foo^bar" and then
                // becomes "foobar".
                _searchText = _searchText.Replace("^", "").Trim();

                if (contactVM != null)
                {
                    contactVM.SearchContactData(_searchText);
                }

                // Clearing the flag lets the next tick start a search.
                _search = false;

            });
            t.Start();
        }
    }
}

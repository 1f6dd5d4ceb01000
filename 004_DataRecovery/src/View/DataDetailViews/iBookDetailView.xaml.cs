/*
 * Code-behind for a view listing book entries from the iBookDetailViewModel in DataContext, with a
 * select-all check box, a timed search box and back and settings buttons. The select-all box is
 * captured when it loads. Clicking it sets IsSelected on every entry, and clicking an entry
 * re-derives the box's state from how many are selected. Keystrokes store the text and start a
 * one-second DispatcherTimer. Its tick normalizes the text and calls the view model's
 * SearchContactData on a worker thread, with _search marking a search in progress.
 */
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// iBookDetailview.xaml 的交互逻辑
    /// </summary>
    public partial class iBookDetailView : UserControl
    {
        #region 返回按钮
        /// <summary>
        /// When null, Back_Click falls back to the main view model's connectView.
        /// </summary>
        private UserControl BackControl;
        /// <summary>
        /// Captured by CheckBox_Loaded and written by CheckBox_Click_1, so it must load before an
        /// entry is clicked.
        /// </summary>
        private System.Windows.Controls.CheckBox _checkBox;
        public iBookDetailView(UserControl sourceControl)
        {
            InitializeComponent();
            this.BackControl = sourceControl;//将之前的界面传入获取
            // The first entry is selected in the constructor, right after the XAML is built.
            this.listview.SelectedIndex = 0;
        }
        //返回按钮
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            //返回上一界面,视图更改
            if (this.BackControl != null)
            {
                DataRecovery.Utilities.MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = this.BackControl;
            }
            else
            {
                DataRecovery.Utilities.MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = DataRecovery.Utilities.MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }
        //设置按钮
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            DataRecovery.ViewModel.Windows.SettingViewModel settingVM = new ViewModel.Windows.SettingViewModel();
            DataRecovery.View.Windows.SettingWindow settingWin = new View.Windows.SettingWindow();
            Utilities.MainWindowManager mainManager = DataRecovery.Utilities.MainWindowManager.getInstence();
            // Invoke runs the block on the UI thread, and ShowDialog blocks until the settings
            // window closes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = (Window)mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();

            }));
        }
        #endregion
        #region 全选按钮
        //点击实现电子书全选
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            //获取电子书数据
            iBookDetailViewModel iBookDetailContext = this.DataContext as iBookDetailViewModel;
            if (iBookDetailContext != null)
            {
                // With a missing or empty list nothing changes.
                if (iBookDetailContext.DataList != null && iBookDetailContext.DataList.Count > 0)
                {
                    CheckBox box = sender as CheckBox;
                    // Only an explicit true selects all; false or null clears every entry.
                    if (box.IsChecked == true && box.IsChecked != null)
                    {
                        foreach (iBookViewModel note in iBookDetailContext.DataList)
                        {
                            note.IsSelected = true;
                        }
                    }
                    else
                    {
                        foreach (iBookViewModel note in iBookDetailContext.DataList)
                        {
                            note.IsSelected = false;
                        }
                    }
                }
            }
        }
        //根据每项选中状态设置全选按钮状态
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            //获取电子书数据
            iBookDetailViewModel ITunesArtworkCacheDBContext = this.DataContext as iBookDetailViewModel;
            if (ITunesArtworkCacheDBContext != null)
            {
                if (ITunesArtworkCacheDBContext.DataList != null && ITunesArtworkCacheDBContext.DataList.Count > 0)
                {
                    int count = ITunesArtworkCacheDBContext.DataList.Count();

                    var itemList = ITunesArtworkCacheDBContext.DataList.Where(item => item.IsSelected == true);
                    // The box is checked only when every entry is selected. For example, 3 entries
                    // with 2 selected gives 2 != 3, so it is unchecked.
                    if (itemList.Count() == count)
                    {
                        _checkBox.IsChecked = true;
                    }
                    else
                    {
                        _checkBox.IsChecked = false;
                    }
                }
            }
        }
        /// <summary>
        /// 保存全选按钮
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _checkBox = sender as CheckBox;
        }
        #endregion
        #region 搜索按钮
        /// <summary>
        /// Set while a search thread runs, so ticks that arrive during a search wait for it.
        /// </summary>
        bool _search;
        /// <summary>
        /// 获取搜索框内容
        /// </summary>
        private string _searchText = "";//输入框内容
        /// <summary>
        /// Non-null while a search is pending: created in TextBox_TextChanged when null, and
        /// stopped and cleared in TickEventMethod.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// 开线程获取搜索的结构
        /// </summary>

        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (this._search)
            {
                return;
            }
            // Stopping and dropping the timer here means each timer launches at most one search,
            // and the next keystroke creates a new one.
            _timer.Stop();
            _timer = null;
            iBookDetailViewModel ibookVM = this.DataContext as iBookDetailViewModel;
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                if (_search)
                {
                    return;
                }
                _search = true;

                if (!string.IsNullOrEmpty(_searchText))
                {
                    // The result is stored back in _searchText. For example, " Ab^C " becomes
                    // "ab^c" and then "abc" once carets are removed.
                    _searchText = _searchText.ToLower().Trim();
                }
                _searchText = _searchText.Replace("^", "").Trim();
                if (ibookVM != null)
                    ibookVM.SearchContactData(this._searchText);

                _search = false;
            });
            thread.Start();
        }

        /// <summary>
        /// 搜索框内容改变事件
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

            TextBox text = sender as TextBox;
            // A Tag of "search" marks the placeholder, whose text is never searched.
            if (text.Tag.ToString() != "search")
            {
                _searchText = text.Text;
                // Later keystrokes do not restart the timer, so the search runs about one second
                // after the first change with the text current then.
                if (_timer == null)
                {
                    _timer = new DispatcherTimer();
                    _timer.Tick += new EventHandler(TickEventMethod);
                    _timer.Interval = TimeSpan.FromSeconds(1);
                    _timer.Start();
                }
            }
        }
        //搜索框得到焦点
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox text = sender as TextBox;
            if (text.Tag.ToString() == "search")
            {
                // Tag is cleared first, so the TextChanged raised by emptying the box schedules a
                // search with an empty string.
                text.Tag = "";
                text.Text = "";
            }
        }
        //搜索框失去焦点
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox text = sender as TextBox;
            // The placeholder is restored when GotFocus has cleared the Tag and the box is empty.
            if (String.IsNullOrEmpty(text.Tag.ToString()) && String.IsNullOrEmpty(text.Text))
            {
                // Restoring Tag before Text keeps the placeholder from being treated as input.
                text.Tag = "search";
                text.Text = Utilities.LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
        #endregion
    }
}
/********************************* 文件结束*********************************/

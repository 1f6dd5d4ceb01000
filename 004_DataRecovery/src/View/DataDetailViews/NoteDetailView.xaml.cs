/*
 * Code-behind for the notes detail page. Choosing a row in the list fills a detail panel with that
 * note's date and content. A header select-all checkbox and the per-row checkboxes keep each other
 * in step through the IsSelected flags in DataList. A routed command either opens a modal
 * registration window or hands the selected note to the view model for recovery. Radio buttons
 * filter the list by a numeric type code. The search box waits one second after the first
 * keystroke on a DispatcherTimer, then searches on a worker thread, and it tracks its placeholder
 * state in the Tag value "search".
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DataRecovery.Utilities;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DataRecovery.ViewModel.Windows;
using DataRecovery.Utilities.keyManagement;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// 便条详细信息页面
    /// </summary>
    public partial class NoteDetailView : UserControl
    {
        /// <summary>
        /// The header select-all checkbox, captured when it loads. CheckBox_Click_1 writes to it,
        /// so it must have loaded before a row checkbox is clicked.
        /// </summary>
        private CheckBox _checkBox;
        /// <summary>
        /// The control that Back shows again; when it is null, Back falls back to the main window's
        /// connect view.
        /// </summary>
        public UserControl BackControl;

        public NoteDetailView(UserControl control)
        {
            this.InitializeComponent();
            this.BackControl = control;
            // Asks for the first row so that SelectionChanged fills the detail panel straight
            // away.
            this.listview.SelectedIndex = 0;
        }

        /// <summary>
        /// 设置按钮的事件
        /// </summary>
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            SettingViewModel settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();

            MainWindowManager mainManager = MainWindowManager.getInstence();
            // Invoke on the application dispatcher runs the block synchronously on the UI thread.
            // ShowDialog then blocks until the settings window is closed.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = (Window)mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }));
        }

        /// <summary>
        /// 返回按钮的事件
        /// </summary>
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
        /// 选中框改变时显示对应的信息
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, for example after a filter leaves nothing selected, collapses the
            // panel instead of leaving old text showing.
            if (listview.SelectedItem != null)
            {
                //数据选中状态
                this.detailPanel.Visibility = Visibility.Visible;

                NoteViewModel note = this.listview.SelectedItem as NoteViewModel;
                if (note != null)
                {
                    this.dateBlock.Text = note.ModifyDateString;
                    this.contentBlock.Text = note.Content;
                }
                else
                {
                    // A selected item that is not a NoteViewModel blanks both text blocks rather
                    // than keeping the previous note's values.
                    this.dateBlock.Text = "";
                    this.contentBlock.Text = "";
                }
            }
            else
            {
                //未选中数据状态
                this.detailPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// checkBox是否选中的事件
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            NoteDetailViewModel detailVM = this.DataContext as NoteDetailViewModel;
            if (detailVM != null)
            {
                if (detailVM.DataList != null && detailVM.DataList.Count > 0)
                {
                    CheckBox box = sender as System.Windows.Controls.CheckBox;
                    // IsChecked is a bool?, so comparing it with true treats the indeterminate
                    // null state like unchecked, and every row is cleared.
                    if (box.IsChecked == true)
                    {
                        foreach (var item in detailVM.DataList)
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        foreach (var item in detailVM.DataList)
                        {
                            item.IsSelected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 每条数据的选中状态发生改变时，全选按钮的状态也随之变化
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            NoteDetailViewModel detailVM = this.DataContext as NoteDetailViewModel;
            if (detailVM != null)
            {
                if (detailVM.DataList != null && detailVM.DataList.Count > 0)
                {
                    // The LINQ query below is deferred and is evaluated by Count(). For example,
                    // with 5 notes all selected the header becomes checked; unticking one gives 4
                    // of 5, so the header is unchecked.
                    var sumCount = detailVM.DataList.Count();

                    var selectCount = from model in detailVM.DataList
                                      where model.IsSelected == true
                                      select model;
                    if (selectCount.Count() == sumCount)
                    {
                        this._checkBox.IsChecked = true;
                    }
                    else
                    {
                        this._checkBox.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// 全选框加载后，保存其引用
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            this._checkBox = sender as CheckBox;
        }

        /// <summary>
        /// 服务项的删除按钮是否显示
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute starts as false, so the command stays disabled whenever no row is
            // selected.
            if (this.listview.SelectedItem != null)
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// 服务项的删除按钮所执行的方法
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ProgramRegister register = ProgramRegister.CreateInstence();
            // While the program is unregistered, the command only opens the modal registration
            // window; recovery runs only in the registered branch.
            if (register.IsRegister == false)
            {
                RegisterViewModel registerVM = new RegisterViewModel();
                RegisterWindow registerWin = new RegisterWindow();
                registerWin.DataContext = registerVM;

                MainWindowManager mainManager = MainWindowManager.getInstence();
                registerWin.Owner = (Window)mainManager.MainWindowObject;
                registerWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                registerWin.ShowDialog();
            }
            else
            {
                if (this.listview.SelectedItem != null)
                {
                    NoteDetailViewModel detailVM = this.DataContext as NoteDetailViewModel;
                    NoteViewModel noteVM = this.listview.SelectedItem as NoteViewModel;
                    detailVM.RecoverByKeyboard(noteVM);
                }
            }
        }

        /// <summary>
        /// 筛选按钮的事件
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            NoteDetailViewModel detailVM = this.DataContext as NoteDetailViewModel;
            if (detailVM != null)
            {
                RadioButton radioBtn = sender as RadioButton;
                // Convert.ToInt32 turns the button's Tag into the type code, and a null Tag gives
                // 0. The selection is then reset to the first row, because the list contents
                // change.
                detailVM.ShowRecoverDataType(Convert.ToInt32(radioBtn.Tag));
                //重置选中行数
                this.listview.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 判断已经被删除的数据，文字需要使用别的样式
        /// </summary>
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs as each row's TextBlock loads, so the red strikethrough style is decided
            // once, from IsDeleteData at that moment.
            TextBlock box = sender as TextBlock;
            NoteViewModel viewModel = box.DataContext as NoteViewModel;
            if (viewModel != null)
            {
                //是否已被删除
                if (viewModel.IsDeleteData == true)
                {
                    //文字变红
                    box.Foreground = new SolidColorBrush(Colors.Red);
                    //添加删除线
                    box.TextDecorations = TextDecorations.Strikethrough;
                }
            }
        }

        #region 搜索功能
        //搜索字段
        private string _searchText = "";
        //是否正在搜索
        private bool _search = false;
        /// <summary>
        /// The timer exists only from the first keystroke until the tick that launches a search.
        /// While it is non-null, further typing only updates _searchText.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer = null;

        #region 时间差到达后的操作
        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (this._search)
            {
                return;
            }
            // Stopping the timer and setting it to null lets the next keystroke start a fresh
            // one-second wait.
            this._timer.Stop();
            this._timer = null;

            //得到当前选中的DetailViewModel
            NoteDetailViewModel contactVM = this.DataContext as NoteDetailViewModel;

            // The search runs on a worker thread so the UI is not held up. While _search is true,
            // later ticks return early and keep retrying, so only one search runs at a time.
            Thread thread = new Thread(() =>
            {
                if (this._search == false)
                {
                    this._search = true;
                    if (string.IsNullOrEmpty(this._searchText) == false)
                    {
                        // The text is normalised before searching. For example, "  Milk^ " becomes
                        // "milk^" after ToLower and Trim, then "milk" after removing "^" and
                        // trimming again.
                        this._searchText = this._searchText.ToLower().Trim();
                    }
                    this._searchText = this._searchText.Replace("^", "").Trim();

                    //传入搜索内容
                    if (contactVM != null)
                    {
                        contactVM.SearchContactData(this._searchText);
                    }

                    this._search = false;
                }
            });
            thread.Start();
        }
        #endregion

        /// <summary>
        /// 搜索框输入文字后的操作
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            //条件：搜索框不处于提示文字状态时才能搜索
            if (box.Tag.ToString() != "search")
            {
                this._searchText = box.Text;//赋值搜索关键字

                // The wait is counted from the first keystroke, not the last. For example, keys
                // typed at 0 s and 0.5 s lead to one tick at 1 s, which searches for both
                // characters.
                if (this._timer == null)
                {
                    this._timer = new DispatcherTimer();
                    this._timer.Tick += new EventHandler(TickEventMethod);
                    this._timer.Interval = TimeSpan.FromSeconds(1.0);
                    this._timer.Start();
                }
            }
        }

        /// <summary>
        /// 获得焦点后，显示的文字
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            //查询框得到焦点触发的事件
            TextBox box = sender as TextBox;
            // Tag is reset before Text. As a result, the TextChanged raised by clearing the box
            // counts as real input and schedules a search for the empty string.
            if (box.Tag.ToString() == "search")
            {
                box.Tag = "";
                box.Text = "";
            }
        }

        /// <summary>
        /// 失去焦点后，显示的文字
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            //查询框失去焦点触发的事件
            TextBox box = sender as TextBox;
            if (String.IsNullOrEmpty(box.Text) == true)
            {
                // Tag is set before the placeholder text, so the TextChanged this raises is
                // ignored instead of searching for the placeholder.
                box.Tag = "search";
                box.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
        #endregion
    }
}

/*
 * Code-behind for a view in which a playlist list drives a track list, both held by the
 * PlaylistDetailViewModel in DataContext. Selecting a playlist refills the view model's TrackList
 * from that playlist's tracks, filtered by showType; the radio buttons change showType, and both
 * the selection handler and RadioButton_Click read it. Two select-all check boxes are captured
 * when they load. Clicking one pushes its state to every item, and clicking an item recomputes it.
 * Keystrokes store the search text, and a one-second DispatcherTimer then passes the latest text
 * to the view model's SearchContactData on a worker thread.
 */
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// playlistdetailview.xaml 的交互逻辑
    /// </summary>
    public partial class PlaylistDetailView : UserControl
    {
        /// <summary>
        /// Captured by CheckBox_Loaded and written by CheckBox_Click_1, so that handler relies on
        /// the load having happened first.
        /// </summary>
        private CheckBox _checkBox;//为全选按钮
        /// <summary>
        /// Captured by CheckBox_Loaded_2 and written by CheckBox_Click_2, with the same
        /// load-before-click order.
        /// </summary>
        private CheckBox _checkBoxTrack;
        /// <summary>
        /// When null, Back_Click falls back to the main view model's connectView.
        /// </summary>
        public UserControl BackControl;//上一个界面
        private int showType = 0;//0所有数据，-1已删除，1未删除
        #region 搜索功能
        /// <summary>
        /// Set while a search thread runs, so a tick that arrives during a search waits for the
        /// next one.
        /// </summary>
        bool _search;
        private string _searchText = "";//输入框内容
        /// <summary>
        /// Non-null while a search is pending: TextBox_TextChanged creates and starts it only when
        /// null, and TickEventMethod stops and clears it once a search is launched.
        /// </summary>
        private DispatcherTimer _timer;
        #endregion
        #region 页面初始化,返回按钮
        public PlaylistDetailView(UserControl control)
        {
            InitializeComponent();
            this.BackControl = control;//将之前的界面传入获取
        }
        //设置按钮
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Windows.SettingViewModel settingVM = new ViewModel.Windows.SettingViewModel();
            Windows.SettingWindow settingWin = new Windows.SettingWindow();
            MainWindowManager mainManager = MainWindowManager.getInstence();
            // Invoke runs the block on the UI thread, and ShowDialog blocks until the settings
            // window closes, so this handler returns only after that.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = (Window)mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }));
        }
        //返回按钮
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            //返回上一界面,视图更改
            if (this.BackControl!=null)
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = this.BackControl;
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView= MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }
        #endregion
        #region 全选按钮
        //点击实现播放列表全选
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            //获取播放列表数据
            PlaylistDetailViewModel playlistContext = this.DataContext as PlaylistDetailViewModel;
            if (playlistContext != null)
            {
                // With a missing or empty list nothing changes, and the check box keeps the state
                // the click gave it.
                if (playlistContext.PlaylistList != null && playlistContext.PlaylistList.Count > 0)
                {
                    CheckBox box = sender as CheckBox;
                    // Only an explicit true selects all; false and an indeterminate null both
                    // clear every item.
                    if (box.IsChecked == true && box.IsChecked != null)
                    {
                        foreach (MediaPlaylistViewModel playlist in playlistContext.PlaylistList)
                        {
                            playlist.IsSelected = true;
                        }
                    }
                    else
                    {
                        foreach (MediaPlaylistViewModel playlist in playlistContext.PlaylistList)
                        {
                            playlist.IsSelected = false;
                        }
                    }
                }
            }
        }
        //点击实现曲目全选
        private void CheckBox2_Click(object sender, RoutedEventArgs e)
        {
            //获取播放列表数据
            PlaylistDetailViewModel playlistContext = this.DataContext as PlaylistDetailViewModel;
            if (playlistContext != null)
            {
                if (playlistContext.TrackList != null && playlistContext.TrackList.Count > 0)
                {
                    CheckBox box = sender as CheckBox;
                    // This works only on the tracks currently shown, which after filtering may be
                    // part of the selected playlist's tracks.
                    if (box.IsChecked == true && box.IsChecked != null)
                    {
                        foreach (MediaTrackViewModel playlist in playlistContext.TrackList)
                        {
                            playlist.IsSelected = true;
                        }
                    }
                    else
                    {
                        foreach (MediaTrackViewModel playlist in playlistContext.TrackList)
                        {
                            playlist.IsSelected = false;
                        }
                    }
                }
            }
        }
        #endregion
        #region 切换的时候加载数据
        private void playlistview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //获取播放列表数据
            PlaylistDetailViewModel playlistContext = this.DataContext as PlaylistDetailViewModel;
            if (playlistContext != null)
            {
                if (playlistview.SelectedItem != null)
                {
                    MediaPlaylistViewModel playlist = playlistview.SelectedItem as MediaPlaylistViewModel;
                    if (playlist != null)
                    {
                        // TrackList is emptied and refilled in place from the selected playlist's
                        // own track list.
                        playlistContext.TrackList.Clear();
                        foreach (MediaTrackViewModel data in playlist.TrackList)
                        {
                            // With showType 0 every track is added. Otherwise a track passes when
                            // IsDeleteData equals (showType == -1). For example, showType -1 keeps
                            // deleted tracks (true == true), and showType 1 keeps tracks whose
                            // IsDeleteData is false.
                            if (showType == 0 || data.IsDeleteData == (showType == -1))
                                playlistContext.TrackList.Add(data);
                        }
                    }
                    else
                    {
                        // A selected item that is not a playlist leaves the track list empty.
                        playlistContext.TrackList.Clear();
                        return;
                    }
                }
                else
                {
                    // With nothing selected the track list is emptied as well.
                    playlistContext.TrackList.Clear();
                }
            }
        }
        #endregion
        #region 页面加载
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the first playlist raises playlistview_SelectionChanged, which fills
            // TrackList under the current filter.
            playlistview.SelectedIndex = 0;
            PlaylistDetailViewModel playlistContext = this.DataContext as PlaylistDetailViewModel;
            if (playlistContext != null)
            {
                // Gives the view model a reference to the playlist list control through its
                // dataView member.
                playlistContext.dataView = this.playlistview;
            }
        }
        #endregion
        #region 保存设置选中状态
        /// <summary>
        /// 根据每项选中状态设置播放列表全选按钮状态
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            //获取播放列表数据
            PlaylistDetailViewModel ITunesArtworkCacheDBContext = this.DataContext as PlaylistDetailViewModel;
            if (ITunesArtworkCacheDBContext != null)
            {
                if (ITunesArtworkCacheDBContext.PlaylistList != null && ITunesArtworkCacheDBContext.PlaylistList.Count > 0)
                {
                    int count = ITunesArtworkCacheDBContext.PlaylistList.Count();

                    var itemList = ITunesArtworkCacheDBContext.PlaylistList.Where(item => item.IsSelected == true);
                    // The header is checked only when every playlist is selected. For example, 5
                    // playlists with 4 selected gives 4 != 5, so it is unchecked.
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
        /// 保存播放列表全选按钮
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _checkBox = sender as CheckBox;
        }
        //设置曲目全选按钮
        private void CheckBox_Click_2(object sender, RoutedEventArgs e)
        {
            //获取曲目数据
            PlaylistDetailViewModel iBookDetailContext = this.DataContext as PlaylistDetailViewModel;
            if (iBookDetailContext != null)
            {
                if (iBookDetailContext.TrackList != null && iBookDetailContext.TrackList.Count > 0)
                {
                    int count = iBookDetailContext.TrackList.Count();

                    var itemList = iBookDetailContext.TrackList.Where(item => item.IsSelected == true);
                    // Same rule over the tracks shown: 3 tracks with all 3 selected checks the
                    // header, and deselecting one unchecks it.
                    if (itemList.Count() == count)
                    {
                        _checkBoxTrack.IsChecked = true;
                    }
                    else
                    {
                        _checkBoxTrack.IsChecked = false;
                    }
                }
            }
        }
        /// <summary>
        /// 保存曲目全选按钮
        /// </summary>
        private void CheckBox_Loaded_2(object sender, RoutedEventArgs e)
        {
            _checkBoxTrack = sender as CheckBox;
        }
        #endregion
        #region 切换已删除和未删除数据
        //点击切换显示
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            //获取播放列表数据
            PlaylistDetailViewModel playlistContext = this.DataContext as PlaylistDetailViewModel;
            if (playlistContext != null)
            {
                MediaPlaylistViewModel selectItem = this.playlistview.SelectedItem as MediaPlaylistViewModel;
                // Without a selected playlist the click returns before showType is stored, so the
                // earlier filter value stays in effect for later selections.
                if (selectItem == null)
                {
                    return;
                }
                RadioButton button = sender as RadioButton;
                // The radio button's Tag carries the filter code. 0 means all tracks, -1 means
                // deleted tracks, and any other number falls to the not-deleted branch.
                int type = Convert.ToInt32(button.Tag.ToString());
                // Clicking the filter that is already active skips the refill.
                if (type == showType)
                {
                    return;
                }
                showType = type;
                if (type == 0)
                {
                    playlistContext.TrackList.Clear();
                    foreach (MediaTrackViewModel data in selectItem.TrackList)
                    {
                        playlistContext.TrackList.Add(data);
                    }
                }
                else if (type == -1)
                {
                    playlistContext.TrackList.Clear();
                    var deleteList = from t in selectItem.TrackList
                                     where t.IsDeleteData == true
                                     select t;
                    foreach (MediaTrackViewModel data in deleteList)
                    {
                        playlistContext.TrackList.Add(data);
                    }
                }
                else//未删除
                {
                    // This branch takes every code other than 0 and -1, matching the rule in
                    // playlistview_SelectionChanged.
                    playlistContext.TrackList.Clear();
                    var notList = from t in selectItem.TrackList
                                  where t.IsDeleteData == false
                                  select t;
                    foreach (MediaTrackViewModel data in notList)
                    {
                        playlistContext.TrackList.Add(data);
                    }
                }
            }
        }
        #endregion
        #region 搜索按钮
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
            // The timer is stopped and dropped before the thread starts, so each timer launches at
            // most one search and the next keystroke creates a fresh one.
            _timer.Stop();
            _timer = null;
            PlaylistDetailViewModel contactVM = this.DataContext as PlaylistDetailViewModel;
            // The view model is read on the UI thread and captured, and the search itself runs on
            // a separate thread.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                if (_search)
                {
                    return;
                }
                _search = true;

                if (!string.IsNullOrEmpty(_searchText))
                {
                    // The normalized text is written back to _searchText. For example, "  Rock^Pop
                    // " becomes "rock^pop" here and then "rockpop" after the caret removal and
                    // trim.
                    _searchText = _searchText.ToLower().Trim();
                }
                _searchText = _searchText.Replace("^", "").Trim();
                if (contactVM != null)
                    contactVM.SearchContactData(this._searchText);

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
            // A Tag of "search" marks placeholder text, so showing the placeholder does not
            // schedule a search.
            if (text.Tag.ToString() != "search")
            {
                _searchText = text.Text;
                // Later keystrokes do not restart the timer. The search fires about one second
                // after the first change, with whatever text is current then; typing "abc" within
                // half a second searches "abc" once.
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
                // Tag is cleared before Text, so the TextChanged this raises counts as input and
                // schedules a search with an empty string about a second later.
                text.Tag = "";
                text.Text = "";
            }
        }
        //搜索框失去焦点
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox text = sender as TextBox;
            // This only runs if GotFocus cleared the Tag. It restores the placeholder only when
            // the box is empty.
            if (String.IsNullOrEmpty(text.Tag.ToString()) && String.IsNullOrEmpty(text.Text))
            {
                // Tag is set back before Text, so TextBox_TextChanged ignores the placeholder
                // text.
                text.Tag = "search";
                text.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
        #endregion
    }
}
/********************************* 文件结束*********************************/

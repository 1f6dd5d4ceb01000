/*
 * Code-behind for a WPF control that shows recovered photos in a grid or a list. It also handles
 * going back, opening the settings dialog and switching between the two views. Typing in the
 * search box arms a one-second DispatcherTimer, and its tick runs the view model's search on a
 * worker thread, guarded by _search. Scrolling the list starts a worker thread that finds the
 * realized items and, under the lock on obj, swaps the previous page's thumbnails for the default
 * image and requests thumbnails for the new page. _initDatas, set on Loaded, keeps the scroll
 * handlers idle until the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using DataRecovery.Controls;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.Windows;
using DataRecovery.View.Windows;
using System.Threading;
using System.Windows.Threading;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// PhotoDetaiView.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoDetaiView : UserControl
    {
        /// <summary>
        /// Stays false until UserControl_Loaded, and the scroll handlers return at once until then.
        /// </summary>
        private bool _initDatas = false;
        /// <summary>
        /// True while a search thread runs; TickEventMethod keeps waiting while it is set.
        /// </summary>
        private bool _search = false;
        /// <summary>
        /// Only created when null and cleared by the tick, so at most one search is pending at a
        /// time.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// The page of items whose thumbnails were last requested; read and rebuilt only inside
        /// lock (obj).
        /// </summary>
        private List<PhotoViewModel> photoList = new List<PhotoViewModel>();
        private CancellationTokenSource cancelThread = new CancellationTokenSource();
        private object obj = new object();
        public UserControl BackControl;
        /// <summary>
        /// The latest typed text, written on the UI thread and normalized in place by the search
        /// thread.
        /// </summary>
        private string _searchText = "";

        /// <summary>
        /// control is the view that Back returns to; null sends Back to the main window's connect
        /// view.
        /// </summary>
        public PhotoDetaiView(UserControl control)
        {
            this.InitializeComponent();
            this.BackControl = control;
        }

        /// <summary>
        /// The dialog is owned by the main window and centred on it, and ShowDialog blocks until it
        /// is closed.
        /// </summary>
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            SettingViewModel settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();
            MainWindowManager mainManager = MainWindowManager.getInstence();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = (Window)mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }));
        }

        /// <summary>
        /// Both branches clear every item's PhotoThumbnailData and force a collection after
        /// switching the content view; they differ only in the target view.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PhotoDetailViewModel;
            if (this.BackControl != null)
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = BackControl;
                if (vm != null)
                {
                    for (int i = 0; i < vm.DataList.Count; i++)
                    {
                        vm.DataList[i].PhotoThumbnailData = null;
                    }
                }
                System.GC.Collect();
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
                if (vm != null)
                {
                    for (int i = 0; i < vm.DataList.Count; i++)
                    {
                        vm.DataList[i].PhotoThumbnailData = null;
                    }
                }
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Depth-first search that returns the first T in child order, descending into each child
        /// before trying its next sibling; returns null if none is found.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    return (T)child;
                }
                child = FindVisualChild<T>(child);
                if (null != child)
                {
                    return (T)child;
                }
            }
            return null;
        }

        private void photolistImage_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!_initDatas)
            {
                return;
            }

            if (photoListView.Items.Count == 0)
            {
                return;
            }

            VirtualizingStackPanel panel = null;
            PhotoDetailViewModel pdvm = null;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                pdvm = this.DataContext as PhotoDetailViewModel;
                panel = UITools.FindVisualChild<VirtualizingStackPanel>(this.PhotoGridView);
            }));
        }

        /// <summary>
        /// Each scroll event starts its own thread, and overlapping threads are serialized by the
        /// lock on obj.
        /// </summary>
        private void photoListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!_initDatas)
            {
                return;
            }

            if (photoListView.Items.Count == 0)
            {
                return;
            }
            VirtualizingWrapPanel panel = null;
            PhotoDetailViewModel pdvm = null;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                pdvm = this.DataContext as PhotoDetailViewModel;
                panel = UITools.FindVisualChild<VirtualizingWrapPanel>(this.photoListView);
            }));
            if (panel == null)
            {
                return;
            }
            // Filled through the dispatcher because the panel's realized children can only be read
            // on the UI thread.
            List<PhotoViewModel> panelPhotoVM = new List<PhotoViewModel>();
            Thread thread = new Thread(() =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    for (int i = 0; i < panel.Children.Count; i++)
                    {
                        ListViewItem item = panel.Children[i] as ListViewItem;
                        var vm = item.DataContext as PhotoViewModel;
                        panelPhotoVM.Add(vm);
                    }

                }));
                if (panelPhotoVM == null)
                {
                    return;
                }
                // The whole page swap runs under the lock, so a later scroll waits until this
                // thread has requested all of its thumbnails.
                lock (obj)
                {
                try
                {
                    for (int i = 0; i < this.photoList.Count; i++)
                    {
                        // Index 0 of the previous page is never reset to the default image.
                        if (i > 0)
                        {
                            var vm = panelPhotoVM.Find(p => p.Zpk == this.photoList[i].Zpk);
                            if (vm == null)
                            {
                                // An item from the previous page that is no longer realized
                                // reverts to the shared default image.
                                this.photoList[i].PhotoThumbnail = pdvm.DefaultImage;
                            }

                        }
                    }
                }
                catch
                {
                }
                // The new page starts at the DataList index of the first realized item and is as
                // long as the realized count. Example: start 40, 12 realized, 100 items loads 40
                // to 51; with 45 items the else branch loads 40 to 44. If IndexOf returns -1, the
                // i >= 0 checks skip it and indices 0 to 10 are loaded.
                int lastVisibleScalePhotosIndex = 0;
                int photosPageCount = 0;
                if (panelPhotoVM != null && panelPhotoVM.Count > 0)
                {
                    PhotoViewModel photoVM = panelPhotoVM[0];
                    lastVisibleScalePhotosIndex = pdvm.DataList.IndexOf(photoVM);
                    photosPageCount = panelPhotoVM.Count;
                }
                // Rebuilt so the next scroll compares its realized items against this page.
                this.photoList.Clear();
                if (photosPageCount + lastVisibleScalePhotosIndex <= pdvm.DataList.Count)
                {
                    for (int i = lastVisibleScalePhotosIndex; i < photosPageCount + lastVisibleScalePhotosIndex; i++)
                    {
                        if (i >= 0)
                        {
                            PhotoViewModel photo = pdvm.DataList[i];
                            if (photo != null)
                            {
                                this.photoList.Add(photo);
                            }
                        }
                    }
                }
                else
                {

                    for (int i = lastVisibleScalePhotosIndex; i < pdvm.DataList.Count; i++)
                    {
                        if (i >= 0)
                        {
                            this.photoList.Add(pdvm.DataList[i]);
                        }
                    }
                }



                // Thumbnails are requested one by one on this worker thread while the lock is
                // still held.
                for (int i = 0; i < this.photoList.Count; i++)
                {
                    if (this.photoList.Count > 0 && i < this.photoList.Count)
                    {
                        pdvm.GetPhotoThumbnail(this.photoList[i]);
                    }
                }
                }
                panelPhotoVM.Clear();
            });
            thread.Start();
        }

        /// <summary>
        /// A left click on the list clears the current selection.
        /// </summary>
        private void photoListView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var vm = this.DataContext as PhotoDetailViewModel;
            if (vm != null)
            {
                vm.UnSelectAllItems();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _initDatas = true;
        }

        /// <summary>
        /// Shows the list view; setting IsTimeList to true makes the search call SearchContactData.
        /// </summary>
        private void rightRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            this.PhotoGridView.Visibility = Visibility.Collapsed;
            this.photoListView.Visibility = Visibility.Visible;
            this.borderline.Visibility = Visibility.Collapsed;
            PhotoDetailViewModel vm = this.DataContext as PhotoDetailViewModel;
            if (vm != null)
            {
                vm.IsTimeList = true;
            }
        }

        /// <summary>
        /// Shows the grid view; setting IsTimeList to false makes the search call
        /// SearchContactListData.
        /// </summary>
        private void leftRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            this.PhotoGridView.Visibility = Visibility.Visible;
            this.photoListView.Visibility = Visibility.Collapsed;
            this.borderline.Visibility = Visibility.Visible;
            PhotoDetailViewModel vm = this.DataContext as PhotoDetailViewModel;
            if (vm != null)
            {
                vm.IsTimeList = false;
            }
        }

        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // Stopping and nulling the timer lets the next TextChanged arm a fresh one, so each
            // burst of typing runs one search.
            _timer.Stop();
            _timer = null;
            // Read here because DataContext must be accessed on the UI thread; the worker thread
            // uses the captured value.
            var contactVM = this.DataContext as PhotoDetailViewModel;
            Thread thread = new Thread(
                    () =>
                    {

                        // Checked again on the worker thread before the flag is claimed.
                        if (_search)
                        {

                            return;
                        }
                        _search = true;
                        // Normalization example: "  Cat^ " becomes "cat" after lowercasing,
                        // trimming, removing '^' and trimming again.
                        if (!string.IsNullOrEmpty(_searchText))
                        {
                            _searchText = _searchText.ToLower().Trim();
                        }
                        _searchText = _searchText.Replace("^", "").Trim();
                        if (contactVM != null)
                        {
                            // The grid view (IsTimeList false) uses SearchContactListData, and the
                            // list view uses SearchContactData.
                            if (!contactVM.IsTimeList)
                            {
                                contactVM.SearchContactListData(_searchText);//调用搜索
                            }
                            else
                            {
                                contactVM.SearchContactData(_searchText);//调用搜索
                            }
                        }

                        _search = false;

                    }
                    );
            thread.Start();
        }

        /// <summary>
        /// A "search" Tag marks the placeholder text, so setting the placeholder never starts a
        /// search. The timer starts on the first change and is not restarted by later ones, so the
        /// search runs about one second after typing begins, using whatever text is current then.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if (textbox.Tag.ToString() != "search")
            {
                _searchText = textbox.Text;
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
        /// Tag is cleared before Text, so the TextChanged raised by clearing the placeholder arms a
        /// search with an empty query.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if (textbox.Tag.ToString() == "search")
            {
                textbox.Tag = "";
                textbox.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // An empty Tag means the user has typed, so the placeholder and the "search" Tag are
            // put back on blur when the box is empty.
            if (string.IsNullOrEmpty(textbox.Tag.ToString()) && string.IsNullOrEmpty(textbox.Text))
            {
                textbox.Tag = "search";
                // Tag is set to "search" before the placeholder text, so the TextChanged that
                // follows is ignored.
                textbox.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
    }
}

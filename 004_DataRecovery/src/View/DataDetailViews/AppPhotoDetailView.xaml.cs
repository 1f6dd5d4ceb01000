/*
 * Code-behind for a photo list view bound to an AppPhotoDetailViewModel, with search, back
 * navigation and a settings button. On each scroll it finds which list items the virtualizing
 * panel has realized, resets the thumbnails of previously loaded items that are no longer
 * realized, and asks the view model to load thumbnails for the realized range on a background
 * thread. Typing in the search box fills _searchText, and a one-second DispatcherTimer then hands
 * the cleaned text to the view model's search on another thread. The _search flag stops a second
 * search from starting while one runs. The box's Tag value "search" marks that it is showing
 * placeholder text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Resources;
using Microsoft.Win32;
using System.Windows.Threading;
using DataRecovery.Controls;
using System.Threading;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.ViewModel.ScanDataDetailViewModel;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// AppPhotoDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class AppPhotoDetailView : UserControl
    {
        /// <summary>
        /// Items whose thumbnails were requested on the last scroll; the scroll worker locks this
        /// list while it swaps in the new visible range.
        /// </summary>
        List<DataRecovery.ViewModel.ScanDataDetailViewModel.AppPhotoViewModel> photoList =
            new List<DataRecovery.ViewModel.ScanDataDetailViewModel.AppPhotoViewModel>();

        List<DataRecovery.ViewModel.ScanDataDetailViewModel.AppPhotoViewModel> appPhotoList =
            new List<DataRecovery.ViewModel.ScanDataDetailViewModel.AppPhotoViewModel>();

        /// <summary>
        /// View to return to on Back; when null, Back falls back to the main view model's
        /// connectView.
        /// </summary>
        public UserControl BackControl;
        private string _searchText = "";
        /// <summary>
        /// True while a search thread is running; the timer tick checks it and waits rather than
        /// starting a second search.
        /// </summary>
        bool _search = false;
        /// <summary>
        /// Debounce timer; non-null means a search is already scheduled, so further keystrokes only
        /// update _searchText.
        /// </summary>
        private DispatcherTimer _timer;

        public AppPhotoDetailView(UserControl control)
        {
            InitializeComponent();
            BackControl = control;
        }

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Windows.SettingViewModel settingVM = new ViewModel.Windows.SettingViewModel();
            Windows.SettingWindow settingWin = new View.Windows.SettingWindow();
            Utilities.MainWindowManager mainManager = Utilities.MainWindowManager.getInstence();
            // The settings dialog is owned by the main window and centred on it; ShowDialog blocks
            // until it closes.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();

            }));
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            DeviceConnector.iDevice device = Utilities.MainWindowManager.getInstence().MainWindowViewModelObj.idevice;
            RecoverType reType = Utilities.MainWindowManager.getInstence().MainWindowViewModelObj.recoverType;
            try
            {
                // The app connection is closed only when recovering from a live device; a failure
                // is logged and navigation still goes ahead.
                if (device != null && reType == RecoverType.Device)
                {
                    device.CloseAppConnection();
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("close appConnection error" + ex.ToString());
            }
            if (BackControl != null)
            {
                Utilities.MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = BackControl;
            }
            else
            {
                Utilities.MainWindowManager.getInstence().MainWindowViewModelObj.ContentView
                    = Utilities.MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of type T,
        /// checking each child before its subtree, or null if none matches.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                    return (T)child;
                else
                {
                    DependencyObject childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return (T)childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the set of loaded thumbnails from the items the virtualizing panel currently
        /// holds, so off-screen items drop back to the default image.
        /// </summary>
        private void photoListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.photoListView.Items.Count == 0)
            {
                return;
            }
            VirtualizingWrapPanel panel = null;
            AppPhotoDetailViewModel pdvm = null;

            // The view model and panel are read through the dispatcher because UI objects belong
            // to the UI thread.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                pdvm = this.DataContext as AppPhotoDetailViewModel;
                panel = Utilities.UITools.FindVisualChild<VirtualizingWrapPanel>(this.photoListView);
            }));
            if (panel == null)
            {
                return;
            }
            List<DataRecovery.ViewModel.ScanDataDetailViewModel.AppPhotoViewModel> panelPVM
                    = new List<AppPhotoViewModel>();
            // The worker reads panel.Children back on the UI thread; Dispatcher.Invoke blocks
            // until that is done, so panelPVM is complete before the worker goes on.
            Thread thread = new Thread(() =>
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        for (int i = 0; i < panel.Children.Count; i++)
                        {
                            if (panel.Children[i] is ListViewItem)
                            {
                                ListViewItem item = panel.Children[i] as ListViewItem;
                                AppPhotoViewModel contact = item.DataContext as AppPhotoViewModel;
                                panelPVM.Add(contact);
                            }
                        }
                    }));
                    if (panelPVM == null)
                    {
                        return;
                    }
                    // Only one worker at a time swaps photoList, so overlapping scroll events take
                    // turns.
                    lock (this.photoList)
                    {
                    try
                    {
                        for (int i = 0; i < this.photoList.Count; i++)
                        {
                            // Entry 0 is skipped, so the first previously loaded item keeps its
                            // thumbnail; any other that is no longer realized gets the default
                            // image.
                            if (i > 0)
                            {
                                AppPhotoViewModel model = panelPVM.Find(p => p.Key == this.photoList[i].Key);
                                if (model == null)
                                {
                                    this.photoList[i].PhotoThumbnail = pdvm.DefualtImage;
                                }
                            }
                        }
                    }
                    catch { }
                    int index = 0;
                    int count = 0;
                    if (panelPVM != null && panelPVM.Count > 0)
                    {
                        AppPhotoViewModel apvm = panelPVM[0];
                        // The range starts at the first realized item's position in DataList, and
                        // its length is the number of realized items.
                        index = pdvm.DataList.IndexOf(apvm);

                        count = panelPVM.Count;

                    }
                    this.photoList.Clear();
                    // Example: with 100 items and 20 realized from index 40, items 40 to 59 are
                    // loaded; from index 90, 110 exceeds 100, so only items 90 to 99 are loaded.
                    // If the first item is not found, IndexOf gives -1, that index is skipped and
                    // items 0 to 18 are loaded.
                    if (count + index <= pdvm.DataList.Count)
                    {
                        for (int i = index; i < count + index; i++)
                        {
                            if (i >= 0)
                            {
                                AppPhotoViewModel add = pdvm.DataList[i];
                                if (add != null)
                                {
                                    this.photoList.Add(pdvm.DataList[i]);
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = index; i < pdvm.DataList.Count; i++)
                        {
                            if (i >= 0)
                            {
                                this.photoList.Add(pdvm.DataList[i]);
                            }
                        }
                    }
                    // Thumbnails are requested one by one inside the lock, so the next scroll's
                    // worker waits until all of them have been requested.
                    for (int i = 0; i < this.photoList.Count; i++)
                    {
                        pdvm.GetPhotoThumbnail(this.photoList[i]);
                    }
                    }
                    panelPVM.Clear();
                });
            thread.Start();
        }

        /// <summary>
        /// A left click on the list clears every selection in the view model.
        /// </summary>
        private void photoListView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataRecovery.ViewModel.ScanDataDetailViewModel.AppPhotoDetailViewModel iPhotoDetailVM = this.DataContext
                as DataRecovery.ViewModel.ScanDataDetailViewModel.AppPhotoDetailViewModel;
            if (iPhotoDetailVM != null)
            {
                iPhotoDetailVM.UnSelectAllItems();
            }
        }

        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // Stopping the timer and setting it to null lets the next keystroke start a new
            // one-second wait.
            _timer.Stop();
            _timer = null;
            DataRecovery.ViewModel.ScanDataDetailViewModel.AppPhotoDetailViewModel contactVM
                = this.DataContext as DataRecovery.ViewModel.ScanDataDetailViewModel.AppPhotoDetailViewModel;
            // _searchText is read when the timer fires, so only the latest text typed during the
            // wait is searched.
            Thread thread = new Thread(() =>
               {
                   if (_search)
                   {
                       return;
                   }
                   _search = true;
                   if (!string.IsNullOrEmpty(_searchText))
                   {
                       _searchText = _searchText.ToLower().Trim();
                   }
                   // The text is lower-cased and trimmed, and every "^" is removed before
                   // searching; for example " Cat^ " becomes "cat".
                   _searchText = _searchText.Replace("^", "").Trim();
                   if (contactVM != null)
                   {
                       contactVM.SearchContactData(_searchText);
                   }
                   _search = false;
               });
            thread.Start();
        }

        /// <summary>
        /// While the Tag is "search" the text is the placeholder and is not searched. The timer is
        /// started only when none is pending, so the wait runs from the first keystroke and later
        /// keystrokes do not restart it.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box.Tag.ToString() != "search")
            {
                _searchText = box.Text;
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
        /// Tag is cleared before Text, so the TextChanged raised by clearing the placeholder counts
        /// as a real edit and schedules a search for the empty string.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box.Tag.ToString() == "search")
            {
                box.Tag = "";
                box.Text = "";
            }
        }

        /// <summary>
        /// The placeholder comes back only if the box is empty and not already a placeholder; Tag
        /// is set first, so the placeholder text is not searched.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (string.IsNullOrEmpty(box.Tag.ToString()) && string.IsNullOrEmpty(box.Text))
            {
                box.Tag = "search";
                box.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
    }
}

/*
 * Code-behind for a calendar detail page: a list of CalendarViewModel entries plus a detail panel
 * built in code for the selected entry. Each selection change clears detailPanel and rebuilds it.
 * A header checkbox selects or clears every item in the CalendarDetailViewModel's DataList, and
 * item checkbox clicks set the header back to checked only when all items are selected. Typed
 * search text is held for one second by a DispatcherTimer and then searched on a background
 * thread, with the _search flag keeping searches from overlapping. The copy command recovers the
 * selected entry through the view model when the program is registered; otherwise it opens the
 * registration dialog.
 */
using DataRecovery.Utilities;
using DataRecovery.Utilities.keyManagement;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DataRecovery.ViewModel.Windows;
using DataRecovery.View.Windows;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ToolsBag.SysLog;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// Interaction logic for CalendarDetailView.xaml
    /// </summary>
    public partial class CalendarDetailView : UserControl
    {
        #region Fileds
        /// <summary>
        /// Volatile because the background search thread clears it while timer ticks on the UI
        /// thread read it.
        /// </summary>
        private volatile bool _search;
        /// <summary>
        /// Header checkbox captured by CheckBox_Loaded; CheckBox_Click_1 writes to it, so that
        /// handler relies on the Loaded handler having run first.
        /// </summary>
        private CheckBox _checkBox;
        //搜索Text 文本
        private string _searchText = "";
        /// <summary>
        /// Non-null only while a search is pending; TickEventMethod stops it and sets it back to
        /// null.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// View that Back_Click restores; when null, the main window's connect view is shown
        /// instead.
        /// </summary>
        public UserControl BackControl;
        #endregion

        #region Constructors
        public CalendarDetailView(UserControl control)
        {
            this.InitializeComponent();
            this.BackControl = control;
            listview.SelectedIndex = 0;
        }

        #endregion

        #region control singer
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (BackControl!=null)
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = BackControl;
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null when the selection is cleared or the item is not a CalendarViewModel, and
            // GetContactDetail then just leaves the panel empty.
            var vm = listview.SelectedItem as CalendarViewModel;
            GetContactDetail(vm);
        }
        /// <summary>
        /// select / cancel all calendar items
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var contactvm = this.DataContext as CalendarDetailViewModel;
            if (contactvm != null && contactvm.DataList != null && contactvm.DataList.Count > 0)
            {
                var checkBox = sender as CheckBox;
                // IsChecked is a nullable bool, so an indeterminate (null) state takes the else
                // branch and clears every item.
                if (checkBox.IsChecked == true && checkBox.IsChecked != null)
                {
                    foreach (var item in contactvm.DataList)
                    {
                        item.IsSelected = true;
                    }
                }
                else
                {
                    foreach (var item in contactvm.DataList)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }
        #endregion
        #region Util method
        //add a line
        private void AddLine()
        {
            // A 1-pixel top border acts as a light grey separator below each detail row.
            Border border = new Border()
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderBrush = new SolidColorBrush(Color.FromRgb(240, 240, 240))
            };
            detailPanel.Children.Add(border);
        }

        private void AddSummary(string summary)
        {
            TextBlock block = new TextBlock()
            {
                Text = summary,
                Margin = new Thickness(0, 20, 0, 20),
                FontSize = 18
            };
            detailPanel.Children.Add(block);
        }
        /// <summary>
        /// A label line in accent colour plus a wrapped value line. With url true, the value
        /// becomes a left-aligned link styled by the "linktext" resource that opens its own text as
        /// a web page.
        /// </summary>
        private void SetPanel(string label, string value, StackPanel panel, bool url)
        {
            var block1 = new TextBlock()
            {
                Text = label,
                Margin = new Thickness(0, 8, 0, 0),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(80,198,162))
            };
            var block2 = new TextBlock()
            {
                Text = value,
                Margin = new Thickness(0, 4, 0, 8),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap
            };
            if (url)
            {
                block2.HorizontalAlignment = HorizontalAlignment.Left;
                // FindResource throws when "linktext" cannot be found, so that style must exist in
                // the control's resources.
                block2.Style = this.FindResource("linktext") as Style;
                block2.MouseLeftButtonDown += new MouseButtonEventHandler(block2_MouseLeftButtonDown);
            }
            panel.Children.Add(block1);
            panel.Children.Add(block2);
        }

        void block2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var block = sender as TextBlock;
            if (block != null && !string.IsNullOrEmpty(block.Text))
            {
                CommonTool.OpenWebPage(block.Text);
            }
        }

        /// <summary>
        /// 日程详细信息
        /// </summary>
        /// <param name="viewModel"></param>
        private void GetContactDetail(CalendarViewModel viewModel)
        {
            // Clearing first makes each selection replace the previous details instead of
            // appending to them.
            detailPanel.Children.Clear();
            if (viewModel != null)
            {
                AddSummary(viewModel.Summary);
                // Rows appear in a fixed order: start, end, completion, location, description,
                // url. Time rows need a non-null value, text rows need non-empty text, and each
                // row is followed by a separator line.
                if (viewModel.StartTime != null)
                {
                    var label = LanguageResManager.GetResourceValue("text_CalendarDetailView_id_2");
                    SetPanel(label, viewModel.StartTimeString, detailPanel, false);
                    AddLine();
                }
                if (viewModel.EndTime != null)
                {
                    var label = LanguageResManager.GetResourceValue("text_CalendarDetailView_id_3");
                    SetPanel(label, viewModel.EndTimeString, detailPanel, false);
                    AddLine();
                }

                if (viewModel.CompletionTime != null)
                {
                    var label = LanguageResManager.GetResourceValue("text_CalendarDetailView_id_4");
                    SetPanel(label, viewModel.CompletTimeString, detailPanel, false);
                    AddLine();
                }

                if (!string.IsNullOrEmpty(viewModel.Location))
                {
                    var label = LanguageResManager.GetResourceValue("text_CalendarDetailView_id_5");
                    SetPanel(label, viewModel.Location, detailPanel, false);
                    AddLine();
                }

                if (!string.IsNullOrEmpty(viewModel.Description))
                {
                    var label = LanguageResManager.GetResourceValue("text_CalendarDetailView_id_6");
                    SetPanel(label, viewModel.Description, detailPanel, false);
                    AddLine();
                }

                if (!string.IsNullOrEmpty(viewModel.Url))
                {
                    var label = LanguageResManager.GetResourceValue("text_ListView_ColumnName_13");
                    SetPanel(label, viewModel.Url, detailPanel, true);
                    AddLine();
                }
            }
        }
        #endregion

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            SettingViewModel settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();
            MainWindowManager mainManager = MainWindowManager.getInstence();
            // The settings window is shown modally through the application dispatcher, so this
            // handler returns only after the dialog closes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = mainManager.MainWindowObject as Window;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }));
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            var contactvm = this.DataContext as CalendarDetailViewModel;
            if (contactvm != null && contactvm.DataList != null && contactvm.DataList.Count > 0)
            {
                var length = contactvm.DataList.Count();
                var query = from data in contactvm.DataList
                            where data.IsSelected == true
                            select data;
                // The header is checked only when every item is selected; for example, 5 items
                // with 4 selected leaves it unchecked.
                if (query.Count() == length)
                {
                    this._checkBox.IsChecked = true;
                }
                else
                {
                    this._checkBox.IsChecked = false;
                }
            }
           
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            this._checkBox = sender as CheckBox;
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is always enabled; the registration check happens only when it executes.
            e.CanExecute = true;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CopySelectedItemsToClipBoard();
        }

        private void CopySelectedItemsToClipBoard()
        {
            ProgramRegister register = ProgramRegister.CreateInstence();
            // An unregistered program only gets the registration dialog, and the copy is not
            // retried after that dialog closes.
            if (!register.IsRegister)
            {
                RegisterViewModel CVM = new RegisterViewModel();
                RegisterWindow win = new RegisterWindow()
                {
                    DataContext = CVM,
                    Owner = MainWindowManager
                                    .getInstence()
                                    .MainWindowObject as Window,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                win.ShowDialog();
            }
            else
            {
                if (this.listview.SelectedItem != null)
                {
                    var contactvm = this.DataContext as CalendarDetailViewModel;
                    CalendarViewModel selectedItem = this.listview.SelectedItem as CalendarViewModel;
                    // Only the single SelectedItem is passed on, even if the list allows several
                    // selected rows.
                    contactvm.RecoverByKeyboard(selectedItem);
                }
            }
        }

        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            var label = sender as TextBlock;
            CalendarViewModel vm = label.DataContext as CalendarViewModel;
            // Deleted entries are drawn red with a strikethrough. This is checked once when the
            // text block loads, so it reflects IsDeleteData at that moment.
            if (vm != null && vm.IsDeleteData)
            {
                label.Foreground = new SolidColorBrush(Colors.Red);
                label.TextDecorations = TextDecorations.Strikethrough;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CalendarDetailViewModel cvm = this.DataContext as CalendarDetailViewModel;
            if (cvm != null)
            {
                // Gives the view model the ListView through its dataView field once the
                // DataContext is available.
                cvm.dataView = listview;
            }
        }

        private void TickEventMethod(Object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // Stopping and clearing the timer here lets the next text change start a fresh
            // one-second wait.
            _timer.Stop();
            _timer = null;
            _search = true;
            var contactVM = this.DataContext as CalendarDetailViewModel;
            string searchText = this._searchText;
            // The search runs off the UI thread on a copy of the text. The flag makes later
            // ticks wait until the running search finishes.
            Thread thread = new Thread(() =>
            {
                if (!string.IsNullOrEmpty(searchText))
                {
                    // The text is lowercased and trimmed, then carets are removed and it is
                    // trimmed again: "  Meet^ing " becomes "meeting".
                    searchText = searchText.ToLower().Trim();
                }
                searchText = searchText.Replace("^", "").Trim();
                if (contactVM != null)
                {
                    contactVM.SearchContactData(searchText);
                }
                // Cleared on the background thread after SearchContactData returns, which lets a
                // waiting timer tick start the next search.
                _search = false;
            });
            thread.Start();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var ctrl = sender as TextBox;
            // A Tag of "search" marks the placeholder text, so text changes made while the
            // placeholder is set are ignored.
            if (ctrl.Tag.ToString() != "search")
            {
                this._searchText = ctrl.Text;

                // The timer is started only by the first change of a pending search and is not
                // restarted by later keystrokes. It fires one second after that first change and
                // searches whatever text is current then.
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
            var ctrl = sender as TextBox;
            if (ctrl.Tag.ToString() == "search")
            {
                // Tag is cleared before Text, so clearing the text counts as real input: it stores
                // an empty search text and starts a timer.
                ctrl.Tag = "";
                ctrl.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var ctrl = sender as TextBox;
            // The placeholder is restored on focus loss only when the box is empty, so a typed
            // query stays visible while it is applied.
            if (string.IsNullOrEmpty(ctrl.Tag.ToString()) && string.IsNullOrEmpty(ctrl.Text))
            {
                // Tag is set before Text, so TextChanged ignores the placeholder text being
                // written back.
                ctrl.Tag = "search";
                ctrl.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
    }
}

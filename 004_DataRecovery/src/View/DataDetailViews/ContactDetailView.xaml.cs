/*
 * Code-behind for a WPF view that lists recovered contacts and shows the details of the selected
 * one. When the control loads, it calls the view model's ShowRecoverDataType on a worker thread.
 * It then binds the list on the UI thread, sorted by CategoryVal and grouped by SortCategory, and
 * the radio buttons reload the list for another type. Selecting a contact rebuilds the right-hand
 * panel from its ContactViewModel in a fixed section order. Header and row checkboxes keep the
 * selection in sync through the captured _checkBox field. Search input is debounced by a
 * one-second DispatcherTimer before SearchContactData runs on a worker thread, and the recover
 * command runs only for a registered program.
 */
using BackupProject.DataCenter;
using ContactContentType = SqliteDAO.Model.ContactContentType;
using DataRecovery.Utilities;
using DataRecovery.Utilities.keyManagement;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using DataRecovery.ViewModel.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DataRecovery.View.DataDetailViews
{
    /// <summary>
    /// ContactDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class ContactDetailView : UserControl
    {
        /// <summary>
        /// Header select-all checkbox, captured in CheckBox_Loaded and later set by
        /// CheckBox_Click_1 to show whether every row is selected.
        /// </summary>
        private CheckBox _checkBox;

        /// <summary>
        /// View restored by Back_Click; when it is null, the main window's connectView is shown
        /// instead.
        /// </summary>
        public UserControl BackControl;

        #region "构造函数"
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="control"></param>
        public ContactDetailView(UserControl control)
        {
            InitializeComponent();
            BackControl = control;
        }
        #endregion

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (BackControl != null)
            {
                // Navigation works by replacing the main window view model's ContentView, so the
                // previous control instance is shown again rather than recreated.
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = BackControl;
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection is cleared, SelectedItem is null, and GetContactDetail then
            // collapses the detail panel.
            ContactViewModel model = listview.SelectedItem as ContactViewModel;
            GetContactDetail(model);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            ContactDetailViewModel viewModel = this.DataContext as ContactDetailViewModel;
            // Nothing happens for a missing view model or an empty list.
            if (viewModel != null && viewModel.DataList != null && viewModel.DataList.Count > 0)
            {
                CheckBox box = sender as CheckBox;
                bool? result = box.IsChecked;

                // A null IsChecked (indeterminate) falls into the else branch and clears every
                // row.
                if (result != null && result.Value)
                {
                    foreach (var item in viewModel.DataList)
                    {
                        item.IsSelected = true;
                    }
                }
                else
                {
                    foreach (var item in viewModel.DataList)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Appends a label and value pair: the label is green, 14pt, with 8 above, and the value is
        /// 12pt and wrapped, with 4 above and 8 below, so consecutive pairs space evenly.
        /// </summary>
        private void SetPanel(string label, string value, StackPanel panel)
        {
            TextBlock labelblock = new TextBlock()
             {
                 Text = label,
                 Margin = new Thickness(0, 8, 0, 0),
                 FontSize = 14,
                 Foreground = new SolidColorBrush(Color.FromRgb(80, 198, 162))
             };
            TextBlock valueblock = new TextBlock()
            {
                Text = value,
                Margin = new Thickness(0, 4, 0, 8),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap
            };
            panel.Children.Add(labelblock);
            panel.Children.Add(valueblock);
        }

        /// <summary>
        /// Adds a 1-pixel top-border separator, always to detail2Stack whatever panel SetPanel was
        /// given.
        /// </summary>
        private void AddLine()
        {
            Border line = new Border()
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderBrush = new SolidColorBrush(Color.FromRgb(240, 240, 240))
            };
            detail2Stack.Children.Add(line);
        }

        /// <summary>
        /// Click handler attached only to URL value blocks; it passes the block's text to
        /// CommonTool.OpenWebPage and ignores empty text.
        /// </summary>
        private void block2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                if (!string.IsNullOrEmpty(textBlock.Text))
                {
                    CommonTool.OpenWebPage(textBlock.Text);
                }
            }
        }

        /// <summary>
        /// Rebuilds the detail panel for one contact; a null contact hides the panel instead.
        /// </summary>
        private void GetContactDetail(ContactViewModel viewModel)
        {
            // Cleared first so rows from the previously selected contact do not pile up below the
            // new ones.
            detail2Stack.Children.Clear();

            if (viewModel != null)
            {
                detailStack.Visibility = System.Windows.Visibility.Visible;
                nameblock.Text = viewModel.FullName;

                // The company line is collapsed when empty, so no blank gap remains under the
                // name.
                if (!string.IsNullOrEmpty(viewModel.Company))
                {
                    companyblock.Visibility = System.Windows.Visibility.Visible;
                    companyblock.Text = viewModel.Company;
                }
                else
                {
                    companyblock.Visibility = System.Windows.Visibility.Collapsed;
                    companyblock.Text = viewModel.Company;
                }

                // Photo bytes are decoded by ImageHelper; with no bytes or a null decode, the
                // bundled default contact image is used instead.
                if (viewModel.Image != null && viewModel.Image.Count() > 0)
                {
                    BitmapSource source = ImageHelper.GetBitMapSource(viewModel.Image);
                    if (source != null)
                    {
                        headerImage.ImageSource = source;
                    }
                    else
                    {
                        try
                        {
                            headerImage.ImageSource = BitmapFrame.Create(new BitmapImage(new Uri("pack://application:,,,../../Resources/Images/DataDetailView/contact.png")));
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    try
                    {
                        headerImage.ImageSource = BitmapFrame.Create(new BitmapImage(new Uri("pack://application:,,,../../Resources/Images/DataDetailView/contact.png")));
                    }
                    catch
                    {
                    }
                }

                //Birthday
                if (viewModel.Birthdate != null)
                {
                    string birthdaystring = LanguageResManager.GetResourceValue("text_ContactDetailView_id_1");
                    // The custom format gives e.g. 1990-03-05 for 5 March 1990, since '-' is a
                    // literal in .NET custom date formats.
                    SetPanel(birthdaystring, viewModel.Birthdate.Value.Date.ToString("yyyy-MM-dd"), detail2Stack);
                    AddLine();
                }

                //notes
                if (!string.IsNullOrEmpty(viewModel.Notes))
                {
                    string notestring = LanguageResManager.GetResourceValue("text_ContactDetailView_id_2");
                    SetPanel(notestring, viewModel.Notes, detail2Stack);
                    AddLine();
                }

                // Each content type is filtered from ValueList in turn, which fixes the section
                // order: phone, email, URL, address, anniversary, IM, relation. Count() and
                // foreach each re-run the query.
                IEnumerable<ContactValueViewModel> values = viewModel.ValueList.Where(a => a.ContentType == ContactContentType.Phone);
                if (values != null && values.Count() > 0)
                {
                    foreach (ContactValueViewModel item in values)
                    {
                        SetPanel(item.Label, item.Value, detail2Stack);
                    }
                    // One separator follows the whole group, not each entry, and it is skipped
                    // when the group is empty.
                    AddLine();
                }

                values = viewModel.ValueList.Where(a => a.ContentType == ContactContentType.Email);
                if (values != null && values.Count() > 0)
                {
                    foreach (ContactValueViewModel item in values)
                    {
                        SetPanel(item.Label, item.Value, detail2Stack);
                    }
                    AddLine();
                }

                values = viewModel.ValueList.Where(a => a.ContentType == ContactContentType.Url);
                if (values != null && values.Count() > 0)
                {
                    foreach (ContactValueViewModel item in values)
                    {
                        // URL rows are built by hand instead of with SetPanel so the value can
                        // take the linktext style and a click handler.
                        TextBlock block1 = new TextBlock()
                        {
                            Text = item.Label,
                            Margin = new Thickness(0, 8, 0, 0),
                            FontSize = 14,
                            Foreground = new SolidColorBrush(Color.FromRgb(80, 198, 162))
                        };
                        TextBlock block2 = new TextBlock()
                        {
                            FontSize = 12,
                            Text = item.Value,
                            Margin = new Thickness(0, 4, 0, 8),
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = HorizontalAlignment.Left
                        };
                        // FindResource throws if no linktext resource is found up the element
                        // tree.
                        block2.Style = (Style)FindResource("linktext");
                        block2.MouseLeftButtonDown += new MouseButtonEventHandler(block2_MouseLeftButtonDown); ;
                        detail2Stack.Children.Add(block1);
                        detail2Stack.Children.Add(block2);
                    }
                    AddLine();
                }

                values = viewModel.ValueList.Where(a => a.ContentType == ContactContentType.Address);
                if (values != null && values.Count() > 0)
                {
                    foreach (ContactValueViewModel item in values)
                    {
                        TextBlock block1 = new TextBlock()
                        {
                            Text = item.Label,
                            Margin = new Thickness(0, 8, 0, 0),
                            FontSize = 14,
                            Foreground = new SolidColorBrush(Color.FromRgb(80, 198, 162))
                        };
                        detail2Stack.Children.Add(block1);
                        // tempBlock tracks the last block added for this address, so the closing
                        // margin lands on it; with no address parts, the label itself gets it.
                        TextBlock tempBlock = block1;
                        if (!string.IsNullOrEmpty(item.Street))
                        {
                            // Address lines use a top-only margin; the bottom spacing is applied
                            // to the final line after all parts are added.
                            TextBlock block3 = new TextBlock()
                            {
                                Text = item.Street,
                                Margin = new Thickness(0, 4, 0, 0),
                                FontSize = 12,
                                TextWrapping = TextWrapping.Wrap
                            };
                            detail2Stack.Children.Add(block3);
                            tempBlock = block3;
                        }

                        // City and postal code share one line, with a space only when both exist:
                        // City "Lyon" and PostalCode "69001" give "Lyon 69001", and only "69001"
                        // gives "69001".
                        string cityvlue = "";
                        if (!string.IsNullOrEmpty(item.City))
                        {
                            cityvlue += item.City;
                        }

                        if (!string.IsNullOrEmpty(item.PostalCode))
                        {
                            if (!string.IsNullOrEmpty(cityvlue))
                            {
                                cityvlue += " ";
                                cityvlue += item.PostalCode;
                            }
                            else
                            {
                                cityvlue += item.PostalCode;
                            }
                        }

                        if (!string.IsNullOrEmpty(cityvlue))
                        {
                            TextBlock block4 = new TextBlock()
                            {
                                Text = cityvlue,
                                Margin = new Thickness(0, 4, 0, 0),
                                FontSize = 12,
                                TextWrapping = TextWrapping.Wrap
                            };
                            detail2Stack.Children.Add(block4);
                            tempBlock = block4;
                        }

                        if (!string.IsNullOrEmpty(item.State))
                        {
                            TextBlock block5 = new TextBlock()
                            {
                                Text = item.State,
                                Margin = new Thickness(0, 4, 0, 0),
                                FontSize = 12,
                                TextWrapping = TextWrapping.Wrap
                            };
                            detail2Stack.Children.Add(block5);
                            tempBlock = block5;
                        }

                        if (!string.IsNullOrEmpty(item.Country))
                        {
                            TextBlock block6 = new TextBlock()
                            {
                                Text = item.Country,
                                Margin = new Thickness(0, 4, 0, 0),
                                FontSize = 12,
                                TextWrapping = TextWrapping.Wrap
                            };
                            detail2Stack.Children.Add(block6);
                            tempBlock = block6;
                        }

                        if (tempBlock != null)
                        {
                            // Gives the last address line the same 8 bottom margin that SetPanel
                            // value blocks use.
                            tempBlock.Margin = new Thickness(0, 4, 0, 8);
                        }
                    }
                    AddLine();
                }

                values = viewModel.ValueList.Where(a => a.ContentType == ContactContentType.Anniversary);
                if (values != null && values.Count() > 0)
                {
                    foreach (ContactValueViewModel item in values)
                    {
                        // Anniversary rows show the entry's Date in yyyy-MM-dd form rather than
                        // its Value text.
                        SetPanel(item.Label, item.Date.Value.ToString("yyyy-MM-dd"), detail2Stack);
                    }
                    AddLine();
                }


                values = viewModel.ValueList.Where(a => a.ContentType == ContactContentType.IM);
                if (values != null && values.Count() > 0)
                {
                    foreach (ContactValueViewModel item in values)
                    {
                        // IM rows are labelled with the Service name instead of Label.
                        SetPanel(item.Service, item.Value, detail2Stack);
                    }
                    AddLine();
                }


                values = viewModel.ValueList.Where(a => a.ContentType == ContactContentType.Relation);
                if (values != null && values.Count() > 0)
                {
                    foreach (ContactValueViewModel item in values)
                    {
                        SetPanel(item.Label, item.Value, detail2Stack);
                    }
                    AddLine();
                }
            }
            else
            {
                detailStack.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            // The settings window and its view model are created fresh on each click.
            SettingViewModel settingVM = new SettingViewModel();
            SettingWindow settingWin = new SettingWindow();
            MainWindowManager mainManager = MainWindowManager.getInstence();

            // The click handler already runs on the UI thread, so Invoke runs this synchronously,
            // and ShowDialog blocks until the window closes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                settingWin.DataContext = settingVM;
                settingWin.Owner = (Window)mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            }));
        }

        /// <summary>
        /// Loaded fires for the header checkbox, and its instance is kept for CheckBox_Click_1.
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _checkBox = sender as CheckBox;
        }

        /// <summary>
        /// Row checkbox click: compares the selected count with the total so the header reflects
        /// it; e.g. 4 of 5 selected unchecks the header, and 5 of 5 checks it.
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            ContactDetailViewModel viewModel = this.DataContext as ContactDetailViewModel;
            if (viewModel != null && viewModel.DataList != null && viewModel.DataList.Count > 0)
            {
                int itemCount = viewModel.DataList.Count();
                IEnumerable<ContactViewModel> enumber = viewModel.DataList.Where(d => d.IsSelected == true);
                if (enumber.Count() == itemCount)
                {
                    _checkBox.IsChecked = true;
                }
                else
                {
                    _checkBox.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Type 0 is loaded on a new thread so the UI stays responsive, and all control access is
        /// marshalled back through Dispatcher.Invoke because WPF controls may only be touched on
        /// their owning thread.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ContactDetailViewModel viemodel = this.DataContext as ContactDetailViewModel;
            if (viemodel == null)
            {
                return;
            }
            Thread thread = new Thread(delegate()
            {
                viemodel.ShowRecoverDataType(0);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // With fewer than 17 rows the background image shows and alternating row
                    // styling is off; with 17 or more the image is hidden and rows alternate in
                    // two styles.
                    if (viemodel.DataList.Count < 17)
                    {
                        backImg.Visibility = System.Windows.Visibility.Visible;
                        listview.AlternationCount = 0;
                    }
                    else
                    {
                        backImg.Visibility = System.Windows.Visibility.Collapsed;
                        listview.AlternationCount = 2;
                    }

                    listview.ItemsSource = viemodel.DataList;
                    // The default view is shared with the bound collection, and sort and group
                    // descriptions are cleared first so a repeated Loaded does not stack
                    // duplicates.
                    ICollectionView cv = CollectionViewSource.GetDefaultView(listview.ItemsSource);
                    cv.SortDescriptions.Clear();
                    cv.GroupDescriptions.Clear();
                    cv.SortDescriptions.Add(new SortDescription("CategoryVal", ListSortDirection.Ascending));
                    cv.GroupDescriptions.Add(new PropertyGroupDescription("SortCategory"));
                    // Selecting index 0 raises SelectionChanged, which fills the detail panel with
                    // the first contact.
                    listview.SelectedIndex = 0;
                }));
            });
            thread.Start();
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            ContactDetailViewModel viemodel = this.DataContext as ContactDetailViewModel;
            if (viemodel == null)
            {
                return;
            }

            RadioButton radioBtn = sender as RadioButton;
            // The radio button's Tag chooses the data type passed to ShowRecoverDataType, and
            // Convert.ToInt32 turns a null Tag into 0.
            int tag = Convert.ToInt32(radioBtn.Tag);

            Thread thread = new Thread(delegate()
            {
                viemodel.ShowRecoverDataType(tag);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Only ItemsSource is reassigned here, and the first row is selected only when
                    // the new list has items, so an empty result leaves nothing selected.
                    listview.ItemsSource = viemodel.DataList;
                    if (viemodel.DataList != null && viemodel.DataList.Count > 0)
                    {
                        listview.SelectedIndex = 0;
                    }
                }));
            });
            thread.Start();
        }

        /// <summary>
        /// CanExecute is set only when a row is selected; otherwise it keeps its default of false
        /// and the command stays disabled.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (listview.SelectedItem != null)
            {
                e.CanExecute = true;
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ProgramRegister register = ProgramRegister.CreateInstence();
            // An unregistered program opens the modal registration window instead of recovering
            // anything.
            if (register.IsRegister)
            {
                if (listview.SelectedItem != null)
                {
                    ContactDetailViewModel viewModel = this.DataContext as ContactDetailViewModel;
                    ContactViewModel media = listview.SelectedItem as ContactViewModel;
                    // The currently selected contact is handed to the view model's
                    // RecoverByKeyboard.
                    viewModel.RecoverByKeyboard(media);
                }
            }
            else
            {
                RegisterViewModel model = new RegisterViewModel();
                RegisterWindow window = new RegisterWindow();
                window.DataContext = model;
                window.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Runs as each row's TextBlock loads; contacts marked IsDeleteData are drawn in red with a
        /// strikethrough.
        /// </summary>
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            ContactViewModel model = textBlock.DataContext as ContactViewModel;
            if (model != null && model.IsDeleteData)
            {
                textBlock.Foreground = new SolidColorBrush(Colors.Red);
                textBlock.TextDecorations = TextDecorations.Strikethrough;
            }
        }


        #region "搜索"
        //搜索参数
        private string _searchText = "";

        //搜索记时;
        private DispatcherTimer _timer;

        //控制是否开始执行搜索;
        private bool _search;

        /// <summary>
        /// 操作停止;
        /// </summary>
        private void TickEventMethod(object sender, EventArgs e)
        {
            // While a previous search is still running, the timer keeps ticking and retries.
            if (_search)
            {
                return;
            }
            // The timer is stopped and dropped, so the next TextChanged creates a new one and
            // starts a new one-second wait.
            _timer.Stop();
            _timer = null;

            // The DataContext is read here on the UI thread before the worker starts, since the
            // worker cannot read it itself.
            ContactDetailViewModel contactVM = this.DataContext as ContactDetailViewModel;

            //搜索
            Thread thread = new Thread(() =>
            {
                if (_search == true)
                {
                    return;
                }

                // The flag is raised on the worker and cleared after SearchContactData returns;
                // while it is set, timer ticks return early and retry.
                _search = true;

                if (!string.IsNullOrEmpty(_searchText))
                {
                    // The query is lowercased and trimmed, then every caret is removed; e.g. "
                    // Ann^ " becomes "ann".
                    _searchText = _searchText.ToLower().Trim();
                }

                _searchText = _searchText.Replace("^", "").Trim();
                
                if (contactVM != null)
                {
                    contactVM.SearchContactData(_searchText);
                }

                _search = false;
            });
            thread.Start();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // Tag "search" marks the placeholder text, so text changes while it is shown start no
            // search.
            if (textbox.Tag.ToString() != "search")
            {
                _searchText = textbox.Text;

                // The timer is created only once per wait, and later keystrokes just update
                // _searchText. The search therefore fires about one second after the first
                // keystroke, using the latest text at tick time.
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
        /// 获得焦点时，如果显示的是搜索提示文字，就清空;
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;

            // Focus clears both the Tag and the placeholder. Because the Tag is emptied first, the
            // resulting TextChanged stores an empty query and starts the timer.
            if (textbox.Tag.ToString() == "search")
            {
                textbox.Tag = "";
                textbox.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;

            // An empty box regains the placeholder on focus loss. The Tag is set before the Text,
            // so the TextChanged raised by the placeholder text is ignored.
            if (string.IsNullOrEmpty(textbox.Tag.ToString()) && string.IsNullOrEmpty(textbox.Text))
            {
                textbox.Tag = "search";
                textbox.Text = LanguageResManager.GetResourceValue("MainView_id_1");
            }
        }
        #endregion
    }
}

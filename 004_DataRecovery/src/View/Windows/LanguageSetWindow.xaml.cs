/*
 * Language picker with one radio button per supported culture. Clicking a button maps its Tag to a
 * culture name, stores it in LanguageResManager and saves it, then refreshes the text that is
 * built in code: the device tip on the connect view and the main window title. On load it reads
 * the saved culture, using en-US when none is saved, and checks the matching button. Closing,
 * either from the close button or by double-clicking a language, plays a short fold-up animation
 * and then closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace DataRecovery.View.Windows
{
    /// <summary>
    /// LanguageSetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LanguageSetWindow : Window
    {
        DoubleAnimation _locationAnimation;
        DoubleAnimation _winHieghtAnimation;

        public LanguageSetWindow()
        {
            InitializeComponent();
            string windowsTitle = DataRecovery.Utilities.CommonTool.GetWindowsTitle();
            this.Title = windowsTitle;
            this.lblTitle.Content = windowsTitle;
        }

        /// <summary>
        /// Dragging the header moves the window.
        /// </summary>
        private void HeaderBorder_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        string _cultureName = "";

        /// <summary>
        /// Tags map to cultures, for example "jp" becomes "ja-JP". An unknown tag leaves the
        /// culture empty, which equals _cultureName, so nothing changes.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton selectRB = sender as RadioButton;
            string tag = selectRB.Tag.ToString();
            string culture = "";
            switch(tag)
            {
                case "us":
                    culture = "en-US";
                    break;
                case "jp":
                    culture = "ja-JP";
                    break;
                case "fr":
                    culture = "fr-FR";
                    break;
                case "de":
                    culture = "de-DE";
                    break;
            }
            // _cultureName stays empty here, so every recognised tag applies and saves its
            // culture, even when it is already the current one.
            if (culture!=_cultureName)
            {
                Utilities.LanguageResManager.Culture = culture;
                Utilities.LanguageResManager.SetCultureSetting();
                SetViewDynamicResource();
            }
        }

        /// <summary>
        /// Only the connect view has its tip message rebuilt, and only when it is the current
        /// content and has a data context. The main window title is reset in every case.
        /// </summary>
        void SetViewDynamicResource()
        {
            Utilities.MainWindowManager mainManager = Utilities.MainWindowManager.getInstence();
            ViewModel.MainWindowViewModel mainViewMode = mainManager.MainWindowViewModelObj;
            MainWindow mainWindow = mainManager.MainWindowObject;
            if (mainViewMode != null && mainViewMode.ContentView != null)
            {
                if (mainViewMode.ContentView is View.ContentViews.ConnectView)
                {
                    ContentViews.ConnectView connectView = mainViewMode.ContentView
                        as ContentViews.ConnectView;
                    if (connectView.DataContext != null)
                    {
                        ViewModel.ContentViewModel.ConnectViewModel httpMode = connectView.DataContext
                            as ViewModel.ContentViewModel.ConnectViewModel;
                        httpMode.SetDeviceTipMessage();
                    }
                }
            }
            if (mainWindow != null)
            {
                mainWindow.SetWindowTitle();
            }
        }

        private void Window_Close(object sender, RoutedEventArgs e)
        {
            CreateAnimation();
            this.BeginAnimation(Window.TopProperty, _locationAnimation);
            this.mainGrid.BeginAnimation(Window.HeightProperty, _winHieghtAnimation);
        }

        /// <summary>
        /// Setting IsChecked from code does not raise Click, so loading the saved choice does not
        /// apply or save it again.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Utilities.LanguageResManager.GetCultureSetting();
            string language = Utilities.LanguageResManager.Culture;
            if(string.IsNullOrEmpty(language))
            {
                language = "en-US";
            }
            switch(language)
            {
                case "en-US":
                    this.usRadio.IsChecked = true;
                    break;
                case "ja-JP":
                    this.jpRadio.IsChecked = true;
                    break;
                case "fr-FR":
                    this.frRadio.IsChecked = true;
                    break;
                case "de-DE":
                    this.deRadio.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Same fold-up effect as other dialogs: Top moves down by half the height while the grid
        /// height goes from ActualHeight to 0 over 0.1 seconds, and the window closes when the Top
        /// animation ends.
        /// </summary>
        private void CreateAnimation()
        {
            Utilities.MainWindowManager mainManager = Utilities.MainWindowManager.getInstence();
            MainWindow mainWindow = mainManager.MainWindowObject;
            double siteTop = this.Top;
            _locationAnimation = new DoubleAnimation();
            _locationAnimation.From = siteTop;
            _locationAnimation.To = siteTop + this.Height / 2;
            _locationAnimation.Duration = TimeSpan.FromSeconds(0.1);
            double w = this.ActualHeight;
            _winHieghtAnimation = new DoubleAnimation();
            _winHieghtAnimation.From = w;
            _winHieghtAnimation.To = 0;
            _winHieghtAnimation.Duration = TimeSpan.FromSeconds(0.1);
            _locationAnimation.Completed += (o, args) =>
            {
                this.Close();

            };
            
        }


        /// <summary>
        /// The first click selects and applies the language, and the double-click then closes the
        /// window through the same animated path as the close button.
        /// </summary>
        private void RadioBtn_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RadioButton selectBtn = sender as RadioButton;
            if (selectBtn != null)
            {
                Window_Close(this, new RoutedEventArgs());
            }
        }
    }
}

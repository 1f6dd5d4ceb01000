/*
 * A notice window with its own title label, which can be dragged. Closing plays two short
 * animations: the window slides down while its main grid shrinks. The window really closes only
 * when the slide finishes. A link opens a support web page.
 */
using DataRecovery.Utilities;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace DataRecovery.View.Windows
{
    /// <summary>
    /// Interaction logic for NoticeiTunesWindow.xaml
    /// </summary>
    public partial class NoticeiTunesWindow : Window
    {
        /// <summary>
        /// Moves the window's Top; its completion calls Close.
        /// </summary>
        DoubleAnimation _locationAnimation;
        DoubleAnimation _winHieghtAnimation;

        public NoticeiTunesWindow()
        {
            InitializeComponent();
            // The same title text is shown in the OS caption and the custom title label.
            String titleValue = CommonTool.GetWindowsTitle();
            this.Title = titleValue;
            this.lblTitle.Content = titleValue;
        }

        private void Window_DragMove(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void Window_Close(object sender, RoutedEventArgs e)
        {
            // New animations are built on each close, so each carries exactly one Completed
            // handler.
            CreateAnimation();
            this.BeginAnimation(Window.TopProperty, _locationAnimation);
            this.mainGrid.BeginAnimation(FrameworkElement.HeightProperty, _winHieghtAnimation);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void CreateAnimation()
        {
            MainWindow win = MainWindowManager.getInstence().MainWindowObject;
            double y1 = this.Top;
            _locationAnimation = new DoubleAnimation();
            _locationAnimation.From = y1;
            // For Top 100 and Height 400, the window slides to 300, half its height down.
            _locationAnimation.To = y1 + this.Height / 2;
            _locationAnimation.Duration = TimeSpan.FromSeconds(0.06);

            // ActualHeight is the rendered height, used as the grid's starting height.
            double height = this.ActualHeight;
            _winHieghtAnimation = new DoubleAnimation();
            _winHieghtAnimation.From = height;
            _winHieghtAnimation.To = 0;
            _winHieghtAnimation.Duration = TimeSpan.FromSeconds(0.06);

            // Only the slide triggers closing; the height animation, with the same duration, runs
            // alongside it.
            this._locationAnimation.Completed += new EventHandler(_locationAnimation_Completed);


        }
        private void _locationAnimation_Completed(object sender, EventArgs e)
        {
            Close();
        }

        private void hyperLink_Click(object sender, RoutedEventArgs e)
        {
            String webPageUrl = "http://www.vendor-site.example/support/how-to-fix-itunes-12-1-win-64-bit-problem.htm";
            CommonTool.OpenWebPage(webPageUrl);
        }
    }
}

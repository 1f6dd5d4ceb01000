/*
 * Dialog that receives firmware download details and, when the user confirms, replaces itself with
 * a modal progress window whose view model runs the download. The download starts only when a
 * device is connected and the URL, checksum, local path and folder name are all non-empty;
 * otherwise the button just closes the dialog. The close button plays a short collapse animation
 * and closes the window when it ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataRecovery.Ipsw;
using System.Windows.Media.Animation;

namespace DataRecovery.View.Windows
{
    /// <summary>
    /// DownLoadIpswWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownLoadIpswWindow : Window
    {
        private Ipsw.IpswInfo ipswinfo;

        public DownLoadIpswWindow(Ipsw.IpswInfo ipswinfo)
        {
            InitializeComponent();
            string windowsTitle = DataRecovery.Utilities.CommonTool.GetWindowsTitle();
            this.Title = windowsTitle;
            this.ipswinfo = ipswinfo;
        }

        private void SpliceImageButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceConnector.iDevice device = Utilities.MainWindowManager.getInstence().MainWindowViewModelObj.idevice;
            bool continueDo = false;
            // All four strings are passed into DownloadIpswViewModel, so an empty one means the
            // dialog closes without starting a download.
            if (device != null && !string.IsNullOrEmpty(ipswinfo.Url)
                && !string.IsNullOrEmpty(ipswinfo.Md5)
                && !string.IsNullOrEmpty(ipswinfo.DownloadLoacalPath)
                && !string.IsNullOrEmpty(ipswinfo.IpswFolderName))
            {
                continueDo = true;
            }
            if (continueDo)
            {
                ProgressWindow progressWindow = new ProgressWindow();
                progressWindow.Owner = Utilities.MainWindowManager.getInstence().MainWindowObject;
                ViewModel.Windows.DownloadIpswViewModel downloadIpswVM = new ViewModel.Windows.DownloadIpswViewModel(
                    ipswinfo.DownloadLoacalPath, ipswinfo.Url, ipswinfo.IpswFolderName, progressWindow,
                    ipswinfo.Md5);
                progressWindow.DataContext = downloadIpswVM;
                // This dialog closes first and the progress window opens modally over the main
                // window, so only one dialog is shown at a time.
                Close();
                progressWindow.ShowDialog();
            }
            else
            {
                Close();
            }
        }

        #region title close effert
        DoubleAnimation _locationAnimation;
        DoubleAnimation _winHieghtAnimation;

        private void Window_Close(object sender, RoutedEventArgs e)
        {
            CreateAnimation();
            this.BeginAnimation(Window.TopProperty, _locationAnimation);
            this.mainGrid.BeginAnimation(Window.HeightProperty, _winHieghtAnimation);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Builds two 0.1-second animations: the window's Top moves down by half its height while
        /// the grid height shrinks to 0, so the window seems to fold toward its middle. Example:
        /// Top 200 and Height 300 moves Top to 350. The window closes when the Top animation ends.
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
        #endregion
    }
}

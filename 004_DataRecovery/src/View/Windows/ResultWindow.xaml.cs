/*
 * Result dialog that reports how many items succeeded, failed or were skipped, using one of four
 * localised message formats. The title bar drags the window. Closing builds two 0.1-second
 * animations that slide the window down and collapse its grid, and the window closes when the
 * slide ends. Before animating, it adjusts the process working-set limits and forces a garbage
 * collection.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DataRecovery.ViewModel.Windows;
using DataRecovery.Utilities;
using System.Windows.Input;
using ToolsBag.SysLog;
using System.Windows.Media.Effects;

namespace DataRecovery.View.Windows
{
    /// <summary>
    /// ResultWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ResultWindow : Window
    {
        private WebBrowser wb;
        private WebBrowserOverlay wbo;
        /// <summary>
        /// The counts are formatted into the message as soon as the window is built.
        /// </summary>
        public ResultWindow(int success, int failed, int skiped)
        {
            InitializeComponent();
            SetMessage(success, failed, skiped);
        }

        /// <summary>
        /// The first test is separate from the else-if chain, and the chain matches nothing when
        /// both failed and skipped are zero or less. For example, (5, 2, 0) uses text_result_id_3
        /// with 5 and 2, and (5, 0, 0) uses text_result_id_1 with 5.
        /// </summary>
        public void SetMessage(int success, int failed, int skiped)
        {
            if (failed <= 0 && skiped <= 0)
            {
                resultTxt.Text = string.Format(LanguageResManager.GetResourceValue("text_result_id_1"), success);
            }
            if (failed > 0 && skiped > 0)
            {
                resultTxt.Text = string.Format(LanguageResManager.GetResourceValue("text_result_id_2"), success, failed, skiped);
            }
            else if (failed > 0 && skiped <= 0)
            {
                resultTxt.Text = string.Format(LanguageResManager.GetResourceValue("text_result_id_3"), success, failed);
            }
            else if (failed <= 0 && skiped > 0)
            {
                resultTxt.Text = string.Format(LanguageResManager.GetResourceValue("text_result_id_4"), success, skiped);
            }
        }
        private void titleBarDockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void faceBookLinkImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void twitterLinkImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void goolPlusLinkImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private DoubleAnimation _locationAnimation;
        private DoubleAnimation _winHieghtAnimation;
        /// <summary>
        /// With Top 200 and Height 300, the window slides from 200 to 350 while the grid height
        /// goes from its actual height to 0, both over 0.1 seconds.
        /// </summary>
        private void CreateWinCloseAnimation()
        {
            MainWindow win = MainWindowManager.getInstence().MainWindowObject;
            double start = this.Top;
            this._locationAnimation = new DoubleAnimation();
            this._locationAnimation.From = start;
            this._locationAnimation.To = (double)(start + (this.Height / 2));
            this._locationAnimation.Duration = TimeSpan.FromSeconds(0.1);

            double wHSatrt = this.ActualHeight;
            this._winHieghtAnimation = new DoubleAnimation();
            this._winHieghtAnimation.From = wHSatrt;
            this._winHieghtAnimation.To = 0;
            this._winHieghtAnimation.Duration = TimeSpan.FromSeconds(0.1);
            // Only the slide animation closes the window, so the close follows the slide's
            // completion.
            this._locationAnimation.Completed += new EventHandler(_locationAnimation_Completed);
        }
        /// <summary>
        /// Runs when the slide animation ends and closes the window.
        /// </summary>
        void _locationAnimation_Completed(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The animations must exist before the finally block starts them, so they are created
        /// first.
        /// </summary>
        private void Window_Close(object sender, RoutedEventArgs e)
        {
            this.CreateWinCloseAnimation();
            Process p = null;
            try
            {
                 p = Process.GetCurrentProcess();
                 // Lowers the maximum and minimum working-set limits by one byte each. Any
                 // exception here is only logged, and the close animation still starts.
                 p.MaxWorkingSet = (IntPtr)((int)p.MaxWorkingSet - 1);
                 p.MinWorkingSet = (IntPtr)((int)p.MinWorkingSet - 1);
                
            }
            catch (Exception ex)
            {
                LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));

            }
            finally
            {
                // Collection and both animations run in finally, whether or not the working-set
                // change succeeded.
                GC.Collect();
                BeginAnimation(TopProperty, _locationAnimation);
                mainGrid.BeginAnimation(Grid.HeightProperty, _winHieghtAnimation);
            }
        }

    }
}

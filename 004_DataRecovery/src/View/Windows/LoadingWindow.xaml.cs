/*
 * Loading window that shows a message, can be dragged by its header and closed, and raises
 * LoadingEvent once loaded so a caller can start its work when the window is on screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataRecovery.View.Windows
{
    using DataRecovery.Utilities;
    /// <summary>
    /// LoadingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingWindow : Window
    {
        public delegate void LoadingEventHandler();
        public event LoadingEventHandler LoadingEvent;


        /// <summary>
        /// Only this constructor sets the title; the message constructor leaves it unset here.
        /// </summary>
        public LoadingWindow()
        {
            InitializeComponent();
            string title = CommonTool.GetWindowsTitle();
            this.Title = title;
            this.lblTitle.Content = title;
        }

        public LoadingWindow(string messageText)
        {
            InitializeComponent();
            NoticeMessageToView(messageText);
        }

        /// <summary>
        /// Marshals through the application dispatcher so worker threads can update the text; the
        /// caller blocks until it is applied.
        /// </summary>
        public void NoticeMessageToView(string messageText)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                txtLoadMessage.Text = messageText;
            }
            ), null);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {          
            // Handlers must be attached before the window is shown, since the event is raised only
            // from Loaded.
            if (LoadingEvent != null)
            {
                LoadingEvent();
            }
        }

        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void ImgClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

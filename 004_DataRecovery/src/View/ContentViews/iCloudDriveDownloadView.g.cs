using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;


namespace DataRecovery.View.ContentViews {
    /// <summary>
    /// iCloudDriveDownloadView
    /// </summary>
    public partial class iCloudDriveDownloadView : System.Windows.Window {
        
        public iCloudDriveDownloadView(DataRecovery.iCloud.iCloudClient icloudClient,System.Collections.Generic.List<DataRecovery.ViewModel.ContentViewModel.FolderItemViewModel> downloadItems)
        {
            this.InitializeComponent();
            string title = DataRecovery.Utilities.CommonTool.GetWindowsTitle();
            this.Title = title;
            lblTitle.Content = title;
            if (icloudClient != null && downloadItems != null)
            {
                this.DataContext = new DataRecovery.ViewModel.ContentViewModel.iCloudDriveDownloadViewModel(Close, icloudClient, downloadItems);
            }           
        }
        private void HeaderBorder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect dropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            dropShadowEffect.Color = System.Windows.Media.Colors.Black;
            dropShadowEffect.BlurRadius = 5;
            dropShadowEffect.ShadowDepth = 0;
            MainPanel.Effect = dropShadowEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect dropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            dropShadowEffect.Color = System.Windows.Media.Colors.Black;
            dropShadowEffect.BlurRadius = 8;
            dropShadowEffect.ShadowDepth = 0;
            MainPanel.Effect = dropShadowEffect;
        }
    }
}

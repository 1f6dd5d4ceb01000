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
    public class iCloudDriveDownloadView : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 43 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.StackPanel MainPanel;
        
        #line default
        #line hidden
        
        
        #line 48 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.Border HeaderBorder;
        
        #line default
        #line hidden
        
        
        #line 102 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.Label lblTitle;
        
        #line default
        #line hidden
        
        
        #line 124 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.Grid downloadoneView;
        
        #line default
        #line hidden
        
        
        #line 131 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.ListView ChooseBackupFolderListView;
        
        #line default
        #line hidden
        
        
        #line 137 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.GridViewColumn imageDrive;
        
        #line default
        #line hidden
        
        
        #line 145 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.GridViewColumn nameC;
        
        #line default
        #line hidden
        
        
        #line 153 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.GridViewColumn fileSize;
        
        #line default
        #line hidden
        
        
        #line 161 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.GridViewColumn status;
        
        #line default
        #line hidden
        
        
        #line 169 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.GridViewColumn operating;
        
        #line default
        #line hidden
        
        
        #line 187 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.Grid downloadtwoView;
        
        #line default
        #line hidden
        
        
        #line 194 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.ListView ChooseFolderListView;
        
        #line default
        #line hidden
        
        
        #line 200 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.GridViewColumn imageDrivee;
        
        #line default
        #line hidden
        
        
        #line 208 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.GridViewColumn nameCe;
        
        #line default
        #line hidden
        
        
        #line 216 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.GridViewColumn Reason;
        
        #line default
        #line hidden
        
        
        #line 224 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.GridViewColumn statuse;
        
        #line default
        #line hidden
        
        
        #line 232 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
        internal System.Windows.Controls.GridViewColumn operatinge;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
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
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/PhoneRescue;component/view/contentviews/iclouddrivedownloadview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Activated += new System.EventHandler(this.Window_Activated);
            
            #line 117 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
            this.Deactivated += new System.EventHandler(this.Window_Deactivated);
            
            #line default
            #line hidden
            return;
            case 2:
            this.MainPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 3:
            this.HeaderBorder = ((System.Windows.Controls.Border)(target));
            
            #line 48 "..\..\..\..\..\View\ContentViews\iCloudDriveDownloadView.xaml"
            this.HeaderBorder.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.HeaderBorder_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 4:
            this.lblTitle = ((System.Windows.Controls.Label)(target));
            return;
            case 5:
            this.downloadoneView = ((System.Windows.Controls.Grid)(target));
            return;
            case 6:
            this.ChooseBackupFolderListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 7:
            this.imageDrive = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 8:
            this.nameC = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 9:
            this.fileSize = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 10:
            this.status = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 11:
            this.operating = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 12:
            this.downloadtwoView = ((System.Windows.Controls.Grid)(target));
            return;
            case 13:
            this.ChooseFolderListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 14:
            this.imageDrivee = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 15:
            this.nameCe = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 16:
            this.Reason = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 17:
            this.statuse = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 18:
            this.operatinge = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

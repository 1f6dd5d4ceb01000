/*
 * Screen that remembers the control it was opened from and, on Back, makes the main view model
 * show that control again, falling back to the connect view when none was given.
 */
using System.Windows;
using System.Windows.Controls;
using DataRecovery.DataCenter.DataBaseParse;
using ToolsBag.SysLog;
using DataRecovery.Utilities;
using DataRecovery.ViewModel;
using DataRecovery.ViewModel.Windows;
using System.Windows.Threading;

namespace DataRecovery.View.ContentViews
{
    using System.Windows.Controls;

    /// <summary>
    /// AdvancedPrepareView.xaml 的交互逻辑
    /// </summary>
    public partial class AdvancedPrepareView : UserControl
    {
        /// <summary>
        /// Set by the constructor and may be null, which Back_Click handles.
        /// </summary>
        public UserControl BackControl;

        public AdvancedPrepareView(UserControl backcontrol)
        {
            InitializeComponent();
            this.BackControl = backcontrol;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (this.BackControl != null)
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = this.BackControl;
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = 
                           MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }
  
    }
}

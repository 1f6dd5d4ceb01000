/*
 * Code-behind for a list of backup folders. The list's selection is copied into each
 * BackUpFolderModel's IsSelected flag. Double-clicking a Border tagged "1" while a row is selected
 * starts the view model's scan. Back shows the stored control again, or the main window's connect
 * view if none was given. Loading the control selects the first row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;

namespace DataRecovery.View.ContentViews
{
    public partial class BackupFolderView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The control that Back shows again; when it is null, Back falls back to the main window's
        /// connect view.
        /// </summary>
        public UserControl BackControl;

        public BackupFolderView(UserControl control)
        {
            this.InitializeComponent();
            BackControl = control;
            // This is hooked as a tunnelling preview handler, so it runs before any bubbling
            // MouseDoubleClick handler on the list, such as the one below that clears the
            // selection.
            ChooseBackupFolderListView.PreviewMouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(ChooseBackupFolderListView_PreviewMouseDoubleClick);
        }

        /// <summary>
        /// The selected row is marked IsSelected, which the scan takes
        /// </summary>
        private void ChooseBackupFolderListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Removed rows are cleared before added rows are flagged, so IsSelected stays in step
            // with the list's own selection.
            foreach (BackUpFolderModel item in e.RemovedItems)
            {
                item.IsSelected = false;
            }
            foreach (BackUpFolderModel item in e.AddedItems)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// 双击事件
        /// </summary>  
        private void ChooseBackupFolderListView_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BackupFolderViewModel folderVM = this.DataContext as BackupFolderViewModel;
            // OriginalSource is the element actually hit. Only a Border whose Tag is the string
            // "1" counts; a click anywhere else leaves borderTag empty and does nothing.
            Border border = e.OriginalSource as Border;
            string borderTag = "";
            if (border != null)
            {
                if (border.Tag != null)
                { borderTag = (string)border.Tag; }
            }

            if (folderVM != null)
            {
                if (borderTag == "1")
                {
                    // The scan only starts when a row is selected, because the view model works
                    // from the row flagged IsSelected.
                    if (ChooseBackupFolderListView.SelectedItem != null)
                    {
                        folderVM.ScanMethod();
                    }
                }
            }
        }

        /// <summary>
        /// 返回按钮的事件
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (this.BackControl != null)
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = this.BackControl;
            }
            else
            {
                MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
            }
        }

        /// <summary>
        /// 鼠标按下时，取消选中
        /// </summary>
        private void ChooseBackupFolderListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.ChooseBackupFolderListView.SelectedItem != null)
            {
                // Clearing SelectedItem raises SelectionChanged, which resets IsSelected on the
                // row that was removed.
                this.ChooseBackupFolderListView.SelectedItem = null;
            }
        }

        /// <summary>
        /// 控件加载后, 业务逻辑控制：默认选择第一个备份文件
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the first row raises SelectionChanged, so that row is already flagged
            // IsSelected before any double-click.
            ChooseBackupFolderListView.SelectedIndex = 0;
        }
    }
}

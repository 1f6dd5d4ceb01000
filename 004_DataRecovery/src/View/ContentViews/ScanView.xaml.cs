/*
 * Sets up and drives a WPF scan screen of data-category buttons grouped into information, media
 * and app areas. The constructor gives each visible button its own DataTypeModel as DataContext
 * and keeps those models in ButtonModelList, the shared list that the three group check boxes walk
 * to flip IsSelected. For Advance and iCloud recover types, most media buttons and the WhatsApp
 * and Skype buttons are collapsed and get no model. A button click passes its model to the view's
 * ScanViewModel. The scan button folds away unselected buttons and empty areas, and Back confirms,
 * deletes the device backup in the background and swaps the main content view.
 */
using DataRecovery.Controls;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.ViewModel.Windows;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace DataRecovery.View.ContentViews
{
    /// <summary>
    /// ScanView.xaml 的交互逻辑
    /// </summary>
    public partial class ScanView : UserControl
    {
        #region Members define

        /// <summary>
        /// back control
        /// </summary>
        public UserControl BackControl;

        /// <summary>
        /// Cancel button animation
        /// </summary>
        DoubleAnimation _closeCanceledButton = null;

        /// <summary>
        /// data button list
        /// </summary>
        public List<DataTypeModel> ButtonModelList = new List<DataTypeModel>();

        #endregion

        #region Constructor

        ///<summary>
        /// Description  :   User control of scan view
        ///</summary>
        public ScanView(RecoverType type, UserControl backcontrol)
        {
            // Must run first: it creates the named buttons such as contactbt that
            // InitAllDataButton reads, which would still be null before it.
            InitializeComponent();

            // Kept for Back_Click, which shows this control again when leaving; if it is null,
            // Back_Click falls back to the main view model's connectView.
            BackControl = backcontrol;
            // init all data button
            InitAllDataButton(type);
            // create animation of the cancel button
            CreateAnimation();

        }
        #endregion

        #region Function

        ///<summary>
        /// Description  :   Init all data button
        ///</summary>
        private void InitAllDataButton(RecoverType type)
        {
            // all area must init
            InitDataButton(ScanDataType.Contact, contactbt, true);
            InitDataButton(ScanDataType.CallHistory, callhistorybt, true);
            InitDataButton(ScanDataType.Message, messagebt, true);
            InitDataButton(ScanDataType.MessageAttachment, messageAttachmentbt, true);
            InitDataButton(ScanDataType.VoiceMome, voicememobt, true);
            InitDataButton(ScanDataType.VoiceMail, voicemailbt, true);
            InitDataButton(ScanDataType.Calendar, calendarbt, true);
            InitDataButton(ScanDataType.Reminder, reminderbt, true);
            InitDataButton(ScanDataType.Note, notebt, true);
            InitDataButton(ScanDataType.SafariBookmark, safaribookmarkbt, true);
            InitDataButton(ScanDataType.SafariHistory, safarihistorybt, true);
            InitDataButton(ScanDataType.CameraRoll, camerarollbt, true);
            InitDataButton(ScanDataType.PhotoStream, photostreambt, true);

            // For Advance or iCloud the seven media buttons below are collapsed and get no model,
            // so they never join ButtonModelList and CheckBox_Checked_Media cannot select them;
            // only CameraRoll and PhotoStream remain in that group.
            if (type == RecoverType.Advance || type == RecoverType.iCloud)
            {
                InitDataButton(ScanDataType.PhotoLibrary, photolibrarybt, false);
                InitDataButton(ScanDataType.Music, musicbt, false);
                InitDataButton(ScanDataType.Video, videobt, false);
                InitDataButton(ScanDataType.Ringtone, ringtonebt, false);
                InitDataButton(ScanDataType.Playlist, playlistbt, false);
                InitDataButton(ScanDataType.iBook, ibookbt, false);
                InitDataButton(ScanDataType.AudioBook, audiobookbt, false);
            }
            else
            {
                InitDataButton(ScanDataType.PhotoLibrary, photolibrarybt, true);
                InitDataButton(ScanDataType.Music, musicbt, true);
                InitDataButton(ScanDataType.Video, videobt, true);
                InitDataButton(ScanDataType.Ringtone, ringtonebt, true);
                InitDataButton(ScanDataType.Playlist, playlistbt, true);
                InitDataButton(ScanDataType.iBook, ibookbt, true);
                InitDataButton(ScanDataType.AudioBook, audiobookbt, true);
            }
            // The four app data buttons are shown for every recover type.
            InitDataButton(ScanDataType.AppDocument, appdocumentbt, true);
            InitDataButton(ScanDataType.AppPhoto, appphotobt, true);
            InitDataButton(ScanDataType.AppAudio, appaudiobt, true);
            InitDataButton(ScanDataType.AppVideo, appvideobt, true);

            // Same split as the media buttons: WhatsApp and Skype, with their attachments, are
            // hidden for Advance and iCloud and shown otherwise.
            if (type == RecoverType.Advance || type == RecoverType.iCloud)
            {
                InitDataButton(ScanDataType.WhatsApp, whatsApp, false);
                InitDataButton(ScanDataType.WhatsAppAttachment, whatsAppAtt, false);
                InitDataButton(ScanDataType.Skype, skype, false);
                InitDataButton(ScanDataType.SkypeAttachment, skypeAtt, false);
            }
            else
            {
                InitDataButton(ScanDataType.WhatsApp, whatsApp, true);
                InitDataButton(ScanDataType.WhatsAppAttachment, whatsAppAtt, true);
                InitDataButton(ScanDataType.Skype, skype, true);
                InitDataButton(ScanDataType.SkypeAttachment, skypeAtt, true);
            }
        }

        /// <summary>
        /// Init Animation
        /// </summary>
        private void CreateAnimation()
        {
            // A single instance is shared by every button that ScanBtn_Click shrinks. Width runs
            // from 100 to 0 over 0.2 s, and by WPF's default fill behaviour it holds at 0 after it
            // ends, so a folded button stays folded.
            _closeCanceledButton = new DoubleAnimation();
            _closeCanceledButton.From = 100;
            _closeCanceledButton.To = 0;
            _closeCanceledButton.Duration = TimeSpan.FromSeconds(0.2);
        }

        ///<summary>
        /// Description  :   Init data button
        ///</summary>
        private void InitDataButton(ScanDataType type, Button bt, bool visible)
        {
            // A hidden button returns before its DataContext is set, so it inherits the view's
            // DataContext; later casts to DataTypeModel give null, and the click handler and scan
            // loops skip it.
            if (!visible)
            {
                bt.Visibility = Visibility.Collapsed;
                return;
            }
            // Each shown button gets its own model, and the list keeps the order of the calls in
            // InitAllDataButton.
            DataTypeModel model = new DataTypeModel(type);
            bt.DataContext = model;
            ButtonModelList.Add(model);
        }        
        #endregion

        #region Event Handler

        /// <summary>
        /// button click to open detail view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // if the source is the check box
            if (e.OriginalSource is CheckBox)
            {
                // The check box sits inside the button, so releasing the mouse on it would also
                // reach this handler; returning here lets the user toggle selection without
                // opening the detail view.
                return;
            }
            Button bt = sender as Button;
            if (bt != null)
            {
                DataTypeModel model = bt.DataContext as DataTypeModel;
                if (model != null)
                {
                    // only when success can open detail view
                    if (model.ScanningStateVisibility == System.Windows.Visibility.Visible)
                    {
                        // The view's DataContext is expected to be a ScanViewModel; if it is
                        // anything else, the click is ignored.
                        ScanViewModel vm = this.DataContext as ScanViewModel;
                        if (vm != null)
                        {
                            vm.OpenDetailView(model);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// check box to all select
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked_App(object sender, RoutedEventArgs e)
        {
            // catch select
            CheckBox check = sender as CheckBox;
            if (check != null)
            {
                // A null IsChecked, the indeterminate state, counts as false, so it clears the
                // group's selection rather than setting it.
                bool flag = check.IsChecked ?? false;
                foreach (DataTypeModel model in ButtonModelList)
                {
                    // The app group covers document, photo, audio and video data plus WhatsApp and
                    // Skype with their attachments. Only models in ButtonModelList change, so
                    // buttons collapsed for Advance or iCloud are untouched.
                    if (model.DataType == ScanDataType.AppAudio || model.DataType == ScanDataType.AppClone || model.DataType == ScanDataType.AppDocument
                       || model.DataType == ScanDataType.AppPhoto || model.DataType == ScanDataType.WhatsApp || model.DataType == ScanDataType.WhatsAppAttachment
                       || model.DataType == ScanDataType.Skype || model.DataType == ScanDataType.SkypeAttachment || model.DataType == ScanDataType.AppVideo)
                    {
                        model.IsSelected = flag;
                    }
                }
            }
        }

        /// <summary>
        /// check box to all select
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked_Media(object sender, RoutedEventArgs e)
        {
            // catch select
            CheckBox check = sender as CheckBox;
            if (check != null)
            {
                bool flag = check.IsChecked ?? false;
                foreach (DataTypeModel model in ButtonModelList)
                {
                    // The media group is camera roll, photo stream, photo library, music, video,
                    // iBook, audiobook, playlist and ringtone.
                    if (model.DataType == ScanDataType.PhotoStream || model.DataType == ScanDataType.PhotoLibrary || model.DataType == ScanDataType.CameraRoll
                       || model.DataType == ScanDataType.Music || model.DataType == ScanDataType.Video || model.DataType == ScanDataType.iBook ||
                       model.DataType == ScanDataType.AudioBook || model.DataType == ScanDataType.Playlist || model.DataType == ScanDataType.Ringtone)
                    {
                        model.IsSelected = flag;
                    }
                }
            }
        }

        /// <summary>
        /// check box to all select
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked_Information(object sender, RoutedEventArgs e)
        {
            // catch select
            CheckBox check = sender as CheckBox;
            if (check != null)
            {
                bool flag = check.IsChecked ?? false;
                foreach (DataTypeModel model in ButtonModelList)
                {
                    // The information group has eleven types, and each always has a button and a
                    // model, whatever the recover type.
                    if (model.DataType == ScanDataType.Contact || model.DataType == ScanDataType.Note || model.DataType == ScanDataType.Message
                       || model.DataType == ScanDataType.MessageAttachment || model.DataType == ScanDataType.CallHistory || model.DataType == ScanDataType.Calendar
                       || model.DataType == ScanDataType.Reminder || model.DataType == ScanDataType.SafariBookmark || model.DataType == ScanDataType.VoiceMail
                       || model.DataType == ScanDataType.VoiceMome || model.DataType == ScanDataType.SafariHistory)
                    {
                        model.IsSelected = flag;
                    }
                }
            }
        }

        /// <summary>
        /// Setting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            // open the setting window
            SettingViewModel settingVM = new SettingViewModel();
            // A new view model and window are built on each click, so no settings window state
            // carries over between openings.
            View.Windows.SettingWindow settingWin = new View.Windows.SettingWindow();
            MainWindowManager mainManager = MainWindowManager.getInstence();
            // The click handler already runs on the UI thread, so Invoke runs the delegate at
            // once; ShowDialog then blocks here until the settings window closes.
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                settingWin.DataContext = settingVM;
                // Owning the dialog by the main window keeps it on top of that window and lets
                // CenterOwner place it over it.
                settingWin.Owner = (Window)mainManager.MainWindowObject;
                settingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWin.ShowDialog();
            });
        }

        /// <summary>
        /// Back
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // context
            ScanViewModel vm = this.DataContext as ScanViewModel;
            // delete temp backup folder
            Thread dele=new Thread(() =>
           {
               // The worker thread only marshals back to the UI dispatcher, so DeleteDeviceBackup
               // itself runs on the UI thread while the worker thread waits.
               Application.Current.Dispatcher.Invoke((Action)delegate
               {
                   // vm is captured when Back is clicked, so the deletion uses that view model
                   // even after the content view changes.
                   if (vm != null)
                   {
                       vm.DeleteDeviceBackup();
                   }
               });
           });
            // Leaving is the default; only a declined confirmation clears it. With no
            // ScanViewModel, the view goes back without any prompt.
            bool isback = true;
            // if not finished, there will be a confirm dialog,if confirm cancel,then 
            if (vm != null && vm.IsAnalysising)
            {
                // While analysis is still running, confirming sets Isbreak on the view model;
                // declining keeps the user on this view.
                if (CommonTool.PopConfirmWindow(LanguageResManager.GetResourceValue("text_ScanView_id_5")))
                {
                    vm.Isbreak = true;
                }
                else
                {
                    isback = false;
                }
            }
            else if (vm != null && vm.recoverType == RecoverType.Advance && !CommonTool.PopConfirmWindow(LanguageResManager.GetResourceValue("text_ScanView_id_10")))
            {
                // When analysis is not running, only the Advance recover type asks for
                // confirmation; other types go back without a prompt.
                isback = false;
            }
            if (isback)
            {
                // The backup deletion starts only once leaving is settled, and after Isbreak has
                // been set when analysis was running.
                dele.Start();
                // jump to select data type view
                if (BackControl != null)
                {
                    // Returns to the control passed to the constructor, usually the view that
                    // opened this scan.
                    MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = BackControl;
                }
                else
                {
                    MainWindowManager.getInstence().MainWindowViewModelObj.ContentView = MainWindowManager.getInstence().MainWindowViewModelObj.connectView;
                }
            }
        }

        /// <summary>
        /// Works on each of the three areas in the same way. If no button in an area is selected,
        /// the whole area panel is collapsed. Otherwise each unselected button in it is shrunk to
        /// zero width, so only the chosen categories stay on screen.
        /// </summary>
        private void ScanBtn_Click(object sender, RoutedEventArgs e)
        {
            #region Hiden
            // Information area
            bool allIsNotSelected = true;
            // Each child of the area's stack panel is read as a ScanTypeButton. A collapsed button
            // has no DataTypeModel, so the null check skips it.
            foreach (var item in this.PersonStackPanel.Children)
            {
                ScanTypeButton child = item as ScanTypeButton;
                DataTypeModel typemodel = child.DataContext as DataTypeModel;
                if (null != typemodel && typemodel.IsSelected)
                {
                    allIsNotSelected = false;
                    // The first selected button settles the area, so the loop stops there.
                    break;
                }
            }
            // Media area
            bool allIsNotSelectedMedia = true;
            foreach (var item in this.MediaStackPanel.Children)
            {
                ScanTypeButton child = item as ScanTypeButton;
                DataTypeModel typemodel = child.DataContext as DataTypeModel;
                if (null != typemodel && typemodel.IsSelected)
                {
                    allIsNotSelectedMedia = false;
                    break;
                }
            }
            // application area
            bool allIsNotSelectedApp = true;
            foreach (var item in this.AppStackPanel.Children)
            {
                ScanTypeButton child = item as ScanTypeButton;
                DataTypeModel typemodel = child.DataContext as DataTypeModel;
                if (null != typemodel && typemodel.IsSelected)
                {
                    allIsNotSelectedApp = false;
                    break;
                }
            }

            //hinden area partly, which no one selected
            if (allIsNotSelected)
            {
                // The whole information area is hidden, not just its buttons.
                this.personalAreaPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                foreach (var item in this.PersonStackPanel.Children)
                {
                    ScanTypeButton child = item as ScanTypeButton;
                    DataTypeModel typemodel = child.DataContext as DataTypeModel;
                    if (typemodel != null && !typemodel.IsSelected)
                    {
                        // The margin is cleared first, so a button shrunk to zero width leaves no
                        // gap. Example: with only Contact selected, the other ten information
                        // buttons each animate from width 100 to 0 and close up against it.
                        child.Margin = new Thickness(0, 0, 0, 0);

                        // Only unselected buttons are animated; selected ones keep their width.
                        child.BeginAnimation(WidthProperty, _closeCanceledButton);
                    }
                }
            }
            if (allIsNotSelectedMedia)
            {
                // With no media button selected, the whole media area is hidden.
                this.mediaAreaPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                foreach (var item in this.MediaStackPanel.Children)
                {
                    ScanTypeButton child = item as ScanTypeButton;
                    DataTypeModel typemodel = child.DataContext as DataTypeModel;
                    if (typemodel != null && !typemodel.IsSelected)
                    {
                        // As in the information area, the margin is cleared so the button leaves
                        // no gap once it is folded.
                        child.Margin = new Thickness(0, 0, 0, 0);
                        child.BeginAnimation(WidthProperty, _closeCanceledButton);
                    }
                }
            }
            if (allIsNotSelectedApp)
            {
                // With no app button selected, the whole app area is hidden.
                this.appAreaPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                foreach (var item in this.AppStackPanel.Children)
                {
                    ScanTypeButton child = item as ScanTypeButton;
                    DataTypeModel typemodel = child.DataContext as DataTypeModel;
                    if (typemodel != null && !typemodel.IsSelected)
                    {
                        // Same fold as the other areas, using the same shared animation instance.
                        child.Margin = new Thickness(0, 0, 0, 0);
                        child.BeginAnimation(WidthProperty, _closeCanceledButton);
                    }
                }
            }
            #endregion
        }

        #endregion
    }
}

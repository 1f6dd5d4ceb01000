/*
 * Shows a window for a license code in either verify or register mode, and that mode picks the
 * localized texts, the tracked action names and the web link. Analytics events are logged when it
 * opens, when the user follows the link and when it is closed. Following the link first sets a
 * flag so that the later close is not logged as a plain close.
 */
using DataRecovery.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolsBag.GoogleTracing;

namespace DataRecovery.View.Windows.AnnoyWindow
{
    /// <summary>
    /// 确认提示链接
    /// </summary>
    public partial class IllegalRegistrationCodeControl : Window
    {
        /// <summary>
        /// Mode flag: true gives the "Verified" texts, action names and link, false gives the
        /// "Register" ones.
        /// </summary>
        private bool isVerfyCode;
        /// <summary>
        /// Becomes true only in Click_BuyNow and then stops topCloseBtn_Click from logging its
        /// close event.
        /// </summary>
        internal bool IsGotoOfficial = false;
        private string licenseCode = "";
        public IllegalRegistrationCodeControl(bool isVerfy, string code)
        {
            InitializeComponent();            
            this.isVerfyCode = isVerfy;
            this.licenseCode = code;
            // The show event is logged before the texts are set, with the license code in its
            // label.
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.UserAction, isVerfyCode ? "License Unofficial Verified Show" : "License Unofficial Register Show",
                string.Format("License: {0}", licenseCode), null, false);
            SetText(isVerfy);
        }

        private void SetText(bool isVerfy)
        {
            string strTitle = isVerfy ? "illegalCode_Verify_Title" : "illegalCode_Active_Title";
            string strTip = isVerfy ? "illegalCode_Verify_SubTitle" : "illegalCode_Active_SubTitle";
            this.Title.Text = LanguageResManager.GetResourceValue(strTitle);
            this.Tip.Text = LanguageResManager.GetResourceValue(strTip);
        }

        private void Click_BuyNow(object sender, RoutedEventArgs e)
        {
            CommonTool.OpenWebPage(URLManagerHelper.GetInstance().GetIllegalCodeURL1(licenseCode, this.isVerfyCode));

            IsGotoOfficial = true;
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.UserAction, isVerfyCode ? "License Unofficial Verified Go" : "License Unofficial Register Go",
                string.Format("License: {0}", licenseCode), null, false);
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)//适配字体，撑开界面
        {
            // The window only grows and never shrinks; a 300 panel height with 20 top and bottom
            // margins gives a height of 340.
            if (e.NewSize.Height > this.ActualHeight)
            {
                this.Height = e.NewSize.Height + this.MainPanel.Margin.Top + this.MainPanel.Margin.Bottom;
            }
        }

        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!IsGotoOfficial)
            {
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.UserAction, isVerfyCode ? "License Unofficial Verified Close" : "License Unofficial Register Close",
                    string.Format("License: {0}", licenseCode), null, false);
            }
            this.Close();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check keeps plain mouse moves
            // harmless.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

    }
}

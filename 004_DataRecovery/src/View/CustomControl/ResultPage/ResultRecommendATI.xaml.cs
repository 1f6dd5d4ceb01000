/*
 * Shows a recommendation web page inside a WPF WebBrowser and plays a circle-and-check animation
 * when the control loads. Init picks the page URL from a resource by the current recovery mode,
 * logs an analytics event and navigates. On each navigation, script is injected so a page call of
 * alert("pop=" + url) reaches ReceiveWeb.ReceiveAlertMsg, which raises GetMsgFromWeb;
 * _receiveWeb_EventYes then logs the click and opens the URL in an external browser. When loading
 * completes, the page zoom is set to match the screen DPI.
 */
using DataRecovery.Controls;
using DataRecovery.Utilities;
using DataRecovery.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Drawing;
using System.Security.Permissions;
using ToolsBag.SysLog;
using ToolsBag.GoogleTracing;

namespace DataRecovery.View.CustomControl.ResultPage
{
    /// <summary>
    /// Interaction logic for ResultRecommendATI.xaml
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public partial class ResultRecommendATI : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Created again on every Navigated and set as ObjectForScripting, so window.external in
        /// the page script resolves to this object.
        /// </summary>
        private ReceiveWeb _receiveWeb;
        private IHTMLDocument2 _planWebDoc;
        /// <summary>
        /// Kept in fields so the completion handlers can unsubscribe from them and Remove them from
        /// their targets, then set them to null.
        /// </summary>
        Storyboard leftHook_storyboard, rightHook_storyboard;

        public ResultRecommendATI()
        {
            // Called before InitializeComponent and Init, so it runs before the browser is created
            // and navigated.
            IEHelper.SetHigIE();
            InitializeComponent();
            Init();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CircleAnimation();
        }
        /// <summary>
        /// 初始化视图
        /// </summary>
        private void Init()
        {
            WebBrowserHelper wewbHelper = new WebBrowserHelper(B_WebBrowser);
            // The handlers are attached before Navigate is called below, so the first page load
            // already triggers script injection and zoom.
            this.B_WebBrowser.LoadCompleted += new LoadCompletedEventHandler(B_WebBrowser_LoadCompleted1);
            this.B_WebBrowser.Navigated += new NavigatedEventHandler(B_WebBrowser_Navigated1);
            HomeMainViewModel mainViewModel = MainWindowManager.getInstence().MainWindowVM;
            string url = "";
            // Each known mode logs its own analytics category with a page label ("Page:1" for
            // device recovery, "Page:2" for backup) and reads its own URL resource;
            // _receiveWeb_EventYes uses the same labels.
            switch (mainViewModel.CurrRecoverFromView)
            {
                case RecoverFromTypeEnum.RecoveriOS:
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.ComperDeviceWith, EventAction.CompareWithATI, "Page:1");
                    url = LanguageResManager.GetResourceValue("ATIRecommend_URL_recover");
                    break;
                case RecoverFromTypeEnum.RecoverBackup:
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.FindBackup, EventAction.CompareWithATI, "Page:2");
                    url = LanguageResManager.GetResourceValue("ATIRecommend_URL_Backup");
                    break;
            }
            this.B_WebBrowser.Navigate(new Uri(url));
        }
        /// <summary>
        /// JSActiveX调用C#方法,注入方法需要在这里设置对应对象,相当于把该对象传入webbrowser当中，使得js可以调用C#对象的方法
        /// </summary>
        private void B_WebBrowser_Navigated1(object sender, NavigationEventArgs e)
        {
            // The document's parentWindow is the script host that execScript runs in.
            IHTMLWindow2 win = (IHTMLWindow2)((IHTMLDocument2)this.B_WebBrowser.Document).parentWindow;

            // Replaces confirm so that it always returns true, and replaces alert so that its text
            // goes to window.external.ReceiveAlertMsg instead of a dialog box.
            string script = "function confirm() {";
            script += "return true;";

            script += "}";
            script += "function alert(str)";
            script += "{";
            script += "window.external.ReceiveAlertMsg(str);";
            script += "}";
            win.execScript(script, "javascript");

            // A new bridge with the click handler is made for each navigation and replaces any
            // earlier ObjectForScripting.
            _receiveWeb = new ReceiveWeb(this.B_WebBrowser);
            _receiveWeb.GetMsgFromWeb += new Action<string>(_receiveWeb_EventYes);
            B_WebBrowser.ObjectForScripting = _receiveWeb;
        }
        /// <summary>
        /// WebControl加载完成
        /// </summary>
        private void B_WebBrowser_LoadCompleted1(object sender, NavigationEventArgs e)
        {
            // 禁用滚动条  
            HTMLDocument doc = (HTMLDocument)(B_WebBrowser.Document);
            // Scrolling is turned off in two ways: CSS overflow on the root element and the scroll
            // attribute on the body.
            doc.documentElement.style.overflow = "hidden";
            doc.body.setAttribute("scroll", "no", 1);
            try
            {
                PointF curDpi = GetCurrentDIPScale();
                if ((int)(curDpi.X * 100) != 100)
                {
                    // The zoom is the X scale as a percent: at 144 DPI 1.5 * 100 gives 150.
                    // At 96 DPI the X check skips the call and the page
                    // keeps 100%.
                    SetZoom(B_WebBrowser, (int)(curDpi.X * 100));
                }
            }
            catch (Exception ex)
            {
                // If DPI reading or zoom fails, the error is logged and the page keeps its default
                // zoom.
                LogMessager.WriteError("WebCem_LoadCompleted SetZoom Exception:" + ex.ToString());
            }
           
        }

        #region 对勾圆动画
        /// <summary>
        /// 进度条对勾圆动画效果
        /// </summary>
        public void CircleAnimation()
        {
            // The loop runs on a worker thread so that Thread.Sleep does not block the UI. Each
            // step is marshalled through Dispatcher.Invoke, and 90 steps with 5 ms sleeps take at
            // least about 450 ms.
            Thread thread = new Thread(() =>
            {
                // Checked once before the loop; without an application there is no dispatcher to
                // marshal to.
                if (Application.Current == null)
                {
                    return;
                }
                for (int i = 0; i < 90; i++)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Invoke is synchronous, so the lambda reads i before the loop moves on,
                        // and the percentage runs 0, 1, … 89.
                        this.bgCircular.Percentage = (double)i;
                    }));
                    Thread.Sleep(5);
                }
                //绘画对勾
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Sets the final value of 90 and starts the check mark on the UI thread.
                    this.bgCircular.Percentage = 90;
                    DrawLeftHookAnimation();
                }));

            });
            thread.Name = "CircleHookThread";
            thread.Start();
        }
        /// <summary>
        /// 画对勾的左竖线
        /// </summary>
        public void DrawLeftHookAnimation()
        {
            leftHook_storyboard = new Storyboard();
            // Grows LineBorder1's Width from its current value to 40 over 0.1 seconds.
            DoubleAnimation leftHookDoubleAnimation = new DoubleAnimation(40, new Duration(TimeSpan.FromSeconds(0.1)));
            Storyboard.SetTarget(leftHookDoubleAnimation, LineBorder1);
            Storyboard.SetTargetProperty(leftHookDoubleAnimation, new PropertyPath(WidthProperty));

            leftHook_storyboard.Children.Add(leftHookDoubleAnimation);
            // When it completes, the right stroke starts, so the two strokes are drawn one after
            // the other.
            this.leftHook_storyboard.Completed += moveTool_storyboard_Completed;
            LineBorder1.BeginStoryboard(leftHook_storyboard, HandoffBehavior.SnapshotAndReplace);
        }
        private void moveTool_storyboard_Completed(object sender, EventArgs e)
        {
            // Unsubscribes first, so a completion raised again on this storyboard does not start
            // the right stroke a second time.
            this.leftHook_storyboard.Completed -= moveTool_storyboard_Completed;
            DrawRightHookAnimation();
        }
        /// <summary>
        /// 画对勾的右横线
        /// </summary>
        private void DrawRightHookAnimation()
        {
            rightHook_storyboard = new Storyboard();
            // Grows LineBorder2's Width to 80 over 0.1 seconds.
            DoubleAnimation rightHookDoubleAnimation = new DoubleAnimation(80, new Duration(TimeSpan.FromSeconds(0.1)));
            Storyboard.SetTarget(rightHookDoubleAnimation, LineBorder2);
            Storyboard.SetTargetProperty(rightHookDoubleAnimation, new PropertyPath(WidthProperty));

            rightHook_storyboard.Children.Add(rightHookDoubleAnimation);
            this.rightHook_storyboard.Completed += rightHook_storyboard_Completed;
            LineBorder2.BeginStoryboard(rightHook_storyboard, HandoffBehavior.SnapshotAndReplace);
        }
        private void rightHook_storyboard_Completed(object sender, EventArgs e)
        {
            // Detaches both storyboards from their borders and clears the fields, so a later
            // CircleAnimation run builds new ones.
            if (rightHook_storyboard != null)
            {
                rightHook_storyboard.Completed -= rightHook_storyboard_Completed;
            }
            if (leftHook_storyboard != null)
            {
                leftHook_storyboard.Remove(LineBorder1);
                leftHook_storyboard = null;
            }
            if (rightHook_storyboard != null)
            {
                rightHook_storyboard.Remove(LineBorder2);
                rightHook_storyboard = null;
            }
        }
        #endregion

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
         

        }
        
        /// <summary>
        /// Gets the URL that ReceiveWeb took from a "pop=" alert. Only absolute http or https URLs
        /// go on to logging and opening; anything else is dropped.
        /// </summary>
        private void _receiveWeb_EventYes(string url)
        {
            Uri target;
            if (!Uri.TryCreate(url, UriKind.Absolute, out target)
                || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }
            string num = url.Substring(url.Length - 1, 1);
            switch (MainWindowManager.getInstence().MainWindowVM.CurrRecoverFromView)
            {
                case RecoverFromTypeEnum.RecoveriOS:
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.ComperDeviceWith, EventAction.ClickATIRecommend, "Page:1-" + num);
                    break;
                case RecoverFromTypeEnum.RecoverBackup:
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.FindBackup, EventAction.ClickATIRecommend, "Page:2-" + num);
                    break;
            }            
            // Opens the parsed, normalized AbsoluteUri rather than the raw string.
            CommonTool.OpenWebPage(target.AbsoluteUri);
        }

        /// <summary>
        /// Uses reflection to read the WPF browser's private _axIWebBrowser2 COM object and set its
        /// Silent property. It returns quietly if the field or object is missing, and any exception
        /// is swallowed.
        /// </summary>
        public void SuppressScriptErrors(System.Windows.Controls.WebBrowser wb, bool Hide)
        {
            try
            {
                FieldInfo fiComWebBrowser = typeof(System.Windows.Controls.WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
                if (fiComWebBrowser == null)
                    return;
                object objComWebBrowser = fiComWebBrowser.GetValue(wb);
                if (objComWebBrowser == null)
                    return;
                objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { Hide });
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Win32 imports used by GetCurrentDIPScale to read the screen DPI.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        // 另附WindowsAPI Definition  
        [DllImport("User32.DLL", EntryPoint = "SetProcessDPIAware")]
        public static extern bool SetProcessDPIAware();
        [DllImport("user32.dll", EntryPoint = "GetDC")]
        static extern IntPtr GetDC(IntPtr ptr);
        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);
        /// <summary>  
        /// 获取当前DPI缩放  
        /// </summary>  
        /// <returns></returns>  
        private PointF GetCurrentDIPScale()
        {
            // Scale 1,1 (96 DPI) is the default, returned if any native call throws.
            PointF curDpi = new PointF(1, 1);

            try
            {
                const int LOGPIXELSX = 88;
                const int LOGPIXELSY = 90;
                // Marks the process DPI-aware before measuring, so the screen DC reports the real
                // DPI rather than a virtualized 96.
                SetProcessDPIAware();
                // GetDC with a zero handle gives the whole-screen DC, which must be paired with
                // ReleaseDC.
                IntPtr hDC = GetDC(IntPtr.Zero);
                int dpiX = GetDeviceCaps(hDC, LOGPIXELSX);
                int dpiY = GetDeviceCaps(hDC, LOGPIXELSY);
                // The scale is measured against 96 DPI: at 120 DPI, 120 / 96 gives 1.25.
                curDpi.X = dpiX / 96.0f;
                curDpi.Y = dpiY / 96.0f;
                ReleaseDC(IntPtr.Zero, hDC);

                return curDpi;
            }
            catch (Exception)
            {
                return curDpi;
            }
        }

        /// <summary>
        /// Arguments for ExecWB: optical zoom command 63 with default execution options, where the
        /// input value is the zoom in percent.
        /// </summary>
        const int OLECMDEXECOPT_DODEFAULT = 0;
        const int OLECMDID_OPTICAL_ZOOM = 63;
        private void SetZoom(WebBrowser webbrowser, int zoom)
        {
            try
            {
                if (webbrowser == null)
                {
                    return;
                }
                // Reaches the same private COM field as SuppressScriptErrors and calls ExecWB on
                // it through late binding; failures are swallowed.
                FieldInfo fi = webbrowser.GetType().GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
                if (null != fi)
                {
                    object o = fi.GetValue(webbrowser);
                    if (o != null)
                        o.GetType().InvokeMember("ExecWB", BindingFlags.InvokeMethod, null, o, new object[] { OLECMDID_OPTICAL_ZOOM, OLECMDEXECOPT_DODEFAULT, zoom, IntPtr.Zero });
                }
            }
            catch (System.Exception)
            {
            }
        }

    }
    /// <summary>
    /// 供js调用C#方法
    /// </summary>
    [ComVisible(true)] 
    public class ReceiveWeb
    {
        private System.Windows.Controls.WebBrowser _webBrowser;
        public ReceiveWeb(System.Windows.Controls.WebBrowser webBrowser)
        {
            this._webBrowser = webBrowser;
        }
        /// <summary>
        /// Raised with the URL taken from a "pop=" message; _receiveWeb_EventYes subscribes to it
        /// on each navigation.
        /// </summary>
        public event Action<string> GetMsgFromWeb;
        /// <summary>
        /// 通过 alert("pop=" + url)的形式调用C#方法
        /// </summary>
        public void ReceiveAlertMsg(string msg)
        {
            if (msg.Contains("pop="))
            {
                string url = msg.Substring(4, msg.Length - 4);
                GetMsgFromWeb(url);
            }
        }
    }
}

/*
 * Sends a text message to another window through WM_COPYDATA, finding the window by handle or else
 * by title. SendMessage waits until the target window has handled the message.
 */
using System;
using System.Runtime.InteropServices;

namespace DriverInstall.Utilities
{
    /// <summary>
    /// 把消息（如install_success、install_failed）以WM_COPYDATA发给调用者的窗口；
    /// 字符串为Unicode，cbData含结尾的空字符
    /// </summary>
    public class ContactWithSender
    {
        private const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Sequential layout matches the native struct: a pointer-sized tag, a byte count, then the
        /// data pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// 发给句柄为windowIntptr的窗口；句柄为0时按窗口标题windowName查找
        /// </summary>
        public static void SendMessage(string windowName, long windowIntptr, string message)
        {
            IntPtr hwnd = new IntPtr(windowIntptr);
            if (hwnd == IntPtr.Zero && !string.IsNullOrEmpty(windowName))
            {
                // A null class name makes FindWindow match on the title alone.
                hwnd = FindWindow(null, windowName);
            }
            if (hwnd == IntPtr.Zero)
            {
                // With no window found, the message is dropped without an error.
                return;
            }
            COPYDATASTRUCT data = new COPYDATASTRUCT();
            data.dwData = IntPtr.Zero;
            // Bytes of UTF-16 text plus its terminating null: "install_success" has 15 chars, so
            // (15+1)*2 = 32.
            data.cbData = (message.Length + 1) * 2;
            data.lpData = message;
            SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, ref data);
        }
    }
}

using System.Windows;

namespace DataRecovery.View.Windows
{
    /// <summary>
    /// A borderless window laid over a WebBrowser, so that WPF content can show above it.
    /// </summary>
    public class WebBrowserOverlay : Window
    {
    }
}

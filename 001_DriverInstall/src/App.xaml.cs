/*
 * Startup builds the main window from the command-line arguments, attaches its view model, and
 * shows it.
 */
using DriverInstall.ViewModel;
using System.Windows;

namespace DriverInstall
{
    /// <summary>
    /// App.xaml 的交互逻辑：参数是"调用者窗口句柄 产品程序名"
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DriverInstall.MainWindow window = new DriverInstall.MainWindow(e.Args);
            // Set before Show, since the view model hooks the window's Loaded event.
            window.DataContext = new MainWindowViewModel(window);
            window.Show();
        }
    }
}

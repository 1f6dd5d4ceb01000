using System.Windows;
using DataRecovery.Utilities;
using ToolsBag.RegisterInfo;

namespace DataRecovery
{
    /// <summary>
    /// App.xaml 的交互逻辑：读出注册信息和界面语言，打开主窗口
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SoftwareInfo.StartupPath = CommonTool.GetStartupPath();
            SoftwareInfo.getInstence();
            LanguageResManager.GetCultureSetting();
            LanguageResManager.ApplyCulture();
            View.MainWindow window = new View.MainWindow();
            window.Show();
        }
    }
}

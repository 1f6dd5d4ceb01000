using System.Diagnostics;
using System.IO;
using System.Threading;
using DataRecovery.Properties;
using DataRecovery.Utilities;
using DataRecovery.Utilities.keyManagement;
using Xunit;

namespace DataRecovery.Tests.DataRecovery
{
    public class ShellTests
    {
        [Fact]
        public void ChosenLanguageIsStoredAndAnswersFromItsResources()
        {
            Assert.Equal("Connecting to your device...", LanguageResManager.GetResourceValue("text_ConnectView_id_2"));

            // as LanguageSetWindow applies the "jp" choice
            LanguageResManager.Culture = "ja-JP";
            LanguageResManager.SetCultureSetting();
            Assert.Equal("デバイスに接続しています...", LanguageResManager.GetResourceValue("text_ConnectView_id_2"));
            Assert.Contains("\"Culture\":\"ja-JP\"", File.ReadAllText(Path.Combine(global::ToolsBag.Tool.Tools.GetAPPDATAPath(), "Settings.json")));

            LanguageResManager.Culture = "";
            LanguageResManager.GetCultureSetting();
            Assert.Equal("ja-JP", LanguageResManager.Culture);
            Assert.Equal("", LanguageResManager.GetResourceValue("no_such_key"));
            Assert.False(LanguageResManager.GetResourceBoolValue("isFamily"));
            // the register window's buy link (with the product version) and the full-version notice's link: the shop's pages
            Assert.Equal("https://www.shop.example/buy/?version=1.0.0", string.Format(LanguageResManager.GetResourceValue("buy_url"), LanguageResManager.GetResourceValue("Product_Version")));
            Assert.Equal("https://www.shop.example/buy/", LanguageResManager.GetResourceValue("Full_Url"));

            LanguageResManager.SetCurrCulture("en-US");
            Assert.Equal("en-US", Settings.Default.Culture);
        }

        [Fact]
        public void RegisteringRefusesTheKeyAndStaysUnregistered()
        {
            ProgramRegister register = ProgramRegister.CreateInstence();
            Assert.False(register.IsRegister);
            Assert.Equal(-1, register.RegisterProgram("ABCDE-12345-FGHIJ-67890"));
            Assert.Equal(-1, register.RegisterProgram(""));
            Assert.False(register.IsRegister);
        }

        [Fact]
        public void DriverInstallIsStartedWithTheWindowHandleAndProductName()
        {
            // a stand-in for DriverInstall.exe that writes down the arguments it was given
            string folder = TestEnvironment.NewFolder();
            string args = Path.Combine(folder, "args.txt");
            string exe = Path.Combine(folder, "DriverInstall.sh");
            File.WriteAllText(exe, "#!/bin/sh\necho \"$@\" > '" + args + "'\n");
            File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            CommonTool.Open_DriverInstall(new System.IntPtr(123456), exe, "123456 Product.exe");

            Stopwatch watch = Stopwatch.StartNew();
            while (!File.Exists(args) && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(100);
            Assert.Equal("123456 Product.exe", File.ReadAllText(args).Trim());
        }
    }
}

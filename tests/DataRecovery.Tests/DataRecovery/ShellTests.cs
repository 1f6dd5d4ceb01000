/*
 * Checks the language settings and the registration shell. Setting a culture changes the text a
 * resource key returns, and the choice is saved to Settings.json in the application data folder
 * and read back. Registering with any key tried here returns -1 and leaves the program
 * unregistered.
 */
using System.IO;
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
            // SetCultureSetting must follow the Culture assignment before the Japanese text and
            // the saved file appear.
            LanguageResManager.SetCultureSetting();
            Assert.Equal("デバイスに接続しています...", LanguageResManager.GetResourceValue("text_ConnectView_id_2"));
            Assert.Contains("\"Culture\":\"ja-JP\"", File.ReadAllText(Path.Combine(global::ToolsBag.Tool.Tools.GetAPPDATAPath(), "Settings.json")));

            LanguageResManager.Culture = "";
            // Clearing Culture first proves that GetCultureSetting restores the saved value rather
            // than keeping the one in memory.
            LanguageResManager.GetCultureSetting();
            Assert.Equal("ja-JP", LanguageResManager.Culture);
            // An unknown key returns an empty string, and the "isFamily" flag reads as false.
            Assert.Equal("", LanguageResManager.GetResourceValue("no_such_key"));
            Assert.False(LanguageResManager.GetResourceBoolValue("isFamily"));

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
    }
}

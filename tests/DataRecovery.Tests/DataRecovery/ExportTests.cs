using System;
using System.IO;
using System.Linq;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.Windows;
using Xunit;

namespace DataRecovery.Tests.DataRecovery
{
    /// <summary>
    /// Exporting what was found, behind the registration check: the generators and FileExpoter
    /// take the detail view models or DataTypeModel, which hold WPF values, so the tests drive what
    /// they rest on: the format and folder the setting stores for each category (the messages and
    /// their attachment as the exports take them are checked by BackupScanTests' scan).
    /// </summary>
    [Collection("Export setting")]
    public class ExportTests
    {
        [Fact]
        public void EachCategoryIsExportedInTheFormatAndFolderTheSettingStores()
        {
            File.Delete(CommonTool.GetExportSettingConfig());
            string folder = "";
            // no setting yet: contacts to CSV, messages to text, in the Documents folder
            Assert.Equal(GenerateEnum.Csv, CommonTool.GetExportSetting(ScanDataType.Contact, ref folder));
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), folder);
            Assert.Equal(GenerateEnum.Txt, CommonTool.GetExportSetting(ScanDataType.Message, ref folder));

            // as SettingWindow's OK stores the choices
            SettingViewModel setting = new SettingViewModel();
            var items = setting.FormatItems.ToDictionary(f => f.Type);
            Assert.Equal(new[] { ".csv", ".vcf" }, items[ScanDataType.Contact].Formats);
            Assert.Equal(new[] { ".csv", ".html", ".text" }, items[ScanDataType.Note].Formats);
            items[ScanDataType.Contact].Format = ".vcf";
            items[ScanDataType.Message].Format = ".html";
            items[ScanDataType.Note].Format = ".csv";
            setting.ExportPath = TestEnvironment.NewFolder();
            setting.IsOpenExportFolder = true;
            setting.Save();

            // as ExportTool.RescueFileDatas and RecoverByKeyboard read them
            Assert.Equal(GenerateEnum.Vcf, CommonTool.GetExportSetting(ScanDataType.Contact, ref folder));
            Assert.Equal(setting.ExportPath, folder);
            Assert.Equal(GenerateEnum.Html, CommonTool.GetExportSetting(ScanDataType.Message, ref folder));
            Assert.Equal(GenerateEnum.Csv, CommonTool.GetExportSetting(ScanDataType.Note, ref folder));
            Assert.Equal(GenerateEnum.Txt, CommonTool.GetExportSetting(ScanDataType.CallHistory, ref folder));
            // the export's end opens the folder by this choice
            Assert.Equal(true, CommonTool.ReadExportSettingConfig(CommonTool.GetExportSettingConfig())["isOpenExportFolder"]);
            Assert.Equal(".vcf", new SettingViewModel().FormatItems.Single(f => f.Type == ScanDataType.Contact).Format);
        }
    }
}

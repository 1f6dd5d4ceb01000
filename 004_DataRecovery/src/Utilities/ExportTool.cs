/*
 * Exports scan results and prepares text for display or the clipboard. RescueFileDatas reads the
 * export setting, picks a format-specific generator and hands it to a modal progress window, which
 * owns the rest of the export. The clipboard helpers send text through a file at a caller-given
 * path before it reaches the clipboard. The Covert and Convert helpers are independent string
 * rewrites, and each maps null or empty input to a fixed result.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows;
using DataRecovery.Utilities.Generate;
using DataRecovery.ViewModel.Windows;
using DataRecovery.View.Windows;
using DataRecovery.ViewModel;
using ToolsBag.SysLog;



namespace DataRecovery.Utilities
{
    /// <summary>
    /// Plain holder pairing a property name with its value as a string, filled once by the
    /// constructor.
    /// </summary>
    public class PropertyAndValue
    {
        public string PropertyName;
        public string ValueString;

        public PropertyAndValue(string propertyName, string valueString)
        {
            this.PropertyName = propertyName;
            this.ValueString = valueString;
        }
    }
    public static class ExportTool
    {
        /// <summary>
        /// Runs one export end to end on the calling thread and returns only after the progress
        /// window closes.
        /// </summary>
        public static void RescueFileDatas(ScanDataType scanData, ViewModelBase viewModel)
        {
            MainWindowManager mainWindowManager = MainWindowManager.getInstence();
            string userDefinedFolderPath = "";
            // GetExportSetting returns the chosen format and also fills userDefinedFolderPath
            // through the ref argument; that path is passed unchanged to whichever generator is
            // built.
            GenerateEnum generateEnum = CommonTool.GetExportSetting(scanData, ref userDefinedFolderPath);
            
            Generate.BaseGenerate generate = null;
            switch (generateEnum)
            {
                case GenerateEnum.Csv:
                    generate = new GenerateCsvFile(scanData, generateEnum, viewModel, userDefinedFolderPath);
                    break;
                case GenerateEnum.Html:
                    generate = new GenerateHtmlFile(scanData, generateEnum, viewModel, userDefinedFolderPath);
                    break;
                case GenerateEnum.Txt:
                    generate = new GenerateTextFile(scanData, generateEnum, viewModel, userDefinedFolderPath);
                    break;
                case GenerateEnum.Vcf:
                    generate = new GenerateVcfFile(scanData, generateEnum, viewModel, userDefinedFolderPath);
                    break;
            }
            // Any format without a case above leaves generate null, so the method logs and returns
            // without showing a window.
            if (generate == null)
            {
                LogMessager.WriteInfo("genaratge is null , the exportProgressWindow wont be open.");
                return;
            }
            // The window is owned by the main window only when one exists; ShowDialog then blocks
            // here until the progress view model or the user closes it.
            ProgressWindow exportWindow = new ProgressWindow();
            if (mainWindowManager.MainWindowObject != null)
            {
                exportWindow.Owner = (Window) mainWindowManager.MainWindowObject;
            }
            ExportProgressViewModel viewModelProgress = new ExportProgressViewModel(generate, exportWindow);
            exportWindow.DataContext = viewModelProgress;
            exportWindow.ShowDialog();
        }             
        /// <summary>
        /// Writes each item as its own line, so the clipboard text ends with a newline, then reads
        /// the file back and deletes it. Only IOException is caught and logged; other exceptions
        /// reach the caller.
        /// </summary>
        public static void CopyItemToClipboard(string filePath, List<string> itemContents)
        {
            try
            {
                using (FileStream fsWrite = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    StreamWriter sw = new StreamWriter(fsWrite);
                    foreach (string itemContent in itemContents)
                        sw.WriteLine(itemContent);
                    sw.Close();
                    fsWrite.Close();
                }
                // System.Windows.Clipboard must be called from an STA thread, such as the WPF UI
                // thread.
                Clipboard.Clear();
                Clipboard.SetText(File.ReadAllText(filePath));
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch (IOException ex)
            {
                LogMessager.WriteInfo("copy to clipboard fail:" + ex.ToString());
            }
        }
        /// <summary>
        /// Same route as the list overload, but for a single string, which is written as one line.
        /// </summary>
        public static void CopyItemToClipboard(string filePath, string content)
        {
            try
            {
                using (FileStream fsWrite = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    StreamWriter sw = new StreamWriter(fsWrite);
                    sw.WriteLine(content);
                    sw.Close();
                    fsWrite.Close();
                }
                Clipboard.Clear();
                Clipboard.SetText(File.ReadAllText(filePath));
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch (IOException ex)
            {
                LogMessager.WriteInfo("copy to clipboard fail:" + ex.ToString());
            }
        }

        /// <summary>
        /// Turns plain note text into div-wrapped HTML lines. For "a\r\n\r\nb": the first Replace
        /// gives "a&lt;/div&gt;&lt;div&gt;&lt;/div&gt;&lt;div&gt;b". Appending "&lt;/div&gt;" and
        /// removing the first "&lt;/div&gt;" gives
        /// "a&lt;div&gt;&lt;/div&gt;&lt;div&gt;b&lt;/div&gt;". The empty line then becomes
        /// "&lt;div&gt;&lt;br&gt;&lt;/div&gt;". Text without CRLF gets no div tags; null or empty
        /// returns "".
        /// </summary>
        public static string CovertNoteContent(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("\r\n", "</div><div>");
                if (str.Contains("</div><div>"))
                {
                    // LINQ Count() on a string is its character count, so this appends "</div>" at
                    // the end.
                    str = str.Insert(str.Count(), "</div>");
                    str = str.Remove(str.IndexOf("</div>"), 6);
                    str = str.Replace("<div></div>", "<div><br></div>");
                }
                // This runs after the div step, so the spaces inside tags are also turned into
                // "&nbsp;" entities; the pass must stay last.
                str = str.Replace(" ", "&nbsp;");
                return str;
            }
            else return "";
        }

        /// <summary>
        /// Replaces every comma with the literal token "&amp;iac;", so the text can sit inside
        /// comma-separated output; null or empty returns "".
        /// </summary>
        public static string CovertSpecialChar(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                string newstr = str.Replace(",", "&iac;");
                return newstr;

            }
            else return "";
        }

        /// <summary>
        /// Null and empty both map to the literal word "Null"; any other content is returned
        /// unchanged.
        /// </summary>
        public static string ConvertContent(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return "Null";
            }
            return content;
        }
    } 
}

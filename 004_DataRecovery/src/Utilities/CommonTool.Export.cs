using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsBag.Tool;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// The export side of CommonTool: the export settings SettingWindow stores (a plist under the
    /// program's data folder: each ScanDataType's name with its format, ".csv", ".html", ".text" or
    /// ".vcf"; "Export Location"; "isOpenExportFolder"), and the path, name, size and time helpers
    /// the exports use.
    /// </summary>
    public partial class CommonTool
    {
        public static string GetExportSettingConfig()
        {
            string folder = Tools.GetAPPDATAPath();
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return Path.Combine(folder, "ExportSetting.plist");
        }

        /// <summary>
        /// Null when the file is missing or can't be read.
        /// </summary>
        public static Dictionary<string, object> ReadExportSettingConfig(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            try
            {
                return ToolsBag.Plist.PListReadWrite.readPlist(path) as Dictionary<string, object>;
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Read export setting error:" + ex.Message);
                return null;
            }
        }

        public static void WriteExportSettingConfig(Dictionary<string, object> setting)
        {
            ToolsBag.Plist.PListReadWrite.writeBinary(setting, GetExportSettingConfig());
        }

        /// <summary>
        /// The format set for the type (contacts and Safari default to CSV, the rest to text), and
        /// the export folder through folderPath.
        /// </summary>
        public static GenerateEnum GetExportSetting(ScanDataType type, ref string folderPath)
        {
            Dictionary<string, object> setting = ReadExportSettingConfig(GetExportSettingConfig()) ?? new Dictionary<string, object>();
            folderPath = GetExportPath();
            string format = setting.ContainsKey(type.ToString()) && setting[type.ToString()] != null ? setting[type.ToString()].ToString() : "";
            if (string.IsNullOrEmpty(format))
            {
                format = type == ScanDataType.Contact || type == ScanDataType.SafariBookmark || type == ScanDataType.SafariHistory ? ".csv" : ".text";
            }
            switch (format.ToLower())
            {
                case ".text":
                    return GenerateEnum.Txt;
                case ".csv":
                    return GenerateEnum.Csv;
                case ".html":
                    return GenerateEnum.Html;
                case ".vcf":
                    return GenerateEnum.Vcf;
                default:
                    return GenerateEnum.Other;
            }
        }

        /// <summary>
        /// "Export Location" of the setting; the user's Documents folder when it has none.
        /// </summary>
        public static string GetExportPath()
        {
            Dictionary<string, object> setting = ReadExportSettingConfig(GetExportSettingConfig());
            string path = setting != null && setting.ContainsKey("Export Location") && setting["Export Location"] != null ? setting["Export Location"].ToString() : "";
            if (string.IsNullOrEmpty(path))
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            return path;
        }

        public static string GetTempFolderPath()
        {
            string path = Path.Combine(Path.GetTempPath(), GetWindowsTitle(), "Temp");
            BuildDir(path);
            return path;
        }

        /// <summary>
        /// The name with each character a file name can't hold replaced by "_".
        /// </summary>
        public static string CorrectFileName(string fileName)
        {
            return Tools.CorrectFileName(fileName).Trim();
        }

        /// <summary>
        /// The path with its folder separators made this system's, each part's invalid characters
        /// replaced.
        /// </summary>
        public static string CorrectFilePath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return "";
            }
            string[] parts = filePath.Split(new char[] { '\\', '/' });
            for (int i = 0; i < parts.Length; i++)
            {
                if (!(i == 0 && parts[i].EndsWith(":")))
                {
                    parts[i] = CorrectFileName(parts[i]);
                }
            }
            return string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        /// <summary>
        /// A path in the folder for name and suffix that no file holds yet: name(1), name(2)... when
        /// taken.
        /// </summary>
        public static string CreatFilePath(string folderPath, string fileName, string suffix)
        {
            BuildDir(folderPath);
            string name = CorrectFileName(fileName);
            string path = Path.Combine(folderPath, name + suffix);
            int index = 1;
            while (File.Exists(path))
            {
                path = Path.Combine(folderPath, string.Format("{0}({1}){2}", name, index++, suffix));
            }
            return path;
        }

        public static void BuildDir(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static long GetSizeOfDir(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return 0;
            }
            return new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }

        /// <summary>
        /// The size as 005's CommonTool writes it (B, KB, MB or GB with the given number of
        /// decimals); "" for 0 when emptyIfZero.
        /// </summary>
        public static string GetFileSizeString(long size, int decimals = 2, bool emptyIfZero = false)
        {
            if (size <= 0 && emptyIfZero)
            {
                return "";
            }
            return SqliteDAO.Utility.CommonTool.GetFileSizeString(size, decimals);
        }

        /// <summary>
        /// Local time of seconds since 2001-01-01 UTC.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp2001(double timeStamp)
        {
            return Tools.ConvertHightToTime(timeStamp);
        }

        /// <summary>
        /// Local time of seconds since 1970-01-01 UTC.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp1970(double timeStamp)
        {
            return Tools.ConvertLowToTime(timeStamp);
        }

        public static string ConvertDateTimeToDateText(DateTime time)
        {
            return time.ToString("yyyy-MM-dd");
        }

        public static string ConvertDateTimeToDateDetailedText(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}

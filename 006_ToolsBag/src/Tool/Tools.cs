/*
 * Static helpers with no state beyond fixed epochs. They convert between DateTime and seconds
 * counted from 2001-01-01 UTC or 1970-01-01 UTC, and clean up text and file names. They also copy
 * and delete files on a best-effort basis, create per-application folders on demand, and read the
 * Windows registry and file signatures. Conversions to DateTime return local time, and the
 * "current" conversions use UtcNow, so their results do not depend on the time zone.
 */
namespace ToolsBag.Tool
{
    using System;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using Microsoft.Win32;
    using ToolsBag.RegisterInfo;

    /// <summary>
    /// 公共工具：苹果时间（2001-1-1起的秒数，"Hight"）、Unix时间（1970-1-1起的秒数，"Low"）
    /// 与DateTime之间的换算，文本和文件名的整理，程序的数据目录
    /// </summary>
    public class Tools
    {
        private static readonly DateTime appleEpoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 2001与1970两个起点相差的秒数
        /// </summary>
        private const long appleToUnixSeconds = 978307200;

        /// <summary>
        /// An input of 0 gives 2001-01-01 00:00 UTC shown in the local zone; fractional seconds are
        /// kept.
        /// </summary>
        public static DateTime ConvertHightToTime(double hightTime)
        {
            return appleEpoch.AddSeconds(hightTime).ToLocalTime();
        }

        /// <summary>
        /// mbdb uses this for record times; an input of 86400 gives 1970-01-02 00:00 UTC in local
        /// time.
        /// </summary>
        public static DateTime ConvertLowToTime(double lowTime)
        {
            return unixEpoch.AddSeconds(lowTime).ToLocalTime();
        }

        public static double ConvertCurrentToHightTime()
        {
            return (DateTime.UtcNow - appleEpoch).TotalSeconds;
        }

        public static double ConvertCurrentToLowTime()
        {
            return (DateTime.UtcNow - unixEpoch).TotalSeconds;
        }

        /// <summary>
        /// The (long) cast truncates toward zero before the offset is added, so 1.9 gives 978307201
        /// and -0.5 gives 978307200.
        /// </summary>
        public static long ConvertHightToLowTime(double hightTime)
        {
            return (long)hightTime + appleToUnixSeconds;
        }

        /// <summary>
        /// The fraction is kept, so 978307200.5 gives 0.5.
        /// </summary>
        public static double ConvertLowToHightTime(double lowTime)
        {
            return lowTime - appleToUnixSeconds;
        }

        /// <summary>
        /// DateTime换算为苹果时间
        /// </summary>
        public static double ConvertDateTimeToStamp(DateTime time)
        {
            // ToUniversalTime treats an Unspecified kind as local time, so a UTC value must carry
            // Kind Utc to avoid a zone shift.
            return (time.ToUniversalTime() - appleEpoch).TotalSeconds;
        }

        /// <summary>
        /// 去掉文本中的空字符和控制字符（保留换行和制表符）
        /// </summary>
        public static string CorrectFormat(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(text.Length);
            // char.IsControl covers U+0000 to U+001F and U+007F to U+009F, so "a\0b\r\n" gives
            // "ab\r\n".
            foreach (char c in text)
            {
                if (!char.IsControl(c) || c == '\r' || c == '\n' || c == '\t')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 去掉文本中的换行、空字符和控制字符，得到一行文本
        /// </summary>
        public static string CorrectTextFormat(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // Tabs and line breaks are removed as well, so "a\tb\nc" becomes "abc" with
                // nothing left between the parts.
                if (!char.IsControl(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 把Windows文件名中不允许的字符换成下划线
        /// </summary>
        public static string CorrectFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                // Characters below 32 and the nine reserved characters are replaced one for one,
                // so the length is kept. For example, "a:b?.txt" becomes "a_b_.txt".
                sb.Append(c < 32 || "\\/:*?\"<>|".IndexOf(c) >= 0 ? '_' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 短信附件的路径（~/Library/SMS/...或/var/mobile/Library/SMS/...）去掉设备上的前缀，
        /// 得到备份中MediaDomain下的相对路径
        /// </summary>
        public static string GetAttFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            // "~/Library/SMS/x.jpg" gives "Library/SMS/x.jpg". A path with neither prefix is
            // returned unchanged.
            if (fileName.StartsWith("~/"))
            {
                return fileName.Substring(2);
            }
            if (fileName.StartsWith("/var/mobile/"))
            {
                return fileName.Substring("/var/mobile/".Length);
            }
            return fileName;
        }

        public static bool TryCopyFile(string sourceFile, string destFile)
        {
            try
            {
                // Overwrites an existing destination; any failure, such as a missing source, gives
                // false.
                File.Copy(sourceFile, destFile, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 文件删除后或本来不存在时返回true
        /// </summary>
        public static bool TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// CreateDirectory also creates missing parents. Every folder getter below goes through
        /// here, so each call checks the disk.
        /// </summary>
        private static string CreateFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// 程序数据目录（%APPDATA%\程序名）
        /// </summary>
        public static string GetAPPDATAPath()
        {
            // The folder is named after the AppNameEnum member and sits under the roaming
            // application-data folder.
            return CreateFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppNameEnum.PhoneRescue.ToString()));
        }

        public static string GetRegisterFolderPath()
        {
            return CreateFolder(Path.Combine(GetAPPDATAPath(), "Reg"));
        }

        public static string GetErrorLogPath()
        {
            return CreateFolder(Path.Combine(GetAPPDATAPath(), "ErrorLog"));
        }

        public static string GetSystemiMobieTempPath()
        {
            // Uses the same folder name, but under the user's temporary folder.
            return CreateFolder(Path.Combine(Path.GetTempPath(), AppNameEnum.PhoneRescue.ToString()));
        }

        public static string GetStartupPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// 文件的数字签名者是否包含signerName；没有签名或读不出时返回false
        /// </summary>
        public static bool GetNameOfSigner(string filePath, string signerName)
        {
            try
            {
                // CreateFromSignedFile reads the certificate from the file's embedded signature
                // and throws when there is none. Contains is ordinal and case-sensitive, so "Corp"
                // does not match "CORP".
                X509Certificate cert = X509Certificate.CreateFromSignedFile(filePath);
                return cert.Subject.Contains(signerName);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 从注册表取得苹果驱动的iTunesMobileDevice.dll、AirTrafficHost.dll和iTunes.dll的路径
        /// </summary>
        public static void GetiTunesConnectDll(out string iTunesMobileDeviceDllPath, out string airTrafficHostDllPath, out string iTunesDllPath)
        {
            string sharedKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared";
            // GetValue returns null when the key is absent and the null default when the value is
            // absent, so both paths may be null. Exceptions here are not caught.
            iTunesMobileDeviceDllPath = (string)Registry.GetValue(sharedKey, "iTunesMobileDeviceDLL", null);
            airTrafficHostDllPath = (string)Registry.GetValue(sharedKey, "AirTrafficHostDLL", null);
            // Stays "" when no install folder is found.
            iTunesDllPath = "";
            string iTunesFolder = iTunesFolderPath(FolderType.ProgramFolder);
            if (!string.IsNullOrEmpty(iTunesFolder))
            {
                iTunesDllPath = Path.Combine(iTunesFolder, "iTunes.dll");
            }
        }

        /// <summary>
        /// iTunes的安装目录；没有安装或不是Windows时返回""
        /// </summary>
        public static string iTunesFolderPath(FolderType type)
        {
            try
            {
                // The value name is the enum member name. A missing key or value both end as "",
                // and any exception, such as on a non-Windows system, is caught.
                return (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Computer, Inc.\\iTunes", type.ToString(), "") ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}

/*
 * Picks a fixed browser-style user-agent string that names the running Windows NT version.
 * GetUserAgent looks up Environment.OSVersion as "major.minor" in winNTMap. The constants hold the
 * same version keys.
 */
namespace ToolsBag.GoogleTracing
{
    using System;
    using System.Collections.Generic;
    /*******************************************
     Windows版本：窗代号：版本号
     *Windows 2000：Windows NT 5.0
     *Windows XP： Windows NT 5.1
     *Windows 2003：Windows NT 5.2
     *Windows 7：Windows NT 6.1
     *Windows 8： Windows NT 6.2
     *windows 10： Windows NT 10.0
     ****************************************/

    /// <summary>
    /// 获取设备标识
    /// Windows NT系列Windows版本号
    /// </summary>
    public class UserAgent
    {
        /// <summary>
        /// Keys are "major.minor" strings, plus "Other" for versions below 5.0.
        /// </summary>
        private Dictionary<string, string> winNTMap = new Dictionary<string, string>()
        {
            {"Other", "Opera/9.80 (Windows NT 4.0)"},
            {"5.0", "Opera/9.80 (Windows NT 5.0)"},
            {"5.1", "Opera/9.80 (Windows NT 5.1)"},
            {"5.2", "Opera/9.80 (Windows NT 5.2)"},
            {"6.1", "Opera/9.80 (Windows NT 6.1)"},
            {"6.0", "Opera/9.80 (Windows NT 6.0)"},
            {"6.2", "Opera/9.80 (Windows NT 6.2)"},
            {"10.0", "Opera/9.80 (Windows NT 10.0)"}
        };

        private const string WindowsXP = "5.1";

        private const string Windows2003 = "5.2";

        private const string Windows7 = "6.1";

        private const string Windows8 = "6.2";

        private const string Windows10 = "10.0";

        private const string Windows2000 = "5.0";

        private const string WindowsVista = "6.0";

        /// <summary>
        /// 获取Windows版本用来代替userAgent
        /// </summary>
        /// <returns>Windows版本字符串</returns>
        public string GetUserAgent()
        {
            // Example: a reported version 6.1 gives key "6.1" and its entry. Any major version
            // below 5 uses the "Other" entry, and a version missing from the map, such as 6.3,
            // returns an empty string.
            string userAgent = "";
            OperatingSystem os = Environment.OSVersion;
            if (os.Version.Major < 5)
            {
                return winNTMap["Other"];
            }
            string versionString = os.Version.Major + "." + os.Version.Minor;
            if (winNTMap.ContainsKey(versionString))
            {
                return winNTMap[versionString];
            }
            return userAgent;
        }
    }
}

/*
 * Builds the web addresses the program opens from one root address.
 */
using System;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// 程序打开的网页地址：都在网站的根地址下，根地址由DATARECOVERY_WEB_URL设置
    /// </summary>
    public class URLManagerHelper
    {
        private static URLManagerHelper _instance;

        public static URLManagerHelper GetInstance()
        {
            if (_instance == null)
            {
                _instance = new URLManagerHelper();
            }
            return _instance;
        }

        /// <summary>
        /// Reads the environment variable on every call and falls back to the built-in root when it
        /// is unset. Paths are appended directly, so the root should end with a slash.
        /// </summary>
        public string GetBaseURL()
        {
            return Environment.GetEnvironmentVariable("DATARECOVERY_WEB_URL") ?? "https://www.shop.example/";
        }

        /// <summary>
        /// 非官方注册码提示里"去官网购买"的地址，带上注册码和来源（验证或注册）
        /// </summary>
        public string GetIllegalCodeURL1(string licenseCode, bool isVerify)
        {
            // The licence code is percent-escaped so that spaces or & cannot break the query, and
            // null gives an empty license. For example, "AB CD" with isVerify true gives the root
            // + buy/?license=AB%20CD&from=verify.
            return string.Format("{0}buy/?license={1}&from={2}", GetBaseURL(), Uri.EscapeDataString(licenseCode ?? ""), isVerify ? "verify" : "register");
        }
    }
}

/*
 * Keeps one process-wide holder of event-tracking fields. GetInstance lazily creates the single
 * instance, and its GUID client id stays fixed for that instance's lifetime. GetFixedParameters
 * builds the common query-string prefix from it.
 */
namespace ToolsBag.GoogleTracing
{
    using System;
    using ToolsBag.RegisterInfo;

    /// <summary>
    /// 每条统计消息都带的固定字段，以及当前页面（cd2）和操作类型（cd3）
    /// </summary>
    public class CommonFixedInfo
    {
        private static CommonFixedInfo _instance;

        /// <summary>
        /// 本次运行的客户端编号
        /// </summary>
        private readonly string clientId = Guid.NewGuid().ToString();

        public string SwitchCurrentPage = "";
        public string OperationTypeStr = "";
        public string tempSwitchPage = "";
        public string tempOperationStr = "";

        public static CommonFixedInfo GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CommonFixedInfo();
            }
            return _instance;
        }

        /// <summary>
        /// 协议版本、事件类型、客户端、系统和程序版本："v=1&amp;t=event&amp;cid=...&amp;ua=...&amp;an=...&amp;av=..."
        /// </summary>
        public string GetFixedParameters()
        {
            // The user agent and version are URL-escaped. The GUID needs no escaping, the app name
            // is the enum member's name, and a null version sends an empty av.
            return string.Format("v=1&t=event&cid={0}&ua={1}&an={2}&av={3}",
                clientId,
                Uri.EscapeDataString(new UserAgent().GetUserAgent()),
                AppNameEnum.PhoneRescue,
                Uri.EscapeDataString(SoftwareInfo.VersionNumber ?? ""));
        }
    }
}

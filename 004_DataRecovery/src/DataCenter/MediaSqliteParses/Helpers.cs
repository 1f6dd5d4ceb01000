using System;

namespace DataRecovery.DataCenter.MediaSqliteParses
{
    /// <summary>
    /// 媒体库的时间换算
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// 2001-01-01（UTC）以来的秒数换成本地时间
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp2001(uint timeStamp)
        {
            return ToolsBag.Tool.Tools.ConvertHightToTime(timeStamp);
        }
    }
}

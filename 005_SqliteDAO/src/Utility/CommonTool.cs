/*
 * Static helpers that turn raw values from backup data into readable forms. Seconds or
 * milliseconds counted from 2001, 1970 or 1904 become DateTime values, seconds become clock-style
 * strings and byte counts become B/KB/MB/GB text. Hex strings become bytes, UTF-8 text, doubles or
 * ints, and text can be stripped of control characters. ConvertHexToDouble and ConvertHexToInt go
 * through GetBytes and reverse the result, so their input is read as big-endian. Most converters
 * catch their own exceptions, log them through LogMessager and return a default (empty string,
 * empty array or zero) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolsBag.Tool;
using ToolsBag.SysLog;

namespace SqliteDAO.Utility
{
    public static class CommonTool
    {
        /// <summary>
        /// 2001-1-1 根据时间戳换算为动态桌面的时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeFromTimeStamp2001(uint timestamp)
        {
            // The epoch is built with an unspecified kind, which ToLocalTime treats as UTC, so the
            // result is shifted into the local time zone; for example, 86400 becomes 2001-01-02
            // 00:00 UTC shown in local time.
            DateTime startTime = new DateTime(2001, 1, 1, 0, 0, 0);
            return startTime.AddSeconds(timestamp).ToLocalTime();
        }

        /// <summary>
        /// Same as the uint overload, but fractional seconds are kept and negative values reach
        /// back before 2001.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp2001(double timestamp)
        {
            DateTime startTime = new DateTime(2001, 1, 1, 0, 0, 0);
            return startTime.AddSeconds(timestamp).ToLocalTime();
        }

        /// <summary>
        /// 1970-1-1 根据时间戳换算为动态桌面的时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeFromTimeStamp1970(double timestamp)
        {
            // Seconds since 1970-01-01 are treated as UTC and converted to local time.
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0);
            return startTime.AddSeconds(timestamp).ToLocalTime();
        }

        /// <summary>
        /// 根据时间戳换算为动态桌面的时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeFromTimeStamp(uint timestamp)
        {
            // Counts seconds from 1904-01-01 with no time-zone conversion, so the result keeps an
            // unspecified kind; GetTimeStampFromDate is its inverse.
            DateTime startTime = new DateTime(1904, 1, 1);
            return startTime.AddSeconds(timestamp);
        }

        /// <summary>
        /// 根据时间换算为时间戳
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static UInt32 GetTimeStampFromDate(DateTime date)
        {
            DateTime startTime = new DateTime(1904, 1, 1);
            // The tick difference is turned into seconds and the cast drops any fraction, so
            // 1904-01-01 00:01:30.7 gives 90.
            TimeSpan diffTime = new TimeSpan(date.Ticks - startTime.Ticks);
            UInt32 timeStamp = (uint)diffTime.TotalSeconds;
            return timeStamp;
        }


        /// <summary>
        /// 根据时间戳换算为动态桌面的时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime TempGetDateTimeFromTimeStamp1970(double timestamp)
        {
            // The epoch is made local before the milliseconds are added, so the final ToLocalTime
            // sees a Local value and leaves it unchanged; the zone shift happens only once.
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime();
            return startTime.AddMilliseconds(timestamp).ToLocalTime();
        }

        /// <summary>
        /// 将秒数切换成时分秒的字符串形式
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static string GetTimeString(long seconds)
        {
            // Splits the total into hours, minutes and seconds: 3725 gives 62 minutes, which
            // becomes 1 hour and 2 minutes, leaving 5 seconds and the text "01:02:05".
            int mins = (int)(seconds / 60);
            int hours = mins / 60;
            mins -= hours * 60;
            seconds = seconds - mins * 60 - hours * 3600;

            string ret = "";
            // Hours appear only when non-zero, and 100 or more hours print in full; the colon in
            // the "00:" format is copied literally.
            if (hours != 0)
            {
                ret += hours.ToString("00:");
            }

            if (mins != 0)
            {
                ret += mins.ToString("00:");
            }
            // Minutes are always shown, so 5 seconds becomes "00:05" and 3605 becomes "01:00:05".
            if (mins == 0)
            {
                ret += "00:";
            }
            ret += seconds.ToString("00");
            return ret;
        }

        /// <summary>
        /// Formats seconds since 2001 (taken as UTC) as local "yyyy-MM-dd HH:mm:ss". A value
        /// outside the DateTime range makes AddSeconds throw, which is logged and yields an empty
        /// string.
        /// </summary>
        public static string ConvertDecimalDateTimeToString(double date)
        {
            string resStr = "";
            try
            {
                DateTime startTime = new DateTime(2001, 1, 1, 0, 0, 0);//苹果时间是从2001 1 1 开始的
                DateTime convTime = startTime.AddSeconds(date).ToLocalTime();
                resStr = convTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception exp)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exp.StackTrace, exp.Message), LogMessager.LogMessageType.Error);
            }
            return resStr;
        }


        /// <summary>
        /// 把传进来的16进制字符串转换成二进制
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static byte[] ConvertHexToByte(string text)
        {

            List<byte> bytes = new List<byte>();
            try
            {
                // Reads two characters per byte, so "4142" gives {0x41, 0x42}. An odd length, a
                // non-hex pair or a null string throws inside the try, and the bytes parsed before
                // that are still returned.
                for (int i = 0; i < text.Length; i += 2)
                {
                    var b = (byte)Convert.ToInt32(text[i].ToString() + text[i + 1].ToString(), 16);
                    bytes.Add(b);
                }
            }
            catch (Exception exp)
            {
                LogMessager.WriteInfo("ConvertHexToText Exception:" + exp.Message + "\r\n StackTrace:" + exp.StackTrace);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// 将传进来的十六进制数据转换成文本
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ConvertHexToText(string text)
        {
            string tempText = "";
            List<byte> bytes = new List<byte>();
            try
            {
                // Uses the same pair parsing as ConvertHexToByte, but decoding runs only after
                // every pair has parsed, so any bad pair makes the whole result empty;
                // "48656C6C6F" decodes to "Hello".
                for (int i = 0; i < text.Length; i += 2)
                {
                    var b = (byte)Convert.ToInt32(text[i].ToString() + text[i + 1].ToString(), 16);
                    bytes.Add(b);
                }

                tempText = System.Text.Encoding.UTF8.GetString(bytes.ToArray());
            }
            catch (Exception exp)
            {
                LogMessager.WriteInfo("ConvertHexToText Exception:" + exp.Message + "\r\n StackTrace:" + exp.StackTrace);
            }

            bytes.Clear();
            bytes = null;

            return tempText;
        }
        /// <summary>
        /// 将传进来的十六进制数据转换成Double
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static double ConvertHexToDouble(string text)
        {
            double tempText = 0;
            try
            {
                var tt = GetBytes(text);
                // The reversal reads big-endian hex correctly where BitConverter uses
                // little-endian order, so "3FF0000000000000" becomes 1.0. Fewer than 8 bytes
                // throws and returns 0; with more than 8, only the last 8 input bytes are used.
                Array.Reverse(tt);
                tempText = BitConverter.ToDouble(tt, 0);

            }
            catch (Exception exp)
            {
                LogMessager.WriteInfo("ConvertHexToText Exception:" + exp.Message + "\r\n StackTrace:" + exp.StackTrace + "Text:" + text);
            }
            return tempText;
        }

        /// <summary>
        /// 将传进来的十六进制数据转换成Int
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static int ConvertHexToInt(string text)
        {
            int tempInt = 0;
            try
            {
                var tt = GetBytes(text);
                // As with doubles, the hex is read big-endian, so "0000000A" gives 10; fewer than
                // 4 bytes yields 0 after logging.
                Array.Reverse(tt);
                tempInt = BitConverter.ToInt32(tt, 0);
            }
            catch (Exception exp)
            {
                LogMessager.WriteInfo("ConvertHexToText Exception:" + exp.Message + "\r\n StackTrace:" + exp.StackTrace);
            }
            return tempInt;
        }

        /// <summary>
        /// Builds a custom format string so that a value ToString writes in exponent form prints in
        /// plain digits. For 1.5E-05 the mantissa "1.5" has one fractional digit and the exponent
        /// is -5, so six zeros follow "0." and the output is "0.000015". Positive exponents get
        /// "#." plus one zero for each mantissa digit beyond the exponent, or "#.0". Any parse
        /// failure returns an empty string.
        /// </summary>
        private static string doubleFormat(double doubleValue)
        {
            try
            {
                string doubleStr = doubleValue.ToString();
                int eIndex = doubleStr.ToUpper().IndexOf("E");
                string retStr = "";
                if (eIndex == -1)
                    return doubleStr;

                string floatStr = doubleStr.Substring(0, eIndex);
                string exponent = doubleStr.Substring(eIndex + 1);

                if (exponent.StartsWith("+"))
                {
                    exponent = exponent.Substring(1);
                }
                int exponentValue = int.Parse(exponent);


                if (exponentValue > 0)
                {
                    if (floatStr.Length - 2 - exponentValue > 0)
                    {
                        retStr = "#.";
                        for (int i = 0; i < floatStr.Length - 2 - exponentValue; ++i)
                        {
                            retStr += 0.ToString();
                        }
                    }
                    else
                    {
                        retStr = "#.0";
                    }
                }
                else if (exponentValue < 0)
                {
                    retStr = "0.";
                    for (int i = 0; i < floatStr.Substring(floatStr.IndexOf(".") + 1).Length - exponentValue; ++i)
                    {
                        retStr += 0.ToString();
                    }
                }
                else
                {
                    retStr = "#.0";
                }

                if (retStr.Length == 2)
                {
                    retStr += 0.ToString();
                }
                return doubleValue.ToString(retStr);
            }
            catch (Exception)
            {

            }

            return "";
        }

        /// <summary>
        /// 将十六进制的字符串转换为byte数组
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] GetBytes(string hexString)
        {

            // An odd-length string loses its last character, so "ABC" gives {0xAB}. A null string
            // or a non-hex pair throws to the caller, because this method has no catch.
            if (hexString.Length % 2 != 0)
            {
                hexString = hexString.Substring(0, hexString.Length - 1);
            }


            byte[] returnBytes = new byte[hexString.Length / 2];
            string hex;
            int j = 0;
            for (int i = 0; i < returnBytes.Length; i++)
            {
                hex = new string(new char[] { hexString[j], hexString[j + 1] });
                returnBytes[i] = HexToByte(hex);
                j = j + 2;
            }
            return returnBytes;
        }

        /// <summary>
        /// 字符转字节
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        private static byte HexToByte(string hex)
        {
            // HexNumber parsing accepts both upper- and lower-case digits.
            return Byte.Parse(hex
                   , System.Globalization.NumberStyles.HexNumber);
        }

        public static string GetFileSizeString(long fileSizeBytes, int decimalPoints)
        {
            // Always keeps zero sizes, so 0 bytes prints "0 B".
            return ConvertFileSize(fileSizeBytes, decimalPoints, false);
        }

        private static string ConvertFileSize(long fileSizeBytes, int decimalPoints, bool RemoveZero)
        {
            // Below 1024 bytes the size prints in bytes. Above 1024 MB it prints as GB with one
            // decimal (banker's rounding, decimalPoints ignored); above 1024 KB it prints as MB,
            // otherwise as KB, both rounded to decimalPoints. For example, 1536 bytes with 2
            // decimal points is "1.5 KB", and exactly 1048576 bytes is "1024 KB" because the
            // checks are strict.
            double FileSize_MB = ((double)fileSizeBytes / 1024 / 1024);
            double FileSize_KB = ((double)fileSizeBytes / 1024);

            if (fileSizeBytes < 1024)
            {

                // With RemoveZero, a zero or negative byte count gives an empty string instead of
                // a byte figure.
                if (RemoveZero)
                {
                    if (fileSizeBytes > 0)
                    {
                        return fileSizeBytes.ToString() + " B";
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    if (RemoveZero)
                    {
                        if (fileSizeBytes > 0)
                        {
                            return fileSizeBytes.ToString() + " B";
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        return fileSizeBytes.ToString() + " B";
                    }
                }
            }
            else
            {
                if (FileSize_MB > 1024)
                {
                    double FileSize_GB = ((double)fileSizeBytes / 1024 / 1024 / 1024);
                    if (RemoveZero)
                    {
                        if (FileSize_GB > 0)
                            return Math.Round(FileSize_GB, 1, MidpointRounding.ToEven) + " GB";
                        else
                            return "";
                    }
                    else
                    {
                        return Math.Round(FileSize_GB, 1, MidpointRounding.ToEven) + " GB";
                    }
                }
                else
                {
                    if (FileSize_KB > 1024)
                    {
                        if (RemoveZero)
                        {
                            if (FileSize_MB > 0)
                                return Math.Round(FileSize_MB, decimalPoints, MidpointRounding.AwayFromZero) + " MB";
                            else
                                return "";
                        }
                        else
                        {
                            return Math.Round(FileSize_MB, decimalPoints, MidpointRounding.AwayFromZero) + " MB";
                        }
                    }
                    else
                    {
                        if (RemoveZero)
                        {
                            if (FileSize_KB > 0)
                                return Math.Round(FileSize_KB, decimalPoints, MidpointRounding.AwayFromZero) + " KB";
                            else
                                return "";
                        }
                        else
                        {
                            return Math.Round(FileSize_KB, decimalPoints, MidpointRounding.AwayFromZero) + " KB";
                        }
                    }
                }
            }

        }

        public static object FilterTextContent(object content)
        {
            // Null passes through. Anything else becomes its ToString text with NUL, tab,
            // backspace, CR, LF and vertical-tab characters removed, so the returned object is
            // then a string.
            if (content == null)
                return content;
            content = content.ToString().Replace("\0", "");
            content = content.ToString().Replace("\t", "");
            content = content.ToString().Replace("\b", "");
            content = content.ToString().Replace("\r", "");
            content = content.ToString().Replace("\n", "");
            content = content.ToString().Replace("\v", "");
            return content;
        }
    }
}

/*
 * Formats durations for binding. Without a parameter, whole seconds are shown as a clock string.
 * With a parameter containing "voice", a call-log record length is formatted instead. Convert
 * picks the path from the parameter first and then from the value's runtime type, using
 * GetTimeString for counts and FormatTime for call lengths.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace DataRecovery.Converts
{
    public class TimeConvert
        : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                string result = "";
                // Any non-empty parameter skips the type checks, so a parameter without "voice"
                // yields an empty string.
                if (parameter != null && !string.IsNullOrEmpty(parameter.ToString()))
                {
                    if (parameter.ToString().Contains("voice"))
                    {
                        result = FormatTime(value);
                    }
                }
                else if (value is uint)
                {
                    // Any value that is neither uint nor long also falls through to the empty
                    // result.
                    result = GetTimeString(uint.Parse(value.ToString()));
                }
                else if (value is long)
                {
                    result = GetTimeString((long)value);
                }
                return result;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Number of seconds into hours, minutes and seconds
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static string GetTimeString(long seconds)
        {
            // Example: 3725 seconds gives 62 minutes and 1 hour. Minutes then become 2, and the
            // remaining seconds become 3725 − 120 − 3600 = 5.
            int minutes = (int)(seconds / 60);	// minutes
            int hours = (minutes / 60);
            minutes = minutes - (hours * 60);
            seconds = seconds - (minutes * 60);
            seconds = seconds - (hours * 3600);

            string result = "";
            if (hours != 0)
            {
                // The colon in "00:" is copied literally, so hours print as "01:". The hour part
                // is left out entirely when it is zero, so 65 seconds gives "01:05".
                result += hours.ToString("00:");
            }
            if (minutes != 0)
            {
                result += minutes.ToString("00:");
            }
            // Zero minutes still print "00:", so 5 seconds gives "00:05".
            if (minutes == 0)
            {
                result += "00:";
            }
            result += seconds.ToString("00");
            return result;
        }

        /// <summary>
        /// Format RecordLength Time from Database call log table.
        /// </summary>
        /// <param name="RecordLength">Original RecordLength value from call log table.</param>
        /// <returns></returns>
        public string FormatTime(object RecordLength)
        {
            if (RecordLength != DBNull.Value)
            {
                // The unboxing cast requires the boxed value to be a double.
                double length = (double)RecordLength;
                if (length == -1)
                {
                    return "0:00";
                }
                // Values under 10 are floored and padded with a zero, so 7.8 gives "0:07". Values
                // from 10 to under 60 print without padding, so 42.5 gives "0:42".
                if (length < 10)
                {
                    return string.Format("0:0{0}", Math.Floor(length));
                }
                if (length > 9 && length < 60)
                {
                    return string.Format("0:{0}", Math.Floor(length));
                }
                // Values of 60 and above switch to decimal minutes rounded to two places, so 90
                // gives "1.5" in the current culture's format.
                return Math.Round(length / 60, 2).ToString();
            }
            return "0:00";
        }
    }
}

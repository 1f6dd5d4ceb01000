/*
 * Converts between plists, parsed and written by Claunia.PropertyList, and plain .NET values. The
 * readPlist overloads parse a path, a byte array or a stream and hand the root to ToObject, which
 * recurses into containers. writeXml and writeBinary go the other way through ToNSObject. Read
 * failures are logged and return null, while write errors reach the caller.
 */
namespace ToolsBag.Plist
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using Claunia.PropertyList;
    using ToolsBag.SysLog;

    /// <summary>
    /// plist的格式
    /// </summary>
    public enum plistType
    {
        Auto,
        Binary,
        Xml
    }

    /// <summary>
    /// plist读写（二进制和xml）：字典为Dictionary&lt;string,object&gt;，数组为List&lt;object&gt;，
    /// data为byte[]，日期为DateTime，整数为long；归档里的UID读成{"CF$UID": long}，写回时还原
    /// </summary>
    public static class PListReadWrite
    {
        public static object readPlist(string path)
        {
            try
            {
                return ToObject(PropertyListParser.Parse(path));
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read plist exception:" + path + " " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// This is an extension on byte[]. Null or empty data returns null before the parser runs,
        /// without logging.
        /// </summary>
        public static object readPlist(this byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            try
            {
                return ToObject(PropertyListParser.Parse(data));
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read plist data exception:" + ex.Message);
                return null;
            }
        }

        public static object readPlist(Stream stream, plistType type)
        {
            try
            {
                return ToObject(PropertyListParser.Parse(stream));
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read plist stream exception:" + ex.Message);
                return null;
            }
        }

        public static string writeXml(this object value)
        {
            // Passing isXml as true keeps {"CF$UID": n} dictionaries as ordinary dictionaries in
            // the XML.
            return ToNSObject(value, true).ToXmlPropertyList();
        }

        public static void writeBinary(object value, string path)
        {
            // Binary output turns those single-key dictionaries back into UID objects, and the
            // target file is overwritten.
            File.WriteAllBytes(path, BinaryPropertyListWriter.WriteToArray(ToNSObject(value, false)));
        }

        /// <summary>
        /// Recurses depth-first. Unrecognised node kinds become null, which then sits as a null
        /// entry in the enclosing dictionary or list.
        /// </summary>
        private static object ToObject(NSObject obj)
        {
            if (obj is NSDictionary)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                foreach (KeyValuePair<string, NSObject> pair in (NSDictionary)obj)
                {
                    dict[pair.Key] = ToObject(pair.Value);
                }
                return dict;
            }
            if (obj is NSArray)
            {
                List<object> list = new List<object>();
                foreach (NSObject item in (NSArray)obj)
                {
                    list.Add(ToObject(item));
                }
                return list;
            }
            // Sets become lists in the order AllObjects returns, and writing them back produces an
            // array.
            if (obj is NSSet)
            {
                List<object> list = new List<object>();
                foreach (NSObject item in ((NSSet)obj).AllObjects())
                {
                    list.Add(ToObject(item));
                }
                return list;
            }
            if (obj is NSNumber)
            {
                NSNumber number = (NSNumber)obj;
                // The boolean test comes first so true and false do not come out as 1 and 0.
                // Integers become long and everything else becomes double, so 3 gives 3L and 2.5
                // gives 2.5.
                if (number.isBoolean())
                {
                    return number.ToBool();
                }
                if (number.isInteger())
                {
                    return number.ToLong();
                }
                return number.ToDouble();
            }
            if (obj is NSString)
            {
                return ((NSString)obj).Content;
            }
            if (obj is NSDate)
            {
                return ((NSDate)obj).Date.ToLocalTime();
            }
            if (obj is NSData)
            {
                return ((NSData)obj).Bytes;
            }
            if (obj is UID)
            {
                // A UID becomes a one-entry dictionary, so it survives as plain data; ToNSObject
                // reverses this for binary output.
                Dictionary<string, object> uid = new Dictionary<string, object>();
                uid.Add("CF$UID", (long)((UID)obj).ToUInt64());
                return uid;
            }
            return null;
        }

        /// <summary>
        /// xml中UID按苹果的写法保留为{"CF$UID": n}字典，二进制中写成UID
        /// </summary>
        private static NSObject ToNSObject(object value, bool isXml)
        {
            // A null value is written as an empty string. Null list items also become "", but
            // dictionary entries with null values are skipped further down.
            if (value == null)
            {
                return new NSString("");
            }
            if (value is NSObject)
            {
                return (NSObject)value;
            }
            // These checks must come first. string and byte[] are IEnumerable, and bool and
            // DateTime are IConvertible. Otherwise a string would become an array of one-character
            // strings and true would become 1.
            if (value is string)
            {
                return new NSString((string)value);
            }
            if (value is byte[])
            {
                return new NSData((byte[])value);
            }
            if (value is bool)
            {
                return new NSNumber((bool)value);
            }
            if (value is DateTime)
            {
                return new NSDate((DateTime)value);
            }
            // Floating types are caught before the integer branch, where Convert.ToInt64(2.5)
            // would round to 2.
            if (value is float || value is double || value is decimal)
            {
                return new NSNumber(Convert.ToDouble(value));
            }
            // Other convertible values, such as any integer width or an enum, become long. A ulong
            // above long.MaxValue throws OverflowException. char is excluded and falls through to
            // the final ToString.
            if (value is IConvertible && !(value is char))
            {
                return new NSNumber(Convert.ToInt64(value));
            }
            if (value is IDictionary)
            {
                IDictionary source = (IDictionary)value;
                // This applies only to binary output and only when "CF$UID" is the sole key; its
                // value must convert to ulong.
                if (!isXml && source.Count == 1 && source.Contains("CF$UID"))
                {
                    return new UID(Convert.ToUInt64(source["CF$UID"]));
                }
                NSDictionary dict = new NSDictionary();
                foreach (DictionaryEntry entry in source)
                {
                    if (entry.Value != null)
                    {
                        // Keys are stringified with ToString.
                        dict.Add(entry.Key.ToString(), ToNSObject(entry.Value, isXml));
                    }
                }
                return dict;
            }
            // This check comes after IDictionary because dictionaries are enumerable too; any
            // other sequence becomes an NSArray.
            if (value is IEnumerable)
            {
                List<NSObject> items = new List<NSObject>();
                foreach (object item in (IEnumerable)value)
                {
                    items.Add(ToNSObject(item, isXml));
                }
                return new NSArray(items.ToArray());
            }
            return new NSString(value.ToString());
        }
    }
}

/*
 * Wraps DataContractJsonSerializer: Parse reads UTF-8 JSON into a T, and Stringify writes an
 * object, using its runtime type, out as a UTF-8 JSON string.
 */
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO;

namespace SqliteDAO.Utility
{
    /// <summary>
    /// 一个简单的Json序列化和反序列化的工具类
    /// </summary>
    public class JsonSerializer
    {
        /// <summary>
        /// 泛型方法，反序列化一个Json字符串
        /// </summary>
        /// <typeparam name="T">序列化类的类型</typeparam>
        /// <param name="jsonString">Json字符串流</param>
        /// <returns>指定类型的对象</returns>
        public static T Parse<T>(string jsonString)
        {
            // Any failure, including null input or JSON that does not fit T, returns default(T),
            // such as null or 0, with nothing logged.
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                {
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
                }
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// 序列化类，Json序列化
        /// </summary>
        /// <param name="jsonObject">要序列化的Json对象</param>
        /// <returns>序列化得到的Json字符串</returns>
        public static string Stringify(object jsonObject)
        {
            // Exceptions are not caught here, and a null object throws from GetType.
            using (MemoryStream ms = new MemoryStream())
            {
                new DataContractJsonSerializer(jsonObject.GetType()).WriteObject(ms, jsonObject);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}

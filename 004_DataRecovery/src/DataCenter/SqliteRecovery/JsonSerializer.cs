/*
 * Converts between JSON text and objects with DataContractJsonSerializer, using UTF-8 in both
 * directions. Parsing never throws to the caller.
 */
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO;

namespace DataRecovery.DataCenter.SqliteRecovery
{
    public class JsonSerializer
    {
        //把Json文本解析成对象
        public static T Parse<T>(string jsonString)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                {
                    DataContractJsonSerializer s = new DataContractJsonSerializer(typeof(T));
                    return (T)s.ReadObject(ms);
                }
            }
            catch
            {
                // Any exception lands here, such as malformed JSON or a null input string. The
                // caller then gets null for reference types or the zero value for value types.
                return default(T);
            }
        }
        //生成Json文本
        public static string Stringify(object jsonObject)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The object's runtime type drives serialization, not its declared type.
                DataContractJsonSerializer s = new DataContractJsonSerializer(jsonObject.GetType());
                s.WriteObject(ms, jsonObject);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}

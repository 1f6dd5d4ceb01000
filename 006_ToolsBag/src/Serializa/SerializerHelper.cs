/*
 * Thin wrappers over System.Text.Json with default options. Malformed JSON throws JsonException,
 * and the JSON literal null deserializes to default(T).
 */
namespace ToolsBag.Serializa
{
    using System.Text.Json;

    /// <summary>
    /// JSON序列化：属性名原样对应JSON的字段名
    /// </summary>
    public static class SerializerHelper
    {
        public static string SerializerObject(object value)
        {
            return JsonSerializer.Serialize(value);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json);
        }
    }
}

/*
 * Stores a T as JSON text in a file, overwriting it, and reads it back. IO and JSON exceptions
 * reach the caller.
 */
namespace ToolsBag.Tool
{
    using System.IO;
    using System.Text.Json;

    /// <summary>
    /// 对象存到文件和从文件读出（JSON格式）
    /// </summary>
    public class BinarySerialize<T>
    {
        public void Serialize(T obj, string path)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(obj));
        }

        public T DeSerialize(string path)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path));
        }
    }
}

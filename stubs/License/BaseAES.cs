// Stand-in for the codec of the stored registration key. Its key is not part of this source
// tree, so nothing decrypts: DecryptData answers "" and the stored key counts as no key.
namespace ToolsBag.RegisterInfo.AESManager
{
    public class BaseAES
    {
        public static string DecryptData(string data)
        {
            return "";
        }
    }
}

// Stand-in for the licence key verifier. The real algorithm is not part of this source tree,
// so every key is refused: VerifyKey always answers with an invalid KeyState.
namespace ToolsBag.RegisterInfo
{
    public class ActivateKey
    {
        public KeyState VerifyKey(char product, char edition, string key)
        {
            return new KeyState { Valid = false };
        }
    }
}

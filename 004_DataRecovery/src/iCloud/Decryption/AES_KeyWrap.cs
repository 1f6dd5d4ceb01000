using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace DataRecovery.iCloud.Decryption
{
    /// <summary>
    /// AES key unwrap (RFC 3394), over BouncyCastle.
    /// </summary>
    public static class AES_KeyWrap
    {
        /// <summary>
        /// Null when the key doesn't unwrap (a wrong key-encryption key).
        /// </summary>
        public static byte[] UnwrapKey(byte[] kek, byte[] wrapped)
        {
            AesWrapEngine engine = new AesWrapEngine();
            engine.Init(false, new KeyParameter(kek));
            try
            {
                return engine.Unwrap(wrapped, 0, wrapped.Length);
            }
            catch (InvalidCipherTextException)
            {
                return null;
            }
        }
    }
}

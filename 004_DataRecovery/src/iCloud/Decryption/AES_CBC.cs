/*
 * AES-CBC helpers built on the .NET managed ciphers. An instance keeps one AesManaged with a fixed
 * key and IV for whole-buffer encrypt and decrypt with PKCS7 padding. The static methods build a
 * 256-bit Rijndael cipher per call, cut the input down to a whole number of 16-byte blocks first,
 * and fall back to the shared ZERO_IV when no IV is given. AESDecryptCBC can also pass its output
 * through RemovePadding, which strips trailing pad bytes only when they form a consistent pad
 * shorter than one block.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace DataRecovery.iCloud.Decryption
{
    public class AES_CBC
    {
        /// <summary>
        /// Sixteen zero bytes used as the IV when none is supplied, for example by Keybag for
        /// device-key decryption.
        /// </summary>
        public static byte[] ZERO_IV = new byte[16];
        AesManaged aes_global;

        /// <summary>
        /// Key and IV must match the key size and the 16-byte block, or the AesManaged setters
        /// reject them.
        /// </summary>
        public AES_CBC(byte[] key, byte[] iv, int keySize = 256)
        {
            aes_global = new AesManaged();
            aes_global.BlockSize = 128;
            aes_global.KeySize = keySize;
            aes_global.FeedbackSize = 128;
            aes_global.Key = key;
            aes_global.IV = iv;
        }

        /// <summary>
        /// Feeds all of data through a PKCS7 CBC decryptor and returns what the stream produced
        /// once it was closed.
        /// </summary>
        public byte[] DecryptCBC(byte[] data, int length)
        {
            byte[] decryptedMessage = null;
            aes_global.Mode = CipherMode.CBC;
            aes_global.Padding = PaddingMode.PKCS7;
            var decryptor = aes_global.CreateDecryptor();
            using (MemoryStream ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                decryptedMessage = ms.ToArray();
            }
            return decryptedMessage;
        }

        public byte[] EncryptCBC(byte[] data, int length)
        {
            byte[] encryptedMessage = null;
            aes_global.Mode = CipherMode.CBC;
            aes_global.Padding = PaddingMode.PKCS7;
            var encryptor = aes_global.CreateEncryptor(aes_global.Key, aes_global.IV);
            using (MemoryStream ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                encryptedMessage = ms.ToArray();
            }
            return encryptedMessage;
        }

        /// <summary>
        /// Input that is not a multiple of 16 is cut down first; for example, 37 bytes become 32
        /// and the last 5 are dropped.
        /// </summary>
        public static byte[] AESDecryptCBC(byte[] data, byte[] key, byte[] iv, bool padding)
        {
            long rem = data.Length;
            if (rem % 16 != 0)
            {
                rem = (rem / 16) * 16;
                byte[] newdata = new byte[rem];
                System.Array.Copy(data, 0, newdata, 0, rem);
                data = newdata;
            }

            byte[] decryptedBytes = null;
            RijndaelManaged rj = new RijndaelManaged();
            rj.KeySize = 256;
            rj.BlockSize = 128;
            rj.FeedbackSize = 128;
            rj.Key = key;
            if (iv != null) rj.IV = iv;
            else rj.IV = ZERO_IV;
            rj.Mode = CipherMode.CBC;
            // With PKCS7 set here, the stream itself checks and removes padding on the final
            // block; the padding flag adds RemovePadding on top of that.
            rj.Padding = PaddingMode.PKCS7;
            var decryptor = rj.CreateDecryptor();
            using (MemoryStream ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                decryptedBytes = ms.ToArray();
            }

            if(padding)
            {
                decryptedBytes = RemovePadding(16, decryptedBytes);
            }

            return decryptedBytes;
        }

        /// <summary>
        /// Plaintext is also truncated to whole blocks before PKCS7 encryption; for example, 20
        /// bytes become 16, and PKCS7 then adds a full pad block for 32 bytes of output.
        /// </summary>
        public static byte[] AESEncryptCBC(byte[] data, byte[] key, byte[] iv, bool padding)
        {
            long rem = data.Length;
            if (rem %16 != 0)
            {
                rem = (rem / 16) * 16;
                byte[] newdata = new byte[rem];
                System.Array.Copy(data, 0, newdata, 0, rem);
                data = newdata;
            }

            byte[] encryptedBytes = null;
            RijndaelManaged rj = new RijndaelManaged();
            rj.KeySize = 256;
            rj.BlockSize = 128;
            rj.FeedbackSize = 128;
            rj.Key = key;
            if (iv != null) rj.IV = iv;
            else rj.IV = ZERO_IV;
            rj.Mode = CipherMode.CBC;
            rj.Padding = PaddingMode.PKCS7;
            var encryptor = rj.CreateEncryptor(rj.Key, rj.IV);
            using (MemoryStream ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                encryptedBytes = ms.ToArray();
            }
            return encryptedBytes;
        }

        /// <summary>
        /// Reads the last byte as the pad length n and strips n bytes only if n is no larger than
        /// the data, n is less than blocksize and the last n bytes all equal n. Example: a 32-byte
        /// buffer ending 03 03 03 returns 29 bytes. When the last byte is 16 or the bytes disagree,
        /// the input is returned unchanged.
        /// </summary>
        static byte[] RemovePadding(int blocksize, byte[] data)
        {
            byte[] output = null;
            if (data != null && data.Length > 0 && data[data.Length - 1] <= data.Length)
            {
                byte lastbyte = data[data.Length - 1];
                int removebyte = (int)lastbyte;

                byte[] paddingbyte = new byte[removebyte];

                System.Array.Copy(data, data.Length - removebyte, paddingbyte, 0, removebyte);

                byte[] checkbyte = new byte[removebyte];
                for (int index = 0; index < removebyte; index++)
                {
                    checkbyte[index] = lastbyte;
                }

                if (removebyte < blocksize && AES_CBC.CompareBytes(paddingbyte, checkbyte))
                {
                    output = new byte[data.Length - removebyte];
                    System.Array.Copy(data, output, output.Length);
                }
                else
                {
                    output = data;
                }
            }
            else
            {
                output = data;
            }
            return output;
        }

        /// <summary>
        /// Byte-by-byte equality: arrays of different lengths are unequal, and otherwise every
        /// position must match.
        /// </summary>
        static bool CompareBytes(byte[] b1, byte[] b2)
        {
            if (b1.Length != b2.Length)
                return false;

            if (b1 == null || b2 == null)
                return false;

            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                    return false;
            }
            return true;
        }
    }
}

/*
 * AES-CFB helpers. An instance wraps an AesCryptoServiceProvider set for CFB with 8-bit feedback,
 * a 128-bit key, no padding and the key reused as the IV. The static AESDecryptCFB does full-block
 * CFB by hand: it encrypts the IV to get the first keystream block, XORs each 16-byte ciphertext
 * block with it, and then encrypts that ciphertext block to get the next keystream. A shorter
 * final block is XORed with only the first bytes of the keystream. AESEncrypt provides the
 * single-block encryption this chain needs.
 */
using System;
using System.Linq;

using System.Security.Cryptography;
using System.IO;

namespace DataRecovery.iCloud.Decryption
{
    public class AES_CFB
    {
        AesCryptoServiceProvider aes_global;
        /// <summary>
        /// The key must be 16 bytes to suit KeySize 128, and it is also assigned as the IV.
        /// </summary>
        public AES_CFB(byte[] key)
        {
            aes_global = new AesCryptoServiceProvider();
            aes_global.BlockSize = 128;
            aes_global.KeySize = 128;
            aes_global.FeedbackSize = 8;
            aes_global.Key = key;
            aes_global.IV = key;
        }

        /// <summary>
        /// Whole-buffer CFB-8 decryption; with no padding, the output has the same length as the
        /// input.
        /// </summary>
        public byte[] DecryptCFB(byte[] data, int length)
        {
            byte[] decryptedMessage = null;
            aes_global.Mode = CipherMode.CFB;
            aes_global.Padding = PaddingMode.None;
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

        public byte[] EncryptCFB(byte[] data, int length)
        {
            byte[] encryptedMessage = null;
            aes_global.Mode = CipherMode.CFB;
            aes_global.Padding = PaddingMode.None;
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

        public static byte[] Default_IV = new byte[16];

        /// <summary>
        /// Example: 40 bytes of ciphertext give three blocks of 16, 16 and 8 bytes, and the output
        /// is also 40 bytes.
        /// </summary>
        public static byte[] AESDecryptCFB(byte[] data, byte[] key, byte[] iv)
        {
            byte[] decryptedBytes;
            byte[] blockdata = AES_CFB.AESEncrypt(iv, key);
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    int blocks = (int)Math.Ceiling(data.Length / 16.0);
                    // The plaintext buffer is reused for every block, so a short final block
                    // copies only its first new_len bytes into totalwrite.
                    byte[] plaintext = new byte[16];
                    for (int i = 0; i < blocks; i++)
                    {
                        int new_len = (data.Length - i * 16) >= 16 ? 16 : (data.Length - i * 16);
                        byte[] cipherblock = new byte[new_len];
                        System.Array.Copy(data, i * 16, cipherblock, 0, new_len); ;
                        for (int index = 0; index < new_len; index++)
                        {
                            plaintext[index] = (byte)(cipherblock[index] ^ blockdata[index]);
                        }
                        if (new_len == 16)
                        {
                            bw.Write(plaintext);
                        }
                        else
                        {
                            byte[] totalwrite = new byte[new_len];
                            System.Array.Copy(plaintext, 0, totalwrite, 0, new_len);
                            bw.Write(totalwrite);
                        }
                        bw.Flush();
                        // Only a full ciphertext block feeds the next keystream; a short block is
                        // always the last.
                        if (new_len == 16)
                        {
                            blockdata = AES_CFB.AESEncrypt(cipherblock, key);
                        }
                    }
                }
                decryptedBytes = ms.ToArray();
            }
            return decryptedBytes;
        }

        /// <summary>
        /// Encrypts one 16-byte block. RijndaelManaged defaults to CBC with PKCS7, so with a zero
        /// IV the first output block is the raw AES encryption of the input, and the added pad
        /// block is dropped. Input that produces 16 bytes or less, such as an empty array, returns
        /// null.
        /// </summary>
        public static byte[] AESEncrypt(byte[] plainbytes, byte[] key)
        {
            byte[] output = null;
            RijndaelManaged cipher = new RijndaelManaged();
            cipher.Key = key;
            cipher.IV = Default_IV;
            byte[] encrypted = null;

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, cipher.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(plainbytes, 0, plainbytes.Length);
                    cs.FlushFinalBlock();
                }
                encrypted = ms.ToArray();
            }

            if (encrypted != null && encrypted.Length > 16)
            {
                output = new byte[16];
                System.Array.Copy(encrypted, 0, output, 0, 16);
            }

            return output;
        }
    }
}

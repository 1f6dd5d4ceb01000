/*
 * Wraps AES in CBC mode with PKCS7 padding, using AesManaged and in-memory CryptoStreams. The
 * instance methods share one AesManaged whose key and IV are fixed by the constructor, and they
 * set mode and padding on each call. The static methods build a fresh AesManaged per call and use
 * ZERO_IV when no IV is given. Decryption pulls plaintext through a read-mode CryptoStream in 1 KB
 * chunks, while encryption pushes data through a write-mode one and returns the collected
 * ciphertext.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace BackupProject.Backup.BackupDecription
{
    public class AES_CBC
    {
        /// <summary>
        /// Its key and IV never change after construction; DecryptCBC and EncryptCBC both reuse it.
        /// </summary>
        AesManaged aes_global;

        /// <summary>
        /// Sixteen zero bytes, the IV the static helpers use when passed null.
        /// </summary>
        public static byte[] ZERO_IV = new byte[16];

        /// <summary>
        /// The IV must be 16 bytes to match the 128-bit block size, or assigning it throws.
        /// </summary>
        public AES_CBC(byte[] key, byte[] iv)
        {
            aes_global = new AesManaged();
            aes_global.BlockSize = 128;
            aes_global.KeySize = 256;
            aes_global.FeedbackSize = 128;

            aes_global.Key = key;
            aes_global.IV = iv;
        }

        public byte[] DecryptCBC(byte[] data, int length)
        {
            byte[] result = null;
            // Set on every call, before the decryptor is created from the stored key and IV.
            aes_global.Mode = CipherMode.CBC;
            aes_global.Padding = PaddingMode.PKCS7;

            using (MemoryStream inStream = new MemoryStream(data))
            {
                // Decryption runs as bytes are read. At the end of the stream the PKCS7 padding is
                // checked and removed, and bad padding, typical of a wrong key, raises a
                // CryptographicException.
                using (CryptoStream cStream = new CryptoStream(inStream, aes_global.CreateDecryptor(aes_global.Key, aes_global.IV), CryptoStreamMode.Read))
                {
                    using (MemoryStream outStream = new MemoryStream())
                    {
                        byte[] buffer = new byte[1024];
                        int readCount = 0;
                        // Reads until Read returns 0, so block-aligned input of any size is
                        // collected whole.
                        while ((readCount = cStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outStream.Write(buffer, 0, readCount);
                        }
                        result = outStream.ToArray();
                    }
                }
            }
            return result;
        }
        
        public byte[] EncryptCBC(byte[] data, int length)
        {
            byte[] cpyData = null;
            aes_global.Mode = CipherMode.CBC;
            aes_global.Padding = PaddingMode.PKCS7;

            using (MemoryStream inStream = new MemoryStream())
            {
                using (CryptoStream cStream = new CryptoStream(inStream, aes_global.CreateEncryptor(aes_global.Key, aes_global.IV), CryptoStreamMode.Write))
                {
                    using (StreamWriter strWrite = new StreamWriter(cStream))
                    {
                        cStream.Write(data, 0, data.Length);
                        strWrite.Flush();
                        // Appends PKCS7 padding and writes the last block, so 20 bytes of input
                        // come out as 32, and exactly 32 bytes come out as 48.
                        cStream.FlushFinalBlock();
                        strWrite.Flush();
                        cpyData = inStream.ToArray();
                    }
                }
            }
            return cpyData;
        }

        public static byte[] AESDecryptCBC(byte[] data, byte[] key, byte[] iv, bool padding)
        {
            long dataLen = (long)data.Length;
            // CBC works on whole 16-byte blocks, so trailing bytes are dropped: 37 bytes become 37
            // / 16 * 16 = 32.
            if (dataLen % 16 != 0)
            {
                dataLen = dataLen / 16 * 16;
                byte[] newData = new byte[dataLen];
                Array.Copy(data, 0, newData, 0, dataLen);
                data = newData;
            }
            
            AesManaged aes = new AesManaged();
            aes.Key = key;
            if (iv != null)
            {
                aes.IV = iv;
            }
            else
            {
                aes.IV = AES_CBC.ZERO_IV;
            }
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
             
            byte[] result = null;
            using (MemoryStream inStream = new MemoryStream(data))
            {
                // A padding mismatch throws out of Read; VerifyPassword catches that exception to
                // reject a wrong password.
                using (CryptoStream cStream = new CryptoStream(inStream, aes.CreateDecryptor(aes.Key, aes.IV), CryptoStreamMode.Read))
                {
                    using (MemoryStream outStream = new MemoryStream())
                    {
                        byte[] buffer = new byte[1024];
                        int readCount = 0;
                        while ((readCount = cStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outStream.Write(buffer, 0, readCount);
                        }
                        result = outStream.ToArray();
                    }
                }
            }
            
            return result;
        }

        public static byte[] AESEncryptCBC(byte[] data, byte[] key, byte[] iv, bool padding)
        {
            long dataLen = (long)data.Length;
            // The input is cut to whole blocks before encryption, so 20 bytes become 16 and the
            // last 4 are not encrypted.
            if (dataLen % 16 != 0)
            {
                dataLen = dataLen / 16 * 16;
                byte[] newData = new byte[dataLen];
                Array.Copy(data, 0, newData, 0, dataLen);
                data = newData;
            }
            AesManaged aes = new AesManaged();
            aes.Key = key;
            if (iv != null)
            {
                aes.IV = iv;
            }
            else
            {
                aes.IV = AES_CBC.ZERO_IV;
            }
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cryto = aes.CreateEncryptor(aes.Key, aes.IV);

            byte[] cpyData = null;
            using (MemoryStream inStream = new MemoryStream())
            {
                using (CryptoStream cStream = new CryptoStream(inStream, cryto, CryptoStreamMode.Write))
                {
                    using (StreamWriter strWrite = new StreamWriter(cStream))
                    {
                        cStream.Write(data, 0, data.Length);
                    }
                    // Leaving the writer's using block disposes it and the CryptoStream beneath
                    // it, which writes the padded final block, so this array holds the full
                    // ciphertext.
                    cpyData = inStream.ToArray();
                }
            }
            return cpyData;
        }

        /// <summary>
        /// Trims n trailing bytes when the last byte n is at most the data length, below blocksize,
        /// and repeated in each of the last n positions. With a block size of 16, data ending 03 03
        /// 03 loses three bytes. Other data, including null or empty, is returned as is, and a last
        /// byte of 0 yields an equal-length copy.
        /// </summary>
        static byte[] RemovePadding(int blocksize, byte[] data)
        {
            byte[] outdata = null;
            if (data != null && data.Length > 0)
            {
            	byte lastByteFlag = data[data.Length-1];
                int numberPadding = lastByteFlag <= data.Length ? lastByteFlag : 0;
                byte[] padding = new byte[numberPadding];
                Array.Copy(data, data.Length-numberPadding, padding, 0, numberPadding);
                byte[] paddingCompared = new byte[numberPadding];
                for (int i = 0; i < numberPadding; i++)
                {
                    paddingCompared[i] = lastByteFlag;
                }
                if (numberPadding < blocksize && CompareBytes(padding, paddingCompared))
                {
                    outdata = new byte[data.Length - numberPadding];
                    Array.Copy(data, outdata, outdata.Length);
                }
                else
                {
                    outdata = data;
                }
            }
            else
            {
                outdata = data;
            }
            return outdata;
        }
        
        /// <summary>
        /// True when both arrays have the same length and the same byte at every index.
        /// </summary>
        static bool CompareBytes(byte[] b1, byte[] b2)
        {
			if (b1.Length != b2.Length)
			{
				return false;
			}
			if (b1 == null || b2 == null)
			{
				return false;
			}
			for (int i = 0; i < b1.Length; i++)
			{
				if (b1[i] != b2[i])
				{
					return false;
				}
			}
			return true;
        }   
    }
}

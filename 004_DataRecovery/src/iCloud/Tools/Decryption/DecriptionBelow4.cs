/*
 * Decrypts files from an encrypted device backup that uses Manifest.plist and per-file .mddata
 * pairs. The constructor loads the manifest. VerifyPassword derives a key from the password and,
 * if it checks out, keeps the decrypted auth key in auth_key. DecryptSingleFile depends on that
 * key: it decrypts the file's metadata plist and its data and writes the data to the target path.
 * VerifyPassword must succeed before any file is decrypted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using ToolsBag.Plist;
using DataRecovery.iCloud.Decryption;

namespace DataRecovery.iCloud.Tools.Decryption
{
    public class DecriptionBelow4 : AbstractDecription
    {
        /// <summary>
        /// Filled by VerifyPassword, and overwritten on every attempt whose AES step succeeds, even
        /// when the hash check then fails. It stays zero until then.
        /// </summary>
        byte[] auth_key = new byte[32];
        public DecriptionBelow4(string backupDirPath)
        {
            this.backupFileDir = backupDirPath;
            GetManifest();
        }



        /// <summary>
        /// If the directory is empty or has no Manifest.plist, manifestDic is left unset, and
        /// VerifyPassword will then return false for every password.
        /// </summary>
        private void GetManifest()
        {
            if (string.IsNullOrEmpty(backupFileDir) != true)
            {
                string manifestP = Path.Combine(backupFileDir, "Manifest.plist");
                if (File.Exists(manifestP))
                {
                    manifestDic = (Dictionary<string, object>)PListReadWrite.readPlist(manifestP);
                }
            }
            
        }

        /// <summary>
        /// AuthData layout: bytes 0-7 are the salt, 8-23 the IV, and the rest is ciphertext. PBKDF2
        /// with 2000 iterations turns the password into a 32-byte key, which decrypts that
        /// ciphertext. In the result, bytes 0-31 become auth_key and bytes 32-51 must equal the
        /// SHA-1 of auth_key. The stored password is set on success and cleared on every failure.
        /// </summary>
        public override bool VerifyPassword(string password)
        {
            if (string.IsNullOrEmpty(password)) return false;
            bool ret = false;
            if (manifestDic != null && manifestDic.ContainsKey("IsEncrypted") &&
                Convert.ToBoolean(manifestDic["IsEncrypted"]) &&
                manifestDic.ContainsKey("AuthData"))
            {
                byte[] authData = (byte[])manifestDic["AuthData"];
                byte[] salt = new byte[8];
                Array.Copy(authData, 0, salt, 0, 8);
                byte[] iv = new byte[16];
                Array.Copy(authData, 8, iv, 0, 16);
                Rfc2898DeriveBytes rfc2892 = new Rfc2898DeriveBytes(password, salt, 2000);
                byte[] pkey = rfc2892.GetBytes(32);
                int length = authData.Length - 24;
                byte[] afterLessData = new byte[length];
                Array.Copy(authData, 24, afterLessData, 0, length);
                byte[] auth_data_dec = null;
                try
                {
                    auth_data_dec = AES_CBC.AESDecryptCBC(afterLessData, pkey, iv);
                }
                catch (Exception)
                {
                    this.password = "";
                    return false;
                }

                Array.Copy(auth_data_dec, 0, auth_key, 0, 32);

                SHA1 sha1Alg = SHA1.Create();
                byte[] auth_key_hash = sha1Alg.ComputeHash(auth_key);
                byte[] auth_key_hash_check = new byte[20];
                Array.Copy(auth_data_dec, 32, auth_key_hash_check, 0, 20);
                if (CompareBytes(auth_key_hash, auth_key_hash_check))
                {
                    ret = true;
                }
            }

            if (ret == true)
            {
                this.password = password;
            }
            else
            {
                this.password = "";
            }

            return ret;
        }

        /// <summary>
        /// The source path is read as the file's plist; the matching .mddata file with the same
        /// base name must sit beside it.
        /// </summary>
        public override void DecryptSingleFile(MBFileRecord record, string sourePath, string targetPath)
        {
            FileInfo fi = new FileInfo(sourePath);
            if (fi != null)
            {
                ExtractSingleFile(fi, targetPath);
            }
        }

        /// <summary>
        /// Metadata and file data are decrypted separately with auth_key when the plist's
        /// IsEncrypted is true. The file is written only when the decrypted metadata plist has a
        /// "Path" key; that path is not used, and the output always goes to targetPath.
        /// </summary>
        private void ExtractSingleFile(FileInfo fileinfo,string targetPath)
        {
            string plist = fileinfo.FullName;
            string mdfile = Path.ChangeExtension(fileinfo.FullName, ".mddata");
            Dictionary<string, object> mdinfo = (Dictionary<string, object>)PListReadWrite.readPlist(plist);
            byte[] metadata = null;
            if (mdinfo != null)
            {
                if (mdinfo.ContainsKey("Metadata"))
                {
                    metadata = (byte[])mdinfo["Metadata"];
                }
                if (mdinfo.ContainsKey("IsEncrypted") && (bool)mdinfo["IsEncrypted"])
                {
                    metadata = Decrypt_Blob(metadata, auth_key);
                }

            }
            Dictionary<string, object> metainfo = (Dictionary<string, object>)PListReadWrite.readPlist(metadata);

            byte[] filedata = File.ReadAllBytes(mdfile);
            if (mdinfo != null && mdinfo.ContainsKey("IsEncrypted") && (bool)mdinfo["IsEncrypted"])
            {
                filedata = Decrypt_Blob(filedata, auth_key);
            }
            if (filedata != null && metainfo != null)
            {
                if (metainfo.ContainsKey("Path"))
                {
                    File.WriteAllBytes(targetPath, filedata);
                }

            }


        }

        /// <summary>
        /// Blob layout: bytes 0-3 are two big-endian 16-bit header values, 4-19 the IV, 20-67 the
        /// wrapped file key, and 68 onward the payload. The wrapped key is decrypted with auth_key,
        /// and its first 32 bytes become the key for the payload, which uses the same IV. Example:
        /// a 100-byte blob leaves a 32-byte payload. A blob shorter than 68 bytes cannot be parsed.
        /// </summary>
        private byte[] Decrypt_Blob(byte[] blob, byte[] auth_key)
        {
            byte[] protection_class_b = new byte[2];
            Array.Copy(blob, 0, protection_class_b, 0, 2);
            UInt16 protection_class = BigEndianBitConverter.ToUInt16(protection_class_b, 0);
            byte[] wrap_b = new byte[2];
            Array.Copy(blob, 2, wrap_b, 0, 2);
            UInt16 wrap = BigEndianBitConverter.ToUInt16(wrap_b, 0);

            byte[] iv1 = new byte[16];
            Array.Copy(blob, 4, iv1, 0, 16);

            byte[] file_key_encrypted = new byte[48];
            Array.Copy(blob, 20, file_key_encrypted, 0, 48);

            byte[] file_key_enc_dec = AES_CBC.AESDecryptCBC(file_key_encrypted, auth_key, iv1);

            byte[] file_key = new byte[32];
            Array.Copy(file_key_enc_dec, 0, file_key, 0, 32);

            int lessLength = blob.Length - 68;
            byte[] afterLessData = new byte[lessLength];
            Array.Copy(blob, 68, afterLessData, 0, lessLength);
            return AES_CBC.AESDecryptCBC(afterLessData, file_key, iv1, true);
        }
    }
}

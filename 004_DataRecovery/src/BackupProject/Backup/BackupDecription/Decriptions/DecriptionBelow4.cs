/*
 * Recovers files from an encrypted backup directory made of .mdinfo/.mddata pairs described by
 * Manifest.plist. The constructor loads the manifest. VerifyPassword turns the password into a key
 * through PBKDF2, unwraps a 32-byte auth key from the manifest's AuthData and confirms it against
 * a stored SHA-1 digest. The extraction methods then pass that auth key to Decrypt_Blob, which
 * unwraps a per-file key and decrypts both the metadata plist and the file contents. A successful
 * password check must come before extraction, since it sets both auth_key and password.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using DeviceConnector;
using System.Collections.Generic;
using System.Linq;
using ToolsBag.Tool;
using ToolsBag.Plist;
using DataRecovery.iCloud.Tools;
using System.Data.SQLite;

namespace BackupProject.Backup.BackupDecription.Decriptions
{
    public class DecriptionBelow4 : AbstractDecription
    {
        /// <summary>
        /// The .mdinfo files in the backup directory, loaded by CheckAllFileInfo on first need and
        /// reused afterwards.
        /// </summary>
        private List<FileInfo> fileList;

        /// <summary>
        /// Filled by VerifyPassword and read by Decrypt_Blob to unwrap each file's own key.
        /// </summary>
        private byte[] auth_key = new byte[32];

        /// <summary>
        /// backupFileDir is assigned first because GetManifest reads it to locate Manifest.plist.
        /// </summary>
        public DecriptionBelow4(string backupDirPath)
        {
            targetDir = Path.Combine(Tools.GetAPPDATAPath(), "Files");
            backupFileDir = backupDirPath;
            GetManifest();
        }

        public override bool VerifyPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            bool ok = false;
            if (manifestDic != null)
            {
                if (manifestDic.ContainsKey("IsEncrypted")
                    && Convert.ToBoolean(manifestDic["IsEncrypted"])
                    && manifestDic.ContainsKey("AuthData"))
                {
                    // AuthData layout: bytes 0-7 are the salt, bytes 8-23 the IV, and the rest is
                    // the wrapped key with its digest.
                    byte[] auth_Data = (byte[])manifestDic["AuthData"];
                    byte[] data_salt = new byte[8];
                    Array.Copy(auth_Data, 0, data_salt, 0, 8);

                    byte[] iv_code = new byte[16];
                    Array.Copy(auth_Data, 8, iv_code, 0, 16);

                    // PBKDF2, HMAC-SHA1 by default, runs 2000 iterations to turn the password and
                    // salt into a 32-byte AES key.
                    Rfc2898DeriveBytes gen = new Rfc2898DeriveBytes(password,data_salt, 2000);
                    byte[] byteKey = gen.GetBytes(32);
                    int authLength = auth_Data.Length - 24;
                    byte[] auth_data_fact = new byte[authLength];
                    Array.Copy(auth_Data, 24, auth_data_fact, 0, authLength);

                    byte[] data_fact = null;
                    try {
                         // A wrong password usually leaves invalid padding, which throws here and
                         // counts as a failed check.
                         data_fact = AES_CBC.AESDecryptCBC(auth_data_fact, byteKey, iv_code, false);
                    } catch (Exception) {
                        this.password = "";
                        return false;
                    }
                    Array.Copy(data_fact, 0, auth_key, 0, 32);
                    
                    // The plaintext holds the 32-byte auth key followed by its 20-byte SHA-1
                    // digest; a matching digest accepts the password.
                    SHA1 sha1 = SHA1.Create();
                    byte[] sha_Result = sha1.ComputeHash(auth_key);
                    byte[] check_sha_result = new byte[20];
                    Array.Copy(data_fact, 32, check_sha_result, 0, 20);
                    if (CompareBytes(sha_Result, check_sha_result))
                    {
                        ok = true;
                    }
                }
            }

            // The password is kept only on success, and CheckBasicInfo refuses to run with an
            // empty one.
            if (ok)
            {
                this.password = password;
            }
            else
            {
                this.password = "";
            }
            return ok;
        }

        /// <summary>
        /// Proceeds only when the manifest, a password and a target directory are present and at
        /// least one .mdinfo file exists. Each file advances currentFile and raises a progress
        /// event unless progressBreaked is set, and the completed event fires on every path. The
        /// loop itself calls no extraction method.
        /// </summary>
        public override void DoDecription ()
        {
            if (CheckBasicInfo ()) {
                if (CheckAllFileInfo ()) {
                    totalFiles = fileList.Count ();
                    foreach (FileInfo fileinfo in fileList) {
                        currentFile++;
                        if(!progressBreaked)
                        OnProgressDetailEvent (currentFile, totalFiles);
                    }
                    OnProgressCompletedEvent ();
                } else {
                    OnProgressCompletedEvent ();
                }
            } else {
                OnProgressCompletedEvent ();
            }
        }

        /// <summary>
        /// Wraps the path in a FileInfo and hands it to the private overload.
        /// </summary>
        public void DecryptSingleFile(string sourePath, string targetPath)
        {
            FileInfo info = new FileInfo(sourePath);
            if (info != null)
            {
                ExtractSingleFile(info, targetPath);
            }
        }
		
		public void ExtractSingleFile(string sourcePath, string targetPath)
		{
			// The contents file sits beside the .mdinfo under the same name, so abc.mdinfo pairs
			// with abc.mddata.
			string mddataPath = Path.ChangeExtension(sourcePath, "mddata");
			Dictionary<string, object> mdinfoDic = (Dictionary<string, object>)PListReadWrite.readPlist(sourcePath);
			byte[] metaBlob = null;
			if (mdinfoDic != null)
			{
				if (mdinfoDic.ContainsKey("Metadata"))
				{
					metaBlob = (byte[])mdinfoDic["Metadata"];
				}
				// The metadata blob and the contents are decrypted only when the .mdinfo marks
				// itself encrypted; otherwise both are read as plain data.
				if (mdinfoDic.ContainsKey("IsEncrypted") && (bool)mdinfoDic["IsEncrypted"])
				{
					metaBlob = Decrypt_Blob(metaBlob, auth_key);
				}
			}
			Dictionary<string, object> metaDic = (Dictionary<string, object>)PListReadWrite.readPlist(metaBlob);
			byte[] originData = File.ReadAllBytes(mddataPath);
			if (mdinfoDic != null && mdinfoDic.ContainsKey("IsEncrypted") && (bool)mdinfoDic["IsEncrypted"])
			{
				originData = Decrypt_Blob(originData, auth_key);
			}
			if (metaDic != null && metaDic.ContainsKey("Path"))
			{
				string originPath = metaDic["Path"].ToString();
				// Builds a directory under targetDir that mirrors the recorded Path and ignores
				// failures to create it, while the contents go to targetPath.
				string extractDir = Path.Combine(targetDir, Path.GetDirectoryName(originPath));
				if (!Directory.Exists(extractDir))
				{
					try {
                        Directory.CreateDirectory(extractDir);
                    } catch {
                    }
				}
				originPath = ReplaceSpecialChar(originPath);
				File.WriteAllBytes(targetPath, originData);
			}
		}

        void ExtractSingleFile(FileInfo fileinfo, string targetPath)
        {
			string mdinfoPath = fileinfo.FullName;
			string mddataPath = Path.ChangeExtension(fileinfo.FullName, "mddata");
			Dictionary<string, object> mdinfoDic = (Dictionary<string, object>)PListReadWrite.readPlist(mdinfoPath);
			byte[] metaBlob = null;
			if(mdinfoDic != null)
			{
				if(mdinfoDic.ContainsKey("Metadata"))
				{
					metaBlob = (byte[])mdinfoDic["Metadata"];
				}
				if(mdinfoDic.ContainsKey("IsEncrypted") && (bool)mdinfoDic["IsEncrypted"])
				{
					metaBlob = Decrypt_Blob(metaBlob, auth_key);
				}
			}
			Dictionary<string, object> metaDic = (Dictionary<string, object>)PListReadWrite.readPlist(metaBlob);
			byte[] originData = File.ReadAllBytes(mddataPath);
			if(mdinfoDic != null && mdinfoDic.ContainsKey("IsEncrypted") && (bool)mdinfoDic["IsEncrypted"])
			{
				originData = Decrypt_Blob(originData, auth_key);
			}
			// Unlike the public overload, this writes nothing when decryption yields null or the
			// metadata lacks a Path, and it creates no directory.
			if(originData != null && metaDic != null && metaDic.ContainsKey("Path"))
			{
				File.WriteAllBytes(targetPath, originData);
			}
        }

        private bool CheckAllFileInfo()
        {
            if (fileList == null || fileList.Count < 1)
            {
                DirectoryInfo dir = new DirectoryInfo(backupFileDir);
                if (dir != null)
                {
                    // Searches only the top level of the backup directory.
                    FileInfo[] fileInfo = dir.GetFiles("*.mdinfo");
                    if (fileInfo != null && fileInfo.Count() > 0)
                    {
                        fileList = fileInfo.ToList();
                    }
                }
            }

            if (fileList != null && fileList.Count () > 0) {
                return true;
            }
            return false;
        }

        private bool CheckBasicInfo()
        {
            if (manifestDic == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            if (string.IsNullOrEmpty(targetDir))
            {
                return false;
            }
            else
            {
                // A failure to create the directory is swallowed, and the check still passes.
                if (!Directory.Exists(targetDir))
                {
                    try
                    {
                        Directory.CreateDirectory(targetDir);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return true;
        }

        void GetManifest()
        {
            // manifestDic stays null when the directory path is empty or Manifest.plist is
            // missing, which makes VerifyPassword and CheckBasicInfo fail.
            if (!string.IsNullOrEmpty(backupFileDir))
            {
                string manifestPath = Path.Combine(backupFileDir, "Manifest.plist");
                if (File.Exists(manifestPath))
                {
                    manifestDic = (Dictionary<string, object>)PListReadWrite.readPlist(manifestPath);
                }
            }
        }
        
        /// <summary>
        /// Blob layout: two big-endian 16-bit fields at offsets 0 and 2, a 16-byte IV at 4, a
        /// 48-byte wrapped key at 20, and the encrypted payload from 68 onward. The wrapped key is
        /// decrypted with auth_key, and its first 32 bytes become the payload key; both steps use
        /// the same IV. A 1092-byte blob leaves a 1024-byte payload.
        /// </summary>
        byte[] Decrypt_Blob(byte[] blob, byte[] auth_key)
        {
			byte[] metaByteType = new byte[2];
			Array.Copy(blob, 0, metaByteType, 0, 2);
			ushort metaType = BigEndianBitConverter.ToUInt16(metaByteType, 0);
			
			byte[] metaByteLength = new byte[2];
			Array.Copy(blob, 2, metaByteLength, 0, 2);
			ushort metaLength = BigEndianBitConverter.ToUInt16(metaByteLength, 0);
			
			byte[] dataTypeRaw = new byte[16];
			Array.Copy(blob, 4, dataTypeRaw, 0, 16);
			byte[] cipher_key = new byte[48];
			Array.Copy(blob, 20, cipher_key, 0, 48);
			byte[] data = AES_CBC.AESDecryptCBC(cipher_key, auth_key, dataTypeRaw, false);
			byte[] data_dec_key = new byte[32];
			Array.Copy(data, 0, data_dec_key, 0, 32);
			
			int dataLen = blob.Length - 68;
			byte[] payload = new byte[dataLen];
			Array.Copy(blob, 68, payload, 0, dataLen);
			return AES_CBC.AESDecryptCBC(payload, data_dec_key, dataTypeRaw, true);
        }
    }
}

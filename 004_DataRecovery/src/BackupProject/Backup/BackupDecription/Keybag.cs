/*
 * Parses a backup keybag from a manifest's BackupKeyBag blob and unlocks its class keys so that
 * per-file keys can be unwrapped. The constructor runs ParseBinaryBlob, which fills KeybagType,
 * Uuid, Wrap, Attrs and one tag dictionary per protection class in ClassKeys.
 * UnlockBackupKeybagWithPasscode derives a 32-byte key with PBKDF2 from the SALT and ITER
 * attributes. UnlockWithPasscodeKey then stores each class's unwrapped key under "KEY".
 * UnwrapKeyForClass works only after that step, because it reads that "KEY" entry, and it uses
 * either AES key unwrap or a Curve25519 exchange to recover a per-file key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Security.Cryptography;
using System.IO;
using DataRecovery.iCloud.Decryption;
using DataRecovery.iCloud.Tools;

namespace BackupProject.Backup.BackupDecription
{
    public class Keybag
    {
        public int KeybagType
        {
            get
            {
                return _keybagType;
            }
            set
            {
                _keybagType = value;
            }
        }

        public byte[] DeviceKey
        {
            get
            {
                return _deviceKey;
            }
            set
            {
                _deviceKey = value;
            }
        }

        public byte[] Uuid
        {
            get
            {
                return _uuid;
            }
            set
            {
                _uuid= value;
            }
        }

        public byte[] Wrap
        {
            get
            {
                return _wrap;
            }
            set
            {
                _wrap = value;
            }
        }

        public bool Unlocked
        {
            get
            {
                return _unlocked;
            }
            set
            {
                _unlocked = value;
            }
        }

        public Dictionary<string, object> Attrs
        {
            get
            {
                return _attrs;
            }
            set
            {
                _attrs = value;
            }
        }

        public Dictionary<int, object> ClassKeys
        {
            get
            {
                return _classKeys;
            }
            set
            {
                _classKeys = value;
            }
        }

        /// <summary>
        /// Values of the masked TYPE tag; the unlock methods accept only BACKUP_KEYBAG (1) and
        /// OTA_KEYBAG (3).
        /// </summary>
        private const int SYSTEM_KEYBAG = 0;
        private const int BACKUP_KEYBAG = 1;
        private const int ESCROW_KEYBAG = 2;
        private const int OTA_KEYBAG = 3;

        /// <summary>
        /// Tags that ParseBinaryBlob stores in the open class key rather than in Attrs; a WRAP tag
        /// reaches this set only after the keybag-level Wrap has been filled.
        /// </summary>
        static string[] ClassKey_Tags = { "CLAS", "WRAP", "WPKY", "KTYP", "PBKY" }; //for iterate

        /// <summary>
        /// Bit flags in a class key's WRAP value; a value of 3 sets both, so the key is
        /// passcode-unwrapped first and then device-decrypted.
        /// </summary>
        private const int WRAP_DEVICE = 1;
        private const int WRAP_PASSCODE = 2;

        private int _keybagType;
        private byte[] _deviceKey;
        private byte[] _uuid;
        private byte[] _wrap;
        private bool _unlocked;

        /// <summary>
        /// Top-level tags that are not otherwise recognised, such as SALT, ITER and VERS, kept as
        /// raw byte arrays keyed by their four-character tag.
        /// </summary>
        private Dictionary<string, object> _attrs;
        /// <summary>
        /// Maps a class number read from CLAS to that class's tag dictionary, which gains a "KEY"
        /// entry once UnlockWithPasscodeKey succeeds for it.
        /// </summary>
        private Dictionary<int, object> _classKeys;

        /// <summary>
        /// The manifest must hold a byte[] under "BackupKeyBag"; a missing entry throws
        /// KeyNotFoundException before anything is parsed.
        /// </summary>
        public Keybag(Dictionary<string, object> manifest)
        {
            Attrs = new Dictionary<string, object>();
            ClassKeys = new Dictionary<int, object>();

            byte[] blob = (byte[])manifest["BackupKeyBag"];
            ParseBinaryBlob(blob);
        }

        /// <summary>
        /// Reads back-to-back records, each a 4-byte ASCII tag, a 4-byte big-endian length and that
        /// many data bytes, until the stream position reaches its length.
        /// </summary>
        private void ParseBinaryBlob(byte[] blob)
        {
            Dictionary<string, object> currentClassKey = null;

            using (MemoryStream ms = new MemoryStream(blob))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    while (br.BaseStream.Position != br.BaseStream.Length)
                    {
                        byte[] tagBuff = br.ReadBytes(4);
                        string tag = System.Text.Encoding.ASCII.GetString(tagBuff);
                        byte[] lenBuff = br.ReadBytes(4);
                        int len = BigEndianBitConverter.ToInt32(lenBuff,0);
                        byte[] data = br.ReadBytes(len);
                        // Every 4-byte payload goes through
                        // LittleEndianBitConverter.ToLittleEndianBytes before it is stored or read
                        // as an integer; payloads of other lengths are kept as read.
                        if (data.Length == 4)
                        {
                            data = LittleEndianBitConverter.ToLittleEndianBytes(data, 0);
                        }

                        if (tag.Equals("TYPE"))
                        {
                            // The mask clears the top two bits, so an integer 0x40000001 yields 1,
                            // BACKUP_KEYBAG.
                            KeybagType = BigEndianBitConverter.ToInt32(data, 0) & 0x3FFFFFFF;
                        }
                        else if (tag.Equals("UUID") && Uuid == null)
                        {
                            // Only the first UUID belongs to the keybag itself; each later UUID
                            // starts a new class key.
                            Uuid = data;
                        }
                        else if (tag.Equals("WRAP") && Wrap == null)
                        {
                            // Only the first WRAP is the keybag-level value; later WRAP tags go
                            // into the open class key.
                            Wrap = data;
                        }
                        else if (tag.Equals("UUID"))
                        {
                            // A new UUID closes the previous class key and files it under its CLAS
                            // number before a fresh dictionary is opened.
                            if (currentClassKey != null && currentClassKey.Keys.Count > 0)
                            {
                                byte[] clazz = (byte[])currentClassKey["CLAS"];
                                int i = BigEndianBitConverter.ToInt32(clazz, 0);
                                ClassKeys[i] = currentClassKey;
                            }
                            currentClassKey = new Dictionary<string, object>();
                            currentClassKey["UUID"] = data;
                        }
                        else if (ClassKey_Tags.Contains(tag))
                        {
                            // This needs a class key already opened by a second UUID, because
                            // currentClassKey is null until then.
                            currentClassKey[tag] = data;
                        }
                        else
                        {
                            Attrs[tag] = data;
                        }

                        // The open class key is filed as soon as it has CLAS and is refiled after
                        // every tag. Because the stored value is the same dictionary object, tags
                        // read later still reach ClassKeys, and the last class key needs no
                        // trailing UUID to be recorded.
                        if (currentClassKey != null && currentClassKey.Keys.Count > 0 && currentClassKey.ContainsKey("CLAS"))
                        {
                            byte[] clazz = (byte[])currentClassKey["CLAS"];
                            int i = BigEndianBitConverter.ToInt32(clazz, 0);
                            ClassKeys[i] = currentClassKey;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only backup or OTA keybags and returns false for any other type. Otherwise it
        /// turns the text passcode into a key and returns the result of UnlockWithPasscodeKey.
        /// </summary>
        public bool UnlockBackupKeybagWithPasscode(string password)
        {
            if ((KeybagType != BACKUP_KEYBAG) && (KeybagType != OTA_KEYBAG))
            {
                System.Console.WriteLine("UnlockBackupKeybagWithPasscode: not a backup Keybag.");
                return false;
            }

            byte[] passcodeKey = GetPasscodekeyFromPasscode(password);
            return UnlockWithPasscodeKey(passcodeKey);
        }

        /// <summary>
        /// Byte-array form of the passcode; it takes the iteration count from ITER and the salt
        /// from SALT, so both must be present in Attrs.
        /// </summary>
        public bool UnlockBackupKeybagWithPasscode(byte[] password)
        {
            if ((KeybagType != BACKUP_KEYBAG) && (KeybagType != OTA_KEYBAG))
            {
                System.Console.WriteLine("UnlockBackupKeybagWithPasscode: not a backup Keybag.");
                return false;
            }

            byte[] passcodeKey = null;

            if ((KeybagType == BACKUP_KEYBAG) || (KeybagType == OTA_KEYBAG))
            {
                byte[] itera = (byte[])Attrs["ITER"];
                int iterations = BigEndianBitConverter.ToInt32(itera, 0);
                passcodeKey = PBKDF2(password, (byte[])Attrs["SALT"], iterations);
            }
            else
            {
                passcodeKey = PBKDF2(password, (byte[])Attrs["SALT"], 1);
            }

            return UnlockWithPasscodeKey(passcodeKey);
        }

        /// <summary>
        /// Walks every class key that has WPKY and stores its recovered key under "KEY". It returns
        /// true after the walk even if some classes were skipped.
        /// </summary>
        private bool UnlockWithPasscodeKey(byte[] key)
        {
            if ((KeybagType != BACKUP_KEYBAG) && (KeybagType != OTA_KEYBAG))
                return false;

            foreach (Dictionary<string, object> classkey in ClassKeys.Values)
            {
                if (classkey.ContainsKey("WPKY"))
                {
                    byte[] wrapped = (byte[])classkey["WPKY"];
                    byte[] wrap = (byte[])classkey["WRAP"];
                    // WRAP must be present whenever WPKY is, since it is read without a check.
                    int wrapInt = BigEndianBitConverter.ToInt32(wrap, 0);

                    if ((wrapInt & WRAP_PASSCODE) > 0)
                    {
                       wrapped= AESUnwrap(key, (byte[])classkey["WPKY"]);
                       // A null unwrap means the passcode key does not fit. The method then
                       // returns false and Unlocked stays false, but classes handled earlier in
                       // the loop keep their "KEY".
                       if (wrapped == null)
                           return false;
                    }

                    if ((wrapInt & WRAP_DEVICE) > 0)
                    {
                        // Without a DeviceKey, a device-wrapped class is left with no "KEY", and
                        // the loop goes on to the next class.
                        if (DeviceKey == null)
                        {
                            continue;
                        }
                        // Decrypted with a zero IV and with the padding flag off, so RemovePadding
                        // is not applied to the result.
                        wrapped = AES_CBC.AESDecryptCBC(wrapped, DeviceKey, AES_CBC.ZERO_IV, false);
                    }
                    classkey["KEY"] = wrapped;
                }
            }
           
            Unlocked = true;
            return true;
        }

        /// <summary>
        /// Uses the ITER attribute as the PBKDF2 iteration count for backup and OTA keybags; any
        /// other type falls through to a single iteration.
        /// </summary>
        private byte[] GetPasscodekeyFromPasscode(string passcode)
        {
            if ((KeybagType == BACKUP_KEYBAG) || (KeybagType == OTA_KEYBAG))
            {
                byte[] itera = (byte[])Attrs["ITER"];
                int iterations = BigEndianBitConverter.ToInt32(itera, 0);
                return PBKDF2(passcode, (byte[])Attrs["SALT"], iterations);
            }

            return PBKDF2(passcode, (byte[])Attrs["SALT"], 1);
        }

        /// <summary>
        /// Rfc2898DeriveBytes built this way is PBKDF2 with HMAC-SHA1, and 32 output bytes give an
        /// AES-256 key.
        /// </summary>
        private byte[] PBKDF2(string passcode, byte[] salt, int iterations)
        {
            Rfc2898DeriveBytes rfc2898 = new Rfc2898DeriveBytes(passcode, salt, iterations);
            byte[] result = rfc2898.GetBytes(32);

            return result;
        }

        private byte[] PBKDF2(byte[] passcode, byte[] salt, int iterations)
        {
            Rfc2898DeriveBytes rfc2898 = new Rfc2898DeriveBytes(passcode, salt, iterations);
            byte[] result = rfc2898.GetBytes(32);

            return result;
        }

        /// <summary>
        /// Returns null if the class is unknown or has no "KEY" yet, that is, if it was not
        /// unlocked. Otherwise it picks the Curve25519 path or plain AES unwrap with the class key.
        /// </summary>
        public byte[] UnwrapKeyForClass(int clas, byte[] persistent_key)
        {
            if ((!ClassKeys.ContainsKey(clas)) || (!((Dictionary<string, object>)ClassKeys[clas]).ContainsKey("KEY")))
                return null;

            byte[] ckkey = (byte[])((Dictionary<string, object>)ClassKeys[clas])["KEY"];
            int version = 0;
            byte[] vers;
            // With no VERS attribute the keybag is treated as version 2, which rules out the
            // Curve25519 path.
            if (Attrs.ContainsKey("VERS"))
            {
                vers = (byte[])Attrs["VERS"];
                version = BigEndianBitConverter.ToInt32(vers, 0);
            }
            else
            {
                version = 2;
            }

            int ktyp = 0;
            int tela = 1;
            var ret = ClassKeys[clas];
            if (ret != null)
            {
                Dictionary<string, object> currentClass= (Dictionary<string, object>)ret;
                if (currentClass.ContainsKey("KTYP"))
                {
                    byte[] ktypbuff = (byte[])currentClass["KTYP"];
                    ktyp = BigEndianBitConverter.ToInt32(ktypbuff, 0);
                }
                else
                {
                    ktyp = 0;
                }
            }
            else
            {
                ktyp = 0;
            }
         
            // Example: VERS 4 and KTYP 1 send a 72-byte persistent key to UnwrapCurve25519, while
            // VERS 2 always takes the AES path below.
            if ((version >= 3) && (ktyp == tela))
            {
                return UnwrapCurve25519(clas, persistent_key);
            }

            // The AES path accepts only a 40-byte wrapped key; any other length returns null.
            if (persistent_key.Length == 40)
            {
                return AESUnwrap(ckkey, persistent_key);
            }
            return null;
        }

        /// <summary>
        /// Splits a 72-byte persistent key into a 32-byte ephemeral public key and a 40-byte
        /// wrapped key. It derives a key-encryption key from the ECDH shared secret and then
        /// AES-unwraps the rest.
        /// </summary>
        private byte[] UnwrapCurve25519(int persistent_class, byte[] persistent_key)
        {
            // Any length other than 32 + 40 bytes yields null.
            if (persistent_key.Length != 72)
            {
                return null;
            }

            // The class's "KEY" serves as its Curve25519 private key and PBKY as its public key,
            // so both must be present.
            byte[] privkey = (byte[])((Dictionary<string, object>)ClassKeys[persistent_class])["KEY"];
            byte[] pubkey = (byte[])((Dictionary<string, object>)ClassKeys[persistent_class])["PBKY"];
            byte[] ephermal = new byte[32];
            Array.Copy(persistent_key, 0, ephermal, 0, 32);
            byte[] sharekey = Curve25519.GetSharedSecret(privkey, ephermal);
            SHA256 sha = new SHA256Managed();
            // The hash input is a 4-byte counter of value 1, the shared secret, the ephemeral key
            // and the class public key; with 32-byte keys that is 4 + 32 + 32 + 32 = 100 bytes.
            int keylength = 4 + sharekey.Length + ephermal.Length + pubkey.Length;
            byte[] keydata = new byte[keylength];
            byte[] prefix = { 0x00, 0x00, 0x00, 0x01 };
            int u = 0;
            Array.Copy(prefix, 0, keydata, 0, prefix.Length);
            u = u + prefix.Length;
            Array.Copy(sharekey, 0, keydata, u, sharekey.Length);
            u = u + sharekey.Length;
            Array.Copy(ephermal, 0, keydata, u, ephermal.Length);
            u = u + ephermal.Length;
            Array.Copy(pubkey, 0, keydata, u, pubkey.Length);
            u = u + ephermal.Length;
            // SHA-256 of that buffer gives the 32-byte key-encryption key.
            byte[] new_kek = sha.ComputeHash(keydata);
            sha.Clear();
            // The bytes after the ephemeral key, 72 - 32 = 40, form the wrapped per-file key.
            int newlength = persistent_key.Length - 32;
            byte[] edata = new byte[newlength];
            Array.Copy(persistent_key, 32, edata, 0, newlength);
            return AESUnwrap(new_kek, edata);
        }

        private byte[] AESUnwrap(byte[] kek, byte[] wrapped)
        {
            return AES_KeyWrap.UnwrapKey(kek, wrapped);
        }
    }
}

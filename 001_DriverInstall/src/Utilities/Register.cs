/*
 * Reads values under one registry subkey of a chosen root hive. Each query opens the subkey
 * read-only anew and disposes it, so nothing is held between calls, and a missing subkey reads as
 * absent.
 */
using Microsoft.Win32;

namespace DriverInstall.Utilities
{
    /// <summary>
    /// 注册表的根
    /// </summary>
    public enum RegDomain
    {
        ClassesRoot,
        CurrentUser,
        LocalMachine,
        Users,
        CurrentConfig
    }

    /// <summary>
    /// 读注册表：一个子键及其下的值
    /// </summary>
    public class Register
    {
        private string _subKey;
        private RegDomain _domain;

        public Register(string subKey, RegDomain domain)
        {
            _subKey = subKey;
            _domain = domain;
        }

        /// <summary>
        /// LocalMachine is the fallback for any value not listed, including an out-of-range cast
        /// integer.
        /// </summary>
        private RegistryKey GetRootKey()
        {
            switch (_domain)
            {
                case RegDomain.ClassesRoot:
                    return Registry.ClassesRoot;
                case RegDomain.CurrentUser:
                    return Registry.CurrentUser;
                case RegDomain.Users:
                    return Registry.Users;
                case RegDomain.CurrentConfig:
                    return Registry.CurrentConfig;
                default:
                    return Registry.LocalMachine;
            }
        }

        public bool IsSubKeyExist()
        {
            // OpenSubKey gives null for a missing subkey, and using accepts null.
            using (RegistryKey key = GetRootKey().OpenSubKey(_subKey))
            {
                return key != null;
            }
        }

        public bool IsRegeditKeyExist(string name)
        {
            using (RegistryKey key = GetRootKey().OpenSubKey(_subKey))
            {
                // Short-circuits so GetValue never runs on a null key.
                return key != null && key.GetValue(name) != null;
            }
        }

        public object ReadRegeditKey(string name)
        {
            using (RegistryKey key = GetRootKey().OpenSubKey(_subKey))
            {
                // Returns the raw object, e.g. an int for a DWORD or a string for REG_SZ; null
                // when the subkey or value is missing.
                return key == null ? null : key.GetValue(name);
            }
        }
    }
}
